using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Manages UDP Notification communication & encapsulates all its data.  This class is thread safe.
	/// </summary>
	public sealed class NotificationMgr
	{
		#region DATA MEMBERS
		private Socket _notificationSocket;					// socket used to receive/send all notifications
		private int _listeningPort;							// the port the socket is listening on
		private byte [] _receiveBuffer;						// buffer for receiving

		private readonly byte [] _sendNoopBuffer;			// pre-encoded NOOP for sending
		private readonly byte [] _sendPrimeBuffer;			// pre-encoded PRIME for sending
		private readonly byte [] _sendSyncBuffer;			// pre-encoded SYNC for sending

		private AsyncCallback _receiveDoneCallback;			// callback for receive #end
		private AsyncCallback _sendDoneCallback;			// callback for send #end

		private ASCIIEncoding _asciiEncoding;				// ascii string encoder

		private string _publishedIP;						// the ip to publish to gui in case the real ip is invalid or behind a NAT
		#endregion

		/// <summary>
		/// Event Args for the NewNotification Event
		/// </summary>
		public class NewNotificationEventArgs : EventArgs
		{
			private Guid _guiGuid;
			private IPEndPoint _sourceEndPoint;
			
			#region CTOR
			/// <summary>
			/// Ctor
			/// </summary>
			/// <param name="guiGuid">the guid of the client gui</param>
			/// <param name="sourceEndPoint">the source end point of the gui</param>
			public NewNotificationEventArgs(Guid guiGuid, IPEndPoint sourceEndPoint)
			{
				_guiGuid = guiGuid;
				_sourceEndPoint = sourceEndPoint;
			}
			#endregion

			#region PROPERTIES
			/// <summary>
			/// Returns the guid of the gui
			/// </summary>
			public Guid GuiGuid
			{
				get {return _guiGuid;}
			}

			/// <summary>
			/// Returns the source end point of the notification
			/// </summary>
			public IPEndPoint SourceEndPoint
			{
				get {return _sourceEndPoint;}
			}
			#endregion
		}  // End class NewNotificationEventArgs

		#region PUBLIC API
		/// <summary>
		/// Event w/ event handler defined to be raised when a notification is received
		/// </summary>
		public delegate void NewNotificationEventHandler(object sender, NewNotificationEventArgs args);
		public event NewNotificationEventHandler NewNotificationEvent;
		#endregion

		#region CTOR
		/// <summary>
		/// Ctor.  Sets up the UDP listeing socket and starts listening
		/// </summary>
		public NotificationMgr()
		{
			// Any failure is traced and rethrown, so a manager without a bound, listening socket
			// is never returned.
			try
			{
				_asciiEncoding = new ASCIIEncoding();		// allocate a text encoder

				// initialize data members
				_receiveBuffer = new byte [512];

				// These buffers are never written after construction, so concurrent sends can
				// share them. Each goes out without a terminator, e.g. noop as 4 bytes.
				_sendNoopBuffer = new byte [] {(byte)'n', (byte)'o', (byte)'o', (byte)'p'};
				_sendPrimeBuffer = new byte [] {(byte)'p', (byte)'r', (byte)'i', (byte)'m', (byte)'e'};
				_sendSyncBuffer = new byte [] {(byte)'s', (byte)'y', (byte)'n', (byte)'c'};

				_receiveDoneCallback = new AsyncCallback(this.ReceiveDone);
				_sendDoneCallback = new AsyncCallback(this.SendDone);

				_notificationSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

				// if we have a dns name or IP for a proxy, remember it for publishing
				_publishedIP = Svc.ServerSettings.UdpPublishedListenerIP;
				// null means no published IP was configured, and PublishedListeningIP then returns
				// null.
				if (null != _publishedIP)
					Trace.WriteLine("(UDP TRACE)NotificationMgr.ctor - Published IP is " + _publishedIP);

				// bind to the interface & port that was on the command line & start listening
				_notificationSocket.Bind(new IPEndPoint(Svc.ServerSettings.UdpListenerIP,Svc.ServerSettings.UdpListenerPort));
				// Read the port back from the bound socket so that a configured port of 0 reports
				// the port the OS picked.
				_listeningPort = ((IPEndPoint)_notificationSocket.LocalEndPoint).Port;
				IPEndPoint senderEndPoint = new IPEndPoint(IPAddress.Any, 0);			// temp end point used to init EndPoint above
				EndPoint tempRemote = (EndPoint)senderEndPoint;
				// The first receive is posted here. Each completion in ReceiveDone posts the next
				// one.
				_notificationSocket.BeginReceiveFrom(_receiveBuffer,0,_receiveBuffer.Length,SocketFlags.None,
					ref tempRemote,
					_receiveDoneCallback,		// completion routine
					null);	
			}
			catch (Exception e)
			{
				Trace.WriteLine("NotificationMgr() - ctor Exception: " + e.ToString());
				throw;
			}

		}  // End ctor
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Returns the port notifications are being listened to on
		/// </summary>
		public int ListeningPort
		{
			get { return _listeningPort; }
		}

		/// <summary>
		/// Returns the user specified ip to be used as the IP we're listening on
		/// </summary>
		public string PublishedListeningIP
		{
			get { return _publishedIP; }
		}
		#endregion 

		#region SEND OPERATIONS
		/// <summary>
		/// Send a noop notification to a remote end point
		/// </summary>
		/// <param name="remoteEndPoint">the end point to send the notification to</param>
		public void SendNoop(IPEndPoint remoteEndPoint) {SendUDP(_sendNoopBuffer,remoteEndPoint);}

		/// <summary>
		/// Send a prime notification to a remote end point
		/// </summary>
		/// <param name="remoteEndPoint">the end point to send the notification to</param>
		public void SendPrime(IPEndPoint remoteEndPoint) {SendUDP(_sendPrimeBuffer,remoteEndPoint);}

		/// <summary>
		/// Send a sync notification to a remote end point
		/// </summary>
		/// <param name="remoteEndPoint">the end point to send the notification to</param>
		public void SendSync(IPEndPoint remoteEndPoint) {SendUDP(_sendSyncBuffer,remoteEndPoint);}

		/// <summary>
		/// Send data to the specified remote end point using UDP
		/// </summary>
		/// <param name="buf">buffer containing data to be sent</param>
		/// <param name="remoteEndPoint">the remote end point to send the data to</param>
		private void SendUDP(byte [] buf,IPEndPoint remoteEndPoint)
		{
			try
			{
				// Sends are fire-and-forget: failures at begin are traced here and failures at
				// completion in SendDone. The caller never sees either.
				_notificationSocket.BeginSendTo(
					buf,
					0,buf.Length,
					SocketFlags.None,
					remoteEndPoint,
					_sendDoneCallback,		// completion routine
					null);
				Trace.WriteLine(
					string.Format(
						"(UDP TRACE)SendUDP() - To:  {0},   From:  {1},   Data:  {2}",
						remoteEndPoint.ToString(),
						_notificationSocket.LocalEndPoint.ToString(),
						_asciiEncoding.GetString(buf)));
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("SendUDP() - Exception sending {0}\r\n{1}",buf.ToString(),e.ToString()));
			}
		}  // End SendUDP

		/// <summary>
		/// Callback for end of a udp send operation
		/// </summary>
		/// <param name="result">the async result object w/ operation data</param>
		private void SendDone(IAsyncResult result)
		{
			try
			{
				// Completion errors are only traced, and nothing is resent.
				_notificationSocket.EndSend(result);
			}
			catch (Exception e)
			{
				Trace.WriteLine("SendDone() - Exception: " + e.ToString());
			}
		}  // End SendDone
		#endregion

		#region RECEIVE OPERATIONS
		/// <summary>
		/// Called when UDP has finished receiving a message.  It processes the message
		/// and continues listening for the next notification.
		/// </summary>
		/// <param name="result">the IAsync result obj containing data for this async operation (thru EndReceiveFrom() )</param>
		private void ReceiveDone(IAsyncResult result)
		{
			IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);			// temp end point used to init EndPoint
			EndPoint tempRemote = (EndPoint)remoteEndPoint;							// the EndPoint itself
			IPEndPoint senderEndPoint = new IPEndPoint(IPAddress.Any, 0);			// temp end point for the next async BeginReceiveFrom
			EndPoint tempSender = (EndPoint)senderEndPoint;	

			try
			{
				bool connectionReset = false;										// true when the receive failed, e.g. gui has closed connection/port causing UDP ICMP response
				int nBytesReceived = 0;
				try
				{
					nBytesReceived = _notificationSocket.EndReceiveFrom(result,ref tempRemote);// get the data from the receive buffer
				}
				catch (SocketException e)
				{
					if (10054 != e.ErrorCode)  // anything other than connection reset (UDP ICMP port closed in response to our noop) is traced
						Trace.WriteLine("ReceiveDone() - Exception: " + e.ToString() + "\r\n   from " + tempRemote.ToString());
					connectionReset = true;
				}
				// Copy the bytes into a string before re-posting the receive, because the next
				// receive reuses _receiveBuffer. After a reset nBytesReceived is still 0, so data
				// is empty.
				string data = _asciiEncoding.GetString(_receiveBuffer, 0, nBytesReceived);
				
				// Re-post before parsing so that a malformed datagram, which throws below, does
				// not stop listening.
				_notificationSocket.BeginReceiveFrom(_receiveBuffer,0,_receiveBuffer.Length,SocketFlags.None,
					ref tempSender,
					_receiveDoneCallback,		// completion routine
					null);		// re-init object state for next receive

				if (!connectionReset)
				{
					Trace.WriteLine(string.Format("(UDP TRACE)Server received datagram on:  {0},  From EP:  {1} - Data:  {2}",_notificationSocket.LocalEndPoint.ToString(),tempRemote.ToString(),data));
					// The payload is comma separated with the gui GUID in the second field, e.g.
					// "x,<guid>". Fewer than two fields or a bad GUID throws and is only traced.
					string [] components = data.Split(new char [] {','});
					OnNewNotification(new NewNotificationEventArgs(new Guid(components[1]),tempRemote as IPEndPoint));
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("ReceiveDone() - Exception: " + e.ToString() + "\r\n   from " + tempRemote.ToString());
			}
		}  // End ReceiveDone
		#endregion

		#region OnNewNotification
		private void OnNewNotification(NewNotificationEventArgs args)
		{
			// Copy to a local so that a handler removed between the check and the call cannot
			// leave a null delegate. Handlers run on the socket's completion thread.
			NewNotificationEventHandler e = NewNotificationEvent;
			if (null != e)
				e(this, args);
		}
		#endregion
	}
}
