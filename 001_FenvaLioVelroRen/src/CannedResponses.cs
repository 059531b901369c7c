using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;


namespace FenvaLio.VelroRen
{
	/// <summary>
	/// Defines a subscription set of canned responses.  The response set may consist of system and operator defined responses.  Each may be with or without
	/// an assignment to the shortcut buttons.  Shortcut assigend buttons are sorted seperately from those without (i.e. shortcut use within a subscription set 
	/// is segregated).  Each of the four buckets or arrays may be sorted/resequenced independently.  Sequence may be programmatically set, although not sure if 
	/// that is the best approach.
	/// </summary>
	public class CannedResponses
	{
		ArrayList m_arOperatorCannedResponsesNoSC;
		ArrayList m_arOperatorCannedResponsesSC;

		ArrayList m_arSystemCannedResponsesNoSC;
		ArrayList m_arSystemCannedResponsesSC;	
		
		//Set to the index of the last shortcut assigned to system shortcut
		Shortcut m_ShortcutKeySystem;

		// Set to the index of last shortcut assigned to the operator shortcut
		Shortcut m_ShortcutKeyOperator;

		// Indicates the maximum number of shortcuts
		int m_nMaxShortcuts;
		
		/// <summary>
		/// Instantiates a subscription set of canned responses.
		/// </summary>
		public CannedResponses(DataTable dt,Shortcut SysKey,Shortcut OpKey,int nMaxShortcuts)
		{
			m_arOperatorCannedResponsesNoSC=new ArrayList();
			m_arOperatorCannedResponsesSC=new ArrayList();
			m_arSystemCannedResponsesNoSC=new ArrayList();
			m_arSystemCannedResponsesSC=new ArrayList();

			m_ShortcutKeySystem=SysKey;
			m_ShortcutKeyOperator=OpKey;
			m_nMaxShortcuts=nMaxShortcuts;

			if (dt!=null)
			{
				// Each column name must exist in the table, or the indexer returns null and
				// reading Ordinal throws.
				int idxID=dt.Columns["ID"].Ordinal;
				int idxIsOperatorResponse=dt.Columns["IsOperatorResponse"].Ordinal;
				int idxResponseName=dt.Columns["ResponseName"].Ordinal;
				int idxResponseText=dt.Columns["ResponseText"].Ordinal;
				int idxShortcut=dt.Columns["Shortcut"].Ordinal;
				int idxPushURL = dt.Columns["IsURL"].Ordinal;

				CannedResponse resp;
				ArrayList arTarget;
				bool bIsOperatorResponse;
				bool bIsShortcut;

				foreach (DataRow dr in dt.Rows)
				{
					// The casts assume non-null values of the exact column types; a DBNull or a
					// different numeric type throws InvalidCastException.
					bIsOperatorResponse=(bool)dr[idxIsOperatorResponse];
					bIsShortcut=(bool)dr[idxShortcut];

					resp=new CannedResponse((int)dr[idxID],bIsOperatorResponse,(string)dr[idxResponseName],(string)dr[idxResponseText],bIsShortcut);

					resp.IsURL = (bool)dr[idxPushURL];

					// Each row goes into one of four lists, chosen by owner (operator or system)
					// and by whether a shortcut button is bound.
					if (bIsOperatorResponse)
						if (bIsShortcut)
							arTarget=m_arOperatorCannedResponsesSC;
						else
							arTarget=m_arOperatorCannedResponsesNoSC;
					else
						if (bIsShortcut)
							arTarget=m_arSystemCannedResponsesSC;
						else
							arTarget=m_arSystemCannedResponsesNoSC;

					arTarget.Add(resp);
					// Rows keep their table order, so sequences within each list run 0, 1, 2 in
					// the order the rows were read.
					resp.Sequence=arTarget.Count-1;

					// Subscribing here is what keeps the four lists in step when a response's
					// Shortcut or order changes later.
					resp.ShortcutChanged+=new CannedResponse.ShortcutChangedEventHandler(OnShortcutChanged);
					resp.SequenceChanged+=new CannedResponse.SequenceChangedEventHandler(OnSequenceChanged);
				}//for each row in the Canned Resposnes from the DB
			}//init from datarow
		}

