using System;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Net;

namespace FenvaLio.VelroRen.LiveData
{
	/// <summary>
	/// LiveData component.
	/// </summary>
	public sealed class LiveDataMgr
	{
		/// <summary>
		/// Hash table of OperatorMgr objects, indexed by account ID
		/// </summary>
		private Hashtable		_operatorMgrs;

		/// <summary>
		/// Holds the site manager objects (which include sessions)
		/// </summary>
		private Hashtable		_siteMgrs;

		/// <summary>
		/// Handles ClientGui signin/signout
		/// </summary>
		private WinService.ClientGuiMgr _clientGuiMgr;

		/// <summary>
		/// Handles instant messaging
		/// </summary>
		private WinService.IMManager	_IMMgr;

		/// <summary>
		/// The number of session items to return to the web server app
		/// </summary>
		private int _spinCount;
		private WinService.ChatManager _chatMgr;
		private WinService.EmailManager _emailManager;

		/// <summary>
		/// Initializes the object
		/// </summary>
		/// <exception cref="System.Exception">If the LiveDataMgr object could not be initialized</exception>
		public LiveDataMgr()
		{
			try
			{
				_clientGuiMgr	= new WinService.ClientGuiMgr();
				_spinCount		= WinService.Svc.ServerSettings.SpinCount;
				_siteMgrs		= new Hashtable();
				_operatorMgrs	= new Hashtable();
				_chatMgr		= new WinService.ChatManager();
				_emailManager	= new WinService.EmailManager();
				_IMMgr			= new WinService.IMManager();

				// Init must finish before the timer is hooked up, so the timeout sweep never runs
				// over a half-built site table.
				Init();

				// The timer handler runs from the service's timer from now on. Creating a second
				// instance would attach a second handler.
				WinService.Svc.SvcOneSecondTimerEvent += new WinService.Svc.SvcOneSecondTimerEventHandler(OneSecondTimer);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("LiveDataMgr ctor failed: " + ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Verifies a client gui guid.  Removes propogated gui signins.
		/// </summary>
		/// <param name="GuiGuid"></param>
		public void VerifyClientGui(Guid GuiGuid)
		{
			// All access to the GUI manager is serialized on this object. Its own methods are
			// assumed not to lock on their own.
			lock(_clientGuiMgr)
			{
				_clientGuiMgr.VerifyClientGui(GuiGuid);
			}
		}

		/// <summary>
		/// Adds an operator manager to the hash table.
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <param name="sAccountName">account name</param>
		private void AddOperatorMgr(int nAccountID, string sAccountName)
		{
			WinService.OperatorManager opMgr = null;
			lock(_operatorMgrs.SyncRoot)
			{
				// Adding an account that already exists keeps the first manager and its name, so
				// duplicate rows are harmless.
				opMgr = (WinService.OperatorManager) _operatorMgrs[nAccountID];
				if(opMgr == null)
				{
					opMgr = new WinService.OperatorManager(nAccountID, sAccountName);
					_operatorMgrs.Add(nAccountID, opMgr);
				}
			}
		}

		/// <summary>
		/// Gets the SMTP (email) Server associated with the given site ID.
		/// </summary>
		/// <param name="siteID">Site ID</param>
		/// <returns>SMTP Server name</returns>
		public string GetSmtpServerForSite(int siteID)
		{
			// This read takes no lock, unlike the other site lookups.
			WinService.SiteMgr sm = _siteMgrs[siteID] as WinService.SiteMgr;
			if (sm == null) throw new ApplicationException("Invalid site id given");
			return sm.SmtpServer;
		}

		/// <summary>
		/// Notify operators when new segments arrive
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <param name="nQueueID">queue identifier</param>
		/// <param name="arSegs"></param>
		public void NotifyOperatorsAboutNewSegments(int nAccountID, 
													int nQueueID,
													ArrayList arSegs, 
													DataTable dtSurveys)
		{
			lock(_operatorMgrs.SyncRoot)
			{
				WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[nAccountID];
				// An unknown account throws while still inside the operator lock, and the lock is
				// released as the exception leaves it.
				if (om == null) throw new ArgumentException("Invalid account ID", "nAccountID");
				om.NotifyOperatorsAboutNewSegments(nQueueID, arSegs, dtSurveys);
			}
		}

		/// <summary>
		/// Gets THE chat survey from the queue manager. The manager must be able to handle
		/// an empty chat survey.
		/// </summary>
		/// <param name="siteID">Site ID</param>
		/// <param name="queueID">Queue ID</param>
		/// <param name="type">Type of chat (prechat, chat, offline)</param>
		/// <returns>Chat Survey</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">If an invalid site ID was given</exception>
		/// <exception cref="System.NullReferenceException">If a null ChatSurvey is received back from QueueMgr</exception>
		public SurveyForm GetSurveyFromQueue(int siteID, int queueID, ChatSurveyType type)
		{
			SurveyForm survey = null;
			WinService.SiteMgr sm;
			
			lock (_siteMgrs.SyncRoot)
			{
				sm = _siteMgrs[siteID] as WinService.SiteMgr;
				if (sm == null) throw new ArgumentOutOfRangeException("siteID", siteID, "Given an invalid site id.");

				survey = sm.GetQueueForm(queueID, type);
				// An empty survey is expected to come back as a form with no items. A null counts
				// as an error and is reported with a NullReferenceException.
				if (survey == null) throw new NullReferenceException("Received a null SurveyForm back from the ChatQueue");
			}

			return survey;
		}

		/// <summary>
		/// Gets the chat style and survey given a site and queue id.
		/// The queue id may be 0 and the site manager will return the 
		/// default queue.
		/// </summary>
		/// <param name="siteID">Site ID</param>
		/// <param name="queueID">Queue ID</param>
		/// <param name="type">Chat Survey Type</param>
		/// <param name="sChatStyle">Chat style as an out parameter</param>
		/// <param name="form">Survey as an out parameter</param>
		private void GetChatItems(int siteID, int queueID, ChatSurveyType type, out string sChatStyle, out SurveyForm form)
		{
			sChatStyle	= "";
			form		= null;

			lock(_siteMgrs.SyncRoot)
			{
				WinService.SiteMgr sm = _siteMgrs[siteID] as WinService.SiteMgr;
				if (sm == null)
					throw new ArgumentException("Invalid site ID: " + siteID, "siteID");

				// A queue ID of 0 asks the site manager for the site's default queue.
				sChatStyle = sm.GetChatStyle(queueID);
				System.Diagnostics.Trace.WriteLine("LiveDataMgr.GetChatItems() - Sytle:\r\n" + sChatStyle);
				form = sm.GetQueueForm(queueID, type);
			}
		}

		private void OneSecondTimer(object sender, WinService.Svc.SvcOneSecondTimerEventArgs args)
		{
			// The table is walked without the site lock, so a site added at the same moment can
			// make the enumerator throw. Values are never null because only SiteMgr objects are
			// added.
			foreach(DictionaryEntry de in _siteMgrs)
			{
				WinService.SiteMgr sm = de.Value as WinService.SiteMgr;
				sm.CheckForTimedOutSessions(args.CurrentTime);
			}
		}

		/// <summary>
		/// Setucp the managers for the sites
		/// </summary>
		/// <param name="dtSites"></param>
		private void LoadSites(DataTable dtSites)
		{
			bool bLicenseIsUnlimited = WinService.Svc.License.AllowUnlimitedSites;
			int nSiteLimit			= -1;
			if(bLicenseIsUnlimited == false)
				nSiteLimit = WinService.Svc.License.SiteLimit;

			string sMsg;
			int nNumSitesLoaded		= 0;

			// cache the ordinals
			int nSiteIDOrdinal		= dtSites.Columns.IndexOf("SiteID");
			int nSiteNameOrdinal	= dtSites.Columns.IndexOf("SiteName");
			int nAccountIDOrdinal	= dtSites.Columns.IndexOf("AccountID");
			int nAccountNameOrdinal = dtSites.Columns.IndexOf("AccountName");
			int nSMTPServerOrdinal  = dtSites.Columns.IndexOf("SMTPServer");

			string sConfirmation;

			foreach(DataRow dr in dtSites.Rows)
			{
				object oSiteID = dr[nSiteIDOrdinal];
				object oSiteName = dr[nSiteNameOrdinal];
				object oAccountID = dr[nAccountIDOrdinal];
				object oAccountName = dr[nAccountNameOrdinal];
				object oSMTPServer = dr[nSMTPServerOrdinal];

				// check for nulls
				if(System.DBNull.Value == oSiteID)			oSiteID			= -1;
				if(System.DBNull.Value == oSiteName)		oSiteName		= "";
				if(System.DBNull.Value == oAccountID)		oAccountID		= -1;
				if(System.DBNull.Value == oAccountName)		oAccountName	= "";
				if(System.DBNull.Value == oSMTPServer)		oSMTPServer		= "";

				// setup the output messages
				sConfirmation = string.Format("Site: {0} ({1}),  Account: {2} ({3}),  SMTP server: {4}",
					oSiteName,
					oSiteID,
					oAccountName,
					oAccountID,
					oSMTPServer);

				// Nulls were replaced by -1 or "" above, so one check covers both missing and
				// empty values. Every field, including the SMTP server, is required for a site to
				// load.
				if( ((int)oSiteID)			< 0 || 
					((int)oAccountID)		< 0 || 
					((string)oSiteName).Length		== 0 || 
					((string)oAccountName).Length	== 0 || 
					((string)oSMTPServer).Length	== 0)
				{
					// we have a case where a null site or account ID or name 
					// was returned (malformed site), or a null SMTP server
					sMsg = "Failed to load site - " + sConfirmation;
					SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Warning, 3010);
					System.Diagnostics.Trace.WriteLine(sMsg);
					continue;
				}

				try
				{
					// The operator manager is created before the site is added. A duplicate site
					// ID still leaves its account's manager in place, because AddOperatorMgr
					// ignores accounts it already has.
					AddOperatorMgr((int) oAccountID, (string) oAccountName);
					// Sites keep loading after the license limit is reached but are marked not
					// validated. For example, with a limit of 2 the third row that loads gets
					// validated = false. nNumSitesLoaded counts only sites that loaded, so rows
					// that were skipped or rejected do not use up the limit.
					bool bValidated = bLicenseIsUnlimited || nNumSitesLoaded < nSiteLimit;
					
					Site site = new Site((int) oSiteID, (string) oSiteName, (int) oAccountID, (string) oAccountName, bValidated);
					WinService.SiteMgr sm = new WinService.SiteMgr(ref site, (string) oSMTPServer);
					_siteMgrs.Add(site.SiteID, sm);

					nNumSitesLoaded ++;
					sMsg = "   Loaded - " + sConfirmation + " - #Sites loaded: " + nNumSitesLoaded + " - validated = " + bValidated;
				}
				catch(ArgumentException)
				{
					// the site is already loaded
					sMsg = "Site was already loaded - " + sConfirmation;
					SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Warning, 2010);
				}
		
				System.Diagnostics.Trace.WriteLine(sMsg);
			}
		}

		/// <summary>
		/// Loads the queues into the site managers
		/// </summary>
		/// <param name="dtQueues"></param>
		private void LoadQueuesIntoSites(DataTable dtQueues)
		{
			string sMsg;

			// Important: the queues must be loaded after the sites

			//Cache the indexes
			int nSiteIDOrdinal			= dtQueues.Columns.IndexOf("SiteID");
			int nQueueIDOrdinal			= dtQueues.Columns.IndexOf("QueueID");
			int nDescriptionOrdinal		= dtQueues.Columns.IndexOf("Description");
			int nACDTypeOrdinal			= dtQueues.Columns.IndexOf("ACDType");
			int nEmailOrdinal			= dtQueues.Columns.IndexOf("Email");
			int nImageOnlineOrdinal		= dtQueues.Columns.IndexOf("ImageOnline");
			int nImageAwayOrdinal		= dtQueues.Columns.IndexOf("ImageAway");
			int nImageBackIn5Ordinal	= dtQueues.Columns.IndexOf("ImageBackIn5");
			int nImageLunchOrdinal		= dtQueues.Columns.IndexOf("ImageLunch");
			int nChatStyleOrdinal		= dtQueues.Columns.IndexOf("ChatStyle");

			foreach(DataRow dr in dtQueues.Rows)
			{
				// get the values
				object oSiteID			= dr[nSiteIDOrdinal];
				object oQueueID			= dr[nQueueIDOrdinal];
				object oDescription		= dr[nDescriptionOrdinal];
				object oACDType			= dr[nACDTypeOrdinal];
				object oEmail			= dr[nEmailOrdinal];
				object oImageOnline		= dr[nImageOnlineOrdinal];
				object oImageAway		= dr[nImageAwayOrdinal];
				object oImageBackIn5	= dr[nImageBackIn5Ordinal];
				object oImageLunch		= dr[nImageLunchOrdinal];
				object oChatStyle		= dr[nChatStyleOrdinal];

				// check for nulls
				if(System.DBNull.Value == oEmail)		oEmail		= "";
				if(System.DBNull.Value == oDescription)	oDescription= "";
				if(System.DBNull.Value == oChatStyle)	oChatStyle	= "";

				// These casts below assume the column types that Init checked. Site, queue, ACD
				// type and image columns are not null-replaced, so the message passes them uncast
				// when null and the null check further down rejects the row.
				System.Diagnostics.Trace.WriteLine(
					   "oSiteID is " + oSiteID.GetType() + "\n" +
					   "oQueueID is " + oQueueID.GetType() + "\n" +
					   "oDescription is " + oDescription.GetType() + "\n" +
					   "oACDType is " + oACDType.GetType() + "\n" +
					   "oEmail is " + oEmail.GetType() + "\n" +
					   "oImageOnline is " + oImageOnline.GetType() + "\n" +
					   "oImageAway is " + oImageAway.GetType() + "\n" +
					   "oImageBackIn5 is " + oImageBackIn5.GetType() + "\n" +
					   "oImageLunch is " + oImageLunch.GetType() + "\n" +
					   "oChatStyle is " + oChatStyle.GetType() + "\n"
					);

				// setup the display message
				string sConfirmation = string.Format("Site ID: {0},  Queue ID: {1},  Description: {2},  ACD Group: {3},  Email: {4}",
					oSiteID,
					oQueueID,
					((string)	(oDescription)).Length == 0 ?  "<GENERIC>" :  (string) oDescription,
					System.DBNull.Value == oACDType ? oACDType : (object) (ACDType) oACDType,
					(string)		oEmail);

				// A queue needs an email, a chat style and all four status images. Rows missing
				// any of them are logged and skipped, not loaded.
				if(System.DBNull.Value == oSiteID || 
					System.DBNull.Value == oQueueID ||
					System.DBNull.Value == oACDType ||
					((string)		oEmail).Length		== 0 ||
					System.DBNull.Value == oImageOnline ||
					System.DBNull.Value == oImageAway ||
					System.DBNull.Value == oImageBackIn5 || 
					System.DBNull.Value == oImageLunch ||
					((string)		oChatStyle).Length == 0)
				{
					sMsg = "Failed to load site - " + sConfirmation;
					SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Warning, 2010);
					continue;
				}

				try
				{
					// Queues must come after sites because each queue is attached to the site
					// manager that LoadSites created for its SiteID.
					WinService.SiteMgr sm = (WinService.SiteMgr) _siteMgrs[(int) oSiteID];
					if (sm == null)
					{
						sMsg = string.Format("Unable to add queue {0}: Did not find site {1}", (int) oQueueID, (int) oSiteID);
						System.Diagnostics.Trace.WriteLine(sMsg);
						SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Warning, 2010);
						continue;
					}

					System.Diagnostics.Trace.WriteLine(sConfirmation);
					ChatQueue q = new ChatQueue(sm.GetSite(), (int) oQueueID, (string) oDescription,
						(string) oEmail, (ACDType) oACDType,
						(byte[]) oImageOnline, (byte[]) oImageAway,
						(byte[]) oImageBackIn5, (byte[]) oImageLunch,
						(string) oChatStyle);

					// Each queue loads three surveys (prechat, chat, offline), and each costs its
					// own database round trip. A failure in any of them skips the whole queue
					// through the catch below.
					DataSet ds;
					ds = GetQueueSurveyFromDB((int) oQueueID, ChatSurveyType.PreChat, true);
					q.LoadSurveyForm(ChatSurveyType.PreChat, ds, (string) oEmail);
					ds = GetQueueSurveyFromDB((int) oQueueID, ChatSurveyType.Chat, true);
					q.LoadSurveyForm(ChatSurveyType.Chat, ds, (string) oEmail);
					ds = GetQueueSurveyFromDB((int) oQueueID, ChatSurveyType.Offline, true);
					q.LoadSurveyForm(ChatSurveyType.Offline, ds, (string) oEmail);
					sm.AddQueue(q);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(
						string.Format(
						"LiveDataManager.LoadQueuesIntoSites() - Error loading queue into site ID {0}\r\n{1}\r\n\r\n{2}",
						(int) oSiteID,
						sConfirmation,
						ex.ToString() ) );

					// back into the loop
				}
			}
		}

