/*
 * Holds one canned response that belongs to an account and sends adds, renames, edits and deletes
 * for it to the server through Modify. ListViewContextPopupHandler adds the handlers to the list
 * view's context menu. Add reads the account ID from the control that was right-clicked, and the
 * other handlers act on the object itself or on the selected items, whose Tags hold these objects.
 * Once Add or Edit succeeds, and after every Delete or rename attempt, the code queues
 * frmMain.SyncData on the form's thread to reload the data. Modify applies a 32-character name
 * limit before calling the server and reports any failure in a message box.
 */
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	using System.Collections;
	using System.Net.Sockets;
	using System.Runtime.Remoting;

	using WinService;

	internal class AccountCannedResponse : ICurrentListView
	{		
		//-----------------------------------------------
		//-----------------------------------------------
		private readonly int		_id;
		/// <summary>
		/// The owning account's ID goes with every server call, so the response is changed within
		/// that account.
		/// </summary>
		private readonly int		_accountID;
		private string				_name;
		private string				_text;
		//-----------------------------------------------

		//-----------------------------------------------
		//-----------------------------------------------
		internal AccountCannedResponse(int accountID, int responseID,string name,string text)
		{
			// The fields are set only here, so a rename or edit appears only after the sync
			// reloads the objects.
			_id=responseID;
			_accountID=accountID;
			_name=name;
			_text=text;			
		}
		//-----------------------------------------------
		//-----------------------------------
		internal int ID
		{
			get{return _id;}
		}
		//-----------------------------------
		internal int AccountID
		{
			get{return _accountID;}
		}
		//-----------------------------------
		//-----------------------------------
		internal string Name
		{
			get {return _name;}
		}
		//-----------------------------------
		//-----------------------------------
		internal string Text
		{
			get {return _text;}
		}
		//-----------------------------------
		//-----------------------------------
		public bool CanEditLabel
		{
			get{return true;}
		}
		//-----------------------------------
		//-----------------------------------
		public void ListViewAfterEditHandler(LabelEditEventArgs args)
		{
			if(!ProcessEdit(args.Label))		
				args.CancelEdit=true;			
		}
		//-----------------------------------
		public void ListViewContextPopupHandler(frmMain main)
		{			
			ContextMenu contextMenu = frmMain.MainForm.m_lvCurrent.ContextMenu;
			contextMenu.MenuItems.Add("Add Response",new EventHandler(AddHandler));

			// Rename and Edit use SelectedItems[0], so they appear only when exactly one item is
			// selected; the "-" entries are menu separators.
			if(1 == frmMain.MainForm.m_lvCurrent.SelectedItems.Count)
			{
				contextMenu.MenuItems.Add("-");
				contextMenu.MenuItems.Add("Rename Response",new EventHandler(RenameHandler));
				contextMenu.MenuItems.Add("Edit Response",new EventHandler(EditHandler));
				contextMenu.MenuItems.Add("-");
			}
			contextMenu.MenuItems.Add("Delete Response",new EventHandler(DeleteHandler));
		}
		//-----------------------------------
		internal static void AddHandler(object sender,EventArgs args)
		{	
			MenuItem clickedItem = sender as MenuItem;
			object objContext = clickedItem.GetContextMenu().SourceControl;
			TreeView parentTV = objContext as TreeView;
			// When the menu was opened on the tree, the selected node's parent carries the Account
			// in its Tag. When it was opened on the list, at least one item must be selected,
			// because SelectedItems[0] is read.
			int thisAccountID=0;
			if(null!=parentTV)
				thisAccountID = ((Account)parentTV.SelectedNode.Parent.Tag).ID;
			else
			{
				ListView parentLV = objContext as ListView;
				thisAccountID = ((AccountCannedResponse)parentLV.SelectedItems[0].Tag).AccountID;
			}

			// A response ID of 0 is passed for a new response, and the sync is queued only when
			// the dialog returns OK and the server accepts the change.
			AddAccountCannedResponse addForm = new AddAccountCannedResponse(thisAccountID);
			if(DialogResult.OK == addForm.ShowDialog())
				if(Modify(false,0,thisAccountID,addForm.ResponseName,addForm.ResponseText))
					frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
		}			
		//-----------------------------------
		internal void RenameHandler(object sender, EventArgs args)
		{
			frmMain.MainForm.m_lvCurrent.SelectedItems[0].BeginEdit();
		}
		//-----------------------------------
		internal void EditHandler(object sender, EventArgs args)
		{
			// The dialog opens filled with the current name and text and a "&Save" button, and
			// this response's ID is passed so the server updates it.
			AddAccountCannedResponse editForm = 
				new AddAccountCannedResponse(AccountID,"&Save",_name,_text);
			if(DialogResult.OK == editForm.ShowDialog())
				if(Modify(false,ID,AccountID,editForm.ResponseName,editForm.ResponseText))
					frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));			
		}
		//-----------------------------------
		internal void DeleteHandler(object sender, EventArgs args)
		{
			DialogResult rc=MessageBox.Show(
				"Are you sure you want to permanently delete the selected response(s)?",
				"Are you sure?",
				MessageBoxButtons.YesNo,MessageBoxIcon.Warning);
			if(DialogResult.Yes == rc)
			{				
				// Create a list of responses the user wants to remove
				ArrayList responsesToDelete = new ArrayList();
				// Every selected item's Tag must be an AccountCannedResponse; the typed foreach
				// below casts each one and throws on anything else.
				foreach(ListViewItem lvItem in frmMain.MainForm.m_lvCurrent.SelectedItems)
					responsesToDelete.Add(lvItem.Tag);

				// For each selected item, delete it from the database
				foreach(AccountCannedResponse selected in responsesToDelete)
					if(!Modify(true,selected.ID,selected.AccountID,null,null))
						break;

				// The sync runs even after a failed delete, so the list shows whatever the server
				// now holds.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));				
			}
		}
		//-----------------------------------
		internal static bool Modify(	bool delete,
			int		responseID,
			int		accountID,
			string	responseName,
			string	responseText)
		{
			bool modificationStatus=false;
			try
			{
				// Names over 32 characters are rejected before any server call; a 33-character
				// name shows the error and returns false, and a null name (deletes) skips the
				// check.
				if(null!=responseName && responseName.Length>32)
				{
					MessageBox.Show(
						"Canned Response names are limited to 32 characters",
						"Error editing canned response name",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
				else
				{
					WebSvcMgr svcMgr = new WebSvcMgr();
					string operationStatus = svcMgr.ModifyAccountCannedResponse(
						delete,responseID,accountID,responseName,responseText);

					if(null!=operationStatus)
					{
						// A server message that contains "already exists" is replaced by one that
						// names responseName.
						if(-1!=operationStatus.ToLower().IndexOf("already exists") && ""!=operationStatus)
							operationStatus = string.Format("Response name ({0}) already exists",responseName);

						MessageBox.Show(
							string.Format("The following error was returned from the server {0}, if problem continues ",operationStatus) +
							"contact your network administrator.",
							"Operation failed.",MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
					else
						modificationStatus=true;
				}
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
			return modificationStatus;
		}
		//-----------------------------------
		//-----------------------------------
		//-------------------------------
		//-------------------------------
		private bool ProcessEdit(string newName)  // Called when user does a rename in the listView
		{
			bool validRenameProcessed = false;
			if( null != newName)
			{								
				// A rename keeps the current text and passes _id so the server updates this
				// response. The list text changes only through the sync queued below, which runs
				// whether Modify succeeded or not.
				if(Modify(false,_id,_accountID,newName,_text))
					validRenameProcessed=true;
				// Start the sync sequence
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
			return validRenameProcessed;
		}
		//-----------------------------------
		//-------------------------------
		//-------------------------------
	}
}
