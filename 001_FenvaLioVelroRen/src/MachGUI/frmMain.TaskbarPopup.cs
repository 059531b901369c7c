// frmMain: the operator's pop-up notifications (TaskbarNotifier).
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shows a pop-up with the title and message for nShowMs milliseconds; sSkin names an embedded
		/// background image (none: a plain box). The pop-up is kept in m_arNotifications until it closes.
		/// </summary>
		private void TaskBoxNotification(string sTitle, string sMsg, bool bCenterMsg, EventHandler onClick, EventHandler onClose, string sSkin, int nShowMs)
		{
			TaskbarNotifier tb = new TaskbarNotifier(sTitle, sMsg, bCenterMsg, Resources.GetImageFromResource(sSkin, GetType().Assembly));
			if (null != onClick)
				tb.ContentClick += onClick;
			if (null != onClose)
				tb.Finished += onClose;
			tb.Finished += new EventHandler(OnNotificationFinished);

			FullLock l = new FullLock("frmMain.TaskBoxNotification()", true, true, false, LOCK_TIMEOUT, m_arNotifications.SyncRoot);
			try
			{
				if (l.IsLocked)
					m_arNotifications.Add(tb);
			}
			finally
			{
				l.Unlock();
			}
			tb.Show(nShowMs);
		}
	}
}
