using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Security.Principal;
using Microsoft.Win32;
using MachGUI.WebRefOperatorInterface;
using CheckBox = System.Windows.Forms.CheckBox;
using TextBox = System.Windows.Forms.TextBox;

using Button = System.Windows.Forms.Button;
using ComboBox = System.Windows.Forms.ComboBox;


#if SIMULATE_CHATQUEUES
using SMI_SimulatedChat;
#endif

namespace FenvaLio.VelroRen.MachGUI
{
	public partial class frmMain : Form
	{
		#region Link to parent form
		private void SyncChatsTVtoSiteTV()
		{
			FullLock l = new FullLock("frmMain.SyncChatsTVtoSiteTV()", true, true, false, LOCK_TIMEOUT, m_tvChats, m_SyncViews);
			try
			{
				if (l.IsLocked)
				{
					if (m_SyncViews.CurrentSite != null)
					{
						if (GetSelectedChatTVSiteIDContext() != m_SyncViews.CurrentSite.SiteID)
						{
							foreach (TreeNode tn in m_tvChats.Nodes)
							{
								if (((Site)tn.Tag).SiteID == m_SyncViews.CurrentSite.SiteID && m_tvChats.SelectedNode != tn)
								{
									m_tvChats.SelectedNode = tn;
									break;
								}
							}
						}
					}
				}
			}
			finally
			{
				l.Unlock();
			}
		}

