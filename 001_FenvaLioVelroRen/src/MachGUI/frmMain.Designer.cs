namespace FenvaLio.VelroRen.MachGUI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using FenvaLio.VelroRen;
	using Microsoft.Win32;

	public partial class frmMain : System.Windows.Forms.Form
	{
        /// <summary>
        /// Initialize the Windows designer generated components of the Main GUI.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuView = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.m_StatusBar = new System.Windows.Forms.StatusBar();
            this.m_TabPages = new System.Windows.Forms.TabControl();
            this.m_tpChat = new System.Windows.Forms.TabPage();
            this.m_tpSessionPages = new System.Windows.Forms.TabPage();
            this.m_panelPageDetails = new System.Windows.Forms.Panel();
            this.m_splitterPageDetails = new System.Windows.Forms.Splitter();
            this.m_lvPages = new System.Windows.Forms.ListView();
            this.m_tpCoBrowse = new System.Windows.Forms.TabPage();
            this.m_tpChatHistory = new System.Windows.Forms.TabPage();
            this.m_tbMain = new System.Windows.Forms.ToolBar();
            this.m_lvSessions = new System.Windows.Forms.ListView();
            this.m_ctxSessionLV = new System.Windows.Forms.ContextMenu();
            this.taskPanelSessionDetails = new XPCommonControls.XPTaskPanel();
            this.m_taskBoxDetails = new XPCommonControls.XPTaskBox();
            this.taskPanelSitesAndChats = new XPCommonControls.XPTaskPanel();
            this.m_taskPanelChats = new XPCommonControls.XPTaskBox();
            this.m_tvChats = new System.Windows.Forms.TreeView();
            this.m_btnGoToLongestWaitingChat = new System.Windows.Forms.Button();
            this.splitterOperatorsAndChats = new System.Windows.Forms.Splitter();
            this.taskBoxOperators = new XPCommonControls.XPTaskBox();
            this.m_tvOperators = new System.Windows.Forms.TreeView();
            this.splitterSiteListAndOperators = new System.Windows.Forms.Splitter();
            this.m_taskBoxSiteList = new XPCommonControls.XPTaskBox();
            this.m_tvSites = new System.Windows.Forms.TreeView();
            this.m_mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuServer = new System.Windows.Forms.MenuItem();
            this.mnuCannedResponses = new System.Windows.Forms.MenuItem();
            this.mnuTools = new System.Windows.Forms.MenuItem();
            this.m_notifyIconMain = new System.Windows.Forms.NotifyIcon(this.components);
            this.m_cSplitterDetails = new CollapsibleSplitter();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.m_TabPages.SuspendLayout();
            this.m_tpSessionPages.SuspendLayout();
            this.taskPanelSessionDetails.SuspendLayout();
            this.taskPanelSitesAndChats.SuspendLayout();
            this.m_taskPanelChats.SuspendLayout();
            this.taskBoxOperators.SuspendLayout();
            this.m_taskBoxSiteList.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.Text = "&File";
            this.mnuFile.Popup += new System.EventHandler(this.mnuFile_Popup);
            // 
            // mnuView
            // 
            this.mnuView.Index = 3;
            this.mnuView.Text = "&View";
            this.mnuView.Popup += new System.EventHandler(this.mnuView_Popup);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 5;
            this.mnuHelp.Text = "&Help";
            this.mnuHelp.Popup += new System.EventHandler(this.mnuHelp_Popup);
            // 
            // m_StatusBar
            // 
            this.m_StatusBar.Location = new System.Drawing.Point(0, 552);
            this.m_StatusBar.Name = "m_StatusBar";
            this.m_StatusBar.ShowPanels = true;
            this.m_StatusBar.Size = new System.Drawing.Size(792, 22);
            this.m_StatusBar.TabIndex = 2;
            // 
            // m_TabPages
            // 
            this.m_TabPages.Controls.Add(this.m_tpChat);
            this.m_TabPages.Controls.Add(this.m_tpSessionPages);
            this.m_TabPages.Controls.Add(this.m_tpCoBrowse);
            this.m_TabPages.Controls.Add(this.m_tpChatHistory);
            this.m_TabPages.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_TabPages.Location = new System.Drawing.Point(242, 312);
            this.m_TabPages.Name = "m_TabPages";
            this.m_TabPages.SelectedIndex = 0;
            this.m_TabPages.Size = new System.Drawing.Size(306, 240);
            this.m_TabPages.TabIndex = 35;
            this.m_TabPages.SizeChanged += new System.EventHandler(this.m_TabPages_SizeChanged);
            this.m_TabPages.SelectedIndexChanged += new System.EventHandler(this.m_TabPages_SelectedIndexChanged);
            // 
            // m_tpChat
            // 
            this.m_tpChat.Location = new System.Drawing.Point(4, 22);
            this.m_tpChat.Name = "m_tpChat";
            this.m_tpChat.Size = new System.Drawing.Size(298, 214);
            this.m_tpChat.TabIndex = 1;
            this.m_tpChat.Text = "Chat";
            this.m_tpChat.ToolTipText = "Currently selected chat";
            this.m_tpChat.Click += new System.EventHandler(this.m_tpChat_Click);
            this.m_tpChat.Enter += new System.EventHandler(this.m_tpChat_Enter);
            // 
            // m_tpSessionPages
            // 
            this.m_tpSessionPages.Controls.Add(this.m_panelPageDetails);
            this.m_tpSessionPages.Controls.Add(this.m_splitterPageDetails);
            this.m_tpSessionPages.Controls.Add(this.m_lvPages);
            this.m_tpSessionPages.Location = new System.Drawing.Point(4, 22);
            this.m_tpSessionPages.Name = "m_tpSessionPages";
            this.m_tpSessionPages.Size = new System.Drawing.Size(303, 214);
            this.m_tpSessionPages.TabIndex = 0;
            this.m_tpSessionPages.Text = "Page Details";
            this.m_tpSessionPages.ToolTipText = "Page History for the currently selected visitor";
            // 
            // m_panelPageDetails
            // 
            this.m_panelPageDetails.AutoScroll = true;
            this.m_panelPageDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_panelPageDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panelPageDetails.Location = new System.Drawing.Point(0, 91);
            this.m_panelPageDetails.Name = "m_panelPageDetails";
            this.m_panelPageDetails.Size = new System.Drawing.Size(303, 123);
            this.m_panelPageDetails.TabIndex = 44;
            // 
            // m_splitterPageDetails
            // 
            this.m_splitterPageDetails.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_splitterPageDetails.Location = new System.Drawing.Point(0, 88);
            this.m_splitterPageDetails.Name = "m_splitterPageDetails";
            this.m_splitterPageDetails.Size = new System.Drawing.Size(303, 3);
            this.m_splitterPageDetails.TabIndex = 43;
            this.m_splitterPageDetails.TabStop = false;
            // 
            // m_lvPages
            // 
            this.m_lvPages.AutoArrange = false;
            this.m_lvPages.BackColor = System.Drawing.SystemColors.Window;
            this.m_lvPages.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_lvPages.FullRowSelect = true;
            this.m_lvPages.HideSelection = false;
            this.m_lvPages.LabelWrap = false;
            this.m_lvPages.Location = new System.Drawing.Point(0, 0);
            this.m_lvPages.MultiSelect = false;
            this.m_lvPages.Name = "m_lvPages";
            this.m_lvPages.Size = new System.Drawing.Size(303, 88);
            this.m_lvPages.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_lvPages.TabIndex = 42;
            this.m_lvPages.View = System.Windows.Forms.View.Details;
            this.m_lvPages.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnPagesLVKeyDown);
            this.m_lvPages.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPagesLVMouseDown);
            this.m_lvPages.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPagesLVMouseUp);
            this.m_lvPages.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnPagesLVKeyUp);
            this.m_lvPages.SelectedIndexChanged += new System.EventHandler(this.OnPageSelected);
            // 
            // m_tpCoBrowse
            // 
            this.m_tpCoBrowse.Location = new System.Drawing.Point(4, 22);
            this.m_tpCoBrowse.Name = "m_tpCoBrowse";
            this.m_tpCoBrowse.Size = new System.Drawing.Size(303, 214);
            this.m_tpCoBrowse.TabIndex = 3;
            this.m_tpCoBrowse.Text = "Co-Browse";
            this.m_tpCoBrowse.ToolTipText = "View the visitor\'s current page";
            // 
            // m_tpChatHistory
            // 
            this.m_tpChatHistory.Location = new System.Drawing.Point(4, 22);
            this.m_tpChatHistory.Name = "m_tpChatHistory";
            this.m_tpChatHistory.Size = new System.Drawing.Size(303, 214);
            this.m_tpChatHistory.TabIndex = 4;
            this.m_tpChatHistory.Text = "Chat History";
            this.m_tpChatHistory.ToolTipText = "View the chat history for the currently selected visitor";
            // 
            // m_tbMain
            // 
            this.m_tbMain.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.m_tbMain.ButtonSize = new System.Drawing.Size(23, 24);
            this.m_tbMain.Divider = false;
            this.m_tbMain.DropDownArrows = true;
            this.m_tbMain.Location = new System.Drawing.Point(0, 0);
            this.m_tbMain.Name = "m_tbMain";
            this.m_tbMain.ShowToolTips = true;
            this.m_tbMain.Size = new System.Drawing.Size(792, 28);
            this.m_tbMain.TabIndex = 38;
            this.m_tbMain.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.m_tbMain.Wrappable = false;
            this.m_tbMain.ButtonDropDown += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.OnToolBarBtnDropDown);
            this.m_tbMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.OnToolBarClick);
            // 
            // m_lvSessions
            // 
            this.m_lvSessions.AutoArrange = false;
            this.m_lvSessions.BackColor = System.Drawing.SystemColors.Window;
            this.m_lvSessions.ContextMenu = this.m_ctxSessionLV;
            this.m_lvSessions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lvSessions.FullRowSelect = true;
            this.m_lvSessions.HideSelection = false;
            this.m_lvSessions.LabelWrap = false;
            this.m_lvSessions.Location = new System.Drawing.Point(242, 28);
            this.m_lvSessions.MultiSelect = false;
            this.m_lvSessions.Name = "m_lvSessions";
            this.m_lvSessions.Size = new System.Drawing.Size(306, 278);
            this.m_lvSessions.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_lvSessions.TabIndex = 41;
            this.m_lvSessions.View = System.Windows.Forms.View.Details;
            this.m_lvSessions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownSessionsLV);
            this.m_lvSessions.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDownSessionsLV);
            this.m_lvSessions.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUpSessionsLV);
            this.m_lvSessions.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUpSessionsLV);
            this.m_lvSessions.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.m_lvSessions_ColumnClick);
            this.m_lvSessions.SelectedIndexChanged += new System.EventHandler(this.OnSelectSession);
            // 
            // m_ctxSessionLV
            // 
            this.m_ctxSessionLV.Popup += new System.EventHandler(this.m_ctxSessionLV_Popup);
            // 
            // taskPanelSessionDetails
            // 
            this.taskPanelSessionDetails.AutoScroll = true;
            this.taskPanelSessionDetails.BackColor = System.Drawing.Color.Transparent;
            this.taskPanelSessionDetails.Controls.Add(this.m_taskBoxDetails);
            this.taskPanelSessionDetails.Dock = System.Windows.Forms.DockStyle.Right;
            this.taskPanelSessionDetails.DockPadding.All = 2;
            this.taskPanelSessionDetails.Location = new System.Drawing.Point(556, 28);
            this.taskPanelSessionDetails.Name = "taskPanelSessionDetails";
            this.taskPanelSessionDetails.Size = new System.Drawing.Size(236, 524);
            this.taskPanelSessionDetails.TabIndex = 43;
            // 
            // m_taskBoxDetails
            // 
            this.m_taskBoxDetails.BackColor = System.Drawing.Color.Transparent;
            this.m_taskBoxDetails.Collapsable = true;
            this.m_taskBoxDetails.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_taskBoxDetails.DockPadding.Bottom = 4;
            this.m_taskBoxDetails.DockPadding.Left = 4;
            this.m_taskBoxDetails.DockPadding.Right = 4;
            this.m_taskBoxDetails.DockPadding.Top = 44;
            this.m_taskBoxDetails.HeaderText = "Visitor Info";
            this.m_taskBoxDetails.Location = new System.Drawing.Point(2, 2);
            this.m_taskBoxDetails.Name = "m_taskBoxDetails";
            this.m_taskBoxDetails.Size = new System.Drawing.Size(232, 264);
            this.m_taskBoxDetails.TabIndex = 0;
            // 
            // taskPanelSitesAndChats
            // 
            this.taskPanelSitesAndChats.AutoScroll = true;
            this.taskPanelSitesAndChats.BackColor = System.Drawing.Color.Transparent;
            this.taskPanelSitesAndChats.Controls.Add(this.m_taskPanelChats);
            this.taskPanelSitesAndChats.Controls.Add(this.splitterOperatorsAndChats);
            this.taskPanelSitesAndChats.Controls.Add(this.taskBoxOperators);
            this.taskPanelSitesAndChats.Controls.Add(this.splitterSiteListAndOperators);
            this.taskPanelSitesAndChats.Controls.Add(this.m_taskBoxSiteList);
            this.taskPanelSitesAndChats.Dock = System.Windows.Forms.DockStyle.Left;
            this.taskPanelSitesAndChats.DockPadding.Bottom = 2;
            this.taskPanelSitesAndChats.DockPadding.Left = 2;
            this.taskPanelSitesAndChats.DockPadding.Right = 2;
            this.taskPanelSitesAndChats.DockPadding.Top = 2;
            this.taskPanelSitesAndChats.Location = new System.Drawing.Point(0, 28);
            this.taskPanelSitesAndChats.Name = "taskPanelSitesAndChats";
            this.taskPanelSitesAndChats.Size = new System.Drawing.Size(236, 524);
            this.taskPanelSitesAndChats.TabIndex = 47;
            // 
            // m_taskPanelChats
            // 
            this.m_taskPanelChats.BackColor = System.Drawing.Color.Transparent;
            this.m_taskPanelChats.Collapsable = true;
            this.m_taskPanelChats.Controls.Add(this.m_tvChats);
            this.m_taskPanelChats.Controls.Add(this.m_btnGoToLongestWaitingChat);
            this.m_taskPanelChats.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_taskPanelChats.DockPadding.Bottom = 4;
            this.m_taskPanelChats.DockPadding.Left = 4;
            this.m_taskPanelChats.DockPadding.Right = 4;
            this.m_taskPanelChats.DockPadding.Top = 44;
            this.m_taskPanelChats.HeaderText = "Chats: 0 Waiting / 0 Accepted";
            this.m_taskPanelChats.Location = new System.Drawing.Point(2, 304);
            this.m_taskPanelChats.Name = "m_taskPanelChats";
            this.m_taskPanelChats.Size = new System.Drawing.Size(232, 218);
            this.m_taskPanelChats.TabIndex = 40;
            this.m_taskPanelChats.Resize += new System.EventHandler(this.m_taskPanelChats_Resize);
            // 
            // m_tvChats
            // 
            this.m_tvChats.BackColor = System.Drawing.SystemColors.Window;
            this.m_tvChats.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tvChats.HideSelection = false;
            this.m_tvChats.ImageIndex = -1;
            this.m_tvChats.Location = new System.Drawing.Point(4, 44);
            this.m_tvChats.Name = "m_tvChats";
            this.m_tvChats.SelectedImageIndex = -1;
            this.m_tvChats.Size = new System.Drawing.Size(224, 138);
            this.m_tvChats.Sorted = true;
            this.m_tvChats.TabIndex = 37;
            this.m_tvChats.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.OnExpandChatTV);
            this.m_tvChats.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.OnCollapseChatTV);
            this.m_tvChats.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_tvChats_MouseUp);
            this.m_tvChats.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectChatTV);
            // 
            // m_btnGoToLongestWaitingChat
            // 
            this.m_btnGoToLongestWaitingChat.BackColor = System.Drawing.Color.Transparent;
            this.m_btnGoToLongestWaitingChat.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_btnGoToLongestWaitingChat.Enabled = false;
            this.m_btnGoToLongestWaitingChat.Image = ((System.Drawing.Image)(resources.GetObject("m_btnGoToLongestWaitingChat.Image")));
            this.m_btnGoToLongestWaitingChat.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.m_btnGoToLongestWaitingChat.Location = new System.Drawing.Point(4, 182);
            this.m_btnGoToLongestWaitingChat.Name = "m_btnGoToLongestWaitingChat";
            this.m_btnGoToLongestWaitingChat.Size = new System.Drawing.Size(224, 32);
            this.m_btnGoToLongestWaitingChat.TabIndex = 38;
            this.m_btnGoToLongestWaitingChat.Text = "Accept Longest Waiting";
            this.m_btnGoToLongestWaitingChat.Click += new System.EventHandler(this.OnAcceptNextChat);
            // 
            // splitterOperatorsAndChats
            // 
            this.splitterOperatorsAndChats.BackColor = System.Drawing.Color.DarkBlue;
            this.splitterOperatorsAndChats.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterOperatorsAndChats.Location = new System.Drawing.Point(2, 296);
            this.splitterOperatorsAndChats.Name = "splitterOperatorsAndChats";
            this.splitterOperatorsAndChats.Size = new System.Drawing.Size(232, 8);
            this.splitterOperatorsAndChats.TabIndex = 42;
            this.splitterOperatorsAndChats.TabStop = false;
            // 
            // taskBoxOperators
            // 
            this.taskBoxOperators.BackColor = System.Drawing.Color.Transparent;
            this.taskBoxOperators.Collapsable = true;
            this.taskBoxOperators.Controls.Add(this.m_tvOperators);
            this.taskBoxOperators.Dock = System.Windows.Forms.DockStyle.Top;
            this.taskBoxOperators.DockPadding.Bottom = 4;
            this.taskBoxOperators.DockPadding.Left = 4;
            this.taskBoxOperators.DockPadding.Right = 4;
            this.taskBoxOperators.DockPadding.Top = 44;
            this.taskBoxOperators.HeaderText = "Operators";
            this.taskBoxOperators.Location = new System.Drawing.Point(2, 176);
            this.taskBoxOperators.Name = "taskBoxOperators";
            this.taskBoxOperators.Size = new System.Drawing.Size(232, 120);
            this.taskBoxOperators.TabIndex = 39;
            this.taskBoxOperators.SizeChanged += new System.EventHandler(this.taskBoxOperators_SizeChanged);
            // 
            // m_tvOperators
            // 
            this.m_tvOperators.BackColor = System.Drawing.SystemColors.Window;
            this.m_tvOperators.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tvOperators.HideSelection = false;
            this.m_tvOperators.ImageIndex = -1;
            this.m_tvOperators.Location = new System.Drawing.Point(4, 44);
            this.m_tvOperators.Name = "m_tvOperators";
            this.m_tvOperators.SelectedImageIndex = -1;
            this.m_tvOperators.Size = new System.Drawing.Size(224, 72);
            this.m_tvOperators.Sorted = true;
            this.m_tvOperators.TabIndex = 41;
            this.m_tvOperators.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_tvOperators_MouseUp);
            this.m_tvOperators.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectOperatorsTV);
            // 
            // splitterSiteListAndOperators
            // 
            this.splitterSiteListAndOperators.BackColor = System.Drawing.Color.DarkBlue;
            this.splitterSiteListAndOperators.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterSiteListAndOperators.Location = new System.Drawing.Point(2, 168);
            this.splitterSiteListAndOperators.Name = "splitterSiteListAndOperators";
            this.splitterSiteListAndOperators.Size = new System.Drawing.Size(232, 8);
            this.splitterSiteListAndOperators.TabIndex = 41;
            this.splitterSiteListAndOperators.TabStop = false;
            // 
            // m_taskBoxSiteList
            // 
            this.m_taskBoxSiteList.BackColor = System.Drawing.Color.Transparent;
            this.m_taskBoxSiteList.Collapsable = true;
            this.m_taskBoxSiteList.Controls.Add(this.m_tvSites);
            this.m_taskBoxSiteList.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_taskBoxSiteList.DockPadding.Bottom = 4;
            this.m_taskBoxSiteList.DockPadding.Left = 4;
            this.m_taskBoxSiteList.DockPadding.Right = 4;
            this.m_taskBoxSiteList.DockPadding.Top = 44;
            this.m_taskBoxSiteList.HeaderText = "Site List";
            this.m_taskBoxSiteList.Location = new System.Drawing.Point(2, 2);
            this.m_taskBoxSiteList.Name = "m_taskBoxSiteList";
            this.m_taskBoxSiteList.Size = new System.Drawing.Size(232, 166);
            this.m_taskBoxSiteList.TabIndex = 38;
            this.m_taskBoxSiteList.SizeChanged += new System.EventHandler(this.taskBoxSiteList_SizeChanged);
            // 
            // m_tvSites
            // 
            this.m_tvSites.BackColor = System.Drawing.SystemColors.Window;
            this.m_tvSites.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tvSites.HideSelection = false;
            this.m_tvSites.ImageIndex = -1;
            this.m_tvSites.Location = new System.Drawing.Point(4, 44);
            this.m_tvSites.Name = "m_tvSites";
            this.m_tvSites.SelectedImageIndex = -1;
            this.m_tvSites.Size = new System.Drawing.Size(224, 118);
            this.m_tvSites.Sorted = true;
            this.m_tvSites.TabIndex = 30;
            this.m_tvSites.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectSitesTV);
            // 
            // m_mnuMain
            // 
            this.m_mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                       this.mnuFile,
                                                                                       this.mnuServer,
                                                                                       this.mnuCannedResponses,
                                                                                       this.mnuView,
                                                                                       this.mnuTools,
                                                                                       this.mnuHelp});
            // 
            // mnuServer
            // 
            this.mnuServer.Index = 1;
            this.mnuServer.Text = "&Server";
            this.mnuServer.Popup += new System.EventHandler(this.mnuServer_Popup);
            // 
            // mnuCannedResponses
            // 
            this.mnuCannedResponses.Index = 2;
            this.mnuCannedResponses.Text = "&Canned Responses";
            this.mnuCannedResponses.Popup += new System.EventHandler(this.mnuCannedResponses_Popup);
            // 
            // mnuTools
            // 
            this.mnuTools.Index = 4;
            this.mnuTools.Text = "&Tools";
            // 
            // m_notifyIconMain
            // 
            this.m_notifyIconMain.Icon = ((System.Drawing.Icon)(resources.GetObject("m_notifyIconMain.Icon")));
            this.m_notifyIconMain.Text = "VelroRen";
            this.m_notifyIconMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_notifyIconMain_MouseMove);
            // 
            // m_cSplitterDetails
            // 
            this.m_cSplitterDetails.AnimationDelay = 0;
            this.m_cSplitterDetails.AnimationStep = 100;
            this.m_cSplitterDetails.BorderStyle3D = System.Windows.Forms.Border3DStyle.Etched;
            this.m_cSplitterDetails.ControlToHide = this.taskPanelSessionDetails;
            this.m_cSplitterDetails.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_cSplitterDetails.ExpandParentForm = false;
            this.m_cSplitterDetails.Location = new System.Drawing.Point(548, 28);
            this.m_cSplitterDetails.Name = "m_cSplitterDetails";
            this.m_cSplitterDetails.TabIndex = 49;
            this.m_cSplitterDetails.TabStop = false;
            this.m_cSplitterDetails.UseAnimations = false;
            this.m_cSplitterDetails.VisualStyle = VisualStyles.XP;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(236, 28);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(6, 524);
            this.splitter1.TabIndex = 50;
            this.splitter1.TabStop = false;
            // 
            // splitter2
            // 
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter2.Location = new System.Drawing.Point(242, 306);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(306, 6);
            this.splitter2.TabIndex = 51;
            this.splitter2.TabStop = false;
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(792, 574);
            this.Controls.Add(this.m_lvSessions);
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.m_TabPages);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.m_cSplitterDetails);
            this.Controls.Add(this.taskPanelSitesAndChats);
            this.Controls.Add(this.taskPanelSessionDetails);
            this.Controls.Add(this.m_tbMain);
            this.Controls.Add(this.m_StatusBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(0, 500);
            this.Menu = this.m_mnuMain;
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VelroRen";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.frmMain_HelpRequested);
            this.Move += new System.EventHandler(this.frmMain_Move);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyUp);
            this.VisibleChanged += new System.EventHandler(this.frmMain_VisibleChanged);
            this.m_TabPages.ResumeLayout(false);
            this.m_tpSessionPages.ResumeLayout(false);
            this.taskPanelSessionDetails.ResumeLayout(false);
            this.taskPanelSitesAndChats.ResumeLayout(false);
            this.m_taskPanelChats.ResumeLayout(false);
            this.taskBoxOperators.ResumeLayout(false);
            this.m_taskBoxSiteList.ResumeLayout(false);
            this.ResumeLayout(false);

        }
	};
}
