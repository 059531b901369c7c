using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	/// <summary>
	/// SplitterState are the possible states for the AutoHideSplitter
	/// </summary>
	public enum SplitterState
	{
		/// <summary>
		/// Transitional states sit between the two resting states.
		/// </summary>
		Collapsed,
		Expanding,
		Expanded,
		Collapsing
	}

	/// <summary>
	/// VisualStyle describe the different style(LOOK) available for the
	/// expand symbols (arrowheads) in the splittersplitter
	/// </summary>
	public enum VisualStyles
	{
		/// <summary>
		/// Drawing style used for the splitter's expand arrows.
		/// </summary>
		Mozilla,
		XP,
		Win9x,
		DoubleDots,
		Lines
	}
}
