/*
 * Defines the nodes of the admin tool's accounts tree: a root node, a per-account grouping node
 * for sites, and the sites themselves, plus a struct that renders HTML embed snippets for a site
 * and queue. Each node object sits in a TreeNode's Tag, and the main form calls its
 * IAccountsTreeView handlers on selection, context-menu popup and label edit. WebSite also answers
 * list-view events through ICurrentListView. Renames and deletes go through ProcessEdit or
 * DeleteSiteHandler into Modify, which calls the ModifySite web service. Afterwards SyncData is
 * queued on the main form to reload the tree.
 */
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// Holds a site's and queue's names and IDs so the properties below can produce HTML snippets
	/// that a web page embeds.
	/// </summary>
	public struct WebsiteTag
	{
		public string	SiteName;
		public string	QueueName;
		public int		SiteID;
		public int		QueueID;
		public WebsiteTag(string sSiteName, string sQueueName, int nSiteID, int nQueueID)
		{
			SiteName = sSiteName;
			QueueName = sQueueName;
			SiteID = nSiteID;
			QueueID = nQueueID;
		}
		/// <summary>
		/// Builds the template by concatenation, then fills it with string.Format. Placeholders
		/// {0}–{3} appear only in the leading HTML comment, and {4}–{7} repeat the IDs in the two
		/// URLs. For example, SiteID 3 and QueueID 7 give
		/// "PreChatSurvey.aspx?siteID=3&amp;queueID=7". Any other literal brace added to the
		/// template would make string.Format throw a FormatException.
		/// </summary>
		public string ChatTag
		{
			get
			{
				string	sTag;

				sTag  = "<!-- Chat tag for site {0} (ID: {1}) on Queue {2} (ID: {3}) -->";
				sTag += "<table border='0'>";
				sTag += "<tr>";
				sTag += "<td><a href=\"javascript: var e = window.open('/VelroRenAgentInterface/PreChatSurvey.aspx?siteID={4}&queueID={5}','chatWindow','width=490,height=404,resizable=0,scrollbars=no,menubar=no,status=no');\"";
				sTag += "onmouseout=\"top.status=''; return true;\"";
				sTag += "onmousedown=\"top.status='Chat with a person';return true;\"";
				sTag += "onmouseover=\"top.status='Chat with a person';return true;\"";
				sTag += "><img border=0 src=\"/VelroRenAgentInterface/chat.smgif?siteID={6}&queueID={7}\"></a></td></tr>";
				sTag += "<tr><td><a href=\"http://www.velroren.com\"><font color='#000000'><span style='font-size: 9px; font-family: Arial, Helvetica, sans-serif'>Powered by <font color='#1071D1'>VelroRen<font></font></span></font></a></td></tr></table>";
				sTag += "<!-- end of chat tag -->";
				return string.Format(sTag, SiteName, SiteID.ToString(), 
					QueueName, QueueID.ToString(), 
					SiteID.ToString(), QueueID.ToString(), SiteID.ToString(), QueueID.ToString());
			}
		}
		/// <summary>
		/// Produces a comment line, then a CRLF and a tab, then a script element whose src carries
		/// the site and queue IDs through placeholders {4} and {5}.
		/// </summary>
		public string MonitorTag
		{
			get
			{
				string	sTag;

				sTag  = "<!-- Monitor tag for site {0} (ID: {1}) on Queue {2} (ID: {3}) -->\r\n\t<script language=javascript src=\"/VelroRenAgentInterface/Monitor.smjs?siteID={4}&queueID={5}\"></script>";
				return string.Format(sTag, SiteName, SiteID.ToString(), 
					QueueName, QueueID.ToString(), 
					SiteID.ToString(), QueueID.ToString());
			}
		}
	}
	
	/// <summary>
	/// Grouping node that sits under an account node and holds that account's site nodes as
	/// children. It stores only the account ID, which AddSiteHandler reads when the user adds a
	/// site from here.
	/// </summary>
	internal class SiteParentNode :  IAccountsTreeView
	{
		private int			_accountID;

		internal SiteParentNode(int accountID) { _accountID = accountID; }

        internal int AccountID { get { return _accountID; } }

		#region IAccountsTreeView Members
		public bool CanEditLabel { get { return false; } }

		/// <summary>
		/// Appends to the shared tree context menu. It points the item at the static
		/// WebSite.AddSiteHandler, which works out the account from the tree's selected node.
		/// </summary>
		public void TreeViewContextPopupHandler(frmMain main)
		{
			ContextMenu	menu = frmMain.MainForm.m_TreeViewContextMenu;

			menu.MenuItems.Add("Add site", new EventHandler(WebSite.AddSiteHandler));
		}

		public void TreeViewEditCompleteHandler(NodeLabelEditEventArgs args)
		{
			// Can't edit, so no need to handle this event
		}

		public void SelectChangedHandler(TreeViewEventArgs args)
		{
			// The parent node's Tag must be an Account, or the cast throws InvalidCastException.
			Account		acct = (Account)args.Node.Parent.Tag;
            frmMain.MainForm.InitLVCurrent(string.Format("Sites in {0}", acct.Name));
			ListView	panel = frmMain.MainForm.m_lvCurrent;

			panel.Columns.Add("Site name",   160, HorizontalAlignment.Left);
			panel.Columns.Add("SMTP server", 160, HorizontalAlignment.Left);
            panel.Columns.Add("Number of queues", 160, HorizontalAlignment.Left);

			// Each child node's Tag must be a WebSite. The queue count shown is the number of
			// child nodes under that site's node.
			foreach (TreeNode node in args.Node.Nodes)
			{
				WebSite				site = (WebSite)node.Tag;
				ListViewItem		item = new ListViewItem(new string[] { site.Name, site.SMTP, node.Nodes.Count.ToString() });

				item.Tag = site;
				panel.Items.Add(item);
			}
		}
		#endregion
	}
	

	/// <summary>
	/// A site owned by an account, with immutable ID, name and SMTP server. Changes go to the
	/// server through Modify, and the tree is rebuilt by SyncData rather than by updating these
	/// fields.
	/// </summary>
	public class WebSite : IAccountsTreeView, ICurrentListView
	{
		public readonly Account	Acct; 
		public readonly int		ID;
		public readonly string	Name;
		public readonly string	SMTP;

		public WebSite(Account acct, int nSiteID, string sName, string sSMTP)
		{
			Acct = acct;
			ID = nSiteID;
			Name = sName;
			SMTP = sSMTP;
		}

		public override string ToString() { return Name; }

		#region IAccountsTreeView Members
		public bool CanEditLabel { get { return true; } }
		public void TreeViewContextPopupHandler(frmMain main)
		{
			ContextMenu		menu = frmMain.MainForm.m_TreeViewContextMenu;

            menu.MenuItems.Add("Add site", new EventHandler(AddSiteHandler));
            menu.MenuItems.Add("Add queue", new EventHandler(Queue.AddQueueHandler));
			menu.MenuItems.Add("-");
            menu.MenuItems.Add("Rename site", new EventHandler(RenameSiteHandler));
			menu.MenuItems.Add("Edit SMTP server", new EventHandler(EditSiteSmtpHandler));
			menu.MenuItems.Add("-");
			menu.MenuItems.Add("Delete site(s)", new EventHandler(DeleteSiteHandler));
		}
		public void TreeViewEditCompleteHandler(NodeLabelEditEventArgs args)
		{
			// Label is null when the user cancels the edit. Setting CancelEdit puts the old text
			// back if ProcessEdit rejects the name or the server refuses it.
			if (args.Label != null && !ProcessEdit(args.Label))
				args.CancelEdit = true;
		}
		public void SelectChangedHandler(TreeViewEventArgs args)
		{
			frmMain.MainForm.InitLVCurrent(string.Format("Queues in {0} (SiteID = {1})", Name, ID));
			ListView	panel = frmMain.MainForm.m_lvCurrent;

			panel.Columns.Add("Queue name", 160, HorizontalAlignment.Left);
            panel.Columns.Add("Queue email address", 160, HorizontalAlignment.Left);

			// Each child node's Tag must be a Queue.
			foreach (TreeNode node in args.Node.Nodes)
			{
				Queue			queue = (Queue)node.Tag;
				ListViewItem	item;

                item = new ListViewItem(new string[2] { queue.Name, queue.Email });

				item.Tag = queue;
				panel.Items.Add(item);
			}
		}
		#endregion

		#region ICurrentListView Members
		public void ListViewAfterEditHandler(LabelEditEventArgs args)
		{
			if (args.Label != null && !ProcessEdit(args.Label))
				args.CancelEdit = true;
		}
		public void ListViewContextPopupHandler(frmMain main)
		{
			ContextMenu		menu = frmMain.MainForm.m_lvCurrent.ContextMenu;

            menu.MenuItems.Add("Add site", new EventHandler(AddSiteHandler));
            menu.MenuItems.Add("Add queue", new EventHandler(Queue.AddQueueHandler));

			// Rename and SMTP editing apply to one site, so they are offered only with exactly one
			// selected item. Delete works on any number of items.
			if (1 == frmMain.MainForm.m_lvCurrent.SelectedItems.Count)
			{
				menu.MenuItems.Add("-");
                menu.MenuItems.Add("Rename site", new EventHandler(RenameSiteHandler));
				menu.MenuItems.Add("Edit SMTP server", new EventHandler(EditSiteSmtpHandler));
				menu.MenuItems.Add("-");
			}

			menu.MenuItems.Add("Delete site(s)", new EventHandler(DeleteSiteHandler));
		}

		#endregion

		/// <summary>
		/// Static so that SiteParentNode can use it too. It finds the owning account from whichever
		/// control opened the menu: the first selected list item's site, or the tree's selected
		/// node. That node can be a SiteParentNode or a WebSite.
		/// </summary>
		internal static void AddSiteHandler(object sender, EventArgs args)
		{
			object sourceControl = ((MenuItem)sender).GetContextMenu().SourceControl;
			int selAcctID = 0;

			ListView lv = sourceControl as ListView;
			if (null != lv)
				selAcctID = ((WebSite)lv.SelectedItems[0].Tag).Acct.ID;
			else
			{
				TreeView tv = (TreeView)sourceControl;
				object tag = tv.SelectedNode.Tag;
				SiteParentNode pn = tag as SiteParentNode;
				if (null != pn)
					selAcctID = pn.AccountID;
				else
					selAcctID = ((WebSite)tag).Acct.ID;
			}

            AddSite frm = new AddSite(selAcctID);
			frm.ShowDialog();
		}
		/// <summary>
		/// Only starts in-place editing. The new name arrives later through
		/// TreeViewEditCompleteHandler or ListViewAfterEditHandler, which both call ProcessEdit.
		/// </summary>
		internal void RenameSiteHandler(object sender, EventArgs args)
		{
			object sourceControl = ((MenuItem)sender).GetContextMenu().SourceControl;

			ListView lv = sourceControl as ListView;
			if (null != lv)
				lv.SelectedItems[0].BeginEdit();
			else
			{
				TreeView tv = (TreeView)sourceControl;
				tv.SelectedNode.BeginEdit();
			}
		}
		/// <summary>
		/// Uses this instance's account ID, site ID and name, so it acts on the site whose popup
		/// handler built the menu.
		/// </summary>
		internal void EditSiteSmtpHandler(object sender, EventArgs args)
		{
			RenameSiteSmtp	frm = new RenameSiteSmtp(Acct.ID, ID, Name);
			frm.ShowDialog();
		}
		/// <summary>
		/// In the list view every selected site is deleted, while in the tree only the selected
		/// node's site is. The loop stops at the first site Modify fails on, so later sites are not
		/// attempted. SyncData is queued either way.
		/// </summary>
		internal void DeleteSiteHandler(object sender, EventArgs args)
		{
			string	sWarning = "Are you sure you want to permanently delete the selected site(s)?" + 
								" All associated queues and chats will also be permanently deleted.";
			DialogResult dlgRes = MessageBox.Show(sWarning, "Are sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning); 

			if (DialogResult.Yes == dlgRes)
			{
				WebSite[]			sites = null;
				object				sourceControl = ((MenuItem)sender).GetContextMenu().SourceControl;
				ListView			lv = sourceControl as ListView;

				if (null != lv)
				{
					sites = new WebSite[lv.SelectedItems.Count];
					int	i = 0;
					foreach (ListViewItem item in lv.SelectedItems)
					{
						sites[i] = (WebSite)item.Tag;
						i++;
					}
				}
				else
				{
					TreeView	tv = (TreeView)sourceControl;

					sites = new WebSite[1];
					sites[0] = (WebSite)tv.SelectedNode.Tag;
				}
				foreach (WebSite site in sites)
					if (!Modify(true, site.Acct.ID, site.ID, null, null)) break;

				// BeginInvoke posts SyncData to run after this menu handler returns, instead of
				// rebuilding the tree while the event is still being handled.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}
		/// <summary>
		/// Returns true only when the name passes frmMain.IsValidName and the server accepts the
		/// rename. The SMTP value is sent back unchanged. A rejected name shows a message and
		/// returns false, so the caller cancels the edit.
		/// </summary>
		private bool ProcessEdit(string newName)
		{
			bool ret = false;

			if (newName != null)
			{
				NameFormatType	nft = frmMain.IsValidName(newName);
				if (NameFormatType.Ok != nft)
				{
					string	msg = null;

					switch (nft)
					{
						case NameFormatType.ContainsLeadingWhiteSpace:
							msg = "leading white space characters";
							break;
						case NameFormatType.ContainsTrailingWhiteSpace:
							msg = "trailing white space characters";
							break;
						case NameFormatType.ContainsConsecutiveWhiteSpace:
							msg = "consecutive white space characters";
							break;
					}
					MessageBox.Show(string.Format("Site names can not contain {0}.", msg), "Invalid name", MessageBoxButtons.OK, MessageBoxIcon.Stop); 
				}
				else if (Modify(false, Acct.ID, ID, newName, SMTP))
					ret = true;

				// Queued whether the rename succeeded or not, so the tree is reloaded from the
				// server in both cases.
				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
			return ret;
		}

		/// <summary>
		/// Sends a rename (delete false) or a delete (delete true, name and SMTP null) to the
		/// ModifySite web service. A null reply means success, and any other reply, including an
		/// empty string, is reported as an error and returns false. Only remoting and socket
		/// failures are caught here, and any other exception reaches the caller.
		/// </summary>
		internal static bool Modify(bool delete, int accountID, int siteID, string newName, string smtp)
		{
			bool	ret = false;
			try
			{
				WinService.WebSvcMgr webSvc = new WinService.WebSvcMgr();
				string	retVal = webSvc.ModifySite(delete, accountID, siteID, newName, smtp);

				if (null != retVal)
				{
					// The match ignores case. For example, a reply of "Name Already Exists" while
					// renaming to "Foo" becomes "Site name (Foo) already exists".
					if (-1 != retVal.ToLower().IndexOf("already exists") && retVal != "")
						retVal = string.Format("Site name ({0}) already exists", newName);
					string msg = "The following error was returned from the server "
						+ string.Format("{0}, if problem continues ", retVal)
						+ "contact your network administrator.";

					MessageBox.Show(msg, "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				else
					ret = true;
			}
			catch (System.Runtime.Remoting.RemotingException)
			{
			    MessageBox.Show("Error communicating with server, if problem continues " 
			        + "contact your network administrator.", "Operation failed.", 
			        MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			catch (System.Net.Sockets.SocketException)
			{
				MessageBox.Show("Error communicating with server, if problem continues " 
				    + "contact your network administrator.", "Operation failed.", 
				    MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			return ret;
		}
	}

	/// <summary>
	/// Root of the accounts tree. Selecting it lists every account held in the main form's
	/// m_htAccounts, and its menu offers adding an account or reloading.
	/// </summary>
	internal class TopLevelNode : IAccountsTreeView
	{
		public TopLevelNode()
		{
		}

		#region IAccountsTreeView Members
		public bool CanEditLabel { get { return false; } }

		public void SelectChangedHandler(TreeViewEventArgs args)
		{
            frmMain.MainForm.InitLVCurrent("Accounts on system");
			ListView panel = frmMain.MainForm.m_lvCurrent;

			panel.Columns.Add("Account Name", 250, HorizontalAlignment.Left);
			foreach (Account acct in frmMain.MainForm.m_htAccounts.Values)
			{
				ListViewItem	item = new ListViewItem(acct.Name);
				item.Tag = acct;
				panel.Items.Add(item);
			}
		}

		public void TreeViewEditCompleteHandler(NodeLabelEditEventArgs args)
		{
			// Can't edit, so no need to handle this event
		}
		public void TreeViewContextPopupHandler(frmMain main)
		{
			main.m_TreeViewContextMenu.MenuItems.Add("Add Account", new EventHandler(Account.NewAccountHandler));
			main.m_TreeViewContextMenu.MenuItems.Add("Refresh", new EventHandler(RefreshHandler));
		}
		#endregion
	
		/// <summary>
		/// Calls SyncData directly rather than through BeginInvoke, so the reload runs inside the
		/// menu click.
		/// </summary>
		private void RefreshHandler(object sender, EventArgs args)
		{
			frmMain.MainForm.SyncData();
		}
	}
}
