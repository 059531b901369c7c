// Dialog that adds an account through the service, then refreshes the main window.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// Asks for one account name; Add stays disabled until the box has text, and a name that passes
	/// the check and is added closes the dialog with OK.
	/// </summary>
	public class AddAccount : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelAccountName;
		private System.Windows.Forms.TextBox textBoxAccountName;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonCancel;

		public AddAccount()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelAccountName = new System.Windows.Forms.Label();
			this.textBoxAccountName = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelAccountName
			// 
			this.labelAccountName.Location = new System.Drawing.Point(8, 8);
			this.labelAccountName.Name = "labelAccountName";
			this.labelAccountName.Size = new System.Drawing.Size(120, 23);
			this.labelAccountName.TabIndex = 0;
			this.labelAccountName.Text = "Account name:";
			// 
			// textBoxAccountName
			// 
			this.textBoxAccountName.Location = new System.Drawing.Point(136, 8);
			this.textBoxAccountName.Name = "textBoxAccountName";
			this.textBoxAccountName.Size = new System.Drawing.Size(200, 20);
			this.textBoxAccountName.TabIndex = 1;
			this.textBoxAccountName.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(176, 40);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.TabIndex = 2;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(260, 40);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "&Cancel";
			// 
			// AddAccount
			// 
			this.AcceptButton = this.buttonAdd;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(346, 72);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.textBoxAccountName);
			this.Controls.Add(this.labelAccountName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddAccount";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Account";
			this.ResumeLayout(false);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			buttonAdd.Enabled = (0 < textBoxAccountName.Text.Length);
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			string name = textBoxAccountName.Text;
			// Any result other than Ok shows the error and leaves the dialog open for correction.
			if(NameFormatType.Ok != frmMain.IsValidName(name))
			{
				MessageBox.Show("Account names can not contain leading, trailing or consecutive white space characters.", "Invalid name", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// A new account has no current name.
			else if(Account.Modify(false, null, name))
			{
				this.DialogResult = DialogResult.OK;
				// BeginInvoke queues the main window's SyncData on its UI thread without waiting
				// for it.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}
	}
}
