/*
 * Serves remote calls from operator GUIs and administration tools, joining the in-memory live
 * state behind Svc.LiveDataManager with stored procedures run through Svc.DataBaseAccessor. A GUI
 * session follows a fixed order. OperatorLogin checks the GUI version and the license seat count,
 * then authenticates. It registers the operator and returns a new session GUID in the
 * Authentication table. GuiConnected then delivers the first batch of traffic and marks the
 * operator Online, SyncGui is polled for later activity, and OperatorLogout ends the session and
 * saves the canned responses. Most operator calls first pass that session GUID to VerifyClientGui.
 * The administration and license calls do not take one.
 */
namespace FenvaLio.VelroRen.WinService {
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Net;
    using System.Threading;
    using System.Web;

    /// <summary>
    /// Derives from MarshalByRefObject, so remote callers hold a proxy and every call runs inside
    /// the service process. The class keeps no instance fields. All shared state is reached through
    /// the static Svc members, so two proxies behave the same way.
    /// </summary>
    public sealed class WebSvcMgr : System.MarshalByRefObject {
        public WebSvcMgr(){
        }

        /// <summary>
        /// Sets the remoting lease for this object. A new instance stays alive 10 minutes. Each
        /// incoming call raises the remaining lease time to at least 5 minutes; for example, a call
        /// with 1 minute left extends it to 5. Sponsors get 2 minutes to answer a renewal request
        /// before the object can be collected.
        /// </summary>
        public override object InitializeLifetimeService() {
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            // Lease properties can only be assigned while the lease is still in its Initial state.
            // Setting them on an active lease throws, so later calls return the lease unchanged.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial) {
                lease.InitialLeaseTime = TimeSpan.FromMinutes(10);
                lease.RenewOnCallTime = TimeSpan.FromMinutes(5);
                lease.SponsorshipTimeout = TimeSpan.FromMinutes(2);
            }
            return lease;
        }

