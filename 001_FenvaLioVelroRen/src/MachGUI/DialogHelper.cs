// DialogHelper: lays out the client's small dialogs (labelled rows of controls, OK and Cancel).
using System.Drawing;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	internal static class DialogHelper
	{
		private const int ROW_HEIGHT = 30;
		private const int LABEL_WIDTH = 130;

		/// <summary>A fixed dialog nRows rows high (the last row holds the buttons).</summary>
		public static void Init(Form form, string sTitle, int nWidth, int nRows)
		{
			form.Text = sTitle;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MaximizeBox = false;
			form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.ClientSize = new Size(nWidth, 12 + nRows * ROW_HEIGHT);
		}

		/// <summary>Puts the control at row nRow, after a label (none when sLabel is null).</summary>
		public static T AddRow<T>(Form form, string sLabel, int nRow, T control) where T : Control
		{
			int nTop = 12 + nRow * ROW_HEIGHT;
			int nLeft = 12;
			if (null != sLabel)
			{
				Label label = new Label();
				label.Text = sLabel;
				label.Location = new Point(12, nTop + 3);
				label.Size = new Size(LABEL_WIDTH - 6, 20);
				form.Controls.Add(label);
				nLeft += LABEL_WIDTH;
			}
			control.Location = new Point(nLeft, nTop);
			control.Width = form.ClientSize.Width - nLeft - 12;
			form.Controls.Add(control);
			return control;
		}

		/// <summary>OK and Cancel at row nRow; returns OK (which closes with DialogResult.OK).</summary>
		public static Button AddOkCancel(Form form, int nRow)
		{
			Button ok = new Button();
			Button cancel = new Button();
			ok.Text = "OK";
			cancel.Text = "Cancel";
			ok.DialogResult = DialogResult.OK;
			cancel.DialogResult = DialogResult.Cancel;
			int nTop = 12 + nRow * ROW_HEIGHT;
			cancel.Location = new Point(form.ClientSize.Width - 12 - cancel.Width, nTop);
			ok.Location = new Point(cancel.Left - 8 - ok.Width, nTop);
			form.Controls.Add(ok);
			form.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			return ok;
		}
	}
}
