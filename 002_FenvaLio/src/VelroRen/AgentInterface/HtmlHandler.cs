/*
 * Serves the hidden HTML pages a visitor's chat window polls. init.smhtml returns an empty page.
 * processchat.smhtml posts the visitor's messages to a new RemotedChatInterface, pulls waiting
 * chat segments and writes a page whose onload script hands everything to functions on the parent
 * window. On success the script brackets its calls with VelroRen_SuspendLayout and
 * VelroRen_ResumeLayout and ends with VelroRen_ConversationCallBack.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml.Serialization;

using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen.AgentInterface
{
	/// <summary>
	/// Summary description for HtmlHandler.
	/// </summary>
	public sealed class HtmlHandler : System.Web.IHttpHandler
	{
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

			response.Cache.SetCacheability(HttpCacheability.NoCache);

			RemotedChatInterface server = new RemotedChatInterface();;

			string path = request.Url.AbsolutePath.ToLower();
			
			// Matching uses EndsWith on the lower-cased path, so any path ending in init.smhtml,
			// in any folder, gets the empty page.
			if(path.EndsWith("init.smhtml"))
			{
				response.Write("<html><head></head><body></body></html>");
			}
			else if(path.EndsWith("processchat.smhtml"))
			{
				this.ProcessChat(server,context);
			}
			else
			{
				Trace.WriteLine(string.Format("HtmlHandler.ProcessRequest() - We got a request for a path we don't care about: {0}",request.Path));
			}
		}

		private void ProcessChat(RemotedChatInterface server, HttpContext context)
		{
			HttpRequest request   = context.Request;
			HttpResponse response = context.Response;

			int siteID, chatID;
			Guid sessionID;
			Global.GetSiteAndSessionAndChatIDs(request,out siteID, out chatID, out sessionID);
			
			// See if client is typing
			string isTypingParamValue = request.QueryString["vTyping"];
			bool bIsClientTyping = false;
			if(isTypingParamValue!=null && string.Compare("yes",isTypingParamValue,true)==0 ) bIsClientTyping = true;

			// The heartbeat is sent on every poll, before any message is posted, whether or not
			// the visitor sent anything.
			server.ReportChatHeartBeat(chatID,sessionID);
			
			StringBuilder chatPage = new StringBuilder();
			chatPage.Append("<html><head><script>\r\n");
			chatPage.Append("function process(){\r\n");
			chatPage.Append("parent.VelroRen_SuspendLayout();\r\n");

			NameValueCollection queryString = request.QueryString;
			// Every key starting with capital M is a visitor message, so keys such as M1 and M2
			// each become one posted segment. A null key, which a bare value without = produces,
			// is skipped. Text is HTML-encoded first, then line breaks become <BR>; CRLF is
			// replaced before lone CR and LF, so it yields one <BR>, not two.
			foreach(string key in queryString.Keys)
			{
				if(key!=null && key.StartsWith("M"))
				{
					string message = queryString[key];
					message = context.Server.HtmlEncode(message);
					message = message.Replace("\r\n","<BR>");
					message = message.Replace("\r","<BR>");
					message = message.Replace("\n","<BR>");
					if(!server.PostChatSegment(chatID,sessionID,message))
					{
						string failedMessage = ChatSegment.FormatSystemSegment(string.Format("Failed to send your message: {0}",message));
						// Escapes the text for a double-quoted JavaScript string. Backslash goes
						// first so later escapes are not doubled, and </ becomes <\/ so the text
						// does not end the surrounding script element.
						failedMessage = failedMessage.Replace("\\","\\\\");
						failedMessage = failedMessage.Replace("\"","\\\"");
						failedMessage = failedMessage.Replace("'","\\'");
						failedMessage = failedMessage.Replace("\r","\\r");
						failedMessage = failedMessage.Replace("\n","\\n");
						failedMessage = failedMessage.Replace("</","<\\/");
						chatPage.Append(string.Format("parent.VelroRen_AddMsg(\"{0}\");{1}",failedMessage,"\r\n"));
					}
				}

			}

			bool isOpTyping = false;
			ChatSegment[] segments = server.DespoolPendingChatSegments(siteID,chatID,sessionID,bIsClientTyping,out isOpTyping);
			// Segments are written in the order the server returns them. An endChat segment
			// appends VelroRen_EndChat after its own message, and any later segments in the same
			// array are still written.
			if(segments==null) throw new NullReferenceException("A null value was returned from an attempt to despool chat segments");
			foreach(ChatSegment segment in segments)
			{
				Trace.WriteLine("HtmlHandler.ProcessChat() - Segment: "+segment.HtmlText);

				string newSegment = segment.HtmlText;
				newSegment = newSegment.Replace("\\","\\\\");
				newSegment = newSegment.Replace("\"","\\\"");
				newSegment = newSegment.Replace("'","\\'");
				newSegment = newSegment.Replace("\r","\\r");
				newSegment = newSegment.Replace("\n","\\n");
				newSegment = newSegment.Replace("</","<\\/");
				
				chatPage.Append(string.Format("parent.VelroRen_AddMsg(\"{0}\");\r\n",newSegment));
				if(SegmentAction.endChat == segment.SegmentAction)
					chatPage.Append("parent.VelroRen_EndChat();");
			}
			// A null URL adds no push call.
			string url = server.PushVisitor(siteID,sessionID,chatID);
			if(url!=null)
				chatPage.Append(string.Format("parent.VelroRen_UrlPush(\"{0}\");{1}",url,"\r\n"));

			string operatorTypingResponse = null;
			// A system-message call is always written, either asking the parent for its
			// operator-typing string or passing an empty string.
			if(isOpTyping)
				operatorTypingResponse = string.Format("parent.VelroRen_SetSystemMessage(parent.VelroRen_GetOperatorIsTypingString());{0}","\r\n");
			else
				operatorTypingResponse = string.Format("parent.VelroRen_SetSystemMessage(\"\");{0}","\r\n");

			chatPage.Append(operatorTypingResponse);

			chatPage.Append("parent.VelroRen_ResumeLayout();\r\n");
			chatPage.Append("parent.VelroRen_ConversationCallBack();\r\n");
			chatPage.Append("}</script></head><body onload=\"process();\"></body></html>");
			response.Write(chatPage);
		}
	}
}
