/*
 * Builds the main window's chat toolbar, menus, tray icon, timer, status bar and list views, and
 * keeps the visitor and page text boxes and the status bar panels up to date. Updates to text
 * boxes and to the status bar go through a FullLock over the controls they touch, and they write
 * only when IsLocked reports success. The status bar has two shared parts: the panels that
 * InitStatusBar creates and GetStatusBarPanel fetches by enum index, and the icon list that
 * InitStatusBarIcons fills and GetIcon reads under a Monitor lock. InitStatusBar and
 * InitStatusBarIcons therefore need to run before any UpdateStatusBar or SetStatusBarIcon call can
 * change anything. InitStatusBar also reads m_DataMgr and m_OperatorMe, so both must be set before
 * it runs.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;


namespace FenvaLio.VelroRen.MachGUI
{
	/// <summary>
	/// 	The Form That Has It All.
	/// </summary>

	public partial class frmMain : System.Windows.Forms.Form
	{
        #region UpdateVisitorInfo()

        /// <summary>
        /// Each argument is optional: a null argument leaves its text box as it is, so a caller can
        /// refresh a subset of the visitor fields. A field is written only when its text differs,
        /// so a repeated update with the same data reassigns nothing.
        /// </summary>
        private void UpdateVisitorInfo(string sTimeOnSite, string sTimeIdle, string sCurrentPageName, string sTotalPages, string sScreenRes, string sSite, string sHostName, string sChat, string sPrevChats, string sChatInvite, string sClientIP, string sBrowser)
        {
            // The method name is handed to FullLock together with the lock settings, to label this
            // lock attempt.
            string sMethodName = "frmMain.UpdateVisitorInfo()";
            // When LOCK_TIMEOUT is zero or negative, bUseTimeout is false and FullLock is asked to
            // lock without a timeout.
            bool bUseSmartLocking = true, 
                bUseHardLockingAfterSoftFail = true, 
                bUseTimeout = LOCK_TIMEOUT > 0;
            // The lock covers all twelve text boxes that the block below may write, so a
            // concurrent update of any of them is held off for the whole set.
            Object[] arLockees = {  m_txtTimeOnSite, 
                                    m_txtTimeIdle,
                                    m_txtCurrentPageName,
                                    m_txtTotalPages,
                                    m_txtScreenResolution,
                                    m_txtSite,
                                    m_txtHostName, 
                                    m_txtChat, 
                                    m_txtPrevChats,
                                    m_txtChatInvite,
                                    m_txtClientIP, 
                                    m_txtBrowser};
            FullLock fullLock = new FullLock(sMethodName, bUseSmartLocking, bUseHardLockingAfterSoftFail, bUseTimeout, LOCK_TIMEOUT, arLockees);
            // If the lock is not obtained, no field changes and this update is dropped; Unlock is
            // still called after the block in both cases.
            if (fullLock.IsLocked)
            {
                if (sTimeOnSite != null && m_txtTimeOnSite.Text != sTimeOnSite)
                    m_txtTimeOnSite.Text = sTimeOnSite;
                if (sTimeIdle != null && m_txtTimeIdle.Text != sTimeIdle)
                    m_txtTimeIdle.Text = sTimeIdle;
                if (sCurrentPageName != null && m_txtCurrentPageName.Text != sCurrentPageName)
                    m_txtCurrentPageName.Text = sCurrentPageName;
                if (sTotalPages!= null &&  m_txtTotalPages.Text != sTotalPages)
                    m_txtTotalPages.Text = sTotalPages;
                if (sScreenRes != null &&  m_txtScreenResolution.Text != sScreenRes)
                    m_txtScreenResolution.Text = sScreenRes;
                if (sSite != null && m_txtSite.Text != sSite)
                    m_txtSite.Text = sSite;
                if (sHostName != null && m_txtHostName.Text != sHostName)
                    m_txtHostName.Text = sHostName;
                if (sChat != null && m_txtChat.Text != sChat)
                    m_txtChat.Text = sChat;
                if (sPrevChats != null && m_txtPrevChats.Text != sPrevChats)
                    m_txtPrevChats.Text = sPrevChats;
                if (sChatInvite != null && m_txtChatInvite.Text != sChatInvite)
                    m_txtChatInvite.Text = sChatInvite;
                if (sClientIP != null && m_txtClientIP.Text != sClientIP)
                    m_txtClientIP.Text = sClientIP;
                if (sBrowser != null && m_txtBrowser.Text != sBrowser)
                    m_txtBrowser.Text = sBrowser;
            }
            fullLock.Unlock();
        }

        #endregion

        #region UpdatePageDetails()

        /// <summary>
        /// Same rules as UpdateVisitorInfo: null leaves a box untouched, and equal text is not
        /// reassigned. The visited-pages count goes to m_txtTotalPages2, which is a separate box
        /// from the m_txtTotalPages that UpdateVisitorInfo writes.
        /// </summary>
        private void UpdatePageDetails(string sCurrentPageTitle, string sCurrentTarget, string sQueryString, string sPagesVisited)
        {
            string sMethodName = "frmMain.UpdatePageDetails()";
            bool bUseSmartLocking = true, bUseHardLockingAfterSoftFail = true, bUseTimeout = LOCK_TIMEOUT > 0;
            Object[] arLockees = { m_txtCurrentPageTitle, m_txtCurrentTarget, m_txtQueryString, m_txtTotalPages2 };
            // The lock spans only the four page-detail boxes, so it does not contend with the
            // twelve boxes locked by UpdateVisitorInfo.
            FullLock fullLock = new FullLock(sMethodName, bUseSmartLocking, bUseHardLockingAfterSoftFail, bUseTimeout, LOCK_TIMEOUT, arLockees);
            if (fullLock.IsLocked)
            {
                if (sCurrentPageTitle != null && m_txtCurrentPageTitle.Text != sCurrentPageTitle)
                    m_txtCurrentPageTitle.Text = sCurrentPageTitle;
                if (sCurrentTarget != null && m_txtCurrentTarget.Text != sCurrentTarget)
                    m_txtCurrentTarget.Text = sCurrentTarget;
                if (sQueryString != null && m_txtQueryString.Text != sQueryString)
                    m_txtQueryString.Text = sQueryString;
                if (sPagesVisited != null && m_txtTotalPages2.Text != sPagesVisited)
                    m_txtTotalPages2.Text = sPagesVisited;
            }
            fullLock.Unlock();
        }

        #endregion

        #region Initialization

        #region InitToolbar()

        /// <summary>
        /// Lays out six chat buttons by hand in a row over m_tbMain instead of adding them as
        /// toolbar buttons. All six start disabled.
        /// </summary>
        private void InitToolbar()
        {
            // Disabled the buttons to start
            m_btnAcceptChat.Enabled = false;
            m_btnAcceptNextChat.Enabled = false;
            m_btnJoinChat.Enabled = false;
            m_btnJoinChatAsCoach.Enabled = false;
            m_btnXFRChat.Enabled = false;
            m_btnEndChat.Enabled = false;
            // The nine leading spaces push the text, which is aligned MiddleLeft, past the 24x24
            // image that is also aligned MiddleLeft; without them the label would be drawn over
            // the icon.
            m_btnAcceptChat.Text = "         " + "Accept";
            m_btnAcceptNextChat.Text = "         " + "Accept Next";
            m_btnJoinChat.Text = "         " + "Join";
            m_btnJoinChatAsCoach.Text = "         " + "Coach";
            m_btnXFRChat.Text = "         " + "Transfer";
            m_btnEndChat.Text = "         " + "End";
            m_btnAcceptChat.FlatStyle = FlatStyle.Flat;
            m_btnAcceptNextChat.FlatStyle = FlatStyle.Flat;
            m_btnJoinChat.FlatStyle = FlatStyle.Flat;
            m_btnJoinChatAsCoach.FlatStyle = FlatStyle.Flat;
            m_btnXFRChat.FlatStyle = FlatStyle.Flat;
            m_btnEndChat.FlatStyle = FlatStyle.Flat;

            // Setup the tooltips
            ToolTip tt = new ToolTip();
            // ShowAlways lets the tips appear even while the form is not the active window.
            // m_btnGoToLongestWaitingChat gets a tip here although none of its other properties
            // are set in this method.
            tt.ShowAlways = true;
            tt.SetToolTip(m_btnAcceptChat, "Accept the currently selected chat");
            tt.SetToolTip(m_btnAcceptNextChat, "Accept the longest waiting chat");
            tt.SetToolTip(m_btnJoinChat, "Join the chat");
            tt.SetToolTip(m_btnJoinChatAsCoach, "Join the chat as a coach (private)");
            tt.SetToolTip(m_btnXFRChat, "Transfer the chat to another operator");
            tt.SetToolTip(m_btnEndChat, "End or leave the chat");
            tt.SetToolTip(m_btnGoToLongestWaitingChat, "Accept the longest waiting chat");

            // Alignment
            m_btnAcceptChat.ImageAlign = ContentAlignment.MiddleLeft;
            m_btnAcceptNextChat.ImageAlign = ContentAlignment.MiddleLeft;
            m_btnJoinChat.ImageAlign = ContentAlignment.MiddleLeft;
            m_btnJoinChatAsCoach.ImageAlign = ContentAlignment.MiddleLeft;
            m_btnXFRChat.ImageAlign = ContentAlignment.MiddleLeft;
            m_btnEndChat.ImageAlign = ContentAlignment.MiddleLeft;
            m_btnAcceptChat.TextAlign = ContentAlignment.MiddleLeft;
            m_btnAcceptNextChat.TextAlign = ContentAlignment.MiddleLeft;
            m_btnJoinChat.TextAlign = ContentAlignment.MiddleLeft;
            m_btnJoinChatAsCoach.TextAlign = ContentAlignment.MiddleLeft;
            m_btnXFRChat.TextAlign = ContentAlignment.MiddleLeft;
            m_btnEndChat.TextAlign = ContentAlignment.MiddleLeft;
            
            // Size
            m_btnAcceptChat.Size = new Size(74, 32);
            // Every button is 32 pixels high, and the toolbar's ButtonSize is later computed from
            // m_btnAcceptChat.Height (32 + 4 = 36, giving 36x36). The sizes must therefore be set
            // before that line.
            m_btnAcceptNextChat.Size = new Size(100, 32);
            m_btnJoinChat.Size = new Size(60, 32);
            m_btnJoinChatAsCoach.Size = new Size(72, 32);
            m_btnXFRChat.Size = new Size(82, 32);
            m_btnEndChat.Size = new Size(60, 32);
            
            // Location
            int nLeftMargin = 2;
            // Widths are added left to right, with a 2-pixel gap inside each pair and a 4-pixel
            // gap between pairs. Accept is at x=2; 2+74+2 puts Accept Next at 78; 78+100+4 puts
            // Join at 182; 182+60+2 puts Coach at 244; 244+72+4 puts Transfer at 320; 320+82+2
            // puts End at 404. All buttons are at y=4.
            int nMariginX2 = nLeftMargin * 2;
            int nX = nLeftMargin;
            m_btnAcceptChat.Location = new Point(nX, 4);
            nX += m_btnAcceptChat.Width + nLeftMargin;
            m_btnAcceptNextChat.Location = new Point(nX, 4);
            nX += m_btnAcceptNextChat.Width + nMariginX2;
            m_btnJoinChat.Location = new Point(nX, 4);
            nX += m_btnJoinChat.Width + nLeftMargin;
            m_btnJoinChatAsCoach.Location = new Point(nX, 4);
            nX += m_btnJoinChatAsCoach.Width + nMariginX2;
            m_btnXFRChat.Location = new Point(nX, 4);
            nX += m_btnXFRChat.Width + nLeftMargin;
            m_btnEndChat.Location = new Point(nX, 4);

            // Icons
            m_btnAcceptChat.ImageList = m_img24x24;
            // The image indexes below refer to positions in m_img24x24, so each IMG24_ constant
            // has to match the order of that list.
            m_btnAcceptNextChat.ImageList = m_img24x24;
            m_btnJoinChat.ImageList = m_img24x24;
            m_btnJoinChatAsCoach.ImageList = m_img24x24;
            m_btnXFRChat.ImageList = m_img24x24;
            m_btnEndChat.ImageList = m_img24x24;
            m_btnAcceptChat.ImageIndex = IMG24_ACCEPT_CHAT;
            m_btnAcceptNextChat.ImageIndex = IMG24_ACCEPT_NEXT_CHAT;
            m_btnJoinChat.ImageIndex = IMG24_JOIN_CHAT;
            m_btnJoinChatAsCoach.ImageIndex = IMG24_JOIN_CHAT_AS_COACH;
            m_btnXFRChat.ImageIndex = IMG24_XFR_CHAT;
            m_btnEndChat.ImageIndex = IMG24_END_CHAT;
            
            // Event Handlers
            m_btnAcceptChat.Click += new EventHandler(OnAcceptChat);
            // Accept and Accept Next use the same handlers as the menu items m_miAcceptChat and
            // m_miAcceptNextChat made in InitMenuItems, so a button and its menu entry behave the
            // same way.
            m_btnAcceptNextChat.Click += new EventHandler(OnAcceptNextChat);
            m_btnJoinChat.Click += new EventHandler(OnJoinChat);
            m_btnJoinChatAsCoach.Click += new EventHandler(OnJoinChatAsCoach);
            m_btnXFRChat.Click += new EventHandler(OnBuildXFRListForToolbar);   // Special for dropdown list
            m_btnEndChat.Click += new EventHandler(OnEndChat);

            // Add to the controls collection
            this.Controls.Add(m_btnAcceptChat);
            // The buttons are added straight to the form rather than to m_tbMain, so the code
            // positions them in form coordinates.
            this.Controls.Add(m_btnAcceptNextChat);
            this.Controls.Add(m_btnJoinChat);
            this.Controls.Add(m_btnJoinChatAsCoach);
            this.Controls.Add(m_btnXFRChat);
            this.Controls.Add(m_btnEndChat);

            // Set the index
            this.Controls.SetChildIndex(m_btnAcceptChat, 0);
            // Index 0 is the front of the z-order. Each call pushes the one before it back by one,
            // so the six buttons end up ahead of the other form controls, including the toolbar
            // they sit on.
            this.Controls.SetChildIndex(m_btnAcceptNextChat, 0);
            this.Controls.SetChildIndex(m_btnJoinChat, 0);
            this.Controls.SetChildIndex(m_btnJoinChatAsCoach, 0);
            this.Controls.SetChildIndex(m_btnXFRChat, 0);
            this.Controls.SetChildIndex(m_btnEndChat, 0);

            // Set the toolbars button size dynamically so they actually appear!
            m_tbMain.ButtonSize = new System.Drawing.Size(m_btnAcceptChat.Height + 4, m_btnAcceptChat.Height + 4);
            // Mono sizes a flat toolbar from its own buttons, and this one holds none (the buttons are
            // laid over it): in the normal appearance it takes the button size set above.
            m_tbMain.Appearance = ToolBarAppearance.Normal;
        }

        #endregion

        #region InitMenuItems()

        /// <summary>
        /// Builds the main menu entries and a second set of chat, queue and availability items that
        /// the code marks as shared with the tray. This method creates that second set but does not
        /// add it to any menu.
        /// </summary>
        private void InitMenuItems()
        {
            m_miServerConnection = new MenuItem("&Connect", new EventHandler(OnServerConnection));
            // m_miServerConnection is kept in a field, so code elsewhere can still reach the item
            // after it is added under Server.
            this.mnuServer.MenuItems.Add(m_miServerConnection);
            
            m_miExitApp = new MenuItem("E&xit VelroRen", new EventHandler(OnExitApp));
            this.mnuFile.MenuItems.Add(m_miExitApp);

            m_miHideApp = new MenuItem("&Hide VelroRen", new EventHandler(OnHideApp));
            this.mnuView.MenuItems.Add(m_miHideApp);

            m_miOperatorQuickstartGuide = new MenuItem("&Operator Quickstart Guide", new EventHandler(OnOperatorQuickstartGuide));
            m_miIconList = new MenuItem("VelroRen &Icon List", new EventHandler(OnViewIconList));
            m_miAboutBox = new MenuItem("&About", new EventHandler(OnAboutVelroRen));
            this.mnuHelp.MenuItems.Add(m_miOperatorQuickstartGuide);
            this.mnuHelp.MenuItems.Add(m_miIconList);
            // Adding the string "-" makes a separator line in a WinForms menu.
            this.mnuHelp.MenuItems.Add("-");
            this.mnuHelp.MenuItems.Add(m_miAboutBox);

            m_miChatHistoryDlg = new MenuItem("Chat History", new EventHandler(OnChatHistoryDlg));
            
            m_miSystemCannedResponses = new MenuItem("System");
            m_miOperatorCannedResponses = new MenuItem("Operator");
            m_miManageCannedResponses = new MenuItem("Manage", new EventHandler(OnManageCannedResponses));

            m_miSurveyFormGenerator = new MenuItem("Survey Form Generator");
            m_miAdministration = new MenuItem();
            m_miAdministration.Text = "Administration";
            m_miAdministration.MenuItems.Add(m_miSurveyFormGenerator);
            this.mnuCannedResponses.MenuItems.Add(m_miSystemCannedResponses);
            this.mnuCannedResponses.MenuItems.Add(m_miOperatorCannedResponses);
            this.mnuCannedResponses.MenuItems.Add("-");
            this.mnuCannedResponses.MenuItems.Add(m_miManageCannedResponses);
            this.mnuTools.MenuItems.Add(m_miChatHistoryDlg);
            this.mnuTools.MenuItems.Add("-");
            // Options is added by text with a handler, so unlike the items around it no field
            // holds it.
            this.mnuTools.MenuItems.Add("Options", new EventHandler(OnSetOptions));

            // Menu items that are shared with the systray:
            m_miAcceptChat = new MenuItem("Accept Chat", new EventHandler(OnAcceptChat));
            // The four availability items share OnChangeAvailability, and Leave Chat and End Chat
            // share OnEndChat, so those handlers get only the sender to tell the items apart.
            m_miAcceptNextChat = new MenuItem("Accept Next Chat", new EventHandler(OnAcceptNextChat));
            // The transfer item starts with a placeholder text and uses OnXFRChat, while the
            // toolbar's Transfer button uses OnBuildXFRListForToolbar.
            m_miXfrList = new MenuItem("Uninitialized", new EventHandler(OnXFRChat));
            m_miLeaveChat = new MenuItem("Leave Chat", new EventHandler(OnEndChat));
            m_miEndChat = new MenuItem("End Chat", new EventHandler(OnEndChat));
            m_miJoinChat = new MenuItem("Join Chat", new EventHandler(OnJoinChat));
            m_miJoinChatAsCoach = new MenuItem("Join Chat as Coach", new EventHandler(OnJoinChatAsCoach));
            m_miSignIntoQueue = new MenuItem("Sign into Queue", new EventHandler(OnSignIntoQueue));
            m_miSignOutOfQueue = new MenuItem("Sign out of Queue", new EventHandler(OnSignOutOfQueue));
            m_miAvailabilityOnline = new MenuItem("Online", new EventHandler(OnChangeAvailability));
            m_miAvailabilityAway = new MenuItem("Away", new EventHandler(OnChangeAvailability));
            m_miAvailabilityBackIn5 = new MenuItem("Back In Five", new EventHandler(OnChangeAvailability));
            m_miAvailabilityOutToLunch = new MenuItem("Out To Lunch", new EventHandler(OnChangeAvailability));
            m_miInviteChat = new MenuItem("Invite Chat", new EventHandler(OnInviteChat));
        }

        #endregion

        #region InitSysTrayIcon()

        /// <summary>
        /// Creates the tray menu items and the tray context menu, wires the double-click and popup
        /// events, and then shows the icon.
        /// </summary>
        private void InitSysTrayIcon()
        {
            m_miAboutAppFromSysTray = new MenuItem("&About VelroRen", new EventHandler(OnAboutVelroRen));
            m_miHideAppFromSysTray = new MenuItem("&Hide", new EventHandler(OnHideApp));
            m_miShowAppFromSysTray = new MenuItem("&Open", new EventHandler(OnShowApp));
            m_miExitAppFromSysTray = new MenuItem("&Exit", new EventHandler(OnExitApp));

            // The context menu is created with no items; OnSysTrayContextMenuPopup is attached to
            // Popup, which WinForms raises just before the menu is shown.
            m_ctxSysTray = new ContextMenu();
            m_ctxSysTray.Popup += new EventHandler(OnSysTrayContextMenuPopup);
            m_notifyIconMain.DoubleClick += new EventHandler(OnSysTrayIconDblClick);
            m_notifyIconMain.ContextMenu = m_ctxSysTray;
            // The icon is made visible last, so it never shows before its menu and double-click
            // handler are attached.
            m_notifyIconMain.Visible = true;
        }

        #endregion

        #region InitGuiTimer()

        /// <summary>
        /// The null check makes repeated calls do nothing, so only one timer is ever created and
        /// GuiTimerProc is never attached twice.
        /// </summary>
        private void InitGuiTimer()
        {
            if (m_GuiTimer == null)
            {
                // A Windows Forms timer raises Tick on the UI thread, so GuiTimerProc can touch
                // controls directly. At 100 ms it runs about ten times a second.
                m_GuiTimer = new System.Windows.Forms.Timer();
                m_GuiTimer.Interval = 100;  // Every .1 second
                m_GuiTimer.Tick += new EventHandler(GuiTimerProc);
                m_GuiTimer.Enabled = true;   // Start the timer
            }
        }

        #endregion

       #region InitSessionAndPageViews()

        private void InitSessionAndPageViews()
        {
            // Sources Tab
            if (m_lvSessions.Columns.Count == 0)
            {
                // Columns are built only when the list has none, so a second call keeps the
                // existing columns. The sort manager is still rebuilt on each call.
                m_lvSessions.Clear();
                m_lvSessions.Columns.Clear();
                m_lvSessions.Columns.Add("Site",                        125, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("Host Name",                   150, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("Browser",                     60, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("Current Page",                150, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("Time on Site (Time Idle)",    150, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("Current Chat",                100, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("# Prev Chats",                100, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("IP Address",                  100, HorizontalAlignment.Left);
                m_lvSessions.Columns.Add("Screen",                      100, HorizontalAlignment.Left);
            }
            m_lvSessions.Sorting = SortOrder.Ascending;
            // The comparer types are matched to columns by position: nine types for the nine
            // columns above. A column added or moved needs its comparer added or moved at the same
            // index.
            m_SessionSorter = new ListViewSortManager(  m_lvSessions, 
                                                        new System.Type[] 
                                                        { typeof(ListViewTextCaseInsensitiveSort),  // Site
                                                          typeof(ListViewHostNameSort),             // Host Name
                                                          typeof(ListViewUserAgentSort),            // Browser
                                                          typeof(ListViewTextCaseInsensitiveSort),  // Current Page
                                                          typeof(ListViewTimeOnSiteSort),           // Time on Site (Time Idle)
                                                          typeof(ListViewTextCaseInsensitiveSort),  // Current Chat
                                                          typeof(ListViewInt32Sort),                // # Prev Chats
                                                          typeof(ListViewIPAddressSort),            // IP Address
                                                          typeof(ListViewTextCaseInsensitiveSort)});// Screen
            // The initial sort uses the column chosen by S_SITE_NAME, with the ascending order set
            // just before.
            m_SessionSorter.Sort(S_SITE_NAME);

            if (m_lvPages.Columns.Count == 0)
            {            
                // ListView.Clear removes both items and columns, so the page list is emptied
                // before its three columns are added.
                m_lvPages.Clear();
                m_lvPages.Columns.Add("#", 40, HorizontalAlignment.Left);
                m_lvPages.Columns.Add("Referrer", 150, HorizontalAlignment.Left);
                m_lvPages.Columns.Add("Page", 150, HorizontalAlignment.Left);
            }
            m_lvPages.Sorting = SortOrder.Ascending;
            // As with the session list, the three comparer types line up with the #, Referrer and
            // Page columns in that order.
            m_PageSorter = new ListViewSortManager( m_lvPages, 
                                                    new System.Type[] 
                                                    { typeof(ListViewInt32Sort),                // #
                                                      typeof(ListViewTextCaseInsensitiveSort),  // Referrer
                                                      typeof(ListViewTextCaseInsensitiveSort)});// Page
            
            m_PageSorter.Sort(R_PAGE_NUM);

            // These pages displayed in the visitor details tab
            InitVisitorDetails();
            // The visitor and page detail setup runs after both list views exist.
            InitPageDetails();
        }

        #endregion

        #region InitStatusBar()

        private void InitStatusBar()
        {
            // Create 3 default panels
            m_StatusBar.Panels.Clear();

            // GetStatusBarPanel reaches these panels through the StatusBarPanels enum cast to int,
            // so the order of adding (server info, connect info, my chats) has to match that enum.
            // The earlier Clear makes sure a repeated call starts again from index 0.
            StatusBarPanel sbgpPanelServerInfo = new StatusBarPanel();
            sbgpPanelServerInfo.Text = "Not logged in";
            sbgpPanelServerInfo.Width = 225;
            // Width and MinWidth are equal, so the panel starts at the smallest width it is
            // allowed to have.
            sbgpPanelServerInfo.MinWidth = 225;
            m_StatusBar.Panels.Add(sbgpPanelServerInfo);

            StatusBarPanel sbgpPanelConnectInfo = new StatusBarPanel();
            sbgpPanelConnectInfo.Text = "Server: Not Connected";
            sbgpPanelConnectInfo.Width = 150;
            sbgpPanelConnectInfo.MinWidth = 150;
            m_StatusBar.Panels.Add(sbgpPanelConnectInfo);

            StatusBarPanel sbgpPanelMyChats = new StatusBarPanel();
            // The count comes from m_DataMgr for m_OperatorMe, so both must already exist; with no
            // active chats this shows "My chats: 0".
            sbgpPanelMyChats.Text = "My chats: " + m_DataMgr.GetActiveChats(m_OperatorMe).Count;
            sbgpPanelMyChats.Width = 80;
            sbgpPanelMyChats.MinWidth = 80;
            m_StatusBar.Panels.Add(sbgpPanelMyChats);
        }
        #endregion

        #region GetStatusBarPanel()
        /// <summary>
        /// Returns null when the lock on m_StatusBar is not obtained, and callers treat null as
        /// "skip this update". The lock is held only while the panel is read, not while the caller
        /// changes it.
        /// </summary>
        private StatusBarPanel GetStatusBarPanel(StatusBarPanels Panel)
        {
            StatusBarPanel statusBarPanel = null;
            string sMethodName = "frmMain.GetStatusBarPanel()";
            bool bUseSmartLocking = true, bUseHardLockingAfterSoftFail = true, bUseTimeout = LOCK_TIMEOUT > 0;
            Object[] arLockees = { m_StatusBar };
            FullLock fullLock = new FullLock(sMethodName, bUseSmartLocking, bUseHardLockingAfterSoftFail, bUseTimeout, LOCK_TIMEOUT, arLockees);
            if (fullLock.IsLocked)
                statusBarPanel = m_StatusBar.Panels[(int)Panel];
            fullLock.Unlock();
            return statusBarPanel;
        }
        #endregion

        #region InitStatusBarIcons()

        private void InitStatusBarIcons(System.Reflection.Assembly assembly)
        {
            // Resources from internal.                        
            Bitmap          bmServerStatusDisconnected = Resources.GetImageFromResource("server_disconnected.gif", assembly) as Bitmap;
            // The resource name and assembly are passed to Resources.GetImageFromResource, and the
            // result is cast with as Bitmap.
            Bitmap          bmServerStatusConnecting1 = Resources.GetImageFromResource("server_connecting1.gif", assembly) as Bitmap;
            Bitmap          bmServerStatusConnecting2 = Resources.GetImageFromResource("server_connecting2.gif", assembly) as Bitmap;
            Bitmap          bmServerStatusConnected = Resources.GetImageFromResource("server_connected.gif", assembly) as Bitmap;
            // The order of adding sets the index that GetIcon resolves: 0 disconnected, 1 and 2
            // connecting, 3 connected. These indexes hold only if the list is empty when this
            // runs.
            m_arStatusBarIcons.Add(Icon.FromHandle(bmServerStatusDisconnected.GetHicon()));   
            m_arStatusBarIcons.Add(Icon.FromHandle(bmServerStatusConnecting1.GetHicon()));   
            m_arStatusBarIcons.Add(Icon.FromHandle(bmServerStatusConnecting2.GetHicon()));   
            m_arStatusBarIcons.Add(Icon.FromHandle(bmServerStatusConnected.GetHicon()));        
        }

        #endregion

        #region GetIcon()

        /// <summary>
        /// Resolves an index into m_arStatusBarIcons while holding a Monitor lock on the list. It
        /// returns null if the lock is not obtained or the index is outside the list; for example,
        /// -1 gives null.
        /// </summary>
        private System.Drawing.Icon GetIcon(int nImageIndex, bool bUseTimeout)
        {
            System.Drawing.Icon iconReturn = null;
            
            // With a timeout, the call waits up to LOCK_TIMEOUT milliseconds. Without one,
            // TryEnter returns at once, and false if another thread holds the list.
            if (bUseTimeout ? Monitor.TryEnter(m_arStatusBarIcons, LOCK_TIMEOUT) : Monitor.TryEnter(m_arStatusBarIcons))
            {
                try
                {
                    if (    
                            nImageIndex >= 0 &&   
                            m_arStatusBarIcons.Count > 0 && 
                            m_arStatusBarIcons.Count > nImageIndex
                        )   
                        iconReturn = m_arStatusBarIcons[nImageIndex] as System.Drawing.Icon;
                }
                finally
                {
                    // The lock is released in finally, and only on the path where TryEnter
                    // succeeded, so an exception inside still frees the list.
                    Monitor.Exit(m_arStatusBarIcons);
                }
            }
            return iconReturn;
        }

        #endregion
        
        #region SetStatusBarIcon()

        /// <summary>
        /// The short form always waits with the timeout.
        /// </summary>
        private bool SetStatusBarIcon(StatusBarPanels panel, int nImageIndex)
        {
            return SetStatusBarIcon(panel, nImageIndex, true);
        }

        /// <summary>
        /// Returns true only when a different icon is assigned. Each index always yields the same
        /// stored Icon instance, so the reference comparison detects a repeat: setting index 3
        /// twice returns true and then false, while switching between 1 and 2 returns true on every
        /// call.
        /// </summary>
        private bool SetStatusBarIcon(StatusBarPanels panel, int nImageIndex, bool bUseTimeout) 
        {
            bool bIconChanged = false;

            StatusBarPanel sbPanel = GetStatusBarPanel(panel);
            System.Drawing.Icon icon = GetIcon(nImageIndex, bUseTimeout);
            if (icon != null && sbPanel != null && icon != sbPanel.Icon)
            {
                sbPanel.Icon = icon;
                bIconChanged = true;
            }

            return bIconChanged;
        }

        /// <summary>
        /// Used when the caller already holds the panel. Unlike the enum overload, it does not
        /// check the panel for null and reports nothing back.
        /// </summary>
        private void SetStatusBarIcon(StatusBarPanel sbPanel, int nImageIndex)
        {            
            System.Drawing.Icon icon = GetIcon(nImageIndex, true);
            if (icon != null && icon != sbPanel.Icon)
                sbPanel.Icon = icon;
        }

        #endregion
        
        #region UpdateStatusBar()

        /// <summary>
        /// Passing -1 as the index makes GetIcon return null, so this form changes only the text.
        /// </summary>
        private void UpdateStatusBar(StatusBarPanels Panel, string sData) { UpdateStatusBar(Panel, sData, -1); }
        /// <summary>
        /// A null sData keeps the current text, and an out-of-range nImageIndex keeps the current
        /// icon, so one call can change either part or both.
        /// </summary>
        private void UpdateStatusBar(StatusBarPanels Panel, string sData, int nImageIndex)
        {
            try
            {
                StatusBarPanel statusBarPanel = GetStatusBarPanel(Panel);
                if (statusBarPanel != null)
                {
                    if (sData != null)
                        statusBarPanel.Text = sData;
                    SetStatusBarIcon(statusBarPanel, nImageIndex);
                }
            }
            catch (Exception x)
            {
                // Any exception, including one from the panel lookup, is written to Trace and not
                // rethrown, so a failed status update does not reach the caller.
                Trace.WriteLine(x.ToString());
            }
        }

        #endregion
        
        #endregion

        #region OnDoubleClickTV() - For Visitor Tab

        /// <summary>
        /// Double-clicking an operator node opens an IM, except on the operator's own node.
        /// Double-clicking a chat node that has not been accepted sends an Accept segment. Other
        /// nodes do nothing.
        /// </summary>
        private void OnDoubleClickTV(object sender, System.EventArgs e)
        {
            // Both the tree that raised the event and m_OperatorMe are locked, so the comparison
            // with the operator's own node and the action taken are based on a consistent view.
            string sMethodName = "frmMain.OnDoubleClickTV()";
            bool bUseSmartLocking = true, bUseHardLockingAfterSoftFail = true, bUseTimeout = LOCK_TIMEOUT > 0;
            Object[] arLockees = {sender, m_OperatorMe};
            FullLock fullLock = new FullLock(sMethodName, bUseSmartLocking, bUseHardLockingAfterSoftFail, bUseTimeout, LOCK_TIMEOUT, arLockees);
            if (fullLock.IsLocked)
            {
                try
                {
                    // If the sender is not a TreeView, or no node is selected, the dereference
                    // below throws, and the catch writes the exception to Trace instead of passing
                    // it on.
                    TreeView            tv = sender as TreeView;
                    TreeNode            selectedNode = tv.SelectedNode;

                    if (selectedNode.Tag is GuiOperator)
                    {
                        GuiOperator op = selectedNode.Tag as GuiOperator;
                        // Reference comparison: only the GuiOperator object held in m_OperatorMe
                        // counts as the operator's own node.
                        if (op != m_OperatorMe)
                            StartNewIM(op, -1);
                    }
                    else if (selectedNode.Tag is GuiChat)
                    {
                        GuiChat chat = selectedNode.Tag as GuiChat;
                        // A chat nobody has accepted yet is taken with Accept (the service lets
                        // operators join only an accepted chat).
                        if (!chat.BeenAccepted)
                            SendSystemChatSegment(chat, SegmentAction.Accept, false);
                    }
                }
                catch (Exception traceException)
                {
                    Trace.WriteLine(traceException.ToString());
                }
            }
            fullLock.Unlock();
        }

        #endregion
    }
}