		/// <summary>
		/// Gets one queue survey item from the database.
		/// </summary>
		/// <param name="queueID">Queue ID</param>
		/// <param name="surveyType">Chat Survey Type</param>
		/// <returns>DataSet containing the preform items that define the survey.</returns>
		private DataSet GetQueueSurveyFromDB(int queueID, ChatSurveyType surveyType, bool bEnabled)
		{
			DataSet ds = new DataSet();
			SqlCommand cmd = new SqlCommand("sp_get_queue_survey");

			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@QueueID", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@SurveyType", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@Enabled", System.Data.SqlDbType.Bit);
			cmd.Parameters["@QueueID"].Value = queueID;
			cmd.Parameters["@SurveyType"].Value = (int) surveyType;
			cmd.Parameters["@Enabled"].Value = bEnabled;

			SqlDataAdapter da = new SqlDataAdapter(cmd);
			WinService.Svc.DataBaseAccessor.DataAdapterFill(da, ds, false, IsolationLevel.Unspecified);

			// The survey procedure must return exactly four result sets, which LoadSurveyForm
			// reads. Any other count is treated as a schema mismatch.
			int cmdTableCount = 4;
			if (ds.Tables.Count != cmdTableCount)
				throw new System.Exception(string.Format("{0} returned from database with {1} tables but should have {2}",
					cmd.CommandText, ds.Tables.Count, cmdTableCount));

			return ds;
		}

