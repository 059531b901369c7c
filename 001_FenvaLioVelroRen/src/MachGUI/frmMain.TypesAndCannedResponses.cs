using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using System.Data;

using FenvaLio.VelroRen;



namespace FenvaLio.VelroRen.MachGUI
{
	public partial class frmMain : System.Windows.Forms.Form
	{
        /// <summary>
        /// Orders sessions by user-agent text, ignoring case. The row Tag must hold a
        /// GuiSiteSession; a row with any other Tag makes the comparison throw.
        /// </summary>
        public class ListViewUserAgentSort : ListViewSort
        {
            public ListViewUserAgentSort(int sortColumn, bool ascending) : base(sortColumn, ascending)
            {
            }

            protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
            {
                GuiSiteSession SessionLVI = lvi.Tag as GuiSiteSession;
                GuiSiteSession SessionRVI = rvi.Tag as GuiSiteSession;

                return string.Compare(SessionLVI.UserAgent, SessionRVI.UserAgent, true);
            }
        }

        /// <summary>
        /// Orders sessions by start time, so ascending order puts the earliest arrival first and,
        /// in effect, the longest time on site.
        /// </summary>
        public class ListViewTimeOnSiteSort : ListViewSort
        {
            public ListViewTimeOnSiteSort(int sortColumn, bool ascending) : base(sortColumn, ascending)
            {
            }

            protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
            {
                GuiSiteSession SessionLVI = lvi.Tag as GuiSiteSession;
                GuiSiteSession SessionRVI = rvi.Tag as GuiSiteSession;

                return SessionLVI.StartTime.CompareTo(SessionRVI.StartTime);
            }
        }

        private enum OperatorImage
        {			
			OP_TV				= 0,
			CHAT_TV				= 1,
			OPERATOR_TV			= OP_TV,
		};

		private enum AwayMode
		{
			Offline				= 0,	// The operator is currently logged out
			UserActive			= 1,	// The user has recently interacted with VelroRen
			UserInactive		= 2,	// prompt the user to become active!
			AwayTimeout			= 3,	// The operator has been away too long and is now considered offline, force them to log in
		};

		private enum ReasonForInsert
		{		
			NewChat				= 0,
			ChatAccepted		= 1,
			TransferAccepted	= 2,
			FirstLogin			= 3,
			Unknown				= 4,
		};

		public enum StatusBarPanels
		{		
			GuiOperator			= 0,
			Server				= 1,
			Chats				= 2,
		};

		public enum ReasonForClose
		{		
			Unknown				= 0,
			SysMenu				= 1,
			CallInCode			= 2,
			TaskManager			= 3,
			SysShutdown			= 4
		};

		public enum ServerConnectionState
		{
			NotConnected		= 0,
			Connecting			= 1,
			Connected			= 2
		};


		#region [Events ...]

        public enum VelroRenNotifications { NewChat, NewIM, Ringback, NewVisitor, ChatSegment, JoinChat, JoinChatAsCoach, DeclineChat, VisitorLeftChat, OperatorLeftChat, ChatFinished, ChatTransferAccepted, OperatorLogsIn, OperatorIM, NotSignedIntoQueues,
            Chat = ChatSegment, OperatorJoinAnyOp = JoinChat, CoachJoinAnyOp = JoinChatAsCoach, OperatorLeftAnyOp = OperatorLeftChat, CoachLeftAnyOp = OperatorLeftChat }
        private struct SoundFiles
        {
            public string NewChat;
            public string ChatFinished;
            public string NewVisitor;
            public string ChatSegment;
            public string JoinChat;
            public string JoinChatAsCoach;
            public string OperatorLogsIn;
            public string ChatTransferred;
            public string OperatorIM;
        }

        internal class Sounds
        {
            public Sounds()
            {
            }

            [Flags]
            public enum PlaySoundFlags : int
            {
                SND_SYNC = 0x0000, /* play synchronously (default) */
                SND_ASYNC = 0x0001, /* play asynchronously */
                SND_NODEFAULT = 0x0002, /* silence not default, if sound not found */
                SND_MEMORY = 0x0004, /* pszSound points to a memory file */
                SND_LOOP = 0x0008, /* loop the sound until next sndPlaySound */
                SND_NOSTOP = 0x0010, /* don't stop any currently playing sound */
                SND_NOWAIT = 0x00002000, /* don't wait if the driver is busy */
                SND_ALIAS = 0x00010000, /* name is a registry alias */
                SND_ALIAS_ID = 0x00110000, /* alias is a precise identifier */
                SND_FILENAME = 0x00020000, /* name is file name */
                SND_RESOURCE = 0x00040004, /* name is resource name or atom */
            }

