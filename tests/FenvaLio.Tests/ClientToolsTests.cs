// Jobs of the operator client's tools (IM, chat history, canned responses, survey editor, options, help
// pages) through the client's own classes: its login, its SOAP proxy to the web host, its models.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using FenvaLio.VelroRen;
using FenvaLio.VelroRen.MachGUI;
using FenvaLio.VelroRen.WinService;
using MachGUI.WebRefOperatorInterface;
using Xunit;

namespace FenvaLio.Tests
{
	[Collection("service")]
	public class ClientToolsTests
	{
		/// <summary>An operator logged in as the client logs in (LoginForm) and connected; logs out when disposed.</summary>
		private class Client : IDisposable
		{
			public VelroRenWebService Ws = new VelroRenWebService();
			public DataSet Init;
			public Guid Gui;
			public int AccountID, OperatorID, SiteID, QueueID;
			private bool m_bLoggedOut;

			public Client(string login)
			{
				Ws.Url = WebServiceTests.Url;
				string sError;
				Init = LoginForm.CallOperatorLogin(WebServiceTests.Url, "Demo", login, login, "127.0.0.1", 9, out sError);
				Assert.True(null != Init, sError);
				DataRow auth = Init.Tables["Authentication"].Rows[0];
				Gui = (Guid)auth["GuiGuid"];
				AccountID = (int)auth["AccountID"];
				OperatorID = (int)auth["OperatorID"];
				DataRow q = Init.Tables["MySitesAndQueues"].Select("QueueID IS NOT NULL")[0];
				SiteID = (int)q["SiteID"];
				QueueID = (int)q["QueueID"];
				DataSet ds;
				Assert.True(Ws.GuiConnected(Gui, out ds, out sError), sError);
				// The client's UDP check-in (UDPManager), without which the service ends the session at its next tick
				Svc.LiveDataManager.ClientGuiManager[Gui].ReportGuiUDPCheckin(new IPEndPoint(IPAddress.Loopback, 9));
			}

			/// <summary>Logs out handing over the canned responses to keep (null: keep those stored).</summary>
			public void Logout(DataSet dsCannedResponses)
			{
				m_bLoggedOut = true;
				Assert.Null(Ws.OperatorLogout(Gui, OperatorID, dsCannedResponses));
			}

			public void Dispose()
			{
				if (!m_bLoggedOut)
					Logout(null);
			}
		}

		private static string Marker(string s)
		{
			return s + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
		}

		[Fact]
		public void InstantMessagesGoBothWaysAndIntoTheHistory()
		{
			string sHi = Marker("Lunch?"), sReply = Marker("Sure");
			using (Client alice = new Client("alice"))
			using (Client bob = new Client("bob"))
			{
				string sError;
				int nIMID = -1;
				Assert.Null(alice.Ws.SendIMSegment(alice.Gui, alice.AccountID, alice.OperatorID, "alice", bob.OperatorID, "bob", sHi,
					(int)SegmentAction.systemIMStarted, true, DateTime.UtcNow, ref nIMID));
				Assert.NotEqual(-1, nIMID);

				// bob has no IM window yet: the first message reaches him as BeginOperatorIM, which opens one
				DataTable dtIMs = bob.Ws.SyncLiveData(bob.Gui, out sError).Tables["IMSegments"];
				Assert.Contains(dtIMs.Select(), r => (int)SegmentAction.BeginOperatorIM == (int)r["segmentAction"] && r["htmlText"].ToString().Contains(sHi));

				Assert.Null(bob.Ws.SendIMSegment(bob.Gui, bob.AccountID, bob.OperatorID, "bob", alice.OperatorID, "alice", sReply,
					(int)SegmentAction.systemAddIMSegment, false, DateTime.UtcNow, ref nIMID));
				Assert.Null(alice.Ws.SendIMSegment(alice.Gui, alice.AccountID, alice.OperatorID, "alice", bob.OperatorID, "bob", "",
					(int)SegmentAction.systemEndIMSegment, true, DateTime.UtcNow, ref nIMID));

				DataSet dsHistory;
				Assert.Null(alice.Ws.GetIMHistory(alice.Gui, alice.OperatorID, bob.OperatorID, out dsHistory));
				DataRow[] history = dsHistory.Tables["IMHistory"].Select();
				Assert.Contains(history, r => r["Text"].ToString().Contains(sHi));
				Assert.Contains(history, r => r["Text"].ToString().Contains(sReply));
			}
		}