		// handles changing the Sequence.
		private void OnSequenceChanged(CannedResponse resp,CannedResponse.SequenceChangedEventArgs e)
		{
			ArrayList arList;
			// The list is picked from the response's current Shortcut, which stays correct because
			// a sequence change never changes the shortcut.
			if (resp.IsOperatorCannedResponse)
				if (resp.Shortcut)
					arList=m_arOperatorCannedResponsesSC;
				else
					arList=m_arOperatorCannedResponsesNoSC;
			else
				if (resp.Shortcut)
					arList=m_arSystemCannedResponsesSC;
				else
					arList=m_arSystemCannedResponsesNoSC;
			
			int nIndex=arList.IndexOf(resp);
			// For a move up the swap starts one before the response; for a move down it starts at
			// the response, so both swap the same adjacent pair. With a list of 4 and the response
			// at index 2, up swaps 1 and 2, down swaps 2 and 3.
			if (e.MoveUp) nIndex--; //We are taking the index of the one immediately prior to this
			//and confirm it is not out of bounds
			if (nIndex<0 || nIndex+1>=arList.Count)
				MessageBox.Show("Negative");
			else
			{
				//swap the current and prior entries
				arList.Reverse(nIndex,2);
				
				//resequence the list with the new sequence indecies
				nIndex=0;
				// Every entry is renumbered from 0, so Sequence always equals the list index after
				// a move.
				while(nIndex < arList.Count)
				{
					CannedResponse myResponse = arList[nIndex] as CannedResponse;
					myResponse.Sequence=nIndex;
					nIndex++;
				}
			}//it is within bounds

		}//OnSequenceChanged

		// handles changing the shortcut assignments.
		private void OnShortcutChanged(CannedResponse resp,CannedResponse.ShortcutChangedEventArgs e)
		{
			// Shortcut only raises the event on an actual change, so this guard only matters for
			// callers building their own args.
			if (e.PrevShortcut==e.NewShortcut)
				return;

			ArrayList arPrevious;
			ArrayList arNew;

			// The lists come from the args because resp.Shortcut still holds the previous value
			// while this runs.
			if (e.IsOperatorResponse)
				if (e.PrevShortcut)
				{
					arPrevious=m_arOperatorCannedResponsesSC;
					arNew=m_arOperatorCannedResponsesNoSC;
				}
				else
				{
					arPrevious=m_arOperatorCannedResponsesNoSC;
					arNew=m_arOperatorCannedResponsesSC;
				}
			else
				if (e.PrevShortcut)
				{
					arPrevious=m_arSystemCannedResponsesSC;
					arNew=m_arSystemCannedResponsesNoSC;
				}
				else
				{
					arPrevious=m_arSystemCannedResponsesNoSC;
					arNew=m_arSystemCannedResponsesSC;
				}

			//Move from one set of canned responses to the other.
			arPrevious.Remove(resp);
			
			//Where in the new sequence should the CannedResponse be added?
			if (e.PrevShortcut)
				arNew.Insert(0,resp);
			else
				arNew.Insert(arNew.Count,resp);
			
			//Resequence the two arrays
			int nLoop=0;
			// Both lists are renumbered so Sequence matches the index in each after the move.
			while(nLoop < arPrevious.Count)
			{
				CannedResponse myResponse = arPrevious[nLoop] as CannedResponse;
				myResponse.Sequence=nLoop;
				nLoop++;
			}

			nLoop=0;
			while(nLoop < arNew.Count)
			{
				CannedResponse myResponse = arNew[nLoop] as CannedResponse;
				myResponse.Sequence=nLoop;
				nLoop++;
			}
		}

