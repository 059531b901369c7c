/*
 * Renders the visitor's chat page. It reads siteID, chatID and sessionID from the query string and
 * asks a new RemotedChatInterface for the site, queue and operator names, which fill the labels
 * and the title. It then registers a script tag that loads ChatEngine.smjs with the same three
 * IDs. A missing or malformed ID throws out of Page_Load.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Runtime.Remoting;

using FenvaLio.VelroRen.AgentInterface;
using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen
{
	/// <summary>
	/// Summary description for Chat.
	/// </summary>
	public class Chat : System.Web.UI.Page
	{
		private const string _newLine = "\r\n";
		protected System.Web.UI.WebControls.Label queueName;
		protected System.Web.UI.WebControls.Label operatorName;
		protected FenvaLio.VelroRen.AgentInterface.SecureRequestControl SecureRequestControl1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl pageTitle;

		private void Page_Load(object sender, System.EventArgs e)
		{
			RemotedChatInterface server = new RemotedChatInterface();

			Response.Cache.SetCacheability(HttpCacheability.NoCache);

			Guid sessionGuid;
			int siteID, chatID;
			
			Global.GetSiteAndSessionAndChatIDs(this.Request, out siteID, out chatID, out sessionGuid);

			string queueName    = null;
			string operatorName = null;
			string siteName;
			server.GetChatPageLoadValues(chatID, sessionGuid, out siteName, out queueName, out operatorName);

			// If any one of the three names is null, all three are blanked. For example, a null
			// operatorName also empties the queue label, and the title becomes two spaces followed
			// by chat.
			if(queueName==null || operatorName==null || siteName==null)
			{
				System.Diagnostics.Trace.WriteLine("Chat.Page_Load() - sQueueName or sOperatorName or sSiteName is null");
				queueName = "";
				operatorName = "";
				siteName = "";
			}
	
			this.queueName.Text = queueName;
			this.operatorName.Text = operatorName;
			this.pageTitle.InnerHtml = string.Format("{0} {1} chat",siteName,queueName);

			// The IDs go into the script URL unencoded; Guid and int text contain only hex digits,
			// dashes, digits or a minus sign. Registering under the key scriptTag adds the block
			// once per page even if this runs again.
			string scriptTag = string.Format("<script language=javascript src=\"ChatEngine.smjs?sessionID={0}&chatID={1}&siteID={2}\"></script>",sessionGuid,chatID,siteID);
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
