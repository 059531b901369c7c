/*
 * Main window of a client that shows sites, chats, operators and visitor sessions, holding its
 * constants, native imports, controls and the state the rest of the class shares. Many fields are
 * built by their initializers before the constructor body runs, and the constructor then builds
 * the components, names the calling thread and creates the logout callback. Shutdown goes through
 * Dispose, which tears the form down only when it was never initialized or when Logout returns
 * true. The reason stored in m_ReasonForClose decides which closing flag Logout receives.
 */
namespace FenvaLio.VelroRen.MachGUI {
    using System;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.Collections;
    using System.Threading;
    using System.Drawing.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using AxSHDocVw;
    using FenvaLio.VelroRen;

    public partial class frmMain : System.Windows.Forms.Form
    {
        #region Constants
        /// <summary>
        /// Used by the m_UDPMgr field initializer, so it must be a compile-time constant available
        /// before the constructor runs.
        /// </summary>
        private const string CONFIG_FILE = "VelroRen.Custom.config";
        private const string EVT_LOG_SOURCE = "VelroRen";
        private const int LOCK_TIMEOUT = 15000;

        private const string SITES_TV_TOP_NODE = "All sites";

        /// <summary>
        /// Six consecutive indexes, 0 through 5, one per chat action; any lookup that treats them
        /// as image positions needs the images loaded in exactly this order.
        /// </summary>
        private const int IMG24_ACCEPT_CHAT = 0;
        private const int IMG24_ACCEPT_NEXT_CHAT = 1;
        private const int IMG24_JOIN_CHAT = 2;
        private const int IMG24_JOIN_CHAT_AS_COACH = 3;
        private const int IMG24_XFR_CHAT = 4;
        private const int IMG24_END_CHAT = 5;

        /// <summary>
        /// Indexes 0 through 23 run without gaps, and 9 to 23 form three groups of five in the same
        /// state order: offline, not available and not in queue, not available and in queue,
        /// available and not in queue, available and in queue. A state's index is its group base
        /// plus a fixed offset: site admin starts at 14, so available and in queue is 14 + 4 = 18.
        /// </summary>
        private const int IMG_BLANK = 0;
        private const int IMG_ALL_SITES = 1;
        private const int IMG_GENERIC_SITE = 2;
        private const int IMG_GENERIC_SITE_DISABLED = 3;
        private const int IMG_CHAT_QUEUE = 4;
        private const int IMG_NEW_CHAT = 5;
        private const int IMG_CHAT = 6;
        private const int IMG16_XFR_CHAT = 7;
        private const int IMG_CHAT_ENDED = 8;
        private const int IMG_ACCT_ADMIN_OFFLINE = 9;
        private const int IMG_ACCT_ADMIN_NOT_AVAIL_NOT_IN_Q = 10;
        private const int IMG_ACCT_ADMIN_NOT_AVAIL_IN_Q = 11;
        private const int IMG_ACCT_ADMIN_AVAIL_NOT_IN_Q = 12;
        private const int IMG_ACCT_ADMIN_AVAIL_IN_Q = 13;
        private const int IMG_SITE_ADMIN_OFFLINE = 14;
        private const int IMG_SITE_ADMIN_NOT_AVAIL_NOT_IN_Q = 15;
        private const int IMG_SITE_ADMIN_NOT_AVAIL_IN_Q = 16;
        private const int IMG_SITE_ADMIN_AVAIL_NOT_IN_Q = 17;
        private const int IMG_SITE_ADMIN_AVAIL_IN_Q = 18;
        private const int IMG_OPERATOR_OFFLINE = 19;
        private const int IMG_OPERATOR_NOT_AVAIL_NOT_IN_Q = 20;
        private const int IMG_OPERATOR_NOT_AVAIL_IN_Q = 21;
        private const int IMG_OPERATOR_AVAIL_NOT_IN_Q = 22;
        private const int IMG_OPERATOR_AVAIL_IN_Q = 23;

