// Login dialog of the system administrator program: authenticates with the service and keeps the
// DataSet it returns, which frmMain loads into the tree.
using System;
using System.Data;
using System.Windows.Forms;
using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// Closes with OK only after the service accepted the login. Connection and login errors are
	/// shown here and leave the dialog open.
	/// </summary>
	public class LoginForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelLogin;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.Label labelURL;
		private System.Windows.Forms.TextBox textBoxLogin;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.TextBox textBoxURL;
		private System.Windows.Forms.Button buttonLogin;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Null until a login succeeds; it is set just before DialogResult becomes OK.
		/// </summary>
		private DataSet _dataSetInit;

		/// <summary>
		/// Fills in the three fields only; no check and no server call happen until Login is
		/// clicked.
		/// </summary>
		public LoginForm(string login, string password, string url)
		{
			InitializeComponent();

			textBoxLogin.Text = login;
			textBoxPassword.Text = password;
			textBoxURL.Text = url;
		}

		internal string OperatorLogin
		{
			get { return textBoxLogin.Text; }
		}

		internal string OperatorPassword
		{
			get { return textBoxPassword.Text; }
		}

		internal string WebServiceURL
		{
			get { return textBoxURL.Text; }
		}

		/// <summary>
		/// The DataSet of the successful login (accounts, sites, queues, system administrators,
		/// account administrators, operators, responses).
		/// </summary>
		internal DataSet DataSetInit
		{
			// Still null when the dialog was cancelled or every login attempt failed.
			get { return _dataSetInit; }
		}

		/// <summary>
		/// The login's server call. The service throws ArgumentException for an unknown login or a
		/// wrong password.
		/// </summary>
		internal static DataSet Authenticate(string login, string password)
		{
			// A new WebSvcMgr is made on each call. The method is static and takes its values only
			// from its arguments, so it does not depend on the form's fields.
			WebSvcMgr svcMgr = new WebSvcMgr();
			return svcMgr.AuthenticateSysAdmin(login, password);
		}

		private void InitializeComponent()
		{
			this.labelLogin = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.labelURL = new System.Windows.Forms.Label();
			this.textBoxLogin = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.textBoxURL = new System.Windows.Forms.TextBox();
			this.buttonLogin = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelLogin
			// 
			this.labelLogin.Location = new System.Drawing.Point(8, 8);
			this.labelLogin.Name = "labelLogin";
			this.labelLogin.Size = new System.Drawing.Size(120, 23);
			this.labelLogin.TabIndex = 0;
			this.labelLogin.Text = "User name:";
			// 
			// textBoxLogin
			// 
			this.textBoxLogin.Location = new System.Drawing.Point(136, 8);
			this.textBoxLogin.Name = "textBoxLogin";
			this.textBoxLogin.Size = new System.Drawing.Size(240, 20);
			this.textBoxLogin.TabIndex = 1;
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
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(240, 20);
			this.textBoxPassword.TabIndex = 3;
			// 
			// labelURL
			// 
			this.labelURL.Location = new System.Drawing.Point(8, 64);
			this.labelURL.Name = "labelURL";
			this.labelURL.Size = new System.Drawing.Size(120, 23);
			this.labelURL.TabIndex = 4;
			this.labelURL.Text = "Server URL:";
			// 
			// textBoxURL
			// 
			this.textBoxURL.Location = new System.Drawing.Point(136, 64);
			this.textBoxURL.Name = "textBoxURL";
			this.textBoxURL.Size = new System.Drawing.Size(240, 20);
			this.textBoxURL.TabIndex = 5;
			// 
			// buttonLogin
			// 
			this.buttonLogin.Location = new System.Drawing.Point(216, 96);
			this.buttonLogin.Name = "buttonLogin";
			this.buttonLogin.TabIndex = 6;
			this.buttonLogin.Text = "&Login";
			this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(300, 96);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "&Cancel";
			// 
			// LoginForm
			// 
			this.AcceptButton = this.buttonLogin;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(386, 128);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonLogin);
			this.Controls.Add(this.textBoxURL);
			this.Controls.Add(this.labelURL);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxLogin);
			this.Controls.Add(this.labelLogin);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "VelroRen System Administrator Login";
			this.ResumeLayout(false);
		}

		private void buttonLogin_Click(object sender, System.EventArgs e)
		{
			// The cursor is saved before switching to the wait cursor, so the finally block can
			// put back whatever it was after success or any error.
			Cursor currentCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				// The assignment comes before DialogResult. If Authenticate throws, the dialog is
				// not closed and keeps its fields for another try.
				_dataSetInit = Authenticate(textBoxLogin.Text, textBoxPassword.Text);
				this.DialogResult = DialogResult.OK;
			}
			catch(ArgumentException)
			{
				// One message covers both the unknown login and the wrong password, so it does not
				// say which of the two was wrong.
				MessageBox.Show("Invalid system administrator user name or password.", "Login failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(System.Net.Sockets.SocketException)
			{
				// Socket and remoting failures get the same message. Any exception type not caught
				// below leaves this handler uncaught.
				MessageBox.Show("Failed to connect to VelroRen Server, likely cause is Windows service not started.", "Failed to connect.", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(System.Runtime.Remoting.RemotingException)
			{
				MessageBox.Show("Failed to connect to VelroRen Server, likely cause is Windows service not started.", "Failed to connect.", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(System.Data.SqlClient.SqlException se)
			{
				// The SQL server's own error text is added after a line break.
				MessageBox.Show("An error occured while communicating with the SQL server, the error was \r\n" + se.Message, "SQL server error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// This runs for the exceptions caught above and also for any that are not caught.
				this.Cursor = currentCursor;
			}
		}
	}
}
