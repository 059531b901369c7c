using System;
using System.Collections;
using System.Diagnostics;
using System.Web;
using System.Web.Caching;
using System.Data.SqlClient;
using System.Text;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using FenvaLio.VelroRen.WinService;

namespace FenvaLio
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		public Global()
		{
		}	

		protected void Application_Start(Object sender, EventArgs e)
		{
			// A TcpChannel made without a port only makes outgoing calls. It is registered here,
			// before any remote object is created.
			IChannel channel = new TcpChannel();
			ChannelServices.RegisterChannel(channel);
			
			RemotingConfiguration.RegisterActivatedClientType(typeof(FenvaLio.VelroRen.WinService.RemotedChatInterface),
				"tcp://localhost:26");
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_Error(Object sender, EventArgs e)
		{
			// The exception chain is written only to trace output; nothing in this method changes
			// what the client receives.
			Exception ex = this.Server.GetLastError();
			string errorMessage = "";
			if(ex!=null)
			{
				StringBuilder errorText = new StringBuilder();
				Global.ConvertExceptionChainToString(errorText,ex);
				errorMessage = errorText.ToString();
			}
			else
			{
				errorMessage = "Global.Application_Error() - We got a null exceptoin object!";
			}
			Trace.WriteLine(errorMessage);
		}

		protected void Session_End(Object sender, EventArgs e)
		{
		}
 
		protected void Application_End(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Appends the type, source, target method name, message, stack trace and ToString text,
		/// then recurses into InnerException. A chain of three exceptions therefore gives three
		/// blocks joined by "Next exception below." A null TargetSite leaves its line empty.
		/// </summary>
		private static void ConvertExceptionChainToString(StringBuilder exceptionString, System.Exception ex)
		{
			exceptionString.Append("Type: ");
			exceptionString.Append(ex.GetType().ToString());
			exceptionString.Append("\r\n");
			exceptionString.Append("Source: ");
			exceptionString.Append(ex.Source);
			exceptionString.Append("\r\n");
			exceptionString.Append("Target site: ");
			if(ex.TargetSite!=null)
				exceptionString.Append(ex.TargetSite.Name);
			exceptionString.Append("\r\n");
			exceptionString.Append("Message:");
			exceptionString.Append("\r\n");
			exceptionString.Append(ex.Message);
			exceptionString.Append("\r\n");
			exceptionString.Append("Stack Tace:");
			exceptionString.Append("\r\n");
			exceptionString.Append(ex.StackTrace);
			exceptionString.Append("\r\n");
			exceptionString.Append("ToString()");
			exceptionString.Append("\r\n");
			exceptionString.Append(ex.ToString());

			if(ex.InnerException!=null)
			{
				exceptionString.Append("\r\n");
				exceptionString.Append("Next exception below.");
				exceptionString.Append("\r\n");
				exceptionString.Append("\r\n");
				Global.ConvertExceptionChainToString(exceptionString,ex.InnerException);
			}
		}

		#region Utility Functions
		/// <summary>
		/// Both names are checked before either is parsed, so a missing queueID is reported even
		/// when siteID is malformed. For siteID=5&amp;queueID=abc the FormatException is rethrown
		/// as an ArgumentException naming site id (5) and queue id (abc). A value past Int32 range,
		/// such as 3000000000, goes the same way through OverflowException.
		/// </summary>
		public static void GetSiteandQueueIDs(HttpRequest request, out int siteID, out int queueID)
		{ 
			string site  = request.QueryString["siteID"];
			string queue = request.QueryString["queueID"];
			
			if(site==null)
			{
				string message = string.Format("The name value pair siteID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			if(queue==null)
			{
				string message = string.Format("The name value pair queueID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			try
			{    
				siteID  = Int32.Parse(site);
				queueID = Int32.Parse(queue);
			}
			catch(OverflowException exOverFlow)
			{
				string message = string.Format("Invalid value in string for site id ({0}) or queue id ({1})",site,queue);
				throw new ArgumentException(message,exOverFlow);
			}
			catch(FormatException exFormatError)
			{
				string message = string.Format("Invalid value in string for site id ({0}) or queue id ({1})",site,queue);
				throw new ArgumentException(message,exFormatError);
			}
		}

		public static void GetSiteAndSessionAndChatIDs(HttpRequest request, out int siteID, out int chatID, out Guid sessionID)
		{
			// siteID is checked and parsed before chatID and sessionID are looked at, so a
			// malformed siteID fails ahead of a missing chatID.
			siteID = ParseQueryValue(RequiredQueryValue(request, "siteID"), "site id", delegate(string v) { return Int32.Parse(v); });
			GetSessionAndChatIDs(request, out chatID, out sessionID);
		}

		/// <summary>
		/// new Guid rejects text not in a Guid layout with FormatException, which ParseQueryValue
		/// rethrows as an ArgumentException naming session id.
		/// </summary>
		public static void GetSessionAndChatIDs(HttpRequest request, out int chatID, out Guid sessionID)
		{
			string chat    = RequiredQueryValue(request, "chatID");
			string session = RequiredQueryValue(request, "sessionID");
			chatID    = ParseQueryValue(chat, "chat id", delegate(string v) { return Int32.Parse(v); });
			sessionID = ParseQueryValue(session, "session id", delegate(string v) { return new Guid(v); });
		}

		public static void GetSiteandSessionIDs(HttpRequest request, out int siteID, out Guid sessionID)
		{
			string site    = RequiredQueryValue(request, "siteID");
			string session = RequiredQueryValue(request, "sessionID");
			siteID    = ParseQueryValue(site, "site id", delegate(string v) { return Int32.Parse(v); });
			sessionID = ParseQueryValue(session, "session id", delegate(string v) { return new Guid(v); });
		}

		/// <summary>A query value the request must carry; NullReferenceException when it is missing.</summary>
		private static string RequiredQueryValue(HttpRequest request, string name)
		{
			// The indexer returns null only for an absent name. A value such as siteID= yields an
			// empty string, which passes here and then fails in parsing.
			string value = request.QueryString[name];
			if(value==null)
			{
				string message = string.Format("The name value pair {0} must be present on the query string: ({1})",name,request.Url.Query);
				throw new NullReferenceException(message);
			}
			return value;
		}

		/// <summary>Parses a query value; as in GetSiteandQueueIDs, a bad value gives an ArgumentException.</summary>
		private static T ParseQueryValue<T>(string value, string what, Converter<string,T> parse)
		{
			try
			{
				// Only OverflowException and FormatException are wrapped; any other exception from
				// the converter propagates unchanged.
				return parse(value);
			}
			catch(OverflowException exOverFlow)
			{
				throw new ArgumentException(string.Format("Invalid value in string for {0} ({1})",what,value),exOverFlow);
			}
			catch(FormatException exFormatError)
			{
				throw new ArgumentException(string.Format("Invalid value in string for {0} ({1})",what,value),exFormatError);
			}
		}
		#endregion
	}
}
