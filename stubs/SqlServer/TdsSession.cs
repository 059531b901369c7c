// Stand-in for SQL Server: one client connection. Speaks the part of TDS 7.4 that
// System.Data.SqlClient uses: PRELOGIN (no encryption), LOGIN7, SQL batches, RPC calls,
// transaction manager requests and attention, each answered with its token stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
	class TdsSession
	{
		const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, Prelogin = 18;
		const byte StatusEom = 0x01, StatusResetConnection = 0x08;

		static long s_nextTransaction;
		static int s_nextSpid = 50;

		readonly TcpClient _client;
		readonly Stream _stream;
		readonly Procedures _procs;
		readonly int _spid;
		int _packetSize = 4096;
		byte _packetId;
		long _transaction;			// descriptor of the open transaction, 0 = none
		List<Action> _undo;			// undoes the open transaction's writes, newest last

		public TdsSession(TcpClient client, Procedures procs)
		{
			_client = client;
			_client.NoDelay = true;
			_stream = client.GetStream();
			_procs = procs;
			_spid = Interlocked.Increment(ref s_nextSpid);
		}

		public void Run()
		{
			try
			{
				byte type, status;
				byte[] message;
				while (null != (message = ReadMessage(out type, out status)))
				{
					if (Prelogin == type)
					{
						SendPreloginResponse();
						continue;
					}
					TdsWriter w = new TdsWriter();
					if (0 != (status & StatusResetConnection))
					{
						// A pooled connection is being reused: the session starts over
						RollbackOpenTransaction();
						w.EnvChange(18, new byte[0], new byte[0]);
					}
					int newPacketSize = 0;
					switch (type)
					{
						case Login7: newPacketSize = Login(message, w); break;
						// Every SQL batch gets an empty final DONE and its text is never run; SQL
						// Server executes the batch and returns its results or errors.
						case SqlBatch: w.Done(TdsWriter.DONE, TdsWriter.DoneFinal, 0, 0); break;
						case Rpc: RpcRequest(message, w); break;
						case TransactionManager: TransactionRequest(message, w); break;
						case Attention: w.Done(TdsWriter.DONE, TdsWriter.DoneAttn, 0, 0); break;
						default: throw new InvalidDataException("Unsupported TDS packet type " + type);
					}
					Send(w.ToArray());
					if (newPacketSize > 0)
						_packetSize = newPacketSize;
				}
			}
			catch (IOException)
			{
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("TDS session " + _spid + " ended: " + e);
			}
			finally
			{
				RollbackOpenTransaction();
				_client.Close();
			}
		}

		// ---------------------------------------------------------------- packets

		byte[] ReadMessage(out byte type, out byte status)
		{
			MemoryStream ms = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			status = 0;
			bool first = true;
			while (true)
			{
				if (!ReadFully(header, 8))
				{
					if (first)
						return null;
					throw new IOException("Connection closed inside a message");
				}
				if (first)
				{
					type = header[0];
					status = header[1];
					first = false;
				}
				int length = (header[2] << 8) | header[3];
				byte[] body = new byte[length - 8];
				if (!ReadFully(body, body.Length))
					throw new IOException("Connection closed inside a packet");
				ms.Write(body, 0, body.Length);
				if (0 != (header[1] & StatusEom))
					return ms.ToArray();
			}
		}

		bool ReadFully(byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = _stream.Read(buffer, read, count - read);
				if (n <= 0)
					return false;
				read += n;
			}
			return true;
		}

		void Send(byte[] payload)
		{
			int max = _packetSize - 8;
			int offset = 0;
			do
			{
				int n = Math.Min(max, payload.Length - offset);
				bool last = offset + n >= payload.Length;
				byte[] packet = new byte[n + 8];
				packet[0] = Reply;
				packet[1] = last ? StatusEom : (byte)0;
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				packet[4] = (byte)(_spid >> 8);
				packet[5] = (byte)_spid;
				packet[6] = ++_packetId;
				Buffer.BlockCopy(payload, offset, packet, 8, n);
				_stream.Write(packet, 0, packet.Length);
				offset += n;
			}
			while (offset < payload.Length);
			_stream.Flush();
		}

		// ---------------------------------------------------------------- login

		void SendPreloginResponse()
		{
			// Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty), MARS (off)
			byte[][] values =
			{
				new byte[] { 12, 0, 0x07, 0xD0, 0, 0 },
				new byte[] { 0x02 },
				new byte[] { 0x00 },
				new byte[0],
				new byte[] { 0x00 }
			};
			TdsWriter w = new TdsWriter();
			int offset = values.Length * 5 + 1;
			for (int i = 0; i < values.Length; i++)
			{
				w.Byte((byte)i);
				w.Byte((byte)(offset >> 8));
				w.Byte((byte)offset);
				w.Byte(0);
				w.Byte((byte)values[i].Length);
				offset += values[i].Length;
			}
			w.Byte(0xFF);
			foreach (byte[] v in values)
				w.Bytes(v);
			Send(w.ToArray());
		}

		/// <summary>Any login is accepted. Returns the packet size to use after the reply.</summary>
		int Login(byte[] login, TdsWriter w)
		{
			TdsReader r = new TdsReader(login);
			r.Pos = 8;
			int packetSize = r.Int();
			if (packetSize < 512 || packetSize > 32767)
				packetSize = 4096;
			r.Pos = 68;
			int dbOffset = r.UShort();
			int dbLength = r.UShort();
			r.Pos = dbOffset;
			// Whatever database the login names becomes the current one, with no check that it
			// exists; SQL Server refuses a login to a database it cannot open.
			string database = (dbLength > 0) ? r.Ucs2(dbLength) : "master";

			w.EnvChange(1, database, "master");
			w.EnvChange(7, TdsTypes.Collation, new byte[0]);
			w.EnvChange(2, "us_english", "");
			w.EnvChange(4, packetSize.ToString(), "4096");
			w.LoginAck("Microsoft SQL Server");
			w.Done(TdsWriter.DONE, TdsWriter.DoneFinal, 0, 0);
			return packetSize;
		}

		// ---------------------------------------------------------------- RPC

		void RpcRequest(byte[] message, TdsWriter w)
		{
			TdsReader r = new TdsReader(message);
			r.AllHeaders();
			while (r.More)
			{
				ushort nameLength = r.UShort();
				string name = (0xFFFF == nameLength) ? "#" + r.UShort() : r.Ucs2(nameLength);
				r.UShort();		// option flags
				List<Param> parameters = new List<Param>();
				try
				{
					while (r.More && 0x80 != r.Peek() && 0xFF != r.Peek() && 0xFE != r.Peek())
						parameters.Add(TdsTypes.ReadParam(r, parameters.Count));
				}
				catch (NotSupportedException e)
				{
					// The rest of the request cannot be read past a parameter of an unknown type
					w.Error(8016, 16, e.Message, name);
					w.Done(TdsWriter.DONEPROC, TdsWriter.DoneError, 0xE0, 0);
					return;
				}
				if (r.More)
					r.Byte();	// batch separator
				Execute(name, parameters, w);
			}
		}

		void Execute(string name, List<Param> parameters, TdsWriter w)
		{
			Call call = new Call(parameters);
			try
			{
				_procs.Run(name, call, _undo);
			}
			catch (Exception e)
			{
				SqlErrorException se = e as SqlErrorException;
				if (null == se)
					Console.Error.WriteLine("Stored procedure " + name + " failed: " + e);
				w.Error(null != se ? se.Number : 50000, 16, e.Message, name);
				w.Done(TdsWriter.DONEPROC, TdsWriter.DoneError, 0xE0, 0);
				return;
			}
			foreach (ResultSet set in call.Sets)
			{
				w.ColMetadata(set);
				foreach (object[] row in set.Rows)
					w.Row(set, row);
				w.Done(TdsWriter.DONEINPROC, TdsWriter.DoneMore | TdsWriter.DoneCount, 0xC1, set.Rows.Count);
			}
			// The return status sent here is 0 whatever the procedure did; SQL Server sends the
			// value the procedure's RETURN gave.
			w.ReturnStatus(0);
			foreach (Param p in parameters)
			{
				if (p.IsOutput)
					w.ReturnValue(p);
			}
			w.Done(TdsWriter.DONEPROC, TdsWriter.DoneFinal, 0xE0, 0);
		}

		// ---------------------------------------------------------------- transactions

		void TransactionRequest(byte[] message, TdsWriter w)
		{
			TdsReader r = new TdsReader(message);
			r.AllHeaders();
			ushort request = r.UShort();
			switch (request)
			{
				case 5:		// TM_BEGIN_XACT: isolation level, name
					// The isolation level and the transaction name are read and dropped, where SQL
					// Server applies the requested isolation level.
					r.Byte();
					r.Bytes(r.Byte());
					BeginTransaction(w);
					break;
				case 7:		// TM_COMMIT_XACT: name, flags [, isolation level, name of the next transaction]
				case 8:		// TM_ROLLBACK_XACT
				{
					r.Bytes(r.Byte());
					byte flags = r.Byte();
					if (0 == _transaction)
					{
						w.Error(7 == request ? 3902 : 3903, 16,
							"The " + (7 == request ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION.", "");
						w.Done(TdsWriter.DONE, TdsWriter.DoneError, 0, 0);
						return;
					}
					long old = _transaction;
					if (8 == request)
						RollbackOpenTransaction();
					_transaction = 0;
					_undo = null;
					w.EnvChange(7 == request ? (byte)9 : (byte)10, new byte[0], BitConverter.GetBytes(old));
					if (0 != (flags & 0x01))
						BeginTransaction(w);
					break;
				}
				case 9:		// TM_SAVE_XACT: savepoints are not kept
					break;
				default:
					w.Error(50000, 16, "Transaction manager request " + request + " is not supported.", "");
					w.Done(TdsWriter.DONE, TdsWriter.DoneError, 0, 0);
					return;
			}
			w.Done(TdsWriter.DONE, TdsWriter.DoneFinal, 0, 0);
		}

		void BeginTransaction(TdsWriter w)
		{
			// A nested BEGIN keeps the open transaction, as the server's trancount would
			if (0 == _transaction)
			{
				_transaction = Interlocked.Increment(ref s_nextTransaction);
				_undo = new List<Action>();
			}
			w.EnvChange(8, BitConverter.GetBytes(_transaction), new byte[0]);
		}

		void RollbackOpenTransaction()
		{
			if (null != _undo)
				_procs.Undo(_undo);
			_transaction = 0;
			_undo = null;
		}
	}
}
