using System;
using System.Collections;
#if MONO
#else
using System.Diagnostics;
#endif
using System.Data;
using System.Threading;

namespace FenvaLio.VelroRen.WinService
{
	public sealed class ChatManager
	{
		private Hashtable m_htChats;
		private int m_nNextChatID;
		private TimeSpan m_tsHeartbeatTimeout = TimeSpan.FromSeconds(90);
        private TimeSpan m_tsDemoModeNagTimeout = TimeSpan.FromSeconds(180);
        private DateTime m_dtNextDemoModeNag = DateTime.MinValue;
        private bool m_bInDemoMode;

		public ChatManager()
		{
			m_htChats = new Hashtable();
			m_nNextChatID = 1;

			Svc.SvcOneSecondTimerEvent +=new Svc.SvcOneSecondTimerEventHandler(OneSecondTimer);

            if (VelroRenLicenseMode.Demo == Svc.License.Mode)
            {
                Trace.WriteLine("ChatManager is starting in demo mode");
                m_bInDemoMode = true;
                m_dtNextDemoModeNag = DateTime.UtcNow;
                m_dtNextDemoModeNag.AddSeconds(m_tsDemoModeNagTimeout.TotalSeconds);
            }
            else
                m_bInDemoMode = false;
		}

        public void RemoveOperatorIfInChats(Operator op)
        {
            lock (m_htChats.SyncRoot)
            {
                foreach (Chat chat in m_htChats.Values)
                    chat.RemoveOperatorIfInChat(op);
            }
        }

        public void ReportVisitorTypingStatus(int chatID, Guid sessionID,
                                bool isVisitorTyping)
        {
            lock (m_htChats.SyncRoot)
            {
                Chat chat = m_htChats[chatID] as Chat;
                if (null != chat)
                    chat.VisitorIsTyping(sessionID, isVisitorTyping);
            }
        }

        public bool AreOperatorsTyping(int nChatID)
        {
            bool retVal = false;

            lock (m_htChats.SyncRoot)
            {
                Chat chat = m_htChats[nChatID] as Chat;
                if (null != chat)
                    retVal = chat.AreOperatorsTyping;
            }

            return retVal;
        }

        public void SetOperatorTypingStatus(int nOperatorID, int nChatID,
                                            bool bTyping)
        {
            lock (m_htChats.SyncRoot)
            {
                Chat chat = m_htChats[nChatID] as Chat;
                if (null != chat)
                    chat.OperatorIsTyping(nOperatorID, bTyping);
            }
        }

        public bool VisitorChatSegmentsPending(int nChatID, Guid guidSession, out int nNumSegments)
		{
			bool bRetVal = false;
			nNumSegments = 0;

			lock(m_htChats.SyncRoot)
			{
				// Find chat with the id passed in
				Chat chat = m_htChats[nChatID] as Chat;
				if(chat != null)
				{
					nNumSegments = chat.VisitorChatSegmentsPending(guidSession, nChatID);
					bRetVal = true;
				}
			}

			return bRetVal;
		}

        public ChatSegment[] DespoolVisitorChatSegments(int nChatID, Guid guidSession)
        {
            ChatSegment[] retVal = null;

            lock (m_htChats.SyncRoot)
            {
                // Find chat with the id passed in
                Chat chat = m_htChats[nChatID] as Chat;
                if (null != chat)
                {
                    retVal = chat.DespoolVisitorChatSegments(nChatID,
                                                             guidSession);
                }
            }

            return retVal;
        }

		public void ReportChatHeartBeat(int nChatID, Guid guidSession)
		{
			lock(m_htChats.SyncRoot)
			{
				// Find chat with the id passed in
				Chat chat = m_htChats[nChatID] as Chat;
				if(chat != null)
					chat.ReportChatHeartBeat(guidSession);
			}
		}

