// A visitor's browsing session on a site (pages, chat segments waiting for the visitor, invite and
// push state), the page record it keeps, and IDBAccess, the contract of items the database saves.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// An item that writes itself to the database; DBAccessor calls OnDBAccess on a pool thread.
	/// </summary>
	public interface IDBAccess
	{
		void OnDBAccess();
	}

	/// <summary>
	/// One page the visitor viewed.
	/// </summary>
	public sealed class SiteSessionPage
	{
		private Guid		_sessionCookie;
		private string		_target;
		private string		_queryString;
		private string		_pageTitle;
		private string		_referrer;
		private string		_cookies;
		private DateTime	_time;

		public SiteSessionPage(Guid sessionCookie, string target, string queryString, string pageTitle, string referrer, string cookies, DateTime time)
		{
			_sessionCookie = sessionCookie;
			_target = target;
			_queryString = queryString;
			_pageTitle = pageTitle;
			_referrer = referrer;
			_cookies = cookies;
			_time = time;
		}

		/// <summary>The session GUID of the session the page belongs to.</summary>
		public Guid SessoinCookie
		{
			get { return _sessionCookie; }
		}

		public string Target
		{
			get { return _target; }
		}

		public string QueryString
		{
			get { return _queryString; }
		}

		public string PageTitle
		{
			get { return _pageTitle; }
		}

		public string Referrer
		{
			get { return _referrer; }
		}

		public string Cookies
		{
			get { return _cookies; }
		}

		/// <summary>When the page was reported (UTC).</summary>
		public DateTime Time
		{
			get { return _time; }
		}
	}

	/// <summary>
	/// A visitor's session on one site. States: Connected while the visitor is active,
	/// HasPagesWaiting after IdleTimeout without activity (back to Connected on activity),
	/// Inactive after InactiveTimeout without activity; the site manager then removes the session
	/// and hands it to the persistent data manager, which saves it with its pages and chats.
	/// Activity is a page (UpdateSessionDetails) or a heartbeat (ReportSessionHeartBeat).
	/// </summary>
	public sealed class SiteSession : IDBAccess
	{
		// ------------------------------------------------------
		#region Data Members
		private static readonly TimeSpan IdleTimeout = TimeSpan.FromMinutes(2);
		// Longer than the chat heartbeat timeout (90 s), so a chat that ends with the visitor's
		// silence is queued for persistence before the session is saved.
		private static readonly TimeSpan InactiveTimeout = TimeSpan.FromMinutes(5);

		private readonly object		_lock = new object();

		private int					_siteID;
		private Guid				_sessionGuid;
		private Guid				_browserGuid;
		private string				_clientIP;
		private string				_clientHostName;
		private string				_userAgent;
		private string				_screenRes;
		private DateTime			_startTime;			// UTC
		private DateTime			_lastActivity;		// UTC
		private SessionStateType	_state;
		private ArrayList			_pages;				// SiteSessionPage
		private Hashtable			_segmentQueues;		// chat ID -> Queue of ChatSegment
		private Hashtable			_visitorTyping;		// chat ID -> bool
		private ArrayList			_chatsToPersist;	// Chat
		private bool				_inviteForChat;
		private bool				_okToInvite;
		private string				_pushURL;
		#endregion Data Members

		// ------------------------------------------------------
		#region Constructors
		/// <summary>
		/// A new session is Connected. An empty browser or session GUID is replaced by a new one,
		/// a start time of DateTime.MinValue by now (UTC); the values used are passed back.
		/// hasDefaultQueue is not needed by the session (an accepted invitation starts its chat
		/// from the visitor's page).
		/// </summary>
		public SiteSession(int siteID, bool hasDefaultQueue, string clientIP, string browser, ref DateTime start, ref Guid browserGuid, ref Guid sessionGuid)
		{
			if (Guid.Empty == browserGuid)
				browserGuid = Guid.NewGuid();
			if (Guid.Empty == sessionGuid)
				sessionGuid = Guid.NewGuid();
			if (DateTime.MinValue == start)
				start = DateTime.UtcNow;

			_siteID = siteID;
			_browserGuid = browserGuid;
			_sessionGuid = sessionGuid;
			_clientIP = clientIP;
			_clientHostName = clientIP;
			_userAgent = browser;
			_screenRes = "";
			_startTime = start;
			_lastActivity = DateTime.UtcNow;
			_state = SessionStateType.Connected;
			_pages = new ArrayList();
			_segmentQueues = new Hashtable();
			_visitorTyping = new Hashtable();
			_chatsToPersist = new ArrayList();
			_inviteForChat = false;
			_okToInvite = true;
			_pushURL = null;

			ResolveHostName();
		}
		#endregion Constructors

		// ------------------------------------------------------
		#region Properties
		public int SiteID
		{
			get { return _siteID; }
		}

		public Guid SessionGuid
		{
			get { return _sessionGuid; }
		}

		public Guid BrowserGuid
		{
			get { return _browserGuid; }
		}

		public string ClientIP
		{
			get { return _clientIP; }
		}

		/// <summary>The client's host name once resolved, its IP address until then.</summary>
		public string ClientHostName
		{
			get { lock (_lock) { return _clientHostName; } }
		}

		public string UserAgent
		{
			get { return _userAgent; }
		}

		public string ScreenRes
		{
			get { lock (_lock) { return _screenRes; } }
		}

		/// <summary>Session start (UTC).</summary>
		public DateTime StartTime
		{
			get { return _startTime; }
		}

		/// <summary>Last page or heartbeat, in local time (WebSvcMgr subtracts it from DateTime.Now).</summary>
		public DateTime LastUserActivity
		{
			get { lock (_lock) { return _lastActivity.ToLocalTime(); } }
		}

		public SessionStateType SessionState
		{
			get { lock (_lock) { return _state; } }
		}

		/// <summary>A copy of the pages viewed so far (SiteSessionPage), oldest first.</summary>
		public ICollection Pages
		{
			get { lock (_lock) { return (ArrayList)_pages.Clone(); } }
		}

		/// <summary>True while an operator's invitation waits for the visitor's answer.</summary>
		public bool InviteForChat
		{
			get { lock (_lock) { return _inviteForChat; } }
			set { lock (_lock) { _inviteForChat = value; } }
		}

		/// <summary>Whether InviteVisitorToChat may invite this visitor.</summary>
		public bool OkToInvite
		{
			set { lock (_lock) { _okToInvite = value; } }
		}

		/// <summary>URL an operator pushes to the visitor; read once, then set back to null.</summary>
		public string PushURL
		{
			get { lock (_lock) { return _pushURL; } }
			set { lock (_lock) { _pushURL = value; } }
		}

		/// <summary>True while a pushed URL waits for the visitor.</summary>
		public bool Pushing
		{
			get { lock (_lock) { return (null != _pushURL); } }
		}
		#endregion Properties

		// ------------------------------------------------------
		#region Commands
		/// <summary>
		/// Records a page the visitor viewed and raises NewPageEvent.
		/// </summary>
		public void UpdateSessionDetails(string screenRes, string target, string queryString, string referrer, string pageTitle, string cookies)
		{
			SiteSessionPage page;
			lock (_lock)
			{
				DateTime now = DateTime.UtcNow;
				if (null != screenRes)
					_screenRes = screenRes;
				_lastActivity = now;
				page = new SiteSessionPage(_sessionGuid, target, queryString, pageTitle, referrer, cookies, now);
				_pages.Add(page);
			}

			OnNewPage(new NewPageEventArgs(page));
		}

		/// <summary>
		/// The visitor is still there (page poll or chat heartbeat).
		/// </summary>
		public void ReportSessionHeartBeat()
		{
			lock (_lock)
			{
				_lastActivity = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Works out the session's state at now (UTC, as Svc's one-second timer passes it) and
		/// returns it. The caller compares it with the former SessionState.
		/// </summary>
		public SessionStateType IsSessionTimedOut(DateTime now)
		{
			lock (_lock)
			{
				if (SessionStateType.Inactive != _state)
				{
					TimeSpan quiet = now - _lastActivity;
					if (quiet >= InactiveTimeout)
						_state = SessionStateType.Inactive;
					else if (quiet >= IdleTimeout)
						_state = SessionStateType.HasPagesWaiting;
					else
						_state = SessionStateType.Connected;
				}
				return _state;
			}
		}

		/// <summary>
		/// Records whether the visitor is typing in a chat; raises VisitorTypingEvent on a change.
		/// </summary>
		public void VisitorTypingStatus(int chatID, bool typing)
		{
			bool changed;
			lock (_lock)
			{
				object former = _visitorTyping[chatID];
				changed = (null == former || (bool)former != typing);
				_visitorTyping[chatID] = typing;
			}

			if (changed)
				OnVisitorTyping(new VisitorTypingEventArgs(chatID, typing));
		}

		/// <summary>
		/// Queues a segment for the visitor to pick up (per chat, in order).
		/// </summary>
		public void AddChatSegment(ChatSegment segment)
		{
			if (null == segment)
				throw new ArgumentNullException("segment");

			lock (_lock)
			{
				Queue queue = _segmentQueues[segment.ChatID] as Queue;
				if (null == queue)
				{
					queue = new Queue();
					_segmentQueues[segment.ChatID] = queue;
				}
				queue.Enqueue(segment);
			}
		}

		public int ChatSegmentsPending(int chatID)
		{
			lock (_lock)
			{
				Queue queue = _segmentQueues[chatID] as Queue;
				return (null == queue) ? 0 : queue.Count;
			}
		}

		/// <summary>
		/// Returns the chat's waiting segments, oldest first, and empties its queue. Never null.
		/// </summary>
		public ChatSegment[] DespoolChatSegments(int chatID)
		{
			lock (_lock)
			{
				Queue queue = _segmentQueues[chatID] as Queue;
				if (null == queue)
					return new ChatSegment[0];

				ChatSegment[] segments = new ChatSegment[queue.Count];
				queue.CopyTo(segments, 0);
				queue.Clear();
				return segments;
			}
		}

		/// <summary>
		/// A finished chat to be saved together with this session (OnDBAccess).
		/// </summary>
		public void AddChatForPersistance(Chat chat)
		{
			if (null == chat)
				throw new ArgumentNullException("chat");

			lock (_lock)
			{
				if (!_chatsToPersist.Contains(chat))
					_chatsToPersist.Add(chat);
			}
		}

		/// <summary>
		/// An operator invites the visitor; the visitor's next monitor poll sees InviteForChat.
		/// </summary>
		public void InviteVisitorToChat()
		{
			lock (_lock)
			{
				if (_okToInvite)
					_inviteForChat = true;
			}
		}

		/// <summary>
		/// The visitor answered the invitation; either way it is no longer pending.
		/// </summary>
		public void ChatInvitationResponse(bool accepted)
		{
			lock (_lock)
			{
				_inviteForChat = false;
			}
			Trace.WriteLine("SiteSession.ChatInvitationResponse() - Session " + _sessionGuid.ToString() + (accepted ? " accepted" : " declined") + " the invitation");
		}

		/// <summary>
		/// Saves the session (sp_add_site_session), its pages (sp_add_site_session_page) and the
		/// chats queued by AddChatForPersistance, in one transaction. On failure nothing is saved
		/// and the exception propagates.
		/// </summary>
		public void OnDBAccess()
		{
			SiteSessionPage[] pages;
			Chat[] chats;
			string hostName, screenRes;
			DateTime endTime;
			lock (_lock)
			{
				pages = (SiteSessionPage[])_pages.ToArray(typeof(SiteSessionPage));
				chats = (Chat[])_chatsToPersist.ToArray(typeof(Chat));
				hostName = _clientHostName;
				screenRes = _screenRes;
				endTime = _lastActivity;
			}

			SqlConnection conn = null;
			SqlTransaction transaction = null;
			bool bCommitted = false;
			try
			{
				conn = new SqlConnection(Svc.ServerSettings.SqlConnectionString);
				conn.Open();
				transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead);

				SqlCommand cmdSession = conn.CreateCommand();
				cmdSession.Transaction = transaction;
				cmdSession.CommandType = CommandType.StoredProcedure;
				cmdSession.CommandText = "sp_add_site_session";
				cmdSession.Parameters.Add("@SiteID", SqlDbType.Int).Value = _siteID;
				cmdSession.Parameters.Add("@BrowserCookie", SqlDbType.UniqueIdentifier).Value = _browserGuid;
				cmdSession.Parameters.Add("@SessionCookie", SqlDbType.UniqueIdentifier).Value = _sessionGuid;
				cmdSession.Parameters.Add("@ClientIP", SqlDbType.VarChar, 64).Value = DBValue(_clientIP);
				cmdSession.Parameters.Add("@HostName", SqlDbType.VarChar, 256).Value = DBValue(hostName);
				cmdSession.Parameters.Add("@UserAgent", SqlDbType.VarChar, 1024).Value = DBValue(_userAgent);
				cmdSession.Parameters.Add("@ScreenRes", SqlDbType.VarChar, 32).Value = DBValue(screenRes);
				cmdSession.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = _startTime;
				cmdSession.Parameters.Add("@EndTime", SqlDbType.DateTime).Value = endTime;
				cmdSession.Parameters.Add("@SessionID", SqlDbType.Int).Direction = ParameterDirection.Output;
				cmdSession.ExecuteNonQuery();
				int nSessionID = (int)cmdSession.Parameters["@SessionID"].Value;

				SqlCommand cmdPage = conn.CreateCommand();
				cmdPage.Transaction = transaction;
				cmdPage.CommandType = CommandType.StoredProcedure;
				cmdPage.CommandText = "sp_add_site_session_page";
				cmdPage.Parameters.Add("@SessionID", SqlDbType.Int).Value = nSessionID;
				cmdPage.Parameters.Add("@PageTime", SqlDbType.DateTime);
				cmdPage.Parameters.Add("@Target", SqlDbType.VarChar, 1024);
				cmdPage.Parameters.Add("@QueryString", SqlDbType.VarChar, 1024);
				cmdPage.Parameters.Add("@PageTitle", SqlDbType.VarChar, 256);
				cmdPage.Parameters.Add("@Referrer", SqlDbType.VarChar, 1024);
				cmdPage.Parameters.Add("@Cookies", SqlDbType.VarChar, 2048);
				foreach (SiteSessionPage page in pages)
				{
					cmdPage.Parameters["@PageTime"].Value = page.Time;
					cmdPage.Parameters["@Target"].Value = DBValue(page.Target);
					cmdPage.Parameters["@QueryString"].Value = DBValue(page.QueryString);
					cmdPage.Parameters["@PageTitle"].Value = DBValue(page.PageTitle);
					cmdPage.Parameters["@Referrer"].Value = DBValue(page.Referrer);
					cmdPage.Parameters["@Cookies"].Value = DBValue(page.Cookies);
					cmdPage.ExecuteNonQuery();
				}

				// The chats' visitor segments refer to the new session row.
				foreach (Chat chat in chats)
				{
					chat.SetPersistSessionID(nSessionID);
					chat.OnDBAccess(conn, transaction);
				}

				transaction.Commit();
				bCommitted = true;

				lock (_lock)
				{
					foreach (Chat chat in chats)
						_chatsToPersist.Remove(chat);
				}
			}
			finally
			{
				if (null != conn)
				{
					if (null != transaction && ConnectionState.Open == conn.State)
					{
						// A transaction the server already ended has no connection left.
						if (!bCommitted && null != transaction.Connection)
							transaction.Rollback();
						// As in Chat.OnDBAccess: an empty ReadCommitted transaction puts the pooled
						// connection back to the default isolation level.
						transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
						transaction.Commit();
					}
					conn.Close();
				}
			}
		}
		#endregion Commands

		// ------------------------------------------------------
		#region Private methods
		private static object DBValue(string s)
		{
			return (null == s) ? (object)DBNull.Value : s;
		}

		/// <summary>
		/// Looks the client's host name up in the background; when found, ClientHostName changes
		/// and DataChangedEvent is raised.
		/// </summary>
		private void ResolveHostName()
		{
			IPAddress address;
			if (null == _clientIP || !IPAddress.TryParse(_clientIP, out address))
				return;

			try
			{
				Dns.BeginGetHostEntry(address, new AsyncCallback(OnHostNameResolved), null);
			}
			catch (Exception e)
			{
				Trace.WriteLine("SiteSession - host name lookup for " + _clientIP + " failed: " + e.Message);
			}
		}

		private void OnHostNameResolved(IAsyncResult result)
		{
			try
			{
				IPHostEntry entry = Dns.EndGetHostEntry(result);
				if (null == entry || null == entry.HostName || 0 == entry.HostName.Length)
					return;

				lock (_lock)
				{
					if (entry.HostName == _clientHostName)
						return;
					_clientHostName = entry.HostName;
				}
				OnDataChanged(new DataChangedEventArgs(this));
			}
			catch (Exception e)
			{
				Trace.WriteLine("SiteSession - host name lookup for " + _clientIP + " failed: " + e.Message);
			}
		}

		// Events are raised outside _lock: the handlers (SiteMgr) take their own locks.
		private void OnDataChanged(DataChangedEventArgs args)
		{
			DataChangedEventHandler handler = DataChangedEvent;
			if (null != handler)
				handler(this, args);
		}

		private void OnNewPage(NewPageEventArgs args)
		{
			NewPageEventHandler handler = NewPageEvent;
			if (null != handler)
				handler(this, args);
		}

		private void OnVisitorTyping(VisitorTypingEventArgs args)
		{
			VisitorTypingEventHandler handler = VisitorTypingEvent;
			if (null != handler)
				handler(this, args);
		}
		#endregion Private methods

		// ------------------------------------------------------
		#region Events
		public event DataChangedEventHandler DataChangedEvent;
		public event NewPageEventHandler NewPageEvent;
		public event VisitorTypingEventHandler VisitorTypingEvent;
		#endregion Events

		// ------------------------------------------------------
		#region Event Declarations
		public sealed class DataChangedEventArgs : EventArgs
		{
			private SiteSession _session;

			public DataChangedEventArgs(SiteSession session)
			{
				_session = session;
			}

			public SiteSession Session
			{
				get { return _session; }
			}
		}
		public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs args);

		public sealed class NewPageEventArgs : EventArgs
		{
			private SiteSessionPage _page;

			public NewPageEventArgs(SiteSessionPage page)
			{
				_page = page;
			}

			public SiteSessionPage Page
			{
				get { return _page; }
			}
		}
		public delegate void NewPageEventHandler(object sender, NewPageEventArgs args);

		public sealed class VisitorTypingEventArgs : EventArgs
		{
			private int _chatID;
			private bool _typing;

			public VisitorTypingEventArgs(int chatID, bool typing)
			{
				_chatID = chatID;
				_typing = typing;
			}

			public int ChatID
			{
				get { return _chatID; }
			}

			public bool Typing
			{
				get { return _typing; }
			}
		}
		public delegate void VisitorTypingEventHandler(object sender, VisitorTypingEventArgs args);
		#endregion Event Declarations
	}
}
