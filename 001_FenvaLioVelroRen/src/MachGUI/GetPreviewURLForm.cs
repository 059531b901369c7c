// GetPreviewURLForm: asks for the base URL of the visitors' web site (the server that serves
// /VelroRenAgentInterface) for a survey preview.
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class GetPreviewURLForm : Form
	{
		private TextBox m_txtURL = new TextBox();

		/// <summary>sLastURL: the previous answer, offered again (may be null).</summary>
		public GetPreviewURLForm(string sLastURL)
		{
			DialogHelper.Init(this, "Preview server", 480, 2);
			DialogHelper.AddRow(this, "Server URL:", 0, m_txtURL).Text = (null == sLastURL) ? "http://" : sLastURL;
			DialogHelper.AddOkCancel(this, 1);
		}

		/// <summary>The base URL without a trailing '/', e.g. "http://www.example.com".</summary>
		public string URL { get { return m_txtURL.Text.Trim().TrimEnd('/'); } }
	}
}
