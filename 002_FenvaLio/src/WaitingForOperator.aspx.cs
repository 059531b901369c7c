/*
 * Serves the page reached after a pre-chat survey. It reads the site, chat and session identifiers
 * from the posted form, checks that each is present and parses, and registers a script tag that
 * carries them to WaitingForOperator.smjs. A missing field raises NullReferenceException. A value
 * that fails to parse or overflows is rethrown as ArgumentException holding all three raw strings.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FenvaLio
{
	public class WaitingForOperator : System.Web.UI.Page
	{
		protected FenvaLio.VelroRen.AgentInterface.SecureRequestControl SecureRequestControl1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Disables caching so every visit reaches the server and emits a script tag for the
			// current chat.
			Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// These names match hidden inputs written by the survey page, which arrive here
			// because its Server.Transfer preserves the form.
			string siteIDString = Request.Form["siteID"];
			string chatIDString = Request.Form["chatID"];
			string sessionIDString = Request.Form["sessionID"];
	    
			if(siteIDString == null)
				throw new NullReferenceException("The name value pair siteID must be present in the post data.");
			if(chatIDString == null)
				throw new NullReferenceException("The name value pair chatID must be present in the post data.");
			if(sessionIDString == null)
				throw new NullReferenceException("The name value pair sessionID must be present in the post data.");
	    
			int siteID = 0;
			int chatID = 0;
			Guid sessionGuid = Guid.Empty;

			try
			{
				siteID = int.Parse(siteIDString);
				chatID = int.Parse(chatIDString);
				sessionGuid = new Guid(sessionIDString);
			}
			catch(System.FormatException fe)
			{
				string message = string.Format("Invalid value in string for siteID ({0}) or chat id ({1}) or session id ({2})",
					siteIDString, chatIDString, sessionIDString);

				throw new ArgumentException(message, fe);
			}
			catch(System.OverflowException oe)
			{
				string message = string.Format("Invalid value in string for siteID ({0}) or chat id ({1}) or session id ({2})",
					siteIDString, chatIDString, sessionIDString);

				throw new ArgumentException(message, oe);
			}        

            // The raw strings, not the parsed values, go into the script URL, so the parsing above
            // serves only as validation. For example, a GUID in braces that new Guid accepts
            // reaches the script unchanged.
            string scriptTag = string.Format("<script language=\"javascript\" src=\"WaitingForOperator.smjs?sessionID={0}&chatID={1}&siteID={2}\"></script>"
                , sessionIDString, chatIDString, siteIDString);
            // Registered under the key scriptTag; a repeat registration with that key in one
            // request is ignored.
            this.RegisterClientScriptBlock("scriptTag", scriptTag);
	
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
