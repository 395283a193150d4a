/*
 * Saves a list of names as a binary index (an Int32 count, then length-prefixed strings) and reads
 * it back into a map from each name to the bytes of the file with that name beside the index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class BinaryFileDict
{
	public static int Write(string filename, IEnumerable<string> nameList)
	{
		FileStream writer = new FileStream(filename, FileMode.OpenOrCreate);
		if (writer == null)
			return -1;
		writer.SetLength(0);
		BinaryWriter streamWriter = new BinaryWriter(writer);
		int filecount = nameList.Count();
		streamWriter.Write(filecount);
		foreach (var name in nameList)
			streamWriter.Write(name);
		
		streamWriter.Close();
		writer.Close();
		writer.Dispose();
		return filecount;
	}
	
	public static Dictionary<string, byte[]> Read(string filename)
	{
		var idxDict = new Dictionary<string, byte[]>();

		byte[] idxData = Func.readBytes(filename);
		if(idxData == null)
			return idxDict;

		BinaryReader streamReader = new BinaryReader(new MemoryStream(Func.readBytes(filename)));
		// Folder of the index with its trailing slash, e.g. "data/list.idx" gives "data/"; with no
		// '/' it is empty.
		string path = filename.Substring (0, filename.LastIndexOf ('/') + 1);
		int filecount = streamReader.ReadInt32();
		for (int i = 0; i < filecount; ++i)
		{
			string name = streamReader.ReadString();
			idxDict[name]=Func.readBytes(path + name);
		}
		streamReader.Close();
		streamReader=null;
		return idxDict;
	}
}
