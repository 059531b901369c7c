using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen
{
	/// <summary>
	/// Specilized ListViewSort that enables a Canned Response by using its internal sequence number.
	/// </summary>
	public class ListViewSortCannedResponse : ListViewSort
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		public ListViewSortCannedResponse(int sortColumn, bool ascending) : base(sortColumn,ascending) { }
		
		/// <summary>
		/// Specialized comparison.
		/// </summary>
		protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
		{
			//lvi and rvi are the two items to compare.  lvi.Tag & rvi.Tag are CannedResponses.
			int nReturn;
			// Both tags must be CannedResponse; any other tag gives null and the Shortcut read
			// throws.
			CannedResponse crSide1 = lvi.Tag as CannedResponse;
			CannedResponse crSide2 = rvi.Tag as CannedResponse;
			// Bound responses sort before unbound ones; within a group the order follows Sequence.
			if (crSide1.Shortcut && !crSide2.Shortcut)
				nReturn = -1; //buttons assigned sequence numbers appear first.
			else if (!crSide1.Shortcut && crSide2.Shortcut)
				nReturn = 1; //buttons assigned sequence numbers appear first.
			else //normal comparison.  both are either with or without a button assigned.
				nReturn = crSide1.Sequence.CompareTo(crSide2.Sequence); //returns -1,0 or 1
			return nReturn;
		}
	}
}
