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
			string site    = request.QueryString["siteID"];
			string chat    = request.QueryString["chatID"];
			string session = request.QueryString["sessionID"];

			if(site==null)
			{
				string message = string.Format("The name value pair siteID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			if(chat==null)
			{
				string message = string.Format("The name value pair chatID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			if(session==null)
			{
				string message = string.Format("The name value pair sessionID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			try
			{
				siteID    = Int32.Parse(site);
				chatID    = Int32.Parse(chat);
				sessionID = new Guid(session);
			}
			catch(OverflowException exOverFlow)
			{
				string message = string.Format("Invalid value in string for site id ({0}) or chat id ({1}) or session id ({2})",site,chat,session);
				throw new ArgumentException(message,exOverFlow);
			}
			catch(FormatException exFormatError)
			{
				string message = string.Format("Invalid value in string for site id ({0}) or chat id ({1}) or session id ({2})",site,chat,session);
				throw new ArgumentException(message,exFormatError);
			}
		}

		public static void GetSessionAndChatIDs(HttpRequest request, out int chatID, out Guid sessionID)
		{
			string chat    = request.QueryString["chatID"];
			string session = request.QueryString["sessionID"];

			if(chat==null)
			{
				string message = string.Format("The name value pair chatID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			if(session==null)
			{
				string message = string.Format("The name value pair sessionID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			try
			{
				chatID    = Int32.Parse(chat);
				sessionID = new Guid(session);
			}
			catch(OverflowException exOverFlow)
			{
				string message = string.Format("Invalid value in string for chat id ({0}) or session id ({1})",chat,session);
				throw new ArgumentException(message,exOverFlow);
			}
			catch(FormatException exFormatError)
			{
				string message = string.Format("Invalid value in string for chat id ({0}) or session id ({1})",chat,session);
				throw new ArgumentException(message,exFormatError);
			}
		}

		public static void GetSiteandSessionIDs(HttpRequest request, out int siteID, out Guid sessionID)
		{
			string site    = request.QueryString["siteID"];
			string session = request.QueryString["sessionID"];

			if(site==null)
			{
				string message = string.Format("The name value pair siteID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			if(session==null)
			{
				string message = string.Format("The name value pair sessionID must be present on the query string: ({0})",request.Url.Query);
				throw new NullReferenceException(message);
			}

			try
			{
				siteID    = Int32.Parse(site);
				sessionID = new Guid(session);
			}
			catch(OverflowException exOverFlow)
			{
				string message = string.Format("Invalid value in string for site id ({0}) or session id ({1})",site,session);
				throw new ArgumentException(message,exOverFlow);
			}
			catch(FormatException exFormatError)
			{
				string message = string.Format("Invalid value in string for site id ({0}) or session id ({1})",site,session);
				throw new ArgumentException(message,exFormatError);
			}
		}
		#endregion
	}
}
