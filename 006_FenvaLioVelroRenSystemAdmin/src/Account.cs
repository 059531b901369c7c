/*
 * Represents one account as a tree node and connects renaming, deleting, context menus and the
 * account summary to account changes on the server. The constructor links the object and its
 * TreeNode both ways: it stores itself in the node's Tag, and the Name setter keeps the node text
 * in step. Renames from either view go through ProcessEdit, which checks the name format and then
 * calls Modify. Deletes call Modify once per targeted account and then queue frmMain.SyncData to
 * reload the views. Modify shows server errors and connection failures in message boxes and
 * returns false for them.
 */
using System;
using System.Windows.Forms;


namespace FenvaLio.VelroRen.SystemAdmin
{
	using System.Net.Sockets;
	using System.Runtime.Remoting;

	using WinService;

	public class Account : ICurrentListView, IAccountsTreeView
	{						
		//-----------------------------------
		private string			_name;
		private	TreeNode		_treeNode;
		//-----------------------------------
		public	readonly int	ID;
		//-----------------------------------
		public Account(int nID, string sName, TreeNode treeNode)
		{
			ID		  = nID;
			_treeNode = treeNode;
			// Storing the object in Tag lets DeleteAccountHandler get back to the Account from
			// whichever node or item was selected.
			_treeNode.Tag  = this;			
			// Assigning through the property also sets the node text, so _treeNode has to be set
			// before this line.
			Name		  = sName;
		}
		//-----------------------------------
		internal string Name
		{
			get{ return _name; }
			set
			{
				// Every rename updates the tree label as well, so the node text and Name always
				// match.
				_treeNode.Text = value;
				_name = value;
			}
		}
		//-----------------------------------
		public override string ToString()
		{
			return Name;
		}
		//-----------------------------------
		//-----------------------------------
		private bool ProcessEdit(string newName)  // Called when user does a rename in the treeView
		{
			// A null label, which the view passes when the user cancels the edit, returns false
			// and the caller cancels the edit.
			bool validRenameProcessed = false;
			if( null != newName)
			{
				NameFormatType validateNameReturn;
				// Any result other than Ok shows the reason and returns false, so the old label is
				// kept.
				if(NameFormatType.Ok!=(validateNameReturn=frmMain.IsValidName(newName)))
				{
					string illegalFormatReason=null;
					switch(validateNameReturn)
					{
						case NameFormatType.ContainsLeadingWhiteSpace:
							illegalFormatReason = "leading white space characters";
							break;
						case NameFormatType.ContainsTrailingWhiteSpace:
							illegalFormatReason = "trailing white space characters";
							break;
						case NameFormatType.ContainsConsecutiveWhiteSpace:
							illegalFormatReason = "consecutive white space characters";
							break;
					}
					MessageBox.Show(string.Format("Account names can not contain {0}.",illegalFormatReason),"Invalid name",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
				else if(Modify(false,Name,newName))
				{
					// Name changes only after the server accepts the rename, so a failed call
					// leaves the tree showing the old name.
					validRenameProcessed=true;	
					Name = newName;
					frmMain.MainForm.m_tvInfo.SelectedNode = frmMain.MainForm.m_tvInfo.SelectedNode;
				}
						
			}
			return validRenameProcessed;
		}

		//-----------------------------------
		public void ListViewContextPopupHandler(frmMain main)
		{
			ListView dataList = main.m_lvCurrent;
			ContextMenu cm = dataList.ContextMenu;
		
			cm.MenuItems.Add("Add Account",new EventHandler(NewAccountHandler));
								
			// Rename is offered only with exactly one selected item, because
			// RenameAccountListViewHandler edits SelectedItems[0].
			if(1 == dataList.SelectedItems.Count)
				cm.MenuItems.Add("Rename Account",new EventHandler(RenameAccountListViewHandler));

			cm.MenuItems.Add("Delete Accounts",new EventHandler(DeleteAccountHandler));			
		}
		//-----------------------------------
		bool ICurrentListView.CanEditLabel
		{
			get{return true;}
		}
		//-----------------------------------
		public void ListViewAfterEditHandler(LabelEditEventArgs args)
		{
			// Cancelling the edit when ProcessEdit fails makes the view go back to the previous
			// text.
			if(!ProcessEdit(args.Label))
				args.CancelEdit=true;						
		}
		//-----------------------------------
		public bool CanEditLabel
		{
			get{return true;}
		}
		//-----------------------------------
		public void TreeViewContextPopupHandler(frmMain main)
		{			
			ContextMenu contextMenu = frmMain.MainForm.m_TreeViewContextMenu;
			contextMenu.MenuItems.Add("Add account",new EventHandler(NewAccountHandler));
			contextMenu.MenuItems.Add("Rename Account",new EventHandler(RenameAccountTreeViewHandler));
			contextMenu.MenuItems.Add("Delete Account",new EventHandler(DeleteAccountHandler));
		}
		//-----------------------------------
		public void TreeViewEditCompleteHandler(NodeLabelEditEventArgs args)
		{
			if(!ProcessEdit(args.Label))
				args.CancelEdit = true;
		}
		//-----------------------------------
		//-----------------------------------
		public void SelectChangedHandler(TreeViewEventArgs args)
		{
			// The summary reads the tree's current selection, so it assumes the selected node is
			// this account's node.
			frmMain.MainForm.InitLVCurrent(string.Format("Summary for account {0} (ID={1})",Name,ID));			
			frmMain.MainForm.m_lvCurrent.Columns.Add("Description",160, HorizontalAlignment.Left);
			frmMain.MainForm.m_lvCurrent.Columns.Add("Value",200, HorizontalAlignment.Left);
			

			TreeNode selectedTree = frmMain.MainForm.m_tvInfo.SelectedNode;
			
			// Counts only the direct children of the operator group node and the site group node
			// under the selected account, at the positions TreeViewNodes gives.
			string numOperators = selectedTree.Nodes[(int)TreeViewNodes.OperatorNodeIndex].GetNodeCount(false).ToString();
			string numSites = selectedTree.Nodes[(int)TreeViewNodes.SiteNodeIndex].GetNodeCount(false).ToString();
			int numQueues=0;
			// Queues are the children of each site node added together; for example, sites with 2
			// and 3 queue nodes give 5.
			foreach(TreeNode siteNode in selectedTree.Nodes[(int)TreeViewNodes.SiteNodeIndex].Nodes)
				numQueues += siteNode.GetNodeCount(false);

			frmMain.MainForm.m_lvCurrent.Items.Add(
				new ListViewItem(new string[]{"Total number of operators",numOperators}));

			frmMain.MainForm.m_lvCurrent.Items.Add(
				new ListViewItem(new string[]{"Number of sites",numSites}));

			frmMain.MainForm.m_lvCurrent.Items.Add(
				new ListViewItem(new string[]{"Total number of queues",numQueues.ToString()}));

		}
		//-----------------------------------
		//-----------------------------------		
		internal static void NewAccountHandler(object sender,EventArgs args)
		{
			// ShowDialog blocks until the dialog closes, and this handler queues no refresh of its
			// own.
			AddAccount addAccountPopup = new AddAccount();
			addAccountPopup.ShowDialog();			
		}
		//-----------------------------------
		internal void RenameAccountTreeViewHandler(object sender, EventArgs args)
		{
			frmMain.MainForm.m_tvInfo.SelectedNode.BeginEdit();
		}
		//-----------------------------------
		internal void RenameAccountListViewHandler(object sender, EventArgs args)
		{
			frmMain.MainForm.m_lvCurrent.SelectedItems[0].BeginEdit();
		}
		//-----------------------------------	
		internal static void DeleteAccountHandler(object sender,EventArgs args)
		{
			// The method is static and uses no instance; it finds the targets from the control the
			// menu was opened on.
			MenuItem clickedItem = sender as MenuItem;
			DialogResult rc=MessageBox.Show(
				"WARNING: Deleting an account removes all data associated " +
				"with that account. Operators, Queues, Sites, History " +
				"and all of the account's chats will be  permanently " +
				"deleted from the system database. Are you sure you wish to " +
				"proceed?",
				"Are you sure?",
				MessageBoxButtons.YesNo,MessageBoxIcon.Warning);

			if(DialogResult.Yes == rc)
			{
				Account[]	accountsToDelete=null;
				
				// SourceControl is the control the context menu was shown on, and it decides
				// between the multi-select list and the single tree node.
				object objContext = clickedItem.GetContextMenu().SourceControl;
				ListView parentLV = objContext as ListView;
				// If this is the case the user right-clicked a ListView item
				if(null!=parentLV)
				{
					accountsToDelete = new Account[parentLV.SelectedItems.Count];
					int i=0;
					foreach(ListViewItem lvItem in parentLV.SelectedItems)
					{
						// The as cast gives null for any item whose Tag is not an Account.
						accountsToDelete[i] = lvItem.Tag as Account;
						++i;
					}
				}
				else // Otherwise this is a TreeView item and this should only affect 1 account
				{
					TreeView parentTV = objContext as TreeView;
					accountsToDelete = new Account[1];
					accountsToDelete[0] = parentTV.SelectedNode.Tag as Account;					
				}
				
				// Deleting stops at the first failure; accounts deleted before it stay deleted.
				foreach(Account act in accountsToDelete)
				{
					if(!Modify(true,act.Name,null))
						break;
				}
				// BeginInvoke queues SyncData on the form's thread to run after this handler
				// returns, and it runs even when a delete failed.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}
		//-------------------------------
		//-------------------------------
		internal static bool Modify(bool delete,string currentName,string newName)
		{
			// Returns true only when the server reports a null status; deletes pass null as
			// newName.
			bool createStatus=false;
			try
			{
				WebSvcMgr svcMgr = new WebSvcMgr();
				string operationStatus = svcMgr.ModifyAccount(delete,currentName,newName);

				// if an error is returned notify the user, otherwise signal to refresh the tree
				if(null!=operationStatus)
				{
					// A server message that contains "already exists", in any letter case, is
					// replaced by one that names newName; for example, renaming to "Sales" when
					// that name is already taken shows "Account name (Sales) already exists".
					if(-1!=operationStatus.ToLower().IndexOf("already exists") && ""!=operationStatus)
						operationStatus = string.Format("Account name ({0}) already exists",newName);

					MessageBox.Show(
						string.Format("The following error was returned from the server {0}, if problem continues ",operationStatus) +
						"contact your network administrator.",
						"Operation failed.",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
				else
					createStatus=true;
			}
			catch(RemotingException)
			{
				MessageBox.Show(
					"Error communicating with server, if problem continues contact your network administrator.",
					"Operation failed.",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			catch(SocketException)
			{
				MessageBox.Show(
					"Error communicating with server, if problem continues contact your network administrator.",
					"Operation failed.",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			return createStatus;
		}
	}
}
