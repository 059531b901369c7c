/*
 * Handles the operator's actions on the chat tree, the operator tree, the sessions list and the
 * toolbar of the main form. It covers selecting a chat, building the right-click menus, accepting,
 * joining, transferring, ending and inviting chats, changing availability and queue sign-in, and
 * opening instant-message windows. Each handler takes a FullLock over the shared objects it
 * touches, such as the data manager, the current operator and the views, and does its work only
 * when IsLocked is true. Server-side changes go through a VelroRenWebService whose Url is set from
 * WebSvcUrl, and local state is changed only when the call returns no error. Chat actions all end
 * in SendSystemChatSegment, with the target chat taken from the selected node of the chat tree.
 */
using System;
using System.Resources;
using System.Drawing;
using System.Collections;
using System.Media;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;
using System.Data.SqlClient;
using MachGUI.WebRefOperatorInterface;
using System.Collections.Generic;



namespace FenvaLio.VelroRen.MachGUI
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        // Triggered when user selects a chat from the chat TV
        private void OnSelectChatTV(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            const string ROUTINE = "frmMain.OnSelectChatTV()";
            // Locks the data manager, the chat tab page, the chat control and the view
            // synchroniser together, because all of them are rewritten below. The finally block
            // makes sure Unlock runs even if something in the body throws.
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_DataMgr, m_tpChat, m_ChatCtrl, m_SyncViews);
            try
            {
                if (locker.IsLocked)
                {
                    // The `as` cast leaves CurrentChat null when the selected node holds a queue
                    // or an operator rather than a chat, and that sends control to the else
                    // branch, which clears the chat pane.
                    m_SyncViews.CurrentChat = e.Node.Tag as GuiChat;
                    if (m_SyncViews.CurrentChat != null)
                    {
                        GuiChat chat = (GuiChat)e.Node.Tag;
                        System.Diagnostics.Trace.WriteLine(String.Format("   GuiChat - Queue ID {0}", chat.QueueID.ToString()));
                        m_ChatCtrl.Chat = chat;
                        m_tpChat.Text = "Chat: " + chat.ChatName;
                        
                        // Button states depend on two facts: whether this operator is one of the
                        // chat's participants, and whether anyone has accepted the chat yet.
                        bool participating = chat.ParticipatingOperatorsIDs.Contains(m_OperatorMe.OperatorID);
                        // A participant in a chat that was never accepted is an inconsistent
                        // state. It is only traced, and the participant branch below still runs.
                        if (participating && !chat.BeenAccepted)
                            System.Diagnostics.Trace.WriteLine("You can't be participating in a chat when it has not been accepted");
                        if (participating)
                        {
                            m_btnAcceptChat.Enabled = false;
                            m_btnJoinChat.Enabled = false;
                            m_btnJoinChatAsCoach.Enabled = false;
                            m_btnEndChat.Enabled = true;
                            // A lone participant ends the chat, and with others present the
                            // operator only leaves it. For example, two participant IDs give
                            // "Leave" and width 80, while one gives "End" and width 60. The
                            // leading spaces in the text leave room for the button image.
                            m_btnEndChat.Text = chat.ParticipatingOperatorsIDs.Count == 1 ? "         End" : "         Leave";
                            m_btnEndChat.Width = chat.ParticipatingOperatorsIDs.Count == 1 ? 60 : 80;
                            // Transfer is offered only when BuildXfrListMenu reports that it built
                            // a list of targets.
                            m_btnXFRChat.Enabled = BuildXfrListMenu();
                        }
                        else
                        {
                            // A non-participant may accept only an unaccepted chat, and may join
                            // (normally or as coach) only an accepted one. End and transfer stay
                            // off for a non-participant.
                            m_btnAcceptChat.Enabled = !chat.BeenAccepted;
                            m_btnJoinChat.Enabled = chat.BeenAccepted;
                            m_btnJoinChatAsCoach.Enabled = chat.BeenAccepted;
                            m_btnEndChat.Enabled = false;
                            m_btnEndChat.Text = "         End";
                            m_btnEndChat.Width = 60;
                            m_btnXFRChat.Enabled = false;
                        }
                        
                        //set focus to tpchat
                        m_tpChat.Focus();
                    }
                    else
                    {
                        // Tried select NULL, go back to "Chat:"
                        m_tpChat.Text = "Chat:";
                        m_ChatCtrl.Chat = null;
                        m_btnAcceptChat.Enabled = false;
                        m_btnJoinChat.Enabled = false;
                        m_btnJoinChatAsCoach.Enabled = false;
                        m_btnXFRChat.Enabled = false;
                        m_btnEndChat.Enabled = false;
                    }

                    // Both sync calls run whether or not a chat was found, so the sites tree and
                    // the sessions list follow every change of selection, including a move to a
                    // non-chat node.
                    SyncSitesTVtoChatsTV();
                    SyncSessionsLVtoChatTV();
                }
            }
            catch (Exception except)
            {
                // Any exception is traced and swallowed, so a failed selection leaves the buttons
                // as far as they had been updated.
                System.Diagnostics.Trace.WriteLine(except.ToString());
            }
            finally
            {
                locker.Unlock();
            }
        }

        #region TV Context Menus

        // Build context menu and display it
        private void ChatTVCtxMenu(TreeNode tnClicked, System.Drawing.Point ClickPoint)
        {
            // The shared context menu is rebuilt from scratch on every right-click, so items left
            // over from an earlier node never carry across.
            const string ROUTINE = "frmMain.ChatTVCtxMenu()";
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_DataMgr, m_OperatorMe, m_ctxMenu);
            if (locker.IsLocked)
            {
                m_ctxMenu.MenuItems.Clear();
                if (tnClicked != null)
                {
                    if (tnClicked.Tag is GuiChat)
                    {
                        GuiChat chat = tnClicked.Tag as GuiChat;
                        bool participating = chat.ParticipatingOperatorsIDs.Contains(m_OperatorMe.OperatorID);

                        // Menu choices for a chat node: an unaccepted chat offers only Accept. An
                        // accepted chat that is being transferred offers nothing. A participant
                        // gets Leave (if others are present) or End, plus the transfer list. A
                        // non-participant gets Join and Join as Coach.
                        if ( !chat.BeenAccepted )
                            m_ctxMenu.MenuItems.Add(m_miAcceptChat);
                        else if (!chat.CurrentlyTransferring)
                        {
                            if (participating)
                            {
                                if (chat.ParticipatingOperatorsIDs.Count > 1)
                                    m_ctxMenu.MenuItems.Add(m_miLeaveChat);
                                else
                                    m_ctxMenu.MenuItems.Add(m_miEndChat);
                                // The transfer submenu is added only when BuildXfrListMenu returns
                                // true, which matches the rule used for the toolbar transfer
                                // button.
                                if (BuildXfrListMenu())
                                    m_ctxMenu.MenuItems.Add(m_miXfrList);
                            }
                            else
                            {
                                m_ctxMenu.MenuItems.Add(m_miJoinChat);
                                m_ctxMenu.MenuItems.Add(m_miJoinChatAsCoach);
                            }
                        }
                    }
                    else if (tnClicked.Tag is ChatQueue)
                    {
                        ChatQueue queue = tnClicked.Tag as ChatQueue;
                        // A queue node toggles the operator's sign-in for that queue. The caption
                        // is rewritten on each click so it names the clicked queue.
                        if (m_OperatorMe.IsActiveInQueue(queue.SiteID, queue.QueueID))
                        {
                            m_miSignOutOfQueue.Text = "Sign out of " + queue.QueueName + " queue";
                            m_ctxMenu.MenuItems.Add(m_miSignOutOfQueue);
                        }
                        else
                        {
                            m_miSignIntoQueue.Text = "Sign into " + queue.QueueName + " queue";
                            m_ctxMenu.MenuItems.Add(m_miSignIntoQueue);
                        }
                    }

                    else if (tnClicked.Tag is GuiOperator)
                    {
                        GuiOperator operatorOwner = tnClicked.Tag as GuiOperator;

                        // A reference comparison: only the node holding this very GuiOperator
                        // object counts as the current operator, and it gets the availability
                        // submenu instead of IM.
                        if (operatorOwner == m_OperatorMe)
                        {
                            MenuItem mi = MakeOperatorAvailabilityMenuItem(m_OperatorMe);
                            if (mi != null)
                                m_ctxMenu.MenuItems.Add(mi);
                        }
                        else
                        {
                            SmartMenuItem mi = MakeOperatorIMMenuItem(this.OurConnectionState, operatorOwner);
                            if (mi != null)
                                m_ctxMenu.MenuItems.Add(mi);
                        }
                    }

                    // Nodes with any other tag, or chats that offer no actions, leave the menu
                    // empty, and an empty menu is not shown.
                    if (m_ctxMenu.MenuItems.Count > 0)
                        m_ctxMenu.Show(m_tvChats, ClickPoint);
                }

            }
            locker.Unlock();
        }

        /// <summary>
        /// Returns null unless an operator is given and the server connection is Connected. An
        /// online operator gets an IM caption, and an offline one a history caption. The operator
        /// is stored on the item so OnStartIM can read it back from the sender.
        /// </summary>
        private SmartMenuItem MakeOperatorIMMenuItem(ServerConnectionState state, GuiOperator op)
        {
            SmartMenuItem mi = null;
            if (op != null && ServerConnectionState.Connected == state)
            {
                string sCaption;
                if (op.Online)
                    sCaption = "Send an IM to  " + op.OperatorLogin;
                else
                    sCaption = "Get IM history with " + op.OperatorLogin;
                mi = new SmartMenuItem(sCaption, new System.EventHandler(OnStartIM), op);
            }
            return mi;
        }

        private void m_tvChats_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the right button opens a menu. The node under the cursor is selected first, so
            // handlers that read SelectedNode, such as GetSelectedChat and SetQueueActiveState,
            // act on the node that was clicked.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                const string ROUTINE = "frmMain.m_tvChats_MouseUp()";
                FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_tvChats);
                if (locker.IsLocked)
                {
                    System.Drawing.Point ClickPoint = new System.Drawing.Point(e.X, e.Y);
                    TreeNode tnClicked = m_tvChats.GetNodeAt(ClickPoint);
                    if (tnClicked != null && m_tvChats.SelectedNode != tnClicked)
                        m_tvChats.SelectedNode = tnClicked;

                    // Called even when no node is under the cursor. ChatTVCtxMenu then clears the
                    // menu and shows nothing.
                    ChatTVCtxMenu(tnClicked, ClickPoint);
                }
                locker.Unlock();
            }
        }

        private void m_tvOperators_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                TreeView tv = (TreeView)sender;
                System.Drawing.Point ptClicked = new System.Drawing.Point(e.X, e.Y);
                TreeNode tnClicked = tv.GetNodeAt(ptClicked);
                // Clicks on empty space return before any lock is taken.
                if (tnClicked == null)
                    return;

                const string ROUTINE = "frmMain.m_tvOperators_MouseUp()";
                // Shares m_ctxMenu with the chat tree, so it is cleared under the same lock before
                // operator items are added.
                FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_OperatorMe, m_ctxMenu);
                if (locker.IsLocked)
                {
                    m_ctxMenu.MenuItems.Clear();
                    if (tv.SelectedNode != tnClicked)
                        tv.SelectedNode = tnClicked;

                    // Only operator nodes produce a menu here. Any other node is selected but gets
                    // no menu.
                    if (tnClicked.Tag is GuiOperator)
                    {
                        GuiOperator operatorOwner = tnClicked.Tag as GuiOperator;

                        if (operatorOwner == m_OperatorMe)
                        {
                            MenuItem mi = MakeOperatorAvailabilityMenuItem(m_OperatorMe);
                            if (mi != null)
                                m_ctxMenu.MenuItems.Add(mi);
                        }
                        else
                        {
                            SmartMenuItem mi = MakeOperatorIMMenuItem(this.OurConnectionState, operatorOwner);
                            if (mi != null)
                                m_ctxMenu.MenuItems.Add(mi);
                        }

                        if (m_ctxMenu.MenuItems.Count > 0)
                            m_ctxMenu.Show(sender as System.Windows.Forms.TreeView, ptClicked);
                    }
                }
                locker.Unlock();
            }
        }

        /// <summary>
        /// Builds a parent item whose submenu lists the three availability states other than the
        /// current one. For example, Away gives "Change from Away to:" with Online, Back in Five
        /// and Out to Lunch. An availability outside these four values returns null, so no item is
        /// added.
        /// </summary>
        public MenuItem MakeOperatorAvailabilityMenuItem(GuiOperator op)
        {
            MenuItem mi = null;
            if (op != null)
            {
                string sCurAvailText = null;
                switch (op.Availability)
                {
                    case OperatorAvailability.Online: sCurAvailText = "Online"; break;
                    case OperatorAvailability.Away: sCurAvailText = "Away"; break;
                    case OperatorAvailability.BackIn5: sCurAvailText = "Back in Five"; break;
                    case OperatorAvailability.OutToLunch: sCurAvailText = "Out to Lunch"; break;
                }
                if (sCurAvailText != null)
                {
                    mi = new MenuItem("Change from " + sCurAvailText + " to:");
                    if (OperatorAvailability.Online != op.Availability)
                        mi.MenuItems.Add(m_miAvailabilityOnline);
                    if (OperatorAvailability.Away != op.Availability)
                        mi.MenuItems.Add(m_miAvailabilityAway);
                    if (OperatorAvailability.BackIn5 != op.Availability)
                        mi.MenuItems.Add(m_miAvailabilityBackIn5);
                    if (OperatorAvailability.OutToLunch != op.Availability)
                        mi.MenuItems.Add(m_miAvailabilityOutToLunch);
                }
            }
            return mi;
        }
        #endregion  // TV Context Menus



        /// <summary>
        /// Returns true only when the active chats were actually left. With bExitNoPrompt set, the
        /// dialog is skipped and the chats are left at once.
        /// </summary>
        public bool ExitActiveChats(int nNumChats, string sMsg, bool bExitNoPrompt)
        {
            bool bResult = false;
            DialogResult result = DialogResult.No;
            if (bExitNoPrompt)
                result = DialogResult.Yes;
            else
            {
                string sPrompt = "Would you like to automatically exit all your active chats?";
                if (sMsg != null && sMsg.Length > 0)
                    sPrompt = sMsg + "\r\n\r\n" + sPrompt;
                // The title is made plural from the count: 1 gives "chat." and 3 gives "chats.".
                result = MessageBox.Show(sPrompt, "You are still active in " + nNumChats + " chat" +
                        (nNumChats == 1 ? "." : "s."), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            if (DialogResult.Yes == result)
            {
                LeaveAllActiveChats();
                bResult = true;
            }
            return bResult;
        }

        public void LeaveAllActiveChats()
        {
            const string ROUTINE = "frmMain.LeaveAllActiveChats()";
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_DataMgr, m_OperatorMe);
            if (locker.IsLocked)
            {
                // Sends an EndChat segment for each chat the data manager reports as active for
                // this operator, using the operator's Private flag as the privacy setting.
                foreach (GuiChat chat in m_DataMgr.GetActiveChats(m_OperatorMe))
                    SendSystemChatSegment(chat, SegmentAction.EndChat, m_OperatorMe.Private);
            }
            locker.Unlock();
        }

        private void OnChatHistoryDlg(object sender, System.EventArgs e) 
        {
            try
            {
                // We can only do this if we are connected to the server
                if (OurConnectionState == ServerConnectionState.Connected)
                {
                    const string ROUTINE = "frmMain.OnChatHistoryDlg()";
                    FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_DataMgr, m_OperatorMe);
                    if (locker.IsLocked)
                    {
                        ArrayList aSites = m_DataMgr.Sites;
                        ArrayList aOperators = m_DataMgr.Operators;

                        // At most one history window is kept. A visible one is brought to the
                        // front, and a closed or hidden one is replaced by a new dialog built from
                        // the current site and operator lists.
                        if (m_ChatHistoryDlg == null || !m_ChatHistoryDlg.Visible)
                        {
                            m_ChatHistoryDlg = new ChatHistoryDlg(m_OperatorMe.ClientGuiGuid, m_OperatorMe.OperatorID, m_OperatorMe.IsAccountAdmin, WebSvcUrl, aSites, aOperators);
                            m_ChatHistoryDlg.Show();
                        }
                        else
                        {
                            m_ChatHistoryDlg.Focus();
                        }
                    }
                    // The lock is taken and released only inside the connected branch, so the
                    // disconnected path never touches it.
                    locker.Unlock();
                }
                else
                {
                    MessageBox.Show("Unable to get chat history unless connected to the server", "Error opening chat history", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        private void OnInviteChat(object sender, System.EventArgs e) 
        {
            ListViewItem li = null;
            Guid InvitedSessionGuid = Guid.Empty;
            int nAcctID = -1;
            int nOperatorID = -1;
            int nSiteID = -1;
            GuiSiteSession Session = null;
            string sErrorMsg = null;

            const string ROUTINE = "frmMain.OnInviteChat()";
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_OperatorMe, m_lvSessions);
            // Only the first selected session is invited. With nothing selected, Session stays
            // null and no server call is made.
            if (locker.IsLocked && m_lvSessions.SelectedItems.Count > 0)
            {
                li = m_lvSessions.SelectedItems[0];
                Session = li.Tag as GuiSiteSession;
                InvitedSessionGuid = Session.SessionGuid;

                // someone else already got it?  Disregard it
                if (m_DataMgr.GetChatFromSession(InvitedSessionGuid) != null)
                {
                    Session = null;
                }
                else
                {
                    // use us
                    nAcctID = m_OperatorMe.AccountID;
                    nOperatorID = m_OperatorMe.OperatorID;
                    // Account and operator IDs come from the current operator. The site ID comes
                    // from the session through the data manager's out parameter.
                    m_DataMgr.GetSiteID(InvitedSessionGuid, out nSiteID);

                    // Set it visually
                    Font Previous = li.SubItems[S_HOST_NAME].Font;
                    // Marks the invited visitor by making the host-name cell bold. The new font
                    // keeps the previous size and unit and appends " Bold" to the family name.
                    Font CommittedFont = new Font(Previous.FontFamily.Name + " Bold", Previous.SizeInPoints, FontStyle.Bold, Previous.Unit);
                    li.SubItems[S_HOST_NAME].Font = CommittedFont;
                    // Only the one argument set to "Yes" is supplied. The null arguments are the
                    // other visitor fields.
                    UpdateVisitorInfo(null, null, null, null, null,
                        null, null, null, null,
                        "Yes", null, null);

                    // set it somewhere otherwise so the browser info is shown
                    Session.InvitedChat = true;
                }
            }

            // The lock is released before the web call, so the network round trip does not hold
            // the operator and the sessions list.
            locker.Unlock();


            if (Session != null && InvitedSessionGuid != Guid.Empty)
            {
                global::MachGUI.WebRefOperatorInterface.VelroRenWebService ws = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
                ws.Url = this.WebSvcUrl;

                try
                {
                    // A non-null return from InviteChat is an error text. It is shown below only
                    // after the lock is free. An exception is only traced, so no box appears for
                    // it.
                    sErrorMsg = ws.InviteChat(m_OperatorMe.ClientGuiGuid, nAcctID, nSiteID, InvitedSessionGuid, nOperatorID);
                }
                catch (Exception except)
                {
                    System.Diagnostics.Trace.WriteLine(except.ToString());
                }
            }

            if (sErrorMsg != null)
                MessageBox.Show(sErrorMsg, "Error inviting chat", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }



        #region Operator status handlers
        private void OnChangeAvailability(object sender, System.EventArgs e)
        {
            // Maps the clicked menu item to an availability. A sender that is none of the four
            // items leaves bHandled false and nothing changes. The Away start value only matters
            // when a known item is found.
            bool bHandled = true;
            OperatorAvailability Avail = OperatorAvailability.Away;
            if (sender == m_miAvailabilityOnline)
                Avail = OperatorAvailability.Online;
            else if (sender == m_miAvailabilityAway)
                Avail = OperatorAvailability.Away;
            else if (sender == m_miAvailabilityBackIn5)
                Avail = OperatorAvailability.BackIn5;
            else if (sender == m_miAvailabilityOutToLunch)
                Avail = OperatorAvailability.OutToLunch;
            else
                bHandled = false;
            if (bHandled)
                SetAvailability(Avail, false);
        }

        /// <summary>
        /// bTimeout marks a change caused by inactivity rather than by the user. It only affects
        /// which AwayMode is recorded.
        /// </summary>
        private void SetAvailability(OperatorAvailability Avail, bool bTimeout)
        {
            global::MachGUI.WebRefOperatorInterface.VelroRenWebService ws = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
            ws.Url = this.WebSvcUrl;

            const string ROUTINE = "frmMain.SetAvailability()";
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_OperatorMe);
            if (locker.IsLocked)
            {
                try
                {
                    String sErrorMsg = null;
                    // The server is asked first. The local availability and both trees are updated
                    // only when no error text comes back.
                    ws.ChangeOperatorAvailability(m_OperatorMe.ClientGuiGuid, m_OperatorMe.AccountID, m_OperatorMe.OperatorID, ((int)Avail), out sErrorMsg);
                    if (sErrorMsg == null)
                    {
                        m_OperatorMe.Availability = Avail;
                        UpdateOperatorInOperatorsTV(m_OperatorMe);
                        UpdateOperatorOnChatTV(m_OperatorMe);
                        // Records how the operator reached this state: Away with bTimeout gives
                        // AwayTimeout, Online gives UserActive, and every other case, including
                        // Away chosen by hand, gives UserInactive.
                        if (OperatorAvailability.Away == Avail && bTimeout)
                            m_AwayMode = AwayMode.AwayTimeout;
                        else if (OperatorAvailability.Online == Avail)
                            m_AwayMode = AwayMode.UserActive;
                        else
                            m_AwayMode = AwayMode.UserInactive;
                    }
                    else
                        System.Diagnostics.Trace.WriteLine(sErrorMsg);
                }
                catch (Exception except)
                {
                    System.Diagnostics.Trace.WriteLine(except.ToString());
                }
            }
            locker.Unlock();
        }
        #endregion // Operator status handlers

        #region Chat queue handlers
        private void OnMenuCheck(object sender, EventArgs e)
        {
            // Toggles the check mark of whichever menu item raised the event.
            MenuItem miChecked = (MenuItem)sender;
            miChecked.Checked = !miChecked.Checked;
        }

        private void OnSignIntoQueue(object sender, EventArgs e) 
        {
            SetQueueActiveState(true);
        }

        private void OnSignOutOfQueue(object sender, EventArgs e) 
        {
            SetQueueActiveState(false);
        }

        private void SetQueueActiveState(bool bActive)
        {
            global::MachGUI.WebRefOperatorInterface.VelroRenWebService ws = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
            ws.Url = this.WebSvcUrl;

            const string ROUTINE = "frmMain.SetQueueActiveState()";
            // Uses a fixed timeout of 75 instead of LOCK_TIMEOUT. The target queue is the selected
            // node of the chat tree, which the right-click handler selected before showing the
            // menu.
            FullLock locker = new FullLock(ROUTINE, true, true, false, 75, m_OperatorMe, m_tvChats);
            if (locker.IsLocked)
            {
                // A selected node that holds no queue leaves queue null, and nothing is sent.
                ChatQueue queue = m_tvChats.SelectedNode.Tag as ChatQueue;
                if (queue != null)
                {
                    try
                    {
                        String sErrorMsg = null;
                        ws.SetOperatorActiveQueueStatus(m_OperatorMe.ClientGuiGuid, m_OperatorMe.AccountID, m_OperatorMe.OperatorID, queue.SiteID, queue.QueueID, bActive, out sErrorMsg);
                        if (sErrorMsg == null)
                        {
                            // The local queue state follows the server only when no error text is
                            // returned, so a failed call leaves the menu caption unchanged on the
                            // next click.
                            m_OperatorMe.UpdateOperatorActiveQueueSCStatus(queue.SiteID, queue.QueueID, bActive);
                            UpdateOperatorOnChatTV(m_OperatorMe);
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine(sErrorMsg);
                        }
                    }
                    catch (Exception except)
                    {
                        System.Diagnostics.Trace.WriteLine(except.ToString());
                    }
                }
            }
            locker.Unlock();
        }
        #endregion // Chat queue handlers

        #region Instant Message Handlers
        private void OnStartIM(object sender, EventArgs e)
        {
            // The operator comes from the tag that MakeOperatorIMMenuItem placed on the item. The
            // IM ID -1 starts a new conversation rather than an existing one.
            SmartMenuItem miItem = sender as SmartMenuItem;
            GuiOperator op = miItem.Tag as GuiOperator;
            StartNewIM(op, -1);
        }

        // Support function for starting an IM
        private void StartNewIM(GuiOperator op, int nIMID)
        {
            const string ROUTINE = "frmMain.StartNewIM()";
            // Locks the IM table's SyncRoot together with the data manager and the operator,
            // because OpenIM reads and adds to that table.
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_htIMs.SyncRoot, m_DataMgr, m_OperatorMe);
            try
            {
                if (locker.IsLocked)
                {
                    OpenIM(m_htIMs, m_OperatorMe, op, true, nIMID, true);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
            finally
            {
                locker.Unlock();
            }
        }

        public IMForm OpenIM(Hashtable htIMs, GuiOperator opMe, GuiOperator opIM, bool bInitiatedByMe, int nIMID, bool bFocus)
        {
            // The table is keyed by the other operator's ID, so each operator has at most one IM
            // window. A second request shows the existing one again.
            IMForm im = htIMs[opIM.OperatorID] as IMForm;
            if (im == null)
            {
                im = new IMForm(ref m_Options, opMe, opIM, this.Icon, WebSvcUrl, bInitiatedByMe, nIMID);
                htIMs.Add(opIM.OperatorID, im);
                // A new form is registered before it is shown, and its Closing handler removes it
                // from the table so a later request creates a fresh window.
                im.Closing += new CancelEventHandler(this.OnClosingIMForm);
            }
            im.Show();
            if (bFocus)
                im.Focus();
            return im;
        }

        private void OnClosingIMForm(object sender, System.ComponentModel.CancelEventArgs e)
        {
            const string ROUTINE = "frmMain.OnClosingIMForm()";
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_htIMs.SyncRoot);
            try
            {
                if (locker.IsLocked)
                {
                    IMForm im = sender as IMForm;
                    // Removes the entry keyed by the form's OperatorTo ID. This has to equal the
                    // opIM ID that OpenIM used as the key, or the closed form stays in the table.
                    // The close itself is never cancelled.
                    m_htIMs.Remove(im.OperatorTo.OperatorID);
                }
            }
            catch (Exception except)
            {
                System.Diagnostics.Trace.WriteLine(except.ToString());
            }
            finally
            {
                locker.Unlock();
            }
        }
        #endregion // Instant Message Handlers




        private void OnSetOptions(object sender, System.EventArgs e) 
        {
            // Options are passed by reference and the dialog is modal, so any change it makes is
            // in place once ShowDialog returns.
            OptionsDlg dlg = new OptionsDlg(ref m_Options);
            dlg.ShowDialog();
        }

        private void OnAcceptChat(object sender, System.EventArgs e) 
        {
            GuiChat chat = GetSelectedChat();
            if (chat != null)
                SendSystemChatSegment(chat, SegmentAction.Accept, false);	// Accept: take a waiting chat (Accepted is a transfer target's accept)
        }

        private void OnJoinChat(object sender, System.EventArgs e) 
        {
            GuiChat chat = GetSelectedChat();
            if (chat != null)
                SendSystemChatSegment(chat, SegmentAction.JoinChat, false);
        }

        private void OnJoinChatAsCoach(object sender, System.EventArgs e) 
        {
            GuiChat chat = GetSelectedChat();
            if (chat != null)
                SendSystemChatSegment(chat, SegmentAction.JoinChat, true);
        }

        // Handle clicking an operator on the transfer list
        private void OnXFRChat(object sender, System.EventArgs e) 
        {
            GuiChat chat = GetSelectedChat();
            // Transfer targets are menu items whose text is an operator login. That login is
            // looked up to find the target operator.
            string sErrorMsg = null;    // non-null on error
            if (chat != null)
            {
                const string ROUTINE = "frmMain.OnXFRChat()";
                FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_DataMgr, m_tvChats);
                if (locker.IsLocked)
                {
                    MenuItem miClicked = sender as MenuItem;
                    GuiOperator op = m_DataMgr.GetOperatorByLogin(miClicked.Text);
                    if (op == null)
                        System.Diagnostics.Trace.WriteLine("OnXFRChat() - Attempted to transfer to null operator.");
                    else
                    {
                        // Checks run in order and the first failure sets the message: the target
                        // must be Online, then signed into the chat's queue, and only then is the
                        // TransferChat segment sent.
                        if (OperatorAvailability.Online != op.Availability)
                            sErrorMsg = "Operator " + miClicked.Text + " is not currently available.";
                        else if (!op.IsActiveInQueue(chat.SiteID, chat.QueueID))
                            sErrorMsg = "Operator " + miClicked.Text + " is not signed into queue " + m_DataMgr.GetQueueName(chat.SiteID, chat.QueueID);
                        else if (!SendSystemChatSegment(chat, SegmentAction.TransferChat, true, op))
                            sErrorMsg = "Unable to transfer chat " + chat.ChatName + " to " + op.OperatorLogin;
                        else
                        {
                            // After a successful send, only the selected node's icon changes to
                            // the transfer image. The chat itself changes when the server reports
                            // it.
                            m_tvChats.SelectedNode.ImageIndex = IMG16_XFR_CHAT;
                            m_tvChats.SelectedNode.SelectedImageIndex = IMG16_XFR_CHAT;
                            System.Diagnostics.Trace.WriteLine("Changing to transfer icon");
                        }
                    }
                }
                locker.Unlock();

                // The error box is shown after Unlock, so the modal dialog does not hold the lock.
                if (sErrorMsg != null)
                    MessageBox.Show(sErrorMsg, "Unable to Transfer Chat", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /* Triggered when user clicks start on Chat toolbar
         * 
         */
        private void OnBuildXFRListForToolbar(object sender, System.EventArgs e)
        {
            // Perform and follow-up tasks and then bring up context menu
            BuildXfrListMenu();
            // The transfer list is rebuilt before each show. It is placed in a new context menu
            // opened just under the button, since the origin is the button's top-left corner
            // shifted down by its height.
            ContextMenu cmToolbar = new ContextMenu();
            cmToolbar.MenuItems.Add(m_miXfrList);
            // The menu opens just below the toolbar button, at an offset relative to the button.
            cmToolbar.Show(m_btnXFRChat, new System.Drawing.Point(0, m_btnXFRChat.Height));
        }

        private void OnEndChat(object sender, System.EventArgs e)
        {
            const string ROUTINE = "frmMain.OnEndChat()";
            // Locks only the current operator. GetSelectedChat takes its own lock on the chat
            // tree.
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_OperatorMe);
            if (locker.IsLocked)
            {
                GuiChat chat = GetSelectedChat();
                // With other operators in the chat the button reads "Leave": only this operator
                // leaves (on the server, EndChat ends the chat for everyone).
                if (chat != null)
                    SendSystemChatSegment(chat, 1 == chat.ParticipatingOperatorsIDs.Count ? SegmentAction.EndChat : SegmentAction.OperatorLeft, m_OperatorMe.Private);
            }
            locker.Unlock();
        }

        // Get GuiChat from selected treeview node, null otherwise
        private GuiChat GetSelectedChat()
        {
            GuiChat chat = null;
            const string ROUTINE = "frmMain.GetSelectedChat()";
            FullLock locker = new FullLock(ROUTINE, true, true, false, LOCK_TIMEOUT, m_tvChats);
            if (locker.IsLocked)
            {
                TreeNode tn = m_tvChats.SelectedNode;
                // Returns null when nothing is selected or when the selected node holds a queue or
                // an operator.
                if (tn != null && tn.Tag is GuiChat)
                    chat = tn.Tag as GuiChat;
            }
            locker.Unlock();
            return chat;
        }

        // Get GuiChatFromContextMenu
        private GuiChat GetGuiChatFromContextMenu(MenuItem mi)
        {
            GuiChat chat = null;
            // Works only for an item placed directly on a context menu that was opened from a tree
            // view. Submenu items and toolbar menus return null.
            if (mi.Parent is ContextMenu)
            {
                ContextMenu cm = mi.Parent as ContextMenu;
                if (cm.SourceControl is TreeView)
                {
                    TreeNode tn = ((TreeView)cm.SourceControl).SelectedNode;
                    if (tn != null && tn.Tag is GuiChat)
                        chat = tn.Tag as GuiChat;
                }
            }
            return chat;
        }

        private bool SendSystemChatSegment(GuiChat chat, SegmentAction action, bool bPrivate)
        {
            // With no target operator, this form is for segments that are not transfers.
            return SendSystemChatSegment(chat, action, bPrivate, null);
        }
    }

}
