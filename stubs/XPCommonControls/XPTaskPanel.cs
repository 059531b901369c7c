// Stand-in for XPCommonControls.dll's XP-style task panels: XPTaskPanel is a plain panel;
// XPTaskBox is a panel that paints its header text in the top padding (it never collapses).
using System.Drawing;
using System.Windows.Forms;

namespace XPCommonControls
{
	/// <summary>Container of task boxes.</summary>
	public class XPTaskPanel : Panel
	{
	}

	/// <summary>A titled box; the title is drawn above the docked contents.</summary>
	public class XPTaskBox : Panel
	{
		private string m_sHeaderText = "";

		public XPTaskBox()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		/// <summary>Whether the user may collapse the box (kept; the stand-in has no collapse button).</summary>
		public bool Collapsable { get; set; }

		/// <summary>Always true: the box is never collapsed.</summary>
		public bool Expanded
		{
			get { return true; }
		}

		public string HeaderText
		{
			get { return m_sHeaderText; }
			set { m_sHeaderText = (null == value) ? "" : value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle header = new Rectangle(0, 0, Width, Font.Height + 8);
			e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, header);
			using (Font bold = new Font(Font, FontStyle.Bold))
				e.Graphics.DrawString(m_sHeaderText, bold, SystemBrushes.ActiveCaptionText, 6, 4);
		}
	}
}
