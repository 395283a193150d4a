/*
 * Defines an event record together with its trigger conditions, results and time ranges, and their
 * binary form. Each type's Read must consume fields in exactly the order its Write emits them,
 * with lists stored as a count followed by their items. EventData.writeData stores one event in a
 * file. loadDataByNameDict decodes every named byte blob from a BinaryFileDict file and drops
 * those that fail. EventResult also checks its conditions and runs its functions during play, and
 * TimeRange derives a span length in minutes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using GameLogic;

public class EventData
{
	public string id;
	public string name = string.Empty;
	public string author = "★";
	public string story = string.Empty;

	public int insideId;
	public EventCheckType checkType = EventCheckType.Minute;
	public int maxCount;
	public EventTriggerCondition triggerCond = new EventTriggerCondition();

	public int priority;
	public int weight;
	public int weightUnit;
	public double probability;

	public bool canRevise;
	public bool canExtend;
	public bool canQuery;

	public EventResultShowType resultType;
	public bool hideDefultResult;
	public List<EventResult> resultList = new List<EventResult>();

	public string extend = string.Empty;

	public EventData()
	{
	}

	/// <summary>
	/// Lists are appended to, not cleared, so Read is meant for a fresh instance.
	/// </summary>
	public void Read(BinaryReader br)
	{
		id = br.ReadString();
		insideId = br.ReadInt32();

		name = br.ReadString();
		author = br.ReadString();
		story = br.ReadString();

		checkType = (EventCheckType)br.ReadInt32();
		maxCount = br.ReadInt32();

		triggerCond.Read(br);

		priority = br.ReadInt32();
		weight = br.ReadInt32();
		weightUnit = br.ReadInt32();

		canRevise = br.ReadBoolean();
		canExtend = br.ReadBoolean();
		canQuery = br.ReadBoolean();

		resultType = (EventResultShowType)br.ReadInt32();
		hideDefultResult = br.ReadBoolean();
		// Results are stored as a count followed by that many serialized results.
		int size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			resultList.Add(new EventResult().Read(br));
		}

		extend = br.ReadString();
	}

	public void Write(BinaryWriter bw)
	{
		bw.Write(id);
		bw.Write(insideId);
		bw.Write(name);
		bw.Write(author);
		bw.Write(story);
		bw.Write((int)checkType);
		bw.Write(maxCount);

		triggerCond.Write(bw);

		bw.Write(priority);
		bw.Write(weight);
		bw.Write(weightUnit);

		bw.Write(canRevise);
		bw.Write(canExtend);
		bw.Write(canQuery);

		bw.Write((int)resultType);
		bw.Write(hideDefultResult);

		bw.Write(resultList.Count);
		foreach (EventResult res in resultList)
		{
			res.Write(bw);
		}

		bw.Write(extend);
	}

	public void writeData(string filename)
	{
		FileStream sw = new FileStream(filename, FileMode.OpenOrCreate);
		sw.SetLength(0);
		BinaryWriter writer = new BinaryWriter(sw);
		// The finally block closes the file even if Write throws, which can leave a partly written
		// file.
		try
		{
			this.Write(writer);
		}
		finally
		{
			writer.Close();
			sw.Close();
			sw.Dispose();
		}
	}

	/// <summary>
	/// Any exception during Read is logged with whatever id and name were read so far, and the
	/// method returns null instead of rethrowing.
	/// </summary>
	static public EventData readData(string name, byte[] data)
	{
		MemoryStream ms = new MemoryStream(data);
		BinaryReader reader = new BinaryReader(ms);

		EventData ev = new EventData();
		try
		{
			ev.Read(reader);
		}
		catch (System.Exception e)
		{
			Debug.LogError("读取失败! :[" + ev.id + "]" + ev.name +"/" + e);

			reader.Close();
			return null;
		}

		reader.Close();
		return ev;
	}

	static public int saveDataNameDict(string filename, IEnumerable<string> nameList)
	{
		return BinaryFileDict.Write(filename, nameList);
	}

	static public List<EventData> loadDataByNameDict(string filename)
	{
		// Each entry pairs a name with the raw bytes of one event; blobs that fail to decode are
		// left out of the list.
		Dictionary<string, byte[]> dict = BinaryFileDict.Read(filename);

		List<EventData> evList = new List<EventData>();
		foreach (var kv in dict)
		{
			EventData tempData = EventData.readData(kv.Key, kv.Value);
			if (tempData != null)
				evList.Add(tempData);
		}

		return evList;
	}
}

public class AgeRange
{
	public int from;
	public int to;

	public AgeRange()
	{
	}

	public AgeRange(int f, int t)
	{
		this.from = f;
		this.to = t;
	}

	/// <summary>
	/// Returns this so callers can create and read in one expression, as in new
	/// AgeRange().Read(br).
	/// </summary>
	public AgeRange Read(BinaryReader br)
	{
		from = br.ReadInt32();
		to = br.ReadInt32();

		return this;
	}

	public void Write(BinaryWriter wr)
	{
		wr.Write(from);
		wr.Write(to);
	}
}

public class EventTriggerCondition
{
	public bool isMainSubCondtionSet;

	public List<int> sceneList = new List<int>();
	public List<AgeRange> ageRangeList = new List<AgeRange>();
	public List<int> seasonList = new List<int>();
	public List<TimeRange> timeList = new List<TimeRange>();
	public List<ConditionSet> condSetList = new List<ConditionSet>();

	public string extend = string.Empty;

	public EventTriggerCondition()
	{
	}

	/// <summary>
	/// Stream order: scenes, age ranges, seasons, time ranges, condition sets, the flag, then
	/// extend. Write must keep the same order.
	/// </summary>
	public void Read(BinaryReader br)
	{
		int size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			sceneList.Add(br.ReadInt32());
		}

		size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			ageRangeList.Add(new AgeRange().Read(br));
		}

		size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			seasonList.Add(br.ReadInt32());
		}

		size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			timeList.Add(new TimeRange().Read(br));
		}

		size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			condSetList.Add(new ConditionSet().Read(br));
		}
		isMainSubCondtionSet = br.ReadBoolean();

		extend = br.ReadString();
	}

	public void Write(BinaryWriter bw)
	{
		bw.Write(sceneList.Count);
		foreach (int i in sceneList)
		{
			bw.Write(i);
		}
		bw.Write(ageRangeList.Count);
		foreach (AgeRange ar in ageRangeList)
		{
			ar.Write(bw);
		}
		bw.Write(seasonList.Count);
		foreach (int i in seasonList)
		{
			bw.Write(i);
		}
		bw.Write(timeList.Count);
		foreach (TimeRange tr in timeList)
		{
			tr.Write(bw);
		}
		bw.Write(condSetList.Count);
		foreach (ConditionSet cs in condSetList)
		{
			cs.Write(bw);
		}

		bw.Write(isMainSubCondtionSet);

		bw.Write(extend);
	}
}

public class EventResult
{
	public int idx;
	public string name = string.Empty;
	public string author = "★";
	public string text = string.Empty;

	public List<string> funcDescList = new List<string>();

	public List<ConditionEntry> condList = new List<ConditionEntry>();
	public List<FunctionEntry> funcList = new List<FunctionEntry>();

	public string extend = string.Empty;

	public EventResult()
	{
	}

	/// <summary>
	/// Appends each non-empty function description; calling it twice duplicates the entries.
	/// </summary>
	public void buildFuncDesc()
	{
		foreach (FunctionEntry func in funcList)
		{
			if (func.funcData.desc != string.Empty)
			{
				funcDescList.Add(func.funcData.desc);
			}
		}
	}

	/// <summary>
	/// Every function runs with arguments (1, null); descList may be null to skip collecting, and
	/// only functions with showDesc add their text.
	/// </summary>
	public void doFunctions(ref List<string> descList)
	{
		foreach (FunctionEntry func in funcList)
		{
			func.operate(1, null);
			if (descList != null && func.showDesc)
			{
				descList.Add(func.desc);
			}
		}
	}

	/// <summary>
	/// All conditions are checked without stopping at the first failure, so descList gets one green
	/// or red line per condition, with hidden ones masked. An empty list counts as passed and adds
	/// a no-condition line.
	/// </summary>
	public bool checkConditions(ref List<string> descList)
	{
		bool result = true;
		if (condList.Count == 0)
		{
			if (descList != null) descList.Add("无条件");
		}
		else
		{
			foreach (ConditionEntry cond in condList)
			{
				if (cond.check())
				{
					if (descList != null) descList.Add("<color=green>" + (cond.showDesc ? cond.desc : "隐藏条件") + "</color>");
				}
				else
				{
					result = false;
					if (descList != null) descList.Add("<color=red>" + (cond.showDesc ? cond.desc : "隐藏条件") + "</color>");
				}
			}
		}
		return result;
	}

	public EventResult Read(BinaryReader br)
	{
		idx = br.ReadInt32();
		name = br.ReadString();
		author = br.ReadString();
		text = br.ReadString();

		int size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			funcDescList.Add(br.ReadString());
		}

		size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			// Entries and functions come from static Read factories, unlike the instance Read of
			// this class.
			condList.Add(ConditionEntry.Read(br));
		}
		size = br.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			funcList.Add(FunctionEntry.Read(br));
		}

		extend = br.ReadString();
		return this;
	}

	public void Write(BinaryWriter bw)
	{
		bw.Write(idx);
		bw.Write(name);
		bw.Write(author);
		bw.Write(text);

		bw.Write(funcDescList.Count);
		foreach (string d in funcDescList)
		{
			bw.Write(d);
		}

		bw.Write(condList.Count);
		foreach (ConditionEntry cond in condList)
		{
			cond.Write(bw);
		}
		bw.Write(funcList.Count);
		foreach (FunctionEntry func in funcList)
		{
			func.Write(bw);
		}

		bw.Write(extend);
	}
}

public class TimeRange
{
	int _fromHour;
	int _fromMinute;
	int _toHour;
	int _toMinute;
	int _length;

	public TimeRange()
	{
	}

	public TimeRange(int fH, int fM, int tH, int tM)
	{
		// Out-of-range values are only logged and are still stored; negative values are not
		// checked.
		if (fH > 23 || fM > 59 || tH > 23 || tM > 59)
		{
			Debug.LogError("时间值越界!");
		}

		_fromHour = fH;
		_fromMinute = fM;
		_toHour = tH;
		_toMinute = tM;

		_updateLength();
	}

	public int fromHour
	{
		get { return _fromHour; }
	}

	public int fromMinute
	{
		get { return _fromMinute; }
	}

	public int toHour
	{
		get { return _toHour; }
	}

	public int toMinute
	{
		get { return _toMinute; }
	}

	public int timeLength
	{
		get { return _length; }
	}

	/// <summary>
	/// Length in minutes, wrapping past midnight: 22:00 to 02:00 gives 120 - 1320 = -1200, plus
	/// 1440 = 240. Equal start and end give 0.
	/// </summary>
	void _updateLength()
	{
		int fromMinKey = _fromHour * 60 + _fromMinute;
		int toMinKey = _toHour * 60 + _toMinute;

		// 只能跨24小时！跳非法判断
		_length = toMinKey - fromMinKey;
		if (_length < 0)
		{
			_length += 24 * 60;
		}
	}

	public TimeRange Read(BinaryReader br)
	{
		_fromHour = br.ReadInt32();
		_fromMinute = br.ReadInt32();
		_toHour = br.ReadInt32();
		_toMinute = br.ReadInt32();

		// The length is not stored in the stream, so it is recomputed after every read.
		_updateLength();
		return this;
	}

	public void Write(BinaryWriter bw)
	{
		bw.Write(_fromHour);
		bw.Write(_fromMinute);
		bw.Write(_toHour);
		bw.Write(_toMinute);
	}
}
