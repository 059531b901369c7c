/*
 * Holds the live state of one chat: its visitor sessions, its operators keyed by operator ID, its
 * survey forms keyed by survey type, the ordered list of chat segments and a small state machine.
 * The constructor picks the starting state from the form type, and the survey response methods
 * then copy the visitor's answers into the stored form through SyncForms. NewChatSegment is the
 * central path. It checks each incoming segment against the current state, adds or removes
 * operators, appends the segment, notifies operators through Svc.LiveDataManager and queues
 * non-private segments on every visitor session. OnDBAccess writes the chat, its survey answers
 * and its segments through stored procedures in one transaction. Shared collections are guarded by
 * their SyncRoot locks, and NewChatSegment takes them in the order operators, segments, visitors.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;

namespace FenvaLio.VelroRen.WinService {
	/// <summary>
	/// Chat - Contains all chat variables and data
	/// </summary>
	public sealed class Chat: IDBAccess {
	
		/// <summary>
		/// Builds a chat for one visitor session from a pre-chat or offline survey form. Any other
		/// survey type throws ArgumentException before the visitor is added or the form is stored.
		/// The heartbeat is stamped first, so LastHeartbeat is valid even if construction later
		/// throws.
		/// </summary>
		public Chat(int nAccountID, int nSiteID, SiteSession session, int nChatID, TimeSpan tsInitTimeout, int nQueueID, SurveyForm form) {

            m_dtLastHeartbeat = DateTime.UtcNow;
			
			m_nAccountID = nAccountID;
			m_nSiteID = nSiteID;
			m_nChatID = nChatID;
			m_nQueueID = nQueueID;

            // Default display name built from the ID; chat ID 42 gives "Chat 42". The ChatName
            // setter can later replace it with any non-empty string.
            m_sChatName = "Chat " + m_nChatID.ToString();

		    // The starting state decides which response method applies next. PreChatSurveyResponse
		    // moves WaitingForPrechatSurvey to WaitingForOperatorToAccept, and
		    // OfflineSurveyResponse moves WaitingForOfflineSurvey to WaitingToPersist.
		    if( ChatSurveyType.PreChat == form.SurveyType) {
                InternalState = ChatState.WaitingForPrechatSurvey;
            } else if( ChatSurveyType.Offline == form.SurveyType ) {
                InternalState = ChatState.WaitingForOfflineSurvey;
            } else {
                throw new ArgumentException("Starting chat with invalid form type: " + form.SurveyType.ToString(),
                    "form.SurveyType");
            }

			// This is the only assignment of m_ChatType in the class, so TypeOfChat is always
			// Standard.
			m_ChatType = ChatType.Standard;
            AddVisitor(session);

            // The result of form.Clone() is stored under its survey type, and SyncForms later
            // writes the returned answers into this stored object. ListDictionary.Add throws on a
            // duplicate key, but the dictionary is still empty at this point.
            m_htSurveyForm.Add(form.SurveyType, form.Clone());
	    }

        /// <summary>
        /// Finds the visitor session by its GUID and passes the typing flag to it for this chat. An
        /// unknown GUID is ignored without error, and only the first matching session is updated.
        /// </summary>
        public void VisitorIsTyping(Guid guidSession, bool bTyping) {

            lock (m_arVisitors.SyncRoot) {

                foreach (SiteSession session in m_arVisitors) {

                    if (session.SessionGuid == guidSession) {

                        session.VisitorTypingStatus( ChatID, bTyping );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the typing flag on the operator's container, which AreOperatorsTyping reads. An
        /// operator ID that is not in the chat is ignored.
        /// </summary>
        public void OperatorIsTyping(int nOperatorID, bool bTyping) {

            OperatorContainer opCon;

            lock (m_htOperators.SyncRoot) {

                opCon = m_htOperators[nOperatorID] as OperatorContainer;

                if (null != opCon) {
                    opCon.IsTyping = bTyping;
                }
            }
        }

        public void SetPersistSessionID( int nSessionID ) {

            m_nSessionID = nSessionID;
        }

        /// <summary>
        /// Membership is tested with ArrayList.Contains, which compares through the session's
        /// Equals method, under the visitors lock.
        /// </summary>
        public bool IsVisitorInChat( SiteSession session ) {

            bool bInChat = false;
            lock( m_arVisitors.SyncRoot ) {

                bInChat = m_arVisitors.Contains(session);
            }

            return bInChat;
        }

        /// <summary>
        /// Keys of m_htOperators are operator IDs, so this is a key lookup.
        /// </summary>
        public bool IsOperatorInChat( int nOperatorID ) {

            bool bInChat = false;

            lock( m_htOperators.SyncRoot ) {

                bInChat = m_htOperators.Contains(nOperatorID);
            }

            return bInChat;
        }

        /// <summary>
        /// The interface entry point passes no connection, so OnDBAccess opens, commits and closes
        /// its own connection and transaction.
        /// </summary>
        void IDBAccess.OnDBAccess() {
            this.OnDBAccess(null, null);
        }
        
        public void OnDBAccess(SqlConnection conn, SqlTransaction transaction) {

            bool bWeOpenedDBConnection = false;
            bool bCommittedTransaction = false;

            try {
                //
                //  If we aren't passed a DB connection and transaction
                //  then we need to open them and save them out
                //
                if( null == conn ) {
                    // This flag marks that this method owns the connection. The commit and the
                    // cleanup in finally act only when it is set.
                    bWeOpenedDBConnection = true;
                    conn = new SqlConnection(Svc.ServerSettings.SqlConnectionString);
                    conn.Open();
                    transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead);
                }

                //
                //  Save the Chat needs to be persisted
                //
                object objChatID = null;

                SqlCommand cmdSaveChat = conn.CreateCommand();
                cmdSaveChat.Transaction = transaction;
                cmdSaveChat.CommandType = CommandType.StoredProcedure;
                cmdSaveChat.CommandText = "sp_add_chat";
                cmdSaveChat.Parameters.Add("@SiteID", SqlDbType.Int);
                cmdSaveChat.Parameters.Add("@StartTime", SqlDbType.DateTime);
                cmdSaveChat.Parameters.Add("@EndTime", SqlDbType.DateTime);
                cmdSaveChat.Parameters.Add("@ChatName", SqlDbType.VarChar);
                cmdSaveChat.Parameters.Add("@QueueID", SqlDbType.Int);
                cmdSaveChat.Parameters.Add("@AcceptingOperatorID", SqlDbType.Int);
                cmdSaveChat.Parameters.Add("@TypeOfChat", SqlDbType.Int);
                cmdSaveChat.Parameters.Add("@ChatID", SqlDbType.Int);
                cmdSaveChat.Parameters["@SiteID"].Value = this.SiteID;
                // DateTime.MinValue is used as "no value" and is written as NULL. EndTime returns
                // MinValue when the chat has no segments yet.
                cmdSaveChat.Parameters["@StartTime"].Value =
                    (DateTime.MinValue == this.StartTime ? DBNull.Value : (object)this.StartTime);
                cmdSaveChat.Parameters["@EndTime"].Value =
                    (DateTime.MinValue == this.EndTime ? DBNull.Value : (object)this.EndTime);
                cmdSaveChat.Parameters["@ChatName"].Value = this.ChatName;
                cmdSaveChat.Parameters["@QueueID"].Value = this.QueueID;
                // Writes NULL when no operator has ever been added to the chat.
                cmdSaveChat.Parameters["@AcceptingOperatorID"].Value =
                    (null == this.AcceptingOperator ? DBNull.Value : (object)this.AcceptingOperator.OperatorID);
                cmdSaveChat.Parameters["@TypeOfChat"].Value = this.TypeOfChat;
                cmdSaveChat.Parameters["@ChatID"].Direction = ParameterDirection.Output;
                cmdSaveChat.ExecuteNonQuery();
                // The ID assigned by sp_add_chat is read back, and that value, not m_nChatID, is
                // written as @ChatID on every survey and segment row below.
                objChatID = cmdSaveChat.Parameters["@ChatID"].Value;

                //
                //  Save out the survey result items
                //
                SqlCommand cmdSaveSurvey = conn.CreateCommand();
                cmdSaveSurvey.Transaction = transaction;
                cmdSaveSurvey.CommandType = CommandType.StoredProcedure;
                cmdSaveSurvey.CommandText = "sp_add_survey_response_item";
                cmdSaveSurvey.Parameters.Add("@ChatID", SqlDbType.Int);
                cmdSaveSurvey.Parameters.Add("@SurveyType", SqlDbType.Int);
                cmdSaveSurvey.Parameters.Add("@FieldType", SqlDbType.Int);
                cmdSaveSurvey.Parameters.Add("@SurveyItemID", SqlDbType.Int);
                cmdSaveSurvey.Parameters.Add("@CheckBoxID", SqlDbType.Int);
                cmdSaveSurvey.Parameters.Add("@RadioButtonID", SqlDbType.Int);
                cmdSaveSurvey.Parameters.Add("@DropDownOrListID", SqlDbType.Int);
                cmdSaveSurvey.Parameters.Add("@Data", SqlDbType.VarChar);


                // Parameter positions are looked up once, so the per-item loop below can index
                // parameters by position. The command is reused for every row, and parameter
                // values stay on it between ExecuteNonQuery calls until they are assigned again.
                int nChatIDOrdinal = cmdSaveSurvey.Parameters.IndexOf("@ChatID");
                int nSurveyTypeOrdinal = cmdSaveSurvey.Parameters.IndexOf("@SurveyType");
                int nFieldTypeOrdinal = cmdSaveSurvey.Parameters.IndexOf("@FieldType");
                int nSurveyItemIDOrdinal = cmdSaveSurvey.Parameters.IndexOf("@SurveyItemID");
                int nCheckBoxIDOrdinal = cmdSaveSurvey.Parameters.IndexOf("@CheckBoxID");
                int nRadioButtonIDOrdinal = cmdSaveSurvey.Parameters.IndexOf("@RadioButtonID");
                int nDropDownOrListIDOrdinal = cmdSaveSurvey.Parameters.IndexOf("@DropDownOrListID");
                int nDataOrdinal = cmdSaveSurvey.Parameters.IndexOf("@Data");

                // Every form stored in m_htSurveyForm is written. That includes the form from the
                // constructor and any form later fetched through GetSurvey. Each row is tagged
                // with its form's survey type, and items whose type matches no branch below are
                // skipped.
                foreach( DictionaryEntry entry in m_htSurveyForm ) {

                    SurveyForm form = entry.Value as SurveyForm;

                    foreach( object formItem in form.SurveyFormItems ) {

                        //
                        //  Handle the most common form items
                        //  check box, radio button, text box, text area
                        //
                        if( formItem is SurveyForm.SurveyLabel ) {
                            //
                            //  Save out the label
                            //
                            SurveyForm.SurveyLabel lbl = formItem as SurveyForm.SurveyLabel;

                            // A label is written as one row keyed by its DatabaseID, with the
                            // choice columns and Data left NULL.
                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = lbl.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = lbl.DatabaseID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDropDownOrListIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value = DBNull.Value;

                            cmdSaveSurvey.ExecuteNonQuery();

                        }
                        else if( formItem is SurveyForm.SurveyTextBox ) {
                            //
                            //  Save out the text box
                            //
                            SurveyForm.SurveyTextBox txt = formItem as SurveyForm.SurveyTextBox;

                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = txt.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = txt.DatabaseID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDropDownOrListIDOrdinal].Value = DBNull.Value;
                            // Text answers go into @Data as given, so an unanswered text box
                            // writes whatever its Value holds.
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value = txt.Value;

                            cmdSaveSurvey.ExecuteNonQuery();

                        }
                        else if( formItem is SurveyForm.SurveyTextArea ) {
                            //
                            //  Save out the text area
                            //
                            SurveyForm.SurveyTextArea ta = formItem as SurveyForm.SurveyTextArea;

                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = ta.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = ta.DatabaseID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDropDownOrListIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value = ta.Value;

                            cmdSaveSurvey.ExecuteNonQuery();
                        }
                        else if( formItem is SurveyForm.SurveyCheckBox ) {
                            //
                            //  Save out the check box
                            //
                            SurveyForm.SurveyCheckBox chk = formItem as SurveyForm.SurveyCheckBox;

                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = chk.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = chk.DatabaseID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDropDownOrListIDOrdinal].Value = DBNull.Value;
                            // A check box writes the literal "selected" when checked and NULL when
                            // it is not, so an unchecked box still produces a row.
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value =
                                (chk.Checked ? (object)"selected" : (object)DBNull.Value);

                            cmdSaveSurvey.ExecuteNonQuery();
                        }
                        else if( formItem is SurveyForm.SurveyRadioButtonGroup ) {
                            //
                            //  The group itself is just a label
                            //
                            SurveyForm.SurveyRadioButtonGroup grp = formItem as SurveyForm.SurveyRadioButtonGroup;

                            // The group row is keyed by grp.ID rather than a DatabaseID. Each
                            // button then gets its own row with SurveyItemID NULL and its
                            // RadioButtonID set, so a group of three buttons writes four rows.
                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = grp.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = grp.ID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value = DBNull.Value;

                            cmdSaveSurvey.ExecuteNonQuery();

                            //
                            //  Each radio element is one row in our database
                            //
                            foreach( object radio in grp.Buttons ) {

                                SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton radioButton =
                                    radio as SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton;

                                cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                                cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                                cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = radioButton.TypeEnumValue;
                                // The button rows are told apart from the group row by a NULL
                                // SurveyItemID and a filled RadioButtonID. Only the selected
                                // button carries "selected" in Data.
                                cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = DBNull.Value;
                                cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = radioButton.DatabaseID;
                                cmdSaveSurvey.Parameters[nDataOrdinal].Value =
                                    (radioButton.Checked ? (object)"selected" : (object)DBNull.Value);

                                cmdSaveSurvey.ExecuteNonQuery();
                            }
                        }
                        else if( formItem is SurveyForm.SurveyCheckBoxGroup ) {
                            //
                            //  The group itself is just a label
                            //
                            SurveyForm.SurveyCheckBoxGroup grp = formItem as SurveyForm.SurveyCheckBoxGroup;

                            // Check box groups follow the radio pattern. One row is written for
                            // the group keyed by grp.ID, then one row per box with SurveyItemID
                            // NULL and CheckBoxID set. A group of two boxes with the second
                            // checked writes three rows, and only the last carries "selected".
                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = grp.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = grp.ID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDropDownOrListIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value = DBNull.Value;

                            cmdSaveSurvey.ExecuteNonQuery();

                            //
                            //  Each check box element is one row in our database
                            //
                            foreach( object chk in grp.CheckBoxes ) {

                                SurveyForm.SurveyCheckBox checkBox = chk as SurveyForm.SurveyCheckBox;

                                cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                                cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                                cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = checkBox.TypeEnumValue;
                                cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = DBNull.Value;
                                cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = checkBox.DatabaseID;
                                cmdSaveSurvey.Parameters[nDataOrdinal].Value =
                                    (checkBox.Checked ? (object)"selected" : (object)DBNull.Value);

                                cmdSaveSurvey.ExecuteNonQuery();
                            }
                        }
                        else if( formItem is SurveyForm.SurveyVisitorName ) {

                            //
                            //  Save out the visitor name
                            //
                            SurveyForm.SurveyVisitorName vn = formItem as SurveyForm.SurveyVisitorName;

                            // The visitor name and e-mail address are written like text boxes,
                            // with their answer in @Data.
                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = vn.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = vn.DatabaseID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDropDownOrListIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value = vn.Value;

                            cmdSaveSurvey.ExecuteNonQuery();

                        }
                        else if( formItem is SurveyForm.SurveyVisitorEmailAddress ) {

                            //
                            //  Save out the visitor e-mail address
                            //
                            SurveyForm.SurveyVisitorEmailAddress vea = formItem as SurveyForm.SurveyVisitorEmailAddress;

                            cmdSaveSurvey.Parameters[nChatIDOrdinal].Value = objChatID;
                            cmdSaveSurvey.Parameters[nSurveyTypeOrdinal].Value = form.SurveyType;
                            cmdSaveSurvey.Parameters[nFieldTypeOrdinal].Value = vea.TypeEnumValue;
                            cmdSaveSurvey.Parameters[nSurveyItemIDOrdinal].Value = vea.DatabaseID;
                            cmdSaveSurvey.Parameters[nCheckBoxIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nRadioButtonIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDropDownOrListIDOrdinal].Value = DBNull.Value;
                            cmdSaveSurvey.Parameters[nDataOrdinal].Value = vea.Value;

                            cmdSaveSurvey.ExecuteNonQuery();
                        }
                    }
                }

                // Writes one sp_add_chat_segment row per chat segment, in the order the segments
                // were added.
                SqlCommand cmdSaveCS = conn.CreateCommand();
                cmdSaveCS.Transaction = transaction;
                cmdSaveCS.CommandType = CommandType.StoredProcedure;
                cmdSaveCS.CommandText = "sp_add_chat_segment";
                cmdSaveCS.Parameters.Add("@ChatID", SqlDbType.Int);
                cmdSaveCS.Parameters.Add("@OperatorID", SqlDbType.Int);
                cmdSaveCS.Parameters.Add("@SessionID", SqlDbType.Int);
                cmdSaveCS.Parameters.Add("@Private", SqlDbType.Bit);
                cmdSaveCS.Parameters.Add("@ChatActionID", SqlDbType.Int);
                cmdSaveCS.Parameters.Add("@Text", SqlDbType.VarChar);
                cmdSaveCS.Parameters.Add("@SegTime", SqlDbType.DateTime);
                cmdSaveCS.Parameters.Add("@TargetOperatorID", SqlDbType.Int);
                cmdSaveCS.Parameters.Add("@TargetQueueID", SqlDbType.Int);

                // The chat ID is the same for every segment row, so it is set once outside the
                // loop.
                cmdSaveCS.Parameters["@ChatID"].Value = objChatID;

                foreach( ChatSegment cs in this.ChatSegments ) {
                    // A segment with OperatorID above 0 is stored against that operator with a
                    // NULL session. Any other segment, such as a visitor or system line, is stored
                    // against the chat's persisted SessionID instead.
                    cmdSaveCS.Parameters["@OperatorID"].Value = (cs.OperatorID > 0 ? (object)cs.OperatorID : DBNull.Value);
                    cmdSaveCS.Parameters["@SessionID"].Value = (cs.OperatorID > 0 ? DBNull.Value : (object)this.SessionID);
                    cmdSaveCS.Parameters["@Private"].Value = cs.IsPrivate;
                    cmdSaveCS.Parameters["@ChatActionID"].Value = (int)cs.SegmentAction;
                    cmdSaveCS.Parameters["@Text"].Value = cs.HtmlText;
                    cmdSaveCS.Parameters["@SegTime"].Value = cs.Timestamp;
                    // Target IDs of 0 or less are written as NULL. RemoveOperatorIfInChat, for
                    // example, builds its Leave segment with -1 for both targets.
                    cmdSaveCS.Parameters["@TargetOperatorID"].Value = (cs.TargetOperatorID > 0 ? (object)cs.TargetOperatorID : DBNull.Value);
                    cmdSaveCS.Parameters["@TargetQueueID"].Value = (cs.TargetQueue > 0 ? (object)cs.TargetQueue : DBNull.Value);
                    cmdSaveCS.ExecuteNonQuery();
                }

                //
                //  Commit the transaction only if we opened the connection and transaction
                //
                if( bWeOpenedDBConnection ) {

                    // The commit runs only on the owned transaction. Setting bCommittedTransaction
                    // right after it tells the finally block not to roll back work that has
                    // already been committed.
                    transaction.Commit();
                    bCommittedTransaction = true;
                }

            }

            finally {

                // Cleanup runs only for a connection this method opened. Any exception from the
                // commands still propagates to the caller after the rollback and close.
                if( bWeOpenedDBConnection && null != conn ) {

                    if( null != transaction ) {
                        //  
                        //  We had a bug with open transactions and during testing it 
                        //  was determined that we needed to commit / rollback the 
                        //  transaction before closing the connection
                        //
                        if( false == bCommittedTransaction ) {
                            transaction.Rollback();
                        }
                        transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                        transaction.Commit();
                    }
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The chat-level heartbeat is refreshed on every call, even when no visitor matches the
        /// GUID. Only the matching session's own heartbeat is reported.
        /// </summary>
        public void ReportChatHeartBeat(Guid guidSession) {

            m_dtLastHeartbeat = DateTime.UtcNow;

            lock( m_arVisitors.SyncRoot ) {

                foreach( SiteSession session in m_arVisitors ) {

                    if( session.SessionGuid == guidSession ) {

                        session.ReportSessionHeartBeat();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// With bPersist false nothing happens. With true, every visitor session still in the chat
        /// gets this chat queued through AddChatForPersistance, under the visitors lock.
        /// </summary>
        public void DeactiveteChat( bool bPersist ) {

            lock( m_arVisitors.SyncRoot ) {
                //
                //  Tell all visitors to persist this chat
                //
                if( bPersist ) {
                    foreach( SiteSession session in m_arVisitors ) {
                        session.AddChatForPersistance(this);
                    }
                }
    		}
        }

        /// <summary>
        /// Returns whatever the matching session hands back for the given chat ID. The result is
        /// null when no session with that GUID is in this chat.
        /// </summary>
        public ChatSegment[] DespoolVisitorChatSegments(int nChatID, Guid guidSession) {
            ChatSegment[] array = null;
            lock( m_arVisitors.SyncRoot ) {
                //
                //  Find the corresponding session
                //
                foreach( SiteSession session in m_arVisitors ) {

                    if (session.SessionGuid == guidSession) {

                        array = session.DespoolChatSegments(nChatID);
                        break;
                    }
                }

            }

            return array;
        }

        /// <summary>
        /// Returns 0 both when the session is not found and when it has nothing pending for the
        /// chat, so callers cannot tell these cases apart.
        /// </summary>
        public int VisitorChatSegmentsPending(Guid guidSession, int nChatID) {

            int nChatSegmentsPending = 0;

            lock( m_arVisitors.SyncRoot ) {
                //  Find the corresponding session and ask it how many segs are pending
                foreach( SiteSession session in m_arVisitors ) {

                    if( session.SessionGuid == guidSession ) {

                        nChatSegmentsPending = session.ChatSegmentsPending(nChatID);
                        break;
                    }
                }

            }

            return nChatSegmentsPending;
        }

        public string GetVisitorName(Guid guidSession) {

            string sVisitorName;

            lock( m_sChatStyle ) {

                sVisitorName = m_sChatName;
            }

            return sVisitorName;
        }
 
        /// <summary>
        /// Returns the index ArrayList.Add assigns. Duplicates are not checked, so adding the same
        /// session twice stores it twice.
        /// </summary>
        public int AddVisitor( SiteSession session ) {

            int nIndex = 0;
            lock( m_arVisitors.SyncRoot ) {
                nIndex = m_arVisitors.Add(session);
            }

            return nIndex;
        }

 		/// <summary>
 		/// Removes only the first session with the GUID and returns how many visitors remain. An
 		/// unknown GUID is only traced, and the unchanged count is returned.
 		/// </summary>
 		public int RemoveVisitor( Guid guidSession ) {

            int nCount = 0;
            lock( m_arVisitors.SyncRoot ) {

                SiteSession sessionFound = null;

                foreach( SiteSession session in m_arVisitors ) {

                    if( session.SessionGuid == guidSession ) {

                        sessionFound = session;
                        break;
                    }
                }

                if( null == sessionFound ) {
                    Trace.WriteLine("Chat.RemoveVisitor() - ERROR - Session " + guidSession.ToString() +
                        " was not found", "guidSession");
                }
                else {
                    Trace.WriteLine("Removing visitor " + guidSession.ToString() + 
                        " from chat " + this.ChatName);
                    m_arVisitors.Remove(sessionFound);
                }

                nCount = m_arVisitors.Count;
            }

            return nCount;
        }

        /// <summary>
        /// Adds the operator under its ID, or throws ArgumentException if that ID is already
        /// present. When the chat is waiting for an operator to accept, this add moves it to
        /// ReadyForSegments. The first operator ever added becomes the accepting operator and stays
        /// so after leaving.
        /// </summary>
        public void AddOperator( Operator op, bool bRing ) {
            lock( m_htOperators.SyncRoot ) {

                if( m_htOperators.Contains(op.OperatorID) ) {
                    throw new ArgumentException("Operator " + op.OperatorID + 
                        " was already added", "op.OperatorID");
                }

                if( ChatState.WaitingForOperatorToAccept == this.InternalState ) {
                    this.InternalState = ChatState.ReadyForSegments;
                }

                m_htOperators.Add( op.OperatorID, 
                    new OperatorContainer( op ) );

                Trace.WriteLine(String.Format("Adding operator {0} ({1}) to chat {2}",
                    op.OperatorLogin, 
                    op.Timestamp, this.ChatName));

                // Only the first add sets this, so ChatAcceptedBy keeps naming that operator after
                // transfers or removal.
                if( null == m_AcceptingOperator ) {
                    m_AcceptingOperator = op;
                }

            }
        }
        
        /// <summary>
        /// Does not remove the operator directly. It builds a Leave segment with an empty session
        /// cookie and sends it through NewChatSegment. The Leave handling there removes the
        /// operator and, if it was the last one, adds a system line. NewChatSegment throws unless
        /// the chat is in ReadyForSegments, or in XfrRequestMade and the operator is the one who
        /// asked for the transfer. Both methods lock m_htOperators, and Monitor locks are
        /// re-entrant, so this nesting is allowed.
        /// </summary>
        public void RemoveOperatorIfInChat(Operator op) {
            lock( m_htOperators.SyncRoot ) {

                //  Make sure this op is in the chat
                if( m_htOperators.Contains(op.OperatorID) ) {
            
                    ChatSegment seg = new ChatSegment(this.ChatID, this.ChatName,
                        op.OperatorID, Guid.Empty, false, SegmentAction.Leave,
                        ChatSegment.FormatSystemSegment(op.OperatorLogin + " was removed from the chat."),
                        -1, -1, ChatAudio.None);

                    //  Make sure his/her typing icon goes away
                    this.OperatorIsTyping(op.OperatorID, false);

                    this.NewChatSegment(op, seg);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException when the operator is not in the chat, and otherwise returns how
        /// many operators remain. The Leave handling treats a return of 0 as the chat losing its
        /// last operator.
        /// </summary>
        public int RemoveOperator( Operator op ) {

            int nCount = 0;

            lock( m_htOperators.SyncRoot ) {

                if( false == m_htOperators.Contains(op.OperatorID) ) {
                    throw new ArgumentException("Operator " + op.OperatorID +
                        " was not found", "op.OperatorID");
                }

                Trace.WriteLine(String.Format("Removing operator {0} ({1}) to chat {2}",
                   op.OperatorLogin,
                   op.Timestamp, this.ChatName));

                m_htOperators.Remove(op.OperatorID);

                nCount = m_htOperators.Count;
            }
 
            return nCount;
        }

        /// <summary>
        /// Same as the two-argument overload with fetching from the queue allowed.
        /// </summary>
        public SurveyForm GetSurvey( ChatSurveyType type ) {

            return GetSurvey(type, /*bGetFromQueueIfNeeded*/ true);
        }


        /// <summary>
        /// Returns the form stored for this survey type. When none is stored and fetching is
        /// allowed, the form is taken from the queue and cached. The result is null when the form
        /// is missing and fetching is off, or when the queue has no form of that type.
        /// </summary>
        public SurveyForm GetSurvey( ChatSurveyType type, bool bGetFromQueueIfNeeded ) {

            SurveyForm form;

            lock( m_htSurveyForm.SyncRoot ) {

                form = m_htSurveyForm[type] as SurveyForm;

                if( null == form ) {

                    if( bGetFromQueueIfNeeded ) {
                        //
                        //  Okay, we need to get it from the Queue
                        //  and then store it in our htable
                        //
                        form = Svc.LiveDataManager.GetSurveyFromQueue( this.m_nSiteID, this.m_nQueueID, type );
                        // Add throws if the key exists. This is reached only when the lookup found
                        // no usable form, so the key is normally absent. A null from the queue is
                        // not stored, so the next lookup asks the queue again.
                        if( null != form ) {
                            m_htSurveyForm.Add(type, form);
                        }
                    }
                }
            }

            return form;
        }

        /// <summary>
        /// Accepts the visitor's pre-chat answers, or throws for any other form type. The state
        /// moves to WaitingForOperatorToAccept before SyncForms runs, so a mismatch that makes
        /// SyncForms throw leaves the state already changed. The method then builds the answer
        /// table for operators, prefixes the first segment with a chat-name line and sends it
        /// through NewChatSegment.
        /// </summary>
        public void PreChatSurveyResponse( SurveyForm form, ChatSegment seg ) {

            if( ChatSurveyType.PreChat != form.SurveyType ) {
                throw new ArgumentException("Expecting pre-chat form and received form type: " +
                    form.SurveyType.ToString(), "form.SurveyType");
            }

            this.InternalState = ChatState.WaitingForOperatorToAccept;

            SyncForms( form );

            //
            //  Build a table of the survey responses
            //
            DataTable dtSurveys = new DataTable();

            DataColumnCollection cols = dtSurveys.Columns;
            int nChatIDCol = cols.Add("ChatID", typeof(Int32)).Ordinal;
            int nSurveyTypeCol = cols.Add("SurveyType", typeof(Int32)).Ordinal;
            int nFieldTypeCol = cols.Add("FieldType", typeof(Int32)).Ordinal;
            int nLableCol  = cols.Add("SurveyItemLabel", typeof(System.String)).Ordinal;
            int nCheckBoxCol = cols.Add("CheckBoxLabel", typeof(System.String)).Ordinal;
            int nRadioButtonCol = cols.Add("RadioButtonLabel", typeof(System.String)).Ordinal;
            int nDataCol = cols.Add("Data", typeof(System.String)).Ordinal;

            int nSurveyType = (int)form.SurveyType;

            foreach (object formItem in form.SurveyFormItems) {

                // A row is created for every item but added only inside a matching branch, so
                // items of any other type produce no row.
                DataRow row = dtSurveys.NewRow();

                // Only the first row per item gets ChatID here. Child rows for group members set
                // it again after creating their own row.
                row[nChatIDCol] = this.ChatID;

                //
                //  Handle the most common form items
                //  check box, radio button, text box, text area
                //
                if (formItem is SurveyForm.SurveyLabel) {
                    //
                    //  Save out the label
                    //
                    SurveyForm.SurveyLabel lbl = formItem as SurveyForm.SurveyLabel;
                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = lbl.TypeEnumValue;
                    row[nLableCol] = lbl.Value;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = DBNull.Value;
	                dtSurveys.Rows.Add(row);
                }
                else if (formItem is SurveyForm.SurveyCheckBox) {
                    //
                    //  Save out the check box
                    //
                    SurveyForm.SurveyCheckBox chk = formItem as SurveyForm.SurveyCheckBox;
                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = chk.TypeEnumValue;
                    row[nLableCol] = chk.Label;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = (chk.Checked ? (object)"selected" : (object)DBNull.Value);
	                dtSurveys.Rows.Add(row);
                }
                else if (formItem is SurveyForm.SurveyCheckBoxGroup) {
                    //
                    //  The group itself is just a label
                    //
                    SurveyForm.SurveyCheckBoxGroup grp = formItem as SurveyForm.SurveyCheckBoxGroup;

                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = grp.TypeEnumValue;
                    // The group's label goes in SurveyItemLabel, and each child row leaves that
                    // column NULL and puts its own label in CheckBoxLabel. A group labelled
                    // "Topics" with two boxes, the second checked, gives three rows, and only the
                    // last has "selected" in Data.
                    row[nLableCol] = grp.GroupLabel;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = DBNull.Value;
                    dtSurveys.Rows.Add(row);

                    //
                    //  Each check box element is one row in our database
                    //
                    foreach( object chk in grp.CheckBoxes ) {

                        row = dtSurveys.NewRow();

                        SurveyForm.SurveyCheckBox checkBox = chk as SurveyForm.SurveyCheckBox;

                        row[nChatIDCol] = this.ChatID;
                        row[nSurveyTypeCol] = nSurveyType;
                        row[nFieldTypeCol] = checkBox.TypeEnumValue;
                        row[nLableCol] = DBNull.Value;
                        row[nCheckBoxCol] = checkBox.Label;
                        row[nRadioButtonCol] = DBNull.Value;
                        row[nDataCol] =
                            (checkBox.Checked ? (object)"selected" : (object)DBNull.Value);

	                    dtSurveys.Rows.Add(row);
                    }
                }
                else if( formItem is SurveyForm.SurveyTextBox ) {
                    //
                    //  Save out the text box
                    //
                    SurveyForm.SurveyTextBox txt = formItem as SurveyForm.SurveyTextBox;
                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = txt.TypeEnumValue;
                    row[nLableCol] = txt.Label;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = txt.Value;
	                dtSurveys.Rows.Add(row);
                }
                else if (formItem is SurveyForm.SurveyVisitorName) {
                    //
                    //  Save out the visitor name
                    //
                    SurveyForm.SurveyVisitorName vn = formItem as SurveyForm.SurveyVisitorName;
                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = vn.TypeEnumValue;
                    row[nLableCol] = vn.Label;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = vn.Value;
	                dtSurveys.Rows.Add(row);
                }
                else if (formItem is SurveyForm.SurveyVisitorEmailAddress) {
                    //
                    //  Save out the visitor e-mail address
                    //
                    SurveyForm.SurveyVisitorEmailAddress vea = formItem as SurveyForm.SurveyVisitorEmailAddress;
                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = vea.TypeEnumValue;
                    row[nLableCol] = vea.Label;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = vea.Value;
	                dtSurveys.Rows.Add(row);
                }
                else if (formItem is SurveyForm.SurveyTextArea) {
                    //
                    //  Save out the text area
                    //
                    SurveyForm.SurveyTextArea ta = formItem as SurveyForm.SurveyTextArea;
                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = ta.TypeEnumValue;
                    row[nLableCol] = ta.Label;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = ta.Value;
	                dtSurveys.Rows.Add(row);
                }
                else if (formItem is SurveyForm.SurveyRadioButtonGroup) {
                    //
                    //  The group itself is just a label
                    //
                    SurveyForm.SurveyRadioButtonGroup grp = formItem as SurveyForm.SurveyRadioButtonGroup;

                    row[nSurveyTypeCol] = nSurveyType;
                    row[nFieldTypeCol] = grp.TypeEnumValue;
                    row[nLableCol] = grp.GroupLabel;
                    row[nCheckBoxCol] = DBNull.Value;
                    row[nRadioButtonCol] = DBNull.Value;
                    row[nDataCol] = DBNull.Value;
                    dtSurveys.Rows.Add(row);

                    //
                    //  Each radio is one row in our database
                    //
                    foreach( object radio in grp.Buttons ) {

                        row = dtSurveys.NewRow();

                        SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton radioButton =
                            radio as SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton;

                        row[nChatIDCol] = this.ChatID;
                        row[nSurveyTypeCol] = nSurveyType;
                        row[nFieldTypeCol] = radioButton.TypeEnumValue;
                        row[nLableCol] = DBNull.Value;
                        row[nCheckBoxCol] = DBNull.Value;
                        // Radio children mirror the check box children but fill RadioButtonLabel.
                        // So each row fills at most one of the three label columns.
                        row[nRadioButtonCol] = radioButton.Label;
                        row[nDataCol] =
                            (radioButton.Checked ? (object)"selected" : (object)DBNull.Value);
	                    dtSurveys.Rows.Add(row);
                    }
                }
            }

            // The table is stored only after it is fully built, and it replaces any earlier table.
            // Until this runs, m_dtSurveys is the empty table from its field initializer.
            this.m_dtSurveys = dtSurveys;

            // The first segment always starts with a system line naming the chat. The visitor's
            // text is appended as a private line (SegmentFormat.Markdown_1) only when it is not empty.
            seg.HtmlText = String.Format( "{0}{1}",
                ChatSegment.FormatSystemSegment( "Chat Name: " + form.ChatName ),
                (0 == seg.HtmlText.Length ? "" : 
                ChatSegment.FormatSegment( form.ChatName, seg.HtmlText, SegmentFormat.Markdown_1 )) );

            //
            //  Add the chat segment to our collection
            //  and to our visitor queues
            //
            this.NewChatSegment( seg );
        }

        /// <summary>
        /// Accepts the visitor's offline answers, or throws for any other form type, and moves the
        /// chat to WaitingToPersist. No segment or answer table is produced, so operators are not
        /// notified from here.
        /// </summary>
        public void OfflineSurveyResponse( SurveyForm form ) {

            if( ChatSurveyType.Offline != form.SurveyType ) {
                throw new ArgumentException("Expecting offline form and received form type: " +
                    form.SurveyType.ToString(), "form.SurveyType");
            }

            this.InternalState = ChatState.WaitingToPersist;

            SyncForms( form );
        }

        /// <summary>
        /// Copies the answers from a returned form into the stored form of the same survey type,
        /// matching items by position. Only answer fields are copied, meaning Value or Checked, so
        /// the stored labels and IDs stay as they were. It throws ArgumentException when no form is
        /// stored, or when item counts, item types or group member counts differ. Items before the
        /// mismatch have already been updated when it throws.
        /// </summary>
        public void SyncForms( SurveyForm ReturnedForm ) {

            SurveyForm storedForm;

            lock( m_htSurveyForm.SyncRoot ) {

                storedForm = m_htSurveyForm[ReturnedForm.SurveyType] as SurveyForm;

                if( null == storedForm ) {
                    throw new ArgumentException("Unable to find survey form: " + 
                        ReturnedForm.SurveyType.ToString());
                }

                // With 5 stored items and 4 returned, this throws before any answer is copied.
                if( storedForm.SurveyFormItems.Count != ReturnedForm.SurveyFormItems.Count ) {
                    throw new ArgumentException(
                        String.Format( "The {0} form stored has {1} survey items but the returned form has {2}",
                        storedForm.SurveyType.ToString(), storedForm.SurveyFormItems.Count.ToString(),
                            ReturnedForm.SurveyFormItems.Count.ToString() ));
                }

                for( int i = 0; i < storedForm.SurveyFormItems.Count; i++ ) {


                    object itemStored = storedForm.SurveyFormItems[i];
                    object itemReturned = ReturnedForm.SurveyFormItems[i];

                    // The types must match exactly at each index, so a check box returned where a
                    // text box was stored stops the copy at that index.
                    if( storedForm.SurveyFormItems[i].GetType() != ReturnedForm.SurveyFormItems[i].GetType() ) {
                        throw new ArgumentException(
                            String.Format("Stored survey form item #{0} (type {1}) does not match item from returned form (type {2}) for form {3}",
                                i, 
                                storedForm.SurveyFormItems[i].GetType().ToString(),
                                ReturnedForm.SurveyFormItems[i].GetType().ToString(),
                                ReturnedForm.SurveyType.ToString()));
                    }

                    if( itemStored is SurveyForm.SurveyLabel ) {
                        ((SurveyForm.SurveyLabel)itemStored).Value = ((SurveyForm.SurveyLabel)itemReturned).Value;
                    }
                    else if( itemStored is SurveyForm.SurveyTextBox ) {
                        ((SurveyForm.SurveyTextBox)itemStored).Value = ((SurveyForm.SurveyTextBox)itemReturned).Value;
                    }
                    else if( itemStored is SurveyForm.SurveyTextArea ) {
                        ((SurveyForm.SurveyTextArea)itemStored).Value = ((SurveyForm.SurveyTextArea)itemReturned).Value;
                    }
                    else if( itemStored is SurveyForm.SurveyCheckBox ) {
                        ((SurveyForm.SurveyCheckBox)itemStored).Checked = ((SurveyForm.SurveyCheckBox)itemReturned).Checked;
                    }
                    else if( itemStored is SurveyForm.SurveyRadioButtonGroup ) {

                        SurveyForm.SurveyRadioButtonGroup storedGroup = itemStored as SurveyForm.SurveyRadioButtonGroup;
                        SurveyForm.SurveyRadioButtonGroup returnedGroup = itemReturned as SurveyForm.SurveyRadioButtonGroup;

                        // Group members are also matched by position. A stored group of three
                        // buttons accepts only a returned group of three.
                        if( storedGroup.Buttons.Count != returnedGroup.Buttons.Count) {
                            throw new ArgumentException(
                                String.Format( "Radio button group #{0} from the stored form has {1} radio buttons but the returned form has {2}",
                                i, storedGroup.Buttons.Count.ToString(), returnedGroup.Buttons.Count.ToString()));
                        }

                        //
                        //  Each radiobutton is one of the group buttoms
                        //
                        for( int iButton = 0; iButton < storedGroup.Buttons.Count; iButton++ ) {

                            SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton storedRadio = 
                                storedGroup.Buttons[iButton] as SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton;
                            SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton formRadio =
                                returnedGroup.Buttons[iButton] as SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton;

                            storedRadio.Checked = formRadio.Checked;
                        }
                    }
                    else if( itemStored is SurveyForm.SurveyCheckBoxGroup ) {

                        SurveyForm.SurveyCheckBoxGroup storedGroup = itemStored as SurveyForm.SurveyCheckBoxGroup;
                        SurveyForm.SurveyCheckBoxGroup returnedGroup = itemReturned as SurveyForm.SurveyCheckBoxGroup;

                        if( storedGroup.CheckBoxes.Count != returnedGroup.CheckBoxes.Count) {
                            throw new ArgumentException(
                                String.Format( "Check box group #{0} from the stored form has {1} radio buttons but the returned form has {2}",
                                i, storedGroup.CheckBoxes.Count.ToString(), returnedGroup.CheckBoxes.Count.ToString()));
                        }

                        //
                        //  Each check box is one of the group elements
                        //
                        for( int iBox = 0; iBox < storedGroup.CheckBoxes.Count; iBox++ ) {

                            SurveyForm.SurveyCheckBox storedCheckbox = 
                                storedGroup.CheckBoxes[iBox] as SurveyForm.SurveyCheckBox;
                            SurveyForm.SurveyCheckBox formCheckbox =
                                returnedGroup.CheckBoxes[iBox] as SurveyForm.SurveyCheckBox;

                            storedCheckbox.Checked = formCheckbox.Checked;
                        }
                    }
                    else if( itemStored is SurveyForm.SurveyVisitorName ) {
                        ((SurveyForm.SurveyVisitorName)itemStored).Value = ((SurveyForm.SurveyVisitorName)itemReturned).Value;
                    }
                    else if( itemStored is SurveyForm.SurveyVisitorEmailAddress ) {
                        ((SurveyForm.SurveyVisitorEmailAddress)itemStored).Value =
                            ((SurveyForm.SurveyVisitorEmailAddress)itemReturned).Value;
                    }
                }
            }
        }

        /// <summary>
        /// A null operator marks the segment as coming from a visitor or from the service itself.
        /// </summary>
        public void NewChatSegment( ChatSegment seg ) {

            NewChatSegment(null, seg);
        }

        /// <summary>
        /// Validates the segment against the state machine, applies its effect on operators and
        /// state, appends it, and possibly adds a system segment. It then notifies operators of
        /// every new segment and queues the non-private ones on each visitor session. Any exception
        /// thrown in the switch leaves the segment unrecorded and nobody notified.
        /// </summary>
        public void NewChatSegment( Operator op, ChatSegment segNew ) {

            if( null == segNew ) {
                throw new ArgumentException("segNew == null");
            }

            // Only System, GetChatStyle and the service's own demo notice and chat time-out
            // segments may arrive with no operator and no session cookie. Every other segment
            // must come from an operator or from an identified visitor.
            if( null == op && 
                SegmentAction.System != segNew.SegmentAction &&
                SegmentAction.GetChatStyle != segNew.SegmentAction &&
                SegmentAction.VelroRenDemoMessage != segNew.SegmentAction &&
                SegmentAction.EndChat != segNew.SegmentAction &&
                Guid.Empty == segNew.SessionCookie ) {

                throw new ArgumentException("segNew.SessionCookie is empty for a visitor sent segment");
            }

            //  We'll be removing the visitor from the chat and send a segment
            //  informing all parties involved 
            ChatSegment segSystem = null;

            // Passed to AddOperator as its bRing argument for each operator added through a
            // segment.
            bool bNotify = true;

            //  We'll turn this little toggle switch on if we're starting
            //  a chat transfer
            bool bSetXfrReqSeg = false;

            // Taking these locks in the order operators, then segments, then visitors keeps this
            // path consistent. Another path taking them in a different order could deadlock
            // against it.
            lock( m_htOperators.SyncRoot ) {
                //  We can get an ChatSegment in from the server after the Chat Control
                //  has destroyed itself and removed us from our parent queue
                lock( m_arChatSegments.SyncRoot ) {

                    Trace.WriteLine("Chat.NewChatSegment() - Seg action '" +
                        segNew.SegmentAction + "' for chat '" + this.ChatName + "' while in state " +
                        this.InternalState.ToString());

                    switch( segNew.SegmentAction ) {
                        // A transfer needs the chat in ReadyForSegments with exactly one operator,
                        // and that operator must be the sender. The state then becomes
                        // XfrRequestMade. The segment's position is recorded after it is appended,
                        // so TransferFromOperatorID and TransferToOperatorID can read the sender
                        // and the target from it.
                        case SegmentAction.Transfer:
                            Trace.WriteLine("   Operator " + segNew.OperatorID.ToString() +
                                " requested a transfer of chat " + this.ChatName + " to operator " +
                                segNew.TargetOperatorID.ToString() );

                            if( ChatState.ReadyForSegments != InternalState ) {
                                throw new Exception("Unable to transfer chat while it is currently transferring");
                            }

                            //
                            //  Chat can only be transferred if it currently
                            //  is only occupied by the one operator
                            //
                            if( 1 != this.m_htOperators.Count ) {
                                throw new Exception("Unable to transfer chat while there are " +
                                    this.m_htOperators.Count + " operators in it.");
                            }

                            if( false == m_htOperators.Contains( op.OperatorID )) {
                                throw new Exception("Only the chat owner can transfer a chat.");
                            }

                            //  This tells us that we're about to start a transfer process
                            bSetXfrReqSeg = true;

                            this.InternalState = ChatState.XfrRequestMade;
                            break;

                        // Only the operator named as the target of the recorded transfer may
                        // accept it, and if no transfer was recorded the target reads as -1. The
                        // state is not checked here, and AddOperator leaves XfrRequestMade in
                        // place. A transfer from operator 5 to operator 9 therefore runs Transfer,
                        // then Accepted by 9 with both operators in the chat, then Leave by 5,
                        // which resets the state to ReadyForSegments.
                        case SegmentAction.Accepted:

                            if( TransferToOperatorID != 
                                segNew.OperatorID ) {

                                throw new Exception("Operator " + op.OperatorLogin +
                                    " unable to accept chat because it was being transferred to another operator " );
                            }

                            AddOperator( op, bNotify );
                            break;

                        // WasAccepted has no effect on operators or state. The segment is still
                        // recorded and broadcast below.
                        case SegmentAction.WasAccepted:
                            break;

                        // The first acceptance needs WaitingForOperatorToAccept and no operators
                        // yet. AddOperator then moves the chat to ReadyForSegments, so a second
                        // Accept fails the state check.
                        case SegmentAction.Accept:

                            if( ChatState.WaitingForOperatorToAccept != InternalState ) {
                                throw new Exception("Unable to accept chat while chat is not ready to accept operators");
                            }

                            if( ChatAccepted ) {
                                throw new Exception("The chat was already accepted by " + this.ChatAcceptedBy);
                            }

                            AddOperator( op, bNotify );
                            break;

                        // Joining adds another operator to a running chat. It is refused during a
                        // transfer and for an operator who is already in the chat.
                        case SegmentAction.Join:
                            if( ChatState.ReadyForSegments != InternalState ) {
                                throw new Exception("Unable to join chat while it is currently transferring");
                            }

                            if( IsOperatorInChat(op.OperatorID) ) {
                                throw new Exception(op.OperatorLogin + " is already participating in the chat");
                            }

                            Trace.WriteLine("   Operator " + op.OperatorLogin + " joined the chat");

                            AddOperator( op, bNotify );
                            break;

                        case SegmentAction.Leave:

                            // During a transfer only the operator who asked for it may leave. That
                            // operator is removed and the state returns to ReadyForSegments, with
                            // no system line added.
                            if( ChatState.XfrRequestMade == InternalState ) {
                                //
                                //  If the from party in the xfr refused to cooperate then the 
                                //  new party's client will send us a Leave
                                //
                                if( op.OperatorID != this.TransferFromOperatorID ) {
                                    throw new Exception("Unable to let operator ID " + op.OperatorID +
                                        " leave chat while transferring. Request was made by operator " +
                                        this.TransferFromOperatorID ); 
                                }

                                //
                                //  Just let the operator leave the chat - and reset the state 
                                //  machine back to awaiting segments
                                //
                                RemoveOperator(op);

                                InternalState = ChatState.ReadyForSegments;

                            }
                            else if( ChatState.ReadyForSegments == InternalState ) {

                                string sSystem = null;
                                Guid guidVisitorSession = Guid.Empty;

                                // An empty session cookie means an operator is leaving. A system
                                // line is added only when that removes the last operator. A
                                // visitor's Leave always adds a system line, but the visitor is
                                // not removed from m_arVisitors here.
                                if( Guid.Empty == segNew.SessionCookie ) {

                                    if( 0 == RemoveOperator(op) ) {

                                        Trace.WriteLine("   Removed last operator from chat " + this.ChatName);
                                        sSystem = ChatSegment.FormatSystemSegment( op.OperatorLogin +
                                            " has terminated the chat session." );
                                    }
                                } else {

                                    Trace.WriteLine("   Removed last visitor from chat " + this.ChatName);
                                    sSystem = ChatSegment.FormatSystemSegment( "The visitor has terminated the chat session.");
                                    guidVisitorSession = segNew.SessionCookie;
                                }


                                if( null != sSystem ) {
                                    // The system segment copies the chat, operator and target IDs
                                    // from the Leave segment. It is not private, so visitors
                                    // receive it, and it plays normal audio.
                                    segSystem = new ChatSegment( segNew.ChatID, segNew.ChatName, 
                                        segNew.OperatorID, guidVisitorSession, false, SegmentAction.System,
                                        sSystem, segNew.TargetOperatorID, segNew.TargetQueue, ChatAudio.Normal );
                                }
                            }
                            else {

                                throw new Exception("Unable to leave chat while it is currently transferring");
                            }
                            break;
                    }

                    //
                    //  A visitor segment may carry the style settings for the
                    //  chat window - remember them, replacing any previous style
                    //
                    if (SegmentAction.Visitor == segNew.SegmentAction &&
                        null != segNew.ChatStyle) {

                        // An empty style is still stored and only adds an extra trace line.
                        if ("" == segNew.ChatStyle) {

                            Trace.WriteLine("   No chat style for chat " + m_sChatName + " (" + 
                                m_nChatID + ")");
                        }

                        // The stored style replaces any earlier style, and the ChatStyle getter
                        // returns it.
                        m_sChatStyle = segNew.ChatStyle;
                    }


                    // Holds the segments to broadcast from this call, the incoming one first and
                    // then the system line if there is one.
                    ArrayList arSegs = new ArrayList();
                    //
                    //  Save the new segment
                    //
                    m_arChatSegments.Add(segNew);
                    arSegs.Add( segNew );

                    if( bSetXfrReqSeg ) {
                        //
                        //  Now we can look up
                        //  the transfering operator
                        m_nXfrReqSeg = m_arChatSegments.Count - 1;
                    }

                    //  Log this message
                    Trace.WriteLine(
                        String.Format("   Chat:      {0} ({1})\r\n   Segment #: {2}\r\n   Action:    {3}\r\n   Private:   {4}\r\n   Op/Sess:   {5} / {6}\r\n   HTML:\t   {7}",
                        segNew.ChatName, segNew.ChatID,
                        m_arChatSegments.Count,
                        segNew.SegmentAction,
                        segNew.IsPrivate,
                        segNew.OperatorID,
                        segNew.SessionCookie,
                        segNew.HtmlText) );

                    if( null != segSystem ) {
                        m_arChatSegments.Add(segSystem);
                        arSegs.Add( segSystem );

                        //  Log this message
                        Trace.WriteLine(
                            String.Format("   Chat:      {0} ({1})\r\n   Segment #: {2}\r\n   Action:    {3}\r\n   Private:   {4}\r\n   Op/Sess:   {5} / {6}\r\n   HTML:\t   {7}",
                            segSystem.ChatName, segSystem.ChatID,
                            m_arChatSegments.Count,
                            segSystem.SegmentAction,
                            segSystem.IsPrivate,
                            segSystem.OperatorID,
                            segSystem.SessionCookie,
                            segSystem.HtmlText) );
                    }
    
                    // The answer table goes to operators only with visitor segments. Before a
                    // pre-chat response, that table is the empty one from the field initializer.
                    DataTable dtSurvey = null;
                    if (SegmentAction.Visitor == segNew.SegmentAction) {
                        dtSurvey = m_dtSurveys;
                    }

                    // Operators are notified of every new segment, private ones included, and
                    // visitors receive only the non-private ones below.
                    Svc.LiveDataManager.NotifyOperatorsAboutNewSegments(
                        this.m_nAccountID, this.m_nQueueID, arSegs, dtSurvey);

                    foreach( ChatSegment seg in arSegs ) {
                        //
                        //  Now we need to tell all visitors in this chat that 
                        //  a new segment was created
                        //
                        if( false == seg.IsPrivate) {
                            // This loops over the visitors while holding the operators,
                            // segments and visitors locks.
                            lock( m_arVisitors.SyncRoot ) {
                                foreach( SiteSession session in m_arVisitors ) {
                                    session.AddChatSegment( seg );
                                }
                            }
                        } // End Non-private chat
                    } // End Chat segment collection
                }
            }
        }

        /// <summary>
        /// True while at least one operator is in the chat, and false again once every operator has
        /// been removed. The count is read without taking the operators lock.
        /// </summary>
        public bool ChatAccepted { 
            get {
                return (0 < m_htOperators.Count);
            }
        }

        /// <summary>
        /// Returns the list object itself rather than a snapshot, so callers see segments appended
        /// after the call.
        /// </summary>
        public ArrayList ChatSegments {
            get {
                return (m_arChatSegments);
            }
        }
        
        /// <summary>
        /// Sets the table name "ChatSurveys" on the stored table and returns that same object, so
        /// every caller shares one table.
        /// </summary>
        public DataTable ChatSurveyItems {
            get {

                DataTable dtSurveys = null;

                lock( this.m_dtSurveys ) {

                    dtSurveys = m_dtSurveys;
                    dtSurveys.TableName = "ChatSurveys";
                }

                return dtSurveys;
            }
        }

        public string ChatName {
            get {
                return m_sChatName;
            }

            // An empty string is ignored and the old name is kept. A null value would throw on the
            // Length check.
            set {
                lock( m_sChatName ) {
                    if( 0 < value.Length ) {
                        m_sChatName = value;
                    }
                }
            }
        }

        public int QueueID {
            get {
                return m_nQueueID;
            }
        }

        public int SessionID {
            get {
                return m_nSessionID;
            }
        }

        public ChatType TypeOfChat  {
            get {
                return m_ChatType;
            }
        }

        /// <summary>
        /// True if any operator in the chat currently has its typing flag set. An empty chat
        /// returns false.
        /// </summary>
        public bool AreOperatorsTyping {
            get {

                bool bTyping = false;

                lock( m_htOperators.SyncRoot ) {

                    foreach( OperatorContainer opContainer in m_htOperators.Values ) {
                        if( opContainer.IsTyping ) {
                            bTyping = true;
                            break;
                        }
                    }
                }

                return bTyping;
            }
        }
        
        /// <summary>
        /// This reads the operator ID from the segment recorded when the transfer was requested, so
        /// it is -1 until a Transfer segment has set m_nXfrReqSeg.
        /// </summary>
        public int TransferFromOperatorID {
            get {

                int nOpID = -1;

                lock( m_arChatSegments.SyncRoot ) {

                    // m_nXfrReqSeg stays -1 until the first Transfer segment is recorded, and it
                    // is never reset afterwards. After a finished transfer this still names the
                    // operator who asked for it.
                    ChatSegment seg = (m_nXfrReqSeg >= 0) ? m_arChatSegments[m_nXfrReqSeg] as ChatSegment : null;

                    if( null != seg ) { 
                        nOpID = seg.OperatorID;
                    }
                }

                return nOpID;
            }
        }

        public int TransferToOperatorID {
            get {

                int nOpID = -1;

                lock( m_arChatSegments.SyncRoot ) {

                    // Reads the target operator ID from the same recorded transfer segment. The
                    // Accepted case compares the accepting operator against this value.
                    ChatSegment seg = (m_nXfrReqSeg >= 0) ? m_arChatSegments[m_nXfrReqSeg] as ChatSegment : null;

                    if( null != seg ) {
                        nOpID = seg.TargetOperatorID;
                    }
                }

                return nOpID;
            }
        }

        public string ChatAcceptedBy {

            get {
                string sName = null;

                // The field is read once into a local, so the null check and the read of
                // OperatorLogin both use the same object. The result is null when no operator has
                // ever joined.
                Operator acceptingOperator = m_AcceptingOperator;

                if( null != acceptingOperator ) {
                    sName = acceptingOperator.OperatorLogin;
                }

                return sName;
            }
        }
        
        /// <summary>
        /// Returns the first operator ever added, even after that operator has left the chat.
        /// </summary>
        public Operator AcceptingOperator {
            get {
                return m_AcceptingOperator;
            }
        }

        public string ChatStyle {

            get {
                string sStyle;

                lock( m_sChatStyle ) {

                    sStyle = m_sChatStyle;
                }

                return sStyle;
            }

            set {
                lock( m_sChatStyle ) {

                    m_sChatStyle = value;
                }
            }
        }

        public SegmentAction LastAction {
            get {
                SegmentAction nAction = SegmentAction.None;
                
                lock( m_arChatSegments.SyncRoot ) {
                    //
                    //  If we somehow get in here before someone has left
                    //  a chat segment - there won't be a proper lookup
                    //  We'll just default to the first action in that case
                    //
                    if( 0 < m_arChatSegments.Count ) {
                        // The most recent segment is the last element, because segments are only
                        // ever appended.
                        ChatSegment seg = (ChatSegment)m_arChatSegments[
                            m_arChatSegments.Count - 1];
                        nAction = seg.SegmentAction;
                    }
                }

                return nAction;
            }
        }

        public int ChatID {
            get {
                return m_nChatID;
            }
        }

        public int AccountID {
            get {
                return m_nAccountID;
            }
        }

        public int SiteID {
            get {
                return m_nSiteID;
            }
        }

        /// <summary>
        /// Set when the chat object is created, in UTC. OnDBAccess writes it as the chat's start
        /// time.
        /// </summary>
        public DateTime StartTime {
            get {
                return m_dtStartTime;
            }
        }

        /// <summary>
        /// The end time is the timestamp of the most recent segment. It is DateTime.MinValue while
        /// the chat has no segments, and OnDBAccess writes that case as NULL.
        /// </summary>
        public DateTime EndTime {
            get {

                DateTime dtEnd = DateTime.MinValue;

                lock( m_arChatSegments.SyncRoot ) {

                    if( 0 < m_arChatSegments.Count ) {

                        ChatSegment csEnd = m_arChatSegments[m_arChatSegments.Count - 1] as ChatSegment;

                        dtEnd = csEnd.Timestamp;
                    }
                }

                return dtEnd;
            }
        }
    

        public ChatState State {
            get {
                return InternalState;
            }
        }
        
        /// <summary>
        /// Every state change goes through this setter, which traces the old and new states only
        /// when the value actually changes. The getter reads the field without locking.
        /// </summary>
        private ChatState InternalState {
            get {
                return m_State;
            }

            set {
                lock( this ) {
                    if( m_State != value ) {
                        Trace.WriteLine( String.Format("Chat {0} state changing from {1} to {2}",
                            this.m_sChatName,
                            this.m_State.ToString(),
                            value.ToString()));
                        m_State = value;
                    }
                }
            }
       }

        /// <summary>
        /// A UTC time stamped at construction and refreshed by each ReportChatHeartBeat call for
        /// this chat.
        /// </summary>
        public DateTime LastHeartbeat {
            get {
                return m_dtLastHeartbeat;
            }
        }

        /// <summary>
        /// Initialized at construction, so it records when the object was created rather than when
        /// an operator accepted.
        /// </summary>
        private DateTime m_dtStartTime = DateTime.UtcNow;
		private ChatType m_ChatType;
		//  We may affect the chat name slightly for nicer presentation
        private string m_sChatName;
        private int m_nAccountID = 0;
        private int m_nSiteID = 0;
		private int m_nChatID = 0;
		private int m_nQueueID = 0;

        /// <summary>
        /// Index into m_arChatSegments of the recorded Transfer segment, or -1 when no transfer has
        /// been requested.
        /// </summary>
        private int m_nXfrReqSeg = -1;

        /// <summary>
        /// The chat's segments in arrival order. This class only appends to it, and it is guarded
        /// by its SyncRoot.
        /// </summary>
        private ArrayList m_arChatSegments = new ArrayList();
        /// <summary>
        /// Survey forms keyed by ChatSurveyType, holding at most one form per type, and guarded by
        /// its SyncRoot.
        /// </summary>
        private ListDictionary m_htSurveyForm = new ListDictionary();

        /// <summary>
        /// Init is replaced in the constructor by one of the two waiting-for-survey states.
        /// </summary>
        private ChatState m_State = ChatState.Init;
        private DateTime m_dtLastHeartbeat = DateTime.UtcNow;

        //  Save the accepting operator since we may
        //  kick him/her out of the chat and need to make 
        //  sure we aren't stuck
        private Operator m_AcceptingOperator = null;
        private string m_sChatStyle = "";

		/// <summary>
		/// Maps each operator ID to the OperatorContainer that holds that operator's typing flag.
		/// </summary>
		private ListDictionary m_htOperators = new ListDictionary();

		/// <summary>
		/// The SiteSession objects of the visitors in this chat, searched by SessionGuid in most
		/// methods.
		/// </summary>
		private ArrayList m_arVisitors = new ArrayList();

        //
        //  This will be set when this is a persisted chat
        //
        private int m_nSessionID = 0;
		/// <summary>
		/// The answer table for operators, empty until PreChatSurveyResponse replaces it.
		/// </summary>
		private DataTable m_dtSurveys = new DataTable();
    }
}
