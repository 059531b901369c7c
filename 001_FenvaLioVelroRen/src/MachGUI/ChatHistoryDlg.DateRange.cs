// ChatHistoryDlg: the date and time range of the chat search.
using System;

namespace FenvaLio.VelroRen.MachGUI
{
	public partial class ChatHistoryDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// The "From" and "To" moments (local time), each the date of its date picker at the time of
		/// day of its time picker. True when "Use Dates" is checked and From lies before To; false
		/// means the search is not limited by date.
		/// </summary>
		private bool GetMinMaxDT(out DateTime dtMin, out DateTime dtMax)
		{
			dtMin = m_dtpMinDate.Value.Date + m_dtpMinTime.Value.TimeOfDay;
			dtMax = m_dtpMaxDate.Value.Date + m_dtpMaxTime.Value.TimeOfDay;
			return m_chkUseDT.Checked && dtMin < dtMax;
		}
	}
}
