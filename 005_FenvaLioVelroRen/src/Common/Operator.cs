// A logged-in (server) or known (operator client) operator: identity, availability and the
// per-site / per-queue security contexts; plus SiteSecurityContext and OperatorQueueInfo.
using System;
using System.Collections;
using System.Data;

namespace FenvaLio.VelroRen
{
	public class Operator
	{
		#region Delegates and event arguments
		public delegate void NewChatSegmentEventHandler(object sender, NewChatSegmentsEventArgs args);
		public delegate void NotifyClientGuiOfOperatorStatusChangeEventHandler(object sender, NotifyClientGuiOfOperatorStatusChangeEventArgs args);
		public delegate void OperatorAvailabilityChangedEventHandler(object sender, EventArgs args);

		public class NewChatSegmentsEventArgs : EventArgs
		{
			private ArrayList	m_arSegments;
			private DataTable	m_dtSurveys;

			public NewChatSegmentsEventArgs(ArrayList arSegments, DataTable dtSurveys)
			{
				m_arSegments = arSegments;
				m_dtSurveys = dtSurveys;
			}

			public ArrayList Segments
			{
				get { return m_arSegments; }
			}

			public DataTable Surveys
			{
				get { return m_dtSurveys; }
			}
		}

		public class NotifyClientGuiOfOperatorStatusChangeEventArgs : EventArgs
		{
			private DataTable	m_dtOperatorStatus;

			public NotifyClientGuiOfOperatorStatusChangeEventArgs(DataTable dtOperatorStatus)
			{
				m_dtOperatorStatus = dtOperatorStatus;
			}

			public DataTable OperatorStatusTable
			{
				get { return m_dtOperatorStatus; }
			}
		}
		#endregion

		public event NewChatSegmentEventHandler NewChatSegments;
		public event NotifyClientGuiOfOperatorStatusChangeEventHandler NotifyClientGuiOfOperatorStatusChange;
		public event OperatorAvailabilityChangedEventHandler OperatorAvailabilityChanged;

		// Guards the fields below. Events are raised outside it, because handlers take other
		// locks (the operator manager, the client GUI).
		private readonly object		m_sync = new object();

		private int					m_nOperatorID;
		private int					m_nAccountID;
		private string				m_sAccountName;
		private string				m_sOperatorLogin;
		private bool				m_bIsAccountAdmin;
		private bool				m_bIMAvail;
		private OperatorAvailability	m_Availability;
		private OperatorAvailability	m_PrevAvailability;
		private Guid				m_guidClientGui = Guid.Empty;
		private DateTime			m_dtTimestamp;
		private ArrayList			m_arSiteSCs = new ArrayList();		// SiteSecurityContext, in the order added
		private Hashtable			m_htOriginalActiveQueueSiteIDs = new Hashtable();

		/// <summary>
		/// Server side: an operator who has just authenticated. Until the GUI connects the
		/// availability is SignedOff (not online), so a logout before that is still a change
		/// that removes the operator from its manager.
		/// </summary>
		public Operator(int nOperatorID, bool bIMAvail, int nAccountID, string sAccountName, bool bIsAccountAdmin, string sOperatorLogin)
			: this(nOperatorID, OperatorAvailability.SignedOff, OperatorAvailability.Offline, bIMAvail, nAccountID, sAccountName, bIsAccountAdmin, sOperatorLogin)
		{
		}

		/// <summary>
		/// Operator client: an operator as reported by the server, with its current and previous
		/// availability.
		/// </summary>
		public Operator(int nOperatorID, OperatorAvailability eAvailability, OperatorAvailability ePrevAvailability, bool bIMAvail, int nAccountID, string sAccountName, bool bIsAccountAdmin, string sOperatorLogin)
		{
			m_nOperatorID = nOperatorID;
			m_Availability = eAvailability;
			m_PrevAvailability = ePrevAvailability;
			m_bIMAvail = bIMAvail;
			m_nAccountID = nAccountID;
			m_sAccountName = sAccountName;
			m_bIsAccountAdmin = bIsAccountAdmin;
			m_sOperatorLogin = sOperatorLogin;
			m_dtTimestamp = DateTime.UtcNow;
		}

		#region Notifications
		public void NotifyNewChatSegments(ArrayList arSegments, DataTable dtSurveys)
		{
			NewChatSegmentEventHandler handler = NewChatSegments;
			if (handler != null)
				handler(this, new NewChatSegmentsEventArgs(arSegments, dtSurveys));
		}