        public DataTable GetChatSurveyItems(int nQueueID)
        {
            DataTable retVal = null;
            Chat chat;

            lock(m_htChats.SyncRoot)
            {
                IEnumerator enumerator = m_htChats.Values.GetEnumerator();
                while(enumerator.MoveNext()) 
                {
                   chat = (Chat)enumerator.Current;
                   if (chat.QueueID == nQueueID)
                   {
                        if(null == retVal)
                        {
                            retVal = chat.ChatSurveyItems;
                            retVal.TableName = "ChatSurveys";
                            System.Diagnostics.Trace.WriteLine("   CM - Getting " + retVal.Rows.Count.ToString() + " Chat Survey Items for chat "
                                                                        + chat.ChatName + " on QueueID: " + nQueueID.ToString() + " (Creating new table)"); 
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("   CM - Getting " + retVal.Rows.Count.ToString() + " Chat Survey Items for chat "
                                                                        + chat.ChatName + " on QueueID: " + nQueueID.ToString()); 
                            foreach(DataRow row in chat.ChatSurveyItems.Rows)
                            {
                                retVal.ImportRow(row);
                            }
                            
                        }
                   }
                }
            }
            return retVal;
        }

        public ArrayList GetChatSegmentsByQueue(int nQueueID)
        {
            ArrayList retVal = new ArrayList();
            lock (m_htChats.SyncRoot)
            {
                IEnumerator enumerator = m_htChats.Values.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    Chat chat = (Chat)enumerator.Current;
                    if (chat.QueueID == nQueueID)
                    {
                        foreach (ChatSegment seg in chat.ChatSegments)
                            retVal.Add(seg);
                    }
                }
            }

            return retVal;
        }

