// Stand-in for SQL Server: entry point. Loads the seed data into memory and accepts TDS
// connections on 127.0.0.1 (port from appSettings "port", or the first command-line argument).
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port = 1433;
			string setting = ConfigurationManager.AppSettings["port"];
			if (!string.IsNullOrEmpty(setting))
				port = int.Parse(setting);
			if (args.Length > 0)
				port = int.Parse(args[0]);

			string seedFile = ConfigurationManager.AppSettings["seedFile"];
			if (string.IsNullOrEmpty(seedFile))
				seedFile = "seed.xml";
			if (!Path.IsPathRooted(seedFile))
				seedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, seedFile);

			Database db = new Database();
			db.LoadSeed(seedFile);
			Procedures procs = new Procedures(db);

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + " (seed " + seedFile + ")");

			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				TdsSession session = new TdsSession(client, procs);
				Thread t = new Thread(session.Run);
				t.IsBackground = true;
				t.Start();
			}
		}
	}
}