		private void SyncChatsTVtoSessionsLV()
		{
			FullLock l = new FullLock("frmMain.SyncChatsTVtoSessionsLV()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_tvChats, m_SyncViews);
			try
			{
				if (l.IsLocked)
				{
					TreeNode tnToSelect = null;
					if (m_SyncViews.CurrentSession != null)
					{
						int	    iCurrSiteID = GetSelectedChatTVSiteIDContext();
						int		iSessSiteID = m_SyncViews.CurrentSession.SiteID;
						GuiChat	Chat        = m_DataMgr.GetChatFromSession(m_SyncViews.CurrentSession.SessionGuid);
						if (Chat != null || iSessSiteID != iCurrSiteID)
						{
							foreach (TreeNode tnSite in m_tvChats.Nodes)
							{
								if (((Site)tnSite.Tag).SiteID == iSessSiteID)
								{
									if (Chat == null)
									{
										if (m_tvChats.SelectedNode != tnSite)
											tnToSelect = tnSite;
										break;
									}
									else
									{
										foreach (TreeNode tnQueue in tnSite.Nodes)
										{
											if (((ChatQueue)tnQueue.Tag).QueueID == Chat.QueueID)
											{
												foreach (TreeNode tn in tnQueue.Nodes)
												{
													if (tn.Tag is GuiChat && ((GuiChat)tn.Tag).ChatID == Chat.ChatID)
													{
														if (m_tvChats.SelectedNode != tn)
															tnToSelect = tn;
														goto FoundStopLooking;
													}
													else if (tn.Tag is GuiOperator)
													{
														foreach (TreeNode Child in tn.Nodes)
														{
															if (Child.Tag is GuiChat && ((GuiChat)Child.Tag).ChatID == Chat.ChatID)
															{
																if (m_tvChats.SelectedNode != Child)
																	tnToSelect = Child;
																goto FoundStopLooking;
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					FoundStopLooking:
					if (tnToSelect != null)
						m_tvChats.SelectedNode = tnToSelect;
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
			finally
			{
				l.Unlock();
			}
		}

		private void SyncSitesTVtoChatsTV()
		{
			FullLock l = new FullLock("frmMain.SyncSitesTVtoChatsTV()", true, true, false, LOCK_TIMEOUT, m_tvSites, m_SyncViews);
			try
			{
				if (l.IsLocked)
				{
					int iCurrChatTVSiteIDContext = GetSelectedChatTVSiteIDContext();
					if (m_SyncViews.CurrentSite != null && -1 != iCurrChatTVSiteIDContext && m_SyncViews.CurrentSite.SiteID != iCurrChatTVSiteIDContext)
					{
						foreach (TreeNode tn in m_tvSites.Nodes[0].Nodes)
						{
							Site S = tn.Tag as Site;
							if (S.SiteID == iCurrChatTVSiteIDContext)
							{
								m_tvSites.SelectedNode = tn;
								break;
							}
						}
					}
				}
			}
			finally
			{
				l.Unlock();
			}
		}

		private void SyncSessionsLVtoChatTV()
		{
			FullLock l = new FullLock("frmMain.SyncSessionsLVtoChatTV()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_lvSessions, m_SyncViews);
			if (l.IsLocked && m_SyncViews.CurrentChat != null)
			{
				if (m_SyncViews.CurrentSession == null || m_SyncViews.CurrentSession.SessionGuid != m_SyncViews.CurrentChat.SessionGuid)
				{
					GuiSiteSession sessChat;
					m_DataMgr.GetSession(m_SyncViews.CurrentChat.SiteID, m_SyncViews.CurrentChat.SessionGuid, out sessChat);
					foreach (ListViewItem lvi in m_lvSessions.Items)
					{
						GuiSiteSession sessItem = lvi.Tag as GuiSiteSession;
						if (sessItem == sessChat)
						{
							if (!lvi.Selected)
								lvi.Selected = true;
							break;
						}
					}
				}
			}
			l.Unlock();
		}
		#endregion
		#region Menu and tool strip handlers
		private void mnuViewTrace_Click(object sender, System.EventArgs e)
		{
			Trace.WriteLine("mnuViewTrace_Click()");
		}

		private void OnToolBarClick(object sender, ToolBarButtonClickEventArgs e)
		{
			ToolBarButton Src = e.Button;

			if (Src.DropDownMenu != null)
			{
			}
		}
		#endregion
		#region Event handlers

		private void OnSelectSession(object sender, System.EventArgs e)
		{
			FullLock l = new FullLock("frmMain.OnSelectSession()", true, true, false, LOCK_TIMEOUT, m_tvChats, m_lvSessions, m_TabPages, m_CoBrowser, m_SyncViews);
			try
			{
				if (l.IsLocked)
				{
					bool bMouseOrkey = m_bMouseDownSessionsLV || m_bKeyDownSessionsLV;
					if(!((m_lvSessions.SelectedItems.Count > 0 || bMouseOrkey) &&
						(!m_bMouseDownSessionsLV || m_lviLastClickedItem != null || m_SyncViews.CurrentSession == null)) ||
						m_lvSessions.SelectedItems.Count > 0)
					{
						bool bNavigate = true;
						if (m_lvSessions.SelectedItems.Count == 0)
						{
							// Deselected all sessions
							m_SyncViews.CurrentSession	= null;
							m_SyncViews.LastPage		= null;
						}
						else
						{
							// Otherwise, a session is selected
							m_SyncViews.CurrentSession = m_lvSessions.SelectedItems[0].Tag as GuiSiteSession;

							int NumPages = m_SyncViews.CurrentSession.PageCount;

							if (NumPages == 0)
							{
								m_SyncViews.LastPage = null;
								Trace.WriteLine("DEBUG: - GUI - OnSelectSession() - Selected session has no pages");
							}
							else
							{
								// Remember the current page and, if the co-browse tab is shown, change the CoBrowser
								GuiSiteSessionPage Page = m_SyncViews.CurrentSession.CurrentPage;
								m_SyncViews.LastPage = Page;
								if (Page != null && m_tpCoBrowse == m_TabPages.SelectedTab)
								{
									CoBrowseToPage(Page);
									bNavigate = false;
								}
							}
						}
						
						// Load chat transcript and update page list view
						LoadChatHistory(m_SyncViews.CurrentSession);
						UpdatePagesLV(bNavigate);
						// Check the corresponding chat in the chats tree (only if mouse down or key down, don't cause circular reference)
						if (bMouseOrkey)
							SyncChatsTVtoSessionsLV();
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

		private void m_lvSessions_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			FullLock l = new FullLock("frmMain.m_lvSessions_ColumnClick()", true, true, false, LOCK_TIMEOUT, m_lvSessions);
			if (l.IsLocked && m_lvSessions.Columns.Count > e.Column)
			{
				ColumnHeader Col = m_lvSessions.Columns[e.Column];
				Trace.WriteLine("Column clicked: " + Col.Text);
			}
			l.Unlock();
		}

		private void OnPageSelected(object sender, System.EventArgs e)
		{
			FullLock l = new FullLock("frmMain.OnPageSelected()", true, true, false, LOCK_TIMEOUT, m_tvChats, m_lvPages);
			try
			{
				if (l.IsLocked)
				{
					bool bMouseOrkey = m_bMouseDownPagesLV || m_bKeyDownPagesLV;
					if(!(m_lvPages.SelectedItems.Count > 0 || bMouseOrkey) || m_lvPages.SelectedItems.Count > 0)
					{
						UpdatePageDetailsTab();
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
		#endregion

		protected void OnLogoutCallback(IAsyncResult Result)
		{
		}

		private bool Logout(string sMsg, bool bCheckChats)
		{
			bool bRet = true;
			VelroRenWebService WebSvc = new VelroRenWebService();
			WebSvc.Url = WebSvcUrl;

			Trace.WriteLine("Logout() - Called with CheckChats = " + bCheckChats.ToString());

			FullLock l = new FullLock("frmMain.Logout()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_OperatorMe, m_ChatCtrl, m_CannedResponses);
			try
			{
				int	iActiveChats = m_DataMgr.NumOperatorActiveChats(m_OperatorMe.OperatorID);

				// Check if operator has active chat sessions
				if (bCheckChats && iActiveChats > 0)
					bRet = ExitActiveChats(iActiveChats, sMsg, false);
				
				if (bRet)
				{
					// OK, operator is logging out
					m_UDPMgr.Close();

					if (OurConnectionState != ServerConnectionState.NotConnected)
					{
						try
						{                            
							WebSvc.BeginOperatorLogout(m_OperatorMe.ClientGuiGuid, m_OperatorMe.OperatorID,
                                                       BuildCannedResponsesDataSet(m_OperatorMe.OperatorID), m_LogoutCallback, null);
						}
						catch (SoapException e)
						{
							Trace.WriteLine("The web service failed using URL:\r\n" + WebSvc.Url + "\r\n\r\nSoapException:\r\n" + WebSvc.Url + "\r\n"  + e.ToString());

							// Log to System Event Log
							SmartEventLog.WriteEntry(EVT_LOG_SOURCE, e.ToString(), System.Diagnostics.EventLogEntryType.Warning, 1100);
						}
						catch (WebException e)
						{
							Trace.WriteLine("The web service failed using URL:\r\n" + WebSvc.Url + "\r\n\r\nWebException:\r\n" + e.ToString());
						}
						catch (Exception e)
						{
							Trace.WriteLine("Failed to logout.\r\n\r\nException:\r\n" + e.ToString());
						}
					}

					// Clean up GUI
					m_DataMgr.OperatorLoggedOut();

					// Check if chat exists, set it to null so control doesn't change it
					if (m_ChatCtrl.Chat != null)
						m_ChatCtrl.Chat = null;

					// Clear canned responses menu
					LoadCannedResponseMenu();

					// Log to System Event Log
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, "Operator Gui logged out of server", System.Diagnostics.EventLogEntryType.Information, 1206);
				
					// Clear cobrowse browser
					NavigateBrowser(m_CoBrowser, "", "", "");
					// Clear history text box
					LoadChatHistory(null);

					// Cleanup vars
					m_OperatorMe.Availability	= OperatorAvailability.Available;
					m_OperatorMe.ClientGuiGuid	= Guid.Empty;
					m_AwayMode					= AwayMode.Offline;
					OurConnectionState			= ServerConnectionState.NotConnected;
					m_taskPanelChats.HeaderText = "Chats: 0 Waiting / 0 Accepted";
					UpdateStatusBar(StatusBarPanels.GuiOperator, "", -1);
					// clean up notifier windows
					foreach (TaskbarNotifier tb in m_arNotifications)
						tb.Dispose();
					m_arNotifications.Clear();
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
			finally
			{
				l.Unlock();
			}
			return bRet;
		}
		#region Sites Tree View Manipulators

		public void UnLoadSitesTV()
		{
			FullLock l = new FullLock("frmMain.UnLoadSitesTV()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_tvSites);
			if (l.IsLocked)
				m_tvSites.Nodes.Clear();
			l.Unlock();
		}

		public void ReLoadSitesTV()
		{
			UnLoadSitesTV();
			FullLock l = new FullLock("frmMain.ReLoadSitesTV()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_tvSites);
			if (l.IsLocked)
			{
				// Add up node that is pseudo 'all sites' (not to be confused with site ID 0 version)
				TreeNode tn = new TreeNode(SITES_TV_TOP_NODE, (int)TvImage.TLEAF, (int)TvImage.TLEAF);
				m_tvSites.Nodes.Add(tn);
				
				// Get all sites on this server from data manager
				// Load each site into the Tree View control
				foreach (Site s in m_DataMgr.Sites)
				{
					int iIconIndex = s.Validated ? (int)TvImage.SITE_VALID : (int)TvImage.SITE_INVALID;
					
					// Add each site off of the "All sites" node
					TreeNode Node = new TreeNode(s.SiteName, iIconIndex, iIconIndex);
					Node.Tag = s;
					m_tvSites.Nodes[0].Nodes.Add(Node);
				}

				// Select the top node
				m_tvSites.SelectedNode = tn;
			}
			l.Unlock();
		}
		#endregion
		#region Operators Tree View Manipulators

		public void UnLoadOperatorsTV()
		{
			FullLock l = new FullLock("frmMain.UnLoadOperatorsTV()", true, true, false, LOCK_TIMEOUT, m_tvOperators);
			if (l.IsLocked)
				m_tvOperators.Nodes.Clear();
			l.Unlock();
		}

		private void UpdateAcctAdminInOperatorsTV(GuiOperator op)
		{
			if (op == null) 
				throw new System.ArgumentException("null == op");
			
			FullLock l = new FullLock("frmMain.UpdateAcctAdminInOperatorsTV()", true, true, false, LOCK_TIMEOUT, m_tvOperators);
			if (l.IsLocked)
			{
				TreeNode tn		= null;
				int iIconIndex	= OperatorImageIndex(OperatorImage.OP_TV, op);
				foreach (TreeNode Node in m_tvOperators.Nodes)
				{
					if (Node.Tag.Equals(op))
					{
						tn = Node;
						break;
					}
				}

				if (tn == null)
				{
					tn = new TreeNode();
					tn.Tag = op;
					m_tvOperators.Nodes.Add(tn);
				}

				tn.ImageIndex			= iIconIndex;
				tn.SelectedImageIndex	= iIconIndex;
				tn.Text					= " " + op.NameAndAvailability;
			}
			l.Unlock();
		}

		private void UpdateOperatorInOperatorsTV(GuiOperator op)
		{
			if (op == null) 
				throw new System.ArgumentException("null == op");
			
			// special case of account admin            
			if (op.IsAccountAdmin)
				UpdateAcctAdminInOperatorsTV(op);
			else
			{
				FullLock l = new FullLock("frmMain.UpdateOperatorInOperatorsTV()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_tvOperators);
				if (l.IsLocked)
				{
					foreach (TreeNode Node in m_tvOperators.Nodes)
					{
						// NOTE: This may not be a site always, there may be 'super admin' icons for 'all' operators
						if (Node.Tag is Site)
						{
							Site tmpSite	= Node.Tag as Site;
							TreeNode tn		= null;
							foreach (TreeNode child in Node.Nodes)
							{
								if (child.Tag.Equals(op))
								{
									tn = child;
									break;
								}
							}

							if (op.AuthorizedSiteIDs.Contains(tmpSite.SiteID))
							{
								if (tn == null)
								{
									tn = new TreeNode();
									tn.Tag = op;
									Node.Nodes.Add(tn);
								}
					
								string text	= string.Format("{0}{1}", op.IsSiteAdmin(tmpSite.SiteID) ? " " : "", op.NameAndAvailability);
								int iIndex	= OperatorImageIndex(OperatorImage.OP_TV, op, tmpSite.SiteID);
								tn.ImageIndex			= iIndex;
								tn.SelectedImageIndex	= iIndex;
								tn.Text					= text;
							}
						}
					}
				}
				l.Unlock();
			}
		}

		public void ReLoadOperatorsTV()
		{
			FullLock l = new FullLock("frmMain.ReLoadOperatorsTV()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_tvOperators);
			try
			{
			if (l.IsLocked)
			{
				m_tvOperators.SuspendLayout();
				try
				{

				UnLoadOperatorsTV();
				
				// Get all sites on this server from data manager
				// Load each site into the Tree View control
				foreach (Site s in m_DataMgr.Sites)
				{
					int iIconIndex = s.Validated ? (int)TvImage.SITE_VALID : (int)TvImage.SITE_INVALID;
					
					// Add each site to the tree view control
					TreeNode Node = new TreeNode(s.SiteName, iIconIndex, iIconIndex);
					Node.Tag = s;
					m_tvOperators.Nodes.Add(Node);
				}
               
				// Get all operators from data manager and load them into tree view
				ArrayList arOps = m_DataMgr.Operators;

				foreach (GuiOperator op in arOps)
				{
					Trace.WriteLine(string.Format("MainForm ReLoadOperatorsTV() - {0} ({1}): {2}", op.OperatorLogin, op.OperatorID.ToString(), op.Online.ToString()));

					// operators that are acct admins are shown a special case in tree view control                 
					if (op.IsAccountAdmin)
					{
						int iIconIndex		= OperatorImageIndex(OperatorImage.OP_TV, op);
						// Create the account admin node at the top level of the tree view
						TreeNode tn			= new TreeNode(" " + op.NameAndAvailability, iIconIndex, iIconIndex);
						tn.Tag				= op;
						m_tvOperators.Nodes.Add(tn);
					}
					else
					{
						foreach (int iSiteID in op.AuthorizedSiteIDs)
						{
							Trace.WriteLine("   Authorized site: " + iSiteID.ToString());
							TreeNode SiteNode = null;
							foreach (TreeNode tnSite in m_tvOperators.Nodes)
							{
								if (tnSite.Tag is Site && ((Site)tnSite.Tag).SiteID == iSiteID)
								{
									SiteNode = tnSite;
									break;
								}
							}

							if (SiteNode == null)
								throw new Exception(string.Format("Tried to add operator {0} ({1}) on site ID {2} but the site was not in the operators tree view",
									op.OperatorLogin, op.OperatorID, iSiteID));

							// Make sure the operator is not already listed under this site
							foreach (TreeNode tnOp in SiteNode.Nodes)
							{
								if (((GuiOperator)tnOp.Tag).OperatorID == op.OperatorID)
									throw new Exception(string.Format("Tried to add operator {0} ({1}) on site ID {2} but the operator was already in operators tree view",
										op.OperatorLogin, op.OperatorID, iSiteID));
							}

							int iIconIndex		= OperatorImageIndex(OperatorImage.OP_TV, op, iSiteID);
							string text			= string.Format("{0}{1}", op.IsSiteAdmin(iSiteID) ? " " : "", op.NameAndAvailability);
							TreeNode tn			= new TreeNode(text, iIconIndex, iIconIndex);
							tn.Tag				= op;
							op.InOperatorTV = true;
							SiteNode.Nodes.Add(tn);
						}
					}
				}
				}
				finally
				{
					m_tvOperators.ResumeLayout();
				}
			}
			}
			finally
			{
				l.Unlock();
			}
		}
		#endregion
		#region Chats Tree View Manipulators
		private void UnLoadChatsTV()
		{
			FullLock l = new FullLock("frmMain.UnLoadChatsTV()", true, true, false, LOCK_TIMEOUT, m_tvChats);
			if (l.IsLocked)
				m_tvChats.Nodes.Clear();
			l.Unlock();
		}

		private void ReLoadChatsTV()
		{
			FullLock l = new FullLock("frmMain.ReLoadChatsTV()", true, true, false, LOCK_TIMEOUT, m_DataMgr, m_OperatorMe, m_tvChats);
			if (l.IsLocked)
			{
				UnLoadChatsTV();
				
				// Get a list of all sites this operator is assigned to (both oper and admin assignments should work here)
				ArrayList arSites = new ArrayList();
				foreach (Site S in m_DataMgr.Sites)
				{
					foreach (int iQueueID in S.ChatQueueIDs)
					{
						if (m_OperatorMe.AuthorizedQueueIDs.Contains(iQueueID))
						{
							arSites.Add(S);
							break;
						}
					}
				}

				// Load each active site into the Chat Queue Tree View control
				foreach (Site s in arSites)
				{
					int iIconIndex = s.Validated ? (int)TvImage.SITE_VALID : (int)TvImage.SITE_INVALID;
					TreeNode tns = new TreeNode(s.SiteName, iIconIndex, iIconIndex);
					tns.Tag = s;

					// Get the queues for each site
					foreach (ChatQueue q in m_DataMgr.GetChatQueuesBySite(s.SiteID))
					{
						if (m_OperatorMe.AuthorizedQueueIDs.Contains(q.QueueID))
						{
							TreeNode tnq = new TreeNode(q.QueueName, (int)TvImage.FOLDER, (int)TvImage.FOLDER);
							tnq.Tag = q;
							
							// Get the operators for each queue
							foreach (GuiOperator op in m_DataMgr.OperatorsInQueue(s.SiteID, q.QueueID, false))
							{
								int iIndex = OperatorImageIndex(OperatorImage.CHAT_TV, op, s.SiteID, q.QueueID);
								string text;
								// Indent text for hierarchical appearance
								if (op.IsAccountAdmin)
									text = "  " + op.NameAndAvailability;
								else if (op.IsSiteAdmin(s.SiteID))
									text = " " + op.NameAndAvailability;
								else
									text = op.NameAndAvailability;
								TreeNode tno = new TreeNode(text, iIndex, iIndex);
								tno.Tag = op;
								op.InChatTV = true;
								tnq.Nodes.Add(tno);
							}
							tns.Nodes.Add(tnq);
						}
					}
					//  add the site node, we're done with it
					m_tvChats.Nodes.Add(tns);
				}
			}
			l.Unlock();
		}
		#endregion
	}
}
