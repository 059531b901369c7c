/*
 * Represents one chat operator in the accounts tree and the current list view, builds that
 * operator's context menus and turns each menu command into a call to the web service. The menu
 * handlers look at the menu's SourceControl to tell a list view click from a tree view click, then
 * read the selected item's or node's Tag to find the target. Every server change goes through
 * Modify, ModifySiteMemberShip or ModifyQueueMemberShip. Each of these returns true only when the
 * service answers null, and otherwise shows a message box. After a change, the handlers post
 * frmMain.SyncData to the main form with BeginInvoke instead of editing the views directly.
 */
using System;
using System.Collections;
using FenvaLio.VelroRen.SystemAdmin;
using FenvaLio.VelroRen.WinService;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// Chat operator shown in the accounts tree and the current list view
	/// </summary>
	public class Operator : ICurrentListView, IAccountsTreeView
	{
		public readonly Account Acct;
		public readonly int ID;
		public readonly string Name;
		public readonly string Pwd;
		public bool AcctAdmin;
		/// <summary>
		/// Keys are WebSite objects and values are the operator's admin flag for that site, as
		/// ManageMembershipHandler casts them.
		/// </summary>
		public System.Collections.Hashtable WebSites;
		/// <summary>
		/// Holds the IDs of the queues this operator belongs to, as ints.
		/// </summary>
		public System.Collections.ArrayList QueueIDs;

		#region Construction


		public Operator(Account acct, int nID, string sName, string sPwd, bool bAcctAdmin)
		{
			this.Acct = acct;
			this.ID = nID;
			this.Name = sName;
			this.Pwd = sPwd;
			this.AcctAdmin = bAcctAdmin;

			this.WebSites = new Hashtable();
			this.QueueIDs = new System.Collections.ArrayList();
		}


		#endregion

		#region Public Methods
		public override string ToString()
		{
			return this.Name;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Checks the new label with frmMain.IsValidName and sends a rename through Modify, keeping
		/// the current password and admin flag and passing 100 as the chat limit. It returns false
		/// when the name is invalid or the server rejects it, and the edit handlers then cancel the
		/// label edit so the old text comes back. SyncData is posted whether or not the rename
		/// succeeded.
		/// </summary>
		private bool ProcessEdit(string newName)
		{
			bool bOK = false;

			if(newName != null)
			{
				NameFormatType nt = frmMain.IsValidName(newName);

				if(nt != NameFormatType.IsValid)
				{
					string sReason = null;
					switch(nt)
					{
						case NameFormatType.ContainsLeadingWhiteSpace:
							sReason = "leading white space characters";
							break;
						case  NameFormatType.ContainsTrailingWhiteSpace:
							sReason = "trailing white space characters";
							break;
						case  NameFormatType.ContainsConsecutiveWhiteSpace:
							sReason = "consecutive white space characters";
							break;
					}

					MessageBox.Show(String.Format("Operator names can not contain {0}.", sReason), "Invalid name", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				else
				{
					if(Modify(false, this.Acct.ID, this.ID, newName, this.Pwd, this.AcctAdmin,  100))
						bOK = true;
				}

				// Runs for both valid and invalid names, unlike the queue rename, which syncs only
				// on success.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}

			return bOK;
		}
		#endregion

		#region ICurrentListView Members

		public bool CanEditLabel
		{
			get
			{
				return true;
			}
		}

		public void ListViewAfterEditHandler(System.Windows.Forms.LabelEditEventArgs args)
		{
			// A null label means the user left the edit without changing the text, so nothing is
			// sent.
			if(args.Label == null)
				return;

			if(this.ProcessEdit(args.Label) == false)
				args.CancelEdit = true;
		}

		/// <summary>
		/// The single-operator commands act on this instance, so they are added only when exactly
		/// one row is selected. Add and delete are always offered, because delete gathers every
		/// selected row itself.
		/// </summary>
		public void ListViewContextPopupHandler(frmMain main)
		{
			System.Windows.Forms.ContextMenu cm = frmMain.MainForm.m_lvCurrent.ContextMenu;

			cm.MenuItems.Add("Add operator", new EventHandler(Operator.AddOperatorHandler));

			if(frmMain.MainForm.m_lvCurrent.SelectedItems.Count == 1)
			{
				cm.MenuItems.Add("-");
				MenuItem opMenuItem = new MenuItem("Manage memberships", new EventHandler(ManageMembershipHandler));
				// Membership management is turned off for account administrators.
				opMenuItem.Enabled = !this.AcctAdmin;
				cm.MenuItems.Add(opMenuItem);
				cm.MenuItems.Add("Rename operator", new EventHandler(RenameOperatorHandler));
				cm.MenuItems.Add("Set password", new EventHandler(SetPasswordHandler));
				MenuItem miAAStatus = new MenuItem("Account admin", new EventHandler(ChangeAccountAdminStatusHandler));
				// The check mark shows the current flag; clicking the item sends the opposite
				// value through ChangeAccountAdminStatusHandler.
				miAAStatus.Checked = this.AcctAdmin;
				cm.MenuItems.Add(miAAStatus);
				cm.MenuItems.Add("-");
			}

			cm.MenuItems.Add("Delete operator(s)", new EventHandler(this.DeleteOperatorHandler));
		}


		public void TreeViewContextPopupHandler(frmMain main)
		{
			System.Windows.Forms.ContextMenu cm = frmMain.MainForm.m_TreeViewContextMenu;

			cm.MenuItems.Add("Add operator", new EventHandler(AddOperatorHandler));
			cm.MenuItems.Add("-");
			MenuItem opMenuItem = new MenuItem("Manage memberships", new EventHandler(ManageMembershipHandler));
			opMenuItem.Enabled = !this.AcctAdmin;
			cm.MenuItems.Add(opMenuItem);
			cm.MenuItems.Add("Rename operator", new EventHandler(RenameOperatorHandler));
			cm.MenuItems.Add("Set password", new EventHandler(SetPasswordHandler));
			MenuItem miAAStatus = new MenuItem("Account admin", new EventHandler(ChangeAccountAdminStatusHandler));
			miAAStatus.Checked = this.AcctAdmin;
			cm.MenuItems.Add(miAAStatus);
			cm.MenuItems.Add("-");
			cm.MenuItems.Add("Delete operator(s)", new EventHandler(DeleteOperatorHandler));
		}


		public void TreeViewEditCompleteHandler(System.Windows.Forms.NodeLabelEditEventArgs args)
		{
			if(args.Label == null)
				return;

			if(this.ProcessEdit(args.Label) == false)
				args.CancelEdit = true;
		}


		/// <summary>
		/// Fills the current list view with a two-column summary: the queue count, the site count
		/// and whether the operator is an account administrator.
		/// </summary>
		public void SelectChangedHandler(System.Windows.Forms.TreeViewEventArgs args)
		{
			// Build operator summary
			frmMain.MainForm.InitLVCurrent(String.Format("Operator summary for {0}", this.Name));
			frmMain.MainForm.m_lvCurrent.Columns.Add("Description", 160, HorizontalAlignment.Left);
			frmMain.MainForm.m_lvCurrent.Columns.Add("Value", 160, HorizontalAlignment.Left);

			frmMain.MainForm.m_lvCurrent.Items.Add(new ListViewItem(
				new String[2] { "Number of queues", this.QueueIDs.Count.ToString() }));

			frmMain.MainForm.m_lvCurrent.Items.Add(new ListViewItem(
				new String[2] {"Number of sites", this.WebSites.Count.ToString() }));

			frmMain.MainForm.m_lvCurrent.Items.Add(new ListViewItem(
				new String[2] {"Is account administrator", this.AcctAdmin == true ? "Yes" : "No" }));
	
		}

		#endregion

		/// <summary>
		/// Static because it needs no operator: the account ID comes from the clicked control. In
		/// the list view it is the first selected Operator's account, so at least one row must be
		/// selected. In the tree it is either an OperatorParentNode's AccountID or the selected
		/// Operator's account.
		/// </summary>
		internal static void AddOperatorHandler(object sender, System.EventArgs args)
		{
			System.Windows.Forms.MenuItem mi = sender as System.Windows.Forms.MenuItem;
			object o = mi.GetContextMenu().SourceControl;
			int nAccountID = 0;

			System.Windows.Forms.ListView lv = o as System.Windows.Forms.ListView;
			if(lv != null)
				nAccountID = ((Operator)lv.SelectedItems[0].Tag).Acct.ID;
			else
			{

				System.Windows.Forms.TreeView tv = (System.Windows.Forms.TreeView)o;
				object objectTag = tv.SelectedNode.Tag;
				OperatorParentNode opn = objectTag as OperatorParentNode;
				if(opn != null)
					nAccountID = opn.AccountID;
				else
					nAccountID = ((Operator)objectTag).Acct.ID;
			}

			AddOperator dlg = new AddOperator(nAccountID);
			dlg.ShowDialog();
		}

		internal void ManageMembershipHandler(object sender, System.EventArgs args)
		{
			ManageOperatorMembership tdlg = new ManageOperatorMembership(this);

			if(frmMain.Rslt.OK == tdlg.ShowDialog())
			{

				// Update WebSite membership
				foreach(WebSiteAndQueuesContainer container in tdlg.SiteContainers)
				{
					bool found = false;
					WebSite existingWebSite = null;
					bool existingIsAdmin = false;
					foreach(System.Collections.DictionaryEntry siteEntry in this.WebSites) 
					{
						existingWebSite = (WebSite)siteEntry.Key;
						existingIsAdmin = (bool)siteEntry.Value;

						if(existingWebSite.ID == container.WebSite.SiteID) 
						{
							 found = true;
							// exists in both collections, so check if Admin status has changed
							if(container.WebSite.IsMember)
							{
								if(existingIsAdmin != container.WebSite.IsAdmin)
								{
									if(!this.ModifySiteMemberShip(false, this.ID, existingWebSite.ID, container.WebSite.IsAdmin)) break;
								}
							}
							else
							{
								if(!this.ModifySiteMemberShip(true, this.ID, existingWebSite.ID, false)) break;
							}
							// A site ID matches at most one entry, so the search stops after the
							// first match whether or not a call was made.
							break;
						}
					}

					if(!found) 
					{
						// is a new member
						if(container.WebSite.IsMember) 
						{
							if(!this.ModifySiteMemberShip(false, this.ID, container.WebSite.SiteID, container.WebSite.IsAdmin)) break;
						}
					}

					// Update Queue membership
					if(container.WebSite.IsMember) 
					{
						foreach(QueueMemberShipSettings qms in container.Queues) 
						{
							// Reuses found for the queue search: a queue that is in QueueIDs but
							// no longer ticked is removed, and a ticked queue that is not in
							// QueueIDs is added.
							found = false;
							foreach(int id in this.QueueIDs) 
							{
								if(id == qms.QueueID) 
								{
									found = true;
									if(!qms.IsMember)
									{
										if(!ModifyQueueMemberShip(true, container.WebSite.SiteID, id, this.ID)) break;
									}
								}
							}

							if(!found) 
							{
								if(qms.IsMember) 
								{
									if(!ModifyQueueMemberShip(false, container.WebSite.SiteID, qms.QueueID, this.ID)) break;
								}
							}

						}
					}
				}
			}

			// Posted even when the dialog is cancelled or a call failed.
			frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
		}

		internal void SetPasswordHandler(object sender, System.EventArgs args)
		{
			SetPassOperator dlg = new SetPassOperator(this);
			dlg.ShowDialog();
			frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
		}

		/// <summary>
		/// Only starts the label edit. The new name comes back through ListViewAfterEditHandler or
		/// TreeViewEditCompleteHandler and then through ProcessEdit.
		/// </summary>
		internal void RenameOperatorHandler(object sender, System.EventArgs args)
		{
			System.Windows.Forms.MenuItem mi = sender as System.Windows.Forms.MenuItem;
			object o = mi.GetContextMenu().SourceControl;
			System.Windows.Forms.ListView lv = o as System.Windows.Forms.ListView;
			if(lv != null)
				lv.SelectedItems[0].BeginEdit();
			else
			{
				System.Windows.Forms.TreeView tv = (System.Windows.Forms.TreeView)o;
				tv.SelectedNode.BeginEdit();
			}
		}

		/// <summary>
		/// Sends the negated flag and leaves AcctAdmin unchanged here; SyncData is posted only when
		/// the server accepts the change.
		/// </summary>
		internal void ChangeAccountAdminStatusHandler(object sender, System.EventArgs args)
		{
			if(Modify(false, this.Acct.ID, this.ID, this.Name, this.Pwd, !this.AcctAdmin, 100))
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));

		}

		/// <summary>
		/// From the list view it deletes every selected operator; from the tree it deletes only the
		/// selected node's operator. The loop stops at the first failure, so later operators stay
		/// in place, and SyncData still runs to show what was actually deleted.
		/// </summary>
		internal void DeleteOperatorHandler(object sender, System.EventArgs args)
		{
			System.Windows.Forms.DialogResult dRslt = System.Windows.Forms.MessageBox.Show("Are you sure you want to permanently delete the selected operator(s)?", "Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

			if(frmMain.Rslt.YES == dRslt)
			{
				Operator[] ops = null;
				System.Windows.Forms.MenuItem mi = sender as System.Windows.Forms.MenuItem;
				object o = mi.GetContextMenu().SourceControl;
				System.Windows.Forms.ListView lv = o as System.Windows.Forms.ListView;
				if(lv != null)
				{
					ops = new Operator[lv.SelectedItems.Count];
					int nIndex = 0;
					foreach(System.Windows.Forms.ListViewItem lvi in lv.SelectedItems)
					{
						ops[nIndex] = (Operator)lvi.Tag;
						nIndex++;
					}
				}
				else
				{
					System.Windows.Forms.TreeView tv = (System.Windows.Forms.TreeView)o;
					ops = new Operator[1];
					ops[0] = (Operator)tv.SelectedNode.Tag;
				}

				foreach(Operator op in ops)
					if(!Modify(true, op.Acct.ID, op.ID, null, null, op.AcctAdmin, 100))
						break;

				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}

		/// <summary>
		/// Wraps WebSvcMgr.ModifyOperator. A null reply means success; any other string is error
		/// text and is shown to the user. Only remoting and socket exceptions are caught, so other
		/// exceptions reach the caller. The delete flag selects removal; otherwise the row is
		/// written with the given name, password, admin flag and chat limit.
		/// </summary>
		internal static bool Modify(bool delete, int accountID, int operatorID, string newName, string newPassword, bool isAccountAdmin, int maxSimutaniousChats)
		{
			bool bOK = false;

			try
			{
				WebSvcMgr svr = new WebSvcMgr();

				string sResult = svr.ModifyOperator(delete, accountID, operatorID, newName, newPassword, isAccountAdmin, maxSimutaniousChats);
				if(sResult == null)
					bOK = true;
				else
				{
					// Replaces the server's wording with a clearer one when it reports a
					// duplicate. For example, a reply "Name Already Exists" for newName "Sales"
					// becomes "Operator name (Sales) already exists".
					if((sResult.ToLower().IndexOf("already exists") != -1) && sResult != "")
						sResult = String.Format("Operator name ({0}) already exists", newName);

					MessageBox.Show(String.Format("The following error was returned from the server {0}, if problem continues ", sResult) +
						"contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			catch(System.Runtime.Remoting.RemotingException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			catch(System.Net.Sockets.SocketException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			return bOK;
		}

		/// <summary>
		/// With delete true this removes the operator from the site; with delete false it adds the
		/// membership or updates its admin flag. It returns true only for a null reply.
		/// </summary>
		internal bool ModifySiteMemberShip(bool delete, int operatorID, int siteID, bool isAdmin)
		{
			bool bOK = false;

			try
			{
				WebSvcMgr svr = new WebSvcMgr();

				string sResult = svr.ModifyOperatorSitePermissions(delete, operatorID, siteID, isAdmin);
				if(sResult == null)
					bOK = true;
				else
				{
					MessageBox.Show(String.Format("The following error was returned from the server {0}, if problem continues ", sResult) +
						"contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			catch(System.Runtime.Remoting.RemotingException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			catch(System.Net.Sockets.SocketException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			return bOK;
		}

		/// <summary>
		/// Takes the site ID before the queue and operator IDs, a different order from
		/// ModifySiteMemberShip. Delete true removes the queue membership and false adds it.
		/// </summary>
		internal bool ModifyQueueMemberShip(bool delete, int siteID ,int queueID, int operatorID)
		{
			bool bOK = false;

			try
			{
				WebSvcMgr svr = new WebSvcMgr();

				string sResult = svr.ModifyOperatorQueuePermissions(delete, siteID, queueID, operatorID);
				if(sResult == null)
					bOK = true;
				else
				{
					MessageBox.Show(String.Format("The following error was returned from the server {0}, if problem continues ", sResult) +
						"contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			catch(System.Runtime.Remoting.RemotingException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			catch(System.Net.Sockets.SocketException)
			{
				MessageBox.Show("Error communicating with server, if problem continues contact your network administrator.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			return bOK;
		}
	}
}
