// Jobs of the operators' web service (004) under nginx and fastcgi-mono-server4, called through 001's
// generated SOAP proxy as the operator client calls them; each reaches the service over remoting.
using System;
using System.Data;
using FenvaLio.VelroRen;
using FenvaLio.VelroRen.WinService;
using MachGUI.WebRefOperatorInterface;
using Xunit;

namespace FenvaLio.Tests
{
	/// <summary>
	/// Sharing the "service" collection keeps these tests from running in parallel with the visitor
	/// site tests against the same service.
	/// </summary>
	[Collection("service")]
	public class WebServiceTests
	{
		public const string Url = "http://127.0.0.1:8080/FenvaLio.VelroRen.WebServices/OperatorInterface.asmx";

		/// <summary>
		/// A new proxy is created each time, with only its Url changed.
		/// </summary>
		private static VelroRenWebService Proxy()
		{
			VelroRenWebService ws = new VelroRenWebService();
			ws.Url = Url;
			return ws;
		}

		// The GUI must carry the server's major.minor version.
		private static string GuiVersion()
		{
			// Sends the full version of the assembly that holds WebSvcMgr.
			return typeof(WebSvcMgr).Assembly.GetName().Version.ToString();
		}

		private static bool Login(VelroRenWebService ws, string sPassword, out DataSet dsInit, out string sFailureReason)
		{
			// Every login uses ServiceFixture's fixed GUI Guid and the seeded account, with only
			// the password varying.
			return ws.OperatorLogin(new Guid(ServiceFixture.GuiGuid), GuiVersion(), "Demo", "alice", sPassword, "127.0.0.1", 9, out dsInit, out sFailureReason);
		}

		/// <summary>alice logged in through the web service; logs out when disposed.</summary>
		private class WebSession : IDisposable
		{
			public VelroRenWebService Ws = Proxy();
			public Guid Gui;
			public int AccountID, OperatorID, SiteID, QueueID;

			public WebSession()
			{
				DataSet ds;
				string sFailureReason;
				// The service's failure reason is used as the assertion message.
				Assert.True(Login(Ws, "alice", out ds, out sFailureReason), sFailureReason);
				DataRow auth = ds.Tables["Authentication"].Rows[0];
				Gui = (Guid)auth["GuiGuid"];
				AccountID = (int)auth["AccountID"];
				OperatorID = (int)auth["OperatorID"];
				// Rows with a null QueueID are skipped. Indexing [0] throws if the operator has no
				// queue.
				DataRow q = ds.Tables["MySitesAndQueues"].Select("QueueID IS NOT NULL")[0];
				SiteID = (int)q["SiteID"];
				QueueID = (int)q["QueueID"];
			}

			public void Dispose()
			{
				// Logs out with the GUI Guid and operator ID taken from the login's Authentication
				// row.
				Ws.OperatorLogout(Gui, OperatorID, null);
			}
		}

		[Fact]
		public void LoginAndSync()
		{
			using (WebSession s = new WebSession())
			{
				string sFailureReason;
				DataSet ds = s.Ws.SyncLiveData(s.Gui, out sFailureReason);

				// A successful sync leaves the failure reason null.
				Assert.Null(sFailureReason);
				Assert.NotNull(ds);
			}
		}

		[Fact]
		public void ChatSegmentToUnknownChatReturnsFailureText()
		{
			using (WebSession s = new WebSession())
			{
				// Chat ID −1 names no chat. The enum arguments are passed as ints to match the
				// proxy's signature.
				string sFailureReason = s.Ws.SendChatSegment(s.Gui, s.AccountID, -1, "Nobody", "alice", s.OperatorID, false,
					(int)SegmentAction.Message, "hello", 0, 0, (int)ChatAudio.Alert, (int)SegmentFormat.segmentNormal);

				Assert.Contains("Could not find chat", sFailureReason);
			}
		}

		[Fact]
		public void QueueSurveyIsRead()
		{
			using (WebSession s = new WebSession())
			{
				// The queue survey is read for the first site and queue the login listed.
				DataSet ds = s.Ws.GetQueueSurvey(s.Gui, s.SiteID, s.QueueID, (int)ChatSurveyType.PreChat);

				Assert.NotNull(ds);
				Assert.True(ds.Tables.Contains("Survey"));
			}
		}

		[Fact]
		public void ChatSummariesAreRead()
		{
			using (WebSession s = new WebSession())
			{
				string sFailureReason;
				// All optional filters are left null.
				DataSet ds = s.Ws.GetChatSummaries(s.Gui, s.OperatorID, null, null, null, null, null, null, out sFailureReason);

				Assert.Null(sFailureReason);
				Assert.NotNull(ds);
				Assert.True(ds.Tables.Count > 0);
			}
		}

		[Fact]
		public void LogoutEndsTheGuiSession()
		{
			// No using block, because logout is called and checked by hand. A null return means it
			// succeeded.
			WebSession s = new WebSession();
			Assert.Null(s.Ws.OperatorLogout(s.Gui, s.OperatorID, null));

			string sFailureReason;
			// After logout, the same GUI Guid is refused on sync.
			s.Ws.SyncLiveData(s.Gui, out sFailureReason);

			Assert.Contains("is not logged in", sFailureReason);
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			DataSet ds;
			string sFailureReason;

			// A refused login returns false with a reason and no init data.
			Assert.False(Login(Proxy(), "wrong", out ds, out sFailureReason));
			Assert.NotNull(sFailureReason);
			Assert.Null(ds);
		}
	}
}
