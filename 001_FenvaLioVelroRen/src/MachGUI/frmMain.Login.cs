/*
 * Handles operator sign-in and several pieces of main-window behaviour. Login shows the login
 * dialog, then reads the authentication, sites-and-queues, other-operators and canned-response
 * tables from the dialog's data set. It rebuilds the data manager and own-operator model from
 * them, saves account settings to the config file, configures the UDP manager and starts it toward
 * the server endpoint. Other members route incoming operator IM segments to per-operator IM
 * windows, drive the co-browse web control, build the chat transfer menu and pick tree-view image
 * indices for operators. Most members wrap shared objects in a FullLock, work only while IsLocked
 * is true and call Unlock afterwards.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;

using mshtml;
using XPCommonControls;


namespace FenvaLio.VelroRen.MachGUI
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		#region Login

		/// <summary>
		/// Runs the connect sequence under one FullLock over the data manager, UDP manager, own
		/// operator, chat control and canned responses. Nothing happens unless the lock is taken
		/// and the state is neither Connecting nor Connected. A cancelled dialog leaves
		/// NotConnected. Any exception is traced and written to the event log, then Logout runs and
		/// an error box is shown.
		/// </summary>
		private void Login()
		{
			// Names of sites whose Validated flag is false, gathered while reading
			// MySitesAndQueues and shown by a posted call once the connect work is done.
			StringCollection	scInvalidSites = new StringCollection();

			FullLock	fullLock	= new FullLock("frmMain.Login()", true, true, false, LOCK_TIMEOUT, /* resources to lock => */ m_DataMgr, m_UDPMgr, m_OperatorMe, m_ChatCtrl, m_CannedResponses);
			DialogResult result		= DialogResult.Cancel;

			try
			{
				// Site IDs handed to the administrator menu. A site is added once, and only when
				// its row has a queue and the operator is account admin or admin of that site.
				ArrayList	arrSiteIDs = new ArrayList();

				if (fullLock.IsLocked)
				{

					if (OurConnectionState != ServerConnectionState.Connecting &&
						OurConnectionState != ServerConnectionState.Connected)
					{
						// The state is reset before the dialog and becomes Connecting only after
						// the UDP manager has been started.
						OurConnectionState = ServerConnectionState.NotConnected;

						// The UDP manager must be initialized before the dialog is built, because
						// the dialog receives its PublishedIP and endpoint port.
						if (UDPManager.UDPManagerState.Initialized != m_UDPMgr.State)
							m_UDPMgr.Initialize(true);

						string sAccount		= ConfigFile.ReadFromConfig(CONFIG_FILE, "Account");
						string sOpLogin		= ConfigFile.ReadFromConfig(CONFIG_FILE, "OperatorLogin");
						string sWebService	= ConfigFile.ReadFromConfig(CONFIG_FILE, "WebServiceURL");

						// Missing config keys become empty strings, so the dialog never gets null
						// defaults.
						if (sAccount == null)	sAccount	= "";
						if (sOpLogin == null)	sOpLogin	= "";
						if (sWebService == null)	sWebService	= "";

						// Tested before the WriteToConfig calls below, which create the file's
						// keys; a missing file marks the first run.
						bool bFirstTime = !ConfigFile.ConfigFileExists(CONFIG_FILE);

						LoginForm dlgLogin = new LoginForm(sAccount, sOpLogin, m_sOperatorPassword, sWebService, m_UDPMgr.PublishedIP, m_UDPMgr.UDPManagerEP.Port, bFirstTime);
						result = dlgLogin.ShowDialog();

						if (DialogResult.OK == result)
						{
							// The password stays only in this field for the next dialog. Unlike
							// account, login and URL, it is never written to the config file.
							m_sOperatorPassword	= dlgLogin.OperatorPassword;
							WebSvcUrl			= dlgLogin.WebServiceURL;
							
							// Authentication is read at row 0 only, so it must hold at least one
							// row. A missing column or a value of another type throws, which sends
							// control to the catch and logs out.
							DataTable			dtAuthentication			= dlgLogin.DataSetInit.Tables["Authentication"];
							DataTable			dtMySitesAndQueues			= dlgLogin.DataSetInit.Tables["MySitesAndQueues"];
							DataTable			dtOtherOpertorsSitesAndQueues	= dlgLogin.DataSetInit.Tables["OtherOperatorsSitesAndQueues"];
							DataTable			dtCannedResponses				= dlgLogin.DataSetInit.Tables["CannedResponses"];

							// Everything is cleared before anything is added, so a reconnect
							// starts from empty site, queue and operator data.
							m_DataMgr.ClearAllData();
						
							m_DataMgr.AccountID				= (int) dtAuthentication.Rows[0]["AccountID"];
							m_DataMgr.AccountName			= dlgLogin.Account;

							int				nPort		= (int) dtAuthentication.Rows[0]["ServerPort"];
							string			sIp			= dtAuthentication.Rows[0]["PublishedListeningIP"] as string;

							// These columns hold tick counts of 100 nanoseconds; for example,
							// 300000000 ticks gives a 30-second TimeSpan.
							TimeSpan		ftsInitTimeout	= new TimeSpan((long)dtAuthentication.Rows[0]["InitTimeout"]);
							TimeSpan		ftsSvrTimeout	= new TimeSpan((long)dtAuthentication.Rows[0]["ServerTimeout"]);
							TimeSpan		ftsHbInterval	= new TimeSpan((long)dtAuthentication.Rows[0]["HeartbeatInterval"]);

							IPAddress		ipServer		= null;

							// With no published IP, the server host comes from the web service
							// URL. Otherwise the IP string is parsed, and a malformed string
							// throws.
							if (sIp == null)
							{
								ipServer = Helpers.GetIPFromURL(WebSvcUrl);
								Trace.WriteLine ("GUI - Using sever endpoint from web service - " + ipServer.ToString() + ":" + nPort.ToString());
							}
							else
							{
								ipServer = IPAddress.Parse(sIp);
								Trace.WriteLine ("GUI - Using sever endpoint from published ip - " + sIp + ":" + nPort.ToString());
							}

							IPEndPoint		serverEP		= new IPEndPoint(ipServer, nPort);

							bool			bAccountAdmin	= (bool) dtAuthentication.Rows[0]["IsAccountAdmin"];

							// The Availability column only seeds this record; the next assignment
							// overwrites it with NotInQueue.
							m_OperatorMe	= m_DataMgr.AddNewOperator(
								(int) dtAuthentication.Rows[0]["OperatorID"],
								dlgLogin.OperatorLogin,
								(bool) dtAuthentication.Rows[0]["IMAvail"],
								(OperatorAvailability) (int) dtAuthentication.Rows[0]["Availability"],
								OperatorAvailability.Unavailable,
								bAccountAdmin
								);

							m_OperatorMe.Availability		= OperatorAvailability.NotInQueue;

							m_DataMgr.OperatorID			= m_OperatorMe.OperatorID;

							m_OperatorMe.ClientGuiGuid		= (System.Guid) dtAuthentication.Rows[0]["GuiGuid"];

							// Account, login and URL are saved only after the authentication row
							// has been read without error.
							ConfigFile.WriteToConfig(CONFIG_FILE, "Account",		m_OperatorMe.AccountName);
							ConfigFile.WriteToConfig(CONFIG_FILE, "OperatorLogin",	m_OperatorMe.OperatorLogin);
							ConfigFile.WriteToConfig(CONFIG_FILE, "WebServiceURL",	WebSvcUrl);

							UpdateStatusBar(StatusBarPanels.GuiOperator, m_OperatorMe.OperatorLogin + " on account: " + m_DataMgr.AccountName, -1);

							// Process the "MySitesAndQueues" rows

							int nOperatorIDOrd1		= dtMySitesAndQueues.Columns["OperatorID"].Ordinal;
							// These ordinals are taken from MySitesAndQueues but index rows of
							// OtherOperatorsSitesAndQueues, so both tables must hold these columns
							// at the same positions.
							int nOperatorLoginOrd1	= dtMySitesAndQueues.Columns["OperatorLogin"].Ordinal;
							int nIsAcctAdminOrd1	= dtMySitesAndQueues.Columns["IsAcctAdmin"].Ordinal;
							int nIMAvailOrd1		= dtMySitesAndQueues.Columns["IMAvail"].Ordinal;
							int nAvailabilityOrd1	= dtMySitesAndQueues.Columns["Availability"].Ordinal;
							int nPrevAvailabilityOrd1	= dtMySitesAndQueues.Columns["PrevAvailability"].Ordinal;
							
							int nMaxChats			= dtMySitesAndQueues.Columns["MaxSimultaneousChats"].Ordinal;
							int nSiteIDOrd			= dtMySitesAndQueues.Columns["SiteID"].Ordinal;
							int nSiteNameOrd		= dtMySitesAndQueues.Columns["SiteName"].Ordinal;
							int nIsSiteAdminOrd		= dtMySitesAndQueues.Columns["IsSiteAdmin"].Ordinal;
							int nQueueIDOrd			= dtMySitesAndQueues.Columns["QueueID"].Ordinal;
							int nQueueNameOrd		= dtMySitesAndQueues.Columns["QueueName"].Ordinal;
							int nActiveQueueOrd		= dtMySitesAndQueues.Columns["ActiveQueue"].Ordinal;
							int nValidatedOrd		= dtMySitesAndQueues.Columns["Validated"].Ordinal;

							Trace.WriteLine("\r\nAdding sites:");
							// Each row gives a site and, when QueueID is not DBNull, one queue of
							// it. Rows that share a site each call AddSiteToSiteMgr and AddSiteSC
							// again.
							foreach (DataRow drMySitesAndQueues in dtMySitesAndQueues.Rows)
							{
								int nSiteID				= (int)		drMySitesAndQueues[nSiteIDOrd];
								string sSiteName		= (string)	drMySitesAndQueues[nSiteNameOrd];
								bool bIsSiteAdmin		= (bool)	drMySitesAndQueues[nIsSiteAdminOrd];
								bool bValidated			= (bool)	drMySitesAndQueues[nValidatedOrd];

								m_DataMgr.AddSiteToSiteMgr(nSiteID, sSiteName, bValidated);

								m_OperatorMe.AddSiteSC(nSiteID, bIsSiteAdmin);

								if (!bValidated)
									scInvalidSites.Add(sSiteName);

								object queueID = drMySitesAndQueues[nQueueIDOrd];
								string queueName = null;

								if(DBNull.Value != queueID)
								{
									queueName = (string)drMySitesAndQueues[nQueueNameOrd];
									m_DataMgr.AddQueueToSiteMgr(nSiteID, (int) queueID, queueName);

									// The operator counts as active in the queue whenever
									// ActiveQueue holds any non-DBNull value; the value itself is
									// not read.
									bool bActiveInQueue = ((System.DBNull.Value != drMySitesAndQueues[nActiveQueueOrd]));
									m_OperatorMe.AddQueueSC(nSiteID, (int)queueID, bIsSiteAdmin, bActiveInQueue);
								}

								// The Contains check keeps each site ID once, even when the site
								// spans several queue rows.
								if(null != queueName && (bAccountAdmin || bIsSiteAdmin) && !arrSiteIDs.Contains(nSiteID))
										arrSiteIDs.Add(nSiteID);
							}

							Trace.WriteLine("\r\nAdding operators:");
							// Process the "OtherOperatorSitesAndQueues" rows
							foreach (DataRow drOtherOpersSitesAndQueues in dtOtherOpertorsSitesAndQueues.Rows)
							{
								// These column ordinals come from the other table, as noted above.
								// AddNewOperator is called for every row, and the site context it
								// returns receives that row's queue.
								int nOperatorID			= (int)		drOtherOpersSitesAndQueues[nOperatorIDOrd1];
								int nSiteID				= (int)		drOtherOpersSitesAndQueues[nSiteIDOrd];
								bool bIsSiteAdmin		= (bool)	drOtherOpersSitesAndQueues[nIsSiteAdminOrd];
							
								string sOperLogin		= (string)drOtherOpersSitesAndQueues[nOperatorLoginOrd1];
								bool bIMAvail			= (bool)	drOtherOpersSitesAndQueues[nIMAvailOrd1];
								OperatorAvailability opAvail = (OperatorAvailability)(int)drOtherOpersSitesAndQueues[nAvailabilityOrd1];
								OperatorAvailability opPrevAvail = (OperatorAvailability)(int)drOtherOpersSitesAndQueues[nPrevAvailabilityOrd1];

								GuiOperator opCurrent	= m_DataMgr.AddNewOperator(nOperatorID, sOperLogin, bIMAvail, opAvail, opPrevAvail, (bool)drOtherOpersSitesAndQueues[nIsAcctAdminOrd1]);

								SiteSecurityContext ssc	= opCurrent.AddSiteSC(nSiteID, bIsSiteAdmin);

								object queueID = drOtherOpersSitesAndQueues[nQueueIDOrd];

								if(DBNull.Value != queueID)
									ssc.AddQueueSC(nOperatorID, (int) queueID, (System.DBNull.Value != drOtherOpersSitesAndQueues[nActiveQueueOrd]));
							}

							// The trees are reloaded only after both tables are processed, so they
							// show the complete site and operator sets.
							ReLoadSitesTV();
							ReLoadOperatorsTV();
							ReLoadChatsTV();

							// Canned responses are optional. Without the table, the existing
							// m_CannedResponses and chat control responses are left unchanged.
							if (dtCannedResponses != null)
							{
								m_CannedResponses = new CannedResponses(dtCannedResponses, Shortcut.CtrlShiftF1, Shortcut.CtrlF1, 12);
								m_ChatCtrl.Responses	= m_CannedResponses;
								LoadCannedResponseMenu();
							}
							 
							// Timing values and the GUI GUID are given to the UDP manager before
							// Start is called with the server endpoint.
							m_UDPMgr.PrimeFirewallTimeoutPeriod	=  ftsInitTimeout;
							m_UDPMgr.GuiGuid					= m_OperatorMe.ClientGuiGuid;
							m_UDPMgr.ServerTimeoutPeriod		= ftsSvrTimeout;
							m_UDPMgr.ServerHeartbeatInterval	= ftsHbInterval;

							m_DataMgr.WebSvcUrl		= WebSvcUrl;
							m_DataMgr.GuiGuid		= m_OperatorMe.ClientGuiGuid;

							m_ChatCtrl.OperatorID	= m_OperatorMe.OperatorID;
							m_ChatCtrl.WebSvcUrl	= WebSvcUrl;

							InitAdministratorMenu(mnuTools, m_miAdministration, arrSiteIDs, m_DataMgr);

							m_UDPMgr.Start(serverEP);

							// Connecting is set only if Start returns. A throw anywhere above goes
							// to the catch, which logs out instead.
							OurConnectionState = ServerConnectionState.Connecting;

						} // end - if(DialogResult.OK == result)
						else
							OurConnectionState = ServerConnectionState.NotConnected;
					}  // end - if(ServerConnectionState.Connecting != OurConnectionState ...)

					// When Login runs on the UI thread, as the menu handlers arrange through
					// BeginInvoke, the posted notice runs after this call has returned and the
					// lock is released.
					if(scInvalidSites.Count > 0)
					{
						ShowInvalidSitesDelegate svInvalidSites = new ShowInvalidSitesDelegate(this.ShowInvalidSites);
						this.BeginInvoke(svInvalidSites, new object[] {scInvalidSites});
					}

				} // end - if(fullLock.IsLocked)
			} // end - try
			catch(System.Exception e)
			{
				Trace.WriteLine("Login() - Exception:\r\n" + e.ToString());
				SmartEventLog.WriteEntry(EVT_LOG_SOURCE, "Login() - Exception:\r\n" + e.ToString(), EventLogEntryType.Error, 1001);
				Logout("", false);
				System.Windows.Forms.MessageBox.Show(e.Message, "Error logging in", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Unlock sits in finally, so it runs on success, cancel, error and when the lock
				// was never taken.
				fullLock.Unlock();
			}
		} // end - Login()

		/// <summary>
		/// Singular or plural wording follows the count; with two sites the text begins "The
		/// following sites are not validated:" and later says "those sites". A null collection
		/// shows nothing.
		/// </summary>
		public void ShowInvalidSites(StringCollection scInvalidSites)
		{
			if(null == scInvalidSites)
				return;

			string sSites = "The following site" + ((1==scInvalidSites.Count)?" is ":"s are") + " not validated:\r\n\r\n";

			foreach(string sSite in scInvalidSites)
				sSites += String.Format("      {0}\r\n", sSite);

			sSites += "\r\nVisitors to " + ((1==scInvalidSites.Count)?"this site":"those sites") + " will NOT be able to start a chat session.\r\nPlease contact your system administrator to correct this licensing issue.";

			MessageBox.Show(sSites, "VelroRen licensing notice:", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		#endregion Login

		#region Update Chats
		/// <summary>
		/// Turns each IM segment row into a ChatSegment and routes it to the IM window of the other
		/// operator in htIMs. A try around the whole loop means one bad row stops the remaining
		/// rows. IndexOf gives -1 for a missing column, which makes the row indexer throw.
		/// </summary>
		public void UpdateIMs(
			GuiDataManager		DataMgr,
			System.Collections.Hashtable htIMs,
			System.Data.DataTable dtIMSegments,
			GuiOperator	opMe
			)
		{
			if (null != dtIMSegments && dtIMSegments.Rows.Count > 0)
			{
				try
				{
					int iIMID			= dtIMSegments.Columns.IndexOf("IMID");
					int iOpFromID		= dtIMSegments.Columns.IndexOf("opFromID");
					int iOpToID			= dtIMSegments.Columns.IndexOf("opToID");
					int iSegmentAction	= dtIMSegments.Columns.IndexOf("segmentAction");
					int iHtmlText		= dtIMSegments.Columns.IndexOf("htmlText");
					int iTimestamp		= dtIMSegments.Columns.IndexOf("timestamp");

					foreach(System.Data.DataRow row in dtIMSegments.Rows)
					{
						ChatSegment chatSeg = new ChatSegment(
							(int)			row[iIMID],
							(int)			row[iOpFromID],
							(int)			row[iOpToID],
							(SegmentAction)	(int)row[iSegmentAction],
							(string)		row[iHtmlText],
							(System.DateTime)row[iTimestamp]);

						if (opMe.OperatorID == chatSeg.OperatorID || opMe.OperatorID == chatSeg.TargetOperatorID)
						{
							// The other party is the target when we sent the segment and the
							// sender when we received it. For example, with our ID 7 and a segment
							// from 7 to 12, the window keyed 12 is used.
							int nOtherOpID = -1;

							if (opMe.OperatorID == chatSeg.OperatorID)
								nOtherOpID = chatSeg.TargetOperatorID;
							else if (opMe.OperatorID == chatSeg.TargetOperatorID)
								nOtherOpID = chatSeg.OperatorID;

							// htIMs is keyed by the other operator's ID. The as cast yields null
							// when there is no window or the entry is not an IMForm.
							IMForm imForm = htIMs[nOtherOpID] as IMForm;

							// A missing IM window is opened for an OperatorMessage segment, or a
							// BeginOperatorIM one (it carries the first message). Other segment
							// kinds for a closed window are logged.
							if (null == imForm && (SegmentAction.OperatorMessage == chatSeg.SegmentAction || SegmentAction.BeginOperatorIM == chatSeg.SegmentAction))
							{
								GuiOperator otherOp = DataMgr.GetOperator(nOtherOpID);
								
								// An operator unknown to the data manager gets no window. Such a
								// segment is then traced below, unless it is a BeginOperatorIM.
								if(otherOp != null)
									imForm = OpenIM(htIMs, opMe, otherOp, false, chatSeg.ChatID, false);
								else
									Trace.WriteLine("ERROR: frmMain.UpdateIMs() - Tried to open an IM with an invalid operator ID: "+nOtherOpID);
							}


							if (null != imForm)
							{
								imForm.AddIMSegment(chatSeg);

								// A notification is raised only for segments written by the other
								// operator, and only when this IM window is not the active form.
								if (opMe.OperatorID != chatSeg.OperatorID &&
									Form.ActiveForm != imForm)	// Don't notify if current IM window has focus (Mono keeps ContainsFocus of an inactive window)
								{
									string sOpFrom = DataMgr.GetOperator(chatSeg.OperatorID).OperatorLogin;

									NotifyOperator(VelroRenNotifications.OperatorIM, "VelroRen IM", sOpFrom + " says:\r\n" + chatSeg.Text, true);
								}
							}
							else if (SegmentAction.BeginOperatorIM != chatSeg.SegmentAction)
							{
								Trace.WriteLine("ERROR: frmMain.UpdateIMs() - Received an incorrect IM segment. IMID: "+chatSeg.ChatID+
									",  From operator ID: "+chatSeg.OperatorID+
									",  To operator ID: "+chatSeg.TargetOperatorID +
									",  SegmentAction: "+chatSeg.SegmentAction.ToString());
							}
						}
						else Trace.WriteLine("ERROR: frmMain.UpdateIMs() - Got an IM segment that was not to or from this operator. Operator from ID: "+chatSeg.OperatorID+",  Operator to ID: "+chatSeg.TargetOperatorID);
					}
				}
				catch(System.Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}
		}
		#endregion Update Chats

		private void m_taskPanelChats_Resize(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The splitter below the site list can be used only while that task box is expanded,
		/// re-checked on every size change.
		/// </summary>
		private void taskBoxSiteList_SizeChanged(object sender, System.EventArgs e)
		{
			XPTaskBox	taskBox = (XPTaskBox) sender;
			splitterSiteListAndOperators.Enabled	= taskBox.Expanded;
		}

		/// <summary>
		/// The same rule applies to the splitter below the operators task box.
		/// </summary>
		private void taskBoxOperators_SizeChanged(object sender, System.EventArgs e)
		{
			XPTaskBox taskBox = (XPTaskBox) sender;
			splitterOperatorsAndChats.Enabled		= taskBox.Expanded;
		}

		private void CoBrowseToPage(GuiSiteSessionPage page)
		{
			if (null == page || page.Target.Length == 0)
				return;

			FullLock	fullLock = new FullLock(
				"frmMain.CoBrowseToPage()",
				true,
				true,
				false,
				LOCK_TIMEOUT,
				/* resources to lock */ m_CoBrowser, m_txtURL);

			try
			{
				if (fullLock.IsLocked)
				{
					bool bTargetIsURL = page.Target.ToLower().StartsWith("http://") || page.Target.ToLower().StartsWith("https://");
					NavigateBrowser(m_CoBrowser, bTargetIsURL ? page.TargetAndQueryString : "", page.Cookies, page.Referrer);
				}
			}
			finally
			{
				fullLock.Unlock();
			}
		}

		/// <summary>
		/// Empties the current document first, then shows sURL in the URL box. With a non-empty
		/// URL, it sets each cookie for that URL and navigates with a form-urlencoded content type
		/// and an optional Referer header. Any exception is only traced.
		/// </summary>
		private void NavigateBrowser(AxSHDocVw.AxWebBrowser browser, string sURL, string sCookies, string sReferrer)
		{
			try
			{
				IHTMLDocument2 doc = (IHTMLDocument2) browser.Document;

				if(null != doc)
				{
					// Opens a new or recycled script window without opening another browser window 
					// (depending on the user's browser settings) and sets  its location 
					// according to the supplied parameters.
					doc.open(/*var*/ "text/html", /*replace*/ "replace", null, null);
					doc.close();
				}

				m_txtURL.Text = sURL;

				if(sURL.Length>0)
				{
					object	flags			= null;
					object	targetFrameName	= null;
					object	postData		= null;
					object	headers			= null;
					bool	bRejectedSome	= false;

					// Cookies are separated by ';' and each piece must split into exactly two
					// parts on '='. "a=1; b=2" sets a and b. A piece like "t=x=y", or the single
					// empty piece an empty cookie string yields, is skipped and flagged.
					foreach(string sCookie in sCookies.Split(';'))
					{
						string[] args = sCookie.Split('=');
							
						if (args.Length == 2)
						{
							InternetSetCookie(sURL, args[0].Trim(), args[1].Trim());
							Trace.WriteLine("   Cookie - '" + args[0].Trim() + "'");
						}
						else
							bRejectedSome = true;
					}

					// Each header line ends in CRLF. With referrer R, the string gets a second
					// line "Referer: R" followed by CRLF; with a null or empty referrer, only the
					// content type line is sent.
					headers = string.Format("Content-Type: application/x-www-form-urlencoded\r\n{0}", (sReferrer == null || sReferrer.Length==0) ? "" : "Referer: "+sReferrer +"\r\n");

					browser.Navigate(sURL, ref flags, ref targetFrameName, ref postData, ref headers);

					if(bRejectedSome)
						Trace.WriteLine("ERROR: Tried to set a cookie to an invalid value.");
				}
			}
			catch(System.Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
		}

		private void OnNavigateComplete2(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
		{}

		private void OnBeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e)
		{
			// The headers are assumed to arrive as a string. If they are null, an empty
			// string is used instead.
			string	sHeaders	= (e.headers as string) ?? "";
			string	sURL		= e.uRL as string;
			object	headers		= sHeaders;

			// Every navigation is cancelled once and re-issued with the VelroRenCoBrowse header
			// appended, so the second pass finds the marker and lets it through. Without this
			// check the handler would cancel and re-navigate endlessly.
			if (-1 == sHeaders.IndexOf("VelroRenCoBrowse: YES\r\n"))
			{
				// Flags, target frame and post data are carried over, so the re-issued navigation
				// matches the cancelled one except for the added header.
				object	flags			= e.flags;
				object	targetFrameName	= e.targetFrameName;
				object	postData		= e.postData;

				headers	= sHeaders + "VelroRenCoBrowse: YES\r\n";

				// Cancell this navigation - it'll be re-navigated below
				e.cancel = true;

				// The handler expects its sender to be an AxWebBrowser; any other sender leaves
				// axB null.
				AxSHDocVw.AxWebBrowser	axB = sender as AxSHDocVw.AxWebBrowser;
				axB.Navigate(/*url*/ sURL, /*flags*/ ref flags, /*targetFrame*/ ref targetFrameName, /*postData*/ ref postData, /*headers*/ ref headers);
			}
		}

		/// <summary>
		/// Returns true only when the chat has exactly one participant, is not mid-transfer, and
		/// its owner is this GUI's own operator object. The object casts force a reference
		/// comparison. When the lock is not taken, the result stays false.
		/// </summary>
		private bool XfrOperatorsAvailable(GuiChat chat)
		{
			bool bResult = false;

			FullLock	fullLock	= new FullLock("frmMain.XfrOperatorsAvailable()", true, true, false, LOCK_TIMEOUT, /* resources to lock */ m_DataMgr, m_OperatorMe);

			if(fullLock.IsLocked)
			{
				ArrayList opsInQueue	= m_DataMgr.OperatorsInQueue(chat.SiteID, chat.QueueID, true);

				if (chat.ParticipatingOperatorsIDs.Count == 1 &&	// only us in the chat
					!chat.CurrentlyTransferring &&					// not already transferring
					(object) chat.ChatOwner == (object) m_OperatorMe)	// we own the chat
					bResult = true;
			}

			fullLock.Unlock();

			return bResult;
		}

		/// <summary>
		/// Clears the transfer submenu, then fills it for a selected chat node that
		/// XfrOperatorsAvailable approves. One item goes in for each operator in the chat's queue
		/// whose availability is NotInQueue and who is not already in the chat, and each item calls
		/// OnXFRChat. With no chat selected or transfer refused, the menu stays empty and its Text
		/// and Enabled keep their earlier values.
		/// </summary>
		private bool BuildXfrListMenu()
		{
			FullLock	fullLock = new FullLock("frmMain.BuildXfrListMenu()", true, true, false, LOCK_TIMEOUT, /* resources to lock */ m_DataMgr, m_tvChats, m_miXfrList);

			if (fullLock.IsLocked)
			{
				m_miXfrList.MenuItems.Clear();

				if (null != m_tvChats.SelectedNode && m_tvChats.SelectedNode.Tag is GuiChat)
				{
					GuiChat		chat = (GuiChat) m_tvChats.SelectedNode.Tag;

					ArrayList opsInQueue	= m_DataMgr.OperatorsInQueue(chat.SiteID, chat.QueueID, true);
					ArrayList currentOps	= chat.ParticipatingOperatorsIDs;

					if (XfrOperatorsAvailable(chat))
					{
						m_miXfrList.Text = "Transfer chat " + chat.ChatName + " to:";

						foreach(GuiOperator op in opsInQueue)
							if (OperatorAvailability.NotInQueue == op.Availability &&
								!currentOps.Contains(op.OperatorID))
						{
							m_miXfrList.MenuItems.Add(new MenuItem(op.OperatorLogin, new System.EventHandler(this.OnXFRChat)));
						}

						if (m_miXfrList.MenuItems.Count > 0)
							m_miXfrList.Enabled = true;
						else
						{
							m_miXfrList.Text = "Unable to allow transfer !1";
							m_miXfrList.Enabled = false;
						}
					}
				}
			}

			fullLock.Unlock();

			// Count is read after Unlock and reflects only the items added in this call.
			return m_miXfrList.MenuItems.Count > 0;
		}
        
		private void OnBuildXfrListMenu(object sender, System.EventArgs e)
		{
			BuildXfrListMenu();
		}

		/// <summary>
		/// The shorter overloads pass -1 for the site and queue IDs they lack.
		/// </summary>
		private int OperatorImageIndex(OperatorImage type, GuiOperator op) { return OperatorImageIndex(type, op, -1, -1); }
		private int OperatorImageIndex(OperatorImage type, GuiOperator op, int nSiteID) { return OperatorImageIndex(type, op, nSiteID, -1); }
		/// <summary>
		/// Offline is checked first, then the tree type. In each branch account admin is tested
		/// before site admin, so an account admin never gets site-admin images. For example, an
		/// online site admin with IMAvail false, in CHAT_TV and not active in the queue, gets
		/// IMG_SITE_ADMIN_NOT_AVAIL_NOT_IN_Q. Any other image type throws.
		/// </summary>
		private int OperatorImageIndex(OperatorImage type, GuiOperator op, int nSiteID, int nQueueID)
		{
			if (!op.Online)
			{
				if (op.IsAccountAdmin)
					return IMG_ACCT_ADMIN_OFFLINE;
				else if (op.IsSiteAdmin(nSiteID))
					return IMG_SITE_ADMIN_OFFLINE;
				else
					return IMG_OPERATOR_OFFLINE;
			}
			else if(OperatorImage.OPERATOR_TV == type){
				if (op.IsAccountAdmin)
				{
					if (op.IMAvail)
						return IMG_ACCT_ADMIN_AVAIL_IN_Q;
					else
						return IMG_ACCT_ADMIN_NOT_AVAIL_IN_Q;
				}
				else if (op.IsSiteAdmin(nSiteID))
				{
					if (op.IMAvail)
						return IMG_SITE_ADMIN_AVAIL_IN_Q;
					else
						return IMG_SITE_ADMIN_NOT_AVAIL_IN_Q;
					
				}
				else
				{
					if (op.IMAvail)
						return IMG_OPERATOR_AVAIL_IN_Q;
					else
						return IMG_OPERATOR_NOT_AVAIL_IN_Q;
				}
			}
			else if (OperatorImage.CHAT_TV == type)
			{
				if (op.IsActiveInQueue(nSiteID, nQueueID))
				{
					if (op.IsAccountAdmin)
					{
						if (op.IMAvail)
							return IMG_ACCT_ADMIN_AVAIL_IN_Q;
						else
							return IMG_ACCT_ADMIN_NOT_AVAIL_IN_Q;
					}
					else if (op.IsSiteAdmin(nSiteID))
					{
						if (op.IMAvail)
							return IMG_SITE_ADMIN_AVAIL_IN_Q;
						else
							return IMG_SITE_ADMIN_NOT_AVAIL_IN_Q;
					}
					else
					{
						if (op.IMAvail)
							return IMG_OPERATOR_AVAIL_IN_Q;
						else
							return IMG_OPERATOR_NOT_AVAIL_IN_Q;
					}
				}
				else
				{
					if (op.IsAccountAdmin)
					{
						if (op.IMAvail)
							return IMG_ACCT_ADMIN_AVAIL_NOT_IN_Q;
						else
							return IMG_ACCT_ADMIN_NOT_AVAIL_NOT_IN_Q;
					}
					else if (op.IsSiteAdmin(nSiteID))
					{
						if (op.IMAvail)
							return IMG_SITE_ADMIN_AVAIL_NOT_IN_Q;
						else
							return IMG_SITE_ADMIN_NOT_AVAIL_NOT_IN_Q;
					}
					else
					{
						if (op.IMAvail)
							return IMG_OPERATOR_AVAIL_NOT_IN_Q;
						else
							return IMG_OPERATOR_NOT_AVAIL_NOT_IN_Q;
					}
				}
			}
			else
				throw new System.Exception("Unable to determine image type for operator.");
		}

		/// <summary>
		/// The action is chosen by the menu text, including the '&amp;' mnemonic; other text does
		/// nothing. Login or Logout is posted with BeginInvoke, so the work, including Login's
		/// modal dialog, starts after this click handler returns.
		/// </summary>
		private void OnServerConnection(object sender, System.EventArgs e)
		{
			MenuItem	itemConnection = sender as MenuItem;
			
			if (itemConnection.Text == "&Connect")
			{
				LoginDelegate connectOrDisconnect = new LoginDelegate(this.Login);
				BeginInvoke(connectOrDisconnect);
			}
			else if (itemConnection.Text == "&Disconnect")
			{
				LogoutDelegate connectOrDisconnect = new LogoutDelegate(this.Logout);
				BeginInvoke(connectOrDisconnect, new object[] {"", true});
			}

		} // end - OnServerConnection(object sender, System.EventArgs e)

		/// <summary>
		/// Posts Login to the message queue instead of calling it inside the menu click.
		/// </summary>
		private void mnuServerConnect_Click(object sender, System.EventArgs e)
		{
			LoginDelegate connectOrDisconnect = new LoginDelegate(this.Login);
			BeginInvoke(connectOrDisconnect);
		} // end - mnuServerConnect_Click(object sender, System.EventArgs e)

		/// <summary>
		/// Posts Logout with an empty string and true, the same arguments the combined connection
		/// handler uses.
		/// </summary>
		private void mnuServerDisconnect_Click(object sender, System.EventArgs e)
		{
			LogoutDelegate connectOrDisconnect = new LogoutDelegate(this.Logout);
			BeginInvoke(connectOrDisconnect, new object[] {"", true});
		}

		/// <summary>
		/// Records the selected Site as the sync views' current site; it is null when nothing is
		/// selected or the tag is not a Site. Only mouse or keyboard selections sync the chats
		/// tree, under the UserSelectedSitesTV marker. Errors from UpdateSessionViews are caught
		/// separately and only traced.
		/// </summary>
		private void OnSelectSitesTV(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			FullLock	fullLock = new FullLock("frmMain.OnSelectSitesTV()", true, true, false, LOCK_TIMEOUT, /* resources to lock */ m_tvSites, m_lvSessions, m_SyncViews);

			try
			{
				if (fullLock.IsLocked)
				{
					m_SyncViews.CurrentSite = (null == m_tvSites.SelectedNode) ? null : m_tvSites.SelectedNode.Tag as Site;

					if (TreeViewAction.ByMouse == e.Action || TreeViewAction.ByKeyboard == e.Action)
					{
						m_SyncViews.SyncAction = SyncAction.UserSelectedSitesTV;

						SyncChatsTVtoSiteTV();
					}

					try
					{
						UpdateSessionViews(false);
					}
					catch(System.Exception exp)
					{
						Trace.WriteLine(exp.ToString());
					}
				}
			}
			catch(System.Exception exp)
			{
				Trace.WriteLine(exp.ToString());
			}
			finally
			{
				fullLock.Unlock();

				// The marker is cleared after Unlock, and only if it still reads
				// UserSelectedSitesTV, so a different action set meanwhile is kept.
				if(SyncAction.UserSelectedSitesTV == m_SyncViews.SyncAction)
					m_SyncViews.SyncAction = SyncAction.None;
			}
		}

		/// <summary>
		/// Maps the selected chats-tree node to a site ID. Site, ChatQueue and GuiChat tags carry
		/// SiteID directly, while an operator node reads it from its parent's ChatQueue tag, so
		/// operator nodes must sit under queue nodes. The result is -1 when nothing is selected or
		/// the lock is not taken. An unknown tag throws, and finally still unlocks.
		/// </summary>
		private int GetSelectedChatTVSiteIDContext()
		{
			int nSiteID = -1;

			FullLock	fullLock	= new FullLock("frmMain.GetSelectedChatTVSiteIDContext()", true, true, false, LOCK_TIMEOUT, m_tvChats);

			try
			{

			if (fullLock.IsLocked)
			{
				// Determine which was clicked
				if (null != m_tvChats.SelectedNode)
				{
					if(m_tvChats.SelectedNode.Tag is Site)
						nSiteID = ((Site) m_tvChats.SelectedNode.Tag).SiteID;
					else if(m_tvChats.SelectedNode.Tag is GuiOperator)
						nSiteID = ((ChatQueue)(m_tvChats.SelectedNode.Parent.Tag)).SiteID;
					else if (m_tvChats.SelectedNode.Tag is ChatQueue)
						nSiteID = ((ChatQueue) m_tvChats.SelectedNode.Tag).SiteID;
					else if (m_tvChats.SelectedNode.Tag is GuiChat)
						nSiteID = ((GuiChat) m_tvChats.SelectedNode.Tag).SiteID;
					else
						throw new System.Exception("Unknown tag type:"+((null==m_tvChats.SelectedNode.Tag)?"NULL":m_tvChats.SelectedNode.Tag.ToString()));
				}
			}

			}
			finally
			{
				fullLock.Unlock();
			}

			return nSiteID;

		} // end - uint GetSelectedChatTVSiteIDContext()

		/// <summary>
		/// Only traces the clicked operator's login, ID, IM availability and availability; nodes
		/// with other tags are ignored.
		/// </summary>
		private void OnSelectOperatorsTV(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Determine which was clicked
			if (e.Node.Tag is GuiOperator)
			{
				GuiOperator	op = (GuiOperator) e.Node.Tag;

				System.Diagnostics.Trace.WriteLine(string.Format("GuiOperator - {0} ({1}),  IMAvail: {2},  Availability: {3}",
					op.OperatorLogin,
					op.OperatorID.ToString(),
					op.IMAvail.ToString(),
					op.Availability.ToString())
					);
			}
		}
	}
}
