// ListViewHelper: images in list-view subitems (detail view), drawn by the list view's owner-draw events.
using System.Drawing;
using System.Windows.Forms;

namespace FenvaLio.VelroRen
{
	public static class ListViewHelper
	{
		/// <summary>Lets the list show the subitem images set with SetSubItemIcon (from its SmallImageList).</summary>
		public static void InitListViewForSubItemImages(ListView listView)
		{
			// OwnerDraw hands all painting to these handlers: headers fall back to system drawing,
			// and DrawItem draws nothing because in detail view every cell, column 0 included, is
			// painted by OnDrawSubItem.
			listView.OwnerDraw = true;
			listView.DrawColumnHeader += delegate(object sender, DrawListViewColumnHeaderEventArgs e) { e.DrawDefault = true; };
			listView.DrawItem += delegate(object sender, DrawListViewItemEventArgs e) { };
			listView.DrawSubItem += new DrawListViewSubItemEventHandler(OnDrawSubItem);
		}

		/// <summary>Shows image nImageIndex of the SmallImageList before the subitem's text; -1 shows none.</summary>
		public static void SetSubItemIcon(ListViewItem item, int nSubItem, int nImageIndex)
		{
			// The index is kept in the subitem's Tag, where OnDrawSubItem reads it, and the row is
			// repainted so the change shows.
			item.SubItems[nSubItem].Tag = nImageIndex;
			if (null != item.ListView)
				item.ListView.Invalidate(item.Bounds);
		}

		private static void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			ListView listView = (ListView) sender;
			ImageList images = listView.SmallImageList;
			object tag = e.SubItem.Tag;
			// A Tag image counts only past column 0, and only when the Tag is an int inside the
			// image list; e.g. Tag 3 with two images draws none.
			bool bImage = e.ColumnIndex > 0 && tag is int && (int) tag >= 0 && null != images && (int) tag < images.Images.Count;
			// Unselected cells without an image are left to the system.
			if (!bImage && !e.Item.Selected)
			{
				e.DrawDefault = true;
				return;
			}

			Rectangle bounds = e.Bounds;
			Color foreColor = e.SubItem.ForeColor;
			if (e.Item.Selected)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, bounds);
				foreColor = SystemColors.HighlightText;
			}
			else
				e.DrawBackground();

			// Column 0 only gets here when selected, so it draws the item's own ImageIndex here,
			// which default drawing would otherwise have shown.
			if (0 == e.ColumnIndex && e.Item.ImageIndex >= 0 && null != images && e.Item.ImageIndex < images.Images.Count)
				tag = e.Item.ImageIndex;
			else if (!bImage)
				tag = null;
			if (null != tag)
			{
				Image image = images.Images[(int) tag];
				e.Graphics.DrawImage(image, bounds.Left + 1, bounds.Top + (bounds.Height - image.Height) / 2);
				// The text starts 3 px after the image; a 16 px image moves it 19 px right.
				bounds.X += image.Width + 3;
				bounds.Width -= image.Width + 3;
			}
			TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font, bounds, foreColor,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}
	}
}
