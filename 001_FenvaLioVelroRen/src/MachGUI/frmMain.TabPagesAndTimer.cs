/*
 * Forwards chat control events to the VelroRen web service, builds the form's tab pages with their
 * embedded browser controls, wires the UDP and data managers, and drives the repeating GUI timer.
 * Each web service call creates a fresh proxy on WebSvcUrl and runs only while a FullLock on
 * m_OperatorMe is held. Failures go to the trace, and SOAP and web failures also go to the event
 * log. LoadBrowserHTML relies on the style table and the blank browser documents that InitTabPages
 * sets up. The timer tick updates session rows and away status on one tick in every
 * m_nTicksPerUpdate and animates the server icon on every tick. Connection failures reported by
 * the UDP manager queue a Logout on the form's thread.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net;
using System.Linq;
using System.Resources;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Media;
using System.Net.NetworkInformation;
using AxSHDocVw;
using mshtml;
using MachGUI.WebRefOperatorInterface;

namespace FenvaLio.VelroRen.MachGUI
{
	/// <summary>
	/// frmMain: An operator client to the GUI, displaying sessions, pages, chat, co-browse windows, and administration windows.
	/// </summary>
	public partial class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Called when a chat segment needs to be sent to the UDP component
		/// </summary>
		private void OnSendChatSegment(object sender, GuiChatControl.ChatEventArgs e)
		{
			// sResult holds the service's return text. Any non-null value is treated as an error
			// and logged below as warning 1102, while null means the call either succeeded or was
			// never made.
			string sResult = null;
			VelroRenWebService ws = new VelroRenWebService();
			ws.Url = this.WebSvcUrl;
			string sMethod = "frmMain.OnSendChatSegment()";
			// The service is called only if the lock on m_OperatorMe is obtained within
			// LOCK_TIMEOUT; otherwise nothing is sent, sResult stays null and nothing is logged.
			FullLock dbcs_lock = new FullLock(sMethod, true, true, false, LOCK_TIMEOUT, m_OperatorMe);
			if(dbcs_lock.IsLocked)
				try
				{
					// Fire and Forget!
					sResult = ws.SendChatSegment(m_OperatorMe.ClientGuiGuid, m_OperatorMe.AccountID, e.ChatID, e.ChatName, e.From, m_OperatorMe.OperatorID, e.Private, 6, e.Message, 0, 0, 1, e.Private ? 1 : 0);
				}
				catch(SoapException sex)
				{
					// SOAP faults are logged with event ID 1100 and transport failures with 1101.
					// Any other exception goes only to the trace, and none of them sets sResult.
					string msg = "The web service failed using URL:\r\n" + ws.Url + "\r\n\r\nSoapException:\r\n" + ws.Url + "\r\n" + sex.ToString();
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, msg, EventLogEntryType.Warning, 1100);
					Trace.WriteLine(msg);
				}
				catch(WebException wex)
				{
					string msg = "The web service failed using URL:\r\n" + ws.Url + "\r\n\r\nWebException:\r\n" + wex.ToString();
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, msg, EventLogEntryType.Warning, 1101);
					Trace.WriteLine(msg);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("The web service failed using URL:\r\n" + ws.Url + "\r\n\r\nException:\r\n" + ex.ToString());
				}
			// Unlock runs whether or not the lock was obtained, and before the result is logged,
			// so the event log write happens outside the lock.
			dbcs_lock.Unlock();
			if(sResult != null)
			{
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, sResult, EventLogEntryType.Warning, 1102); 
				Trace.WriteLine(sResult);
			}
		}
		
		/// <summary>
		/// Called when the client is sending a typing status change for this client.
		/// </summary>
		private void OnTypingStatus(object sender, GuiChatControl.TypingStatusEventArgs e)
		{
			// Follows the same pattern as OnSendChatSegment, except that the service returns its
			// error text through the out parameter instead of as the return value.
			VelroRenWebService ws = new VelroRenWebService();
			ws.Url = this.WebSvcUrl;
			string sResult = null;
			string sMethod = "frmMain.OnTypingStatus()";
			FullLock dbcs_lock = new FullLock(sMethod, true, true, false, LOCK_TIMEOUT, m_OperatorMe);
			if(dbcs_lock.IsLocked)
				try
				{
					// Fire and forget.
					ws.SetOperatorTypingStatus(m_OperatorMe.ClientGuiGuid,
					                           m_OperatorMe.OperatorID,
					                           e.ChatID,
					                           e.Typing,
					                           out sResult);
				}
				catch(SoapException sex)
				{
					string msg = "The web service failed using URL:\r\n" + ws.Url + "\r\n\r\nSoapException:\r\n" + ws.Url + "\r\n" + sex.ToString();
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, msg, EventLogEntryType.Warning, 1100);
					Trace.WriteLine(msg);
				}
				catch(WebException wex)
				{
					string msg = "The web service failed using URL:\r\n" + ws.Url + "\r\n\r\nWebException:\r\n" + wex.ToString();
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, msg, EventLogEntryType.Warning, 1101);
					Trace.WriteLine(msg);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("The web service failed using URL:\r\n" + ws.Url + "\r\n\r\nException:\r\n" + ex.ToString());
				}
			dbcs_lock.Unlock();
			if(sResult != null)
			{
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, sResult, EventLogEntryType.Warning, 1102);
				Trace.WriteLine(sResult);
			}
			return;
		}

		/// <summary>
		/// Called when a URL should be sent or pushed
		/// </summary>
		private void OnPushURL(object sender, GuiChatControl.PushURLEventArgs e)
		{
            // The bool returned by PushURL is ignored here; the outcome is only traced.
            PushURL(e.ChatID, e.ChatName, e.SiteID, e.SessionGuid, e.URL, e.Push);
		}

		/// <summary>
		/// Returns true when sResult is null. The whole try/catch/finally sits under the IsLocked
		/// check, so if the lock is not obtained, no call is made and the method returns true. A
		/// caught exception also leaves sResult null.
		/// </summary>
		private bool PushURL(int nChatID, string sChatName, int nSiteID, Guid guidSession, string sURL, bool bPush)
		{
            string sResult = null;
			VelroRenWebService ws = new VelroRenWebService();
			ws.Url = this.WebSvcUrl;
			string sMethod = "frmMain.PushURL()";
			FullLock dbcs_lock = new FullLock(sMethod, true, true, false, LOCK_TIMEOUT, m_OperatorMe);
			if(dbcs_lock.IsLocked)
				try
				{
                    // bPush chooses between pushing the visitor to sURL and sending it as a link,
                    // as the trace text below words it.
                    sResult = ws.SendURL(m_OperatorMe.ClientGuiGuid,
                        m_OperatorMe.AccountID,
                        nChatID,
                        sChatName,
                        m_OperatorMe.OperatorLogin,
                        m_OperatorMe.OperatorID,
                        nSiteID,
                        guidSession, 
                        sURL, bPush);
				}
				catch(Exception ex)
				{
					Trace.WriteLine(ex.ToString());
				}
				finally
				{
					dbcs_lock.Unlock();
					if(sResult != null)
						Trace.WriteLine("frmMain.OnPushURL() - Error:\r\n" + sResult);
					else
                        Trace.WriteLine(string.Format("frmMain.OnPushURL() - Successfully {0}{1}",
                            bPush ? " pushed to URL:  " : " sent URL link:  ", sURL));
			    }
            return sResult == null;
        }

		/// <summary>
		/// Replaces the browser's whole content with sHTML. The document is cleared, the m_htStyles
		/// table is applied, and the HTML is wrapped in a new Div appended at the end of the body.
		/// Nothing is done before m_bInitialized is set.
		/// </summary>
		private void LoadBrowserHTML(AxWebBrowser browser, string sHTML)
		{
			if(m_bInitialized)
			{
				IHTMLDocument2 doc = ClearBrowser(browser);
				SetStylesOnBrowserControl(browser, m_htStyles);
				IHTMLElement div = doc.createElement("Div");
				div.innerHTML = sHTML;
				IHTMLElement2 body = (IHTMLElement2)doc.body;
				body.insertAdjacentElement("BeforeEnd", div);
			}
			else
				Trace.WriteLine("Unable to navigate the browser control before initialization is finished");
		}

		/// <summary>
		/// Opening the current document with "replace" and closing it at once leaves an empty
		/// document in place of the old one. Returns that document, or null when not yet
		/// initialized or when the browser has no document.
		/// </summary>
		private IHTMLDocument2 ClearBrowser(AxWebBrowser browser)
		{
			IHTMLDocument2 doc = null;
			if(m_bInitialized)
			{
				doc = (IHTMLDocument2)browser.Document;
				if(doc != null)
				{
					doc.open("text/html", "replace", null, null);
					doc.close();
				}
			}
			else
				Trace.WriteLine("Unable to clear the browser control before initialization is finished");
			return doc;
		}
		
		/// <summary>
		/// Builds the chat, co-browse and chat history pages. The chat history page stays in the
		/// tab control only while it is set up and loaded, and is removed at the end.
		/// </summary>
		private void InitTabPages()
		{
			ResourceManager resources = new ResourceManager(typeof(frmMain));

			// Chat History tab
			m_TabPages.TabPages.Add(m_tpChatHistory);
			// Selecting pages from the last index down to 0 makes each page, chat history
			// included, the selected tab once, and leaves the first page selected.
			for(int i = m_TabPages.TabPages.Count - 1; i >= 0; i--)
				m_TabPages.SelectedTab = m_TabPages.TabPages[i];

			// Chat tab
			m_ChatCtrl = new GuiChatControl(ref m_Options, "m_ChatCtrl", 0, 0, 100, 100);
			m_ChatCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			m_ChatCtrl.SendingText += new GuiChatControl.ChatEventHandler(OnSendChatSegment);
			m_ChatCtrl.TypingStatus += new GuiChatControl.TypingStatusEventHandler(OnTypingStatus);
			m_ChatCtrl.PushURL += new GuiChatControl.PushURLEventHandler(OnPushURL);
			m_tpChat.Controls.Add(m_ChatCtrl);

			//
			// m_CoBrowser
			//
			((System.ComponentModel.ISupportInitialize)(this.m_CoBrowser)).BeginInit();
			this.m_CoBrowser.ContainingControl = this;
			this.m_CoBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_CoBrowser.Enabled = true;
			this.m_CoBrowser.Location = new System.Drawing.Point(0, 0);
			this.m_CoBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_CoBrowser.OcxState")));
			this.m_CoBrowser.Size = new System.Drawing.Size(296, 169);
			this.m_CoBrowser.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.OnBeforeNavigate2);
			this.m_CoBrowser.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.OnNavigateComplete2);
			this.m_tpCoBrowse.Controls.Add(this.m_CoBrowser);	
			((System.ComponentModel.ISupportInitialize)(this.m_CoBrowser)).EndInit();
			//
			// CoBrowse Tab
			//
			this.m_CoBrowser.RegisterAsDropTarget = false;
			// Navigating to about:blank gives the browser a document, which ClearBrowser and
			// SetStylesOnBrowserControl cast from browser.Document. oEmpty passes null for each
			// optional argument.
			object oEmpty = null;
			this.m_CoBrowser.Navigate("about:blank", ref oEmpty, ref oEmpty, ref oEmpty, ref oEmpty);

			//
			// panelBrowserURL2
			//
			this.m_txtURL.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_txtURL.ReadOnly = true;
			this.panelBrowserURL2.BackColor = System.Drawing.Color.LightSteelBlue;
			this.panelBrowserURL2.Controls.
				Add(this.m_txtURL);
			this.panelBrowserURL2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBrowserURL2.Location = new System.Drawing.Point(0, 169);
			this.panelBrowserURL2.Size = new System.Drawing.Size(296, 24);
			this.m_tpCoBrowse.Controls.
				Add(this.panelBrowserURL2);

			// GlassBarrierOpacity sets the barrier's opacity. A missing key, or text that
			// double.Parse rejects, keeps the default .01. For example "0.25" gives 0.25, while
			// "abc" leaves .01. Parsing follows the current culture.
			string sTransparency = ConfigFile.ReadFromConfig(CONFIG_FILE, "GlassBarrierOpacity");
			double dOpacity = .01;
			if(sTransparency != null)
			{
				try
				{
					dOpacity = double.Parse(sTransparency);
				}
				catch(Exception)
				{}
			}
			// The glass barrier is a borderless top-level form owned by this form and kept out of
			// the taskbar. It is created hidden here.
			m_frmGlassBarrier = new Form();
			m_frmGlassBarrier.Hide();
			m_frmGlassBarrier.Opacity = dOpacity;
			m_frmGlassBarrier.BackColor = System.Drawing.Color.LightCyan;
			m_frmGlassBarrier.Name = "m_frmGlassBarrier";
			m_frmGlassBarrier.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			m_frmGlassBarrier.ShowInTaskbar = false;
			m_frmGlassBarrier.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			// Its position is the co-browse page's client origin converted to screen coordinates,
			// and its size is the page's client size, both as they are at this moment.
			m_frmGlassBarrier.Location = m_tpCoBrowse.PointToScreen(m_tpCoBrowse.ClientRectangle.Location);
			m_frmGlassBarrier.Size = m_tpCoBrowse.ClientSize;
			m_frmGlassBarrier.TopLevel = true;
			m_frmGlassBarrier.Owner = this;
			m_frmGlassBarrier.Activated += new EventHandler(this.OnGlassBarrierActivated);

			//
			// m_ChatHistory
			//
			((System.ComponentModel.ISupportInitialize)(this.m_ChatHistory)).BeginInit();
			this.m_ChatHistory.ContainingControl = this;
			this.m_ChatHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_ChatHistory.Enabled = true;
			this.m_ChatHistory.Location = new System.Drawing.Point(0, 0);
			this.m_ChatHistory.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_ChatHistory.OcxState")));
			this.m_ChatHistory.Size = new System.Drawing.Size(296, 169);
			this.m_tpChatHistory.Controls.Add(this.m_ChatHistory);	
			((System.ComponentModel.ISupportInitialize)(this.m_ChatHistory)).EndInit();
			//
			// ChatHistory Tab
			//
			this.m_ChatHistory.RegisterAsDropTarget = false;
			this.m_ChatHistory.Navigate("about:blank", ref oEmpty, ref oEmpty, ref oEmpty, ref oEmpty);
			// m_htStyles is filled here, before LoadChatHistory runs below.
			InitStylesForBrowserCtrl();

			//
			// m_TabPages
			//
			m_tpChat.ImageIndex = IMG_CHAT_TAB;
			m_tpSessionPages.ImageIndex = IMG_PAGE_DETAILS_TAB; 
			m_tpCoBrowse.ImageIndex = IMG_CO_BROWSE_TAB;
			m_tpChatHistory.ImageIndex = IMG_CHAT_HISTORY_TAB;

			// History is loaded while its page is still in the tab control. The page is then
			// removed and the first remaining page is selected.
			LoadChatHistory(null);
			m_TabPages.TabPages.Remove(m_tpChatHistory);
			m_TabPages.SelectedTab = m_TabPages.TabPages[0];
		}

		private void InitStylesForBrowserCtrl()
		{
			m_htStyles = SmartStyles.Styles();
		}

		/// <summary>
		/// Reuses the document's first stylesheet after emptying it, or creates one if there is
		/// none. It then adds one rule per Hashtable entry, with the key as selector and the value
		/// as style text; -1 appends each rule at the end. Rule order follows the Hashtable's
		/// enumeration order. Any exception, such as a null document, is traced and swallowed.
		/// </summary>
		private void SetStylesOnBrowserControl(AxWebBrowser browser, Hashtable htStyles)
		{
			try
			{
				IHTMLDocument2 doc = (IHTMLDocument2)browser.Document;
				IHTMLStyleSheet css;
				if(doc.styleSheets.length == 0)
					css = doc.createStyleSheet("style.css", 0);
				else
				{
					object index = 0;
					css = (IHTMLStyleSheet)doc.styleSheets.item(ref index);
					// Rule 0 is removed repeatedly until none remain, since each removal shifts
					// the remaining rules down.
					while(css.rules.length > 0)
						css.removeRule(0);
				}
				foreach(DictionaryEntry entry in htStyles)
					css.addRule(entry.Key as string, entry.Value as string, -1);
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}
		
		/// <summary>
		/// Whenever the barrier is activated, this form activates itself instead.
		/// </summary>
		private void OnGlassBarrierActivated(object sender, EventArgs e)
		{
			Activate();
		}

		/// <summary>
		/// Initializes the UDPManager, which abstracts the communications between the server and the Operator GUI
		/// </summary>
		private void InitUDPManager(bool bTraceUDP)
		{
			m_UDPMgr.TraceUDP = bTraceUDP;
			Trace.WriteLine("GUI - Tracing UDP: " + bTraceUDP.ToString());
			// The closed, timed-out and firewall-failure events are handled at the end of this
			// file, and each of those handlers queues a Logout.
			m_UDPMgr.ServerConnectionClosed += new UDPManager.ServerConnectionClosedEventHandler(this.OnServerConnectionClosed);
			m_UDPMgr.ServerTimedOut += new UDPManager.ServerTimedOutEventHandler(this.OnServerTimedOut);
			m_UDPMgr.FirewallPrimeFailed += new UDPManager.FirewallPrimeFailedEventHandler(this.OnFirewallPrimeFailed);
			m_UDPMgr.ServerConnected += new UDPManager.ServerConnectedEventHandler(this.OnServerConnected);
		}

		/// <summary>
		/// Initializes the Operator Data Manager which abstracts the web services and datasets required by the Operator GUI
		/// </summary>
		private void InitDataManager()
		{
			m_DataMgr.DataSynced += new GuiDataManager.DataSyncedEventHandler(this.OnDataSynced);
			// Live data from the UDP manager goes straight to the data manager's OnSyncLiveData,
			// and the data manager reports back to this form through DataSynced.
			m_UDPMgr.LiveDataToSync += new UDPManager.LiveDataToSyncEventHandler(m_DataMgr.OnSyncLiveData);
			m_DataMgr.AccountName = m_OperatorMe.AccountName;
		}

		/// <summary>
		/// Rebuilds the administration menu with the queue forms of the given sites
		/// </summary>
		private void InitAdministratorMenu(MenuItem miParent, MenuItem miAdmin, ArrayList arSites, GuiDataManager DataMgr)
		{
			// Remove any currently attached item
			ArrayList arRemovables = new ArrayList();
			// The search matches the m_miAdministration field, not the miAdmin argument. A match,
			// and a "-" item just before it, are collected and then removed after the loop, so the
			// collection is not changed while being indexed.
			for(int i = 0; i < miParent.MenuItems.Count; i++)
			{
				MenuItem menuItem = miParent.MenuItems[i];
				if(menuItem.Equals(m_miAdministration))
				{
					arRemovables.Add(menuItem);
					if(i > 0)
					{
						menuItem = miParent.MenuItems[i-1];
						if(menuItem.Text.Equals("-"))
							arRemovables.Add(menuItem);
					}
				}
			}
			if(arRemovables.Count > 0)
			{
				foreach(MenuItem mItem in arRemovables)
					miParent.MenuItems.Remove(mItem);
			}
			// With no sites, the administration item stays removed and miAdmin keeps its old
			// children.
			if(arSites.Count > 0)
			{
				// repopulate it
				miAdmin.MenuItems.Clear();
				// Each site gets a "<site name> - Queue forms" submenu with one item per queue,
				// each holding Pre Chat and Offline items that carry the ChatQueue. For example,
				// sites 3 and 7, where only 3 has two queues, yield one site submenu with two
				// queue items; site 7 is left out.
				foreach(int nSiteID in arSites)
				{
					string sSite = DataMgr.GetSiteName(nSiteID);
					ArrayList arQueues = DataMgr.GetChatQueuesBySite(nSiteID);
					MenuItem miQueue = new MenuItem(sSite + " - Queue forms");
					foreach(ChatQueue oQueue in arQueues)
					{
						MenuItem miParticularQueue = new MenuItem(oQueue.QueueName);
						SmartMenuItem smiAdministerPreChatSurvey = new SmartMenuItem("Pre Chat", new EventHandler(this.OnAdministerPreChatSurvey), oQueue);
						miParticularQueue.MenuItems.Add(smiAdministerPreChatSurvey);
						SmartMenuItem smiAdministerOfflineSurvey = new SmartMenuItem("Offline", new EventHandler(this.OnAdministerOfflineSurvey), oQueue);
						miParticularQueue.MenuItems.Add(smiAdministerOfflineSurvey);
						miQueue.MenuItems.Add(miParticularQueue);
					}
					if(miQueue.MenuItems.Count > 0)
						miAdmin.MenuItems.Add(miQueue);
				}
				// The separator and miAdmin are appended to the end of miParent only if at least
				// one site had queues.
				if(miAdmin.MenuItems.Count > 0)
				{
					miParent.MenuItems.Add("-");
					miParent.MenuItems.Add(miAdmin);
				}
			}
		}

		private string FormatOperatorNamesInChat(ArrayList arParticipantIDs)
		{
			// Returns "" for an empty list or when the data manager lock is not obtained.
			// Otherwise it returns a parenthesised, comma-separated login list; for IDs whose
			// logins are op1 and op2, the result is "(op1, op2)".
			string sParticipants = "";
			if(arParticipantIDs.Count > 0)
			{
                string sMethod = "frmMain.FormatOperatorNamesInChat()";
                FullLock dcs_lock = new FullLock(sMethod, true, true, false, LOCK_TIMEOUT, m_DataMgr);
                if (dcs_lock.IsLocked)
                {
                    sParticipants = "(";
                    // A length of 1 means only "(" is present, so the first login gets no leading
                    // comma.
                    foreach (int nParticipantID in arParticipantIDs)
                        if (sParticipants.Length == 1)
                            sParticipants += m_DataMgr.GetOperatorLogin(nParticipantID);
                        else
                            sParticipants += ", " + m_DataMgr.GetOperatorLogin(nParticipantID);
                    sParticipants += ")";
                }
                dcs_lock.Unlock();
			}
			return sParticipants;
		}
		/// <summary>
		/// Returns true if the icon should be animated
		/// </summary>
		private bool ServerTrafficActive
		{
			get{ return (ServerConnectionState.Connecting == OurConnectionState) ||
					(m_UDPMgr.State == UDPManager.UDPManagerState.SyncPending);}
		}
		/// <summary>
		/// This timer is responsible for the following updates or activities because they require it.
		/// Connection Status to the Server, if anything is blinking, indicate a Connecting State.
		/// Update the Duration and Last Activity times in the Sessions View.
		/// Switch the operator's availability on and off after the away timeout.
		/// </summary>
		private void GuiTimerProc(object sender, System.EventArgs e)
		{
			// Any exception is traced, and m_GuiTimer is started in finally, so the timer is
			// running again after every tick, including one that threw.
			try
			{
				// Only update databound controls every so often depending on performance settings.
				if(m_nDelayUpdate == 0)
				{
					// Update Session GUI items
					string sMethod = "frmMain.GuiTimerProc()";
					// The lock waits only LOCK_TIMEOUT/300 and covers both the data manager and
					// the sessions list. If it is not obtained, the rows are skipped until the
					// next update tick.
					FullLock dcs_lock = new FullLock(sMethod, false, false, false, LOCK_TIMEOUT/300, m_DataMgr, m_lvSessions);
					if(dcs_lock.IsLocked)
					{
						int nUpdateCount = 0;
						for(int i = 0; i < m_lvSessions.Items.Count; i++)
						{
							ListViewItem lviSession = m_lvSessions.Items[i];
							if(UpdateSessionTimes(lviSession))
								nUpdateCount++;
						}
						// A generation 0 collection is forced only when at least one row's text
						// changed.
						if(nUpdateCount > 0)
							GC.Collect(0);
					}
					dcs_lock.Unlock();
					if(m_Options.UsingAwayTimeout)
					{
						if(AwayMode.UserActive == m_AwayMode)
						{
							int nSecondsIdle = SecondsSinceLastUserAction();
							// Idle time must strictly exceed the timeout. With an AwayTimeout of 5
							// minutes, 301 idle seconds switches to AWAY_TIMEDOUT, but 300 does
							// not.
							if(nSecondsIdle > (int)m_Options.AwayTimeout.TotalSeconds)
							{
								sMethod = "frmMain.GuiTimerProc() away timeout";
								dcs_lock = new FullLock(sMethod, false, false, false, LOCK_TIMEOUT/300, m_OperatorMe);
								// Only an AVAILABLE operator is timed out. Any other availability
								// while m_AwayMode is UserActive is traced as an inconsistency.
								if(dcs_lock.IsLocked)
									if(OperatorAvailability.AVAILABLE == m_OperatorMe.Availability)
									{
										Trace.WriteLine("Timedout operator, no user action for " + nSecondsIdle.ToString() + " seconds");
										SetAvailability(OperatorAvailability.AWAY_TIMEDOUT, true);
									}
									else
										Trace.WriteLine("ERROR: Operator availability was " + m_OperatorMe.Availability.ToString()
												+ " when m_AwayMode was " + m_AwayMode.ToString());
								dcs_lock.Unlock();
							}
						}
						else if(AwayMode.AwayTimeout == m_AwayMode)
						{
							// A user action that brings idle time below the timeout restores
							// AVAILABLE; this branch takes no operator lock.
							if(SecondsSinceLastUserAction() < (int)m_Options.AwayTimeout.TotalSeconds)
								SetAvailability(OperatorAvailability.AVAILABLE, false);
									
						}
					}
				}
				// The counter wraps at m_nTicksPerUpdate, so the session rows and the away check
				// run on one tick in every m_nTicksPerUpdate. For example, with a value of 4 they
				// run on ticks 0, 4, 8 and so on.
				if(++m_nDelayUpdate >= m_nTicksPerUpdate)
					m_nDelayUpdate = 0;
				DoServerTrafficIconAnimation();
			}
			catch(Exception ex)
			{
				Trace.WriteLine("GuiTimerProc() - Exception:\r\n" + ex.ToString());
			}
			finally
			{
				m_GuiTimer.Start();
			}
		}

		private void DoServerTrafficIconAnimation()
		{
			TimeSpan tsSinceLastAnimation = DateTime.UtcNow - m_dtLastAnimation;
			if(ServerTrafficActive)
			{
				// The icon changes only once more than m_tsAnimationDelay has passed. With a 500
				// ms delay and ticks every 200 ms, it would change on every third tick.
				if(tsSinceLastAnimation > m_tsAnimationDelay)
				{
					// The timestamp is reset even if the icon change then fails, so a retry waits
					// for another full delay.
					m_dtLastAnimation = DateTime.UtcNow;
					// The icon alternates between traffic in and out. It is recorded only if setting it
					// succeeded, so a failed change is tried again on a later tick.
					Int32 nNewIcon = (m_LastServerTrafficIcon == IMG_SERVER_TRAFFIC_IN) ? IMG_SERVER_TRAFFIC_OUT : IMG_SERVER_TRAFFIC_IN;
					if(SetStatusBarIcon(StatusBarPanels.Server, nNewIcon, false))
						m_LastServerTrafficIcon = nNewIcon;
				}
			}
			else if(m_LastServerTrafficIcon != IMG_SERVER_NO_TRAFFIC)
			{
				// When traffic stops, the idle icon is set once; later idle ticks skip this
				// because the stored icon already matches.
				m_LastServerTrafficIcon = IMG_SERVER_NO_TRAFFIC;
				SetStatusBarIcon(StatusBarPanels.Server, m_LastServerTrafficIcon);
			}
		}

		private bool UpdateSessionTimes(ListViewItem lvi)
		{
			// Writes "duration (last activity)" into the time-on-site column and returns true only
			// if that text changed. The row's Tag must hold a GuiSiteSession.
			bool bDidWork = false;
			StringBuilder sbTimes = new StringBuilder();
			GuiSiteSession oSession = lvi.Tag as GuiSiteSession;
			int nSecondsSinceStart = oSession.SecondsSinceStart;
			int nSecondsSinceLastActivity = oSession.SecondsSinceLastActivity;
			string sDuration = FormatText.FormatTimeSpan(nSecondsSinceStart, false);
			string sLastActivity = FormatText.FormatTimeSpan(nSecondsSinceLastActivity, false);
			sbTimes.Length = 0;
			sbTimes.Append(sDuration);
			sbTimes.Append(" (");
			sbTimes.Append(sLastActivity);
			sbTimes.Append(")");
			string sActiveDurationAndLastActivity = sbTimes.ToString();
				
			if(lvi.SubItems[S_TIME_ON_SITE].Text != sActiveDurationAndLastActivity)
			{
				lvi.SubItems[S_TIME_ON_SITE].Text = sActiveDurationAndLastActivity;
				bDidWork = true;
			}
			// For the selected row, the visitor info tab also gets both times formatted with true
			// passed; the ten remaining arguments are null.
			if(lvi.Selected)
			{
				// Update Duration and Last Activity to the Visitor Info tab
				UpdateVisitorInfo(FormatText.FormatTimeSpan(oSession.SecondsSinceStart, true),
					FormatText.FormatTimeSpan(nSecondsSinceLastActivity, true),
					null, null, null, null, null, null, null, null, null, null);
			}
			return bDidWork;
		}

		private void OnServerConnectionClosed(object sender, UDPManager.UDPManagerEventArgs e)
		{
			try
			{
				// A state mismatch is only traced. Logout is queued with BeginInvoke on the form's
				// thread either way, and this method returns without waiting for it. The closure
				// is logged as failure audit 1205.
				if(OurConnectionState != ServerConnectionState.Connected)
					Trace.WriteLine("GUI OnServerConnectionClosed() - The ServerConnectionState is '" + OurConnectionState.ToString() + "' but should have been 'Connected'");
				LogoutDelegate logout = new LogoutDelegate(this.Logout);
				BeginInvoke(logout, new object[]{e.Message, false});
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, "VelroRen server connection was closed", EventLogEntryType.FailureAudit, 1205);
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}
		
		private void OnServerTimedOut(object sender, UDPManager.UDPManagerEventArgs e)
		{
			try
			{
				if(OurConnectionState != ServerConnectionState.Connected)
					Trace.WriteLine("GUI OnServerTimedOut() - The ServerConnectionState is '" + OurConnectionState.ToString() + "' but should have been 'Connected'");
				// Logout is queued before the message box is shown, and the timeout is logged as
				// warning 1204.
				LogoutDelegate logout = new LogoutDelegate(this.Logout);
				BeginInvoke(logout, new object[]{e.Message, false});
				string sMessage = "The connection to the server timed out.";
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, sMessage, EventLogEntryType.Warning, 1204);
				MessageBox.Show(sMessage,
							"Server Error",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);

			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}
		
		private void OnFirewallPrimeFailed(object sender, UDPManager.UDPManagerEventArgs e)
		{
			try
			{
				// Unlike the other two handlers, this check expects Connecting rather than
				// Connected.
				if(OurConnectionState != ServerConnectionState.Connecting)
					Trace.WriteLine("GUI OnFirewallPrimeFailed() - The ServerConnectionState is '" + OurConnectionState.ToString() + "' but should have been 'Connecting'");
				LogoutDelegate logout = new LogoutDelegate(this.Logout);
				BeginInvoke(logout, new object[]{e.Message, false});
				// Alert the Admin that the firewall is not properly configured.
				string sMessage = "The Operator GUI was unable to complete the connection to the server. This could be due to a firewall configuration error.";
				// The event log entry (ID 1201) includes e.Message, while the message box shows
				// only the general text.
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, sMessage + "\r\n\r\n" + e.Message, EventLogEntryType.Warning, 1201);
				MessageBox.Show(sMessage,
							"Server Error",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}
	}
}
