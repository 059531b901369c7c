// SplashScreenForm: the window shown while the operator client starts.
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class SplashScreenForm : Form
	{
		public SplashScreenForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			BackColor = Color.White;
			ClientSize = new Size(360, 160);

			Label title = new Label();
			title.Text = "VelroRen";
			title.Font = new Font(FontFamily.GenericSansSerif, 24F, FontStyle.Bold);
			title.ForeColor = Color.Navy;
			title.TextAlign = ContentAlignment.MiddleCenter;
			title.Dock = DockStyle.Fill;
			Label status = new Label();
			// The version is that of the executing assembly, as in the About box.
			status.Text = "Operator client " + Assembly.GetExecutingAssembly().GetName().Version + " - starting...";
			status.TextAlign = ContentAlignment.MiddleCenter;
			status.Dock = DockStyle.Bottom;
			// Docking lays out from the last-added control, so the status label takes its bottom
			// strip first and the title fills the rest.
			Controls.Add(title);
			Controls.Add(status);
		}
	}
}
