/*
 * Represents one chat queue of a web site in the accounts tree and the current list view, builds
 * its context menus and turns add, rename, edit and delete into calls to WebSvcMgr.ModifyQueue
 * through the static Modify. The handlers find their target the same way the operator handlers do:
 * the menu's SourceControl decides between list view and tree, and the item's or node's Tag gives
 * the queue or its site. The four status images are not loaded when the queue is created;
 * EditQueueHandler fetches them from the server the first time the queue is edited and keeps them
 * in the instance. The add and edit dialogs are shown again after each failed save until a save
 * succeeds or the user cancels. On success, SyncData is posted to the main form.
 */
using System;
using System.Drawing;
using System.Collections;
using FenvaLio.VelroRen.SystemAdmin;
using FenvaLio.VelroRen.WinService;
using System.Windows.Forms;


namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// Chat queue of a web site shown in the accounts tree and the current list view
	/// </summary>
	public class Queue : IAccountsTreeView, ICurrentListView
	{
		public readonly Account Acct;
		/// <summary>
		/// The owning site; its ID is what the server calls receive as siteID.
		/// </summary>
		public readonly WebSite Site;			// Site to which queue belongs
		public readonly int ID;
		public string Name;
		public string Email;

		/// <summary>
		/// Stay null until EditQueueHandler loads them with GetQueueImages; after that they are
		/// reused for every later edit of this instance.
		/// </summary>
		byte[] _ImageOnline;
		byte[] _ImageAway;
		byte[] _ImageBackIn5;
		byte[] _ImageLunch;

		#region Construction

		public Queue(Account account, WebSite site, int nQueueID, string sName, string sEmail)
		{
			this.Acct = account;
			this.Site = site;
			this.ID = nQueueID;
			this.Name = sName;
			this.Email = sEmail;

			this._ImageOnline = null;
			this._ImageAway = null;
			this._ImageBackIn5 = null;
			this._ImageLunch = null;
		}


		#endregion

		#region Public Methods

		public override string ToString()
		{
			return this.Name;
		}

		#endregion

		#region IAccountsTreeView Members

		public void ListViewAfterEditHandler(System.Windows.Forms.LabelEditEventArgs args)
		{
			if(args.Label == null)
				return;

			if(this.ProcessEdit(args.Label) == false)
				args.CancelEdit = true;
		}

		/// <summary>
		/// Rename, edit and the tag generators act on this one queue, so they are added only when
		/// exactly one row is selected. Delete collects all selected rows.
		/// </summary>
		public void ListViewContextPopupHandler(frmMain main)
		{
			System.Windows.Forms.ContextMenu cm = frmMain.MainForm.m_lvCurrent.ContextMenu;

			cm.MenuItems.Add("Add queue", new EventHandler(AddQueueHandler));
			if(frmMain.MainForm.m_lvCurrent.SelectedItems.Count == 1)
			{
				cm.MenuItems.Add("-");
				cm.MenuItems.Add("Rename queue", new EventHandler(RenameQueueHandler));
				cm.MenuItems.Add("Edit queue", new EventHandler(EditQueueHandler));
				cm.MenuItems.Add("Generate monitor tag", new EventHandler(GenerateMonitorTagHandler));
				cm.MenuItems.Add("Generate chat icon tag", new EventHandler(GenerateChatIconTagHandler));
				cm.MenuItems.Add("-");
			}
			cm.MenuItems.Add("Delete queue(s)", new EventHandler(DeleteQueueHandler));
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


		public void TreeViewContextPopupHandler(frmMain main)
		{
			System.Windows.Forms.ContextMenu cm = frmMain.MainForm.m_TreeViewContextMenu;

			cm.MenuItems.Add("Add queue", new EventHandler(AddQueueHandler));
			cm.MenuItems.Add("-");
			cm.MenuItems.Add("Rename queue", new EventHandler(RenameQueueHandler));
			cm.MenuItems.Add("Edit queue", new EventHandler(EditQueueHandler));
			cm.MenuItems.Add("Generate monitor tag", new EventHandler(GenerateMonitorTagHandler));
			cm.MenuItems.Add("Generate chat icon tag", new EventHandler(GenerateChatIconTagHandler));
			cm.MenuItems.Add("-");
			cm.MenuItems.Add("Delete queue", new EventHandler(DeleteQueueHandler));
		}


		public void TreeViewEditCompleteHandler(System.Windows.Forms.NodeLabelEditEventArgs args)
		{
			if(args.Label == null)
				return;

			if(this.ProcessEdit(args.Label) == false)
				args.CancelEdit = true;
		}


		/// <summary>
		/// Lists every operator in frmMain.MainForm.m_htOperators whose QueueIDs contains this
		/// queue's ID. Each row's Tag is set to the Operator, so the operator menu handlers work on
		/// these rows.
		/// </summary>
		public void SelectChangedHandler(System.Windows.Forms.TreeViewEventArgs args)
		{
			// Build list of operators
			frmMain.MainForm.InitLVCurrent(String.Format("Operators in {0} (QueueID = {1})", this.Name, this.ID));

			ListView lv = frmMain.MainForm.m_lvCurrent;
			lv.Columns.Add("Operator name", 160, HorizontalAlignment.Left);
			lv.Columns.Add("Account administrator", 160, HorizontalAlignment.Left);

			foreach(Operator op in frmMain.MainForm.m_htOperators.Values)
			{
				foreach(int nQueueID in op.QueueIDs)
				{
					if(nQueueID == this.ID)
					{
						string sAcctAdmin = op.AcctAdmin == true ? "Yes" : "No";
						// This operator belongs in this queue
						ListViewItem lvi = new ListViewItem(new String[2] { op.Name, sAcctAdmin});
						lvi.Tag = op;
						lv.Items.Add(lvi);
					}
				}
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Gets the site ID from a selected WebSite or from a selected Queue's Site, in either
		/// control. In the list view this reads the first selected item, so a selection must exist.
		/// </summary>
		internal static void AddQueueHandler(object sender, System.EventArgs args)
		{
			int nSiteID = 0;
			System.Windows.Forms.MenuItem mi = sender as System.Windows.Forms.MenuItem;
			object o = mi.GetContextMenu().SourceControl;
			System.Windows.Forms.ListView lv = o as System.Windows.Forms.ListView;
			if(lv != null)
			{
				object objectTag = lv.SelectedItems[0].Tag;
				WebSite ws = objectTag as WebSite;
				if (ws != null)
					nSiteID = ws.ID;
				else
					nSiteID = ((Queue)objectTag).Site.ID;
			}
			else
			{
				System.Windows.Forms.TreeView tv = (System.Windows.Forms.TreeView)o;
				object objectTag = tv.SelectedNode.Tag;
				WebSite ws = objectTag as WebSite;
				if (ws != null)
					nSiteID = ws.ID;
				else
					nSiteID = ((Queue)objectTag).Site.ID;
			}

			AddQueue tdlg = new AddQueue(nSiteID);
			// The same dialog is shown again after each failed save. The loop ends on the first
			// successful Modify or when the dialog returns anything other than OK. Passing 0 as
			// the queue ID, with delete false, asks ModifyQueue to add the queue.
			while(frmMain.Rslt.OK == tdlg.ShowDialog())
			{
				if(Queue.Modify(false, nSiteID, 0, tdlg.QueueName, tdlg.QueueEmailAddress, tdlg.ImageOnline, null, 
					tdlg.ImageAway, null, tdlg.ImageBackIn5, null, tdlg.ImageOutForLunch, null) == true)
				{
					frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
					break;
				}
			}
		}

		void RenameQueueHandler(object sender, System.EventArgs args)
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

		void EditQueueHandler(object sender, System.EventArgs args)
		{
			// If any one of the four cached images is missing, all four are fetched again. When
			// the fetch fails, GetQueueImages has already shown the error, so the edit is
			// abandoned.
			if(this._ImageOnline == null || this._ImageBackIn5 == null || this._ImageLunch == null || this._ImageAway == null)
				if(Queue.GetQueueImages(this.ID, out this._ImageOnline, out this._ImageBackIn5, out this._ImageLunch, out this._ImageAway) == false)
					return;

			// The images are passed in the order online, back-in-5, lunch, away, the same order
			// GetQueueImages returns them. Modify takes online, away, back-in-5, lunch, so each
			// argument is named at the call below.
			AddQueue tdlg = new AddQueue(this.Site.ID, this.Name, this.Email, this._ImageOnline, this._ImageBackIn5, this._ImageLunch, this._ImageAway, true);
			while(frmMain.Rslt.OK == tdlg.ShowDialog())
			{
				if(Queue.Modify(false, this.Site.ID, this.ID, tdlg.QueueName, tdlg.QueueEmailAddress, tdlg.ImageOnline, 
					null, tdlg.ImageAway, 
					null, tdlg.ImageBackIn5, 
					null, tdlg.ImageOutForLunch, null) == true)
				{
					frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
					break;
				}
			}
		}

		void DeleteQueueHandler(object sender, System.EventArgs args)
		{
			System.Windows.Forms.DialogResult dRslt = System.Windows.Forms.MessageBox.Show("Are you sure you want to permanently "+
				"delete the selected site(s)? All associated queues and chats will also be permanently deleted.?", "Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

			if(frmMain.Rslt.YES == dRslt)
			{
				Queue[] queues = null;
				System.Windows.Forms.MenuItem mi = sender as System.Windows.Forms.MenuItem;
				object o = mi.GetContextMenu().SourceControl;
				System.Windows.Forms.ListView lv = o as System.Windows.Forms.ListView;
				if(lv != null)
				{
					queues = new Queue[lv.SelectedItems.Count];
					int nIndex = 0;
					foreach(System.Windows.Forms.ListViewItem lvi in lv.SelectedItems)
					{
						queues[nIndex] = (Queue)lvi.Tag;
						nIndex++;
					}
				}
				else
				{
					System.Windows.Forms.TreeView tv = (System.Windows.Forms.TreeView)o;
					queues = new Queue[1];
					queues[0] = (Queue)tv.SelectedNode.Tag;
				}

				// Stops at the first failed delete, so later queues are kept. SyncData still runs
				// afterwards.
				foreach(Queue q in queues)
					if(!Modify(true, q.Site.ID, q.ID, null, null, null, null, null, null, null, null, null, null))
						break;

				frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
			}
		}

		/// <summary>
		/// Both tag handlers build a WebsiteTag from the site and queue names and IDs and differ
		/// only in which property they show.
		/// </summary>
		void GenerateMonitorTagHandler(object sender, System.EventArgs args)
		{
			WebsiteTag tag = new WebsiteTag(this.Site.Name, this.Name, this.Site.ID, this.ID);
			this.ShowTagForm(tag.MonitorTag);
		}

		void GenerateChatIconTagHandler(object sender, System.EventArgs args)
		{
			WebsiteTag tag = new WebsiteTag(this.Site.Name, this.Name, this.Site.ID, this.ID);
			this.ShowTagForm(tag.ChatTag);
		}

		void ManageSurveysHandler(object sender, System.EventArgs args)
		{
			ManageSurveys dlg = new ManageSurveys();
			dlg.ShowDialog();
		}

		/// <summary>
		/// Builds a modal form in code with a fill-docked, multi-line, non-wrapping text box in a
		/// fixed-width font. The generated tag keeps its line layout and can be copied from there.
		/// </summary>
		private void ShowTagForm(string tag)
		{
			System.Windows.Forms.Form dlg = new Form();
			dlg.Text = "Tag generation for site '" + this.Site.Name + "' and queue '" + this.Name + "'";
			dlg.Size = new System.Drawing.Size(400,300);
			System.Windows.Forms.TextBox textBox = new TextBox();
			textBox.Dock = DockStyle.Fill;
			textBox.Multiline = true;
			textBox.Text = tag;
			textBox.ScrollBars = ScrollBars.Both;
			textBox.Font = new Font("Courier", 10);
			textBox.WordWrap = false;
			dlg.Controls.Add(textBox);
			dlg.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

			dlg.ShowDialog();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Validates the name the same way Operator.ProcessEdit does, then renames through Modify,
		/// passing the current Email and null for all image arguments. Unlike the operator version,
		/// SyncData is posted only after a successful save. A false result makes the edit handlers
		/// cancel the label edit.
		/// </summary>
		bool ProcessEdit(string newName)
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

					MessageBox.Show(String.Format("Queue names can not contain {0}.", sReason), "Invalid name", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				else
				{
					if(Modify(false, this.Site.ID, this.ID, newName, this.Email, null, null, null, null, null, null, null, null))
					{
						bOK = true;
						frmMain.MainForm.BeginInvoke(new frmMain.SyncDataDelegate(frmMain.MainForm.SyncData));
					}
				}
			}

			return bOK;
		}

		#endregion
	
		/// <summary>
		/// Each image is passed as an object together with a string companion, and every caller in
		/// this class passes null for the strings. Only a null reply counts as success. A reply
		/// that contains "already exists" in any letter case is reworded with the new name before
		/// it is shown. Remoting and socket failures show a connection message, and other
		/// exceptions reach the caller.
		/// </summary>
		internal static bool Modify(bool delete, int siteID, int queueID, string newName, 
			string emailAddress, 
			object imageOnline, string sImageOnline,
			object imageAway, string sImageAway, 
			object imageBackIn5, string sImageBackIn5,
			object imageLunch, string sImageLunch)
		{
			bool bOK = false;

			try
			{
				WebSvcMgr svr = new WebSvcMgr();

				string sResult = svr.ModifyQueue(delete, siteID, queueID, newName, emailAddress,
					imageOnline, sImageOnline, imageAway, sImageAway,
					imageBackIn5, sImageBackIn5, imageLunch, sImageLunch);
				if(sResult == null)
					bOK = true;
				else
				{
					if((sResult.ToLower().IndexOf("already exists") != -1) && sResult != "")
						sResult = String.Format("Queue name ({0}) already exists", newName);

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

		internal static bool GetQueueImages(int queueID, out byte[] online, out byte[] backIn5, out byte[] outForLunch, out byte[] away)
		{
			// The out parameters are cleared first so that every path, including the catch blocks,
			// leaves them assigned.
			online = null;
			backIn5 = null;
			outForLunch = null;
			away = null;
			bool bOK = false;

			try
			{
				WebSvcMgr svr = new WebSvcMgr();

				svr.GetQueueImages(queueID, out online, out backIn5, out outForLunch, out away);
				// The call counts as successful only when all four images arrive; if even one is
				// null, the method shows an error and returns false.
				if(online == null || backIn5 == null || outForLunch == null || away == null)
				{
					MessageBox.Show("Queue images could not be successfully obtained from the server.", "Operation failed.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				else
					bOK = true;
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
