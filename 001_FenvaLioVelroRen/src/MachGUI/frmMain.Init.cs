/*
 * Startup and initialization for the main window, plus its connection-state, URL and operator-GUID
 * properties. Main runs the form, and any exception that escapes is turned into a message box, an
 * event-log entry and a trace line. Loading the form calls Init, which checks for required files,
 * shows a splash screen, builds images, views and menus, sets the disconnected UI state, logs in,
 * and finally sets m_bInitialized. OurConnectionState is the single place that enables or disables
 * the tree views, Tools menu and chat buttons as the server connection changes.
 */
namespace FenvaLio.VelroRen.MachGUI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Threading;
	using System.Diagnostics;
	
	using System.Web.Services.Protocols;
	using System.Web.Services;
	using System.Xml.Serialization;
	
	
	
	public partial class frmMain : System.Windows.Forms.Form
	{
		#region Private Methods 

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// All startup work runs from the Load event, so the form's controls already exist when
			// Init touches them.
			Init();
		}

		[STAThread]
		static void Main() 
		{
			string strMsgBoxText = null;
			string sMsgTrace = null;

			 // Only after Application.Run has thrown is sMsgTrace non-null, and the finally block
			 // uses that to decide whether to report anything.
			 try
			{
				Application.Run(new frmMain());
			}
			catch (System.IO.FileNotFoundException e)
			{
				// A FileNotFoundException keeps its own message, for example the one
				// InitSupportingFiles builds, and gets a hint to contact an administrator.
				strMsgBoxText = e.Message + "\r\n\r\nPlease contace your administrator for help.";
				sMsgTrace = e.ToString();
			}
			catch (Exception e)
			{
				// The exception text is matched against this fixed prefix. Only a load failure
				// whose text starts with it gets the version-mismatch message; any other exception
				// gets the generic text.
				string sSubString = "System.IO.FileLoadException: The located assembly's manifest definition with name ";
				strMsgBoxText = "Please contact your administrator for help.";

				if (e.ToString().StartsWith(sSubString))
				{
					// The file name is taken to start right after the prefix and to end at the
					// next quote, searched from one past the start. If the name follows as 'X',
					// the substring of length iEnd - iStart + 1 keeps both quotes and yields 'X'.
					int iStart = sSubString.Length;
					int iEnd = e.ToString().IndexOf("'", iStart + 1);

					string sFileName = e.ToString().Substring(iStart, (iEnd - iStart + 1));
					
					// The running assembly's version is shown next to the offending file name, and
					// the generic admin hint is appended as the third line.
					System.Reflection.Assembly cVelroRenAssembly = System.Reflection.Assembly.GetExecutingAssembly();
					System.Reflection.AssemblyName cVelroRenAssemblyName = cVelroRenAssembly.GetName();
					
					strMsgBoxText = string.Format("A file that is required for VelroRen has a version which is not" +
						"\r\ncompatible with this version of VelroRen {0}" +
						"\r\n\r\n   File:    {1}" +
						"\r\n\r\n{2}", cVelroRenAssemblyName.Version.ToString(), sFileName, strMsgBoxText);
				}
				sMsgTrace = e.ToString();
			}
			finally
			{
				// Reporting happens only after a caught exception. It writes event ID 1000 to the
				// event log, sends the same text to Trace, and then shows the message box.
				if (sMsgTrace != null)
				{
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, sMsgTrace, EventLogEntryType.Error, 1000);
					Trace.WriteLine(sMsgTrace);

					MessageBox.Show(strMsgBoxText, "VelroRen encountered an error while running",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		
		#endregion Private Methods 

		#region Public Properties

		/// <summary>
		/// The operator object itself is the lock, so this read is serialized with any other code
		/// that locks m_OperatorMe.
		/// </summary>
		public System.Guid GuiGuid
		{
			get {
				System.Guid OurGUID;

				lock (m_OperatorMe)
				{
					OurGUID = m_OperatorMe.ClientGuiGuid;
				}

				return OurGUID;
			}
		}

		public string WebSvcUrl 
		{
			set 
			{ 
				// Both accessors guard the URL with a FullLock. If the lock is not obtained, the
				// setter drops the new value and the getter returns null. Unlock is called either
				// way.
				FullLock cLock = new FullLock("frmMain.set_WebSvcURL", true, true, false,
					LOCK_TIMEOUT, m_sWebSvcUrl);

				if (cLock.IsLocked)
					m_sWebSvcUrl = value;

				cLock.Unlock();
			}
			get 
			{ 
				string sWebSvcUrl = null;
				FullLock cLock = new FullLock("frmMain.get_WebSvcURL", true, true, false,
					LOCK_TIMEOUT, m_sWebSvcUrl);

				if (cLock.IsLocked)
					sWebSvcUrl = m_sWebSvcUrl;

				cLock.Unlock();
				
				return sWebSvcUrl; 
			}
		}

		public ServerConnectionState OurConnectionState 
		{
			set 
			{
				// The lock covers the menu and the three tree views that this setter changes.
				// Nothing happens unless the lock is taken and the value actually differs, so
				// setting the current state again leaves the UI untouched.
				FullLock cLock = new FullLock("frmMain.set_OurConnectionState", true, true, false, LOCK_TIMEOUT, 
					m_tvOperators, mnuServer, m_tvSites, m_tvChats);

				if (cLock.IsLocked)
					if (m_ServerConnectionState != value)
					{
						ServerConnectionState ePreviousState = m_ServerConnectionState;
						
						m_ServerConnectionState = value;

						Trace.WriteLine("frmMain.set_OurConnectionState changed from   " + ePreviousState.ToString() + "  to  " + m_ServerConnectionState.ToString());

						// Only Connected enables the Tools menu items and the three tree views.
						// Every other state disables them.
						bool bEnable = (value == ServerConnectionState.Connected);

						foreach(MenuItem Item in mnuTools.MenuItems)
							Item.Enabled = bEnable;

						m_tvSites.Enabled = bEnable;
						m_tvChats.Enabled = bEnable;
						m_tvOperators.Enabled = bEnable;

						// The chat action buttons are only switched off here. On Connected they
						// keep whatever state they already had.
						if (!bEnable) 
						{
							m_btnGoToLongestWaitingChat.Enabled = bEnable;
							m_btnAcceptChat.Enabled = bEnable;
							m_btnAcceptNextChat.Enabled = bEnable;
							m_btnJoinChat.Enabled = bEnable;
							m_btnJoinChatAsCoach.Enabled = bEnable;
							m_btnXFRChat.Enabled = bEnable;
							m_btnEndChat.Enabled = bEnable;
						}

						switch (value) 
						{
							// Going offline resets everything built from server data. It sets the
							// first-sync flag, clears the session list and details, unloads all
							// three trees and greys their background, and offers "Connect" again.
							case ServerConnectionState.NotConnected:
								UpdateStatusBar(StatusBarPanels.Server, "Server: Not Connected", IMG_PRIMARY_SERVER_NOT_CONNECTED);
								m_bFirstSync = true;

								m_lvSessions.Items.Clear();
								ClearSessionDetails(true);
						
								m_taskBoxSiteList.HeaderText = "Site List";

								m_notifyIconMain.Text = "VelroRen: Not Connected";

								m_bChatTVPreviouslyLoaded = false;

								m_tvSites.BackColor = m_tvOperators.BackColor = m_tvChats.BackColor	= SystemColors.Control;
								m_btnGoToLongestWaitingChat.BackColor	= Color.Transparent;

								UnLoadChatsTV();
								UnLoadOperatorsTV();
								UnLoadSitesTV();
								
								m_miServerConnection.Enabled = true;
								m_miServerConnection.Text = "&Connect";
								break;
							case ServerConnectionState.Connecting:
								UpdateStatusBar(StatusBarPanels.Server, "Server: Connecting", IMG_PRIMARY_SERVER_IS_CONNECTING);
								// The connection menu item stays disabled for the whole time the
								// state is Connecting.
								m_miServerConnection.Enabled = false;
								m_notifyIconMain.Text = "VelroRen: Connecting to server...";
								m_miServerConnection.Text = "Connecting....";
								break;
							case ServerConnectionState.Connected:
								// Connected restores the normal window background that
								// NotConnected greyed, and relabels the menu item to "Disconnect".
								m_tvSites.BackColor = m_tvOperators.BackColor =	m_tvChats.BackColor	= SystemColors.Window;

								m_miServerConnection.Enabled = true;
								m_miServerConnection.Text = "&Disconnect";
								UpdateStatusBar(StatusBarPanels.Server, "Server: Connected", IMG_PRIMARY_SERVER_CONNECTED);
								m_notifyIconMain.Text = "VelroRen: Connected to server";
								break;
							default:
								break;
						}
					}
				
				cLock.Unlock();
			}
			get 
			{ 
				return m_ServerConnectionState;
			}
		}

		#endregion Public Properties
		
		private void Init()
		{
			// The required-file check runs first, so a missing file throws before any splash
			// screen or UI is built. Main then reports the exception.
			InitSupportingFiles();

			// A snapshot of the environment goes to Trace for diagnostics only; nothing reads it
			// back.
			string sMsg = string.Format("   Current Dir:   {0}" +
				"\r\n   Machine Name:  {1}" +
				"\r\n   OS Version:    {2}" +
				"\r\n   System Dir:    {3}" +
				"\r\n   User Domiain:  {4}" +
				"\r\n   User Name:     {5}" +
				"\r\n   CLR Version:   {6}",
				System.Environment.CurrentDirectory,
				System.Environment.MachineName,
				System.Environment.OSVersion, 
				System.Environment.SystemDirectory, 
				System.Environment.UserDomainName,
				System.Environment.UserName,
				System.Environment.Version);

			Trace.WriteLine(sMsg);
		
			SplashScreenForm cSplashScreen = null;

			cSplashScreen = new SplashScreenForm();
			cSplashScreen.Show();

			// Each sleep pauses for one second, giving the splash screen at least two seconds on
			// screen in total.
			Thread.Sleep(1000);

			this.Visible = false;

			m_taskPanelChats.Collapsable = false;
			// m_OperatorMe is created before any init step or property that locks on it, such as
			// GuiGuid.
			m_OperatorMe = new GuiOperator(0, OperatorAvailability.Offline, OperatorAvailability.Offline, false, 0, "", false, "");

			InitTreeViews();
			InitImages();
			InitSessionAndPageViews();
			InitStatusBar();
			InitTabPages();	
			InitMenuItems();
			InitToolbar();
			InitGuiTimer();
			InitSoundFiles();
			LoadCannedResponseMenu();

			bool bTraceUDPMessages = true;

			// UDP tracing stays on unless the config value is exactly "NO"; a missing value or any
			// other text keeps it on.
			if (ConfigFile.ReadFromConfig(CONFIG_FILE, "TraceUDP") == "NO")
				bTraceUDPMessages = false;
			
			InitUDPManager(bTraceUDPMessages);
			
			// The setter ignores a value equal to the current one, so forcing Connected first
			// guarantees that the NotConnected branch really runs. That branch then applies its
			// full reset and disabled state, whatever value the field started with.
			OurConnectionState = ServerConnectionState.Connected;
			OurConnectionState = ServerConnectionState.NotConnected;

			InitUserActivityHook();

			Thread.Sleep(1000);

			// The splash screen is closed before Login so it does not sit over the login step. The
			// data manager and tray icon are set up only after Login returns.
			cSplashScreen.Close();
				
			Login();

			InitDataManager();
			InitSysTrayIcon();
			
			// m_bInitialized is set last, so it is true only after every init step has completed
			// without throwing.
			m_bInitialized = true;
		}

		#region Init Methods

		private void InitSupportingFiles()
		{
			string sCurrentDir = System.Environment.CurrentDirectory;

			// A file counts as present if either path finds it. The first missing file throws a
			// FileNotFoundException that names it, ending Init.
			string[] aFilesThatMayPresentVersionProblems = new string[9]
			{"AxInterop.SHDocVw.dll", 
				"C1.Win.C1Spell.dll", 
				"Interop.SHDocVw.dll", 
				"Microsoft.mshtml.dll", 
				"VelroRen.exe.config", 
				"SpellCheck.dct", 
				"UserActivityHook.dll", 
				"XPCommonControls.dll", 
				"XPCommonControls.xml"};

			foreach (string sFile in aFilesThatMayPresentVersionProblems)
				if (!System.IO.File.Exists(sFile) && !System.IO.File.Exists(sCurrentDir + "\\" + sFile))
					throw new System.IO.FileNotFoundException("The file  " + sFile + "  is required for VelroRen to run but was not found.");

		}

		private void InitTreeViews()
		{
			// Both trees share one double-click handler. The site tree gets none here.
			m_tvChats.DoubleClick += new EventHandler(OnDoubleClickTV);
			m_tvOperators.DoubleClick += new EventHandler(OnDoubleClickTV);
		}

		private void Init24x24Images(System.Reflection.Assembly assembly)
		{
			// Images land at indexes 0 through 5 in the order added, so any index that refers into
			// this list depends on this order.
			m_img24x24.ColorDepth = ColorDepth.Depth8Bit;	//for true color picts, use Depth32Bit
			m_img24x24.ImageSize = new System.Drawing.Size(24,24);

			m_img24x24.TransparentColor = System.Drawing.Color.Transparent;

			// Add the button images
			m_img24x24.Images.Add(Resources.GetImageFromResource("accept_chat.gif", assembly));
			m_img24x24.Images.Add(Resources.GetImageFromResource("accept_next_chat.gif", assembly));
			m_img24x24.Images.Add(Resources.GetImageFromResource("join_chat.gif", assembly));
			m_img24x24.Images.Add(Resources.GetImageFromResource("coach_chat.gif", assembly));
			m_img24x24.Images.Add(Resources.GetImageFromResource("transfer_chat.gif", assembly));
			m_img24x24.Images.Add(Resources.GetImageFromResource("end_chat.gif", assembly));
		}

		/// <summary>
		/// The browser's name is looked for in the lowercased user agent. No known name returns
		/// -1, and a null user agent throws.
		/// </summary>
		private int GetBrowserImage(string sUserAgent)
		{
			string sTest = sUserAgent.ToLower();

			// A real user agent names several browsers (Chrome's ends in "Safari/...", nearly all
			// start with "Mozilla/"), so the most specific names are looked for first.
			if (sTest.IndexOf("opera") >= 0 || sTest.IndexOf("opr/") >= 0)
				return IMG_OPERA_BROWSER;
			// Internet Explorer 11 has no "msie" in its user agent, but it does contain
			// "trident/", so it is caught here before the later "mozil" test would claim it. A
			// bare "ie" is accepted as an exact match.
			if (sTest == "ie" || sTest.IndexOf("msie") >= 0 || sTest.IndexOf("trident/") >= 0)
				return IMG_EXPLORER_BROWSER;
			if (sTest.IndexOf("firefox") >= 0)
				return IMG_FIREFOX_BROWSER;
			if (sTest.IndexOf("netscape") >= 0)
				return IMG_NETSCAPE_BROWSER;
			if (sTest.IndexOf("safari") >= 0)
				return IMG_SAFARI_BROWSER;
			if (sTest.IndexOf("mozil") >= 0)
				return IMG_MOZILLA_BROWSER;
			// A user agent that names none of the known browsers, such as an empty string, gets
			// -1.
			return -1;
		}

		private void Init16x16Images(System.Reflection.Assembly assembly)
		{
			//	Add the imagelist to our tree with 16x16 images
			m_img16x16.ColorDepth = ColorDepth.Depth8Bit;	//for true color picts, use Depth32Bit
			m_img16x16.ImageSize = new System.Drawing.Size(16,16);
			
			m_img16x16.TransparentColor = System.Drawing.Color.Transparent;

			// Each trailing number is the index that image gets in the list. Inserting or removing
			// an image shifts every index after it.
			m_img16x16.Images.Add(Resources.GetImageFromResource("blank.gif", assembly));			//0
			m_img16x16.Images.Add(Resources.GetImageFromResource("all_sites.gif", assembly));		//1
			m_img16x16.Images.Add(Resources.GetImageFromResource("generic_site.gif", assembly));	//2

			m_img16x16.Images.Add(Resources.GetImageFromResource("disabled_site.gif", assembly));	//3

			m_img16x16.Images.Add(Resources.GetImageFromResource("chat_queue.gif", assembly));		//4
			m_img16x16.Images.Add(Resources.GetImageFromResource("new_chat.gif", assembly));		//5
			m_img16x16.Images.Add(Resources.GetImageFromResource("chat.gif", assembly));			//6
			m_img16x16.Images.Add(Resources.GetImageFromResource("xfr_chat.gif", assembly));		//7
			m_img16x16.Images.Add(Resources.GetImageFromResource("chat_ended.gif", assembly));		//8
			
			m_img16x16.Images.Add(Resources.GetImageFromResource("accountadmin_offline.gif", assembly));						//9
			m_img16x16.Images.Add(Resources.GetImageFromResource("accountadmin_notavailable_notinqueue.gif", assembly));		//10	
			m_img16x16.Images.Add(Resources.GetImageFromResource("accountadmin_notavailable_inqueue.gif", assembly));			//11	
			m_img16x16.Images.Add(Resources.GetImageFromResource("accountadmin_available_notinqueue.gif", assembly));			//12	
			m_img16x16.Images.Add(Resources.GetImageFromResource("accountadmin_available_inqueue.gif", assembly));				//13	

			m_img16x16.Images.Add(Resources.GetImageFromResource("siteadmin_offline.gif", assembly));						//14
			m_img16x16.Images.Add(Resources.GetImageFromResource("siteadmin_notavailable_notinqueue.gif", assembly));		//15	
			m_img16x16.Images.Add(Resources.GetImageFromResource("siteadmin_notavailable_inqueue.gif", assembly));			//16	
			m_img16x16.Images.Add(Resources.GetImageFromResource("siteadmin_available_notinqueue.gif", assembly));			//17	
			m_img16x16.Images.Add(Resources.GetImageFromResource("siteadmin_available_inqueue.gif", assembly));				//18	

			m_img16x16.Images.Add(Resources.GetImageFromResource("operator_offline.gif", assembly));						//19
			m_img16x16.Images.Add(Resources.GetImageFromResource("operator_notavailable_notinqueue.gif", assembly));		//20	
			m_img16x16.Images.Add(Resources.GetImageFromResource("operator_notavailable_inqueue.gif", assembly));			//21	
			m_img16x16.Images.Add(Resources.GetImageFromResource("operator_available_notinqueue.gif", assembly));			//22	
			m_img16x16.Images.Add(Resources.GetImageFromResource("operator_available_inqueue.gif", assembly));				//23	
			
			m_img16x16.Images.Add(Resources.GetImageFromResource("co_browse.gif", assembly));								//24
			m_img16x16.Images.Add(Resources.GetImageFromResource("chat_history.gif", assembly));							//25
			m_img16x16.Images.Add(Resources.GetImageFromResource("page_details.gif", assembly));							//26

			// Browser images
			m_img16x16.Images.Add(Resources.GetImageFromResource("explorer_browser.gif", assembly));						//27
			m_img16x16.Images.Add(Resources.GetImageFromResource("firefox_browser.gif", assembly));							//28
			m_img16x16.Images.Add(Resources.GetImageFromResource("mozilla_browser.gif", assembly));							//29
			m_img16x16.Images.Add(Resources.GetImageFromResource("netscape_browser.gif", assembly));							//30
			m_img16x16.Images.Add(Resources.GetImageFromResource("opera_browser.gif", assembly));							//31

			m_img16x16.Images.Add(Resources.GetImageFromResource("safari_browser.gif", assembly));							//32
		}
		
		private void InitImages()
		{
			// All images are read from the assembly that contains this form's type.
			System.Reflection.Assembly thisExe = this.GetType().Assembly;
			
			Init24x24Images(thisExe);
			Init16x16Images(thisExe);
			InitStatusBarIcons(thisExe);

			// The lists are filled before they are assigned, so every view gets a complete list.
			// All tree, tab and session views share the single 16x16 list.
			m_tbMain.ImageList = m_img24x24;
			m_tvSites.ImageList = m_img16x16;
			m_tvOperators.ImageList = m_img16x16;
			m_tvChats.ImageList = m_img16x16;
			m_TabPages.ImageList = m_img16x16;
			m_lvSessions.SmallImageList = m_img16x16;

			//This line of code is required register the list view as supporting subitems
			//images.  It must be done otherwise the subitem images will not show up, only
			//the column item's image (in the case of this app - send chat/show chat)
			ListViewHelper.InitListViewForSubItemImages(m_lvSessions);
		}

		// Needed for AutoAway
		private void InitUserActivityHook()
		{
			StartIdleTracking();
		}

		private void InitVisitorDetails()
		{
			const int LEFT = 5;
			int iTop = 5;
			int iOffset =	20;
			int iITEM_HEIGHT =	15;
			int iITEM_WIDTH =	120;
			
			// The panel's TabIndex is read before it is overwritten with 2, so child numbering
			// continues from the original value. For example, starting from 0 the 24 children get
			// 1 through 24.
			int iTabIndex = m_panelDetails.TabIndex;

			m_panelDetails.BackColor = System.Drawing.SystemColors.Window;
			m_panelDetails.Dock = DockStyle.Fill;
			m_panelDetails.TabIndex = 2;

			m_lblTimeOnSite.Text = "Time on Site:";
			m_lblTimeIdle.Text = "Time Idle:";
			m_lblCurrentPageName.Text = "Current Page:";
			m_lblTotalPages.Text = "# Pages Visited:";
			m_lblScreenResolution.Text = "Screen Resolution:";
			m_lblSite.Text = "Site:";
			m_lblHostName.Text = "Host Name:";
			m_lblChat.Text = "Active Chat:";
			m_lblPrevChats.Text = "# Previous Chats:";
			m_lblChatInvite.Text = "Invited to Chat:";
			m_lblClientIP.Text = "IP Address:";
			m_lblBrowser.Text = "Browser:";
			
			// Controls are added in label, text-box pairs. The layout loop below visits them in
			// that same order and relies on it to put each pair on one row.
			m_panelDetails.Controls.Add(m_lblHostName);
			m_panelDetails.Controls.Add(m_txtHostName);
			m_panelDetails.Controls.Add(m_lblClientIP);
			m_panelDetails.Controls.Add(m_txtClientIP);
			m_panelDetails.Controls.Add(m_lblSite);
			m_panelDetails.Controls.Add(m_txtSite);
			m_panelDetails.Controls.Add(m_lblTimeOnSite);
			m_panelDetails.Controls.Add(m_txtTimeOnSite);
			m_panelDetails.Controls.Add(m_lblTimeIdle);
			m_panelDetails.Controls.Add(m_txtTimeIdle);
			m_panelDetails.Controls.Add(m_lblCurrentPageName);
			m_panelDetails.Controls.Add(m_txtCurrentPageName);
			m_panelDetails.Controls.Add(m_lblTotalPages);
			m_panelDetails.Controls.Add(m_txtTotalPages);
			m_panelDetails.Controls.Add(m_lblChat);		
			m_panelDetails.Controls.Add(m_txtChat);	
			m_panelDetails.Controls.Add(m_lblPrevChats);
			m_panelDetails.Controls.Add(m_txtPrevChats);
			m_panelDetails.Controls.Add(m_lblChatInvite);
			m_panelDetails.Controls.Add(m_txtChatInvite);
			m_panelDetails.Controls.Add(m_lblBrowser);
			m_panelDetails.Controls.Add(m_txtBrowser);
			m_panelDetails.Controls.Add(m_lblScreenResolution);
			m_panelDetails.Controls.Add(m_txtScreenResolution);

			m_taskBoxDetails.Controls.Add(m_panelDetails);

			foreach (Control c in m_panelDetails.Controls)
			{
				if (c is Label)
				{
					c.BackColor = m_panelDetails.BackColor;
					// Labels sit at the current row, x = 5, and do not advance the row.
					c.Location = new System.Drawing.Point(LEFT, iTop);
					c.Size = new System.Drawing.Size(iITEM_WIDTH, iITEM_HEIGHT);
					c.TabIndex = ++iTabIndex;

					( (Label) c).TextAlign = ContentAlignment.MiddleLeft;
				}
				else if (c is TextBox)
				{
					c.Anchor = System.Windows.Forms.AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					c.BackColor = m_panelDetails.BackColor;
					((TextBox) c).BorderStyle = System.Windows.Forms.BorderStyle.None;
					// Each text box sits 128 pixels right of the label and one pixel lower, and is
					// anchored so it stretches with the panel. Its width is 120 - 35 = 85 before
					// anchoring takes effect.
					c.Location = new System.Drawing.Point(LEFT + 128, iTop + 1);
					c.Size = new System.Drawing.Size(iITEM_WIDTH - 35, iITEM_HEIGHT);
					c.TabIndex = ++iTabIndex;
					((TextBox) c).WordWrap = false;
					((TextBox) c).ReadOnly = true;

					// The row advances by 20 pixels only after a text box, which closes the pair.
					iTop += iOffset;
				}
			}

			// The height is 53 plus 10 pixels per control, evaluated left to right in integer
			// math. For example, 24 controls give 24 * 20 / 2 = 240, for a height of 293.
			m_taskBoxDetails.Height = 53 + m_panelDetails.Controls.Count * iOffset / 2;
		}

		private void InitPageDetails()
		{
			const int LEFT = 5;
			int iTop = 5;
			int iOffset =	20;
			int iITEM_HEIGHT =	15;
			int iITEM_WIDTH =	120;
			
			// Like InitVisitorDetails, this captures the original TabIndex before it is
			// overwritten, and lays out pairs the same way.
			int iTabIndex = m_panelPageDetails.TabIndex;

			m_panelPageDetails.BackColor = System.Drawing.SystemColors.Window;
			m_panelPageDetails.Dock = DockStyle.Fill;
			m_panelPageDetails.TabIndex = 2;

			m_lblCurrentPageTitle.Text = "Current Page Title:";
			m_lblCurrentTarget.Text = "Current Target:";
			m_lblQueryString.Text = "Query String:";
			m_lblTotalPages2.Text = "Pages Visited:";

			m_panelPageDetails.Controls.Add(m_lblCurrentPageTitle);
			m_panelPageDetails.Controls.Add(m_txtCurrentPageTitle);
			m_panelPageDetails.Controls.Add(m_lblCurrentTarget);
			m_panelPageDetails.Controls.Add(m_txtCurrentTarget);
			m_panelPageDetails.Controls.Add(m_lblQueryString);
			m_panelPageDetails.Controls.Add(m_txtQueryString);
			m_panelPageDetails.Controls.Add(m_lblTotalPages2);
			m_panelPageDetails.Controls.Add(m_txtTotalPages2);

			foreach (Control c in m_panelPageDetails.Controls)
			{
				if (c is Label)
				{
					c.BackColor = m_panelPageDetails.BackColor;
					c.Location = new System.Drawing.Point(LEFT, iTop);
					c.Size = new System.Drawing.Size(iITEM_WIDTH, iITEM_HEIGHT);
					c.TabIndex = ++iTabIndex;

					( (Label) c).TextAlign = ContentAlignment.MiddleLeft;
				}
				else if (c is TextBox)
				{
					c.Anchor = System.Windows.Forms.AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					c.BackColor = m_panelPageDetails.BackColor;
					((TextBox) c).BorderStyle = System.Windows.Forms.BorderStyle.None;
					c.Location = new System.Drawing.Point(LEFT + 128, iTop + 1);
					// These text boxes are 120 - 5 = 115 wide, wider than the visitor-detail ones.
					// No task-box height is set for this panel.
					c.Size = new System.Drawing.Size(iITEM_WIDTH - 5, iITEM_HEIGHT);
					c.TabIndex = ++iTabIndex;
					((TextBox) c).WordWrap = false;
					((TextBox) c).ReadOnly = true;

					iTop += iOffset;
				}
			}
		}
		#endregion Init Methods
	}
}
