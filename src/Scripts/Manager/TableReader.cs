/*
 * Reads typed values one after another from a byte array through a BinaryReader over a
 * MemoryStream. Every read moves the same stream position forward, so callers must read fields in
 * the exact order they were written. Strings and lists start with a variable-length count from
 * ReadCompressedULong. Ignore skips bytes, and Close releases the reader.
 */
using System.Text;
using System.IO;
using System.Collections.Generic;

public class TableReader
{
	BinaryReader m_reader = null;

	public TableReader(byte[] bytes)
	{
		this.m_reader = new BinaryReader(new MemoryStream(bytes));
	}

	// 닫기
	public void Close()
	{
		this.m_reader.Close();
	}

	// 불형
	public bool ReadBool() { return m_reader.ReadBoolean(); }

	// 바이트형
	public byte ReadByte() { return m_reader.ReadByte(); }
	public byte[] ReadBytes(int count) { return m_reader.ReadBytes(count); }

    // 정형
	public int ReadInt() { return m_reader.ReadInt32(); }

	// 실형
	public float ReadFloat() { return m_reader.ReadSingle(); }

    // 압축부호없는 긴정형
	public ulong ReadCompressedULong()
	{
		// The number of leading 1 bits in the first byte is the number of extra bytes, from 0 to
		// 7. The remaining low bits of the first byte are the lowest bits of the value, and the
		// extra bytes follow above them in little-endian order.
		byte cd = m_reader.ReadByte();
		// Inverting the byte turns "find the first 0 bit from the top" into testing each bit in
		// turn.
		byte cc = (byte)~cd;

		ulong c;

		if ((cc & (byte)0x80) != 0)
		{
			// A first byte below 0x80 is the whole value, 0 to 127.
			c = cd;
		}
		else if ((cc & (byte)0x40) != 0)
		{
			// Bytes 0x85 0x02 give 0x85 & 0x3f = 5, then 5 | (2 << 6) = 133.
			byte[] bytes = m_reader.ReadBytes(1);
			c = (ulong)(cd & 0x3f);
			c |= (ulong)bytes[0] << 6;
		}
		else if ((cc & (byte)0x20) != 0)
		{
			byte[] bytes = m_reader.ReadBytes(2);
			c = (ulong)(cd & 0x01f);
			c |= (ulong)bytes[0] << 5;
			c |= (ulong)bytes[1] << (5 + 8);
		}
		else if ((cc & (byte)0x10) != 0)
		{
			byte[] bytes = m_reader.ReadBytes(3);
			c = (ulong)(cd & 0x00f);
			c |= (ulong)bytes[0] << 4;
			c |= (ulong)bytes[1] << (4 + 8);
			c |= (ulong)bytes[2] << (4 + 16);
		}
		else if ((cc & (byte)0x08) != 0)
		{
			byte[] bytes = m_reader.ReadBytes(4);
			c = (ulong)(cd & 0x007);
			c |= (ulong)bytes[0] << 3;
			c |= (ulong)bytes[1] << (3 + 8);
			c |= (ulong)bytes[2] << (3 + 16);
			c |= (ulong)bytes[3] << (3 + 24);
		}
		else if ((cc & (byte)0x04) != 0)
		{
			byte[] bytes = m_reader.ReadBytes(5);
			c = (ulong)(cd & 0x003);
			c |= (ulong)bytes[0] << 2;
			c |= (ulong)bytes[1] << (2 + 8);
			c |= (ulong)bytes[2] << (2 + 16);
			c |= (ulong)bytes[3] << (2 + 24);
			c |= (ulong)bytes[4] << (2 + 32);
		}
		else if ((cc & (byte)0x02) != 0)
		{
			byte[] bytes = m_reader.ReadBytes(6);
			c = (ulong)(cd & 0x001);
			c |= (ulong)bytes[0] << 1;
			c |= (ulong)bytes[1] << (1 + 8);
			c |= (ulong)bytes[2] << (1 + 16);
			c |= (ulong)bytes[3] << (1 + 24);
			c |= (ulong)bytes[4] << (1 + 32);
			c |= (ulong)bytes[5] << (1 + 40);
		}
		else if ((cc & (byte)0x01) != 0)
		{
			// First byte 0xFE carries no value bits, so all 56 bits come from the seven bytes that
			// follow.
			byte[] bytes = m_reader.ReadBytes(7);

			c = bytes[0];
			c |= (ulong)bytes[1] << 8;
			c |= (ulong)bytes[2] << 16;
			c |= (ulong)bytes[3] << 24;
			c |= (ulong)bytes[4] << 32;
			c |= (ulong)bytes[5] << 40;
			c |= (ulong)bytes[6] << 48;
		}
		else
		{
			// Only a first byte of 0xFF reaches here, and a full 8-byte little-endian value
			// follows it.
			c = m_reader.ReadUInt64();
		}

		return c;
	}

	// 문자렬
	public string ReadString()
	{
		// The prefix counts UTF-8 bytes, not characters, and a zero length reads nothing more.
		int bytelen = (int)this.ReadCompressedULong();

		if (bytelen == 0)
			return string.Empty;

		// 문자렬
		return Encoding.UTF8.GetString(m_reader.ReadBytes(bytelen));
	}

    // 정수배렬
	public List<int> ReadIntArray()
	{
		int count = (int)this.ReadCompressedULong();
		if (count == 0)
			return new List<int>();

		// The count prefix is followed by that many 4-byte ints, back to back.
		List<int> res = new List<int>(count);
		for (int i = 0; i < count; ++i)
			res.Add(this.ReadInt());

		return res;
	}

    // 실수배렬
	public List<float> ReadFloatArray()
	{
		int count = (int)this.ReadCompressedULong();
		if (count == 0)
			return new List<float>();

		List<float> res = new List<float>(count);
		for (int i = 0; i < count; ++i)
			res.Add(this.ReadFloat());

		return res;
	}

    // 문자렬배렬
	public List<string> ReadStringArray()
	{
		int count = (int)this.ReadCompressedULong();
		if (count == 0)
			return new List<string>();

		List<string> res = new List<string>(count);
		for (int i = 0; i < count; ++i)
			res.Add(this.ReadString());

		return res;
	}

	// 넘기기
	public void Ignore(int size)
	{
		// Moves size bytes from the current position without decoding them, and a negative size
		// moves backward.
		this.m_reader.BaseStream.Seek(size, SeekOrigin.Current);
	}
}
