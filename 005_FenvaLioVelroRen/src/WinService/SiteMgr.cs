/*
 * Holds one site's live visitor sessions in a hashtable keyed by session guid and mediates access
 * to the site's chat queues. Queue and operator calls lock the Site object and then delegate to
 * it. Session table access locks either this manager or the table's SyncRoot, depending on the
 * method. Each added session gets this manager's three handlers attached, and they republish the
 * session's data-changed, new-page and typing events as this manager's own events, which GUI
 * clients subscribe to. CheckForTimedOutSessions is the sweep that finds state changes, removes
 * sessions that became inactive, passes them to the persistent data manager and publishes each
 * change.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace FenvaLio.VelroRen.WinService 
{
	public sealed class SiteMgr
	{
		// ------------------------------------------------------
		#region Data Members
		private int							_accountID;
		/// <summary>
		/// Maps a session guid to its SiteSession. Hashtable.Add throws ArgumentException if the
		/// guid is already present.
		/// </summary>
		private Hashtable					_sessionTable;
		private Site						_site;
		/// <summary>
		/// The handler delegates are created once in the constructor, so the same instances are
		/// attached in Add and detached in RemoveSiteSession.
		/// </summary>
		private SiteSession.DataChangedEventHandler
											_sessionDataChangedDelegate;
		private SiteSession.NewPageEventHandler				
											_sessionNewPageDelegate;
		private SiteSession.VisitorTypingEventHandler		
											_sessionVisitorTypingDelegate;
		/// <summary>
		/// Handed out through GuiDisconnectedDelegate. When a GUI disconnects, the handler removes
		/// that GUI's three handlers from this manager's events.
		/// </summary>
		private ClientGui.GuiDisconnectedEventHandler		
											_clientGuiDisconnectedDelegate;
		private string						_smtpServer;
		#endregion Data Members

		// ------------------------------------------------------
		#region Constructors and Destructors
		public SiteMgr(ref Site site, string smtpServer)
		{
			try
			{
				_accountID = site.AccountID;
				_site = site;
				_smtpServer = smtpServer;
				_sessionDataChangedDelegate = new SiteSession.DataChangedEventHandler(OnSessionDataChanged);
				_sessionNewPageDelegate = new SiteSession.NewPageEventHandler(OnSessionNewPage);
				_sessionVisitorTypingDelegate = new SiteSession.VisitorTypingEventHandler(OnSessionVisitorTyping);
				_clientGuiDisconnectedDelegate = new ClientGui.GuiDisconnectedEventHandler(OnClientGuiDisconnected);

				_sessionTable = new Hashtable();
			}
			catch
			{
				throw;
			}
		}



		#endregion Constructors and Destructors

		// ------------------------------------------------------
		#region Properties
		public ArrayList ChatQueues
		{
			get
			{
				ArrayList retQueues = new ArrayList();

				// The lock covers only fetching the list from the site. The caller uses the result
				// after the lock has been released.
				lock (_site)
				{
					retQueues = _site.ChatQueues;
				}
				return retQueues;
			}
		}
		// ------------------------------------------------------
		public int AccountID
		{
			get { return _accountID; }
		}
		// ------------------------------------------------------
		public SiteSession this[Guid sessionCookieValue]
		{
			get { SiteSession session;
				lock (this)
				{
					// The Hashtable indexer returns null for a missing key, so an unknown guid
					// yields null rather than an exception.
					session = (SiteSession)_sessionTable[sessionCookieValue];
				}
				return session; 
			}
		}
		// ------------------------------------------------------
		public int SessionCount
		{
			get { int sessionCount;
				lock(this)
				{
					sessionCount = _sessionTable.Count;
				}
				return sessionCount;
			}
		}
		// ------------------------------------------------------

		public int SiteID
		{
			get { return _site.SiteID; }
		}

		public bool Validated
		{
			get { return _site.Validated; }
		}

		public string SiteName
		{
			get { return _site.SiteName; }
		}

		public string SmtpServer
		{
			get
			{
				string server;

				lock(_smtpServer)
				{
					server = _smtpServer;
				}
				return server;
			}
		}
		// ------------------------------------------------------
		public ClientGui.GuiDisconnectedEventHandler GuiDisconnectedDelegate
		{
			get { return _clientGuiDisconnectedDelegate; }
		}
		// ------------------------------------------------------
		public Site GetSite()
		{
			return _site;
		}
		
		// ------------------------------------------------------
		#endregion Properties

		// ------------------------------------------------------
		#region Commands
		public bool VisitorChatSegmentsPending(Guid guidSession, int nChatID, out int nPendingSegments)
		{
			// Local Data Members
			bool bPending = false;
			// The result is true only when the session exists, even if it has zero pending
			// segments. For an unknown session, the result is false and the count stays 0.
			nPendingSegments = 0;

			// Execute command
			lock (_sessionTable.SyncRoot)
			{
				SiteSession session = _sessionTable[guidSession] as SiteSession;
				if (null != session)
				{
					nPendingSegments = session.ChatSegmentsPending(nChatID);
					bPending = true;
				}
			}

			return bPending;
		}
		// ------------------------------------------------------
		public ChatSegment[] DespoolVisitorChatSegments(Guid guidSession, int nChatID)
		{
			// Local Data Members
			ChatSegment[] segs = null;

			// Execute command
			lock (_sessionTable.SyncRoot)
			{
				SiteSession session = _sessionTable[guidSession] as SiteSession;
				if (null != session)
				{
					// segs stays null when the session guid is unknown, so callers must handle a
					// null array.
					segs = session.DespoolChatSegments(nChatID);
				}
			}

			return segs;
		}
		// ------------------------------------------------------
		public string GetQueueName(int nQueueID)
		{
			string name;

			lock(_site)
			{
				name = _site.GetQueueName(nQueueID);
			}

			return name;
		}
		// ------------------------------------------------------
		public bool ReportSessionHeartBeat(Guid guidSession)
		{
			// Local Data Members
			bool foundSession = false;

			lock (_sessionTable.SyncRoot)
			{
				SiteSession session = (SiteSession)_sessionTable[guidSession];
				if (session != null)
				{
					// Only a known session has its heartbeat recorded. An unknown guid is traced
					// and reported back as false.
					session.ReportSessionHeartBeat();
					foundSession = true;
				}
				else
					Trace.WriteLine("(Handled violation)SiteMgr.ReportSessionHeartBeat() - Invalid session guid: " + guidSession.ToString());
			}

			return foundSession;
		}
		// ------------------------------------------------------
		public ChatQueue AddOperatorToQueue(int queueID, Operator op)
		{
			// Local Data Members
			ChatQueue ret = null;

			// Locks the Site while the operator joins the queue. The returned queue comes from the
			// site and is used outside the lock.
			lock (_site)
			{
				ret = _site.AddOperatorToQueue(queueID,op);
			}

			return ret;
		}
		// ------------------------------------------------------
		public void RemoveOperatorFromQueue(int queueID, Operator op)
		{
			lock(_site)
			{
				_site.RemoveOperatorFromQueue(queueID,op);
			}
			return;
		}
		// ------------------------------------------------------ 
		public void AddQueue(ChatQueue q)
		{
			lock(_site)
			{
				_site.AddChatQueue(q);
			}
		}
		// ------------------------------------------------------
		public byte[] GetQueueStatusImage(int queueID)
		{
			// Local Data Members
			byte[] image = null;

			lock (_site)
			{
				image = _site.GetChatQueueImage(queueID);
			}

			return image;
		}
		// ------------------------------------------------------
		public int NumOperatorsOnlineInQueue(int queueID)
		{
			// Local data members
			int numOperators = 0;

			lock(_site)
			{
				numOperators = _site.NumOperatorsOnlineInQueue(queueID);
			}

			return numOperators;
		}
		// ------------------------------------------------------
		public SurveyForm GetQueueForm(int queueID, ChatSurveyType type)
		{
			// Local data members
			SurveyForm form;

			lock(_site)
			{
				form = _site.GetQueueSurveyForm(queueID,type);
			}

			return form;
		}
		// ------------------------------------------------------
		public string GetChatStyle(int nQueueID)
		{
			string style;

			lock(_site)
			{
				style = _site.GetChatStyle(nQueueID);
			}

			return style;
		}
		// ------------------------------------------------------
		public void Add(SiteSession session)
		{
			lock(this)
			{
				// The handlers are attached first, and then the session is stored. Hashtable.Add
				// throws if a session with this guid is already present.
				session.DataChangedEvent += _sessionDataChangedDelegate;
				session.NewPageEvent += _sessionNewPageDelegate;
				session.VisitorTypingEvent += _sessionVisitorTypingDelegate;
				_sessionTable.Add(session.SessionGuid, session);
			}
		}
		// ------------------------------------------------------
		public bool UpdateSessionDetails(int siteID,ref Guid sessionGuid, string screenRes, string target, string queryString, string referrer, string pageTitle, string cookies)
		{
			// Local data members
			bool updatedSessionDetails = false;

			lock(this)
			{
				// The session is looked up only within this site's table, and the siteID parameter
				// is not consulted. On a miss, the call is traced and returns false.
				SiteSession session = _sessionTable[sessionGuid] as SiteSession;
				if (session == null)
					Trace.WriteLine("(Handled violation)SiteMgr.UpdateSessionDetails() - Can not locate session guid in specified site id");
				else
				{
					session.UpdateSessionDetails(screenRes,target,queryString,referrer,pageTitle,cookies);
					updatedSessionDetails = true;
				}
			}

			return updatedSessionDetails;
		}
		// ------------------------------------------------------
		public void SyncWithClientGui(SyncClientGui callback)
		{
			ArrayList sessions;
			lock(this)
			{
				// The list is a snapshot of the table's values. The callback runs while this
				// manager is still locked, so no session can be added or removed, and no handler
				// that locks this manager can forward an event, until the callback returns.
				sessions = new ArrayList();
				if (0 < _sessionTable.Count)
				{
					foreach(DictionaryEntry DE in _sessionTable) sessions.Add(DE.Value);
				}

				callback(this,sessions);
			}

			return;
		}
		// ------------------------------------------------------
		public void CheckForTimedOutSessions(DateTime currentTime)
		{
			Queue changedSessions;
			SiteSession session;
			SessionStateType formerState;
			lock(this)
			{

				// Changed sessions are collected first and handled after the loop, because
				// RemoveSiteSession alters the hashtable, and a Hashtable cannot be modified while
				// it is being enumerated.
				changedSessions = new Queue();

				foreach(DictionaryEntry DE in _sessionTable)
				{
					session = DE.Value as SiteSession;

					// Each session is locked while its state is read and then compared with the
					// result of IsSessionTimedOut. If the two differ, the session is queued as
					// changed.
					lock(session)
					{
					
						formerState = session.SessionState;
						if (formerState != session.IsSessionTimedOut(currentTime))
							changedSessions.Enqueue(session);
					}
				}

				foreach(SiteSession item in changedSessions)
				{
					// Only sessions whose state is now Inactive are removed. Every changed
					// session, removed or not, is still published through SessionDataChanged.
					if (item.SessionState == SessionStateType.Inactive)	
						RemoveSiteSession(item);
					OnSessionDataChanged(new SiteMgr.SessionDataChangedEventArgs(item));
				}
			}
		}
		// ------------------------------------------------------
		public ChatQueue GetChatQueue(int queueID)
		{
			// Unlike the other queue lookups, this reads the site without taking the lock on
			// _site.
			return _site.GetChatQueue(queueID);
		}
		// ------------------------------------------------------
		#endregion Commands

		// ------------------------------------------------------
		#region Private methods
		// ------------------------------------------------------
		private void OnSessionDataChanged(object sender, SiteSession.DataChangedEventArgs args)
		{
			// Turns a session-level event into a manager-level one by wrapping the session. The
			// public overload then raises SessionDataChanged to the subscribers.
			lock (this)
			{
				OnSessionDataChanged(new SiteMgr.SessionDataChangedEventArgs(args.Session));
			}
		}
		// ------------------------------------------------------
		private void OnSessionNewPage(object sender, SiteSession.NewPageEventArgs args)
		{
			lock (this)
			{
				SiteSession session = sender as SiteSession;
				if (null == session) throw new ArgumentNullException("sender", "Received a null sender in event handler");

				// The new-page event is published first, followed by a data-changed event for the
				// same session, so subscribers see both.
				OnSessionNewPage(new SiteMgr.SessionNewPageEventArgs(session.SessionGuid, args.Page));
				OnSessionDataChanged(new SiteMgr.SessionDataChangedEventArgs(session));
			}
		}
		// ------------------------------------------------------
		private void OnSessionVisitorTyping(object sender, SiteSession.VisitorTypingEventArgs args)
		{
			lock (this)
			{
				SiteSession session = sender as SiteSession;
				if (null == session) throw new ArgumentNullException("sender", "Received a null sender in event handler");

				// Only the chat id and the typing flag are forwarded. The session itself is not
				// included in the published arguments.
				OnSessionVisitorTyping(new SiteMgr.SessionVisitorTypingEventArgs(args.ChatID,args.Typing));
			}
		}
		// ------------------------------------------------------
		private void OnClientGuiDisconnected(object sender, ClientGui.GuiDisconnectedEventArgs args)
		{
			// The disconnect arguments carry the GUI's three handlers, and removing them stops
			// this manager from calling a GUI that has gone away.
			SessionDataChanged -= args.SessionDataChangedHandler;
			SessionNewPage -= args.SessionNewPageHandler;
			SessionVisitorTyping -= args.SessionVisitorTypingHandler;
		}
		// ------------------------------------------------------
		private void RemoveSiteSession(SiteSession session)
		{
			lock(this)
			{
				// The handlers are detached first, so a removed session no longer raises events
				// into this manager. The session is then dropped from the table and passed to the
				// persistent data manager.
				session.DataChangedEvent -= _sessionDataChangedDelegate;
				session.NewPageEvent -= _sessionNewPageDelegate;
				session.VisitorTypingEvent -= _sessionVisitorTypingDelegate;
				_sessionTable.Remove(session.SessionGuid);
				Svc.PersistentDataMgr.AddPersistentItem(session);
			}
		}
		// ------------------------------------------------------
		#endregion Private method

		// ------------------------------------------------------
		#region Events
		public event SessionDataChangedEventHandler SessionDataChanged;
		// This function is/may be called not only privatly for propogation, 
		// but may also need to be called by a VisitorMgr to do out of band 
		// publishing of data updates.
		public void OnSessionDataChanged(SessionDataChangedEventArgs args)
		{
			// With no subscribers, the event is null, and the check skips the call.
			if (null != SessionDataChanged)
				SessionDataChanged(this,args);
		}
		// ------------------------------------------------------
		public event SessionNewPageEventHandler SessionNewPage;
		public void OnSessionNewPage(SessionNewPageEventArgs args)
		{
			if (null != SessionNewPage)
				SessionNewPage(this,args);
		}
		// ------------------------------------------------------
		public event SessionVisitorTypingEventHandler SessionVisitorTyping;
		public void OnSessionVisitorTyping(SessionVisitorTypingEventArgs args)
		{
			if (null != SessionVisitorTyping)
				SessionVisitorTyping(this,args);
		}
		// ------------------------------------------------------
		#endregion Events


		// ------------------------------------------------------
		#region Event Declarations
		// ------------------------------------------------------

		// ------------------------------------------------------
		public sealed class SessionDataChangedEventArgs : EventArgs
		{
    		/// <summary>
    		/// The session whose data changed; subscribers read its current state through Session.
    		/// </summary>
    		private SiteSession _session;

			// ------------------------------------------------------
			// The Constructor provides the means to initialize this 
			// object by setting the property.
			public SessionDataChangedEventArgs(SiteSession session)
			{
				_session = session;
			}

			public SiteSession Session
			{
				get { return _session; }
			}
		}
		// ------------------------------------------------------
		public delegate void SessionDataChangedEventHandler(object sender, SessionDataChangedEventArgs args);
		// ------------------------------------------------------
		public sealed class SessionNewPageEventArgs : EventArgs
		{
			/// <summary>
			/// Carries the session's guid rather than the session object, together with the page
			/// the visitor moved to.
			/// </summary>
			private System.Guid _sessionGuid;
			private SiteSessionPage _page;

			public SessionNewPageEventArgs(System.Guid sessionGuid, SiteSessionPage page)
			{
				_sessionGuid = sessionGuid;
				_page = page;
			}

			public SiteSessionPage Page
			{
				get { return _page; }
			}

			public System.Guid SessionGuid
			{
				get { return _sessionGuid; }
			}
		}
		// ------------------------------------------------------
		public delegate void SessionNewPageEventHandler(object sender, SessionNewPageEventArgs args);
		// ------------------------------------------------------
		public sealed class SessionVisitorTypingEventArgs : EventArgs
		{
			/// <summary>
			/// Public readonly fields hold the chat the typing state belongs to and whether the
			/// visitor is typing.
			/// </summary>
			public readonly int ChatID;
			public readonly bool Typing;

			public SessionVisitorTypingEventArgs(int nChatID, bool bTyping)
			{
				ChatID = nChatID;
				Typing = bTyping;
			}
		}
		// ------------------------------------------------------
		public delegate void SessionVisitorTypingEventHandler(object sender, SessionVisitorTypingEventArgs args);
		// ------------------------------------------------------
		public delegate void SyncClientGui(SiteMgr sender, ArrayList sessions);
		// ------------------------------------------------------
		#endregion Event Declarations
	}
}
