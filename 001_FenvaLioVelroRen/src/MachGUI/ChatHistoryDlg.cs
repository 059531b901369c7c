/*
 * Implements a chat history search dialog: the user picks a date range, a chat name, a site, a
 * queue and an accepting operator, gets a list of chat summaries, and sees one chat's transcript
 * as HTML in an embedded browser. On load, the combos are filled from the site and operator lists
 * passed to the constructor, with "All" at index 0, so combo index n maps to list item n-1.
 * GetChatSummary sends the filters to the web service and fills the list. The accepted-only and
 * visitor-response options are applied to each returned row on the client. Selecting one row
 * fetches that chat by the ID stored in the item's Tag. Account admins can delete selected chats
 * from a context menu.
 */
using System;
using System.Diagnostics;
using System.Collections;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

using mshtml;


namespace FenvaLio.VelroRen.MachGUI
{

	public partial class ChatHistoryDlg : System.Windows.Forms.Form
	{
		//Event log source
		private const string EVT_LOG_SOURCE = "VelroRen";
		/// <summary>
		/// Shown in a list cell when the matching database field is DBNull.
		/// </summary>
		public const string DISPLAY_NULL = "<NULL>";

		//columns displayed in the ListView Chat Summary
		private const int CHAT_ID			= 0;
		private const int CHAT_NAME			= 1;
		private const int CHAT_TYPE			= 2;
		private const int CHAT_SITE			= 3;
		private const int CHAT_QUEUE		= 4;
		private const int CHAT_OPERATOR		= 5;
		private const int CHAT_VISITOR_RESPONDED = 6;
		private const int CHAT_START		= 7;
		private const int CHAT_END			= 8;

		private System.Windows.Forms.DateTimePicker m_dtpMinDate;
		private System.Windows.Forms.DateTimePicker m_dtpMinTime;
		private System.Windows.Forms.DateTimePicker m_dtpMaxTime;
		private System.Windows.Forms.DateTimePicker m_dtpMaxDate;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox m_cboSite;
		private System.Windows.Forms.ComboBox m_cboQueue;
		private System.Windows.Forms.ComboBox m_cboAcceptingOperator;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox m_txtChatName;
		private System.Windows.Forms.CheckBox m_chkUseDT;
		private System.Windows.Forms.Label m_lblDateTimeInfo;
		private System.Windows.Forms.CheckBox m_chkChatNameExact;
		private System.Windows.Forms.Button m_btnGetChatSummary;
		private System.Windows.Forms.ListView m_lvSummaries;
		private System.Windows.Forms.Panel m_panelSummaryAndChat;
		private System.Windows.Forms.Splitter splitter1;
		private AxSHDocVw.AxWebBrowser m_ChatDisplay;

		private string m_sWebSvcUrl;
		/// <summary>
		/// Site objects in the same order as m_cboSite after its leading "All", so site combo index
		/// n is element n-1.
		/// </summary>
		private ArrayList m_arSites;
		/// <summary>
		/// Operator objects in the same order as m_cboAcceptingOperator after its leading "All";
		/// also searched by GetOperatorLogin.
		/// </summary>
		private ArrayList m_arOperators;
		/// <summary>
		/// Sent as the requesting operator to GetChatSummaries.
		/// </summary>
		private int m_nThisOperatorID;

		private CheckBox m_chkAcceptedOnly;
		private GroupBox groupBox2;
		private GroupBox groupBox3;
		private ContextMenu m_ctxLVMenu;
		/// <summary>
		/// Passed as the first argument to every web service call made here.
		/// </summary>
		private Guid m_GuiGuid;
		private CheckBox m_chkWithVisitorResponse;

		/// <summary>
		/// When false, the Delete menu item is never offered.
		/// </summary>
		private bool m_bIsAcctAdmin;
		/// <summary>
		/// Created in ChatHistoryDlg_Load and attached to the context menu only by
		/// m_ctxLVMenu_Popup.
		/// </summary>
		private MenuItem m_miDeleteChats;

		private ListViewSortManager m_SummarySorter;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The ArrayList references are stored as given, so later changes by the caller show up in
		/// the combo mapping and name lookups.
		/// </summary>
		public ChatHistoryDlg(Guid GuiGuid, int nOperatorID, bool bIsAcctAdmin, string sURL, ArrayList arSites, ArrayList arOperators)
		{
			InitializeComponent();

			m_GuiGuid = GuiGuid;
			m_nThisOperatorID = nOperatorID;

			m_bIsAcctAdmin = bIsAcctAdmin;

			m_sWebSvcUrl = sURL;
			m_arSites = arSites;
			m_arOperators = arOperators;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing && (components != null) )
				components.Dispose();

			base.Dispose( disposing );
		}