            [DllImport("winmm.dll", EntryPoint = "PlaySound")]
            public static extern long PlaySound(string szSound, IntPtr hMod, PlaySoundFlags flags);
        }

		private delegate void NotificationHandlerDelegate(object sender, EventArgs e);
		private delegate void LoginDelegate();
		private delegate bool LogoutDelegate(String sMsg, bool bCheckChats);
		private delegate void NotifyOperatorDelegate(VelroRenNotifications notification,String sTitle,String sMsg,bool bCenterMsg, int nTimeToShowFor);
		private delegate void UpdateSessionViewsDelegate(bool bDataSync);
		private delegate void ShowInvalidSitesDelegate(StringCollection scInvalidSites);
		private delegate void SyncDataDelegate(int nSessionsUpdated,int nNewSessions,int nPages,ArrayList arNewOperators,
											   ArrayList arOperatorsUpdated,ArrayList arOperatorsDeleted,
											   ArrayList arChatsUpdated,ArrayList arAdminUpdated, DataTable dtIMSegments,
											   StringCollection scInvalidSites);
		#endregion

		private void LoadCannedResponseMenu()
		{
			try
			{
				if (m_CannedResponses == null)
				{
					// Disable the menu items, we aren't connected to a database anymore!
					m_miOperatorCannedResponses.Enabled = false;
					m_miSystemCannedResponses.Enabled = false;
					m_miManageCannedResponses.Enabled = false;

					//Fill with defaults
					m_CannedResponses = new CannedResponses(null,Shortcut.CtrlShiftF1,Shortcut.CtrlF1,12);
				}
				else
				{
					ArrayList cansysctrls = m_CannedResponses.SystemResponsesShortcut;
					ArrayList canopctrls = m_CannedResponses.OperatorResponsesShortcut;

					//update the shortcuts
					if (cansysctrls.Count > 0)
					{
						m_miSystemCannedResponses.MenuItems.Clear();
						Shortcut nSysKey;

						nSysKey = m_CannedResponses.ShortcutKeySystem;
						for (int i=0;i < cansysctrls.Count;i++)
						{
							CannedResponse r = cansysctrls[i] as CannedResponse;

							// The shortcut key advances by one enum step per item, so the menu key
							// order follows the list order starting at ShortcutKeySystem.
							MenuItem miSRP = new MenuItem(r.ResponseName , new EventHandler(OnSelectShortcut) , nSysKey++ );
							miSRP.ShowShortcut = true;

							m_miSystemCannedResponses.MenuItems.Add(miSRP);
							// Jumping i to Count ends the loop after the item at index
							// MaxShortcuts - 1 has been added, so the menu holds at most MaxShortcuts
							// entries. With the default of 12 that is 12 items, each key one
							// step past the one before.
							if (i >= m_CannedResponses.MaxShortcuts - 1) i = cansysctrls.Count; // can add more canned respons than 10 (we limit shortcuts to 10)
						}
						m_miSystemCannedResponses.Enabled = true;
					}
					else
						m_miSystemCannedResponses.Enabled = false;

					if (canopctrls.Count > 0)
					{
						m_miOperatorCannedResponses.MenuItems.Clear();
						Shortcut nOpKey;

						nOpKey = m_CannedResponses.ShortcutKeyOperator;
						for (int i=0;i < canopctrls.Count;i++)
						{
							CannedResponse r = canopctrls[i] as CannedResponse;

							MenuItem miOPR = new MenuItem(r.ResponseName , new EventHandler(OnSelectShortcut), nOpKey++ );
							miOPR.ShowShortcut = true;
							m_miOperatorCannedResponses.MenuItems.Add(miOPR);
							// Same cap as the system menu: at most MaxShortcuts menu items,
							// and later responses get no menu entry.
							if (i >= m_CannedResponses.MaxShortcuts - 1) i = canopctrls.Count; // can add more canned respons than 10 (we limit shortcuts to 10)
						}
						m_miOperatorCannedResponses.Enabled = true;
					}
					else
						m_miOperatorCannedResponses.Enabled = false;

					m_miManageCannedResponses.Enabled = true;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("LoadCannedResponseMenu() - Exception:\r\n" + ex.ToString());
			}
		}


		private void OnSelectShortcut(object sender, EventArgs e)
		{
			try
			{
				MenuItem mi = (MenuItem) sender;
				CannedResponse cr = null;

				if (mi.Parent == m_miOperatorCannedResponses)
				{
					// The menu position is used as the response index. This only holds because
					// menu items are added in the same order as OperatorResponsesShortcut.
					cr = m_CannedResponses.GetCannedResponse(ResponseType.Operator,true,mi.Index);
					Trace.WriteLine(string.Format("Operator - {0}: {1}",cr.ResponseName,cr.ResponseText));
				}
				else
				{
					if (mi.Parent == m_miSystemCannedResponses)
					{
						cr = m_CannedResponses.GetCannedResponse(ResponseType.System,true,mi.Index);
						Trace.WriteLine(string.Format("System - {0}: {1}",cr.ResponseName,cr.ResponseText));
					}
				}
				// When the sender belongs to neither menu, cr stays null and InsertCannedResponse
				// does nothing.
				InsertCannedResponse(cr);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		private void InsertCannedResponse(CannedResponse r)
		{
			if (r != null)
			{
				// Writes to the chat control only while it holds the lock. If the lock is not
				// taken within LOCK_TIMEOUT, the reply is silently dropped.
				FullLock f = new FullLock("frmMain.InsertCannedResponse()",true,true,false,LOCK_TIMEOUT,new object[] {m_ChatCtrl});
				try
				{
					if (f.IsLocked)
					{
						m_ChatCtrl.InsertCannedResponse(r.ResponseText);
					}
				}
				finally
				{
					f.Unlock();
				}
			}
		}

		public int GetChatImageIndexFromState(GuiChat chat)
		{
			if (chat == null) return -1;

			// The null branch here can never be reached because of the early return above. Image
			// indices: new (not yet accepted), transferring, ended (waiting to be removed), and
			// the plain chat image for any other state.
			return (chat == null ? IMG_BLANK : !chat.BeenAccepted ? IMG_NEW_CHAT : chat.CurrentlyTransferring ? IMG16_XFR_CHAT : GuiChatStatus.WaitingToRemoveChat == chat.Status ? IMG_CHAT_ENDED : IMG_CHAT);
		}

		private ListViewItem GetListViewItem(ListView lv, Guid SessionGuid)
		{
			ListViewItem lviFound = null;

			// Look for the currently selected item in the list view.
			foreach (ListViewItem item in lv.Items)
			{
				GuiSiteSession s = item.Tag as GuiSiteSession;

				if (s != null && s.SessionGuid == SessionGuid)
				{
					lviFound = item;
					break;
				}
			}

			return lviFound;
		}


		/// <summary>
		/// One Sequence counter runs through both tables, so numbers never repeat. For example, 2
		/// shortcut, 1 non-shortcut and 3 system responses take sequences 0-1, 2, and 3-5.
		/// </summary>
		public DataSet BuildCannedResponsesDataSet(int nOperatorID)
		{
			DataSet ds = null;
			DataTable dtCR = new DataTable("OperatorCannedResponses");
			dtCR.Columns.Add("OperatorID",typeof(Int32));
			dtCR.Columns.Add("ResponseName",typeof(System.String));
			dtCR.Columns.Add("ResponseText",typeof(System.String));
			dtCR.Columns.Add("Sequence",typeof(Int32));
			dtCR.Columns.Add("Shortcut",typeof(bool));
			dtCR.Columns.Add("IsURL",typeof(bool));

			int seq = 0;
			// add all the operator canned resposes with shortcuts
			foreach (CannedResponse cr in m_CannedResponses.OperatorResponsesShortcut)
			{
				// Only responses flagged as operator responses are exported. Skipped ones use no
				// sequence number.
				if (cr.IsOperatorCannedResponse)
					dtCR.Rows.Add(new object[] {nOperatorID,cr.ResponseName,cr.ResponseText,seq++,true,cr.IsURL});
			}
			// add all the operator canned resposes without shortcuts
			foreach (CannedResponse cr in m_CannedResponses.OperatorResponsesNoSC)
			{
				if (cr.IsOperatorCannedResponse)
					dtCR.Rows.Add(new object[] {nOperatorID,cr.ResponseName,cr.ResponseText,seq++,false,cr.IsURL});
			}

			DataTable dtAssoc = new DataTable("AcctCanRespAssoc");
			dtAssoc.Columns.Add("OperatorID",typeof(Int32));
			dtAssoc.Columns.Add("AcctResponseID",typeof(Int32));
			dtAssoc.Columns.Add("Sequence",typeof(Int32));
			foreach (CannedResponse cr in m_CannedResponses.SystemResponsesShortcut)
			{
				dtAssoc.Rows.Add(new object[] {nOperatorID,cr.DBID,seq++});
			}

			// Calling this clears the loaded responses. The next LoadCannedResponseMenu then
			// disables the reply menus and restores the defaults.
			m_CannedResponses = null;

			ds = new DataSet();
			ds.Tables.Add(dtCR);
			ds.Tables.Add(dtAssoc);
			return ds;
		}

		private void frmMain_Resize(object sender, System.EventArgs e)
		{
			if (FormWindowState.Minimized == WindowState)
			{
			}
		}

		private void m_notifyIconMain_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void frmMain_Move(object sender, System.EventArgs e)
		{
			if (m_frmGlassBarrier != null)
			{
				FullLock f = new FullLock("frmMain.frmMain_Move()",true,true,false,LOCK_TIMEOUT,new object[] {m_tpCoBrowse,m_frmGlassBarrier});
				if (f.IsLocked)
				{
					// The overlay is a separate form, so its position has to be recalculated in
					// screen coordinates whenever the main form moves.
					m_frmGlassBarrier.Location = m_tpCoBrowse.PointToScreen(m_tpCoBrowse.ClientRectangle.Location);
					// The width leaves V_SCROLLBAR_MARGIN uncovered and the height leaves
					// H_SCROLLBAR_MARGIN, which keeps the tab's scrollbars reachable beneath the
					// overlay.
					m_frmGlassBarrier.Size = new Size(m_tpCoBrowse.ClientSize.Width - V_SCROLLBAR_MARGIN, m_tpCoBrowse.ClientSize.Height - H_SCROLLBAR_MARGIN);
				}
				f.Unlock();
			}
		}

		private void m_TabPages_SizeChanged(object sender, System.EventArgs e)
		{
			if (m_frmGlassBarrier != null)
			{
				FullLock f = new FullLock("frmMain.m_TabPages_SizeChanged()",true,true,false,LOCK_TIMEOUT,new object[] {m_tpCoBrowse,m_frmGlassBarrier});
				if (f.IsLocked)
				{
					m_frmGlassBarrier.Location = m_tpCoBrowse.PointToScreen(m_tpCoBrowse.ClientRectangle.Location);
					m_frmGlassBarrier.Size = new Size(m_tpCoBrowse.ClientSize.Width - V_SCROLLBAR_MARGIN, m_tpCoBrowse.ClientSize.Height - H_SCROLLBAR_MARGIN);
				}
				f.Unlock();
			}
		}

		private void m_TabPages_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The overlay form is only included in the lock when it exists, because a null cannot
			// be passed as a lock target.
			FullLock fLock = (m_frmGlassBarrier == null ? new FullLock("frmMain.m_TabPages_SelectedIndexChanged()",true,true,false,LOCK_TIMEOUT,new object[] {m_lvSessions,m_tpCoBrowse}) : new FullLock("frmMain.m_TabPages_SelectedIndexChanged()",true,true,false,LOCK_TIMEOUT,new object[] {m_lvSessions,m_tpCoBrowse,m_frmGlassBarrier}));
			try
			{
				if (fLock.IsLocked)
				{
					// Co-browsing follows only a single selected session; a multi-selection or an
					// empty selection is ignored.
					if (m_tpCoBrowse == m_TabPages.SelectedTab && m_lvSessions.SelectedItems.Count == 1)
					{
						GuiSiteSession s = m_lvSessions.SelectedItems[0].Tag as GuiSiteSession;
						CoBrowseToPage(s.CurrentPage);
					}
					if (m_frmGlassBarrier != null)
						if (m_tpCoBrowse == m_TabPages.SelectedTab)
						{
							// Update the location of the glass barrier form.
							m_frmGlassBarrier.Location = m_tpCoBrowse.PointToScreen(m_tpCoBrowse.ClientRectangle.Location);
							m_frmGlassBarrier.Size = new Size(m_tpCoBrowse.ClientSize.Width - V_SCROLLBAR_MARGIN, m_tpCoBrowse.ClientSize.Height - H_SCROLLBAR_MARGIN);
							m_frmGlassBarrier.Visible = true;
						}
						else
						{
							// Hide the glass barrier form when not on Co-Browse page.
							m_frmGlassBarrier.Visible = false;
						}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			finally
			{
				// Unlock the control
				fLock.Unlock();
			}
		}

		private void mnuCannedResponses_Popup(object sender, System.EventArgs e)
		{
		}

		#region [App Help ...]

		private void frmMain_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			hlpevent.Handled = true;
			OpenOperatorQuickstartGuide();
		}

		private void OnOperatorQuickstartGuide(object sender, EventArgs e)
		{
			OpenOperatorQuickstartGuide();
		}

		private void OnViewIconList(object sender, EventArgs e)
		{
			ViewIconList();
		}

		private void OpenOperatorQuickstartGuide()
		{
			// Any key sequence triggers this event (ctrl + alt + shift)
			if (m_bCtrlKeyDown || m_bAltKeyDown || m_bShiftKeyDown)
				return;

			string strMsg = null;
			string strExtra = null;
			const string PAGE = "OperatorQuickstart.htm";
			// The path is built from the current working directory, not the executable's folder,
			// so help only opens when the process starts in the install folder.
			string strFile = System.IO.Path.Combine(Environment.CurrentDirectory, System.IO.Path.Combine("Readme", PAGE));
			
			try
			{
				// Open the Help page (Mono opens no document itself: xdg-open hands it to the browser).
				Process.Start("xdg-open", "\"" + strFile + "\"");
			}
			catch(Win32Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				// Native error 2 means the file was not found, so the message shows the full path
				// that was expected.
				if (ex.NativeErrorCode == 2)
					strMsg = "Unable to find " + "Operator Quickstart Guide" + ":\r\n\r\n" + strFile;
				else
					strMsg = "Error opening " + "Operator Quickstart Guide" + ".";
				strExtra = ex.ToString();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				strMsg = "Error opening " + "Operator Quickstart Guide" + ".";
				strExtra = ex.ToString();
			}
			finally
			{
				if (strMsg != null)
				{
					// Both help pages log failures under the same event ID, 1600.
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE,strMsg + "\r\n\r\n" + strExtra,System.Diagnostics.EventLogEntryType.Error,1600);
					// Display an error message to the user.
					MessageBox.Show(strMsg, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void ViewIconList()
		{
			string strMsg = null;
			string strExtra = null;
			const string PAGE = "IconList.htm";
			string strFile = System.IO.Path.Combine(Environment.CurrentDirectory, System.IO.Path.Combine("Readme", PAGE));
			
			try
			{
				// Open the static HTML file (through xdg-open, as above).
				Process.Start("xdg-open", "\"" + strFile + "\"");
			}
			catch(Win32Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				if (ex.NativeErrorCode == 2)
					strMsg = "Unable to find " + "Icon List" + ":\r\n\r\n" + strFile;
				else
					strMsg = "Error opening " + "Icon List" + ".";
				strExtra = ex.ToString();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				strMsg = "Error opening " + "Icon List" + ".";
				strExtra = ex.ToString();
			}
			finally
			{
				if (strMsg != null)
				{
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE,strMsg + "\r\n\r\n" + strExtra,System.Diagnostics.EventLogEntryType.Error,1600);
					// Display an error message to the user.
					MessageBox.Show(strMsg, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		#endregion

		private void frmMain_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyUp sets the flags as well, so releasing a modifier clears its flag.
			m_bCtrlKeyDown = e.Control;
			m_bAltKeyDown = e.Alt;
			m_bShiftKeyDown = e.Shift;
		}

		private void frmMain_KeyUp(object sender, KeyEventArgs e)
		{
			m_bCtrlKeyDown = e.Control;
			m_bAltKeyDown = e.Alt;
			m_bShiftKeyDown = e.Shift;
		}
	}
}
