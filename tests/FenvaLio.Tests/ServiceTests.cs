// Jobs of the service (003 hosting 005) through WebSvcMgr and RemotedChatInterface, the objects the
// service hands out over .NET Remoting (created here in the service's own process).
using System;
using System.Data;
using System.Net;
using System.Reflection;
using System.Threading;
using FenvaLio.VelroRen;
using FenvaLio.VelroRen.WinService;
using Xunit;

namespace FenvaLio.Tests
{
	/// <summary>
	/// The "service" collection shares ServiceFixture, so Svc.Init runs once before these tests,
	/// and xUnit runs the collection's tests one at a time.
	/// </summary>
	[Collection("service")]
	public class ServiceTests
	{
		/// <summary>An operator's session: login, GUI connected (Online), signed into the seeded queue.</summary>
		internal class OperatorSession : IDisposable
		{
			/// <summary>
			/// Each session builds its own WebSvcMgr in the test process, not through a remoting
			/// proxy.
			/// </summary>
			public WebSvcMgr Svc = new WebSvcMgr();
			public Guid Gui;
			public int AccountID, OperatorID, SiteID, QueueID;

			public OperatorSession(string login)
			{
				DataSet ds;
				// The login is passed as both user name and password. The ds output must hold the
				// Authentication and MySitesAndQueues tables read below.
				Svc.OperatorLogin("0.0.0.0", "Demo", login, login, new IPEndPoint(IPAddress.Loopback, 9), out ds);
				DataRow auth = ds.Tables["Authentication"].Rows[0];
				Gui = (Guid)auth["GuiGuid"];
				AccountID = (int)auth["AccountID"];
				OperatorID = (int)auth["OperatorID"];
				// Only rows with a QueueID are taken. Indexing [0] throws if the operator has no
				// queue at all.
				DataRow q = ds.Tables["MySitesAndQueues"].Select("QueueID IS NOT NULL")[0];
				SiteID = (int)q["SiteID"];
				QueueID = (int)q["QueueID"];
				DataSet dsTraffic;
				// GuiConnected needs the Gui that the login returned, so it must come after
				// OperatorLogin. The traffic DataSet is not used.
				Svc.GuiConnected(Gui, out dsTraffic);
				// the client's UDP check-in, without which the service ends the session at its next tick
				FenvaLio.VelroRen.WinService.Svc.LiveDataManager.ClientGuiManager[Gui].ReportGuiUDPCheckin(new IPEndPoint(IPAddress.Loopback, 9));
				// This marks the operator active in the chosen queue, using the Gui and IDs
				// gathered above.
				Svc.SetOperatorActiveQueueStatus(Gui, AccountID, OperatorID, SiteID, QueueID, true);
			}

			public void Dispose()
			{
				// Dispose has no guard, so disposing twice sends two logouts.
				Svc.OperatorLogout(Gui, OperatorID, null);
			}
		}

		/// <summary>Raises the service's one-second tick with a clock moved forward, then lets the database pool work.</summary>
		internal static void TickLater(TimeSpan by)
		{
			// The private static event is read by reflection. Its value is null if nothing has
			// subscribed, and the cast call below would then throw.
			FieldInfo f = typeof(Svc).GetField("SvcOneSecondTimerEvent", BindingFlags.Static | BindingFlags.NonPublic);
			Svc.SvcOneSecondTimerEventArgs args = new Svc.SvcOneSecondTimerEventArgs();
			// For example, a shift of one hour makes each handler see a time an hour ahead, so
			// timeouts measured against CurrentTime run out at once.
			args.CurrentTime = DateTime.UtcNow + by;
			// Each handler is invoked on its own, so one that throws does not stop the rest.
			// DynamicInvoke wraps a handler's exception in TargetInvocationException.
			foreach (Delegate d in ((Delegate)f.GetValue(null)).GetInvocationList())
				try { d.DynamicInvoke(null, args); } catch (TargetInvocationException) { }	// as the service's timer does
		}

