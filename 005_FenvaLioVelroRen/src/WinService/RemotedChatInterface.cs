/*
 * Exposes the visitor-facing chat and session operations to remoting clients by forwarding each
 * call to the live data manager captured at construction. Most methods pass their arguments
 * straight through. The polling methods also record the visitor's typing state and, in some cases,
 * a chat heartbeat before answering, so a poll also reports activity. A few methods look up the
 * site manager or site session themselves through the manager's indexers and act on them directly.
 * The lease set in InitializeLifetimeService controls how long a remote instance survives.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Lifetime;
using FenvaLio.VelroRen.LiveData;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Deriving from MarshalByRefObject means clients hold a proxy, and every call runs in the
	/// service process against the shared live data.
	/// </summary>
	public sealed class RemotedChatInterface : MarshalByRefObject
	{
		// ------------------------------------------------------
		#region Data Members
		private LiveDataMgr _liveDataMgr;
		#endregion Data Members

		// ------------------------------------------------------
		#region Constructors and destructors
		public RemotedChatInterface()
		{
			// Captures the service's manager once. Methods that name Svc.LiveDataManager directly
			// read the service property again at call time instead of using this field.
			_liveDataMgr = Svc.LiveDataManager;
		}
		#endregion Constructors and destructors

		// ------------------------------------------------------
		// This returns the lease time settings for the visitor pages
		public override Object InitializeLifetimeService()
		{
			ILease lease = (ILease)base.InitializeLifetimeService();

			// Lease properties can only be changed while the lease is still Initial and throw once
			// it is active, so this check keeps a repeated call from failing.
			if (lease.CurrentState == LeaseState.Initial)
			{
				// A new proxy lives at least 10 minutes. Each call extends the remaining time to
				// at least 5 minutes, and a sponsor gets 2 minutes to answer a renewal request.
				lease.InitialLeaseTime = TimeSpan.FromMinutes(10);
				lease.RenewOnCallTime = TimeSpan.FromMinutes(5);
				lease.SponsorshipTimeout = TimeSpan.FromMinutes(2);
			}
			return(lease);
		}
		// ------------------------------------------------------

		// ------------------------------------------------------
		// Commands
		public void ReportChatHeartBeat(int chatID, Guid sessionGuid)
		{
			_liveDataMgr.ReportChatHeartBeat(chatID,sessionGuid);

			return;
		}

		// ------------------------------------------------------
		public bool ReportSiteSessionActivity(int siteID, Guid sessionGuid)
		{
			return _liveDataMgr.ReportSessionHeartBeat(siteID,sessionGuid);
		}
		
		// ------------------------------------------------------
		public int InitChat(int siteID, int queueID, Guid guidBrowser, string clientIP, BrowserCapabilities browser, Guid guidSession, out Object newSessionGuid, out SurveyForm form)
		{
			// The manager receives browser by ref, so any reassignment it makes reaches only this
			// parameter and not the remote caller. The new session guid comes back boxed as
			// Object.
			return _liveDataMgr.InitChat(siteID, queueID, guidBrowser, clientIP, ref browser, guidSession, out newSessionGuid, out form);
		}
		// ------------------------------------------------------
		public SurveyForm GetSurveyFromQueue(int queueID, int siteID, ChatSurveyType surveyType)
		{
			// Local Data Members
			SurveyForm surveyForm = null;

			
			// The site id indexer yields null for an unknown site. That null and an unknown queue
			// are both turned into ArgumentOutOfRangeException carrying the offending id.
			SiteMgr siteMgr = _liveDataMgr[siteID];
			if (siteMgr == null)
				throw new ArgumentOutOfRangeException("siteID",siteID,"Invalid site id given");

			ChatQueue chatQueue = siteMgr.GetChatQueue(queueID);
			if (chatQueue == null)
				throw new ArgumentOutOfRangeException("queueID",queueID,"Invalid queue id given");

			surveyForm = chatQueue.GetSurveyForm(surveyType);


			return surveyForm;
		}
		// ------------------------------------------------------
		public SurveyForm GetSurveyFromChat(int chatID, ChatSurveyType type)
		{
			return _liveDataMgr.GetSurveyFromChat(chatID,type);
		}
		// ------------------------------------------------------
		public void SurveyResponse(int siteID, int chatID, Guid guidSession, SurveyForm form)
		{
			_liveDataMgr.SurveyResponse(siteID,chatID,guidSession,form);
		}
		// ------------------------------------------------------
		public void GetChatPageLoadValues(int chatID, Guid sessionID, out string siteName, out string queueName, out string operatorName)
		{
			_liveDataMgr.GetChatPageLoadValues(chatID,sessionID,out siteName, out queueName, out operatorName);
		}
		// ------------------------------------------------------
		public byte[] GetQueueStatusImage(int siteID, int queueID)
		{
			return _liveDataMgr.GetQueueStatusImage(siteID,queueID);
		}
		// ------------------------------------------------------
		public bool UpdateSessionDetails(int siteID, Guid sessionGuid, string screenRes, string target, string referrer, string pageTitle, string cookies, string queryString)
		{
			// The argument order changes here: queryString moves ahead of referrer, pageTitle and
			// cookies to match the manager's parameter order.
			return _liveDataMgr.UpdateSessionDetails(siteID,ref sessionGuid, screenRes, target, queryString, referrer, pageTitle, cookies);
		}
		// ------------------------------------------------------
		public bool HasOperatorAcceptedChat(int chatID, Guid sessionGuid)
		{
			// Asking whether an operator accepted also counts as a chat heartbeat for this visitor
			// session.
			_liveDataMgr.ReportChatHeartBeat(chatID,sessionGuid);
			return Svc.LiveDataManager.HasOperatorAcceptedChat(chatID,sessionGuid);
		}
		// ------------------------------------------------------
		public bool IsChatSegmentsPending(int siteID, int chatID, Guid sessionID, bool isVisitorTyping, out bool isOperatorTyping)
		{
			// Order matters here. The visitor's typing flag is stored first, then the operators'
			// typing state is read into the out parameter, then the heartbeat is sent, and only
			// then is the pending check made.
			_liveDataMgr.ReportVisitorTypingStatus(chatID,sessionID,isVisitorTyping);
			isOperatorTyping = _liveDataMgr.AreOperatorsTyping(chatID);
			_liveDataMgr.ReportChatHeartBeat(chatID,sessionID);
			
			return Svc.LiveDataManager.ChatSegmentsPending(siteID,chatID,sessionID);
		}
		// ------------------------------------------------------
		public bool IsPushPending(int siteID, Guid sessionID, int chatID)
		{
			// Local Data Members
			bool pushPending = false;

			// A missing session is answered with false, not an exception, so a stale visitor page
			// gets "no push". chatID plays no part in the answer.
			SiteSession session = _liveDataMgr[siteID,sessionID];
			if (session != null && session.Pushing)
				pushPending = true;

			return pushPending;
		}
		// ------------------------------------------------------
		public void ReportChatEnded(int chatID, Guid sessionID)
		{
			_liveDataMgr.VisitorLeavingChat(sessionID,chatID);
		}
		// ------------------------------------------------------
		public MonitorCommand CheckSessionForMonitorCommands(int siteID, Guid sessionID)
		{
			return _liveDataMgr.CheckSessionForMonitorCommands(siteID,sessionID);
		}
		// ------------------------------------------------------
		public void ReportChatInvitationResponse(int siteID, Guid sessionID, bool accepted)
		{
			// An unknown site or session is only traced; the caller gets no error and the response
			// is dropped.
			SiteSession session = _liveDataMgr[siteID,sessionID];
			if (session != null)
				session.ChatInvitationResponse(accepted);
			else
				Trace.WriteLine("(Handled violation)RemotedChatInterface.ReportChatInvitaionResponse() - Handed invalid site id or sessino id.");
		}
		// ------------------------------------------------------
		public bool PostChatSegment(int chatID, Guid sessionGuid, string text)
		{
			return _liveDataMgr.VisitorSendingSegment(chatID,sessionGuid,text);
		}
		// ------------------------------------------------------
		public ChatSegment[] DespoolPendingChatSegments(int siteID, int chatID, Guid sessionID, bool isVisitorTyping, out bool isOperatorTyping)
		{
			// Same typing exchange as IsChatSegmentsPending, but no chat heartbeat is reported
			// before the segments are despooled.
			_liveDataMgr.ReportVisitorTypingStatus(chatID,sessionID,isVisitorTyping);
			isOperatorTyping = _liveDataMgr.AreOperatorsTyping(chatID);
			return _liveDataMgr.DespoolChatSegments(siteID,chatID,sessionID);
		}
		// ------------------------------------------------------
		public string PushVisitor(int siteID, Guid sessionID, int chatID)
		{
			// Local Data Members
			string pushURL = null;

			SiteSession session = _liveDataMgr[siteID,sessionID];
			if (session != null && session.Pushing)
			{
				// The URL is handed out once. Clearing PushURL after reading it means a repeat
				// call returns null until PushURL is set again.
				pushURL = session.PushURL;
				session.PushURL = null;
			}
			return pushURL;
		}
		// ------------------------------------------------------
		public void CreateNewSession(int siteID, bool hasDefaultQueue, Guid browserGuid, Guid sessionGuid, string clientIP, BrowserCapabilities browser, DateTime startTime)
		{
			// The ref arguments are this method's own parameter copies, so changes the manager
			// makes to them never return to the caller.
			_liveDataMgr.CreateNewSession(siteID,hasDefaultQueue,ref browserGuid, ref sessionGuid,clientIP,ref browser,ref startTime);
		}
		// ------------------------------------------------------
		public void GetChatEngineValues(int chatID, Guid sessionID, out string styleString, out string visitorName)
		{
			// Both values come from the service's current manager. The visitor name lookup also
			// needs the session id, while the style needs only the chat id.
			styleString = Svc.LiveDataManager.GetChatStyle(chatID);
			visitorName = Svc.LiveDataManager.GetVisitorName(chatID,sessionID);
		}
		// ------------------------------------------------------
	}
}