		public void NotifyOperatorStatusChange(DataTable dtOperatorStatus)
		{
			NotifyClientGuiOfOperatorStatusChangeEventHandler handler = NotifyClientGuiOfOperatorStatusChange;
			if (handler != null)
				handler(this, new NotifyClientGuiOfOperatorStatusChangeEventArgs(dtOperatorStatus));
		}

		/// <summary>
		/// The operator was deleted by an administrator: it goes offline with the "offline, given
		/// password" state (the same state a deleted operator who is not logged in is reported with).
		/// It stays in its manager until its GUI logs out.
		/// </summary>
		public void Deleted()
		{
			Availability = OperatorAvailability.OfflineGivenPW;
		}
		#endregion

		#region Security contexts
		/// <summary>
		/// Grants the operator a site; an existing grant is returned with its admin flag updated.
		/// </summary>
		public SiteSecurityContext AddSiteSC(int nSiteID, bool bIsSiteAdmin)
		{
			lock (m_sync)
			{
				SiteSecurityContext ssc = FindSiteSC(nSiteID);
				if (ssc == null)
				{
					ssc = new SiteSecurityContext(m_sync, nSiteID, bIsSiteAdmin);
					m_arSiteSCs.Add(ssc);
				}
				else
					ssc.IsSiteAdmin = bIsSiteAdmin;
				return ssc;
			}
		}

		/// <summary>
		/// Grants the operator a queue of a site (and the site, if needed).
		/// </summary>
		public void AddQueueSC(int nSiteID, int nQueueID, bool bIsSiteAdmin, bool bActive)
		{
			lock (m_sync)
			{
				AddSiteSC(nSiteID, bIsSiteAdmin).AddQueueSC(m_nOperatorID, nQueueID, bActive);
			}
		}

		/// <summary>
		/// Signs the operator into (or out of) a queue it is granted.
		/// </summary>
		/// <returns>true if the state changed; false if it was already so or the queue is not granted</returns>
		public bool UpdateOperatorActiveQueueSCStatus(int nSiteID, int nQueueID, bool bActive)
		{
			lock (m_sync)
			{
				OperatorQueueInfo oqi = FindQueue(nSiteID, nQueueID);
				if (oqi == null || oqi.ActiveInQueue == bActive)
					return false;
				oqi.ActiveInQueue = bActive;
				return true;
			}
		}

		public bool HasQueueSCPermissions(int nQueueID)
		{
			lock (m_sync)
			{
				foreach (SiteSecurityContext ssc in m_arSiteSCs)
				{
					if (ssc.FindQueue(nQueueID) != null)
						return true;
				}
				return false;
			}
		}

		public bool HasQueueSCPermissions(int nSiteID, int nQueueID)
		{
			lock (m_sync)
			{
				return FindQueue(nSiteID, nQueueID) != null;
			}
		}

		/// <summary>
		/// true if the operator is granted at least one of the given sites
		/// </summary>
		public bool HasSitePermissions(ArrayList arSiteIDs)
		{
			lock (m_sync)
			{
				foreach (int nSiteID in arSiteIDs)
				{
					if (FindSiteSC(nSiteID) != null)
						return true;
				}
				return false;
			}
		}

		public bool IsSiteAdmin(int nSiteID)
		{
			lock (m_sync)
			{
				SiteSecurityContext ssc = FindSiteSC(nSiteID);
				return ssc != null && ssc.IsSiteAdmin;
			}
		}

		public bool IsActiveInQueue(int nSiteID, int nQueueID)
		{
			lock (m_sync)
			{
				OperatorQueueInfo oqi = FindQueue(nSiteID, nQueueID);
				return oqi != null && oqi.ActiveInQueue;
			}
		}

		/// <summary>
		/// The IDs of the queues of a site the operator is granted (empty for an unknown site).
		/// </summary>
		public ArrayList GetQueueIDs(int nSiteID)
		{
			ArrayList arQueueIDs = new ArrayList();
			lock (m_sync)
			{
				SiteSecurityContext ssc = FindSiteSC(nSiteID);
				if (ssc != null)
				{
					foreach (OperatorQueueInfo oqi in ssc.Queues)
						arQueueIDs.Add(oqi.QueueID);
				}
			}
			return arQueueIDs;
		}

		private SiteSecurityContext FindSiteSC(int nSiteID)
		{
			foreach (SiteSecurityContext ssc in m_arSiteSCs)
			{
				if (ssc.SiteID == nSiteID)
					return ssc;
			}
			return null;
		}

