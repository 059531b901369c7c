/*
 * Serves generated JavaScript for the chat pages. The handler picks one of four embedded script
 * templates by the last segment of the request path, fills its %%name%% placeholders with IDs and
 * values, and writes the result as a non-cacheable script. The monitor path reads siteID and
 * queueID from the query string, gets browser and session GUIDs through CookieGuidManager, and
 * creates or refreshes a session through RemotedChatInterface before filling its template. The
 * other three paths take their IDs from the Global helpers. Every request builds its own
 * RemotedChatInterface, and the handler keeps nothing in fields.
 */
using System;
using System.IO;
using System.Web;
using System.Reflection;
using System.Diagnostics;
using System.Net;

using FenvaLio.VelroRen.WinService;


namespace FenvaLio.VelroRen.AgentInterface
{
	public class JSHandler : System.Web.IHttpHandler
	{

		#region IHttpHandler Members


		public void ProcessRequest(System.Web.HttpContext context)
		{
			// Only ThreadAbortException is caught here, so any other exception leaves the handler,
			// such as the NullReferenceException thrown by GenerateChatEngineScript.
			try
			{
				
				HttpRequest request = context.Request;
				HttpResponse response = context.Response;
					
								
				response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache );
				response.ContentType = "application/x-javascript";								
				RemotedChatInterface server = new RemotedChatInterface();
				string path = request.Url.AbsolutePath.ToLower();

				// Matching uses the lower-cased text after the last slash, so
				// "/Agent/Monitor.SMJS" becomes "monitor.smjs". A name not listed writes nothing,
				// which leaves an empty body with the script content type.
				switch ( path.Substring( path.LastIndexOf ( "/" ) + 1 ) ) 
				{
					case "monitor.smjs":
						GenerateMonitorScript( server, context );
						break;
					case "waitingforoperator.smjs":
						GenerateWaitForOperatorScript( request, response );
						break;
					case "chatengine.smjs":
						GenerateChatEngineScript( server, request, response );
						break;
					case "prechatsurvey.smjs":
						GeneratePreChatSurveyScript( request, response );
						break;
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
			}
		}


		/// <summary>
		/// Reuse of one instance across requests fits this class because it has no fields and all
		/// per-request data lives in locals.
		/// </summary>
		public bool IsReusable {
			get { return true; }
		}

		#endregion

		/// <summary>
		/// Only the chat and session IDs are filled in. The site ID is not read for this script.
		/// </summary>
		private void GeneratePreChatSurveyScript( HttpRequest request, HttpResponse response )
		{
			Guid sessionGuid;
			int chatId;
	
			Global.GetSessionAndChatIDs( request, out chatId, out sessionGuid );			
			string pcsScript = GetScriptFromResourceFile( "PreChatSurvey.js" );
			
			pcsScript = pcsScript.Replace( "%%chatID%%", chatId.ToString() );
			pcsScript = pcsScript.Replace( "%%sessionID%%", sessionGuid.ToString() );
			response.Write( pcsScript );	
		}


		private void GenerateChatEngineScript( RemotedChatInterface server, HttpRequest request, HttpResponse response )
		{
			Guid sessionGuid;
			int chatID, siteID;

			Global.GetSiteAndSessionAndChatIDs( request, out siteID, out chatID, out sessionGuid );
			// DateTime.Now is local server time, and ToString() formats it with the current
			// culture, so the inserted text depends on the server's settings.
			DateTime serverTime = DateTime.Now;
			string chatEngineScript = GetScriptFromResourceFile( "ChatEngine.js" );
            string styleString, visitorName;
		
			server.GetChatEngineValues( chatID, sessionGuid, out styleString, out visitorName );
			// String.Replace with a null replacement deletes the placeholder rather than failing.
			// These checks turn a missing style or name into an exception instead of a script with
			// blank values.
			if ( styleString == null )
				throw new NullReferenceException( "A null value was returned from an attempt to get our chat styles." );

			if ( visitorName == null )
				throw new NullReferenceException( "A null value was returned from an attempt to get our visitor name." );


			chatEngineScript = chatEngineScript.Replace( "%%sessionID%%", sessionGuid.ToString() );
			chatEngineScript = chatEngineScript.Replace( "%%siteID%%", siteID.ToString() );
			chatEngineScript = chatEngineScript.Replace( "%%chatID%%", chatID.ToString() );
			chatEngineScript = chatEngineScript.Replace( "%%serverTime%%", serverTime.ToString() );
			chatEngineScript = chatEngineScript.Replace( "%%styleString%%", styleString );
			// The visitor name is encoded because it lands inside script text, so a quote in it is
			// escaped. The style string is inserted as it is.
			chatEngineScript = chatEngineScript.Replace( "%%visitorName%%", HttpUtility.JavaScriptStringEncode( visitorName ) );

			response.Write( chatEngineScript );
		}

