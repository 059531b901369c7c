/*
 * Tracks operator-to-operator IM sessions in a Hashtable keyed by integer ID and guarded by its
 * SyncRoot. SendIMSegment starts, continues or ends a session according to the SegmentAction,
 * builds a ChatSegment and adds it to the session; starting subscribes to both GUIs'
 * GuiDisconnected events and ending unsubscribes. When a GUI disconnects, each session with at
 * least one segment involving that operator sends an end segment to the other side and is removed.
 */
using System;
using System.Diagnostics;
using System.Collections;

namespace FenvaLio.VelroRen.WinService
{
	public class IMManager
	{
		private Hashtable	m_htIMs = new Hashtable(); // key = int ID, value = OperatorIM object
		/// <summary>
		/// Interlocked.Increment returns the new value, so starting from 1 the first session gets
		/// ID 2, the next 3.
		/// </summary>
		private int			m_nNextIMID = 1;

		public IMManager()
		{
			Trace.WriteLine("IMManager.ctor");
		}

		public void TraceIt(string s)
		{
			Trace.WriteLine(s);
		}

		/// <summary>
		/// nIMID is ref: on enumStartIM with no existing session it is replaced by a fresh ID,
		/// which the caller receives for later segments.
		/// </summary>
		public void SendIMSegment(ClientGui guiFrom, ClientGui guiTo, int nOpFromID, string sOpFromLogin, 
			int nOpToID, string sMessage, 
			SegmentAction action, bool bSenderStartedIM, DateTime dtTimestamp, ref int nIMID)
		{
			ChatSegment segment;
			OperatorIM im;

			lock(m_htIMs.SyncRoot) // block any other thread
			{
				// The Hashtable indexer returns null for a missing key, so im is null for an
				// unknown ID.
				im = m_htIMs[nIMID] as OperatorIM;
				// The session is removed and both GUIs unhooked even when no session existed; a
				// session found above still gets the end segment added at the bottom.
				if(SegmentAction.enumEndIM == action)
				{
					// Remove IM
					m_htIMs.Remove(nIMID);
					Trace.WriteLine("IMManager.SendIMSegment() - Removed IM session ID: " + nIMID);
					UnhookOperatorIM(guiFrom, guiTo);

					//IM session ended. Send the message to the connected operator.
					sMessage = ChatSegment.FormatSystemSegment(sOpFromLogin + " ended the IM session");
	
					segment = new ChatSegment(nIMID, nOpFromID, nOpToID, action, sMessage, dtTimestamp);
				}
				else
				{
					if(SegmentAction.enumStartIM == action)
					{
						// Starting with an ID that is already in the table throws instead of
						// replacing the session.
						if(im == null)
						{
							// Add a new IM
							nIMID = GetNextIMID();
							im = new OperatorIM(nIMID, guiFrom, guiTo);
							HookUpOperatorIM(guiFrom, guiTo);
							m_htIMs.Add(nIMID, im);
							Trace.WriteLine("IMManager.SendIMSegment() - Added IM session ID: " + nIMID);
						}
						else
							throw new Exception("Tried to start a new IM session when it already exists.");
					}
					else if(SegmentAction.enumIMSegment != action)
						throw new Exception("Wrong segment type sent for IM: " + action.ToString());

					// Also reached after a start, where im was just created, so this only throws
					// for enumIMSegment on an unknown ID.
					if(im == null)
						throw new Exception("Tried to send an IM segment but the IM session was not found.");

					sMessage = ChatSegment.FormatSegment(sOpFromLogin, sMessage, SegmentFormat.segmentNormal);
	
					segment = new ChatSegment(nIMID, nOpFromID, nOpToID, action, sMessage, dtTimestamp);
				}

				if(im != null)
					im.AddSegment(segment);
			}
		}

		private void HookUpOperatorIM(ClientGui guiFrom, ClientGui guiTo)
		{
			guiFrom.GuiDisconnected += new ClientGui.GuiDisconnectedEventHandler(OnClientGuiDisconnected);
			guiTo.GuiDisconnected += new ClientGui.GuiDisconnectedEventHandler(OnClientGuiDisconnected);
		}

		private void UnhookOperatorIM(ClientGui guiFrom, ClientGui guiTo)
		{
			guiFrom.GuiDisconnected -= new ClientGui.GuiDisconnectedEventHandler(OnClientGuiDisconnected);
			guiTo.GuiDisconnected -= new ClientGui.GuiDisconnectedEventHandler(OnClientGuiDisconnected);
		}

		private int GetNextIMID()
		{
			return System.Threading.Interlocked.Increment(ref m_nNextIMID);
		}

		/// <summary>
		/// Sessions with no segments are skipped. Removal waits until after the loop because
		/// changing a Hashtable during foreach throws InvalidOperationException.
		/// </summary>
		private void OnClientGuiDisconnected(object sender, ClientGui.GuiDisconnectedEventArgs args)
		{
			// Let the remaining Operator in the IM session know that
			// IM session has stopped.
			int				nGuiDisconnectedOperatorID	= args.GuiOperator.OperatorID;
			ArrayList		alExpiredSessions			= new ArrayList();

			lock(m_htIMs.SyncRoot) // block any other thread
			{
				foreach(DictionaryEntry de in m_htIMs)
				{
					int nIMID = (int) de.Key;
					OperatorIM im = de.Value as OperatorIM;
					if(im.Segments.Count > 0)
					{
						if(nGuiDisconnectedOperatorID == im.From.LoggedInOperator.OperatorID ||
							nGuiDisconnectedOperatorID == im.To.LoggedInOperator.OperatorID)
						{
							// If operator 7 disconnects from a session From 7 To 9, the end
							// segment goes to the To GUI (operator 9).
							ClientGui guiRemaining = nGuiDisconnectedOperatorID == im.From.LoggedInOperator.OperatorID 
								? im.To : im.From;

							ClientGui guiDisconnected = sender as ClientGui;
							string sMessage = ChatSegment.FormatSystemSegment(
								"IM session with " + guiDisconnected.LoggedInOperator.OperatorLogin + " was ended");
							ChatSegment segment = new ChatSegment(nIMID, 
								im.From.LoggedInOperator.OperatorID, 
								im.To.LoggedInOperator.OperatorID, 
								SegmentAction.enumEndIM, 
								sMessage, DateTime.UtcNow);
							guiRemaining.AddIMSegment(segment);

							alExpiredSessions.Add(im);
						}
					}
				}

				// Remove the pending session from the IM session list
				foreach(OperatorIM im in alExpiredSessions)
					m_htIMs.Remove(im.IMID);
			}
		}
	}
}
