/*
 * Models visitor and operator data for a Windows Forms client. GuiSiteSession is built from a
 * DataRow whose time columns hold elapsed ticks, and it converts them into UTC timestamps.
 * GuiUpdateSession refreshes it from later rows, GuiAddPage appends one GuiSiteSessionPage per
 * row, and the Current* properties read the last page added. IsSessionTimedOut moves a session
 * between Connected, Disconnected and Killed by idle time. GuiOperator adds tree-view flags and an
 * ordering used to rank operators.
 */
namespace FenvaLio.VelroRen
{
	using System;
	using System.Data;
	using System.Collections;
	using System.Net.Sockets;
	using System.Diagnostics;
	using System.Windows.Forms;

	/// <summary>
	/// Extends Operator with a Private flag and two flags recording whether the operator is shown
	/// in the operator tree view and the chat tree view.
	/// </summary>
	public class GuiOperator: Operator
	{
		private bool m_bOpInOpTV	= false;
		private bool m_bOpInChatTV	= false;
		public  bool	Private		= false;

		public GuiOperator(int nOperatorID, OperatorAvailability eAvailability, OperatorAvailability ePrevAvailability, bool bIMAvail, int nAccountID, string sAccountName, bool bIsAccountAdmin, string sOperatorLogin)
			: base(nOperatorID, eAvailability, ePrevAvailability, bIMAvail, nAccountID, sAccountName, bIsAccountAdmin, sOperatorLogin)
		{}
		/// <summary>
		/// Same ordering without the site-admin step; see the four-argument overload.
		/// </summary>
		public int Compare(GuiOperator a, GuiOperator b)
		{
			return Compare(a, b, false, -1);
		}
		/// <summary>
		/// Orders by Availability, then account admin above non-admin, then (when bUseSiteID is
		/// set) site admin for nSiteID above non-admin, then login ignoring case. A null sorts
		/// below any operator, and two nulls are equal. The instance it is called on plays no part.
		/// </summary>
		public int Compare(GuiOperator a, GuiOperator b, bool bUseSiteID, int nSiteID)
		{
			// -2 means no decision yet; every earlier branch replaces it, and the login compare
			// runs only if it survives the site-admin step.
			int nRtn = -2;
			if (a == null && b == null)
				nRtn = 0;
			else if (a != null && b == null)
				nRtn = 1;
			else if (a == null && b != null)
				nRtn = -1;
			else if (a.Availability > b.Availability)
				nRtn = 1;
			else if (a.Availability < b.Availability)
				nRtn = -1;
			else if (a.IsAccountAdmin == true && b.IsAccountAdmin == false)
				nRtn = 1;
			else if (a.IsAccountAdmin == false && b.IsAccountAdmin == true)
				nRtn = -1;
			else
			{
				// fall-through
				if (bUseSiteID)		// check for site admin
				{
					bool bIsSiteAdminA = a.IsSiteAdmin(nSiteID);
					bool bIsSiteAdminB = b.IsSiteAdmin(nSiteID);
					// When both or neither are site admins nRtn stays -2, so the login decides.
					if (bIsSiteAdminA && bIsSiteAdminB == false)
						nRtn = 1;
					else if (bIsSiteAdminA == false)
					{
						if (bIsSiteAdminB)
							nRtn = -1;
					}
				}
				if (-2 == nRtn)
					nRtn = new CaseInsensitiveComparer().Compare(a.OperatorLogin, b.OperatorLogin);
			}

			return nRtn;
		}

		public bool InOperatorTV
		{
			set { m_bOpInOpTV = value; }
			get { return m_bOpInOpTV; }
		}
		public bool InChatTV
		{
			set { m_bOpInChatTV = value; }
			get { return m_bOpInChatTV; }
		}
	}

	public sealed class GuiSiteSession
	{
		private DateTime		m_dtStartTime;
		private DateTime		m_dtLastActivity;
		private ArrayList		m_arPages		= null;
		private ArrayList		m_arHistoricalChatIDs	= null;
		private string			m_sChatHistory = null;
		private bool			m_bInvitedChat	= false;

		private int				m_nSiteID;
		private Guid			m_guidSession;
		private Guid			m_guidBrowser;
		private string			m_sClientIP;
		private string			m_sUserAgent;
		private string			m_sClientHostName;
		private string			m_sScreenRes;
		private SessionStateType m_SessionState;
		/// <summary>
		/// Idle time after which a Connected session becomes Disconnected.
		/// </summary>
		private TimeSpan		m_tsTillDisconnected = TimeSpan.FromMinutes(2);
		/// <summary>
		/// Extra idle time beyond m_tsTillDisconnected, so a session is Killed after 2.5 minutes
		/// idle in total.
		/// </summary>
		private TimeSpan		m_tsTillKilled = TimeSpan.FromSeconds(30);
		private ArrayList		m_arSegmentsPending	= null;
		private	ArrayList		m_arChats			= null;

