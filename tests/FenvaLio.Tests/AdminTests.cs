// Jobs of the system administrator program (006) through its own classes' server calls, against the
// service the fixture hosts: login, accounts, sites and queues, operators and their rights, canned
// responses and system administrators. Each job is checked in the DataSet of a new login.
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using FenvaLio.VelroRen.SystemAdmin;
using FenvaLio.VelroRen.WinService;
using Xunit;

namespace FenvaLio.Tests
{
	/// <summary>
	/// xUnit runs the classes of one collection one after another, so these tests never overlap
	/// with others in the "service" collection that change the same running service and its data.
	/// </summary>
	[Collection("service")]
	public class AdminTests
	{
		// Tables of the login DataSet, by position as frmMain.LoadCurrent reads them.
		private const int Accounts = 0, Sites = 1, Queues = 2, SysAdmins = 3, Operators = 5, Responses = 6;

		/// <summary>Makes names unique, so the tests may run again against the same data.</summary>
		private static readonly string Sfx = Guid.NewGuid().ToString("N").Substring(0, 8);

		/// <summary>
		/// Runs a call of the program that shows a message box when it fails: a box left open fails
		/// the test instead of holding up the run.
		/// </summary>
		private static T Run<T>(Func<T> call)
		{
			// The call runs on a background thread, so one that never returns cannot keep the test
			// process alive after the 60-second wait fails the test.
			T result = default(T);
			Exception error = null;
			Thread t = new Thread(() => { try { result = call(); } catch (Exception e) { error = e; } });
			t.IsBackground = true;
			t.Start();
			Assert.True(t.Join(TimeSpan.FromSeconds(60)), "the call did not return (an error message box is open)");
			// ExceptionDispatchInfo rethrows the call's own exception with its original stack
			// trace, instead of wrapping it; result is read only after Join has returned.
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		/// <summary>
		/// Each call is a fresh authentication, so the DataSet shows the server's state after every
		/// change made so far; the tests log in again after each change instead of reusing one
		/// DataSet.
		/// </summary>
		private static DataSet Login()
		{
			return LoginForm.Authenticate("admin", "admin");
		}

		/// <summary>
		/// Gives the first row whose cell equals value, or null if none does; value must not be
		/// null, and a boxed int matches only an Int32 cell, not one of another numeric type.
		/// </summary>
		private static DataRow Row(DataTable t, string column, object value)
		{
			foreach (DataRow dr in t.Rows)
				if (value.Equals(dr[column]))
					return dr;
			return null;
		}

		private static int DemoID(DataSet ds)
		{
			// Relies on the seeded "Demo" account; without it Row gives null and the indexer
			// throws NullReferenceException.
			return (int)Row(ds.Tables[Accounts], "AccountName", "Demo")["AccountID"];
		}

		private static byte[] DefaultImage(string name)
		{
			// Reads the images embedded in the system administrator assembly (the one holding
			// AddQueue); a missing resource gives a null stream, and CopyTo then throws.
			using (Stream s = typeof(AddQueue).Assembly.GetManifestResourceStream("FenvaLio.VelroRen.SystemAdmin." + name))
			using (MemoryStream ms = new MemoryStream())
			{
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}

		/// <summary>Adds an account of its own (the running service knows only the seeded sites) with a
		/// site and a queue with the default images; returns their IDs.</summary>
		private static int AddSiteAndQueue(string site, string queue, out int siteID, out int queueID)
		{
			// Modify returns only success, so each new ID is looked up by name in a new login's
			// DataSet.
			Assert.True(Run(() => Account.Modify(false, null, site)));
			int acct = (int)Row(Login().Tables[Accounts], "AccountName", site)["AccountID"];
			Assert.True(Run(() => WebSite.Modify(false, acct, 0, site, "localhost")));
			siteID = (int)Row(Login().Tables[Sites], "SiteName", site)["SiteID"];

			// Out parameters cannot be captured by a lambda, so siteID is copied into a local
			// first.
			int s = siteID;
			Assert.True(Run(() => Queue.Modify(false, s, 0, queue, "queue@localhost",
				DefaultImage("ImageOnline.gif"), null, DefaultImage("ImageAway.gif"), null,
				DefaultImage("ImageBackIn5.gif"), null, DefaultImage("ImageOutToLunch.gif"), null)));
			queueID = (int)Row(Login().Tables[Queues], "QueueName", queue)["QueueID"];
			return acct;
		}

		[Fact]
		public void LogsInAndRefusesWrongPassword()
		{
			DataSet ds = Login();

			// Seven tables, although only six positions are named above; position 4 is not read
			// here.
			Assert.Equal(7, ds.Tables.Count);
			Assert.NotNull(Row(ds.Tables[Accounts], "AccountName", "Demo"));
			Assert.NotNull(Row(ds.Tables[SysAdmins], "SysAdminUsername", "admin"));
			Assert.ThrowsAny<ArgumentException>(() => LoginForm.Authenticate("admin", "wrong"));
		}

		[Fact]
		public void AddsAndRenamesAccount()
		{
			string name = "Acct" + Sfx;

			Assert.True(Run(() => Account.Modify(false, null, name)));
			Assert.NotNull(Row(Login().Tables[Accounts], "AccountName", name));

			// Renaming passes the old name where adding passes null; the old name must then be
			// gone, not just the new one present.
			Assert.True(Run(() => Account.Modify(false, name, name + "R")));
			DataTable accounts = Login().Tables[Accounts];
			Assert.NotNull(Row(accounts, "AccountName", name + "R"));
			Assert.Null(Row(accounts, "AccountName", name));
		}

		[Fact]
		public void AddsSiteAndQueue()
		{
			int siteID, queueID;
			AddSiteAndQueue("Site" + Sfx, "Queue" + Sfx, out siteID, out queueID);

			DataRow queue = Row(Login().Tables[Queues], "QueueID", queueID);
			Assert.Equal(siteID, (int)queue["SiteID"]);
			Assert.Equal("queue@localhost", (string)queue["Email"]);

			// what "Edit queue" loads
			byte[] online = null, backIn5 = null, lunch = null, away = null;
			// Compared byte for byte with the resources, so the queue keeps exactly the images it
			// was added with.
			Assert.True(Run(() => Queue.GetQueueImages(queueID, out online, out backIn5, out lunch, out away)));
			Assert.Equal(DefaultImage("ImageOnline.gif"), online);
			Assert.Equal(DefaultImage("ImageOutToLunch.gif"), lunch);
		}

		[Fact]
		public void AddsOperatorWithQueueRights()
		{
			int siteID, queueID;
			int acct = AddSiteAndQueue("OpSite" + Sfx, "OpQueue" + Sfx, out siteID, out queueID);
			string name = "op" + Sfx;

			Assert.True(Run(() => Operator.Modify(false, acct, 0, name, "secret", false, 100)));
			int opID = (int)Row(Login().Tables[Operators], "Operator", name)["OperatorID"];

			// The operator joins the site before joining a queue of that site.
			Operator op = new Operator(new Account(acct, "OpSite" + Sfx, new TreeNode()), opID, name, "secret", false);
			Assert.True(Run(() => op.ModifySiteMemberShip(false, opID, siteID, false)));
			Assert.True(Run(() => op.ModifyQueueMemberShip(false, siteID, queueID, opID)));

			bool inQueue = false;
			// A match needs the operator, queue and site together in one row; Equals on the boxed
			// ints keeps a null QueueID from matching.
			foreach (DataRow dr in Login().Tables[Operators].Rows)
				if (opID.Equals(dr["OperatorID"]) && queueID.Equals(dr["QueueID"]) && siteID.Equals(dr["SiteID"]))
					inQueue = true;
			Assert.True(inQueue);
		}

		[Fact]
		public void DeletedOperatorIsToldAtItsNextSync()
		{
			int demo = DemoID(Login());
			string name = "gone" + Sfx;
			Assert.True(Run(() => Operator.Modify(false, demo, 0, name, name, false, 100)));
			int opID = (int)Row(Login().Tables[Operators], "Operator", name)["OperatorID"];
			int siteID = (int)Row(Login().Tables[Sites], "SiteName", "Demo Site")["SiteID"];
			Operator op = new Operator(new Account(demo, "Demo", new TreeNode()), opID, name, name, false);
			Assert.True(Run(() => op.ModifySiteMemberShip(false, opID, siteID, false)));

			WebSvcMgr svc = new WebSvcMgr();
			DataSet ds;
			// Logs in as the operator client would, so the service holds a live GUI session for
			// the operator about to be deleted.
			svc.OperatorLogin("0.0.0.0", "Demo", name, name, new IPEndPoint(IPAddress.Loopback, 9), out ds);
			Guid gui = (Guid)ds.Tables["Authentication"].Rows[0]["GuiGuid"];
			svc.GuiConnected(gui, out ds);
			// Without this check-in the service ends the session at its next tick, and the
			// deletion notice could not be observed.
			Svc.LiveDataManager.ClientGuiManager[gui].ReportGuiUDPCheckin(new IPEndPoint(IPAddress.Loopback, 9));

			// Passing true deletes the operator named by opID; name and password are then null.
			Assert.True(Run(() => Operator.Modify(true, demo, opID, null, null, false, 100)));
			ServiceTests.TickLater(TimeSpan.Zero);	// the service's next tick keeps the polling GUI logged in
			// The deleted operator's next sync carries a "You'reFired!" table.
			Assert.NotNull(svc.SyncGui(gui).Tables["You'reFired!"]);
			svc.OperatorLogout(gui, opID, null);
		}

		[Fact]
		public void AddsAccountCannedResponse()
		{
			int demo = DemoID(Login());
			string name = "Resp" + Sfx;

			Assert.True(Run(() => AccountCannedResponse.Modify(false, 0, demo, name, "How can I help you?")));

			DataRow response = Row(Login().Tables[Responses], "ResponseName", name);
			Assert.Equal(demo, (int)response["AccountID"]);
			Assert.Equal("How can I help you?", (string)response["ResponseText"]);
		}

		[Fact]
		public void ChangesSystemAdministratorPassword()
		{
			string name = "sa" + Sfx;
			// Null old name and password add a new administrator instead of changing one.
			Assert.True(Run(() => ManageSystemAdministrators.Modify(false, null, null, name, "first")));
			Assert.NotNull(Row(LoginForm.Authenticate(name, "first").Tables[SysAdmins], "SysAdminUsername", name));

			Assert.True(Run(() => ManageSystemAdministrators.Modify(false, name, "first", name, "second")));

			// Seven tables means the new password logs in fully; the next line shows the old one
			// is refused.
			Assert.Equal(7, LoginForm.Authenticate(name, "second").Tables.Count);
			Assert.ThrowsAny<ArgumentException>(() => LoginForm.Authenticate(name, "first"));
		}
	}
}
