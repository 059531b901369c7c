/*
 * Answers image requests from visitor browser scripts. The lower-cased last path segment picks an
 * action, and each action works with a new client-activated RemotedChatInterface. For several
 * actions the image chosen is itself the reply: a GifResponses or MonitorCommand value is turned
 * into its integer, and the embedded resource whose name ends with that number plus .gif is sent.
 * IDs come from the Global query-string helpers. The monitor and init actions catch their
 * exceptions, trace them and drop the request, while the other actions let them escape to
 * Application_Error.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Web;
using System.Diagnostics;

using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen.AgentInterface
{
	/// <summary>
	/// Summary description for GifHandler.
	/// </summary>
	public sealed class GifHandler : System.Web.IHttpHandler
	{
		/// <summary>
		/// Returning true lets ASP.NET reuse one instance across requests. The handler keeps no
		/// fields and creates its server proxy inside each call.
		/// </summary>
		public bool IsReusable 
		{
			get 
			{
				return true;
			}
		}

		public void ProcessRequest(HttpContext context) 
		{
			HttpRequest request   = context.Request;
			HttpResponse response = context.Response;

			response.ContentType = "image/gif";
			// No-cache keeps browsers and proxies from answering a repeated poll URL from cache,
			// so each request reaches this handler.
			response.Cache.SetCacheability(HttpCacheability.NoCache);

			String path = request.Url.AbsolutePath.ToLower();

			// Each request creates its own remote instance through the activation mapping
			// registered in Application_Start, even for actions that never call it.
			RemotedChatInterface server = new RemotedChatInterface();

			// Only the text after the last slash is matched, so /a/b/chat.smgif and /chat.smgif
			// reach the same case. An unmatched name leaves the response with its content type set
			// and an empty body.
			switch(path.Substring(path.LastIndexOf("/")+1))
			{
				case "commandmonitor.smgif":	

					this.SendCommandImage(server,request,response);
					break;

				case "commandinit.smgif":	

					this.ProcessInitImage(server,context);
					break;

				case "commandcobrowse.smgif":

					this.ProcessCoBrowseData(context);
					break;

				case "ischataccepted.smgif":

					this.HasOperatorAccepted(server,request,response);
					break;

				case "chat.smgif":
				case "opinvitechat.smgif":

					this.SendChatImage(server,request,response);
					break;

				case "chatstatus.smgif":

					this.GetChatStatus(server,request,response);
					break;

				case "endchat.smgif":

					this.ReportEndedChat(server,request,response);
					break;

				case "prechatmonitor.smgif":

					this.ProcessPreChatMonitorImage(server,request,response);
					break;
			}
		}

		/// <summary>
		/// Reads chatID and sessionID and reports the end to the server; this action writes no
		/// body.
		/// </summary>
		private void ReportEndedChat(RemotedChatInterface server, HttpRequest request, HttpResponse response)
		{
			Guid sessionID;
			int chatID;

			Global.GetSessionAndChatIDs(request,out chatID,out sessionID);
 
			server.ReportChatEnded(chatID, sessionID);
		}

		/// <summary>
		/// Sends only a heartbeat for the chat and writes no body.
		/// </summary>
		private void ProcessPreChatMonitorImage(RemotedChatInterface server, HttpRequest request, HttpResponse response)
		{
			Guid sessionID;
			int chatID;

			Global.GetSessionAndChatIDs(request,out chatID,out sessionID);

			server.ReportChatHeartBeat(chatID,sessionID);
		}

		private void GetChatStatus(RemotedChatInterface server, HttpRequest request, HttpResponse response)
		{
			int siteID = 0;
			Guid sessionID = Guid.Empty;
			int chatID     = 0;
			// siteID is parsed first, and any missing or malformed ID propagates out of
			// ProcessRequest.
			Global.GetSiteAndSessionAndChatIDs(request,out siteID,out chatID,out sessionID);

			// See if client is typing
			string isTypingParamValue = request.QueryString["vTyping"];
			bool clientIsTyping = false;
			// vTyping is compared case-insensitively, so yes, YES and Yes all mark the visitor as
			// typing. A missing or different value leaves the flag false.
			if(isTypingParamValue!=null && string.Compare("yes",isTypingParamValue,true)==0 ) clientIsTyping = true;

			Stream imageFile;
			bool operatorIsTyping = false;
			// Pending segments or a pending push outrank operator typing: if segments are pending
			// and operatorIsTyping is also set, the chatPending image is sent. IsPushPending is
			// called only when no segments are pending, because || short-circuits.
			bool chatSegPending = server.IsChatSegmentsPending(siteID,chatID,sessionID,clientIsTyping,out operatorIsTyping);
			if(chatSegPending || server.IsPushPending(siteID,sessionID,chatID))
			{
				imageFile = this.GetResourceFile(((int)GifResponses.chatPending).ToString() + ".gif");
			}
			else if(operatorIsTyping)
			{
				imageFile = this.GetResourceFile(((int)GifResponses.operatorIsTyping).ToString() + ".gif");
			}
			else
			{
				imageFile = this.GetResourceFile(((int)GifResponses.ok).ToString() + ".gif");
			}

			// Reading as many bytes as the stream length sends the whole embedded image in one
			// write.
			BinaryReader ioReader = new BinaryReader(imageFile);
			response.BinaryWrite(ioReader.ReadBytes((int)imageFile.Length));
		}

		private void HasOperatorAccepted(RemotedChatInterface server,HttpRequest request, HttpResponse response)
		{
			Guid sessionID;
			int chatID;

			Global.GetSessionAndChatIDs(request,out chatID,out sessionID);

			Stream imageFile;
			// The operatorAccepted image is sent only when the server reports acceptance;
			// otherwise the ok image, also used by GetChatStatus, is sent.
			if(server.HasOperatorAcceptedChat(chatID,sessionID))
			{
				imageFile = this.GetResourceFile(((int)GifResponses.operatorAccepted).ToString() + ".gif");
			}
			else
			{
				imageFile = this.GetResourceFile(((int)GifResponses.ok).ToString() + ".gif");
			}

			BinaryReader ioReader = new BinaryReader(imageFile);
			response.BinaryWrite(ioReader.ReadBytes((int)imageFile.Length));
		}

		public void SendCommandImage(RemotedChatInterface server, HttpRequest request, HttpResponse response)
		{
			// Try to get the session guid and site id
			int siteID;
			Guid sessionGuid;
			// A missing or malformed siteID or sessionID is traced and the request is dropped with
			// no body, so these failures never reach Application_Error.
			try
			{
				Global.GetSiteandSessionIDs(request,out siteID, out sessionGuid);
			}
			catch(NullReferenceException)
			{
				Trace.WriteLine(string.Format("(Handled violation)GifHandler.SendCommandImage() - The name value pairs siteID or sessionID where not present on the query string: ({0}) ignoring request.",request.QueryString));
				return;
			}
			catch(ArgumentException)
			{
				Trace.WriteLine(string.Format("(Handled violation)GifHandler.SendCommandImage() - One of the name value pairs siteID or sessionID where not improperly formated on the query string: ({0}) ignoring request.",request.QueryString));
				return;
			}

			// Check to see if this is an invite response
			string sInviteResponse = request.QueryString["inviteResponse"];
			MonitorCommand monitorCommand;
			// Only accepted or declined, compared after lower-casing, is reported; any other value
			// is only traced. This branch writes no image.
			if(sInviteResponse!=null)
			{
				sInviteResponse = sInviteResponse.ToLower();
				Trace.WriteLine("GifHandler.SendCommandImage() - Got an invite response of "+sInviteResponse);
				switch(sInviteResponse)
				{
					case "accepted":
						server.ReportChatInvitationResponse(siteID,sessionGuid,true);
						break;

					case "declined":
						server.ReportChatInvitationResponse(siteID,sessionGuid,false);
						break;
				}
			}
			else
			{
				// The command is read before activity is reported. When ReportSiteSessionActivity
				// returns false, mNoAction replaces it, so that command is what gets sent.
				monitorCommand = server.CheckSessionForMonitorCommands(siteID,sessionGuid);
				if(!server.ReportSiteSessionActivity(siteID,sessionGuid))
				{
					monitorCommand = MonitorCommand.mNoAction;
				}
				this.SendImageResponse(response,(int)monitorCommand);

				Trace.WriteLine("GifHandler.SendCommandImage() - Session "+sessionGuid+" on site "+siteID+" with a response of: "+monitorCommand);
			}
		}

		private void ProcessInitImage(RemotedChatInterface server, HttpContext context)
		{
			HttpRequest request   = context.Request;
			HttpResponse response = context.Response;

			string sScreenRes        = request.QueryString["screenRes"];
			string sCurrentPage      = request.QueryString["currentPage"];
			string sReferrer         = request.QueryString["referrer"];
			string sTitle            = request.QueryString["pageTitle"];
			string sQueryString      = request.QueryString["queryString"];
			string cookies           = request.QueryString["cookies"];

			Trace.WriteLine("\r\nGifHandler.ProcessInitImage() - Cookies:   "+cookies+"\r\n");
			
			// screenRes and currentPage are required and are checked before the IDs. referrer and
			// pageTitle default to empty, while queryString and cookies may be passed on as null.
			if(sScreenRes==null)
			{
				Trace.WriteLine(string.Format("(Handled violation)GifHandler.ProcessInitImage() - The name value pair screenRes was not present on the query string: ({0}) ignoring request.",request.Url.Query));
				return;
			}

			if(sCurrentPage==null)
			{
				Trace.WriteLine(string.Format("(Handled violation)GifHandler.ProcessInitImage() - The name value pair currentPage was not present on the query string: ({0}) ignoring request.",request.Url.Query));
				return;
			}

			// mBusyWait is the default reply; it changes to mNoAction only when
			// UpdateSessionDetails returns false.
			MonitorCommand monitorCommand = MonitorCommand.mBusyWait;

			if(sReferrer==null) sReferrer = "";
			if(sTitle   ==null) sTitle    = "";

			// QueryString values arrive already URL-decoded, so this is a second decoding: a raw
			// %2520 is %20 in the collection and a space after this step.
			sReferrer  = context.Server.UrlDecode(sReferrer);
			sTitle     = context.Server.UrlDecode(sTitle);

			int siteID;
			Guid sessionGuid;
			try
			{
				Global.GetSiteandSessionIDs(request,out siteID, out sessionGuid);
			}
			catch(NullReferenceException)
			{
				Trace.WriteLine(string.Format("(Handled violation)GifHandler.ProcessInitImage() - The name value pairs siteID or sessionID where not present on the query string: ({0}) ignoring request.",request.QueryString));
				return;
			}
			catch(ArgumentException)
			{
				Trace.WriteLine(string.Format("(Handled violation)GifHandler.ProcessInitImage() - One of the name value pairs siteID or sessionID where not improperly formated on the query string: ({0}) ignoring request.",request.QueryString));
				return;
			}

			if(!server.UpdateSessionDetails(siteID,sessionGuid,sScreenRes,sCurrentPage,sReferrer,sTitle,cookies,sQueryString))
			{
				monitorCommand = MonitorCommand.mNoAction;
			}

			this.SendImageResponse(response,(int)monitorCommand);
		}

		public void SendChatImage(RemotedChatInterface server, HttpRequest request, HttpResponse response)
		{
			// Try to get the session guid and site id
			int siteID;
			int queueID;
			// Nothing is caught here: a missing or malformed siteID or queueID, or a null image
			// from the server, propagates to Application_Error.
			Global.GetSiteandQueueIDs(request,out siteID, out queueID);

			// The server supplies the image bytes directly instead of an embedded resource; the
			// chat and opinvitechat names share this path.
			byte[] statusImageData = server.GetQueueStatusImage(siteID,queueID);
			if(statusImageData==null) throw new NullReferenceException("A null value was returned from an attempt to get queue status image.");
			response.BinaryWrite(statusImageData);
		}

		public void ProcessCoBrowseData(HttpContext context)
		{
			// Try to get the session guid and site id
			int siteID;
			Guid sessionGuid;
			Global.GetSiteandSessionIDs(context.Request,out siteID, out sessionGuid);
			
			HttpServerUtility server = context.Server;

			String cookies  = context.Request.QueryString["cookies"];
			String location = context.Request.QueryString["query"];

			// Both values go through a second URL decoding and are written only to trace output;
			// the browser gets an empty body.
			cookies  = server.UrlDecode(cookies);
			location = server.UrlDecode(location);
			
			String report = String.Format("Our cookie data is: {0} Our query string data is: {1}", cookies, location);
			System.Diagnostics.Trace.WriteLine(report);
		}

		public void SendImageResponse(HttpResponse response, int imageName)
		{
			// The integer value names the resource, so a command whose value is 4 is served from
			// the embedded resource ending in 4.gif.
			Stream imageFile = this.GetResourceFile(imageName.ToString()+".gif");

			BinaryReader ioReader = new BinaryReader(imageFile);
			response.BinaryWrite(ioReader.ReadBytes((int)imageFile.Length));
		}
		
		/// <summary>
		/// Returns the first manifest resource whose lower-cased name ends with FileName, or null
		/// when none matches. Only the resource name is lower-cased, so FileName must already be
		/// lower case, which holds for the digit names built in this class.
		/// </summary>
		public Stream GetResourceFile(String FileName)
		{
			Assembly thisAssembly = this.GetType().Assembly;

			string[] resources = thisAssembly.GetManifestResourceNames();

			for (int index=0; index<resources.Length; index++)
			{
				if ( resources[index].ToLower().EndsWith(FileName) )
				{
					return thisAssembly.GetManifestResourceStream(resources[index]);
				}
			}

			return null;
		}
	}
}
