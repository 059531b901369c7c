/*
 * Runs one instant-message window between the local operator and one other operator, and hosts a
 * GuiChatControl that is built when the form loads. Text the user sends goes through OnSendingIM
 * to the web service at m_sURL, which can assign a new conversation id to m_nIMID. Incoming
 * segments arrive through AddIMSegment. When the other operator opened the conversation, the
 * window starts minimized and queues incoming text in m_arInitialSegments until the first resize
 * out of the minimized state writes it out. On closing, an end segment goes to the service if any
 * segments were counted this session. Where locks nest, they are taken in this order: local
 * operator, other operator, chat control.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

namespace FenvaLio.VelroRen.MachGUI
{
	/// <summary>
	/// This is a Form that represents an IM chat window.
	/// </summary>
	public class IMForm : System.Windows.Forms.Form
	{
		// Member data
		private const string	EVT_LOG_SOURCE		= "VelroRen";
		private System.ComponentModel.Container	components		= null;
		/// <summary>
		/// Not null only while a window the other operator started is waiting, minimized, for its
		/// first restore. It holds segment HTML in the order it arrived.
		/// </summary>
		private ArrayList		m_arInitialSegments	= null;
		/// <summary>
		/// Server-side conversation id, where -1 means no conversation is active. SendIMSegment can
		/// overwrite it through its ref parameter, and AddIMSegment sets it from started and end
		/// segments.
		/// </summary>
		private int				m_nIMID				= -1;
		private GuiOperator		m_OperatorMe		= null;
		private GuiOperator		m_OperatorTo		= null;
		/// <summary>
		/// Counts the segments sent and received since the last end segment. IMForm_Closing calls
		/// the service only when this is above zero.
		/// </summary>
		private int				m_nSegmentsThisSession	= 0;
		private ArrayList		m_arSegments		= new ArrayList();
		/// <summary>
		/// Sent with every segment. When false, the window starts minimized and queues incoming
		/// text.
		/// </summary>
		private bool			m_bMeStartedIM		= false;
		/// <summary>
		/// Notification settings indexed by notification type and means. They decide whether the
		/// window flashes.
		/// </summary>
		private GuiOptions		m_Options			= null;
		/// <summary>
		/// Created only in IMForm_Load. AddIMSegment and the availability handler lock this field,
		/// and lock on a null reference throws ArgumentNullException, so the form must load before
		/// either is called.
		/// </summary>
		private	GuiChatControl	m_ChatCtrl			= null;
		private string			m_sURL				= "";

		// IM history constants
		private const string	START_NOTICE_FONT	= "color=\"#666699\" size=\"1\"";
		private const string	TIME_FONT			= "color=\"#3333CC\"";

		/// <summary>
		/// Stores the conversation state. The chat control is not created until Load. When the
		/// other operator started the IM, the constructor minimizes the window and creates an empty
		/// queue, so AddIMSegment stores text instead of writing it. It may also flash once, which
		/// reads Handle and so creates the window handle here.
		/// </summary>
		public IMForm(ref GuiOptions options, GuiOperator opMe, GuiOperator opTo, Icon icon, string sURL, bool bMeStartedIM, int nIMID)
		{
			m_OperatorMe				= opMe;
			m_OperatorTo				= opTo;
			m_bMeStartedIM				= bMeStartedIM;
			m_sURL						= sURL;
			m_nIMID						= nIMID;
			m_Options					= options;

			// Required designer variable.
			InitializeComponent();

			Icon = icon;

			if(!bMeStartedIM)
			{
				// Set window as minimized
				WindowState = FormWindowState.Minimized;
				
				// Create the array that will hold the initial IM segments
				m_arInitialSegments		= new ArrayList();

				// Flash the window
				if(m_Options[NotificationType.OperatorIM, NotificationMeans.Flash])
					Notification.FlashWindowOnce(Handle, true);
			}		
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(440, 421);
			this.Name = "IMForm";
			this.Text = "IMForm";
			this.Resize += new System.EventHandler(this.IMForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.IMForm_Closing);
			this.Load += new System.EventHandler(this.IMForm_Load);

		}
		#endregion

		/// <summary>
		/// Titles the window with the peer's login and the load time. It then subscribes to both
		/// operators' availability events and builds a docked chat control, tagged with the local
		/// operator's id, whose send, typing and history events route back to this form.
		/// </summary>
		private void IMForm_Load(object sender, System.EventArgs e)
		{
			// Make sure we have the correct, current, text visible
			Text = m_OperatorTo.OperatorLogin + " - IM started at " + DateTime.Now.ToLongTimeString();
			
			// Set up event handlers
			m_OperatorMe.OperatorAvailabilityChanged += new Operator.OperatorAvailabilityChangedEventHandler( OnOpMeAvailabilityChanged );
			m_OperatorTo.OperatorAvailabilityChanged += new Operator.OperatorAvailabilityChangedEventHandler( OnOpIMAvailabilityChanged );

			// Create the chat control
			m_ChatCtrl = new GuiChatControl(ref m_Options, m_OperatorTo.OperatorLogin);
			m_ChatCtrl.Dock = DockStyle.Fill;
			m_ChatCtrl.OperatorID = m_OperatorMe.OperatorID;
			m_ChatCtrl.SendingIM +=	new GuiChatControl.IMEventHandler( OnSendingIM );
			m_ChatCtrl.TypingStatus += new GuiChatControl.TypingStatusEventHandler( OnTypingStatus );
			m_ChatCtrl.GetIMHistory += new GuiChatControl.GetIMHistoryEventHandler( OnGetIMHistory );
			Controls.Add(m_ChatCtrl);
		}


		/// <summary>
		/// Handles availability changes of the local operator. While the form is visible, it
		/// enables the chat control only when the local operator is online and writes a system line
		/// into the chat.
		/// </summary>
		private void OnOpMeAvailabilityChanged( object sender, EventArgs args )
		{
			System.Diagnostics.Trace.WriteLine("Our status changed to: " + m_OperatorMe.Availability.ToString());
			lock(m_ChatCtrl)
			{
				if(Visible)
				{
					m_ChatCtrl.Enabled = m_OperatorMe.Online;
					m_ChatCtrl.WriteIMTextToChatWnd(ChatSegment.FormatSystemSegment(
						"The Operator GUI went offline.  After re-connecting to the server, you will need to re-open an IM window to IM again."), false);
				}
			}
		}


		private void OnOpIMAvailabilityChanged( object sender, EventArgs args )
		{
			System.Diagnostics.Trace.WriteLine("Operator " + m_OperatorTo.OperatorLogin + " status changed to: " + m_OperatorTo.Availability.ToString());
		}


		/// <summary>
		/// Picks one of three branches. If the local operator is offline, the chat shows a system
		/// notice. If the peer is online, the text goes to the web service. Otherwise the chat
		/// shows a notice that repeats the unsent text. Both a returned error string and any caught
		/// exception end up in sErr, so a single dialog and a 1102 log entry report the failure
		/// after the locks are released.
		/// </summary>
		private void OnSendingIM(object sender, GuiChatControl.IMEventArgs e)
		{
			string sErr = null;

			// Setup the web service
			global::MachGUI.WebRefOperatorInterface.VelroRenWebService	ws = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			// Read at call time, so a new WebSvcURL value applies to the next send.
			ws.Url = m_sURL;

			// Lock operators
			lock(m_OperatorMe)
			{
				lock(m_OperatorTo)
				{
					try
					{
						System.Diagnostics.Trace.WriteLine(m_OperatorMe.OperatorLogin + " is sending a message to " 
							+ m_OperatorTo.OperatorLogin + ":\r\n" + e.Message);

						// Check for online status
						if(!m_OperatorMe.Online)
						{
							lock(m_ChatCtrl)
							{
								string sSystemMsg = ChatSegment.FormatSystemSegment("Unable to IM while offline");
								m_ChatCtrl.WriteIMTextToChatWnd(sSystemMsg, false);
							}
						}
						else if(m_OperatorTo.Online)
						{
							// Now call the WS
							sErr = ws.SendIMSegment(m_OperatorMe.ClientGuiGuid, m_OperatorMe.AccountID,
								m_OperatorMe.OperatorID, m_OperatorMe.OperatorLogin,
								m_OperatorTo.OperatorID, m_OperatorTo.OperatorLogin,
								e.Message, 
								-1 == m_nIMID ? (int)SegmentAction.systemIMStarted : (int)SegmentAction.systemAddIMSegment, 
								m_bMeStartedIM, 
								DateTime.UtcNow, 
								ref m_nIMID);
							// The call above sends the IM-started action while m_nIMID is -1 and
							// the add-segment action otherwise, and it can replace m_nIMID through
							// ref. For example, the first message in a fresh window turns -1 into
							// the server's id, and later messages go as additions. The counter
							// rises once the call returns without throwing, even when it returned
							// an error string.
							m_nSegmentsThisSession++;
						}
						else
						{
							lock(m_ChatCtrl)
							{
								string sSystemMsg = string.Format("Operator {0} is not online " 
									+ "so the following message was not sent:<BR>{1}", m_OperatorTo.OperatorLogin, e.Message);
								sSystemMsg = ChatSegment.FormatSystemSegment(sSystemMsg);
								m_ChatCtrl.WriteIMTextToChatWnd(sSystemMsg, false);
							}
						}
					}
					catch(System.Web.Services.Protocols.SoapException se)
					{
						string str = "The web service failed using URL:\r\n"
							+ ws.Url + "\r\n\r\nSoapException:\r\n" 
							+ ws.Url + "\r\n" + se.ToString();
						// Event ids tell the failure kinds apart: 1100 for SOAP faults, 1101 for
						// transport failures, and 1102 for the summary entry written after the
						// locks.
						SmartEventLog.WriteEntry(EVT_LOG_SOURCE, str, EventLogEntryType.Warning, 1100);
						System.Diagnostics.Trace.WriteLine(str);
						sErr = str;
					}
					catch(System.Net.WebException we)
					{
						string str = "The web service failed using URL:\r\n" 
							+ ws.Url + "\r\n\r\nWebException:\r\n" + we.ToString();
						SmartEventLog.WriteEntry(EVT_LOG_SOURCE, str, EventLogEntryType.Warning, 1101);
						System.Diagnostics.Trace.WriteLine(str);
						sErr = str;
					}
					catch(Exception ex)
					{
						// Other exceptions get no log entry here. Storing their text in sErr lets
						// the 1102 entry below record them.
						System.Diagnostics.Trace.WriteLine("The web service failed using URL:\r\n"
							+ ws.Url + "\r\n\r\nException:\r\n" + ex.ToString());
						sErr = ex.ToString();
					}
				}
			}

			// Output any error
			if(null != sErr)
			{
				// Show an error dialog
				MessageBox.Show("Failed to send last IM segment", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, sErr, EventLogEntryType.Warning, 1102);

				System.Diagnostics.Trace.WriteLine(sErr);
			}
		}


		/// <summary>
		/// Clears the history pane first. It then either writes an offline notice there or fetches
		/// the history for the local and peer operator ids and renders it. All three locks stay
		/// held across the web call. Caught exceptions are logged but do not set sErr, so only an
		/// error string returned by the service brings up the dialog.
		/// </summary>
		private void OnGetIMHistory(object sender, EventArgs e)
		{
			// Setup the web service
			global::MachGUI.WebRefOperatorInterface.VelroRenWebService	ws = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			ws.Url = m_sURL;
			DataSet dsHistory;

			string sErr = null;

			// Lock operators
			lock(m_OperatorMe)
				lock(m_OperatorTo)
					lock(m_ChatCtrl)
			{
				try
				{
					m_ChatCtrl.ClearSurveyOrHistoryWnd();

					System.Diagnostics.Trace.WriteLine("Getting IM history with " + m_OperatorTo.OperatorLogin);

					// Check for online status
					if(!m_OperatorMe.Online)
					{
						string sSystemMsg = ChatSegment.FormatSystemSegment("Unable to get IM history while offline");
						m_ChatCtrl.AddToIMHistory(sSystemMsg);
					}
					else
					{
						// Now call the WS
						sErr = ws.GetIMHistory(m_OperatorMe.ClientGuiGuid, m_OperatorMe.OperatorID,
							m_OperatorTo.OperatorID, out dsHistory);
						// Rendered even when the service also returned an error string. If the
						// data set is null or does not hold exactly one table, AddToIMHistory
						// returns without writing, and the pane stays cleared.
						AddToIMHistory(dsHistory);
					}
				}
				catch(System.Web.Services.Protocols.SoapException se)
				{
					string str = "The web service failed using URL:\r\n"
						+ ws.Url + "\r\n\r\nSoapException:\r\n" 
						+ ws.Url + "\r\n" + se.ToString();
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, str, EventLogEntryType.Warning, 1100);
					System.Diagnostics.Trace.WriteLine(str);
				}
				catch(System.Net.WebException we)
				{
					string str = "The web service failed using URL:\r\n" 
						+ ws.Url + "\r\n\r\nWebException:\r\n" + we.ToString();
					SmartEventLog.WriteEntry(EVT_LOG_SOURCE, str, EventLogEntryType.Warning, 1101);
					System.Diagnostics.Trace.WriteLine(str);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("The web service failed using URL:\r\n"
						+ ws.Url + "\r\n\r\nException:\r\n" + ex.ToString());
				}
			}	// end of locking section of code

			// Output any error
			if(null != sErr)
			{
				// Show an error dialog
				MessageBox.Show("Failed to get IM history", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, "Failed to get IM history\r\n\r\n" + sErr, EventLogEntryType.Warning, 1102);

				System.Diagnostics.Trace.WriteLine(sErr);
			}
		}


		/// <summary>
		/// Joins the row texts into one HTML string. A row with any null column is traced and
		/// skipped, end segments are dropped, and an IM-started row gets a header with its start
		/// time followed by its own text. Every other row adds its text unchanged. The table must
		/// be named IMHistory and have SegmentActionID, Text and TimeStamp columns.
		/// </summary>
		private void AddToIMHistory(DataSet dsHistory)
		{
			// Check for valid parameters
			if((null == dsHistory) || (1 != dsHistory.Tables.Count))
				return;

			// Create a string of HTML (the logic of which should ideally be a static function elsewhere)
			string sNewIMHistory = "";

			DataTable dtIMHistory	= dsHistory.Tables["IMHistory"];
			// Column ordinals are looked up once, outside the row loop.
			int nSegActionIndex		= dtIMHistory.Columns["SegmentActionID"].Ordinal;
			int nMsgTextIndex		= dtIMHistory.Columns["Text"].Ordinal;
			int nTimeStampIndex		= dtIMHistory.Columns["TimeStamp"].Ordinal;
			for(int n = 0 ; n < dtIMHistory.Rows.Count ; n++)
			{
				DataRow				dr			= dtIMHistory.Rows[n];
				object				dbSegAction	= dr[nSegActionIndex];
				object				dbMsgText	= dr[nMsgTextIndex];
				object				dbStamp		= dr[nTimeStampIndex];

				if((System.DBNull.Value == dbSegAction) || (System.DBNull.Value == dbMsgText) || (System.DBNull.Value == dbStamp ))
					System.Diagnostics.Trace.WriteLine("IMForm.AddToIMHistory() - Invalid data row returned");
				else
				{
					// This is an unbox straight to the enum, so the column must hold a boxed value
					// of the enum's underlying integral type, or the cast throws
					// InvalidCastException.
					SegmentAction seg = (SegmentAction)dbSegAction;
					if(SegmentAction.systemEndIMSegment == seg)
						continue;
					else if(SegmentAction.systemIMStarted == seg)
					{
						// Create a special message displaying the time the IM was started
						DateTime dtStarted = (DateTime)dbStamp ;
						// The stamp appears twice: once through ToLocalTime and once as stored,
						// labelled GMT. For example, with a local offset of +2 hours, a stored
						// 14:00 shows as 16:00 local and 14:00 GMT.
						sNewIMHistory += string.Format(
							"<div class=\"systemMsg\">"
							+ "<font {0}>"
							+ "<i>IM started at </i>"
							+ "<font {1}>{2}</font><i>"
							+ " local time " 
							+ " (</i></i><font {3}>{4}</font><i>"
							+ " GMT)</i>"
							+ "</font></div>"
							+ "{5}",
							START_NOTICE_FONT,
							TIME_FONT,
							dtStarted.ToLocalTime().ToString(),
							TIME_FONT,
							dtStarted.ToString(),
							dbMsgText as string);
					}
					else
						sNewIMHistory += dbMsgText as string;
				}
			}

			// Output is empty when there are no rows, or when every row was skipped or was an end
			// segment. In that case a single system notice takes its place.
			if(0 == sNewIMHistory.Length)
				sNewIMHistory = ChatSegment.FormatSystemSegment("No IM history available");

			// Add to the IM history
			m_ChatCtrl.AddToIMHistory(sNewIMHistory);
		}


		private void OnTypingStatus(object sender, GuiChatControl.TypingStatusEventArgs e)
		{
		}


		/// <summary>
		/// Sends an end segment with empty text only when the local operator is online and at least
		/// one segment was counted since the last end. For example, opening and closing with
		/// nothing exchanged makes no web call. The counter resets in finally whatever happens,
		/// errors are only traced, and e.Cancel is never set.
		/// </summary>
		private void IMForm_Closing(object sender, CancelEventArgs e)
		{
			string sErr = null;

			// Setup the web service
			global::MachGUI.WebRefOperatorInterface.VelroRenWebService	ws = new global::MachGUI.WebRefOperatorInterface.VelroRenWebService();
			ws.Url = m_sURL;

			// Lock operators
			lock(m_OperatorMe)
			{
				lock(m_OperatorTo)
				{
					try
					{
						System.Diagnostics.Trace.WriteLine(m_OperatorMe.OperatorLogin + " is closing the IM with " 
							+ m_OperatorTo.OperatorLogin);

						// Don't let us make a web call if no IMs were actually sent this session
						if((0 < m_nSegmentsThisSession) && (m_OperatorMe.Online))
						{
							// Now call the WS
							sErr = ws.SendIMSegment(m_OperatorMe.ClientGuiGuid, m_OperatorMe.AccountID,
								m_OperatorMe.OperatorID, m_OperatorMe.OperatorLogin,
								m_OperatorTo.OperatorID, m_OperatorTo.OperatorLogin,
								"", (int)SegmentAction.systemEndIMSegment, 
								m_bMeStartedIM, DateTime.UtcNow, ref m_nIMID);
						}
					}
					catch(System.Web.Services.Protocols.SoapException se)
					{
						string str = "The web service failed using URL:\r\n"
							+ ws.Url + "\r\n\r\nSoapException:\r\n" 
							+ ws.Url + "\r\n" + se.ToString();
						SmartEventLog.WriteEntry(EVT_LOG_SOURCE, str, EventLogEntryType.Warning, 1100);
						System.Diagnostics.Trace.WriteLine(str);
					}
					catch(System.Net.WebException we)
					{
						string str = "The web service failed using URL:\r\n" 
							+ ws.Url + "\r\n\r\nWebException:\r\n" + we.ToString();
						SmartEventLog.WriteEntry(EVT_LOG_SOURCE, str, EventLogEntryType.Warning, 1101);
						System.Diagnostics.Trace.WriteLine(str);
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("The web service failed using URL:\r\n"
							+ ws.Url + "\r\n\r\nException:\r\n" + ex.ToString());
					}
					finally
					{
						m_nSegmentsThisSession = 0;
					}
				}
			}

			// Output any error
			if(null != sErr)
			{
				System.Diagnostics.Trace.WriteLine(sErr);
			}
		}
		/// <summary>
		/// Hides Form.Show so that focus moves to the chat box after showing. Because it uses new
		/// rather than override, a call through a Form reference skips the focus step.
		/// </summary>
		public new void Show()
		{
			base.Show();
			m_ChatCtrl.SetChatFocus();
		}
		/// <summary>
		/// Looks up the sender and receiver logins by comparing ids with the local operator,
		/// falling back to the peer. A started segment adopts its ChatID as m_nIMID. An end segment
		/// resets the id to -1 and the session count to 0, and any other segment adds one to the
		/// count. The text is written at once, or queued while the buffer exists.
		/// </summary>
		public void AddIMSegment(ChatSegment seg)
		{
			// Lock the chat window
			lock(m_ChatCtrl)
			{
				
				// It is necessary to dertermine who sent what to enable formatting (of who sent the message).
				string sSender = (m_OperatorMe.OperatorID == seg.OperatorID) ? m_OperatorMe.OperatorLogin : m_OperatorTo.OperatorLogin;
				string sReceiver = (m_OperatorMe.OperatorID == seg.TargetOperatorID) ? m_OperatorMe.OperatorLogin : m_OperatorTo.OperatorLogin;
				System.Diagnostics.Trace.WriteLine("IMForm.AddIMSegment() - Adding segment from " + sSender + " to " + sReceiver + ": " + seg.HtmlText);
				
				// See if this is a new IM or a restarted one
				if(SegmentAction.systemIMStarted == seg.SegmentAction)
				{
					System.Diagnostics.Trace.WriteLine("   Changing IM ID from " + m_nIMID + " to " + seg.ChatID + " because IM was restarted");
					m_nIMID = seg.ChatID;
				}

				// See if this is an ending IM
				else if(SegmentAction.systemEndIMSegment == seg.SegmentAction)
				{
					System.Diagnostics.Trace.WriteLine("   Changing IM ID from " + m_nIMID + " to default value because IM was terminated");
					m_nIMID = -1;
				}

				// Keep track of segments in this session
				if(SegmentAction.systemEndIMSegment == seg.SegmentAction)
					m_nSegmentsThisSession = 0;
				else
					m_nSegmentsThisSession++;

				// Check for delaying of the output
				if(null == m_arInitialSegments)
				{
					m_ChatCtrl.WriteIMTextToChatWnd(seg.HtmlText, false);

					// Flash the window if appropriate
					if(((OperatorMe.OperatorID == seg.TargetOperatorID) && !Focused) && m_Options[NotificationType.OperatorIM, NotificationMeans.Flash])
						Notification.FlashWindowOnce(Handle, true);
				}
				else
				{
					// Add to the end of the array of segments
					lock(m_arInitialSegments)
					{
						// Only HtmlText is kept, so the backlog is later written as one joined
						// string.
						m_arInitialSegments.Add(seg.HtmlText);
					}
				}
			} // end of locking section of code
		}
		/// <summary>
		/// The first resize out of the minimized state joins the queued segments in arrival order
		/// and writes them in one call. It then flashes with false, focuses the chat box and drops
		/// the buffer.
		/// </summary>
		private void IMForm_Resize(object sender, System.EventArgs e)
		{
			// Check for change from minimized
			if((WindowState != FormWindowState.Minimized) && (null != m_arInitialSegments))
			{
				// Lock the chat window
				lock(m_ChatCtrl)
				{
					// Update the chat window with the incoming text
					if(null != m_arInitialSegments)
					{
						string sBackloggedText = "";
						foreach(string s in m_arInitialSegments)
							sBackloggedText += s;

						m_ChatCtrl.WriteIMTextToChatWnd(sBackloggedText, true);

						if(m_Options[NotificationType.OperatorIM, NotificationMeans.Flash])
							Notification.FlashWindowOnce(Handle, false);
						m_ChatCtrl.SetChatFocus();

						// With the buffer set to null, AddIMSegment writes at once for the rest of
						// the window's life, and later resizes do nothing here.
						m_arInitialSegments = null;
					}
				} // end of locking section of code
			}
		}

		public GuiOperator OperatorMe
		{
			get { return m_OperatorMe; }
		}
		public GuiOperator OperatorTo
		{
			get { return m_OperatorTo; }
		}
		/// <summary>
		/// Each web call copies this value into its proxy when it starts, so a new value affects
		/// only later calls.
		/// </summary>
		public string WebSvcURL
		{
			get { return m_sURL; }
			set 
			{ 
				lock(m_sURL)
					m_sURL = value;
			}
		}
	}	// end of IMForm class
}	// End of namespace
