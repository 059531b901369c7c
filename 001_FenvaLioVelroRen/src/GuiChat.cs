/*
 * Tracks the client-side state of one chat: segments built from data rows, the operators taking
 * part, transfer details, status, surveys and typing flags. AddSegment appends each new segment to
 * the full history and to a pending list, and DespoolChatSegments hands that pending list out and
 * clears it. The participant list is ordered, and its first entry is treated as the chat owner.
 * Changes to the visitor's typing flag raise TypingStatusChanged, and changes to most survey texts
 * raise SurveyChanged. Access is guarded by locks on the lists' SyncRoot, on the instance itself,
 * or on the current string field values.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Web.Services.Protocols;

using System.Collections;
using System.Threading;


using System.Windows.Forms;

using System.Runtime.CompilerServices;

namespace FenvaLio.VelroRen
{
	public class GuiChat
	{
		#region Local instance attributes

		
		/// <summary>
		/// Always holds the value before the last Status assignment is copied into m_PrevStatus, so
		/// PrevStatus reports the status the chat just left.
		/// </summary>
		private GuiChatStatus m_Status = 0;
		private GuiChatStatus m_PrevStatus = 0;
		/// <summary>
		/// Holds the full segment history in arrival order. The shown code only appends to it,
		/// which keeps m_nXfrReqSeg pointing at the same segment.
		/// </summary>
		private ArrayList    m_arChatSegments = new ArrayList();
		/// <summary>
		/// Holds segments added since the last drain. DespoolChatSegments returns a copy and clears
		/// it, and EmptyDespooledSegments discards the contents without returning them.
		/// </summary>
		private ArrayList    m_arSegsToDespool = new ArrayList();
        private string       m_sChatText = "";                        // all the text in the chat
		/// <summary>
		/// Order carries meaning: index 0 is the owner read by ChatOwner and BeenAccepted, and
		/// SwapOwners exchanges indexes 0 and 1.
		/// </summary>
		private ArrayList    m_arParticipatingOperators = new ArrayList();	// elements of type GuiOperator
		private int          m_nChatID = -1;
		private string       m_sChatName = null;
		private DateTime     m_dtChatTimestamp = DateTime.UtcNow;  // timestamp of when the chat was originally created
		private string       m_sChatStyle = "";
		private string       m_sThisOperatorName = null;
		private int          m_nQueueID = -1;
		private bool         m_bAnOperatorIsTyping = false;
		private bool         m_bThisOperatorIsTyping = false;
		private bool         m_bDisplayedParticipantsChanged = false;
		private bool         m_bPrivate = false;
		private bool         m_bVisitorIsTyping = false;
		/// <summary>
		/// Stays -1 until an XfrReqSent segment arrives, and each later XfrReqSent overwrites it
		/// with that segment's index.
		/// </summary>
		private int          m_nXfrReqSeg = -1;			// The segment of this chat that requested the transfer
		private string       m_sUnsentText = "";
		/// <summary>
		/// Stays 0 until the first XfrReqSent segment, whereas TransferToOperatorID returns -1 in
		/// that case.
		/// </summary>
		private int          m_nTargetOperatorID = 0;
		private GuiSiteSession m_Session = null;
		private string       m_sPreChatSurvey = "";
		private string       m_sOfflineSurvey = "";
		private string       m_sPostChatSurvey = "";
		private string       m_sFollowUpSurvey = "";
		private int          m_nImageIndex = -1;
		private TreeNode     m_TreeNode = new TreeNode();
		#endregion

		public delegate void SurveyChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// The Synchronized attribute makes subscribing and unsubscribing lock the instance, which
        /// is the same monitor taken by lock(this) in the Status, typing and transfer members.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
		public event SurveyChangedEventHandler SurveyChanged;
		/// <summary>
		/// Called only by the PreChat, Offline and PostChat survey setters, and only when the value
		/// differs. Handlers therefore run while that setter still holds its lock.
		/// </summary>
		protected virtual void OnSurveyChanged(EventArgs e)
		{
			if (SurveyChanged != null)
			// Invokes the delegates
			SurveyChanged(this, e);
		}
		public delegate void TypingStatusChangedEventHandler(object sender, EventArgs e);
        [method: MethodImpl(MethodImplOptions.Synchronized)]
		public event TypingStatusChangedEventHandler TypingStatusChanged;
		/// <summary>
		/// Raised only from the VisitorIsTyping setter inside lock(this), so handlers run under the
		/// instance lock.
		/// </summary>
		protected virtual void OnTypingStatusChanged(EventArgs e)
		{
			if (TypingStatusChanged != null)
				// Invokes the delegates
				TypingStatusChanged(this, e);
		}

		/// <summary>
		/// The status is set directly on the fields, so this change skips the Status setter's
		/// trace. The sess argument is dereferenced for the trace, so a null session throws here.
		/// </summary>
		public GuiChat(string sThisOperatorName, GuiSiteSession sess, int nQueueID, int nChatID, string sChatName, string sChatStyle)
		{
			String sTrace = "Creating GuiChat - Site ID: {0},  Session: {1},  Queue ID: {2},  Chat ID: {3},  Chat Name: {4}";
			Trace.WriteLine(String.Format(sTrace, sess.SiteID, sess.SessionGuid, nQueueID, nChatID, sChatName));
			m_sThisOperatorName = sThisOperatorName;
			m_PrevStatus = GuiChatStatus.None;
			m_Status = GuiChatStatus.WaitingToInsertNewChat;
			m_Session = sess;
			m_nQueueID = nQueueID;
			m_nChatID = nChatID;
			m_sChatName = sChatName;
			m_sChatStyle = sChatStyle;
			Trace.WriteLine("Created chat " + sChatName + " at " + m_dtChatTimestamp.ToString());
		}

		public override string ToString()
		{
			return ChatName;
		}

		/// <summary>
		/// The row's chatID value must be a boxed int, or the cast throws before anything is added.
		/// Both lists are locked in a fixed order, and DespoolChatSegments locks only the second
		/// one.
		/// </summary>
		public ChatSegment AddSegment(DataRow row)
		{
			int nChatID = (int)row["chatID"];
			ChatSegment newSeg = new ChatSegment(row);
			Monitor.Enter(m_arChatSegments.SyncRoot);
			Monitor.Enter(m_arSegsToDespool.SyncRoot);
			try
			{
				m_arChatSegments.Add(newSeg);
				// The index is taken after Add, so it is the new segment's position. For example,
				// with two earlier segments the transfer request lands at index 2.
				if (newSeg.SegmentAction == SegmentAction.XfrReqSent)
					m_nXfrReqSeg = m_arChatSegments.Count - 1;
				m_arSegsToDespool.Add(newSeg);
				if (newSeg.SegmentAction == SegmentAction.XfrReqSent)
					m_nTargetOperatorID = newSeg.TargetOperatorID;
				Trace.WriteLine(String.Format("   New segment for chat {0}: {1}", newSeg.ChatID.ToString(), newSeg.HtmlText));
				// The text is appended inside the same locks, so m_sChatText follows the segment
				// order.
				m_sChatText += newSeg.HtmlText;
			}
			finally
			{
				Monitor.Exit(m_arChatSegments.SyncRoot);
				Monitor.Exit(m_arSegsToDespool.SyncRoot);
			}
			return newSeg;
		}

		/// <summary>
		/// Reverse(0, 2) turns [owner, target] into [target, owner]. ArrayList throws
		/// ArgumentException when fewer than two participants are present.
		/// </summary>
		public void SwapOwners()
		{
			lock(m_arParticipatingOperators.SyncRoot)
			{
				//	Swap the owner with the transferer (the Target Operator)
				m_arParticipatingOperators.Reverse(0, 2);
				m_bDisplayedParticipantsChanged = true;
			}
		}

		/// <summary>
		/// The Private flag is set before the duplicate check, so a rejected duplicate still has
		/// its flag changed. Contains compares entries with Equals, and the first operator added
		/// becomes the owner.
		/// </summary>
		public void AddParticipant(GuiOperator op, bool bPrivate)
		{
			lock(m_arParticipatingOperators.SyncRoot)
			{
				op.Private = bPrivate;
				if (m_arParticipatingOperators.Contains(op))
					throw new ArgumentException("Attempted to add operator " + op.OperatorLogin + " twice to chat " + this.ChatName, "op");
				m_arParticipatingOperators.Add(op);
				m_bDisplayedParticipantsChanged = true;
				Trace.WriteLine(String.Format("GuiChat.AddParticipant() - Added {0} ({1}) to chatID ({2}).", op.OperatorLogin, op.OperatorID, m_nChatID));
			}
		}

		/// <summary>
		/// Removes the first operator whose OperatorID matches. An unknown ID is only traced, and
		/// removing index 0 makes the next operator the owner.
		/// </summary>
		public void RemoveParticipant(int nOperatorID)
		{
			lock(m_arParticipatingOperators.SyncRoot)
			{
				GuiOperator goOperatorToRemove = null;
				foreach (GuiOperator go in m_arParticipatingOperators)
				{
					if (nOperatorID == go.OperatorID)
					{
						goOperatorToRemove = go;
						break;
					}
				}
				if (goOperatorToRemove == null)
				{
					Trace.WriteLine(String.Format("GuiChat.RemoveParticipant() - Unable to find operator ID: {0} in chatID ({1}).", nOperatorID, m_nChatID));
				}
				else
				{
					m_arParticipatingOperators.Remove(goOperatorToRemove);
					m_bDisplayedParticipantsChanged = true;
					Trace.WriteLine(String.Format("GuiChat.RemoveParticipant() - Removed {0} ({1}) from chatID ({2}).", goOperatorToRemove.OperatorLogin, goOperatorToRemove.OperatorID, m_nChatID));
				}
			}
		}

		/// <summary>
		/// After this call ChatOwner returns null and BeenAccepted is false until someone is added.
		/// </summary>
		public void RemoveAllParticipatingOperators()
		{
			lock(m_arParticipatingOperators.SyncRoot)
			{
				m_arParticipatingOperators.Clear();
				m_bDisplayedParticipantsChanged = true;
			}
		}

		public void EmptyDespooledSegments()
		{
			lock(m_arSegsToDespool.SyncRoot)
			{
				m_arSegsToDespool.Clear();
			}
		}

		public TreeNode ChatNode
		{
			get
			{
				lock(m_TreeNode)
				{
					return m_TreeNode;
				}
			}
			set
			{
				lock(m_TreeNode)
				{
					m_TreeNode = value;
				}
			}
		}

		public bool DisplayedParticipantsChanged
		{
			get
			{
				return m_bDisplayedParticipantsChanged;
			}
			set
			{
				m_bDisplayedParticipantsChanged = value;
			}
		}
		public bool AnOperatorIsTyping
		{
			get
			{
				return m_bAnOperatorIsTyping;
			}
			set
			{
				m_bAnOperatorIsTyping = value;
			}
		}
		public bool ThisOperatorIsTyping
		{
			get
			{
				return m_bThisOperatorIsTyping;
			}
			set
			{
                // The value is stored under the instance lock but raises no event, unlike
                // VisitorIsTyping.
                lock(this)
                {
				    m_bThisOperatorIsTyping = value;
                }
			}
		}
		public bool VisitorIsTyping
		{
			get
			{
				return m_bVisitorIsTyping;
			}
			set
			{
                lock(this)
                {
				    //	If it's a change, notify any listeners
				    if (m_bVisitorIsTyping != value)
				    {
					    m_bVisitorIsTyping = value;
					    OnTypingStatusChanged(new EventArgs());
				    }
                }
			}
		}
		/// <summary>
		/// Returns true for exactly four statuses: request sent, accepted, declined, and waiting to
		/// remove the transferrer.
		/// </summary>
		public bool CurrentlyTransferring
		{
			get
			{
				return (GuiChatStatus.XfrRequestSent == m_Status
					|| GuiChatStatus.XfrAccepted == m_Status
					|| GuiChatStatus.XfrDeclined == m_Status
					|| GuiChatStatus.WaitingToRemoveTransferrer == m_Status);
			}
		}
		public int TransferFromOperatorID
		{
			get
			{
				int nOpID = -1;
                lock(this)
                {
                    // Reads the segment recorded by the last XfrReqSent in AddSegment. While
                    // m_nXfrReqSeg is still -1 this returns -1.
                    ChatSegment csSeg = (m_nXfrReqSeg >= 0) ? m_arChatSegments[m_nXfrReqSeg] as ChatSegment : null;
				    if (csSeg != null)
					    nOpID = csSeg.OperatorID;
                }
				return nOpID;
			}
		}
		public int TransferToOperatorID
		{
			get
			{
				int nOpID = -1;
                lock(this)
                {
                    // Same index as TransferFromOperatorID, so it also returns -1 while no transfer
                    // request segment has been added.
                    ChatSegment csSeg = (m_nXfrReqSeg >= 0) ? m_arChatSegments[m_nXfrReqSeg] as ChatSegment : null;
				    if (csSeg != null)
					    nOpID = csSeg.TargetOperatorID;
                }
				return nOpID;
			}
		}		
		public string UnsentText
		{
			get
			{
				lock(m_sUnsentText)
				{
					return m_sUnsentText;
				}
			}
			set
			{
				lock(m_sUnsentText)
				{
					m_sUnsentText = value;
				}
			}
		}
		public string PreChatSurvey
		{
			get
			{
				lock (m_sPreChatSurvey)
				{
					return m_sPreChatSurvey;
				}
			}
			set
			{
				lock (m_sPreChatSurvey)
				{
					if (m_sPreChatSurvey != value)
					{
						// The trace says "Loaded" when the old text was empty and "Re-Loaded"
						// otherwise.
						Trace.WriteLine(((m_sPreChatSurvey.Length == 0) ? "" : "Re-") + "Loaded PreChat Survey");
						m_sPreChatSurvey = value;
						OnSurveyChanged(new EventArgs());
					}
				}
			}
		}
		public string OfflineSurvey
		{
			get
			{
				lock (m_sOfflineSurvey)
				{
					return m_sOfflineSurvey;
				}
			}
			set
			{
				lock (m_sOfflineSurvey)
				{
					if (m_sOfflineSurvey != value)
					{
						Trace.WriteLine(((m_sOfflineSurvey.Length == 0) ? "" : "Re-") + "Loaded Offline Survey");
						m_sOfflineSurvey = value;
						OnSurveyChanged(new EventArgs());
					}
				}
			}
		}
		public string PostChatSurvey
		{
			get
			{
				lock (m_sPostChatSurvey)
				{
					return m_sPostChatSurvey;
				}
			}
			set
			{
				lock (m_sPostChatSurvey)
				{
					if (m_sPostChatSurvey != value)
					{
						Trace.WriteLine(((m_sPostChatSurvey.Length == 0) ? "" : "Re-") + "Loaded PostChat Survey");
						m_sPostChatSurvey = value;
						OnSurveyChanged(new EventArgs());
					}
				}
			}
		}
		public string FollowUpSurvey
		{
			get
			{
				lock (m_sFollowUpSurvey)
				{
					return m_sFollowUpSurvey;
				}
			}
			set
			{
				lock (m_sFollowUpSurvey)
				{
					// Unlike the other three survey setters, this one neither compares values nor
					// raises SurveyChanged.
					m_sFollowUpSurvey = value;
				}
			}
		}
		public int TargetOperatorID
		{
			get
			{
				return m_nTargetOperatorID;
			}
		}
		public GuiSiteSession Session
		{
			get
			{
				return m_Session;
			}
		}
		/// <summary>
		/// Both this property and SiteID dereference the session passed to the constructor.
		/// </summary>
		public Guid SessionGuid
		{
			get
			{
				return m_Session.SessionGuid;
			}
		}
		public string ThisOperatorName
		{
			get
			{
				lock(m_sThisOperatorName)
				{
					return m_sThisOperatorName;
				}
			}
		}
		public int ImageIndex
		{
			get
			{
				return m_nImageIndex;
			}
			set
			{
				m_nImageIndex = value;
			}
		}
		public bool Private
		{
			get
			{
				return m_bPrivate;
			}
			set
			{
				m_bPrivate = value;
			}
		}
		/// <summary>
		/// Returns (SegmentAction)0 when there are no segments. It locks the live list obtained
		/// through Segments.
		/// </summary>
		public SegmentAction LastSegmentAction
		{
			get
			{
				SegmentAction SegAction = (SegmentAction)0;
				ArrayList arSegments = Segments;
				lock(arSegments.SyncRoot)
				{
					if (arSegments.Count > 0)
					{
						ChatSegment csLastSeg = arSegments[arSegments.Count-1] as ChatSegment;
						SegAction = csLastSeg.SegmentAction;
					}
				}
				return SegAction;
			}
		}
		public GuiChatStatus Status
		{
			get
			{
				return m_Status;
			}
			set
			{
                lock(this)
                {
				    // The trace is written before the fields change, so it shows the old status
				    // and the new value together.
				    Trace.WriteLine("Chat " + ChatName + " changing status from " + m_Status + " to " + value);
				    m_PrevStatus = m_Status;
				    m_Status = value;
                }
			}
		}
		public GuiChatStatus PrevStatus
		{
			get
			{
				return m_PrevStatus;
			}
		}
		public string ChatName
		{
			get
			{
				return m_sChatName;
			}
		}
		public int QueueID
		{
			get
			{
				return m_nQueueID;
			}
		}
		public int ChatID
		{
			get
			{
				return m_nChatID;
			}
		}
		public string ChatStyle
		{
			get
			{
				lock(m_sChatStyle)
				{
					return m_sChatStyle;
				}
			}
			set
			{
				lock(m_sChatStyle)
				{
					m_sChatStyle = value;
				}
			}
		}
		public int SiteID
		{
			get
			{
				return m_Session.SiteID;
			}
		}
		public DateTime ChatTimestamp
		{
			get
			{
				return m_dtChatTimestamp;
			}
		}
		/// <summary>
		/// Becomes true as soon as any participant has been added, because the first entry counts
		/// as the owner.
		/// </summary>
		public bool BeenAccepted
		{
			get
			{
				return null != ChatOwner;
			}
		}
		public GuiOperator ChatOwner
		{
			get
			{
				GuiOperator goOwner = null;
				lock(m_arParticipatingOperators.SyncRoot)
				{
					if (m_arParticipatingOperators.Count > 0)
						goOwner = m_arParticipatingOperators[0] as GuiOperator;
				}
				return goOwner;
			}
		}
		public string AllChatText
		{
			get
			{
				// Rebuilds the text from the segment list on every call instead of reading
				// m_sChatText.
				string strRet = "";
				lock(m_arChatSegments.SyncRoot)
				{
					foreach (ChatSegment csSeg in m_arChatSegments)
						strRet += csSeg.HtmlText;
				}
				return strRet;
			}
		}
		public ArrayList DespoolChatSegments
		{
			get
			{
				ArrayList al;
				lock(m_arSegsToDespool.SyncRoot)
				{
					// The copy is shallow, so callers receive the same segment objects. Cloning
					// and clearing under one lock means each segment added by AddSegment is
					// returned by exactly one drain.
					al = (ArrayList)m_arSegsToDespool.Clone();
					m_arSegsToDespool.Clear();
				}
				return al;
			}
		}
		public string LastTextSeg
		{
			get
			{
				// Returns an empty string when no segments exist.
				string strRet = "";
				lock(m_arChatSegments.SyncRoot)
				{
					if (m_arChatSegments.Count > 0)
					{
						ChatSegment csSeg = m_arChatSegments[m_arChatSegments.Count-1] as ChatSegment;
						strRet = csSeg.HtmlText;
					}
				}
				return strRet;
			}
		}
		/// <summary>
		/// Returns the live list rather than a copy, so callers that iterate it should lock its
		/// SyncRoot as LastSegmentAction does.
		/// </summary>
		public ArrayList Segments
		{
			get
			{
				return m_arChatSegments;
			}
		}
		public ArrayList ParticipatingOperatorsIDs
		{
			get
			{
				// Builds a new list on each call, with IDs in participant order and the owner's ID
				// first.
				ArrayList arIDs = new ArrayList();
				lock(m_arParticipatingOperators.SyncRoot)
				{
					foreach (GuiOperator goOp in m_arParticipatingOperators)
						arIDs.Add(goOp.OperatorID);
				}
				return arIDs;
			}
		}
	}
}
