// PushURLDlg: asks the operator for a web page to give the visitor, either pushed into the visitor's
// browser or sent as a link; offers the operator's URL canned responses.
using System.Collections;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class PushURLDlg : Form
	{
		private ComboBox m_cboURL = new ComboBox();
		private CheckBox m_chkPush = new CheckBox();

		public PushURLDlg(ArrayList arURLs)
		{
			DialogHelper.Init(this, "Send a web page", 480, 3);
			foreach (string sURL in arURLs)
				m_cboURL.Items.Add(sURL);
			DialogHelper.AddRow(this, "URL:", 0, m_cboURL);
			m_chkPush.Text = "Open the page in the visitor's browser (otherwise send a link)";
			m_chkPush.Checked = true;
			DialogHelper.AddRow(this, null, 1, m_chkPush);
			DialogHelper.AddOkCancel(this, 2);
		}

		/// <summary>The URL as entered or picked.</summary>
		public string TargetURL { get { return m_cboURL.Text.Trim(); } }

		/// <summary>The URL sent: TargetURL, with "http://" in front when it names no scheme.</summary>
		public string FullURL
		{
			get { return (-1 == TargetURL.IndexOf("://")) ? "http://" + TargetURL : TargetURL; }
		}

		/// <summary>True to push the page into the visitor's browser, false to send a link.</summary>
		public bool Push { get { return m_chkPush.Checked; } }
	}
}
