using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Services.Protocols;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using MachGUI.WebRefOperatorInterface;

using System.Runtime.InteropServices;




namespace FenvaLio.VelroRen.MachGUI
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Sends a system chat segment describing the given action
		/// </summary>
		/// <param name="chat"></param>
		/// <returns></returns>
		private bool SendSystemChatSegment(GuiChat chat, SegmentAction action, bool bPrivate, GuiOperator op)
		{
			/////////////////////////////////
			string sWebSvcErrorMsg	= null;
			VelroRenWebService svc	= new VelroRenWebService();
			svc.Url					= WebSvcUrl;
			string sFunction		= "frmMain.SendSystemChatSegment()";
			// The lock also covers m_OperatorMe, whose login and IDs go into both the text and the
			// call, so two threads cannot send segments for it at once.
			FullLock l				= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_DataMgr, m_OperatorMe);

			// Lock so no other thread is trying to send this at the same time
			if (l.IsLocked)
			{
				try
				{
					// An action with no branch below, such as one not listed, is still sent, with
					// an empty message.
					string	strMessage		= "";
					
					// Build the correct chat message
					if (SegmentAction.Welcome == action)
					{
						 string siteName    = m_DataMgr.GetSiteName(chat.SiteID);

						// The siteName from GetSiteName goes straight into the text; a null name
						// leaves a blank, since concatenation treats null as empty.
						strMessage		= "Welcome to " + siteName + ". " + m_OperatorMe.OperatorLogin + " will be right with you.";
					}
					
					else if (SegmentAction.OperatorJoined == action)
					{	
						if (bPrivate)
							strMessage		= m_OperatorMe.OperatorLogin + " joined the chat as a coach.";
						else
							strMessage		= m_OperatorMe.OperatorLogin + " joined the chat.";
					}

					// This operator is leaving the chat
					else if (SegmentAction.OperatorLeft == action)
					{
						strMessage			= m_OperatorMe.OperatorLogin + " left the chat.";
					}

					// This operator is transferring this chat
					else if (SegmentAction.Transfer == action)
					{
						// Transfer and TransferAccepted read op.OperatorLogin, so op must not be
						// null for these actions; other actions allow null and send operator ID 0.
						strMessage			= "Transferring chat " + chat.ChatName + " from " + m_OperatorMe.OperatorLogin +
												" to " + op.OperatorLogin;
						// The status is set before the call, so it stays XfrRequestSent even if
						// the service returns an error or throws.
						chat.Status			= GuiChatStatus.XfrRequestSent;
					}

					// This operator accepted this chat
					else if (SegmentAction.TransferAccepted == action)
						strMessage			= op.OperatorLogin + " accepted chat transfer";

					// Try to send the web service call to make this chat segment
					try
					{
						// The service reports failure by returning a non-null message rather than
						// by throwing.
						sWebSvcErrorMsg		= svc.SendChatSegment(	m_OperatorMe.ClientGuiGuid,
																	m_OperatorMe.AccountID,
																	chat.ChatID,
																	chat.ChatName,
																	m_OperatorMe.OperatorLogin,
																	m_OperatorMe.OperatorID,
																	bPrivate, (int)action,
																	strMessage, op == null ? 0 : op.OperatorID,
																	0, 1, 3);
					}

					catch (SoapException soapEx)
					{
						// The URL appears twice in the trace output.
						Trace.WriteLine("The web service failed using URL:\r\n" + svc.Url + "\r\n\r\nSoapException:\r\n" + svc.Url + "\r\n" + soapEx.ToString());
						SmartEventLog.WriteEntry(EVT_LOG_SOURCE, soapEx.ToString(), EventLogEntryType.Warning, 1100);
					}
					
					catch (WebException webEx)
					{
						Trace.WriteLine("The web service failed using URL:\r\n" + svc.Url + "\r\n\r\nWebException:\r\n" + webEx.ToString());
					}
				}
			
				catch (Exception ex)
				{
					Trace.WriteLine(ex.ToString());
				}
			}
			// Unlock runs even when the lock was not taken, and in that case nothing is sent and
			// sWebSvcErrorMsg stays null.
			l.Unlock();
			
			if (null != sWebSvcErrorMsg)
			{
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, sWebSvcErrorMsg, EventLogEntryType.Warning, 1102);
				Trace.WriteLine(sWebSvcErrorMsg);
			}
		
			// True means only that the service returned no error string; a SOAP or network
			// failure, a failed lock or an action that builds no text also returns true, since
			// each leaves sWebSvcErrorMsg null.
			return null == sWebSvcErrorMsg;
		}

		private void OnHideApp(object sender, EventArgs e)
		{
			try
			{
				HideApp();
			}

			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}
		
		// This is called when the VelroRen GUI app is launched externally
		private void OnShowApp(object sender, EventArgs e)
		{
			try
			{
				ShowApp();
			}
			
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		private void HideApp()
		{
			Hide();
			// The window is hidden before it is minimized, so it vanishes at once instead of
			// animating to the taskbar.
			WindowState	= FormWindowState.Minimized;

			// Hide the full screen window if we have it
			if (null != m_frmGlassBarrier)
			{
				string sFunction	= "frmMain.HideApp()";
				FullLock l			= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_frmGlassBarrier);
				if (l.IsLocked)
					m_frmGlassBarrier.Hide();
				l.Unlock();
			}
		}

		private void ShowApp()
		{
			Show();
			TopLevel			= true;
			
			// If our full-screen barrier is visible when we show the VelroRen GUI,
			// then we have to Activate our full-screen barrier
			if (null != m_frmGlassBarrier)
			{
				string sFunction	= "frmMain.ShowApp()";
				FullLock l			= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_TabPages, m_frmGlassBarrier);
				if (l.IsLocked)
				{
					// Restore the app window
					if (FormWindowState.Minimized == WindowState)
						WindowState		= FormWindowState.Normal;

					// The full-screen barrier is shown again only while the co-browse tab is
					// selected, so restoring the app from another tab leaves it hidden.
					if (m_tpCoBrowse == m_TabPages.SelectedTab)
						m_frmGlassBarrier.Show();
						
					m_frmGlassBarrier.TopLevel = true;
				}
				l.Unlock();
			}

			// Activate comes after the barrier is handled, so the main form ends up in front
			// whether or not the barrier was shown.
			Activate();
		}

		private void OnSysTrayContextMenuPopup(object sender, EventArgs e)
		{
			// Clear the context menu
			m_ctxSysTray.MenuItems.Clear();

			// If the GUI is minimized, we can only give the chance to restore it.
			// If it's hidden, we can only give the chance to restore it.
			if (FormWindowState.Minimized == WindowState)
				m_ctxSysTray.MenuItems.Add(m_miShowAppFromSysTray);
			
			else if (Visible)
				m_ctxSysTray.MenuItems.Add(m_miHideAppFromSysTray);
			
			else
				m_ctxSysTray.MenuItems.Add(m_miShowAppFromSysTray);

			// Add the about item
			m_ctxSysTray.MenuItems.Add(m_miAboutAppFromSysTray);
		
			// Add a separator and then exit
			m_ctxSysTray.MenuItems.Add("-");
			m_ctxSysTray.MenuItems.Add(m_miExitAppFromSysTray);
		}

		private void OnSysTrayIconDblClick(object sender, EventArgs e)
		{
			try
			{
				ShowApp();
			}
			
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}
		
		
		private void OnExitApp(object sender, EventArgs e)
		{
			// The form is shown first so that Close runs on a visible window; with MinimizeOnClose
			// set, Close only hides it again and the app keeps running.
			if (false == Visible)
				ShowApp();
			Close();
		}
		
		private void m_tpChat_Enter(object sender, EventArgs e)
		{
			string sFunction	= "frmMain.m_tpChat_Enter()";
			FullLock l			= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_ChatCtrl);
			// Mono raises Enter while InitTabPages selects the tabs, before m_ChatCtrl exists.
			if (l.IsLocked && null != m_ChatCtrl)
				m_ChatCtrl.SetChatFocus();
			l.Unlock();
		}
		
		private void m_tpChat_Click(object sender, EventArgs e)
		{
		}
		
		private void OnCollapseChatTV(object sender, TreeViewEventArgs e)
		{
		}

		private void OnExpandChatTV(object sender, TreeViewEventArgs e)
		{
		}


		private void OnAboutVelroRen(object sender, System.EventArgs e)
		{
			try
			{
				// Let's get the webservice URL to pass to the about box
				string url		= null;
				if (ServerConnectionState.Connected == OurConnectionState)
					url			= WebSvcUrl;

				// Only create a new window if there's not already one opened
				if (null == m_AboutBox || false == m_AboutBox.Visible)
				{				
					m_AboutBox						= new frmAbout(url);
					m_AboutBox.Show();
				}
			
				// Otherwise, just focus the current one
				else
					m_AboutBox.Focus();
			}
			
			catch (Exception ex)				
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Get the call stack
			StackTrace stackTrace	= new StackTrace(true);
			// The innermost frame named like a sender of WM_CLOSE is taken as the point that raised
			// it (frame depths differ between runtimes; on Mono a close from the window manager
			// arrives through DispatchMessage). PeekMessage anywhere below marks a shutdown.
			string sRaisedBy		= null;
			bool bPeekMessage		= false;
			foreach (StackFrame f in stackTrace.GetFrames())
			{
				string sName = f.GetMethod().Name;
				if (null == sRaisedBy && ("SendMessage" == sName || "CallWindowProc" == sName || "DispatchMessageW" == sName || "DispatchMessage" == sName))
					sRaisedBy = sName;
				bPeekMessage |= ("PeekMessage" == sName);
			}
		
			// Check it to see what sent the WM_CLOSE message
			switch(sRaisedBy)
			{
				case "SendMessage":
					m_ReasonForClose = ReasonForClose.CallInCode;
					Trace.WriteLine("Attempting to close VelroRen GUI due to a call in the code");
					break;
	
				case "CallWindowProc":
				case "DispatchMessage":
					
					// A close through CallWindowProc counts as a system shutdown only when
					// PeekMessage is on the stack.
					if (bPeekMessage)
					{
						m_ReasonForClose = ReasonForClose.SysShutdown;
                        Trace.WriteLine("Attempting to close VelroRen GUI due to the system shutting down");

					}

                    // if we're not closing because of a shutdown and we have to minimize on close, 
                    // then let's minimize
                    else if (m_Options.MinimizeOnClose)
                    {
                        // Cancelling leaves m_ReasonForClose unchanged, because the form stays
                        // open and stays reachable from the tray.
                        e.Cancel = true;
                        
                        // We can't use Minimize here because it sets the WindowState to FormWindowState.Minimized and 
                        // then sets the Visible property to false.  We want to set the Visible property first so 
                        // we don't get this flicker on Win2k machines
                        Hide();
                      
                    }

					else
					{
						m_ReasonForClose = ReasonForClose.SysMenu;
						Trace.WriteLine("Attempting to close VelroRen GUI due to system menu");
					}
					break;
				
				case "DispatchMessageW":
					m_ReasonForClose = ReasonForClose.TaskManager;
					Trace.WriteLine("Attempting to close VelroRen GUI due to task manager");
					break;
				
				default:
					m_ReasonForClose = ReasonForClose.Unknown;
					Trace.WriteLine("Attempting to close VelroRen GUI due to an unknown reason");
					break;

			}			
		}
		

		private void OnToolBarBtnDropDown(object sender, ToolBarButtonClickEventArgs e)
		{
			// if the current button clicked is the transfer chat button
            if (e.Button.Tag == m_miXfrList && BuildXfrListMenu())
				e.Button.DropDownMenu = new ContextMenu(new MenuItem[] {m_miXfrList});
		}

		private void m_ctxSessionLV_Popup(object sender, EventArgs e)
		{
			// Lock the Chat Queue Table, because  this could alter data needed for the
			// Request Queue list view
			string sFunction			= "frmMain.m_ctxSessionLV_Popup()";
			// The selected item is tied to its chat through m_DataMgr, so the data, the list and
			// its menu are locked together for the whole popup.
			FullLock l					= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_DataMgr, m_lvSessions, m_ctxSessionLV);

			try
			{
				if (l.IsLocked)
				{
					ListViewItem lvi		= null;

					// There has to be something selected in the LV for its context
					// menu to appear.
					m_ctxSessionLV.MenuItems.Clear();
					
					// Get the session guid
					Guid sessionGuid		= Guid.Empty; 
					// With nothing selected the guid stays Guid.Empty and lvi stays null.
					if (0 < m_lvSessions.SelectedItems.Count)
					{
						lvi					= m_lvSessions.SelectedItems[0];
						sessionGuid			= ((GuiSiteSession)lvi.Tag).SessionGuid;
					}

					// Get the chat from the session guid
					GuiChat chat			= m_DataMgr.GetChatFromSession(sessionGuid);

					// If there's a selected session and no chat found--at least for now,
					// then we can add the invite option.
					if (null != lvi && null == chat)
						m_ctxSessionLV.MenuItems.Add(m_miInviteChat);

					// Else if this is a chat that hasn't been accepted, show the accept menu
					else if (false == chat.BeenAccepted)
						m_ctxSessionLV.MenuItems.Add(m_miAcceptChat);

					// otherwise, if this is a chat that's accepted but no one else in
					// the chat is transferring it.
					else if (false == chat.CurrentlyTransferring)
					{
						// If we're part of this chat, then any of its operations are
						// options
						if (chat.ParticipatingOperatorsIDs.Contains(m_OperatorMe.OperatorID))
						{
							// If there's more than 1 person in this chat, we can leave it;
							// otherwise we can end it.
							if (1 < chat.ParticipatingOperatorsIDs.Count)
								m_ctxSessionLV.MenuItems.Add(m_miLeaveChat);
							else
								m_ctxSessionLV.MenuItems.Add(m_miEndChat);
							
							// Add the transfer list if it could be built
							if (BuildXfrListMenu())
								m_ctxSessionLV.MenuItems.Add(this.m_miXfrList);
						}

						// But otherwise, show the join menu
						else
						{
							// Then add the join menus
							m_ctxSessionLV.MenuItems.Add(m_miJoinChat);
							// Both join options are offered; which one is picked decides the
							// bPrivate flag sent with the OperatorJoined segment.
							m_ctxSessionLV.MenuItems.Add(m_miJoinChatAsCoach);
						}
					}
				}
			}
			
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			
			finally
			{
				l.Unlock();
			}
		}

		private void frmMain_VisibleChanged(object sender, EventArgs e)
		{
		}

		private void mnuFile_Popup(object sender, EventArgs e)
		{
			Trace.WriteLine("");
		}
		
		private void mnuServer_Popup(object sender, System.EventArgs e)
		{
		}

		
		private void m_mnuSounds_Popup(object sender, System.EventArgs e)
		{
		}

		private void mnuView_Popup(object sender, System.EventArgs e)
		{
		}

		private void mnuHelp_Popup(object sender, System.EventArgs e)
		{		
		}



		private void OnAcceptNextChat(object sender, System.EventArgs e)
		{
			string sFunction		= "frmMain.OnAcceptNextChat()";
			FullLock l				= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_DataMgr);
			if (l.IsLocked)
			{
				// Get the longest waiting, not accepted chat
				GuiChat chat		= m_DataMgr.GetLongestWaitingUnacceptedChat();
				// Accepting means sending the Welcome segment for the longest-waiting unaccepted
				// chat; no operator is passed, so it goes out with operator ID 0.
				if (null != chat)
        			SendSystemChatSegment(chat, SegmentAction.Welcome, false);
			}
			l.Unlock();
		}

		private void OnSelectPrevWaitingChat(object sender, EventArgs e)
		{
			SelectWaitingChat(false);
		}

		private void OnSelectNextWaitingChat(object sender, EventArgs e)
		{
			SelectWaitingChat(true);
		}
		
		private void SelectWaitingChat(bool bGoToNext)
		{
			// Get the current node
			string sFunction			= "frmMain.SelectWaitingChat()";
			FullLock l					= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_tvChats);
			if (l.IsLocked)
			{
				TreeNode nodeBestChoice	= null;
				// An unaccepted chat that is already selected is the starting candidate, so with
				// no other waiting chats the selection stays where it is.
				if (null != m_tvChats.SelectedNode && m_tvChats.SelectedNode.Tag is GuiChat && false == ((GuiChat)m_tvChats.SelectedNode.Tag).BeenAccepted)
					nodeBestChoice		= m_tvChats.SelectedNode;

				// Get the best new chat
				foreach (TreeNode ourSiteNode in m_tvChats.Nodes)
				{
					// Get the site node that is 'ours'
					foreach (TreeNode siteNode in ourSiteNode.Nodes)
					{
						// Now check this site node's queues {as child nodes)
						foreach (TreeNode queueNode in siteNode.Nodes)
							// Scan through this queue node's chat to look for the
							// NEEDS attention designation.  
							foreach (TreeNode chatNode in queueNode.Nodes)
							{
								// Only unaccepted chats reach the comparison; the tree is read as
								// root, then site, then queue, then chat, and nodes at any other
								// depth are skipped.
								if (chatNode.Tag is GuiChat && false == ((GuiChat)chatNode.Tag).BeenAccepted)
								if (null == nodeBestChoice)
									nodeBestChoice	= chatNode;
								
								// Pretend this was a priority queue we're looking through
								// and the earliest arrived chat goes first.
								else if (nodeBestChoice != chatNode)
								{	
									GuiChat bestChat	= nodeBestChoice.Tag as GuiChat;
									GuiChat nextChat	= chatNode.Tag as GuiChat;

									// If the callers wants the next waiting chat that's the
									// same or laterwaiting and it is later waiting, then go with it.
									if (bGoToNext)
									{
										// "Next" keeps the chat with the later timestamp and
										// "previous" keeps the one with the earlier timestamp.
										if (nextChat.ChatTimestamp > bestChat.ChatTimestamp)
											nodeBestChoice	= chatNode;
									}

									// If the callers wants the previous waiting chat and
									// this one is earlier waiting, then go with it.
									else
									{
										if (nextChat.ChatTimestamp < bestChat.ChatTimestamp)
											nodeBestChoice	= chatNode;
									}
								}
							}
					}
				}

				// If we got to here, there's no need to check immediately next to ourselves
				// for another waiting chat, just select the best choice we found.
				if (null != nodeBestChoice && nodeBestChoice != m_tvChats.SelectedNode)
					m_tvChats.SelectedNode = nodeBestChoice;
			}
			l.Unlock();
		}

		/// <summary>
		///	Takes a notification enum and a title and message, then 
		/// calls the other NotifyOperator method with that message.
		/// </summary>
		/// <param name="notification"></param>
		/// <param name="sTitle"></param>
		/// <param name="sMsg"></param>
		/// <param name="bCenterMsg"></param>
		private void NotifyOperator(frmMain.VelroRenNotifications notification, string sTitle, string sMsg, bool bCenterMsg)
		{
			// 4000 is the display time passed on to the pop-up when no time is given.
			NotifyOperator(notification, sTitle, sMsg, bCenterMsg, 4000);
		} // End of the NotifyOperator() method

		
		/// <summary>
		/// Plays our sound, flashes, and puts up a notification msg
		/// </summary>
		public void NotifyOperator(frmMain.VelroRenNotifications notification, string sTitle, string sMsg, bool bCenterMsg, int nTimeToShowFor)
		{
			try
			{
					// Play our sounds
					PlayOurSound(notification);		
					
					// Flash our app
					FlashWindow(notification);

					// Finally show our text
					if (null != sMsg)
					{
						bool	bNotify		= false;
						EventHandler func	= null;
						EventHandler cbfunc	= null;

						switch(notification)
						{
							// This notice is always shown and does not depend on the options,
							// though its sound and flash still do.
							case VelroRenNotifications.NotSignedIntoQueues:
								bNotify	= true;
								break;

							case VelroRenNotifications.NewChat:
								if (true == m_Options[NotificationType.NewChat, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;

							case VelroRenNotifications.NewVisitor:
								if (true == m_Options[NotificationType.NewVisitor, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;

							case VelroRenNotifications.ChatSegment:
								if (true == m_Options[NotificationType.ChatSegments, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;

							case VelroRenNotifications.JoinChat:
								if (true == m_Options[NotificationType.OperatorJoinChat, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;

							case VelroRenNotifications.JoinChatAsCoach:
								if (true == m_Options[NotificationType.CoachJoinChat, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;

							case VelroRenNotifications.ChatFinished:
								if (true == m_Options[NotificationType.ChatFinished, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;

							case VelroRenNotifications.OperatorLogsIn:
								if (true == m_Options[NotificationType.OperatorLogsIn, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;

							case VelroRenNotifications.ChatTransferAccepted:
								if (true == m_Options[NotificationType.AcceptTransfer, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;	

							case VelroRenNotifications.OperatorIM:
								if (true == m_Options[NotificationType.OperatorIM, NotificationMeans.NotifyWnd])
									bNotify	= true;
								break;
						}

						// func and cbfunc are always null here, so the pop-up is shown with no
						// click handlers.
						if (true == bNotify && null != sTitle && null != sMsg)
							TaskBoxNotification(sTitle, sMsg, bCenterMsg, func, cbfunc, "MsgWnd.bmp", nTimeToShowFor);
					}
			}
			
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			
		} // end of the NotifyOperator method 
		
		
		private void OnGotoChat(object sender, System.EventArgs e)
		{
			Trace.WriteLine("OnGotoChat");
		} // End of the OnGotoChat handler

		private void OnNewChat(object sender, System.EventArgs e)
		{
			Trace.WriteLine("OnNewChat");
		} // End of the OnNewChat handler


		// Flash the taskbar and system tray (we don't blink it since that will conflick with
		// the taskbox notification and chat notification, which blinks our tray icon)
		private void FlashWindow(VelroRenNotifications notification)	
		{	
			bool bNotify				= false;
			switch(notification)
			{
				case VelroRenNotifications.NewChat:
					if (true == m_Options[NotificationType.NewChat, NotificationMeans.Flash])
						bNotify		= true;
					break;

				case VelroRenNotifications.NewVisitor:
					if (true == m_Options[NotificationType.NewVisitor, NotificationMeans.Flash])
						bNotify		= true;
					break;

				case VelroRenNotifications.ChatSegment:
					if (true == m_Options[NotificationType.ChatSegments, NotificationMeans.Flash])
						bNotify		= true;
					break;

				case VelroRenNotifications.JoinChat:
					if (true == m_Options[NotificationType.OperatorJoinChat, NotificationMeans.Flash])
						bNotify		= true;
					break;

				case VelroRenNotifications.JoinChatAsCoach:
					if (true == m_Options[NotificationType.CoachJoinChat, NotificationMeans.Flash])
						bNotify		= true;
					break;

				case VelroRenNotifications.ChatFinished:
					if (true == m_Options[NotificationType.ChatFinished, NotificationMeans.Flash])
						bNotify		= true;
					break;

				case VelroRenNotifications.OperatorLogsIn:
					if (true == m_Options[NotificationType.OperatorLogsIn, NotificationMeans.Flash])
						bNotify		= true;
					break;

				case VelroRenNotifications.ChatTransferAccepted:
					if (true == m_Options[NotificationType.AcceptTransfer, NotificationMeans.Flash])
						bNotify		= true;
					break;	

				case VelroRenNotifications.OperatorIM:
					if (true == m_Options[NotificationType.OperatorIM, NotificationMeans.Flash])
						bNotify		= true;
					break;
			}

			// The window only flashes once, because the pop-up and tray icon have their own
			// blinking.
			if (true == bNotify)
				Notification.FlashWindowOnce(Handle, true);
		}	

		private void OnNotificationFinished(object sender, EventArgs ea)
		{	
			string sFunction			= "frmMain.OnNotificationFinished()";
			// The list's SyncRoot is locked, so anything else that adds to m_arNotifications must
			// lock the same object for this removal to be safe.
			FullLock l					= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_arNotifications.SyncRoot);

			try
			{
				if (l.IsLocked)
				{
					if (false == m_arNotifications.Contains(sender))
						Trace.WriteLine("ERROR - Unable to find TaskBarNotifier to remove from ArrayList");
					else
						m_arNotifications.Remove(sender);
				}
			}

			finally
			{
				l.Unlock();
			}
			
		} // End of the OnNotificationFinished function


		private void InitSoundFiles()
		{
			// The path comes from the current working directory, not the folder of the executable,
			// so starting the app from elsewhere leaves every sound null.
			string sCurrentDir					= System.Environment.CurrentDirectory;
			
			// A missing file is stored as null, and PlayOurSound then plays nothing for that
			// event.
			m_SoundFiles.NewChat			= (true == File.Exists(sCurrentDir + @"\AV\NewChat.wav")) ? sCurrentDir + @"\AV\NewChat.wav" : null;
			m_SoundFiles.ChatFinished		= (true == File.Exists(sCurrentDir + @"\AV\ChatFinished.wav")) ? sCurrentDir + @"\AV\ChatFinished.wav" : null;
			m_SoundFiles.NewVisitor			= (true == File.Exists(sCurrentDir + @"\AV\NewVisitor.wav")) ? sCurrentDir + @"\AV\NewVisitor.wav" : null;
			m_SoundFiles.ChatSegment		= (true == File.Exists(sCurrentDir + @"\AV\ChatSegment.wav")) ? sCurrentDir + @"\AV\ChatSegment.wav" : null;
			m_SoundFiles.JoinChat			= (true == File.Exists(sCurrentDir + @"\AV\JoinChat.wav")) ? sCurrentDir + @"\AV\JoinChat.wav" : null;
			m_SoundFiles.JoinChatAsCoach	= (true == File.Exists(sCurrentDir + @"\AV\JoinChatAsCoach.wav")) ? sCurrentDir + @"\AV\JoinChatAsCoach.wav" : null;
			// The OperatorLogsIn sound is read from OperatorOnline.wav and the ChatTransferred
			// sound from ChatTransferred.wav; those file names do not match the field names.
			m_SoundFiles.OperatorLogsIn		= (true == File.Exists(sCurrentDir + @"\AV\OperatorOnline.wav")) ? sCurrentDir + @"\AV\OperatorOnline.wav" : null;
			m_SoundFiles.ChatTransferred	= (true == File.Exists(sCurrentDir + @"\AV\ChatTransferred.wav")) ? sCurrentDir + @"\AV\ChatTransferred.wav" : null;
			m_SoundFiles.OperatorIM			= (true == File.Exists(sCurrentDir + @"\AV\OperatorIM.wav")) ? sCurrentDir + @"\AV\OperatorIM.wav" : null;
			
			Trace.WriteLine("InitSoundFiles()");
			Trace.WriteLine(m_SoundFiles.NewChat);
			Trace.WriteLine(m_SoundFiles.ChatFinished);
			Trace.WriteLine(m_SoundFiles.NewVisitor);
			Trace.WriteLine(m_SoundFiles.ChatSegment);
			Trace.WriteLine(m_SoundFiles.JoinChat);
			Trace.WriteLine(m_SoundFiles.JoinChatAsCoach);
			Trace.WriteLine(m_SoundFiles.OperatorLogsIn);
			Trace.WriteLine(m_SoundFiles.ChatTransferred);
			Trace.WriteLine(m_SoundFiles.OperatorIM);
		}


		private void PlayOurSound(frmMain.VelroRenNotifications sound)		
		{
			string snd					= null;
			switch (sound)
			{
				case VelroRenNotifications.NewChat:
					if (true == m_Options[NotificationType.NewChat, NotificationMeans.Sound])
						snd	= m_SoundFiles.NewChat;
					break;

				case VelroRenNotifications.ChatFinished:
					if (true == m_Options[NotificationType.ChatFinished, NotificationMeans.Sound])
						snd	= m_SoundFiles.ChatFinished;
					break;

				case VelroRenNotifications.NewVisitor:
					if (true == m_Options[NotificationType.NewVisitor, NotificationMeans.Sound])
						snd	= m_SoundFiles.NewVisitor;
					break;

				case VelroRenNotifications.ChatSegment:
					if (true == m_Options[NotificationType.ChatSegments, NotificationMeans.Sound])
						snd	= m_SoundFiles.ChatSegment;
					break;

				case VelroRenNotifications.JoinChat:
					if (true == m_Options[NotificationType.OperatorJoinChat, NotificationMeans.Sound])
						snd	= m_SoundFiles.JoinChat;
					break;

				case VelroRenNotifications.JoinChatAsCoach:
					if (true == m_Options[NotificationType.CoachJoinChat, NotificationMeans.Sound])
						snd	= m_SoundFiles.JoinChatAsCoach;
					break;

				case VelroRenNotifications.OperatorLogsIn:
					if (true == m_Options[NotificationType.OperatorLogsIn, NotificationMeans.Sound])
						snd	= m_SoundFiles.OperatorLogsIn;
					break;

				case VelroRenNotifications.ChatTransferAccepted:
					if (true == m_Options[NotificationType.AcceptTransfer, NotificationMeans.Sound])
						snd	= m_SoundFiles.ChatTransferred;
					break;

				case VelroRenNotifications.OperatorIM:
					if (true == m_Options[NotificationType.OperatorIM, NotificationMeans.Sound])
						snd	= m_SoundFiles.OperatorIM;
					break;
			}

			// SND_ASYNC returns at once, so a new sound cuts off one still playing, and
			// SND_FILENAME makes snd a file path.
			if (null != snd)
				Sounds.PlaySound(snd, IntPtr.Zero, Sounds.PlaySoundFlags.SND_ASYNC | Sounds.PlaySoundFlags.SND_FILENAME);
		}

		/// <summary>
		/// Fires when the left mouse button is depressed
		/// We need this to go with RequestListView_MouseMove and ..._MouseUp
		/// so we can tell which request was selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMouseDownSessionsLV(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_bMouseDownSessionsLV		= true;
			// GetItemAt returns null when the press lands on empty space, so the item recorded
			// here can be null.
			m_lviLastClickedItem		= m_lvSessions.GetItemAt(e.X, e.Y);

			Trace.WriteLine("Mouse Down");
		}
		
		private void OnMouseUpSessionsLV(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_bMouseDownSessionsLV		= false;
		}

		private void OnKeyUpSessionsLV(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			m_bKeyDownSessionsLV		= false;
		}

		private void OnKeyDownSessionsLV(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			m_bKeyDownSessionsLV		= true;
		}

		private void OnPagesLVMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_bMouseDownPagesLV			= false;
		}

		private void OnPagesLVMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_bMouseDownPagesLV			= true;
		}

		private void OnPagesLVKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			m_bKeyDownPagesLV			= false;
		}

		private void OnPagesLVKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			m_bKeyDownPagesLV			= true;
		}

		private void OnAdministerPreChatSurvey(object sender, System.EventArgs e)
		{
			AdministerSurvey(sender as SmartMenuItem, ChatSurveyType.PreChat);
		}

		private void OnAdministerOfflineSurvey(object sender, System.EventArgs e)
		{
			AdministerSurvey(sender as SmartMenuItem, ChatSurveyType.Offline);
		}

		private void OnAdministerPostChatSurvey(object sender, System.EventArgs e)
		{
			AdministerSurvey(sender as SmartMenuItem, ChatSurveyType.PostChat);
		}

		private void AdministerSurvey(SmartMenuItem mi, ChatSurveyType type)
		{
			string sFunction	= "frmMain.AdministerSurvey()";
			// The dialog opens whether or not this lock was taken, since IsLocked is never
			// checked.
			FullLock l			= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_DataMgr);

			try
			{
				// The menu item's Tag must be a ChatQueue; any other value gives a null queue, and
				// the exception is logged while no dialog is shown.
				ChatQueue queue		= mi.Tag as ChatQueue;

				string siteName		= m_DataMgr.GetSiteName(queue.SiteID);

				// Then we can spawn the dialog
				VelroRenWebService svc	= new VelroRenWebService();
				svc.Url					= WebSvcUrl;
				ManageSurveys ms		= new ManageSurveys(queue.SiteID, queue.QueueID, type, queue.QueueName, siteName, svc, m_OperatorMe.ClientGuiGuid);
				ms.Show();
			}
			
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			
			finally
			{
				l.Unlock();
			}
		}

		private void OnManageCannedResponses(object sender, System.EventArgs e)
		{
			try
			{
				// Then we can spawn the dialog
				CannedResponsesForm crForm	= new CannedResponsesForm(ref m_CannedResponses,
																	  m_OperatorMe.AccountName,
																	  m_OperatorMe.OperatorLogin  
																	 );

				if (DialogResult.Yes == crForm.ShowDialog())
				{
					// If we're here, then the user accepted a response, so we'll try to paste it
					// into the text box they last typed in.  If it's a disabled control, then we 
					// don't attempt the insert
					string sFunction	= "frmMain.OnManageCannedResponses()";
					// Only m_ChatCtrl is locked for the paste, and it is taken after the modal
					// dialog closes, so no lock is held while the dialog is open.
					FullLock l			= new FullLock(sFunction, true, true, false, LOCK_TIMEOUT, m_ChatCtrl);
					try
					{
						if (l.IsLocked)
							m_ChatCtrl.InsertCannedResponse(crForm.SelectedCannedResponse.ResponseText);
					}
					
					finally
					{
						l.Unlock();
					}
				}

			}
			
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			
			finally
			{
				// The canned-response menu is rebuilt in finally, so edits made in the dialog
				// appear even when it was cancelled or the paste failed.
				LoadCannedResponseMenu();
			}
		}
	}
}