        /// <summary>
        /// Verifies the GUI session, then asks the account's OperatorManager to switch the
        /// operator's active state in one queue of one site. Only a successful change is broadcast,
        /// so on false nothing is sent to other GUIs.
        /// </summary>
        public bool SetOperatorActiveQueueStatus(Guid GuiGuid, int nAccountID, int nOperatorID,
                                               int nSiteID, int nQueueID, bool bActive) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            OperatorManager OpMgr = Svc.LiveDataManager.GetOperatorMgr(nAccountID);
            bool bSuccess = OpMgr.UpdateOperatorActiveQueueStatus(nOperatorID, nSiteID, nQueueID, bActive);
            if (bSuccess) {
                // Re-reads the operator after the update, so the broadcast through UpdateOperators
                // carries the new queue state rather than the old one.
                Svc.LiveDataManager.UpdateOperators(OpMgr.GetOperator(nOperatorID));
            }
            return bSuccess;
        }

        /// <summary>
        /// Follows the same verify, change, broadcast-on-success sequence as
        /// SetOperatorActiveQueueStatus, but changes the operator's availability value instead of a
        /// queue flag.
        /// </summary>
        public bool ChangeOperatorAvailability(Guid GuiGuid, int nAccountID, int nOperatorID, OperatorAvailability Avail) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            OperatorManager OpMgr = Svc.LiveDataManager.GetOperatorMgr(nAccountID);
            bool bSuccess = OpMgr.ChangeOperatorAvailability(nOperatorID, Avail);
            if (bSuccess) {
                Svc.LiveDataManager.UpdateOperators(OpMgr.GetOperator(nOperatorID));
            }
            return bSuccess;
        }

        /// <summary>
        /// Changes the instant-messaging availability flag and broadcasts the operator's updated
        /// record only when the manager reports success.
        /// </summary>
        public bool ChangeOperatorIMAvail(Guid GuiGuid, int nAccountID, int nOperatorID, bool bIMAvail) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            OperatorManager OpMgr = Svc.LiveDataManager.GetOperatorMgr(nAccountID);
            bool bSuccess = OpMgr.ChangeOperatorIMAvail(nOperatorID, bIMAvail);
            if (bSuccess) {
                Svc.LiveDataManager.UpdateOperators(OpMgr.GetOperator(nOperatorID));
            }
            return bSuccess;
        }

        /// <summary>
        /// Runs sp_authenticate_operator and checks the shape of its output before anything uses
        /// it. It expects exactly four result sets, in this order: authentication, own sites and
        /// queues, other operators' sites and queues, and canned responses. It also checks each
        /// set's column count. Any mismatch throws, with the account and login appended, and
        /// nothing is returned in that case.
        /// </summary>
        private DataSet AuthenticateOperator(string sAccount, string sOperatorLogin, string sPassword) {
            DataSet ds = new DataSet();
            string sLogInfo = string.Format("Account: {0} - OperatorLogin: {1}", sAccount, sOperatorLogin);
            SqlCommand cmdAuth = new SqlCommand("sp_authenticate_operator");
            cmdAuth.CommandType = CommandType.StoredProcedure;
            SqlParameter parmAccount = cmdAuth.Parameters.Add("@Account", SqlDbType.VarChar, 256);
            SqlParameter parmOpLogin = cmdAuth.Parameters.Add("@OperatorLogin", SqlDbType.VarChar, 256);
            SqlParameter parmOpPw = cmdAuth.Parameters.Add("@OperatorPassword", SqlDbType.VarChar, 256);

            parmAccount.Value = sAccount;
            parmOpLogin.Value = sOperatorLogin;
            parmOpPw.Value = sPassword;

            SqlDataAdapter authAdapter = new SqlDataAdapter(cmdAuth);
            // The fill gives the tables the adapter's default names. They are renamed only after
            // every check has passed.
            Svc.DataBaseAccessor.DataAdapterFill(authAdapter, ds, false, System.Data.IsolationLevel.Unspecified);
            if (ds.Tables.Count != 4) {
                throw new System.Exception("Database returned " + ds.Tables.Count + " recordsets but should have returned 4\r\n" + sLogInfo);
            }
            DataTable authenticate = ds.Tables[0];
            DataTable mySitesQueues = ds.Tables[1];
            DataTable otherSitesQueues = ds.Tables[2];
            DataTable cannedResponses = ds.Tables[3];
            // Both site/queue result sets must have the same 11 columns. OperatorLogin takes
            // column ordinals from MySitesAndQueues and uses them on the rows of
            // OtherOperatorsSitesAndQueues, which only works while the two layouts match.
            int nNumMySitesQueueCols = 11;
            if (authenticate.Columns.Count != 6) throw new Exception("Authentication recordset returned from database did not contain 6 columns\r\n" +
                                                                    sLogInfo);
            if (mySitesQueues.Columns.Count != nNumMySitesQueueCols) throw new Exception("MySitesAndQueues recordset returned from database did not contain " +
                                                                                        nNumMySitesQueueCols + " columns\r\n" + sLogInfo);
            if (otherSitesQueues.Columns.Count != nNumMySitesQueueCols) throw new Exception("OtherOperatorsSitesAndQueues recordset returned from database did not contain " +
                                                                                                nNumMySitesQueueCols + " columns\r\n" + sLogInfo);
            if (cannedResponses.Columns.Count != 7) throw new Exception("CannedResponses recordset returned from database did not contain 7 columns\r\n" +
                                                                        sLogInfo);
            // Zero rows and several rows are both rejected. Later code reads Rows[0] as the single
            // logged-in operator.
            if (authenticate.Rows.Count != 1) {
                throw new System.Exception("Authentication recordset returned from database did not have only 1 record\r\n" + sLogInfo);
            }
            // An operator with no site/queue rows of their own is refused here, before any live
            // state is created.
            if (mySitesQueues.Rows.Count == 0) {
                throw new Exception("Operator has no permissions on any sites in this account\r\n" + sLogInfo);
            }
            // OperatorLogin and the GUI look these tables up by these exact names, so renaming any
            // of them breaks both.
            authenticate.TableName = "Authentication";
            mySitesQueues.TableName = "MySitesAndQueues";
            otherSitesQueues.TableName = "OtherOperatorsSitesAndQueues";
            cannedResponses.TableName = "CannedResponses";
            return ds;
        }

        /// <summary>
        /// Builds the whole login in order. It checks the version, enforces the license seat limit,
        /// authenticates, and appends connection settings to the Authentication row. It fills in
        /// live status for other operators and registers the operator and their ClientGui. Last, it
        /// preloads chats for every authorized queue. The method returns true when it completes.
        /// Every failure inside the try is written to the event log, undoes the GUI registration
        /// and is rethrown, so callers see exceptions rather than false.
        /// </summary>
        public bool OperatorLogin(string sGuiVersion, string sAccount, string sUserName, string sPassWord,
                                  IPEndPoint epGui, out DataSet dsInit) {
            bool bRet = false;
            dsInit = null;
            ClientGui Gui = null;
            Operator newOp = null;
            string sInfo = "";
            // Runs before the try, so a version mismatch goes straight to the caller without an
            // event-log entry or any cleanup.
            ValidateGuiVersion(sGuiVersion);
            try {
                sInfo = string.Format("   Account:           {0}\r\n   Operator:          {1}",
                sAccount, sUserName);

                bool bAllowUnlimited = Svc.License.AllowUnlimitedOperators;
                int nOperatorLimit = Svc.License.OperatorLimit;

                // The seat check compares against GUIs already logged in. With a limit of 5 and 5
                // GUIs connected, 5 >= 5 rejects the sixth login. The check is skipped entirely
                // when the license allows unlimited operators.
                if (!bAllowUnlimited && (Svc.LiveDataManager.NumClientGuisLoggedIn >= nOperatorLimit)) {
                    throw new System.Exception("The current VelroRen license does not support any additional operators logging in. " +
                                                "\r\n\r\nPlease contact your system administrator.");
                }

                // dsInit is assigned as soon as authentication succeeds. The catch block resets it
                // to null, so a failed login never hands back a partly built dataset.
                dsInit = AuthenticateOperator(sAccount, sUserName, sPassWord);

                DataTable dtAuth = dsInit.Tables["Authentication"];
                DataTable dtMySitesQueues = dsInit.Tables["MySitesAndQueues"];
                DataTable dtOtherSitesQueues = dsInit.Tables["OtherOperatorsSitesAndQueues"];
                // Adds extra columns to the single Authentication row that tell the GUI where to
                // connect for notifications and which timing to use. The timeouts are sent as
                // TimeSpan ticks in long columns; for example, 30 seconds travels as 300,000,000.
                dtAuth.Columns.Add("ServerPort", typeof(int));
                dtAuth.Columns.Add("InitTimeout", typeof(long));
                dtAuth.Columns.Add("ServerTimeout", typeof(long));
                dtAuth.Columns.Add("HeartbeatInterval", typeof(long));
                dtAuth.Columns.Add("GuiGuid", typeof(Guid));
                dtAuth.Columns.Add("PublishedListeningIP", typeof(string));

                TimeSpan tsInitTimeout = Svc.ServerSettings.ConnectionInitTimeout;
                TimeSpan tsServerTimeout = Svc.ServerSettings.ConnectionInactivityTimeout;
                TimeSpan tsHeartbeat = Svc.ServerSettings.UdpInterval;
                // A fresh GUID is created for each login. It becomes the session key that the GUI
                // must pass to VerifyClientGui and to the ClientGuiManager lookups in every later
                // call.
                Guid guidSession = System.Guid.NewGuid();
                dtAuth.Rows[0]["ServerPort"] = Svc.NotificationManager.ListeningPort;
                if (Svc.NotificationManager.PublishedListeningIP != null) {
                    Trace.WriteLine("(UDP TRACE)WebSvcMgr.OperatorLogin() - Published IP is " + Svc.NotificationManager.PublishedListeningIP);
                }
                // DataRow fields cannot hold a null reference, so a missing published IP is stored
                // as DBNull and the GUI must test for that.
                dtAuth.Rows[0]["PublishedListeningIP"] = (Svc.NotificationManager.PublishedListeningIP == null) ? System.DBNull.Value : (object)Svc.NotificationManager.PublishedListeningIP;
                dtAuth.Rows[0]["InitTimeout"] = tsInitTimeout.Ticks;
                dtAuth.Rows[0]["ServerTimeout"] = tsServerTimeout.Ticks;
                dtAuth.Rows[0]["HeartbeatInterval"] = tsHeartbeat.Ticks;
                dtAuth.Rows[0]["GuiGuid"] = guidSession;

                sInfo += "\r\n   Gui EP:            " + epGui + "\r\n   guid:              " + guidSession.ToString() +
                          "\r\n   InitTimeout:       " + tsInitTimeout + "\r\n   InactivityTimeout: " +
                          tsServerTimeout + "\r\n   Interval:          " + tsHeartbeat;

                // Ordinals are taken from MySitesAndQueues and reused on the other table. For
                // example, OperatorID at ordinal 0 here must also be ordinal 0 in
                // OtherOperatorsSitesAndQueues.
                int nOpIDIndex = dtMySitesQueues.Columns["OperatorID"].Ordinal;
                int nIMAvailIndex = dtMySitesQueues.Columns["IMAvail"].Ordinal;
                int nSiteIndex = dtMySitesQueues.Columns["SiteID"].Ordinal;
                int nQueueIndex = dtMySitesQueues.Columns["QueueID"].Ordinal;
                int nActiveQueueIndex = dtMySitesQueues.Columns["ActiveQueue"].Ordinal;
                // Availability and PrevAvailability become ordinals 11 and 12 in both tables,
                // because each starts with 11 columns and gets these two added in the same order.
                // Validated (ordinal 13) is added only to the operator's own table.
                int nAvailIndex = dtMySitesQueues.Columns.Add("Availability", typeof(int)).Ordinal;
                int nPrevAvailIndex = dtMySitesQueues.Columns.Add("PrevAvailability", typeof(int)).Ordinal;
                int nValidatedIndex = dtMySitesQueues.Columns.Add("Validated", typeof(bool)).Ordinal;
                dtOtherSitesQueues.Columns.Add("Availability", typeof(int));
                dtOtherSitesQueues.Columns.Add("PrevAvailability", typeof(int));
                // The account ID from the authenticated row, not the account name passed in,
                // selects the OperatorManager used for the rest of the login.
                int nAcctID = (int)dtAuth.Rows[0]["AccountID"];
                OperatorManager OpMgr = Svc.LiveDataManager.GetOperatorMgr(nAcctID);
                // Overlays live state onto each row describing another operator. An operator that
                // the manager does not hold counts as signed off, with IM unavailable and both
                // availability columns set to SignedOff.
                foreach (DataRow row in dtOtherSitesQueues.Rows) {
                    Operator otherOp = OpMgr.GetOperator((int)row[nOpIDIndex]);
                    int nSiteID = (int)row[nSiteIndex];
                    if (otherOp == null) {
                        row[nIMAvailIndex] = false;
                        row[nAvailIndex] = OperatorAvailability.SignedOff;
                        row[nPrevAvailIndex] = OperatorAvailability.SignedOff;
                    } else {
                        row[nIMAvailIndex] = otherOp.IMAvail;
                        row[nAvailIndex] = otherOp.Availability;
                        row[nPrevAvailIndex] = otherOp.PrevAvailability;

                        // A row can have a DBNull queue ID, and then the ActiveQueue column is
                        // left as the database returned it. When the operator has permission on
                        // that queue, ActiveQueue is set to the queue ID if they are active in it,
                        // or to DBNull if they are not.
                        object objQueueID = row[nQueueIndex];
                        if (System.DBNull.Value != objQueueID && otherOp.HasQueueSCPermissions(nSiteID, (int)objQueueID)) {
                            Trace.WriteLine("   " + otherOp.OperatorLogin + " has queue permissions on " + objQueueID);
                            row[nActiveQueueIndex] = otherOp.IsActiveInQueue(nSiteID, (int)objQueueID) ? objQueueID : DBNull.Value;
                        }
                    }
                }

                // Registers the operator with the live data manager, passing the session timing
                // and the own-sites table. The ClientGui it creates comes back through Gui, which
                // the catch block uses to undo a failed login.
                newOp = Svc.LiveDataManager.OperatorLogin(nAcctID, (int)dtAuth.Rows[0]["OperatorID"], sUserName, sAccount,
                                                  (bool)dtAuth.Rows[0]["IsAccountAdmin"],
                                                  (bool)dtAuth.Rows[0]["IMAvail"],
                                                  epGui, guidSession, tsInitTimeout, tsServerTimeout, tsHeartbeat,
                                                  dtMySitesQueues, out Gui);
                if (newOp == null) {
                    throw new System.Exception("Failed to create a new operator for login: " + sUserName);
                } else {
                    // Load chats for all queue permissions the operator has
                    foreach (int nQID in newOp.AuthorizedQueueIDs) {
                        // Takes the current chat segments and survey items for one queue. The
                        // trace shows <NULL> when no survey table exists, and both are then pushed
                        // into the new GUI so it starts with the existing chats.
                        ArrayList aSegments = Svc.LiveDataManager.GetChatSegments(nQID);
                        DataTable dtSurveys = Svc.LiveDataManager.GetChatSurveyItems(nQID);
                        Trace.WriteLine(String.Format("WebSvcMgr.OperatorLogin() - Getting Chats for QueueID: {0}"
                                                      + "\r\n   {1} Chat segments\r\n   {2} Survey Items", 
                                                      nQID, aSegments.Count, 
                                                      (dtSurveys == null) ? "<NULL>" : dtSurveys.Rows.Count.ToString()));
                        Gui.LoadChatsToNewClientGui(aSegments, dtSurveys);
                    }
                    Trace.WriteLine(string.Format("WSM - Logged oprator {0} on as GUI {1}", newOp.OperatorLogin, Gui.GuiGuid.ToString()));
                }
                bRet = true;
            } catch (Exception ex) {
                string sMsg = string.Format("Error logging operator in:\r\n{0}\r\n{1}\r\n\r\n{2}", sInfo, ex.ToString(), ex.StackTrace);
                Trace.WriteLine(sMsg);
                SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Warning, (int)SmartEventLog.SmartEvents.LoginFailure);
                // Logs out any ClientGui created before the failure, so an exception after
                // registration does not leave a half-initialised session behind.
                if (Gui != null) {
                    Gui.Logout(true);
                }
                dsInit = null;
                // A bare throw rethrows the original exception with its stack trace, so callers
                // see the real cause rather than a wrapper.
                throw;
            }
            return bRet;
        }

        public void ValidateGuiVersion(string sGuiVersion) {
            int nGuiMajor, nGuiMinor, nGuiBuild, nGuiRevision;
            try {
                string[] parts = sGuiVersion.Split('.');
                nGuiMajor = int.Parse(parts[0]);
                nGuiMinor = int.Parse(parts[1]);
                nGuiBuild = int.Parse(parts[2]);
                nGuiRevision = int.Parse(parts[3]);
            } catch {
                throw new System.Exception("Attempting to log in a GUI with an version: " + sGuiVersion);
            }
            Assembly ass = Assembly.GetExecutingAssembly();
            AssemblyName assName = ass.GetName();
            System.Version assVersion = assName.Version;
            string[] svrParts = assVersion.ToString().Split('.');
            // The server's build and revision are parsed but not compared, so builds and revisions
            // can differ freely between GUI and server.
            int nSvrMajor = int.Parse(svrParts[0]);
            int nSvrMinor = int.Parse(svrParts[1]);
            int nSvrBuild = int.Parse(svrParts[2]);
            int nSvrRevision = int.Parse(svrParts[3]);

            if (nGuiMajor != nSvrMajor || nGuiMinor != nSvrMinor)
                throw new System.Exception(string.Format("The operator GUI's version ({0}) does will not work with this version ({1}) of the server", sGuiVersion, assVersion.ToString()));

        }

        /// <summary>
        /// Called by a GUI once it is reachable, to receive its first batch of traffic. It does not
        /// use VerifyClientGui. An unknown GUID returns false with an empty dataset instead of
        /// throwing. For a known GUI it confirms delivery, collects the queued activity, converts
        /// it, adds survey forms, then marks the operator Online and broadcasts the change.
        /// </summary>
        public bool GuiConnected(Guid guiGuid, out DataSet dsCurrentTraffic) {
            bool bRet = false;
            ClientGui Gui = Svc.LiveDataManager.ClientGuiManager[guiGuid];
            dsCurrentTraffic = new System.Data.DataSet();
            if (Gui != null) {
                Gui.ReportGuiReceivedNotification();
                ArrayList sessions, pages, segList, imList;
                DictionaryEntry[] deTyping;
                bool bFired;
                string sLicenseMsg;
                // Collects the pending sessions, pages, chat segments, IM segments, typing states,
                // a fired flag and any license message through out parameters in one call.
                Gui.DequeueActivity(out sessions, out pages, out segList, out imList, out deTyping, out bFired, out sLicenseMsg);
                Trace.WriteLine(String.Format("WebSvcMgr.GuiConnected() - DequeueActivity for operator {0}"
                                              + "\r\n   {1} Sessions\r\n   {2} Pages\r\n   {3} ChatSegments",
                                              Gui.OperatorName, sessions.Count, pages.Count, segList.Count));
                // A fired GUI gets no traffic and no status change. Only a normal connect switches
                // the operator to Online.
                if (!bFired) {
                    dsCurrentTraffic = ConvertSyncDataToDataSet(sessions, pages, segList, imList, deTyping, sLicenseMsg);
                    DataTable surveyForms = Gui.GetSurveyForms();
                    if (surveyForms != null) {
                        dsCurrentTraffic.Tables.Add(surveyForms);
                        Trace.WriteLine("   " + surveyForms.Rows.Count + " Survey forms items");
                    }
                    Trace.WriteLine("   WebSvcMgr.GuiConnected() - " + guiGuid + " is now connected");
                    // Availability is set only after the traffic dataset is built. UpdateOperators
                    // then pushes the Online state to the other GUIs.
                    Gui.LoggedInOperator.Availability = OperatorAvailability.Online;
                    Svc.LiveDataManager.UpdateOperators(Gui.LoggedInOperator);
                } else {
                    // The returned dataset then holds just one empty table. Its name is the only
                    // marker the client gets, so the string must stay exactly as written.
                    dsCurrentTraffic.Tables.Add(new DataTable("You'reFired!"));
                }
                bRet = true;
            } else {
                Trace.WriteLine("   WebSvcMgr.GuiConnected() - Did not find GUI: " + guiGuid);
            }
            return bRet;
        }

        /// <summary>
        /// Verifies the session and records whether the operator is typing in the given chat. The
        /// operator ID comes from the caller, not from the session.
        /// </summary>
        public void SetOperatorTypingStatus(Guid GuiGuid, int nOperatorID, int nChatID, bool bTyping) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            Svc.LiveDataManager.SetOperatorTypingStatus(nOperatorID, nChatID, bTyping);
        }

        /// <summary>
        /// Polled by a connected GUI for activity since the last call. Unlike GuiConnected it
        /// throws for an unknown GUID. It also adds the online-operators table when there is one,
        /// and it leaves the operator's availability unchanged.
        /// </summary>
        public DataSet SyncGui(Guid GuiGuid) {
            Trace.WriteLine("WebSvcMgr.SyncGui() - Gui Guid " + GuiGuid);
            DataSet dsSync = null;
            ClientGui Gui = Svc.LiveDataManager.ClientGuiManager[GuiGuid];
            if (Gui == null) {
                dsSync = new DataSet();
                throw new Exception("Client Gui " + GuiGuid + " is not logged in");
            }
            // Dequeue updates
            ArrayList sessions, pages, segList, imList;
            DictionaryEntry[] deTyping;
            bool bFired;
            string sLicenseMsg;
            // Uses the same out-parameter collection as GuiConnected. The fired flag again
            // replaces all traffic with the single marker table.
            Gui.DequeueActivity(out sessions, out pages, out segList, out imList, out deTyping, out bFired, out sLicenseMsg);
            if (!bFired) {
                dsSync = ConvertSyncDataToDataSet(sessions, pages, segList, imList, deTyping, sLicenseMsg);
                DataTable dtOps = Gui.GetOperatorsOnlineTable();
                if (dtOps != null) dsSync.Tables.Add(dtOps);
                DataTable surveyForms = Gui.GetSurveyForms();
                if (surveyForms != null) dsSync.Tables.Add(surveyForms);
            } else {
                dsSync = new DataSet();
                dsSync.Tables.Add(new DataTable("You'reFired!"));
            }
            return dsSync;
        }

        /// <summary>
        /// Ends the live session first, then saves the canned responses sent by the GUI. If saving
        /// throws, the logout has already taken effect. No VerifyClientGui check is made here.
        /// </summary>
        public void OperatorLogout(Guid GuiGuid, int nOperatorID, DataSet ds) {
            Svc.LiveDataManager.OperatorLogout(GuiGuid);
            PersistOperatorCannedResponses(nOperatorID, ds);
        }

        /// <summary>
        /// Builds an operator chat message and hands it to the live data manager for the account.
        /// The operator's typing flag for the chat is cleared before sending, so the typing
        /// indicator is already off by the time the message arrives.
        /// </summary>
        public void SendChatSegment(Guid GuiGuid, int nAccountID, int nChatID, string sChatName,
                                     string sOperatorLogin, int nOperatorID, bool bPrivate, SegmentAction action,
                                     string sSegment, int nTargetOperator, int nTargetQueue, ChatAudio Audio, SegmentFormat fmt) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            // The operator's text is HTML-encoded before it is wrapped, so markup they type is
            // shown as text. Only the wrapper produced by FormatSegment stays as HTML.
            string sHtmlSegment = ChatSegment.FormatSegment(sOperatorLogin, HttpUtility.HtmlEncode(sSegment), fmt);
            // Line breaks are converted after encoding, because HtmlEncode leaves CR and LF
            // characters as they are.
            sHtmlSegment = ReplaceCRLF(sHtmlSegment);
            // The segment is built with an empty session GUID, with ChatAudio.Alert as its audio
            // value, and with the target operator and queue taken from the caller.
            ChatSegment newSegment = new ChatSegment(nChatID, sChatName, nOperatorID, System.Guid.Empty, bPrivate, action, sHtmlSegment, nTargetOperator, nTargetQueue, ChatAudio.Alert);
            Svc.LiveDataManager.SetOperatorTypingStatus(nOperatorID, nChatID, false);
            Svc.LiveDataManager.OperatorSendingSegment(nAccountID, newSegment);
        }

        /// <summary>
        /// Turns every kind of line break into &lt;BR&gt;. The pair "\r\n" is replaced first so it
        /// becomes one tag: "a\r\nb\nc" becomes "a&lt;BR&gt;b&lt;BR&gt;c". Doing the single "\r"
        /// first would turn each "\r\n" into two tags.
        /// </summary>
        private string ReplaceCRLF(string s) {
            s = s.Replace("\r\n", "<BR>");
            s = s.Replace("\r", "<BR>");
            s = s.Replace("\n", "<BR>");
            return s;
        }

        #region Database Related Proc calls

        /// <summary>
        /// Every filter argument is an object, so callers can leave any filter out. A null argument
        /// is sent as SQL NULL, and a non-null one is passed as is and must convert to the
        /// parameter's type (DateTime, VarChar or Int). Zero result sets throw. Otherwise all
        /// returned tables come back with their default names.
        /// </summary>
        public DataSet GetChatSummaries(Guid GuiGuid, int nThisOperatorID, object minTime, object maxTime,
                                        object chatName, object siteID, object queueID, object acceptingOperatorID) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            SqlCommand cmd = new SqlCommand("sp_get_chat_summary");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            System.Data.SqlClient.SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmThisOpID = parms.Add("@ThisOperatorID", SqlDbType.Int);
            SqlParameter parmMinTime = parms.Add("@MinTime", SqlDbType.DateTime);
            SqlParameter parmMaxTime = parms.Add("@MaxTime", SqlDbType.DateTime);
            SqlParameter parmChatName = parms.Add("@ChatName", SqlDbType.VarChar, 256);
            SqlParameter parmSiteID = parms.Add("@SiteID", SqlDbType.Int);
            SqlParameter parmQueueID = parms.Add("@QueueID", SqlDbType.Int);
            SqlParameter parmAcceptingOperatorID = parms.Add("@AcceptingOperatorID", SqlDbType.Int);

            parmThisOpID.Value = nThisOperatorID;
            parmMinTime.Value = ((minTime != null) ? minTime : System.DBNull.Value);
            parmMaxTime.Value = ((maxTime != null) ? maxTime : System.DBNull.Value);
            parmChatName.Value = ((chatName != null) ? chatName : System.DBNull.Value);
            parmSiteID.Value = ((siteID != null) ? siteID : System.DBNull.Value);
            parmQueueID.Value = ((queueID != null) ? queueID : System.DBNull.Value);
            parmAcceptingOperatorID.Value = ((acceptingOperatorID != null) ? acceptingOperatorID : System.DBNull.Value);

            SqlDataAdapter sAdapter = new SqlDataAdapter(cmd);
            DataSet retDS = new DataSet();
            Svc.DataBaseAccessor.DataAdapterFill(sAdapter, retDS, false, System.Data.IsolationLevel.Unspecified);
            if (retDS.Tables.Count == 0) {
                throw new System.Exception("No chat sumarray results returned.");
            }
            return retDS;
        }

        /// <summary>
        /// Loads one chat and its surveys by ID. The result is either a dataset with at least one
        /// table or an exception. GetMultipleChatsAndSurveys depends on that: it treats any
        /// exception as one failed chat.
        /// </summary>
        public DataSet GetChatAndSurveys(Guid GuiGuid, int chatID) {
            DataSet retDS = null;
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);

            try {
                SqlCommand cmd = new SqlCommand("sp_get_chat_and_surveys");
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                SqlParameter parmChatID = cmd.Parameters.Add("@ChatID", System.Data.SqlDbType.Int);

                parmChatID.Value = chatID;

                SqlDataAdapter sAdapter = new SqlDataAdapter(cmd);
                retDS = new System.Data.DataSet();
                Svc.DataBaseAccessor.DataAdapterFill(sAdapter, retDS, false, System.Data.IsolationLevel.Unspecified);

                if (retDS.Tables.Count == 0) {
                    retDS = null;
                    throw new System.Exception("No chat sumarray results returned.");
                }
            } catch (System.Exception) {
                retDS = null;
                throw;
            }
            return retDS;
        }

        /// <summary>
        /// Saves the canned responses the GUI sends at logout, in four steps. It calls the
        /// pending-delete procedure for the operator, inserts each row of OperatorCannedResponses,
        /// inserts each row of AcctCanRespAssoc, and finally calls the delete-pending procedure. A
        /// failure in any of the first three steps throws and skips everything after it. A failure
        /// in the last step is only traced.
        /// </summary>
        private void PersistOperatorCannedResponses(int nOperatorID, DataSet ds) {
            DataTable dtResponses = (ds == null) ? null : ds.Tables["OperatorCannedResponses"];
            DataTable dtAssoc = (ds == null) ? null : ds.Tables["AcctCanRespAssoc"];
            // Nothing is written when the dataset is null or holds neither table. In that case the
            // stored responses are left exactly as they were.
            if (ds == null || (dtResponses == null && dtAssoc == null))
                return;

            SqlCommand cmdOp = new SqlCommand("sp_set_operator_canned_responses_pending_delete");
            cmdOp.CommandType = CommandType.StoredProcedure;
            cmdOp.Parameters.Add("@OperatorID", SqlDbType.Int).Value = nOperatorID;
            try {
                Svc.DataBaseAccessor.ExecuteNonQuery(cmdOp, true, System.Data.IsolationLevel.RepeatableRead);
            } catch (Exception e) {
                Trace.WriteLine("WSM - PersistOperatorCannedResponses() - Exception:\r\n" + e);
                throw new System.Exception("Failed to save operator canned responses to the database");
            }
            // Index and parameter variables are shared by the two insert loops and are reassigned
            // before each loop uses them.
            int nOpIDIndex, nNameIndex, nTextIndex, nAssocIndex, nSeqIndex, nShortcutIndex, nURLIndex;
            SqlParameter parmOpID, parmName, parmText, parmSeq, parmShortcutParam, parmURLParam, parmResponseIDParam;
            if (dtResponses != null) {
                nOpIDIndex = dtResponses.Columns["OperatorID"].Ordinal;
                nNameIndex = dtResponses.Columns["ResponseName"].Ordinal;
                nTextIndex = dtResponses.Columns["ResponseText"].Ordinal;
                nSeqIndex = dtResponses.Columns["Sequence"].Ordinal;
                nShortcutIndex = dtResponses.Columns["Shortcut"].Ordinal;
                nURLIndex = dtResponses.Columns["IsURL"].Ordinal;
                cmdOp = new SqlCommand("sp_add_operator_canned_response");
                cmdOp.CommandType = CommandType.StoredProcedure;
                parmOpID = cmdOp.Parameters.Add("@OperatorID", SqlDbType.Int);
                // Response names are declared as 32 characters and texts as 1024. Longer strings
                // are cut to that size when sent.
                parmName = cmdOp.Parameters.Add("@ResponseName", SqlDbType.VarChar, 32);
                parmText = cmdOp.Parameters.Add("@ResponseText", SqlDbType.VarChar, 1024);
                parmSeq = cmdOp.Parameters.Add("@Sequence", SqlDbType.Int);
                parmShortcutParam = cmdOp.Parameters.Add("@Shortcut", SqlDbType.Bit);
                parmURLParam = cmdOp.Parameters.Add("@IsURL", SqlDbType.Bit);
                // A single command is reused for every row, with only the parameter values changed
                // between runs. Each row's values are cast directly, so a DBNull in any column
                // throws InvalidCastException before the try is reached. That exception propagates
                // without the wrapping message.
                foreach (DataRow row in dtResponses.Rows) {
                    // The operator ID for each insert comes from the row itself, not from the
                    // nOperatorID argument used by the procedures around this loop.
                    parmOpID.Value = (int)row[nOpIDIndex];
                    parmName.Value = (string)row[nNameIndex];
                    parmText.Value = (string)row[nTextIndex];
                    parmSeq.Value = (int)row[nSeqIndex];
                    parmShortcutParam.Value = (bool)row[nShortcutIndex];
                    parmURLParam.Value = (bool)row[nURLIndex];
                    try {
                        Svc.DataBaseAccessor.ExecuteNonQuery(cmdOp, true, System.Data.IsolationLevel.RepeatableRead);
                    } catch (Exception e) {
                        Trace.WriteLine("WSM - PersistOperatorCannedResponses() - Exception:\r\n" + e);
                        throw new System.Exception("Failed to save operator canned response" + (string)row[nNameIndex] + " to the database");
                    }
                }
            }
            if (dtAssoc != null) {
                nOpIDIndex = dtAssoc.Columns["OperatorID"].Ordinal;
                nAssocIndex = dtAssoc.Columns["AcctResponseID"].Ordinal;
                nSeqIndex = dtAssoc.Columns["Sequence"].Ordinal;
                cmdOp = new SqlCommand("sp_associate_account_canned_response");
                cmdOp.CommandType = CommandType.StoredProcedure;
                parmOpID = cmdOp.Parameters.Add("@OperatorID", SqlDbType.Int);
                parmResponseIDParam = cmdOp.Parameters.Add("@AcctResponseID", SqlDbType.Int);
                parmSeq = cmdOp.Parameters.Add("@Sequence", SqlDbType.Int);
                // Each association row links an account-level response to the operator at a given
                // sequence position. Every row is traced before its insert.
                foreach (DataRow row in dtAssoc.Rows) {
                    parmOpID.Value = (int)row[nOpIDIndex];
                    parmResponseIDParam.Value = (int)row[nAssocIndex];
                    parmSeq.Value = (int)row[nSeqIndex];
                    Trace.WriteLine("   OperatorID " + parmOpID.Value + ",  DBID " + parmResponseIDParam.Value +
                        ",  Sequence " + parmSeq.Value);
                    try {
                        Svc.DataBaseAccessor.ExecuteNonQuery(cmdOp, true, System.Data.IsolationLevel.RepeatableRead);
                    } catch (Exception e) {
                        Trace.WriteLine("WSM - PersistOperatorCannedResponses() - Exception:\r\n" + e);
                        throw new Exception("Failed to associate account canned response with operator");
                    }
                }
            }
            // Runs only after every insert has succeeded, because any earlier failure has already
            // thrown out of the method.
            cmdOp = new SqlCommand("sp_operator_canned_responses_delete_pending");
            cmdOp.CommandType = CommandType.StoredProcedure;
            cmdOp.Parameters.Add("@OperatorID", SqlDbType.Int).Value = nOperatorID;
            try {
                Svc.DataBaseAccessor.ExecuteNonQuery(cmdOp, true, System.Data.IsolationLevel.RepeatableRead);
            } catch (Exception e) {
                Trace.WriteLine("WSM - PersistOperatorCannedResponses() - Exception:\r\n" + e);
                // Do not throw.
            }
        }

        /// <summary>
        /// Verifies the session, then asks the live data manager to invite the visitor of the given
        /// site session into a chat with the operator.
        /// </summary>
        public void InviteChat(Guid GuiGuid, int nAccountID, int nSiteID, Guid guidSession, int nOperatorID) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            Svc.LiveDataManager.InviteChat(nAccountID, nSiteID, guidSession, nOperatorID);
        }

        /// <summary>
        /// Sends a link into a chat in one of two ways. With bPush, it sets PushURL on the
        /// visitor's site session and sends a system message that includes a clickable fallback
        /// link. Without it, the link is sent as an ordinary HTML message from the operator. Either
        /// way the segment is silent and of type WebPage, and the operator's typing flag is cleared
        /// after the send.
        /// </summary>
        public void SendURL(Guid GuiGuid, int nAccountID, int nChatID, string sChatName, string sOperatorLogin, int nOperatorID,
                             int nSiteID, Guid SessionGuid, string sURL, bool bPush) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            string sWebPage;
            if (bPush) {
                sWebPage = ChatSegment.FormatSystemSegment(String.Format("Sending URL Push to:  <a href=\"{0}\"  target=\"_blank\">{1}</a><BR>(If a browser window does not open to this page, click the link above)",
                    sURL, sURL));
                // Finds the visitor session by site ID and session GUID. The PushURL set on it is
                // separate from the chat segment sent below.
                SiteSession session = Svc.LiveDataManager[nSiteID, SessionGuid];
                session.PushURL = sURL;
            } else {
                sWebPage = ChatSegment.FormatSegment(sOperatorLogin, string.Format("<a href=\"{0}\"  target=\"_blank\">{1}</a>", sURL, sURL), SegmentFormat.HTML);
            }
            // Target operator and queue are both 0 here, unlike SendChatSegment, which passes the
            // caller's targets.
            ChatSegment segURL = new ChatSegment(nChatID, sChatName, nOperatorID, System.Guid.Empty, false, SegmentAction.WebPage, sWebPage, 0, 0, ChatAudio.Silent);
            Svc.LiveDataManager.OperatorSendingSegment(nAccountID, segURL);
            Svc.LiveDataManager.SetOperatorTypingStatus(nOperatorID, nChatID, false);
        }

        /// <summary>
        /// Deletes each chat independently in its own call, so one failure does not stop the rest.
        /// With IDs 4, 7 and 9 where 7 and 9 fail, chat 4 stays deleted and the method throws
        /// "Error deleting chats: 7, 9" after the loop.
        /// </summary>
        public void DeleteChats(Guid GuiGuid, int[] ChatIDs) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            SqlCommand cmd = new SqlCommand("sp_delete_chat");
            cmd.CommandType = CommandType.StoredProcedure;
            string sErrMsg = "";
            SqlParameter chatIDParam = cmd.Parameters.Add("@ChatID", System.Data.SqlDbType.Int);
            foreach (int chatID in ChatIDs) {
                try {
                    chatIDParam.Value = chatID;
                    Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
                } catch (Exception ex) {
                    Trace.WriteLine("WSM - DeleteChats() - Exception deleting chat ID: " + chatID + "\r\n" + ex.ToString());
                    if (sErrMsg.Length == 0) sErrMsg = "Error deleting chats: " + chatID;
                    else sErrMsg += ", " + chatID;
                }
            }
            if (sErrMsg.Length > 0) {
                throw new Exception(sErrMsg);
            }
        }

        /// <summary>
        /// Returns the survey of the requested type for a queue, or null when the site is not
        /// loaded in memory. The queue lookup result is indexed directly.
        /// </summary>
        public DataSet GetQueueSurvey(Guid GuiGuid, int siteID, int queueID, ChatSurveyType type) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            DataSet survey = null;
            SiteMgr smgr = Svc.LiveDataManager[siteID];
            if (smgr != null) {
                survey = smgr.GetChatQueue(queueID)[type];
            }
            return survey;
        }

        public ArrayList GetChatIDsFromBrowserCookie(Guid GuiGuid, Guid guidBrowserCookie) {
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            ArrayList aRet = null;
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            SqlCommand cmd = new SqlCommand("sp_get_chat_ids_from_browser_cookie");
            cmd.CommandType = CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmCookie = parms.Add("@BrowserCookie", SqlDbType.UniqueIdentifier);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmCookie.Value = guidBrowserCookie;
            parmErrMsg.Direction = ParameterDirection.Output;
            SqlDataAdapter sAdapter = new SqlDataAdapter(cmd);
            System.Data.DataSet retDS = new System.Data.DataSet();
            Svc.DataBaseAccessor.DataAdapterFill(sAdapter, retDS, false, System.Data.IsolationLevel.RepeatableRead);

            // Get error message if there was one.
            object objErr = parmErrMsg.Value;
            if (System.DBNull.Value != objErr)
                throw new System.Exception((string)objErr);

            if (retDS.Tables.Count == 1 && retDS.Tables[0].Rows.Count > 0) {
                aRet = new ArrayList();
                foreach (DataRow row in retDS.Tables[0].Rows)
                    aRet.Add((int)row[0]);
            }
            return aRet;
        }

        /// <summary>
        /// Looks up the ClientGui directly instead of calling VerifyClientGui, and throws the same
        /// not-logged-in message when the GUID is unknown. The result comes from the GUI's own
        /// staging call.
        /// </summary>
        public bool AddTempSurveyToChatQueue(Guid guiGuid, int siteID, int queueID, ChatSurveyType type, DataSet tempSurvey) {
            ClientGui gui = Svc.LiveDataManager.ClientGuiManager[guiGuid];
            if (gui == null) throw new Exception("Client Gui " + guiGuid + " is not logged in");
            return gui.AddTempSurveyToChatQueue(siteID, queueID, type, tempSurvey);
        }

        /// <summary>
        /// Removes the staged survey of the given type from the GUI's copy of the queue. It needs
        /// the session to be logged in, in the same way as AddTempSurveyToChatQueue.
        /// </summary>
        public void RemoveTempSurveyFromChatQueue(Guid GuiGuid, int siteID, int queueID, ChatSurveyType type) {
            ClientGui gui = Svc.LiveDataManager.ClientGuiManager[GuiGuid];
            if (gui == null) throw new Exception("Client Gui " + GuiGuid + " is not logged in");
            gui.RemoveTempSurveyFromChatQueue(siteID, queueID, type);
        }

        /// <summary>
        /// Stages the survey through the GUI and then writes it to the database with a callback
        /// obtained from the queue. The result is true only when all of these hold: the staging
        /// reported the survey saved, the site and the queue were found, and DBAccess completed.
        /// InvalidOperationException, ArgumentOutOfRangeException and SocketException are only
        /// traced and leave the result false. Any other exception propagates.
        /// </summary>
        public bool MakeTempSurveyLive(Guid guiGuid, int siteID, int queueID, ChatSurveyType chatSurveyType, DataSet tempSurvey) {
            bool bSuccess = false;
            ClientGui gui = Svc.LiveDataManager.ClientGuiManager[guiGuid];
            if (gui == null) throw new Exception("Client Gui " + guiGuid + " is not logged in");
            bool bIsSavedOnServer = gui.AddTempSurveyToChatQueue(siteID, queueID, chatSurveyType, tempSurvey);
            SiteMgr smgr = Svc.LiveDataManager[siteID];
            if (smgr != null) {
                if (bIsSavedOnServer) {
                    ChatQueue cq = smgr.GetChatQueue(queueID);
                    if (cq != null) {
                        // The queue builds the persistence object for this survey type with the
                        // server's SQL connection string. Its PersistCallback is then run through
                        // DBAccess.
                        PersistTempSurvey pTSobj = cq.GetTempSurveyPersistObject(chatSurveyType, Svc.ServerSettings.SqlConnectionString);
                        DBAccessor.DBAccessDelegate da = new DBAccessor.DBAccessDelegate(pTSobj.PersistCallback);
                        try {
                            Svc.DataBaseAccessor.DBAccess(da);
                            bSuccess = true;
                        } catch (InvalidOperationException e) {
                            Trace.WriteLine(string.Format("WebSvcMgr.MakeTempSurveyLive() - {0}", e));
                        } catch (ArgumentOutOfRangeException e) {
                            Trace.WriteLine(string.Format("WebSvcMgr.MakeTempSurveyLive() - {0}", e));
                        } catch (System.Net.Sockets.SocketException e) {
                            Trace.WriteLine(string.Format("WebSvcMgr.MakeTempSurveyLive() - {0}", e));
                        }
                    }
                }
            }
            return bSuccess;
        }

        // Instant Messaging
        public void SendIMSegment(Guid GuiGuid, int nAccountID, int nOpFromID, string sOpFromLogin,
                                  int nOpToID, string sMessage, SegmentAction action, bool bSenderStartedIM, DateTime dtTimestamp, ref int nIMID) {
            // Resolves the sending and receiving GUIs only for the IMSegment, IMAccept and
            // enumEndIM actions. Other actions reach the IM manager with both GUIs null. The
            // recipient is found through the target operator's ClientGuiGuid in the account's
            // OperatorManager.
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            ClientGui GuiFrom = null, GuiTo = null;
            Operator opTarget = null;
            if (SegmentAction.IMSegment == action || SegmentAction.IMAccept == action || SegmentAction.enumEndIM == action) {
                GuiFrom = Svc.LiveDataManager.ClientGuiManager[GuiGuid];
                OperatorManager OpMan = Svc.LiveDataManager.GetOperatorMgr(nAccountID);
                opTarget = OpMan[nOpToID];
                GuiTo = Svc.LiveDataManager.ClientGuiManager[opTarget.ClientGuiGuid];
            }
            IMManager im = Svc.LiveDataManager.IMMgr;
            // The same encode-then-line-break sequence used for chat messages, so IM text typed as
            // markup appears as text.
            sMessage = HttpUtility.HtmlEncode(sMessage);
            sMessage = ReplaceCRLF(sMessage);
            // nIMID is passed by reference, so a value the IM manager assigns is seen by the
            // caller after the call returns.
            im.SendIMSegment(GuiFrom, GuiTo, nOpFromID, sOpFromLogin, nOpToID, sMessage, action,
                              bSenderStartedIM, dtTimestamp, ref nIMID);
        }

        public void GetIMHistory(Guid GuiGuid, int nOpMeID, int nOpIMWithID, out DataSet dsHistory) {
            dsHistory = null;
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            SqlCommand cmd = new SqlCommand("sp_get_im_history");
            cmd.CommandType = CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmOpMeID = parms.Add("@OpMeID", SqlDbType.Int);
            SqlParameter parmOpIMWithID = parms.Add("@OpIMWithID", SqlDbType.Int);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmOpMeID.Value = nOpMeID;
            parmOpIMWithID.Value = nOpIMWithID;
            parmErrMsg.Direction = ParameterDirection.Output;
            SqlDataAdapter sAdapter = new SqlDataAdapter(cmd);
            dsHistory = new DataSet();
            Svc.DataBaseAccessor.DataAdapterFill(sAdapter, dsHistory, false, System.Data.IsolationLevel.RepeatableRead);
            // Get error message if there was one.
            object objErr = parmErrMsg.Value;
            if (System.DBNull.Value != objErr)
                throw new System.Exception((string)objErr);
            if (dsHistory.Tables.Count == 0)
                throw new System.Exception("No IM History with this user.");
            dsHistory.Tables[0].TableName = "IMHistory";
        }

        /// <summary>
        /// Builds one HTML history from several chats. Each chat is loaded through
        /// GetChatAndSurveys, which checks the session again. A chat that fails is counted instead
        /// of throwing, and empty formatted results add nothing. When chats failed, a note is put
        /// in front of the rest: with five IDs and two failures, the note reports 2 chats. If every
        /// chat fails, sHistory holds only the note, because adding a null string contributes
        /// nothing.
        /// </summary>
        public void GetMultipleChatsAndSurveys(Guid GuiGuid, TimeSpan tsLocalOffset, int[] ChatIDs, out string sHistory) {
            sHistory = null;
            Svc.LiveDataManager.VerifyClientGui(GuiGuid);
            int nErrorCount = 0;
            foreach (int nChatID in ChatIDs) {
                DataSet dsChat = null;
                try {
                    dsChat = GetChatAndSurveys(GuiGuid, nChatID);
                } catch (Exception) {
                    // nothing... will throw to dsChat==null handling code
                }
                if (dsChat == null) {
                    nErrorCount++;
                    continue;
                }
                // Each chat is formatted on its own with the caller's local time offset, and the
                // results are joined in the order the IDs were given.
                string sChat = FormatChat.ForDisplay(tsLocalOffset, dsChat, true);
                if (sChat != null && sChat.Length > 0) {
                    if (sHistory == null) sHistory = sChat;
                    else sHistory += sChat;
                }
            }

            if (nErrorCount > 0) {
                string msg = ChatSegment.FormatSystemSegment("NOTE: The server was unable to retreive " +
                                                            nErrorCount.ToString() + " chat" + ((1 == nErrorCount) ? "" : "s"));
                sHistory = "<HR color=\"#008080\" size=\"20\">" + msg + "<HR color=\"#008080\" size=\"20\">" + sHistory;
            }
        }

        #endregion

        #region license related

        /// <summary>
        /// Returns a new VelroRenLicense built from the current one, together with the lowest and
        /// highest license versions this server accepts.
        /// </summary>
        public void GetCurrentLicense(out VelroRenLicense lic, out int nMin, out int nMax) {
            lic = new VelroRenLicense(Svc.License);
            nMin = Svc.MinLicenseVersion;
            nMax = Svc.MaxLicenseVersion;
        }

        /// <summary>
        /// Installs a license in a fixed order: parse the bytes, check the version range, check the
        /// hardware, write the file, check whether a restart is needed, and finally swap
        /// Svc.License. Each failure is written to the event log with its own event ID before it is
        /// thrown. With a supported range of 2 to 3, a version 4 license is rejected as too new and
        /// nothing is written.
        /// </summary>
        public void InstallLicense(byte[] baData) {
            VelroRenLicenseReader reader = new VelroRenLicenseReader();
            VelroRenLicense newLic = null;
            try {
                newLic = reader.CreateLicenseFromData(baData);
            } catch (Exception ex) {
                string sMsg = "Error installing new VelroRen license:\r\n\r\n" + ex.Message;
                SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Error, (int)SmartEventLog.SmartEvents.LicenseInstallationError);
                throw;
            }
            // The version check runs before the hardware check and the file write, so a license
            // outside the range never replaces the stored file.
            if (newLic.LicenseVersion < Svc.MinLicenseVersion) {
                string sMsg = "License is too old to run on this verion of VelroRen.";
                SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Error, (int)SmartEventLog.SmartEvents.LicenseVersionError); throw new InvalidLicenseVersionException(sMsg);
            }
            if (newLic.LicenseVersion > Svc.MaxLicenseVersion) {
                string sMsg = "License is too new to run on this verion of VelroRen.";
                SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Error, (int)SmartEventLog.SmartEvents.LicenseVersionError);
                throw new InvalidLicenseVersionException(sMsg);
            }
            if (!VelroRenLicenseImplementation.ValidateLocalMacsAgainstLicense(newLic)) {
                string sMsg = "The hardware failed to validate against the new license.";
                SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Warning, (int)SmartEventLog.SmartEvents.LicenseRegistrationError);
                throw new FailedHardwareValidationException(sMsg);
            }
            try {
                WriteLicenseDataToFile(baData);
            } catch (Exception ex) {
                string sMsg = "Error installing new VelroRen license:\r\n\r\n" + ex.Message;
                SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Error, (int)SmartEventLog.SmartEvents.LicenseInstallationError);
                throw;
            }
            // This check runs after the file is written. When a restart is needed, the new license
            // is already on disk but Svc.License keeps the old one, and the exception tells the
            // caller to restart.
            if (VelroRenLicenseImplementation.RequiresServerRestart(Svc.License, newLic)) {
                string sMsg = "The new license requires VelroRen to restart before it will take effect.";
                SmartEventLog.WriteEntry("VelroRen", sMsg, EventLogEntryType.Warning, (int)SmartEventLog.SmartEvents.LicenseRegistrationError);
                throw new LicenseRequiresServerRestartException(sMsg);
            }
            // Only reached when no restart is needed, so the running service switches to the new
            // license immediately.
            Svc.License = newLic;
        }

        /// <summary>
        /// FileMode.Create overwrites any existing license file, and FileShare.None keeps other
        /// opens out while it is written. The finally block closes the writer and the stream when
        /// Write throws.
        /// </summary>
        private void WriteLicenseDataToFile(byte[] ba) {
            FileStream fs = null;
            BinaryWriter bw = null;
            try {
                fs = new FileStream(Svc.LicenseFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                bw = new BinaryWriter(fs);
                bw.Write(ba);
                bw.Close();
                fs.Close();
            } finally {
                if (bw != null) bw.Close();
                if (fs != null) fs.Close();
            }
        }

        #endregion

        #region Administration Methods

        /// <summary>
        /// Runs sp_authenticate_sys_admin and throws an ArgumentException naming userName when no
        /// result set comes back. Otherwise the result sets are returned as the procedure produced
        /// them, under default table names.
        /// </summary>
        public DataSet AuthenticateSysAdmin(string userName, string password) {
            SqlCommand cmdAuth = new SqlCommand("sp_authenticate_sys_admin");
            cmdAuth.CommandType = CommandType.StoredProcedure;
            SqlParameterCollection parms = cmdAuth.Parameters;
            SqlParameter parmOpLogin = parms.Add("@OperatorLogin", SqlDbType.VarChar, 256);
            SqlParameter parmOpPw = parms.Add("@OperatorPassword", SqlDbType.VarChar, 256);
            parmOpLogin.Value = userName;
            parmOpPw.Value = password;
            SqlDataAdapter authAdapter = new SqlDataAdapter(cmdAuth);
            DataSet ds = new DataSet();
            Svc.DataBaseAccessor.DataAdapterFill(authAdapter, ds, false, System.Data.IsolationLevel.Unspecified);
            if (ds.Tables.Count == 0) {
                throw new System.ArgumentException("Unable to find system administrator with that user name.", "userName");
            }
            return ds;
        }

        public string ModifyOperatorQueuePermissions(bool delete, int siteID, int queueID, int operatorID) {
            SqlCommand cmd = new SqlCommand("sp_modify_operator_queue_permissions");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmSiteID = parms.Add("@SiteID", SqlDbType.Int);
            SqlParameter parmQueueID = parms.Add("@QueueID", SqlDbType.Int);
            SqlParameter parmOperatorID = parms.Add("@OperatorID", SqlDbType.Int);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmDelete.Value = delete;
            parmSiteID.Value = siteID;
            parmQueueID.Value = queueID;
            parmOperatorID.Value = operatorID;
            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
            string sRet = null;
            if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
            return sRet;
        }

        public string ModifyOperatorSitePermissions(bool delete, int operatorID, int siteID, bool isSiteAdmin) {
            SqlCommand cmd = new SqlCommand("sp_modify_operator_site_permissions");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmOperatorID = parms.Add("@OperatorID", SqlDbType.Int);
            SqlParameter parmSiteID = parms.Add("@SiteID", SqlDbType.Int);
            SqlParameter parmIsSiteAdmin = parms.Add("@IsSiteAdmin", SqlDbType.Bit);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmDelete.Value = delete;
            parmOperatorID.Value = operatorID;
            parmSiteID.Value = siteID;
            parmIsSiteAdmin.Value = isSiteAdmin;
            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
            string sRet = null;
            if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
            return sRet;
        }

        public string ModifyOperator(bool delete, int accountID, int operatorID, string newName, string newPassword,
                                       bool isAccountAdmin, int maxSimultaneousChats) {
            SqlCommand cmd = new SqlCommand("sp_modify_operator");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmAccountID = parms.Add("@AccountID", SqlDbType.Int);
            SqlParameter parmOperatorID = parms.Add("@OperatorID", SqlDbType.Int);
            SqlParameter parmNewName = parms.Add("@NewName", SqlDbType.VarChar, 256);
            SqlParameter parmNewPassword = parms.Add("@NewPassword", SqlDbType.VarChar, 256);
            SqlParameter parmNewIsAccountAdmin = parms.Add("@NewIsAccountAdmin", SqlDbType.Bit);
            SqlParameter parmMaxSimultaneousChats = parms.Add("@MaxSimultaneousChats", SqlDbType.Int);
            SqlParameter parmNewOperatorID = parms.Add("@NewOperatorID", SqlDbType.Int);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmDelete.Value = delete;
            parmAccountID.Value = accountID;
            // 0 is sent as SQL NULL. That is how a new operator is told apart from an existing
            // one.
            parmOperatorID.Value = (operatorID == 0) ? System.DBNull.Value : (object)operatorID;
            parmNewName.Value = (newName != null) ? newName : (object)System.DBNull.Value;
            parmNewPassword.Value = (newPassword != null) ? newPassword : (object)System.DBNull.Value;
            parmNewIsAccountAdmin.Value = isAccountAdmin;
            parmMaxSimultaneousChats.Value = maxSimultaneousChats;
            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            parmNewOperatorID.Direction = System.Data.ParameterDirection.Output;
            OperatorManager mgr = Svc.LiveDataManager.GetOperatorMgr(accountID);
            // The account's OperatorManager is locked for both the database call and the in-memory
            // update, so other code that locks the same manager cannot run between them.
            // Monitor.Exit in the finally block matches this Enter only when a manager exists.
            if (mgr != null) Monitor.Enter(mgr);
            string sRet = null;
            try {
                Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
                if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
                else if (mgr != null) {
                    if (delete) {
                        // A deleted operator who is online has their GUI told through
                        // OperatorDeleted. One the manager does not hold is rebuilt as a
                        // placeholder with OfflineGivenPW, so the broadcast still reaches other
                        // GUIs.
                        Operator deletedOp = mgr.GetOperator(operatorID);
                        if (deletedOp != null) {
                            Guid guidClientGui = deletedOp.ClientGuiGuid;
                            ClientGui Gui = Svc.LiveDataManager.ClientGuiManager[guidClientGui];
                            if (Gui != null) {
                                Gui.OperatorDeleted();
                            }
                        } else {
                            deletedOp = new Operator(operatorID, false, accountID, mgr.AccountName, isAccountAdmin, "");
                            deletedOp.Availability = OperatorAvailability.OfflineGivenPW;
                        }
                        Svc.LiveDataManager.UpdateOperators(deletedOp);
                    } else if (operatorID == 0) {
                        // This is a new operator
                        int newOpID = (int)parmNewOperatorID.Value;
                        // The new operator starts Offline, and that state is broadcast so GUIs
                        // already connected can list them.
                        Operator opNew = new Operator(newOpID, false, accountID, mgr.AccountName, isAccountAdmin, newName);
                        opNew.Availability = OperatorAvailability.Offline;
                        Svc.LiveDataManager.UpdateOperators(opNew);
                    } else {
                        // For an existing operator that is in memory, the login name and
                        // account-admin flag are updated in place on the live object.
                        Operator op = mgr.GetOperator(operatorID);
                        if (op != null) {
                            op.OperatorLogin = newName;
                            op.IsAccountAdmin = isAccountAdmin;
                            ArrayList aOps = mgr.OnlineOperatorsForAccount(accountID);
                            foreach (Operator otherOp in aOps) {
                                ClientGui Gui = Svc.LiveDataManager.ClientGuiManager[otherOp.ClientGuiGuid];
                                if (Gui != null) {
                                }
                            }
                        }
                    }
                }
            } finally {
                if (mgr != null) Monitor.Exit(mgr);
            }
            return sRet;
        }

        /// <summary>
        /// Each image argument must be null or a byte[], because non-null values are cast to
        /// byte[]. The Image parameter size is that array's length, or 0 for null. A queueID of 0
        /// and every null name, email, image or description are sent as SQL NULL.
        /// </summary>
        public string ModifyQueue(bool delete, int siteID, int queueID, string newName, string email,
                                   object ImageOnline, string sImageOnline, object ImageAway, string sImageAway,
                                   object ImageBackIn5, string sImageBackIn5, object ImageLunch, string sImageLunch) {
            SqlCommand cmd = new SqlCommand("sp_modify_queue");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmSiteID = parms.Add("@SiteID", SqlDbType.Int);
            SqlParameter parmQueueID = parms.Add("@QueueID", SqlDbType.Int);
            SqlParameter parmNewName = parms.Add("@NewName", SqlDbType.VarChar, 256);
            SqlParameter parmEmail = parms.Add("@Email", SqlDbType.VarChar, 256);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            // A byte array of 2048 bytes declares a 2048-byte Image parameter, so the full image
            // is sent.
            SqlParameter parmImageOnline = parms.Add("@ImageOnline", SqlDbType.Image, (ImageOnline == null) ? 0 : ((byte[])ImageOnline).Length);
            SqlParameter parmImageAway = parms.Add("@ImageAway", SqlDbType.Image, (ImageAway == null) ? 0 : ((byte[])ImageAway).Length);
            SqlParameter parmImageBackIn5 = parms.Add("@ImageBackIn5", SqlDbType.Image, (ImageBackIn5 == null) ? 0 : ((byte[])ImageBackIn5).Length);
            SqlParameter parmImageLunch = parms.Add("@ImageLunch", SqlDbType.Image, (ImageLunch == null) ? 0 : ((byte[])ImageLunch).Length);
            SqlParameter parmImgOnD = parms.Add("@ImageOnlineDesc", SqlDbType.VarChar, 256);
            SqlParameter parmImgAwD = parms.Add("@ImageAwayDesc", SqlDbType.VarChar, 256);
            SqlParameter parmImgBIn5D = parms.Add("@ImageBackIn5Desc", SqlDbType.VarChar, 256);
            SqlParameter parmImgLunchD = parms.Add("@ImageLunchDesc", SqlDbType.VarChar, 256);
            parmDelete.Value = delete;
            parmSiteID.Value = siteID;
            parmQueueID.Value = (queueID == 0) ? System.DBNull.Value : (object)queueID;
            parmNewName.Value = (newName != null) ? newName : (object)System.DBNull.Value;
            parmEmail.Value = (email != null) ? email : (object)System.DBNull.Value;
            parmImageOnline.Value = (ImageOnline != null) ? (byte[])ImageOnline : (object)System.DBNull.Value;
            parmImageAway.Value = (ImageAway != null) ? (byte[])ImageAway : (object)System.DBNull.Value;
            parmImageBackIn5.Value = (ImageBackIn5 != null) ? (byte[])ImageBackIn5 : (object)System.DBNull.Value;
            parmImageLunch.Value = (ImageLunch != null) ? (byte[])ImageLunch : (object)System.DBNull.Value;
            parmImgOnD.Value = (sImageOnline != null) ? sImageOnline : (object)System.DBNull.Value;
            parmImgAwD.Value = (sImageAway != null) ? sImageAway : (object)System.DBNull.Value;
            parmImgBIn5D.Value = (sImageBackIn5 != null) ? sImageBackIn5 : (object)System.DBNull.Value;
            parmImgLunchD.Value = (sImageLunch != null) ? sImageLunch : (object)System.DBNull.Value;

            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
            string sRet = null;
            if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
            return sRet;
        }

        /// <summary>
        /// Reads the four queue images from the first row of the first table. Zero result sets
        /// throw ApplicationException. Zero rows or a DBNull image column also fail, with an index
        /// error or an invalid cast respectively.
        /// </summary>
        public void GetQueueImages(int queueID, out byte[] online, out byte[] backIn5, out byte[] outForLunch, out byte[] away) {
            SqlCommand cmd = new SqlCommand("sp_get_queue_images");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@QueueID", SqlDbType.Int);
            cmd.Parameters["@QueueID"].Value = queueID;
            SqlDataAdapter sAdapter = new SqlDataAdapter(cmd);
            DataSet myDataSet = new DataSet();
            Svc.DataBaseAccessor.DataAdapterFill(sAdapter, myDataSet, false, System.Data.IsolationLevel.Unspecified);
            if (myDataSet.Tables.Count == 0) {
                throw new System.ApplicationException("No queue images returned");
            }
            DataTable images = myDataSet.Tables[0];
            online = (byte[])images.Rows[0]["ImageOnline"];
            backIn5 = (byte[])images.Rows[0]["ImageBackIn5"];
            outForLunch = (byte[])images.Rows[0]["ImageLunch"];
            away = (byte[])images.Rows[0]["ImageAway"];
        }

        public string ModifySite(bool delete, int accountID, int siteID, string newName, string smtp) {
            SqlCommand cmd = new SqlCommand("sp_modify_site");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmAccountID = parms.Add("@AccountID", SqlDbType.Int);
            SqlParameter parmSiteID = parms.Add("@SiteID", SqlDbType.Int);
            SqlParameter parmNewName = parms.Add("@NewName", SqlDbType.VarChar, 256);
            SqlParameter parmSMTP = parms.Add("@SMTP", SqlDbType.VarChar, 256);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmDelete.Value = delete;
            parmAccountID.Value = accountID;
            parmSiteID.Value = (siteID == 0) ? System.DBNull.Value : (object)siteID;
            parmNewName.Value = (newName != null) ? newName : (object)System.DBNull.Value;
            parmSMTP.Value = (smtp != null) ? smtp : (object)System.DBNull.Value;
            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
            string sRet = null;
            if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
            return sRet;
        }

        /// <summary>
        /// The account is named by its current name rather than an ID. Null names are sent as SQL
        /// NULL.
        /// </summary>
        public string ModifyAccount(bool delete, string currentName, string newName) {
            SqlCommand cmd = new SqlCommand("sp_modify_account");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmCurrentName = parms.Add("@CurrentName", SqlDbType.VarChar, 256);
            SqlParameter parmNewName = parms.Add("@NewName", SqlDbType.VarChar, 256);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmDelete.Value = delete;
            parmCurrentName.Value = (currentName != null) ? currentName : (object)System.DBNull.Value;
            parmNewName.Value = (newName != null) ? newName : (object)System.DBNull.Value;
            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
            string sRet = null;
            if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
            return sRet;
        }

        public string ModifySysAdmin(bool delete, string currentName, string currentPassword, string newName,
                                       string newPassword) {
            SqlCommand cmd = new SqlCommand("sp_modify_sys_admin");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmCurUn = parms.Add("@CurrentUsername", SqlDbType.VarChar, 256);
            SqlParameter parmCurPw = parms.Add("@CurrentPassword", SqlDbType.VarChar, 256);
            SqlParameter parmNewUn = parms.Add("@NewUsername", SqlDbType.VarChar, 256);
            SqlParameter parmNewPw = parms.Add("@NewPassword", SqlDbType.VarChar, 256);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmDelete.Value = delete;
            parmCurUn.Value = (currentName != null) ? currentName : (object)System.DBNull.Value;
            parmCurPw.Value = (currentPassword != null) ? currentPassword : (object)System.DBNull.Value;
            parmNewUn.Value = (newName != null) ? newName : (object)System.DBNull.Value;
            parmNewPw.Value = (newPassword != null) ? newPassword : (object)System.DBNull.Value;
            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
            string sRet = null;
            if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
            return sRet;
        }

        /// <summary>
        /// Calls sp_modify_system_canned_response for an account-level response. A responseID of 0
        /// is sent as SQL NULL. The name and text parameters are both declared as 256 characters.
        /// </summary>
        public string ModifyAccountCannedResponse(bool delete, int responseID, int accountID, string responseName,
                                                     string responseText) {
            SqlCommand cmd = new SqlCommand("sp_modify_system_canned_response");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameterCollection parms = cmd.Parameters;
            SqlParameter parmDelete = parms.Add("@Delete", SqlDbType.Bit);
            SqlParameter parmResponseID = parms.Add("@ResponseID", SqlDbType.Int);
            SqlParameter parmAccountID = parms.Add("@AccountID", SqlDbType.Int);
            SqlParameter parmResponseName = parms.Add("@ResponseName", SqlDbType.VarChar, 256);
            SqlParameter parmResponseText = parms.Add("@ResponseText", SqlDbType.VarChar, 256);
            SqlParameter parmErrMsg = parms.Add("@ErrMsg", SqlDbType.VarChar, 256);
            parmErrMsg.Direction = System.Data.ParameterDirection.Output;
            parmDelete.Value = delete;
            parmResponseID.Value = (responseID == 0) ? System.DBNull.Value : (object)responseID;
            parmAccountID.Value = accountID;
            parmResponseName.Value = (responseName != null) ? responseName : (object)System.DBNull.Value;
            parmResponseText.Value = (responseText != null) ? responseText : (object)System.DBNull.Value;
            Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, System.Data.IsolationLevel.RepeatableRead);
            string sRet = null; if (System.DBNull.Value != parmErrMsg.Value) sRet = (string)parmErrMsg.Value;
            return sRet;
        }
        #endregion

        #region License Interface

        /// <summary>
        /// Lists the server's MAC addresses, one per line and each followed by CRLF. The result is
        /// an empty string when the collection is empty.
        /// </summary>
        public string GetRegistrationDataAsString() {
            // Pull all macs from this server and get the physical id.
            StringBuilder sb = new StringBuilder();
            StringCollection sc = VelroRenLicense.GetLocalMacAddresses(true, true);
            foreach (string s in sc)
                sb.Append(string.Format("{0}\r\n", s));
            return sb.ToString();
        }

        /// <summary>
        /// Returns the license object the service is currently using, the same one InstallLicense
        /// replaces.
        /// </summary>
        public VelroRenLicense GetLicenseObject() {
            return Svc.License;
        }
        #endregion

        #region Marshall Data

        /// <summary>
        /// Converts the queued activity into the tables a GUI reads, named sessions, pages,
        /// chatSegments, IMSegments, ChatDetails and LicenseTimeout. Each table is added only when
        /// its input is non-null and non-empty. The license table is added whenever the message is
        /// non-null, even if it is empty. With nothing pending, an empty dataset is returned. The
        /// GUI looks tables and columns up by these names.
        /// </summary>
        private DataSet ConvertSyncDataToDataSet(ArrayList sessions, ArrayList pages,
                                                  ArrayList chatSegments, ArrayList IMSegments, DictionaryEntry[] deVisitorsTyping, string licenseTimeout) {
            DataSet dsRet = new DataSet();
            if (sessions != null && sessions.Count > 0) {
                DataTable dt = new DataTable("sessions");
                dt.Columns.Add("siteID", typeof(int));
                dt.Columns.Add("sessionGuid", typeof(Guid));
                dt.Columns.Add("browserGuid", typeof(Guid));
                dt.Columns.Add("serverIP", typeof(string));
                dt.Columns.Add("clientIP", typeof(string));
                dt.Columns.Add("userAgent", typeof(string));
                dt.Columns.Add("hostName", typeof(string));
                dt.Columns.Add("sessionStartTime", typeof(long));
                dt.Columns.Add("monitorScreenRes", typeof(string));
                dt.Columns.Add("sessionState", typeof(int));
                dt.Columns.Add("lastUserActivity", typeof(long));

                foreach (SiteSession s in sessions) {
                    DataRow row = dt.NewRow();
                    // We need to create copies of any members that might change
                    // while we are looping through.
                    lock (s) {
                        row["siteID"] = s.SiteID;
                        row["sessionGuid"] = s.SessionGuid;
                        row["browserGuid"] = s.BrowserGuid;
                        row["clientIP"] = s.ClientIP;
                        row["userAgent"] = s.UserAgent;
                        row["hostName"] = s.ClientHostName;
                        // sessionStartTime holds the session's age, not its start time: a session
                        // that began 90 seconds ago is sent as 900,000,000 ticks. lastUserActivity
                        // is likewise the time elapsed since the last activity.
                        row["sessionStartTime"] = (DateTime.UtcNow - s.StartTime).Ticks;
                        row["sessionState"] = (int)s.SessionState;
                        row["monitorScreenRes"] = s.ScreenRes;
                        row["lastUserActivity"] = (DateTime.Now - s.LastUserActivity).Ticks;
                    }
                    dt.Rows.Add(row);
                }
                dsRet.Tables.Add(dt);
            }

            if (pages != null && pages.Count > 0) {
                DataTable dt = new DataTable("pages");
                dt.Columns.Add("sessionGuid", typeof(Guid));
                dt.Columns.Add("target", typeof(string));
                dt.Columns.Add("queryString", typeof(string));
                dt.Columns.Add("pageTitle", typeof(string));
                dt.Columns.Add("referer", typeof(string));
                dt.Columns.Add("cookies", typeof(string));

                foreach (SiteSessionPage ssp in pages) {
                    DataRow row = dt.NewRow();
                    // The sessionGuid column is filled from SessoinCookie, which links each page
                    // row to its row in the sessions table.
                    row["sessionGuid"] = ssp.SessoinCookie;
                    row["queryString"] = ssp.QueryString;
                    row["target"] = ssp.Target;
                    row["pageTitle"] = ssp.PageTitle;
                    row["referer"] = ssp.Referrer;
                    row["cookies"] = ssp.Cookies;
                    dt.Rows.Add(row);
                }
                dsRet.Tables.Add(dt);
            }

            if (chatSegments != null && chatSegments.Count > 0) {
                DataTable dt = new DataTable("chatSegments");
                int chatIDIndex, opIDIndex, sessCookieIndex, isPrivIndex, segActionIndex,
                    htmlTextIndex, tsIndex, targetOpIndex, targetQIndex, audioIndex,
                    iNameIndex, iStyleIndex;
                chatIDIndex = dt.Columns.Add("chatID", typeof(int)).Ordinal;
                opIDIndex = dt.Columns.Add("operatorID", typeof(int)).Ordinal;
                sessCookieIndex = dt.Columns.Add("sessionCookie", typeof(Guid)).Ordinal;
                isPrivIndex = dt.Columns.Add("private", typeof(bool)).Ordinal;
                segActionIndex = dt.Columns.Add("segmentAction", typeof(int)).Ordinal;
                htmlTextIndex = dt.Columns.Add("htmlText", typeof(string)).Ordinal;
                tsIndex = dt.Columns.Add("timestamp", typeof(DateTime)).Ordinal;
                targetOpIndex = dt.Columns.Add("targetOperatorID", typeof(int)).Ordinal;
                targetQIndex = dt.Columns.Add("targetQueue", typeof(int)).Ordinal;
                audioIndex = dt.Columns.Add("audio", typeof(int)).Ordinal;
                iNameIndex = dt.Columns.Add("chatName", typeof(string)).Ordinal;
                iStyleIndex = dt.Columns.Add("chatStyle", typeof(string)).Ordinal;

                string sChatStyle;
                foreach (ChatSegment seg in chatSegments) {
                    // A null or empty chat style is sent as an empty string.
                    if (seg.ChatStyle == null || seg.ChatStyle.Length == 0) sChatStyle = "";
                    else sChatStyle = seg.ChatStyle;
                    DataRow row = dt.NewRow();
                    row[chatIDIndex] = seg.ChatID;
                    row[opIDIndex] = seg.OperatorID;
                    row[sessCookieIndex] = seg.SessionCookie;
                    row[isPrivIndex] = seg.IsPrivate;
                    row[segActionIndex] = seg.SegmentAction;
                    row[htmlTextIndex] = seg.HtmlText;
                    row[tsIndex] = seg.Timestamp;
                    row[targetOpIndex] = seg.TargetOperatorID;
                    row[targetQIndex] = seg.TargetQueue;
                    row[audioIndex] = seg.Audio;
                    row[iNameIndex] = seg.ChatName;
                    row[iStyleIndex] = sChatStyle;
                    dt.Rows.Add(row);
                }
                dsRet.Tables.Add(dt);
            }

            if (IMSegments != null && IMSegments.Count > 0) {
                DataTable dt = new DataTable("IMSegments");
                int chatIDIndex, opFromIDIndex, opToIDIndex, segActionIndex, htmlTextIndex, tsIndex;
                chatIDIndex = dt.Columns.Add("IMID", typeof(int)).Ordinal;
                opFromIDIndex = dt.Columns.Add("opFromID", typeof(int)).Ordinal;
                opToIDIndex = dt.Columns.Add("opToID", typeof(int)).Ordinal;
                segActionIndex = dt.Columns.Add("segmentAction", typeof(int)).Ordinal;
                htmlTextIndex = dt.Columns.Add("htmlText", typeof(string)).Ordinal;
                tsIndex = dt.Columns.Add("timestamp", typeof(DateTime)).Ordinal;
                foreach (ChatSegment seg in IMSegments) {
                    // The array order must match the column order. IMID takes the segment's
                    // ChatID, opFromID its OperatorID, and opToID its TargetOperatorID.
                    dt.Rows.Add(new object[] { seg.ChatID, seg.OperatorID, seg.TargetOperatorID,
                                               seg.SegmentAction, seg.HtmlText, seg.Timestamp });
                }
                dsRet.Tables.Add(dt);
            }

            // Visitors typing is currently part of the ChatDetails table.
            if (deVisitorsTyping != null && deVisitorsTyping.Length > 0) {
                // Each entry's key must be an int chat ID and its value a bool, because both are
                // cast directly. Any other type throws InvalidCastException.
                DataTable dt = new DataTable("ChatDetails");
                int chatIDIndex, isTypingIndex;
                chatIDIndex = dt.Columns.Add("chatID", typeof(int)).Ordinal;
                isTypingIndex = dt.Columns.Add("aVisitorIsTyping", typeof(bool)).Ordinal;
                for (int i = 0; i < deVisitorsTyping.Length; i++) {
                    DataRow row = dt.NewRow();
                    row[chatIDIndex] = (int)deVisitorsTyping[i].Key;
                    row[isTypingIndex] = (bool)deVisitorsTyping[i].Value;
                    dt.Rows.Add(row);
                }
                dsRet.Tables.Add(dt);
            }

            if (licenseTimeout != null) {
                DataTable dt = new DataTable("LicenseTimeout");
                dt.Columns.Add("Message", typeof(string));
                // The table holds exactly one row with the license message text.
                dt.Rows.Add(new object[] { licenseTimeout });
                dsRet.Tables.Add(dt);
            }

            return dsRet;
        }

        #endregion

    }
}