        public bool IsSessionInChat(SiteSession session)
        {
            bool retVal = false;
            lock (m_htChats.SyncRoot)
            {
                foreach (Chat chat in m_htChats.Values)
                {
                    if (chat.IsVisitorInChat(session))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }

        public Chat GetChat(int nChatID)
        {
            Chat retVal = null;
            lock (m_htChats.SyncRoot)
            {
                retVal = (m_htChats[nChatID] as Chat);
                if (retVal == null)
                    throw new ArgumentException("Invalid chat ID: " + nChatID,
                            "nChatID");
            }
            return retVal;
        }

		public SurveyForm GetSurveyFromChat(int nChatID, ChatSurveyType type)
		{
			SurveyForm retVal;

			lock(m_htChats.SyncRoot)
			{
				// Find chat with the id passed in
				Chat chat = (Chat)m_htChats[nChatID];
				if(chat == null)
					throw new ArgumentException("Invalid chat ID: " + nChatID, "nChatID");

				retVal = chat.GetSurvey(type);
			}

			return retVal;
		}

		public Chat InitChat(int nAccountID, int nSiteID, int nQueueID, string sChatStyle, SiteSession session, SurveyForm form)
		{
            Chat chat = null;
			// Generate a new chat ID
			int nChatID = Interlocked.Increment(ref m_nNextChatID);

			lock(m_htChats.SyncRoot)
			{
				// Create a new chat
				chat = new Chat(nAccountID, nSiteID, session, nChatID, TimeSpan.FromSeconds(300), nQueueID, form);
                chat.ChatStyle = sChatStyle;

				// Store the chat
				m_htChats.Add(nChatID, chat);
                Trace.WriteLine("InitChat() - QueueID: " + nQueueID.ToString() + ",  Chat ID: " + nChatID.ToString());
			}
			return chat;
		}

        public Chat RemoveChat(int nChatID, bool bPersist)
        {
            Chat retVal = null;
            lock (m_htChats.SyncRoot)
            {
                // Find chat with the id passed in
                retVal = m_htChats[nChatID] as Chat;
                if (null == retVal)
                {
                    throw new ArgumentException("Invalid chat ID: " + nChatID,
                                                "nChatID");
                }

                retVal.DeactiveteChat(bPersist);

                // Remove chat from table
                m_htChats.Remove(nChatID);
            }

            return retVal;
        }

        public void PreChatSurveyResponse(int nChatID, Guid guidSession, SurveyForm form)
        {
            lock (m_htChats.SyncRoot)
            {
                // Find chat with the id passed in
                Chat chat = m_htChats[nChatID] as Chat;
                if (chat == null)
                    throw new ArgumentException("Invalid chat ID: " + nChatID, "nChatID");

                chat.ChatName = form.ChatName;
                Trace.WriteLine("Chat Name: " + chat.ChatName);
                // Create chat segment to send to the operators
                ChatSegment segment = new ChatSegment(nChatID,
                                                       chat.ChatName,
                                                       -1,
                                                       guidSession,
                                                       true,
                                                       SegmentAction.ReportPreChatSurveyResults,
                                                       "",
                                                       0, chat.QueueID, ChatAudio.On);
                segment.ChatStyle = chat.ChatStyle;
                Trace.WriteLine("ChatManager.PreChatSurveyResponse() - Chat ID: " + nChatID.ToString() + "\r\nChatStyle:\r\n" + chat.ChatStyle);
                // Send the chat
                chat.PreChatSurveyResponse(form, segment);
            }
        }

        public void NewVisitorChatSegment(int nChatID, Guid guidSession,
                                          SegmentAction action, string sText)
        {
            lock (m_htChats)
            {
                // Find chat with the id passed in
                Chat chat = m_htChats[nChatID] as Chat;
                if (null == chat)
                    return;

                sText = ChatSegment.FormatSegment(chat.ChatName, sText,
                                                  SegmentFormat.DeliverToOperator);
                ChatSegment segment = new ChatSegment(nChatID, chat.ChatName, -1,
                                                      guidSession, false,
                                                      action, sText, 0, 0, ChatAudio.On);
                chat.NewChatSegment(segment);
                if (SegmentAction.EndChat == chat.LastAction)
                    // Remove chat from table
                    RemoveChat(segment.ChatID, true);
            }
        }

        public void ChatTimedOut(Chat chat)
        {
			ChatSegment seg = new ChatSegment(chat.ChatID, chat.ChatName, -1,
				Guid.Empty, false, SegmentAction.EndChat,
				ChatSegment.FormatSystemSegment("The chat timed out after " +
				m_tsHeartbeatTimeout.TotalSeconds.ToString() + " seconds"),
                0, 0, ChatAudio.On);

			chat.NewChatSegment(seg);
        }

        public void NewOperatorChatSegment(Operator op, ChatSegment seg)
        {
            lock (m_htChats.SyncRoot)
            {
                if (SegmentAction.Accept == seg.SegmentAction &&
                    Svc.License.UseVelroRenBranding)
                    seg.HtmlText += Message(false);

                // Find chat with the id passed in
                Chat chat = (Chat)m_htChats[seg.ChatID];
                if (null == chat)
                {
                    throw new Exception(string.Format(
                        "Could not find chat {0} (ID {1}) to send segment to.",
                        seg.ChatName, seg.ChatID));
                }

                // Already accepted?
                Trace.WriteLine("ChatManager.NewChatSegment() - SegmentAction: " + seg.SegmentAction + ",  Previously accepted: " + chat.ChatAccepted.ToString());
                if (SegmentAction.Accept == seg.SegmentAction &&
                    chat.ChatAccepted)
                {
                    throw new Exception("The chat was already accepted by " +
                                        chat.ChatAcceptedBy + 
                                        ".\r\n\r\nYou can join the chat if you would like.");
                }

                chat.NewChatSegment(op, seg);

                if (SegmentAction.EndChat == chat.LastAction)
                    // Remove chat from table
                    RemoveChat(seg.ChatID, true);
            }
        }

        public bool ChatAccepted(int nChatID)
        {
            bool retVal = false;
			lock(m_htChats.SyncRoot)
			{
				// Find chat with the id passed in
				Chat chat = (Chat)m_htChats[nChatID];
				if(chat == null)
					throw new ArgumentException("Invalid chat ID: " + nChatID, "nChatID");

				retVal = chat.ChatAccepted;
			}

            return retVal;
        }

		public string GetChatStyle(int nChatID)
		{
			string retVal;
			lock(m_htChats.SyncRoot)
			{
				// Find chat with the id passed in
				Chat chat = (Chat)m_htChats[nChatID];
				if(chat == null)
					throw new ArgumentException("Invalid chat ID: " + nChatID, "nChatID");

				retVal = chat.ChatStyle;
			}

			return retVal;
		}

        public string GetVisitorName(int nChatID, Guid guidSession)
        {
            string retVal;

            lock(m_htChats.SyncRoot)
            {
                // Find chat with the id passed in
                Chat chat = (Chat)m_htChats[nChatID];
                if(chat == null)
                    throw new ArgumentException("Invalid chat ID: " + nChatID, "nChatID");

                retVal = chat.GetVisitorName(guidSession);
            }

            return retVal;
        }

        private void OneSecondTimer(object sender, Svc.SvcOneSecondTimerEventArgs args)
        {
            lock (m_htChats.SyncRoot)
            {
                DateTime dtNow = DateTime.UtcNow;

                bool bDemoNag = false;
                // Check to see if we need to nag the visitor
                if (m_bInDemoMode && dtNow >= m_dtNextDemoModeNag)
                {
                    if (VelroRenLicenseMode.Demo != Svc.License.Mode)
                    {
                        m_bInDemoMode = false;
                    }
                    else
                    {
                        m_dtNextDemoModeNag = DateTime.UtcNow.AddSeconds(m_tsDemoModeNagTimeout.TotalSeconds);
                        bDemoNag = true;
                    }
                }

                ArrayList timedOut = new ArrayList();
                foreach (Chat chat in m_htChats.Values)
                {
                    switch (chat.State)
                    {
                        case ChatState.WaitingForPrechatSurvey:
                            break;
                        case ChatState.WaitingForOperatorToAccept:
                            break;
                        case ChatState.ReadyForSegments:
                            break;
                        case ChatState.WaitingForOfflineSurvey:
                            break;
                        case ChatState.WaitingForPostChatSurvey:
                            break;
                        case ChatState.WaitingToPersist:
                            break;
                    }

                    if (DateTime.UtcNow - chat.LastHeartbeat >
                        m_tsHeartbeatTimeout)
                    {
                        timedOut.Add(chat);
                    }
                    else if (bDemoNag && chat.ChatAccepted &&
                             ChatState.ReadyForSegments == chat.State)
                    {
                        // Add a segment to the queue
                        ChatSegment seg = new ChatSegment(chat.ChatID,
                            chat.ChatName, -1, Guid.Empty, false, 
                            SegmentAction.VelroRenDemoMessage, Message(true), 0, 0, ChatAudio.On);
                        chat.NewChatSegment(seg);
                    }
                }

                foreach (Chat chat in timedOut)
                {
                    try { ChatTimedOut(chat); }
                    catch (Exception e)
                    { Trace.WriteLine(e.ToString()); }

                    RemoveChat(chat.ChatID, true);
                }
            }
        }

        private string Message(bool bNag)
        {
            string retVal = "";

            if (bNag)
            {
                string s = 
                    ">vid/<>i/<>tnof/<>a/<xaMthgiS>\"knalb_\"=tegrat \"elpmaxe.rodnev-tahc.www//:ptth\"=ferh a< yb derewop si noisrev omed sihT>\"1\"=ezis \"080808#\"=roloc tnof<>i<>\"gsMmetsys\"=ssalc vid<";
                for (int i = s.Length - 1; i >= 0; i--)
                    retVal += s[i];
            }
            else
            {
                string s =
                   ">vid/<>i/<>tnof/<>a/<xaMthgiS>\"knalb_\"=tegrat \"elpmaxe.rodnev-tahc.www//:ptth\"=ferh a< yb derewoP>\"1\"=ezis \"080808#\"=roloc tnof<>i<>\"gsMmetsys\"=ssalc vid<";
                for (int i = s.Length - 1; i >= 0; i--)
                    retVal += s[i];                        
            }

            return retVal;
        }

        private void AddOperator(int nChatID, Operator op, bool bRing)
		{
			lock(m_htChats.SyncRoot)
			{
				// Find chat with the id passed in
				Chat chat = (Chat)m_htChats[nChatID];
				if(chat == null)
					throw new ArgumentException("Invalid chat ID: " + nChatID, "nChatID");

				chat.AddOperator(op, bRing);
			}
		}

		private void RemoveOperator(int nChatID, Operator op)
		{
			lock(m_htChats.SyncRoot)
			{
				// Find chat with the id passed in
				Chat chat = (Chat)m_htChats[nChatID];
				if(chat == null)
					throw new ArgumentException("Invalid chat ID: " + nChatID, "nChatID");

				chat.RemoveOperator(op);
			}
		}
	}
}
