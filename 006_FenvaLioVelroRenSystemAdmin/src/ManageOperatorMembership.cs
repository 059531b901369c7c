// Dialog that sets which sites (and whether as site administrator) and which queues of its account
// an operator belongs to; Operator.ManageMembershipHandler sends the differences to the service.
using System;
using System.Collections;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	/// <summary>
	/// One checked tree node per site of the operator's account. Under it, the first node is the
	/// site administrator flag and the others are the site's queues.
	/// </summary>
	public class ManageOperatorMembership : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelMembership;
		private System.Windows.Forms.TreeView treeViewMembership;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private ArrayList _siteContainers = new ArrayList();

		public ManageOperatorMembership(Operator op)
		{
			InitializeComponent();

			Text = string.Format("Memberships of {0}", op.Name);

			foreach(WebSite site in frmMain.MainForm.m_htSites.Values)
			{
				if(site.Acct.ID != op.Acct.ID)
					continue;

				bool isMember = false;
				bool isAdmin = false;
				foreach(DictionaryEntry de in op.WebSites)
				{
					if(((WebSite)de.Key).ID == site.ID)
					{
						isMember = true;
						isAdmin = (bool)de.Value;
					}
				}

				WebSiteAndQueuesContainer container = new WebSiteAndQueuesContainer(site.ID, isMember, isAdmin);
				TreeNode siteNode = new TreeNode(site.Name);
				siteNode.Tag = container.WebSite;
				siteNode.Checked = isMember;
				TreeNode adminNode = new TreeNode("Site administrator");
				adminNode.Checked = isAdmin;
				siteNode.Nodes.Add(adminNode);

				foreach(Queue queue in frmMain.MainForm.m_htQueues.Values)
				{
					if(queue.Site.ID != site.ID)
						continue;
					container.AddQueue(queue.ID, op.QueueIDs.Contains(queue.ID), queue.Name);
				}
				foreach(QueueMemberShipSettings qms in container.Queues)
				{
					TreeNode queueNode = new TreeNode(qms.Name);
					queueNode.Tag = qms;
					queueNode.Checked = qms.IsMember;
					siteNode.Nodes.Add(queueNode);
				}

				_siteContainers.Add(container);
				treeViewMembership.Nodes.Add(siteNode);
			}
			treeViewMembership.ExpandAll();
		}

		/// <summary>
		/// The WebSiteAndQueuesContainer of every site of the account, holding the wanted state
		/// once the dialog closed with OK.
		/// </summary>
		internal ArrayList SiteContainers
		{
			get { return _siteContainers; }
		}

		private void InitializeComponent()
		{
			this.labelMembership = new System.Windows.Forms.Label();
			this.treeViewMembership = new System.Windows.Forms.TreeView();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelMembership
			// 
			this.labelMembership.Location = new System.Drawing.Point(8, 8);
			this.labelMembership.Name = "labelMembership";
			this.labelMembership.Size = new System.Drawing.Size(320, 23);
			this.labelMembership.TabIndex = 0;
			this.labelMembership.Text = "Check the sites and queues the operator belongs to:";
			// 
			// treeViewMembership
			// 
			this.treeViewMembership.CheckBoxes = true;
			this.treeViewMembership.Location = new System.Drawing.Point(8, 32);
			this.treeViewMembership.Name = "treeViewMembership";
			this.treeViewMembership.Size = new System.Drawing.Size(320, 256);
			this.treeViewMembership.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(168, 296);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "&OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(252, 296);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "&Cancel";
			// 
			// ManageOperatorMembership
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(336, 328);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.treeViewMembership);
			this.Controls.Add(this.labelMembership);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManageOperatorMembership";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Runs before the dialog closes with OK: copies the check marks into the containers.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			foreach(TreeNode siteNode in treeViewMembership.Nodes)
			{
				WebSiteMembershipSettings site = (WebSiteMembershipSettings)siteNode.Tag;
				site.IsMember = siteNode.Checked;
				site.IsAdmin = siteNode.Nodes[0].Checked;
				for(int i = 1; i < siteNode.Nodes.Count; i++)
					((QueueMemberShipSettings)siteNode.Nodes[i].Tag).IsMember = siteNode.Nodes[i].Checked;
			}
		}
	}
}
