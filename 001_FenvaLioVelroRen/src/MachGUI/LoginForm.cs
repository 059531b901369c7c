// LoginForm: the operator's login dialog; logs in through the web service (OperatorLogin) and keeps
// the DataSet the service returns.
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class LoginForm : Form
	{
		/// <summary>Identifies this program to the web service as the operator client.</summary>
		private static readonly Guid GUI_GUID = new Guid("D8D8C79B-0B11-4cec-A1D3-1CDAD6534A85");

		private TextBox m_txtAccount = new TextBox();
		private TextBox m_txtOperator = new TextBox();
		private TextBox m_txtPassword = new TextBox();
		private TextBox m_txtWebServiceURL = new TextBox();
		private string m_sPublishedIP;
		private int m_nUdpPort;
		private DataSet m_dsInit = null;

		/// <summary>publishedIP (may be null) and nUdpPort are where the server reaches this client by UDP.</summary>
		public LoginForm(string sAccount, string sOperatorLogin, string sPassword, string sWebServiceURL, string sPublishedIP, int nUdpPort, bool bFirstTime)
		{
			m_sPublishedIP = sPublishedIP;
			m_nUdpPort = nUdpPort;

			DialogHelper.Init(this, "VelroRen Login", 480, 5);
			DialogHelper.AddRow(this, "Account:", 0, m_txtAccount).Text = sAccount;
			DialogHelper.AddRow(this, "Operator login:", 1, m_txtOperator).Text = sOperatorLogin;
			DialogHelper.AddRow(this, "Password:", 2, m_txtPassword).Text = sPassword;
			DialogHelper.AddRow(this, "Web service URL:", 3, m_txtWebServiceURL).Text = sWebServiceURL;
			m_txtPassword.PasswordChar = '*';
			Button ok = DialogHelper.AddOkCancel(this, 4);
			ok.DialogResult = DialogResult.None;
			ok.Click += new EventHandler(OnOK);

			// A first start (no settings file yet) begins with the account; later ones with the password.
			ActiveControl = (bFirstTime || 0 == sAccount.Length) ? m_txtAccount : (0 == sOperatorLogin.Length) ? m_txtOperator : m_txtPassword;
		}

		public string Account { get { return m_txtAccount.Text.Trim(); } }
		public string OperatorLogin { get { return m_txtOperator.Text.Trim(); } }
		public string OperatorPassword { get { return m_txtPassword.Text; } }
		public string WebServiceURL { get { return m_txtWebServiceURL.Text.Trim(); } }

		/// <summary>The service's answer to a successful login (Authentication, MySitesAndQueues, ...).</summary>
		public DataSet DataSetInit { get { return m_dsInit; } }

		/// <summary>Logs in; the dialog closes only when the service accepts the login.</summary>
		private void OnOK(object sender, EventArgs e)
		{
			string sError;
			Cursor = Cursors.WaitCursor;
			m_dsInit = CallOperatorLogin(WebServiceURL, Account, OperatorLogin, OperatorPassword, m_sPublishedIP, m_nUdpPort, out sError);
			Cursor = Cursors.Default;
			if (null != m_dsInit)
				DialogResult = DialogResult.OK;
			else
				MessageBox.Show(this, sError, "Login failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// The web service's OperatorLogin for this client (its GUI GUID and version): the login's
		/// DataSet, or null with the reason in sError.
		/// </summary>
		public static DataSet CallOperatorLogin(string sWebServiceURL, string sAccount, string sOperatorLogin, string sPassword, string sPublishedIP, int nUdpPort, out string sError)
		{
			try
			{
				global::MachGUI.WebRefOperatorInterface.VelroRenWebService service = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
				service.Url = sWebServiceURL;
				DataSet ds;
				if (service.OperatorLogin(GUI_GUID, Assembly.GetExecutingAssembly().GetName().Version.ToString(),
					sAccount, sOperatorLogin, sPassword, sPublishedIP, nUdpPort, out ds, out sError) && null != ds)
					return ds;
				if (null == sError)
					sError = "The account, login or password is not valid.";
			}
			catch (Exception ex)
			{
				Trace.WriteLine("LoginForm - " + ex.ToString());
				sError = "Unable to reach the VelroRen web service at " + sWebServiceURL + ":\r\n" + ex.Message;
			}
			return null;
		}
	}
}