		/// <summary>
		/// Removes the indicated response from this set of responses.
		/// </summary>
		/// <param name="r">The CR to drop from the subscription set.</param>
		public void RemoveOperatorCannedResponse(CannedResponse r)
		{
			ArrayList arDeleteFrom;
			// Only operator lists are searched; a system response passed in is left where it is.
			if (r.Shortcut)
				arDeleteFrom=m_arOperatorCannedResponsesSC;
			else
				arDeleteFrom=m_arOperatorCannedResponsesNoSC;

			//Remove from the subscription
			arDeleteFrom.Remove(r); 
			
			//and resequence
			int nLoop=0;
			// Renumbering closes the gap left by the removal, so sequences stay 0 to Count-1.
			while(nLoop < arDeleteFrom.Count)
			{
				CannedResponse myResponse = arDeleteFrom[nLoop] as CannedResponse;
				myResponse.Sequence=nLoop;
				nLoop++;
			}
		}

		/// <summary>
		/// Indicates whether a specified test CR textual content already exists in the subscription.
		/// </summary>
		/// <param name="s">The textual content for the test CR.</param>
		/// <returns>boolean condition on whether the CR is already in the subscription</returns>
		public bool ContainsOperatorResponse(string s)
		{
			// The match is on ResponseText ignoring case, not on ResponseName or DBID; system
			// responses are not checked.
			bool bReturn=false;
			foreach(CannedResponse r in m_arOperatorCannedResponsesNoSC)
				if(String.Compare(r.ResponseText,s,true)==0)
				{
					bReturn=true;
					break;
				}
			if (!bReturn)
				foreach(CannedResponse r in m_arOperatorCannedResponsesSC)
					if(String.Compare(r.ResponseText,s,true)==0)
					{
						bReturn=true;
						break;
					}
			return bReturn;
		}

		/// <summary>
		/// Creates a new entry to the subscription.
		/// </summary>
		/// <param name="resp">The resposne to add to the subscription.</param>
		public void AddOperatorCannedResponse(CannedResponse resp)
		{
			// New responses always start unbound, at the end of the operator unbound list,
			// whatever their Shortcut value says.
			m_arOperatorCannedResponsesNoSC.Add(resp);
			
			//resequence
			int nLoop=0;
			while(nLoop < m_arOperatorCannedResponsesNoSC.Count)
			{
				CannedResponse myResponse = m_arOperatorCannedResponsesNoSC[nLoop] as CannedResponse;
				myResponse.Sequence=nLoop;
				nLoop++;
			}

			// Handlers are added on every call, so adding the same response twice subscribes it
			// twice and repeats each move.
			resp.ShortcutChanged+=new CannedResponse.ShortcutChangedEventHandler(OnShortcutChanged);
			resp.SequenceChanged+=new CannedResponse.SequenceChangedEventHandler(OnSequenceChanged);
		}

		/// <summary>
		/// Returns the nth Canned Response for the requested set.
		/// </summary>
		/// <param name="t">The type of CR.</param>
		/// <param name="bShortcut">Whether to select from the shortcut assigned buffer or the unassigned one.</param>
		/// <param name="nIndex">The nth CR for this account, within this subscription, of the specified type and shortcut status.</param>
		/// <returns>CannedResponse</returns>
		public CannedResponse GetCannedResponse(ResponseType t,bool bShortcut,int nIndex)
		{
			ArrayList arList;
			if (t == ResponseType.System)
				if (bShortcut)
					arList=m_arSystemCannedResponsesSC;
				else
					arList=m_arSystemCannedResponsesNoSC;
			else
				if (bShortcut)
					arList=m_arOperatorCannedResponsesSC;
				else
					arList=m_arOperatorCannedResponsesNoSC;

			// nIndex must lie within the chosen list; out of range throws
			// ArgumentOutOfRangeException.
			return arList[nIndex] as CannedResponse;
		}

		/// <summary>
		/// Returns the count of Operator CRs, with and without shortcut assignments.
		/// </summary>
		/// <example>
		///     if (m_cab.NumOperatorCannedResponses>0)//a CR failure to initialize should not cause the application to blow up.
		///		for (i=0;i < m_cab.NumOperatorCannedResponses;i++)//start with the first.
		///			aButtons[++n]=m_cab.GetCannedResponse(ResponseType.Operator,i);//It is of type operator specific.  The 
		///																			//subscription is aggregated by objection CannedResponses.
		///																			// true, or false on shortcut
		///																			//i'th CannedResponse.
		/// </example>
		public int NumOperatorCannedResponses { get{return m_arOperatorCannedResponsesNoSC.Count+m_arOperatorCannedResponsesSC.Count;} }

