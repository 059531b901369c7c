// frmAbout: the About box (program version, and the web service while connected).
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class frmAbout : Form
	{
		/// <summary>sWebServiceURL: the service in use, or null when not connected.</summary>
		public frmAbout(string sWebServiceURL)
		{
			DialogHelper.Init(this, "About VelroRen", 420, 4);
			DialogHelper.AddRow(this, null, 0, new Label()).Text = "VelroRen operator client";
			DialogHelper.AddRow(this, "Version:", 1, new Label()).Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			DialogHelper.AddRow(this, "Web service:", 2, new Label()).Text = (null == sWebServiceURL) ? "Not connected" : sWebServiceURL;
			Button ok = new Button();
			ok.Text = "OK";
			ok.Location = new Point(ClientSize.Width - 12 - ok.Width, 12 + 3 * 30);
			ok.Click += delegate(object sender, EventArgs e) { Close(); };
			Controls.Add(ok);
			AcceptButton = ok;
		}
	}
}
