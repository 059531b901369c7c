// Dialog that shows the server's registration data (GetRegistrationDataAsString) to send to the
// vendor for a licence key file, and saves it to a file.
using System;
using System.IO;
using System.Windows.Forms;
using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class RequestLicense : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.TextBox textBoxData;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonClose;

		public RequestLicense()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelInfo = new System.Windows.Forms.Label();
			this.textBoxData = new System.Windows.Forms.TextBox();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(8, 8);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(368, 32);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "Send the registration data below to FenvaLio Software, Inc. to obtain a license key file for your VelroRen Server.";
			// 
			// textBoxData
			// 
			this.textBoxData.Location = new System.Drawing.Point(8, 44);
			this.textBoxData.Multiline = true;
			this.textBoxData.Name = "textBoxData";
			this.textBoxData.ReadOnly = true;
			this.textBoxData.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxData.Size = new System.Drawing.Size(368, 120);
			this.textBoxData.TabIndex = 1;
			// 
			// buttonSave
			// 
			this.buttonSave.Enabled = false;
			this.buttonSave.Location = new System.Drawing.Point(216, 172);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.TabIndex = 2;
			this.buttonSave.Text = "&Save As...";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(300, 172);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 3;
			this.buttonClose.Text = "&Close";
			// 
			// RequestLicense
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(386, 204);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.textBoxData);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RequestLicense";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Request License Key File";
			this.Load += new System.EventHandler(this.RequestLicense_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Save is enabled only once the data has arrived; on a socket or remoting failure the box
		/// stays empty and Save stays disabled, and other exceptions are not caught here.
		/// </summary>
		private void RequestLicense_Load(object sender, System.EventArgs e)
		{
			try
			{
				// The data is fetched when the form loads, not in the constructor, so a failure
				// message appears as the dialog opens.
				WebSvcMgr svcMgr = new WebSvcMgr();
				textBoxData.Text = svcMgr.GetRegistrationDataAsString();
				buttonSave.Enabled = true;
			}
			catch(System.Net.Sockets.SocketException)
			{
				MessageBox.Show("Failed to connect to VelroRen Server, likely cause is Windows service not started.", "Failed to connect.", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(System.Runtime.Remoting.RemotingException)
			{
				MessageBox.Show("Failed to connect to VelroRen Server, likely cause is Windows service not started.", "Failed to connect.", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// By default, SaveFileDialog asks before replacing an existing file, and WriteAllText then
		/// overwrites that file with the box's text.
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlgSave = new SaveFileDialog();
			dlgSave.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
			dlgSave.FileName = "VelroRenRegistration.txt";
			if(DialogResult.OK == dlgSave.ShowDialog())
				File.WriteAllText(dlgSave.FileName, textBoxData.Text);
		}
	}
}
