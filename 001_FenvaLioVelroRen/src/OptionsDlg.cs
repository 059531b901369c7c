/*
 * Shows an options dialog that edits a GuiOptions object in place. The constructor copies the
 * spell-check, minimize, away-timeout and per-notification settings into controls, and builds one
 * NotificationSelection row (a read-only label and three check boxes) for each Notify entry inside
 * the scrolling panel. Apply writes the controls back into the same GuiOptions, checks the away
 * timeout, and saves to file only when that check passes. Ok closes only when Apply succeeds,
 * Apply leaves the dialog open, and Cancel closes without applying. Rows are placed using static
 * position counters, so Reset must run before the first row is built.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;

namespace FenvaLio.VelroRen
{
	public class OptionsDlg : System.Windows.Forms.Form
	{
		private const string		AUDIO_TOOL_TIP = "Enable/Disable audio notifications";
		private const string		NOTIFY_WND_TOOL_TIP = "Enable/Disable pop-up system tray window notifications";
		private const string		FLASH_TOOL_TIP = "Enable/Disable window flash notifications";

		

		private System.Windows.Forms.TabPage m_tpNotifications;
		private System.Windows.Forms.TabPage m_tpConfiguration;
		private System.Windows.Forms.Label m_lblAudio;
		private System.Windows.Forms.Label m_lblFlash;
		private System.Windows.Forms.Button m_btnApply;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Panel m_panelNotifications;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button m_btnOk;
		private System.Windows.Forms.CheckBox m_chkSpellCheckIM;
		private System.Windows.Forms.CheckBox m_chkMinimizeOnClose;
		private System.Windows.Forms.TextBox m_txtAwayTimeout;
		private System.Windows.Forms.CheckBox m_chkSpellCheckChat;
		private System.Windows.Forms.TabControl m_tab;
		private System.Windows.Forms.CheckBox m_chkAwayTimeout;
		private System.Windows.Forms.Label m_lblNotifyWnd;
		private GuiOptions				m_Options;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Maps each NotificationType to its row so Apply can find the check boxes for each Notify;
		/// a second Notify with the same Type makes Hashtable.Add throw in the constructor.
		/// </summary>
		private Hashtable						m_htNotificationSelections = new Hashtable();

		public OptionsDlg(ref GuiOptions options)
		{
			InitializeComponent();
			// Mono scales the anchored controls of a tab page twice, which puts them outside the page;
			// the dialog keeps its designed size instead.
			AutoScaleMode = AutoScaleMode.None;
			// The static row counters keep their values from any earlier dialog, so they are set
			// back to the first-row position before any rows are added.
			NotificationSelection.Reset();
			// The reference is stored rather than copied, so Apply changes the caller's options
			// object directly.
			m_Options = options;
			m_chkSpellCheckChat.Checked = m_Options.SpellCheckChat;
			m_chkSpellCheckIM.Checked = m_Options.SpellCheckIM;
			m_chkMinimizeOnClose.Checked = m_Options.MinimizeOnClose;
			m_txtAwayTimeout.Enabled = m_Options.UsingAwayTimeout;
			m_chkAwayTimeout.Checked = m_Options.UsingAwayTimeout;
			// A 300-second timeout shows as "300"; when the timeout is off, the box is left empty
			// and disabled.
			if(m_Options.UsingAwayTimeout) m_txtAwayTimeout.Text = m_Options.AwayTimeout.TotalSeconds.ToString();
			else m_txtAwayTimeout.Text = "";

			foreach(Notify n in m_Options.Notifications)m_htNotificationSelections.Add(n.Type,new NotificationSelection(n.Type,n.DisplayName,n[NotificationMeans.Sound],n[NotificationMeans.NotifyWnd],n[NotificationMeans.Flash],m_panelNotifications));
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_tab = new System.Windows.Forms.TabControl();
			this.m_tpNotifications = new System.Windows.Forms.TabPage();
			this.m_panelNotifications = new System.Windows.Forms.Panel();
			this.m_lblFlash = new System.Windows.Forms.Label();
			this.m_lblAudio = new System.Windows.Forms.Label();
			this.m_lblNotifyWnd = new System.Windows.Forms.Label();
			this.m_tpConfiguration = new System.Windows.Forms.TabPage();
			this.m_chkAwayTimeout = new System.Windows.Forms.CheckBox();
			this.m_chkSpellCheckIM = new System.Windows.Forms.CheckBox();
			this.m_chkMinimizeOnClose = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_txtAwayTimeout = new System.Windows.Forms.TextBox();
			this.m_chkSpellCheckChat = new System.Windows.Forms.CheckBox();
			this.m_btnApply = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_btnOk = new System.Windows.Forms.Button();
			this.m_tab.SuspendLayout();
			this.m_tpNotifications.SuspendLayout();
			this.m_tpConfiguration.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tab
			// 
			this.m_tab.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_tab.Controls.Add(this.m_tpNotifications);
			this.m_tab.Controls.Add(this.m_tpConfiguration);
			this.m_tab.Location = new System.Drawing.Point(8, 8);
			this.m_tab.Name = "m_tab";
			this.m_tab.SelectedIndex = 0;
			this.m_tab.Size = new System.Drawing.Size(312, 224);
			this.m_tab.TabIndex = 0;
			// 
			// m_tpNotifications
			// 
			this.m_tpNotifications.Controls.Add(this.m_panelNotifications);
			this.m_tpNotifications.Controls.Add(this.m_lblFlash);
			this.m_tpNotifications.Controls.Add(this.m_lblAudio);
			this.m_tpNotifications.Controls.Add(this.m_lblNotifyWnd);
			this.m_tpNotifications.Location = new System.Drawing.Point(4, 22);
			this.m_tpNotifications.Name = "m_tpNotifications";
			this.m_tpNotifications.Size = new System.Drawing.Size(304, 198);
			this.m_tpNotifications.TabIndex = 0;
			this.m_tpNotifications.Text = "Notifications";
			// 
			// m_panelNotifications
			// 
			this.m_panelNotifications.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_panelNotifications.AutoScroll = true;
			this.m_panelNotifications.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_panelNotifications.Location = new System.Drawing.Point(0, 28);
			this.m_panelNotifications.Name = "m_panelNotifications";
			this.m_panelNotifications.Size = new System.Drawing.Size(304, 168);
			this.m_panelNotifications.TabIndex = 19;
			// 
			// m_lblFlash
			// 
			this.m_lblFlash.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblFlash.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_lblFlash.Location = new System.Drawing.Point(240, 8);
			this.m_lblFlash.Name = "m_lblFlash";
			this.m_lblFlash.Size = new System.Drawing.Size(48, 16);
			this.m_lblFlash.TabIndex = 18;
			this.m_lblFlash.Text = "Flash";
			this.m_lblFlash.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_lblAudio
			// 
			this.m_lblAudio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblAudio.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_lblAudio.Location = new System.Drawing.Point(128, 8);
			this.m_lblAudio.Name = "m_lblAudio";
			this.m_lblAudio.Size = new System.Drawing.Size(48, 16);
			this.m_lblAudio.TabIndex = 16;
			this.m_lblAudio.Text = "Audio";
			this.m_lblAudio.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_lblNotifyWnd
			// 
			this.m_lblNotifyWnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblNotifyWnd.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_lblNotifyWnd.Location = new System.Drawing.Point(184, 8);
			this.m_lblNotifyWnd.Name = "m_lblNotifyWnd";
			this.m_lblNotifyWnd.Size = new System.Drawing.Size(48, 16);
			this.m_lblNotifyWnd.TabIndex = 17;
			this.m_lblNotifyWnd.Text = "Window";
			this.m_lblNotifyWnd.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_tpConfiguration
			// 
			this.m_tpConfiguration.Controls.Add(this.m_chkAwayTimeout);
			this.m_tpConfiguration.Controls.Add(this.m_chkSpellCheckIM);
			this.m_tpConfiguration.Controls.Add(this.m_chkMinimizeOnClose);
			this.m_tpConfiguration.Controls.Add(this.label1);
			this.m_tpConfiguration.Controls.Add(this.m_txtAwayTimeout);
			this.m_tpConfiguration.Controls.Add(this.m_chkSpellCheckChat);
			this.m_tpConfiguration.Location = new System.Drawing.Point(4, 22);
			this.m_tpConfiguration.Name = "m_tpConfiguration";
			this.m_tpConfiguration.Size = new System.Drawing.Size(304, 198);
			this.m_tpConfiguration.TabIndex = 1;
			this.m_tpConfiguration.Text = "Configuration";
			// 
			// m_chkAwayTimeout
			// 
			this.m_chkAwayTimeout.Location = new System.Drawing.Point(16, 160);
			this.m_chkAwayTimeout.Name = "m_chkAwayTimeout";
			this.m_chkAwayTimeout.Size = new System.Drawing.Size(96, 16);
			this.m_chkAwayTimeout.TabIndex = 6;
			this.m_chkAwayTimeout.Text = "Away Timeout";
			this.m_chkAwayTimeout.CheckedChanged += new System.EventHandler(this.m_chkAwayTimeout_CheckedChanged);
			// 
			// m_chkSpellCheckIM
			// 
			this.m_chkSpellCheckIM.Location = new System.Drawing.Point(16, 64);
			this.m_chkSpellCheckIM.Name = "m_chkSpellCheckIM";
			this.m_chkSpellCheckIM.Size = new System.Drawing.Size(280, 16);
			this.m_chkSpellCheckIM.TabIndex = 4;
			this.m_chkSpellCheckIM.Text = "Spell Check before sending IM segments";
			// 
			// m_chkMinimizeOnClose
			// 
			this.m_chkMinimizeOnClose.Location = new System.Drawing.Point(16, 112);
			this.m_chkMinimizeOnClose.Name = "m_chkMinimizeOnClose";
			this.m_chkMinimizeOnClose.Size = new System.Drawing.Size(280, 16);
			this.m_chkMinimizeOnClose.TabIndex = 3;
			this.m_chkMinimizeOnClose.Text = "Minimize VelroRen on Close";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(168, 160);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 24);
			this.label1.TabIndex = 2;
			this.label1.Text = "Seconds";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_txtAwayTimeout
			// 
			this.m_txtAwayTimeout.Location = new System.Drawing.Point(120, 160);
			this.m_txtAwayTimeout.Name = "m_txtAwayTimeout";
			this.m_txtAwayTimeout.Size = new System.Drawing.Size(40, 20);
			this.m_txtAwayTimeout.TabIndex = 1;
			this.m_txtAwayTimeout.Text = "300";
			this.m_txtAwayTimeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_txtAwayTimeout.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_txtAwayTimeout_KeyPress);
			// 
			// m_chkSpellCheckChat
			// 
			this.m_chkSpellCheckChat.Location = new System.Drawing.Point(16, 16);
			this.m_chkSpellCheckChat.Name = "m_chkSpellCheckChat";
			this.m_chkSpellCheckChat.Size = new System.Drawing.Size(280, 16);
			this.m_chkSpellCheckChat.TabIndex = 0;
			this.m_chkSpellCheckChat.Text = "Spell Check before sending chat segments";
			this.m_chkSpellCheckChat.CheckedChanged += new System.EventHandler(this.m_chkSpellCheckChat_CheckedChanged);
			// 
			// m_btnApply
			// 
			this.m_btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnApply.Location = new System.Drawing.Point(240, 240);
			this.m_btnApply.Name = "m_btnApply";
			this.m_btnApply.TabIndex = 1;
			this.m_btnApply.Text = "&Apply";
			this.m_btnApply.Click += new System.EventHandler(this.m_btnApply_Click);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(152, 240);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.TabIndex = 2;
			this.m_btnCancel.Text = "&Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// 
			// m_btnOk
			// 
			this.m_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnOk.Location = new System.Drawing.Point(64, 240);
			this.m_btnOk.Name = "m_btnOk";
			this.m_btnOk.TabIndex = 3;
			this.m_btnOk.Text = "&Ok";
			this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
			// 
			// OptionsDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(330, 272);
			this.Controls.Add(this.m_btnOk);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnApply);
			this.Controls.Add(this.m_tab);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(338, 296);
			this.Name = "OptionsDlg";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.Load += new System.EventHandler(this.Options_Load);
			this.m_tab.ResumeLayout(false);
			this.m_tpNotifications.ResumeLayout(false);
			this.m_tpConfiguration.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	#endregion

		private void Options_Load(object sender, System.EventArgs e)
		{
			// Adds hover text to the three column headers; each row's check boxes get the same
			// strings in NotificationSelection.
			ToolTip	tip = new ToolTip();
			tip.InitialDelay = 250;
			tip.SetToolTip(m_lblAudio,AUDIO_TOOL_TIP);
			tip.SetToolTip(m_lblNotifyWnd,NOTIFY_WND_TOOL_TIP);
			tip.SetToolTip(m_lblFlash,FLASH_TOOL_TIP);
		}
		
		private void m_btnApply_Click(object sender, System.EventArgs e)
		{
			try
			{
				Apply();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Returns false only when the away timeout fails its check. By then the notification and
		/// check-box values have already been copied into m_Options, but the file is not saved.
		/// </summary>
		private bool Apply()
		{
			bool			bReturn = true;
			NotificationSelection	sel;

			foreach(Notify n in m_Options.Notifications)
			{

				// The lookup is by type, against rows the constructor built from this same
				// Notifications list.
				sel = m_htNotificationSelections[n.Type] as NotificationSelection;
				n.SetNotification(NotificationMeans.Sound,sel.Audio);
				n.SetNotification(NotificationMeans.NotifyWnd,sel.NotifyWnd);
				n.SetNotification(NotificationMeans.Flash,sel.Flash);
			}
			m_Options.SpellCheckChat = m_chkSpellCheckChat.Checked;
			m_Options.SpellCheckIM = m_chkSpellCheckIM.Checked;
			m_Options.MinimizeOnClose = m_chkMinimizeOnClose.Checked;
			m_Options.UsingAwayTimeout = m_chkAwayTimeout.Checked;
			if(m_Options.UsingAwayTimeout)
			{
				int	iAwayTimeoutSeconds;
				try
				{
					// Empty text, text that int.Parse rejects (such as pasted non-digits or a
					// value beyond int range) and values below 1 all reach the same catch. For
					// example, "0" fails, while "45" is stored as 45 seconds.
					if(m_txtAwayTimeout.Text.Length == 0) throw new Exception("Zero length away timeout string");
					iAwayTimeoutSeconds = int.Parse(m_txtAwayTimeout.Text);
					if(iAwayTimeoutSeconds < 1) throw new Exception("Less than 1 away timeout string");
					m_Options.AwayTimeout = TimeSpan.FromSeconds(iAwayTimeoutSeconds);
				}
				catch(Exception)
				{
					m_txtAwayTimeout.Focus();
					m_txtAwayTimeout.SelectAll();
					MessageBox.Show("When the Away Timeout is used, it must be a valid number greater than zero.","Away Timeout Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
					bReturn = false;
				}
			}
			else m_Options.AwayTimeout = System.TimeSpan.MinValue;
			if(bReturn)m_Options.SaveOptionsToFile();
			return bReturn;
		}

		private void m_btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void m_btnOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The dialog stays open after a failed check so the selected timeout text can be
				// corrected.
				if(Apply()) Close();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		private void m_chkSpellCheckChat_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		private void m_txtAwayTimeout_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Control characters such as Backspace pass through and any other non-digit key is
			// swallowed. Pasted text is not filtered here; Apply's parse handles it.
			if(!char.IsControl(e.KeyChar) && (e.KeyChar < '0' || e.KeyChar > '9')) e.Handled = true;
		}

		private void m_chkAwayTimeout_CheckedChanged(object sender, System.EventArgs e)
		{
			m_txtAwayTimeout.Enabled = m_chkAwayTimeout.Checked;
		}

		/// <summary>
		/// One row of the notifications panel: a borderless read-only TextBox used as a label, plus
		/// Audio, Window and Flash check boxes lined up under the header labels.
		/// </summary>
		private class NotificationSelection
		{
			private const AnchorStyles CHK_BOX_ANCHOR_STYLE = AnchorStyles.Right|AnchorStyles.Top;
			private const AnchorStyles LABEL_ANCHOR_STYLE =AnchorStyles.Left|AnchorStyles.Top|AnchorStyles.Right;
			
			private NotificationType	m_Type;
			private TextBox			m_LabelName;
			private CheckBox				m_cbAudio;
			private CheckBox				m_cbNotifyWnd;
			private CheckBox				m_cbFlash;

			/// <summary>
			/// Shared layout state: each constructor places its row at m_nY and then adds m_nStepY,
			/// so rows land at y = 4, 28, 52 and so on. m_nTabIndex advances by four per row.
			/// </summary>
			private static int		m_nWidth = 108;
			private static int		m_nHeight = 16;
			private static int		m_nX = 16;
			private static int		m_nY = 4;
			private static int		m_nStepY = 24;
			private static int		m_nXToChk = 28;
			private static int		m_nChkSpace = 56;
			private static int		m_nTabIndex = 0;

			public NotificationSelection(NotificationType type, string sLabel, bool bAudio, bool bNotifyWnd, bool bFlash, Control ctrl)
			{
				m_Type = type;
				m_LabelName = new TextBox();
				m_LabelName.Anchor = LABEL_ANCHOR_STYLE;
				m_LabelName.TextAlign = HorizontalAlignment.Right;
				m_LabelName.BorderStyle = BorderStyle.None;
				m_LabelName.ReadOnly = true;
				m_LabelName.Text = sLabel;
				m_LabelName.Location = new System.Drawing.Point(m_nX,m_nY);
				m_LabelName.Size = new System.Drawing.Size(m_nWidth,m_nHeight);
				// This replaces the text set above, so the shown label ends with a colon, and
				// Label returns it with that colon.
				m_LabelName.Text = sLabel + ":";
				m_LabelName.TabIndex = m_nTabIndex++;

				m_cbAudio = new CheckBox();
				m_cbNotifyWnd = new CheckBox();
				m_cbFlash = new CheckBox();

				m_cbAudio.Size = new Size(16,16);
				m_cbNotifyWnd.Size = new Size(16,16);
				m_cbFlash.Size = new Size(16,16);

				m_cbAudio.Checked = bAudio;
				m_cbNotifyWnd.Checked = bNotifyWnd;
				m_cbFlash.Checked = bFlash;

				m_cbAudio.TabIndex = m_nTabIndex++;
				m_cbNotifyWnd.TabIndex = m_nTabIndex++;
				m_cbFlash.TabIndex = m_nTabIndex++;

				m_cbAudio.Anchor = CHK_BOX_ANCHOR_STYLE;
				m_cbNotifyWnd.Anchor = CHK_BOX_ANCHOR_STYLE;
				m_cbFlash.Anchor = CHK_BOX_ANCHOR_STYLE;

				// Puts the Audio box at 16 + 108 + 28 = 152, Window at 208 and Flash at 264, 56
				// apart, under the headers at 128, 184 and 240.
				int nX = m_nX + m_nWidth + m_nXToChk;

				m_cbAudio.Location = new System.Drawing.Point(nX,m_nY);
				nX += m_nChkSpace;

				m_cbNotifyWnd.Location = new System.Drawing.Point(nX,m_nY);
				nX += m_nChkSpace;

				m_cbFlash.Location = new System.Drawing.Point(nX,m_nY);

				ctrl.Controls.Add(m_LabelName);
				ctrl.Controls.Add(m_cbAudio);
				ctrl.Controls.Add(m_cbNotifyWnd);
				ctrl.Controls.Add(m_cbFlash);

				ToolTip	tip = new ToolTip();
				tip.SetToolTip(m_cbAudio,AUDIO_TOOL_TIP);
				tip.SetToolTip(m_cbNotifyWnd,NOTIFY_WND_TOOL_TIP);
				tip.SetToolTip(m_cbFlash,FLASH_TOOL_TIP);

				m_nY+=m_nStepY;
			}

			public static void Reset()
			{
				m_nWidth = 108;
				m_nHeight = 16;
				m_nX = 16;
				m_nY = 4;
				m_nStepY = 24;
				m_nXToChk = 28;
				m_nChkSpace = 56;
			}
			
			public NotificationType Type{ get{ return m_Type; } }
			public string Label{ get{ return m_LabelName.Text; } set{ m_LabelName.Text = value; } }
			public bool Audio{ get{ return m_cbAudio.Checked; } set{ m_cbAudio.Checked = value; } }
			public bool NotifyWnd{ get{ return m_cbNotifyWnd.Checked; } set{ m_cbNotifyWnd.Checked = value; } }
			public bool Flash{ get{ return m_cbFlash.Checked; } set{ m_cbFlash.Checked = value; } }
		}
	}
}