		#region Windows Forms Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChatHistoryDlg));
			this.m_dtpMinDate = new System.Windows.Forms.DateTimePicker();
			this.m_dtpMinTime = new System.Windows.Forms.DateTimePicker();
			this.m_chkUseDT = new System.Windows.Forms.CheckBox();
			this.m_dtpMaxTime = new System.Windows.Forms.DateTimePicker();
			this.m_dtpMaxDate = new System.Windows.Forms.DateTimePicker();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_lblDateTimeInfo = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.m_btnGetChatSummary = new System.Windows.Forms.Button();
			this.m_chkAcceptedOnly = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.m_cboSite = new System.Windows.Forms.ComboBox();
			this.m_cboQueue = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.m_cboAcceptingOperator = new System.Windows.Forms.ComboBox();
			this.m_chkChatNameExact = new System.Windows.Forms.CheckBox();
			this.m_txtChatName = new System.Windows.Forms.TextBox();
			this.m_lvSummaries = new System.Windows.Forms.ListView();
			this.m_ctxLVMenu = new System.Windows.Forms.ContextMenu();
			this.m_ChatDisplay = new AxSHDocVw.AxWebBrowser();
			this.m_panelSummaryAndChat = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.m_chkWithVisitorResponse = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_ChatDisplay)).BeginInit();
			this.m_panelSummaryAndChat.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_dtpMinDate
			// 
			this.m_dtpMinDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.m_dtpMinDate.Location = new System.Drawing.Point(136, 32);
			this.m_dtpMinDate.Name = "m_dtpMinDate";
			this.m_dtpMinDate.Size = new System.Drawing.Size(96, 20);
			this.m_dtpMinDate.TabIndex = 0;
			this.m_dtpMinDate.ValueChanged += new System.EventHandler(this.m_dtpMinDate_ValueChanged);
			// 
			// m_dtpMinTime
			// 
			this.m_dtpMinTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.m_dtpMinTime.Location = new System.Drawing.Point(232, 32);
			this.m_dtpMinTime.Name = "m_dtpMinTime";
			this.m_dtpMinTime.ShowUpDown = true;
			this.m_dtpMinTime.Size = new System.Drawing.Size(96, 20);
			this.m_dtpMinTime.TabIndex = 1;
			this.m_dtpMinTime.ValueChanged += new System.EventHandler(this.m_dtpMinTime_ValueChanged);
			// 
			// m_chkUseDT
			// 
			this.m_chkUseDT.Checked = true;
			this.m_chkUseDT.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_chkUseDT.Location = new System.Drawing.Point(8, 32);
			this.m_chkUseDT.Name = "m_chkUseDT";
			this.m_chkUseDT.Size = new System.Drawing.Size(88, 16);
			this.m_chkUseDT.TabIndex = 2;
			this.m_chkUseDT.Text = "Use Dates";
			this.m_chkUseDT.CheckedChanged += new System.EventHandler(this.OnUseDateTime);
			// 
			// m_dtpMaxTime
			// 
			this.m_dtpMaxTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.m_dtpMaxTime.Location = new System.Drawing.Point(464, 32);
			this.m_dtpMaxTime.Name = "m_dtpMaxTime";
			this.m_dtpMaxTime.ShowUpDown = true;
			this.m_dtpMaxTime.Size = new System.Drawing.Size(96, 20);
			this.m_dtpMaxTime.TabIndex = 4;
			this.m_dtpMaxTime.ValueChanged += new System.EventHandler(this.m_dtpMaxTime_ValueChanged);
			// 
			// m_dtpMaxDate
			// 
			this.m_dtpMaxDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.m_dtpMaxDate.Location = new System.Drawing.Point(368, 32);
			this.m_dtpMaxDate.Name = "m_dtpMaxDate";
			this.m_dtpMaxDate.Size = new System.Drawing.Size(96, 20);
			this.m_dtpMaxDate.TabIndex = 3;
			this.m_dtpMaxDate.ValueChanged += new System.EventHandler(this.m_dtpMaxDate_ValueChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_dtpMinTime);
			this.groupBox1.Controls.Add(this.m_dtpMinDate);
			this.groupBox1.Controls.Add(this.m_chkUseDT);
			this.groupBox1.Controls.Add(this.m_dtpMaxTime);
			this.groupBox1.Controls.Add(this.m_dtpMaxDate);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.m_lblDateTimeInfo);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(576, 64);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Chat Date";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(88, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "From:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// m_lblDateTimeInfo
			// 
			this.m_lblDateTimeInfo.Location = new System.Drawing.Point(136, 16);
			this.m_lblDateTimeInfo.Name = "m_lblDateTimeInfo";
			this.m_lblDateTimeInfo.Size = new System.Drawing.Size(408, 16);
			this.m_lblDateTimeInfo.TabIndex = 9;
			this.m_lblDateTimeInfo.Text = "Info";
			this.m_lblDateTimeInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(320, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "To:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// m_btnGetChatSummary
			// 
			this.m_btnGetChatSummary.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnGetChatSummary.Image = ((System.Drawing.Image)(resources.GetObject("m_btnGetChatSummary.Image")));
			this.m_btnGetChatSummary.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnGetChatSummary.Location = new System.Drawing.Point(496, 144);
			this.m_btnGetChatSummary.Name = "m_btnGetChatSummary";
			this.m_btnGetChatSummary.Size = new System.Drawing.Size(88, 28);
			this.m_btnGetChatSummary.TabIndex = 22;
			this.m_btnGetChatSummary.Text = "Summary";
			this.m_btnGetChatSummary.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_btnGetChatSummary.Click += new System.EventHandler(this.m_btnGetChatSummary_Click);
			// 
			// m_chkAcceptedOnly
			// 
			this.m_chkAcceptedOnly.Checked = true;
			this.m_chkAcceptedOnly.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_chkAcceptedOnly.Location = new System.Drawing.Point(264, 136);
			this.m_chkAcceptedOnly.Name = "m_chkAcceptedOnly";
			this.m_chkAcceptedOnly.Size = new System.Drawing.Size(160, 16);
			this.m_chkAcceptedOnly.TabIndex = 26;
			this.m_chkAcceptedOnly.Text = "Find Only Accepted Chats";
			this.m_chkAcceptedOnly.CheckedChanged += new System.EventHandler(this.m_chkAcceptedOnly_CheckedChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(72, 48);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(48, 16);
			this.label4.TabIndex = 13;
			this.label4.Text = "Queue:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(88, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 16);
			this.label3.TabIndex = 12;
			this.label3.Text = "Site:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// m_cboSite
			// 
			this.m_cboSite.Location = new System.Drawing.Point(128, 16);
			this.m_cboSite.Name = "m_cboSite";
			this.m_cboSite.Size = new System.Drawing.Size(104, 21);
			this.m_cboSite.TabIndex = 7;
			this.m_cboSite.Text = "All";
			this.m_cboSite.SelectedIndexChanged += new System.EventHandler(this.m_cboSite_SelectedIndexChanged);
			// 
			// m_cboQueue
			// 
			this.m_cboQueue.Enabled = false;
			this.m_cboQueue.Location = new System.Drawing.Point(128, 48);
			this.m_cboQueue.Name = "m_cboQueue";
			this.m_cboQueue.Size = new System.Drawing.Size(104, 21);
			this.m_cboQueue.TabIndex = 9;
			this.m_cboQueue.Text = "All";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 80);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(112, 16);
			this.label5.TabIndex = 14;
			this.label5.Text = "Accepting Operator:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// m_cboAcceptingOperator
			// 
			this.m_cboAcceptingOperator.Location = new System.Drawing.Point(128, 80);
			this.m_cboAcceptingOperator.Name = "m_cboAcceptingOperator";
			this.m_cboAcceptingOperator.Size = new System.Drawing.Size(104, 21);
			this.m_cboAcceptingOperator.TabIndex = 11;
			this.m_cboAcceptingOperator.Text = "All";
			// 
			// m_chkChatNameExact
			// 
			this.m_chkChatNameExact.Location = new System.Drawing.Point(200, 24);
			this.m_chkChatNameExact.Name = "m_chkChatNameExact";
			this.m_chkChatNameExact.Size = new System.Drawing.Size(112, 16);
			this.m_chkChatNameExact.TabIndex = 17;
			this.m_chkChatNameExact.Text = "Use Exact Name";
			// 
			// m_txtChatName
			// 
			this.m_txtChatName.Location = new System.Drawing.Point(16, 24);
			this.m_txtChatName.Name = "m_txtChatName";
			this.m_txtChatName.Size = new System.Drawing.Size(168, 20);
			this.m_txtChatName.TabIndex = 16;
			this.m_txtChatName.Text = "";
			// 
			// m_lvSummaries
			// 
			this.m_lvSummaries.AutoArrange = false;
			this.m_lvSummaries.ContextMenu = this.m_ctxLVMenu;
			this.m_lvSummaries.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_lvSummaries.FullRowSelect = true;
			this.m_lvSummaries.HideSelection = false;
			this.m_lvSummaries.Location = new System.Drawing.Point(0, 0);
			this.m_lvSummaries.Name = "m_lvSummaries";
			this.m_lvSummaries.Size = new System.Drawing.Size(576, 96);
			this.m_lvSummaries.TabIndex = 21;
			this.m_lvSummaries.View = System.Windows.Forms.View.Details;
			this.m_lvSummaries.SelectedIndexChanged += new System.EventHandler(this.m_lvSummaries_SelectedIndexChanged);
			// 
			// m_ctxLVMenu
			// 
			this.m_ctxLVMenu.Popup += new System.EventHandler(this.m_ctxLVMenu_Popup);
			// 
			// m_ChatDisplay
			// 
			this.m_ChatDisplay.ContainingControl = this;
			this.m_ChatDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_ChatDisplay.Enabled = true;
			this.m_ChatDisplay.Location = new System.Drawing.Point(0, 102);
			this.m_ChatDisplay.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_ChatDisplay.OcxState")));
			this.m_ChatDisplay.Size = new System.Drawing.Size(576, 146);
			this.m_ChatDisplay.TabIndex = 0;
			// 
			// m_panelSummaryAndChat
			// 
			this.m_panelSummaryAndChat.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_panelSummaryAndChat.Controls.Add(this.m_ChatDisplay);
			this.m_panelSummaryAndChat.Controls.Add(this.splitter1);
			this.m_panelSummaryAndChat.Controls.Add(this.m_lvSummaries);
			this.m_panelSummaryAndChat.Location = new System.Drawing.Point(8, 192);
			this.m_panelSummaryAndChat.Name = "m_panelSummaryAndChat";
			this.m_panelSummaryAndChat.Size = new System.Drawing.Size(576, 248);
			this.m_panelSummaryAndChat.TabIndex = 25;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 96);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(576, 6);
			this.splitter1.TabIndex = 25;
			this.splitter1.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.m_cboSite);
			this.groupBox2.Controls.Add(this.m_cboQueue);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.m_cboAcceptingOperator);
			this.groupBox2.Location = new System.Drawing.Point(8, 72);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(248, 112);
			this.groupBox2.TabIndex = 26;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Site Specifics";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.m_chkChatNameExact);
			this.groupBox3.Controls.Add(this.m_txtChatName);
			this.groupBox3.Location = new System.Drawing.Point(264, 72);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(320, 56);
			this.groupBox3.TabIndex = 27;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Chat Name";
			// 
			// m_chkWithVisitorResponse
			// 
			this.m_chkWithVisitorResponse.Checked = true;
			this.m_chkWithVisitorResponse.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_chkWithVisitorResponse.Location = new System.Drawing.Point(264, 160);
			this.m_chkWithVisitorResponse.Name = "m_chkWithVisitorResponse";
			this.m_chkWithVisitorResponse.Size = new System.Drawing.Size(224, 16);
			this.m_chkWithVisitorResponse.TabIndex = 28;
			this.m_chkWithVisitorResponse.Text = "Find Only Chats with Visitor Responses";
			// 
			// ChatHistoryDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 453);
			this.Controls.Add(this.m_chkWithVisitorResponse);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.m_panelSummaryAndChat);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.m_chkAcceptedOnly);
			this.Controls.Add(this.m_btnGetChatSummary);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximumSize = new System.Drawing.Size(1600, 1200);
			this.MinimumSize = new System.Drawing.Size(600, 450);
			this.Name = "ChatHistoryDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Chat History";
			this.Load += new System.EventHandler(this.ChatHistoryDlg_Load);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_ChatDisplay)).EndInit();
			this.m_panelSummaryAndChat.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Setting the picker values in InitTimes raises ValueChanged, which runs VerifyTimes.
		/// Setting m_cboSite.SelectedIndex in InitSitesAndQueues raises
		/// m_cboSite_SelectedIndexChanged, which rebuilds and disables the queue combo.
		/// </summary>
		private void ChatHistoryDlg_Load(object sender, System.EventArgs e)
		{

			//Initial setting for EXCLUSIVELY client side controls.

			InitTimes();
			InitChatDisplay();
			
			InitSitesAndQueues();
			InitOperators();

			InitSummary();

			m_miDeleteChats = new MenuItem("Delete", new System.EventHandler(this.OnDeleteChat));

			return;
		}

		/// <summary>
		/// Any exception from DeleteChats, including a failed service call, is traced and swallowed
		/// so the dialog stays open.
		/// </summary>
		private void OnDeleteChat(object sender, System.EventArgs e)
		{
			try
			{
				DeleteChats();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				return;
			}
			
			return;
		}

		/// <summary>
		/// Example: with 25 rows selected, the prompt lists the first 19 names, each cut to 30
		/// characters plus "...", then one "..." line, and reads "chats"; a single row gives
		/// "chat".
		/// </summary>
		private void DeleteChats()
		{
			if (m_lvSummaries.SelectedItems.Count == 0) return;

			string	sError = null;
			
			// The selection is copied first because removing items from the ListView below would
			// change SelectedItems while it is being walked.
			ArrayList arLVIs = new ArrayList();

			string sMsg = "Are you sure you want to delete the following chat{0}?\r\n"; 

			int nChat = 0;
			string sSubject;
			foreach (ListViewItem lvi in m_lvSummaries.SelectedItems)
			{
				arLVIs.Add(lvi);
				++nChat;
				if (nChat < 20 )
				{
					sSubject = lvi.SubItems[CHAT_NAME].Text;
					if (sSubject.Length > 30) sSubject = sSubject.Substring(0, 30) + "...";
					sMsg += string.Format("\r\n{0}", sSubject);
				}
				else if (nChat == 20)
				{
					sMsg += "\r\n...";
				}

			}

			// Fills the {0} placeholder in the header line with the plural suffix.
			sMsg = string.Format(sMsg, nChat > 1 ? "s" : "");

			DialogResult drUserChoice;
			drUserChoice = MessageBox.Show(
				sMsg,
				"Confirm deleting chats",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);

			if (DialogResult.Yes != drUserChoice) return;

			// The array is sized to the whole selection; an ID that fails to parse leaves its slot
			// at 0 and its index is not advanced.
			int[] nChatIDs = new int[arLVIs.Count];

			int nChatIndex = 0;
			foreach (ListViewItem lvi in arLVIs)
			{
				// Rows leave the list before the service is called, so they stay removed locally
				// even if the service reports an error.
				lvi.Remove();

				try
				{
					nChatIDs[nChatIndex++] = int.Parse(lvi.SubItems[CHAT_ID].Text);
				}
				catch
				{
					;
				}

			}

			global::MachGUI.WebRefOperatorInterface.VelroRenWebService sightService = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			sightService.Url = WebSvcUrl;

			// A null return means success; any other string is treated as the error text.
			sError = sightService.DeleteChats(m_GuiGuid, nChatIDs);

			if (null != sError)
			{
				string sErrMsg = "There was an error deleting chats from the database.";
				SmartEventLog.WriteEntry (EVT_LOG_SOURCE, sErrMsg+"\r\n\r\n"+sError, EventLogEntryType.Warning, 1600);
				Trace.WriteLine(sError);
				MessageBox.Show(
					sErrMsg,
					"Error deleting chats",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);

			}

			return;

		}

		/// <summary>
		/// Every web service call in this dialog reads its URL through this property, so setting it
		/// redirects later calls.
		/// </summary>
		public string WebSvcUrl 
		{
			get
			{
				string url = null;
				lock(m_sWebSvcUrl)
				{
					url = m_sWebSvcUrl;
				}

				return url;
			}

			set
			{
				lock(m_sWebSvcUrl)
				{
					m_sWebSvcUrl = value;
				}
			}
		}

		/// <summary>
		/// Defines the columns in CHAT_* order and gives the sort manager one comparer type per
		/// column: integer for ID, date for the two time columns, and case-insensitive text for the
		/// rest.
		/// </summary>
		private void InitSummary()
		{
			lock (this)
			{
				m_lvSummaries.Columns.Clear();
				m_lvSummaries.Columns.Add("ID", 50, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("Name", 100, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("Type", 60, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("Site", 110, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("Queue", 80, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("Operator", 80, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("Visitor Responded", 120, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("Start time", 150, HorizontalAlignment.Left);
				m_lvSummaries.Columns.Add("End time", 150, HorizontalAlignment.Left);

				m_SummarySorter = new ListViewSortManager(m_lvSummaries,
					new Type[] { typeof(ListViewInt32Sort), 
								 typeof(ListViewTextCaseInsensitiveSort),
								 typeof(ListViewTextCaseInsensitiveSort), 
								 typeof(ListViewTextCaseInsensitiveSort), 
								 typeof(ListViewTextCaseInsensitiveSort), 
								 typeof(ListViewTextCaseInsensitiveSort), 
								 typeof(ListViewTextCaseInsensitiveSort), 
								 typeof(ListViewTextDateSort), 
								 typeof(ListViewTextDateSort) });
			}
		}

		/// <summary>
		/// "All" goes first, so GetChatSummary maps selected index n to m_arOperators[n-1]; index 0
		/// sends no operator filter.
		/// </summary>
		private void InitOperators()
		{
			lock(m_arOperators.SyncRoot)
			{
				m_cboAcceptingOperator.Items.Clear();

				m_cboAcceptingOperator.Items.Add("All");
				foreach (Operator op in m_arOperators)
				{
					m_cboAcceptingOperator.Items.Add(op.OperatorLogin);
				}
				m_cboAcceptingOperator.SelectedIndex = 0;
				
			}
		}

		/// <summary>
		/// Only "All" is placed in the queue combo here; real queues are added by
		/// m_cboSite_SelectedIndexChanged once a specific site is chosen.
		/// </summary>
		private void InitSitesAndQueues()
		{
			lock (this)
			{
				m_cboSite.Items.Clear();
				m_cboSite.Items.Add("All");

				m_cboQueue.Items.Clear();
				m_cboQueue.Items.Add("All");

				foreach (Site site in m_arSites)
				{
					m_cboSite.Items.Add(site.SiteName);
				}

				m_cboSite.SelectedIndex = 0;
				m_cboQueue.SelectedIndex = 0;

			}
		}

		/// <summary>
		/// Loads a blank page so that m_ChatDisplay.Document exists for ClearChatDisplay and
		/// SetChatStyles.
		/// </summary>
		private void InitChatDisplay()
		{
			object strNull = null;

			m_ChatDisplay.Navigate("about:blank",
				ref strNull, ref strNull, ref strNull, ref strNull);

		}

		/// <summary>
		/// "From" defaults to midnight today and "To" to the current moment. Each pair of date and
		/// time pickers receives the same full DateTime.
		/// </summary>
		private void InitTimes()
		{
			DateTime dtNow = System.DateTime.Now;
			DateTime dtBeginingOfDay = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0);

			m_dtpMinDate.Value = dtBeginingOfDay;
			m_dtpMinTime.Value = dtBeginingOfDay;

			m_dtpMaxDate.Value = dtNow;
			m_dtpMaxTime.Value = dtNow;

			m_lblDateTimeInfo.Text = "";

		}


		/// <summary>
		/// Reuses the document's first stylesheet after removing its rules one at a time from index
		/// 0, or creates one if there is none. It then appends each selector and declaration pair
		/// from SmartStyles.Styles(). Hashtable enumeration order is unspecified, so rule order is
		/// not fixed.
		/// </summary>
		private void SetChatStyles()
		{
			mshtml.IHTMLDocument2 doc = (IHTMLDocument2)m_ChatDisplay.Document;

			IHTMLStyleSheet style;

			Hashtable ht = SmartStyles.Styles();

			if (doc.styleSheets.length == 0)
			{
				style = doc.createStyleSheet("style.css", 0);
			}
			else
			{
				object oIndex = 0;
				style = (IHTMLStyleSheet) doc.styleSheets.item(ref oIndex);
				while (style.rules.length > 0)
				{
					style.removeRule(0);
				}
			}

			foreach (DictionaryEntry entry in ht)
			{
				style.addRule(entry.Key as string, entry.Value as string, -1);
			}

		}

		/// <summary>
		/// Resets the document, restyles it, then wraps the supplied HTML in a div appended at the
		/// end of the body.
		/// </summary>
		private void LoadChatDisplay(string sHTML)
		{
			lock(this)
			{
				mshtml.IHTMLDocument2 doc = ClearChatDisplay();

				SetChatStyles();

				mshtml.IHTMLElement chat = doc.createElement("Div");

				chat.innerHTML = sHTML;

				mshtml.IHTMLElement2 body = (IHTMLElement2)doc.body;
				body.insertAdjacentElement("BeforeEnd", chat);
			}
		}

		/// <summary>
		/// Opening with "replace" and closing at once leaves an empty document; the same document
		/// object is returned for the caller to fill.
		/// </summary>
		private IHTMLDocument2 ClearChatDisplay()
		{
			mshtml.IHTMLDocument2 doc;

			lock(this)
			{
				doc = (IHTMLDocument2)m_ChatDisplay.Document;
				doc.open("text/html", "replace", null, null);
				doc.close();
			}

			return doc;
		}

		private void ClearSummary()
		{
			lock (this)
			{
				m_lvSummaries.Items.Clear();
			}
			ClearChatDisplay();
		}

		/// <summary>
		/// The four pickers follow the "Use Dates" checkbox.
		/// </summary>
		private void OnUseDateTime(object sender, System.EventArgs e) 
		{
			lock(this)
			{
				this.m_dtpMinDate.Enabled = m_chkUseDT.Checked;
				this.m_dtpMinTime.Enabled = m_chkUseDT.Checked;
				this.m_dtpMaxTime.Enabled = m_chkUseDT.Checked;
				this.m_dtpMaxDate.Enabled = m_chkUseDT.Checked;
			}
		}

		/// <summary>
		/// The Summary button is enabled only while GetMinMaxDT accepts the current pickers, and
		/// the info label explains a rejected range.
		/// </summary>
		private bool VerifyTimes()
		{
			lock(this)
			{
				DateTime dtMin;
				DateTime dtMax;

				bool bValid = GetMinMaxDT(out dtMin, out dtMax);
				m_btnGetChatSummary.Enabled = bValid;
				if (bValid) 
				{
					m_lblDateTimeInfo.Text = "";
				}
				else
				{
					// The doubled ampersands are there because a Label treats a single & as a
					// mnemonic marker; each pair is shown as one &.
					m_lblDateTimeInfo.Text = @"The 'From' date && time must be less than the 'To' date && time";
				}
				return bValid;
			}
		}


		private void m_dtpMinDate_ValueChanged(object sender, System.EventArgs e)
		{
			VerifyTimes();
		}

		private void m_dtpMinTime_ValueChanged(object sender, System.EventArgs e)
		{
			VerifyTimes();
		}

		private void m_dtpMaxDate_ValueChanged(object sender, System.EventArgs e)
		{
			VerifyTimes();
		}

		private void m_dtpMaxTime_ValueChanged(object sender, System.EventArgs e)
		{
			VerifyTimes();
		}

		private void m_btnGetChatSummary_Click(object sender, System.EventArgs e)
		{
			GetChatSummary();
		}

		/// <summary>
		/// Details load only for exactly one selected row; zero or several selected rows blank the
		/// display.
		/// </summary>
		private void m_lvSummaries_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			lock(this)
			{
				if (m_lvSummaries.SelectedItems.Count == 1) GetChat();
				else ClearChatDisplay();
			}

		}

		/// <summary>
		/// The chat ID comes from the item's Tag, which GetChatSummary sets only when the row's
		/// ChatID is not DBNull.
		/// </summary>
		private void GetChat()
		{
			lock(this)
			{
				if (m_lvSummaries.SelectedItems.Count == 0)
				{
					ClearChatDisplay();
				}
				else if (m_lvSummaries.SelectedItems[0].Tag == null)
				{
					Trace.WriteLine("ERROR: Unable to get chat because it's summary came back with a NULL chat ID");
				}
				else
				{
					int nChatID = (int)m_lvSummaries.SelectedItems[0].Tag;

					Trace.WriteLine("Getting chat ID: " + nChatID);

					global::MachGUI.WebRefOperatorInterface.VelroRenWebService sightService = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
					sightService.Url = WebSvcUrl;

					string sError;
					DataSet ds = sightService.GetChatAndSurveys(m_GuiGuid, nChatID, out sError);

					if (null == sError)
					{
						//have to add offset to UTC time:
						DateTime dtUtcNow = DateTime.UtcNow;
						// UTC minus local time. For example, at 15:00 UTC in a UTC-5 zone, local
						// time is 10:00 and ts is +5 hours; FormatChat.ForDisplay receives this
						// offset.
						TimeSpan ts = dtUtcNow - dtUtcNow.ToLocalTime();

						// Output HTML chat
						string sHTML = FormatChat.ForDisplay(ts, ds, true);
						Trace.WriteLine(SmartStyles.StylesString() + "\r\n\r\n" + sHTML);

						LoadChatDisplay(sHTML);
					}
					else Trace.WriteLine(sError);


				}
			}

		}

		/// <summary>
		/// Each filter object stays null unless the user constrained it; the search summary trace
		/// reports null as "Not constrained" or "All". Dates are sent as UTC.
		/// </summary>
		private void GetChatSummary()
		{
			lock(this)
			{
				ClearSummary();

				Object oMin = null;
				Object oMax = null;
				Object oName = null;
				Object oSiteID = null;
				Object oQueueID = null;
				Object oOperatorID = null;

				DateTime dtMin, dtMax;
				Site site;
				ChatQueue queue;
				Operator chatOperator;

				if (GetMinMaxDT(out dtMin, out dtMax))
				{
					oMin = dtMin.ToUniversalTime();
					oMax = dtMax.ToUniversalTime();
				}
				
				if (m_txtChatName.Text.Length > 0)
				{
					if (m_chkChatNameExact.Checked) // "Use Exact Name"
					{
						oName = m_txtChatName.Text;
					}
					else // Wild card
					{
						// Non-exact names are wrapped in percent signs, so "help" becomes
						// "%help%".
						oName = "%" + m_txtChatName.Text + "%";
					}
				}

				if (m_cboSite.SelectedIndex > 0)
				{
					site = m_arSites[m_cboSite.SelectedIndex-1] as Site;
					oSiteID = site.SiteID;
					if (m_cboQueue.SelectedIndex > 0)
					{
						// The queue combo was filled from this same site's ChatQueues in order, so
						// queue index n maps to ChatQueues[n-1].
						queue = site.ChatQueues[m_cboQueue.SelectedIndex-1] as ChatQueue;
						oQueueID = queue.QueueID;
					}

				}

				if (m_cboAcceptingOperator.SelectedIndex > 0)
				{
					chatOperator = m_arOperators[m_cboAcceptingOperator.SelectedIndex-1] as Operator;
					oOperatorID = chatOperator.OperatorID;
				}


				string sSearchSummary = "";
				sSearchSummary += "Min:\t" + (oMin == null ? "Not constrained" : dtMin.ToString() + " (" + dtMin.ToUniversalTime().ToString() + ")") + "\r\n";
				sSearchSummary += "Max:\t" + (oMax == null ? "Not constrained" : dtMax.ToString() + " (" + dtMax.ToUniversalTime().ToString() + ")") + "\r\n";
				sSearchSummary += "Name:\t" + (oName == null ? "All" : (string)oName) + "\r\n";
				sSearchSummary += "Site:\t" + (oSiteID == null ? "All" : ((int)oSiteID).ToString()) + "\r\n";
				sSearchSummary += "Queue:\t" + (oQueueID == null ? "All" : ((int)oQueueID).ToString()) + "\r\n";
				sSearchSummary += "Accepted Only:\t" + m_chkAcceptedOnly.Checked.ToString() + "\r\n";
				sSearchSummary += "Operator:\t" + (oOperatorID == null ? "All" : ((int)oOperatorID).ToString()) + "\r\n";
				sSearchSummary += "Visitor Response:\t" + m_chkWithVisitorResponse.Checked.ToString() + "\r\n";

				Trace.WriteLine(sSearchSummary);

				global::MachGUI.WebRefOperatorInterface.VelroRenWebService sightService = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
				sightService.Url = WebSvcUrl;

				string sError;
				DataSet ds = sightService.GetChatSummaries(m_GuiGuid,
					m_nThisOperatorID,
					oMin, oMax, oName, oSiteID, oQueueID, oOperatorID,
					out sError);

				if (null == sError)
				{
					// Columns are found by name. IndexOf returns -1 for a missing column; only
					// FirstVisitorSegmentID is handled as optional.
					int nChatID_COL					= ds.Tables[0].Columns.IndexOf("ChatID");
					int nChatType_COL				= ds.Tables[0].Columns.IndexOf("TypeOfChat");
					int nStartTime_COL				= ds.Tables[0].Columns.IndexOf("StartTime");
					int nEndTime_COL				= ds.Tables[0].Columns.IndexOf("EndTime");

					int nChatName_COL				= ds.Tables[0].Columns.IndexOf("ChatName");
					int nSiteID_COL					= ds.Tables[0].Columns.IndexOf("SiteID");
					int nQueueID_COL				= ds.Tables[0].Columns.IndexOf("QueueID");
					int nOperatorID_COL				= ds.Tables[0].Columns.IndexOf("OperatorID");
					int nAcceptedSegmentID_COL		= ds.Tables[0].Columns.IndexOf("AcceptedSegmentID");
					int nOperatorID2_COL			= ds.Tables[0].Columns.IndexOf("OperatorID2");

					int nResponedSegmentID_COL		= ds.Tables[0].Columns.IndexOf("FirstVisitorSegmentID");

					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						try
						{
							object oResponsedSegmentID		= nResponedSegmentID_COL == -1? null : dr[nResponedSegmentID_COL];
							string sResponed;
						
							// A missing column gives "Unknown" and a non-null value gives "Yes". A
							// DBNull value drops the row when "Find Only Chats with Visitor
							// Responses" is checked, and otherwise gives "No".
							if (oResponsedSegmentID == null) sResponed = "Unknown";
							else if (oResponsedSegmentID != DBNull.Value) sResponed = "Yes";
							else
							{
								if (m_chkWithVisitorResponse.Checked) continue;
								else sResponed = "No";
							}

							object oChatID					= dr[nChatID_COL];
							// The filter variables are reused here for each row's values; the
							// query has already been sent.
							oSiteID							= dr[nSiteID_COL];
							oQueueID						= dr[nQueueID_COL];
							object oChatOperatorID			= dr[nOperatorID_COL];
							object oAcceptedSegmentID		= dr[nAcceptedSegmentID_COL];
							object oOperatorID2				= dr[nOperatorID2_COL];

							// A DBNull time becomes DateTime.MinValue, which the next lines turn
							// into DISPLAY_NULL; other times are shown in local time.
							DateTime dtStart				= DBNull.Value == dr[nStartTime_COL]? 
								DateTime.MinValue : (DateTime)dr[nStartTime_COL];

							DateTime dtEnd					= DBNull.Value == dr[nEndTime_COL]? 
								DateTime.MinValue : (DateTime)dr[nEndTime_COL];

							string sChatID					= DBNull.Value == oChatID? 
								DISPLAY_NULL : ((int)dr[nChatID_COL]).ToString();
							string sStart					= dtStart == DateTime.MinValue ? 
								DISPLAY_NULL : ((DateTime)dr[nStartTime_COL]).ToLocalTime().ToString();
							string sEnd						= dtEnd == DateTime.MinValue? 
								DISPLAY_NULL : ((DateTime)dr[nEndTime_COL]).ToLocalTime().ToString();

							string sChatName				= DBNull.Value == dr[nChatName_COL] ? 
								DISPLAY_NULL : (string) dr[nChatName_COL];

							object oChatType				= dr[nChatType_COL];
							string sChatType = null;
							if (DBNull.Value == oChatType)
							{
								sChatType = DISPLAY_NULL;
							}
							else
							{
								// A value outside these four cases leaves sChatType null.
								switch ((ChatType) oChatType)
								{
									case ChatType.IM:
										sChatType = "IM";
										break;
									case ChatType.Visitor:			
										sChatType = "Visitor";
										break;
									case ChatType.Forced:			
										sChatType = "Forced";
										break;
									case ChatType.Invited:			
										sChatType = "Invited";
										break;
								}
							}

							string sSite					= DBNull.Value == oSiteID ? 
								DISPLAY_NULL : GetSiteName((int)oSiteID);

							string sQueue					= DBNull.Value == oQueueID ? 
								DISPLAY_NULL : GetQueueName((int)oSiteID, (int)oQueueID);

							ListViewItem item = new ListViewItem(sChatID);
							string sChatOperator;
							// With neither an operator nor an accepted segment, the chat is "Not
							// Accepted", tinted blue, and skipped when accepted-only is checked.
							// With an accepted segment but no operator and no OperatorID2, it
							// shows "Operator N/A" in yellow. Any other case looks up the
							// operator's login.
							if (DBNull.Value == oChatOperatorID && DBNull.Value == oAcceptedSegmentID)
							{
								sChatOperator = @"Not Accepted";
								if (m_chkAcceptedOnly.Checked) continue;
								item.BackColor = Color.LightSteelBlue;
							}
							else if (DBNull.Value == oChatOperatorID 
								&& DBNull.Value != oAcceptedSegmentID 
								&& DBNull.Value == oOperatorID2)
							{
								sChatOperator = @"Operator N/A";
								item.BackColor = Color.Yellow;
							}
							else
							{
								if (  DBNull.Value == oChatOperatorID 
									  || DBNull.Value == oAcceptedSegmentID 
									  || DBNull.Value == oOperatorID2)
									Trace.WriteLine("ERROR: Invalid Chat Summary for chatID: " + sChatID);

								sChatOperator = GetOperatorLogin((int)oChatOperatorID);
							}
							item.SubItems.Add(sChatName);
							item.SubItems.Add(sChatType);
							item.SubItems.Add(sSite);
							item.SubItems.Add(sQueue);
							item.SubItems.Add(sChatOperator);
							item.SubItems.Add(sResponed);
							item.SubItems.Add(sStart);
							item.SubItems.Add(sEnd);

							//Tag is used by GetChat() to find the selected chat
							if (DBNull.Value != oChatID) item.Tag = (int)oChatID;

							m_lvSummaries.Items.Add(item);
						}
						catch (Exception e)
						{
							Trace.WriteLine("Exception:\r\n" + e.ToString());
						}
					}

				}
				else Trace.WriteLine("Failed:\r\n" + sError);
			}

		}

		/// <summary>
		/// A linear search of m_arOperators; it returns an empty string when no operator has the
		/// ID.
		/// </summary>
		private string GetOperatorLogin(int nOperatorID)
		{
			string sOperatorLogin = "";
			lock(m_arOperators.SyncRoot)
			{
				foreach (Operator op in m_arOperators)
				{
					if (nOperatorID == op.OperatorID)
					{
						sOperatorLogin = op.OperatorLogin;
						break;
					}
				}
			}
			return sOperatorLogin;
		}

		/// <summary>
		/// It returns null when no site has the ID.
		/// </summary>
		private string GetSiteName(int nSiteID)
		{
			string sSiteName = null;
			lock(m_arSites.SyncRoot)
			{
				foreach (Site site in m_arSites)
				{
					if (nSiteID == site.SiteID)
					{
						sSiteName = site.SiteName;
						break;
					}
				}
			}
			return sSiteName;
		}

		/// <summary>
		/// The search stops at the first site with a matching ID; it returns null if the site or
		/// the queue is not found.
		/// </summary>
		private string GetQueueName(int nSiteID, int nQueueID)
		{
			string sQueueName = null;
			lock(m_arSites.SyncRoot)
			{
				foreach (Site site in m_arSites)
				{
					if (nSiteID == site.SiteID)
					{
						foreach (ChatQueue queue in site.ChatQueues)
						{
							if (nQueueID == queue.QueueID)
							{
								sQueueName = queue.QueueName;
								break;
							}
						}
						break;
					}
				}
			}
			return sQueueName;
		}

		/// <summary>
		/// The queue choices are rebuilt from the chosen site's ChatQueues in order, which keeps
		/// the index mapping used by GetChatSummary. For "All", the queue combo holds only "All"
		/// and is disabled.
		/// </summary>
		private void m_cboSite_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Site site;
			lock(this)
			{
				m_cboQueue.Items.Clear();
				m_cboQueue.Items.Add("All");

				if (m_cboSite.SelectedIndex == 0)//"All"
				{
					m_cboQueue.Enabled = false;
				}
				else
				{
					site = m_arSites[m_cboSite.SelectedIndex-1] as Site;
					foreach (ChatQueue queue in site.ChatQueues)
					{
						m_cboQueue.Items.Add(queue.QueueName);
					}
					m_cboQueue.Enabled = true;

				}
				m_cboQueue.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// The visitor-response filter is only offered together with accepted-only; unchecking
		/// accepted-only also unchecks and disables it.
		/// </summary>
		private void m_chkAcceptedOnly_CheckedChanged(object sender, System.EventArgs e)
		{
			m_chkWithVisitorResponse.Enabled = m_chkAcceptedOnly.Checked;
			if (!m_chkAcceptedOnly.Checked) m_chkWithVisitorResponse.Checked = false;
		}

		/// <summary>
		/// The menu is rebuilt each time it opens. It contains Delete only for account admins with
		/// at least one selected row, and is empty otherwise.
		/// </summary>
		private void m_ctxLVMenu_Popup(object sender, System.EventArgs e)
		{
			this.m_ctxLVMenu.MenuItems.Clear();
			if (m_bIsAcctAdmin && m_lvSummaries.SelectedItems.Count > 0) this.m_ctxLVMenu.MenuItems.Add(m_miDeleteChats);

			return;
		}
	}
}
