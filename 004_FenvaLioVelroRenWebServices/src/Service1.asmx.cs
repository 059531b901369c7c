/*
 * Exposes a SOAP web service for an operator client, covering login, availability, chats, instant
 * messages and surveys, and forwards every call to a WinService.WebSvcMgr. Global's
 * Application_Start registers a TCP channel and registers WebSvcMgr as a client-activated type at
 * a local TCP endpoint. Because of that, each `new WebSvcMgr()` here creates a fresh remote object
 * for that one call, and nothing is kept between requests. Most methods catch any exception, write
 * it to Trace and return its full text through a failure-reason out parameter or a string return,
 * leaving the real result at its default. The survey-editing methods have no catch, so their
 * exceptions reach the caller as SOAP faults.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Web;
using System.Web.Services;

namespace FenvaLio.VelroRen.WebServices
{
	/// <summary>
	/// Summary description for Service1.
	/// </summary>
	[WebServiceAttribute( Namespace = "http://www.FenvaLio.com/WebServices" )]
	public class VelroRenWebService : System.Web.Services.WebService
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public VelroRenWebService()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		#endregion

        /// <summary>
        /// The bool comes straight from WebSvcMgr. A false result with a non-null sFailureReason
        /// means the call threw, while false with a null reason means the service itself returned
        /// false.
        /// </summary>
        [WebMethod]
        public bool SetOperatorActiveQueueStatus(Guid GuiGuid, int nAccountID, int nOperatorID, int nSiteID, int nQueueID, bool bActive, out string sFailureReason)
        {
            bool bRetVal = false;
            // Set before the try so the out parameter is definitely assigned, and stays null on
            // every path that does not throw.
            sFailureReason = null;
            try
            {
                // The type was registered as client-activated in Application_Start, so this
                // constructor creates the object at the TCP endpoint rather than in this process.
                // Failing to reach that endpoint surfaces as an exception caught below.
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                bRetVal = svcMgr.SetOperatorActiveQueueStatus(GuiGuid, nAccountID, nOperatorID, nSiteID, nQueueID, bActive);
            }
            catch (Exception x)
            {
                // ToString keeps the exception type, message and stack trace, so the client gets
                // the full text rather than only the message.
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
            return bRetVal;
        }

        [WebMethod]
        public bool ChangeOperatorAvailability(Guid GuiGuid, int nAccountID, int nOperatorID, int Avail, out string sFailureReason)
        {
            bool bRetVal = false;
            sFailureReason = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                // A plain cast does not check that Avail names a defined OperatorAvailability
                // member. For example, 99 is forwarded as (OperatorAvailability)99, and any
                // rejection is left to WebSvcMgr.
                bRetVal = svcMgr.ChangeOperatorAvailability(GuiGuid, nAccountID, nOperatorID, (OperatorAvailability)Avail);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
            return bRetVal;
        }

        [WebMethod]
        public bool ChangeOperatorIMAvail(Guid GuiGuid, int nAccountID, int nOperatorID, bool bIMAvail, out string sFailureReason)
        {
            bool bRetVal = false;
            sFailureReason = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                bRetVal = svcMgr.ChangeOperatorIMAvail(GuiGuid, nAccountID, nOperatorID, bIMAvail);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
            return bRetVal;
        }

        /// <summary>
        /// Builds the GUI's endpoint from an IP address and nGUIPort, then passes it with the
        /// version and credentials to WebSvcMgr.OperatorLogin, which fills dsInit.
        /// </summary>
        [WebMethod]
        public bool OperatorLogin(Guid OperatorGuiGuid, string sGuiVersion, string sAccount, string sOperator, string sPassword, string sPubishedIP, int nGUIPort, out DataSet dsInit, out string sFailureReason)
        {
            string sOperatorGuiGuid = "D8D8C79B-0B11-4cec-A1D3-1CDAD6534A85";
            bool bRetVal = false;
            sFailureReason = null;
            dsInit = null;

            try
            {
                // Only a client presenting this one fixed GUID gets past this check. Any other
                // value throws, and the catch turns that into a false result with the message in
                // sFailureReason.
                if (OperatorGuiGuid != new Guid(sOperatorGuiGuid))
                    throw new Exception("Invalid client attempted to log in.");

                IPAddress ip;

                // When the client sends no published IP, the request's source address is used
                // instead, meaning the address the web server saw the request come from.
                if (null == sPubishedIP)
                {
                    string sHostAddress = Context.Request.UserHostAddress;
                    // IPAddress.Parse throws FormatException on a malformed string, which ends in
                    // the catch below and leaves bRetVal false.
                    ip = IPAddress.Parse(sHostAddress);
                    Trace.WriteLine("OperatorInterface.OperatorLogin() - Using Context.Request.UserHostAddress IP: " + ip.ToString());
                }
                else
                {
                    ip = IPAddress.Parse(sPubishedIP);
                    Trace.WriteLine("OperatorInterface.OperatorLogin() - Using published IP: " + sPubishedIP);
                }

                // IPEndPoint throws ArgumentOutOfRangeException when nGUIPort is outside 0 to
                // 65535, so a bad port also fails the login before WebSvcMgr is created.
                IPEndPoint GUIendPoint = new IPEndPoint(ip, nGUIPort);

                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                bRetVal = svcMgr.OperatorLogin(sGuiVersion, sAccount, sOperator, sPassword, GUIendPoint, out dsInit);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
            return bRetVal;
        }

        [WebMethod]
        public bool GuiConnected(Guid guiGuid, out DataSet ds, out string sFailureReason)
        {
            bool bRetVal = false;
            sFailureReason = null;
            // Preset to null so the client receives a null data set whenever the remote call
            // throws.
            ds = null;

            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                bRetVal = svcMgr.GuiConnected(guiGuid, out ds);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
            return bRetVal;
        }

        [WebMethod]
        public void OperatorLogout(Guid guiGuid, int nOperatorID, DataSet ds, out string sFailureReason)
        {
            sFailureReason = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                // This operation returns nothing, so a non-null sFailureReason is the only sign of
                // failure the caller gets.
                svcMgr.OperatorLogout(guiGuid, nOperatorID, ds);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
        }

        [WebMethod]
        public void SyncLiveData(Guid guiGuid, out DataSet ds, out string sFailureReason)
        {
            Trace.WriteLine("VelroRenWebService.SyncLiveData() - Gui Guid " + guiGuid.ToString());
            sFailureReason = null;

            ds = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                // Returns whatever SyncGui gives, which may itself be null. On an exception ds
                // stays null and the reason is set instead.
                ds = svcMgr.SyncGui(guiGuid);

            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
        }

		/// <summary>
		/// Reverses the usual pattern: the return value is the error text (null on success), and
		/// the chat IDs come back through ar.
		/// </summary>
		[WebMethod]
        public string GetChatIDsFromBrowserCookie(Guid guiGuid, Guid guidBrowserCookie, out ArrayList ar)
		{
			Trace.WriteLine("VelroRenWebService.GetChatIDsFromBrowserCookie() - Browser Cookie " + guidBrowserCookie.ToString());
			string sRetVal = null;
			ar = null;

			try
			{
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                ar = svcMgr.GetChatIDsFromBrowserCookie(guiGuid, guidBrowserCookie);
			}
			catch (Exception x)
			{
				sRetVal = x.ToString();
				Trace.WriteLine(sRetVal);
				// Cleared so the caller always gets null IDs whenever an error string is returned.
				ar = null;
			}

			return sRetVal;
		}

        [WebMethod]
        public bool SetOperatorTypingStatus(Guid GuiGuid, int nOperatorID, int nChatID, bool bTyping, out string sFailureReason)
        {
            bool bRetVal = false;
            sFailureReason = null;

            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                // Any result of the service call is not used. bRetVal becomes true whenever the
                // call returns without throwing.
                svcMgr.SetOperatorTypingStatus(GuiGuid, nOperatorID, nChatID, bTyping);
                bRetVal = true;
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }

            return bRetVal;
        }


        [WebMethod]
        public void SendChatSegment(Guid GuiGuid, int nAccountID, int nChatID, string sChatName, string sOperatorLogin, int nOperatorID, bool bPrivate, int nSegmentAction, string htmlText, int nTargetOperator, int nTargetQueue, int nAudio, int fmt, out string sFailureReason)
        {
            sFailureReason = null;

            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                // Three ints are cast to SegmentAction, ChatAudio and SegmentFormat without range
                // checks, so out-of-range values reach WebSvcMgr unchanged.
                svcMgr.SendChatSegment(GuiGuid, nAccountID, nChatID, sChatName, sOperatorLogin, nOperatorID, bPrivate, (SegmentAction)nSegmentAction, htmlText, nTargetOperator, nTargetQueue, (ChatAudio)nAudio, (SegmentFormat)fmt);
            }
            catch (Exception x)
            {
                // sFailureReason is still null here, and concatenating null with a string yields
                // just that string, so the result matches a plain assignment.
                sFailureReason += x.ToString();
                Trace.WriteLine(sFailureReason);
            }
        }

        /// <summary>
        /// The filter arguments are typed object so each can be sent as null or as a value. They go
        /// to GetChatSummaries untouched, and this method does not interpret them.
        /// </summary>
        [WebMethod]
        public DataSet GetChatSummaries(Guid GuiGuid, int nThisOperatorID, object minTime, object maxTime, object chatName, object siteID, object queueID, object acceptingOperatorID, out string sFailureReason)
        {
            DataSet dsRetVal = null;
            sFailureReason = null;

            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                dsRetVal = svcMgr.GetChatSummaries(GuiGuid, nThisOperatorID, minTime, maxTime, chatName, siteID, queueID, acceptingOperatorID);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }

            return dsRetVal;
        }

        [WebMethod]
        public DataSet GetChatAndSurveys(Guid GuiGuid, int nChatID, out string sFailureReason)
        {
            DataSet dsRetVal = null;
            sFailureReason = null;

            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                dsRetVal = svcMgr.GetChatAndSurveys(GuiGuid, nChatID);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }

            return dsRetVal;
        }

        [WebMethod]
        public void InviteChat(Guid GuiGuid, int nAccountID, int nSiteID, Guid guidSession, int nOperatorID, out string sFailureReason)
        {
            sFailureReason = null;

            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                svcMgr.InviteChat(GuiGuid, nAccountID, nSiteID, guidSession, nOperatorID);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
        }

        /// <summary>
        /// Like DeleteChats, this returns null on success and the exception text on failure, with
        /// no separate out parameter.
        /// </summary>
        [WebMethod]
        public string SendURL(Guid GuiGuid, int nAccountID, int nChatID, string sChatName, string sOperatorLogin, int nOperatorID, int nSiteID, Guid SessionGuid, string sURL, bool bPush)
        {
            string sRetVal = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                svcMgr.SendURL(GuiGuid, nAccountID, nChatID, sChatName, sOperatorLogin, nOperatorID, nSiteID, SessionGuid, sURL, bPush);
            }
            catch (Exception x)
            {
                sRetVal = x.ToString();
                Trace.WriteLine(sRetVal);
            }
            return sRetVal;
        }

        /// <summary>
        /// ChatIDs is forwarded exactly as given, so how an empty or null array is treated is
        /// decided by WebSvcMgr.
        /// </summary>
        [WebMethod]
        public string DeleteChats(Guid GuiGuid, int[] ChatIDs)
        {
            string sRetVal = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                svcMgr.DeleteChats(GuiGuid, ChatIDs);
            }
            catch (Exception x)
            {
                sRetVal = x.ToString();
                Trace.WriteLine(sRetVal);
            }

            return sRetVal;
        }

        [WebMethod]
        public DataSet GetQueueSurvey(Guid guiGuid, int siteID, int queueID, int chatSurveyType)
        {
            DataSet dsRetVal = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                // Enum.ToObject does the same unchecked conversion as a cast and accepts values
                // that have no named member.
                ChatSurveyType sType = (ChatSurveyType)Enum.ToObject(typeof(ChatSurveyType), chatSurveyType);
                dsRetVal = svcMgr.GetQueueSurvey(guiGuid, siteID, queueID, sType);
            }
            catch (Exception x)
            {
                // Errors are only traced. The caller cannot tell an exception apart from a null
                // data set returned by the service.
                Trace.WriteLine(string.Format("VelroRenWebService.GetQueueSurvey() - {0}", x));
            }

            return dsRetVal;
        }

        /// <summary>
        /// nIMID is passed by ref through to WebSvcMgr, so the value the service leaves in it is
        /// sent back to the client in the SOAP response. sOpToLogin is received but not forwarded.
        /// </summary>
        [WebMethod]
        public void SendIMSegment(Guid GuiGuidFrom, int nAccountID, int nOpFromID, string sOpFromLogin, int nOpToID, string sOpToLogin, string sMessage, int nAction, bool bSenderStartedIM, DateTime dtTimestamp, ref int nIMID, out string sFailureReason)
        {
            sFailureReason = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                svcMgr.SendIMSegment(GuiGuidFrom, nAccountID, nOpFromID, sOpFromLogin, nOpToID, sMessage, (SegmentAction)nAction, bSenderStartedIM, dtTimestamp, ref nIMID);
            }
            catch (Exception x)
            {
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
        }

        [WebMethod]
        public void GetIMHistory(Guid GuiGuid, int nOpMeID, int nOpIMWithID, out string sFailureReason, out DataSet dsHistory)
        {
            dsHistory = null;
            sFailureReason = null;
            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
                svcMgr.GetIMHistory(GuiGuid, nOpMeID, nOpIMWithID, out dsHistory);
            }
            catch (Exception x)
            {
                // Reset so an error is always paired with null history, whatever state the out
                // argument was in.
                dsHistory = null;
                sFailureReason = x.ToString();
                Trace.WriteLine(sFailureReason);
            }
        }

        /// <summary>
        /// Has no catch, so any exception, including a failure to create WebSvcMgr, propagates and
        /// ASP.NET returns it to the client as a SOAP fault. The int is cast to ChatSurveyType
        /// without a range check.
        /// </summary>
        [WebMethod]
        public bool AddTempSurvey(Guid guiGuid, int siteID, int queueID, int chatSurveyType, DataSet tempSurvey)
        {
            ChatSurveyType sType = (ChatSurveyType)chatSurveyType;
            WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
            return svcMgr.AddTempSurveyToChatQueue(guiGuid, siteID, queueID, sType, tempSurvey);
        }

        /// <summary>
        /// Same structure as AddTempSurvey but with no result, so failure is signalled only by a
        /// SOAP fault.
        /// </summary>
        [WebMethod]
        public void RemoveTempSurvey(Guid guiGuid, int siteID, int queueID, int chatSurveyType)
        {
            ChatSurveyType sType = (ChatSurveyType)chatSurveyType;
            WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
            svcMgr.RemoveTempSurveyFromChatQueue(guiGuid, siteID, queueID, sType);
        }

        [WebMethod]
        public bool MakeTempSurveyLive(Guid guiGuid, int siteID, int queueID, int chatSurveyType, DataSet tempSurvey)
        {
            ChatSurveyType sType = (ChatSurveyType)chatSurveyType;
            WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();
            return svcMgr.MakeTempSurveyLive(guiGuid, siteID, queueID, sType, tempSurvey);
        }

        /// <summary>
        /// Returns null on success or the exception text on failure. The combined chats and surveys
        /// come back as a string in sHistory, which is forced to null on failure.
        /// </summary>
        [WebMethod]
        public string GetMultipleChatsAndSurveys(Guid GuiGuid, long LocalOffset, int[] ChatIDs, out string sHistory)
        {
            sHistory = null;
            string sRetVal = null;

            try
            {
                WinService.WebSvcMgr svcMgr = new WinService.WebSvcMgr();

                // LocalOffset is a count of 100-nanosecond ticks. For example, 36000000000 gives a
                // one-hour offset, and a negative count gives a negative offset.
                TimeSpan localOffset = new TimeSpan(LocalOffset);

                svcMgr.GetMultipleChatsAndSurveys(GuiGuid, localOffset, ChatIDs, out sHistory);
            }
            catch (Exception x)
            {
                sHistory = null;
                sRetVal = x.ToString();
                Trace.WriteLine(sRetVal);
            }

            return sRetVal;
        }
    }
}
