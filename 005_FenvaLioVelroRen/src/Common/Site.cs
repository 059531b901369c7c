// A web site of an account and its chat queues. Queue ID 0 stands for the site's default queue
// (the first queue added). Callers lock the Site object around its use.
using System;
using System.Collections;

namespace FenvaLio.VelroRen
{
	public class Site
	{
		private int			m_nSiteID;
		private string		m_sSiteName;
		private int			m_nAccountID;
		private string		m_sAccountName;
		private bool		m_bValidated;
		private ArrayList	m_arChatQueues = new ArrayList();	// ChatQueue, in the order added

		public Site(int nSiteID, string sSiteName, int nAccountID, string sAccountName, bool bValidated)
		{
			m_nSiteID = nSiteID;
			m_sSiteName = sSiteName;
			m_nAccountID = nAccountID;
			m_sAccountName = sAccountName;
			m_bValidated = bValidated;
		}

		#region Properties
		public int SiteID
		{
			get { return m_nSiteID; }
		}

		public string SiteName
		{
			get { return m_sSiteName; }
		}

		public int AccountID
		{
			get { return m_nAccountID; }
		}

		/// <summary>
		/// false when the site is beyond the licence's site limit
		/// </summary>
		public bool Validated
		{
			get { return m_bValidated; }
			set { m_bValidated = value; }
		}

		/// <summary>
		/// The site's queues (ChatQueue), in the order they were added. This is the site's own list.
		/// </summary>
		public ArrayList ChatQueues
		{
			get { return m_arChatQueues; }
		}

		/// <summary>
		/// The IDs of the site's queues (a new list).
		/// </summary>
		public ArrayList ChatQueueIDs
		{
			get
			{
				ArrayList arIDs = new ArrayList();
				foreach (ChatQueue q in m_arChatQueues)
					arIDs.Add(q.QueueID);
				return arIDs;
			}
		}
		#endregion

		#region Queues
		/// <summary>
		/// Adds a queue; a queue whose ID the site already has is ignored.
		/// </summary>
		public void AddChatQueue(ChatQueue q)
		{
			if (null == q)
				throw new ArgumentNullException("q");
			if (null == FindQueue(q.QueueID))
				m_arChatQueues.Add(q);
		}

		/// <summary>
		/// The queue with the given ID; 0 gives the site's default (first) queue. null if unknown.
		/// </summary>
		public ChatQueue GetChatQueue(int nQueueID)
		{
			ChatQueue q = FindQueue(nQueueID);
			if (null == q && 0 == nQueueID && m_arChatQueues.Count > 0)
				q = (ChatQueue) m_arChatQueues[0];
			return q;
		}

		private ChatQueue FindQueue(int nQueueID)
		{
			foreach (ChatQueue q in m_arChatQueues)
			{
				if (q.QueueID == nQueueID)
					return q;
			}
			return null;
		}

		public string GetQueueName(int nQueueID)
		{
			ChatQueue q = GetChatQueue(nQueueID);
			return (null == q) ? null : q.QueueName;
		}

		public string GetChatStyle(int nQueueID)
		{
			ChatQueue q = GetChatQueue(nQueueID);
			return (null == q) ? null : q.ChatStyle;
		}

		/// <summary>
		/// A copy of the queue's survey of the given type (see ChatQueue.GetSurveyForm); null for an
		/// unknown queue.
		/// </summary>
		public SurveyForm GetQueueSurveyForm(int nQueueID, ChatSurveyType type)
		{
			ChatQueue q = GetChatQueue(nQueueID);
			return (null == q) ? null : q.GetSurveyForm(type);
		}
		#endregion

		#region Operators in queues
		/// <summary>
		/// Records that the operator serves the queue (it replaces an earlier login of the same
		/// operator). Returns the queue, or null if the site has no such queue.
		/// </summary>
		public ChatQueue AddOperatorToQueue(int nQueueID, Operator op)
		{
			ChatQueue q = GetChatQueue(nQueueID);
			if (null != q)
				q.AddOperator(op);
			return q;
		}

		public void RemoveOperatorFromQueue(int nQueueID, Operator op)
		{
			ChatQueue q = GetChatQueue(nQueueID);
			if (null != q)
				q.RemoveOperator(op);
		}

		/// <summary>
		/// How many of the queue's operators are online and signed into the queue; 0 means a
		/// visitor gets the offline survey.
		/// </summary>
		public int NumOperatorsOnlineInQueue(int nQueueID)
		{
			ChatQueue q = GetChatQueue(nQueueID);
			return (null == q) ? 0 : q.NumOperatorsOnline;
		}

		/// <summary>
		/// The queue's status image for the current state of its operators (see
		/// ChatQueue.CurrentStatusImage); null for an unknown queue.
		/// </summary>
		public byte[] GetChatQueueImage(int nQueueID)
		{
			ChatQueue q = GetChatQueue(nQueueID);
			return (null == q) ? null : q.CurrentStatusImage;
		}
		#endregion
	}
}
