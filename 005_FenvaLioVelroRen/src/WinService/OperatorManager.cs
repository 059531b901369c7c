using System;
using System.Diagnostics;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// This class manages the set of operators that are logged into the LiveServer.  It also
	/// does the account substitution (i.e. a user can access only the info that is under its
	/// account) and hiding (e.g. a visitor is hidden from an operator who is not an account
	/// administrator and has view only privleges).
	/// </summary>
	public class OperatorManager
	{
        private enum DBAction
        {
            Add = 0,
            Remove
        }

		int m_nAccountID;
		string m_sAccountName;
		Hashtable m_htOperators;		// our map of logged in operators

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="nAccountID">which account id</param>
		/// <param name="sAccountName">which account name</param>
		public OperatorManager(int nAccountID, string sAccountName)
		{
			m_nAccountID = nAccountID;
			m_sAccountName = sAccountName;

			// Keys are boxed int operator IDs and values are Operator objects. The methods below
			// touch the table only under lock(this).
			m_htOperators = new Hashtable();
		}

		#region Operator API
		/// <summary>
		/// Accessor for all the online operators
		/// </summary>
		/// <param name="nAccountID">the account id to filter on</param>
		/// <returns>an arraylist of operators who are online in a given account</returns>
		public ArrayList OnlineOperatorsForAccount(int nAccountID)
		{
			// A new list is built so callers can enumerate it after the lock is released. It holds
			// the live Operator objects.
			ArrayList arOperators = new ArrayList();
			lock(this)
			{
				IDictionaryEnumerator enumerator = m_htOperators.GetEnumerator();
				while (enumerator.MoveNext())
				{
					Operator op = enumerator.Value as Operator;
					if (op.Online && op.AccountID == nAccountID)
						arOperators.Add(op);
				}
			}
			return arOperators;
		}  // End OnlineOperatorsForAccount

        /// <summary>
        /// Accessor for all logged in operators in the account
        /// </summary>
        /// <param name="nAccountID">the account id to filter on</param>
        /// <returns>and array list of logged in operators</returns>
        public ArrayList GetOperatorsForAccount(int nAccountID)
        {
			// Unlike OnlineOperatorsForAccount, this includes operators whose Online flag is
			// false.
			ArrayList arOperators = new ArrayList();
			lock(this)
			{
				IDictionaryEnumerator enumerator = m_htOperators.GetEnumerator();
				while (enumerator.MoveNext())
				{
					Operator op = enumerator.Value as Operator;
					if (op.AccountID == nAccountID)
						arOperators.Add(op);
				}
			}
			return arOperators;
        }

		/// <summary>
		/// This method wraps the real place the operative operator activity 
		/// queue sites & queues are store in the operator.
		/// <returns>true, if succesfully updated</returns>
		/// </summary>
		public bool UpdateOperatorActiveQueueStatus(int nOperatorID, int nSiteID, int nQueueID, bool bActive)
		{
			// The operator must be in the table, otherwise op is null and the call throws. The
			// result is true whenever the method returns.
			bool bRetVal = false;
			lock (this)
			{
				Operator op = m_htOperators[nOperatorID] as Operator;
                op.UpdateOperatorActiveQueueSCStatus(nSiteID, nQueueID, bActive);
				bRetVal = true;
			}
			return bRetVal;
		}

		/// <summary>
		/// Called to toggle operator availability
		/// <returns>true, if succesfully updated</returns>
		/// </summary>
		public bool ChangeOperatorAvailability(int nOperatorID, OperatorAvailability Avail)
		{
			// Same precondition as UpdateOperatorActiveQueueStatus: an unknown ID throws rather
			// than returning false.
			bool bRetVal = false;
			lock (this)
			{
				Operator op = m_htOperators[nOperatorID] as Operator;
				op.Availability = Avail;
				bRetVal = true;
			}
			return bRetVal;
		}

		/// <summary>
		/// Called to toggle an operator's im availability
		/// <returns>true, if succesfully updated</returns>
		/// </summary>
		public bool ChangeOperatorIMAvail(int nOperatorID, bool bIMAvail)
		{
			// Same precondition: an unknown ID throws rather than returning false.
			bool bRetVal = false;
			lock (this)
			{
				Operator op = m_htOperators[nOperatorID] as Operator;
				op.IMAvail = bIMAvail;
				bRetVal = true;
			}		
			return bRetVal;
		}

		/// <summary>
		/// Called to add an operator to the OperatorManager
		/// </summary>
		public Operator AddOperator(int nOperatorID,
			bool bIMAvail, 
			int nAccountID, 
			string sAccountName, 
			bool bIsAccountAdmin,
			string sOperatorLogin)
		{
			Operator op = null;
			lock(this)
			{
				// A second login with the same ID throws with the existing login name, leaving the
				// first entry and its subscription untouched.
				op = m_htOperators[nOperatorID] as Operator;
				if (null != op)
				{
					string sExistingLogin = op.OperatorLogin;
					op = null;
					throw new Exception("Operator " + sExistingLogin + " is already logged in\r\n");
				}

				op = new Operator(nOperatorID,bIMAvail,nAccountID,sAccountName,bIsAccountAdmin,sOperatorLogin);
				m_htOperators.Add(nOperatorID,op);
				// The manager listens so that an operator going OffNetwork removes itself.
				// RemoveOperator unsubscribes.
				op.OperatorAvailabilityChanged += new Operator.OperatorAvailabilityChangedEventHandler(this.OnOperatorAvailabilityChanged);

				Trace.WriteLine("OperatorManager.AddOperator() - Operator ID: " + nOperatorID.ToString());
			}
			return op;
		}

		/// <summary>
		/// Called to remove an operator from the manager.
		/// <param name="nOperatorID">which operator to remove</param>
		/// </summary>
		public void RemoveOperator(int nOperatorID)
		{
			lock(this)
			{
				Operator op = m_htOperators[nOperatorID] as Operator;
				if (null == op)
					throw new ArgumentException("Invalid Operator ID: " + nOperatorID.ToString(), "nOperatorID");
				// persist the operator's active queues to the database
				PersistActiveQueues(op);
				// Active queues are persisted while op is still in the table. Database errors in
				// that step are traced, not thrown, so removal still proceeds.
				m_htOperators.Remove(op.OperatorID);
				// A new delegate with the same target and method compares equal, so this removes
				// the handler added in AddOperator.
				op.OperatorAvailabilityChanged -= new Operator.OperatorAvailabilityChangedEventHandler(this.OnOperatorAvailabilityChanged);
				Trace.WriteLine("OperatorManager.RemoveOperator() - Operator " + op.OperatorLogin + " (" + nOperatorID.ToString() + ")");
			}
		
		}  // End RemoveOperator
		#endregion

		#region Operator Notifications
		/// <summary>
		/// When new data is received, we need to notify the active and monitoring
		/// operators that the information has been updated and is ready for the
		/// next WS call.
		/// </summary>
		public void NotifyOperatorsAboutNewSegments(int nQueueID, ArrayList arSegs, DataTable dtSurveys)
		{
			lock (this)
			{
				IDictionaryEnumerator enumerator = m_htOperators.GetEnumerator();
				while (enumerator.MoveNext())
				{
					Operator op = enumerator.Value as Operator;
					// This runs under the lock, so other manager calls wait until every notified
					// operator has returned.
					if (op.HasQueueSCPermissions(nQueueID))
						op.NotifyNewChatSegments(arSegs, dtSurveys);
				}
			}					
		}
		#endregion

		#region Accessors
		/// <summary>
		/// return an all the op that have perms in a given site and queue combo
		/// </summary>
		/// <param name="nSiteID">which site to look at</param>
		/// <param name="nQueueID">which queue to look at</param>
		/// <returns>an arraylist of operators</returns>
		public ArrayList OperatorsWithQueuePermissions(int nSiteID, int nQueueID)
		{
			ArrayList arOperators = new ArrayList();
			lock (this)
			{
				IDictionaryEnumerator enumerator = m_htOperators.GetEnumerator();
				while (enumerator.MoveNext())
				{
					Operator op = enumerator.Value as Operator;
					// GetQueueIDs must return a non-null list for any site ID, since its result is
					// used directly.
					if (true == op.GetQueueIDs(nSiteID).Contains(nQueueID))
						arOperators.Add(op);
				}
			}
			return arOperators;
		}  // End OperatorsWithQueuePermissions

		/// <summary>
		/// Accessor for the name of an operator
		/// </summary>
		/// <param name="nOperatorID">which oeprator id</param>
		/// <returns>the operator's name</returns>
		public string GetOperatorName(int nOperatorID)
		{
			// An unknown ID yields an empty name, not null.
			string sOperatorName = "";
			lock(this)
			{
				Operator op = (Operator)m_htOperators[nOperatorID];
				if (null != op)
					sOperatorName = op.OperatorLogin;
			}
			return sOperatorName;
		}
		
		/// <summary>
		/// Accessor for an Operator object given its id
		/// </summary>
		/// <param name="nOperatorID">the id to lookup by</param>
		/// <returns>the operator object, NULL, if there is not one w/ that ID</returns>
		public Operator GetOperator(int nOperatorID)
		{
			Operator op;
			lock(this)
			{
				op = m_htOperators[nOperatorID] as Operator;
			}
			return op;
		}

		/// <summary>
		/// Will return true if an operator is online
		/// </summary>
		/// <param name="nOperatorID">the Operator ID to look up by</param>
		public bool IsOperatorOnline(int nOperatorID)
		{
			bool bOnline = false;
			lock(this)
			{
				// True only means the ID is in the table. The operator's Online flag is not
				// consulted.
				Operator op = (Operator)m_htOperators[nOperatorID];
				if (null != op)
					bOnline = true;
			}
			return bOnline;
		}  // End IsOperatorOnline

		/// <summary>
		/// Will return true if an operator is an account admin
		/// </summary>
		/// <param name="nOperatorID">the Operator ID to look up by</param>
		public bool IsOperatorAccountAdmin(int nOperatorID)
		{
			bool bIsAccountAdmin = false;
			lock(this)
			{
				Operator op = (Operator)m_htOperators[nOperatorID];
				if (null != op)
					bIsAccountAdmin = op.IsAccountAdmin;
			}
			return bIsAccountAdmin;
		}  // End IsOperatorAccountAdmin

		/// <summary>
		/// Will return true if an operator is an site admin for a site
		/// </summary>
		/// <param name="nSiteID">the site id to check on</param>
		/// <param name="nOperatorID">the Operator ID to look up by</param>
		public bool IsOperatorSiteAdmin(int nSiteID, int nOperatorID)
		{
			bool bIsSiteAdmin = false;
			lock(this)
			{
				Operator op = (Operator)m_htOperators[nOperatorID];
				if (null != op)
					bIsSiteAdmin = op.IsSiteAdmin(nSiteID);
			}
			return bIsSiteAdmin;
		}  // End IsOperatorSiteAdmin

		/// <summary>
		/// Will return true if an operator is available for instant messages
		/// </summary>
		/// <param name="nOperatorID">the Operator ID to look up by</param>
		public bool IsOperatorIMAvail(int nOperatorID)
		{
			bool bIMAvail = false;
			lock(this)
			{
				Operator op = (Operator)m_htOperators[nOperatorID];
				if (null != op)
					bIMAvail = op.IMAvail;
			}
			return bIMAvail;
		}  // End IsOperatorIMAail

		/// <summary>
		/// A routine to return the availability of an operator
		/// </summary>
		/// <param name="nOperatorID">the Operator ID to look up by</param>
		public OperatorAvailability Availability(int nOperatorID)
		{
			OperatorAvailability avail;
			lock(this)
			{
				// Unlike the other lookups, an unknown ID throws here.
				Operator op = (Operator)m_htOperators[nOperatorID];
				avail = op.Availability;
			}
			return avail;
		}  // End Availability

		/// <summary>
		/// Get an array of site ids that are authorized for an operator
		/// </summary>
		/// <param name="nOperatorID">which operator to look up</param>
		/// <returns>an array list of site ids</returns>
		public ArrayList GetAuthorizedSiteIDs(int nOperatorID)
		{
			// An unknown ID yields a new empty list.
			ArrayList arSites = new ArrayList();
			lock(this)
			{
				Operator op = (Operator)m_htOperators[nOperatorID];
				if (null != op)
					arSites = op.AuthorizedSiteIDs;
			}
			return arSites;
		}  // End GetAuthorizedSiteIDs

		/// <summary>
		/// Wrapper for determining if an operator has queue permissions assuming that the queueid
		/// is unique to the site/queue pair.
		/// </summary>
		/// <param name="nOperatorID">which operator to look up</param>
		/// <param name="nQueueID">which queue to look up</param>
		/// <returns>true if has permissions</returns>
		public bool HasQueuePermissions(int nOperatorID, int nQueueID)
		{
			bool bHasPermissions = false;
			lock(this)
			{
				Operator op = (Operator)m_htOperators[nOperatorID];
				if (null != op)
					bHasPermissions = op.HasQueueSCPermissions(nQueueID);
			}
			return bHasPermissions;
		}  // End HasQueuePermissions
		#endregion

		#region Field Accessors
		/// <summary>
		/// Accessor for the different hash table abstractions
		/// </summary>
		public ArrayList AllOperators
		{
			get 
			{
				ArrayList arOperators = new ArrayList();	
				lock(this)
				{
					IDictionaryEnumerator values = m_htOperators.GetEnumerator();
					while (values.MoveNext())
						arOperators.Add(values.Value);
				}
				return arOperators;
			}
		}

		/// <summary>
		/// Accessor for the account id that we are multiplexing on
		/// </summary>
		public int AccountID
		{
			get { return m_nAccountID; }
		}

		/// <summary>
		/// Accessor for the account name we are representing
		/// </summary>
		public string AccountName
		{
			get { return m_sAccountName; }
		}

		/// <summary>
		/// Indexer to the hashtable
		/// </summary>
		public Operator this[int nOperatorID]
		{
			get 
			{
				// Unlike GetOperator, which returns null, an unknown ID throws ArgumentException.
				Operator op = null;
				lock(this)
				{
					op = m_htOperators[nOperatorID] as Operator;
					if (op == null)
						throw new ArgumentException("Invalid Operator ID: " + nOperatorID.ToString(), "nOperatorID");
				}
				return op;
			}
		}
		#endregion

        #region ACTIVE QUEUES
        private void PersistActiveQueues(Operator op)
        {         
            // calc the delta between persisted operator queues and the op's active queues
            // to determine which ones need to be added to & removed from the database
            Hashtable origSiteQueues = op.OriginalActiveQueueSiteIDs;
            // Both tables map queue ID to site ID, since the calls below pass Key as the queue and
            // Value as the site. removeOrigSiteQueues refers to the same Hashtable as
            // origSiteQueues, not a copy.
            Hashtable removeOrigSiteQueues = origSiteQueues;
            Hashtable activeSiteQueues = op.ActiveQueueSiteIDs;

            // calc the matching queues & remove those from the delta equation
            IDictionaryEnumerator enumerator = origSiteQueues.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (true == activeSiteQueues.ContainsKey((int)enumerator.Key))
                    activeSiteQueues.Remove((int)enumerator.Key);
            }

            enumerator = op.ActiveQueueSiteIDs.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (true == removeOrigSiteQueues.ContainsKey((int)enumerator.Key))
                    removeOrigSiteQueues.Remove((int)enumerator.Key);
            }

            // add new ones (still in active queues list)
            enumerator = activeSiteQueues.GetEnumerator();
            while (enumerator.MoveNext())
            {
                UpdateActiveQueuesDB(DBAction.Add, (int)enumerator.Value, (int)enumerator.Key, op);
            }

            // remove old ones (still in orig queue list)
            enumerator = removeOrigSiteQueues.GetEnumerator();
            while (enumerator.MoveNext())
            {
                UpdateActiveQueuesDB(DBAction.Remove, (int)enumerator.Value, (int)enumerator.Key, op);
            }
        }

        private void UpdateActiveQueuesDB(DBAction action, int nSiteID, int nQueueID, Operator op)
        {
            try
            {
                Trace.WriteLine(
                    string.Format("OperatorManager.UpdateActiveQueuesDB() - {0} SiteID: {1}  QueueID: {2}  for  operator {3}",
                    ((DBAction.Add == action) ? "Adding" : "Removing"),
                    nSiteID,
                    nQueueID,
                    op.OperatorLogin));

                SqlCommand cmd = new SqlCommand("sp_modify_active_queues");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@SiteID",SqlDbType.Int).Value = nSiteID;
                cmd.Parameters.Add("@QueueID",SqlDbType.Int).Value = nQueueID;
                cmd.Parameters.Add("@OperatorID",SqlDbType.Int).Value = op.OperatorID;
                cmd.Parameters.Add("@Add",SqlDbType.Bit).Value = (DBAction.Add == action) ? true : false;

                // Each add or remove is its own call. An error is traced and the remaining rows
                // are still attempted.
                Svc.DataBaseAccessor.ExecuteNonQuery(cmd, false, IsolationLevel.RepeatableRead);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }
        #endregion

		/// <summary>
		/// Called when an operator is setting to off network use in order to remove
		/// it from the operator manager.
		/// <param name="sender">the operator</param>
		/// <param name="args">not used</param>
		/// </summary>
		private void OnOperatorAvailabilityChanged(object sender, EventArgs args)
		{
			// Only a change to OffNetwork acts. If this runs on a thread that already holds this
			// manager's lock, RemoveOperator re-enters it, because Monitor locks are re-entrant.
			Operator op = sender as Operator;
			if (OperatorAvailability.OffNetwork == op.Availability)
				RemoveOperator(op.OperatorID);
		}
	}
}