		[Fact]
		public void ChatHistoryFindsShowsAndDeletesAChat()
		{
			string sVisitor = Marker("Hank").Replace(" ", "");
			string sLine = Marker("My order is late");
			using (Client alice = new Client("alice"))
			{
				string sError;
				Assert.True(alice.Ws.SetOperatorActiveQueueStatus(alice.Gui, alice.AccountID, alice.OperatorID, alice.SiteID, alice.QueueID, true, out sError), sError);
				RemotedChatInterface site = new RemotedChatInterface();
				Guid browser = Guid.NewGuid(), session = Guid.NewGuid();
				BrowserCapabilities caps = new BrowserCapabilities(false, false, "Chrome", true, false, "Mozilla/5.0 Chrome");
				site.CreateNewSession(alice.SiteID, true, browser, session, "127.0.0.1", caps, DateTime.UtcNow);
				object newSession;
				SurveyForm form;
				int nChatID = site.InitChat(alice.SiteID, alice.QueueID, browser, "127.0.0.1", caps, session, out newSession, out form);
				SurveyForm answers = form.Clone();
				foreach (object item in answers.SurveyFormItems)
					if (item is SurveyForm.SurveyVisitorName)
						((SurveyForm.SurveyVisitorName)item).Value = sVisitor;
				site.SurveyResponse(alice.SiteID, nChatID, session, answers);
				alice.Ws.SendChatSegment(alice.Gui, alice.AccountID, nChatID, sVisitor, "alice", alice.OperatorID, false,
					(int)SegmentAction.Accept, "Hello", 0, 0, (int)ChatAudio.On, (int)SegmentFormat.segmentNormal);
				Assert.True(site.PostChatSegment(nChatID, session, sLine));
				site.ReportChatEnded(nChatID, session);
				alice.Ws.SendChatSegment(alice.Gui, alice.AccountID, nChatID, sVisitor, "alice", alice.OperatorID, false,
					(int)SegmentAction.EndChat, "", 0, 0, (int)ChatAudio.On, (int)SegmentFormat.segmentNormal);
			}
			ServiceTests.TickLater(TimeSpan.FromHours(1));	// the visitor's session times out and is saved with its chat

			// The search of ChatHistoryDlg: dates (UTC), name, site, queue and accepting operator
			object oMin = DateTime.UtcNow.AddHours(-1), oMax = DateTime.UtcNow.AddHours(1);
			DataRow found = null;
			for (int i = 0; i < 50 && null == found; i++)
			{
				Thread.Sleep(200);
				using (Client alice = new Client("alice"))
				{
					string sError;
					DataSet ds = alice.Ws.GetChatSummaries(alice.Gui, alice.OperatorID, oMin, oMax, "%" + sVisitor + "%", alice.SiteID, alice.QueueID, alice.OperatorID, out sError);
					found = (null == ds) ? null : ds.Tables[0].Select().FirstOrDefault();
					// the stand-in shows a chat's rows as they are written, before the save commits: wait for the visitor's line
					if (null != found && 0 == alice.Ws.GetChatAndSurveys(alice.Gui, (int)found["ChatID"], out sError).Tables[1].Select("Text LIKE '%" + sLine + "%'").Length)
						found = null;
				}
			}
			Assert.NotNull(found);
			int nStoredID = (int)found["ChatID"];
			using (Client alice = new Client("alice"))
			{
				string sError;
				Assert.Empty(alice.Ws.GetChatSummaries(alice.Gui, alice.OperatorID, oMin, oMax, sVisitor, null, null, alice.OperatorID + 1000, out sError).Tables[0].Rows);

				// Shown as ChatHistoryDlg shows it: the transcript and the pre-chat survey
				DataSet dsChat = alice.Ws.GetChatAndSurveys(alice.Gui, nStoredID, out sError);
				Assert.Null(sError);
				string sHTML = FormatChat.ForDisplay(DateTime.UtcNow - DateTime.UtcNow.ToLocalTime(), dsChat, true);
				Assert.Contains(sLine, sHTML);
				Assert.Contains(sVisitor, sHTML);

				// alice is an account administrator: she may delete it
				Assert.Null(alice.Ws.DeleteChats(alice.Gui, new int[] { nStoredID }));
				Assert.Empty(alice.Ws.GetChatSummaries(alice.Gui, alice.OperatorID, null, null, sVisitor, null, null, null, out sError).Tables[0].Rows);
			}
		}