		/// <summary>
		/// Returns all of the operator CRs, shortcut assigned and not.
		/// </summary>
		public ArrayList OperatorResponsesAll
		{
			get
			{
				// The result is a new list with the bound responses first, then the unbound ones,
				// each in sequence order.
				ArrayList arReturn=new ArrayList();
				lock(m_arOperatorCannedResponsesSC.SyncRoot)
				lock(m_arOperatorCannedResponsesNoSC.SyncRoot)
				{
					foreach(CannedResponse r in m_arOperatorCannedResponsesSC)
						arReturn.Add(r);
					foreach(CannedResponse r in m_arOperatorCannedResponsesNoSC)
						arReturn.Add(r);
				}//lock
				return arReturn;
			}//get
		}//property

		/// <summary>
		/// Returns all of the system Canned responses, shortcut assigned and not.
		/// </summary>
		public ArrayList SystemResponsesAll
		{
			get
			{
				ArrayList arReturn=new ArrayList();
				lock(m_arSystemCannedResponsesSC.SyncRoot)
				lock(m_arSystemCannedResponsesNoSC.SyncRoot)
				{
					foreach(CannedResponse r in m_arSystemCannedResponsesSC)
						arReturn.Add(r);
					foreach(CannedResponse r in m_arSystemCannedResponsesNoSC)
						arReturn.Add(r);
				}//lock
				return arReturn;
			}//get
		}//property

		/// <summary>
		/// Returns all of the operator Canned responses assigned a shortcut button.
		/// </summary>
		public ArrayList OperatorResponsesShortcut
		{
			get
			{
				lock(m_arOperatorCannedResponsesSC.SyncRoot)
				{
					// The live list is returned, so the lock only covers the read of the field,
					// not later use by the caller.
					return m_arOperatorCannedResponsesSC;
				}
			}
		}


		/// <summary>
		/// Returns all of the system Canned responses assigned a shortcut button.
		/// </summary>
		public ArrayList SystemResponsesShortcut
		{
			get
			{
				lock(m_arSystemCannedResponsesSC.SyncRoot)
				{
					return m_arSystemCannedResponsesSC;
				}
			}
		}

		/// <summary>
		/// Returns all of the operator Canned responses, but not assigned a shortcut button.
		/// </summary>
		public ArrayList OperatorResponsesNoSC
		{
			get
			{
				lock(m_arOperatorCannedResponsesNoSC.SyncRoot)
				{
					return m_arOperatorCannedResponsesNoSC;
				}
			}
		}

		/// <summary>
		/// Returns all of the system Canned responses, but not assigned a shortcut button.
		/// </summary>
		public ArrayList SystemResponsesNoSC
		{
			get
			{
				lock(m_arSystemCannedResponsesNoSC.SyncRoot)
				{
					return m_arSystemCannedResponsesNoSC;
				}
			}
		}
		
		
		/// <summary>
		/// Maximum number of shortcut buttons that a CR may occupy.  This will always be less than or equal to the number of buttons.
		/// It is a settable property, so subsequent subscription updates may or may not have a larger or smaller amount of allowable 
		/// user assignment.
		/// </summary>
		public int MaxShortcuts { set{m_nMaxShortcuts=value;} get{return m_nMaxShortcuts;} }


		/// <summary>
		/// Specifies the last assigned index to the system shortcut buttons.  Both C&amp;P can be used to 'carry' forward this value, and then 
		/// have it set to the next available numbered button that is not occupied.
		/// </summary>
		public Shortcut ShortcutKeySystem { set{m_ShortcutKeySystem=value;} get{return m_ShortcutKeySystem;} }

		/// <summary>
		/// Specifies the last assigned index to the operator shortcut buttons.  Both C&amp;P can be used to 'carry' forward this value, and then 
		/// have it set to the next available numbered button that is not occupied.
		/// </summary>
		public Shortcut ShortcutKeyOperator { set{m_ShortcutKeyOperator=value;} get{return m_ShortcutKeyOperator;} }

	}//public class CannedResponses
}