		/// <summary>
		/// sessionStartTime and lastUserActivity hold elapsed ticks since the event, not
		/// timestamps, so they are subtracted from the current UTC time. Columns read with 'as
		/// string' become null when DBNull, while the Guid and long casts throw on DBNull. A new
		/// session starts Connected with empty lists.
		/// </summary>
		public GuiSiteSession(int siteID, DataRow row, bool bFirstSync)
		{
			try
			{
				m_arPages		= new ArrayList();
				m_arHistoricalChatIDs	= new ArrayList();

				string clientIP = row["clientIP"] as string;
				string clientHost = row["hostName"] as string;
				string userAgent = row["userAgent"] as string;
				Guid browserGuid = (Guid)row["browserGuid"];
				Guid sessionGuid = (Guid)row["sessionGuid"];
				TimeSpan startTimeSinceStart = TimeSpan.FromTicks((long)row["sessionStartTime"]);
				
				TimeSpan lastActivityAgo = TimeSpan.FromTicks((long)row["lastUserActivity"]);
				
				DateTime now = DateTime.UtcNow;

				m_dtStartTime = now - startTimeSinceStart;

				m_dtLastActivity = now - lastActivityAgo;
				
				// A negative tick count would put a time in the future; clamping keeps both times
				// at or before now.
				if ( m_dtStartTime > now )
					m_dtStartTime = now;
				
				if ( m_dtLastActivity > now )
					m_dtLastActivity = now;

				m_nSiteID = siteID;
				m_sClientIP = clientIP;
				m_sClientHostName = clientHost;
				m_sUserAgent = userAgent;
				m_guidBrowser = browserGuid;
				m_guidSession = sessionGuid;
				m_sScreenRes = row["monitorScreenRes"] as string;
				m_SessionState = SessionStateType.Connected;
				m_arSegmentsPending	= new ArrayList();
				m_arChats = new ArrayList();
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Advances the state by idle time measured at the given time and returns it; Killed and
		/// other states come back unchanged. Example, Disconnected: idle 100 s returns to
		/// Connected, 150 s stays Disconnected (the boundary does not trigger), 151 s becomes
		/// Killed. A Connected session idle 3 minutes only reaches Disconnected on this call and
		/// needs a later call to be Killed.
		/// </summary>
		public SessionStateType IsSessionTimedOut(DateTime time)
		{
			switch (m_SessionState)
			{
				case SessionStateType.Connected:
				{
					if (m_tsTillDisconnected < time - m_dtLastActivity)
					{
						Trace.WriteLine(String.Format("IsSessionTimedOut - Session:{0} is being set to disconnected\r\n\tIP:{1}", SessionGuid, ClientIP));
						m_SessionState = SessionStateType.Disconnected;
					}
				}
					break;
				case SessionStateType.Disconnected:
				{
					if (m_tsTillDisconnected > time - m_dtLastActivity)
					{
						Trace.WriteLine(String.Format("IsSessionTimedOut - Session:{0} is being set back to connected\r\n\tIP:{1}", SessionGuid, ClientIP));
						m_SessionState = SessionStateType.Connected;
					}
					else if (m_tsTillKilled + m_tsTillDisconnected < time - m_dtLastActivity)
					{
						Trace.WriteLine(String.Format("IsSessionTimedOut - Session:{0} is being set to killed\r\n\tIP:{1}", SessionGuid, ClientIP));
						m_SessionState = SessionStateType.Killed;
					}
				}
					break;
				default:
					break;
			}
			return m_SessionState;
		}

		/// <summary>
		/// Unlike the constructor, takes the state straight from the sessionState column as an int,
		/// so a row can set Killed directly; GuiSiteManager.UpdateSiteSession removes sessions left
		/// Killed.
		/// </summary>
		public void GuiUpdateSession(DataRow row)
		{
			lock(this)
			{
				m_sClientHostName = row["hostName"] as string;
				m_sScreenRes = row["monitorScreenRes"] as string;
				SessionStateType ssState = (SessionStateType)(int)row["sessionState"];
				
				TimeSpan tsLastActivity = TimeSpan.FromTicks((long)row["lastUserActivity"]);
				Trace.WriteLine("Time since last action: " + ((int)tsLastActivity.TotalSeconds));
				DateTime now = DateTime.UtcNow;
				m_dtLastActivity = now - tsLastActivity;
				
				Trace.WriteLine("Last activity: " + tsLastActivity.TotalSeconds);
							
				if (m_dtLastActivity > now)
					m_dtLastActivity = now;

				m_SessionState = ssState;
			}
		}
		

		/// <summary>
		/// Returns null for an index outside 0..Count-1 instead of throwing.
		/// </summary>
		public GuiSiteSessionPage GuiGetPage(int nPageIndex)
		{
			GuiSiteSessionPage rtnPage = null;
			lock (m_arPages.SyncRoot)
			{
				if (0 <= nPageIndex && nPageIndex < m_arPages.Count)
					rtnPage = (GuiSiteSessionPage)m_arPages[nPageIndex];
			}
			return rtnPage;
		}
		
		/// <summary>
		/// The guidSession argument is stored on the page as given, not taken from this session.
		/// </summary>
		public GuiSiteSessionPage GuiAddPage(Guid guidSession, DataRow row)
		{
			GuiSiteSessionPage ssPage;
			lock (this)
			{
				string target = row["target"] as string;
				string qs = row["queryString"] as string;
				string referer = row["referer"] as string;
				string pageTitle = row["pageTitle"] as string;
				string cookies = row["cookies"] as string;
				ssPage = new GuiSiteSessionPage(guidSession, target, qs, referer, pageTitle, cookies);
				m_arPages.Add(ssPage);
			}
			return ssPage;
		}

		public ArrayList Pages
		{
			get{return m_arPages;}
		}

		public bool InvitedChat
		{
			get { return m_bInvitedChat; }
			set { m_bInvitedChat = value; }
		}

		public string ChatHistory
		{
			get 
			{ 
				string sHistory;
				// No lock is taken while the field is null, because locking on a null reference
				// throws.
				if (null == m_sChatHistory)
					sHistory = m_sChatHistory;
				else
				{
					lock(m_sChatHistory)
					{
						sHistory = m_sChatHistory;
					}
				}
				return sHistory;
			}
			set 
			{
				if (null == m_sChatHistory)
					m_sChatHistory = value; 
				else
				{
					lock(m_sChatHistory)
					{
						m_sChatHistory = value; 
					}
				}
			}
		}

		public ArrayList HistoricalChatIDs
		{
			get 
			{
				ArrayList arIDs;
				lock(m_arHistoricalChatIDs.SyncRoot)
				{
					arIDs = m_arHistoricalChatIDs; 
				}
				return arIDs;
			}
			set 
			{ 
				lock (m_arHistoricalChatIDs.SyncRoot)
				{
					m_arHistoricalChatIDs = value; 
				}
			}
		}

		/// <summary>
		/// Chat node of the last chat added, or null when there are none; each item must be a
		/// GuiChat.
		/// </summary>
		public TreeNode CurrentChatNode
		{
			get
			{			
				TreeNode tnCurChat = null;
				lock(m_arChats.SyncRoot)
				{
					if (0 < m_arChats.Count)
					{
						GuiChat c = m_arChats[m_arChats.Count - 1] as GuiChat;
						tnCurChat = c.ChatNode;
					}
				}
				return tnCurChat;
			}
		}

		public GuiSiteSessionPage CurrentPage
		{
			get
			{			
				GuiSiteSessionPage ssPage = null;
				lock (m_arPages.SyncRoot)
				{
					if (0 < m_arPages.Count)
						ssPage = m_arPages[m_arPages.Count - 1] as GuiSiteSessionPage;
				}
				return ssPage;
			}
		}
		/// <summary>
		/// Falls back to "&lt;N/A&gt;" with no pages, as CurrentTarget does, while CurrentPageName
		/// falls back to "".
		/// </summary>
		public string CurrentPageTitle
		{
			get
			{
				string sPageTitle;
				lock (m_arPages.SyncRoot)
				{
					if (0 < m_arPages.Count)
					{
						GuiSiteSessionPage p = m_arPages[m_arPages.Count - 1] as GuiSiteSessionPage;
						sPageTitle = p.PageTitle;
					}
					else
						sPageTitle = "<N/A>";
				}
				return sPageTitle;
			}
		}
		public string CurrentTarget
		{
			get
			{
				string sPageTarget;
				lock (m_arPages.SyncRoot)
				{
					if (0 < m_arPages.Count)
					{
						GuiSiteSessionPage p = m_arPages[m_arPages.Count - 1] as GuiSiteSessionPage;
						sPageTarget = p.Target;
					}
					else
						sPageTarget = "<N/A>";
				}
				return sPageTarget;
			}
		}
		public string CurrentPageName
		{
			get
			{
				string sPageName;
				lock (m_arPages.SyncRoot)
				{
					if (0 < m_arPages.Count)
					{
						GuiSiteSessionPage p = m_arPages[m_arPages.Count - 1] as GuiSiteSessionPage;
						sPageName = p.PageName;
					}
					else
						sPageName = "";
				}
				return sPageName;
			}
		}
		
		public int PageCount
		{
			get
			{
				int nPageCount;
				lock(m_arPages.SyncRoot)
				{
					nPageCount = m_arPages.Count;
				}
				return nPageCount;
			}
		}
		public int SiteID
		{
			get{return m_nSiteID;}
		}
		public Guid SessionGuid
		{
			get {return m_guidSession;}
		}
		public Guid BrowserGuid
		{
			get{return m_guidBrowser;}
		}
		public string ClientIP
		{
			get{return m_sClientIP;}
		}
		public string UserAgent
		{
			get{return m_sUserAgent;}
		}
		public string ClientHostName
		{
			get{return m_sClientHostName;}
		}
		public string ScreenRes
		{
			get{return m_sScreenRes;}
		}
		public SessionStateType SessionState
		{
			get{return m_SessionState;}
		}
		/// <summary>
		/// Whole seconds since start, truncated toward zero; the PROBLEM1 trace marks a clock
		/// reading earlier than the stored start, when the result is zero or negative.
		/// </summary>
		public int SecondsSinceStart
		{
			get
			{
				DateTime now = DateTime.UtcNow;
				if (now < m_dtStartTime)
					Trace.WriteLine("PROBLEM1");
				return (int)(now - m_dtStartTime).TotalSeconds;
			}
		}
		public int SecondsSinceLastActivity
		{
			get
			{
				DateTime now = DateTime.UtcNow;
				if (now < m_dtLastActivity)
					Trace.WriteLine("PROBLEM2");
				return (int)(now - m_dtLastActivity).TotalSeconds;
			}
		}
		public DateTime StartTime
		{
			get{return m_dtStartTime;}
		}
		public DateTime LastActivity
		{
			get{return m_dtLastActivity;}
		}
	}


	/// <summary>
	/// Record of one page view; null constructor arguments become "", so every string property is
	/// non-null.
	/// </summary>
	public sealed class GuiSiteSessionPage: ISiteSessionPage
	{
		private Guid m_guidSession;
		private string m_sTarget;
		private string m_sQueryString;
		private string m_sPageTitle;
		private string m_sReferrer;
		private string m_sCookies;

		public GuiSiteSessionPage(Guid guidSession, string sTarget, string sQueryString, string sReferrer, string sPageTitle, string sCookies)
		{
			m_guidSession = guidSession;
			m_sTarget	 = (null == sTarget) ? "" : sTarget;
			m_sQueryString = (null == sQueryString) ? "" : sQueryString;
			m_sReferrer = (null == sReferrer) ? "" : sReferrer;
			m_sPageTitle = (null == sPageTitle) ? "" : sPageTitle;
			m_sCookies = (null == sCookies) ? "" : sCookies;
		}

		public string Target
		{
			get { return m_sTarget; }
		}
		public string Referrer
		{
			get { return m_sReferrer; }
		}
		public Guid SessoinGuid
		{
			get { return m_guidSession; }
		}
		public string PageTitle
		{
			get { return m_sPageTitle; }
		}
		public string Cookies
		{
			get { return m_sCookies; }
		}
		/// <summary>
		/// Joins target and query string with no separator inserted, so any '?' must already be
		/// part of the query string.
		/// </summary>
		public string TargetAndQueryString
		{
			get
			{
				lock (m_sTarget)
				{
					string sUrl = m_sTarget;

					lock(m_sQueryString)
					{
						if (0 < m_sQueryString.Length)
							sUrl += m_sQueryString;
					}
					return sUrl;
				}
			}
		}
		public string QueryString
		{
			get { return m_sQueryString; }
		}
		public string PageName
		{
			get
			{
				lock(m_sTarget)
				{
					string s = m_sTarget.Replace("http://", "");
					string[] arParts  = s.Split('/');
					string sPageLink = "";
					if (0 < arParts.Length)
					{
						sPageLink = arParts[arParts.Length - 1];
						arParts = sPageLink.Split('?');
						sPageLink = arParts[0];
					}
					return(sPageLink);
				}
			}
		}
		public string ReferrerShort
		{
			get
			{
				string sReferrer;
				lock(m_sReferrer)
				{
					sReferrer = m_sReferrer.Replace("http://", "");
				}
				string[] arHost = sReferrer.Split('/');
				return (arHost[0]);
			}
		}
	}
}