		/// <summary>The canned responses DataSet that the client hands over at logout (frmMain.BuildCannedResponsesDataSet).</summary>
		private static DataSet LogoutCannedResponses(CannedResponses responses, int nOperatorID)
		{
			frmMain main = (frmMain)FormatterServices.GetUninitializedObject(typeof(frmMain));
			GC.SuppressFinalize(main);	// no window was made, so nothing is to be disposed
			typeof(frmMain).GetField("m_CannedResponses", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, responses);
			return main.BuildCannedResponsesDataSet(nOperatorID);
		}

		[Fact]
		public void CannedResponsesAreSavedAtLogoutAndComeBackAtLogin()
		{
			string sURL = "http://shop.example/" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".html";
			string sText = Marker("One moment please");
			using (Client alice = new Client("alice"))
			{
				CannedResponses responses = new CannedResponses(alice.Init.Tables["CannedResponses"], Shortcut.CtrlShiftF1, Shortcut.CtrlF1, 12);
				CannedResponse text = new CannedResponse(-1, true, "Moment", sText, false);
				CannedResponse url = new CannedResponse(-1, true, "Page", sURL, false);
				responses.AddOperatorCannedResponse(text);
				responses.AddOperatorCannedResponse(url);
				url.IsURL = true;
				url.MoveUp();			// reordered: the URL now comes before the text
				text.Shortcut = true;	// and the text gets a hot key
				alice.Logout(LogoutCannedResponses(responses, alice.OperatorID));
			}
			using (Client alice = new Client("alice"))
			{
				CannedResponses responses = new CannedResponses(alice.Init.Tables["CannedResponses"], Shortcut.CtrlShiftF1, Shortcut.CtrlF1, 12);
				Assert.Contains(responses.OperatorResponsesShortcut.Cast<CannedResponse>(), r => sText == r.ResponseText);
				CannedResponse[] noShortcut = responses.OperatorResponsesNoSC.Cast<CannedResponse>().ToArray();
				CannedResponse url = noShortcut.Single(r => sURL == r.ResponseText);
				Assert.True(url.IsURL);
				Assert.Equal("Page", url.ResponseName);
			}
		}

		[Fact]
		public void SurveyEditorReplacesTheOfflineSurveyThroughItsOwnSlot()
		{
			string sLabel = Marker("Please call me back");
			using (Client alice = new Client("alice"))
			{
				DataSet dsLive = alice.Ws.GetQueueSurvey(alice.Gui, alice.SiteID, alice.QueueID, (int)ChatSurveyType.Offline);
				DataSet dsPreChat = alice.Ws.GetQueueSurvey(alice.Gui, alice.SiteID, alice.QueueID, (int)ChatSurveyType.PreChat);

				// A new top-level check box, checked, as the editor writes it
				DataSet dsNew = dsLive.Copy();
				DataTable dtItems = dsNew.Tables["SurveyItems"];
				DataRow item = dtItems.NewRow();
				item.ItemArray = dtItems.Rows[0].ItemArray;
				item["SurveyItemID"] = 0;
				item["FieldType"] = (int)ChatSurveyFieldType.CheckBoxItem;
				item["FieldLabel"] = sLabel;
				item["Required"] = false;
				item["PrePopulate"] = "Selected";
				item["Sequence"] = dtItems.Rows.Count;
				dtItems.Rows.Add(item);

				// Preview (ManageSurveys uses the offline preview slot) through the visitors' site;
				// a visitor leaving a message meanwhile still gets the live survey
				int slot = (int)ChatSurveyType.OfflineMonitor;
				Assert.True(alice.Ws.AddTempSurvey(alice.Gui, alice.SiteID, alice.QueueID, slot, dsNew));
				string sPage = new WebClient().DownloadString(string.Format("http://127.0.0.1:8080/VelroRenAgentInterface/PreChatSurvey.aspx?siteID={0}&queueID={1}&preview=Yes&previewType={2}",
					alice.SiteID, alice.QueueID, slot));
				Assert.Contains(sLabel, sPage);
				Assert.DoesNotContain(sLabel, new WebClient().DownloadString(string.Format("http://127.0.0.1:8080/VelroRenAgentInterface/PreChatSurvey.aspx?siteID={0}&queueID={1}&preview=Yes&previewType={2}",
					alice.SiteID, alice.QueueID, (int)ChatSurveyType.Offline)));

				// Replace Current Survey, then close the editor
				Assert.True(alice.Ws.MakeTempSurveyLive(alice.Gui, alice.SiteID, alice.QueueID, slot, dsNew));
				alice.Ws.RemoveTempSurvey(alice.Gui, alice.SiteID, alice.QueueID, slot);
				DataRow[] saved = alice.Ws.GetQueueSurvey(alice.Gui, alice.SiteID, alice.QueueID, (int)ChatSurveyType.Offline).Tables["SurveyItems"].Select();
				Assert.Contains(saved, r => sLabel == (string)r["FieldLabel"] && "Selected" == (string)r["PrePopulate"]);
				DataTable dtPreChat = alice.Ws.GetQueueSurvey(alice.Gui, alice.SiteID, alice.QueueID, (int)ChatSurveyType.PreChat).Tables["SurveyItems"];
				Assert.Equal(dsPreChat.Tables["SurveyItems"].Select().Select(r => r["FieldLabel"]), dtPreChat.Select().Select(r => r["FieldLabel"]));

				// The offline survey as it was, for the other tests
				Assert.True(alice.Ws.MakeTempSurveyLive(alice.Gui, alice.SiteID, alice.QueueID, slot, dsLive));
				alice.Ws.RemoveTempSurvey(alice.Gui, alice.SiteID, alice.QueueID, slot);
			}
		}

