/*
 * Runs the administrator's main window. On load it reads a saved login and web service URL, signs
 * in through LoginForm, and builds a tree from a seven-table DataSet: accounts, each with canned
 * responses, operators and sites, and queues under the sites. It then fills a license summary from
 * the server. ID-keyed Hashtables hold the records behind both the tree and the detail list view;
 * LoadCurrent clears and refills them all, and SyncData repeats that fetch later. Selection,
 * context menus and label edits are handed to the object in each node's or item's Tag, through
 * IAccountsTreeView and ICurrentListView.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// Main window of the tool; the constructor stores the instance in MainForm, and the record
	/// tables and key controls are internal so code outside the class can read them.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{

		#region Member Variables

	
		internal delegate void SyncDataDelegate();

		/// <summary>
		/// Short aliases for the two DialogResult values OK and Yes, for comparing dialog results.
		/// </summary>
		internal class Rslt
		{
			internal const DialogResult OK = DialogResult.OK, YES = DialogResult.Yes;
		}


		/// <summary>
		/// Accounts keyed by integer AccountID; every later loader looks accounts up here, so
		/// LoadAccountsIntoTV must run first.
		/// </summary>
		internal Hashtable m_htAccounts			= new Hashtable();
		/// <summary>
		/// Sites keyed by SiteID; LoadQueuesIntoTV and LoadOperatorsIntoTV look sites up here, so
		/// sites must load before them.
		/// </summary>
		internal Hashtable m_htSites			= new Hashtable();
		/// <summary>
		/// Account admins and ordinary operators keyed by OperatorID in one table; an operator
		/// already present is reused instead of being added again.
		/// </summary>
		internal Hashtable m_htOperators		= new Hashtable();
		/// <summary>
		/// Queues keyed by QueueID; the site view filters them by site on each display.
		/// </summary>
		internal Hashtable m_htQueues			= new Hashtable();
		/// <summary>
		/// Canned responses keyed by their own response ID, not by account; the account ID is kept
		/// only inside each response.
		/// </summary>
		internal Hashtable m_htResponses		= new Hashtable();
		/// <summary>
		/// Refilled from the sys admin table on each load and exposed through SysAdmins.
		/// </summary>
		internal SystemAdministratorsCollection m_cSysAdmins	= new SystemAdministratorsCollection();

		private const int LV_SYS_ADMIN_NAME	= 0;
		private const int LV_SYS_ADMIN_PWD		= 1;

		/// <summary>
		/// Login and password of the signed-in admin; SyncData sends both again to fetch a fresh
		/// dataset.
		/// </summary>
		public string		m_sSysAdminLogin	= "";
		public string		m_sSysAdminPwd		= "";
		/// <summary>
		/// Web service URL taken from the custom config, AppSettings or the login dialog, in that
		/// order of override.
		/// </summary>
		public string		m_sUrl				= "";

		/// <summary>
		/// Detail pane for the selected tree node; its columns and items are rebuilt for every
		/// view.
		/// </summary>
		internal System.Windows.Forms.ListView	m_lvCurrent;
		/// <summary>
		/// Tree with one root node, Accounts; each account node has three category children.
		/// </summary>
		internal System.Windows.Forms.TreeView	m_tvInfo;
		private System.Windows.Forms.ImageList m_imgIcons;
		private System.Windows.Forms.GroupBox m_grpCurrent;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemSystem;
		private System.Windows.Forms.MenuItem menuItemManageSysAdmins;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// LoadCurrent adds exactly one root node after clearing, so the Accounts root is always at
		/// index 0.
		/// </summary>
		private const int ACCOUNT_NODE_INDEX	= 0;
		private const int IMG_BLANK			= 0;
		private const int IMG_SYS_ADMIN		= 1;
		private const int IMG_ACCOUNT			= 2;
		private const int IMG_ACCOUNT_ADMIN	= 3;
		private const int IMG_SITE				= 4;
		private const int IMG_SITE_ADMIN		= 5;
		private const int IMG_OPERATOR			= 6;
		private const int IMG_QUEUE			= 7;
		/// <summary>
		/// Last constructed frmMain, set in the constructor.
		/// </summary>
		internal static frmMain MainForm;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelLicenseStatus;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelLicenseExpirationDate;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label labelNumOperatorsLicensed;
		private System.Windows.Forms.Label labelNumSitesLicensed;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemInstallLicense;
		private System.Windows.Forms.MenuItem menuItemRequestLicense;
		/// <summary>
		/// Not attached to the tree; m_tvInfo_MouseUp shows it by hand, and its items are rebuilt
		/// on every Popup.
		/// </summary>
		internal System.Windows.Forms.ContextMenu m_TreeViewContextMenu;

		#endregion Member Variables

		#region Constructor(s)
		/// <summary>
		/// Builds the controls, sets up remoting to the service, and wires both context menus; no
		/// data is loaded until frmMain_Load.
		/// </summary>
		public frmMain()
		{

			#region Required For Designer

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			#endregion Required For Designer


			//need to register the remoting channel and service in order to use on client side.
			System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Tcp.TcpChannel());
			// After this call, every 'new WebSvcMgr()' creates a client-activated object on the
			// service at this TCP address rather than a local instance, so it must run before the
			// first such call in frmMain_Load.
			System.Runtime.Remoting.RemotingConfiguration.RegisterActivatedClientType(typeof(WebSvcMgr), "tcp://localhost:26");


			// Stored so other classes can reach this form's tables and helpers.
			MainForm = this;

			m_TreeViewContextMenu = new ContextMenu();
			m_TreeViewContextMenu.Popup += new EventHandler(TreeViewContextMenu_Popup);

			// Attached to the list view so it opens on right-click by itself; the Popup handler
			// repopulates it each time.
			m_lvCurrent.ContextMenu = new ContextMenu();
			m_lvCurrent.ContextMenu.Popup += new EventHandler(ListViewCurrentContextMenu_Popup);
		}

		#endregion Constructor(s)

		#region Public Methods

		/// <summary>
		/// Fetches the whole dataset again by signing in with the stored login and password,
		/// rebuilds the tree and list, reselects the root and refreshes the license summary. Only
		/// socket, remoting and SQL errors are caught and shown; any other exception reaches the
		/// caller.
		/// </summary>
		public void SyncData()
		{
			try
			{
				// A new remote object is created for each sync.
				WebSvcMgr		svcMgr	= new WebSvcMgr();
				LoadCurrent(svcMgr.AuthenticateSysAdmin(m_sSysAdminLogin, m_sSysAdminPwd));
				// Setting SelectedNode raises AfterSelect, so the root's Tag handler fills the
				// list view that LoadCurrent left empty.
				m_tvInfo.SelectedNode		= m_tvInfo.Nodes[ACCOUNT_NODE_INDEX];
				// Inside the try, so a failed license fetch here is reported like a failed sync;
				// this can also show license warning boxes on every sync.
				UpdateLicenseSummary();
			}
			catch(System.Net.Sockets.SocketException)
			{
				MessageBox.Show("Failed to connect to VelroRen Server during sync, likely cause is Windows service not started.", "Failed to connect for sync", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(System.Runtime.Remoting.RemotingException)
			{
				MessageBox.Show("Failed to connect to VelroRen Server during sync, likely cause is Windows service not started.", "Failed to connect for sync", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(System.Data.SqlClient.SqlException se)
			{
				MessageBox.Show("An error occured while communicating with the SQL server during sync, the error was \r\n" + se.Message, "SQL server error on sync", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion Public Methods

		#region Protected Methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Protected Methods

		#region Designer Stuff
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.m_lvCurrent = new System.Windows.Forms.ListView();
			this.m_tvInfo = new System.Windows.Forms.TreeView();
			this.m_imgIcons = new System.Windows.Forms.ImageList(this.components);
			this.m_grpCurrent = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemSystem = new System.Windows.Forms.MenuItem();
			this.menuItemManageSysAdmins = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemRequestLicense = new System.Windows.Forms.MenuItem();
			this.menuItemInstallLicense = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.labelNumSitesLicensed = new System.Windows.Forms.Label();
			this.labelNumOperatorsLicensed = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.labelLicenseExpirationDate = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.labelLicenseStatus = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.m_grpCurrent.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_lvCurrent
			// 
			this.m_lvCurrent.AutoArrange = false;
			this.m_lvCurrent.FullRowSelect = true;
			this.m_lvCurrent.HideSelection = false;
			this.m_lvCurrent.LabelEdit = true;
			this.m_lvCurrent.Location = new System.Drawing.Point(16, 24);
			this.m_lvCurrent.Name = "m_lvCurrent";
			this.m_lvCurrent.Size = new System.Drawing.Size(360, 368);
			this.m_lvCurrent.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.m_lvCurrent.TabIndex = 0;
			this.m_lvCurrent.View = System.Windows.Forms.View.Details;
			this.m_lvCurrent.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.m_lvCurrent_AfterLabelEdit);
			this.m_lvCurrent.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.m_lvCurrent_BeforeLabelEdit);
			// 
			// m_tvInfo
			// 
			this.m_tvInfo.HideSelection = false;
			this.m_tvInfo.ImageIndex = -1;
			this.m_tvInfo.LabelEdit = true;
			this.m_tvInfo.Location = new System.Drawing.Point(16, 24);
			this.m_tvInfo.Name = "m_tvInfo";
			this.m_tvInfo.SelectedImageIndex = -1;
			this.m_tvInfo.Size = new System.Drawing.Size(256, 368);
			this.m_tvInfo.Sorted = true;
			this.m_tvInfo.TabIndex = 0;
			this.m_tvInfo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_tvInfo_MouseUp);
			this.m_tvInfo.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_tvInfo_AfterSelect);
			this.m_tvInfo.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.m_tvInfo_AfterLabelEdit);
			this.m_tvInfo.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.m_tvInfo_BeforeLabelEdit);
			// 
			// m_imgIcons
			// 
			this.m_imgIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.m_imgIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.m_imgIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imgIcons.ImageStream")));
			this.m_imgIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// m_grpCurrent
			// 
			this.m_grpCurrent.Controls.Add(this.m_lvCurrent);
			this.m_grpCurrent.Location = new System.Drawing.Point(304, 64);
			this.m_grpCurrent.Name = "m_grpCurrent";
			this.m_grpCurrent.Size = new System.Drawing.Size(392, 400);
			this.m_grpCurrent.TabIndex = 48;
			this.m_grpCurrent.TabStop = false;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.m_tvInfo);
			this.groupBox3.Location = new System.Drawing.Point(8, 64);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(288, 400);
			this.groupBox3.TabIndex = 49;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "System Items";
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemSystem,
																					  this.menuItem1});
			// 
			// menuItemSystem
			// 
			this.menuItemSystem.Index = 0;
			this.menuItemSystem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuItemManageSysAdmins});
			this.menuItemSystem.Text = "System";
			// 
			// menuItemManageSysAdmins
			// 
			this.menuItemManageSysAdmins.Index = 0;
			this.menuItemManageSysAdmins.Text = "Manage System Admins";
			this.menuItemManageSysAdmins.Click += new System.EventHandler(this.menuItemManageSysAdmins_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemRequestLicense,
																					  this.menuItemInstallLicense});
			this.menuItem1.Text = "Registration";
			// 
			// menuItemRequestLicense
			// 
			this.menuItemRequestLicense.Index = 0;
			this.menuItemRequestLicense.Text = "Request License Key File";
			this.menuItemRequestLicense.Click += new System.EventHandler(this.menuItemRequestLicense_Click);
			// 
			// menuItemInstallLicense
			// 
			this.menuItemInstallLicense.Index = 1;
			this.menuItemInstallLicense.Text = "Install License Key File";
			this.menuItemInstallLicense.Click += new System.EventHandler(this.menuItemInstallLicense_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 489);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.statusBarPanel1});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(706, 22);
			this.statusBar.SizingGrip = false;
			this.statusBar.TabIndex = 51;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.MinWidth = 150;
			this.statusBarPanel1.Width = 705;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.labelNumSitesLicensed);
			this.groupBox1.Controls.Add(this.labelNumOperatorsLicensed);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.labelLicenseExpirationDate);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.labelLicenseStatus);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(688, 64);
			this.groupBox1.TabIndex = 52;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "System License Sumary";
			// 
			// labelNumSitesLicensed
			// 
			this.labelNumSitesLicensed.Location = new System.Drawing.Point(552, 40);
			this.labelNumSitesLicensed.Name = "labelNumSitesLicensed";
			this.labelNumSitesLicensed.Size = new System.Drawing.Size(126, 16);
			this.labelNumSitesLicensed.TabIndex = 7;
			// 
			// labelNumOperatorsLicensed
			// 
			this.labelNumOperatorsLicensed.Location = new System.Drawing.Point(552, 16);
			this.labelNumOperatorsLicensed.Name = "labelNumOperatorsLicensed";
			this.labelNumOperatorsLicensed.Size = new System.Drawing.Size(126, 16);
			this.labelNumOperatorsLicensed.TabIndex = 6;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(384, 40);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(168, 16);
			this.label6.TabIndex = 5;
			this.label6.Text = "Number of Sites Licensed:";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(384, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(168, 16);
			this.label5.TabIndex = 4;
			this.label5.Text = "Number of Operators Licensed:";
			// 
			// labelLicenseExpirationDate
			// 
			this.labelLicenseExpirationDate.Location = new System.Drawing.Point(104, 40);
			this.labelLicenseExpirationDate.Name = "labelLicenseExpirationDate";
			this.labelLicenseExpirationDate.Size = new System.Drawing.Size(272, 16);
			this.labelLicenseExpirationDate.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Expiration Date:";
			// 
			// labelLicenseStatus
			// 
			this.labelLicenseStatus.Location = new System.Drawing.Point(104, 16);
			this.labelLicenseStatus.Name = "labelLicenseStatus";
			this.labelLicenseStatus.Size = new System.Drawing.Size(272, 16);
			this.labelLicenseStatus.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "License Status:";
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(706, 511);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.m_grpCurrent);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(712, 536);
			this.Menu = this.mainMenu;
			this.MinimumSize = new System.Drawing.Size(712, 536);
			this.Name = "frmMain";
			this.Text = "VelroRen System Administrator";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.m_grpCurrent.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Designer Stuff

		#region Static Mehtods
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Starts the message loop; sign-in happens in frmMain_Load, not here.
			Application.Run(new frmMain());
		}
		#endregion Static Methods

		#region Windows Event Handlers

		/// <summary>
		/// Restores the saved login and URL, runs the login dialog, and saves the values the user
		/// confirmed. It then loads the dataset the dialog returned and shows the license summary.
		/// Cancelling the dialog closes the window.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// The window keeps its fixed size, as scaled to the font when loading (Mono scales the
			// size but not the limits).
			MinimumSize = MaximumSize = Size;

			// Login and URL are kept in a separate custom config file; the password is never
			// written there.
			string customConfigFile					= "SystemAdmin.Custom.config";
			string strValue							= ConfigFile.ReadFromConfig(customConfigFile, "SystemAdminLogin");
			if(strValue != null)
			{
				// Goes through the property rather than the field so the status bar also shows the
				// remembered login.
				this.CurrentSystemAdminLogin			= strValue;
			}

			strValue	= ConfigFile.ReadFromConfig(customConfigFile, "URL");
			// No saved URL, so the default comes from the WebServiceURL app setting.
			if(strValue == null)
			{
				m_sUrl = System.Configuration.ConfigurationSettings.AppSettings["WebServiceURL"];
			}
			else
			{
				m_sUrl = strValue;
			}

			// The password passed in is still the empty initial value, because nothing sets it
			// before this point.
			LoginForm lf			= new LoginForm(m_sSysAdminLogin, m_sSysAdminPwd, m_sUrl);
			DialogResult result		= lf.ShowDialog();
			// Cancel closes the form and returns before the license lookup.
			if(DialogResult.OK != result)
			{
				this.Close();
				return;
			}
			else
			{
				this.CurrentSystemAdminLogin		= lf.OperatorLogin;
				this.CurrentSystemAdminPassword		= lf.OperatorPassword;
				this.m_sUrl							= lf.WebServiceURL;		
				// Only after a successful login are the login and URL saved, so a failed attempt
				// keeps the previous values.
				ConfigFile.WriteToConfig(customConfigFile, "SystemAdminLogin", this.m_sSysAdminLogin); 
				ConfigFile.WriteToConfig(customConfigFile, "URL", this.m_sUrl);

				// The login dialog already holds the DataSet from its own authentication, so no
				// second fetch is made here.
				LoadCurrent(lf.DataSetInit);
				m_tvInfo.SelectedNode		= m_tvInfo.Nodes[ACCOUNT_NODE_INDEX];

			}
			// Outside any try block, so a connection failure while reading the license is not
			// caught in this method.
			UpdateLicenseSummary();
		}

		/// <summary>
		/// Reads the license from the service and fills the four summary labels according to its
		/// mode. Modes with an end date show it with a day count, and a warning box appears when
		/// the license has timed out or a grace period is running. Mode Error shows "Corrupt"; any
		/// mode not listed leaves the labels as they were.
		/// </summary>
		private void UpdateLicenseSummary()
		{
			WebSvcMgr svcMgr		= new WebSvcMgr();
			VelroRenLicense license	= svcMgr.GetLicenseObject();
			// The end date comes from DemoExpirationDate for DemoNormal, from
			// GetLicenseExpiration() for the other demo modes, and from Timeout for the
			// grace-period modes; Registered, SuperUser and DemoUpgrade never expire.
			switch(license.Mode)
			{
				case VelroRenLicenseMode.DemoNormal:
				{
					if(!(license.TimedOut))
					{
						// Both dates go through SmartFormatDate.RoundToDay before subtracting, and
						// TimeSpan.Days gives whole days; for example, rounded dates seven days
						// apart show "(7 days left)".
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.DemoExpirationDate) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} ({1} days left)", license.DemoExpirationDate, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
					}
					else
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.DemoExpirationDate) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						// Same subtraction as the live branch, but the text reports the date as
						// expired.
						labelLicenseExpirationDate.Text		= String.Format("{0} Expired! ({1} days ago)", license.DemoExpirationDate, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						// Shown on every call while the license stays timed out, including each
						// SyncData.
						MessageBox.Show("This copy of VelroRen has expired, please contact FenvaLio Software, Inc. to obtain a registered copy.", "Expired copy.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					break;
				}
				// A registered license has no end date, so only the limits vary.
				case VelroRenLicenseMode.Registered:
				{
					labelLicenseStatus.Text				= license.GetValidatedModeString();
					labelLicenseExpirationDate.Text		= "Never";
					labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
					labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
					break;
				}
				// Demo registered licenses take their end date from GetLicenseExpiration() rather
				// than from DemoExpirationDate.
				case VelroRenLicenseMode.DemoRegistered:
				{
					if(!(license.TimedOut))
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.GetLicenseExpiration()) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} ({1} days left)", license.GetLicenseExpiration(), remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
					}
					else
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.GetLicenseExpiration()) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} Expired! ({1} days ago)", license.GetLicenseExpiration(), remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show("This copy of VelroRen has expired, please contact FenvaLio Software, Inc. to obtain a registered copy.", "Expired copy.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					break;
				}
				// Grace-period modes count down to Timeout, and they warn even before timing out.
				case VelroRenLicenseMode.RegisteredGracePeriod:
				{
					if(!(license.TimedOut))
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.Timeout) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} ({1} days left)", license.Timeout, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						// The warning reuses the day count shown in the label, so both always
						// agree.
						MessageBox.Show(String.Format("Your system is no longer operating on a valid license, the most likely cause of this would be a hardware change occurring recently on the system. VelroRen will continue to run for {0} more days before disabling the software.", remaining.Days), "Invalid License", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.Timeout) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} Expired! ({1} days ago)", license.Timeout, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show("This copy of VelroRen has expired, please contact FenvaLio Software, Inc. to obtain a registered copy.", "Expired copy.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					break;
				}
				// Super user licenses show "Never" like registered ones.
				case VelroRenLicenseMode.SuperUser:
				{
					labelLicenseStatus.Text				= license.GetValidatedModeString();
					labelLicenseExpirationDate.Text		= "Never";
					labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
					labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
					break;
				}
				// Same handling as DemoRegistered, with the end date from GetLicenseExpiration().
				case VelroRenLicenseMode.DemoSuperUser:
				{
					if(!(license.TimedOut))
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.GetLicenseExpiration()) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} ({1} days left)", license.GetLicenseExpiration(), remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
					}
					else
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.GetLicenseExpiration()) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} Expired! ({1} days ago)", license.GetLicenseExpiration(), remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show("This copy of VelroRen has expired, please contact FenvaLio Software, Inc. to obtain a registered copy.", "Expired copy.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					break;
				}
				// Same handling as RegisteredGracePeriod: counts down to Timeout and warns in both
				// branches.
				case VelroRenLicenseMode.SuperUserGracePeriod:
				{
					if(!(license.TimedOut))
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.Timeout) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} ({1} days left)", license.Timeout, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show(String.Format("Your system is no longer operating on a valid license, the most likely cause of this would be a hardware change occurring recently on the system. VelroRen will continue to run for {0} more days before disabling the software.", remaining.Days), "Invalid License", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.Timeout) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} Expired! ({1} days ago)", license.Timeout, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show("This copy of VelroRen has expired, please contact FenvaLio Software, Inc. to obtain a registered copy.", "Expired copy.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					break;
				}
				// DemoUpgrade has no end date shown.
				case VelroRenLicenseMode.DemoUpgrade:
				{
					labelLicenseStatus.Text				= license.GetValidatedModeString();
					labelLicenseExpirationDate.Text		= "Never";
					labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
					labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
					break;
				}
				// Unlike the other grace-period modes, this one reads GetLicenseExpiration() and
				// shows no warning before timing out.
				case VelroRenLicenseMode.DemoUpgradeGracePeriod:
				{
					if(!(license.TimedOut))
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.GetLicenseExpiration()) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} ({1} days left)", license.GetLicenseExpiration(), remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
					}
					else
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.GetLicenseExpiration()) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} Expired! ({1} days ago)", license.GetLicenseExpiration(), remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show("This copy of VelroRen has expired, please contact FenvaLio Software, Inc. to obtain a registered copy.", "Expired copy.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					break;
				}
				// Same handling as RegisteredGracePeriod, counting down to Timeout.
				case VelroRenLicenseMode.RegisteredUpgradeGracePeriod:
				{
					if(!(license.TimedOut))
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.Timeout) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} ({1} days left)", license.Timeout, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show(String.Format("Your system is no longer operating on a valid license, the most likely cause of this would be a hardware change occurring recently on the system. VelroRen will continue to run for {0} more days before disabling the software.", remaining.Days), "Invalid License", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						TimeSpan remaining	= SmartFormatDate.RoundToDay(license.Timeout) - SmartFormatDate.RoundToDay(DateTime.UtcNow);
						labelLicenseStatus.Text				= license.GetValidatedModeString();
						labelLicenseExpirationDate.Text		= String.Format("{0} Expired! ({1} days ago)", license.Timeout, remaining.Days);
						labelNumOperatorsLicensed.Text		= (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString();
						labelNumSitesLicensed.Text			= (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString();
						MessageBox.Show("This copy of VelroRen has expired, please contact FenvaLio Software, Inc. to obtain a registered copy.", "Expired copy.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					break;
				}
				// An unreadable license fills every label with "Corrupt" and shows no box.
				case VelroRenLicenseMode.Error:
				{
					labelLicenseStatus.Text				= "Corrupt";
					labelLicenseExpirationDate.Text		= "Corrupt";
					labelNumOperatorsLicensed.Text		= "Corrupt";
					labelNumSitesLicensed.Text			= "Corrupt";
					break;
				}
			}

		}
		#endregion Windows Event Handlers



		#region Tree View Related Stuff


        #region Insert Node Methods
		private TreeNode InsertAccountNode(Account acct)
		{
            return InsertNode(acct);
			
		}

		private TreeNode InsertSiteNode(WebSite site)
		{
            return InsertNode(site);
			
		}

		private TreeNode InsertOperatorNode(Operator op)
		{
            return InsertNode(op);
		}

        private TreeNode InsertNode(Object o)
        {
            TreeNode tn = null;
            if (o.GetType() != typeof(Account) && o.GetType() != typeof(WebSite) && o.GetType() != typeof(Operator))
                Trace.WriteLine("ERROR: Tried to insert node of type: " + o.GetType().ToString());
            else
            {
            
                lock(this.m_tvInfo)
                {

			    }//end of lock
            }//end of else statement

			return tn;
        }
		#endregion //Insert Node Methods

		#region Load Current
		/// <summary>
		/// Rebuilds all state from the dataset: it clears the tables, list view and tree, adds the
		/// Accounts root, then runs the per-table loaders in a fixed order. Any exception stops
		/// loading where it happened and is only traced, so the tree may be left partly filled.
		/// </summary>
		private void LoadCurrent(DataSet ds)
		{
			// The previous cursor is restored at the end; the catch block means this is reached
			// even when loading fails.
			Cursor currentCursor	= this.Cursor;
			this.Cursor				= Cursors.WaitCursor;

			TreeNode acctNode;

			// Monitor locks are re-entrant, so the loaders below can lock this again on the same
			// thread.
			lock(this)
			{
				try
				{
					// Every table is emptied here except the sys admin collection, which its own
					// loader clears.
					m_htAccounts.Clear();
					m_htSites.Clear();
					m_htOperators.Clear();
					m_htQueues.Clear();
					m_htResponses.Clear();
					m_lvCurrent.Items.Clear();
					m_lvCurrent.Columns.Clear();
					m_tvInfo.Nodes.Clear();

					// The root's Tag decides what selecting it shows and which menu items it
					// offers.
					acctNode				= new TreeNode("Accounts");
					acctNode.Tag			= new TopLevelNode();
					this.m_tvInfo.Nodes.Add(acctNode);

					// Tables are read by position, so the dataset must list accounts, sites,
					// queues, sys admins, account admins, operators and responses in exactly this
					// order.
					DataTable dtAccounts				= ds.Tables[0];
					DataTable dtSites				= ds.Tables[1];
					DataTable dtQueues				= ds.Tables[2];
					DataTable dtSysAdmins			= ds.Tables[3];
					DataTable dtAcctAdmins				= ds.Tables[4];
					DataTable dtOperators				= ds.Tables[5];
					DataTable dtResponses				= ds.Tables[6];


					// Order matters: sites need accounts, queues need sites, and account admins
					// load before operators so a shared OperatorID reuses the admin object.
					LoadAccountsIntoTV(dtAccounts);
					LoadCannedResponsesIntoCollection(dtResponses);
					LoadSitesIntoTV(dtSites);
					LoadQueuesIntoTV(dtQueues);
					LoadSysAdminsIntoCollection(dtSysAdmins);
					LoadAcctAdminsIntoTV(dtAcctAdmins);
					LoadOperatorsIntoTV(dtOperators);

					//Open up all the nodes
					foreach(TreeNode tn in this.m_tvInfo.Nodes)
					{
						// Expands the root and each account node one level, so each account's
						// three category nodes show while they stay collapsed.
						tn.Expand();
						foreach(TreeNode kid in tn.Nodes)
							kid.Expand();
					} //end of foreach loop
				}
				catch(Exception e)
				{
					// Errors only go to the trace output; the user sees no message.
					Trace.WriteLine(e.ToString());

				}
			} //end of lock
			this.Cursor = currentCursor;
		}//end of LoadCurrent

		/// <summary>
		/// Adds one tree node per account row, each with its Canned Responses, Operators and Sites
		/// children, and records the Account by ID. Rows with a null ID or name are skipped.
		/// </summary>
		private void LoadAccountsIntoTV(DataTable dtAccounts)
		{
			lock(this)
			{
				// Column ordinals are looked up once, so renaming a column fails before any row is
				// read.
				int iAcctID		= dtAccounts.Columns["AccountID"].Ordinal;
				int iAcctName	= dtAccounts.Columns["AccountName"].Ordinal;

				foreach(DataRow dr in dtAccounts.Rows)
				{
					object oAcctID		= dr[iAcctID];
					object oAcctName	= dr[iAcctName];
					if(DBNull.Value == oAcctID || DBNull.Value == oAcctName)
						Trace.WriteLine("Invalid database entry for account");
					else
					{
						TreeNode tn		= new TreeNode();
						// The Account receives its own tree node; later loaders find account nodes
						// by reading their Tag as an Account.
						Account acct	= new Account((int)oAcctID, (string)oAcctName, tn);
						int iID			= (int)oAcctID;
						
						//Sites under each account
						TreeNode acctResponsesNode		= new TreeNode("Canned Responses");
						acctResponsesNode.Tag	= new AccountCannedResponsesParentNode();

						TreeNode sitesNode	= new TreeNode("Sites");
						sitesNode.Tag		= new SiteParentNode(iID);

						//Operators under each account
						TreeNode ops			= new TreeNode("Operators");
						ops.Tag					= new OperatorParentNode(iID);

						// Child order must match the TreeViewNodes indexes the site and operator
						// loaders use.
						tn.Nodes.Add(acctResponsesNode);
						tn.Nodes.Add(ops);
						tn.Nodes.Add(sitesNode);

						// A repeated AccountID makes Hashtable.Add throw, which ends the whole
						// load in LoadCurrent's catch.
						m_htAccounts.Add(iID, acct);
						m_tvInfo.Nodes[ACCOUNT_NODE_INDEX].Nodes.Add(tn);
						
					}
				}//end of dt loop
			}//end of lock
		}//end of LoadAccountsIntoTV


		/// <summary>
		/// Fills only m_htResponses; no tree nodes are made here. Rows with any null field are
		/// skipped, and a repeated response ID throws and ends the load.
		/// </summary>
		private void LoadCannedResponsesIntoCollection(DataTable dtAccountCannedResponses)
		{

			int iID			= dtAccountCannedResponses.Columns["ID"].Ordinal;
			int iAcctID		= dtAccountCannedResponses.Columns["AccountID"].Ordinal;
			int iName		= dtAccountCannedResponses.Columns["ResponseName"].Ordinal;
			int iText		= dtAccountCannedResponses.Columns["ResponseText"].Ordinal;
			
			foreach(DataRow dr in dtAccountCannedResponses.Rows)
			{
				object oID		= dr[iID];
				object oAcctID	= dr[iAcctID];
				object oName	= dr[iName];
				object oText	= dr[iText];
				
				if(DBNull.Value == oID || DBNull.Value == oAcctID || DBNull.Value == oName || DBNull.Value == oText)
					Trace.WriteLine("Invalid database entry for account canned response.");
				else
				{
					AccountCannedResponse response = new AccountCannedResponse((int)oAcctID, (int)oID, (string)oName, (string)oText);
					m_htResponses.Add(response.ID, response);
				}

			}
		}

		/// <summary>
		/// Creates a WebSite for each valid row, records it by SiteID, and hangs a node for it
		/// under its account's Sites child.
		/// </summary>
		private void LoadSitesIntoTV(DataTable dtSites)
		{
			lock(this)
			{
				int iAcctID		= dtSites.Columns["AccountID"].Ordinal;
				int iSiteID		= dtSites.Columns["SiteID"].Ordinal;
				int iSiteName	= dtSites.Columns["SiteName"].Ordinal;
				int iSMTP		= dtSites.Columns["SMTP"].Ordinal;
				foreach(DataRow dr in dtSites.Rows)
				{
					object oAcctID		= dr[iAcctID];
					object oSiteID		= dr[iSiteID];
					object oSiteName	= dr[iSiteName];
					object oSMTP		= dr[iSMTP];
					if(DBNull.Value == oAcctID || DBNull.Value == oSiteID || DBNull.Value == oSiteName || DBNull.Value == oSMTP)
						Trace.WriteLine("Invalid database entry for site");
					else
					{
						// Hashtable returns null for a missing key, so a site whose account row
						// was skipped gets no valid owner.
						Account acct		= (Account)m_htAccounts[(int)oAcctID];
						WebSite site		= new WebSite(acct, (int)oSiteID, (string)oSiteName, (string)oSMTP);
						m_htSites.Add(site.ID, site);

						// Walks every account node and compares the Account in its Tag; a matching
						// node gets the site node.
						foreach(TreeNode tn in this.m_tvInfo.Nodes[ACCOUNT_NODE_INDEX].Nodes)
						{
							if(((Account)tn.Tag).ID == acct.ID)
							{
								TreeNode siteNode		= new TreeNode(site.Name);
								siteNode.Tag			= site;
								// Site nodes carry the WebSite in their Tag, which
								// LoadQueuesIntoTV reads to find them.
								tn.Nodes[(int)TreeViewNodes.SiteNodeIndex].Nodes.Add(siteNode);
							}
						}
					}
				}//end of foreach loop
			}//end of lock
		}//end of LoadSitesIntoTV

		/// <summary>
		/// Creates each Queue with its account and site, records it by QueueID, and adds a node
		/// under the matching site node of the matching account.
		/// </summary>
		private void LoadQueuesIntoTV(DataTable dtQueues)
		{
			lock(this)
			{
				int iAcctID		= dtQueues.Columns["AccountID"].Ordinal;
				int iSiteID		= dtQueues.Columns["SiteID"].Ordinal;
				int iQueueID	= dtQueues.Columns["QueueID"].Ordinal;
				int iQueueName	= dtQueues.Columns["QueueName"].Ordinal;
				int iEmail		= dtQueues.Columns["Email"].Ordinal;
				foreach(DataRow dr in dtQueues.Rows)
				{
					object oAcctID		= dr[iAcctID];
					object oSiteID		= dr[iSiteID];
					object oQueueID		= dr[iQueueID];
					object oQueueName	= dr[iQueueName];
					object oEmail		= dr[iEmail];
					
					if(DBNull.Value == oAcctID || DBNull.Value == oSiteID || DBNull.Value == oQueueID || DBNull.Value == oQueueName || DBNull.Value == oEmail)
						Trace.WriteLine("Invalid database entry for queue");
					else
					{
						// Both lookups depend on accounts and sites having loaded first.
						Account acct		= (Account)m_htAccounts[(int)oAcctID];
						WebSite site		= (WebSite)m_htSites[(int)oSiteID];
						Queue q				= new Queue(acct, site, (int)oQueueID, (string)oQueueName, (string)oEmail);
						m_htQueues.Add(q.ID, q);
						
						foreach(TreeNode tn in this.m_tvInfo.Nodes[ACCOUNT_NODE_INDEX].Nodes)
						{
							if(((Account)tn.Tag).ID == acct.ID)
							{
								// Searches only that account's Sites child, matching on the
								// WebSite in each site node's Tag.
								foreach(TreeNode siteNode in tn.Nodes[(int)TreeViewNodes.SiteNodeIndex].Nodes)
								{
									if(q.Site.ID == ((WebSite)siteNode.Tag).ID)
									{
										TreeNode qNode	= new TreeNode(q.Name);
										qNode.Tag		= q;
										siteNode.Nodes.Add(qNode);
									}
								}
							}
						}//end of foreach loop
					}
				}//end of enumeration
			}//end of lock
		}//end of LoadQueuesIntoTV

		/// <summary>
		/// Clears and refills the sys admin collection; rows with a null ID, name or password are
		/// skipped.
		/// </summary>
		private void LoadSysAdminsIntoCollection(DataTable dtSysAdmins)
		{
			m_cSysAdmins.Clear();
			int iSysAdminID			= dtSysAdmins.Columns["SysAdminID"].Ordinal;
			int iName				= dtSysAdmins.Columns["SysAdminUsername"].Ordinal;
			int iPwd				= dtSysAdmins.Columns["SysAdminPassword"].Ordinal;

			foreach(DataRow dr in dtSysAdmins.Rows)
			{
				object oSysAdminID	= dr[iSysAdminID];
				object oName		= dr[iName];
				object oPwd			= dr[iPwd];
				if(DBNull.Value == oSysAdminID || DBNull.Value == oName || DBNull.Value == oPwd)
					Trace.WriteLine("frmMain.LoadSysADminsIntoCollection() - Invalid database entry for sys admin");
				else
					m_cSysAdmins.Add(new SystemAdministrator((int)oSysAdminID, (string)oName, (string)oPwd));
			}

		}//end of LoadSysAdminsIntoCollection

		/// <summary>
		/// Creates an Operator for each account admin row and adds its node under the account's
		/// Operators child. Runs before LoadOperatorsIntoTV so those operators are already present
		/// when operator rows repeat their IDs.
		/// </summary>
		private void LoadAcctAdminsIntoTV(DataTable dtAcctAdmins)
		{
			lock(this)
			{
				int iAcctID		= dtAcctAdmins.Columns["AccountID"].Ordinal;
				int iOpID		= dtAcctAdmins.Columns["OperatorID"].Ordinal;
				int iLogin		= dtAcctAdmins.Columns["Operator"].Ordinal;
				int iPwd		= dtAcctAdmins.Columns["Password"].Ordinal;

				foreach(DataRow dr in dtAcctAdmins.Rows)
				{
					object oAcctID		= dr[iAcctID];
					object oOpID		= dr[iOpID];
					object oLogin		= dr[iLogin];
					object oPwd			= dr[iPwd];
					if(DBNull.Value == oAcctID || DBNull.Value == oOpID || DBNull.Value == oLogin || DBNull.Value == oPwd)
						Trace.WriteLine("Invalid database entry for acct admin");
					else
					{
						Account acct				= (Account)m_htAccounts[(int)oAcctID];
						TreeNode acctNode			= null;
						// Finds the account's node by ID; the break keeps the first match.
						foreach(TreeNode tn in m_tvInfo.Nodes[ACCOUNT_NODE_INDEX].Nodes)
						{
							if(((Account)tn.Tag).ID == acct.ID)
							{
								acctNode			= tn;
								break;
							}
						}
						if(null == acctNode)
							Trace.WriteLine("Error: Unable to find account which account admin " + (string)oLogin + " belongs to");
						else
						{
							// The last argument is true here, whereas LoadOperatorsIntoTV passes
							// false for operators it creates.
							Operator op					= new Operator(acct, (int)oOpID, (string)oLogin, (string)oPwd, true);
							m_htOperators.Add(op.ID, op);

							TreeNode opNode				= new TreeNode(op.Name);
							opNode.Tag					= op;
							acctNode.Nodes[(int)TreeViewNodes.OperatorNodeIndex].Nodes.Add(opNode);
						}
					}
				}//end of foreach loop
			}//end of lock
		}//end of LoadAcctAdminsIntoTV

		/// <summary>
		/// Operator rows can repeat per site and queue, so the first row for an OperatorID creates
		/// the Operator and its node, and later rows only add site links and queue IDs. For
		/// example, rows (op 5, site 2, queue 9) and (op 5, site 2, queue 10) give one operator
		/// with site 2 and queues 9 and 10.
		/// </summary>
		private void LoadOperatorsIntoTV(DataTable dtOperators)
		{
			lock(this)
			{
				int iAcctID				= dtOperators.Columns["AccountID"].Ordinal;
				int iSiteID				= dtOperators.Columns["SiteID"].Ordinal;
				int iOperatorID			= dtOperators.Columns["OperatorID"].Ordinal;
				int iName				= dtOperators.Columns["Operator"].Ordinal;
				int iPwd				= dtOperators.Columns["Password"].Ordinal;
				int iSiteAdmin			= dtOperators.Columns["SiteAdmin"].Ordinal;
				int iQueueID			= dtOperators.Columns["QueueID"].Ordinal;
				foreach(DataRow dr in dtOperators.Rows)
				{
					object oAcctID			= dr[iAcctID];
					object oSiteID			= dr[iSiteID];
					object oOperatorID		= dr[iOperatorID];
					object oName			= dr[iName];
					object oPwd				= dr[iPwd];
					object oSiteAdmin		= dr[iSiteAdmin];
					object oQueueID			= dr[iQueueID];

					// SiteID, SiteAdmin and QueueID may be null; only the account, ID, name and
					// password are required.
					if(DBNull.Value == oAcctID || DBNull.Value == oOperatorID || DBNull.Value == oName || DBNull.Value == oPwd)
						Trace.WriteLine("Invalid database entry for operator");
					else
					{
						int iAcctID1				= (int)oAcctID;
						int iOpID					= (int)oOperatorID;
						string sName				= (string)oName;
						string sPwd					= (string)oPwd;
						// A null SiteAdmin counts as false.
						bool bSiteAdmin				= ((DBNull.Value != oSiteAdmin) && (bool)oSiteAdmin == true);

						Account acct				= (Account)m_htAccounts[iAcctID1];

						TreeNode acctNode			= null;
						foreach(TreeNode tn in m_tvInfo.Nodes[ACCOUNT_NODE_INDEX].Nodes)
						{
							if(((Account)tn.Tag).ID == iAcctID1)
							{
								acctNode			= tn;
								break;
							}
						}
						if(null == acctNode)
							Trace.WriteLine("Error: Unable to find the tree node for accountID: " + iAcctID1);
						else
						{	
							// Hashtable returns null for a missing key, which is how a new
							// operator is told apart from one made by an earlier row or by
							// LoadAcctAdminsIntoTV.
							object oOp				= m_htOperators[iOpID];
							Operator op;
							if(null == oOp)
							{
								op								= new Operator(acct, iOpID, sName, sPwd, false);
								m_htOperators.Add(op.ID, op);

								TreeNode opNode					= new TreeNode(op.Name);
								opNode.Tag						= op;
								acctNode.Nodes[(int)TreeViewNodes.OperatorNodeIndex].Nodes.Add(opNode);
							}
							else
								op			= (Operator)oOp;
							if(DBNull.Value != oSiteID)
							{
								WebSite site				= (WebSite)m_htSites[(int)oSiteID];
								// A site already linked keeps the admin flag from the first row
								// that linked it.
								if(false == op.WebSites.ContainsKey(site))
									op.WebSites.Add(site, bSiteAdmin);
							}
							if(DBNull.Value != oQueueID)
							{
								op.QueueIDs.Add((int)oQueueID);
							}
						}
					}
				}//end of foreach loop
			}//end of lock
		}//end of LoadOperatorsIntoTV
		#endregion Load Current
		#region View Equal To Tree Node (List View)
		/// <summary>
		/// Lists the sites the operator can reach. An operator flagged AcctAdmin sees every site of
		/// its account marked "Account"; others see only their own site links, marked "Site" where
		/// they hold admin rights.
		/// </summary>
		private void InitOperatorsLV(Operator op)
		{
			lock(this)
			{
				m_grpCurrent.Text	= "Sites for operator " + op.Name + " (Password: " + op.Pwd + ")";
				m_lvCurrent.Columns.Clear();
				m_lvCurrent.Items.Clear();
				m_lvCurrent.Columns.Add("Site Name", 160, HorizontalAlignment.Left);
				m_lvCurrent.Columns.Add("Admin", 80, HorizontalAlignment.Left);

				if(op.AcctAdmin)
				{
					// Sites come from the whole site table filtered by account, not from
					// op.WebSites.
					foreach(WebSite site in m_htSites.Values)
					{
						if(site.Acct.ID == op.Acct.ID)
						{
							ListViewItem lvi	= new ListViewItem(site.Name);
							lvi.SubItems.Add("Account");
							m_lvCurrent.Items.Add(lvi);
						}
					}
				}
				else
				{
					// Each entry maps a WebSite to its site-admin flag, as filled by
					// LoadOperatorsIntoTV.
					foreach(DictionaryEntry de in op.WebSites)
					{
						string admin		= "";
						WebSite site		= (WebSite)de.Key;
						bool siteAdmin		= (bool)de.Value;
						ListViewItem lvi	= new ListViewItem(site.Name);
						if(op.AcctAdmin)
							admin			= "Account";
						else if(siteAdmin)
							admin			= "Site";
						lvi.SubItems.Add(admin);
						m_lvCurrent.Items.Add(lvi);
					}
				}
			}//end of lock
		}

		/// <summary>
		/// Sets the group title and empties the list view before a caller adds its own columns;
		/// internal so code outside this class can build views.
		/// </summary>
		internal void InitLVCurrent(string heading)
		{
			m_grpCurrent.Text		= heading;
			m_lvCurrent.Items.Clear();
			m_lvCurrent.Columns.Clear();
		}

		/// <summary>
		/// Lists every account. These items carry their Account in Tag, which is what the list
		/// view's context menu and label-edit handlers act on.
		/// </summary>
		private void InitTopLevelNodeLV()
		{
			InitLVCurrent("Accounts on system");
			m_lvCurrent.Columns.Add("Account Name", 250, HorizontalAlignment.Left);
			foreach(Account acct in m_htAccounts.Values)
			{
				ListViewItem lvi	= new ListViewItem(acct.Name);
				// Other views leave Tag null, so their items get no context menu entries and
				// cannot be renamed.
				lvi.Tag				= acct;
				m_lvCurrent.Items.Add(lvi);
			}
		}

		/// <summary>
		/// Lists the sites whose account matches, with each site's SMTP value.
		/// </summary>
		private void InitAccountLV(Account acct)
		{
			lock(this)
			{
				InitLVCurrent("Sites in account " + acct.Name);
				m_lvCurrent.Columns.Add("Site Name", 160, HorizontalAlignment.Left);
				m_lvCurrent.Columns.Add("SMTP", 200, HorizontalAlignment.Left);
				foreach(WebSite site in m_htSites.Values)
				{
					if(acct.ID == site.Acct.ID)
					{
						ListViewItem lvi	= new ListViewItem(site.Name);
						lvi.SubItems.Add(site.SMTP);
						m_lvCurrent.Items.Add(lvi);
					}
				}
			}
		}//end of InitAccountLV

		/// <summary>
		/// Lists the queues belonging to this site by scanning the whole queue table.
		/// </summary>
		private void InitSitesLV(WebSite site)
		{
			lock(this)
			{
				m_grpCurrent.Text		= "Queues in site " + site.Name;
				m_lvCurrent.Columns.Clear();
				m_lvCurrent.Items.Clear();
				m_lvCurrent.Columns.Add("Queue Name", 100, HorizontalAlignment.Left);
				m_lvCurrent.Columns.Add("Email", 160, HorizontalAlignment.Left);
				foreach(Queue queue in m_htQueues.Values)
				{
					if(queue.Site.ID == site.ID)
					{
						ListViewItem lvi	= new ListViewItem(queue.Name);
						lvi.SubItems.Add(queue.Email);
						m_lvCurrent.Items.Add(lvi);
					}
				}
			}
		}//end of InitSitesLV

		/// <summary>
		/// Lists operators who may work the queue. An account admin of the queue's account is
		/// marked "Account". Otherwise the operator needs a link to the queue's site and must
		/// either be site admin there ("Site") or have the queue in QueueIDs (no mark). For
		/// example, an operator linked to the site with admin false and QueueIDs [9] appears for
		/// queue 9 only.
		/// </summary>
		private void InitQueuesLV(Queue q)
		{
			lock(this)
			{
				m_grpCurrent.Text	= "Operators authorized on queue " + q.Name + " for site " + q.Site.Name;
				m_lvCurrent.Columns.Clear();
				m_lvCurrent.Items.Clear();
				m_lvCurrent.Columns.Add("Operator Name", 100, HorizontalAlignment.Left);
				m_lvCurrent.Columns.Add("Admin", 80, HorizontalAlignment.Left);

				foreach(Operator op in m_htOperators.Values)
				{
					bool authorized		= false;
					string admin		= "";
					bool siteAdmin		= false;
					if(op.AcctAdmin && op.Acct.ID == q.Acct.ID)
					{
						authorized		= true;
						admin			= "Account";
					}
					else
					{
						foreach(DictionaryEntry de in op.WebSites)
						{
							WebSite site		= (WebSite)de.Key;
							siteAdmin			= (bool)de.Value;
							if(site.ID == q.Site.ID)
							{
								if(siteAdmin || op.QueueIDs.Contains(q.ID))
								{
									authorized	= true;
									if(siteAdmin)
										admin	= "Site";
								}
								// Only the first link for the queue's site is checked; other sites
								// are ignored.
								break;
							}
						}
					}
					if(authorized)
					{
						ListViewItem lvi	= new ListViewItem(op.Name);
						lvi.SubItems.Add(admin);
						m_lvCurrent.Items.Add(lvi);
					}
				}
			}//end of lock
		}//end of InitQueuesLV


		#endregion View Equal To Tree Node (List View)
		/// <summary>
		/// Every node's Tag must implement IAccountsTreeView; the direct cast throws for any other
		/// node.
		/// </summary>
		private void m_tvInfo_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
				IAccountsTreeView treeViewNode		= (IAccountsTreeView)e.Node.Tag;
				treeViewNode.SelectChangedHandler(e);
		}

		/// <summary>
		/// Right-click selects the node under the mouse before showing the menu, so the Popup
		/// handler reads that node as SelectedNode; a click on empty space shows nothing.
		/// </summary>
		private void m_tvInfo_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(MouseButtons.Right == e.Button)
			{
				Point hitPoint				= new Point(e.X, e.Y);
				TreeNode hitNode			= m_tvInfo.GetNodeAt(hitPoint);
				if(null != hitNode)
				{
					m_tvInfo.SelectedNode	= hitNode;
					m_TreeViewContextMenu.Show(m_tvInfo, hitPoint);
				}
			}
		}

		/// <summary>
		/// Menu items are rebuilt each time by the selected node's Tag, so each node type offers
		/// its own commands.
		/// </summary>
		private void TreeViewContextMenu_Popup(object sender, EventArgs e)
		{
				m_TreeViewContextMenu.MenuItems.Clear();
				IAccountsTreeView treeViewNode		= (IAccountsTreeView)m_tvInfo.SelectedNode.Tag;
				treeViewNode.TreeViewContextPopupHandler(this);
		}

		/// <summary>
		/// Editing is cancelled unless the Tag implements IAccountsTreeView and allows label edits.
		/// </summary>
		private void m_tvInfo_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
				IAccountsTreeView treeViewNode		= e.Node.Tag as IAccountsTreeView;
				if(null == treeViewNode || false == treeViewNode.CanEditLabel)
					e.CancelEdit					= true;
		}

		/// <summary>
		/// Only reached when BeforeLabelEdit did not cancel, so the cast matches that check.
		/// </summary>
		private void m_tvInfo_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
				IAccountsTreeView treeViewNode		= (IAccountsTreeView)e.Node.Tag;
				treeViewNode.TreeViewEditCompleteHandler(e);
		}

		/// <summary>
		/// Clears the menu, then lets the first selected item's Tag add entries; items with no
		/// ICurrentListView tag leave the menu empty.
		/// </summary>
		private void ListViewCurrentContextMenu_Popup(object sender, EventArgs e)
		{
				m_lvCurrent.ContextMenu.MenuItems.Clear();
				if(0 < m_lvCurrent.SelectedItems.Count)
				{
					ICurrentListView listViewItem		= m_lvCurrent.SelectedItems[0].Tag as ICurrentListView;
					if(null != listViewItem)
						listViewItem.ListViewContextPopupHandler(this);
				}
		}
		/// <summary>
		/// Same rule as the tree: edits are allowed only for items whose Tag implements
		/// ICurrentListView and permits it.
		/// </summary>
		private void m_lvCurrent_BeforeLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
				ICurrentListView listViewItem		= m_lvCurrent.Items[e.Item].Tag as ICurrentListView;
				if(null == listViewItem || false == listViewItem.CanEditLabel)
					e.CancelEdit		= true;
		}

		/// <summary>
		/// Runs only for edits that BeforeLabelEdit let through.
		/// </summary>
		private void m_lvCurrent_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
				ICurrentListView listViewItem		= (ICurrentListView)m_lvCurrent.Items[e.Item].Tag;
				listViewItem.ListViewAfterEditHandler(e);
		}
		#endregion Tree View Related Stuff

		#region Sys Admins
		/// <summary>
		/// Opens the sys admin manager as a modal dialog owned by this form.
		/// </summary>
		private void menuItemManageSysAdmins_Click(object sender, System.EventArgs e)
		{
			ManageSystemAdministrators mgrSysAdmins	= new ManageSystemAdministrators();
			mgrSysAdmins.ShowDialog(this);
		}

		public SystemAdministratorsCollection SysAdmins
		{
			get
			{
				return m_cSysAdmins;
			}
		}
		#endregion Sys Admins

		#region Miscellaneous
		#region Current System Administrator
		/// <summary>
		/// The setter also writes the login into the status bar, so assign through this property
		/// rather than the field.
		/// </summary>
		public string CurrentSystemAdminLogin
		{
			get
			{
				return m_sSysAdminLogin;
			}
			set
			{
				m_sSysAdminLogin			= value;
                statusBar.Panels[0].Text        = String.Format("Currently logged in System Administrator is: {0}", this.m_sSysAdminLogin);
                
			}
		}

		/// <summary>
		/// Write-only; the value is read back only from the field by SyncData.
		/// </summary>
		public string CurrentSystemAdminPassword
		{
			set
			{
				m_sSysAdminPwd			= value;
			}
		}
		#endregion Current System Administrator

		#region IsValidName
		/// <summary>
		/// Returns the first problem in this order: leading whitespace, trailing whitespace, then
		/// two whitespace characters in a row. A name of two spaces reports leading whitespace. The
		/// name must be non-empty, since its first and last characters are read directly.
		/// </summary>
		public static NameFormatType IsValidName(string name)
		{
			NameFormatType retVal		= NameFormatType.Valid;
			
			if(Char.IsWhiteSpace(name[0]))
				retVal					= NameFormatType.ContainsLeadingWhiteSpace;
			else if(Char.IsWhiteSpace(name[name.Length - 1]))
				retVal					= NameFormatType.ContainsTrailingWhiteSpace;
			else if(DoesContainDoubleWhiteSpace(name))
				retVal					= NameFormatType.ContainsConsecutiveWhiteSpace;

			return retVal;

		}//end of IsValidName()

		/// <summary>
		/// Returns true on the first pair of adjacent whitespace characters of any kind; for
		/// example "a \tb" is true because a tab follows the space.
		/// </summary>
		private static bool DoesContainDoubleWhiteSpace(string value)
		{
			bool retVal		= false;
			bool lastCharWasWhiteSpace	= false;

			foreach(char c in value)
			{
				if(Char.IsWhiteSpace(c))
				{
					if(lastCharWasWhiteSpace)
					{
						retVal		= true;
						break;
					}
				}
				// Updated after the check so each character is compared with the one before it.
				lastCharWasWhiteSpace	= Char.IsWhiteSpace(c);
			}
			return retVal;
		}

		#endregion IsValidName
		#endregion Miscellaneous

		#region SiteLicensing

		
        /// <summary>
        /// Opens the request dialog modally; nothing here talks to the service.
        /// </summary>
        private void menuItemRequestLicense_Click(object sender, System.EventArgs e)
		{

			RequestLicense requestLicense	= new RequestLicense();
			requestLicense.ShowDialog();
		}

		/// <summary>
		/// Checks a chosen license file locally against the server's hardware types and shows it
		/// beside the current license for confirmation. Only then is it sent to the service and the
		/// data synced again. Known license errors become one message box; socket and remoting
		/// errors show their own box; other exceptions are not caught.
		/// </summary>
		private void menuItemInstallLicense_Click(object sender, System.EventArgs e)
		{
            
            // Set just before the upload; the success box needs it true and no error message.
            bool replaced                   = false;
			InstallLicense installLicense	= new InstallLicense();
			if(DialogResult.OK == installLicense.ShowDialog())
			{
				string message				= null;
				try
				{
					WebSvcMgr svcMgr				= new WebSvcMgr();
					VelroRenLicense license;
					int processorType;
					int hardDriveType;
					// The service returns its current license and two hardware type codes, which
					// the local check needs in order to validate the file the same way.
					svcMgr.GetCurrentLicense(out license, out processorType, out hardDriveType);
					VelroRenLicenseImplementation licenseImpl	= new VelroRenLicenseImplementation(processorType, hardDriveType);
					licenseImpl.LoadLicense(installLicense.Path);
					VelroRenLicense licenseInstalling			= licenseImpl.License;
                    // A failure found while loading is carried on the license object and rethrown
                    // here so the catch blocks below map it to a message.
                    if (null != licenseInstalling.LicenseException)
						throw licenseInstalling.LicenseException;
					// A file that would put the server into a grace period fails hardware
					// validation, so it is refused before anything is sent.
					if(licenseInstalling.FileUsesGracePeriod)
						throw new FailedHardwareValidationException("The hardware failed to validate against the new license.");


					StringBuilder message2				= new StringBuilder();
					message2.Append("Below are the details of your VelroRen Server's current licensing information as well as the details of the license you are about to install. Please review the information and press ok to continue.");
					message2.Append(Environment.NewLine);
					message2.Append(Environment.NewLine);
					message2.Append("Currently loaded license on server:");
					message2.Append(Environment.NewLine);
					message2.Append(String.Format("\tStatus: {0}", license.GetValidatedModeString()));
					message2.Append(Environment.NewLine);
					// Days left here is the raw difference, truncated by TimeSpan.Days: 2 days 20
					// hours shows 2. The summary labels instead round both dates to whole days
					// first.
					message2.Append(String.Format("\tExpires: {0}", (license.UsingTimeout)? String.Format("{0} (Day(s) left {1})", license.Timeout, (license.Timeout - DateTime.UtcNow).Days) : "Never"));
					message2.Append(Environment.NewLine);
					message2.Append(String.Format("\tNumber of operators licensed: {0}", (license.AllowUnlimitedOperators)? "Unlimited" : license.OperatorLimit.ToString()));
					message2.Append(Environment.NewLine);
					message2.Append(String.Format("\tNumber of sites licensed: {0}", (license.AllowUnlimitedSites)? "Unlimited" : license.SiteLimit.ToString()));
					message2.Append(Environment.NewLine);
					message2.Append(Environment.NewLine);
					message2.Append("License to be installed:");
					message2.Append(Environment.NewLine);
					message2.Append(String.Format("\tStatus: {0}", licenseInstalling.GetValidatedModeString()));
					message2.Append(Environment.NewLine);
					message2.Append(String.Format("\tExpires: {0}", (licenseInstalling.UsingTimeout)? String.Format("{0} (Day(s) left {1})", licenseInstalling.Timeout, (licenseInstalling.Timeout - DateTime.UtcNow).Days) : "Never"));
					message2.Append(Environment.NewLine);
					message2.Append(String.Format("\tNumber of operators licensed: {0}", (licenseInstalling.AllowUnlimitedOperators)? "Unlimited" : licenseInstalling.OperatorLimit.ToString()));
					message2.Append(Environment.NewLine);
					message2.Append(String.Format("\tNumber of sites licensed: {0}", (licenseInstalling.AllowUnlimitedSites)? "Unlimited" : licenseInstalling.SiteLimit.ToString()));
					// Cancel leaves replaced false and message null, so the method ends with no
					// further box.
					DialogResult result					= MessageBox.Show(message2.ToString(), "Are you sure?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
					if(DialogResult.OK == result)
					{
                        replaced                        = true;
						svcMgr.InstallLicense(licenseImpl.BinaryData);
						// SyncData handles its own connection errors, so a failed refresh does not
						// turn a completed install into an error here.
						SyncData();
					}

					
				}
				catch(System.Net.Sockets.SocketException)
				{
					// These branches show their box at once and leave message null, so no second
					// box appears.
					MessageBox.Show("Failed to connect to VelroRen Server, likely cause is Windows service not started.", "Failed to connect.", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				catch(System.Runtime.Remoting.RemotingException)
				{
					MessageBox.Show("Failed to connect to VelroRen Server, likely cause is Windows service not started.", "Failed to connect.", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				catch(DemoExpiredException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is expired.";
				}
				catch(GracePeriodExpiredException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is expired.";
				}
                catch (LicenseExpiredException)
                {
                    message     = "Failed to replace license on VelroRen Server, the new license is expired.";
                }
				catch(ModeErrorException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is corrupt.";
				}
				catch(ErrorLoadingLicenseFileException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is corrupt.";
				}
				catch(ErrorParsingLicenseFileException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is corrupt.";
				}
				catch(ErrorReLoadingLicenseFileException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is corrupt.";
				}
				catch(LicenseFileMD5ValidationException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is corrupt.";
				}
				catch(SiteLimitException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is corrupt.";
				}
				catch(OperatorLimitException)
				{
					message		= "Failed to replace license on VelroRen Server, the new license is corrupt.";
				}
                catch (InvalidLicenseVersionException)
                {
                    message         = "Failed to replace license on VelroRen Server, the new license file version is not compatible with your version of the server.";
                }
				catch(LicenseRequiresServerRestartException)
				{
					// Restart is required, yet the text tells the user the file was installed.
					message		= "Restart required for new license to be loaded into VelroRen Server.  License file installed successfully.";
				}
				catch(FailedHardwareValidationException fhe)
				{
					message		= fhe.Message;
				}

				// Null message plus replaced means the upload and sync went through; a message
				// from any caught license error wins over success.
				if(null == message)
				{
					if(replaced)
						MessageBox.Show("VelroRen server has successfully installed and loaded the new license.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);

				}
				else
					MessageBox.Show(message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);					
			}
		}
		#endregion SiteLicensing
	}//end of frmMain class
}//end of namespace
