// CollapsibleSplitter: a splitter that hides and shows the control it is attached to (ControlToHide)
// when it is double-clicked; it can still be dragged like any splitter.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class CollapsibleSplitter : Splitter
	{
		/// <summary>The control collapsed and expanded by the splitter.</summary>
		public Control ControlToHide { get; set; }
		/// <summary>Look and animation settings, kept for the designer code: the collapse is immediate
		/// and the parent form keeps its size.</summary>
		public bool UseAnimations { get; set; }
		public int AnimationDelay { get; set; }
		public int AnimationStep { get; set; }
		public bool ExpandParentForm { get; set; }
		public Border3DStyle BorderStyle3D { get; set; }
		public VisualStyles VisualStyle { get; set; }

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			if (null != ControlToHide)
				ControlToHide.Visible = !ControlToHide.Visible;
		}
	}
}