		/// <summary>
		/// The same IDs as the chat engine are filled in, but no server lookup is made.
		/// </summary>
		private void GenerateWaitForOperatorScript( HttpRequest request, HttpResponse response )
		{
			Guid sessionGuid;
			int chatID, siteID;

			Global.GetSiteAndSessionAndChatIDs( request, out siteID, out chatID, out sessionGuid );
			

			string waitEngineScript = GetScriptFromResourceFile( "WaitingForOperator.js" );
			

			waitEngineScript = waitEngineScript.Replace( "%%sessionID%%", sessionGuid.ToString() );
			waitEngineScript = waitEngineScript.Replace( "%%chatID%%", chatID.ToString() );			
			waitEngineScript = waitEngineScript.Replace( "%%siteID%%", siteID.ToString() );

			response.Write( waitEngineScript );
			
		}

		private void GenerateMonitorScript( RemotedChatInterface server, HttpContext context )
		{
			HttpRequest request = context.Request;
			HttpResponse response = context.Response;

			Trace.WriteLine("JSHandler.GenerateMonitorScript() - New visitor with the following headers...\r\n" );
			foreach (string header in request.Headers.AllKeys )
			{
				// Header names are compared case-insensitively, so "cookie" and "COOKIE" are also
				// redacted before being traced.
				bool sensitive = string.Compare( header, "Cookie", true ) == 0 || string.Compare( header, "Authorization", true ) == 0;
				Trace.WriteLine("\t\t"+header+"\t"+( sensitive ? "[redacted]" : request.Headers[header] ));
			}

			string velroRenCoBrowse = request.Headers["VelroRenCoBrowse"];			
			// Requests marked with a VelroRenCoBrowse header of "yes" return an empty script and
			// never touch sessions.
			if ( velroRenCoBrowse != null && string.Compare( velroRenCoBrowse, "yes", true ) == 0 )
			{
				Trace.WriteLine("JSHandler.\tGenerateMonitorScript() - Co-Browse traffic ignoring");
				return;				
			}
			bool hasDefaultQueue = true;
			string siteIDString = request.QueryString["siteID"];
			string queueIDString = request.QueryString["queueID"];
			int siteID, queueID=0;

			// Without siteID the method returns before any session work, and the response body
			// stays empty.
			if ( siteIDString == null ) {
				Trace.WriteLine(String.Format("(Handled violation)JSHanlder.GenerateMonitorScript() - The name value pair siteID was not present on the query string: ({0}) ignoring request.", request.Url.Query ) );							
				return;
			}

			// A missing queueID sets hasDefaultQueue to false, so queueID stays 0 and 0 is what the
			// script receives.
			if ( queueIDString == null )
				hasDefaultQueue = false;
			
			// A value such as "abc" raises FormatException and "99999999999" raises
			// OverflowException. Either one ends the request with nothing written. queueIDString
			// is parsed only when it is present.
			try 
			{
				siteID = int.Parse(siteIDString);

				if ( hasDefaultQueue )
					queueID = int.Parse( queueIDString );
			}
			catch ( FormatException ) {
				Trace.WriteLine(String.Format("(Handled violation)JSHandler.GenerateMonitorScript() - (FormatException)Invalid value in string for site id ({0}) or queue id ({1}) ignoring request.", siteIDString, queueIDString) );							
				return;
			} 
			catch ( OverflowException ) {				
				Trace.WriteLine(String.Format("(Handled violation)JSHandler.GenerateMonitorScript() - (OverflowException)Invalid value in string for site id ({0}) or queue id ({1}) ignoring request.", siteIDString, queueIDString) );							
				return;
			}

			// Start with the monitor engine
			
			string trackingScript = GetScriptFromResourceFile( "MonitorEngine.js" );
			CookieGuidManager mgr = new CookieGuidManager( request, response );
			
			// The boolean returned by GetGuids decides whether a fresh session is created or the
			// existing session is reported as active.
			bool isNewSession = mgr.GetGuids();

			if ( isNewSession)  
			{
				string remoteIP = request.UserHostAddress;
				BrowserCapabilities bc = new BrowserCapabilities( request.Browser.AOL, request.Browser.Beta, request.Browser.Browser,
					request.Browser.Cookies, request.Browser.Crawler, request.UserAgent );				
				server.CreateNewSession( siteID, hasDefaultQueue, mgr.BrowserGuid, mgr.SessionGuid, remoteIP, bc, DateTime.UtcNow );
			} 
			else 
			{
				// When the server does not accept the activity report, a new session GUID replaces
				// the old one. BrowserGuid is kept, and a session is created just as for a new
				// visitor.
				if ( !server.ReportSiteSessionActivity( siteID, mgr.SessionGuid ))
				{										
					mgr.CreateNewSessionGuid();
					string remoteIP = request.UserHostAddress;					
					BrowserCapabilities bc = new BrowserCapabilities( request.Browser.AOL, request.Browser.Beta, request.Browser.Browser,
						request.Browser.Cookies, request.Browser.Crawler, request.UserAgent );				
					server.CreateNewSession( siteID, hasDefaultQueue, mgr.BrowserGuid, mgr.SessionGuid, remoteIP, bc, DateTime.UtcNow );					
				}
			}

			Uri uri = request.Url;

			string path = null;
			path = string.Format("{0}{1}{2}{3}", request.IsSecureConnection ? "https://": "http://", uri.Host,
				uri.IsDefaultPort ? "" : string.Format(":{0}", uri.Port), uri.AbsolutePath );

			int i = path.LastIndexOf("/");
			path = path.Remove(i + 1, path.Length - 1 - i );
			
			trackingScript = trackingScript.Replace( "%%sessionID%%", mgr.SessionGuid.ToString() );
			trackingScript = trackingScript.Replace( "%%browserID%%", mgr.BrowserGuid.ToString() );
			trackingScript = trackingScript.Replace( "%%siteID%%", siteID.ToString() );
			trackingScript = trackingScript.Replace( "%%queueID%%", queueID.ToString() );
			trackingScript = trackingScript.Replace( "%%path%%", path );
			
			// The popup window options and the invite offsets are fixed values, not taken from the
			// request.
			trackingScript = trackingScript.Replace( "%%chatWindowOptions%%", "width=490,height=404,resizable=no,scrollbars=no,menubar=no,status=no" );
			trackingScript = trackingScript.Replace( "%%inviteDivTopOffset%%", "25" );
			trackingScript = trackingScript.Replace( "%%inviteDivLeftOffset%%", "200" );
			
			response.Write( trackingScript );
		}

		/// <summary>
		/// The name is lower-cased and compared against the end of each manifest resource name, so
		/// "ChatEngine.js" matches any resource ending in "chatengine.js". The first match in
		/// enumeration order wins.
		/// </summary>
		private string GetScriptFromResourceFile( string scriptName )
		{
			scriptName = scriptName.ToLower();
			Assembly assembly = this.GetType().Assembly;
			Stream stream;
			StreamReader reader;
			foreach (string name in assembly.GetManifestResourceNames()) {
				if ( name.ToLower().EndsWith( scriptName ) ) {
					stream = assembly.GetManifestResourceStream( name );
					reader = new StreamReader( stream );
					return reader.ReadToEnd();
				}
			 }
			// When no resource matches, null is returned, and the callers' first Replace call then
			// throws NullReferenceException.
			return null;
		}
	}
}
