// Dialog that lists the system administrators and adds, changes (name, password) and deletes them
// through the service.
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Windows.Forms;
using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// The list comes from frmMain.MainForm.SysAdmins and is rebuilt after each change, which
	/// reloads the main window from the server.
	/// </summary>
	public class ManageSystemAdministrators : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each item's Tag holds the SystemAdministrator it shows, and the Selected property reads
		/// it back from there.
		/// </summary>
		private System.Windows.Forms.ListView listViewAdmins;
		private System.Windows.Forms.Label labelUserName;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxUserName;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonClose;

		/// <summary>
		/// FillList must run after InitializeComponent, because it fills the list view and text
		/// boxes that method creates.
		/// </summary>
		public ManageSystemAdministrators()
		{
			InitializeComponent();
			FillList();
		}

		/// <summary>
		/// Close has DialogResult Cancel and is the CancelButton, so both it and Esc close the
		/// dialog without a handler of their own; the list sorts names in ascending order.
		/// </summary>
		private void InitializeComponent()
		{
			this.listViewAdmins = new System.Windows.Forms.ListView();
			this.labelUserName = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxUserName = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listViewAdmins
			// 
			this.listViewAdmins.FullRowSelect = true;
			this.listViewAdmins.HideSelection = false;
			this.listViewAdmins.Location = new System.Drawing.Point(8, 8);
			this.listViewAdmins.MultiSelect = false;
			this.listViewAdmins.Name = "listViewAdmins";
			this.listViewAdmins.Size = new System.Drawing.Size(240, 160);
			this.listViewAdmins.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewAdmins.TabIndex = 0;
			this.listViewAdmins.View = System.Windows.Forms.View.Details;
			this.listViewAdmins.Columns.Add("System administrator", 220, HorizontalAlignment.Left);
			this.listViewAdmins.SelectedIndexChanged += new System.EventHandler(this.listViewAdmins_SelectedIndexChanged);
			// 
			// labelUserName
			// 
			this.labelUserName.Location = new System.Drawing.Point(8, 176);
			this.labelUserName.Name = "labelUserName";
			this.labelUserName.Size = new System.Drawing.Size(80, 23);
			this.labelUserName.TabIndex = 1;
			this.labelUserName.Text = "User name:";
			// 
			// textBoxUserName
			// 
			this.textBoxUserName.Location = new System.Drawing.Point(96, 176);
			this.textBoxUserName.Name = "textBoxUserName";
			this.textBoxUserName.Size = new System.Drawing.Size(152, 20);
			this.textBoxUserName.TabIndex = 2;
			this.textBoxUserName.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(8, 204);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(80, 23);
			this.labelPassword.TabIndex = 3;
			this.labelPassword.Text = "Password:";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(96, 204);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(152, 20);
			this.textBoxPassword.TabIndex = 4;
			this.textBoxPassword.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Location = new System.Drawing.Point(256, 176);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.TabIndex = 5;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(256, 204);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.TabIndex = 6;
			this.buttonSave.Text = "&Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonDelete
			// 
			this.buttonDelete.Location = new System.Drawing.Point(256, 8);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.TabIndex = 7;
			this.buttonDelete.Text = "&Delete";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(256, 236);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 8;
			this.buttonClose.Text = "&Close";
			// 
			// ManageSystemAdministrators
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(338, 268);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxUserName);
			this.Controls.Add(this.labelUserName);
			this.Controls.Add(this.listViewAdmins);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManageSystemAdministrators";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Manage System Administrators";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Rebuilds the items from the cached SysAdmins and empties both boxes, so Add and Save
		/// stay disabled until a name and a password are typed or an item is picked.
		/// </summary>
		private void FillList()
		{
			listViewAdmins.Items.Clear();
			foreach(SystemAdministrator sa in frmMain.MainForm.SysAdmins)
			{
				ListViewItem lvi = new ListViewItem(sa.UserName);
				lvi.Tag = sa;
				listViewAdmins.Items.Add(lvi);
			}
			textBoxUserName.Text = "";
			textBoxPassword.Text = "";
			SyncView();
		}

		private SystemAdministrator Selected
		{
			get
			{
				// MultiSelect is off, so this returns null only when nothing is selected; Save and
				// Delete are enabled only when it is not null.
				if(1 != listViewAdmins.SelectedItems.Count)
					return null;
				return (SystemAdministrator)listViewAdmins.SelectedItems[0].Tag;
			}
		}

		/// <summary>
		/// Add and Save need a user name and a password, Save and Delete a selected administrator.
		/// </summary>
		private void SyncView()
		{
			bool filled = (0 < textBoxUserName.Text.Length && 0 < textBoxPassword.Text.Length);
			buttonAdd.Enabled = filled;
			buttonSave.Enabled = filled && null != Selected;
			buttonDelete.Enabled = (null != Selected);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			SyncView();
		}

		private void listViewAdmins_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			SystemAdministrator sa = Selected;
			if(null != sa)
			{
				textBoxUserName.Text = sa.UserName;
				// When the selection is cleared, the boxes keep their text, so Add can reuse it
				// for a new entry.
				textBoxPassword.Text = sa.Password;
			}
			SyncView();
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			// With no current name or password, the service adds a new administrator.
			if(Modify(false, null, null, textBoxUserName.Text, textBoxPassword.Text))
				Reload();
		}

		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			// Selected is not null here, because Save is enabled only while an item is selected;
			// the old name and password identify the record to change.
			SystemAdministrator sa = Selected;
			string newName = textBoxUserName.Text;
			string newPassword = textBoxPassword.Text;
			if(Modify(false, sa.UserName, sa.Password, newName, newPassword))
			{
				// SyncData logs in again with the stored login and password, so they follow a
				// change of the administrator who is logged in.
				if(sa.UserName == frmMain.MainForm.CurrentSystemAdminLogin)
				{
					frmMain.MainForm.CurrentSystemAdminLogin = newName;
					frmMain.MainForm.CurrentSystemAdminPassword = newPassword;
				}
				Reload();
			}
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			SystemAdministrator sa = Selected;
			// Names are compared with ==, which is case-sensitive.
			if(sa.UserName == frmMain.MainForm.CurrentSystemAdminLogin)
			{
				MessageBox.Show("The system administrator who is logged in can not be deleted.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			DialogResult rc = MessageBox.Show(string.Format("Are you sure you want to permanently delete the system administrator {0}?", sa.UserName),
				"Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			// Modify runs only after the user answers Yes, because && stops when the answer is No.
			if(DialogResult.Yes == rc && Modify(true, sa.UserName, sa.Password, null, null))
				Reload();
		}

		private void Reload()
		{
			// SyncData must come first, so that FillList reads the refreshed SysAdmins.
			frmMain.MainForm.SyncData();
			FillList();
		}

		/// <summary>
		/// Adds (no current name), changes or deletes a system administrator. True only when the
		/// server returns null; errors are shown here.
		/// </summary>
		internal static bool Modify(bool delete, string currentName, string currentPassword, string newName, string newPassword)
		{
			bool bOK = false;
			try
			{
				// A new WebSvcMgr is made on each call; exceptions other than the two caught below
				// are passed on to the caller.
				WebSvcMgr svcMgr = new WebSvcMgr();
				string sResult = svcMgr.ModifySysAdmin(delete, currentName, currentPassword, newName, newPassword);
				if(null == sResult)
					bOK = true;
				else
				{
					// For example, if the server returns "Name Already Exists" and newName is
					// "ops", the message shows "System administrator name (ops) already exists";
					// the match ignores case.
					if(-1 != sResult.ToLower().IndexOf("already exists") && "" != sResult)
						sResult = string.Format("System administrator name ({0}) already exists", newName);

					MessageBox.Show(string.Format("The following error was returned from the server {0}, if problem continues ", sResult) +
						"contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			catch(RemotingException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			catch(SocketException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			// Returns false after any server message or communication failure, so callers skip
			// Reload and the list stays as it was.
			return bOK;
		}
	}
}
