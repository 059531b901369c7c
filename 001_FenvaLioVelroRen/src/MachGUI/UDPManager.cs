/*
 * Keeps a UDP link between this GUI and a server. It binds a datagram socket from config values,
 * keeps a chain of asynchronous receives going, and drives a one-shot timer. That timer first
 * sends firewall-prime datagrams and, once the server answers, sends heartbeats and watches for
 * server silence. All progress is held in one atomically updated state integer, and the
 * InternalState setter is the only place that raises the public events, synchronously on whichever
 * timer or socket thread made the change. Callers construct the object, which calls Initialize,
 * then call Start with the server endpoint.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;

namespace FenvaLio.VelroRen.MachGUI
{
	public class UDPManager
	{
		public class UDPManagerEventArgs : System.EventArgs
		{
			/// <summary>
			/// Text built in the InternalState setter for the state change that raised the event.
			/// </summary>
			public readonly string Message = "";

			public UDPManagerEventArgs(string sMessage)
			{
				this.Message = sMessage;
			}
		}

		public enum UDPManagerState
		{
			/// <summary>
			/// Stored as an int in m_nStatus so Interlocked can read and swap it; these numbers are
			/// what that field holds.
			/// </summary>
			Uninitialized = 0,
			Initializing = 1,
			Initialized = 2,
			FirewallPrimePending = 3,
			FirewallPrimeFailed = 4,
			Connected = 5,
			ServerTimedOut = 6,
			ServerConnectionClosed = 7,
			SyncPending = 8
		}

		#region Delegates to define the interface of UDPManager events

		/// <summary>
		/// LiveDataToSync carries plain EventArgs; the others carry the message text from the
		/// InternalState setter.
		/// </summary>
		public delegate void ServerTimedOutEventHandler(object sender, UDPManagerEventArgs e);
		public delegate void ServerConnectionClosedEventHandler(object sender, UDPManagerEventArgs e);
		public delegate void FirewallPrimeFailedEventHandler(object sender, UDPManagerEventArgs e);
		public delegate void LiveDataToSyncEventHandler(object sender, System.EventArgs e);
		public delegate void ServerConnectedEventHandler(object sender, UDPManagerEventArgs e);
		public delegate void StatusInitializedEventHandler(object sender, UDPManagerEventArgs e);

		#endregion delegates


		#region Events that the UDPManager class exposes
		
		public event ServerConnectionClosedEventHandler ServerConnectionClosed;
		/// <summary>
		/// Each On method raises its event only when it has subscribers, and each is called only
		/// from the InternalState setter.
		/// </summary>
		protected virtual void OnServerConnectionClosed(UDPManagerEventArgs e)
		{
			if (null != ServerConnectionClosed)
				ServerConnectionClosed(this, e);
		}

		public event ServerTimedOutEventHandler ServerTimedOut;
		protected virtual void OnServerTimedOut(UDPManagerEventArgs e)
		{
			if (null != ServerTimedOut)
				ServerTimedOut(this, e);
		}

		public event LiveDataToSyncEventHandler LiveDataToSync;
		protected virtual void OnLiveDataToSync(EventArgs e)
		{
			if (null != LiveDataToSync)
				LiveDataToSync(this, e);
		}

		public event ServerConnectedEventHandler ServerConnected;
		protected virtual void OnServerConnected(UDPManagerEventArgs e)
		{
			if (null != ServerConnected)
				ServerConnected(this, e);
		}

		public event FirewallPrimeFailedEventHandler FirewallPrimeFailed;
		protected virtual void OnFirewallPrimeFailed(UDPManagerEventArgs e)
		{
			if (null != FirewallPrimeFailed)
				FirewallPrimeFailed(this, e);
		}

		public event StatusInitializedEventHandler StatusInitialized;
		protected virtual void OnStatusInitialized(UDPManagerEventArgs e)
		{
			if (null != StatusInitialized)
				StatusInitialized(this, e);
		}

		#endregion events


		#region Fields and properties

		private string m_sConfigFile;
		private bool m_bTrace = false;

		private System.Timers.ElapsedEventHandler m_PrimeGUIFirewallProc;
		private System.Timers.ElapsedEventHandler m_SendUDPTimerProc;
		/// <summary>
		/// Created once per instance; Initialize binds it only while it has no local endpoint, so a
		/// reinitialization reuses the existing bind and receive loop.
		/// </summary>
		protected Socket m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		protected AsyncCallback m_ReceiveUDPCallback;
		/// <summary>
		/// Shared by every receive: each BeginReceiveFrom is posted from the completion of the
		/// previous one, so one receive is outstanding at a time and each refills this buffer.
		/// </summary>
		protected byte[] m_bufReceive = new byte[512];
		/// <summary>
		/// Replaced by a new Timer in StartTimer; both modes run it one-shot (AutoReset false) at
		/// 1000 ms, and each tick restarts it itself.
		/// </summary>
		private Timer m_Timer = new Timer();
		private int m_nStatus = (int)UDPManagerState.Uninitialized;
		private int m_nPrimeFirewallAttempts = 0;
		/// <summary>
		/// With these defaults, prime datagrams go out about once a second for 10 seconds,
		/// heartbeats follow 30 seconds without a send, and 60 seconds without a server datagram
		/// means timeout.
		/// </summary>
		private TimeSpan m_tsPrimeFirewallTimeoutPeriod = TimeSpan.FromSeconds(10.0);
		private TimeSpan m_tsServerTimeoutPeriod = TimeSpan.FromSeconds(60.0);
		private TimeSpan m_tsHeartbeatInterval = TimeSpan.FromSeconds(30.0);
		/// <summary>
		/// Set in ProcessDatagram for every datagram accepted from the server, unknown commands
		/// included; SendUDPTimerProc measures the timeout from it.
		/// </summary>
		private DateTime m_dtLastServerResponse = DateTime.MinValue;
		private DateTime m_dtLastSendToServer = DateTime.MinValue;
		private DateTime m_dtPrimeFirewallStarted = DateTime.MinValue;
		private Guid m_GUIGuid;
		private int m_nNumUDPSends = 0;
		private bool m_bIgnoreTimeout = true;	// Never take time-outs serious until sign-on succeeds
		/// <summary>
		/// Starts as Any:0, which IsFromServer treats as accepting any sender; Start and each
		/// recognized datagram overwrite it.
		/// </summary>
		private System.Net.IPEndPoint m_iepServer = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
		public string m_sPublishedIP = null;
		
		private UDPManagerState InternalState
		{
			get
			{
				// A compare-exchange that never changes the field is used as an atomic read, so
				// every thread sees the latest state.
				return (UDPManagerState)System.Threading.Interlocked.CompareExchange (ref this.m_nStatus, 0, 0);
			}
			set
			{
				// Exchange returns the previous value, so side effects and events happen only on a
				// real change; setting the same state twice raises nothing.
				UDPManagerState OldState = (UDPManagerState)System.Threading.Interlocked.Exchange (ref this.m_nStatus, (int)value);

				if (OldState != value)
				{
					System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, string.Format ("(UDP TRACE){0}", "UDPManager.InternalState changed from   " + OldState.ToString() + "  to  " + value.ToString()));

					UDPManagerEventArgs args;
					string sMesage;

					switch (value)
					{
						case UDPManagerState.Uninitialized:
							// Entering Uninitialized stops the timer only if the lock on it is
							// obtained.
							FullLock fl = new FullLock ("UDPManager.set_InternalState()", true, true, false, LOCK_TIMEOUT, new object[] { m_Timer });
							if (fl.IsLocked) m_Timer.Stop();
							fl.Unlock();
							break;
						case UDPManagerState.Initializing: break; // Happens when we assume Initializing
						case UDPManagerState.Initialized:
							args = new UDPManagerEventArgs ("Listening for datagrams from server");
							OnStatusInitialized (args);
							break;
						case UDPManagerState.FirewallPrimePending: break; // pointless transition
						case UDPManagerState.FirewallPrimeFailed:
							m_Timer.Stop();
							// A stack trace is written only when the failure follows a Connected
							// state.
							Trace.WriteLineIf (UDPManagerState.Connected == OldState, new StackTrace(true).ToString());
							sMesage = "Failed to connect (firewall prime) to the server after " + this.m_nPrimeFirewallAttempts.ToString() + " attempts";
							args = new UDPManagerEventArgs (sMesage);
							OnFirewallPrimeFailed (args);
							break;
						case UDPManagerState.Connected:
							// ServerConnected is raised only for the step from
							// FirewallPrimePending; the return from SyncPending writes the field
							// directly and never reaches this case.
							if (UDPManagerState.FirewallPrimePending == OldState)
							{
								sMesage = "The server is connected.";
								args = new UDPManagerEventArgs (sMesage);
								OnServerConnected (args);
							}
							break;
						case UDPManagerState.ServerConnectionClosed:
							sMesage = "The server connection has closed.";
							args = new UDPManagerEventArgs (sMesage);
							OnServerConnectionClosed (args);
							break;
						case UDPManagerState.ServerTimedOut:
							sMesage = "The server connection has timed out." + " There has been no response from the server for "
								+ this.m_tsServerTimeoutPeriod.TotalSeconds.ToString() + " seconds.";
							args = new UDPManagerEventArgs (sMesage);
							OnServerTimedOut (args);
							break;
						case UDPManagerState.SyncPending:
							OnLiveDataToSync (new EventArgs());
							// Writes the field directly, not through this setter, so no second
							// event fires; LiveDataToSync subscribers run while State still reads
							// SyncPending.
							System.Threading.Interlocked.Exchange (ref this.m_nStatus, (int)UDPManagerState.Connected);
							break;
					}
				}
			}
		}

		public UDPManagerState State
		{
			get
			{
				return this.InternalState;
			}
		}

		public bool TraceUDP
		{
			get
			{
				return this.m_bTrace;
			}
			set
			{
				this.m_bTrace = value;
			}
		}

		public TimeSpan PrimeFirewallTimeoutPeriod
		{
			get
			{
				return this.m_tsPrimeFirewallTimeoutPeriod;
			}
			set
			{
				this.m_tsPrimeFirewallTimeoutPeriod = value;
			}
		}

		public TimeSpan ServerTimeoutPeriod
		{
			get
			{
				return this.m_tsServerTimeoutPeriod;
			}
			set
			{
				this.m_tsServerTimeoutPeriod = value;
			}
		}

		public Guid GuiGuid
		{
			get
			{
				return this.m_GUIGuid;
			}
			set
			{
				this.m_GUIGuid = value;
			}
		}

		private int TotalDatagramsSent
		{
			get
			{
				return System.Threading.Interlocked.Exchange (ref this.m_nNumUDPSends, this.m_nNumUDPSends);
			}
			set
			{
				System.Threading.Interlocked.Exchange (ref this.m_nNumUDPSends, value);
			}
		}

		public System.Net.IPEndPoint UDPManagerEP
		{
			get
			{
				IPEndPoint iep = null;
				bool bLocalPortOpen = false;

				// Returns null when the lock is not obtained, the socket is unbound, or it has
				// been disposed; SendUDP refuses to send in that case.
				FullLock fl = new FullLock ("UDPManager.get_UDPManagerEP()", true, true, false, LOCK_TIMEOUT, new object[] { this.m_Socket });
				if (fl.IsLocked)
				{
					try
					{
						bLocalPortOpen = null != this.m_Socket.LocalEndPoint;
					}
					catch (System.ObjectDisposedException) {}
					catch (System.NullReferenceException) {}
					catch (System.ArgumentNullException) {}
					if (bLocalPortOpen)
						iep = (IPEndPoint)this.m_Socket.LocalEndPoint;
				}
				fl.Unlock();

				return iep;
			}
		}

		public System.Net.IPEndPoint ServerEP
		{
			get
			{
				IPEndPoint iep = null;
				if (null != this.m_iepServer)
				{
					FullLock fl = new FullLock ("UDPManager.get_ServerEP()", true, true, false, LOCK_TIMEOUT, new object[] { this.m_iepServer });
					if (fl.IsLocked) iep = this.m_iepServer;
					fl.Unlock();
				}

				return iep;
			}
			set
			{
				FullLock fl = new FullLock ("UDPManager.set_ServerEP()", true, true, false, LOCK_TIMEOUT, new object[] { this.m_iepServer });
				// Stores a copy of the given address and port, so later changes to the caller's
				// IPEndPoint object do not reach the stored server endpoint.
				if (fl.IsLocked) this.m_iepServer = new System.Net.IPEndPoint (value.Address, value.Port);
				fl.Unlock();
			}
		}

		public TimeSpan ServerHeartbeatInterval
		{
			get
			{
				return this.m_tsHeartbeatInterval;
			}
			set
			{
				this.m_tsHeartbeatInterval = value;
			}
		}

		public bool IgnoreTimeout
		{
			get { return this.m_bIgnoreTimeout; }
			set { this.m_bIgnoreTimeout = value; }
		}

		public string PublishedIP
		{
			get
			{
				return this.m_sPublishedIP;
			}
		}

		#endregion fields and properties


		#region Constructors and dtors
		/// <summary>
		/// Only wires the three callbacks and calls Initialize(false), so a new instance is bound
		/// and receiving, but its timer does not run until Start.
		/// </summary>
		public UDPManager (string sConfigFile)
		{
			m_sConfigFile = sConfigFile;
			this.m_PrimeGUIFirewallProc = new System.Timers.ElapsedEventHandler (PrimeGUIFirewallProc);
			this.m_SendUDPTimerProc = new System.Timers.ElapsedEventHandler (SendUDPTimerProc);
			this.m_ReceiveUDPCallback = new AsyncCallback (OnReceiveDone);
			Initialize (false);
		}

		#endregion constructors and dtors


		#region Public Methods for UDPManager

		/// <summary>
		/// Only changes the state: the timer stops, but the socket stays bound and the receive loop
		/// keeps reposting.
		/// </summary>
		public void Close()
		{
			this.InternalState = UDPManagerState.Uninitialized;
		}

		public bool Initialize (bool bReInit)
		{
			// Proceeds when Uninitialized, or when bReInit is true and no initialization is under
			// way; otherwise it only traces and reports the current state.
			if (UDPManagerState.Uninitialized == InternalState || (UDPManagerState.Initializing != InternalState && bReInit))
			{
				FullLock fl = new FullLock ("UDPManager.Initialize()", true, true, false, LOCK_TIMEOUT, new object[] { this.m_Socket });
				if (fl.IsLocked)
				{
					this.InternalState = UDPManagerState.Initializing;
					this.m_nPrimeFirewallAttempts = 0;
					System.Net.IPAddress ipBind = System.Net.IPAddress.Any;
					this. m_sPublishedIP = null;
					// When ReadFromConfig returns an IPAddress it chooses the bind address and
					// becomes PublishedIP; otherwise the socket binds to any address and
					// PublishedIP stays null.
					string strIP = ConfigFile.ReadFromConfig (m_sConfigFile, "IPAddress");
					if (null != strIP)
					{
						ipBind = System.Net.IPAddress.Parse (strIP);
						this.m_sPublishedIP = strIP;
					}
					int iPort = 0;
					string strPort = ConfigFile.ReadFromConfig (m_sConfigFile, "Port");
					// A missing Port gives 0, which lets the system pick the local port.
					if (null != strPort) iPort = int.Parse (strPort);
					System.Net.IPEndPoint localEP = new System.Net.IPEndPoint (ipBind, iPort);

					// The receive loop is started only on the first bind, because OnReceiveDone
					// reposts itself from then on.
					bool bNewBind = null == m_Socket.LocalEndPoint;
					if (bNewBind)
						m_Socket.Bind (localEP);
					// Resetting ServerEP to Any:0 makes IsFromServer accept datagrams from any
					// address until Start supplies the server.
					this.ServerEP = new System.Net.IPEndPoint (System.Net.IPAddress.Any, 0);
					System.Net.EndPoint epSender = (System.Net.EndPoint) this.ServerEP;
					if (bNewBind)
						m_Socket.BeginReceiveFrom (m_bufReceive, 0, m_bufReceive.Length, System.Net.Sockets.SocketFlags.None, ref epSender, this.m_ReceiveUDPCallback, null);
					this.InternalState = UDPManagerState.Initialized;
				}
				fl.Unlock();
			}
			else
				System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.Initialize() - ERROR: Tried to initalize while internal status was " + InternalState.ToString());

			// True only if this call, or an earlier one, left the state at Initialized.
			return (UDPManagerState.Initialized == InternalState);
		}

		protected void OnReceiveDone (System.IAsyncResult Result)
		{
			System.Net.IPEndPoint sender = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
			System.Net.EndPoint senderRef = (System.Net.EndPoint)sender;
			// senderErr is the endpoint object handed to the receive posted in finally; senderRef
			// receives the sender of the receive completing now.
			System.Net.IPEndPoint sendErrEP =  new IPEndPoint (System.Net.IPAddress.Any, 0);	// Intentional
			System.Net.EndPoint senderErr = (System.Net.EndPoint)sendErrEP;
			System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
			bool bSendErr = false;
			int nReceive = 0;
			string sData = "";

			try
			{
				try
				{
					nReceive = m_Socket.EndReceiveFrom (Result, ref senderRef);
				}
				catch (System.Net.Sockets.SocketException e)
				{
					// Error code 10054 only drops this datagram; any other socket error is
					// rethrown to the outer catch, which traces it.
					if (10054 == e.ErrorCode)
						bSendErr = true;
					else
						throw;
					System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.OnReceiveDone() - SocketException:\r\n" + e.ToString());
				}

				// Datagrams are dropped after Close (Uninitialized) and when the reported sender
				// port is 0.
				if (!bSendErr && UDPManagerState.Uninitialized != this.InternalState && 0 != ((IPEndPoint)senderRef).Port)
				{
					if (IsFromServer ((IPEndPoint)senderRef))
					{
						// Now we process the received datagram.
						sData = encoding.GetString (this.m_bufReceive, 0, nReceive);
						System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, string.Format ("(UDP TRACE)UDPManager.OnReceiveDone() - Received datagram on:  {0},  From EP:  {1} - Data:  {2}", m_Socket.LocalEndPoint.ToString(), senderRef.ToString(), sData));
						// Only a recognized command moves ServerEP to the sender's exact endpoint,
						// so later sends go to the address and port that last answered.
						if (this.ProcessDatagram (sData))
							this.ServerEP = senderRef as System.Net.IPEndPoint;
					}
					else
						System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.OnReceiveDone() - Ignored datagram from unexpected EP:  " + senderRef.ToString());
				}
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.OnReceiveDone() - Exception:\r\n" + e.ToString());
			}
			finally
			{
				// Runs after success, a dropped datagram or an exception alike, so the loop
				// continues for the life of the socket.
				m_Socket.BeginReceiveFrom (this.m_bufReceive, 0, this.m_bufReceive.Length, 0, ref senderErr, this.m_ReceiveUDPCallback, null);
			}
		}

		public bool Start (System.Net.IPEndPoint iep)
		{
			bool bRes = false;
			// ServerEP is replaced even when the timer cannot start; the result is true only if
			// the state was Initialized.
			this.ServerEP = iep;

			if (InternalState == UDPManagerState.Initialized)
			{
				StartTimer();
				bRes = true;
				System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.Start() - Timer started");
			}
		    else
		    	System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.Start() - ERROR: Unable to start timer while InternalState is " + InternalState.ToString());

			return bRes;
		}
		#endregion pbulic methods

		#region private methods and embedded time-out procs
		private bool IsFromServer (System.Net.IPEndPoint iepSender)
		{
			System.Net.IPEndPoint iepServer = this.ServerEP;
			if (null == iepServer || null == iepSender)
				return false;
			// With a server address of Any every sender passes; otherwise only addresses are
			// compared, so a reply from the server's address on a different port still passes.
			return System.Net.IPAddress.Any.Equals (iepServer.Address) || iepServer.Address.Equals (iepSender.Address);
		}

		private void StartTimer()
		{
			// Initialized starts firewall priming and Connected starts heartbeat mode; either way
			// the old timer is stopped and replaced by a new one carrying only that mode's
			// handler.
			switch (this.InternalState)
			{
				case UDPManagerState.Initialized:
					m_Timer.Stop();
					m_Timer = new Timer();
					this.m_nPrimeFirewallAttempts = 0;
					// Priming time is measured from here; PrimeGUIFirewallProc compares it with
					// PrimeFirewallTimeoutPeriod.
					m_dtPrimeFirewallStarted = DateTime.Now;
					// The state changes before the timer is enabled, so the first tick already
					// sees FirewallPrimePending.
					InternalState = UDPManagerState.FirewallPrimePending;
					m_Timer.Interval = 1000;
					m_Timer.AutoReset = false;
					m_Timer.Elapsed += this.m_PrimeGUIFirewallProc;
					m_Timer.Enabled = true;
					System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.StartTimer() - InternalState is: " + InternalState.ToString());
					break;
				case UDPManagerState.Connected: // This is called while already while connected
					m_Timer.Stop();
					m_Timer = new Timer();
					m_Timer.Interval = 1000;
					m_Timer.AutoReset = false;
					m_Timer.Elapsed += this.m_SendUDPTimerProc;
					m_Timer.Enabled = true;
					System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.StartTimer() - InternalState is: " + InternalState.ToString());
					break;
				default: System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.StartTimer() - ERROR: Tried to start timer when status was not Initialized or Connected"); break;
			}
		}

		private void PrimeGUIFirewallProc(object sender, System.Timers.ElapsedEventArgs e)
		{
			System.TimeSpan tsElapsedSinceStart = DateTime.Now - this.m_dtPrimeFirewallStarted;

			// Example: with a 10-second prime period and 1-second ticks, about ten
			// GUI_PRIME_FIREWALL datagrams go out; the first tick past 10 seconds sets
			// FirewallPrimeFailed, which stops the timer and raises FirewallPrimeFailed.
			if (this.m_tsPrimeFirewallTimeoutPeriod > tsElapsedSinceStart)
			{
				this.m_nPrimeFirewallAttempts++;
				SendUDP (GUI_PRIME_FIREWALL, "");
				// When a reply has already moved the state to Connected, this tick does nothing;
				// the timer has been swapped by then, so this tick is from the old one.
				if (UDPManagerState.FirewallPrimePending == this.InternalState) m_Timer.Start();
				else if (UDPManagerState.Connected != this.InternalState && UDPManagerState.SyncPending != this.InternalState) this.InternalState = UDPManagerState.FirewallPrimeFailed;
			}
			else
			this.InternalState = UDPManagerState.FirewallPrimeFailed;
		}

		private void SendUDPTimerProc(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Both spans are measured from DateTime.Now at each one-second tick.
			TimeSpan tsSinceLastServerResponse = DateTime.Now - this.m_dtLastServerResponse;

			TimeSpan tsSinceLastSend = DateTime.Now - this.m_dtLastSendToServer;

			bool bContinue = UDPManagerState.FirewallPrimeFailed != InternalState && UDPManagerState.ServerConnectionClosed != InternalState && UDPManagerState.ServerConnectionClosed != InternalState;

			try
			{
				// Example with defaults: after a server reply and a send at 0 s, the tick at about
				// 31 s sends NOOP; if nothing arrives, the first tick at or after 60 s stops the
				// timer and sets ServerTimedOut.
				if (bContinue)
					if (this.m_tsServerTimeoutPeriod > tsSinceLastServerResponse)
					{
						if (m_tsHeartbeatInterval < tsSinceLastSend)
							SendUDP (GUI_NO_OP, "");
						m_Timer.Start();
					}
					else
					{
						System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.SendUDPTimerProc() - ERROR: Timed out");
						m_Timer.Stop();
						InternalState = UDPManagerState.ServerTimedOut;
					}
				else
					System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.SendUDPTimerProc() - ERROR: Wrong state: " + InternalState.ToString());
			}
			catch (Exception ex)
			{
				// Any exception in a tick ends heartbeat mode: the state becomes
				// ServerConnectionClosed and its event is raised.
				System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)" + ex.ToString());
				InternalState = UDPManagerState.ServerConnectionClosed;
			}
		}

		private bool SendUDP (string sUDPMsg, string sData)
		{
			return SendUDP (sUDPMsg, sData, this.ServerEP);
		}

		/// <summary>
		/// Builds "command,GuiGuid,ticks,count", plus ",data" when data is non-empty, ASCII-encodes
		/// it and sends one datagram to iep; the fifth send of a heartbeat reads
		/// NOOP,&lt;guid&gt;,&lt;ticks&gt;,5.
		/// </summary>
		private bool SendUDP (string sUDPMsg, string sData, System.Net.IPEndPoint iep)
		{
			bool bResult = false;
			FullLock fl = new FullLock ("UDPManager.SendUDP()", true, true, false, LOCK_TIMEOUT, new object[] { this.m_Socket });
			if (fl.IsLocked)
			{
				if (null != this.UDPManagerEP)
				{
					// The counter is stored only after SendTo returns, so a send that throws
					// reuses the same number next time.
					int nNumUDPSends = TotalDatagramsSent + 1;
					System.Text.StringBuilder sb = new StringBuilder();
					sb.Append (sUDPMsg);
					sb.Append (",");
					sb.Append (this.GuiGuid.ToString());
					sb.Append (",");
					sb.Append(DateTime.Now.Ticks.ToString());
					sb.Append (",");
					sb.Append (nNumUDPSends.ToString());

					if (0 < sData.Length)
					{
						sb.Append (",");
						sb.Append (sData);
					}

					int nRes = 0;
					byte[] ajData = null;
					try
					{
						System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
						ajData = encoding.GetBytes (sb.ToString());
						nRes = m_Socket.SendTo (ajData, iep);
						// Prime and heartbeat sends both update this, which is what holds
						// heartbeats back for the interval.
						this.m_dtLastSendToServer = System.DateTime.Now;
						TotalDatagramsSent = nNumUDPSends;
						// True only when every byte went out; an exception leaves it false.
						bResult = (nRes == ajData.Length);
					}
					catch (System.Exception e)
					{
						System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)" + e.ToString());
					}

					if (bResult)
						System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, string.Format ("(UDP TRACE)UDPManager.SendUDP() - To:  {0},   From:  {1},   Data:  {2}", iep.ToString(), UDPManagerEP.ToString(), sb.ToString()));
					else
						System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.SendUDP() - ERROR: Only sent out " + nRes.ToString() + " but data length was " + ajData.Length.ToString());
				}
				else
					System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.SendUDP() - ERROR: Could not send to " + iep.ToString() + " since sender socket is not bound.");
			}
			fl.Unlock();

			return bResult;
		}

		private bool ProcessDatagram (string sData)
		{
			bool bResult = true;
			// Recorded before parsing, so even an unknown command resets the server-timeout clock.
			this.m_dtLastServerResponse = System.DateTime.Now;
			string[] arrParams = sData.Split (',');
			if (0 < arrParams.Length)
			{
				switch (arrParams[0])
				{
					case SERVER_NO_OP: break;
					// Order matters: the timer stops, then Connected is set, raising
					// ServerConnected, then StartTimer, which switches to heartbeat mode only when
					// the state is already Connected.
					case SERVER_PRIME_FIREWALL:
						if (UDPManagerState.FirewallPrimePending == this.InternalState)
						{
							m_Timer.Stop();
							this.InternalState = UDPManagerState.Connected;
							StartTimer();
						}
						else
							System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.ProcessDatagram() - Received a SERVER_PRIME_FIREWALL message while UDPManager status was: " + InternalState.ToString());
						break;
					// Accepted only while Connected; SyncPending raises LiveDataToSync and returns
					// to Connected at once.
					case SERVER_SYNC_LIVE_DATA:
						if (UDPManagerState.Connected == this.InternalState)
							this.InternalState = UDPManagerState.SyncPending;
						break;
					default:
						// Unknown commands return false, so OnReceiveDone does not move ServerEP
						// to their sender.
						bResult = false;
						System.Diagnostics.Trace.WriteLineIf (this.m_bTrace, "(UDP TRACE)UDPManager.ProcessDatagram() - ERROR: Received an unknown datagram:\r\n" + arrParams[0]);
						break;
				}
			}
			else
				bResult = false;

			return bResult;
		}
		#endregion private methods and embedded time-out procs

		#region Static constants
		/// <summary>
		/// Milliseconds passed to every FullLock taken by this class.
		/// </summary>
		private const int LOCK_TIMEOUT	= 10000;	// 10 seconds

		/// <summary>
		/// Commands are the first comma-separated field; ProcessDatagram's switch matches the
		/// server strings exactly, case included.
		/// </summary>
		private const string GUI_PRIME_FIREWALL = "GUI_PRIME_FIREWALL";
		private const string GUI_NO_OP  = "NOOP";
		private const string SERVER_NO_OP = "noop";
		private const string SERVER_PRIME_FIREWALL = "prime";
		private const string SERVER_SYNC_LIVE_DATA = "sync";
		#endregion static constants
	}
}
