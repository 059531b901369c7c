/*
 * Edits one chat survey, for one site, queue and survey type, held as a DataSet with three tables:
 * SurveyItems, and the RadioButtons and CheckBoxes children linked to them by parent item ID. On
 * load the survey is fetched from the server. The set as fetched fills the Current tab, and a Copy
 * of it fills the editable New tab; each ListViewItem's Tag is a SurveyItemInfo that points at the
 * line's DataRow. A group is a top-level line followed by its sub items. Adding, moving and
 * deleting change only the New tab's list, and Edit also writes into the line's DataRow. Before
 * preview or replace, SyncTempSurveyDataSetWithListView rebuilds the temp set from list order and
 * renumbers IDs and sequences, and the set is then sent to the temporary slot named by
 * TempSurveyType, which is removed again when the form closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;

namespace FenvaLio.VelroRen.MachGUI
{
	/// <summary>
	/// Summary description for ManageSurveys.
	/// </summary>
	public class ManageSurveys : Form
	{
		#region member var declarations
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Panel panelNewSurvey;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		/// <summary>
		/// _SiteID, _QueueID and _SurveyType identify the survey in every server call made here and
		/// in the URL built by ViewUrlInIE.
		/// </summary>
		private int _SiteID;
		private int _QueueID;
		private ChatSurveyType _SurveyType;
		/// <summary>
		/// The survey exactly as the server returned it; it backs the Current tab and gives the
		/// schema for rows made by the Create...DataRow methods.
		/// </summary>
		private System.Data.DataSet _DataSetLiveSurvey;
		/// <summary>
		/// Starts as a deep Copy of the live set, so edits to its rows never reach the Current tab;
		/// SyncTempSurveyDataSetWithListView replaces it with a rebuilt set before each upload.
		/// </summary>
		private System.Data.DataSet _DataSetTempSurvey;
		private System.Windows.Forms.ListView listViewCurrentSurvey;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ListView listViewTempSurvey;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.ColumnHeader columnHeader9;
		private System.Windows.Forms.ColumnHeader columnHeader10;
		private System.Windows.Forms.Button buttonEnableToggle;
		private System.Windows.Forms.Button buttonNew;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.CheckBox checkBoxConfirmDelete;
		/// <summary>
		/// Column ordinals copied from SurveyForm by GetOrdinalValues; they stay 0 until the first
		/// LoadSurveyDataSet call, and every row read and write in this form indexes through them.
		/// </summary>
		private int _standardSurveyID;
		private int _standardItemOrdinalID;
		private int _standardItemOrdinalFieldType;
		private int _standardItemOrdinalLabel;
		private int _standardItemOrdinalRequired;
		private int _standardItemOrdinalDefaultValue;
		private int _standardItemOrdinalToolTip;
		private int _standardItemOrdinalSequence;
		private int _standardItemOrdinalIsEnabled;
		/// <summary>
		/// Ordinals for the RadioButtons table, set together with the standard ones.
		/// </summary>
		private int _radioItemOrdinalID;
		private int _radioItemOrdinalLabel;
		private int _radioItemOrdinalIsSelected;
		private int _radioItemOrdinalSequence;
		private int _radioItemOrdinalParentID;
		/// <summary>
		/// Ordinals for the CheckBoxes table, set together with the standard ones.
		/// </summary>
		private int _checkBoxItemOrdinalID;
		private int _checkBoxItemOrdinalLabel;
		private int _checkBoxItemOrdinalIsSelected;
		private int _checkBoxItemOrdinalSequence;
		private int _checkBoxItemOrdinalParentID;
		private System.Windows.Forms.Label labelQueueName;
		private System.Windows.Forms.Label labelSiteName;
		private System.Windows.Forms.Button buttonEdit;
		private System.Windows.Forms.Button buttonPreview;
		private System.Windows.Forms.Button buttonReplace;
		private System.Windows.Forms.Button buttonClose;
		/// <summary>
		/// Web service proxy passed in by the caller; every call made on it here sends _clientGuid
		/// as its first argument.
		/// </summary>
		private global::MachGUI.WebRefOperatorInterface.VelroRenWebService _server;
		private Guid _clientGuid;
		/// <summary>
		/// Last base URL accepted in GetPreviewURLForm, offered again as the default on the next
		/// preview or view; empty until then.
		/// </summary>
		private string _previewURL;
		/// <summary>
		/// Survey ID of the last item row loaded, copied into every new top-level row; it keeps its
		/// earlier value when a loaded survey has no items.
		/// </summary>
		private int _surveyID = 0;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// buttonUp and buttonDown are PictureBoxes used as buttons;
		/// listViewTempSurvey_SelectedIndexChanged sets their Enabled state.
		/// </summary>
		private System.Windows.Forms.PictureBox buttonUp;
		private System.Windows.Forms.PictureBox buttonDown;
		private System.ComponentModel.Container components = null;
		#endregion

		#region member enums
		/// <summary>
		/// Indexes into ListViewItem.SubItems as CreateListViewItem lays them out: Type is the
		/// item's own text at index 0, and Enabled is a sixth cell with no column header in either
		/// list view.
		/// </summary>
		internal enum listViewColumns
		{
			Type,
			Label,
			Required,
			DefaultValue,
			ToolTip,
			Enabled
		}
		#endregion

		#region private class used to store extra listview item information 
		/// <summary>
		/// Stored in each ListViewItem.Tag of both list views. Top-level lines carry their
		/// SurveyItems row, and children carry their RadioButtons or CheckBoxes row. Both
		/// placeholder lines have a null DataRow: the no-items line is top-level, and the
		/// empty-group line is a sub item with IsEmptySubItemList true.
		/// </summary>
		internal class SurveyItemInfo
		{
			#region member var declarations
			private bool _isSubItem;
			private bool _isEmptySubItemList;
			private System.Data.DataRow _dataRow;
			#endregion
			/// <summary>
			/// constructor
			/// </summary>
			/// <param name="isSubItem">true if the item is a sub item</param>
			/// <param name="isEmptySubItemList"> true if item is a sub item list with no sub items</param>
			/// <param name="dataRow">dataRow to store info in</param>
			internal SurveyItemInfo(bool isSubItem, bool isEmptySubItemList, DataRow dataRow)
			{
				_isSubItem = isSubItem;
				_isEmptySubItemList = isEmptySubItemList;
				_dataRow = dataRow;
			}

			#region Properties
			/// <summary>
			/// Property to indicate if item is a sub item
			/// </summary>
			internal bool IsSubItem
			{
				get {return _isSubItem;}
			}
	
			/// <summary>
			/// Property to indicate if item is a sub item list with no sub items
			/// </summary>
			internal bool IsEmptySubItemList
			{
				get {return _isEmptySubItemList;}
			}

			/// <summary>
			/// Property for storing extra info about the listview item should be a data row
			/// </summary>
			internal DataRow DataRow
			{
				get{return _dataRow;}
			}
			#endregion
		}
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public ManageSurveys(int siteID, int queueID, ChatSurveyType type, string queueName, string siteName, global::MachGUI.WebRefOperatorInterface.VelroRenWebService server, Guid clientGuid)
		{
			// InitializeComponent must run first, because the lines below write to labels and tab
			// pages that it creates.
			InitializeComponent();
			// Mono scales the anchored controls of a tab page twice, which puts them outside the page;
			// the dialog keeps its designed size instead.
			AutoScaleMode = AutoScaleMode.None;
			this._SiteID = siteID;
			this._QueueID = queueID;
			this._SurveyType = type;
			this.labelSiteName.Text = siteName;
			this.labelQueueName.Text = queueName;
			this._server = server;
			this._clientGuid = clientGuid;
			this._previewURL = "";
			// The tab titles use the enum name, so PostChat gives "Current PostChat Survey" and
			// "New PostChat Survey".
			this.tabPage1.Text = string.Format("Current {0} Survey",_SurveyType);
			this.tabPage2.Text = string.Format("New {0} Survey",_SurveyType);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ManageSurveys));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.button1 = new System.Windows.Forms.Button();
			this.listViewCurrentSurvey = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.listViewTempSurvey = new System.Windows.Forms.ListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
			this.panelNewSurvey = new System.Windows.Forms.Panel();
			this.buttonDown = new System.Windows.Forms.PictureBox();
			this.buttonUp = new System.Windows.Forms.PictureBox();
			this.buttonReplace = new System.Windows.Forms.Button();
			this.buttonPreview = new System.Windows.Forms.Button();
			this.buttonEdit = new System.Windows.Forms.Button();
			this.checkBoxConfirmDelete = new System.Windows.Forms.CheckBox();
			this.buttonEnableToggle = new System.Windows.Forms.Button();
			this.buttonNew = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.labelQueueName = new System.Windows.Forms.Label();
			this.labelSiteName = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonClose = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.panelNewSurvey.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Location = new System.Drawing.Point(0, 40);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(576, 208);
			this.tabControl1.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.button1);
			this.tabPage1.Controls.Add(this.listViewCurrentSurvey);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(568, 182);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Current [Type] Survey";
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
			this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.button1.Location = new System.Drawing.Point(480, 152);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "   View";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// listViewCurrentSurvey
			// 
			this.listViewCurrentSurvey.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewCurrentSurvey.BackColor = System.Drawing.SystemColors.Window;
			this.listViewCurrentSurvey.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									this.columnHeader1,
																									this.columnHeader2,
																									this.columnHeader5,
																									this.columnHeader6,
																									this.columnHeader7});
			this.listViewCurrentSurvey.FullRowSelect = true;
			this.listViewCurrentSurvey.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewCurrentSurvey.Location = new System.Drawing.Point(0, 0);
			this.listViewCurrentSurvey.Name = "listViewCurrentSurvey";
			this.listViewCurrentSurvey.Size = new System.Drawing.Size(568, 144);
			this.listViewCurrentSurvey.TabIndex = 0;
			this.listViewCurrentSurvey.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Type";
			this.columnHeader1.Width = 53;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Label";
			this.columnHeader2.Width = 102;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Required";
			this.columnHeader5.Width = 57;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Default Value";
			this.columnHeader6.Width = 150;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Tool Tip";
			this.columnHeader7.Width = 140;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.listViewTempSurvey);
			this.tabPage2.Controls.Add(this.panelNewSurvey);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(568, 182);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "New [Type] Survey";
			// 
			// listViewTempSurvey
			// 
			this.listViewTempSurvey.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								 this.columnHeader3,
																								 this.columnHeader4,
																								 this.columnHeader8,
																								 this.columnHeader9,
																								 this.columnHeader10});
			this.listViewTempSurvey.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewTempSurvey.FullRowSelect = true;
			this.listViewTempSurvey.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewTempSurvey.HideSelection = false;
			this.listViewTempSurvey.Location = new System.Drawing.Point(0, 0);
			this.listViewTempSurvey.MultiSelect = false;
			this.listViewTempSurvey.Name = "listViewTempSurvey";
			this.listViewTempSurvey.Size = new System.Drawing.Size(568, 126);
			this.listViewTempSurvey.TabIndex = 1;
			this.listViewTempSurvey.View = System.Windows.Forms.View.Details;
			this.listViewTempSurvey.SelectedIndexChanged += new System.EventHandler(this.listViewTempSurvey_SelectedIndexChanged);
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Type";
			this.columnHeader3.Width = 69;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Label";
			this.columnHeader4.Width = 103;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Required";
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = "Default Value";
			this.columnHeader9.Width = 122;
			// 
			// columnHeader10
			// 
			this.columnHeader10.Text = "Tool Tip";
			this.columnHeader10.Width = 125;
			// 
			// panelNewSurvey
			// 
			this.panelNewSurvey.Controls.Add(this.buttonDown);
			this.panelNewSurvey.Controls.Add(this.buttonUp);
			this.panelNewSurvey.Controls.Add(this.buttonReplace);
			this.panelNewSurvey.Controls.Add(this.buttonPreview);
			this.panelNewSurvey.Controls.Add(this.buttonEdit);
			this.panelNewSurvey.Controls.Add(this.checkBoxConfirmDelete);
			this.panelNewSurvey.Controls.Add(this.buttonEnableToggle);
			this.panelNewSurvey.Controls.Add(this.buttonNew);
			this.panelNewSurvey.Controls.Add(this.buttonDelete);
			this.panelNewSurvey.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelNewSurvey.Location = new System.Drawing.Point(0, 126);
			this.panelNewSurvey.Name = "panelNewSurvey";
			this.panelNewSurvey.Size = new System.Drawing.Size(568, 56);
			this.panelNewSurvey.TabIndex = 0;
			// 
			// buttonDown
			// 
			this.buttonDown.Enabled = false;
			this.buttonDown.Image = ((System.Drawing.Image)(resources.GetObject("buttonDown.Image")));
			this.buttonDown.Location = new System.Drawing.Point(8, 32);
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Size = new System.Drawing.Size(24, 24);
			this.buttonDown.TabIndex = 10;
			this.buttonDown.TabStop = false;
			this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
			// 
			// buttonUp
			// 
			this.buttonUp.Enabled = false;
			this.buttonUp.Image = ((System.Drawing.Image)(resources.GetObject("buttonUp.Image")));
			this.buttonUp.Location = new System.Drawing.Point(8, 8);
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.Size = new System.Drawing.Size(24, 24);
			this.buttonUp.TabIndex = 9;
			this.buttonUp.TabStop = false;
			this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
			// 
			// buttonReplace
			// 
			this.buttonReplace.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonReplace.Image = ((System.Drawing.Image)(resources.GetObject("buttonReplace.Image")));
			this.buttonReplace.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonReplace.Location = new System.Drawing.Point(216, 8);
			this.buttonReplace.Name = "buttonReplace";
			this.buttonReplace.Size = new System.Drawing.Size(160, 23);
			this.buttonReplace.TabIndex = 8;
			this.buttonReplace.Text = "   Replace Current Survey";
			this.buttonReplace.Click += new System.EventHandler(this.buttonReplace_Click);
			// 
			// buttonPreview
			// 
			this.buttonPreview.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonPreview.Image = ((System.Drawing.Image)(resources.GetObject("buttonPreview.Image")));
			this.buttonPreview.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonPreview.Location = new System.Drawing.Point(120, 32);
			this.buttonPreview.Name = "buttonPreview";
			this.buttonPreview.Size = new System.Drawing.Size(88, 23);
			this.buttonPreview.TabIndex = 7;
			this.buttonPreview.Text = "   Preview";
			this.buttonPreview.Click += new System.EventHandler(this.buttonPreview_Click);
			// 
			// buttonEdit
			// 
			this.buttonEdit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonEdit.Image = ((System.Drawing.Image)(resources.GetObject("buttonEdit.Image")));
			this.buttonEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonEdit.Location = new System.Drawing.Point(40, 8);
			this.buttonEdit.Name = "buttonEdit";
			this.buttonEdit.TabIndex = 6;
			this.buttonEdit.Text = "Edit";
			this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
			// 
			// checkBoxConfirmDelete
			// 
			this.checkBoxConfirmDelete.Location = new System.Drawing.Point(456, 24);
			this.checkBoxConfirmDelete.Name = "checkBoxConfirmDelete";
			this.checkBoxConfirmDelete.TabIndex = 5;
			this.checkBoxConfirmDelete.Text = "Confirm Delete";
			// 
			// buttonEnableToggle
			// 
			this.buttonEnableToggle.Enabled = false;
			this.buttonEnableToggle.Location = new System.Drawing.Point(464, 8);
			this.buttonEnableToggle.Name = "buttonEnableToggle";
			this.buttonEnableToggle.Size = new System.Drawing.Size(96, 23);
			this.buttonEnableToggle.TabIndex = 4;
			this.buttonEnableToggle.Text = "Enable/Disable";
			this.buttonEnableToggle.Visible = false;
			// 
			// buttonNew
			// 
			this.buttonNew.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonNew.Image = ((System.Drawing.Image)(resources.GetObject("buttonNew.Image")));
			this.buttonNew.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonNew.Location = new System.Drawing.Point(120, 8);
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Size = new System.Drawing.Size(88, 23);
			this.buttonNew.TabIndex = 3;
			this.buttonNew.Text = "   New";
			this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
			// 
			// buttonDelete
			// 
			this.buttonDelete.Enabled = false;
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonDelete.Image = ((System.Drawing.Image)(resources.GetObject("buttonDelete.Image")));
			this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonDelete.Location = new System.Drawing.Point(40, 32);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.TabIndex = 2;
			this.buttonDelete.Text = "   Delete";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.labelQueueName);
			this.groupBox1.Controls.Add(this.labelSiteName);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(576, 40);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Survey for";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 16);
			this.label5.TabIndex = 4;
			this.label5.Text = "Site:";
			// 
			// labelQueueName
			// 
			this.labelQueueName.Location = new System.Drawing.Point(336, 16);
			this.labelQueueName.Name = "labelQueueName";
			this.labelQueueName.Size = new System.Drawing.Size(224, 16);
			this.labelQueueName.TabIndex = 3;
			this.labelQueueName.Text = "label4";
			// 
			// labelSiteName
			// 
			this.labelSiteName.Location = new System.Drawing.Point(48, 16);
			this.labelSiteName.Name = "labelSiteName";
			this.labelSiteName.Size = new System.Drawing.Size(232, 16);
			this.labelSiteName.TabIndex = 2;
			this.labelSiteName.Text = "label3";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(288, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Queue:";
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(488, 256);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 2;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// ManageSurveys
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(576, 301);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.groupBox1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(584, 328);
			this.Name = "ManageSurveys";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Manage Surveys";
			this.Load += new System.EventHandler(this.ManageSurveys_Load);
			this.Closed += new System.EventHandler(this.ManageSurveys_Closed);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.panelNewSurvey.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region utility methods
		/// <summary>
		/// load the list view using webservice calls
		/// </summary>
		private void LoadListViews()
		{
			// One server call supplies both tabs; the list views are filled from it only after
			// this, so they always match the set just fetched.
			DataSet ds = _server.GetQueueSurvey(_clientGuid,_SiteID,_QueueID,(int)_SurveyType);
			_DataSetLiveSurvey = ds;
			// Copy duplicates schema and rows, so the New tab's DataRows are separate objects from
			// the Current tab's.
			_DataSetTempSurvey = ds.Copy();
			// Each call recomputes the ordinal fields from the set being loaded; both sets share
			// one schema, so the values agree.
			LoadSurveyDataSet(this.listViewCurrentSurvey, _DataSetLiveSurvey);
			LoadSurveyDataSet(this.listViewTempSurvey, _DataSetTempSurvey);
		}
		/// <summary>
		/// Load the listview when the m/o is opened
		/// </summary>
		private void ManageSurveys_Load(object sender, System.EventArgs e)
		{
			// The server is first called here, when the form loads, not in the constructor;
			// buttonReplace_Click calls LoadListViews again after a successful replace.
			LoadListViews();
		}

		/// <summary>
		/// returns a standard survey item data row
		/// </summary>
		private System.Data.DataRow CreateStandardSurveyItemDataRow()
		{
			// The row takes the live table's schema but is not added to any table;
			// SyncTempSurveyDataSetWithListView later copies its values into rows of the rebuilt
			// temp set.
			return _DataSetLiveSurvey.Tables["SurveyItems"].NewRow();
		}
		
		/// <summary>
		/// returns a radio button data row
		/// </summary>
		private System.Data.DataRow CreateRadioButtonDataRow()
		{
			// Detached row in the RadioButtons schema, used only by buttonNew_Click for a new
			// radio choice.
			return _DataSetLiveSurvey.Tables["RadioButtons"].NewRow();
		}
		/// <summary>
		/// returns a check box item data row
		/// </summary>
		private System.Data.DataRow CreateCheckBoxDataRow()
		{
			// Detached row in the CheckBoxes schema, used only by buttonNew_Click for a new
			// checkbox choice.
			return _DataSetLiveSurvey.Tables["CheckBoxes"].NewRow();
		}

		/// <summary>
		/// get the ordinal references for fast column lookup in DataRow
		/// </summary>
		private void GetOrdinalValues(SurveyForm form)
		{
			// Ordinals come from a SurveyForm built over the dataset; this must run before any
			// ordinal property is read.
			this._standardSurveyID				= form.ColSurveyID;
			this._standardItemOrdinalDefaultValue	= form.ColPrePopulate;
			this._standardItemOrdinalFieldType		= form.ColFieldType;
			this._standardItemOrdinalID			= form.ColSurveyItemID;
			this._standardItemOrdinalIsEnabled		= form.ColLiveSurveyItem;
			this._standardItemOrdinalLabel			= form.ColFieldLabel;
			this._standardItemOrdinalRequired		= form.ColRequired;
			this._standardItemOrdinalSequence		= form.ColSequence;
			this._standardItemOrdinalToolTip		= form.ColToolTip;
			this._radioItemOrdinalID				= form.ColItemID_RB;
			this._radioItemOrdinalIsSelected		= form.ColSelected_RB;
			this._radioItemOrdinalLabel			= form.ColLabel_RB;
			this._radioItemOrdinalParentID			= form.ColSurveyItemsID_RB;
			this._radioItemOrdinalSequence			= form.ColSequence_RB;
			this._checkBoxItemOrdinalID			= form.ColItemID_CB;
			this._checkBoxItemOrdinalIsSelected	= form.ColSelected_CB;
			this._checkBoxItemOrdinalLabel			= form.ColLabel_CB;
			this._checkBoxItemOrdinalParentID		= form.ColSurveyItemsID_CB;
			this._checkBoxItemOrdinalSequence		= form.ColSequence_CB;	
		}
		#endregion

		#region property methods for dataset ordinal information
		/// <summary>
		/// These properties return what GetOrdinalValues last stored, so they read 0 until the
		/// form's first load.
		/// </summary>
		internal int StandardItemOrdinalSurveyID 
		{
			get{return this._standardSurveyID;}  
		}
		internal int StandardItemOrdinalDefaultValue 
		{
			get{return this._standardItemOrdinalDefaultValue;}  
		}
		internal int StandardItemOrdinalFieldType 
		{
			get{return this._standardItemOrdinalFieldType;}  
		}
		internal int StandardItemOrdinalID
		{
			get{return this._standardItemOrdinalID;}
		}
		internal int StandardItemOrdinalIsEnabled
		{
			get{return this._standardItemOrdinalIsEnabled;}
		}
		internal int StandardItemOrdinalLabel 
		{
			get{return this._standardItemOrdinalLabel;}
		}
		internal int StandardItemOrdinalRequired 
		{
			get{return this._standardItemOrdinalRequired;}
		}
		internal int StandardItemOrdinalSequence 
		{
			get{return this._standardItemOrdinalSequence;}
		}
		internal int StandardItemOrdinalToolTip 
		{
			get{return this._standardItemOrdinalToolTip;}
		}
		internal int RadioItemOrdinalID 
		{
			get{return this._radioItemOrdinalID;}
		}
		internal int RadioItemOrdinalIsSelected 
		{
			get{return this._radioItemOrdinalIsSelected;}
		}
		internal int RadioItemOrdinalLabel 
		{
			get{return this._radioItemOrdinalLabel;}
		}
		internal int RadioItemOrdinalParentID 
		{
			get{return this._radioItemOrdinalParentID;}
		}
		internal int RadioItemOrdinalSequence 
		{
			get{return this._radioItemOrdinalSequence;}
		}
		internal int CheckBoxItemOrdinalID 
		{
			get{return this._checkBoxItemOrdinalID;}
		}
		internal int CheckBoxItemOrdinalIsSelected 
		{
			get{return this._checkBoxItemOrdinalIsSelected;}
		}
		internal int CheckBoxItemOrdinalLabel 
		{
			get{return this._checkBoxItemOrdinalLabel;}
		}
		internal int CheckBoxItemOrdinalParentID 
		{
			get{return this._checkBoxItemOrdinalParentID;}
		}
		internal int CheckBoxItemOrdinalSequence 
		{
			get{return this._checkBoxItemOrdinalSequence;}
		}
		#endregion
		/// <summary>
		/// given a listview and a dataset creates the items in the list view
		/// </summary>
		private void LoadSurveyDataSet(ListView listView, System.Data.DataSet dsSurvey)
		{
			// The SurveyForm is built only to obtain column ordinals and is then dropped.
			SurveyForm form = new SurveyForm(_SurveyType,dsSurvey); 
			GetOrdinalValues(form);
			form= null;
			System.Data.DataTable dtSurveyItems = dsSurvey.Tables["SurveyItems"];
			System.Data.DataTable dtRadioButtons = dsSurvey.Tables["RadioButtons"];
			System.Data.DataTable dtCheckBoxes = dsSurvey.Tables["CheckBoxes"];

			// Clearing first lets the method run again on the same list, as it does after a
			// replace.
			listView.Items.Clear();
			// An empty survey still gets one line so the tab is not blank.
			if(dtSurveyItems.Rows.Count == 0)
			{
				// Its null DataRow is how the rest of the form spots this line: Edit is disabled
				// for it, an insert replaces it, and the sync refuses to save it.
				ListViewItem item = CreateListViewItem("No survey items found.  Survey will not function properly with out at least one item.","","","","","",false,new SurveyItemInfo(false,false,null));
				listView.Items.Add(item);
			}
			else
			{
				foreach(DataRow rowItem in dtSurveyItems.Rows)
				{
					// The casts expect non-null Label, Required, Sequence, FieldType and IsEnabled
					// columns; only DefaultValue and ToolTip are checked for DBNull and shown as
					// empty.
					int iid				= (int)rowItem[StandardItemOrdinalID];
					string label			= (string)rowItem[StandardItemOrdinalLabel];
					bool required			= (bool)rowItem[StandardItemOrdinalRequired];
					int sequence			= (int)rowItem[StandardItemOrdinalSequence];
					ChatSurveyFieldType iType	= (ChatSurveyFieldType)rowItem[StandardItemOrdinalFieldType];
					string defaultValue		= (System.DBNull.Value == rowItem[StandardItemOrdinalDefaultValue])?"":(string)rowItem[StandardItemOrdinalDefaultValue];
					string toolTip			= (System.DBNull.Value == rowItem[StandardItemOrdinalToolTip])?"":(string)rowItem[StandardItemOrdinalToolTip];
					bool isEnabled			= (bool)rowItem[StandardItemOrdinalIsEnabled];
					// Each row overwrites _surveyID, so the last row's survey ID is what new rows
					// from buttonNew_Click receive.
					this._surveyID			= (int)rowItem[StandardItemOrdinalSurveyID]; 
					System.Diagnostics.Trace.WriteLine(string.Format("LoadSurveyDataSet - reading survey id of {0}",rowItem[this._standardSurveyID]));
					// Field types with no case here add no line, and because the sync rebuilds the
					// set from the New tab's lines, such items would not be kept through a
					// replace.
					switch(iType)
					{
						// The visitor's name and e-mail fields are listed like text fields, so a replaced survey keeps them.
						case ChatSurveyFieldType.VisitorName:
						case ChatSurveyFieldType.VisitorEmailAddress:
						case ChatSurveyFieldType.String:
						{
							ListViewItem item = CreateListViewItem(iType.ToString(),label,(required?"Yes":"No"),defaultValue,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							break;
						}
						case ChatSurveyFieldType.CheckBox:
						{
							// Group parents pass null for Default Value, which shows as "Not
							// Applicable"; their children are listed directly below them.
							ListViewItem item = CreateListViewItem(iType.ToString(),label,((required)?"Yes":"No"),null,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							int counter = 0;
							// Children are matched by parent ID over the whole child table and
							// appear in the table's row order, not sorted by Sequence.
							foreach(DataRow rowChild in dtCheckBoxes.Rows)
							{
								if(iid == (int)rowChild[this._checkBoxItemOrdinalParentID])
								{
									// A child shows its IsSelected flag as "Selected" or "Not
									// Selected" in the Default Value column; Required, Tool Tip
									// and Enabled show "Not Applicable".
									ListViewItem itemChild = CreateListViewItem(ChatSurveyFieldType.CheckBoxItem.ToString(),(string)rowChild[this._checkBoxItemOrdinalLabel],null,
										((bool)rowChild[this._checkBoxItemOrdinalIsSelected])?"Selected":"Not Selected",null,null,true,new SurveyItemInfo(true,false,rowChild));
									listView.Items.Add(itemChild);
									counter++;
								}
							}
							// A group with no children gets a sub-item placeholder so the group is
							// still visible; the sync rejects it until a real child is added.
							if(0 == counter)
							{
								ListViewItem itemChild = CreateListViewItem("No Checkbox items found","N/A","N/A","N/A","N/A","N/A",true,new SurveyItemInfo(true,true,null));
								listView.Items.Add(itemChild);
							}
							break;
						}
						case ChatSurveyFieldType.RadioButton:
						{
							ListViewItem item = CreateListViewItem(iType.ToString(),label,((required)?"Yes":"No"),null,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							int counter = 0;
							foreach(DataRow rowChild in dtRadioButtons.Rows)
							{
								if(iid == (int)rowChild[this._radioItemOrdinalParentID])
								{
									ListViewItem itemChild = CreateListViewItem(ChatSurveyFieldType.RadioButtonItem.ToString(),(string)rowChild[this._radioItemOrdinalLabel],null,
										((bool)rowChild[this._radioItemOrdinalIsSelected])?"Selected":"Not Selected",null,null,true,new SurveyItemInfo(true,false,rowChild));
									listView.Items.Add(itemChild);
									counter++;
								}
							}
							if(0 == counter)
							{
								// Same placeholder as for checkbox groups, with its own wording.
								ListViewItem itemChild = CreateListViewItem("No Radiobutton items found","N/A","N/A","N/A","N/A","N/A",true,new SurveyItemInfo(true,true,null));
								listView.Items.Add(itemChild);
							}
							break;
						}
						// A top-level CheckBoxItem is a single box; its checked state lives in the
						// DefaultValue text as "Selected" or "Not Selected", as buttonNew_Click
						// writes it.
						case ChatSurveyFieldType.CheckBoxItem:
						{
							ListViewItem item = CreateListViewItem(iType.ToString(),label,((required)?"Yes":"No"),defaultValue,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							break;
						}
						case ChatSurveyFieldType.Paragraph:
						{
							ListViewItem item = CreateListViewItem(iType.ToString(),label,((required)?"Yes":"No"),defaultValue,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							break;
						}
						case ChatSurveyFieldType.DisplayText:
						{
							// DisplayText passes null, so its Default Value column reads "Not
							// Applicable".
							ListViewItem item = CreateListViewItem(iType.ToString(),label,((required)?"Yes":"No"),null,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							break;
						}
						case ChatSurveyFieldType.RichText:
						{
							ListViewItem item = CreateListViewItem(iType.ToString(),label,((required)?"Yes":"No"),defaultValue,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							break;
						}
						case ChatSurveyFieldType.Number:
						{
							ListViewItem item = CreateListViewItem(iType.ToString(),label,((required)?"Yes":"No"),defaultValue,toolTip,((isEnabled)?"Yes":"No"),false,new SurveyItemInfo(false,false,rowItem));
							listView.Items.Add(item);
							break;
						}
					}
				}
			}
		}

		private void listViewTempSurvey_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Runs on every selection change in the New tab and decides which of Edit, Up, Down,
			// Delete and Enable/Disable can be used; MultiSelect is off, so the count is 0 or 1.
			int selectedCount = listViewTempSurvey.SelectedItems.Count;
			if(1 == selectedCount)
			{
				int selectedIndex = listViewTempSurvey.SelectedIndices[0];
				int maxIndex = listViewTempSurvey.Items.Count-1;
				bool isSubItem = ((SurveyItemInfo)listViewTempSurvey.SelectedItems[0].Tag).IsSubItem;
				// Neither placeholder (no items, empty group) has a DataRow to edit.
				if(null == ((SurveyItemInfo)listViewTempSurvey.SelectedItems[0].Tag).DataRow)
					buttonEdit.Enabled = false;
				else
					buttonEdit.Enabled = true;
				#region UP ARROW INDICATOR LOGIC
				// Up rules: index 0 never moves; a sub item may move up only within its group, so
				// it is blocked when the line above is top-level, which is its own parent; a
				// top-level item may always move above the item or group before it.
				if(0 == selectedIndex)
				{
					buttonUp.Enabled = false;
				}
				else if(((SurveyItemInfo)listViewTempSurvey.Items[selectedIndex-1].Tag).IsSubItem)
				{
					buttonUp.Enabled = true;
				}
				else 
				{
					if(isSubItem)
						buttonUp.Enabled = false;
					else
						buttonUp.Enabled = true;
				}
				#endregion
				#region DOWN ARROW INDICATOR LOGIC
				// Down rules: the last line never moves; a sub item may move down only while the
				// next line is a sibling; a top-level item with children needs a top-level line
				// somewhere after its group to swap with.
				if(maxIndex == selectedIndex)
				{
					buttonDown.Enabled = false;
				}
				else if(((SurveyItemInfo)listViewTempSurvey.Items[selectedIndex+1].Tag).IsSubItem)
				{
					if(isSubItem)
						buttonDown.Enabled = true;
					else
					{
						//look ahead to see if there are any items called the next subItem
						int counter		= selectedIndex+1;
						bool foundItem	= false;
						// Scans past the selected group's children. Example: parent at 2, children
						// at 3 and 4, next parent at 5 gives foundItem true; a group that ends the
						// list leaves Down disabled, which GetCountToMoveDown relies on.
						while(counter <= maxIndex)
							if(!((SurveyItemInfo)listViewTempSurvey.Items[counter++].Tag).IsSubItem)
							{
								foundItem = true;
								break;
							}
						if(foundItem)
							buttonDown.Enabled = true;
						else
							buttonDown.Enabled = false;
					}
				}
				else 
				{
					// The next line is top-level here, so a sub item is the last child of its
					// group and cannot move down, while a top-level item swaps with the next item.
					if(isSubItem)
						buttonDown.Enabled = false;
					else
						buttonDown.Enabled = true;
				}
				#endregion
				// Delete is allowed on any single selection, placeholders included; GetGroupCount
				// then decides whether a whole group goes.
				buttonDelete.Enabled = true;
				buttonEnableToggle.Enabled = true;
			}
			else
			{
				// Edit is left as it was when nothing is selected; buttonEdit_Click checks for an
				// empty selection itself.
				buttonUp.Enabled = false;
				buttonDown.Enabled = false;
				buttonDelete.Enabled = false;
				buttonEnableToggle.Enabled = false;
			}
		}

		/// <summary>
		/// Returns how many places a line moves up: 1 for a sub item or for a top-level item after
		/// a plain item, otherwise the size of the group above. Example: a parent at 2, children at
		/// 3 and 4 and the selected item at 5 gives 3.
		/// </summary>
		private int GetCountToMoveUp(ListViewItem selectedItem)
		{
			ListView listView =this.listViewTempSurvey;
			int selectedIndex = selectedItem.Index;
			int moveUpCount = 0;
			SurveyItemInfo selectedInfo = (SurveyItemInfo)selectedItem.Tag;
			if(selectedInfo.IsSubItem) 
				moveUpCount = 1;
			else
			{
				//look up
				int counter = selectedIndex-1; //skip the currently selected index
				// Needs selectedIndex of at least 1, which the Up button's enabled state ensures.
				bool previousItemIsSubItem = ((SurveyItemInfo)listView.Items[counter].Tag).IsSubItem;
				if(previousItemIsSubItem)
				{
					
					// Counts the line just above, which the loop skips because counter is
					// decremented before it is read.
					moveUpCount++; //make sure you add one for self
					// The post-decrement makes the first read index selectedIndex-2; children are
					// counted until their parent is reached and counted too.
					while(0<=counter--)
					{
						if(((SurveyItemInfo)listView.Items[counter].Tag).IsSubItem)
							moveUpCount++;
						else
						{
							moveUpCount++;
							break;
						}
					}
				}
				else
					moveUpCount = 1;
			}
			return moveUpCount;
		}

		/// <summary>
		/// Returns how many places a line moves down: 1 for a sub item, otherwise the size of the
		/// group just below the selected one.
		/// </summary>
		private int GetCountToMoveDown(ListViewItem selectedItem)
		{
			ListView listView		= this.listViewTempSurvey;
			int selectedIndex		= selectedItem.Index;
			int maxIndex			= listView.Items.Count-1;
			SurveyItemInfo selectedInfo = (SurveyItemInfo)selectedItem.Tag;
			int moveDownCount = 0;
			if(selectedInfo.IsSubItem)
				moveDownCount = 1;
			else
			{
				int counter = selectedIndex + 1;
				bool nextItemIsSubItem = ((SurveyItemInfo)listView.Items[counter].Tag).IsSubItem;
				if(nextItemIsSubItem)
				{
					// counter is incremented before use, so the first read is selectedIndex+2,
					// past the child already seen. Example: parent at 2, children at 3 and 4, next
					// parent at 5 with a child at 6 gives 2. Down is enabled only when such a
					// later top-level line exists, so the loop stops on it.
					while(maxIndex >= counter++)
					{
						ListViewItem currentItem = listView.Items[counter];
						if(!((SurveyItemInfo)currentItem.Tag).IsSubItem)
						{
							moveDownCount = GetGroupCount(currentItem); //move down to group of the one you found
							break;
						}
						
					}
				}
				else
				{
					// The next line is a plain top-level item or a group parent, and its whole
					// group is skipped over.
					moveDownCount = GetGroupCount(listView.Items[counter]);
				}
			}
			return moveDownCount;
		}

		/// <summary>
		/// Counts the lines that travel together: 1 for a sub item, or a top-level line plus every
		/// sub item right after it, the empty-group placeholder included. Example: a parent at 2
		/// with children at 3 and 4 gives 3.
		/// </summary>
		private int GetGroupCount(ListViewItem selectedItem)
		{
			ListView listView	= this.listViewTempSurvey;
			int groupCount			= 0;
			SurveyItemInfo selectedInfo = (SurveyItemInfo)selectedItem.Tag;
			if(selectedInfo.IsSubItem)
				groupCount = 1;
			else
			{
				groupCount++;
				int counter		= selectedItem.Index+1;
				int maxIndex	= listView.Items.Count-1;
				while(counter <= maxIndex)
					if(((SurveyItemInfo)listView.Items[counter++].Tag).IsSubItem)
						groupCount++;
					else
						break;
			}
			return groupCount;
		}

		/// <summary>
		/// Moves the selected group above the preceding item or group by lifting its lines out and
		/// reinserting them in order. Example: group at 5-6 with moveUpCount 3: after removal the
		/// lines go to 5-3=2 and 5-2=3, and the group above shifts to 4-6.
		/// </summary>
		private void buttonUp_Click(object sender, System.EventArgs e)
		{
			ListView listView		= this.listViewTempSurvey;
			// Relies on exactly one selection; the button is enabled only then.
			ListViewItem selectedItem = listView.SelectedItems[0];
			int selectedIndex		= selectedItem.Index;
			int moveUpCount			= GetCountToMoveUp(selectedItem);
			int thisGroupCount		= GetGroupCount(selectedItem);
			ArrayList removedItems = new ArrayList();
			for(int i = 0; i < thisGroupCount; i++)
			{
				// RemoveAt uses the same index each time because the rest of the group slides up
				// into it.
				removedItems.Add(listView.Items[selectedIndex]);
				listView.Items.RemoveAt(selectedIndex);
			}
			foreach(ListViewItem item in removedItems)
				listView.Items.Insert(selectedIndex-moveUpCount--,item);
			listView.SelectedItems.Clear();
			// Reselecting the moved item raises SelectedIndexChanged, which recomputes the arrow
			// states for its new position.
			selectedItem.Selected = true;
		}

		/// <summary>
		/// Lifts the selected group out and reinserts it after the following group. Example: group
		/// at 2-4 with a next group of 2 lines: after removal the next group sits at 2-3, and the
		/// lines go to 4, 5 and 6.
		/// </summary>
		private void buttonDown_Click(object sender, System.EventArgs e)
		{
			ListView listView		= this.listViewTempSurvey;
			ListViewItem selectedItem = listView.SelectedItems[0];
			int selectedIndex		= selectedItem.Index;
			int maxIndex			= listView.Items.Count-1;
			// Both counts are taken before anything is removed, because GetCountToMoveDown reads
			// indexes that the removal would shift.
			int thisGroupCount		= GetGroupCount(selectedItem);
			int moveDownCount		= GetCountToMoveDown(selectedItem);
			ArrayList removedItems = new ArrayList();
			for(int i = 0; i < thisGroupCount; i++)
			{
				removedItems.Add(listView.Items[selectedIndex]);
				listView.Items.RemoveAt(selectedIndex);
			}
			foreach(ListViewItem item in removedItems)
				listView.Items.Insert(selectedIndex+moveDownCount++,item);
			listView.SelectedItems.Clear();
			selectedItem.Selected = true;
		}

		/// <summary>
		/// Deletes from the list view only; since the sync rebuilds the temp set from the lines
		/// that remain, the deleted rows are gone from the next preview or replace.
		/// </summary>
		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			ListView listView  = this.listViewTempSurvey;
			ListViewItem selectedItem	= listView.SelectedItems[0];
			// A selected group parent takes all its children with it; a selected child removes
			// only itself, which can leave its group with no children and no placeholder, a state
			// the sync rejects.
			int groupCount		= GetGroupCount(selectedItem); //start with selected count
			int selectedIndex		= selectedItem.Index;
			bool deleteConfirmed = false;
			string confirmMessage = null;
			if(this.checkBoxConfirmDelete.Checked)
			{
				// The group wording is used whenever more than one line will be removed.
				if(1 < groupCount)
					confirmMessage = "You are about to delete a survey group and all of its child items do you wish to continue?";
				else
					confirmMessage = "You are about to delete a survey item do you wish to continue?";
				if(DialogResult.OK == MessageBox.Show(confirmMessage,"Are you sure?",MessageBoxButtons.OKCancel,MessageBoxIcon.Question))
					deleteConfirmed = true;
			}
			else 
				deleteConfirmed = true;
			if(deleteConfirmed)
			{
				for(int i = 1; i <= groupCount; i++)
					listView.Items.RemoveAt(selectedIndex);
				// Selecting the first remaining line keeps a selection ready for the next action.
				if(0 < listView.Items.Count) //select the first item if you can
					listView.Items[0].Selected = true;
			}
		}

		private string GetStringFromDataRowValue(object value)
		{
			// DBNull becomes empty text; any other non-string value comes back as null because of
			// the as cast.
			return (System.DBNull.Value == value)?"":value as string;
		}

		/// <summary>
		/// Opens ManageSurveysInsertNewItem filled from the selected line's DataRow, then on OK
		/// writes the results into that same row and its cells. The row belongs to the temp set or
		/// was made by buttonNew_Click, so the Current tab is untouched.
		/// </summary>
		private void buttonEdit_Click(object sender, System.EventArgs e)
		{
			ListView listView = this.listViewTempSurvey;
			if(0 == listView.SelectedItems.Count)
				MessageBox.Show("A survey item must be selected to edit","Make a selection",MessageBoxButtons.OK,MessageBoxIcon.Information);
			else
			{
				ListViewItem selectedItem = listView.SelectedItems[0];
				ChatSurveyFieldType selectedItemType = 0;
				SurveyItemInfo selectedInfo = (SurveyItemInfo)selectedItem.Tag;
				bool isSubItem = selectedInfo.IsSubItem;
				System.Data.DataRow dataRow = selectedInfo.DataRow;
				// A child's own row has no field type, so the type comes from the nearest
				// top-level line above, mapped to the matching item type.
				if(isSubItem)
				{
					//search backwards in index until you find a master item
					int counter = selectedItem.Index;
					bool notFound = true;
					while(notFound)
					{
						// Pre-decrement: the first line examined is the one above the selection,
						// and the loop relies on a top-level line existing above every sub item.
						SurveyItemInfo currentInfo = (SurveyItemInfo)listView.Items[--counter].Tag;
						if(!currentInfo.IsSubItem)
						{
							selectedItemType = (ChatSurveyFieldType)currentInfo.DataRow[this.StandardItemOrdinalFieldType];
							switch(selectedItemType)
							{
								case ChatSurveyFieldType.RadioButton:
									selectedItemType = ChatSurveyFieldType.RadioButtonItem;
									break;
								case ChatSurveyFieldType.CheckBox:
									selectedItemType = ChatSurveyFieldType.CheckBoxItem;
									break;
							}
							notFound = false;
						}
					}
				}
				else
					selectedItemType = (ChatSurveyFieldType)dataRow[this.StandardItemOrdinalFieldType];
				ManageSurveysInsertNewItem newItem = new ManageSurveysInsertNewItem(selectedItemType,isSubItem,true);
				// Types with no case here, such as the visitor name and e-mail fields, open the
				// dialog without values and have nothing written back on OK.
				switch(selectedItemType)
				{
					case ChatSurveyFieldType.CheckBoxItem:
						// A checkbox child edits its CheckBoxes row; a top-level CheckBoxItem
						// edits a SurveyItems row whose checked state is the DefaultValue text
						// "Selected", compared without regard to case.
						if(isSubItem)
						{
							newItem.CreatedItemCheckBoxLabel = (string)dataRow[this.CheckBoxItemOrdinalLabel];
							newItem.CreatedItemCheckBoxChecked = (bool)dataRow[this.CheckBoxItemOrdinalIsSelected];
						}
						else
						{
							newItem.CreatedItemStandardLabel = (string)dataRow[this.StandardItemOrdinalLabel];
							newItem.CreatedItemStandardChecked = (string.Compare(this.GetStringFromDataRowValue(dataRow[this.StandardItemOrdinalDefaultValue]),"Selected",true)==0);
							newItem.CreatedItemStandardToolTip = this.GetStringFromDataRowValue(dataRow[this.StandardItemOrdinalToolTip]);
						}
						break;
					case ChatSurveyFieldType.DisplayText:
						newItem.CreatedItemStandardLabel = (string)dataRow[this.StandardItemOrdinalLabel];
						newItem.CreatedItemStandardToolTip = this.GetStringFromDataRowValue(dataRow[this.StandardItemOrdinalToolTip]);
						break;
					case ChatSurveyFieldType.Paragraph:
					case ChatSurveyFieldType.String:
					case ChatSurveyFieldType.Number:
					case ChatSurveyFieldType.RichText:
						newItem.CreatedItemStandardLabel = (string)dataRow[this.StandardItemOrdinalLabel];
						newItem.CreatedItemStandardDefaultValue = this.GetStringFromDataRowValue(dataRow[this.StandardItemOrdinalDefaultValue]);
						newItem.CreatedItemStandardRequired = (bool)dataRow[this.StandardItemOrdinalRequired];
						newItem.CreatedItemStandardToolTip = this.GetStringFromDataRowValue(dataRow[this.StandardItemOrdinalToolTip]);
						break;
					case ChatSurveyFieldType.CheckBox:
					case ChatSurveyFieldType.RadioButton:
						newItem.CreatedItemStandardLabel = (string)dataRow[this.StandardItemOrdinalLabel];
						newItem.CreatedItemStandardRequired = (bool)dataRow[this.StandardItemOrdinalRequired];
						newItem.CreatedItemStandardToolTip = this.GetStringFromDataRowValue(dataRow[this.StandardItemOrdinalToolTip]);
						break;
					case ChatSurveyFieldType.RadioButtonItem:
						newItem.CreatedItemRadioButtonLabel = (string)dataRow[this.RadioItemOrdinalLabel];
						newItem.CreatedItemRadioButtonChecked = (bool)dataRow[this.RadioItemOrdinalIsSelected];
						break;
				}
				// Cancel leaves both the DataRow and the list line unchanged.
				if(newItem.ShowDialog()==DialogResult.OK)
				{
					switch(selectedItemType)
					{
						case ChatSurveyFieldType.CheckBoxItem:
							if(isSubItem)
							{
								dataRow[this.CheckBoxItemOrdinalLabel] = newItem.CreatedItemCheckBoxLabel;
								dataRow[this.CheckBoxItemOrdinalIsSelected] = newItem.CreatedItemCheckBoxChecked;
								// Cell indexes come from listViewColumns and match the layout
								// built by CreateListViewItem.
								selectedItem.SubItems[(int)listViewColumns.Label].Text = newItem.CreatedItemCheckBoxLabel;
								selectedItem.SubItems[(int)listViewColumns.DefaultValue].Text = (newItem.CreatedItemCheckBoxChecked)?"Selected":"Not Selected";
							}
							else
							{
								dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
								// Written back in the same text form that LoadSurveyDataSet and
								// buttonNew_Click use for a standalone checkbox.
								dataRow[this.StandardItemOrdinalDefaultValue] = (newItem.CreatedItemStandardChecked)?"Selected":"Not Selected";
								dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
								selectedItem.SubItems[(int)listViewColumns.Label].Text = newItem.CreatedItemStandardLabel;
								selectedItem.SubItems[(int)listViewColumns.DefaultValue].Text = (newItem.CreatedItemStandardChecked)?"Selected":"Not Selected";
								selectedItem.SubItems[(int)listViewColumns.ToolTip].Text = newItem.CreatedItemStandardToolTip;
							}
							break;
						case ChatSurveyFieldType.DisplayText:
							dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
							dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
							selectedItem.SubItems[(int)listViewColumns.Label].Text = newItem.CreatedItemStandardLabel;
							selectedItem.SubItems[(int)listViewColumns.ToolTip].Text = newItem.CreatedItemStandardToolTip;
							break;
						case ChatSurveyFieldType.CheckBox:
						case ChatSurveyFieldType.RadioButton:
							dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
							dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
							dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
							selectedItem.SubItems[(int)listViewColumns.Label].Text = newItem.CreatedItemStandardLabel;
							selectedItem.SubItems[(int)listViewColumns.Required].Text = (newItem.CreatedItemStandardRequired)?"Yes":"No";
							selectedItem.SubItems[(int)listViewColumns.ToolTip].Text = newItem.CreatedItemStandardToolTip;
							break;
						case ChatSurveyFieldType.Paragraph:
						case ChatSurveyFieldType.String:
						case ChatSurveyFieldType.Number:
						case ChatSurveyFieldType.RichText:
							dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
							dataRow[this.StandardItemOrdinalDefaultValue] = newItem.CreatedItemStandardDefaultValue;
							dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
							dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
							selectedItem.SubItems[(int)listViewColumns.Label].Text = newItem.CreatedItemStandardLabel;
							selectedItem.SubItems[(int)listViewColumns.DefaultValue].Text = newItem.CreatedItemStandardDefaultValue;
							selectedItem.SubItems[(int)listViewColumns.Required].Text = (newItem.CreatedItemStandardRequired)?"Yes":"No";
							selectedItem.SubItems[(int)listViewColumns.ToolTip].Text = newItem.CreatedItemStandardToolTip;
							break;
						case ChatSurveyFieldType.RadioButtonItem:
						{
							dataRow[this.RadioItemOrdinalLabel] = newItem.CreatedItemRadioButtonLabel;
							dataRow[this.RadioItemOrdinalIsSelected] = newItem.CreatedItemRadioButtonChecked;
							selectedItem.SubItems[(int)listViewColumns.Label].Text = newItem.CreatedItemRadioButtonLabel;
							selectedItem.SubItems[(int)listViewColumns.DefaultValue].Text = (newItem.CreatedItemRadioButtonChecked)?"Selected":"Not Selected";
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Chooses the dialog's starting type from the selection: the field type of a selected
		/// top-level line, or the item type of a selected child's group. On OK it builds a detached
		/// row from the live schema and places a matching line where the dialog's insert choice
		/// says.
		/// </summary>
		private void buttonNew_Click(object sender, System.EventArgs e)
		{
			ListView listView			= this.listViewTempSurvey;
			// Stays 0 when nothing is selected or when the no-items placeholder is selected.
			ChatSurveyFieldType selectedType	= 0;
			bool selectedIsSubItem = false;
			if(0 < listView.SelectedItems.Count)
			{
				ListViewItem selectedItem = listView.SelectedItems[0];
				SurveyItemInfo selectedInfo = (SurveyItemInfo)selectedItem.Tag;
				selectedIsSubItem = selectedInfo.IsSubItem;
				if(!selectedIsSubItem)
				{
					System.Data.DataRow dataRow = selectedInfo.DataRow;
					// The no-items placeholder has no DataRow: the dialog opens as with no selection.
					if(null != dataRow)
						selectedType = (ChatSurveyFieldType)dataRow[this.StandardItemOrdinalFieldType];
				}
				else
				{
					//search backwards in index until you find a master item
					int counter = selectedItem.Index;
					bool notFound = true;
					while(notFound)
					{
						// Same backward search as in buttonEdit_Click, mapping a group type to its
						// item type.
						SurveyItemInfo currentInfo = (SurveyItemInfo)listView.Items[--counter].Tag;
						if(!currentInfo.IsSubItem)
						{
							selectedType = (ChatSurveyFieldType)currentInfo.DataRow[this.StandardItemOrdinalFieldType];
							switch(selectedType)
							{
								case ChatSurveyFieldType.RadioButton:
									selectedType = ChatSurveyFieldType.RadioButtonItem;
									break;
								case ChatSurveyFieldType.CheckBox:
									selectedType = ChatSurveyFieldType.CheckBoxItem;
									break;
							}
							notFound = false;
						}
					}
				}
			}
			ManageSurveysInsertNewItem newItem = new ManageSurveysInsertNewItem(selectedType,selectedIsSubItem,false);
			if(newItem.ShowDialog() == DialogResult.OK)
			{
				switch(newItem.CreatedItemType)
				{
					case ChatSurveyFieldType.CheckBoxItem:
					{
						if(newItem.IsCreatedItemSubItem)
						{
							System.Data.DataRow dataRow = this.CreateCheckBoxDataRow();
							// ID, parent ID and sequence are set to 0 here;
							// SyncTempSurveyDataSetWithListView assigns the real values from list
							// position.
							dataRow[this.CheckBoxItemOrdinalID] = 0;
							dataRow[this.CheckBoxItemOrdinalIsSelected] = newItem.CreatedItemCheckBoxChecked;
							dataRow[this.CheckBoxItemOrdinalLabel] = newItem.CreatedItemCheckBoxLabel;
							dataRow[this.CheckBoxItemOrdinalParentID] = 0;
							dataRow[this.CheckBoxItemOrdinalSequence] = 0;
							ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemCheckBoxLabel,null,(newItem.CreatedItemCheckBoxChecked)?"Selected":"Not Selected",null,null,true,new SurveyItemInfo(true,false,dataRow));
							InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						}
						else
						{
							System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
							// New top-level rows take the survey ID of the last loaded item row.
							dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
							dataRow[this.StandardItemOrdinalID] = 0;
							dataRow[this.StandardItemOrdinalSequence] = 0;
							dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
							dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
							// A standalone checkbox stores its checked state as text in
							// DefaultValue and is never required.
							dataRow[this.StandardItemOrdinalDefaultValue] = (newItem.CreatedItemStandardChecked)?"Selected":"Not Selected";
							dataRow[this.StandardItemOrdinalRequired] = false;
							dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
							dataRow[this.StandardItemOrdinalIsEnabled] = true;
							ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,null,(newItem.CreatedItemStandardChecked)?"Selected":"Not Selected",newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
							InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						}
						break;
					}
					case ChatSurveyFieldType.CheckBox:
					{
						System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
						dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
						dataRow[this.StandardItemOrdinalID] = 0;
						dataRow[this.StandardItemOrdinalSequence] = 0;
						dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
						dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
						// Groups get an empty default; their choices are separate child rows.
						dataRow[this.StandardItemOrdinalDefaultValue] = "";
						dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
						dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
						dataRow[this.StandardItemOrdinalIsEnabled] = true;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,(newItem.CreatedItemStandardRequired)?"Yes":"No",null,newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
					case ChatSurveyFieldType.DisplayText:
					{
						System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
						dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
						dataRow[this.StandardItemOrdinalID] = 0;
						dataRow[this.StandardItemOrdinalSequence] = 0;
						dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
						dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
						dataRow[this.StandardItemOrdinalDefaultValue] = "";
						// Display text is never required and has no default.
						dataRow[this.StandardItemOrdinalRequired] = false;
						dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
						dataRow[this.StandardItemOrdinalIsEnabled] = true;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,null,null,newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
					case ChatSurveyFieldType.RadioButton:
					{
						System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
						dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
						dataRow[this.StandardItemOrdinalID] = 0;
						dataRow[this.StandardItemOrdinalSequence] = 0;
						dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
						dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
						dataRow[this.StandardItemOrdinalDefaultValue] = "";
						dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
						dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
						dataRow[this.StandardItemOrdinalIsEnabled] = true;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,(newItem.CreatedItemStandardRequired)?"Yes":"No",null,newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
					case ChatSurveyFieldType.RadioButtonItem:
					{
						// A new radio choice is not tied to any parent yet; the sync links it to
						// the nearest group line above wherever the insert places it.
						System.Data.DataRow dataRow = this.CreateRadioButtonDataRow();
						dataRow[this.RadioItemOrdinalID] = 0;
						dataRow[this.RadioItemOrdinalIsSelected] = newItem.CreatedItemRadioButtonChecked;
						dataRow[this.RadioItemOrdinalLabel] = newItem.CreatedItemRadioButtonLabel;
						dataRow[this.RadioItemOrdinalParentID] = 0;
						dataRow[this.RadioItemOrdinalSequence] = 0;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemRadioButtonLabel,null,(newItem.CreatedItemRadioButtonChecked)?"Selected":"Not Selected",null,null,true,new SurveyItemInfo(true,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
					case ChatSurveyFieldType.String:
					{
						System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
						dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
						dataRow[this.StandardItemOrdinalID] = 0;
						dataRow[this.StandardItemOrdinalSequence] = 0;
						dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
						dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
						// Text, paragraph, rich text and number items all keep the dialog's
						// default value, required flag and tool tip in the same way.
						dataRow[this.StandardItemOrdinalDefaultValue] = newItem.CreatedItemStandardDefaultValue;
						dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
						dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
						dataRow[this.StandardItemOrdinalIsEnabled] = true;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,(newItem.CreatedItemStandardRequired)?"Yes":"No",newItem.CreatedItemStandardDefaultValue,newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
					case ChatSurveyFieldType.Paragraph:
					{
						System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
						dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
						dataRow[this.StandardItemOrdinalID] = 0;
						dataRow[this.StandardItemOrdinalSequence] = 0;
						dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
						dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
						dataRow[this.StandardItemOrdinalDefaultValue] = newItem.CreatedItemStandardDefaultValue;
						dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
						dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
						dataRow[this.StandardItemOrdinalIsEnabled] = true;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,(newItem.CreatedItemStandardRequired)?"Yes":"No",newItem.CreatedItemStandardDefaultValue,newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
					case ChatSurveyFieldType.RichText:
					{
						System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
						dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
						dataRow[this.StandardItemOrdinalID] = 0;
						dataRow[this.StandardItemOrdinalSequence] = 0;
						dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
						dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
						dataRow[this.StandardItemOrdinalDefaultValue] = newItem.CreatedItemStandardDefaultValue;
						dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
						dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
						dataRow[this.StandardItemOrdinalIsEnabled] = true;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,(newItem.CreatedItemStandardRequired)?"Yes":"No",newItem.CreatedItemStandardDefaultValue,newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
					case ChatSurveyFieldType.Number:
					{
						System.Data.DataRow dataRow = this.CreateStandardSurveyItemDataRow();
						dataRow[this.StandardItemOrdinalSurveyID] = this._surveyID;
						dataRow[this.StandardItemOrdinalID] = 0;
						dataRow[this.StandardItemOrdinalSequence] = 0;
						dataRow[this.StandardItemOrdinalFieldType] = (int)newItem.CreatedItemType;
						dataRow[this.StandardItemOrdinalLabel] = newItem.CreatedItemStandardLabel;
						dataRow[this.StandardItemOrdinalDefaultValue] = newItem.CreatedItemStandardDefaultValue;
						dataRow[this.StandardItemOrdinalRequired] = newItem.CreatedItemStandardRequired;
						dataRow[this.StandardItemOrdinalToolTip] = newItem.CreatedItemStandardToolTip;
						dataRow[this.StandardItemOrdinalIsEnabled] = true;
						ListViewItem item = CreateListViewItem(newItem.CreatedItemType.ToString(),newItem.CreatedItemStandardLabel,(newItem.CreatedItemStandardRequired)?"Yes":"No",newItem.CreatedItemStandardDefaultValue,newItem.CreatedItemStandardToolTip,"Yes",false,new SurveyItemInfo(false,false,dataRow));
						InsertCreatedItemIntoListView(item,newItem.CreatedItemInsertType);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Places a new line according to the dialog's insert choice, first removing a placeholder
		/// that the new line replaces. maxIndex is taken before any removal.
		/// </summary>
		private void InsertCreatedItemIntoListView(ListViewItem newItem, ManageSurveysInsertNewItem.NewItemInsertType insertType)
		{
			ListView listView = this.listViewTempSurvey;
			int maxIndex = listView.Items.Count-1;
			switch(insertType)
			{
				case ManageSurveysInsertNewItem.NewItemInsertType.Top:
					// A list holding one line with no DataRow is treated as the no-items
					// placeholder and replaced.
					if(1 == listView.Items.Count && null == ((SurveyItemInfo)listView.Items[0].Tag).DataRow)
						listView.Items.RemoveAt(0);
					listView.Items.Insert(0,newItem);
					break;
				case ManageSurveysInsertNewItem.NewItemInsertType.Bottom:
					if(1 == listView.Items.Count && null == ((SurveyItemInfo)listView.Items[0].Tag).DataRow)
						listView.Items.RemoveAt(0);
					listView.Items.Add(newItem);
					break;
				case ManageSurveysInsertNewItem.NewItemInsertType.AboveSelected:
					if(1 == listView.Items.Count && null == ((SurveyItemInfo)listView.Items[0].Tag).DataRow)
					{
						listView.Items.RemoveAt(0);
						listView.Items.Add(newItem);
					}
					else
						if(((SurveyItemInfo)listView.Items[listView.SelectedIndices[0]].Tag).IsEmptySubItemList)
					{
						int counter = listView.SelectedIndices[0];
						listView.Items.RemoveAt(counter); 
						if(maxIndex == counter)
							listView.Items.Add(newItem);
						else
							listView.Items.Insert(counter,newItem);
					}
					else
						listView.Items.Insert(listView.SelectedIndices[0],newItem);
					break;
				case ManageSurveysInsertNewItem.NewItemInsertType.AddChild:
					bool inserted = false;
					ListViewItem selectedItem = listView.SelectedItems[0];
					// AddChild adds after the selected group's existing children: the scan stops
					// at the next top-level line and inserts before it. Starting on the selected
					// line is allowed because the selectedItem test skips the group's own parent.
					for(int i = listView.SelectedIndices[0]; i <= maxIndex ;i++)
					{
						ListViewItem currentItem = listView.Items[i];
						if(!((SurveyItemInfo)currentItem.Tag).IsSubItem && selectedItem != currentItem)
						{
							listView.Items.Insert(i,newItem);
							inserted = true;
							break;
						}
						else if(((SurveyItemInfo)currentItem.Tag).IsEmptySubItemList)
						{
							listView.Items.RemoveAt(i);
							// When the removed placeholder was the last line (i equals maxIndex),
							// nothing is inserted here and the Add below puts the item in its
							// place at the end.
							if(maxIndex > i)
							{
								listView.Items.Insert(i,newItem);
								inserted = true;
							}
							break;
						}
					}
					// No later top-level line was found, so the group runs to the end of the list
					// and the item goes last.
					if(!inserted)
						listView.Items.Add(newItem);
					break;
			}
		}

		private ListViewItem CreateListViewItem(string type, string label, string required, 
			string defaultValue, string toolTip, string enabled, bool isSubItem, SurveyItemInfo itemInfo)
		{
			// Builds a line whose cells follow listViewColumns, and any null cell shows "Not
			// Applicable". Sub items get five leading spaces in the Type text as indentation.
			string notApplicable	= "Not Applicable";
			type = string.Format("{0}{1}",(isSubItem)?"     ":"",type);
			ListViewItem item = new ListViewItem(type);
			item.SubItems.Add(label);
			item.SubItems.Add((required == null)?notApplicable:required);
			item.SubItems.Add((defaultValue == null)?notApplicable:defaultValue);
			item.SubItems.Add((toolTip == null)?notApplicable:toolTip);
			item.SubItems.Add((enabled == null)?notApplicable:enabled);
			// The Tag is what every other handler uses to find the row and to tell parents,
			// children and placeholders apart.
			item.Tag = itemInfo;
			return item;
		}

		/// <summary>
		/// Rebuilds the temp set from the New tab's lines in display order, throwing
		/// InvalidOperationException when the layout cannot be saved. Example: String, then
		/// RadioButton with two choices, then CheckBox with one gives items 1 to 3, radio rows with
		/// parent 2 and sequences 1 and 2, and one checkbox row with parent 3.
		/// </summary>
		private void SyncTempSurveyDataSetWithListView()
		{
			// An empty list, or one holding only the no-items placeholder, cannot be saved.
			if(0 == listViewTempSurvey.Items.Count || 1 == listViewTempSurvey.Items.Count && null == ((SurveyItemInfo)listViewTempSurvey.Items[0].Tag).DataRow)
				throw new System.InvalidOperationException("The Survey must contain at least one Survey Item.");
			// Clone copies the schema without rows, so only what the list shows is saved;
			// _DataSetTempSurvey is replaced only after the whole rebuild succeeds.
			System.Data.DataSet temp = _DataSetTempSurvey.Clone();
			System.Data.DataTable surveyTable	= temp.Tables["SurveyItems"];
			System.Data.DataTable radioTable	= temp.Tables["RadioButtons"];
			System.Data.DataTable checkBoxTable = temp.Tables["CheckBoxes"];
			int parentID					= 0; 
			int childID						= 0;
			ChatSurveyFieldType typeOfLastParent	= 0;
			foreach(ListViewItem item in listViewTempSurvey.Items)
			{
				SurveyItemInfo info = (SurveyItemInfo)item.Tag;
				bool isSubItem		= info.IsSubItem;
				System.Data.DataRow	dataRow	= info.DataRow;
				if(!isSubItem)
				{
					// If typeOfLastParent still holds a group type, the previous group had no
					// children.
					if(0 < item.Index)
						if(ChatSurveyFieldType.RadioButton == typeOfLastParent ||
							ChatSurveyFieldType.CheckBox == typeOfLastParent)
							throw new System.InvalidOperationException("Survey items of type group must have child items.");
					// Child sequences restart at 1 for each top-level line.
					childID = 0;
					System.Data.DataRow newRow			= surveyTable.NewRow();
					// Top-level lines are numbered 1, 2, 3... in list order, and the same number
					// serves as both Sequence and ID.
					newRow[this.StandardItemOrdinalSequence]		= ++parentID;
					newRow[this.StandardItemOrdinalID]			= parentID;
					// The remaining values come from the line's own DataRow, whether it was loaded
					// or made by buttonNew_Click.
					newRow[this.StandardItemOrdinalSurveyID]		= dataRow[this.StandardItemOrdinalSurveyID];
					newRow[this.StandardItemOrdinalDefaultValue]	= dataRow[this.StandardItemOrdinalDefaultValue];
					newRow[this.StandardItemOrdinalFieldType]		= dataRow[this.StandardItemOrdinalFieldType];
					newRow[this.StandardItemOrdinalIsEnabled]		= dataRow[this.StandardItemOrdinalIsEnabled];
					newRow[this.StandardItemOrdinalLabel]		= dataRow[this.StandardItemOrdinalLabel];
					newRow[this.StandardItemOrdinalRequired]		= dataRow[this.StandardItemOrdinalRequired];
					newRow[this.StandardItemOrdinalToolTip]		= dataRow[this.StandardItemOrdinalToolTip];
					surveyTable.Rows.Add(newRow);
					typeOfLastParent = (ChatSurveyFieldType)(int)newRow[this.StandardItemOrdinalFieldType];
				}
				else if(info.IsEmptySubItemList)
					throw new System.InvalidOperationException("Survey items of type group must have child items.");
				else
				{
					// The last parent's type chooses the child table. After the first child,
					// typeOfLastParent becomes the item type, which passes the empty-group checks
					// and still routes later siblings to the same table; a child after any other
					// type is rejected.
					switch(typeOfLastParent)
					{
						case ChatSurveyFieldType.CheckBox:
						case ChatSurveyFieldType.CheckBoxItem:
						{
							System.Data.DataRow newRow					= checkBoxTable.NewRow();
							newRow[this.CheckBoxItemOrdinalID]				= 0;
							newRow[this.CheckBoxItemOrdinalIsSelected]		= dataRow[this.CheckBoxItemOrdinalIsSelected];
							newRow[this.CheckBoxItemOrdinalLabel]			= dataRow[this.CheckBoxItemOrdinalLabel];
							// Links the child to the number just given to its parent above.
							newRow[this.CheckBoxItemOrdinalParentID]		= parentID;
							newRow[this.CheckBoxItemOrdinalSequence]		= ++childID;
							checkBoxTable.Rows.Add(newRow);
							typeOfLastParent = ChatSurveyFieldType.CheckBoxItem;
							break;
						}
						case ChatSurveyFieldType.RadioButton:
						case ChatSurveyFieldType.RadioButtonItem:
						{
							System.Data.DataRow newRow					= radioTable.NewRow();
							newRow[this.RadioItemOrdinalID]				= 0;
							newRow[this.RadioItemOrdinalIsSelected]		= dataRow[this.RadioItemOrdinalIsSelected];
							newRow[this.RadioItemOrdinalLabel]			= dataRow[this.RadioItemOrdinalLabel];
							newRow[this.RadioItemOrdinalParentID]		= parentID;
							newRow[this.RadioItemOrdinalSequence]		= ++childID;
							radioTable.Rows.Add(newRow);
							typeOfLastParent = ChatSurveyFieldType.RadioButtonItem;
							break;
						}
						default:
							throw new System.InvalidOperationException("Invalid sub item type.");
					}
				}
			}
			// Catches a childless group at the very end of the list, which the loop's own check
			// never reaches.
			if(ChatSurveyFieldType.RadioButton == typeOfLastParent ||
				ChatSurveyFieldType.CheckBox == typeOfLastParent)
				throw new System.InvalidOperationException("Survey items of type group must have child items.");
			_DataSetTempSurvey = temp;
		}

		/// <summary>
		/// Opens a survey page in Internet Explorer, whose folder is read from the registry.
		/// isPreview picks the temporary type from TempSurveyType and otherwise uses the live
		/// survey type; apart from that, the two URLs are built the same way.
		/// </summary>
		private void ViewUrlInIE(bool isPreview)
		{
			
			// The key is opened read-only; a missing key and a non-string path value both lead to
			// the warning.
			RegistryKey setupKey = Registry.LocalMachine.OpenSubKey(@"software\microsoft\ie setup\setup",false);
			string path = (null == setupKey)?null:setupKey.GetValue("path") as string;
			if(null == path)
				MessageBox.Show("Failed to locate Internet Explorer, can not generate preview","Can't find IE",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			else
			{
				// The dialog is seeded with the previous base URL, and the new one is kept only on
				// OK.
				GetPreviewURLForm form = new GetPreviewURLForm(_previewURL);
				if(DialogResult.OK == form.ShowDialog())
				{
					_previewURL = form.URL;
					// Adds a separator before the executable name only when the folder path lacks
					// one.
					if(!path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
						path += System.IO.Path.DirectorySeparatorChar;
					path += "iexplore";
					string url	= null;

					if(isPreview)
					{
						const string urlFormat = @"{0}/VelroRenAgentInterface/PreChatSurvey.aspx?siteID={1}&queueID={2}&preview=Yes&previewType={3}";
						url = string.Format(urlFormat,form.URL,_SiteID,_QueueID,(int)TempSurveyType);	
					}
					else
					{
						const string urlFormat = @"{0}/VelroRenAgentInterface/PreChatSurvey.aspx?siteID={1}&queueID={2}&preview=Yes&previewType={3}";
						url = string.Format(urlFormat,form.URL,_SiteID,_QueueID,(int)_SurveyType);	
					}

					// The URL is passed as one quoted argument, and any double quote inside it is
					// percent-encoded as %22 so it cannot end the quoting early.
					System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(path,"\"" + url.Replace("\"","%22") + "\"");
					System.Diagnostics.Process.Start(psi);
				}
			}
		}

		private void buttonPreview_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Order matters: the list is rebuilt into the temp set first, then uploaded to the
				// temporary slot, and the browser is opened only when the server returns true.
				SyncTempSurveyDataSetWithListView();
				if(this._server.AddTempSurvey(_clientGuid,_SiteID,_QueueID,(int)TempSurveyType,_DataSetTempSurvey))
					ViewUrlInIE(true);
				else
					MessageBox.Show("Failed to save survey to the server for preview, most likely cause is another admin is already previewing",
						"Preview failed",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
			catch(System.InvalidOperationException ioe)
			{
				// Shows the structural errors thrown by SyncTempSurveyDataSetWithListView; only
				// InvalidOperationException is caught here.
				MessageBox.Show(ioe.Message,"Failed to generate survey preview.",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The temporary (preview) slot of the survey being edited: PreChat maps to Monitor, PostChat to
		/// PostChatMonitor, Offline to OfflineMonitor, and any other type to Monitor. Preview,
		/// AddTempSurvey, MakeTempSurveyLive and RemoveTempSurvey all use this slot.
		/// </summary>
		private ChatSurveyType TempSurveyType
		{
			get
			{
				switch(_SurveyType)
				{
					case ChatSurveyType.PostChat:	return ChatSurveyType.PostChatMonitor;
					case ChatSurveyType.Offline:	return ChatSurveyType.OfflineMonitor;
					default:						return ChatSurveyType.Monitor;
				}
			}
		}

		private void ManageSurveys_Closed(object sender, System.EventArgs e)
		{
			// Runs on every close, whether or not a preview was uploaded, and clears the temporary
			// slot for this site, queue and type.
			_server.RemoveTempSurvey(_clientGuid,_SiteID,_QueueID,(int)TempSurveyType);
		}

		private void buttonReplace_Click(object sender, System.EventArgs e)
		{
			DialogResult result = 
				MessageBox.Show("Are you sure you want to permanently replace your current survey?","Are you sure",MessageBoxButtons.YesNo,MessageBoxIcon.Warning);
			if(DialogResult.Yes == result)
			{
				try
				{
					// Replacing uses the same rebuild and the same temporary type as a preview;
					// MakeTempSurveyLive receives the rebuilt set directly.
					SyncTempSurveyDataSetWithListView();
					if(_server.MakeTempSurveyLive(_clientGuid,_SiteID,_QueueID,(int)TempSurveyType,_DataSetTempSurvey))
					{
						MessageBox.Show("Successfully updated server with new survey","Success",MessageBoxButtons.OK,MessageBoxIcon.Information);
						// Reloading shows the server's new survey in both tabs and restarts the
						// New tab from a fresh copy.
						LoadListViews();
					}
					else
						MessageBox.Show("Failed to update the server with new survey","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
				catch(System.InvalidOperationException ioe)
				{
					MessageBox.Show(ioe.Message,"Failed to generate survey.",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			// Escape triggers this button as well, because it is the form's CancelButton.
			this.Close();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Views the survey under the live survey type, with no rebuild or upload beforehand.
			ViewUrlInIE(false);
		}
	}
}
