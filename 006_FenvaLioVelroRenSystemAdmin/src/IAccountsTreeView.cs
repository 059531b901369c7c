/*
 * Declares the tree view hooks for context menus, finished label edits and selection changes, plus
 * whether labels can be edited.
 */
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
    internal interface IAccountsTreeView
    {
        void TreeViewContextPopupHandler(frmMain main);
        void TreeViewEditCompleteHandler(NodeLabelEditEventArgs args);
        void SelectChangedHandler(TreeViewEventArgs args);
        bool CanEditLabel { get; }
    }
}
