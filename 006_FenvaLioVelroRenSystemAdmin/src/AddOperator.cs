// Dialog that adds an operator (name, password, account administrator flag) to an account through
// the service, then refreshes the main window.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class AddOperator : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelOperatorName;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxOperatorName;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.CheckBox checkBoxAccountAdmin;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Account the new operator is created under; it is passed unchanged to Operator.Modify.
		/// </summary>
		private int _accountID;

		public AddOperator(int accountID)
		{
			InitializeComponent();

			_accountID = accountID;
		}

		private void InitializeComponent()
		{
			this.labelOperatorName = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxOperatorName = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.checkBoxAccountAdmin = new System.Windows.Forms.CheckBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelOperatorName
			// 
			this.labelOperatorName.Location = new System.Drawing.Point(8, 8);
			this.labelOperatorName.Name = "labelOperatorName";
			this.labelOperatorName.Size = new System.Drawing.Size(120, 23);
			this.labelOperatorName.TabIndex = 0;
			this.labelOperatorName.Text = "Operator name:";
			// 
			// textBoxOperatorName
			// 
			this.textBoxOperatorName.Location = new System.Drawing.Point(136, 8);
			this.textBoxOperatorName.Name = "textBoxOperatorName";
			this.textBoxOperatorName.Size = new System.Drawing.Size(200, 20);
			this.textBoxOperatorName.TabIndex = 1;
			this.textBoxOperatorName.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(8, 36);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(120, 23);
			this.labelPassword.TabIndex = 2;
			this.labelPassword.Text = "Password:";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(136, 36);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(200, 20);
			this.textBoxPassword.TabIndex = 3;
			this.textBoxPassword.TextChanged += new System.EventHandler(this.TextChangedHandler);
			// 
			// checkBoxAccountAdmin
			// 
			this.checkBoxAccountAdmin.Location = new System.Drawing.Point(136, 60);
			this.checkBoxAccountAdmin.Name = "checkBoxAccountAdmin";
			this.checkBoxAccountAdmin.Size = new System.Drawing.Size(200, 24);
			this.checkBoxAccountAdmin.TabIndex = 4;
			this.checkBoxAccountAdmin.Text = "Account administrator";
			// 
			// buttonAdd
			// 
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(176, 92);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.TabIndex = 5;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(260, 92);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "&Cancel";
			// 
			// AddOperator
			// 
			this.AcceptButton = this.buttonAdd;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(346, 124);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.checkBoxAccountAdmin);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxOperatorName);
			this.Controls.Add(this.labelOperatorName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddOperator";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Operator";
			this.ResumeLayout(false);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			// Both text boxes share this handler. Add starts disabled and stays so until the name
			// and the password each hold at least one character. The check box plays no part.
			buttonAdd.Enabled = (0 < textBoxOperatorName.Text.Length && 0 < textBoxPassword.Text.Length);
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			string name = textBoxOperatorName.Text;
			// Name rules are checked on click rather than while typing, so "a  b" enables Add but
			// is refused here, and the dialog stays open with its input.
			if(NameFormatType.IsValid != frmMain.IsValidName(name))
			{
				MessageBox.Show("Operator names can not contain leading, trailing or consecutive white space characters.", "Invalid name", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			// Operator ID 0 asks the server for a new operator; 100 is the chat limit the program
			// always sends.
			else if(Operator.Modify(false, _accountID, 0, name, textBoxPassword.Text, checkBoxAccountAdmin.Checked, 100))
			{
				// Setting DialogResult closes the modal dialog; when Modify returns false this is
				// skipped and the dialog stays open.
				this.DialogResult = DialogResult.OK;
				// BeginInvoke queues SyncData on the main form's message loop, so the refresh runs
				// after this handler returns rather than inside it.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}
	}
}