		private OperatorQueueInfo FindQueue(int nSiteID, int nQueueID)
		{
			SiteSecurityContext ssc = FindSiteSC(nSiteID);
			return ssc == null ? null : ssc.FindQueue(nQueueID);
		}
		#endregion

		#region Properties
		public int OperatorID
		{
			get { return m_nOperatorID; }
		}

		public int AccountID
		{
			get { return m_nAccountID; }
		}

		public string AccountName
		{
			get { return m_sAccountName; }
		}

		public string OperatorLogin
		{
			get { lock (m_sync) return m_sOperatorLogin; }
			set { lock (m_sync) m_sOperatorLogin = value; }
		}

		/// <summary>The login, as the client's notices name an operator.</summary>
		public override string ToString()
		{
			return OperatorLogin;
		}

		public bool IsAccountAdmin
		{
			get { lock (m_sync) return m_bIsAccountAdmin; }
			set { lock (m_sync) m_bIsAccountAdmin = value; }
		}

		public bool IMAvail
		{
			get { lock (m_sync) return m_bIMAvail; }
			set { lock (m_sync) m_bIMAvail = value; }
		}

		/// <summary>
		/// Setting a different value keeps the old one as PrevAvailability and raises
		/// OperatorAvailabilityChanged; setting the current value does nothing.
		/// </summary>
		public OperatorAvailability Availability
		{
			get { lock (m_sync) return m_Availability; }
			set
			{
				lock (m_sync)
				{
					if (m_Availability == value)
						return;
					// SignedOff (authenticated, GUI not connected yet) goes into the history as
					// Offline, so the first change at login reads Offline -> Online.
					m_PrevAvailability = (OperatorAvailability.SignedOff == m_Availability) ? OperatorAvailability.Offline : m_Availability;
					m_Availability = value;
				}
				OperatorAvailabilityChangedEventHandler handler = OperatorAvailabilityChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		public OperatorAvailability PrevAvailability
		{
			get { lock (m_sync) return m_PrevAvailability; }
		}

		/// <summary>
		/// Online unless offline, signed off (not logged in / GUI not yet connected) or deleted
		/// (offline, given password). Away, back in 5 and out to lunch count as online.
		/// </summary>
		public bool Online
		{
			get { return Availability > OperatorAvailability.OfflineGivenPW; }
		}

		/// <summary>
		/// The login, followed by the availability when the operator is not simply online.
		/// </summary>
		public string NameAndAvailability
		{
			get
			{
				string sLogin = OperatorLogin;
				switch (Availability)
				{
					case OperatorAvailability.Online:		return sLogin;
					case OperatorAvailability.Away:			return sLogin + " (Away)";
					case OperatorAvailability.BackIn5:		return sLogin + " (Back in Five)";
					case OperatorAvailability.OutToLunch:	return sLogin + " (Out to Lunch)";
					case OperatorAvailability.Unavailable:
					case OperatorAvailability.SelectQueue:	return sLogin + " (Unavailable)";
					default:								return sLogin + " (Offline)";
				}
			}
		}

		public Guid ClientGuiGuid
		{
			get { lock (m_sync) return m_guidClientGui; }
			set { lock (m_sync) m_guidClientGui = value; }
		}

		/// <summary>
		/// When this operator object was created (the login time on the server), UTC.
		/// </summary>
		public DateTime Timestamp
		{
			get { return m_dtTimestamp; }
		}

		/// <summary>
		/// IDs of the granted sites (a new list).
		/// </summary>
		public ArrayList AuthorizedSiteIDs
		{
			get
			{
				ArrayList arSiteIDs = new ArrayList();
				lock (m_sync)
				{
					foreach (SiteSecurityContext ssc in m_arSiteSCs)
						arSiteIDs.Add(ssc.SiteID);
				}
				return arSiteIDs;
			}
		}

		/// <summary>
		/// IDs of the granted queues of all sites (a new list).
		/// </summary>
		public ArrayList AuthorizedQueueIDs
		{
			get
			{
				ArrayList arQueueIDs = new ArrayList();
				lock (m_sync)
				{
					foreach (SiteSecurityContext ssc in m_arSiteSCs)
						foreach (OperatorQueueInfo oqi in ssc.Queues)
							arQueueIDs.Add(oqi.QueueID);
				}
				return arQueueIDs;
			}
		}

		/// <summary>
		/// Site, queue and signed-in state of every granted queue (copies).
		/// </summary>
		public ArrayList AuthorizedQueuesInfo
		{
			get
			{
				ArrayList arInfo = new ArrayList();
				lock (m_sync)
				{
					foreach (SiteSecurityContext ssc in m_arSiteSCs)
						foreach (OperatorQueueInfo oqi in ssc.Queues)
							arInfo.Add(new OperatorQueueInfo(oqi.SiteID, oqi.QueueID, oqi.ActiveInQueue));
				}
				return arInfo;
			}
		}

		/// <summary>
		/// IDs of the queues the operator is signed into (a new list).
		/// </summary>
		public ArrayList ActiveQueueIDs
		{
			get
			{
				ArrayList arQueueIDs = new ArrayList();
				lock (m_sync)
				{
					foreach (SiteSecurityContext ssc in m_arSiteSCs)
						foreach (OperatorQueueInfo oqi in ssc.Queues)
							if (oqi.ActiveInQueue)
								arQueueIDs.Add(oqi.QueueID);
				}
				return arQueueIDs;
			}
		}

		/// <summary>
		/// QueueID -> SiteID of the queues the operator is signed into now; a new table on every
		/// call (the caller may change it).
		/// </summary>
		public Hashtable ActiveQueueSiteIDs
		{
			get
			{
				Hashtable ht = new Hashtable();
				lock (m_sync)
				{
					foreach (SiteSecurityContext ssc in m_arSiteSCs)
						foreach (OperatorQueueInfo oqi in ssc.Queues)
							if (oqi.ActiveInQueue)
								ht[oqi.QueueID] = oqi.SiteID;
				}
				return ht;
			}
		}

		/// <summary>
		/// QueueID -> SiteID of the queues the operator was signed into at login (as stored in
		/// the database). The getter returns a copy.
		/// </summary>
		public Hashtable OriginalActiveQueueSiteIDs
		{
			get { lock (m_sync) return (Hashtable) m_htOriginalActiveQueueSiteIDs.Clone(); }
			set { lock (m_sync) m_htOriginalActiveQueueSiteIDs = (value == null) ? new Hashtable() : value; }
		}
		#endregion
	}

	/// <summary>
	/// An operator's grant on one site and the queues of that site it is granted.
	/// </summary>
	public class SiteSecurityContext
	{
		private object		m_sync;				// the owning operator's lock
		private int			m_nSiteID;
		private bool		m_bIsSiteAdmin;
		private ArrayList	m_arQueues = new ArrayList();	// OperatorQueueInfo

		internal SiteSecurityContext(object sync, int nSiteID, bool bIsSiteAdmin)
		{
			m_sync = sync;
			m_nSiteID = nSiteID;
			m_bIsSiteAdmin = bIsSiteAdmin;
		}

		/// <summary>
		/// Grants a queue of this site; for a queue already granted only the signed-in state is set.
		/// </summary>
		public void AddQueueSC(int nOperatorID, int nQueueID, bool bActive)
		{
			lock (m_sync)
			{
				OperatorQueueInfo oqi = FindQueue(nQueueID);
				if (oqi == null)
					m_arQueues.Add(new OperatorQueueInfo(m_nSiteID, nQueueID, bActive));
				else
					oqi.ActiveInQueue = bActive;
			}
		}

		internal int SiteID
		{
			get { return m_nSiteID; }
		}

		internal bool IsSiteAdmin
		{
			get { return m_bIsSiteAdmin; }
			set { m_bIsSiteAdmin = value; }
		}

		internal ArrayList Queues
		{
			get { return m_arQueues; }
		}

		internal OperatorQueueInfo FindQueue(int nQueueID)
		{
			foreach (OperatorQueueInfo oqi in m_arQueues)
			{
				if (oqi.QueueID == nQueueID)
					return oqi;
			}
			return null;
		}
	}

	/// <summary>
	/// One queue an operator is granted, and whether the operator is signed into it.
	/// </summary>
	public class OperatorQueueInfo
	{
		private int		m_nSiteID;
		private int		m_nQueueID;
		private bool	m_bActiveInQueue;

		internal OperatorQueueInfo(int nSiteID, int nQueueID, bool bActiveInQueue)
		{
			m_nSiteID = nSiteID;
			m_nQueueID = nQueueID;
			m_bActiveInQueue = bActiveInQueue;
		}

		public int SiteID
		{
			get { return m_nSiteID; }
		}

		public int QueueID
		{
			get { return m_nQueueID; }
		}

		public bool ActiveInQueue
		{
			get { return m_bActiveInQueue; }
			internal set { m_bActiveInQueue = value; }
		}
	}
}
