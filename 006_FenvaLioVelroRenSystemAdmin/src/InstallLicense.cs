// Dialog that picks the licence key file to install; frmMain loads and checks it and hands it to the
// service.
using System;
using System.IO;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class InstallLicense : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.TextBox textBoxPath;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Button buttonInstall;
		private System.Windows.Forms.Button buttonCancel;

		public InstallLicense()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Full path of the chosen licence key file.
		/// </summary>
		internal string Path
		{
			// Returned as typed. File.Exists was true at the last edit, but that does not hold the
			// file in place until the caller reads it.
			get { return textBoxPath.Text; }
		}

		private void InitializeComponent()
		{
			this.labelPath = new System.Windows.Forms.Label();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.buttonInstall = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelPath
			// 
			this.labelPath.Location = new System.Drawing.Point(8, 8);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(120, 23);
			this.labelPath.TabIndex = 0;
			this.labelPath.Text = "License key file:";
			// 
			// textBoxPath
			// 
			this.textBoxPath.Location = new System.Drawing.Point(8, 32);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Size = new System.Drawing.Size(284, 20);
			this.textBoxPath.TabIndex = 1;
			this.textBoxPath.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(300, 30);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.TabIndex = 2;
			this.buttonBrowse.Text = "&Browse...";
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// buttonInstall
			// 
			this.buttonInstall.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonInstall.Enabled = false;
			this.buttonInstall.Location = new System.Drawing.Point(216, 64);
			this.buttonInstall.Name = "buttonInstall";
			this.buttonInstall.TabIndex = 3;
			this.buttonInstall.Text = "&Install";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(300, 64);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "&Cancel";
			// 
			// InstallLicense
			// 
			this.AcceptButton = this.buttonInstall;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(386, 96);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonInstall);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.textBoxPath);
			this.Controls.Add(this.labelPath);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstallLicense";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Install License Key File";
			this.ResumeLayout(false);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			// Runs on each edit and also when Browse sets the text, so typed and picked paths are
			// both checked; an empty path or a directory leaves Install disabled.
			buttonInstall.Enabled = File.Exists(textBoxPath.Text);
		}

		private void buttonBrowse_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlgOpenFile = new OpenFileDialog();
			dlgOpenFile.Filter = "License key files (*.lic)|*.lic|All files (*.*)|*.*";
			// The path changes only on OK, so cancelling the picker keeps the old path and the
			// Install button's state.
			if(DialogResult.OK == dlgOpenFile.ShowDialog())
				textBoxPath.Text = dlgOpenFile.FileName;
		}
	}
}
