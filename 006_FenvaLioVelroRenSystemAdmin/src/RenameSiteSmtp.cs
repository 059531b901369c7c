// Dialog that changes a site's SMTP server through the service, then refreshes the main window.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class RenameSiteSmtp : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelSmtp;
		private System.Windows.Forms.TextBox textBoxSmtp;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonCancel;
		private int _accountID;
		private int _siteID;
		private string _siteName;

		public RenameSiteSmtp(int accountID, int siteID, string siteName)
		{
			InitializeComponent();

			_accountID = accountID;
			_siteID = siteID;
			_siteName = siteName;
			Text = string.Format("SMTP server of site {0}", siteName);

			// The as cast gives null when the ID has no WebSite entry; the box then starts empty,
			// and Save stays disabled until text is typed.
			WebSite site = frmMain.MainForm.m_htSites[siteID] as WebSite;
			if(null != site)
				textBoxSmtp.Text = site.SMTP;
		}

		private void InitializeComponent()
		{
			this.labelSmtp = new System.Windows.Forms.Label();
			this.textBoxSmtp = new System.Windows.Forms.TextBox();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelSmtp
			// 
			this.labelSmtp.Location = new System.Drawing.Point(8, 8);
			this.labelSmtp.Name = "labelSmtp";
			this.labelSmtp.Size = new System.Drawing.Size(120, 23);
			this.labelSmtp.TabIndex = 0;
			this.labelSmtp.Text = "SMTP server:";
			// 
			// textBoxSmtp
			// 
			this.textBoxSmtp.Location = new System.Drawing.Point(136, 8);
			this.textBoxSmtp.Name = "textBoxSmtp";
			this.textBoxSmtp.Size = new System.Drawing.Size(200, 20);
			this.textBoxSmtp.TabIndex = 1;
			this.textBoxSmtp.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// buttonSave
			// 
			this.buttonSave.Enabled = false;
			this.buttonSave.Location = new System.Drawing.Point(176, 40);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.TabIndex = 2;
			this.buttonSave.Text = "&Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(260, 40);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "&Cancel";
			// 
			// RenameSiteSmtp
			// 
			this.AcceptButton = this.buttonSave;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(346, 72);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.textBoxSmtp);
			this.Controls.Add(this.labelSmtp);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RenameSiteSmtp";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			// Any text that is not empty enables Save, even spaces alone.
			buttonSave.Enabled = (0 < textBoxSmtp.Text.Length);
		}

		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			// The site keeps its name; only the SMTP server changes.
			if(WebSite.Modify(false, _accountID, _siteID, _siteName, textBoxSmtp.Text))
			{
				this.DialogResult = DialogResult.OK;
				// BeginInvoke queues SyncData to run on the main window's thread instead of
				// running it inside this click handler; setting DialogResult above closes the
				// modal dialog.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}
	}
}
