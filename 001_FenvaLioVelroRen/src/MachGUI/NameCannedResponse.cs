// NameCannedResponse: asks for the name under which a new URL is kept as a canned response.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class NameCannedResponse : Form
	{
		private TextBox m_txtName = new TextBox();
		private Button m_btnOK;

		public NameCannedResponse(string sURL)
		{
			DialogHelper.Init(this, "Save URL as a canned response", 480, 3);
			DialogHelper.AddRow(this, "URL:", 0, new Label()).Text = sURL;
			DialogHelper.AddRow(this, "Name:", 1, m_txtName);
			m_txtName.MaxLength = 32;	// CannedResponse.ResponseNameMaxLength
			m_btnOK = DialogHelper.AddOkCancel(this, 2);
			m_btnOK.Enabled = false;
			m_txtName.TextChanged += delegate(object sender, EventArgs e) { m_btnOK.Enabled = ResponseName.Length > 0; };
		}

		public string ResponseName { get { return m_txtName.Text.Trim(); } }
	}
}