        /// <summary>
        /// The chat tab shares index 6 with IMG_CHAT. The other tab images take 24 to 26, straight
        /// after the last status image at 23.
        /// </summary>
        private const int IMG_CHAT_TAB = 6;
        private const int IMG_CO_BROWSE_TAB = 24;
        private const int IMG_CHAT_HISTORY_TAB = 25;
        private const int IMG_PAGE_DETAILS_TAB = 26;

        /// <summary>
        /// Continues the same numbering at 27 through 32, so a new image inserted earlier in the
        /// list would shift every value here.
        /// </summary>
        private const int IMG_EXPLORER_BROWSER = 27;
        private const int IMG_FIREFOX_BROWSER = 28;
        private const int IMG_MOZILLA_BROWSER = 29;
        private const int IMG_NETSCAPE_BROWSER = 30;
        private const int IMG_OPERA_BROWSER = 31;
        private const int IMG_SAFARI_BROWSER = 32;

        /// <summary>
        /// Nine consecutive positions, 0 through 8. Where they index columns, the column order must
        /// match this numbering exactly.
        /// </summary>
        private const int S_SITE_NAME = 0;
        private const int S_HOST_NAME = 1;
        private const int S_BROWSER = 2;
        private const int S_CURRENT_PAGE = 3;
        private const int S_TIME_ON_SITE = 4;
        private const int S_CURRENT_CHAT = 5;
        private const int S_NUM_PREV_CHATS = 6;
        private const int S_CLIENT_IP = 7;
        private const int S_SCREEN_RESOLUTION = 8;

        /// <summary>
        /// A separate three-position numbering, 0 through 2, independent of the S_ values above.
        /// </summary>
        private const int R_PAGE_NUM = 0;
        private const int R_PAGE = 1;
        private const int R_REFERER = 2;

        /// <summary>
        /// Only four distinct server icons exist, 0 through 3; the names that follow are aliases
        /// onto them.
        /// </summary>
        private const int IMG_SERVER_DISCONNECTED = 0;
        private const int IMG_SERVER_TRAFFIC_IN = 1;
        private const int IMG_SERVER_TRAFFIC_OUT = 2;
        private const int IMG_SERVER_CONNECTING = 3;
        /// <summary>
        /// Connected, no-traffic, primary-connecting and primary-connected all resolve to 3, the
        /// same icon as connecting; primary-not-connected resolves to 0.
        /// </summary>
        private const int IMG_SERVER_CONNECTED = IMG_SERVER_CONNECTING;
        private const int IMG_SERVER_NO_TRAFFIC = IMG_SERVER_CONNECTING;
        private const int IMG_PRIMARY_SERVER_NOT_CONNECTED = IMG_SERVER_DISCONNECTED;
        private const int IMG_PRIMARY_SERVER_IS_CONNECTING = IMG_SERVER_CONNECTING;
        private const int IMG_PRIMARY_SERVER_CONNECTED = IMG_SERVER_CONNECTED;

        private const int V_SCROLLBAR_MARGIN = 18;
        private const int H_SCROLLBAR_MARGIN = 40;
        #endregion

