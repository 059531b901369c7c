using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// An interface used to manage general list view functionality.
	/// </summary>
	internal interface ICurrentListView
	{
		void ListViewAfterEditHandler(LabelEditEventArgs args);
        /// <summary>
        /// Receives the main form, so the handler can act on it when the context menu opens.
        /// </summary>
        void ListViewContextPopupHandler(frmMain main);

        bool CanEditLabel { get; }
	}
}
