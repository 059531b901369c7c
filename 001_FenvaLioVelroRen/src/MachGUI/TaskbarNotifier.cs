// TaskbarNotifier: a small pop-up above the taskbar's corner that shows a title and a message for a
// while and then closes itself.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class TaskbarNotifier : Form
	{
		private Timer m_Timer = new Timer();

		/// <summary>The message was clicked (the pop-up then closes).</summary>
		public event EventHandler ContentClick;
		/// <summary>The pop-up has closed, by time-out or click.</summary>
		public event EventHandler Finished;

		/// <summary>skin: background image that also sets the size (null: a plain 250x100 box).</summary>
		public TaskbarNotifier(string sTitle, string sMsg, bool bCenterMsg, Image skin)
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			BackColor = SystemColors.Info;
			Size = (null == skin) ? new Size(250, 100) : skin.Size;
			BackgroundImage = skin;

			Label title = new Label();
			title.Text = sTitle;
			title.Font = new Font(Font, FontStyle.Bold);
			title.BackColor = Color.Transparent;
			title.Dock = DockStyle.Top;
			title.Height = 20;
			Label message = new Label();
			message.Text = sMsg;
			message.BackColor = Color.Transparent;
			message.Dock = DockStyle.Fill;
			message.TextAlign = bCenterMsg ? ContentAlignment.MiddleCenter : ContentAlignment.TopLeft;
			message.Click += new EventHandler(OnContentClick);
			Controls.Add(message);
			Controls.Add(title);
			DockPadding.All = 6;

			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(area.Right - Width - 4, area.Bottom - Height - 4);
			m_Timer.Tick += new EventHandler(OnTimer);
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		/// <summary>Shows the pop-up for nMilliseconds.</summary>
		public void Show(int nMilliseconds)
		{
			m_Timer.Interval = Math.Max(1, nMilliseconds);
			m_Timer.Start();
			Show();
		}

		private void OnTimer(object sender, EventArgs e)
		{
			Close();
		}

		private void OnContentClick(object sender, EventArgs e)
		{
			if (null != ContentClick)
				ContentClick(this, e);
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			m_Timer.Stop();
			base.OnClosed(e);
			if (null != Finished)
				Finished(this, e);
		}
	}
}
