/*
 * Builds and processes a chat survey page. On a first request it does one of three things: it
 * starts a new chat through RemotedChatInterface, it fetches a queue's survey for preview, or it
 * fetches an existing chat's leave-a-message survey. It then turns each survey item into controls
 * in SurveyPanel and adds hidden chatID, sessionID, siteID and surveyType fields. On postback it
 * refetches the chat's survey, clones it, fills the clone from Request.Form and sends it back with
 * SurveyResponse. The two passes pair controls with items only through the sequence of IDs from
 * NextControlID. Both passes must therefore walk the items, and the boxes and buttons inside
 * groups, in the same order with the same number of reads.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using FenvaLio.VelroRen;
using FenvaLio.VelroRen.WinService;
using FenvaLio.VelroRen.AgentInterface;

namespace FenvaLio
{
	public class PreChatSurvey : System.Web.UI.Page
	{
		/// <summary>
		/// Counter behind NextControlID. It starts at zero on every request because ASP.NET creates
		/// a new page object each time, so both the render pass and the postback pass count from
		/// surv0.
		/// </summary>
		private int _ctrID = 0;

	    /// <summary>
	    /// Applied inline to every label, radio button and check box the page creates.
	    /// </summary>
	    private const string LABEL_FONT_FAMILY = "Arial, helvetica, 'sans serif'";
        private const string LABEL_FONT_SIZE = "9pt";
		/// <summary>
		/// Each read returns the current ID and then advances the counter, so reading the property
		/// has a side effect: surv0, then surv1, and so on. An extra or skipped read shifts every
		/// later ID by one, and the postback then looks up the wrong fields.
		/// </summary>
		private string NextControlID
		{
			get
			{
				string retVal = "surv" + _ctrID.ToString();
				_ctrID = _ctrID + 1;
				return retVal;
			}
		}

		protected System.Web.UI.WebControls.Panel SurveyPanel;
	    protected SecureRequestControl SecureRequestControl1;
	  
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Turns off caching so each visit reaches the server. A GET here starts a chat, and a
			// cached copy would carry the chat and session IDs from an earlier response.
			Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// Server.Transfer in the postback path ends the request by raising
			// ThreadAbortException. The empty catch keeps that expected exit from being handled as
			// a failure here; any other exception still leaves Page_Load.
			try
			{
				RemotedChatInterface server = new RemotedChatInterface();
				if(IsPostBack)
					HandlePostBack(server);
				else
					HandleGet(server);
			}
			catch(System.Threading.ThreadAbortException){}
	   
		}
	    
		/// <summary>
		/// Picks one of three modes from the query string and then renders the survey. Preview wins
		/// when both preview and previewType are present, even if leaveMsg is also set. Otherwise
		/// leaveMsg=yes, compared without case, selects leave-a-message, and with neither a new
		/// chat is started. For example, ?leaveMsg=YES with no preview parameters takes the last
		/// branch.
		/// </summary>
		private void HandleGet(RemotedChatInterface server)
		{
			// Check for "Leave a Message" request
            string leaveMsg = Request.QueryString["leaveMsg"];
            bool bLeaveMessage = (leaveMsg != null) && (string.Compare(leaveMsg, "yes", true) == 0);

			string previewString = Request.QueryString["preview"];
			string previewTypeString = Request.QueryString["previewType"];
			// Only the presence of preview is checked; its value is never read.
			bool bPreview = previewString != null && previewTypeString != null;

		    // In preview mode chatID stays 0 and sessionID stays Guid.Empty, and those defaults
		    // are what reach the script tag and the hidden fields.
		    int siteID = 0;
            int chatID = 0;
            Guid sessionID = Guid.Empty;
			int queueID = 0;

            SurveyForm surveyForm;
            if (false == bLeaveMessage && false == bPreview)
            {
                Global.GetSiteandQueueIDs( Request, out siteID, out queueID );

                // create the cookie manager
                CookieGuidManager cookieManager = new CookieGuidManager(Request, Response);
                // retrieve the client guid, or create a new one
                cookieManager.GetGuids();

                // set the session guid to the session guid from the cookie
                sessionID = cookieManager.SessionGuid;
                    
                // extract the user host address out of the request
                string clientAddress = Request.UserHostAddress;

                // extract the browser capabilities
                BrowserCapabilities browserCapabilities = 
                    new BrowserCapabilities(Request.Browser.AOL, 
                        Request.Browser.Beta,
                        Request.Browser.Browser,
                        Request.Browser.Cookies,
                        Request.Browser.Crawler,
                        Request.UserAgent);

                // create and start the new chat
                object out_sessionID = null;
                // InitChat is offered the browser GUID and the cookie's session GUID. It returns
                // the new chat ID, and through out parameters the survey form and possibly a
                // replacement session ID.
                chatID = server.InitChat(siteID, queueID, 
                    cookieManager.BrowserGuid, clientAddress, 
                    browserCapabilities, cookieManager.SessionGuid,
                    out out_sessionID, out surveyForm);

                // if we didn't use the session guid from the cookie, a new one
                // was returned;
                if (out_sessionID != null)
                    sessionID = cookieManager.CreateNewSessionGuid((Guid) out_sessionID);
            }
			else if(bPreview)
			{
				// Its in preview mode, create a new survey object based on the request...
                // Returns a client survey form (no answer values), if needed.
				ChatSurveyType surveyType = (ChatSurveyType)int.Parse(previewTypeString);
               	// previewType is the integer value of a ChatSurveyType, parsed and cast on the
               	// line above. No chat is created, so the form is looked up by queue and site
               	// rather than by chat.
               	Global.GetSiteandQueueIDs( Request, out siteID, out queueID );
				surveyForm = server.GetSurveyFromQueue(queueID, siteID, surveyType);
			}
			else
			{
                System.Diagnostics.Trace.WriteLine("PreChatSurvey.HandleGet() - We got a leave a message!");
                // Leave-a-message requests carry existing site, chat and session IDs, and the
                // survey is then taken from that chat.
                Global.GetSiteAndSessionAndChatIDs(Request, out siteID, out chatID, out sessionID);
				surveyForm = server.GetSurveyFromChat(chatID, ChatSurveyType.LeaveAMessage);
			}

			// A null form from whichever branch ran stops the page here, before any control or
			// script is registered.
			if(surveyForm == null)
				throw new NullReferenceException("A null value was returned from an attempt to create a new chat.");

            // Gives PreChatSurvey.smjs the chat and session IDs, e.g. chatID=42 and the session
            // GUID in its default hyphenated form.
            string headerTag = string.Format(
                "<script src=PreChatSurvey.smjs?chatID={0}&sessionID={1}></script>"
                , chatID, sessionID);
            // Registered under the key scriptFile; ASP.NET ignores a second registration with the
            // same key in one request.
            RegisterClientScriptBlock("scriptFile", headerTag);
            // Nothing earlier in this request reads NextControlID, so CreateSurvey hands out IDs
            // from surv0.
            CreateSurvey(surveyForm, chatID, sessionID, siteID);
		}

		/// <summary>
		/// Rebuilds the visitor's answers from the posted form. The four hidden fields written by
		/// CreateSurvey identify the chat and the survey type. The answers are then found by
		/// replaying NextControlID over the same items in the same order, with no stored mapping
		/// from item to field name.
		/// </summary>
		private void HandlePostBack(RemotedChatInterface server)
		{
			string chatIDString = Request.Form["chatID"];
			string siteIDString = Request.Form["siteID"];
			string sessionIDString = Request.Form["sessionID"];
			string surveyTypeString = Request.Form["surveyType"];

			// If any of the data isn't in the form, the page had been posted-back 
			// out side the context of a survey.  Time to call it quits.
			if(chatIDString == null)
				throw new NullReferenceException("The name value pair chatID must be present in the post data.");
			if(siteIDString == null)
				throw new NullReferenceException("The name value pair siteID must be present in the post data.");
			if(sessionIDString == null)
				throw new NullReferenceException("The name value pair sessionID must be present in the post data.");
			if(surveyTypeString == null)
				throw new NullReferenceException("The name value pair surveyType must be present in the post data.");

			// These defaults are overwritten in the try block; if any parse fails, the method
			// throws before they are used.
			int chatID = 0;
			int siteID = 0;
			Guid sessionGuid = Guid.Empty;
			ChatSurveyType surveyType = ChatSurveyType.PreChat;

			// int.Parse raises FormatException for non-numeric text and OverflowException outside
			// the Int32 range. new Guid raises FormatException for a malformed GUID. Both kinds
			// are rewrapped as ArgumentException with all four raw strings.
			try
			{
				chatID = int.Parse(chatIDString);
				siteID = int.Parse(siteIDString);
				sessionGuid = new Guid(sessionIDString);
				// Enum.ToObject accepts any integer, so a number with no named ChatSurveyType
				// member still yields a value of that type.
				surveyType = (ChatSurveyType)Enum.ToObject(typeof(ChatSurveyType), int.Parse(surveyTypeString));
			}
			catch(System.OverflowException ofe)
			{
				string message = "Invalid value in string for chat id ({0}) or site id ({1}) or session id ({2}) or surveyType ({3})";
				message = string.Format(message, chatIDString, siteIDString, sessionIDString, surveyTypeString);
				throw new ArgumentException(message, ofe);			
			} 
			catch(System.FormatException fe)
			{
				string message = "Invalid value in string for chat id ({0}) or site id ({1}) or session id ({2}) or surveyType ({3})";
				message = string.Format(message, chatIDString, siteIDString, sessionIDString, surveyTypeString);
				throw new ArgumentException(message, fe);			
			}
			
			// getting a non-sealed copy of the surveyform for translation
			SurveyForm form = server.GetSurveyFromChat(chatID, surveyType);
			// Answers are written into the clone, and the clone is what SurveyResponse sends; form
			// itself is left unchanged.
			SurveyForm unsealedForm = form.Clone();

			// Fill task with answers from post-back into the copy of the form  
			// that we obtained from the server by sequncing through controls that
			// we added dynamically in the NextControlID method.
			foreach(object obj in unsealedForm.SurveyFormItems)
			{
				// Text inputs are posted even when empty. A missing field therefore means the
				// submitted page was built from a different item list, and the method stops rather
				// than store misaligned answers.
				if(obj is SurveyForm.SurveyTextBox)
				{
					SurveyForm.SurveyTextBox textBox = (SurveyForm.SurveyTextBox) obj;
				
					string returnedValue = Request.Form[NextControlID];

					if(returnedValue == null)
						throw new ApplicationException("Returned form does not sync with original survey");
					textBox.Value = returnedValue;
				}
				else if(obj is SurveyForm.SurveyVisitorName)
				{
					SurveyForm.SurveyVisitorName textBox = (SurveyForm.SurveyVisitorName) obj;
				
					string returnedValue = Request.Form[NextControlID];

					if(returnedValue == null)
						throw new ApplicationException("Returned form does not sync with original survey");
					textBox.Value = returnedValue;					
				}
				else if(obj is SurveyForm.SurveyVisitorEmailAddress)
				{
					SurveyForm.SurveyVisitorEmailAddress textBox = (SurveyForm.SurveyVisitorEmailAddress) obj;
				
					string returnedValue = Request.Form[NextControlID];

					if(returnedValue == null)
						throw new ApplicationException("Returned form does not sync with original survey");
					textBox.Value = returnedValue;					
				}
				else if(obj is SurveyForm.SurveyTextArea)
				{
					SurveyForm.SurveyTextArea textBox = (SurveyForm.SurveyTextArea) obj;
				
					string returnedValue = Request.Form[NextControlID];
					if(returnedValue == null)
						throw new ApplicationException("Returned form does not sync with original survey");
					textBox.Value = returnedValue;					
				}
				else if(obj is SurveyForm.SurveyCheckBox)
				{
					SurveyForm.SurveyCheckBox checkBox = (SurveyForm.SurveyCheckBox) obj;
				
					// Browsers post a check box only when it is ticked, so a missing field means
					// unchecked rather than out of sync, and this branch never throws.
					string returnedValue = Request.Form[NextControlID];
					if(returnedValue == null)
						checkBox.Checked = false;
					else
						checkBox.Checked = true;
				}
				else if(obj is SurveyForm.SurveyCheckBoxGroup)
				{
					SurveyForm.SurveyCheckBoxGroup checkBoxGroup = (SurveyForm.SurveyCheckBoxGroup) obj;
					// One ID per box, matching AddCheckBoxGroup, which gives the group itself no
					// ID.
					foreach(object checkObj in checkBoxGroup.CheckBoxes)
					{  // should only be checkboxes....
						SurveyForm.SurveyCheckBox checkBox = (SurveyForm.SurveyCheckBox) checkObj;
						string returnedValue = Request.Form[NextControlID];
						if(returnedValue == null)
							checkBox.Checked = false;
						else
							checkBox.Checked = true;
					}
				}
				else if(obj is SurveyForm.SurveyRadioButtonGroup)
				{
					// Mirrors AddRadioButtonGroup: one ID for the group name, then one per button.
					SurveyForm.SurveyRadioButtonGroup rbGroup = (SurveyForm.SurveyRadioButtonGroup) obj;

					// loop through and set all to false
					foreach(SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton rb in rbGroup.Buttons)
						rb.Checked = false;
                    
					// This ID is the group name, and the value posted under it is the chosen
					// button's ID. For example, with the group at surv3 and buttons surv4_0,
					// surv5_1 and surv6_2, choosing the second posts surv5_1.
					string controlID = NextControlID;
					string returnedValue = Request.Form[controlID];

					if(returnedValue != null)
					{
						// Everything after the first underscore is the button's position. For
						// surv5_1, sepIndex is 5, Remove(0, 6) leaves 1, and Buttons[1] is
						// checked. No posted value means no choice, so every button stays false
						// from the loop above.
						int sepIndex = returnedValue.IndexOf("_");
						if(-1 != sepIndex)
						{
							string buttonIndexStr = returnedValue.Remove(0, sepIndex + 1);
							int buttonIndex = int.Parse(buttonIndexStr);

							((SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton)(rbGroup.Buttons[buttonIndex])).Checked = true;
						}
					}
					// These reads only advance the counter past the button IDs; their values are
					// discarded.
					foreach(object radioObj in rbGroup.Buttons)
					{  // should only be radiobuttons
						SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton rb = 
							(SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton) radioObj;
						// the below call to NextControl must be called
                        // we in the order in which the control ID's where
                        // generated or the agent will not see the correct
                        // values
						returnedValue = Request.Form[NextControlID];
					}
				}
			}

			// update the form
			server.SurveyResponse(siteID, chatID, sessionGuid, unsealedForm);
			
			// A leave-a-message survey ends here by closing the top window. Otherwise
			// Server.Transfer with preserveForm true passes the same posted chatID, siteID and
			// sessionID fields to WaitingForOperator.aspx.
			if(ChatSurveyType.LeaveAMessage == unsealedForm.SurveyType)
                Response.Write("<html><head><script>top.close();</script><head><body></body></html>");
			else
                Server.Transfer("WaitingForOperator.aspx", true);

        }
	
	    /// <summary>
	    /// Adds one table row per survey item, then the hidden identity fields, and finally the
	    /// table to SurveyPanel. Validators are added to SurveyPanel while the rows are built, so
	    /// they precede the hidden fields and the table. Item types with no branch here are skipped
	    /// without taking an ID, and the postback loop has no branch for them either.
	    /// </summary>
	    private void CreateSurvey(SurveyForm form, int chatID, Guid sessionGuid, int siteID)
		{
            //cannot use a transparant table here, or the dynamically generated texboxes
            //will not show up at all (only under Netscape! Probably a bug in Netscape!)
		    Table table =  new Table();

			foreach(object obj in form.SurveyFormItems)
			{
				// Labels take no control ID, and HandlePostBack likewise has no branch for them.
				if(obj is SurveyForm.SurveyLabel)
				{
					SurveyForm.SurveyLabel surveyLabel = obj as SurveyForm.SurveyLabel;
					AddLabel(surveyLabel, table);
				}
				else if(obj is SurveyForm.SurveyTextBox)
				{
					SurveyForm.SurveyTextBox surveyTextBox = (SurveyForm.SurveyTextBox) obj;
					AddTextBox(surveyTextBox, table);
				}
				else if(obj is SurveyForm.SurveyTextArea)
				{
					SurveyForm.SurveyTextArea surveyTextArea = (SurveyForm.SurveyTextArea) obj;
					AddTextArea(surveyTextArea, table);
				}
				else if(obj is SurveyForm.SurveyCheckBox)
				{
					SurveyForm.SurveyCheckBox surveyCheckBox = (SurveyForm.SurveyCheckBox) obj;
					AddCheckBox(surveyCheckBox, table);
				}
				else if(obj is SurveyForm.SurveyCheckBoxGroup)
				{
					SurveyForm.SurveyCheckBoxGroup checkBoxGroup = (SurveyForm.SurveyCheckBoxGroup) obj;
					AddCheckBoxGroup(checkBoxGroup, table);
				}
				else if(obj is SurveyForm.SurveyRadioButtonGroup)
				{
					SurveyForm.SurveyRadioButtonGroup radioGroup = (SurveyForm.SurveyRadioButtonGroup) obj;
					AddRadioButtonGroup(radioGroup, table);
				}
                else if(obj is SurveyForm.SurveyVisitorName)
                {
                    SurveyForm.SurveyVisitorName visitorName = (SurveyForm.SurveyVisitorName)obj;
                    AddVisitorName(visitorName, table);
				}
                else if(obj is SurveyForm.SurveyVisitorEmailAddress)
                {
                    SurveyForm.SurveyVisitorEmailAddress visitorEmail = (SurveyForm.SurveyVisitorEmailAddress)obj;
                    AddVisitorEmailAddress(visitorEmail, table);
                }
			}   

            // HandlePostBack reads all four of these names from Request.Form, and
            // WaitingForOperator reads chatID, sessionID and siteID after the transfer.
            HtmlInputHidden hiddenChatID = new HtmlInputHidden();
			hiddenChatID.ID = "chatID";
			hiddenChatID.Value = chatID.ToString();
			SurveyPanel.Controls.Add(hiddenChatID);

			HtmlInputHidden hiddenSessionID = new HtmlInputHidden();
			hiddenSessionID.ID = "sessionID";
			hiddenSessionID.Value = sessionGuid.ToString();
			SurveyPanel.Controls.Add(hiddenSessionID);

			HtmlInputHidden hiddenSiteID = new HtmlInputHidden();
			hiddenSiteID.ID = "siteID";
			hiddenSiteID.Value = siteID.ToString();
			SurveyPanel.Controls.Add(hiddenSiteID);

			HtmlInputHidden hiddenSurveyType = new HtmlInputHidden();
			hiddenSurveyType.ID = "surveyType";
			// The survey type goes out as its integer value, which HandlePostBack turns back into
			// a ChatSurveyType with Enum.ToObject.
			hiddenSurveyType.Value = ((int)form.SurveyType).ToString();
			SurveyPanel.Controls.Add(hiddenSurveyType);

			SurveyPanel.Controls.Add(table);
		}

		/// <summary>
		/// A label fills one row spanning both columns and takes no control ID.
		/// </summary>
		private void AddLabel(SurveyForm.SurveyLabel surveyLabel, System.Web.UI.WebControls.Table table)
		{
			TableRow tr = new TableRow();
			TableCell tc = new TableCell();
			tc.ColumnSpan = 2;
            Label label = new Label();
            label.Style.Add("font-family",LABEL_FONT_FAMILY);
            label.Style.Add("font-size", LABEL_FONT_SIZE);
			label.Text = surveyLabel.Value;
			tc.Controls.Add(label);
			tr.Cells.Add(tc);
			table.Rows.Add(tr);
		}

		/// <summary>
		/// The label and a four-row, 38-column multi-line TextBox share one spanning cell, and the
		/// label's trailing &lt;br&gt; puts the box below it. It takes one ID, and a required item
		/// also gets a RequiredFieldValidator bound to that ID.
		/// </summary>
		private void AddTextArea(SurveyForm.SurveyTextArea surveyTextArea, System.Web.UI.WebControls.Table table)
		{
			TableRow tr = new TableRow();
			TableCell tc = new TableCell();
			tc.ColumnSpan = 2;
            
			Label label = new Label();
            label.Style.Add("font-family",LABEL_FONT_FAMILY);
            label.Style.Add("font-size", LABEL_FONT_SIZE);

			label.Text = surveyTextArea.Label+"<br>";
			label.Attributes.Add("title", surveyTextArea.ToolTip);
            TextBox tb = new TextBox();
			tb.Rows = 4;
			tb.Columns = 38;
			tb.TextMode = TextBoxMode.MultiLine;
			tb.Text = surveyTextArea.Value;
			tb.ID = NextControlID;
			tb.Attributes.Add("title", surveyTextArea.ToolTip);
			tc.Controls.Add(label);
			tc.Controls.Add(tb);
			tr.Cells.Add(tc);
			table.Rows.Add(tr);
			if(surveyTextArea.Required)
			{
				RequiredFieldValidator rfv = new RequiredFieldValidator();
				rfv.ControlToValidate = tb.ID;
				rfv.ErrorMessage = "Required!";
				SurveyPanel.Controls.Add(rfv);
			}
		}

		/// <summary>
		/// Reads NextControlID once for the shared group name and once per button, appending the
		/// button's position. With three buttons and the counter at 3, the group is surv3 and the
		/// buttons are surv4_0, surv5_1 and surv6_2. HandlePostBack relies on both the count and
		/// the suffix.
		/// </summary>
		private void AddRadioButtonGroup(SurveyForm.SurveyRadioButtonGroup radioGroup, System.Web.UI.WebControls.Table table)
		{
			TableRow tr = new TableRow();
			TableCell tc = new TableCell();
			tc.ColumnSpan = 2;
            
			Label label = new Label();
            label.Style.Add("font-family",LABEL_FONT_FAMILY);
            label.Style.Add("font-size", LABEL_FONT_SIZE);

			label.Text = radioGroup.GroupLabel+"<br>";
			label.Attributes.Add("title", radioGroup.ToolTip);
			tc.Controls.Add(label);
			string stringID = NextControlID;
			int i = 0;
			
			foreach(SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton radioButton in radioGroup.Buttons)
			{
				RadioButton rb = new RadioButton();
                rb.Style.Add("font-family",LABEL_FONT_FAMILY);
                rb.Style.Add("font-size", LABEL_FONT_SIZE);

				// The shared GroupName lets the browser allow only one selection among these
				// buttons.
				rb.GroupName = stringID;
				rb.Text =  radioButton.Label+"<br>";
				rb.Checked = radioButton.Checked;
				rb.ID = NextControlID+"_"+i;
				i++;
				tc.Controls.Add(rb);
			}

			tr.Cells.Add(tc);
			table.Rows.Add(tr);
		}

		/// <summary>
		/// Each box gets its own ID and is posted under its own name. The group label takes none,
		/// keeping the count at one per box.
		/// </summary>
		private void AddCheckBoxGroup(SurveyForm.SurveyCheckBoxGroup checkBoxGroup, System.Web.UI.WebControls.Table table)
		{
			TableRow tr = new TableRow();
			TableCell tc = new TableCell();
			tc.ColumnSpan = 2;
            
			Label label = new Label();
            label.Style.Add("font-family",LABEL_FONT_FAMILY);
            label.Style.Add("font-size", LABEL_FONT_SIZE);

			label.Text = checkBoxGroup.GroupLabel+"<br>";
			label.Attributes.Add("title", checkBoxGroup.ToolTip);
			tc.Controls.Add(label);

			foreach(SurveyForm.SurveyCheckBox checkBox in checkBoxGroup.CheckBoxes)
			{
				CheckBox cb = new CheckBox();
                cb.Style.Add("font-family",LABEL_FONT_FAMILY);
                cb.Style.Add("font-size", LABEL_FONT_SIZE);

				cb.Text = checkBox.Label+"<br>";
				cb.Checked = checkBox.Checked;
				cb.Attributes.Add("title", checkBox.ToolTip);
				cb.ID = NextControlID;
				tc.Controls.Add(cb);
			}

			tr.Cells.Add(tc);
			table.Rows.Add(tr);
		}

		/// <summary>
		/// A single check box takes one ID and, unlike grouped boxes, has no &lt;br&gt; after its
		/// text.
		/// </summary>
		private void AddCheckBox(SurveyForm.SurveyCheckBox surveyCheckBox, System.Web.UI.WebControls.Table table)
		{
			TableRow tr = new TableRow();
			TableCell tc = new TableCell();
			tc.ColumnSpan = 2;
            
			CheckBox cb = new CheckBox();
            cb.Style.Add("font-family",LABEL_FONT_FAMILY);
            cb.Style.Add("font-size", LABEL_FONT_SIZE);
            
			cb.Text = surveyCheckBox.Label;
			cb.Checked = surveyCheckBox.Checked;
			cb.Attributes.Add("title", surveyCheckBox.ToolTip);
			cb.ID = NextControlID;
			tc.Controls.Add(cb);
			tr.Cells.Add(tc);
			table.Rows.Add(tr);
		}

		/// <summary>
		/// Puts the label in the first cell and a plain HtmlInputText in the second, a two-column
		/// row unlike the spanning rows of other items. It takes one ID, and a required item adds a
		/// validator bound to it.
		/// </summary>
		private void AddTextBox(SurveyForm.SurveyTextBox surveyTextBox, System.Web.UI.WebControls.Table table)
		{
			TableRow tr = new TableRow();
			TableCell tcLabel = new TableCell();
			TableCell tcInput = new TableCell();

			Label label = new Label();
            label.Style.Add("font-family",LABEL_FONT_FAMILY);
            label.Style.Add("font-size", LABEL_FONT_SIZE);
            
			HtmlInputText textBox = new HtmlInputText("text");
			label.Text = surveyTextBox.Label;
			label.Attributes.Add("title", surveyTextBox.ToolTip);
			textBox.Value = surveyTextBox.Value;
			textBox.Attributes.Add("title", surveyTextBox.ToolTip);
			textBox.ID = NextControlID;
			tcLabel.Controls.Add(label);
			tcInput.Controls.Add(textBox);

			tr.Cells.Add(tcLabel);
			tr.Cells.Add(tcInput);

			table.Rows.Add(tr);
			if(surveyTextBox.Required)
			{
				RequiredFieldValidator rfv = new RequiredFieldValidator();
				rfv.ControlToValidate = textBox.ID;
				rfv.ErrorMessage = "Required!";
				SurveyPanel.Controls.Add(rfv);
			}
		}

		/// <summary>
		/// Same two-cell layout and single ID as AddTextBox; HandlePostBack reads the posted text
		/// into the clone's SurveyVisitorName.
		/// </summary>
		private void AddVisitorName(SurveyForm.SurveyVisitorName visitorName, Table table)
		{
			TableRow tr = new TableRow();
			TableCell tcLabel = new TableCell();
			TableCell tcInput = new TableCell();

			Label label = new Label();
            label.Style.Add("font-family",LABEL_FONT_FAMILY);
            label.Style.Add("font-size", LABEL_FONT_SIZE);
            
			HtmlInputText textBox = new HtmlInputText("text");
			label.Text = visitorName.Label;
			label.Attributes.Add("title", visitorName.ToolTip);
			textBox.Value = visitorName.Value;
			textBox.Attributes.Add("title", visitorName.ToolTip);
			textBox.ID = NextControlID;
			tcLabel.Controls.Add(label);
			tcInput.Controls.Add(textBox);

			tr.Cells.Add(tcLabel);
			tr.Cells.Add(tcInput);

			table.Rows.Add(tr);
			if(visitorName.Required)
			{
				RequiredFieldValidator rfv = new RequiredFieldValidator();
				rfv.ControlToValidate = textBox.ID;
				rfv.ErrorMessage = "Required!";
				SurveyPanel.Controls.Add(rfv);
			}
		}

		/// <summary>
		/// Same layout and ID use as AddVisitorName, for the e-mail item.
		/// </summary>
		private void AddVisitorEmailAddress(SurveyForm.SurveyVisitorEmailAddress visitorEmail, Table table)
		{
			TableRow tr = new TableRow();
			TableCell tcLabel = new TableCell();
			TableCell tcInput = new TableCell();

			Label label = new Label();
            label.Style.Add("font-family",LABEL_FONT_FAMILY);
            label.Style.Add("font-size", LABEL_FONT_SIZE);
            
			HtmlInputText textBox = new HtmlInputText("text");
			label.Text = visitorEmail.Label;
			label.Attributes.Add("title", visitorEmail.ToolTip);
			textBox.Value = visitorEmail.Value;
			textBox.Attributes.Add("title", visitorEmail.ToolTip);
			textBox.ID = NextControlID;
			tcLabel.Controls.Add(label);
			tcInput.Controls.Add(textBox);

			tr.Cells.Add(tcLabel);
			tr.Cells.Add(tcInput);

			table.Rows.Add(tr);
			if(visitorEmail.Required)
			{
				RequiredFieldValidator rfv = new RequiredFieldValidator();
				rfv.ControlToValidate = textBox.ID;
				rfv.ErrorMessage = "Required!";
				SurveyPanel.Controls.Add(rfv);
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load to Load before base.OnInit runs the page's own
		/// Init handling.
		/// </summary>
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
