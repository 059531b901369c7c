// Jobs of the operator client (001) as frmMain joins them: the login through LoginForm's call, the
// models through GuiDataManager and GuiChat, the calls through the web service (004); the visitor's
// side goes through RemotedChatInterface, the object the visitor site (002) calls.
using System;
using System.Data;
using System.Threading;
using FenvaLio.VelroRen;
using FenvaLio.VelroRen.MachGUI;
using FenvaLio.VelroRen.WinService;
using MachGUI.WebRefOperatorInterface;
using Xunit;

namespace FenvaLio.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one at a time, so these clients never meet another
	/// "service" test running at the same moment.
	/// </summary>
	[Collection("service")]
	public class ClientTests
	{
		/// <summary>
		/// An operator's client as frmMain.Login and OnServerConnected set it up: logged in through
		/// LoginForm's call, GuiDataManager filled from the login DataSet, the UDPManager's handshake
		/// with the service, then GuiConnected and the first sync; later syncs come, as in the client,
		/// from the service's UDP "sync". Logs out when disposed.
		/// </summary>
		internal class Client : IDisposable
		{
			public VelroRenWebService Ws = new VelroRenWebService();
			public GuiDataManager Data = new GuiDataManager();
			public UDPManager Udp = new UDPManager("VelroRen.Custom.config");
			public GuiOperator Me;
			public Guid Gui;
			public int SiteID, QueueID;
			/// <summary>
			/// Written only by the DataSynced handler; the first test expects 1 after its own
			/// OnSyncLiveData, so nothing before that, the constructor's SyncLiveData included, may
			/// raise the event.
			/// </summary>
			public int DataSyncedCount;

			public Client(string login)
			{
				string sError;
				// The login string fills both credential arguments, and the UDP manager's
				// published IP and port go with it; a null DataSet fails the test with sError as
				// its message.
				DataSet ds = LoginForm.CallOperatorLogin(WebServiceTests.Url, "Demo", login, login, Udp.PublishedIP, Udp.UDPManagerEP.Port, out sError);
				Assert.True(null != ds, sError);
				// Rows[0] throws on an empty Authentication table; every timeout, port and GUID
				// below comes from this one row.
				DataRow auth = ds.Tables["Authentication"].Rows[0];
				Data.AccountID = (int)auth["AccountID"];
				Data.AccountName = "Demo";
				// Our own operator enters the model with the login's availability and Unavailable
				// as the previous one, then is set to NotInQueue.
				Me = Data.AddNewOperator((int)auth["OperatorID"], login, (bool)auth["IMAvail"],
					(OperatorAvailability)(int)auth["Availability"], OperatorAvailability.Unavailable, (bool)auth["IsAccountAdmin"]);
				Me.Availability = OperatorAvailability.NotInQueue;
				Data.OperatorID = Me.OperatorID;
				// This GUID identifies the client in every later web service call and is also the
				// one given to Data and Udp.
				Me.ClientGuiGuid = Gui = (Guid)auth["GuiGuid"];
				// SiteID ends as the last row's site and QueueID as the last queue seen: rows
				// (site 1, queue 10) then (site 1, no queue) leave 1 and 10.
				foreach (DataRow row in ds.Tables["MySitesAndQueues"].Rows)
				{
					SiteID = (int)row["SiteID"];
					Data.AddSiteToSiteMgr(SiteID, (string)row["SiteName"], (bool)row["Validated"]);
					Me.AddSiteSC(SiteID, (bool)row["IsSiteAdmin"]);
					if (DBNull.Value == row["QueueID"])
						continue;
					QueueID = (int)row["QueueID"];
					Data.AddQueueToSiteMgr(SiteID, QueueID, (string)row["QueueName"]);
					Me.AddQueueSC(SiteID, QueueID, (bool)row["IsSiteAdmin"], DBNull.Value != row["ActiveQueue"]);
				}
				// One row per other operator and site, with an optional queue; the tests find bob
				// here through GetOperatorByLogin.
				foreach (DataRow row in ds.Tables["OtherOperatorsSitesAndQueues"].Rows)
				{
					GuiOperator op = Data.AddNewOperator((int)row["OperatorID"], (string)row["OperatorLogin"], (bool)row["IMAvail"],
						(OperatorAvailability)(int)row["Availability"], (OperatorAvailability)(int)row["PrevAvailability"], (bool)row["IsAcctAdmin"]);
					SiteSecurityContext ssc = op.AddSiteSC((int)row["SiteID"], (bool)row["IsSiteAdmin"]);
					if (DBNull.Value != row["QueueID"])
						ssc.AddQueueSC(op.OperatorID, (int)row["QueueID"], DBNull.Value != row["ActiveQueue"]);
				}
				Data.WebSvcUrl = Ws.Url = WebServiceTests.Url;
				Data.GuiGuid = Gui;
				Data.DataSynced += delegate { DataSyncedCount++; };

				ManualResetEvent connected = new ManualResetEvent(false);
				// Both handlers are attached before Udp.Start, so a quick handshake cannot raise
				// ServerConnected before anyone listens.
				Udp.ServerConnected += delegate { connected.Set(); };
				// This event can fire off the test's thread, so it goes through Sync and its lock.
				Udp.LiveDataToSync += delegate(object sender, EventArgs e) { Sync(); };
				// new TimeSpan(long) takes 100 ns ticks, so these columns are tick counts:
				// 300000000 would be 30 seconds.
				Udp.PrimeFirewallTimeoutPeriod = new TimeSpan((long)auth["InitTimeout"]);
				Udp.GuiGuid = Gui;
				Udp.ServerTimeoutPeriod = new TimeSpan((long)auth["ServerTimeout"]);
				Udp.ServerHeartbeatInterval = new TimeSpan((long)auth["HeartbeatInterval"]);
				Udp.Start(new System.Net.IPEndPoint(System.Net.IPAddress.Parse((string)auth["PublishedListeningIP"]), (int)auth["ServerPort"]));
				// Waits up to 10000 ms for ServerConnected; a timeout fails the constructor and
				// with it the test.
				Assert.True(connected.WaitOne(10000));

				DataSet dsLive;
				Assert.True(Ws.GuiConnected(Gui, out dsLive, out sError), sError);
				int nSessions, nNewSessions, nPages;
				System.Collections.ArrayList arNew = new System.Collections.ArrayList(), arUpdated = new System.Collections.ArrayList(),
					arDeleted = new System.Collections.ArrayList(), arChats = new System.Collections.ArrayList(), arAdmin = new System.Collections.ArrayList();
				// The counts and lists SyncLiveData fills are not used.
				Data.SyncLiveData(dsLive, false, false, out nSessions, out nNewSessions, out nPages, ref arNew, ref arUpdated, ref arDeleted, ref arChats, ref arAdmin);
			}

			/// <summary>Signs into (or out of) the seeded queue, as the queue node's menu does.</summary>
			public void SignIntoQueue(bool bActive)
			{
				string sError;
				// Any error text from the service fails the test; only after that is the local
				// model marked the same way, without waiting for a sync.
				Ws.SetOperatorActiveQueueStatus(Gui, Data.AccountID, Me.OperatorID, SiteID, QueueID, bActive, out sError);
				Assert.Null(sError);
				Me.UpdateOperatorActiveQueueSCStatus(SiteID, QueueID, bActive);
			}

			/// <summary>GuiDataManager.OnSyncLiveData, one at a time (the service's UDP "sync" calls it too).</summary>
			public void Sync()
			{
				// The lock keeps this from overlapping the call the UDP handler makes; direct
				// OnSyncLiveData calls bypass it.
				lock (Data)
					Data.OnSyncLiveData(this, EventArgs.Empty);
			}

			/// <summary>Syncs until the condition holds (up to 10 s).</summary>
			public void SyncUntil(Func<bool> condition)
			{
				// Up to 100 rounds of sync plus a 100 ms sleep, about 10 s; once the condition
				// holds, the sleep is skipped. If it first holds after the third sync, the loop
				// has slept twice.
				for (int i = 0; i < 100 && !condition(); i++)
				{
					Sync();
					if (!condition())
						Thread.Sleep(100);
				}
				// The condition runs once more here, so a captured variable it assigns, like
				// GetSession's out argument, keeps the value from this last call.
				Assert.True(condition());
			}

			/// <summary>SendChatSegment as frmMain.SendSystemChatSegment and OnSendChatSegment make it.</summary>
			public void Send(GuiChat chat, SegmentAction action, bool bPrivate, string sText, GuiOperator target)
			{
				// Null from SendChatSegment counts as success; the action goes as its int value,
				// and a missing target as operator 0.
				Assert.Null(Ws.SendChatSegment(Gui, Data.AccountID, chat.ChatID, chat.ChatName, Me.OperatorLogin, Me.OperatorID,
					bPrivate, (int)action, sText, null == target ? 0 : target.OperatorID, 0, 1, 3));
			}

			public GuiChat Chat(int chatID)
			{
				foreach (GuiChat chat in Data.GetAllChats())
					if (chatID == chat.ChatID)
						return chat;
				return null;
			}

			public void Dispose()
			{
				// Closes the UDP link, then logs the operator out under the login's GUID.
				Udp.Close();
				Ws.OperatorLogout(Gui, Me.OperatorID, null);
			}
		}

		/// <summary>A visitor on the seeded site, browsing and (optionally) asking for a chat.</summary>
		internal class Visitor
		{
			public RemotedChatInterface Site = new RemotedChatInterface();
			public Guid Browser = Guid.NewGuid(), Session = Guid.NewGuid();
			public int SiteID, ChatID;
			/// <summary>
			/// Six hex digits of a new GUID ("N" format has no hyphens) give each visitor its own
			/// name.
			/// </summary>
			public string Name = "Vera" + Guid.NewGuid().ToString("N").Substring(0, 6);
			private BrowserCapabilities m_Caps = new BrowserCapabilities(false, false, "Chrome", true, false,
				"Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");

			public Visitor(int siteID)
			{
				SiteID = siteID;
				Site.CreateNewSession(siteID, true, Browser, Session, "127.0.0.1", m_Caps, DateTime.UtcNow);
				// Only the details call is checked; CreateNewSession's result is not.
				Assert.True(Site.UpdateSessionDetails(siteID, Session, "1280x1024", "http://shop.example/products.html", "", "Products", "", ""));
			}

			/// <summary>The pre-chat survey answered with the visitor's name.</summary>
			public void AskForChat(int queueID)
			{
				object newSession;
				SurveyForm form;
				ChatID = Site.InitChat(SiteID, queueID, Browser, "127.0.0.1", m_Caps, Session, out newSession, out form);
				Assert.NotEqual(0, ChatID);
				// The answers go on a clone of the returned form; only visitor-name items get a
				// value, and the rest go back unchanged.
				SurveyForm answers = form.Clone();
				foreach (object item in answers.SurveyFormItems)
					if (item is SurveyForm.SurveyVisitorName)
						((SurveyForm.SurveyVisitorName)item).Value = Name;
				Site.SurveyResponse(SiteID, ChatID, Session, answers);
			}

			/// <summary>What the chat window shows next (text of the segments despooled).</summary>
			public string Read(bool bTyping, out bool bOperatorTyping)
			{
				string s = "";
				// Joins the HTML text of the segments one call hands back; bTyping goes out as the
				// visitor's typing flag.
				foreach (ChatSegment seg in Site.DespoolPendingChatSegments(SiteID, ChatID, Session, bTyping, out bOperatorTyping))
					s += seg.HtmlText;
				return s;
			}

			public string Read()
			{
				bool bOperatorTyping;
				return Read(false, out bOperatorTyping);
			}
		}

		[Fact]
		public void LoginThroughLoginFormAndSyncThroughGuiDataManager()
		{
			using (Client alice = new Client("alice"))
			{
				Assert.Equal("Demo Site", alice.Data.GetSiteName(alice.SiteID));
				Assert.Equal("Support", alice.Data.GetQueueName(alice.SiteID, alice.QueueID));
				Assert.NotNull(alice.Data.GetOperatorByLogin("bob"));
				// Called directly, not through Sync, and expected to raise DataSynced once.
				alice.Data.OnSyncLiveData(this, EventArgs.Empty);
				Assert.Equal(1, alice.DataSyncedCount);
			}
		}

		[Fact]
		public void VisitorAppearsWithPagesAndBrowser()
		{
			using (Client alice = new Client("alice"))
			{
				Visitor visitor = new Visitor(alice.SiteID);
				GuiSiteSession session = null;
				// GetSession fills session as it is evaluated; PageCount above 0 waits until page
				// data for the visitor reaches alice's model.
				alice.SyncUntil(() => alice.Data.GetSession(visitor.Session, out session) && session.PageCount > 0);
				Assert.Equal(alice.SiteID, session.SiteID);
				Assert.Equal("127.0.0.1", session.ClientIP);
				Assert.Contains("Chrome", session.UserAgent);
			}
		}

		[Fact]
		public void VisitorIsInvitedAndDeclines()
		{
			using (Client alice = new Client("alice"))
			{
				Visitor visitor = new Visitor(alice.SiteID);
				// Null means the invitation went out; the site then holds InviteForChat for the
				// session, and after the refusal only NOOP.
				Assert.Null(alice.Ws.InviteChat(alice.Gui, alice.Data.AccountID, alice.SiteID, visitor.Session, alice.Me.OperatorID));
				Assert.Equal(MonitorCommand.InviteForChat, visitor.Site.CheckSessionForMonitorCommands(alice.SiteID, visitor.Session));
				visitor.Site.ReportChatInvitationResponse(alice.SiteID, visitor.Session, false);
				Assert.Equal(MonitorCommand.NOOP, visitor.Site.CheckSessionForMonitorCommands(alice.SiteID, visitor.Session));
			}
		}

		[Fact]
		public void ChatIsAcceptedCoachedTransferredAndEnded()
		{
			using (Client alice = new Client("alice"))
			using (Client bob = new Client("bob"))
			{
				// bob signs in too, because the transfer check below needs him active in this
				// queue.
				alice.SignIntoQueue(true);
				bob.SignIntoQueue(true);
				Visitor visitor = new Visitor(alice.SiteID);
				visitor.AskForChat(alice.QueueID);
				// The longest-waiting unaccepted chat has to be this visitor's, so no older
				// unaccepted chat may be waiting in the queue.
				alice.SyncUntil(() => null != alice.Data.GetLongestWaitingUnacceptedChat());
				GuiChat chat = alice.Data.GetLongestWaitingUnacceptedChat();
				Assert.Equal(visitor.ChatID, chat.ChatID);

				// Accept (OnAcceptChat), then bob coaches and leaves (OnJoinChatAsCoach, OnEndChat with two operators)
				alice.Send(chat, SegmentAction.Accept, false, "Welcome to Demo Site.", null);
				alice.SyncUntil(() => chat.BeenAccepted && chat.ChatOwner == alice.Me);
				Assert.True(visitor.Site.HasOperatorAcceptedChat(visitor.ChatID, visitor.Session));
				// bob learns of the chat only through his own syncs, so Chat can return null until
				// then.
				bob.SyncUntil(() => null != bob.Chat(visitor.ChatID) && bob.Chat(visitor.ChatID).BeenAccepted);
				GuiChat bobsChat = bob.Chat(visitor.ChatID);
				bob.Send(bobsChat, SegmentAction.JoinChat, true, "bob joined the chat as a coach.", null);
				// Two operators once bob joins as coach, and one again after he leaves.
				alice.SyncUntil(() => 2 == chat.ParticipatingOperatorsIDs.Count);
				bob.Send(bobsChat, SegmentAction.OperatorLeft, true, "bob left the chat.", null);
				alice.SyncUntil(() => 1 == chat.ParticipatingOperatorsIDs.Count);

				// Transfer to bob (OnXFRChat); bob's client accepts it (XfrAccept), alice's leaves
				bob.SyncUntil(() => 1 == bobsChat.ParticipatingOperatorsIDs.Count);
				GuiOperator target = alice.Data.GetOperatorByLogin("bob");
				// Before targeting bob, alice's view of him must show him online and active in
				// this queue.
				Assert.Equal(OperatorAvailability.Online, target.Availability);
				Assert.True(target.IsActiveInQueue(chat.SiteID, chat.QueueID));
				alice.Send(chat, SegmentAction.TransferChat, true, "Transferring chat", target);
				// bob's copy must show the transfer request with him as target; his XfrAccept then
				// turns alice's copy to XfrAccepted with her as the source.
				bob.SyncUntil(() => GuiChatStatus.XfrRequestSent == bobsChat.Status);
				Assert.Equal(bob.Me.OperatorID, bobsChat.TargetOperatorID);
				bob.Send(bobsChat, SegmentAction.XfrAccept, false, "bob accepted chat transfer", bob.Me);
				alice.SyncUntil(() => GuiChatStatus.XfrAccepted == chat.Status);
				Assert.Equal(alice.Me.OperatorID, chat.TransferFromOperatorID);
				alice.Send(chat, SegmentAction.OperatorLeft, false, "alice left the chat.", null);
				bob.SyncUntil(() => 1 == bobsChat.ParticipatingOperatorsIDs.Count && bob.Me == bobsChat.ChatOwner);

				// End (OnEndChat)
				bob.Send(bobsChat, SegmentAction.EndChat, false, "", null);
				alice.SyncUntil(() => GuiChatStatus.WaitingToRemoveChat == chat.Status);
				// The XfrAccept line went out with bPrivate false, so the visitor's text must
				// contain it.
				Assert.Contains("bob accepted chat transfer", visitor.Read());
			}
		}

		[Fact]
		public void ChatLinesPrivateLinesTypingAndUrls()
		{
			using (Client alice = new Client("alice"))
			{
				alice.SignIntoQueue(true);
				Visitor visitor = new Visitor(alice.SiteID);
				visitor.AskForChat(alice.QueueID);
				alice.SyncUntil(() => null != alice.Chat(visitor.ChatID));
				GuiChat chat = alice.Chat(visitor.ChatID);
				alice.Send(chat, SegmentAction.Accept, false, "Welcome", null);

				// Lines both ways; a private line stays with the operators
				alice.Send(chat, SegmentAction.SimpleChat, false, "How can I help?", null);
				alice.Send(chat, SegmentAction.SimpleChat, true, "Note to self", null);
				bool bOperatorTyping;
				// Passing true reports the visitor as typing, which alice's model must show
				// further on.
				string seen = visitor.Read(true, out bOperatorTyping);
				Assert.Contains("How can I help?", seen);
				Assert.DoesNotContain("Note to self", seen);
				Assert.True(visitor.Site.PostChatSegment(visitor.ChatID, visitor.Session, "My order is late"));
				// alice's full chat text must hold the visitor's line and her private note
				// together.
				alice.SyncUntil(() => chat.AllChatText.Contains("My order is late") && chat.AllChatText.Contains("Note to self"));

				// Typing both ways
				alice.SyncUntil(() => chat.VisitorIsTyping);
				string sError;
				Assert.True(alice.Ws.SetOperatorTypingStatus(alice.Gui, alice.Me.OperatorID, chat.ChatID, true, out sError), sError);
				visitor.Read(false, out bOperatorTyping);
				// After SetOperatorTypingStatus, the visitor's next read must report the operator
				// as typing.
				Assert.True(bOperatorTyping);

				// A URL pushed to the visitor's browser, and one sent as a link
				Assert.Null(alice.Ws.SendURL(alice.Gui, alice.Data.AccountID, chat.ChatID, chat.ChatName, "alice", alice.Me.OperatorID,
					chat.SiteID, chat.SessionGuid, "http://shop.example/reset.html", true));
				// The pushed URL is checked as a pending push; the linked one is checked in the
				// text the visitor reads.
				Assert.True(visitor.Site.IsPushPending(alice.SiteID, visitor.Session, visitor.ChatID));
				Assert.Null(alice.Ws.SendURL(alice.Gui, alice.Data.AccountID, chat.ChatID, chat.ChatName, "alice", alice.Me.OperatorID,
					chat.SiteID, chat.SessionGuid, "http://shop.example/faq.html", false));
				Assert.Contains("faq.html", visitor.Read());
				alice.Send(chat, SegmentAction.EndChat, false, "", null);
			}
		}

		[Fact]
		public void AvailabilityAndQueueSignInReachTheOtherOperator()
		{
			using (Client alice = new Client("alice"))
			using (Client bob = new Client("bob"))
			{
				// Looked up once, so the loop passes only if bob's syncs update this same
				// GuiOperator and do not replace it.
				GuiOperator aliceSeenByBob = bob.Data.GetOperatorByLogin("alice");
				string sError;
				foreach (OperatorAvailability avail in new OperatorAvailability[] { OperatorAvailability.Away, OperatorAvailability.BackIn5,
					OperatorAvailability.OutToLunch, OperatorAvailability.AWAY_TIMEDOUT, OperatorAvailability.Online })
				{
					Assert.True(alice.Ws.ChangeOperatorAvailability(alice.Gui, alice.Data.AccountID, alice.Me.OperatorID, (int)avail, out sError), sError);
					// Each change must reach bob before the next one is made, so all five states
					// are seen in turn, ending at Online.
					bob.SyncUntil(() => avail == aliceSeenByBob.Availability);
				}
				alice.SignIntoQueue(true);
				bob.SyncUntil(() => aliceSeenByBob.IsActiveInQueue(alice.SiteID, alice.QueueID));
				alice.SignIntoQueue(false);
				bob.SyncUntil(() => !aliceSeenByBob.IsActiveInQueue(alice.SiteID, alice.QueueID));
			}
		}

		[Fact]
		public void LogoutWithAnActiveChatEndsIt()
		{
			// Declared outside the using block so they can still be read after Dispose.
			int chatID;
			Visitor visitor;
			using (Client alice = new Client("alice"))
			{
				alice.SignIntoQueue(true);
				visitor = new Visitor(alice.SiteID);
				visitor.AskForChat(alice.QueueID);
				alice.SyncUntil(() => null != alice.Chat(visitor.ChatID));
				GuiChat chat = alice.Chat(visitor.ChatID);
				chatID = chat.ChatID;
				alice.Send(chat, SegmentAction.Accept, false, "Welcome", null);
				alice.SyncUntil(() => 1 == alice.Data.GetActiveChats(alice.Me).Count);
				Assert.True(visitor.Site.HasOperatorAcceptedChat(chatID, visitor.Session));
				// frmMain.Logout: leave all active chats (LeaveAllActiveChats), then log out
				foreach (GuiChat active in alice.Data.GetActiveChats(alice.Me))
					alice.Send(active, SegmentAction.EndChat, false, "", null);
			}
			// This runs after Dispose has closed the UDP link and logged alice out.
			Assert.False(visitor.Site.HasOperatorAcceptedChat(chatID, visitor.Session));	// the chat is gone
		}
	}
}