		[Fact]
		public void OperatorLogsInSyncsAndLogsOut()
		{
			using (OperatorSession op = new OperatorSession("alice"))
			{
				// DataSet.Tables[name] returns null when there is no such table, so the assert
				// passes only if the service sent no such table.
				Assert.Null(op.Svc.SyncGui(op.Gui).Tables["You'reFired!"]);
			}
			// logged out: the same operator logs in again
			using (new OperatorSession("alice")) { }
		}

		[Fact]
		public void StartSkipsAQueueRowWithoutACDType()
		{
			// The columns are typed object so the row can carry DBNull, byte arrays and strings
			// alike.
			DataTable queues = new DataTable("Queues");
			foreach (string column in new string[] { "SiteID", "QueueID", "Description", "ACDType", "Email",
				"ImageOnline", "ImageAway", "ImageBackIn5", "ImageLunch", "ChatStyle" })
				queues.Columns.Add(column, typeof(object));
			byte[] image = new byte[1];
			// One queue row (SiteID 1, QueueID 99) has DBNull for ACDType. The test passes only if
			// Invoke does not throw.
			queues.Rows.Add(1, 99, "Sales", DBNull.Value, "sales@localhost", image, image, image, image, "body {}");
			// what Init does with the queues the database hands back; a row it cannot load is logged and left out
			typeof(FenvaLio.VelroRen.LiveData.LiveDataMgr).GetMethod("LoadQueuesIntoSites", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(FenvaLio.VelroRen.WinService.Svc.LiveDataManager, new object[] { queues });
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			DataSet ds;
			// ThrowsAny accepts any exception type, including derived ones, that the refused login
			// raises.
			Assert.ThrowsAny<Exception>(() => new WebSvcMgr().OperatorLogin("0.0.0.0", "Demo", "alice", "wrong",
				new IPEndPoint(IPAddress.Loopback, 9), out ds));
		}

		[Fact]
		public void VisitorChatRunsAndIsSaved()
		{
			int chatID;
			// The six-character Guid suffix makes the visitor name unique, so the search below
			// finds only this chat.
			string visitor = "Vera" + Guid.NewGuid().ToString("N").Substring(0, 6);
			using (OperatorSession op = new OperatorSession("alice"))
			{
				RemotedChatInterface site = new RemotedChatInterface();
				Guid browser = Guid.NewGuid(), session = Guid.NewGuid();
				BrowserCapabilities caps = new BrowserCapabilities(false, false, "Chrome", true, false, "Mozilla/5.0 Chrome");
				// The browser and session Guids made here must be passed again to InitChat and to
				// every later call for this visitor.
				site.CreateNewSession(op.SiteID, true, browser, session, "127.0.0.1", caps, DateTime.UtcNow);
				object newSession; SurveyForm form;
				chatID = site.InitChat(op.SiteID, op.QueueID, browser, "127.0.0.1", caps, session, out newSession, out form);
				Assert.NotEqual(0, chatID);
				Assert.Equal(ChatSurveyType.PreChat, form.SurveyType);
				// The answers go on a clone, and the visitor name item is filled before
				// SurveyResponse submits it.
				SurveyForm answers = form.Clone();
				foreach (object item in answers.SurveyFormItems)
					if (item is SurveyForm.SurveyVisitorName) ((SurveyForm.SurveyVisitorName)item).Value = visitor;
				site.SurveyResponse(op.SiteID, chatID, session, answers);

				// The operator's Accept is what makes HasOperatorAcceptedChat true on the next
				// line.
				op.Svc.SendChatSegment(op.Gui, op.AccountID, chatID, visitor, "alice", op.OperatorID, false, SegmentAction.Accept,
					"Hello Vera", 0, 0, ChatAudio.On, SegmentFormat.segmentNormal);
				Assert.True(site.HasOperatorAcceptedChat(chatID, session));
				Assert.True(site.PostChatSegment(chatID, session, "Hi there"));
				bool typing;
				ChatSegment[] toVisitor = site.DespoolPendingChatSegments(op.SiteID, chatID, session, false, out typing);
				Assert.Contains(toVisitor, s => s.HtmlText.Contains("Hello Vera"));
				// The visitor reports the end first, and then the operator sends EndChat.
				site.ReportChatEnded(chatID, session);
				op.Svc.SendChatSegment(op.Gui, op.AccountID, chatID, visitor, "alice", op.OperatorID, false, SegmentAction.EndChat,
					"", 0, 0, ChatAudio.On, SegmentFormat.segmentNormal);
			}

			// This runs after the using block, so the operator has already logged out.
			TickLater(TimeSpan.FromHours(1));	// the visitor's session times out and is saved with its chat
			DataSet saved = null;
			// the stand-in shows a chat's rows as they are written, before the save commits: wait for the whole chat
			for (int i = 0; i < 50 && (saved == null || 0 == saved.Tables[1].Select("Text LIKE '%Hi there%'").Length); i++)
			{
				// The loop polls up to 50 times at 200 ms, about ten seconds in all, and stops
				// once the visitor's line appears in Tables[1].
				Thread.Sleep(200);
				using (OperatorSession op = new OperatorSession("alice"))
				{
					// Null date, site, queue and operator filters leave only the visitor name to
					// narrow the search.
					DataRow[] found = op.Svc.GetChatSummaries(op.Gui, op.OperatorID, null, null, visitor, null, null, null).Tables[0].Select();
					if (found.Length > 0)
						saved = op.Svc.GetChatAndSurveys(op.Gui, (int)found[0]["ChatID"]);
				}
			}
			Assert.Contains(saved.Tables[1].Select(), r => ((string)r["Text"]).Contains("Hi there"));
		}

		[Fact]
		public void OperatorsExchangeAnInstantMessage()
		{
			using (OperatorSession alice = new OperatorSession("alice"))
			using (OperatorSession bob = new OperatorSession("bob"))
			{
				// The value -1 goes in, and the start call is expected to set a new ID through
				// ref.
				int imID = -1;
				alice.Svc.SendIMSegment(alice.Gui, alice.AccountID, alice.OperatorID, "alice", bob.OperatorID, "Lunch?",
					SegmentAction.enumStartIM, true, DateTime.UtcNow, ref imID);
				Assert.NotEqual(-1, imID);
				// Bob passes the same imID, so his reply joins that conversation.
				bob.Svc.SendIMSegment(bob.Gui, bob.AccountID, bob.OperatorID, "bob", alice.OperatorID, "Sure",
					SegmentAction.enumIMSegment, false, DateTime.UtcNow, ref imID);
				Assert.Contains(bob.Svc.SyncGui(bob.Gui).Tables["IMSegments"].Select(), r => r["htmlText"].ToString().Contains("Lunch?"));
				alice.Svc.SendIMSegment(alice.Gui, alice.AccountID, alice.OperatorID, "alice", bob.OperatorID, "",
					SegmentAction.enumEndIM, true, DateTime.UtcNow, ref imID);

				DataSet history;
				alice.Svc.GetIMHistory(alice.Gui, alice.OperatorID, bob.OperatorID, out history);
				Assert.Contains(history.Tables["IMHistory"].Select(), r => r["Text"].ToString().Contains("Sure"));
			}
		}

		[Fact]
		public void SystemAdministratorLogsInAndAddsAnAccount()
		{
			WebSvcMgr svc = new WebSvcMgr();
			// A successful authentication is expected to return seven tables. The first lists
			// accounts by AccountName.
			Assert.Equal(7, svc.AuthenticateSysAdmin("admin", "admin").Tables.Count);
			string name = "Acct" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// A null return means ModifyAccount succeeded, and the check below finds the new name
			// in that list.
			Assert.Null(svc.ModifyAccount(false, null, name));
			Assert.Contains(svc.AuthenticateSysAdmin("admin", "admin").Tables[0].Select(), r => name == (string)r["AccountName"]);
		}
	}
}
