/*
 * Holds a client-side, in-memory picture of sites, operators and chats and answers queries against
 * it. The three hashtables are keyed by site ID, operator ID and chat ID. OnSyncLiveData fetches a
 * DataSet from the web service and passes it to SyncLiveData. That method applies the named tables
 * in a fixed order (sessions, pages, chat segments, operator status, chat details, surveys,
 * license timeouts) and then raises DataSynced with the counts and the changed objects. Each table
 * is guarded by its own SyncRoot, while the bulk clears go through FullLock or lock(this). Sites
 * must be registered through AddSiteToSiteMgr before sessions for them arrive, because session
 * handling throws for a site that has no manager.
 */
namespace FenvaLio.VelroRen.MachGUI
{
	using System;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Data;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Goal of this class is to manage the data itself, relationships between the data and present query services.
	/// </summary>
	public class GuiDataManager
	{
		#region Event Definitions
		public delegate			void SiteRemovedEventHandler( Object sender, DataManagerEventArgs e );
		public delegate			void DataSyncedEventHandler( Object sender, DataManagerEventArgs e );
		#endregion

		#region Constructor

		/// <summary>
		/// Event log source name used by every SmartEventLog.WriteEntry call in the web service
		/// error paths.
		/// </summary>
		private const			string		EVT_LOG_SOURCE	=	"VelroRen";
		/// <summary>
		/// Milliseconds handed to FullLock in OperatorLoggedOut and AddNewOperator, 10,000 ms being
		/// ten seconds.
		/// </summary>
		private	const			int			LOCK_TIMEOUT	=	10000;	// Resource lock - 10 seconds

		/// <summary>
		/// ID of the signed-in operator, -1 until set. YouAreFired removes this ID, and
		/// AddChatSegment compares segment operators against it and uses its login when building
		/// new chats.
		/// </summary>
		public					int			m_nAccountID		=	-1;
		/// <summary>
		/// The account name and ID are copied into every Site and GuiOperator this class creates.
		/// </summary>
		public					string		m_sAccountName		=	"FenvaLio";
		public					int			m_nOperatorID		=	-1;
		/// <summary>
		/// Maps a site ID (int) to its GuiSiteManager. Sessions, pages and queues are reached only
		/// through these managers.
		/// </summary>
		private					Hashtable	m_htSiteMgrs		=	new Hashtable();
		/// <summary>
		/// Maps an operator ID to its GuiOperator. AddNewOperator is the only method here that adds
		/// entries, and it runs during status syncs.
		/// </summary>
		private					Hashtable	m_htOperators		=	new Hashtable();
		/// <summary>
		/// Maps a chat ID to its GuiChat. Entries are added only by AddChatSegment on a queued
		/// session request and removed on DeleteSession or a full clear.
		/// </summary>
		private					Hashtable	m_htChats			=	new Hashtable();
		private					string		m_sWebSvcUrl		=	"http://www.webservice.example";
		/// <summary>
		/// Passed to each new GuiSiteSession. It starts true and OperatorLoggedOut sets it back to
		/// true.
		/// </summary>
		private					bool		m_bFirstSync		=	true;

		/// <summary>
		/// Identifies this client to the web service in both the SyncLiveData and the
		/// GetChatIDsFromBrowserCookie calls.
		/// </summary>
		private					Guid		m_GuiGuid			=	Guid.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public GuiDataManager()
		{
		}
		#endregion

		#region Public Properties

		public Guid GuiGuid
		{
			get { return m_GuiGuid; }
			set { m_GuiGuid = value; }
		}

		/// <summary>
		/// Both web service proxies read this URL at call time, so a change takes effect on the
		/// next sync or cookie lookup.
		/// </summary>
		public string WebSvcUrl
		{
			get
			{
				string		sRet = null;
				lock( m_sWebSvcUrl )
				{
					sRet = m_sWebSvcUrl;
				}
				return sRet;
			}
			set
			{
				lock( m_sWebSvcUrl )
				{
					m_sWebSvcUrl = value;
				}
			}
		}

		/// <summary>
		/// GET/SET OperatorID
		/// </summary>
		public int OperatorID
		{
			get { return m_nOperatorID; }
			set { m_nOperatorID = value; }
		}

		/// <summary>
		/// GET/SET AccountID
		/// </summary>
		public int AccountID
		{
			get { return m_nAccountID; }
			set { m_nAccountID = value; }
		}

		/// <summary>
		/// GET/SET AccountName
		/// </summary>
		public string AccountName
		{
			get
			{
				string		sRet = null;
				lock( m_sAccountName )
				{
					sRet = m_sAccountName;
				}
				return sRet;
			}
			set
			{
				lock( m_sAccountName )
				{
					m_sAccountName = value;
				}
			}
		}
		/// <summary>
		/// Builds a new list of each manager's Site under the site lock, so callers can enumerate
		/// it after the lock is released. The Site objects themselves are shared, not copied.
		/// </summary>
		public ArrayList Sites
		{
			get
			{
				ArrayList		arRet	=	new ArrayList();
				GuiSiteManager	sm;

				lock( m_htSiteMgrs.SyncRoot )
				{
					foreach( DictionaryEntry de in m_htSiteMgrs )
					{
						sm = (GuiSiteManager)de.Value;
						arRet.Add( sm.GetSite() );
					}
				}
				return arRet;
			}
		}
		/// <summary>
		/// Flattens every site's ChatQueues into one list, in Hashtable order, which is unspecified
		/// and not sorted.
		/// </summary>
		public ArrayList ChatQueues
		{
			get
			{
				ArrayList		arRet	=	new ArrayList();
				GuiSiteManager	sm;
				Site			s;

				lock( m_htSiteMgrs.SyncRoot )
				{
					foreach( DictionaryEntry de in m_htSiteMgrs )
					{
						sm = (GuiSiteManager)de.Value;
						s = sm.GetSite();
						foreach( ChatQueue q in s.ChatQueues )
							arRet.Add( q );
					}
				}
				return arRet;
			}
		}
		/// <summary>
		/// Snapshot of the operator values. Entries are typed as Operator here although the table
		/// is filled with GuiOperator objects.
		/// </summary>
		public ArrayList Operators
		{
			get
			{
				ArrayList		arRet	=	new ArrayList();

				lock( m_htOperators.SyncRoot )
				{
					foreach( Operator op in m_htOperators.Values )
						arRet.Add( op );
				}
				return arRet;
			}
		}
		/// <summary>
		/// Reads Count without taking the site lock.
		/// </summary>
		public int SiteCount
		{
			get { return this.m_htSiteMgrs.Count; }
		}
		#endregion

		#region Main Functionality

		/// <summary>
		/// Returns the manager's Queues for a known site, or the empty new list when nSiteID has no
		/// manager. The Hashtable indexer gives null for a missing key, so the cast does not throw.
		/// </summary>
		public ArrayList GetChatQueuesBySite( int nSiteID )
		{
			ArrayList			arRet = new ArrayList();
			GuiSiteManager		sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				sm = (GuiSiteManager)this.m_htSiteMgrs[nSiteID];
				if (sm != null)
					arRet = sm.Queues;
			}
			return arRet;
		}

		#region Public Methods

		/// <summary>
		/// Clears all the queues and their sessions and also the array of operators.
		/// </summary>
		public void OperatorLoggedOut()
		{
			// Locks this object through FullLock with the ten-second timeout. The tables are
			// cleared and m_bFirstSync reset only when IsLocked is true, yet Unlock runs in both
			// cases. Resetting m_bFirstSync means sessions created after the next sign-in receive
			// true again.
			FullLock	r = new FullLock(
										"GuiDataManager.OperatorLoggedOut()", 
											true, true, false, LOCK_TIMEOUT,
												new object[] { this } );
			if ( r.IsLocked == true )
			{
				m_bFirstSync = true;
				this.m_htSiteMgrs.Clear();
				this.m_htOperators.Clear();
				this.m_htChats.Clear();
			}
			r.Unlock();
		}

