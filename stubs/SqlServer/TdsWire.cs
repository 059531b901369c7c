// Stand-in for SQL Server: TDS wire formats - reading request data (RPC parameters with their
// TYPE_INFO) and writing response tokens (COLMETADATA, ROW, RETURNVALUE, DONE, ERROR, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>Little-endian reader over one request message.</summary>
	class TdsReader
	{
		readonly byte[] _data;
		public int Pos;

		public TdsReader(byte[] data)
		{
			_data = data;
		}

		public bool More { get { return Pos < _data.Length; } }
		public byte Peek() { return _data[Pos]; }
		public byte Byte() { return _data[Pos++]; }
		public ushort UShort() { ushort v = BitConverter.ToUInt16(_data, Pos); Pos += 2; return v; }
		public int Int() { int v = BitConverter.ToInt32(_data, Pos); Pos += 4; return v; }
		public uint UInt() { uint v = BitConverter.ToUInt32(_data, Pos); Pos += 4; return v; }
		public long Long() { long v = BitConverter.ToInt64(_data, Pos); Pos += 8; return v; }

		public byte[] Bytes(int n)
		{
			byte[] b = new byte[n];
			Buffer.BlockCopy(_data, Pos, b, 0, n);
			Pos += n;
			return b;
		}

		public string Ucs2(int chars)
		{
			string s = Encoding.Unicode.GetString(_data, Pos, chars * 2);
			Pos += chars * 2;
			return s;
		}

		/// <summary>ALL_HEADERS: returns the transaction descriptor header's value (0 if none).</summary>
		public long AllHeaders()
		{
			long transaction = 0;
			int start = Pos;
			int total = Int();
			while (Pos < start + total)
			{
				int headerStart = Pos;
				int length = Int();
				ushort type = UShort();
				if (2 == type)
					transaction = Long();
				Pos = headerStart + length;
			}
			Pos = start + total;
			return transaction;
		}
	}

	/// <summary>One RPC parameter: its name, status, TYPE_INFO (kept raw to echo it back) and value.</summary>
	class Param
	{
		public string Name;			// without the leading '@'
		public int Ordinal;
		public byte Status;
		public byte Type;
		public int MaxLen;
		public byte[] TypeInfo;
		public object Value;		// null = SQL NULL

		public bool IsOutput { get { return 0 != (Status & 0x01); } }
	}

	/// <summary>Column types of the result sets the stored procedures return.</summary>
	enum ColType { Int, Bit, Str, Text, DateTime, Guid, Bin }

	static class TdsTypes
	{
		public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
		// SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, flags 0xD0 (ignore case, kana, width), sort id 52
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly DateTime s_base = new DateTime(1900, 1, 1);

		enum LenKind { Fixed, Byte, UShort, Plp, Long }

		public static Param ReadParam(TdsReader r, int ordinal)
		{
			Param p = new Param();
			p.Ordinal = ordinal;
			string name = r.Ucs2(r.Byte());
			p.Name = name.StartsWith("@") ? name.Substring(1) : name;
			p.Status = r.Byte();

			int start = r.Pos;
			byte t = r.Byte();
			p.Type = t;
			LenKind kind;
			switch (t)
			{
				case 0x30: case 0x32: p.MaxLen = 1; kind = LenKind.Fixed; break;
				case 0x34: p.MaxLen = 2; kind = LenKind.Fixed; break;
				case 0x38: case 0x3A: case 0x3B: case 0x7A: p.MaxLen = 4; kind = LenKind.Fixed; break;
				case 0x3C: case 0x3D: case 0x3E: case 0x7F: p.MaxLen = 8; kind = LenKind.Fixed; break;
				case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
				case 0x25: case 0x27: case 0x2D: case 0x2F:
					p.MaxLen = r.Byte(); kind = LenKind.Byte; break;
				case 0x37: case 0x3F: case 0x6A: case 0x6C:
					p.MaxLen = r.Byte(); r.Byte(); r.Byte(); kind = LenKind.Byte; break;
				case 0x28: kind = LenKind.Byte; break;
				// time, datetime2 and datetimeoffset values are read past here, but Decode has no
				// case for them, so a non-null one ends the call with error 8016; SQL Server
				// accepts them.
				case 0x29: case 0x2A: case 0x2B: r.Byte(); kind = LenKind.Byte; break;
				case 0xA5: case 0xAD:
					p.MaxLen = r.UShort(); kind = (0xFFFF == p.MaxLen) ? LenKind.Plp : LenKind.UShort; break;
				case 0xA7: case 0xAF: case 0xE7: case 0xEF:
					p.MaxLen = r.UShort(); r.Bytes(5); kind = (0xFFFF == p.MaxLen) ? LenKind.Plp : LenKind.UShort; break;
				case 0x22: p.MaxLen = r.Int(); kind = LenKind.Long; break;
				case 0x23: case 0x63: p.MaxLen = r.Int(); r.Bytes(5); kind = LenKind.Long; break;
				// Any type without a case here, such as xml, sql_variant, CLR types or
				// table-valued parameters, is refused; SQL Server accepts these.
				default: throw new NotSupportedException("TDS parameter type 0x" + t.ToString("X2") + " of @" + p.Name);
			}
			int end = r.Pos;
			r.Pos = start;
			p.TypeInfo = r.Bytes(end - start);

			byte[] data = null;
			switch (kind)
			{
				case LenKind.Fixed: data = r.Bytes(p.MaxLen); break;
				case LenKind.Byte: { int n = r.Byte(); if (n > 0) data = r.Bytes(n); break; }
				case LenKind.UShort: { int n = r.UShort(); if (0xFFFF != n) data = r.Bytes(n); break; }
				case LenKind.Long: { int n = r.Int(); if (-1 != n) data = r.Bytes(n); break; }
				case LenKind.Plp:
				{
					long total = r.Long();
					if (-1 != total)
					{
						MemoryStream ms = new MemoryStream();
						for (uint chunk = r.UInt(); 0 != chunk; chunk = r.UInt())
							ms.Write(r.Bytes((int)chunk), 0, (int)chunk);
						data = ms.ToArray();
					}
					break;
				}
			}
			if (null != data)
				p.Value = Decode(t, data, p.TypeInfo);
			return p;
		}

		static object Decode(byte t, byte[] d, byte[] typeInfo)
		{
			switch (t)
			{
				case 0x30: return (int)d[0];
				case 0x34: return (int)BitConverter.ToInt16(d, 0);
				case 0x38: return BitConverter.ToInt32(d, 0);
				case 0x7F: return BitConverter.ToInt64(d, 0);
				case 0x26:
					switch (d.Length)
					{
						case 1: return (int)d[0];
						case 2: return (int)BitConverter.ToInt16(d, 0);
						case 4: return BitConverter.ToInt32(d, 0);
						default: return BitConverter.ToInt64(d, 0);
					}
				case 0x32: case 0x68: return 0 != d[0];
				case 0x3B: return (double)BitConverter.ToSingle(d, 0);
				case 0x3E: return BitConverter.ToDouble(d, 0);
				case 0x6D: return 4 == d.Length ? (double)BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
				case 0x7A: return BitConverter.ToInt32(d, 0) / 10000m;
				case 0x3C: case 0x6E:
					if (4 == d.Length)
						return BitConverter.ToInt32(d, 0) / 10000m;
					return (((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4)) / 10000m;
				case 0x3A: case 0x3D: case 0x6F:
					if (4 == d.Length)
						return s_base.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
					return s_base.AddDays(BitConverter.ToInt32(d, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * (TimeSpan.TicksPerSecond / 300.0)));
				case 0x28: return new DateTime(1, 1, 1).AddDays(d[0] | (d[1] << 8) | (d[2] << 16));
				case 0x24: return new Guid(d);
				case 0x37: case 0x3F: case 0x6A: case 0x6C:
				{
					byte scale = typeInfo[3];
					byte[] mag = new byte[12];
					Buffer.BlockCopy(d, 1, mag, 0, Math.Min(12, d.Length - 1));
					decimal v = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), 0 == d[0], scale);
					return v;
				}
				case 0x25: case 0x2D: case 0xA5: case 0xAD: case 0x22: return d;
				case 0x27: case 0x2F: case 0xA7: case 0xAF: case 0x23: return Ansi.GetString(d);
				case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(d);
				default: throw new NotSupportedException("TDS type 0x" + t.ToString("X2"));
			}
		}

		public static byte[] TypeInfoOf(ColType c)
		{
			switch (c)
			{
				case ColType.Int: return new byte[] { 0x26, 4 };
				case ColType.Bit: return new byte[] { 0x68, 1 };
				case ColType.DateTime: return new byte[] { 0x6F, 8 };
				case ColType.Guid: return new byte[] { 0x24, 16 };
				case ColType.Bin: return new byte[] { 0xA5, 0xFF, 0xFF };
				case ColType.Str: return new byte[] { 0xA7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 };	// varchar(8000)
				default: return new byte[] { 0xA7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 };			// varchar(max)
			}
		}

		/// <summary>Writes a value in the format its TYPE_INFO names (the types the stand-in sends).</summary>
		public static void WriteValue(TdsWriter w, byte[] typeInfo, object v)
		{
			byte t = typeInfo[0];
			switch (t)
			{
				case 0x26:
				{
					int n = typeInfo[1];
					if (null == v) { w.Byte(0); return; }
					long l = Convert.ToInt64(v);
					w.Byte((byte)n);
					for (int i = 0; i < n; i++)
						w.Byte((byte)(l >> (8 * i)));
					return;
				}
				case 0x68:
					if (null == v) { w.Byte(0); return; }
					w.Byte(1);
					w.Byte(Convert.ToBoolean(v) ? (byte)1 : (byte)0);
					return;
				case 0x6D:
					if (null == v) { w.Byte(0); return; }
					w.Byte(8);
					w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
					return;
				case 0x6F:
				{
					if (null == v) { w.Byte(0); return; }
					DateTime dt = (DateTime)v;
					int days = (int)(dt.Date - s_base).TotalDays;
					long ticks = (long)Math.Round((dt - dt.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
					if (ticks >= 300L * 86400)
					{
						days++;
						ticks = 0;
					}
					if (4 == typeInfo[1])
					{
						w.Byte(4);
						w.UShort((ushort)days);
						w.UShort((ushort)(ticks / 300 / 60));
						return;
					}
					w.Byte(8);
					w.Int(days);
					w.Int((int)(uint)ticks);
					return;
				}
				case 0x24:
					if (null == v) { w.Byte(0); return; }
					w.Byte(16);
					w.Bytes(((Guid)v).ToByteArray());
					return;
				case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
				{
					int maxLen = typeInfo[1] | (typeInfo[2] << 8);
					byte[] data = null;
					if (null != v)
					{
						if (0xA5 == t || 0xAD == t)
							data = (byte[])v;
						else if (0xE7 == t || 0xEF == t)
							data = Encoding.Unicode.GetBytes(Convert.ToString(v));
						else
							data = Ansi.GetBytes(Convert.ToString(v));
					}
					if (0xFFFF == maxLen)
					{
						if (null == data)
						{
							w.Long(-1);
							return;
						}
						w.Long(data.Length);
						if (data.Length > 0)
						{
							w.Int(data.Length);
							w.Bytes(data);
						}
						w.Int(0);
						return;
					}
					if (null == data)
					{
						w.UShort(0xFFFF);
						return;
					}
					if (0 == maxLen)
						maxLen = 8000;
					int n = Math.Min(data.Length, maxLen);
					w.UShort((ushort)n);
					w.Bytes(data, n);
					return;
				}
				default:
					throw new NotSupportedException("Cannot return a value of TDS type 0x" + t.ToString("X2"));
			}
		}
	}

	/// <summary>Builds a token stream; the session splits it into packets.</summary>
	class TdsWriter
	{
		readonly MemoryStream _ms = new MemoryStream();

		public byte[] ToArray() { return _ms.ToArray(); }
		public int Length { get { return (int)_ms.Length; } }
		public void Byte(byte b) { _ms.WriteByte(b); }
		public void Bytes(byte[] b) { _ms.Write(b, 0, b.Length); }
		public void Bytes(byte[] b, int n) { _ms.Write(b, 0, n); }
		public void UShort(int v) { Byte((byte)v); Byte((byte)(v >> 8)); }
		public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
		public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }

		public void BVarChar(string s)
		{
			Byte((byte)s.Length);
			Bytes(Encoding.Unicode.GetBytes(s));
		}

		public void USVarChar(string s)
		{
			UShort(s.Length);
			Bytes(Encoding.Unicode.GetBytes(s));
		}

		// Tokens whose USHORT length precedes the body: write the body into a second writer first.
		void LengthPrefixed(byte token, TdsWriter body)
		{
			Byte(token);
			UShort(body.Length);
			Bytes(body.ToArray());
		}

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			TdsWriter b = new TdsWriter();
			b.Byte(type);
			b.BVarChar(newValue);
			b.BVarChar(oldValue);
			LengthPrefixed(0xE3, b);
		}

		public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
		{
			TdsWriter b = new TdsWriter();
			b.Byte(type);
			b.Byte((byte)newValue.Length);
			b.Bytes(newValue);
			b.Byte((byte)oldValue.Length);
			b.Bytes(oldValue);
			LengthPrefixed(0xE3, b);
		}

		public void LoginAck(string progName)
		{
			TdsWriter b = new TdsWriter();
			b.Byte(1);										// SQL_TSQL
			b.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });	// TDS 7.4
			b.BVarChar(progName);
			b.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });		// 12.0.2000
			LengthPrefixed(0xAD, b);
		}

		public void Error(int number, byte severity, string message, string procName)
		{
			TdsWriter b = new TdsWriter();
			b.Int(number);
			b.Byte(1);										// state
			b.Byte(severity);
			b.USVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
			// The server name here is "SqlServerStandIn" for every error, and state and line
			// number are 1; SQL Server reports its own name and the state and line where the error
			// arose.
			b.BVarChar("SqlServerStandIn");
			b.BVarChar(procName ?? "");
			b.Int(1);										// line number
			LengthPrefixed(0xAA, b);
		}

		public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
		public const ushort DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;

		public void Done(byte token, ushort status, ushort curCmd, long count)
		{
			Byte(token);
			UShort(status);
			UShort(curCmd);
			Long(count);
		}

		public void ReturnStatus(int value)
		{
			Byte(0x79);
			Int(value);
		}

		public void ColMetadata(ResultSet set)
		{
			Byte(0x81);
			UShort(set.Names.Count);
			// Every column is flagged nullable with user type 0, whatever its data; SQL Server
			// reports each column's own nullability.
			for (int i = 0; i < set.Names.Count; i++)
			{
				Int(0);				// user type
				UShort(0x0001);		// nullable
				Bytes(TdsTypes.TypeInfoOf(set.Types[i]));
				BVarChar(set.Names[i]);
			}
		}

		public void Row(ResultSet set, object[] values)
		{
			Byte(0xD1);
			for (int i = 0; i < values.Length; i++)
				TdsTypes.WriteValue(this, TdsTypes.TypeInfoOf(set.Types[i]), values[i]);
		}

		public void ReturnValue(Param p)
		{
			Byte(0xAC);
			UShort(p.Ordinal);
			BVarChar("@" + p.Name);
			Byte(0x01);				// output parameter
			Int(0);					// user type
			UShort(0x0001);			// nullable
			Bytes(p.TypeInfo);
			TdsTypes.WriteValue(this, p.TypeInfo, p.Value);
		}
	}

	/// <summary>One result set a stored procedure returns.</summary>
	class ResultSet
	{
		public readonly List<string> Names = new List<string>();
		public readonly List<ColType> Types = new List<ColType>();
		public readonly List<object[]> Rows = new List<object[]>();

		/// <summary>Columns given as "Name:T" with T = I int, B bit, S varchar, T varchar(max),
		/// D datetime, G uniqueidentifier, X varbinary(max).</summary>
		public ResultSet(string[] columns)
		{
			foreach (string c in columns)
			{
				int colon = c.IndexOf(':');
				Names.Add(c.Substring(0, colon));
				Types.Add(Database.ParseType(c[colon + 1]));
			}
		}

		public void Add(params object[] values)
		{
			if (values.Length != Names.Count)
				throw new ArgumentException("Row has " + values.Length + " values for " + Names.Count + " columns");
			Rows.Add(values);
		}

		/// <summary>Adds the row's values of the columns with the same names.</summary>
		public void AddFrom(Row row)
		{
			object[] values = new object[Names.Count];
			for (int i = 0; i < values.Length; i++)
				values[i] = row.Get(Names[i]);
			Rows.Add(values);
		}
	}
}
