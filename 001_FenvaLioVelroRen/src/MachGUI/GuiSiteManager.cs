/*
 * Keeps the GuiSiteSession objects of one Site in a Hashtable keyed by session Guid, with access
 * to the table locked on its SyncRoot and site reads locked on the Site object. Sessions are added
 * once, refreshed from data rows, and dropped once an update leaves them Killed.
 */
namespace FenvaLio.VelroRen.MachGUI
{
	using System;
	using System.Collections;
	using System.Data;

	public class GuiSiteManager
	{
		private Hashtable m_htSessions	= null;
		private Site m_Site				= null;
		// ctor
		public GuiSiteManager(Site site)
		{
			m_Site				= site;
			m_htSessions		= new Hashtable();
		}

		/// <summary>
		/// Hands out the live table, not a copy; the lock covers only reading the field, so
		/// enumeration by callers runs outside it.
		/// </summary>
		public Hashtable SiteSessions
		{
			get
			{
				Hashtable htRtn;
				lock(m_htSessions.SyncRoot)
				{
					htRtn = m_htSessions;
				}
				return htRtn;
			}
		}

		public int SiteSessionCount
		{
			get
			{
				int nSessionCount;
				lock(m_htSessions.SyncRoot)
				{
					nSessionCount = m_htSessions.Count;
				}
				return nSessionCount;
			}
		}

		public int SiteID
		{
			get
			{
				return m_Site.SiteID;
			}
		}

		public string SiteName
		{
			get
			{
				string sSiteName;
				lock(m_Site)
				{
					sSiteName = m_Site.SiteName;
				}
				return sSiteName;
			}
		}

		public ArrayList Queues
		{
			get
			{
				ArrayList arList = new ArrayList();
				lock(m_Site)
				{
					arList = m_Site.ChatQueues;
				}
				return arList;
			}
		}
		
		public string GetQueueName(int nQueueID)
		{
			string sQueueName = null;
			lock(m_Site)
			{
				sQueueName = m_Site.GetQueueName(nQueueID);
			}
			return sQueueName;
		}

		public void AddQueue(ChatQueue q)
		{
			lock(m_Site)
			{
				m_Site.AddChatQueue(q);
			}
		}

		public Site GetSite()
		{
			Site stRtn;
			lock(m_Site)
			{
				stRtn = m_Site;
			}
			return stRtn;
		}

		/// <summary>
		/// sess is null and the result false when the Guid is unknown.
		/// </summary>
		public bool GetSiteSession(Guid guidSession, out GuiSiteSession sess)
		{
			bool bRtn = false;
			lock (m_htSessions.SyncRoot)
			{
				sess = (GuiSiteSession)m_htSessions[guidSession];
				if (sess != null)
					bRtn = true;
			}
			return bRtn;
		}

		public bool SiteSessionExists(Guid guidSession)
		{
			bool bRtn = false;
			lock (m_htSessions.SyncRoot)
			{
				bRtn = m_htSessions.ContainsKey(guidSession);
			}
			return bRtn;
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException if a session with the same Guid is already
		/// present.
		/// </summary>
		public void AddNewSiteSession(GuiSiteSession session)
		{
			lock (m_htSessions.SyncRoot)
			{
				m_htSessions.Add(session.SessionGuid, session);
			}
		}
		
		/// <summary>
		/// Applies the row and then removes the session if the row left it Killed, both under one
		/// lock; an unknown Guid throws.
		/// </summary>
		public void UpdateSiteSession(Guid guidSession, DataRow row)
		{
			lock (m_htSessions.SyncRoot)
			{
				GuiSiteSession sess = m_htSessions[guidSession] as GuiSiteSession;
				if (sess != null)
				{
					sess.GuiUpdateSession(row);
					if (SessionStateType.Killed == sess.SessionState)
						m_htSessions.Remove(sess.SessionGuid);
				}
				else
					throw new Exception("Update failed. Session not found");
			}
		}
	}
}
