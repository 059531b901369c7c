using System;
using System.Data;
using System.Net;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;    

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// This is the server business objects that maintains state for a GUI client
	/// </summary>
	public sealed class ClientGui
	{
	    /// <summary>
	    /// Enum: ConnectionStateType. indicates the state of the client GUI connection.
	    /// </summary>
		private enum ConnectionStateType
		{
			PendingFirstUDPContact,
			PendingConnection,
			Connected,
			SyncPending,
			Disconnected,
			Deleted
		}

		Hashtable						_sessions;
        ListDictionary                  _visitorsTyping = null;
		ArrayList					 	_pages;
		ArrayList						_chatSegments;
		Operator 						_operator;
		private readonly TimeSpan		SyncPendingInterval;
		private	IPEndPoint				_remoteEndPoint;
		private	readonly Guid			_guiGuid;
		DateTime						_lastUDPClientCheckin;
		private	DateTime				_lastWebMethodClientCheckin;
		private DateTime				_lastHeartBeatSent;
		private	ConnectionStateType		_connectionState;
		private readonly TimeSpan		_connectionInitTimeout;
		private readonly TimeSpan		_connectionInactivityTimeout;
		private readonly TimeSpan		_interval;
		private readonly TimeSpan		_syncMinFrequency;
		private	int						_waitingToSendSync;
        private DataTable               _surveys;

		// client IM related stuff
		ArrayList						_IMSegments;	// holds the text of the last chat sent from the server

		ChatQueue						_chatQueueWithTempSurvey;
		ChatSurveyType					_tempSurveyType;

        private DataTable               _OperatorsOnlineTable = new DataTable("OperatorsOnline");
        private string                  m_sLicenseTimeout = "";

		private bool					_operatorDeleted;
		private GuiDisconnectedEventHandler		_guiDisconnected;


		public ClientGui(ref Operator op, IPEndPoint remoteEndPoint, Guid guiGuid, TimeSpan ConnectionInitTimeout, TimeSpan ConnectionInactivityTimeout, TimeSpan Interval)
		{
			_operator = op;
			_operator.NewChatSegments += new Operator.NewChatSegmentEventHandler( OnNewChatSegments );
            _operator.NotifyClientGuiOfOperatorStatusChange += new Operator.NotifyClientGuiOfOperatorStatusChangeEventHandler( OnNotifyClientGuiOfOperatorStatusChange );

			// don't really need to be atomic....
			_waitingToSendSync				= 0;
			SyncPendingInterval				= TimeSpan.FromSeconds(10);
			_sessions						= new Hashtable();
            _visitorsTyping                 = new ListDictionary();
			_pages							= new ArrayList();
			_chatSegments					= new ArrayList();

			_remoteEndPoint					= remoteEndPoint;
			_guiGuid						= guiGuid;
			_connectionInitTimeout			= ConnectionInitTimeout;
			_connectionInactivityTimeout	= ConnectionInactivityTimeout;
			_interval						= Interval;
			_syncMinFrequency				= Svc.ServerSettings.SyncMinFrequency;

			Svc.SvcOneSecondTimerEvent				+= new Svc.SvcOneSecondTimerEventHandler(OneSecondTimer);

			ConnectionState					= ConnectionStateType.PendingFirstUDPContact;
			_lastWebMethodClientCheckin		= DateTime.MinValue;
			_lastUDPClientCheckin			= DateTime.MinValue;
			// Setting this to now starts the PendingFirstUDPContact init timeout.
			_lastHeartBeatSent				= DateTime.Now;	// this is how we get the timer to start
			_operatorDeleted				= false;

			_IMSegments						= new ArrayList();
			_chatQueueWithTempSurvey		= null;
			_tempSurveyType					= ChatSurveyType.ChatQueue;

			// The site manager answers through SyncClientGuiCallback with its current sessions,
			// and that callback subscribes this GUI to session events.
			Svc.LiveDataManager.RegisterClientGui(op.AuthorizedSiteIDs, new SiteMgr.SyncClientGui( SyncClientGuiCallback) );

			// This first noop gives the console something to answer, which moves the state out of
			// PendingFirstUDPContact.
			Svc.NotificationManager.SendNoop( RemoteEndPoint );
		}
		/// <summary>
		/// The finalizer releases a temp survey that is still attached to a chat queue.
		/// </summary>
		~ClientGui()
		{
			if( null != _chatQueueWithTempSurvey )
				_chatQueueWithTempSurvey.RemoveTempSurvey( _tempSurveyType );
		}

		private DateTime LastHeartBeatSent
		{
			get
			{
				lock(this)
				{
					return _lastHeartBeatSent;
				}
			}
			set
			{
				lock(this)
				{
					_lastHeartBeatSent = value;
				}
			}
		}

		private DateTime LastUDPClientCheckin
		{
			get
			{
				lock(this)
				{
					return _lastUDPClientCheckin;
				}
			}
			set
			{
				lock(this)
				{
					_lastUDPClientCheckin = value;
				}
			}
		}
		private ConnectionStateType ConnectionState
		{
			get
			{
				lock(this)
				{
					return _connectionState;
				}
			}

			set
			{
				lock(this)
				{
					_connectionState = value;
					switch( value )
					{
						case ConnectionStateType.Connected:
							break;
						case ConnectionStateType.PendingConnection:	// this is caused by a udp notification
							break;
						case ConnectionStateType.PendingFirstUDPContact:
							break;
						// Entering SyncPending sends a sync at once and clears the deferred flag,
						// so assigning this state is itself the send. Assigning it again while
						// already pending sends another sync.
						case ConnectionStateType.SyncPending:
							Svc.NotificationManager.SendSync( RemoteEndPoint );	
							WaitingToSendSync = false;
							break;
						// Disconnected unhooks the one-second timer and raises GuiDisconnected,
						// passing this object's handlers so listeners can detach them from the
						// site manager.
						case ConnectionStateType.Disconnected:
							{
								Svc.SvcOneSecondTimerEvent				-= new Svc.SvcOneSecondTimerEventHandler(OneSecondTimer);
								_operator.NewChatSegments -= new Operator.NewChatSegmentEventHandler( OnNewChatSegments );
								_operator.NotifyClientGuiOfOperatorStatusChange -= new Operator.NotifyClientGuiOfOperatorStatusChangeEventHandler( OnNotifyClientGuiOfOperatorStatusChange );
								OnGuiDisconnected( new GuiDisconnectedEventArgs( _guiGuid,
																					new SiteMgr.SessionDataChangedEventHandler( OnSessionDataChanged ),
																					new SiteMgr.SessionNewPageEventHandler( OnSessionNewPage ),
                                                                                    new SiteMgr.SessionVisitorTypingEventHandler( OnSessionVisitorTyping ),
																					_operator ) );
							}
							break;
					}
				}
			}
		}
		private DateTime LastWebMethodClientCheckin
		{
			get
			{
				lock(this)
				{
					return _lastWebMethodClientCheckin;
				}
			}
			set
			{
				lock(this)
				{
					_lastWebMethodClientCheckin = value;
				}
			}
		}
		private bool WaitingToSendSync
		{
			get
			{
				lock(this)
				{
					return 1 == _waitingToSendSync;
				}
			}
			set
			{
				// Exchange keeps the flag as 0 or 1, matching the read in the getter.
				Interlocked.Exchange( ref _waitingToSendSync, value ? 1 : 0 );
			}
		}
		private IPEndPoint RemoteEndPoint
		{
			get
			{
				IPEndPoint remoteEndPoint=null;

				lock(this)
				{
					remoteEndPoint = _remoteEndPoint;
				}
				return remoteEndPoint;
			}
			set
			{
				lock(this)
				{
					_remoteEndPoint = value;
				}
			}
		}

		// GUI disconnected to we need to unregister....
		public event GuiDisconnectedEventHandler GuiDisconnected
		{
			add
			{
				// make this thread safe
				lock(this)
				{
					_guiDisconnected += value;
				}
			}
			remove
			{
				// make this thread safe
				lock(this)
				{
					_guiDisconnected -= value;
				}
			}
		}
		private void OnGuiDisconnected( GuiDisconnectedEventArgs args )
		{
			if( null != _guiDisconnected )
				_guiDisconnected( this, args );
		}
		public delegate void GuiDisconnectedEventHandler( object sender, GuiDisconnectedEventArgs args );
		public sealed class GuiDisconnectedEventArgs : EventArgs
		{
			private	Guid							_guiGuid;
			private	SiteMgr.SessionDataChangedEventHandler	_sessionDataChangedEventHandler;
			private SiteMgr.SessionNewPageEventHandler		_sessionNewPageEventHandler;
            private SiteMgr.SessionVisitorTypingEventHandler _sessionVisitorTypingEventHandler;
			private Operator								_operator;
			internal GuiDisconnectedEventArgs( Guid guiGuid, SiteMgr.SessionDataChangedEventHandler sessionHandler, SiteMgr.SessionNewPageEventHandler pageHandler, SiteMgr.SessionVisitorTypingEventHandler visitorTypingHandler, Operator op )
			{
				_guiGuid							= guiGuid;
				_sessionDataChangedEventHandler		= sessionHandler;
				_sessionNewPageEventHandler			= pageHandler;
                _sessionVisitorTypingEventHandler   = visitorTypingHandler;
				_operator							= op;
			}
			public Guid GuiGuid
			{
				get{ return _guiGuid; }
			}
			public SiteMgr.SessionDataChangedEventHandler SessionDataChangedHandler
			{
				get{ return _sessionDataChangedEventHandler; }
			}
			public SiteMgr.SessionNewPageEventHandler SessionNewPageHandler
			{
				get{ return _sessionNewPageEventHandler; }
            }
            public SiteMgr.SessionVisitorTypingEventHandler SessionVisitorTypingHandler
            {
                get{ return _sessionVisitorTypingEventHandler; }
            }
			public Operator GuiOperator
			{
				get{ return _operator; }
			}
		}
		private void OnSessionDataChanged( object sender, SiteMgr.SessionDataChangedEventArgs args )
		{
			lock(this)
			{
				//
				// Once the GUI is deleted it is no longer connected, stop listening to session changed events
				//
				if( ConnectionStateType.Disconnected != ConnectionState )
				{
					SiteSession sessionFromEvent = args.Session;

					// The table keeps only the first session object per GUID, but every change
					// still asks for a sync.
					if( null == _sessions[ sessionFromEvent.SessionGuid ] )
					{
						//
						// A new session
						//
						_sessions.Add( sessionFromEvent.SessionGuid, sessionFromEvent );
					}

					SendSyncNotification();
				}
				else
				{
					System.Diagnostics.Trace.WriteLine( "We are getting a session changed event but are not in a connected state");
				}
			}
		}
		private void OnSessionVisitorTyping( object sender, SiteMgr.SessionVisitorTypingEventArgs args )
		{
			lock(this)
			{
				//
				// Once the GUI is deleted it is no longer connected, stop listening to session changed events
				//
				if( ConnectionStateType.Disconnected != ConnectionState )
				{
					//
					// figure out if this is a new vistory typing notification..
					//
					bool	bTypingNotificationSent = false;

					// Only a new chat or a change in its typing state triggers a sync; repeats of
					// the same state are ignored.
					object objTyping = _visitorsTyping[args.ChatID];
					if( null == objTyping )
					{
						//
						// A new typing visitor...track it
						//
						_visitorsTyping.Add( args.ChatID, args.Typing );
						bTypingNotificationSent = true;
					}
					else if( (bool)objTyping != args.Typing )
					{
						//
						// Typing state changed, update tracking info
						//
						_visitorsTyping[ args.ChatID ] = args.Typing;
						bTypingNotificationSent = true;
					}
					// else it is a dup

					if( bTypingNotificationSent )
						SendSyncNotification();
				}
				else
				{
					System.Diagnostics.Trace.WriteLine( "We are getting a new request event but are not in a connected state");
				}
			}
   		}
		private void OnSessionNewPage( object sender, SiteMgr.SessionNewPageEventArgs args )
		{
			lock(this)
			{
				//
				// Once the GUI is deleted it is no longer connected, stop listening to new page events
				//
				if( ConnectionStateType.Disconnected != ConnectionState )
				{
					_pages.Add( args.Page );

					SendSyncNotification();
				}
				else
				{
					System.Diagnostics.Trace.WriteLine( "We are getting a new request event but are not in a connected state");
				}
			}
		}
		private void OneSecondTimer( object sender, Svc.SvcOneSecondTimerEventArgs args )
		{
			lock(this)
			{
				switch( ConnectionState )
				{
					case ConnectionStateType.PendingFirstUDPContact:
						// if we haven't received a prime notification in xx time
						// give up on the login
						if( _connectionInitTimeout <= (DateTime.Now - LastHeartBeatSent) )
						{
							System.Diagnostics.Trace.WriteLine( "OneSecondTimer() - PendingFirstUDPContact timed out" );
							// here we aren't stable enough to do a DB call:
							// note: this is just one thread, shared by all clientguis for a site...if we accepted the login and got
							// busy with the dbms we would stop updating sessions....so "do not want to do that" 
							Logout(false);
						}
						break;
					case ConnectionStateType.PendingConnection:
						// we are in the process of logging in, (we've received a gui hello but no prime response
						// we are waiting to see if the other app will respond - note: there is a chance no response
						if( _connectionInitTimeout > (DateTime.Now - LastUDPClientCheckin) )
						{
							System.Diagnostics.Trace.WriteLine( "OneSecondTimer() - PendingConnection sent prime notification" );
							LastHeartBeatSent = DateTime.Now;
							Svc.NotificationManager.SendPrime( RemoteEndPoint );
						}
						else
						{
							//
							// We didn't get a response from the client
							//
							// here we aren't stable enough to do a DB call:
							// note: this is just one thread, shared by all clientguis for a site...if we accepted the login and got
							// busy with the dbms we would stop updating sessions....so "do not want to do that" 
							System.Diagnostics.Trace.WriteLine( "OneSecondTimer() - PendingConnection timed out" );
							Logout(false);
						}
						break;
					case ConnectionStateType.Connected:
						// A deferred sync goes out only after the minimum frequency has passed
						// since the last web check-in, for example 5 s after a poll when that
						// setting is 5 s.
						if( WaitingToSendSync && _syncMinFrequency <= (DateTime.Now - LastWebMethodClientCheckin ) )
						{
							// send sync notification
							ConnectionState		= ConnectionStateType.SyncPending;
							WaitingToSendSync	= false;
						}
						else if( _connectionInactivityTimeout > (DateTime.Now - LastUDPClientCheckin) )
						{
							//
							// send noop
							//
							if( _interval <= (DateTime.Now - LastHeartBeatSent) )
							{
								LastHeartBeatSent = DateTime.Now;
								Svc.NotificationManager.SendNoop( RemoteEndPoint );
							}
						}
						else
						{
							//
							// the inactivity timeout has passed since we last received anything from a client GUI, so clean up the session and log out the client GUI
							//

							System.Diagnostics.Trace.WriteLine( "OneSecondTimer() - Connection timed out after being connected" );
							Logout(true);
						}
						break;
					case ConnectionStateType.SyncPending:
						// we are stuck waiting, waiting
						if( _connectionInactivityTimeout > (DateTime.Now - LastUDPClientCheckin) )
						{
							// While waiting, the sync is repeated every SyncPendingInterval, which
							// is 10 seconds, until the client polls or the inactivity timeout
							// passes.
							if( SyncPendingInterval <= (DateTime.Now - LastHeartBeatSent) )
							{
								LastHeartBeatSent = DateTime.Now;
								Svc.NotificationManager.SendSync( RemoteEndPoint );
							}
						}
						else
						{
							//
							// We lost the client
							//
							System.Diagnostics.Trace.WriteLine( "OneSecondTimer() - Connected timed out during SyncPending" );
							Logout(true);
						}
						break;
					case ConnectionStateType.Deleted:
						// While the operator is deleted, logout happens once the last web check-in
						// is at least two minutes old. It runs without the operator list update.
						if( TimeSpan.FromMinutes(2) <= (DateTime.Now - LastWebMethodClientCheckin) )
							Logout(false);
						break;
				}
			}
		}

		//
		// when we register for a session state change event, we get back a list of sessions
		//
		private void SyncClientGuiCallback( SiteMgr sender, ArrayList sessions )
		{
			lock(this)
			{
				lock( _sessions.SyncRoot )
				{
					lock( _pages.SyncRoot )
					{
                        lock( _visitorsTyping.SyncRoot )
                        {
						    //
						    // register any new sessions along with their pages
						    //
						    foreach( SiteSession session in sessions )
						    {
							    // Add throws on a duplicate session GUID, so any session already
							    // tracked must not appear in the list.
							    _sessions.Add( session.SessionGuid, session );
							    // Each session's pages go just before the current last element
							    // rather than after it; when the list starts empty the first
							    // insert goes at index 0.
							    _pages.InsertRange( ( _pages.Count == 0 )?0:_pages.Count-1, session.Pages );
						    }

						    //
						    // register for any new updates for the authorized sites
						    //
						    sender.SessionDataChanged	+= new SiteMgr.SessionDataChangedEventHandler(OnSessionDataChanged);
						    sender.SessionNewPage		+= new SiteMgr.SessionNewPageEventHandler(OnSessionNewPage);
                            sender.SessionVisitorTyping += new SiteMgr.SessionVisitorTypingEventHandler(OnSessionVisitorTyping);

						    //
						    // register for the client gui disconnect event
						    //
						    _guiDisconnected += sender.GuiDisconnectedDelegate;
                        }
					}
				}
			}
		}

		private void SendSyncNotification()
		{
			lock(this)
			{
				// In pending states nothing is queued, because the GUI receives everything at its
				// next poll. When a sync is too soon after the last check-in, it is deferred to
				// the timer through WaitingToSendSync.
				if( ConnectionStateType.SyncPending == ConnectionState ||
					ConnectionStateType.PendingConnection == ConnectionState ||
					ConnectionStateType.PendingFirstUDPContact == ConnectionState )
				{
					// we are here b/c we receive updated info from an administrator....we send a sync if necessary,
					// if not we wait for the gui to check in, via sync, and then we send the info.
					// so we've done something for nothing.
				}
				else if( _syncMinFrequency	<= (DateTime.Now - LastWebMethodClientCheckin) )
					ConnectionState		= ConnectionStateType.SyncPending;
				else
					WaitingToSendSync	= true;
			}
		}
		private void OnNewChatSegments( object sender, Operator.NewChatSegmentsEventArgs args )
		{
			lock( _chatSegments.SyncRoot )
			{
				foreach( ChatSegment seg in args.Segments )
					_chatSegments.Add( seg );
			}

			LoadChatSurveyItems( args.Surveys );
			SendSyncNotification();
		}

		private void OnNotifyClientGuiOfOperatorStatusChange( object sender, Operator.NotifyClientGuiOfOperatorStatusChangeEventArgs args )
		{
			lock( _OperatorsOnlineTable )
			{
				// When the stored table is empty the incoming table is copied whole, which also
				// brings its schema. Otherwise the rows are copied by column index, so incoming
				// tables must keep the same column order.
				if( 0 == _OperatorsOnlineTable.Rows.Count )
					_OperatorsOnlineTable = args.OperatorStatusTable.Copy();
				else
				{
					foreach( DataRow row in args.OperatorStatusTable.Rows )
					{
						DataRow new_row = _OperatorsOnlineTable.NewRow();

						for( int i = 0; i < row.ItemArray.Length; i++ )
							new_row[i] = row[i];

						_OperatorsOnlineTable.Rows.Add( new_row );
					}
				}

				if( _OperatorsOnlineTable.Rows.Count > 0 )
					System.Diagnostics.Trace.WriteLine( "ClientGui.OnNotifyClientGuiOfOperatorStatusChange() - Notifying " + _operator.OperatorLogin + " of " + _OperatorsOnlineTable.Rows.Count + " rows" );

				SendSyncNotification();
			}
		}

        public void NotifyOperatorOfLicenseTimeout( string s )
        {
            // The lock is taken on the current string object, and this line replaces that object,
            // so later callers lock a different object from earlier ones.
            lock( m_sLicenseTimeout )
            {
                m_sLicenseTimeout = s;
                SendSyncNotification();
            }
        }

		public void LoadChatSurveyItems( DataTable dtSurveys )
		{
			lock(this)
			{
				if( null != dtSurveys )
				{
					if( null == _surveys )
					{
						_surveys = dtSurveys.Copy();
						_surveys.TableName = "ChatSurveys";
					}
					else
					{
						foreach( DataRow row in dtSurveys.Rows )
							_surveys.ImportRow( row );
					}
				}
			}
		}

		// this method is called constantly by the GUI but the data only changes when a chat comes in and generates a new form
		public DataTable GetSurveyForms()
		{
			DataTable dtSurveys = null;
			lock(this)
			{
				if( null != _surveys && _surveys.Rows.Count > 0 )
				{
					// Reading hands over a copy and empties the stored rows, so each form is
					// returned to the GUI once; null means there is nothing new.
					dtSurveys = _surveys.Copy();
					_surveys.Clear();
				}
			}
			return dtSurveys;
		}

		public DataTable GetOperatorsOnlineTable()
		{
			DataTable dtOperatorsOnline = null;

			lock( _OperatorsOnlineTable )
			{
				if( 0 < _OperatorsOnlineTable.Rows.Count )
				{
					// Same one-shot handover: the rows are returned once and then cleared.
					dtOperatorsOnline = _OperatorsOnlineTable.Copy();
					_OperatorsOnlineTable.Clear();
				}
			}

			return dtOperatorsOnline;
		}

		//
		// loads chats and surveys into a newly connected client GUI
		//
		public void LoadChatsToNewClientGui( ArrayList arSegments, DataTable dtSurveys )
		{
			lock( _chatSegments.SyncRoot )
				_chatSegments.InsertRange( ( 0 == _chatSegments.Count )?0:_chatSegments.Count-1, arSegments );

			LoadChatSurveyItems( dtSurveys );
		}
		public void ReportGuiUDPCheckin( IPEndPoint sourceEndPoint )
		{
			lock(this)
			{
				RemoteEndPoint				= sourceEndPoint;

				// The endpoint is refreshed even after disconnect, but check-in times and state
				// change only while still live.
				if( ConnectionStateType.Disconnected != ConnectionState )
				{
					// this condition is reached only after we've received a prime response from the client
					// to our guihello
					if( ConnectionStateType.PendingFirstUDPContact == ConnectionState )
						ConnectionState = ConnectionStateType.PendingConnection;
				LastUDPClientCheckin	= DateTime.Now;
				}
			}
		}

		// the gui has polled and received at least one notification
		public void ReportGuiReceivedNotification()
		{
			lock(this)
			{
				// Any poll that gets a notification marks the GUI Connected, including from
				// SyncPending.
				ConnectionState				= ConnectionStateType.Connected;
				LastWebMethodClientCheckin	= DateTime.Now;
			}
		}

		public void Logout( bool bUpdateOperators )
		{
			// This locks this object and then the operator, the same order the timer uses. The
			// Disconnected state setter takes this object's lock again inside it.
			lock(this)
			lock(_operator)
			{
				_operator.Availability		= OperatorAvailability.Offline;
				ConnectionState				= ConnectionStateType.Disconnected;

				//
				// Update the master operator list
				//
				if( bUpdateOperators )
					Svc.LiveDataManager.UpdateOperators( _operator );
			}
		}

		public void DequeueActivity( out ArrayList sessionUpdates, out ArrayList newPages, out ArrayList newChatSegments, out ArrayList newIMSegments, out DictionaryEntry[] deVisitorsTyping, out bool operatorDeleted, out string licenseTimeout )
		{
			// return a copy of the arrays, clear the array
			sessionUpdates		= null;
			newPages			= null;
			newChatSegments		= null;
			newIMSegments		= null;
            deVisitorsTyping    = null;
			operatorDeleted		= false;
			licenseTimeout      = null;

			// before dequeueing the operator can set something? of course he can - right after!
			lock( _sessions.SyncRoot )
			{
				lock( _pages.SyncRoot )
				{
					lock( _chatSegments.SyncRoot )
					{
						lock( _IMSegments.SyncRoot )
						{
                            lock( _visitorsTyping.SyncRoot )
                            {
                                lock( m_sLicenseTimeout )
                                {
				                    try
				                    {
					                    operatorDeleted		= _operatorDeleted;

					                    // Dequeuing counts as a web method check-in, which
					                    // restarts the minimum sync frequency window.
					                    LastWebMethodClientCheckin	= DateTime.Now;
					                    sessionUpdates				= new ArrayList();
					                    foreach( DictionaryEntry de in _sessions )
						                    sessionUpdates.Add( de.Value );
					
					                    newPages					= _pages.Clone() as ArrayList;
					                    newChatSegments				= _chatSegments.Clone() as ArrayList;
                                        newIMSegments               = _IMSegments.Clone()   as ArrayList;
                                        deVisitorsTyping            = new DictionaryEntry[_visitorsTyping.Count];
                                        _visitorsTyping.CopyTo( deVisitorsTyping, 0 );

					                    _sessions.Clear();
					                    _pages.Clear();
					                    _chatSegments.Clear();
                                        _IMSegments.Clear();
                                        _visitorsTyping.Clear();

                                        // The licence warning is handed over once and then reset
                                        // to empty; an empty string means nothing to report, and
                                        // the out value stays null.
                                        if( m_sLicenseTimeout.Length > 0 )
                                        {
                                            licenseTimeout = m_sLicenseTimeout;
                                            m_sLicenseTimeout = "";
                                        }
                                    }
                                    catch( Exception e )
                                    {
                                        System.Diagnostics.Trace.WriteLine( e.ToString() );
                                    }
                                    finally
                                    {
                                        // The finally block forces the state back to Connected
                                        // even when copying throws, so a pending sync ends
                                        // whenever the GUI dequeues.
                                        ConnectionState             = ConnectionStateType.Connected;
                                    }
                                }
                            }
						}
					}
				}
			}
		}

		public void OperatorDeleted()
		{
			//
			// Just flag the operator as deleted and let the
			// GUI Hartbeat timeout
			//
			lock(this)
            {
				_operator.Deleted();

                // The flag reaches the GUI at its next dequeue; the Deleted state then lets the
                // timer log out without updating operators.
                _operatorDeleted	= true;
                ConnectionState		= ConnectionStateType.Deleted;

				SendSyncNotification();
			}
		}

		public bool AddTempSurveyToChatQueue( int siteID, int queueID, ChatSurveyType type, DataSet tempSurvey )
		{
			bool				bOK = false;

			SiteMgr	siteMgr		= Svc.LiveDataManager[ siteID ];
			if( null == siteMgr )
				throw new ArgumentOutOfRangeException("siteID", siteID, "Specifed site id does not exist");

            ChatQueue chatQueue	= siteMgr.GetChatQueue( queueID );
            if( null == chatQueue )
				throw new ArgumentOutOfRangeException("queueID", queueID, "Specified queue id does not exist");

			// A temp survey of the same type already set on this queue is removed first, so each
			// queue holds only one.
			if( chatQueue == _chatQueueWithTempSurvey && type == _tempSurveyType )
				chatQueue.RemoveTempSurvey( type );

			SurveyForm surveyForm	= new SurveyForm( type, chatQueue.Email, tempSurvey );
            if( chatQueue.AddTempSurvey( type, surveyForm ) )
			{
				_chatQueueWithTempSurvey	= chatQueue;
				_tempSurveyType				= type;
				bOK							= true;
			}

			return bOK;
		}

		public void RemoveTempSurveyFromChatQueue( int siteID, int queueID, ChatSurveyType type )
		{
			SiteMgr	siteMgr		= Svc.LiveDataManager[ siteID ];
			if( null == siteMgr )
				throw new ArgumentOutOfRangeException("siteID", siteID, "Specifed site id does not exist");

            ChatQueue chatQueue	= siteMgr.GetChatQueue( queueID );
            if( null == chatQueue )
				throw new ArgumentOutOfRangeException("queueID", queueID, "Specified queue id does not exist");

			chatQueue.RemoveTempSurvey( type );
		}

		public void AddIMSegment( ChatSegment seg )
		{
			lock(_IMSegments.SyncRoot)
			{
				_IMSegments.Add( seg );
				SendSyncNotification();
			}
		}
        public string LicenseTimeout
        {
            get
            {
                lock( m_sLicenseTimeout )
                    return m_sLicenseTimeout;
            }
        }
		public Guid GuiGuid
		{
			get
			{
				return _guiGuid;
            }
        }
		public string OperatorName
		{
			get
			{
				lock(_operator)
				{
					return _operator.OperatorLogin;
				}
			}
		}
		public Operator LoggedInOperator
		{
			get
			{
				Operator op = null;
				lock(this)
				{
					op = _operator;
				}
					return op;
			}
		}
	}

	/// <summary>
	/// Summary description for ClientGuiMgr.
    /// This class keeps track of every client that connects to the server.
	/// </summary>
	public class ClientGuiMgr
	{
		//
		// Map of GuiGuid -> ClientGuis
		//
        private Hashtable _clientGuiCollection;
		private ClientGui.GuiDisconnectedEventHandler _guiDisconnectedDelegate;

		public ClientGuiMgr()
		{
            _clientGuiCollection	= new Hashtable();
			_guiDisconnectedDelegate = new ClientGui.GuiDisconnectedEventHandler( OnGuiDisconnected );

			// register for the udp notifications
			Svc.NotificationManager.NewNotificationEvent += new NotificationMgr.NewNotificationEventHandler(OnNewUdpNotification);
		}

		public void VerifyClientGui( Guid GuiGuid )
		{
            bool bIsLoggedIn = false;
            lock ( _clientGuiCollection.SyncRoot )
			    bIsLoggedIn =  _clientGuiCollection.ContainsKey( GuiGuid );

            if( !bIsLoggedIn )
				throw new Exception("Client Gui " + GuiGuid.ToString() + " is not logged in");
		}

		public void AddClientGui( ClientGui gui )
		{
			lock( _clientGuiCollection.SyncRoot )
			{
				gui.GuiDisconnected	+= _guiDisconnectedDelegate;
				// Hashtable.Add throws if the GUID is already registered.
				_clientGuiCollection.Add( gui.GuiGuid, gui );

				System.Diagnostics.Trace.WriteLine( "ClientGuiMgr.AddClientGui() - Added operator " + gui.OperatorName + " to GUI " + gui.GuiGuid.ToString() );
			}
		}

        public void NotifyOperatorsOfLicenseTimeout( string s )
        {
            lock ( _clientGuiCollection.SyncRoot )
            {
                foreach ( ClientGui cg in _clientGuiCollection.Values )
                    cg.NotifyOperatorOfLicenseTimeout( s );
            }
        }

		public int NumClientGuisLoggedIn
		{
			get
			{
				int iCounter = 0;
				lock( _clientGuiCollection.SyncRoot )
				{
					iCounter = _clientGuiCollection.Count;
    }
				return iCounter;
			}
		}
        public ClientGui this [ Guid guiGuid ]
		{
			get
			{
				lock( _clientGuiCollection.SyncRoot )
				{
					return _clientGuiCollection[guiGuid] as ClientGui;
				}
			}
		}
		private void OnNewUdpNotification( object sender, NotificationMgr.NewNotificationEventArgs args )
		{
            ClientGui clientGui = null;
            lock ( _clientGuiCollection.SyncRoot )
			{
                clientGui = (ClientGui)_clientGuiCollection [ args.GuiGuid ];
			}
            if (clientGui == null)
				System.Diagnostics.Trace.WriteLine( "ClientGuiMgr.OnNewUdpNotification() - Did not find GUI: " + args.GuiGuid.ToString() );
			else
                clientGui.ReportGuiUDPCheckin( args.SourceEndPoint );
		}
		private void OnGuiDisconnected( object sender, ClientGui.GuiDisconnectedEventArgs args )
        {
            (sender as ClientGui).GuiDisconnected -= _guiDisconnectedDelegate;

            ClientGui clientGui;
            lock ( _clientGuiCollection.SyncRoot )
			{
                clientGui = _clientGuiCollection[args.GuiGuid] as ClientGui;
				if (clientGui != null)
				{
                    _clientGuiCollection.Remove(args.GuiGuid);
					System.Diagnostics.Trace.WriteLine( "ClientGuiMgr.OnGuiDisconnected() - ClientGui " + clientGui.GuiGuid.ToString() + " with operator " + clientGui.OperatorName );
                }
				else
					System.Diagnostics.Trace.WriteLine( "ClientGuiMgr failed to find ClientGui: " + args.GuiGuid.ToString() + " to remove it" );
			}
		}
    }
}