        #region Imports
        /// <summary>
        /// Native idle-tracking entry points. StopIdleTracking is called from Dispose, and its
        /// integer result is ignored there.
        /// </summary>
        [DllImport("UserActivityHook.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
        public static extern int StartIdleTracking();

        [DllImport("UserActivityHook.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
        public static extern int StopIdleTracking();

        [DllImport("UserActivityHook.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
        public static extern int SecondsSinceLastUserAction();

        /// <summary>
        /// WinINet stores cookies in the same per-user cache that WebBrowser (Internet Explorer)
        /// controls read, so a cookie set here can be seen by the embedded browsers. Returns false
        /// on failure.
        /// </summary>
        [DllImport("wininet.dll")]
        public static extern bool InternetSetCookie(string sURL, string sCookieName, string sCookieData);
        #endregion

        #region Dlg Controls
        #region Menu Bar Controls
        private System.Windows.Forms.StatusBar m_StatusBar;
        private System.Windows.Forms.MenuItem mnuFile;
        private System.Windows.Forms.MenuItem mnuView;
        private System.Windows.Forms.MenuItem mnuHelp;
        private System.Windows.Forms.ListView m_lvSessions;
        private XPCommonControls.XPTaskPanel taskPanelSessionDetails;
        private System.Windows.Forms.TabPage m_tpChat;
        private XPCommonControls.XPTaskPanel taskPanelSitesAndChats;
        private XPCommonControls.XPTaskBox taskBoxOperators;
        private System.Windows.Forms.Splitter splitterSiteListAndOperators;
        private System.Windows.Forms.Splitter splitterOperatorsAndChats;
        private System.Windows.Forms.TreeView m_tvOperators;
        private System.Windows.Forms.Button m_btnGoToLongestWaitingChat;
        private System.Windows.Forms.TabControl m_TabPages;
        private System.Windows.Forms.MenuItem mnuServer;
        #endregion

        private System.Windows.Forms.TreeView m_tvSites;
        private System.Windows.Forms.TreeView m_tvChats;
        private XPCommonControls.XPTaskBox m_taskBoxDetails;
        private System.Windows.Forms.MainMenu m_mnuMain;
        private System.Windows.Forms.NotifyIcon m_notifyIconMain;
        private XPCommonControls.XPTaskBox m_taskPanelChats;
        private System.Windows.Forms.TabPage m_tpCoBrowse;
        private System.Windows.Forms.ToolBar m_tbMain;
        private System.Windows.Forms.ListView m_lvPages;
        private System.Windows.Forms.TabPage m_tpSessionPages;
        private XPCommonControls.XPTaskBox m_taskBoxSiteList;
        private System.Windows.Forms.Panel m_panelPageDetails;
        private CollapsibleSplitter m_cSplitterDetails;
        private System.Windows.Forms.ContextMenu m_ctxSessionLV;
        private System.Windows.Forms.Splitter m_splitterPageDetails;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.TabPage m_tpChatHistory;
        private System.Windows.Forms.MenuItem mnuTools;
        private System.Windows.Forms.MenuItem mnuCannedResponses;
        private System.Windows.Forms.MenuItem m_miAcceptChat;
        private System.Windows.Forms.MenuItem m_miAcceptNextChat;
        private System.Windows.Forms.MenuItem m_miXfrList;
        private System.Windows.Forms.MenuItem m_miLeaveChat;
        private System.Windows.Forms.MenuItem m_miEndChat;
        private System.Windows.Forms.MenuItem m_miJoinChat;
        private System.Windows.Forms.MenuItem m_miJoinChatAsCoach;
        private System.Windows.Forms.MenuItem m_miSignIntoQueue;
        private System.Windows.Forms.MenuItem m_miSignOutOfQueue;
        private System.Windows.Forms.MenuItem m_miAvailabilityOnline;
        private System.Windows.Forms.MenuItem m_miAvailabilityAway;
        private System.Windows.Forms.MenuItem m_miAvailabilityBackIn5;
        private System.Windows.Forms.MenuItem m_miAvailabilityOutToLunch;
        private System.Windows.Forms.MenuItem m_miChatHistoryDlg;
        private System.Windows.Forms.MenuItem m_miSystemCannedResponses;
        private System.Windows.Forms.MenuItem m_miOperatorCannedResponses;
        private System.Windows.Forms.MenuItem m_miManageCannedResponses;
        private System.Windows.Forms.MenuItem m_miSurveyFormGenerator;
        private System.Windows.Forms.MenuItem m_miInviteChat;
        private System.Windows.Forms.MenuItem m_miAboutBox;
        private System.Windows.Forms.MenuItem m_miOperatorQuickstartGuide;
        private System.Windows.Forms.MenuItem m_miIconList;
        private System.Windows.Forms.MenuItem m_miHideApp;
        private System.Windows.Forms.MenuItem m_miExitApp;
        private System.Windows.Forms.MenuItem m_miAboutAppFromSysTray;
        private System.Windows.Forms.MenuItem m_miHideAppFromSysTray;
        private System.Windows.Forms.MenuItem m_miShowAppFromSysTray;
        private System.Windows.Forms.MenuItem m_miExitAppFromSysTray;
        private System.Windows.Forms.MenuItem m_miServerConnection;
        private System.Windows.Forms.MenuItem m_miAdministration;
        private System.Windows.Forms.ContextMenu m_ctxSysTray;
        #endregion

        /// <summary>
        /// Disposed in Dispose only when disposing is true and the container is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Timer m_GuiTimer;

        /// <summary>
        /// Written back to disk by SaveOptionsToFile during Dispose, and only when m_bInitialized
        /// is true.
        /// </summary>
        private GuiOptions m_Options = new GuiOptions();
        private System.Collections.Hashtable m_htStyles = new System.Collections.Hashtable();
        private CannedResponses m_CannedResponses = null;
        private AwayMode m_AwayMode = AwayMode.Offline;
        private System.Windows.Forms.ContextMenu m_ctxMenu = new System.Windows.Forms.ContextMenu();
        /// <summary>
        /// Created during field initialization with CONFIG_FILE, before InitializeComponent runs in
        /// the constructor.
        /// </summary>
        private UDPManager m_UDPMgr = new UDPManager(CONFIG_FILE);
        private ListViewSortManager m_SessionSorter;
        private ListViewSortManager m_PageSorter;
        private GuiDataManager m_DataMgr = new GuiDataManager();

        private GuiChatControl m_ChatCtrl;

        private GuiOperator m_OperatorMe;
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        private string m_sOperatorPassword = "";

        /// <summary>
        /// The connection state starts as NotConnected, whatever happens later.
        /// </summary>
        private ServerConnectionState m_ServerConnectionState = ServerConnectionState.NotConnected;
        private string m_sWebSvcUrl = "http://www.fenvalio.example";

        private System.Windows.Forms.Form m_frmGlassBarrier;
        /// <summary>
        /// Assigned once in the constructor and kept, so every asynchronous call that uses it
        /// shares the same delegate instance.
        /// </summary>
        private System.AsyncCallback m_LogoutCallback;
        private SyncViews m_SyncViews = new SyncViews();
        private System.Collections.Hashtable m_htIMs = new System.Collections.Hashtable();

        /// <summary>
        /// Controls two steps in Dispose: while false, Logout is skipped entirely and the options
        /// are not saved.
        /// </summary>
        private bool m_bInitialized = false;
        private System.Windows.Forms.ImageList m_img24x24 = new System.Windows.Forms.ImageList();
        private System.Windows.Forms.ImageList m_img16x16 = new System.Windows.Forms.ImageList();
        private System.Windows.Forms.Panel m_panelDetails = new System.Windows.Forms.Panel();

        private System.Windows.Forms.Label m_lblTimeOnSite = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblTimeIdle = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblCurrentPageName = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblTotalPages = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblScreenResolution = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblSite = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblHostName = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblChat = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblPrevChats = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblChatInvite = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblClientIP = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblBrowser = new System.Windows.Forms.Label();
        private System.Windows.Forms.TextBox m_txtTimeOnSite = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtTimeIdle = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtCurrentPageName = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtTotalPages = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtScreenResolution = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtSite = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtHostName = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtChat = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtPrevChats = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtChatInvite = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtClientIP = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtBrowser = new System.Windows.Forms.TextBox();

        private System.Windows.Forms.Label m_lblCurrentPageTitle = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblCurrentTarget = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblQueryString = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_lblTotalPages2 = new System.Windows.Forms.Label();
        private System.Windows.Forms.TextBox m_txtCurrentPageTitle = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtCurrentTarget = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtQueryString = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.TextBox m_txtTotalPages2 = new System.Windows.Forms.TextBox();

        private System.Windows.Forms.Button m_btnAcceptChat = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button m_btnAcceptNextChat = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button m_btnJoinChat = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button m_btnJoinChatAsCoach = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button m_btnXFRChat = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button m_btnEndChat = new System.Windows.Forms.Button();

        private System.Collections.ArrayList m_arStatusBarIcons = new System.Collections.ArrayList();

        /// <summary>
        /// Both ActiveX browser wrappers are constructed at field initialization. Their COM
        /// controls are only created once the wrappers are placed on a form.
        /// </summary>
        private AxWebBrowser m_CoBrowser = new AxWebBrowser();
        private AxWebBrowser m_ChatHistory = new AxWebBrowser();

        private System.Windows.Forms.Panel panelBrowserURL2 = new System.Windows.Forms.Panel();
        private System.Windows.Forms.TextBox m_txtURL = new System.Windows.Forms.TextBox();

        /// <summary>
        /// Number of GUI timer ticks between session-row refreshes and away checks.
        /// </summary>
        private int m_nTicksPerUpdate = 7;

        private int m_nDelayUpdate = 0;
        /// <summary>
        /// 4 matches none of the server icon values 0 through 3, so the starting value cannot equal
        /// any real icon.
        /// </summary>
        private int m_LastServerTrafficIcon = 4;

        /// <summary>
        /// Uses UTC, so intervals measured against it are not shifted by local clock changes such
        /// as daylight saving.
        /// </summary>
        private DateTime m_dtLastAnimation = DateTime.UtcNow;
        /// <summary>
        /// 450 milliseconds between animation frames.
        /// </summary>
        private TimeSpan m_tsAnimationDelay = TimeSpan.FromMilliseconds(450);
        private bool m_bChatTVPreviouslyLoaded = false;

        /// <summary>
        /// Starts true so the first sync can be told apart from later ones.
        /// </summary>
        private bool m_bFirstSync = true;
        private ChatHistoryDlg m_ChatHistoryDlg = null;
        private SoundFiles m_SoundFiles;
        private frmAbout m_AboutBox = null;
        /// <summary>
        /// Stays Unknown unless set elsewhere. Dispose treats Unknown like any reason other than
        /// SysMenu or CallInCode and passes false to Logout.
        /// </summary>
        private ReasonForClose m_ReasonForClose = ReasonForClose.Unknown;

        private System.Collections.ArrayList m_arNotifications = new System.Collections.ArrayList();
        private bool m_bMouseDownSessionsLV = false;
        private bool m_bKeyDownSessionsLV = false;
        private ListViewItem m_lviLastClickedItem = null;

        private bool m_bMouseDownPagesLV = false;
        private bool m_bKeyDownPagesLV = false;

        /// <summary>
        /// Flags for the Ctrl, Alt and Shift modifier keys. All three start false.
        /// </summary>
        private bool m_bCtrlKeyDown = false;
        private bool m_bAltKeyDown = false;
        private bool m_bShiftKeyDown = false;

        public frmMain()
        {
            // Must run first so the designer-created controls and the components container exist
            // before anything else touches them.
            InitializeComponent();

            // Labels whichever thread constructs the form, which is also the thread that owns the
            // form's window handles.
            System.Threading.Thread.CurrentThread.Name = "Main Thread";

            // Binds the delegate to this instance's OnLogoutCallback.
            m_LogoutCallback = new AsyncCallback( OnLogoutCallback );
        }

        protected override void Dispose(bool disposing)
        {
            bool bClosing;

            // Only SysMenu and CallInCode count as the application closing. Every other reason,
            // including the default Unknown, gives false.
            if (ReasonForClose.SysMenu == m_ReasonForClose ||
                ReasonForClose.CallInCode == m_ReasonForClose)
            {
                bClosing = true;
            }
            else
            {
                bClosing = false;
            }

            // The || short-circuits, so an uninitialized form never calls Logout. If Logout
            // returns false, the whole block is skipped: the form stays visible, nothing is
            // disposed and base.Dispose never runs.
            if (false == m_bInitialized || Logout("", bClosing))
            {
                // Hides the window before any teardown, so the user does not see a half-disposed
                // form.
                base.Visible = false;

                if(disposing)
                {
                    if(components != null)
                    {
                        components.Dispose();
                    }

                    // Runs only on the disposing path. When disposing is false, idle tracking is
                    // not stopped.
                    StopIdleTracking();
                }

                // An uninitialized form skips saving, because its options were never set up by
                // this session.
                if (m_bInitialized)
                    m_Options.SaveOptionsToFile();

                // Comes last, after hiding and the optional save. It runs for both values of
                // disposing, but only when the gate above passes.
                base.Dispose(disposing);
            }
        }
    }
}
