// Dialog that adds a site (name and SMTP server) to an account through the service, then refreshes
// the main window.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class AddSite : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelSiteName;
		private System.Windows.Forms.Label labelSmtp;
		private System.Windows.Forms.TextBox textBoxSiteName;
		private System.Windows.Forms.TextBox textBoxSmtp;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Account the new site is added to; it is passed unchanged to WebSite.Modify.
		/// </summary>
		private int _accountID;

		public AddSite(int accountID)
		{
			InitializeComponent();

			_accountID = accountID;
		}

		private void InitializeComponent()
		{
			this.labelSiteName = new System.Windows.Forms.Label();
			this.labelSmtp = new System.Windows.Forms.Label();
			this.textBoxSiteName = new System.Windows.Forms.TextBox();
			this.textBoxSmtp = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelSiteName
			// 
			this.labelSiteName.Location = new System.Drawing.Point(8, 8);
			this.labelSiteName.Name = "labelSiteName";
			this.labelSiteName.Size = new System.Drawing.Size(120, 23);
			this.labelSiteName.TabIndex = 0;
			this.labelSiteName.Text = "Site name:";
			// 
			// textBoxSiteName
			// 
			this.textBoxSiteName.Location = new System.Drawing.Point(136, 8);
			this.textBoxSiteName.Name = "textBoxSiteName";
			this.textBoxSiteName.Size = new System.Drawing.Size(200, 20);
			this.textBoxSiteName.TabIndex = 1;
			this.textBoxSiteName.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// labelSmtp
			// 
			this.labelSmtp.Location = new System.Drawing.Point(8, 36);
			this.labelSmtp.Name = "labelSmtp";
			this.labelSmtp.Size = new System.Drawing.Size(120, 23);
			this.labelSmtp.TabIndex = 2;
			this.labelSmtp.Text = "SMTP server:";
			// 
			// textBoxSmtp
			// 
			this.textBoxSmtp.Location = new System.Drawing.Point(136, 36);
			this.textBoxSmtp.Name = "textBoxSmtp";
			this.textBoxSmtp.Size = new System.Drawing.Size(200, 20);
			this.textBoxSmtp.TabIndex = 3;
			this.textBoxSmtp.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(176, 68);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.TabIndex = 4;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(260, 68);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "&Cancel";
			// 
			// AddSite
			// 
			this.AcceptButton = this.buttonAdd;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(346, 100);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.textBoxSmtp);
			this.Controls.Add(this.labelSmtp);
			this.Controls.Add(this.textBoxSiteName);
			this.Controls.Add(this.labelSiteName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddSite";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Site";
			this.ResumeLayout(false);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			// The tree drops sites without an SMTP server, so both fields are needed.
			buttonAdd.Enabled = (0 < textBoxSiteName.Text.Length && 0 < textBoxSmtp.Text.Length);
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			string name = textBoxSiteName.Text;
			// The name is checked on click; a refused name shows a message and leaves the dialog
			// open with both fields as typed.
			if(NameFormatType.Ok != frmMain.IsValidName(name))
			{
				MessageBox.Show("Site names can not contain leading, trailing or consecutive white space characters.", "Invalid name", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			// Site ID 0 asks the server for a new site.
			else if(WebSite.Modify(false, _accountID, 0, name, textBoxSmtp.Text))
			{
				// Only a true result from Modify closes the dialog; false leaves it open so the
				// user can change the input or cancel.
				this.DialogResult = DialogResult.OK;
				// The main window's refresh is queued, not run inline, so it happens after this
				// click handler has finished.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}
	}
}