		/// <summary>
		/// Initializes the LiveData Object based on database information.
		/// </summary>
		private void Init()
		{
			// note that this method, if fails to load, will still work for this instance
			// but does log the failure
			string sMsg;

			try
			{
				SqlCommand sqlCmd = new SqlCommand("sp_init_velroren");
				sqlCmd.CommandType = CommandType.StoredProcedure;

				DataSet ds =  new DataSet();
				SqlDataAdapter da = new SqlDataAdapter(sqlCmd);
				WinService.Svc.DataBaseAccessor.DataAdapterFill(da, ds, false, IsolationLevel.Unspecified);

				// The procedure must return sites, queues and a third table, in that order. The
				// tables are used by position, so adding a result set breaks loading.
				int cmdTableCount = 3;
				if (ds.Tables.Count != cmdTableCount) 
					throw new Exception(string.Format("Recordset returned from database contains {0} tables but should have {1}",
						ds.Tables.Count, cmdTableCount));

				// rename tables for clarity
				ds.Tables[0].TableName = "sites";
				ds.Tables[1].TableName = "queues";
				ds.Tables[2].TableName = "dbVersion"; // we don't need it

				DataTable dtSites		= ds.Tables[0];
				DataTable dtQueues		= ds.Tables[1];

				// cache the column ordinals
				int nSiteIDOrdinal		= dtSites.Columns.IndexOf("SiteID");
				int nSiteNameOrdinal	= dtSites.Columns.IndexOf("SiteName");
				int nAccountIDOrdinal	= dtSites.Columns.IndexOf("AccountID");
				int nAccountNameOrdinal	= dtSites.Columns.IndexOf("AccountName");
				int nSMTPServerOrdinal  = dtSites.Columns.IndexOf("SMTPServer");

				int nSiteID_QueOrdinal			= dtQueues.Columns.IndexOf("SiteID");
				int nQueueIDOrdinal				= dtQueues.Columns.IndexOf("QueueID");
				int nDescriptionQueOrdinal		= dtQueues.Columns.IndexOf("Description");
				int nACD_QueOrdinal				= dtQueues.Columns.IndexOf("ACDType");
				int nEmailOrdinal				= dtQueues.Columns.IndexOf("Email");
				int nImageOnlineOrdinal			= dtQueues.Columns.IndexOf("ImageOnline");
				int nImageAwayOrdinal			= dtQueues.Columns.IndexOf("ImageAway");
				int nImageBackIn5Ordinal		= dtQueues.Columns.IndexOf("ImageBackIn5");
				int nImageLunchOrdinal			= dtQueues.Columns.IndexOf("ImageLunch");
				int nChatStyleOrdinal			= dtQueues.Columns.IndexOf("ChatStyle");

				// IndexOf returns -1 for a missing column, so a renamed column fails here with one
				// clear error instead of an index error per row.
				if( -1 == nSiteIDOrdinal || 
					-1 == nSiteNameOrdinal ||
					-1 == nAccountIDOrdinal ||
					-1 == nAccountNameOrdinal ||
					-1 == nSMTPServerOrdinal ||
					-1 == nSiteID_QueOrdinal ||
					-1 == nQueueIDOrdinal ||
					-1 == nDescriptionQueOrdinal ||
					-1 == nACD_QueOrdinal ||
					-1 == nEmailOrdinal ||
					-1 == nImageOnlineOrdinal ||
					-1 == nImageAwayOrdinal ||
					-1 == nImageBackIn5Ordinal ||
					-1 == nImageLunchOrdinal ||
					-1 == nChatStyleOrdinal)
				{
					sMsg = "Recordset returned from database is missing one or more columns";
					throw new Exception(sMsg);
				}

				// Checking types up front lets LoadSites and LoadQueuesIntoSites cast column
				// values directly. A mismatch fails the whole load.
				if(typeof(int)		!= dtSites.Columns[nSiteIDOrdinal].DataType		||
					typeof(string)	!= dtSites.Columns[nSiteNameOrdinal].DataType	||
					typeof(int)		!= dtSites.Columns[nAccountIDOrdinal].DataType	||
					typeof(string)	!= dtSites.Columns[nAccountNameOrdinal].DataType	||
					typeof(string)	!= dtSites.Columns[nSMTPServerOrdinal].DataType	||
					typeof(int)		!= dtQueues.Columns[nSiteID_QueOrdinal].DataType	||
					typeof(int)		!= dtQueues.Columns[nQueueIDOrdinal].DataType		||
					typeof(string)	!= dtQueues.Columns[nDescriptionQueOrdinal].DataType	||
					typeof(int)		!= dtQueues.Columns[nACD_QueOrdinal].DataType		||
					typeof(string)	!= dtQueues.Columns[nEmailOrdinal].DataType			||
					typeof(byte[])	!= dtQueues.Columns[nImageOnlineOrdinal].DataType	||
					typeof(byte[])	!= dtQueues.Columns[nImageAwayOrdinal].DataType		||
					typeof(byte[])	!= dtQueues.Columns[nImageBackIn5Ordinal].DataType	||
					typeof(byte[])	!= dtQueues.Columns[nImageLunchOrdinal].DataType	||
					typeof(string)	!= dtQueues.Columns[nChatStyleOrdinal].DataType)
				{
					sMsg = "Recordset returned from database has one or more columns of an incorrect data type";
					throw new Exception(sMsg);
				}

				// Sites and queues load under one site lock so that no caller can see a site whose
				// queues are still missing.
				lock(_siteMgrs.SyncRoot)
				{
					LoadSites(dtSites);
					LoadQueuesIntoSites(dtQueues);
				}	
			}
			catch(Exception ex)
			{
				sMsg = string.Format("Failed to load sites - {0}\r\n\r\n{1}", ex.ToString(), ex.StackTrace);
				SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Error, 3010);				
				System.Diagnostics.Trace.WriteLine(sMsg);
				// The error is logged and rethrown, and the constructor rethrows it too, so a
				// failed load means no LiveDataMgr is built. This goes against the comment at the
				// top of the method.
				throw;
			}
		}

		/// <summary>
		/// Gets an operator manager.
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <returns></returns>
		public WinService.OperatorManager GetOperatorMgr(int nAccountID)
		{
			WinService.OperatorManager op = null;
			lock(_operatorMgrs.SyncRoot)
			{
				op = _operatorMgrs[nAccountID] as WinService.OperatorManager;
			}
			return op;
		}

		/// <summary>
		/// Gets the sites that given account owns.
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <returns>collection of sites</returns>
		public ArrayList GetSites(int nAccountID)
		{
			ArrayList arSites = new ArrayList();
			Site site;

			lock(_siteMgrs.SyncRoot)
			{
				foreach(WinService.SiteMgr sm in _siteMgrs.Values)
				{
					site = sm.GetSite();
					if(site.AccountID == nAccountID)
						arSites.Add(site);
				}
			}

			return arSites;
		}

		/// <summary>
		/// Sets an operators typing status for the given chat ID
		/// </summary>
		/// <param name="nOperatorID"></param>
		/// <param name="nChatID"></param>
		/// <param name="bTyping"></param>
		public void SetOperatorTypingStatus(int nOperatorID, int nChatID, bool bTyping)
		{
			lock (_chatMgr)
			{
				_chatMgr.SetOperatorTypingStatus(nOperatorID, nChatID, bTyping);
			}
		}

		/// <summary>
		/// Gets the chat survey items for a given queue.
		/// </summary>
		/// <param name="nQueueID">Queue ID</param>
		/// <returns>Data Table containging ChatQueueItems</returns>
		public DataTable GetChatSurveyItems(int nQueueID)
		{
			DataTable dt = null;
			lock (_chatMgr)
			{
				dt = _chatMgr.GetChatSurveyItems(nQueueID);
			}
			return dt;
		}

		/// <summary>
		/// Gets all chat segments for a given queue.
		/// </summary>
		/// <param name="nQueueID"></param>
		/// <returns>Array of Chat Segments</returns>
		public ArrayList GetChatSegments(int nQueueID)
		{
			ArrayList segments = new ArrayList();
			lock (_chatMgr)
			{
				segments = _chatMgr.GetChatSegmentsByQueue(nQueueID);
			}
			return segments;
		}

		/// <summary>
		/// Updates the status of an operator to its own manager
		/// and all other managers, 
		/// </summary>
		/// <param name="op"></param>
		public void UpdateOperators(Operator op)
		{			
			// lock the operators 
			lock(_operatorMgrs.SyncRoot)
			{
				// also lock on all chats
				// because Possible deadlock could happen otherwise if these locks weren't at the higher level of precidence
				lock(_chatMgr)
				{	
					// creates an update table and updates its operator and supporting
					// operator managers. Required since operator gui's require the 
					// update even when they have no site permissions.
				
					try
					{
						System.Diagnostics.Trace.WriteLine("LDM - UpdateOperators");
						// create a copy of our data table that we want to update the operators to
						DataTable dtCopy = new DataTable("OperatorStatusUpdate");
						dtCopy.Columns.Add("OperatorID",		typeof(int));
						dtCopy.Columns.Add("OperatorLogin",		typeof(string));
						dtCopy.Columns.Add("SiteID",			typeof(int));
						dtCopy.Columns.Add("QueueID",			typeof(int));
						dtCopy.Columns.Add("Active",			typeof(bool));
						dtCopy.Columns.Add("Availability",		typeof(int));
						dtCopy.Columns.Add("PrevAvailability",	typeof(int));
						dtCopy.Columns.Add("IsAccountAdmin",	typeof(bool));
						dtCopy.Columns.Add("IMAvail",			typeof(bool));
						dtCopy.Columns.Add("IsSiteAdmin",		typeof(bool));

						// update all supporting site managers
						if(false == op.Online)
						{
							// the operator has already been pulled from _operatorMgrs
							_chatMgr.RemoveOperatorIfInChats(op);

							// send an offline update
							dtCopy.Rows.Add( new object[]{
															 op.OperatorID,
															 op.OperatorLogin,
															 -1,
															 -1,
															 false,
															 op.Availability,
															 op.PrevAvailability,
															 op.IsAccountAdmin,
															 op.IMAvail,
															 false});

							System.Diagnostics.Trace.WriteLine(
								String.Format("   {0} ({1}) -  AcctAdmin: {2} - Avail/Prev: {3}/{4} - IMAvail: {5} - SiteID: {6} - SiteAdmin: {7} - QueueID: {8} ({9})",
								op.OperatorLogin,
								op.OperatorID,
								op.IsAccountAdmin,
								op.Availability,
								op.PrevAvailability,
								op.IMAvail,
								"N/A",
								"N/A",
								"N/A",
								"N/A"));
						}
						else
						{
							// holds the processed site IDs
							ArrayList arProcessedSites = new ArrayList();
							foreach(OperatorQueueInfo oqi in op.AuthorizedQueuesInfo)
							{
								if(false == arProcessedSites.Contains(oqi.SiteID))
									arProcessedSites.Add(oqi.SiteID);

								dtCopy.Rows.Add( new object[]{
																 op.OperatorID,
																 op.OperatorLogin,
																 oqi.SiteID,
																 oqi.QueueID,
																 oqi.ActiveInQueue,
																 op.Availability,
																 op.PrevAvailability,
																 op.IsAccountAdmin,
																 op.IMAvail,
																 op.IsSiteAdmin(oqi.SiteID)});

								System.Diagnostics.Trace.WriteLine(
									String.Format("   {0} ({1}) -  AcctAdmin: {2} - Avail/Prev: {3}/{4} - IMAvail: {5} - SiteID: {6} - SiteAdmin: {7} - QueueID: {8} ({9})",
									op.OperatorLogin,
									op.OperatorID,
									op.IsAccountAdmin,
									op.Availability,
									op.PrevAvailability,
									op.IMAvail,
									oqi.SiteID,
									op.IsSiteAdmin(oqi.SiteID),
									oqi.QueueID,
									oqi.ActiveInQueue));
							}

							foreach(int siteID in op.AuthorizedSiteIDs)
							{
								if(false == arProcessedSites.Contains(siteID))
								{
									// when the operator does not have queue permissions
									// search the managers for the given sitemanager to update to
									WinService.SiteMgr sm = this[siteID];

									// the operator should not be logged into queues for this site
									// there's no site manager to get it from
									// but we'll check anyway
									Site site = sm.GetSite();

									dtCopy.Rows.Add( new object[]{
																	 op.OperatorID,
																	 op.OperatorLogin,
																	 siteID,
																	 -1,
																	 -1,
																	 op.Availability,
																	 op.PrevAvailability,
																	 op.IsAccountAdmin,
																	 op.IMAvail,
																	 op.IsSiteAdmin(siteID)});

									System.Diagnostics.Trace.WriteLine(
										String.Format("   {0} ({1}) -  AcctAdmin: {2} - Avail/Prev: {3}/{4} - IMAvail: {5} - SiteID: {6} - SiteAdmin: {7} - QueueID: {8} ({9})",
										op.OperatorLogin,
										op.OperatorID,
										op.IsAccountAdmin,
										op.Availability,
										op.PrevAvailability,
										op.IMAvail,
										siteID,
										op.IsSiteAdmin(siteID),
										"N/A",
										"N/A"));
								}
							}
						}

						// An online operator with no site or queue rows would tell other GUIs
						// nothing, so that case is logged as an error. Only an Offline
						// availability gets a bare row with no site attached.
						if(dtCopy.Rows.Count == 0)
						{
							if(op.Availability == OperatorAvailability.Offline)
							{
								dtCopy.Rows.Add( new object[]{
																 op.OperatorID,
																 op.OperatorLogin,
																 -1,
																 -1,
																 -1,
																 op.Availability,
																 op.PrevAvailability,
																 op.IsAccountAdmin,
																 op.IMAvail,
																 false});
							}
							else
							{
								throw new Exception("Failed to update GUIs for operator " + op.OperatorLogin + ". Operator may not have any site permissions");
							}
						}

						// now pass this information to the specific operator manager
						WinService.OperatorManager om = _operatorMgrs[op.AccountID] as WinService.OperatorManager;
						if(om == null)
							throw new ArgumentException("Operator had an invalid account ID: " + op.AccountID);

						// go notify all operators
						foreach(Operator opNotify in om.OnlineOperatorsForAccount(op.AccountID))
						{
							// don't notify yourself
							// only notify operators if the below conditions are met
							if(opNotify.OperatorID != op.OperatorID &&
								(
								op.Availability == OperatorAvailability.Offline ||
								OperatorAvailability.SelectQueue == op.Availability ||
								opNotify.HasSitePermissions(op.AuthorizedSiteIDs)))
							{
								// make a copy because we do not want threading to change this table
								DataTable dtUpdate = dtCopy.Copy();
								opNotify.NotifyOperatorStatusChange(dtUpdate);
								System.Diagnostics.Trace.WriteLine("   Notifying operator: " + opNotify.OperatorLogin + " of operator status change for operator " + op.OperatorLogin);
							}
						}
					}
					catch(Exception ex)
					{
						// Failures are logged and swallowed, so a status update that fails to
						// reach the GUIs never reaches the caller.
						System.Diagnostics.Trace.WriteLine(ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Registers callbacks on the arrived instance ids
		/// so GUIs can remain in sync with events
		/// </summary>
		/// <param name="instanceIDs"></param>
		/// <param name="callback"></param>
		public void RegisterClientGui(ArrayList instanceIDs, WinService.SiteMgr.SyncClientGui callback)
		{
			lock(_siteMgrs.SyncRoot)
			{
				WinService.SiteMgr sm;
				foreach(int siteID in instanceIDs)
				{
					sm = _siteMgrs[siteID] as WinService.SiteMgr;
					if (sm != null) sm.SyncWithClientGui(callback);
					else
						System.Diagnostics.Trace.WriteLine("RegisterClientGui was handed a bogus instance id: " + siteID);
				}
			}
		}

		
		/// <summary>
		/// Logs out an operator via a gui guid.
		/// </summary>
		/// <param name="guiGuid"></param>
		/// <exception cref="System.ArgumentException">If the guid is invalid</exception>
		public void OperatorLogout(Guid guiGuid)
		{
			WinService.ClientGui clientGui;
			lock(_clientGuiMgr)
			{
				clientGui = _clientGuiMgr[guiGuid];
				if(clientGui == null)
					throw new ArgumentException("Invalid guiGuid: " + guiGuid.ToString(), "guiGuid");

				// The logout runs inside the GUI lock, so it must not take the operator or site
				// locks, which come earlier in the lock order.
				clientGui.Logout(true);
			}
		}

		/// <summary>
		/// Operator has authenticated with the database and is logging in.
		/// </summary>
		/// <param name="nAccountID">account number</param>
		/// <param name="nOperatorID">operator number</param>
		/// <param name="sOperatorName">operator name</param>
		/// <param name="sAccountName">account name</param>
		/// <param name="bIsAccountAdmin"></param>
		/// <param name="bIMAvail"></param>
		/// <param name="epGui">Client Gui endpoint</param>
		/// <param name="GuiGuid">The guid of the gui</param>
		/// <param name="tsInitTimeout">The timeout value passed in on the initial client gui signin request</param>
		/// <param name="tsServerTimeout">The inactive client gui timeout</param>
		/// <param name="tsHeartbeatInterval"></param>
		/// <param name="dtMySitesAndQueues"></param>
		/// <param name="gui"></param>
		/// <returns>Operator object</returns>
		/// <exception cref="System.Exception"/>
		public Operator OperatorLogin(int nAccountID, 
			int nOperatorID, 
			string sOperatorName, 
			string sAccountName,
			bool bIsAccountAdmin,
			bool bIMAvail,
			IPEndPoint epGui,
			Guid GuiGuid,
			TimeSpan tsInitTimeout,
			TimeSpan tsServerTimeout,
			TimeSpan tsHeartbeatInterval,
			DataTable dtMySitesAndQueues,
			out WinService.ClientGui gui)
		{
			WinService.OperatorManager opMgr = null;
			Operator op = null;
			gui = null;

			// WORNING: the lock order is important to prevent deadlocks!
			// These locks need to be acquired in this order (highest to lowest)
			lock(_operatorMgrs.SyncRoot)
			{
				lock(_siteMgrs.SyncRoot)
				{
					lock(_clientGuiMgr)
					{
						try
						{
							// get the operator manager for the account that this person is trying to log into
							opMgr = (WinService.OperatorManager) _operatorMgrs[nAccountID];
							if(opMgr == null)
								throw new ArgumentException("Invalid account ID: " + nAccountID, "nAccountID");
						
							// add a new operator to the operator manager
							op = opMgr.AddOperator(nOperatorID, bIMAvail, nAccountID, sAccountName, bIsAccountAdmin, sOperatorName);
							// A null operator from AddOperator is passed back unchanged, without a
							// GUI, and gui stays null.
							if(op != null)
							{
								System.Diagnostics.Trace.WriteLine(
									String.Format("LDM - Added operator: {0} ({1}) - Acct: {2} ({3})) - AcctAdmin: {4}, IMAvail: {5}",
									sOperatorName,
									nOperatorID,
									sAccountName,
									nAccountID,
									bIsAccountAdmin,
									bIMAvail));

								// there some operator-specific information that needs to be setup
								// SiteMgrs, SiteSecurityContexts, QueueMgrs, QueueSecurityContexts
								Hashtable htSiteIDsActiveQueue = new Hashtable();
								// Ordinals are looked up by column name on each login. A missing
								// column makes Columns[...] return null, and the
								// NullReferenceException that follows rolls back the login in the
								// catch below.
								int nOperatorIDOrdinal = dtMySitesAndQueues.Columns["OperatorID"].Ordinal;
								int nIMAvailOrdinal = dtMySitesAndQueues.Columns["IMAvail"].Ordinal;
								int nAvailabilityOrdinal = dtMySitesAndQueues.Columns["Availability"].Ordinal;
								int nSiteIDOrdinal = dtMySitesAndQueues.Columns["SiteID"].Ordinal;
								int nIsSiteAdminOrdinal = dtMySitesAndQueues.Columns["IsSiteAdmin"].Ordinal;

								int nQueueIDOrdinal	= dtMySitesAndQueues.Columns["QueueID"].Ordinal;
								int nActiveQueueOrdinal	= dtMySitesAndQueues.Columns["ActiveQueue"].Ordinal;
								int nValidatedOrdinal = dtMySitesAndQueues.Columns["Validated"].Ordinal;

								ArrayList arProcessedQueues = new ArrayList();
								foreach(DataRow dr in dtMySitesAndQueues.Rows)
								{
									int nSiteID = (int) dr[nSiteIDOrdinal];
									bool bIsSiteAdmin = (bool) dr[nIsSiteAdminOrdinal];

									WinService.SiteMgr sm = _siteMgrs[nSiteID] as WinService.SiteMgr;
									if(sm == null)
										throw new Exception("Tried to add invalid site (" + nSiteID + ") to operator");

									// The site's license validation is written back into the
									// caller's table, so the caller sees which sites are usable
									// under the license.
									dr[nValidatedOrdinal] = sm.GetSite().Validated;

									// the Site Security Context has automatically been added to the new operator
									SiteSecurityContext ssc = op.AddSiteSC(nSiteID, bIsSiteAdmin);

									object oQueueID = dr[nQueueIDOrdinal];
									object oActiveQueueID = dr[nActiveQueueOrdinal];

									// Each queue is added to the operator only once, even if
									// several rows list it. A row with a null QueueID grants the
									// site but no queue.
									if(System.DBNull.Value != oQueueID && false == arProcessedQueues.Contains((int) oQueueID))
									{
										// A non-null ActiveQueue value means the operator was
										// already signed into this queue, so the queue context
										// starts out active.
										ssc.AddQueueSC(op.OperatorID, (int) oQueueID, System.DBNull.Value != oActiveQueueID);
										sm.AddOperatorToQueue((int) oQueueID, op);
											
										arProcessedQueues.Add((int) oQueueID);

										// keep track of the sites that the operator was signed into queues
										if(System.DBNull.Value != oActiveQueueID)
											htSiteIDsActiveQueue.Add( (int) oQueueID, nSiteID);
									}

									System.Diagnostics.Trace.WriteLine(String.Format("   SiteID: {0} ({1},  QueueID: {2} ({3})", 
											nSiteID,
											bIsSiteAdmin,
											System.DBNull.Value == oQueueID ? "-" : ((int) oQueueID).ToString(),
											System.DBNull.Value == oActiveQueueID ? "-" : "Signed in"));
								}

								// the operator may be sgined into queues
								op.OriginalActiveQueueSiteIDs = htSiteIDsActiveQueue;

								WinService.ClientGui guiLocal = new WinService.ClientGui(ref op, epGui, GuiGuid, tsInitTimeout, tsServerTimeout, tsHeartbeatInterval);
								_clientGuiMgr.AddClientGui(guiLocal);

								op.ClientGuiGuid = GuiGuid;
								gui = guiLocal;
							}
						}
						catch(Exception)
						{
							// if this failed, remove the operator
							if(opMgr != null && op != null)
								opMgr.RemoveOperator(op.OperatorID);

							throw;
						}
					}
				}
			}

			return op;
		}

		/// <summary>
		/// Determines if an operator has account admin permissions
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <param name="nOperatorID">operator identifier</param>
		/// <returns>true if the operator has account admin permissions</returns>
		public bool IsOperatorAccountAdmin(int nAccountID, int nOperatorID)
		{
			bool bIsAccountAdmin = false;

			lock(_operatorMgrs.SyncRoot)
			{
				WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[nAccountID];
				if(om != null)
					bIsAccountAdmin = om.IsOperatorAccountAdmin(nOperatorID);
			}

			return bIsAccountAdmin;
		}

		/// <summary>
		/// Determines if an operator has site admin permissions
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <param name="nSiteID">site identifier</param>
		/// <param name="nOperatorID">operator identifier</param>
		/// <returns></returns>
		public bool IsOperatorSiteAdmin(int nAccountID, int nSiteID, int nOperatorID)
		{
			bool bIsSiteAdmin = false;

			lock(_operatorMgrs.SyncRoot)
			{
				WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[nAccountID];
				if(om != null)
					bIsSiteAdmin = om.IsOperatorSiteAdmin(nSiteID, nOperatorID);
			}

			return bIsSiteAdmin;
		}

		/// <summary>
		/// Determines if an operator has IM Available permissions
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <param name="nOperatorID">operator identifier</param>
		/// <returns></returns>
		public bool IsOperatorIMAvail(int nAccountID, int nOperatorID)
		{
			bool bIsIMAvail = false;

			lock(_operatorMgrs.SyncRoot)
			{
				WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[nAccountID];
				if(om != null)
					bIsIMAvail = om.IsOperatorIMAvail(nOperatorID);
			}

			return bIsIMAvail;
		}

		/// <summary>
		/// Checks the operator's permissions on a queue
		/// </summary>
		/// <param name="nAccountID"></param>
		/// <param name="nOperatorID"></param>
		/// <param name="nQueueID"></param>
		/// <returns></returns>
		public bool OperatorHasQueuePermissions(int nAccountID, int nOperatorID, int nQueueID)
		{
			bool bHasPerms = false;

			lock(_operatorMgrs.SyncRoot)
			{
				WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[nAccountID];
				if(om != null)
					bHasPerms = om.HasQueuePermissions(nOperatorID, nQueueID);
			}

			return bHasPerms;
		}

		/// <summary>
		/// Gets an array list of authorized site IDs.
		/// Used by LogoutInactiveOperators
		/// </summary>
		/// <param name="nAccountID">account identifier</param>
		/// <param name="nOperatorID">operator identifier</param>
		/// <returns></returns>
		public ArrayList GetAuthorizedSiteIDs(int nAccountID, int nOperatorID)
		{
			ArrayList arAuthorizedSiteIDs = new ArrayList();
			lock(_operatorMgrs.SyncRoot)
			{
				WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[nAccountID];
				if(om != null)
					arAuthorizedSiteIDs = om.GetAuthorizedSiteIDs(nOperatorID);
			}

			return arAuthorizedSiteIDs;
		}

		/// <summary>
		/// Gets the operator's login.
		/// Used by LogoutInactiveOperators
		/// </summary>
		/// <param name="nAccountID"></param>
		/// <param name="nOperatorID"></param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">If an invalid account ID is handed in</exception>
		public string GetOperatorLogin(int nAccountID, int nOperatorID)
		{
			string sOperatorLogin;
			lock(_operatorMgrs.SyncRoot)
			{
				WinService.OperatorManager om = _operatorMgrs[nAccountID] as WinService.OperatorManager;
				if(om == null)
					throw new ArgumentException("Invalid account ID: " + nAccountID, "nAccountID");

				sOperatorLogin = om.GetOperatorName(nOperatorID);
			}

			return sOperatorLogin;
		}

		/// <summary>
		/// Returns the ACD type of a queue.
		/// </summary>
		/// <param name="nAccountID">Account ID</param>
		/// <param name="nQueueID">Queue ID</param>
		/// <returns></returns>
		public ACDType GetQueueACDStatus(int nAccountID, int nQueueID)
		{
			// The same default ACD type is returned for every account and queue, whatever is
			// passed in.
			return ACDType.NoACD;
		}

		/// <summary>
		/// Visitor heartbeat.
		/// </summary>
		/// <param name="nSiteID"></param>
		/// <param name="guidSession"></param>
		/// <returns>True if the heartbeat was successfully received.</returns>
		public bool ReportSessionHeartBeat(int nSiteID, Guid guidSession)
		{
			bool bSuccessful;

			lock(_siteMgrs.SyncRoot)
			{
				bSuccessful = false;

				try
				{
					WinService.SiteMgr sm = (WinService.SiteMgr) _siteMgrs[nSiteID];

					if(sm == null)
						throw new ArgumentException("Invalid site ID: " + nSiteID, "nSiteID");

					bSuccessful = sm.ReportSessionHeartBeat(guidSession);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("LiveDataManager.ReportSessionHeartBeat() - Exception:\r\n" + ex.ToString());
				}

				// Any failure, including an unknown site, shows up only as false.
				return bSuccessful;
			}
		}

		/// <summary>
		/// Creates a new session.
		/// The only reason a session isn't created is if the site ID was bogus.
		/// This function will pass back the browser and session guids back by reference
		/// </summary>
		/// <param name="siteID"></param>
		/// <param name="hasDefaultQueue">whether the site has a default queue</param>
		/// <param name="browserGuid"></param>
		/// <param name="sessionGuid"></param>
		/// <param name="clientIP"></param>
		/// <param name="browser"></param>
		/// <param name="startTime"></param>
		/// <returns></returns>
		public WinService.SiteSession CreateNewSession(int siteID, 
													   bool hasDefaultQueue,
													   ref Guid browserGuid,
													   ref Guid sessionGuid,
													   string clientIP,
													   ref WinService.BrowserCapabilities browser,
													   ref DateTime startTime)
		{
			WinService.SiteSession ss = null;

			// we don't need a queue manager because this function has nothing to do with queues
			lock (_siteMgrs.SyncRoot)
			{
				try
				{
					WinService.SiteMgr siteMgr = _siteMgrs[siteID] as WinService.SiteMgr;
					// An unknown site is logged and returns null instead of throwing. This is the
					// only failure the summary mentions, but any exception in SiteSession creation
					// also gives null.
					if (siteMgr == null)
						throw new ArgumentOutOfRangeException("siteID", siteID, " () - handed an invalid site id");

					ss = new WinService.SiteSession(siteID, hasDefaultQueue, clientIP, 
						browser.UserAgent,
						ref startTime,
						ref browserGuid, ref sessionGuid);

					// add the session to the SiteMgr for the site
					siteMgr.Add(ss);

				}
				catch(Exception ex)
				{
					ss = null;
					System.Diagnostics.Trace.WriteLine(ex.ToString());
				}
			}

			return ss;
		}
		
		/// <summary>
		/// Updates the details of a session
		/// </summary>
		/// <param name="siteID">site that the guid belongs to</param>
		/// <param name="sessionGuid"></param>
		/// <param name="screenRes"></param>
		/// <param name="target"></param>
		/// <param name="queryString"></param>
		/// <param name="referrer"></param>
		/// <param name="pageTitle"></param>
		/// <param name="cookies"></param>
		/// <returns></returns>
		public bool UpdateSessionDetails(int siteID,
										 ref Guid sessionGuid,
										 string screenRes,
										 string target,
										 string queryString,
										 string referrer,
										 string pageTitle,
										 string cookies)
		{
			bool success = false;
			try
			{	// we don't need a queue manager
				lock (_siteMgrs.SyncRoot) 
				{
					WinService.SiteMgr siteMgr = _siteMgrs[siteID] as WinService.SiteMgr;			
					if (siteMgr == null)
						throw new ArgumentOutOfRangeException("siteID", siteID, "UpdateSessionDetails() - handed an invalid site id");
					
					success = siteMgr.UpdateSessionDetails(siteID, ref sessionGuid, screenRes, target, queryString, referrer, pageTitle, cookies);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
			}
			return success;
		}

		/// <summary>
		/// Gets the current status image of the first operator online for the given queue.
		/// </summary>
		/// <param name="siteID"></param>
		/// <param name="queueID"></param>
		/// <returns></returns>
		public byte[] GetQueueStatusImage(int siteID, int queueID)
		{
			byte[] imageBytes = null;
			try
			{
				// we don't need operator managers
				lock(_siteMgrs.SyncRoot)
				{
					WinService.SiteMgr sm = _siteMgrs[siteID] as WinService.SiteMgr;			
					if (sm == null)
						throw new ArgumentException("Invalid site ID: " + siteID, "siteID");

					imageBytes = sm.GetQueueStatusImage(queueID);
				}
			}
			catch(Exception ex)
			{
				string sMsg = "Error getting Queue status image:\r\n\r\n" + ex.ToString();
				System.Diagnostics.Trace.WriteLine(sMsg);
				SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Error, 3100);
			}

			return imageBytes;
		}

		/// <summary>
		/// Due to a certain heartbeat network design, visitors wishing to chat
		/// must wait for the operator to press one or more buttons before they can
		/// go and request a chat ()
		/// </summary>
		/// <param name="nAccountID"></param>
		/// <param name="nSiteID"></param>
		/// <param name="guidSession"></param>
		/// <param name="nOperatorID"></param>
		public void InviteChat(int nAccountID, int nSiteID, Guid guidSession, int nOperatorID)
		{
			// get the operator login first
			string opLogin = GetOperatorLogin(nAccountID, nOperatorID);

			// return syncronously so the operator can move on to the next site
			// while the visitor initializes everything
			lock(_siteMgrs.SyncRoot)
			{
				WinService.SiteMgr siteMgr = _siteMgrs[nSiteID] as WinService.SiteMgr;
				if(siteMgr == null)
					throw new ArgumentOutOfRangeException("nSiteID", nSiteID, "Invalid SiteID.");

				// The invite is only flagged on the session here. The visitor's next poll of
				// CheckSessionForMonitorCommands picks it up.
				WinService.SiteSession ss = siteMgr[guidSession];
				if(ss == null)
					throw new ArgumentOutOfRangeException("guidSession", guidSession, "Invalid Session Guid.");

				// do not need the queue manager lock here
				lock(_chatMgr)
				{
					// A session already in a chat is never invited again, and in that case the
					// call does nothing.
					if( false == _chatMgr.IsSessionInChat(ss))
					{
						System.Diagnostics.Trace.WriteLine("LDM - Operator " + opLogin + " is inviting session " + guidSession.ToString() + " to chat");
						ss.InviteVisitorToChat();
					}
				}
			}
		}

		/// <summary>
		/// New operator chat segments arrive via the Live Data Interface
		/// </summary>
		/// <param name="nAccountID">account number</param>
		/// <param name="seg">chat segment</param>
		public void OperatorSendingSegment(int nAccountID, ChatSegment seg)
		{
			Operator op;
			
			// do not need a siteMgr lock here
			lock(_operatorMgrs.SyncRoot)
			{
				lock(_chatMgr)
				{
					WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[nAccountID];
					if (om == null) throw new ArgumentException("Invalid account ID: " + nAccountID, "nAccountID");
					
					op = om[seg.OperatorID];
					if(op == null) 
						throw new ArgumentException("Invalid operator ID: " + seg.OperatorID, "seg.OperatorID");

					_chatMgr.NewOperatorChatSegment(op, seg);
				}
			}
		}

		/// <summary>
		/// Check to see if sessions need to be monitored.
		/// </summary>
		/// <param name="siteID"></param>
		/// <param name="sessionID"></param>
		/// <returns></returns>
		public WinService.MonitorCommand CheckSessionForMonitorCommands(int siteID, Guid sessionID)
		{
			// Unknown sites, unknown sessions and errors all answer StopPolling, which tells the
			// visitor page to stop polling. Only a live session gets InviteForChat or NOOP.
			WinService.MonitorCommand result = WinService.MonitorCommand.StopPolling;

			try
			{
				// This lookup runs without the site lock.
				WinService.SiteMgr sm = _siteMgrs[siteID] as WinService.SiteMgr;
					if (sm == null) throw new ArgumentOutOfRangeException("siteID", siteID, "Invalid SiteID");

				WinService.SiteSession ss = sm[sessionID];
				if (ss == null)
				{
					System.Diagnostics.Trace.WriteLine("(Handled violation)LiveDataMgr.CheckSessionForMonitorCommands() - Invalid session guid: "  + sessionID.ToString() );
					result = WinService.MonitorCommand.StopPolling;
				}
				else if (ss.InviteForChat)
				{
					System.Diagnostics.Trace.WriteLine("LiveDataMgr.CheckSessionForMonitorCommands() - InviteForChat is true on session guid " + sessionID.ToString());
					result = WinService.MonitorCommand.InviteForChat;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("LiveDataMgr.CheckSessionForMonitorCommands() - InviteForChat is false on session guid " + sessionID.ToString());
					result = WinService.MonitorCommand.NOOP;
				}		
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("LiveDataMgr.CheckSessionForMonitorCommand() - " + ex.ToString());
			}
		
			return result;
		}

		/// <summary>
		/// Asks the state of operator typing given a chat ID
		/// </summary>
		/// <param name="nChatID"></param>
		/// <returns></returns>
		public bool AreOperatorsTyping(int nChatID)
		{
			bool bTyping = false;
			lock(_chatMgr)
			{
				try
				{
					bTyping = _chatMgr.AreOperatorsTyping(nChatID);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("LDM - Exception getting operator typing status for chat " + nChatID + "\r\n" + ex.ToString());
				}
			}

			return bTyping;
		}

		/// <summary>
		/// Reports the visitor typing status.
		/// </summary>
		/// <param name="chatID"></param>
		/// <param name="isVisitorTyping"></param>
		public void ReportVisitorTypingStatus(int chatID, Guid sessionID, bool isVisitorTyping)
		{
			// do not need a operatorMgr or siteMgr
			lock (_chatMgr)
			{
				try
				{
					_chatMgr.ReportVisitorTypingStatus(chatID, sessionID, isVisitorTyping);
				}
				catch (Exception ex)
				{	
					System.Diagnostics.Trace.WriteLine(
						"LDM - Exception reporting visitor typing status for chat " +
						chatID + "\r\n" + ex.ToString());
				}
			}
		}

		/// <summary>
		/// Visitor is leaving a chat.
		/// We need careful handling here, because other 
		/// threads could be trying to notify the visitor (using its info) that the
		/// operator is ending the chat and to close the frames.
		/// </summary>
		/// <param name="guidSession"></param>
		/// <param name="nChatID"></param>
		public void VisitorLeavingChat(Guid guidSession, int nChatID)
		{
			// do not need site or operator
			lock(_chatMgr)
			{
				try
				{
					System.Diagnostics.Trace.WriteLine("LDM - VisitorLeavingChat() - " + guidSession.ToString());
					_chatMgr.NewVisitorChatSegment(nChatID, guidSession, SegmentAction.Leave, "");
				}
				catch(Exception ex)
				{
					string sMsg = string.Format("LDM - Error when visitor {0} tried to leave chat {1}\r\n\r\n{2}",
						guidSession.ToString(),
						nChatID.ToString(),
						ex.ToString());

					System.Diagnostics.Trace.WriteLine(sMsg);
				}
			}
		}

		/// <summary>
		/// Reports the chat heartbeat to the chat manager
		/// </summary>
		/// <param name="guidSession"></param>
		/// <param name="nChatID"></param>
		public void ReportChatHeartBeat(int nChatID, Guid guidSession)
		{
			// do not need site or operator
			lock(_chatMgr)
			{
				try
				{
					_chatMgr.ReportChatHeartBeat(nChatID, guidSession);
				}
				catch(Exception ex)
				{					
					string sMsg = string.Format("LDM - Error reporting chat {0} heartbeat for visitor {1}\r\n{2}",
						nChatID,
						guidSession.ToString(),
						ex.ToString());

					System.Diagnostics.Trace.WriteLine(sMsg);
				}
			}
		}

		
		/// <summary>
		/// Gets the site name and queue name for the chat page
		/// </summary>
		/// <param name="chatID"></param>
		/// <param name="siteName"></param>
		/// <param name="queueName"></param>
		/// <param name="operatorName"></param>
		public void GetChatPageLoadValues(int chatID, Guid guidSession, out string siteName, out string queueName, out string operatorName)
		{
			siteName = null;
			queueName = null;
			operatorName = null;

			WinService.Chat c;
			WinService.SiteMgr sm;
			WinService.SiteSession ss;

			// do not need operatorMgr
			lock(_chatMgr)
			{
				try
				{
					c = _chatMgr.GetChat(chatID);
					// The site table is read here under the chat lock only, without the site lock.
					sm = _siteMgrs[c.SiteID] as WinService.SiteMgr;
					if(sm == null)
					{
						string sMsg = string.Format("LDM - Error getting page load valuse for chat ID {0}. Unable to find site manager.", chatID.ToString());
						System.Diagnostics.Trace.WriteLine(sMsg);
						return;
					}

					ss = sm[guidSession];
					if(ss == null)
					{
						string sMsg = string.Format("LDM - Error getting page load valuse for chat ID {0}. Unable to find session {1}.", chatID.ToString(), guidSession.ToString());
						System.Diagnostics.Trace.WriteLine(sMsg);
						return;
					}

					operatorName = c.ChatAcceptedBy;
					siteName = sm.SiteName;
					queueName = sm.GetQueueName(c.QueueID);
				}
				catch(Exception ex)
				{					
					string sMsg = string.Format("LDM - Error getting page load valuse for chat ID {0} on session {1}.\r\n\r\n{2}", 
						chatID.ToString(),
						guidSession.ToString(),
						ex.ToString());

					System.Diagnostics.Trace.WriteLine(sMsg);
				}
			}
		}

		/// <summary>
		/// Despools chat segments waiting for a visitor to grab pick up
		/// </summary>
		///<param name="nSiteID"></param>
		/// <param name="nChatID"></param>
		/// <param name="guidSession"></param>
		/// <returns>Array of chat segments</returns>
		public ChatSegment[] DespoolChatSegments(int nSiteID, int nChatID, Guid guidSession)
		{
			ChatSegment[] segs = null;

			// do not need an operator manager lock
			lock(_siteMgrs.SyncRoot)
			{
				lock(_chatMgr)
				{
					try
					{
						// get the segments from the chat manager first
						// because when a chat moves to post chat, there may be
						// more segments remaining in the chat manager
						segs = _chatMgr.DespoolVisitorChatSegments(nChatID, guidSession);
						if(segs == null)
						{
							// An unknown site ID gives a null manager here. The exception is
							// logged and the method returns null, the same as "nothing to
							// despool".
							WinService.SiteMgr sm = _siteMgrs[nSiteID] as WinService.SiteMgr;
							segs = sm.DespoolVisitorChatSegments(guidSession, nChatID);
						}
					}
					catch(Exception ex)
					{							
						string sMsg = string.Format("LiveDataMgr.DespoolChatSegments() - Error despooling pending segments on chat ID {0} for session {1}\r\n\r\n{2}",
							nChatID, guidSession.ToString(),
							ex.ToString() );
						System.Diagnostics.Trace.WriteLine(sMsg);
					}
				}
			}

			return segs;
		}

		/// <summary>
		/// Sees if chat segments are pending, giving the visitor a quicker 
		/// way to ask for segments as opposed to attempting to despool.
		/// </summary>
		/// <param name="nSiteID"></param>
		/// <param name="nChatID"></param>
		/// <param name="guidSession"></param>
		/// <returns></returns>
		public bool ChatSegmentsPending(int nSiteID, int nChatID, Guid guidSession)
		{
			bool bResult = false;

			// do not need an operator manager lock
			lock(_siteMgrs.SyncRoot)
			{
				lock(_chatMgr)
				{
					try
					{
						int nChatSegments;
						// A false return means the chat manager does not hold this chat, and the
						// site manager is tried next. A true return with a count of 0 does not
						// fall back.
						if(_chatMgr.VisitorChatSegmentsPending(nChatID, guidSession, out nChatSegments))
							bResult = nChatSegments > 0;
						else
						{
							WinService.SiteMgr sm = _siteMgrs[nSiteID] as WinService.SiteMgr;
							if(sm.VisitorChatSegmentsPending(guidSession, nChatID, out nChatSegments))
								bResult = nChatSegments > 0;
						}
					}
					catch(Exception ex)
					{							
						string sMsg = string.Format("LiveDataMgr.ChatSegmentsPending() - Error checking pending segments on chat ID {0} for session {1}\r\n\r\n{2}",
							nChatID, guidSession.ToString(),
							ex.ToString() );
						System.Diagnostics.Trace.WriteLine(sMsg);
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Visitor has chat segment to send.
		/// </summary>
		/// <param name="nChatID"></param>
		/// <param name="guidSession"></param>
		/// <param name="sText"></param>
		/// <returns></returns>
		public bool VisitorSendingSegment(int nChatID, Guid guidSession, string sText)
		{
			bool bSuccessful = false;

			try
			{
				// don't need site or operator managers here
				lock (_chatMgr)
				{				
					_chatMgr.NewVisitorChatSegment(nChatID, guidSession, SegmentAction.Message, sText);
					bSuccessful = true;
				}
			}
			catch(Exception ex)
			{							
				string sMsg = string.Format("LiveDataMgr.VisitorSendingSegment() - Error sending segments on chat ID {0} for session {1}\r\n\r\n{2}",
					nChatID, guidSession.ToString(),
					ex.ToString() );
				System.Diagnostics.Trace.WriteLine(sMsg);
			}

			return bSuccessful;
		}

		/// <summary>
		/// Respond to the pre-survey. This would have to go by the session guid so it can correlate the session with the
		/// session GUID inside the chat. Is there a method for that?
		/// </summary>
		/// <param name="nSiteID"></param>
		/// <param name="nChatID"></param>
		/// <param name="guidSession"></param>
		/// <param name="form"></param>
		public void SurveyResponse(int nSiteID, int nChatID, Guid guidSession, SurveyForm form)
		{
			try
			{
				WinService.Chat tempChat;
			
				// no site manager lock
				lock (_chatMgr)
				{
					// Throwing here stays inside the method's try, so a null form is only logged.
					if(form == null) throw new ArgumentException("null form passed in for chat ID: " + nChatID.ToString(), "form");

					switch (form.SurveyType)
					{
							// the prechat
						case ChatSurveyType.PreChat:
							_chatMgr.PreChatSurveyResponse(nChatID, guidSession, form);
							break;

							// the offline survey
						case ChatSurveyType.Offline:
							// An offline chat is removed from the chat manager, and the email
							// manager now owns it. If the chat ID is unknown, the call on tempChat
							// fails and is only logged.
							tempChat = _chatMgr.RemoveChat(nChatID, false);
							tempChat.OfflineSurveyResponse(form);
							_emailManager.AddChat( tempChat );
							break;

							// there is never a survey response for a chat
						case ChatSurveyType.Chat:
							break;
					}
				}
			}
			catch(Exception ex)
			{							
				string sMsg = string.Format("LiveDataMgr.SurveyResponse() - Error handling survey response on chat ID {0} for session {1}\r\n\r\n{2}",
					nChatID, guidSession.ToString(),
					ex.ToString() );
				System.Diagnostics.Trace.WriteLine(sMsg);
			}
		}

		/// <summary>
		/// Sets up a chat and returns the ID of the chat which is handed to the browser redirect.
		/// </summary>
		/// <param name="siteID"></param>
		/// <param name="queueID"></param>
		/// <param name="guidBrowser"></param>
		/// <param name="clientIP"></param>
		/// <param name="browser"></param>
		/// <param name="guidSession"></param>
		/// <param name="newSessionGuid"></param>
		/// <param name="form"></param>
		/// <returns></returns>
		public int InitChat(int siteID, int queueID, Guid guidBrowser, 
			string clientIP, ref WinService.BrowserCapabilities browser, 
			Guid guidSession, out object newSessionGuid, out SurveyForm form)
		{
			newSessionGuid = null;
			// Zero doubles as the failure value: every exception inside the locks resets chatID to
			// 0 and form to null, so callers must treat 0 as "no chat was started" rather than as
			// a real chat ID.
			int chatID = 0;

			// do need an operator manager lock for when we check for operator availability
			lock(_operatorMgrs.SyncRoot)
			{
				lock (_siteMgrs.SyncRoot)
				{
					// queue manager lock because we're adding the chat object to it
					lock (_chatMgr)
					{
						// default to prechat type
						ChatSurveyType chatType = ChatSurveyType.PreChat;

						try
						{
							System.Diagnostics.Trace.WriteLine(string.Format("LDM - InitChat() - siteID = {0} queueID = {1}", siteID, queueID));

							// SHOULD ALREADY EXIST!
							// the session may need to be recreated depending upon whether the session manager aged it out.
							WinService.SiteSession ss = null;

							WinService.SiteMgr sm = (WinService.SiteMgr) _siteMgrs[siteID];
							if (sm == null) throw new ArgumentException("Invalid site ID: " + siteID, "siteID");

							ss = sm[guidSession];
							// An aged-out session is rebuilt with a fresh session GUID, which goes
							// back through newSessionGuid. The caller has to switch to that GUID,
							// or later calls keyed by the old one will not find the session.
							if(ss == null)
							{
								// Create the session because it was orphaned and was aged out by the site manager

								DateTime dt = DateTime.UtcNow;
								guidSession = Guid.NewGuid();
								newSessionGuid = guidSession;
								// CreateNewSession swallows its own exceptions and returns null,
								// so ss can be null here. The next line then throws, and the catch
								// turns that into chatID 0.
								ss = CreateNewSession(siteID, false, ref guidBrowser, ref guidSession, clientIP, ref browser, ref dt);
							}

							ss.InviteForChat = false; // reset invite state
							ss.OkToInvite = false;

							// setup account and site validation and operator account
							WinService.OperatorManager om = (WinService.OperatorManager) _operatorMgrs[sm.AccountID];
							if(om == null) throw new ArgumentException("Invalid account ID" + sm.AccountID, "sm.AccountID");
							
							// get the chat style
							string sChatStyle;

							// check to see if any operator are online for this queue
							int nNumOprInQueue = sm.NumOperatorsOnlineInQueue(queueID); 
							
							// no operators in the queue means an offline chat
							if(nNumOprInQueue == 0) chatType = ChatSurveyType.Offline;

							System.Diagnostics.Trace.WriteLine(string.Format("   {0} operators in queue {1}", nNumOprInQueue, queueID.ToString()));

							// get the chat style and queue SmartChat questions
							GetChatItems(siteID, queueID, chatType, out sChatStyle, out form);

							// init the chat based on the chat type, does --NOT-- add the chat to the chat manager
							// this only sets it up
							WinService.Chat chat = _chatMgr.InitChat(sm.AccountID, siteID, queueID, sChatStyle, ss, form);
							
							// return the id for the browser to redirect to
							chatID = chat.ChatID;

							System.Diagnostics.Trace.WriteLine(string.Format("   Chat ID: {0},  form type: {1} with {2} items", 
					   		chatID,
					   		chatType.ToString(),
							form.SurveyFormItems.Count));
						}
						catch(Exception ex)
						{
							chatID = 0;
							form = null;
							string sMsg = string.Format("LiveDataMgr.InitChat() - Error initializing a with form type {0} chat on queue ID {1} of site ID {2} for session {3}\r\n\r\n{4}",
								Enum.GetName(typeof(ChatSurveyType), chatType),
								queueID,
								siteID,
								guidSession.ToString(),
								ex.ToString());

							System.Diagnostics.Trace.WriteLine(sMsg);
							
							// nothing to remove
						}
					}
				}
			}

			return chatID;
		}

		/// <summary>
		/// Gets the chat style via the requested chat ID
		/// </summary>
		/// <param name="nChatID"></param>
		/// <returns></returns>
		public string GetChatStyle(int nChatID)
		{
			// do not need sitemgr or operator locks

			string sStyle = null;
			lock (_chatMgr)
			{
				try
				{
					sStyle = _chatMgr.GetChatStyle(nChatID);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.ToString());
				}
			}

			return sStyle;
		}

		/// <summary>
		/// Gets the visitor's name
		/// </summary>
		/// <param name="nChatID"></param>
		/// <param name="guidSession"></param>
		/// <returns></returns>
		public string GetVisitorName(int nChatID, Guid guidSession)
		{
			string sName = null;
			
			// do not need operator locks
			lock(_chatMgr)
			{
				try
				{
					sName = _chatMgr.GetVisitorName(nChatID,guidSession);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.ToString());
				}
			}

			return sName;
		}

		/// <summary>
		/// Gets a SurveyForm from the specified chat ID.
		/// </summary>
		/// <param name="chatID">The chat ID for which to retrieve the SurveyForm.</param>
		/// <param name="type">The type of SurveyForm to retrieve.</param>
		/// <returns>SurveyForm.</returns>
		public SurveyForm GetSurveyFromChat(int chatID, ChatSurveyType type)
		{
			SurveyForm survey = null;

			lock (_chatMgr)
			{
				try
				{
					survey = _chatMgr.GetSurveyFromChat(chatID, type);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.ToString());
				}
			}

			return survey;
		}
	
		/// <summary>
		/// Gets the survey from the queue according to the chat ID given.
		/// This functions involves site and queue locks so it retrieves the survey
		/// from the queue 
		/// </summary>
		/// <param name="chatID"></param>
		/// <param name="siteID"></param>
		/// <returns></returns>
		public SurveyForm GetOfflineSurveyFromQueue(int chatID, int siteID)
		{
			SurveyForm survey = null;
			WinService.Chat c;

			lock(_siteMgrs.SyncRoot)
			{
				try
				{
					// This reads the chat manager under the site lock only, without the chat lock
					// the other chat lookups use.
					c = _chatMgr.GetChat(chatID);		
					
					if(c == null)	throw new ArgumentException("Invalid chat ID: " + chatID, "chatID");
					survey = c.GetSurvey(ChatSurveyType.Offline);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex.ToString());
				}
			}
			return survey;
		}

		/// <summary>
		/// Gets whether or not the operator has accepted the chat.
		/// </summary>
		/// <param name="chatID">The chat ID to retrieve the data for.</param>
		/// <param name="sessionGuid">The key chat manager needs to retrieve the chat object from its hashtable.</param>
		/// <returns>Returns whether or not the chat has been accepted.</returns>
		public bool HasOperatorAcceptedChat(int chatID, Guid sessionGuid)
		{
			bool chatAccepted = false;

			try
			{
				// This reads the chat manager with no chat lock. sessionGuid is not used.
				chatAccepted = _chatMgr.ChatAccepted(chatID);	
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
			}
			return chatAccepted;
		}

		#region Properties

		/// <summary>
		/// Gets the site managers
		/// </summary>
		public Hashtable SiteManagers
		{
			get
			{
				Hashtable siteMgrs;
				lock(_siteMgrs.SyncRoot)
				{
					// This hands out the live table itself, so callers that enumerate it must take
					// SyncRoot themselves. The lock here protects nothing after the method
					// returns.
					siteMgrs = _siteMgrs;
				}
				return siteMgrs;
			}
		}

		/// <summary>
		/// Gets the number of logged in client guis
		/// </summary>
		public int NumClientGuisLoggedIn
		{
			get
			{
				int num;
				lock(_clientGuiMgr)
				{
					num = _clientGuiMgr.NumClientGuisLoggedIn;
				}
				return num;
			}
		}

		public WinService.ClientGuiMgr ClientGuiManager
		{
			get
			{
				WinService.ClientGuiMgr cgm;
				lock(_clientGuiMgr)
				{
					cgm = _clientGuiMgr;
				}
				return cgm;
			}
		}

		/// <summary>
		/// Gets the IMManager
		/// </summary>
		public WinService.IMManager IMMgr
		{
			get
			{
				WinService.IMManager imMgr;
				lock(_IMMgr)
				{
					imMgr = _IMMgr;
				}
				return imMgr;
			}
		}

		public WinService.SiteMgr this[int siteID]
		{
			get
			{
				WinService.SiteMgr sm;
				// This locks the Hashtable object instead of its SyncRoot, so it does not exclude
				// callers that hold SyncRoot. It returns null for an unknown site.
				lock(_siteMgrs)
				{
					// site managers are keyed by site ID
					sm = _siteMgrs[siteID] as WinService.SiteMgr;
				}
				return sm;
			}
		}

		public WinService.SiteSession this[int siteID, Guid sessionGuid]
		{
			get
			{
				WinService.SiteSession ss = null;
				WinService.SiteMgr sm = null;

				// lock the site managers to get the properly sites
				// we don't need queues or operators here
				lock(_siteMgrs.SyncRoot)
				{
					sm = _siteMgrs[siteID] as WinService.SiteMgr;
				}

				// then we don't need site managers
				if(sm != null)
					ss = sm[sessionGuid];

				return ss;
			}
		}
		#endregion //Properties
	}
}
