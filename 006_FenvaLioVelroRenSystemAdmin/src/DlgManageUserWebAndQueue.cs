/*
 * Holds one user's membership flags for a web site, together with membership flags for the queues
 * grouped with it. WebSiteAndQueuesContainer creates the site settings when it is constructed,
 * collects queue entries through AddQueue in call order, and returns them as a new array.
 * Membership and admin flags stay writable after construction, while IDs and queue names are
 * fixed.
 */
using System.Collections;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
    internal class WebSiteMembershipSettings
    {
        private int _SiteID;
        private bool _IsMember;
        private bool _IsAdmin;

        internal WebSiteMembershipSettings(int siteID, bool isMember, bool isAdmin)
        {
            _SiteID = siteID;
            _IsMember = isMember;
            _IsAdmin = isAdmin;
        }

        internal int SiteID { get { return _SiteID; } }
        internal bool IsMember { get { return _IsMember; } set { _IsMember = value; } }
        internal bool IsAdmin { get { return _IsAdmin; } set { _IsAdmin = value; } }

    }

    internal class QueueMemberShipSettings
    {
        private int _QueueID;
        private bool _IsMember;
        private string _Name;
				
        internal QueueMemberShipSettings(int queueID, bool isMember, string name)
        {
            _QueueID = queueID;
            _IsMember = isMember;
						_Name = name;
        }

        internal int QueueID { get { return _QueueID; } }
        internal bool IsMember { get { return _IsMember; } set { _IsMember = value; } }
				internal string Name { get { return _Name; } }
				
    }

    internal class WebSiteAndQueuesContainer
    {
        private WebSiteMembershipSettings _WebSite;
        /// <summary>
        /// Untyped list, but every element is a QueueMemberShipSettings because AddQueue is its
        /// only writer.
        /// </summary>
        private ArrayList _Queues;

        internal WebSiteAndQueuesContainer(int siteID, bool isMember, bool isAdmin)
        {
            _WebSite = new WebSiteMembershipSettings(siteID, isMember, isAdmin);
            _Queues = new ArrayList();
        }

        internal void AddQueue(int queueID, bool isMember, string name)
        {
            _Queues.Add(new QueueMemberShipSettings(queueID, isMember, name));
        }

        internal WebSiteMembershipSettings WebSite { get { return _WebSite; } }

        /// <summary>
        /// Builds a new array on each read, in insertion order, and returns a zero-length array
        /// when no queues were added. The elements are the stored objects, so setting IsMember
        /// through the array changes the container's entry.
        /// </summary>
        internal QueueMemberShipSettings[] Queues
        {
            get
            {
              QueueMemberShipSettings[] queues = new QueueMemberShipSettings[_Queues.Count];
              int i = 0;
              foreach (QueueMemberShipSettings queue in _Queues) 
              {
                queues[i] = queue;
                i++;
              }
              return queues;
            }
        }
    }

}
