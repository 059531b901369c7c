// Dialog that asks for a canned response's name and text; the caller sends them to the service.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class AddAccountCannedResponse : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelResponseName;
		private System.Windows.Forms.Label labelResponseText;
		private System.Windows.Forms.TextBox textBoxResponseName;
		private System.Windows.Forms.TextBox textBoxResponseText;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Stored from the constructor argument and not read anywhere in this class.
		/// </summary>
		private int _accountID;

		/// <summary>
		/// Adds a new response to the account.
		/// </summary>
		public AddAccountCannedResponse(int accountID) : this(accountID, "&Add", "", "")
		{}

		/// <summary>
		/// Edits a response: okText labels the OK button, name and text are the current values.
		/// </summary>
		public AddAccountCannedResponse(int accountID, string okText, string name, string text)
		{
			InitializeComponent();

			_accountID = accountID;
			buttonOK.Text = okText;
			textBoxResponseName.Text = name;
			textBoxResponseText.Text = text;
			// SyncView runs once after the fields are filled, so OK starts enabled only when both
			// given values are non-empty; with the add constructor's empty strings it starts
			// disabled.
			SyncView();
		}

		/// <summary>
		/// Read by the caller after the dialog closes; returns the text exactly as typed, with no
		/// trimming.
		/// </summary>
		internal string ResponseName
		{
			get { return textBoxResponseName.Text; }
		}

		internal string ResponseText
		{
			get { return textBoxResponseText.Text; }
		}

		private void InitializeComponent()
		{
			this.labelResponseName = new System.Windows.Forms.Label();
			this.labelResponseText = new System.Windows.Forms.Label();
			this.textBoxResponseName = new System.Windows.Forms.TextBox();
			this.textBoxResponseText = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelResponseName
			// 
			this.labelResponseName.Location = new System.Drawing.Point(8, 8);
			this.labelResponseName.Name = "labelResponseName";
			this.labelResponseName.Size = new System.Drawing.Size(120, 23);
			this.labelResponseName.TabIndex = 0;
			this.labelResponseName.Text = "Response name:";
			// 
			// textBoxResponseName
			// 
			this.textBoxResponseName.Location = new System.Drawing.Point(136, 8);
			this.textBoxResponseName.Name = "textBoxResponseName";
			this.textBoxResponseName.Size = new System.Drawing.Size(240, 20);
			this.textBoxResponseName.TabIndex = 1;
			this.textBoxResponseName.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// labelResponseText
			// 
			this.labelResponseText.Location = new System.Drawing.Point(8, 36);
			this.labelResponseText.Name = "labelResponseText";
			this.labelResponseText.Size = new System.Drawing.Size(120, 23);
			this.labelResponseText.TabIndex = 2;
			this.labelResponseText.Text = "Response:";
			// 
			// textBoxResponseText
			// 
			this.textBoxResponseText.AcceptsReturn = true;
			this.textBoxResponseText.Location = new System.Drawing.Point(136, 36);
			this.textBoxResponseText.Multiline = true;
			this.textBoxResponseText.Name = "textBoxResponseText";
			this.textBoxResponseText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxResponseText.Size = new System.Drawing.Size(240, 96);
			this.textBoxResponseText.TabIndex = 3;
			this.textBoxResponseText.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(216, 140);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 4;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(300, 140);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "&Cancel";
			// 
			// AddAccountCannedResponse
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(386, 172);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxResponseText);
			this.Controls.Add(this.labelResponseText);
			this.Controls.Add(this.textBoxResponseName);
			this.Controls.Add(this.labelResponseName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddAccountCannedResponse";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Canned Response";
			this.ResumeLayout(false);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			// Both text boxes share this handler, so each edit in either one re-checks the OK
			// button.
			SyncView();
		}

		/// <summary>
		/// OK needs both a name and a text.
		/// </summary>
		private void SyncView()
		{
			// Only the length is tested, so white space counts as text: name " " with text "x"
			// enables OK.
			buttonOK.Enabled = (0 < textBoxResponseName.Text.Length && 0 < textBoxResponseText.Text.Length);
		}
	}
}
