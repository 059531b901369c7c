// Dialog that sets an operator's password through the service; the caller refreshes the main window.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class SetPassOperator : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonCancel;
		private Operator _operator;

		public SetPassOperator(Operator op)
		{
			InitializeComponent();

			// The operator is kept whole so that Save can send its account, ID, name and admin
			// flag again along with the new password.
			_operator = op;
			Text = string.Format("Set password for {0}", op.Name);
		}

		private void InitializeComponent()
		{
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(8, 8);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(120, 23);
			this.labelPassword.TabIndex = 0;
			this.labelPassword.Text = "New password:";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(136, 8);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(200, 20);
			this.textBoxPassword.TabIndex = 1;
			this.textBoxPassword.TextChanged += new System.EventHandler(this.TextChangedHandler);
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
			// SetPassOperator
			// 
			this.AcceptButton = this.buttonSave;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(346, 72);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelPassword);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetPassOperator";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		private void TextChangedHandler(object sender, System.EventArgs args)
		{
			// Save is the AcceptButton and starts disabled, so Enter does nothing until the box
			// holds some text.
			buttonSave.Enabled = (0 < textBoxPassword.Text.Length);
		}

		/// <summary>
		/// On success, DialogResult OK closes the dialog; otherwise it stays open with the typed
		/// password, ready for another try.
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			// Name and admin flag are sent unchanged with the new password.
			if(Operator.Modify(false, _operator.Acct.ID, _operator.ID, _operator.Name, textBoxPassword.Text, _operator.AcctAdmin, 100))
				this.DialogResult = DialogResult.OK;
		}
	}
}
