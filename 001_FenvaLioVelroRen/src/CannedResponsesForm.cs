/*
 * Runs a dialog that shows the account's system canned responses and the operator's own responses
 * side by side, so the user can pick one or manage the operator list. After Load, Init fills two
 * ListViews from the shared CannedResponses model, and each row's Tag holds its CannedResponse
 * object. Checked rows are shortcuts, and their Hot Key column counts up from a base Shortcut
 * value. The handlers change the model objects, re-sort the rows and renumber these labels,
 * detaching the selection and check handlers while they change rows themselves. The caller reads
 * SelectedCannedResponse after the dialog closes with DialogResult.Yes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace FenvaLio.VelroRen
{
	public class CannedResponsesForm : System.Windows.Forms.Form
  {
		private System.Windows.Forms.Button m_btnSaveResponse;
		private System.Windows.Forms.Button m_btnNewResponse;
		private System.Windows.Forms.Button m_btnDelete;
		private System.Windows.Forms.Panel m_panelTop;
		private System.Windows.Forms.Panel m_panelTopRight;
		private System.Windows.Forms.Panel m_panelBottom;
		private System.Windows.Forms.Panel m_panelBottomRight;
		private System.Windows.Forms.TextBox m_txtOperatorResponse;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListView m_lvOperatorCannedResponses;
		private System.Windows.Forms.Label m_lblOperatorCannedResponses;
		private System.Windows.Forms.Panel m_panelAll;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ListView m_lvSystemCannedResponses;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.TextBox m_txtSystemResponse;
		private System.Windows.Forms.Label m_lblSysCannedResponses;
		private System.Windows.Forms.Panel m_panelSysResponses;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Splitter splitter3;
		private System.Windows.Forms.Panel m_panelOperatorResponses;
		private System.Windows.Forms.Button m_btnSelectSysResponse;
		private System.Windows.Forms.Button m_btnSelectOpResponse;
		/// <summary>
		/// Model shared with the caller; Load refuses to open the dialog when it is null, and every
		/// edit here goes to the objects it hands out.
		/// </summary>
		private CannedResponses m_CannedResponses;
		private ListViewSortManager m_SystemCannedResponseSorter;
		private ListViewSortManager m_OperatorCannedResponseSorter;
		private string m_sAccountName;
		/// <summary>
		/// One context menu serves both lists; OnContextMenu rebuilds its items on each popup from
		/// the cached MenuItems created in Init.
		/// </summary>
		private System.Windows.Forms.ContextMenu m_ctxMenu;
		private string m_sOperatorName;
		private System.Windows.Forms.MenuItem m_miChangeShortcut;
		private System.Windows.Forms.MenuItem m_miMoveUp;
		private System.Windows.Forms.MenuItem m_miMoveDown;
		private System.Windows.Forms.MenuItem m_miEditResponseName;
		private System.Windows.Forms.MenuItem m_miEditResponseText;
		private System.Windows.Forms.MenuItem m_miURL;
		private System.Windows.Forms.MenuItem m_miAddNewResponse;
		private System.Windows.Forms.PictureBox m_picMoveSystemResponseDown;
		private System.Windows.Forms.PictureBox m_picMoveSystemResponseUp;
		private System.Windows.Forms.PictureBox m_picMoveOperatorResponseUp;
		private System.Windows.Forms.PictureBox m_picMoveOperatorResponseDown;
		/// <summary>
		/// Disabled arrow images sit at the same spot as the live arrows but come later in
		/// AddRange, so they lie underneath and show when EnableButtons hides the live arrow.
		/// </summary>
		private System.Windows.Forms.PictureBox m_picMoveSystemResponseUpDisabled;
		private System.Windows.Forms.PictureBox m_picMoveOperatorResponseUpDisabled;
		/// <summary>
		/// Like the disabled up images, these sit under the live down arrows at the same location
		/// and show when those arrows are hidden.
		/// </summary>
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.MenuItem m_miDeleteResponse;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
	  /// <summary>
	  /// Stays null unless one of the Select buttons closed the dialog with a selected row.
	  /// </summary>
	  private CannedResponse m_SelectedCannedResponse = null;
		/// <summary>
		/// True while a mouse button or key is held in that list; OnSelectedIndexChanged uses them
		/// to tell a transient empty selection during a click from a real one.
		/// </summary>
		private bool m_bMouseDownOperatorResponseLV = false;
		private bool m_bKeyDownOperatorResponseLV = false;
		private bool m_bMouseDownSystemResponseLV = false;
		private bool m_bKeyDownSystemResponseLV = false;

		/// <summary>
		/// Only keeps the arguments; the lists are built later in Init, which Load calls once the
		/// form is loading.
		/// </summary>
		public CannedResponsesForm(ref CannedResponses resp, string sAccountName, string sOperatorName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_sAccountName = sAccountName;
		  m_sOperatorName = sOperatorName;
			m_CannedResponses = resp;
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CannedResponsesForm));
			this.m_txtOperatorResponse = new System.Windows.Forms.TextBox();
			this.m_btnSaveResponse = new System.Windows.Forms.Button();
			this.m_btnNewResponse = new System.Windows.Forms.Button();
			this.m_btnDelete = new System.Windows.Forms.Button();
			this.m_panelTop = new System.Windows.Forms.Panel();
			this.m_panelTopRight = new System.Windows.Forms.Panel();
			this.m_panelOperatorResponses = new System.Windows.Forms.Panel();
			this.m_panelBottom = new System.Windows.Forms.Panel();
			this.m_lvOperatorCannedResponses = new System.Windows.Forms.ListView();
			this.m_ctxMenu = new System.Windows.Forms.ContextMenu();
			this.m_panelBottomRight = new System.Windows.Forms.Panel();
			this.m_picMoveOperatorResponseDown = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.m_picMoveOperatorResponseUp = new System.Windows.Forms.PictureBox();
			this.m_picMoveOperatorResponseUpDisabled = new System.Windows.Forms.PictureBox();
			this.m_btnSelectOpResponse = new System.Windows.Forms.Button();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.m_lblOperatorCannedResponses = new System.Windows.Forms.Label();
			this.m_panelAll = new System.Windows.Forms.Panel();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.m_panelSysResponses = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.m_lvSystemCannedResponses = new System.Windows.Forms.ListView();
			this.panel3 = new System.Windows.Forms.Panel();
			this.m_picMoveSystemResponseDown = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.m_picMoveSystemResponseUp = new System.Windows.Forms.PictureBox();
			this.m_picMoveSystemResponseUpDisabled = new System.Windows.Forms.PictureBox();
			this.m_btnSelectSysResponse = new System.Windows.Forms.Button();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panel4 = new System.Windows.Forms.Panel();
			this.m_txtSystemResponse = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_lblSysCannedResponses = new System.Windows.Forms.Label();
			this.m_panelTop.SuspendLayout();
			this.m_panelTopRight.SuspendLayout();
			this.m_panelOperatorResponses.SuspendLayout();
			this.m_panelBottom.SuspendLayout();
			this.m_panelBottomRight.SuspendLayout();
			this.m_panelAll.SuspendLayout();
			this.m_panelSysResponses.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel4.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_txtOperatorResponse
			// 
			this.m_txtOperatorResponse.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_txtOperatorResponse.Location = new System.Drawing.Point(0, 0);
			this.m_txtOperatorResponse.Multiline = true;
			this.m_txtOperatorResponse.Name = "m_txtOperatorResponse";
			this.m_txtOperatorResponse.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.m_txtOperatorResponse.Size = new System.Drawing.Size(267, 88);
			this.m_txtOperatorResponse.TabIndex = 1;
			this.m_txtOperatorResponse.Text = "";
			this.m_txtOperatorResponse.WordWrap = false;
			this.m_txtOperatorResponse.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// m_btnSaveResponse
			// 
			this.m_btnSaveResponse.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.m_btnSaveResponse.BackColor = System.Drawing.SystemColors.Control;
			this.m_btnSaveResponse.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnSaveResponse.Image = ((System.Drawing.Image)(resources.GetObject("m_btnSaveResponse.Image")));
			this.m_btnSaveResponse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnSaveResponse.Location = new System.Drawing.Point(4, 32);
			this.m_btnSaveResponse.Name = "m_btnSaveResponse";
			this.m_btnSaveResponse.Size = new System.Drawing.Size(72, 23);
			this.m_btnSaveResponse.TabIndex = 6;
			this.m_btnSaveResponse.Text = "      Save";
			this.m_btnSaveResponse.Click += new System.EventHandler(this.OnSaveResponse);
			// 
			// m_btnNewResponse
			// 
			this.m_btnNewResponse.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.m_btnNewResponse.BackColor = System.Drawing.SystemColors.Control;
			this.m_btnNewResponse.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnNewResponse.Image = ((System.Drawing.Image)(resources.GetObject("m_btnNewResponse.Image")));
			this.m_btnNewResponse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnNewResponse.Location = new System.Drawing.Point(4, 4);
			this.m_btnNewResponse.Name = "m_btnNewResponse";
			this.m_btnNewResponse.Size = new System.Drawing.Size(72, 23);
			this.m_btnNewResponse.TabIndex = 7;
			this.m_btnNewResponse.Text = "     New";
			this.m_btnNewResponse.Click += new System.EventHandler(this.OnCreateNew);
			// 
			// m_btnDelete
			// 
			this.m_btnDelete.BackColor = System.Drawing.SystemColors.Control;
			this.m_btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("m_btnDelete.Image")));
			this.m_btnDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnDelete.Location = new System.Drawing.Point(4, 60);
			this.m_btnDelete.Name = "m_btnDelete";
			this.m_btnDelete.Size = new System.Drawing.Size(72, 23);
			this.m_btnDelete.TabIndex = 8;
			this.m_btnDelete.Text = "      Delete";
			this.m_btnDelete.Click += new System.EventHandler(this.OnDelete);
			// 
			// m_panelTop
			// 
			this.m_panelTop.BackColor = System.Drawing.SystemColors.ControlDark;
			this.m_panelTop.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                this.m_txtOperatorResponse,
                                                                                this.m_panelTopRight});
			this.m_panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_panelTop.Location = new System.Drawing.Point(0, 16);
			this.m_panelTop.Name = "m_panelTop";
			this.m_panelTop.Size = new System.Drawing.Size(347, 88);
			this.m_panelTop.TabIndex = 9;
			// 
			// m_panelTopRight
			// 
			this.m_panelTopRight.BackColor = System.Drawing.SystemColors.Control;
			this.m_panelTopRight.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.m_btnNewResponse,
                                                                                       this.m_btnSaveResponse,
                                                                                       this.m_btnDelete});
			this.m_panelTopRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.m_panelTopRight.Location = new System.Drawing.Point(267, 0);
			this.m_panelTopRight.Name = "m_panelTopRight";
			this.m_panelTopRight.Size = new System.Drawing.Size(80, 88);
			this.m_panelTopRight.TabIndex = 10;
			// 
			// m_panelOperatorResponses
			// 
			this.m_panelOperatorResponses.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_panelOperatorResponses.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                           this.m_panelBottom,
                                                                                           this.m_panelBottomRight,
                                                                                           this.splitter1,
                                                                                           this.m_panelTop,
                                                                                           this.m_lblOperatorCannedResponses});
			this.m_panelOperatorResponses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelOperatorResponses.Location = new System.Drawing.Point(355, 0);
			this.m_panelOperatorResponses.Name = "m_panelOperatorResponses";
			this.m_panelOperatorResponses.Size = new System.Drawing.Size(349, 280);
			this.m_panelOperatorResponses.TabIndex = 10;
			// 
			// m_panelBottom
			// 
			this.m_panelBottom.BackColor = System.Drawing.SystemColors.ControlDark;
			this.m_panelBottom.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                  this.m_lvOperatorCannedResponses});
			this.m_panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelBottom.Location = new System.Drawing.Point(0, 109);
			this.m_panelBottom.Name = "m_panelBottom";
			this.m_panelBottom.Size = new System.Drawing.Size(267, 169);
			this.m_panelBottom.TabIndex = 11;
			// 
			// m_lvOperatorCannedResponses
			// 
			this.m_lvOperatorCannedResponses.CheckBoxes = true;
			this.m_lvOperatorCannedResponses.ContextMenu = this.m_ctxMenu;
			this.m_lvOperatorCannedResponses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_lvOperatorCannedResponses.FullRowSelect = true;
			this.m_lvOperatorCannedResponses.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.m_lvOperatorCannedResponses.HideSelection = false;
			this.m_lvOperatorCannedResponses.LabelEdit = true;
			this.m_lvOperatorCannedResponses.Location = new System.Drawing.Point(0, 0);
			this.m_lvOperatorCannedResponses.MultiSelect = false;
			this.m_lvOperatorCannedResponses.Name = "m_lvOperatorCannedResponses";
			this.m_lvOperatorCannedResponses.Size = new System.Drawing.Size(267, 169);
			this.m_lvOperatorCannedResponses.TabIndex = 16;
			this.m_lvOperatorCannedResponses.View = System.Windows.Forms.View.Details;
			this.m_lvOperatorCannedResponses.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownOperatorResponseLV);
			this.m_lvOperatorCannedResponses.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDownOperatorResponseLV);
			this.m_lvOperatorCannedResponses.DoubleClick += new System.EventHandler(this.OnDoubleClickLV);
			this.m_lvOperatorCannedResponses.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChangedResponseLV);
			this.m_lvOperatorCannedResponses.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUpOperatorResponseLV);
			this.m_lvOperatorCannedResponses.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidatingListView);
			this.m_lvOperatorCannedResponses.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUpOperatorResponseLV);
			this.m_lvOperatorCannedResponses.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.OnAfterLabelEdit);
			// 
			// m_ctxMenu
			// 
			this.m_ctxMenu.Popup += new System.EventHandler(this.OnContextMenu);
			// 
			// m_panelBottomRight
			// 
			this.m_panelBottomRight.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.m_picMoveOperatorResponseDown,
                                                                                       this.pictureBox2,
                                                                                       this.m_picMoveOperatorResponseUp,
                                                                                       this.m_picMoveOperatorResponseUpDisabled,
                                                                                       this.m_btnSelectOpResponse});
			this.m_panelBottomRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.m_panelBottomRight.Location = new System.Drawing.Point(267, 109);
			this.m_panelBottomRight.Name = "m_panelBottomRight";
			this.m_panelBottomRight.Size = new System.Drawing.Size(80, 169);
			this.m_panelBottomRight.TabIndex = 12;
			// 
			// m_picMoveOperatorResponseDown
			// 
			this.m_picMoveOperatorResponseDown.Image = ((System.Drawing.Image)(resources.GetObject("m_picMoveOperatorResponseDown.Image")));
			this.m_picMoveOperatorResponseDown.Location = new System.Drawing.Point(28, 56);
			this.m_picMoveOperatorResponseDown.Name = "m_picMoveOperatorResponseDown";
			this.m_picMoveOperatorResponseDown.Size = new System.Drawing.Size(24, 24);
			this.m_picMoveOperatorResponseDown.TabIndex = 21;
			this.m_picMoveOperatorResponseDown.TabStop = false;
			this.m_picMoveOperatorResponseDown.Click += new System.EventHandler(this.OnDownArrow);
			// 
			// pictureBox2
			// 
			this.pictureBox2.Enabled = false;
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(28, 56);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(24, 24);
			this.pictureBox2.TabIndex = 24;
			this.pictureBox2.TabStop = false;
			// 
			// m_picMoveOperatorResponseUp
			// 
			this.m_picMoveOperatorResponseUp.Image = ((System.Drawing.Image)(resources.GetObject("m_picMoveOperatorResponseUp.Image")));
			this.m_picMoveOperatorResponseUp.Location = new System.Drawing.Point(28, 16);
			this.m_picMoveOperatorResponseUp.Name = "m_picMoveOperatorResponseUp";
			this.m_picMoveOperatorResponseUp.Size = new System.Drawing.Size(24, 24);
			this.m_picMoveOperatorResponseUp.TabIndex = 22;
			this.m_picMoveOperatorResponseUp.TabStop = false;
			this.m_picMoveOperatorResponseUp.Click += new System.EventHandler(this.OnUpArrow);
			// 
			// m_picMoveOperatorResponseUpDisabled
			// 
			this.m_picMoveOperatorResponseUpDisabled.Enabled = false;
			this.m_picMoveOperatorResponseUpDisabled.Image = ((System.Drawing.Image)(resources.GetObject("m_picMoveOperatorResponseUpDisabled.Image")));
			this.m_picMoveOperatorResponseUpDisabled.Location = new System.Drawing.Point(28, 16);
			this.m_picMoveOperatorResponseUpDisabled.Name = "m_picMoveOperatorResponseUpDisabled";
			this.m_picMoveOperatorResponseUpDisabled.Size = new System.Drawing.Size(24, 24);
			this.m_picMoveOperatorResponseUpDisabled.TabIndex = 23;
			this.m_picMoveOperatorResponseUpDisabled.TabStop = false;
			// 
			// m_btnSelectOpResponse
			// 
			this.m_btnSelectOpResponse.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.m_btnSelectOpResponse.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnSelectOpResponse.Image = ((System.Drawing.Image)(resources.GetObject("m_btnSelectOpResponse.Image")));
			this.m_btnSelectOpResponse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnSelectOpResponse.Location = new System.Drawing.Point(4, 142);
			this.m_btnSelectOpResponse.Name = "m_btnSelectOpResponse";
			this.m_btnSelectOpResponse.Size = new System.Drawing.Size(72, 23);
			this.m_btnSelectOpResponse.TabIndex = 19;
			this.m_btnSelectOpResponse.Text = "      Select";
			this.m_btnSelectOpResponse.Click += new System.EventHandler(this.OnSelectCannedResponse);
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.Control;
			this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 104);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(347, 5);
			this.splitter1.TabIndex = 13;
			this.splitter1.TabStop = false;
			// 
			// m_lblOperatorCannedResponses
			// 
			this.m_lblOperatorCannedResponses.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_lblOperatorCannedResponses.Location = new System.Drawing.Point(0, 0);
			this.m_lblOperatorCannedResponses.Name = "m_lblOperatorCannedResponses";
			this.m_lblOperatorCannedResponses.Size = new System.Drawing.Size(347, 16);
			this.m_lblOperatorCannedResponses.TabIndex = 11;
			this.m_lblOperatorCannedResponses.Text = "Operator Canned Responses";
			// 
			// m_panelAll
			// 
			this.m_panelAll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.m_panelAll.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                this.m_panelOperatorResponses,
                                                                                this.splitter3,
                                                                                this.m_panelSysResponses});
			this.m_panelAll.Location = new System.Drawing.Point(16, 8);
			this.m_panelAll.Name = "m_panelAll";
			this.m_panelAll.Size = new System.Drawing.Size(704, 280);
			this.m_panelAll.TabIndex = 17;
			this.m_panelAll.Paint += new System.Windows.Forms.PaintEventHandler(this.m_panelAll_Paint);
			// 
			// splitter3
			// 
			this.splitter3.BackColor = System.Drawing.SystemColors.Control;
			this.splitter3.Location = new System.Drawing.Point(350, 0);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(5, 280);
			this.splitter3.TabIndex = 15;
			this.splitter3.TabStop = false;
			// 
			// m_panelSysResponses
			// 
			this.m_panelSysResponses.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_panelSysResponses.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                        this.panel2,
                                                                                        this.splitter2,
                                                                                        this.panel4,
                                                                                        this.m_lblSysCannedResponses});
			this.m_panelSysResponses.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_panelSysResponses.Location = new System.Drawing.Point(0, 0);
			this.m_panelSysResponses.Name = "m_panelSysResponses";
			this.m_panelSysResponses.Size = new System.Drawing.Size(350, 280);
			this.m_panelSysResponses.TabIndex = 14;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                           this.m_lvSystemCannedResponses,
                                                                           this.panel3});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 109);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(348, 169);
			this.panel2.TabIndex = 11;
			// 
			// m_lvSystemCannedResponses
			// 
			this.m_lvSystemCannedResponses.CheckBoxes = true;
			this.m_lvSystemCannedResponses.ContextMenu = this.m_ctxMenu;
			this.m_lvSystemCannedResponses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_lvSystemCannedResponses.FullRowSelect = true;
			this.m_lvSystemCannedResponses.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.m_lvSystemCannedResponses.HideSelection = false;
			this.m_lvSystemCannedResponses.Location = new System.Drawing.Point(0, 0);
			this.m_lvSystemCannedResponses.MultiSelect = false;
			this.m_lvSystemCannedResponses.Name = "m_lvSystemCannedResponses";
			this.m_lvSystemCannedResponses.Size = new System.Drawing.Size(268, 169);
			this.m_lvSystemCannedResponses.TabIndex = 16;
			this.m_lvSystemCannedResponses.View = System.Windows.Forms.View.Details;
			this.m_lvSystemCannedResponses.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownSystemResponseLV);
			this.m_lvSystemCannedResponses.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDownSystemResponseLV);
			this.m_lvSystemCannedResponses.DoubleClick += new System.EventHandler(this.OnDoubleClickLV);
			this.m_lvSystemCannedResponses.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChangedResponseLV);
			this.m_lvSystemCannedResponses.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUpSystemResponseLV);
			this.m_lvSystemCannedResponses.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUpSystemResponseLV);
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.SystemColors.Control;
			this.panel3.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                           this.m_picMoveSystemResponseDown,
                                                                           this.pictureBox1,
                                                                           this.m_picMoveSystemResponseUp,
                                                                           this.m_picMoveSystemResponseUpDisabled,
                                                                           this.m_btnSelectSysResponse});
			this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel3.Location = new System.Drawing.Point(268, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(80, 169);
			this.panel3.TabIndex = 19;
			// 
			// m_picMoveSystemResponseDown
			// 
			this.m_picMoveSystemResponseDown.Image = ((System.Drawing.Image)(resources.GetObject("m_picMoveSystemResponseDown.Image")));
			this.m_picMoveSystemResponseDown.Location = new System.Drawing.Point(28, 56);
			this.m_picMoveSystemResponseDown.Name = "m_picMoveSystemResponseDown";
			this.m_picMoveSystemResponseDown.Size = new System.Drawing.Size(24, 24);
			this.m_picMoveSystemResponseDown.TabIndex = 19;
			this.m_picMoveSystemResponseDown.TabStop = false;
			this.m_picMoveSystemResponseDown.Click += new System.EventHandler(this.OnDownArrow);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Enabled = false;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(28, 56);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(24, 24);
			this.pictureBox1.TabIndex = 22;
			this.pictureBox1.TabStop = false;
			// 
			// m_picMoveSystemResponseUp
			// 
			this.m_picMoveSystemResponseUp.Image = ((System.Drawing.Image)(resources.GetObject("m_picMoveSystemResponseUp.Image")));
			this.m_picMoveSystemResponseUp.Location = new System.Drawing.Point(28, 16);
			this.m_picMoveSystemResponseUp.Name = "m_picMoveSystemResponseUp";
			this.m_picMoveSystemResponseUp.Size = new System.Drawing.Size(24, 24);
			this.m_picMoveSystemResponseUp.TabIndex = 20;
			this.m_picMoveSystemResponseUp.TabStop = false;
			this.m_picMoveSystemResponseUp.Click += new System.EventHandler(this.OnUpArrow);
			// 
			// m_picMoveSystemResponseUpDisabled
			// 
			this.m_picMoveSystemResponseUpDisabled.Enabled = false;
			this.m_picMoveSystemResponseUpDisabled.Image = ((System.Drawing.Image)(resources.GetObject("m_picMoveSystemResponseUpDisabled.Image")));
			this.m_picMoveSystemResponseUpDisabled.Location = new System.Drawing.Point(28, 16);
			this.m_picMoveSystemResponseUpDisabled.Name = "m_picMoveSystemResponseUpDisabled";
			this.m_picMoveSystemResponseUpDisabled.Size = new System.Drawing.Size(24, 24);
			this.m_picMoveSystemResponseUpDisabled.TabIndex = 21;
			this.m_picMoveSystemResponseUpDisabled.TabStop = false;
			// 
			// m_btnSelectSysResponse
			// 
			this.m_btnSelectSysResponse.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.m_btnSelectSysResponse.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnSelectSysResponse.Image = ((System.Drawing.Image)(resources.GetObject("m_btnSelectSysResponse.Image")));
			this.m_btnSelectSysResponse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnSelectSysResponse.Location = new System.Drawing.Point(4, 142);
			this.m_btnSelectSysResponse.Name = "m_btnSelectSysResponse";
			this.m_btnSelectSysResponse.Size = new System.Drawing.Size(72, 23);
			this.m_btnSelectSysResponse.TabIndex = 18;
			this.m_btnSelectSysResponse.Text = "     Select";
			this.m_btnSelectSysResponse.Click += new System.EventHandler(this.OnSelectCannedResponse);
			// 
			// splitter2
			// 
			this.splitter2.BackColor = System.Drawing.SystemColors.Control;
			this.splitter2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Location = new System.Drawing.Point(0, 104);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(348, 5);
			this.splitter2.TabIndex = 12;
			this.splitter2.TabStop = false;
			// 
			// panel4
			// 
			this.panel4.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel4.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                           this.m_txtSystemResponse,
                                                                           this.panel1});
			this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel4.Location = new System.Drawing.Point(0, 16);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(348, 88);
			this.panel4.TabIndex = 9;
			// 
			// m_txtSystemResponse
			// 
			this.m_txtSystemResponse.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_txtSystemResponse.Location = new System.Drawing.Point(0, 0);
			this.m_txtSystemResponse.Multiline = true;
			this.m_txtSystemResponse.Name = "m_txtSystemResponse";
			this.m_txtSystemResponse.ReadOnly = true;
			this.m_txtSystemResponse.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.m_txtSystemResponse.Size = new System.Drawing.Size(268, 88);
			this.m_txtSystemResponse.TabIndex = 1;
			this.m_txtSystemResponse.Text = "";
			this.m_txtSystemResponse.WordWrap = false;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel1.Location = new System.Drawing.Point(268, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(80, 88);
			this.panel1.TabIndex = 18;
			// 
			// m_lblSysCannedResponses
			// 
			this.m_lblSysCannedResponses.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_lblSysCannedResponses.Location = new System.Drawing.Point(0, 0);
			this.m_lblSysCannedResponses.Name = "m_lblSysCannedResponses";
			this.m_lblSysCannedResponses.Size = new System.Drawing.Size(348, 16);
			this.m_lblSysCannedResponses.TabIndex = 11;
			this.m_lblSysCannedResponses.Text = "System Canned Responses";
			// 
			// CannedResponsesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(736, 304);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                    this.m_panelAll});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(592, 320);
			this.Name = "CannedResponsesForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Canned Responses";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CannedResponsesForm_KeyPress);
			this.Load += new System.EventHandler(this.CannedResponses_Load);
			this.m_panelTop.ResumeLayout(false);
			this.m_panelTopRight.ResumeLayout(false);
			this.m_panelOperatorResponses.ResumeLayout(false);
			this.m_panelBottom.ResumeLayout(false);
			this.m_panelBottomRight.ResumeLayout(false);
			this.m_panelAll.ResumeLayout(false);
			this.m_panelSysResponses.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void CannedResponses_Load(object sender, System.EventArgs e)
		{
			// The form stays hidden while the lists are filled, and it is never shown if the model
			// is missing.
			Visible = false;
			if (m_CannedResponses == null)
      {
        MessageBox.Show("Unable to open Canned Responses dialog", "Error managing canned responses", MessageBoxButtons.OK, MessageBoxIcon.Error);
        // Cancel tells the caller that no response was chosen.
        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	      Close();
      }
      else
      {
			  Init();
				Visible = true;
      }
		}

    /// <summary>
    /// Builds the three columns of each list and adds one row per response, with shortcut rows
    /// before non-shortcut rows for each list. It then creates the sorters and context-menu items
    /// and starts with all move and select controls off.
    /// </summary>
    private void Init()
    {
	    m_lblSysCannedResponses.Text = "System Responses for Account: " + m_sAccountName;
			m_lblOperatorCannedResponses.Text = "Operator Responses for: " + m_sOperatorName;
      m_lvSystemCannedResponses.Columns.Add("Response Name", 130, HorizontalAlignment.Left);
			m_lvSystemCannedResponses.Columns.Add("Hot Key", 60, HorizontalAlignment.Left);
			m_lvSystemCannedResponses.Columns.Add("Response Text", 200, HorizontalAlignment.Left);
			m_lvOperatorCannedResponses.Columns.Add("Response Name", 130, HorizontalAlignment.Left);
			m_lvOperatorCannedResponses.Columns.Add("Hot Key", 60, HorizontalAlignment.Left);
			m_lvOperatorCannedResponses.Columns.Add("Response Text", 200, HorizontalAlignment.Left);
      System.Windows.Forms.ListViewItem li;
      // Shortcut is an enum, so ++ steps to the next enum value: with three shortcut responses the
      // rows show base, base+1 and base+2 as their hot keys.
      Shortcut shiftSystem = m_CannedResponses.ShortcutKeySystem;
      foreach (CannedResponse resp in m_CannedResponses.SystemResponsesShortcut)
      {
        string[] sSub = { resp.ResponseName, shiftSystem.ToString(), resp.ResponseText };
        li = new ListViewItem(sSub);
        li.Checked = true;
        li.Tag = resp;
        shiftSystem++;
        m_lvSystemCannedResponses.Items.Add(li);
      }
      // Rows without a shortcut stay unchecked and leave the Hot Key column empty.
      foreach (CannedResponse resp in m_CannedResponses.SystemResponsesNoSC)
      {
        string[] sSub = { resp.ResponseName, "", resp.ResponseText };
        li = new ListViewItem(sSub);
        li.Tag = resp;
        m_lvSystemCannedResponses.Items.Add(li);
      }
      Shortcut shiftOperator = m_CannedResponses.ShortcutKeyOperator;
      foreach (CannedResponse resp in m_CannedResponses.OperatorResponsesShortcut)
      {
        string[] sSub = { resp.ResponseName, shiftOperator.ToString(), resp.ResponseText };
        li = new ListViewItem(sSub);
        li.Checked = true;
        li.Tag = resp;
        // Blue text marks a response flagged as a URL; OnSetURLStatus applies the same colouring
        // when the flag is toggled.
        li.ForeColor = resp.IsURL ? Color.Blue : SystemColors.WindowText;
        shiftOperator++;
        m_lvOperatorCannedResponses.Items.Add(li);
      }
      foreach (CannedResponse resp in m_CannedResponses.OperatorResponsesNoSC)
      {
        string[] sSub = { resp.ResponseName, "", resp.ResponseText };
        li = new ListViewItem(sSub);
        li.Tag = resp;
        li.ForeColor = resp.IsURL ? Color.Blue : SystemColors.WindowText;
        m_lvOperatorCannedResponses.Items.Add(li);
      }

			// All three columns use the same comparer type, and both lists are sorted on column 0
			// here and after every change.
			System.Type [] types={typeof(ListViewSortCannedResponse), typeof(ListViewSortCannedResponse), typeof(ListViewSortCannedResponse)};
			m_SystemCannedResponseSorter = new ListViewSortManager(m_lvSystemCannedResponses, types);
			m_OperatorCannedResponseSorter = new ListViewSortManager(m_lvOperatorCannedResponses, types);

			m_SystemCannedResponseSorter.Sort(0, SortOrder.Ascending);
			m_OperatorCannedResponseSorter.Sort(0, SortOrder.Ascending);
			// These items are only created here; OnContextMenu decides on each popup which of them
			// to show.
			m_miChangeShortcut		= new MenuItem("Shortcut", new EventHandler(OnChangeShortcut));
			m_miMoveUp						= new MenuItem("Move Up", new EventHandler(OnMoveUp));
			m_miMoveDown					= new MenuItem("Move Down", new EventHandler(OnMoveDown));
			m_miEditResponseName	= new MenuItem("Edit Response Name", new EventHandler(OnEditResponseName));
			m_miEditResponseText	= new MenuItem("Edit Response Text", new EventHandler(OnEditResponseText));
			m_miURL								= new MenuItem("URL", new EventHandler(OnSetURLStatus));
			m_miAddNewResponse		= new MenuItem("Add New Response", new EventHandler(OnCreateNew));
			m_miDeleteResponse		= new MenuItem("Delete Response", new EventHandler(OnDelete));

			//  ********************************************************
			//  Add event handles when item checkbox is pressed to enable or disable shortcut
			//  ********************************************************
			m_lvOperatorCannedResponses.ItemCheck += new ItemCheckEventHandler(OnItemCheck);
			// The check handler is hooked only after both lists are filled and sorted, so Init's
			// own row setup never runs OnItemCheck.
			m_lvSystemCannedResponses.ItemCheck += new ItemCheckEventHandler(OnItemCheck);

			// Both sides start with arrows hidden and Select disabled; OnSelectedIndexChanged
			// turns them on once a row is selected.
			EnableButtons(true, false);
			EnableButtons(false, false);
		}

		/// <summary>
		///		Event handler for up arrow picture box click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnUpArrow(object sender, System.EventArgs e)
		{
			// Both up-arrow pictures share this handler, and the sender decides which list is
			// moved.
			this.MoveItemUp(sender == m_picMoveSystemResponseUp);
		}

		/// <summary>
		///		General method to move item up
		/// </summary>
		/// <param name="bSystem"></param>
		private void MoveItemUp(bool bSystem)
		{
			ListView lv;
			ListViewSortManager sortManager;
			if (bSystem)
			{
				lv = m_lvSystemCannedResponses;
				sortManager = m_SystemCannedResponseSorter;
			}
			else
			{
				lv = m_lvOperatorCannedResponses;
				sortManager = m_OperatorCannedResponseSorter;
			}
			// Needs exactly one selected row and at least two rows, because there must be a
			// neighbour to swap with.
			if (lv.SelectedItems.Count == 1 && lv.Items.Count > 1)
			{
				CannedResponse resp = lv.SelectedItems[0].Tag as CannedResponse;
				// The last shortcut index plus one is the first row after the shortcut block, e.g.
				// shortcut rows 0–2 give 3.
				int iLastShortcutIndex = this.GetLastShortcutIndex(lv) + 1;
				int iIndex = lv.SelectedItems[0].Index;
				// A shortcut row may rise anywhere above row 0, but a non-shortcut row only while
				// below the first non-shortcut row. With shortcut rows 0–2, row 3 cannot move up
				// and row 4 can, so no row crosses into the other block.
				if ((resp.Shortcut == true && iIndex > 0) ||
						(resp.Shortcut == false && iIndex > iLastShortcutIndex))
				{ 
          // Handlers are detached so that the re-sort and label changes don't run OnItemCheck or
          // refresh the text box midway.
          this.EnableCheckAndSelect(lv, false);  
					resp.MoveUp();
					if (resp.Shortcut)
					{
						// Swaps the two hot-key labels before the re-sort. Moving row 2 up gives
						// it base+1 and gives row 1 base+2, so each label matches its row once the
						// sort has swapped them.
						Shortcut shiftOperator = (resp.IsOperatorCannedResponse ? m_CannedResponses.ShortcutKeyOperator : m_CannedResponses.ShortcutKeySystem) + iIndex - 1;
						lv.Items[iIndex].SubItems[1].Text = shiftOperator.ToString();
						shiftOperator++;
						lv.Items[iIndex-1].SubItems[1].Text = shiftOperator.ToString();
					}
					// Re-sorting on column 0 is what moves the rows on screen after resp.MoveUp
					// has changed the order in the model.
					sortManager.Sort(0, SortOrder.Ascending);
          this.EnableCheckAndSelect(lv, true);  
				}
			}
		}

		/// <summary>
		///		Eventhandler for down arrow picture click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDownArrow(object sender, System.EventArgs e)
		{
      // Both down-arrow pictures share this handler; the sender picks the list.
      this.MoveItemDown(sender == m_picMoveSystemResponseDown);
		}

		/// <summary>
		///		General method to move item down
		/// </summary>
		/// <param name="bSystem"></param>
		private void MoveItemDown(bool bSystem)
		{
			ListView lv;
			ListViewSortManager sortManager;
			if (bSystem)
			{
				lv = m_lvSystemCannedResponses;
				sortManager = m_SystemCannedResponseSorter;
			}
			else
			{
				lv = m_lvOperatorCannedResponses;
				sortManager = m_OperatorCannedResponseSorter;
			}
			if (lv.SelectedItems.Count == 1 && lv.Items.Count > 1)
			{
				CannedResponse resp = lv.SelectedItems[0].Tag as CannedResponse;
				// Unlike MoveItemUp, this is the last shortcut row itself, or -1 when the list has
				// no shortcuts.
				int iLastShortcutIndex = this.GetLastShortcutIndex(lv);
				int iIndex = lv.SelectedItems[0].Index;
				// A shortcut row may sink only while above the last shortcut row. A non-shortcut
				// row may sink only while below the shortcut block and above the final row, e.g.
				// with shortcuts 0–2 and five rows, row 2 and row 4 cannot move down.
				if ((resp.Shortcut == true && iIndex < iLastShortcutIndex) ||
						(resp.Shortcut == false && iIndex > iLastShortcutIndex && iIndex < lv.Items.Count - 1))
				{
          this.EnableCheckAndSelect(lv, false);  
					resp.MoveDown();
					if (resp.Shortcut)
					{
						// Moving row 1 down gives it base+2 and gives row 2 base+1, so the labels
						// are right after the sort swaps the rows.
						Shortcut shiftOperator = (resp.IsOperatorCannedResponse ? m_CannedResponses.ShortcutKeyOperator : m_CannedResponses.ShortcutKeySystem) + iIndex + 1;
						lv.Items[iIndex].SubItems[1].Text = shiftOperator.ToString();
						shiftOperator--;
						lv.Items[iIndex + 1].SubItems[1].Text = shiftOperator.ToString();
					}
					sortManager.Sort(0, SortOrder.Ascending);
          this.EnableCheckAndSelect(lv, true);  
				}
			}
		}

		//************************************************
		//  Get the index of the lastshortcut response
		//************************************************
		private int GetLastShortcutIndex(ListView lv)
		{
			// Scans every row and keeps the last index whose response is a shortcut, returning -1
			// for an empty list or one with no shortcuts.
			int iLastShortcutIndex = -1;
			CannedResponse resp;
			foreach (ListViewItem lvi in lv.Items)
			{
				resp = lvi.Tag as CannedResponse;
				if (resp.Shortcut)
					iLastShortcutIndex = lvi.Index; 
			}
			return iLastShortcutIndex;
		}

    /// <summary>
    /// Deselecting row by row raises SelectedIndexChanged, so callers detach that handler first
    /// when they don't want it to run.
    /// </summary>
    private void RemoveListViewSelections(ListView lv)
    {
      foreach (ListViewItem lvi in lv.Items)
        if (lvi.Selected)
          lvi.Selected = false;
    }

		/// <summary>
		///		Checks if response text exists within given listview
		/// </summary>
		/// <param name="lv"></param>
		/// <param name="s"></param>
		/// <param name="bIgnoreCase"></param>
		/// <returns></returns>
		private ListViewItem ResponseExists(ListView lv, string s, bool bIgnoreCase)
		{
			// Returns the first row whose response text equals s, or null when there is none.
			ListViewItem resultItem = null;
			CannedResponse resp;
			foreach (ListViewItem li in lv.Items)
			{
				resp = li.Tag as CannedResponse;
				if (String.Compare(resp.ResponseText, s, bIgnoreCase) == 0)
				{
					resultItem = li;
					break;
				}
			}
			return resultItem;
		}

    /// <summary>
    /// Removing a delegate that was never added does nothing, so a disable call is harmless even
    /// when the handlers are already off.
    /// </summary>
    private void EnableCheckAndSelect(ListView lv, bool bEnable)
    {
      if (bEnable)
      {
        lv.ItemCheck += new ItemCheckEventHandler(OnItemCheck);  
        lv.SelectedIndexChanged += new EventHandler(OnSelectedIndexChangedResponseLV);
      }
      else  
      {
        lv.ItemCheck -= new ItemCheckEventHandler(OnItemCheck);  
        lv.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChangedResponseLV);
      }
    }

		/// <summary>
		/// Only the operator side has a Delete button, so the system branch leaves it alone.
		/// </summary>
		private void EnableButtons(bool bSystem, bool bEnable)
		{
			if (bSystem)
			{
				m_picMoveSystemResponseUp.Visible = bEnable;
				m_picMoveSystemResponseDown.Visible = bEnable;
				m_btnSelectSysResponse.Enabled = bEnable;
			}
			else
			{
				m_picMoveOperatorResponseUp.Visible = bEnable;
				m_picMoveOperatorResponseDown.Visible = bEnable;
				m_btnSelectOpResponse.Enabled = bEnable;
			  m_btnDelete.Enabled = bEnable;
			}
		}

		private void OnSelectCannedResponse(object sender, System.EventArgs e)
		{
		  // The selected row's response goes to SelectedCannedResponse, and DialogResult.Yes tells
		  // the caller a choice was made; with no selected row the dialog stays open.
		  if (sender == m_btnSelectOpResponse)
			{
			  if (m_lvOperatorCannedResponses.SelectedItems.Count > 0)
				{
				  m_SelectedCannedResponse = m_lvOperatorCannedResponses.SelectedItems[0].Tag as CannedResponse;
				  this.DialogResult = System.Windows.Forms.DialogResult.Yes;
				  Close();
				}
			}
			else if (sender == m_btnSelectSysResponse)
			{
			  if (m_lvSystemCannedResponses.SelectedItems.Count > 0)
				{
				  m_SelectedCannedResponse = m_lvSystemCannedResponses.SelectedItems[0].Tag as CannedResponse;
				  this.DialogResult = System.Windows.Forms.DialogResult.Yes;
				  Close();
				}
			}
		}

		private void OnCreateNew(object sender, System.EventArgs e)
		{
			// With the handlers off, clearing the selection leaves the emptied text box alone. The
			// next Save then finds no selected row and creates a new response.
			this.EnableCheckAndSelect(m_lvOperatorCannedResponses, false);
      m_btnDelete.Enabled = false;  
			m_txtOperatorResponse.Text = "";
			m_txtOperatorResponse.Focus();
      this.RemoveListViewSelections(m_lvOperatorCannedResponses);
      this.EnableCheckAndSelect(m_lvOperatorCannedResponses, true);
		}

		private void OnSaveResponse(object sender, System.EventArgs e)
		{
			string sResponseText = m_txtOperatorResponse.Text;
			ListView lvOperator = m_lvOperatorCannedResponses;
			// An empty text box is ignored, so no response with empty text is saved.
			if (sResponseText.Length > 0)
			{
        this.EnableCheckAndSelect(lvOperator, false);  
				ListViewItem lviSelecteListItem = m_lvOperatorCannedResponses.SelectedItems.Count > 0 ? m_lvOperatorCannedResponses.SelectedItems[0] : null;
				// Looks for the same text anywhere in the operator list, ignoring case.
				ListViewItem lvi = this.ResponseExists(lvOperator, sResponseText, true);
				// When a matching row other than the selected one exists, that row is selected and
				// an error is shown. When the match is the selected row itself nothing changes, so
				// a case-only edit such as "Hello" to "hello" is not saved. A selected row without
				// a match gets the new text, and no selection without a match adds a new response.
				if ((lviSelecteListItem == null && lvi != null) ||
						(lviSelecteListItem != null && lvi != null && lviSelecteListItem != lvi))
				{
					lvi.Selected = true;
					MessageBox.Show("There is already an existing operator response like the one shown below:\r\n\r\n" + lvi.SubItems[0].Text, "Response already exists", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else if (lviSelecteListItem != null && lviSelecteListItem == lvi)
				{
				}
				else if (lviSelecteListItem != null && lvi == null)
				{
					CannedResponse resp = lviSelecteListItem.Tag as CannedResponse;	
          resp.ResponseText = sResponseText;
          lviSelecteListItem.SubItems[2].Text = resp.ResponseText;
				}
				else if (lviSelecteListItem == null && lvi == null)
				{
					// New responses start with a placeholder name, which the user can rename
					// through label editing.
					string sResponseName = "<NEW>";
					CannedResponse resp = new CannedResponse(-1, true, sResponseName, m_txtOperatorResponse.Text, false);
					ListViewItem li = new ListViewItem(new string[]{resp.ResponseName,"",resp.ResponseText});
					li.Tag = resp;
					// The model gives the response its sequence first, so the sorted list places it last.
          m_CannedResponses.AddOperatorCannedResponse(resp);
					lvOperator.Items.Add(li);
          li.Selected = true;
				}
				else
					MessageBox.Show("Should not get here!");
        this.EnableCheckAndSelect(lvOperator, true);
        // Delete follows the final selection, which the branches above may have changed.
        m_btnDelete.Enabled = m_lvOperatorCannedResponses.SelectedItems.Count > 0;  
			}
		}

		private void OnDelete(object sender, System.EventArgs e)
		{
			ListView lvOperator = m_lvOperatorCannedResponses;
			if (lvOperator.SelectedItems.Count > 0)
			{
				this.EnableCheckAndSelect(lvOperator, false);
				ListViewItem li = lvOperator.SelectedItems[0];
				CannedResponse resp = li.Tag as CannedResponse;	
				int iIndex = li.Index;
				// The row is removed from the list before the model, and handlers are reattached
				// before the next row is selected. That way the selection change refreshes the
				// text box and buttons.
				lvOperator.Items.Remove(li);
			  m_CannedResponses.RemoveOperatorCannedResponse(resp);
				this.EnableCheckAndSelect(lvOperator, true);
				// Selects the row above the deleted one, e.g. deleting row 3 selects row 2, or the
				// new first row when row 0 was deleted.
				if (iIndex == 0)
				{
					if (lvOperator.Items.Count > 0)
						lvOperator.Items[0].Selected = true;
				}
				else
					lvOperator.Items[iIndex-1].Selected = true;
			}
		}
		
		private void OnMouseDownOperatorResponseLV(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.m_bMouseDownOperatorResponseLV = true;
		}

		private void OnMouseUpOperatorResponseLV(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.m_bMouseDownOperatorResponseLV = false;
		}

    private void OnKeyDownOperatorResponseLV(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      this.m_bKeyDownOperatorResponseLV = true;
    }

    private void OnKeyUpOperatorResponseLV(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.m_bKeyDownOperatorResponseLV = false;
		}

		private void OnMouseDownSystemResponseLV(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.m_bMouseDownSystemResponseLV = true;
		}

		private void OnMouseUpSystemResponseLV(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.m_bMouseDownSystemResponseLV = false;
		}

		private void OnKeyDownSystemResponseLV(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.m_bKeyDownSystemResponseLV = true;
		}

		private void OnKeyUpSystemResponseLV(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.m_bKeyDownSystemResponseLV = false;
		}

		private void OnSelectedIndexChangedResponseLV(object sender, System.EventArgs e)
		{
			// Delete always follows the operator list, whichever list raised the event.
			m_btnDelete.Enabled = m_lvOperatorCannedResponses.SelectedItems.Count > 0;
			ListView lv = sender as ListView;
			TextBox txt;
			int nSelected = lv.SelectedItems.Count;
			bool bSystem = (lv == m_lvSystemCannedResponses);
      bool bMouseOrKeyDown;
			if (bSystem)
			{
				txt = m_txtSystemResponse;
        bMouseOrKeyDown = this.m_bMouseDownSystemResponseLV || this.m_bKeyDownSystemResponseLV;
			}
			else
			{
				txt = m_txtOperatorResponse;
        bMouseOrKeyDown = this.m_bMouseDownOperatorResponseLV || this.m_bKeyDownOperatorResponseLV;
			}
			// A ListView briefly reports zero selected rows while a click or key moves the
			// selection. The text is cleared only when the selection is empty and no mouse button
			// or key is held in that list, so it doesn't blank between the old and the new row.
			if ((nSelected == 0 && !bMouseOrKeyDown) || nSelected > 0)
				if (nSelected > 0)
					txt.Text = lv.SelectedItems[0].SubItems[2].Text;
				else
					txt.Text = "";
			EnableButtons(bSystem, lv.SelectedItems.Count > 0);
		}

		/// <summary>
		///		This method is to disable the check box to be unchecked for sys admin
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// ItemCheck fires before the check state changes, and e.NewValue is the state about to
			// be applied.
			try
			{
        Trace.WriteLine("OnItemCheck() - MouseDown: " + m_bMouseDownOperatorResponseLV.ToString());
				ListView lvSource = sender as ListView;
				ListViewItem li = lvSource.Items[e.Index];
				CannedResponse resp = li.Tag as CannedResponse;
				Shortcut shiftOperator;
				if (e.NewValue == CheckState.Checked)
				{
					// The shortcut count is the last shortcut index plus one, e.g. 3 shortcut rows
					// give last index 2.
					int iLastShortcutIndex = this.GetLastShortcutIndex(lvSource);
					// Checking is allowed only while fewer than MaxShortcuts rows are shortcuts;
					// the new one is labelled base + count, right after the existing block.
					if (iLastShortcutIndex + 1 < m_CannedResponses.MaxShortcuts)
					{
					  resp.Shortcut = e.NewValue == CheckState.Checked;
					  shiftOperator = resp.IsOperatorCannedResponse ? m_CannedResponses.ShortcutKeyOperator : m_CannedResponses.ShortcutKeySystem;
					  shiftOperator += (iLastShortcutIndex + 1);
					  li.SubItems[1].Text = shiftOperator.ToString();
					}
					else
					{
						string sMsg = string.Format("Unable to add canned response:\r\n\r\n   '{0}'\r\n\r\nto the list of shortcut items: Only {1} items allowed", li.SubItems[0].Text, m_CannedResponses.MaxShortcuts);
						MessageBox.Show(sMsg, "Exceeded max number of shortcuts", MessageBoxButtons.OK, MessageBoxIcon.Error);
						// Setting NewValue back to the current state cancels the check, so the box
						// stays unchecked.
						e.NewValue = e.CurrentValue;
					}
				}
				else
				{
					// Unchecking clears the shortcut flag and the hot-key label.
					resp.Shortcut = e.NewValue == CheckState.Checked;
					li.SubItems[1].Text = "";
				}
				// After the re-sort, the labels of the leading shortcut rows are rewritten from
				// the base, so removing one closes its gap, e.g. base, base+2 become base, base+1.
				if (lvSource == m_lvOperatorCannedResponses)
				{
					m_OperatorCannedResponseSorter.Sort(0, SortOrder.Ascending);
					shiftOperator = m_CannedResponses.ShortcutKeyOperator;
				}
				else
				{
					m_SystemCannedResponseSorter.Sort(0, SortOrder.Ascending);
					shiftOperator = m_CannedResponses.ShortcutKeySystem;
				}
				// Renumbering stops at the first non-shortcut row, since shortcut rows are
				// expected to lead the sorted list.
				for (int i = 0; i < lvSource.Items.Count; i++)
				{
					ListViewItem liRow = lvSource.Items[i];
					CannedResponse respRow = liRow.Tag as CannedResponse;
					if (respRow.Shortcut)
					{
						if (liRow.SubItems[1].Text != shiftOperator.ToString())
							liRow.SubItems[1].Text = shiftOperator.ToString();
					}
					else
						break;
					shiftOperator++;
				}
			  // Selecting the toggled row shows its text and enables the buttons for that list
			  // when the selection handler is attached.
			  li.Selected = true;
			}
			catch (Exception ex)
			{
        // Exceptions are only written to the trace output and never leave the event handler.
        Trace.WriteLine(ex.ToString());
			}
		}

		private void OnAfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			// A null Label means the edit ended without a new name, so nothing is changed.
			if (e.Label != null)
			  if (e.Label.Length == 0)
			  {
					e.CancelEdit = true;
					MessageBox.Show("An empty Response Name is not permited", "Error setting Response Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
			  }
			  else
			  {
				  ListView lv = sender as ListView;
				  ListViewItem li = lv.Items[e.Item];
				  CannedResponse resp = li.Tag as CannedResponse;
					string sLabel = e.Label;
					// Names over the limit are cut to max-3 characters plus "...", e.g. with a
					// limit of 20 a 25-character name keeps 17 characters and ends at exactly 20.
					if (sLabel.Length > resp.ResponseNameMaxLength)
					{
						sLabel = sLabel.Substring(0, resp.ResponseNameMaxLength - 3);
						sLabel += "...";
						li.SubItems[0].Text = sLabel;
						// The truncated text has already been written to the row, and CancelEdit
						// stops the ListView from replacing it with the raw label.
						e.CancelEdit = true;
						string sMsg = string.Format("The Canned Response name is too long and has been truncated to:\r\n\r\n\t{0}\r\n", sLabel);
						MessageBox.Show(sMsg, "Canned Response names are limited to " + resp.ResponseNameMaxLength.ToString() + " characters", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					// The model always receives the final name, whether truncated or not.
					resp.ResponseName = sLabel;
			  }
		}

		private void m_panelAll_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		private void OnValidatingListView(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (sender == m_lvOperatorCannedResponses)
			{
			}
		}

		private void OnDoubleClickLV(object sender, System.EventArgs e)
		{
      Trace.WriteLine("DoubleClick()");
		}

		private void CannedResponsesForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
	  
		}

		private void OnTextChanged(object sender, System.EventArgs e)
		{
			
		}

		private void OnContextMenu(object sender, System.EventArgs e)
		{
			// Rebuilt on every popup so that the item texts and enabled states match the currently
			// selected row.
			m_ctxMenu.MenuItems.Clear();
			ListView lv = m_ctxMenu.SourceControl as ListView;
			// With no selected row the menu stays empty.
			if (lv.SelectedItems.Count > 0)
			{
				CannedResponse resp = lv.SelectedItems[0].Tag as CannedResponse;
				if (resp.Shortcut)
					m_miChangeShortcut.Text = "Remove from shortcuts";
				else
					m_miChangeShortcut.Text = "Add to shortcuts";
				// Uses the same rules as MoveItemUp and MoveItemDown, so a menu entry is enabled
				// only when that move would actually happen.
				m_miMoveUp.Enabled = false;
				if (lv.SelectedItems.Count == 1 && lv.Items.Count > 1)
				{
					int iLastShortcutIndex = this.GetLastShortcutIndex(lv) + 1;
					int iIndex = lv.SelectedItems[0].Index;
					if ((resp.Shortcut == true && iIndex > 0) ||
						(resp.Shortcut == false && iIndex > iLastShortcutIndex))
						m_miMoveUp.Enabled = true;
				}
				m_miMoveDown.Enabled = false;
		  if (lv.SelectedItems.Count == 1 && lv.Items.Count > 1)
		  {
					int iLastShortcutIndex = this.GetLastShortcutIndex(lv);
		    int iIndex = lv.SelectedItems[0].Index;
		    if ((resp.Shortcut == true && iIndex < iLastShortcutIndex) ||
		      (resp.Shortcut == false && iIndex > iLastShortcutIndex && iIndex < lv.Items.Count - 1))
		      m_miMoveDown.Enabled = true;
		  }
				// Only the operator list offers add, delete, name and text editing, and the URL
				// toggle; the system list gets just shortcut and move items.
				if (lv == m_lvOperatorCannedResponses)
				{
					m_ctxMenu.MenuItems.Add(m_miAddNewResponse);
					m_ctxMenu.MenuItems.Add(m_miDeleteResponse);
					m_ctxMenu.MenuItems.Add("-");
				}
				m_ctxMenu.MenuItems.Add(m_miChangeShortcut);
				m_ctxMenu.MenuItems.Add("-");
				m_ctxMenu.MenuItems.Add(m_miMoveUp);
				m_ctxMenu.MenuItems.Add(m_miMoveDown);
				if (lv == m_lvOperatorCannedResponses)
				{
          if (resp.IsURL)
            m_miURL.Text = "Remove from Push URL list";
          else
            m_miURL.Text = "Add to Push URL list";
					m_ctxMenu.MenuItems.Add("-");
					m_ctxMenu.MenuItems.Add(m_miEditResponseName);
					m_ctxMenu.MenuItems.Add(m_miEditResponseText);
					m_ctxMenu.MenuItems.Add("-");
					m_ctxMenu.MenuItems.Add(m_miURL);
				}
			}
		}

    //  ****************************
    //  CannedResponse returned to the msg thread after user selects and closes
    //  ****************************
    public CannedResponse SelectedCannedResponse
    {
      // Read by the caller after a Select button has set DialogResult.Yes; null otherwise.
      get {return m_SelectedCannedResponse;}
    }

    /// <summary>
    ///   Change shortcut
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnChangeShortcut(object sender, EventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      ContextMenu menu = mi.GetContextMenu();
      ListView lv = menu.SourceControl as ListView;
      if (lv.SelectedItems.Count > 0)
      {
			  ListViewItem li = lv.SelectedItems[0];
        // Toggling Checked raises ItemCheck, so OnItemCheck applies the shortcut limit and the
        // renumbering.
        li.Checked = !li.Checked;
      }
    }

    /// <summary>
    ///   Move response item up
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnMoveUp(object sender, EventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      ContextMenu menu = mi.GetContextMenu();
      ListView lv = menu.SourceControl as ListView;
      if (lv.SelectedItems.Count > 0)
      {
        // The menu's source control decides which list is moved, through the same rules as the
        // arrow pictures.
        this.MoveItemUp(lv == m_lvSystemCannedResponses);
      }
    }

    /// <summary>
    ///   Move response item down
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnMoveDown(object sender, EventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      ContextMenu menu = mi.GetContextMenu();
      ListView lv = menu.SourceControl as ListView;
      if (lv.SelectedItems.Count > 0)
      {
        this.MoveItemDown(lv == m_lvSystemCannedResponses);
      }
    }

    /// <summary>
    ///   Selects response text textbox
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnEditResponseText(object sender, EventArgs e)
    {
      // Only moves focus; the edited text is stored when Save is pressed with the row still
      // selected.
      m_txtOperatorResponse.Focus();
    }

    /// <summary>
    ///   Edits response name
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
		private void OnEditResponseName(object sender, EventArgs e)
		{
      // Starts in-place editing of the name column; OnAfterLabelEdit checks and stores the result.
      if (m_lvOperatorCannedResponses.SelectedItems.Count > 0)
				m_lvOperatorCannedResponses.SelectedItems[0].BeginEdit();
		}

    /// <summary>
    ///   Edits per-user URL flag
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
		private void OnSetURLStatus(object sender, EventArgs e)
		{
			if (m_lvOperatorCannedResponses.SelectedItems.Count > 0)
			{
				ListViewItem li = m_lvOperatorCannedResponses.SelectedItems[0];
        CannedResponse resp = li.Tag as CannedResponse;
				// Flips the URL flag and recolours the row blue or back to normal text to match.
				resp.IsURL = !resp.IsURL;
        li.ForeColor = resp.IsURL ? Color.Blue : SystemColors.WindowText;
			}
		}
	}
}