		[Fact]
		public void SurveyEditorOnAnEmptySurveyOffersNewButNotEdit()
		{
			const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
			using (Client alice = new Client("alice"))
			using (ManageSurveys editor = new ManageSurveys(alice.SiteID, alice.QueueID, ChatSurveyType.PostChat, "Support", "Demo Site", alice.Ws, alice.Gui))
			{
				editor.Show();	// the queue has no post-chat survey: the list holds only the no-items row
				((TabControl)typeof(ManageSurveys).GetField("tabControl1", Private).GetValue(editor)).SelectedIndex = 1;	// the new survey's tab
				ListView list = (ListView)typeof(ManageSurveys).GetField("listViewTempSurvey", Private).GetValue(editor);
				list.Items[0].Selected = true;
				Application.DoEvents();
				Assert.False(((Button)typeof(ManageSurveys).GetField("buttonEdit", Private).GetValue(editor)).Enabled);

				// New opens the dialog as with no selection; it is cancelled once shown
				bool bShown = false;
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.OfType<ManageSurveysInsertNewItem>().ToArray())
					{
						bShown = true;
						f.DialogResult = DialogResult.Cancel;
					}
				};
				timer.Start();
				try
				{
					typeof(ManageSurveys).GetMethod("buttonNew_Click", Private).Invoke(editor, new object[] { null, EventArgs.Empty });
				}
				finally
				{
					timer.Dispose();
				}
				Assert.True(bShown);
			}
		}

		[Fact]
		public void OptionsAreSavedToAndReadFromTheCustomConfig()
		{
			string sDir = Path.Combine(Path.GetTempPath(), "velroren-options-" + Guid.NewGuid().ToString("N"));
			string sCurrent = Environment.CurrentDirectory;
			Directory.CreateDirectory(sDir);
			Environment.CurrentDirectory = sDir;	// the client keeps VelroRen.Custom.config in its working directory
			try
			{
				GuiOptions options = new GuiOptions();
				options[NotificationType.OperatorIM, NotificationMeans.NotifyWnd] = true;
				options[NotificationType.NewChat, NotificationMeans.Flash] = true;
				options.MinimizeOnClose = false;
				options.AwayTimeout = TimeSpan.FromSeconds(600);
				options.SaveOptionsToFile();
				Assert.Equal("YES", ConfigFile.ReadFromConfig("VelroRen.Custom.config", "OperatorIM_NotifyWnd"));

				GuiOptions again = new GuiOptions();
				Assert.True(again[NotificationType.OperatorIM, NotificationMeans.NotifyWnd]);
				Assert.True(again[NotificationType.NewChat, NotificationMeans.Flash]);
				Assert.False(again[NotificationType.NewChat, NotificationMeans.Sound]);
				Assert.False(again.MinimizeOnClose);
				Assert.Equal(600, again.AwayTimeout.TotalSeconds);
			}
			finally
			{
				Environment.CurrentDirectory = sCurrent;
				Directory.Delete(sDir, true);
			}
		}

		[Fact]
		public void HelpPagesAreBesideTheClient()
		{
			string sDir = Path.GetDirectoryName(typeof(frmMain).Assembly.Location);
			foreach (string sPage in new string[] { "OperatorQuickstart.htm", "IconList.htm" })
				Assert.Contains("<html>", File.ReadAllText(Path.Combine(Path.Combine(sDir, "Readme"), sPage)));
		}
	}
}
