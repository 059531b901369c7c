/*
 * Gives the main window's account tree two kinds of child node, one for an account's canned
 * responses and one for its operators, and each implements IAccountsTreeView. Neither node lets
 * its label be edited. A right-click adds one item to the shared tree context menu, and that
 * item's handler is a static method on AccountCannedResponse or Operator. Selecting either node
 * calls InitLVCurrent with a title, adds two columns and fills rows whose Tag holds the object
 * shown. Both nodes take the Account from the parent node's Tag, so they must sit directly under
 * an account node.
 */
using System;
using System.Windows.Forms;
using FenvaLio.VelroRen.SystemAdmin;

namespace FenvaLio.VelroRen.SystemAdmin
{
	internal class AccountCannedResponsesParentNode : IAccountsTreeView
	{
		#region Behavior Methods
      public bool			   CanEditLabel{ get { return false;}}
		public void TreeViewContextPopupHandler(frmMain main) 
		{
			ContextMenu cm = frmMain.MainForm.m_TreeViewContextMenu;
			cm.MenuItems.Add("Add Response", new EventHandler(
				AccountCannedResponse.AddHandler));
		}

		public void TreeViewEditCompleteHandler(NodeLabelEditEventArgs args) {}
		public void SelectChangedHandler(TreeViewEventArgs args)
		{
			Account acct = (Account) args.Node.Parent.Tag; 

			frmMain.MainForm.InitLVCurrent(
				string.Format("Responses defined for {0}", acct.Name)); 

			frmMain.MainForm.m_lvCurrent.Columns.Add(
				"Response Name", 160, HorizontalAlignment.Left);
			frmMain.MainForm.m_lvCurrent.Columns.Add(
				"Response", 160, HorizontalAlignment.Left);

			// Responses come from the whole cached table and are filtered by account ID, so their
			// order follows the hashtable.
			foreach(AccountCannedResponse acr in 
				frmMain.MainForm.m_htResponses.Values)
				if (acct.ID == acr.AccountID)
				{
					string [] sa = {acr.Name, acr.Text};
					ListViewItem lvi = new ListViewItem(sa); 
					lvi.Tag = acr; 
					frmMain.MainForm.m_lvCurrent.Items.Add(lvi); 
				}
		}
 		#endregion // Behavior Methods
	}

	internal class OperatorParentNode : IAccountsTreeView
	{
      private int _accountID; 
      public OperatorParentNode(int accountID) {_accountID = accountID;}
      internal int AccountID { get { return _accountID;}}
      public bool CanEditLabel{ get { return false;}}
		public void TreeViewContextPopupHandler(frmMain main)
		{
         ContextMenu cm = frmMain.MainForm.m_TreeViewContextMenu; 
         cm.MenuItems.Add("Add operator", new EventHandler(
            Operator.AddOperatorHandler));
		}
		public void TreeViewEditCompleteHandler(NodeLabelEditEventArgs args) {}
		public void SelectChangedHandler(TreeViewEventArgs args)
		{
         // Reads the tree's selected node rather than args.Node; each of its child nodes carries
         // an Operator in its Tag.
         TreeNode operNode = frmMain.MainForm.m_tvInfo.SelectedNode; 

         Account acct   = (Account) operNode.Parent.Tag; 

         frmMain.MainForm.InitLVCurrent(
				string.Format("Operators in {0}", acct.Name)); 
         frmMain.MainForm.m_lvCurrent.Columns.Add(
            "Operator name", 200, HorizontalAlignment.Left); 
         frmMain.MainForm.m_lvCurrent.Columns.Add(
            "Account administrator", 120, HorizontalAlignment.Left); 
         Operator op; 
         foreach(TreeNode node in operNode.Nodes)
         {
            op = (Operator) node.Tag; 
            string [] sa = {op.Name,  op.AcctAdmin?"Yes":"No"}; 
            ListViewItem lvi = new ListViewItem(sa); 
            lvi.Tag          = op; 
            frmMain.MainForm.m_lvCurrent.Items.Add(lvi); 
         }
        }
   }
}