		/// <summary>
		/// Gets the number of chats that have not been accepted yet.
		/// </summary>
		/// <returns></returns>
		public int GetWaitingChatCount()
		{
			int			nRet	=	0;
			// Walks every chat under the chat lock; a chat counts when BeenAccepted is false.
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					if ( gc.BeenAccepted == false )
						nRet++;
			}
			return nRet;
		}

		/// <summary>
		/// Gets the number of chats that have been accepted.
		/// </summary>
		/// <returns></returns>
		public int GetAcceptedChatCount()
		{
			int			nRet	=	0;
			// Mirror of GetWaitingChatCount; a chat counts when BeenAccepted is true.
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					if ( gc.BeenAccepted == true )
						nRet++;
			}
			return nRet;
		}

		/// <summary>
		/// Retrieves a list of all chat session in the system available to the operator.
		/// </summary>
		/// <returns></returns>
		public ArrayList GetAllChats()
		{
			ArrayList		arRet	=	new ArrayList();
			// Chats whose SessionGuid is Guid.Empty are left out, so this can return fewer items
			// than the chat table holds.
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					if ( Guid.Empty != gc.SessionGuid )
						arRet.Add( gc );
			}
			return arRet;
		}

		/// <summary>
		/// op.OperatorID is read once per chat, so a null op throws only when at least one chat
		/// exists.
		/// </summary>
		public ArrayList GetActiveChats( Operator op )
		{
			ArrayList		arRet	=	new ArrayList();
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					if ( gc.ParticipatingOperatorsIDs.Contains( op.OperatorID ) == true )
						arRet.Add( gc );
			}
			return arRet;
		}

		public GuiChat GetChatFromSession( Guid guidSession )
		{
			GuiChat		gcRet	=	null;
			// Linear scan in which the first chat whose SessionGuid equals guidSession wins; the
			// result is null if none matches. Passing Guid.Empty matches chats that have no
			// session.
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					if ( gc.SessionGuid == guidSession )
					{
						gcRet = gc;
						break;
					}
			}
			return gcRet;
		}

		public int NumOperatorActiveChats( int nOperatorID )
		{
			int				nRet	=	0;

			// The inner break stops at the first match, so each chat adds at most one even if the
			// ID is listed twice among its participants. Example: chats A {3,7}, B {7} and C {4}
			// with nOperatorID 7 give 2.
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					foreach( int i in gc.ParticipatingOperatorsIDs )
						if ( nOperatorID == i )
						{
							nRet++;
							break;
						}
			}
			return nRet;
		}

		public GuiChat GetLongestWaitingUnacceptedChat()
		{
			GuiChat			gcRet	=	null;
			// Keeps the unaccepted chat with the smallest ChatTimestamp. On equal timestamps the
			// first one met wins, and Hashtable order decides which that is. The result is null
			// when every chat is accepted or none exist.
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					if ( gc.BeenAccepted == false )
						if ( gcRet == null || gcRet.ChatTimestamp > gc.ChatTimestamp )
							gcRet = gc;
			}
			return gcRet;
		}

		public ArrayList GetWaitingUnacceptedChats()
		{
			ArrayList		arRet	=	new ArrayList();
			lock( m_htChats.SyncRoot )
			{
				foreach( GuiChat gc in m_htChats.Values )
					if ( gc.BeenAccepted == false )
						arRet.Add( gc );
			}
			return arRet;
		}

		/// <summary>
		/// Gets the pointer to the operator object in the hashtable using the operator's login name.
		/// </summary>
		/// <param name="sLogin">Login name</param>
		/// <returns>The operator object on success, otherwise null.</returns>
		public GuiOperator GetOperatorByLogin( string sLogin )
		{
			GuiOperator		op	=	null;
			// Compares logins with string ==, which is ordinal and case-sensitive, scanning all
			// operators.
			lock( m_htOperators.SyncRoot )
			{
				foreach( GuiOperator go in m_htOperators.Values )
					if ( go.OperatorLogin == sLogin )
					{
						op = go;
						break;
					}
			}
			return op;
		}

		/// <summary>
		/// Gets the pointer to the operator object in the hashtable using the id.
		/// </summary>
		/// <param name="nOperatorID"></param>
		/// <returns>The operator object on success, otherwise null.</returns>
		public GuiOperator GetOperator( int nOperatorID )
		{
			GuiOperator		op	=	null;
			lock( m_htOperators.SyncRoot )
			{
				// The 'as' cast gives null both for a missing ID and for an entry that is not a
				// GuiOperator.
				op = m_htOperators[ nOperatorID ] as GuiOperator;
			}
			return op;
		}

		public string GetOperatorLogin( int nOperatorID )
		{
			string		sOpLogin;
			GuiOperator	op	=	null;
			lock( m_htOperators.SyncRoot )
			{
				// Unlike GetOperator, an unknown ID throws ArgumentException here. AddChatSegment
				// calls this for the current operator when it builds a new chat.
				op = m_htOperators[ nOperatorID ] as GuiOperator;
				if ( op == null )
					throw new ArgumentException( "Invalid operator ID" + nOperatorID, "nOperatorID" );
				sOpLogin = op.OperatorLogin;
			}
			return sOpLogin;
		}

		public string GetSiteName( int nSiteID )
		{
			// Scans the managers comparing SiteID rather than indexing by key. It returns the
			// empty string, not null, when no manager has the site ID.
			string			sRet	=	"";
			GuiSiteManager	sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				foreach( DictionaryEntry de in m_htSiteMgrs )
				{
					sm = (GuiSiteManager)de.Value;
					if ( nSiteID.Equals( sm.SiteID ) )
					{
						sRet = sm.SiteName;
						break;
					}
				}
			}
			return sRet;
		}

		/// <summary>
		/// Clears all site managers and other Gui data.  Does not logout operator.
		/// AKA Clear Data
		/// </summary>
		public void ClearAllData()
		{
			// Locks the whole object rather than each table's SyncRoot. It leaves m_bFirstSync and
			// the operator and account IDs unchanged, so the signed-in operator stays set.
			lock( this )
			{
				this.m_htSiteMgrs.Clear();
				this.m_htOperators.Clear();
				this.m_htChats.Clear();
			}
		}

		/// <summary>
		/// Convenience overload: it raises DataSynced (bCallSyncEvent true) and treats the data as
		/// not first-time. The counts and lists reach callers only through the event args.
		/// </summary>
		public void SyncLiveData( DataSet dsSyncData )
		{
			int			nSessionsUpdated;
			int			nNewSessions;
			int			nPagesUpdated;
			ArrayList	arNewOperators	=	new ArrayList();
			ArrayList	arOperatorsUpdated	=	new ArrayList();
			ArrayList	arOperatorsDeleted = new ArrayList();
			ArrayList	arChatsUpdated = new ArrayList();
			ArrayList	arAdminUpdated = new ArrayList();

			SyncLiveData( dsSyncData, true, false, out nSessionsUpdated, out nNewSessions, out nPagesUpdated,
							ref arNewOperators, ref arOperatorsUpdated, ref arOperatorsDeleted, 
									ref arChatsUpdated, ref arAdminUpdated );
		}

        /// <summary>
        /// Full form: the caller supplies the result lists by ref, and they are filled in place.
        /// bFirstTime suppresses kill requests and lets transfer segments replay regardless of the
        /// chat's status.
        /// </summary>
        public void SyncLiveData(DataSet dsSyncData, bool bCallSyncEvent, bool bFirstTime, 
                        out int nSessionsUpdated, out int nNewSessions, out int nPagesUpdated, 
                        ref ArrayList arNewOperators, ref ArrayList arOperatorsUpdated, 
                        ref ArrayList arOperatorsDeleted, ref ArrayList arChatsUpdated, 
                        ref ArrayList arAdminUpdated)
		{
			// The out counts start at zero so they are defined even when dsSyncData is null or the
			// fired table short-circuits the update.
			nSessionsUpdated = 0;
			nNewSessions = 0;
			nPagesUpdated = 0;

			StringCollection	scTimeoutSites	= null;

			Trace.WriteLine( "GuiDataManager.SyncLiveData() - " );
			if ( dsSyncData != null )
			{
				// A non-null "You'reFired!" table, whatever its rows, replaces the whole update.
				// Only the current operator is removed, and every other table in the set is
				// ignored.
				DataTable			dtFired	= dsSyncData.Tables["You'reFired!"];

				if ( dtFired != null )
					this.YouAreFired( dtFired, ref arOperatorsDeleted );
				else
				{
					// Sessions are applied before pages and chat segments because AddNewPage and
					// AddChatSegment look sessions up by GUID. A page for a session not yet known
					// is only traced and dropped.
					this.UpdateSessions( dsSyncData.Tables[ "sessions" ], bFirstTime, ref nSessionsUpdated, ref nNewSessions );
					this.UpdatePages( dsSyncData.Tables[ "pages" ], ref nPagesUpdated );
					this.UpdateChatSegments( dsSyncData.Tables[ "chatSegments" ], ref arChatsUpdated, bFirstTime );

					// find new operators - we don't know about
					this.OperatorStatusUpdate( dsSyncData.Tables[ "OperatorStatusUpdate" ],
														ref arNewOperators,
															ref arOperatorsUpdated, ref arOperatorsDeleted );

					// Currently only showing Visitor Typing
					this.LoadChatDetails( dsSyncData.Tables[ "ChatDetails" ] );

					this.LoadChatSurveys( dsSyncData.Tables[ "ChatSurveys" ] ); 

					// Null unless the LicenseTimeout table has rows. In that case it lists every
					// site name, and each of those sites is marked not validated.
					scTimeoutSites = this.LicenseTimeout( dsSyncData.Tables[ "LicenseTimeout" ] );
				}
			}
			// The event is raised even for a null dataset, carrying zero counts, the lists as
			// passed in and a null IMSegments. The IMSegments table is handed over without being
			// read here.
			if ( bCallSyncEvent == true )
				OnDataSynced( new DataManagerEventArgs( nSessionsUpdated, nNewSessions, nPagesUpdated, 
															arNewOperators, arOperatorsUpdated, arOperatorsDeleted, 
																arChatsUpdated, arAdminUpdated,
																	dsSyncData != null ? dsSyncData.Tables[ "IMSegments" ] : null, scTimeoutSites ) );
		}

		#region Synchronize Methods
		#region Chat Segments
		/// <summary>
		/// Each row becomes one segment. A chat touched by several rows appears once in
		/// arChatsUpdated thanks to the Contains check, and rows that yield no chat are skipped.
		/// </summary>
		private void UpdateChatSegments( DataTable dtChatSegments, 
											ref ArrayList arChatsUpdated, bool bFirstTime )
		{
			GuiChat		gchat;
			if ( dtChatSegments != null && dtChatSegments.Rows.Count > 0 )
			{
				Trace.WriteLine( "   segments: " + dtChatSegments.Rows.Count.ToString() );

				foreach ( DataRow row in dtChatSegments.Rows )
				{
					gchat = this.AddChatSegment( row, bFirstTime );
					if ( gchat != null )
					{
						if ( arChatsUpdated.Contains( gchat ) == false )
							arChatsUpdated.Add( gchat );
					}
				}
			}
		}
		#endregion Chat Segments

		#region Pages
		/// <summary>
		/// nPagessUpdated counts rows whose session was found; AddNewPage returns 0 when it cannot
		/// find the session.
		/// </summary>
		private void UpdatePages( DataTable dtPages, ref int nPagessUpdated )
		{
			if ( dtPages != null && dtPages.Rows.Count > 0 )
			{
				Trace.WriteLine( "   num pages: " + dtPages.Rows.Count.ToString() );
							
				int			nSiteID;
				foreach ( DataRow row in dtPages.Rows )
				{
					nSiteID = this.AddNewPage( row );
					if ( nSiteID != 0 )
						nPagessUpdated++;
				}
			}
		}
		#endregion Pages

		#region Sessions
		/// <summary>
		/// Every row raises nSessionsUpdated, including rows whose state matches none of the
		/// branches below and kill rows skipped on the first sync.
		/// </summary>
		private void UpdateSessions( DataTable dtSessions, bool bFirstTime, 
										ref int nSessionsUpdated, ref int nNewSessions )
		{
			if ( dtSessions != null && dtSessions.Rows.Count > 0 )
			{
				Trace.WriteLine( "   num sessions: " + dtSessions.Rows.Count.ToString() );

				string			sIP;
				TimeSpan		tsSessionStartTime;
				DateTime		dtUTCSessionStartTime;
				int				nLocalTS;
				SessionStateType eState;
				int				nSiteID;
				ArrayList		arNewSiteSessions = new ArrayList();
				Guid			guidSession;
			
				for ( int i = 0; i < dtSessions.Rows.Count; i++ ) 
				{
					DataRow row = dtSessions.Rows[i];
					nSessionsUpdated++;
					sIP = (string)row[ "clientIP" ];
			
					tsSessionStartTime = TimeSpan.FromTicks( (long)row[ "sessionStartTime" ] );
					// sessionStartTime holds a signed tick offset added to the current UTC time;
					// for example, -3,000,000,000 ticks is -300 s, a start five minutes before
					// UtcNow. nLocalTS subtracts that from local DateTime.Now and divides by
					// 10,000,000 ticks per second. Both values only feed trace text.
					dtUTCSessionStartTime = System.DateTime.UtcNow + tsSessionStartTime;
					nLocalTS = (int)((DateTime.Now.Ticks - dtUTCSessionStartTime.Ticks) / 10000000);
					eState = (SessionStateType)(int)row[ "sessionState" ];
					nSiteID = (int)row[ "siteID" ];
					guidSession = (Guid)row[ "sessionGuid" ];
			
					// Kill requests are not applied during a first-time sync.
					if ( eState == SessionStateType.KillSessionRequested && bFirstTime == false )
					{
						Trace.WriteLine( "      Kill session:           " + sIP + " - " + nSiteID.ToString() + " - (" + 
							nLocalTS.ToString() + ") " + dtUTCSessionStartTime.ToString() + " - " + guidSession.ToString() );
						this.UpdateSession( nSiteID, guidSession, row );
					}
					else if ( eState == SessionStateType.HasPagesWaiting || eState == SessionStateType.Idle )
					{
						if ( eState == SessionStateType.HasPagesWaiting )
							Trace.WriteLine( "      Disconnect session: " + sIP + " - " + nSiteID.ToString() + " - (" + 
								nLocalTS.ToString() + ") " + dtUTCSessionStartTime.ToString() + " - " + guidSession.ToString() );
						// Both HasPagesWaiting and Idle rows update an existing session or create
						// a new one, and only HasPagesWaiting is traced as a disconnect. Rows in
						// any other state are left untouched.
						if ( SessionExists( nSiteID, guidSession ) == true )
						{
							Trace.WriteLine( "      Session will be updated for: " + nSiteID.ToString() + " - " + guidSession.ToString() );
							this.UpdateSession( nSiteID, guidSession, row );
						}
						else
						{
							Trace.WriteLine( "      Add session:        " + sIP + " - " + nSiteID.ToString() + " - (" + 
								nLocalTS.ToString() + ") " + dtUTCSessionStartTime.ToString() + " - " + guidSession.ToString() );
							// AddNewSession throws for a site with no manager, which ends this
							// loop and the rest of the sync.
							this.AddNewSession( nSiteID, row );
							arNewSiteSessions.Add( nSiteID );
						}
					}
				}
				// One entry is added per new session, so this counts sessions added in this batch,
				// not distinct sites. Example: three new sessions on site 4 give 3.
				nNewSessions = arNewSiteSessions.Count;
			}
		}
		#endregion Sessions
		
		#region ChatDetails
		/// <summary>
		/// Only the visitor-typing flag is applied. Unknown chat IDs are traced and skipped, and an
		/// unchanged flag is neither rewritten nor traced.
		/// </summary>
		private void LoadChatDetails( DataTable dtChatDetails )
		{
			if ( dtChatDetails != null && dtChatDetails.Rows.Count > 0 )
			{
				Trace.WriteLine( "   Received chat details table with " + dtChatDetails.Rows.Count + " rows" );
				int				nChatID;
				bool			bVisitorIsTyping;
				GuiChat			c;
				lock ( this.m_htChats.SyncRoot )
				{
					foreach ( DataRow row in dtChatDetails.Rows )
					{
						nChatID = (int)row[ "chatID" ];
						bVisitorIsTyping = (bool)row[ "aVisitorIsTyping" ];
			
						c = this.m_htChats[nChatID] as GuiChat;
						if ( c == null )
						{
							Trace.WriteLine( "GDM LoadChatDetails() - Unable to load chat details. Can't find chat ID: " + nChatID );
						}
						else if ( c.VisitorIsTyping != bVisitorIsTyping )
						{
							c.VisitorIsTyping = bVisitorIsTyping;
							Trace.WriteLine( "GDM LoadChatDetails() - Chat ID: " + nChatID + 
								(bVisitorIsTyping==true?" visitor is typing":" visitor is NOT typing") );
						}
					}
				}
			}
		}
		#endregion	ChatDetails

		#region You're Fired!

		/// <summary>
		/// Ignores the table's contents and acts on m_nOperatorID. The operator is added to
		/// arOperatorsDeleted only if it was in the table.
		/// </summary>
		private void YouAreFired( DataTable dtFired, ref ArrayList arOperatorsDeleted )
		{
			if ( dtFired != null )
			{
				int		nOpID;
				GuiOperator		go;
				lock ( m_htOperators.SyncRoot )
				{
					nOpID = this.m_nOperatorID;
					go = m_htOperators[ nOpID ] as GuiOperator;
					if ( go != null )
					{
						m_htOperators.Remove( nOpID );
						
						if ( arOperatorsDeleted.Contains( go ) == false )
							arOperatorsDeleted.Add( go );
					}
				}
			}
		}
		#endregion You're Fired

		#region Operator Status Update
		private void DeleteOperators( DataTable dtDeletedOperators, ref ArrayList arOperatorsDeleted )
		{
			if ( dtDeletedOperators != null && dtDeletedOperators.Rows.Count > 0 )
			{
				int					nOpID, nOpIDCol;
				GuiOperator			go;

				lock ( m_htOperators.SyncRoot )
				{
					nOpIDCol = dtDeletedOperators.Columns[ "OperatorID" ].Ordinal;
					foreach( DataRow row in dtDeletedOperators.Rows )
					{
						nOpID = (int)row[nOpIDCol];
						go = m_htOperators[ nOpID ] as GuiOperator;
						if ( go != null )
						{
							m_htOperators.Remove( nOpID );
						
							if ( arOperatorsDeleted.Contains( go ) == false )
								arOperatorsDeleted.Add( go );
						}
					}
				}
			}
		}

		// Looks for new operators, and existing ones that have been updated.
		private void OperatorStatusUpdate( DataTable dtOperatorStatusUpdate, 
											ref ArrayList arNewOperators, 
											ref ArrayList arOperatorsUpdated, 
											ref ArrayList arOperatorsDeleted )
		{
			// Detect offline
			if ( dtOperatorStatusUpdate != null && dtOperatorStatusUpdate.Rows.Count > 0 )
			{
				// Column ordinals are resolved once per table. Columns[name] gives null for a
				// missing column, so reading .Ordinal throws before any row is processed.
				int					nOpIDCol, nOpLoginCol, nIMAvailCol, nAvailCol,
										nPrevAvailCol, nIsAcctAdmCol, 
											nSiteIDCol, nQueueIDCol, nActiveCol,
										nIsSiteAdminCol;
				bool				bGoStatusChg;

				GuiOperator			go		=	null;
				int					nOpID;
				string				sOpLogin;
				bool				bIMAvail, bActive;
				OperatorAvailability	eAvail, ePrevAvail;
				bool				bIsAcctAdmin;
				int					nSiteID, nQueueID;
				bool				bIsSiteAdmin;

				lock ( m_htOperators.SyncRoot )
				{
					nOpIDCol = dtOperatorStatusUpdate.Columns[ "OperatorID" ].Ordinal;
					nOpLoginCol = dtOperatorStatusUpdate.Columns[ "OperatorLogin" ].Ordinal;
					nIMAvailCol = dtOperatorStatusUpdate.Columns[ "IMAvail" ].Ordinal;
					nAvailCol = dtOperatorStatusUpdate.Columns[ "Availability" ].Ordinal;
					nPrevAvailCol = dtOperatorStatusUpdate.Columns[ "PrevAvailability" ].Ordinal;
					nIsAcctAdmCol = dtOperatorStatusUpdate.Columns[ "IsAccountAdmin" ].Ordinal;
					nSiteIDCol = dtOperatorStatusUpdate.Columns[ "SiteID" ].Ordinal;
					nQueueIDCol = dtOperatorStatusUpdate.Columns[ "QueueID" ].Ordinal;
					nActiveCol = dtOperatorStatusUpdate.Columns[ "Active" ].Ordinal;
					nIsSiteAdminCol = dtOperatorStatusUpdate.Columns[ "IsSiteAdmin" ].Ordinal;

					// go caches the operator from the previous row, so consecutive rows for the
					// same ID (one per site or queue) skip the lookup. Example: rows (op 5, site
					// 1, queue -1) then (op 5, site 1, queue 3) fetch op 5 once. The second row
					// only adds queue 3's context or updates its active flag.
					go = null;
					foreach( DataRow row in dtOperatorStatusUpdate.Rows )
					{
						bGoStatusChg = false;
						nOpID = (int)row[nOpIDCol];
						sOpLogin = (string)row[nOpLoginCol];
						bIMAvail = (bool)row[nIMAvailCol];
						eAvail = (OperatorAvailability)(int)row[nAvailCol];
						ePrevAvail = (OperatorAvailability)(int)row[nPrevAvailCol];
						bIsAcctAdmin = (bool)row[nIsAcctAdmCol];

						nSiteID = (int)row[nSiteIDCol];
						nQueueID = (int)row[nQueueIDCol];
						bIsSiteAdmin = (bool)row[nIsSiteAdminCol];

						// might be same operator if multiple queue/sites or updates
						if ( go == null || go.OperatorID != nOpID )
						{
							// GetOrCreateOperator returns the existing operator when the ID is
							// known, so its stored IMAvail and Availability are compared below.
							// The first row of each run always marks a change, so that operator
							// lands in arOperatorsUpdated unless offline.
							go = GetOrCreateOperator( nOpID, sOpLogin, bIMAvail, eAvail, ePrevAvail, bIsAcctAdmin );
							bGoStatusChg = true;
						}

						// for new site SC
						if ( nSiteID != -1 && go.AuthorizedSiteIDs.Contains( nSiteID ) == false )
						{
							go.AddSiteSC( nSiteID, bIsSiteAdmin );
							bGoStatusChg = true;
						}

						// A queue ID of -1 means no queue, and the Active column is read only when
						// a queue is present.
						if ( nQueueID != -1 )
						{
							bActive = (bool)row[nActiveCol];
							// for new queue SC
							if ( go.AuthorizedQueueIDs.Contains( nQueueID ) == false )
							{
								go.AddQueueSC( nSiteID, nQueueID, bIsSiteAdmin, bActive );
								bGoStatusChg = true;
							}
							else // update existing queue SC
							{
								if ( go.UpdateOperatorActiveQueueSCStatus( nSiteID, nQueueID, bActive ) == true )
									bGoStatusChg = true;
							}
						}

						if ( go.IMAvail != bIMAvail )
						{
							go.IMAvail = bIMAvail;
							bGoStatusChg = true;
						}
						if ( go.Availability != eAvail )
						{
							go.Availability = eAvail;
							bGoStatusChg = true;
						}

						// add or update
						if ( OperatorAvailability.Offline == go.Availability )	// offline - delete
						{
							if ( arOperatorsDeleted.Contains( go ) == false )
								arOperatorsDeleted.Add( go );
						}
						else if ( bGoStatusChg == true ) // add or update
						{
							if ( arOperatorsUpdated.Contains( go ) == false )
								arOperatorsUpdated.Add( go );
						}
					}
				}
			}
		}

		/// <summary>
		/// Any row in the table invalidates every known site: each Site's Validated is cleared and
		/// its name is collected for the event's InvalidSites. Only the first cell of the first row
		/// is traced.
		/// </summary>
		private StringCollection LicenseTimeout( DataTable dt )
		{
			StringCollection	sc	=	null;
			if ( dt != null && dt.Rows.Count > 0 )
			{
				lock ( m_htSiteMgrs.SyncRoot )
				{
					Trace.WriteLine( dt.Rows[0][0] as string );
					sc = new StringCollection();
					Site			s;

					foreach( DictionaryEntry de in m_htSiteMgrs )
					{
						s = ((GuiSiteManager)de.Value).GetSite();
						s.Validated = false;
						sc.Add( s.SiteName );
					}
				}
			}
			return sc;
		}
		#endregion Operator Status Update

		#region ChatSurveys
		/// <summary>
		/// Expects to get a table with:	ChatID			int			0
		/// 								SurveyType		int			1: pre, 2: post, 3: offline
		/// 								SurveyItem		string
		/// 								SortOrder		int			
		/// </summary>
		/// <param name="dtChatSurveys"></param>
		private void LoadChatSurveys( DataTable dtChatSurveys )
		{
			// SurveyForm groups the items by survey type, then by chat ID, into a list of item
			// strings. Each type's group is applied to the matching chats while the chat lock is
			// held.
			if ( dtChatSurveys != null && dtChatSurveys.Rows.Count > 0 )
			{
				Trace.WriteLine( "   Received chat survey table with " + dtChatSurveys.Rows.Count + " rows" );
				Hashtable	htChatSurveys;
				lock ( this.m_htChats.SyncRoot )
				{
					htChatSurveys = SurveyForm.LoadChatSurveyItems( dtChatSurveys );
					Trace.WriteLine( "      " + htChatSurveys.Count + " survey types to update" );
					foreach( DictionaryEntry de in htChatSurveys )
						LoadChatSurveyIntoChat( de.Value as Hashtable, (ChatSurveyType)de.Key );	
				}
			}
		}


		/// <summary>
		/// Load the survey questions into the GuiChat chat object for later processing by the operator
		/// </summary>
		/// <param name="htSurveys">Hashtable of the survey questions and their respective chatID</param>
		private void LoadChatSurveyIntoChat( Hashtable htSurveys, ChatSurveyType surveyType )
		{
			// Runs with m_htChats.SyncRoot already held by LoadChatSurveys, so the chat lookup
			// below takes no lock of its own.
			string		sSurveyQuestions;
			int			nChatID;
			GuiChat		gchat;

			foreach( DictionaryEntry de in htSurveys )
			{
				nChatID = (int)de.Key;
				Trace.WriteLine( "         Updating chatID: " + nChatID );
				//get the GuiChat
				gchat = this.m_htChats[nChatID] as GuiChat;
				if ( gchat == null )
				{
					Trace.WriteLine( "         Unable to find chat ID " + nChatID );
				}
				else
				{
					// create the html equivilant
					sSurveyQuestions = "";
					// Items are concatenated in list order with no separator before formatting. A
					// survey type outside the three cases leaves the chat unchanged.
					foreach( String s in de.Value as ArrayList )
						sSurveyQuestions += s;
					// put it in the chat object
					switch( surveyType )
					{
						case ChatSurveyType.PreChat:
							gchat.PreChatSurvey = SurveyForm.FormatSurveyItemsIntoHtmlTable( surveyType, sSurveyQuestions );
							break;
						case ChatSurveyType.PostChat:
							gchat.PostChatSurvey = SurveyForm.FormatSurveyItemsIntoHtmlTable( surveyType, sSurveyQuestions );
							break;
						case ChatSurveyType.Offline:
							gchat.OfflineSurvey = SurveyForm.FormatSurveyItemsIntoHtmlTable( surveyType, sSurveyQuestions );
							break;
					}
				}
			}
		}

		#endregion ChatSurveys
		#endregion Synchronize Methods

		/// <summary>
		///	Adds new segments to our chat objects.
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		private GuiChat AddChatSegment( DataRow row, bool bFirstTime )
		{
			// The locks nest chats first, then operators. GetSession and GetOperatorLogin below
			// take the site and operator locks inside those, so code that needs several of these
			// locks should keep that order.
			GuiChat			gc = null;

			lock ( m_htChats.SyncRoot )
			{
				lock ( m_htOperators.SyncRoot )
				{
					int nChatID = (int)row[ "chatID" ];
					gc = (GuiChat)m_htChats[ nChatID ];

					SegmentAction	eAction		=	(SegmentAction)(int)row[ "segmentAction" ];
					Guid			guidCookie		=	(Guid)row[ "sessionCookie" ];
					object			oTargetQueue = row[ "targetQueue" ];
					object			oTargetOpID		 = row[ "targetOperatorID" ];

					Trace.WriteLine( "GUI - Adding a chat segment to chat ID: " + nChatID );

					// A chat is created only for a SessionRequest segment with a target queue. A
					// request aimed at an operator creates nothing, so the method returns null and
					// the segment is dropped.
					if ( gc == null )
					{
						if ( SegmentAction.SessionRequest == eAction )
						{
							// New queued chat session
							if ( DBNull.Value != oTargetQueue )
							{
								// we assume acctid is going to be the same as for the operator
								GuiSiteSession			gss;
								this.GetSession( guidCookie, out gss );
								
								// GetOperatorLogin throws ArgumentException if the current
								// operator is not in the table. This call sits outside the try
								// below, so that exception leaves the whole sync.
								gc = new GuiChat( GetOperatorLogin(m_nOperatorID), gss, (int)oTargetQueue, nChatID, 
														(string)row["chatName"], (string)row["chatStyle"] );
							
								this.m_htChats.Add( nChatID, gc );
							}
							else if ( DBNull.Value != oTargetOpID ) 
							{
								// New private chat session - for now we don't currently support these
							}
						}
					}

					if ( gc != null )
					{
						// Failures while applying a segment, such as an unknown operator ID, are
						// traced and swallowed. The chat is still returned and reported as
						// updated.
						try
						{
							ChatSegment			seg	=	null;
							seg = gc.AddSegment( row );

							#region Update Chat Availability in Legacy Chats
							// Privacy follows the current operator's own segments. Joining
							// privately marks the chat private, and a later non-private segment
							// from that operator clears it; other operators' segments never change
							// it.
							if ( seg.OperatorID == this.m_nOperatorID && SegmentAction.AddNewOperator == seg.SegmentAction && seg.IsPrivate == true )
								gc.Private = true;
							else if ( seg.OperatorID == this.m_nOperatorID && gc.Private == true && seg.IsPrivate == false )
								gc.Private = false;
							#endregion Update Chat Availability in Legacy Chats

							#region Chat Management Action
							// An accept counts only after a request was seen, or on a first-time
							// sync replaying history. The accepting operator then joins the chat
							// and SwapOwners runs.
							if ( SegmentAction.TransferAccept == seg.SegmentAction ) 
							{
								if ( GuiChatStatus.XfrRequestSent == gc.Status || bFirstTime == true )
								{
									gc.Status = GuiChatStatus.XfrAccepted;

									GuiOperator		op = (GuiOperator)m_htOperators[ seg.OperatorID ];
									if ( op == null )
										throw new ArgumentException( "Invalid operator ID: " + seg.OperatorID, "seg.OperatorID" );
									Trace.WriteLine( "Transfer accepted and operator added to chat" );
									gc.AddParticipant( op, seg.IsPrivate );
									gc.SwapOwners();	 
								}
							}
							else if ( SegmentAction.TransferRequest == seg.SegmentAction ) 
							{
								// A repeated request is ignored unless the sync is first-time.
								if ( GuiChatStatus.XfrRequestSent != gc.Status || bFirstTime == true )
								{
									gc.Status = GuiChatStatus.XfrRequestSent;
									Trace.WriteLine( "Changing statue to XfrRequest" );
								}
							}
							#endregion Chat Management Action

							#region Operator/Session Participation
							else if ( SegmentAction.AddNewInvoker == seg.SegmentAction || 
										SegmentAction.AddNewOperator == seg.SegmentAction ) 
							{
								// Invoker and operator additions both make the segment's operator
								// a participant. The operator must already be in m_htOperators, or
								// the throw lands in the catch below.
								GuiOperator		op = (GuiOperator)m_htOperators[ seg.OperatorID ];
								if ( op == null )
									throw new ArgumentException( "Invalid operator ID: " + seg.OperatorID, "seg.OperatorID" );
								gc.AddParticipant( op, seg.IsPrivate );
							}
							else if ( SegmentAction.RemoveOperator == seg.SegmentAction && seg.SessionCookie == Guid.Empty )
							{
								// Only segments without a session cookie remove an operator.
								gc.RemoveParticipant( seg.OperatorID );
							}
							else if ( SegmentAction.DeleteSession == seg.SegmentAction )
							{
								// The chat leaves the table but is still returned, so it reaches
								// arChatsUpdated with status WaitingToRemoveChat for listeners to
								// act on.
								gc.Status = GuiChatStatus.WaitingToRemoveChat;
								gc.RemoveAllParticipatingOperators();
								m_htChats.Remove( nChatID );
							}
							#endregion Operator/Session Participation
						}
						catch ( Exception e )
						{
							Trace.WriteLine( e.ToString() );
						}
					}
				}
			}
			return gc;
		}

		public string GetQueueName( int nSiteID, int nQueueID )
		{
			// Null, not empty, when the site is unknown; otherwise whatever the manager returns
			// for nQueueID.
			string			sRet = null;
			GuiSiteManager	sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				sm = (GuiSiteManager)m_htSiteMgrs[ nSiteID ];
				if ( sm != null )
					sRet = sm.GetQueueName( nQueueID );
			}
			return sRet;
		}

		public ArrayList GetAllQueues()
		{
			// Same flattening as ChatQueues, but read through each manager's Queues.
			ArrayList		arRet		=	new ArrayList();
			GuiSiteManager	sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				foreach( object oSm in m_htSiteMgrs.Values )
				{
					sm = (GuiSiteManager)oSm;
					foreach( ChatQueue cq in sm.Queues )
						arRet.Add( cq );
				}
			}
			return arRet;
		}
      
		public ArrayList OperatorsInQueue( int nSiteID, int nQueueID, bool bCheckSignedIn )
		{
			// With bCheckSignedIn false, every operator authorized for the queue is returned; with
			// true, only those IsActiveInQueue reports active.
			ArrayList		arRet	=	new ArrayList();
			GuiOperator		op;

			lock( m_htOperators.SyncRoot )
			{
				foreach( DictionaryEntry de in m_htOperators )
				{
					op = (GuiOperator)de.Value;

					if ( op.GetQueueIDs( nSiteID ).Contains( nQueueID ) == true )
						if ( bCheckSignedIn == false || op.IsActiveInQueue( nSiteID, nQueueID ) == true )
							arRet.Add( op );
				}
			}
			return arRet;
		}

		public void AddSiteToSiteMgr( int nSiteID, string sSiteName, bool bValidated )
		{
			string			sMsg	=	null;
			Site			s;
			GuiSiteManager	sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				// The Site and manager are built before the duplicate check. A second call with a
				// known site ID therefore changes nothing, and the existing manager keeps its
				// sessions and queues; the trace line appears only on an actual add.
				s = new Site( nSiteID, sSiteName, this.m_nAccountID, this.m_sAccountName, bValidated );
				sm = new GuiSiteManager( s );

				if ( m_htSiteMgrs.ContainsKey( nSiteID ) == false )
				{
					// Create new SiteManager
					m_htSiteMgrs.Add( s.SiteID, sm );
					sMsg = "   Added - Account: {0} ({1}) - Site: {2} ({3})";
					sMsg = String.Format( sMsg, m_sAccountName, m_nAccountID,
												sSiteName, nSiteID );
				}
				if ( sMsg != null )
					Trace.WriteLine( sMsg );
			}
		}
		
		public bool AddQueueToSiteMgr( int nSiteID, int nQueueID, string sQueueName )
		{
			// An unknown site ID leaves sm null, so sm.GetSite() throws and the catch turns that
			// into false. True means the queue was handed to the manager.
			bool			bRet	=	false;
			try
			{
				GuiSiteManager	sm;
				ChatQueue		q;
				lock( m_htSiteMgrs.SyncRoot )
				{
					sm = (GuiSiteManager)m_htSiteMgrs[ nSiteID ];
					// Queues added here always start with ACDType.NoACD and an empty final
					// argument.
					q = new ChatQueue( sm.GetSite(), nQueueID, sQueueName, ACDType.NoACD, "" );
					sm.AddQueue( q );
					Trace.WriteLine( String.Format( "   Added - SiteID {0} - QueueID: {1} - Description {2}", nSiteID, nQueueID, sQueueName, ACDType.NoACD ));
				}
				bRet = true;
			}
			catch ( Exception e )
			{
				Trace.WriteLine( e.ToString() );
			}
			return bRet;
		}

		/// <summary>
		/// Gets a reference to the current operator, or creates one.
		/// </summary>
		/// <param name="nOperatorID"></param>
		/// <param name="sOperatorLogin"></param>
		/// <param name="bIMAvail"></param>
		/// <param name="eAvail"></param>
		/// <param name="ePrevAvail"></param>
		/// <param name="bIsAcctAdmin"></param>
		/// <returns></returns>
		private GuiOperator GetOrCreateOperator( int nOperatorID, string sOperatorLogin, bool bIMAvail, 
													OperatorAvailability eAvail, OperatorAvailability ePrevAvail, bool bIsAcctAdmin )
		{
			// Delegates to AddNewOperator, which returns the existing operator unchanged when the
			// ID is already present.
			return AddNewOperator( nOperatorID, sOperatorLogin, bIMAvail, eAvail, ePrevAvail, bIsAcctAdmin );
		}

		/// <summary>
		/// Will add newely logged in operator
		/// </summary>
		/// <param name="nOperatorID">Id of the operator to add</param>
		/// <param name="sOperatorLogin">Operator login name</param>
		/// <param name="bIMAvail">Whether currently available for IM</param>
		/// <param name="eAvail">Current availability status</param>
		/// <param name="ePrevAvail">Previous availability status</param>
		/// <param name="bIsAcctAdmin">Whether this is an account admin</param>
		/// <returns>Reference to the new operator</returns>
		public GuiOperator AddNewOperator( int nOperatorID, string sOperatorLogin, bool bIMAvail, 
											OperatorAvailability eAvail, OperatorAvailability ePrevAvail, bool bIsAcctAdmin )
		{
			GuiOperator				op = null;

			// Takes the operator and site-manager locks together through FullLock, because an
			// account admin's security contexts are built from every site and queue. If IsLocked
			// is false nothing is looked up and null is returned, and Unlock runs either way.
			FullLock	r = new FullLock(
										"GuiDataManager.AddNewOperator()", 
											true, true, false, LOCK_TIMEOUT,
												new object[] { this.m_htOperators.SyncRoot,
													this.m_htSiteMgrs.SyncRoot } );
			if ( r.IsLocked == true )
			{
				op = m_htOperators[ nOperatorID ] as GuiOperator;
				if ( op == null )
				{
					// Only new operators are built from the arguments. An existing one keeps its
					// stored availability, login and admin flag.
					op = new GuiOperator( nOperatorID, eAvail, ePrevAvail, bIMAvail, m_nAccountID, m_sAccountName, bIsAcctAdmin, sOperatorLogin );
					m_htOperators.Add( op.OperatorID, op );
					Trace.WriteLine( string.Format( "GDM - AddOperator() - {0} ({1}): {2}", 
														op.OperatorLogin, op.OperatorID.ToString(), 
															op.Online.ToString() ) );
					if ( bIsAcctAdmin == true )
					{
						//add a security context for each site and queue
						foreach( GuiSiteManager gsm in m_htSiteMgrs.Values )
						{
							// An account admin gets a site context for every current site and a
							// queue context for each of its queues, all marked not site-admin and
							// inactive. Sites registered later get no context from this method.
							SiteSecurityContext		ssc = op.AddSiteSC( gsm.SiteID, false );
							foreach ( ChatQueue q in gsm.Queues )
								ssc.AddQueueSC( nOperatorID, q.QueueID, false );	//no, we don't know which queues are active yet
						}
					}
				}

				#region Debug Info
				// The trace logs the argument values, so it also appears when an existing operator
				// was returned.
				string		sMsg	=	"   Account: {0} ({1}) - GuiOperator: {2} ({3}),  Avail/Prev: {4}/{5},  IMAvail: {6}, AcctAdmin: {7}";
				sMsg = String.Format( sMsg, m_sAccountName, m_nAccountID, 
												sOperatorLogin, nOperatorID,
													eAvail, ePrevAvail,
														bIMAvail, bIsAcctAdmin );
				Trace.WriteLine( sMsg );
				#endregion Debug Info
			}
			r.Unlock();

			return op;
		}

		public bool UpdateOperatorActiveQueueStatus( int nOperatorID, int nSiteID, int nQueueID, bool bActive )
		{
			// Returns the operator's own report of whether the active flag changed. An unknown
			// operator throws rather than returning false.
			bool			bRet	=	false;	//no status changed
			GuiOperator		op;
			
			lock( m_htOperators.SyncRoot )
			{
				op = (GuiOperator)m_htOperators[ nOperatorID ];
				if ( op == null )
					throw new ArgumentException( "Invalid operator ID: " + nOperatorID, "nOperatorID" );
				bRet = op.UpdateOperatorActiveQueueSCStatus( nSiteID, nQueueID, bActive );
				if ( bRet == true )
					Trace.WriteLine( String.Format( "GuiDataManager.UpdateOperatorActiveQueueStatus() - OperatorID: {0},  SiteID: {1},  QueueID: {2},  Active: {3}", nOperatorID, nSiteID, nQueueID, bActive ) );
			}

			return bRet;
		}

		public void AddQueueToOperator( int nOperatorID, int nSiteID, int nQueueID, bool bActive )
		{
			GuiOperator		op;
			
			lock( m_htOperators.SyncRoot )
			{
				op = m_htOperators[ nOperatorID ] as GuiOperator;
				if ( op == null )
					throw new ArgumentException( "Invalid operator ID: " + nOperatorID, "nOperatorID" );
				// The site-admin flag comes from the operator's existing context for nSiteID, not
				// from the caller.
				op.AddQueueSC( nSiteID, nQueueID, op.IsSiteAdmin( nSiteID ), bActive );
				Trace.WriteLine( String.Format( "   OperatorID: {0},  SiteID: {1},  QueueID: {2},  Active: {3}", 
														nOperatorID, nSiteID, 
															nQueueID, bActive ) );
			}
		}

		/// <summary>
		/// Retrieves the session with the given GUID from the given site.
		/// </summary>
		/// <returns>True if specified session is found. 
		///			False is not.</returns>
		public bool GetSession( int nSiteID, Guid guidSession, out GuiSiteSession session )
		{
			bool			bRet	=	false;
			GuiSiteManager	sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				// session is set to null before the lookup, so callers can test either the result
				// or the out value.
				session = null;
				sm = (GuiSiteManager)m_htSiteMgrs[ nSiteID ];
				if ( sm.GetSiteSession( guidSession, out session ) )
					bRet = true;
			}
			return bRet;
		}
		public bool GetSession( Guid guidSession, out GuiSiteSession session )
		{
			bool			bRet	=	false;
			GuiSiteManager	sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				// Searches every site manager in Hashtable order and stops at the first one that
				// holds guidSession; session is null when none does.
				session = null;
				foreach( DictionaryEntry de in m_htSiteMgrs )
				{
					sm = de.Value as GuiSiteManager;
					if ( sm != null )
					{
						if ( sm.GetSiteSession( guidSession, out session ) )
						{
							bRet = true;
							break;
						}
					}
				}
			}
			return bRet;
		}

		public bool GetSiteID( Guid guidSession, out int nSiteID )
		{
			bool			bRet	=	false;

			// Same search as the GUID-only GetSession, but returns the found session's SiteID.
			// nSiteID stays 0 when the session is not found.
			nSiteID = 0;

			GuiSiteSession		session;
			GuiSiteManager		sm;

			lock( m_htSiteMgrs.SyncRoot )
			{
				session = null;
				foreach( DictionaryEntry de in m_htSiteMgrs )
				{
					sm = de.Value as GuiSiteManager;
					if ( sm != null )
					{
						if ( sm.GetSiteSession( guidSession, out session ) )
						{
							nSiteID = session.SiteID;
							bRet = true;
							break;
						}

					}
				}
			}
			return bRet;
		}

		public int GetNumPages( int nSiteID, Guid guidSession )
		{
			// Returns 0 when the session is missing. It uses the site-specific GetSession, so
			// nSiteID should name a registered site.
			int				nRet = 0;
			GuiSiteSession	session;
			this.GetSession( nSiteID, guidSession, out session );
			if ( session != null )
				nRet = session.Pages.Count;
			return nRet;
		}

		/// <summary>
		/// Retrieve the site manager object associated with given id
		/// </summary>
		/// <param name="nSiteID"></param>
		/// <param name="sm"></param>
		/// <returns></returns>
		public bool GetSiteManager( int nSiteID, out GuiSiteManager sm )
		{
			// True exactly when a manager is registered for nSiteID; sm is null otherwise.
			bool			bRet	=	false;
			sm = null;
			lock( m_htSiteMgrs.SyncRoot )
			{
				sm = (GuiSiteManager)m_htSiteMgrs[ nSiteID ];
				bRet = sm != null;
			}
			return bRet;
		}

		private void AddNewSession( int nSiteID, DataRow row )
		{
			GuiSiteManager	sm;
			GuiSiteSession	session;
			ArrayList		arChatIDs;

			// Throws for an unknown site. GetChatIDsFromBrowserCookie runs inside this lock, so
			// other site lookups wait for that web service call.
			lock( m_htSiteMgrs.SyncRoot )
			{
				sm = (GuiSiteManager)m_htSiteMgrs[ nSiteID ];
				if ( sm == null )
				{
					Trace.WriteLine( "GuiDataManager.AddNewSession() - Failed to add new session for Site ID: " + nSiteID );
					throw new Exception( "GuiDataManager.AddNewSession() - Failed to add new session for Site ID: " + nSiteID );
				}
				session = new GuiSiteSession( nSiteID, row, m_bFirstSync );

				// add historical chat ids to site session
				arChatIDs = GetChatIDsFromBrowserCookie( session.BrowserGuid );
				// History is attached only when the service returned at least one chat ID.
				// Otherwise the session keeps whatever GuiSiteSession set.
				if ( arChatIDs != null && arChatIDs.Count > 0 )
					session.HistoricalChatIDs = arChatIDs;

				sm.AddNewSiteSession( session ); 
			}
		}

		public ArrayList GetChatIDsFromBrowserCookie( Guid guidBrowserCookie )
		{
			// A fresh proxy is created for each call and pointed at WebSvcUrl.
			global::MachGUI.WebRefOperatorInterface.VelroRenWebService	wSvc	=	
					new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			wSvc.Url = this.WebSvcUrl;

			ArrayList		arRet		= null;
			string			sToLog		= null;
			object[]		nChatIDs	= null;

			try
			{
				Trace.WriteLine( "GuiDataManager.GetChatIDsFromBrowserCookie() - " );
				// The service's string result lands in sToLog, and any non-null text is logged
				// below as an error, even after a successful call.
				sToLog = wSvc.GetChatIDsFromBrowserCookie( this.m_GuiGuid, guidBrowserCookie, out nChatIDs );
				if ( nChatIDs != null )
				{
					arRet = new ArrayList();
					// Each returned object is unboxed to int. A null array leaves the result null,
					// as does any failure caught below.
					foreach( int i in nChatIDs )
						arRet.Add( i );
				}

			}
			catch( System.Web.Services.Protocols.SoapException soapex )
			{
				// Each catch builds its own message and logs it under its own event ID (1100 SOAP,
				// 1101 web, 1103 other). Because sToLog is then non-null, the message is logged a
				// second time under 1102 below.
				sToLog = "GuiDataManager.GetChatIDsFromBrowserCookie() - The web service failed using URL:\r\n" + 
					wSvc.Url + 
					"\r\n\r\nSoapException:\r\n" + 
					wSvc.Url + "\r\n" + 
					soapex.ToString();
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1100 );
				Trace.WriteLine( sToLog );
			}
			catch( System.Net.WebException webex )
			{
				sToLog = "GuiDataManager.GetChatIDsFromBrowserCookie() - The web service failed using URL:\r\n" + 
							wSvc.Url + 
							"\r\n\r\nWebException:\r\n" + 
							webex.ToString();
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1101 );
				Trace.WriteLine( sToLog );
			}
			catch ( Exception e )
			{
				sToLog = "GuiDataManager.GetChatIDsFromBrowserCookie() - " + "\r\n\r\nException:\r\n" + e.ToString();
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1103 );
				Trace.WriteLine( sToLog );
			}

			if ( sToLog != null )
			{
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1102 );
				Trace.WriteLine( sToLog );
			}

			return arRet;
		}

		private void UpdateSession( int nSiteID, Guid guidSession, DataRow row )
		{
			GuiSiteManager	sm;

			// Throws ApplicationException when the site has no manager. Otherwise the manager
			// updates the session matching guidSession from row.
			lock( m_htSiteMgrs.SyncRoot )
			{
				sm = (GuiSiteManager)m_htSiteMgrs[ nSiteID ];
				if ( sm == null )
					throw new ApplicationException( "Failed to find the SiteID handed to us by IIS in our site list!" );
				sm.UpdateSiteSession( guidSession, row );
			}
		}

		/// <summary>
		/// Check to see if the session with given GUID exists.
		/// </summary>
		/// <returns>True if specified session is found. 
		///			False is not.</returns>
		private bool SessionExists( int nSiteID, Guid guidSession )
		{
			bool			bRet	=	false;
			object			objSm;
			GuiSiteManager	sm;

			// An unknown site gives false rather than throwing. UpdateSessions then falls through
			// to AddNewSession, which throws for that site.
			lock( m_htSiteMgrs.SyncRoot )
			{
				objSm = m_htSiteMgrs[ nSiteID ];
				if ( objSm != null )
				{
					sm = (GuiSiteManager)objSm;
					bRet = sm.SiteSessionExists( guidSession );
				}
			}
			return bRet;
		}

		// return SiteID
		private int AddNewPage( DataRow row )
		{
			// Finds the session across all sites by its GUID and returns its SiteID, or 0 when no
			// site knows the session; UpdatePages counts the non-zero results.
			int		nRet		=	0;
			Guid		guidSessionToAdd	=	(Guid)row[ "sessionGuid" ];
			GuiSiteSession	gss;

			if ( this.GetSession( guidSessionToAdd, out gss ) == true )
			{// This session was initialized - normal
				gss.GuiAddPage( guidSessionToAdd, row );
				nRet = gss.SiteID;
			}
			else
				Trace.WriteLine( "ERROE: GuiDataManager.AddNewPage() - Unable to add a new page. Session was not found for session Guid: " + guidSessionToAdd );

			return nRet;
		}
		#endregion
		#endregion Main Functionality

		#region Event Handlers

		#region Sites Updates
		protected virtual void OnSiteRemoved(DataManagerEventArgs e)
		{
			// Raises SiteRemoved only when at least one handler is attached.
			if (SiteRemoved != null)
				SiteRemoved(this, e);
		}
		public event SiteRemovedEventHandler SiteRemoved;
		#endregion Sites Updates

		#region Data Syncs

		protected virtual void OnDataSynced(DataManagerEventArgs e)
		{
			// Raises DataSynced when a handler is attached. Handlers run on the thread that called
			// SyncLiveData.
			if (DataSynced != null)
				DataSynced(this, e);
		}
		public event DataSyncedEventHandler DataSynced;

		#region OnSyncLiveData
		/// <summary>
		/// Matches the EventHandler signature, so it can be wired to any event source. It fetches a
		/// sync DataSet for GuiGuid and applies it through the one-argument SyncLiveData, which
		/// raises DataSynced.
		/// </summary>
		public void OnSyncLiveData(object sender, EventArgs e)
		{
			global::MachGUI.WebRefOperatorInterface.VelroRenWebService	wSvc	=	
				new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			wSvc.Url = this.WebSvcUrl;

			string				sToLog = null;

			DataSet				ds;

			try
			{
				Trace.WriteLine( "GuiDataManager.OnSyncLiveData() - " );
				// A null dataset is traced together with the service's message, and nothing is
				// applied. A non-null sToLog is still logged as an error below.
				ds = wSvc.SyncLiveData( this.GuiGuid, out sToLog );
				if ( ds == null )
					Trace.WriteLine( "VelroRenWebService.SyncLiveData() - Returned a null dataset:\r\n" + sToLog );
				else
					SyncLiveData( ds );

			}
			catch( System.Web.Services.Protocols.SoapException soapex )
			{
				// SyncLiveData runs inside the try, so exceptions thrown while applying the data
				// also reach these catches. Example: a session row for an unregistered site lands
				// in the general catch and is logged under 1103 and then 1102.
				sToLog = "GuiDataManager.OnSyncLiveData() - The web service failed using URL:\r\n" + 
					wSvc.Url + 
					"\r\n\r\nSoapException:\r\n" + 
					wSvc.Url + "\r\n" + 
					soapex.ToString();
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1100 );
				Trace.WriteLine( sToLog );
			}
			catch( System.Net.WebException webex )
			{
				sToLog = "GuiDataManager.OnSyncLiveData() - The web service failed using URL:\r\n" + 
							wSvc.Url + 
							"\r\n\r\nWebException:\r\n" + 
							webex.ToString();
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1101 );
				Trace.WriteLine( sToLog );
			}
			catch ( Exception ex )
			{
				sToLog = "GuiDataManager.OnSyncLiveData() - " + "\r\n\r\nException:\r\n" + ex.ToString();
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1103 );
				Trace.WriteLine( sToLog );
			}

			if ( sToLog != null )
			{
				SmartEventLog.WriteEntry( GuiDataManager.EVT_LOG_SOURCE, sToLog, EventLogEntryType.Error, 1102 );
				Trace.WriteLine( sToLog );
			}
		}
		#endregion On Sync Live Data
		#endregion Data Syncs

		#endregion Event Handlers

		#region Event Args Classes

		 /// <summary>
		 /// Results of one sync. The lists are the same instances SyncLiveData filled, so handlers
		 /// see that call's changes, and InvalidSites is null unless a license timeout arrived.
		 /// </summary>
		 public class DataManagerEventArgs : EventArgs
		{
			public readonly int SessionsUpdated;
			public readonly int PagesUpdated;
			public readonly ArrayList ChatsUpdated;
			public readonly int NewSessions;
			public readonly ArrayList AdminUpdated;
			public readonly ArrayList NewOperators;
			public readonly ArrayList OperatorsUpdated;
			public readonly ArrayList OperatorsDeleted;
			public readonly DataTable IMSegments;
			public readonly System.Collections.Specialized.StringCollection InvalidSites;

			public DataManagerEventArgs( int nSessionsUpdated, int nNewSessions, int nPagesUpdated, 
											ArrayList arNewOperators, ArrayList arOperatorsUpdated, ArrayList arOperatorsDeleted,
												ArrayList arChatsUpdated, ArrayList arAdminUpdated,
													DataTable dtIMSegments, StringCollection scInvalidSites ) 
			{
				// The constructor takes new sessions second, between sessions and pages, and
				// SyncLiveData passes its values in exactly that order.
				this.SessionsUpdated = nSessionsUpdated;
				this.PagesUpdated = nPagesUpdated;
				this.ChatsUpdated = arChatsUpdated;
				this.NewSessions = nNewSessions;
				this.AdminUpdated = arAdminUpdated;
				this.NewOperators = arNewOperators;
				this.OperatorsUpdated = arOperatorsUpdated;
				this.OperatorsDeleted = arOperatorsDeleted;
				this.IMSegments = dtIMSegments;
				this.InvalidSites = scInvalidSites;
			}
		}
		#endregion Event Args Classes
	}
}
