using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using MachGUI;
using System.Collections.Specialized;

namespace FenvaLio.VelroRen.MachGUI {
	public partial class frmMain : Form {

		#region UDP Connection



		/// <summary>
		/// Runs after the firewall handshake, off the UI thread, which is why every form update
		/// below goes through Invoke or BeginInvoke. Any path that does not reach the end of the
		/// success branch ends in a logout.
		/// </summary>
		private void OnServerConnected(object sender, UDPManager.UDPManagerEventArgs e)
		{
			// Contact the WS to login this GUI
			global::MachGUI.WebRefOperatorInterface.VelroRenWebService objVelroRenWebService = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			// All of the web service ports are configured from the back end server side.
			objVelroRenWebService.Url = this.WebSvcUrl;
			// Only cleared at the very end of the success branch, so an exception at any step,
			// even after the sync, still forces a logout.
			bool bWSLoginFailed = true; // set to false only when the login and initial sync succeed

			try
			{
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, "Firewall handshake successfully completed", EventLogEntryType.Information, 1200);
				// E.g. data returned from WS call...
				DataSet dsLiveData;
				string strErrorMsg;
				// GuiConnected returns false without throwing when the server rejects the login;
				// that path only traces strErrorMsg and leaves bWSLoginFailed true, so the logout
				// below still runs.
				if (objVelroRenWebService.GuiConnected(m_OperatorMe.ClientGuiGuid, out dsLiveData, out strErrorMsg))
				{
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, "Operator GUI successfully logged in to server. Attempting to sync data.", EventLogEntryType.Information, 1202);

					m_AwayMode = AwayMode.UserActive;
					int nSessionsUpdated, nPages, nNewSessions;
					ArrayList arNewOperators = new ArrayList(), arOperatorsUpdated = new ArrayList(), arOperatorsDeleted = new ArrayList(), arChatsUpdated = new ArrayList(), arAdminUpdated = new ArrayList();
					// The data manager is filled under its own lock before SyncData is marshalled
					// to the UI thread, so the views never read a half-synced model.
					lock(m_DataMgr)
					{
						m_DataMgr.SyncLiveData(dsLiveData, false, m_bChatTVPreviouslyLoaded, out nSessionsUpdated, out nNewSessions, out nPages, ref arNewOperators, ref arOperatorsUpdated, ref arOperatorsDeleted, ref arChatsUpdated, ref arAdminUpdated);
					}
					SyncDataDelegate deleg = new SyncDataDelegate(SyncData);
					// Invoke blocks until SyncData has finished, so the tree views hold the synced
					// nodes before they are expanded below. The IM segments and invalid sites are
					// passed as null because the initial sync supplies neither; SyncData checks
					// scInvalidSites for null.
					this.Invoke(deleg, new object[] {	nSessionsUpdated, 
														nNewSessions,
														nPages,
														arNewOperators,
														arOperatorsUpdated,
														arOperatorsDeleted,
														arChatsUpdated,
														arAdminUpdated,
														null,
														null});
					// Set only after the first sync has been applied to the views.
					this.OurConnectionState = ServerConnectionState.Connected;
					FullLock oLock = new FullLock("frmMain.OnServerConnected()", true, true, false, LOCK_TIMEOUT, new Object[] {m_DataMgr, m_OperatorMe, m_tvSites, m_tvOperators, m_tvChats});
					try
					{
					// Expanding and the queue warning are skipped when the lock times out or there
					// are no sites, but the login still counts as successful.
					if (oLock.IsLocked && m_tvSites.Nodes.Count > 0)
					{
						// Set the root nodes of the various TV's as expanded.
						BeginInvoke(new MethodInvoker(delegate
						{
							m_tvSites.ExpandAll();
							m_tvOperators.ExpandAll();
							m_tvChats.ExpandAll();
						}));

						// Notify the operator of all the queues in which the operator is not logged in.
						StringCollection sc = new StringCollection();
						ArrayList arCurOperator = m_OperatorMe.ActiveQueueIDs;
						ArrayList arQueues = m_DataMgr.GetAllQueues();
						// A queue is listed when its ID is not among the operator's active queue
						// IDs. With queues A, B and C and active IDs for A only, the operator is
						// warned about B and C.
						foreach(ChatQueue cQueue in arQueues)
							if(! arCurOperator.Contains(cQueue.QueueID))
								sc.Add(cQueue.QueueName);
						if (sc.Count > 0)
						{
							string strNames = null;
							foreach(string strName in sc)
							{
								// Joins the names one per line with no trailing break, so "B" and
								// "C" become "B\r\nC".
								if (null == strNames)
									strNames = string.Format("{0}", strName);
								else
									strNames += string.Format("\r\n{0}", strName);
							}

							NotifyOperatorDelegate delegNotify = new NotifyOperatorDelegate(this.NotifyOperator);
							// BeginInvoke so the login thread does not wait for the popup. The
							// 300*1000 value is in milliseconds, which keeps the warning up for
							// five minutes.
							BeginInvoke(delegNotify, new object[] {VelroRenNotifications.NotSignedIntoQueues, "You are not signed\r\ninto these queues:", strNames, true, 300*1000});
						}
					}
					}
					finally
					{
						// Unlock is called even when IsLocked is false, so FullLock must tolerate it.
						oLock.Unlock();
					}
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, "VelroRen initial data sync completed. The operator GUI is now fully logged in.", EventLogEntryType.Information, 1203);
					bWSLoginFailed = false;
				}
				else
				{
					Trace.WriteLine(strErrorMsg);
				}
			}
			catch (System.Web.Services.Protocols.SoapException exc)
			{
				// The URL appears twice in this message, once in the header and again before the
				// exception text.
				string strSoapErrorMessage = "The web service failed using URL:\r\n" + objVelroRenWebService.Url + "\r\n\r\nSoapException:\r\n" + objVelroRenWebService.Url + "\r\n" + exc.ToString();
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, strSoapErrorMessage, EventLogEntryType.Warning, 1100);
				Trace.WriteLine(strSoapErrorMessage);
				
			}
			catch (System.Net.WebException exc)
			{
				string strSoapErrorMessage = "The web service failed using URL:\r\n" + objVelroRenWebService.Url + "\r\n\r\nWebException:\r\n" + exc.ToString();
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, strSoapErrorMessage, EventLogEntryType.Warning, 1101);
				Trace.WriteLine(strSoapErrorMessage);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Failed to complete connection to server.\r\n\r\nException:\r\n" + exc.ToString());
				// if any exceptions are not even handled, OnServerConnected(...) still needs to logout when the web call failed...
			}

			// If the web service login failed
			if(bWSLoginFailed)
			{
				LogoutDelegate deleg = new LogoutDelegate(Logout);
				// Posted rather than invoked, so the logout runs on the UI thread after this
				// handler returns. The false argument matches the value passed to Logout on the
				// other paths.
				BeginInvoke(deleg, new object[] {"The server is not connected. It successfully got through the firewall but the web service login failed.", false});
			}
		}
		#endregion		


		#region UI Broadcast events
		/// <summary>
		/// Builds one visitor row. The sub-item order here is the column layout that
		/// UpdateOrRemoveSessionFromLV reads back by index (0 site, 1 host, 2 browser icon, 3
		/// target, 4 time, 5 chat, 6 past chat count, 7 IP, 8 screen resolution), so both methods
		/// must change together.
		/// </summary>
		private void AddSessionToLV(GuiSiteSession sess)
		{
			FullLock oLock = new FullLock("frmMain.AddSessionToLV()", true, true, false, LOCK_TIMEOUT, new Object[] {m_DataMgr, m_lvSessions});
			try
			{
				if (oLock.IsLocked)
				{

					// Split into two parts so when time is 10 secs a part it won't resort too often.
					string strTime = string.Format("{0} ({1})", FormatText.FormatTimeSpan(sess.SecondsSinceStart, false), FormatText.FormatTimeSpan(sess.SecondsSinceLastActivity, false));

					// Get the current chat because it shouldn't be null, plus we need to display the chat name.
					GuiChat currChat = m_DataMgr.GetChatFromSession(sess.SessionGuid);
					string strChatName = (null==currChat) ? "" : currChat.ChatName + " " + FormatOperatorNamesInChat(currChat.ParticipatingOperatorsIDs);

					// The site manager built into the SOAP dataset doesn't work to get the site name.
					string strSiteName = m_DataMgr.GetSiteName(sess.SiteID);
				
					// Set the name of the site.
					ListViewItem lvItem = new ListViewItem(strSiteName);

					// Display the host name in bold if the user has been invited to the chat.
					Font font = lvItem.Font;
					if (sess.InvitedChat)
						font = new Font(font.FontFamily.Name + " Bold", font.SizeInPoints, FontStyle.Bold, font.Unit);

					lvItem.SubItems.Add(sess.ClientHostName, lvItem.ForeColor, lvItem.BackColor, font);
					lvItem.SubItems.Add("");
					lvItem.SubItems.Add(sess.CurrentTarget);
					lvItem.SubItems.Add(strTime);
					lvItem.SubItems.Add(strChatName);
					lvItem.SubItems.Add(sess.HistoricalChatIDs.Count.ToString());
					lvItem.SubItems.Add(sess.ClientIP);
					lvItem.SubItems.Add(sess.ScreenRes);
					lvItem.Tag = sess;
					// Ability to colour code relevant columns instead
					//	   all within one row.
					lvItem.UseItemStyleForSubItems = false; 
					m_lvSessions.Items.Add(lvItem);
					// The icons are set after the item is added to the list view, because
					// ListViewHelper works on an item that already belongs to a list.
					ListViewHelper.SetSubItemIcon(lvItem, S_BROWSER, GetBrowserImage(sess.UserAgent));
					// The chat's ImageIndex is cached so the update pass only redraws the icon
					// when the state changes.
					int imgInd = GetChatImageIndexFromState(currChat);
					if (null != currChat)
					{
						currChat.ImageIndex = imgInd;
						ListViewHelper.SetSubItemIcon(lvItem, S_CURRENT_CHAT, imgInd);
					}
					System.Diagnostics.Trace.WriteLine(string.Format("Adding session: {0}\r\n   Site Name:    {1}\r\n   Host Name:    {2}\r\n   Time:         {3}\r\n   Cur Page:     {4}\r\n   Chat:         {5}\r\n   # Prev:       {6}\r\n   Client IP:    {7}\r\n   Screen Res:   {8}\r\n   User Agent:   {9}\r\n",
						sess.SessionGuid,
						strSiteName,
						sess.ClientHostName,
						strTime,
						sess.CurrentPageName,
						strChatName,
						sess.HistoricalChatIDs.Count.ToString(),
						sess.ClientIP,
						sess.ScreenRes,
						sess.UserAgent));
				}
			}
			finally
			{
				oLock.Unlock();
			}
		}	
		
		/// <summary>
		/// Returns every session still shown, including Closing ones, so the caller adds only
		/// sessions that are not yet listed. Closed rows are removed and Closing rows are left as
		/// they are.
		/// </summary>
		private ArrayList UpdateOrRemoveSessionFromLV()
		{
			ArrayList arSessionsToNotUpdate = new ArrayList();
			FullLock oLock = new FullLock("frmMain.UpdateOrRemoveSessionFromLV()", true, true, false, LOCK_TIMEOUT, new Object[] {m_DataMgr, m_lvSessions});
			try
			{
				if (oLock.IsLocked)
				{
					// Remove all the closed sessions.
					ArrayList arToBeRemoved = new ArrayList();

					foreach ( ListViewItem currItem in m_lvSessions.Items)
					{
						GuiSiteSession sess = currItem.Tag as GuiSiteSession;

						// This assumes every Tag is a GuiSiteSession; the as-cast would give null
						// otherwise.
						if (SessionStateType.Closed == sess.SessionState)
						{
							arToBeRemoved.Add(currItem);
						}
						else
						{
							arSessionsToNotUpdate.Add(currItem.Tag);
							// A closing session stays in the returned list, which keeps it from
							// being re-added, but its cells are frozen.
							if (SessionStateType.Closing == sess.SessionState)
							{
								continue;
							}
							else
							{
								// Get the current chat because it shouldn't be null, plus we need to display the chat name.
								GuiChat currChat = m_DataMgr.GetChatFromSession(sess.SessionGuid);
								string strChatName = (null==currChat) ? "" : currChat.ChatName + " " + FormatOperatorNamesInChat(currChat.ParticipatingOperatorsIDs);

								// The site manager built into the SOAP dataset doesn't work to get the site name.
								string strSiteName = m_DataMgr.GetSiteName(sess.SiteID);

								// Ensure the old data is replaced by the new data.
								// E.g. if a potential client gets a new IP address...
								if (!currItem.SubItems[S_SITE_NAME].Text.Equals(strSiteName))
									currItem.SubItems[S_SITE_NAME].Text = strSiteName;
								if (!currItem.SubItems[S_HOST_NAME].Text.Equals(sess.ClientHostName))
									currItem.SubItems[S_HOST_NAME].Text = sess.ClientHostName;
								if (!currItem.SubItems[S_CURRENT_PAGE].Text.Equals(sess.CurrentTarget))
									currItem.SubItems[S_CURRENT_PAGE].Text = sess.CurrentTarget;
								// No need to update currItem.SubItems[4] because we're sorting by the DateTime.Now - start time.
								if (!currItem.SubItems[S_CURRENT_CHAT].Text.Equals(strChatName))
									currItem.SubItems[S_CURRENT_CHAT].Text = strChatName;

								int imgInd = GetChatImageIndexFromState(currChat);
								if (null != currChat && imgInd != currChat.ImageIndex)
								{
									currChat.ImageIndex = imgInd;
									ListViewHelper.SetSubItemIcon(currItem, S_CURRENT_CHAT, imgInd);
								}
								string strHistChats = sess.HistoricalChatIDs.Count.ToString();
								if (!currItem.SubItems[S_NUM_PREV_CHATS].Text.Equals(strHistChats))
									currItem.SubItems[S_NUM_PREV_CHATS].Text = strHistChats;
								if (!currItem.SubItems[S_CLIENT_IP].Text.Equals(sess.ClientIP))
									currItem.SubItems[S_CLIENT_IP].Text = sess.ClientIP;
								if (!currItem.SubItems[S_SCREEN_RESOLUTION].Text.Equals(sess.ScreenRes))
									currItem.SubItems[S_SCREEN_RESOLUTION].Text = sess.ScreenRes;
							}
						}
					}

					// Removal is deferred until the loop ends, because changing Items while
					// enumerating it would throw.
					RemoveSessions(m_lvSessions, arToBeRemoved);
				}
			}
			finally
			{
				oLock.Unlock();
			}

			return arSessionsToNotUpdate;
		}

		// For some reason it's not enough to call LV.Remove(...). Needed to add
		//	   a check to ensure the current preview is also reset..
		private void RemoveSessions(ListView lv, ArrayList arSessions)
		{
			// Remove all the stale clients.
			foreach(ListViewItem currItem in arSessions)
			{
				// Only the first selected item is checked, so the code assumes single selection.
				if (lv.SelectedItems.Count > 0 && lv.SelectedItems[0] == currItem)
				{
					// Critical to set this otherwise when an XFR happens, the display
					//	   will still refresh from the server...
					m_SyncViews.CurrentSession = null;
					// ClearSessionDetails(true) also clears the co-browser, not only the detail
					// fields.
					ClearSessionDetails(true);
				}

				lv.Items.Remove(currItem);
			}
		}
		

		/// <summary>
		/// With bDataSync set, this refreshes the rows for the selected site, or for all sites when
		/// none is selected. Without it, it adds the rows a site-selection change needs. Rows from
		/// other sites are removed first in both cases.
		/// </summary>
		private void UpdateSessionViews(bool bDataSync)
		{
			FullLock oLock = new FullLock("frmMain.UpdateSessionViews()", true, true, false, LOCK_TIMEOUT, new Object[] {m_DataMgr, m_tvSites, m_lvSessions, m_SyncViews});
			try
			{
				if (oLock.IsLocked)
				{
					m_lvSessions.BeginUpdate();
					// Remove GuiSessions if an operator selected a site, then selects the *ALL* node.
					ArrayList arToRemove = new ArrayList();
					if (null != m_SyncViews.CurrentSite)
					{
						foreach(ListViewItem currItem in m_lvSessions.Items)
						{
							GuiSiteSession session = currItem.Tag as GuiSiteSession;
							// The session's site is compared with the selected site by ID, not by
							// object reference.
							if (session.SiteID != m_SyncViews.CurrentSite.SiteID)
								arToRemove.Add(currItem);
						}
					}
					RemoveSessions(m_lvSessions, arToRemove);

					Site currSite = m_SyncViews.CurrentSite;
					Site prevSite = m_SyncViews.PrevSite;
					foreach(Site site in m_DataMgr.Sites) 
					{
						if (bDataSync)
						{
							// UpdateOrRemoveSessionFromLV scans the whole list each time it is
							// called, so with no site selected it runs once per site.
							if (null == currSite || currSite.SiteID == site.SiteID)
							{
								// Update all the clients and remove the ones that have been closed.
								ArrayList arUpdate = UpdateOrRemoveSessionFromLV();

								GuiSiteManager manager; 
								m_DataMgr.GetSiteManager(site.SiteID, out manager);

								// Show sessions depending on which site is selected.
								foreach(GuiSiteSession sess in manager.SiteSessions.Values)
									if (!arUpdate.Contains(sess))
										AddSessionToLV(sess);
							}
						}
						else
							if ((null != prevSite && null == currSite && prevSite.SiteID != site.SiteID)
								|| (null != prevSite && null != currSite && currSite.SiteID == site.SiteID)) 
						{
							GuiSiteManager manager; 
							m_DataMgr.GetSiteManager(site.SiteID, out manager);

							// Show sessions depending on which site is selected.
							foreach(GuiSiteSession sess in manager.SiteSessions.Values)
									AddSessionToLV(sess);
						}
					}
						
					// Refreshes the page list for the selected session after the rows change.
					UpdatePagesLV(false);
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.ToString());
			}
			finally
			{
				// EndUpdate runs even when the lock failed, after BeginUpdate was never called.
				m_lvSessions.EndUpdate();
				// Assumes a site node is always selected; SelectedNode being null would throw here
				// inside finally.
				m_taskBoxSiteList.HeaderText = m_tvSites.SelectedNode.Text + " (" + m_lvSessions.Items.Count + " Visitors)";
				oLock.Unlock();
			}
        }

		private void ClearPageDetails(bool bClearBrowser)
		{
			FullLock oLock = new FullLock("frmMain.ClearPageDetails()", true, true, false, LOCK_TIMEOUT, new Object[] {m_lvPages});
			if (oLock.IsLocked)
			{
				m_lvPages.Items.Clear();
				m_lvPages.Tag = null;

				UpdatePageDetails("", "", "", "");

				if (bClearBrowser)
					NavigateBrowser(m_CoBrowser, "", "", "");
			}
			oLock.Unlock();
		}

		// Called from GuiDataManager to receive broadcasts about various data being updated.
		private void OnDataSynced(object sender, GuiDataManager.DataManagerEventArgs e)
		{
			try
			{
				Trace.WriteLine(string.Format("GUI OnDataSynced for {0} sessions, {1} pages and {2} chats", e.SessionsUpdated, e.PagesUpdated, e.ChatsUpdated.Count));
				SyncDataDelegate deleg = new SyncDataDelegate(SyncData);
				this.Invoke(deleg, new object[] {	e.SessionsUpdated, 
													e.NewSessions,
													e.PagesUpdated,
													e.NewOperators,
													e.OperatorsUpdated,
													e.OperatorsDeleted,
													e.ChatsUpdated,
													e.AdminUpdated,
													e.IMSegments,
													e.InvalidSites });
					
			}
			catch(Exception exc)
			{
				Trace.WriteLine(exc.ToString());
			}
		}

		#endregion

		#region Persistent chat history
		/// <summary>
		/// When the session is null or has no past chats, the history tab is removed and the
		/// browser cleared. Otherwise the cached HTML is shown, or an asynchronous fetch is
		/// started.
		/// </summary>
		private void LoadChatHistory(GuiSiteSession sess)
		{
			try
			{
				lock(m_TabPages)
				{
					lock(m_tpChatHistory)
					{
						lock(m_ChatHistory)
						{
							if (null == sess || 0 == sess.HistoricalChatIDs.Count)
							{
								// Need to explicitly clear in case of a refresh.
								if (m_TabPages.TabPages.Contains(m_tpChatHistory))
								{
									// Removing the selected tab would shift the indexes, so the
									// index before it is selected instead. If the history tab is
									// at index 0 and selected, index becomes -1.
									int index = m_TabPages.SelectedIndex;
									if (m_TabPages.SelectedTab == m_tpChatHistory)
										index--;
									m_TabPages.TabPages.Remove(m_tpChatHistory);
									m_TabPages.SelectedTab = m_TabPages.TabPages[index];
								}
								ClearBrowser(m_ChatHistory);
							}
							else
							{
								// A null ChatHistory means the history has not been fetched yet;
								// once it is set, later selections use the cache.
								if (null == sess.ChatHistory)
									// Set a async. web service call.
									GetChatHistory(sess);
								else
									// Otherwise, just display the existing HTML string.
									LoadBrowserHTML(m_ChatHistory, sess.ChatHistory);

								// Show the tab page.
								if (! m_TabPages.TabPages.Contains(m_tpChatHistory))
									m_TabPages.TabPages.Add(m_tpChatHistory);
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
				Trace.WriteLine(exc.ToString());
			}
		}


		private void GetChatHistory(GuiSiteSession sess)
		{
			global::MachGUI.WebRefOperatorInterface.VelroRenWebService objVelroRenWebService = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			// All of the web service ports are configured from the back end server side.
			objVelroRenWebService.Url = this.WebSvcUrl;
			Guid guiGuid = GuiGuid;
			try
			{
				// ArrayList is copied into an int[] for the SOAP call. The loop assumes every
				// entry is a boxed int.
				ArrayList arChatIDs = sess.HistoricalChatIDs;
				int[] arChatIDstmp = new int[arChatIDs.Count];
				int i = 0;
				foreach(int chatID in arChatIDs)
					arChatIDstmp[i++] = chatID;

				DateTime timeUtc = DateTime.UtcNow;
				// This is UTC minus local, so at UTC+2 the offset is -2 hours, sent in ticks.
				TimeSpan utcToLocalOffset = timeUtc - timeUtc.ToLocalTime();
				// the async method returns right away....
				objVelroRenWebService.BeginGetMultipleChatsAndSurveys(guiGuid, utcToLocalOffset.Ticks, arChatIDstmp, new AsyncCallback(this.OnGotChatHistory), sess);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Failed to logout.\r\n\r\nException:\r\n" + exc.ToString());
			}
		}

		/// <summary>
		/// Runs on a worker thread. The history is cached on the session that made the request, but
		/// it is shown only if that session is still the selected row.
		/// </summary>
		private void OnGotChatHistory(IAsyncResult result) 
		{
			string strChatHistoryReply=null;
						
			lock(m_lvSessions)
			{
				try
				{
					GuiSiteSession sessOrig = result.AsyncState as GuiSiteSession;
					// Each handler runs in its own thread with a *SEPARATE* instance of the
					// web object!!! Therefore, the Guid identifying the operator is not held
					// in any web object variable!!!!
					global::MachGUI.WebRefOperatorInterface.VelroRenWebService objVelroRenWebService = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
					// All of the web service ports are configured from the back end server side.
					objVelroRenWebService.Url = this.WebSvcUrl;
					// A separate proxy instance ends the call begun on another instance, using
					// only the IAsyncResult.
					string strErrorMessage = objVelroRenWebService.EndGetMultipleChatsAndSurveys(result, out strChatHistoryReply);

					if (null != strErrorMessage)
					{
						SmartEventLog.WriteEntry(EVT_LOG_SOURCE, strErrorMessage, EventLogEntryType.Warning, 1102);
						Trace.WriteLine(strErrorMessage);
					}
						// Make sure the GuiSiteSession we're displaying in the GUI is the one that the async. call was for.
					else
					{
						// Save the HTML as a member in case the operator wants to switch back and forth between chats or
						//	   login versions of the VelroRen GUI.
						sessOrig.ChatHistory = strChatHistoryReply;
						// SelectedItems[0] throws when nothing is selected; the catch in the
						// call run on the UI thread absorbs it after the history has already been cached.
						this.BeginInvoke(new MethodInvoker(delegate
						{
							try
							{
								GuiSiteSession sessSelected = m_lvSessions.SelectedItems[0].Tag as GuiSiteSession;
								if (sessSelected == sessOrig)
									LoadBrowserHTML(m_ChatHistory, sessOrig.ChatHistory);
							}
							catch(Exception excGui)
							{
								Trace.WriteLine(excGui.ToString());
							}
						}));
					}				
				}
				catch(Exception exc)
				{
					Trace.WriteLine(exc.ToString());
				}
			}
		}

		#endregion		

		#region Update methods
		/// <summary>
		/// Runs on the UI thread through Invoke. It applies the counts and lists from one data sync
		/// to every view. dtIMSegments and scInvalidSites may be null.
		/// </summary>
		private void SyncData(int nSessionsUpdated, int nNewSessions, int nPages, ArrayList arNewOperators, ArrayList arOperatorsUpdated, ArrayList arOperatorsDeleted, ArrayList arChatsUpdated, ArrayList arAdminUpdated, DataTable dtIMSegments, StringCollection scInvalidSites)
		{
			DoServerTrafficIconAnimation();

			bool bRemovedSelf = false;
			// m_btnGoToLongestWaitingChat appears twice in the lock list.
			FullLock oLock = new FullLock("frmMain.SyncData()", true, true, false, LOCK_TIMEOUT, new Object[] {m_DataMgr, m_htIMs.SyncRoot, m_OperatorMe, m_btnXFRChat, m_btnGoToLongestWaitingChat, m_btnGoToLongestWaitingChat, m_btnAcceptNextChat, m_taskPanelChats});
			if (oLock.IsLocked)
			{
				try
				{
					Trace.WriteLine("SyncData() - Enter");
					// UpdateSessionViews will determine what if only an op gets logged in, whether
					// or not it needs to update the session views.
					if (nSessionsUpdated > 0 || nPages > 0)
						UpdateSessionViews(true);

					// The first sync loads visitors that already exist, so the new-visitor alert
					// is suppressed until it has passed.
					if (nNewSessions > 0 && !m_bFirstSync)
						NotifyOperator(VelroRenNotifications.NewVisitor, "New visitor alert", "A new visitor started browsing", true);

					if (arOperatorsUpdated.Count > 0)
					{
						// Update the GuiOperator display.
						foreach(GuiOperator oper in arOperatorsUpdated)
						{
							UpdateOperatorInOperatorsTV(oper);
							UpdateOperatorOnChatTV(oper);

							// Notify the current operator if there was an op that was offline now is online.
							if (	OperatorAvailability.Offline == oper.PrevAvailability
								&&	OperatorAvailability.Online == oper.Availability)
							{
								NotifyOperator(VelroRenNotifications.OperatorLogsIn, "Operator logged in", oper.OperatorLogin + "\r\njust logged in", true);
							}
						}
						// The transfer button is enabled only when BuildXfrListMenu reports
						// targets.
						m_btnXFRChat.Enabled = BuildXfrListMenu();
					}
					if (arChatsUpdated.Count > 0)
					{
						// Reset the number of chats waiting for the login operator
						int nWaitingChats = m_DataMgr.GetWaitingChatCount();
						string strChatPanelHeader = string.Format("Chats: {0} Waiting / {1} Accepted", nWaitingChats, m_DataMgr.GetAcceptedChatCount());
						if(nWaitingChats > 0)
						{
							m_btnGoToLongestWaitingChat.BackColor = System.Drawing.Color.LawnGreen;
							m_btnGoToLongestWaitingChat.Enabled = true;
							m_btnAcceptNextChat.Enabled = true;
						}
						else
						{
							m_btnGoToLongestWaitingChat.BackColor = System.Drawing.Color.Transparent;
							m_btnGoToLongestWaitingChat.Enabled = false;
							m_btnAcceptNextChat.Enabled = false;
						}

						// Update the Chat box with the new #'s.
						if (m_taskPanelChats.HeaderText != strChatPanelHeader)
						{
							m_taskPanelChats.HeaderText = strChatPanelHeader;
						}

						// Update the chat treeview.
						UpdateChatView(arChatsUpdated);

						// Once set, this flag is passed into later SyncLiveData calls from
						// OnServerConnected.
						if (!m_bChatTVPreviouslyLoaded)
							m_bChatTVPreviouslyLoaded = true;
						UpdateStatusBar(StatusBarPanels.Chats, "My chats: " + m_DataMgr.GetActiveChats(m_OperatorMe).Count);						
					}

					foreach(GuiOperator oper in arOperatorsDeleted)
					{
						// If the operator NOW logged in has just been deleted, immediately QUIT!!
						if (m_OperatorMe.OperatorID == oper.OperatorID)
						{
							Logout("", false);
							bRemovedSelf = true;

							MessageBox.Show("Your operator login has been removed from the VelroRen server. Log in as another\r\noperator or contact your system administrator for more instructions.", "Operator Removed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							
							break;
						}

						// Remove the op from the list.
						RemoveOperatorFromOperatorsTV(oper);

						// Remove the op from the chat list.
						RemoveOperatorFromChatTV(oper);
					}

					UpdateIMs(m_DataMgr, m_htIMs, dtIMSegments, m_OperatorMe);

					// If any sites were invalid, show the tree with the site names as red.
					if (null != scInvalidSites && scInvalidSites.Count > 0)
					{
						UpdateSiteNodeIcons();
						ShowInvalidSitesDelegate deleg = new ShowInvalidSitesDelegate(ShowInvalidSites);
						BeginInvoke(deleg, new Object[] {scInvalidSites});
					}

					Trace.WriteLine("SyncData() - Exit");
				}
				catch (Exception e)
				{
					Trace.WriteLine("SyncData() - Exception:\r\n" + e.ToString());
				}
			}

			// After self-removal, m_bFirstSync stays true, so a later login again suppresses
			// new-visitor alerts on its first sync.
			if (! bRemovedSelf)
				m_bFirstSync = false;
			oLock.Unlock();
		}
		private void ClearSessionDetails(bool bClearBrowser)
		{
			UpdateVisitorInfo("", "", "", "", "", "", "", "", "", "", "", "");
			ClearPageDetails(bClearBrowser);
		}		

		// Updates the session details when a session gets selected.
		//	   Also used to periodically sync the Pages LV.
		private void UpdatePagesLV(bool bClearBrowser)
		{
			try
			{
				FullLock oLock = new FullLock("frmMain.UpdatePagesLV()", true, true, false, LOCK_TIMEOUT, new Object[] {m_DataMgr, m_lvPages, m_TabPages, m_SyncViews});
				if (oLock.IsLocked)
				{
					if (null == m_SyncViews.CurrentSession)
					{
						ClearSessionDetails(bClearBrowser);
					}
					else
					{
						// The Tag records which session the page list belongs to. Selecting a
						// different session clears the list and rebuilds it from page 1.
						if (m_lvPages.Tag != m_SyncViews.CurrentSession)
						{
							ClearSessionDetails(bClearBrowser);
							m_lvPages.Tag = m_SyncViews.CurrentSession;
						}
                        
						// Add new pages to the list on the left.
						ArrayList arPages = m_SyncViews.CurrentSession.Pages;
						// Pages are only appended. The row count serves as the index of the next
						// page to add, so row i shows page i+1.
						if (m_lvPages.Items.Count < arPages.Count)
						{
							GuiSiteSessionPage lastPage = null;
							for(int i=m_lvPages.Items.Count; i<arPages.Count; i++)
							{
								// Add the page number, referrer and target of each new page.
								lastPage = arPages[i] as GuiSiteSessionPage;
								int pageNumber = i+1;
								ListViewItem listViewItem = new ListViewItem(pageNumber.ToString());
								listViewItem.SubItems.Add(lastPage.Referrer);
								listViewItem.SubItems.Add(lastPage.Target);
								listViewItem.Tag = lastPage;
								m_lvPages.Items.Add(listViewItem);
							}

							// Load the latest page onto the co-browser.
							m_SyncViews.LastPage = lastPage;

							// Update the co-browse tab if it is the selected one.
							if (m_tpCoBrowse == m_TabPages.SelectedTab)
								CoBrowseToPage(lastPage);
						}

						GuiChat currChat = m_DataMgr.GetChatFromSession(m_SyncViews.CurrentSession.SessionGuid);
						string strChatName;
						if (null==currChat)
							strChatName = "";
						else
							strChatName = currChat.ChatName + " " + FormatOperatorNamesInChat(currChat.ParticipatingOperatorsIDs);

						UpdateVisitorInfo(FormatText.FormatTimeSpan(m_SyncViews.CurrentSession.SecondsSinceStart, true), 
							FormatText.FormatTimeSpan(m_SyncViews.CurrentSession.SecondsSinceLastActivity, true),
							(null == m_SyncViews.CurrentSession.CurrentPageName) ? "" : m_SyncViews.CurrentSession.CurrentPageName,
							m_SyncViews.CurrentSession.PageCount.ToString(),
							(null == m_SyncViews.CurrentSession.ScreenRes) ? "" : m_SyncViews.CurrentSession.ScreenRes,
							// The site manager built into the SOAP dataset doesn't work to get the site name.
							m_DataMgr.GetSiteName(m_SyncViews.CurrentSession.SiteID),
							m_SyncViews.CurrentSession.ClientHostName,
							strChatName,
							m_SyncViews.CurrentSession.HistoricalChatIDs.Count.ToString(),
							m_SyncViews.CurrentSession.InvitedChat ? "Yes" : "No",
							(null == m_SyncViews.CurrentSession.ClientIP) ? "" : m_SyncViews.CurrentSession.ClientIP,
							(null == m_SyncViews.CurrentSession.UserAgent) ? "" : m_SyncViews.CurrentSession.UserAgent);
					}
				}
				oLock.Unlock();
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.ToString());
			}
		}

		private void UpdatePageDetailsTab()
		{
			FullLock oLock = new FullLock("frmMain.UpdatePageDetailsTab()", true, true, false, LOCK_TIMEOUT, new Object[] {m_lvPages, m_CoBrowser});
			try
			{
				if (oLock.IsLocked)
				{
					// The page number column shows the total page count, not the selected page's
					// own number.
					if (0 != m_lvPages.SelectedItems.Count)
					{
						ListViewItem item = m_lvPages.SelectedItems[0];
						GuiSiteSessionPage page = (GuiSiteSessionPage)item.Tag;
						UpdatePageDetails(page.PageTitle, 
							page.Target,
							// Using page.QueryString instead of anchor tags.
							page.QueryString,
							m_lvPages.Items.Count.ToString());
					}
					else
					{
						UpdatePageDetails("", "", "", "");
					}
				}
			}
			finally
			{
				oLock.Unlock();
			}
		}
		#endregion
	}
}
