namespace FenvaLio.VelroRen
{
	/// <summary>
	/// Defines a canned response that is sortable.
	/// </summary>
	public class CannedResponse
	{
		/// <summary>
		/// Event handler type for the ShortcutChanged event.  Must have two parameters, first of this (CannedResponse) type and the second of ShortcutChangedEventArgs.
		/// </summary>
		public delegate void ShortcutChangedEventHandler(CannedResponse sender,ShortcutChangedEventArgs e);

		/// <summary>
		/// Occurs after the shortcut assignment changes for this canned response.
		/// </summary>
		public event ShortcutChangedEventHandler ShortcutChanged;

		/// <summary>
		/// Event handler type for the SequenceChanged event.  Must have two parameters, first of this (CannedResponse) type and the second of SequenceChangedEventArgs.
		/// </summary>
		public delegate void SequenceChangedEventHandler(CannedResponse sender,SequenceChangedEventArgs e);

		/// <summary>
		/// Occurs after the sequence changes for this canned response.
		/// </summary>
		public event SequenceChangedEventHandler SequenceChanged;

		/// <summary>
		/// Defines the arguments to the ShortcutChanged events and other event handlers.
		/// </summary>
		public class ShortcutChangedEventArgs
		{
			/// <summary>
			/// Creates the Event Arguments object.
			/// </summary>
			/// <param name="bPrevShortcut">Prior shortcut setting.</param>
			/// <param name="bNewShortcut">New shortcut setting.</param>
			/// <param name="bIsOperatorResponse">Whether it is an operator canned response.</param>
			public ShortcutChangedEventArgs(bool bPrevShortcut,bool bNewShortcut,bool bIsOperatorResponse)
			{
				PrevShortcut=bPrevShortcut;
				NewShortcut=bNewShortcut;
				IsOperatorResponse=bIsOperatorResponse;
			}

			/// <summary>
			/// The prior shortcut key state.
			/// </summary>
			public readonly bool PrevShortcut;
			/// <summary>
			/// The latest shortcut key state.
			/// </summary>
			public readonly bool NewShortcut;
			/// <summary>
			/// Specifies whether or not it is a CR owned by the operator.
			/// </summary>
			public bool IsOperatorResponse;
		}

		/// <summary>
		/// Defines the arguments passed to the SequenceChanged event handler.
		/// </summary>
		public class SequenceChangedEventArgs
		{
			/// <summary>
			/// Creates the Event Arguments object.
			/// </summary>
			public SequenceChangedEventArgs(bool bMoveUp) { MoveUp=bMoveUp; }

			/// <summary>
			/// Specifies whether this particular Canned Response is being move up or down in the list.
			/// </summary>
			public readonly bool MoveUp;
		}
		
		/// <summary>
		/// The record ID in the database for the CannedResponse.
		/// </summary>
		public int DBID {get{return m_nDBID;}}

		/// <summary>
		/// The determines the sequence when shortcuts are not used to select the CR.
		/// </summary>
		public int Sequence
		{
			get
			{
				return m_nSequence;
			}
			set
			{
				m_nSequence=value;
			}
		}

		/// <summary>
		/// Returns maxlength of ResponseName.
		/// </summary>
		public int ResponseNameMaxLength { get{return 32;} } 

		/// <summary>
		/// The canned response friendly name to be put on the button.
		/// </summary>
		public string ResponseName
		{
			get
			{
				// A null name only shows a message box; the lock that follows then throws, since
				// lock needs a non-null object.
				if (m_sResponseName==null) System.Windows.Forms.MessageBox.Show("null == m_sResponseName");
				// The lock is taken on the current string object, so after a set, later readers
				// lock a different object than earlier ones.
				lock(m_sResponseName)
				{
					return m_sResponseName;
				}
			}
			set
			{
				lock(m_sResponseName)
				{
					if (m_sResponseName!=value)
					{
						m_sResponseName=value;
					}
				}
			}
		}

		/// <summary>
		/// The phrase that is input into the latest selected text box.
		/// </summary>
		public string ResponseText
		{
			get
			{
				// Locking on the string itself means two responses with the same interned text
				// share one lock.
				lock(m_sResponseText)
				{
					return m_sResponseText;
				}
			}
			set
			{
				lock(m_sResponseText)
				{
					if (m_sResponseText!=value)
					{
						m_sResponseText=value;
					}
				}
			}
		}

		/// <summary>
		/// Returns the status of the shortcut button.
		/// </summary>
		public bool Shortcut
		{
			set
			{
				if (m_bShortcut!=value)
				{
					// The event is raised before m_bShortcut changes, so handlers see the old
					// value in Shortcut; CannedResponses relies on the args, not the property, to
					// find the list the response is leaving.
					OnShortcutChanged(new ShortcutChangedEventArgs(m_bShortcut,value,IsOperatorCannedResponse));
					m_bShortcut=value;
				}
			}
			get
			{
				return m_bShortcut;
			}
		}

		/// <summary>
		/// Controls whether a URL screen pop is opened when the canned response is selected.
		/// </summary>
		public bool IsURL { 
			get
			{
				return m_bPushURL;
			}
			set
			{
				m_bPushURL = value; 
			}
		}

		/// <summary>
		/// Returns the operator owned status of the CR.
		/// </summary>
		public bool IsOperatorCannedResponse { get{return m_bOperatorCannedResponse;} }

		/// <summary>
		/// Creates the canned response.
		/// </summary>
		public CannedResponse(int nDBID,bool bIsOperatorResponse,string sResponseName,string sResponseText,bool bShortcut)
		{
			// Null name or text is only traced, not rejected, but the ResponseName and
			// ResponseText accessors lock on these fields and throw on null.
			if (sResponseName == null || sResponseText == null)
				System.Diagnostics.Trace.WriteLine("NULL!!!");
			m_nDBID=nDBID;
			m_bOperatorCannedResponse=bIsOperatorResponse;
			m_sResponseName=sResponseName;
			m_sResponseText=sResponseText;
			// Sequence stays -1 until the owning CannedResponses places this response in one of
			// its lists.
			m_bShortcut=bShortcut;
		}

		/// <summary>
		/// Moves the sequence of the CannedReponse up one.
		/// </summary>
		public void MoveUp()
		{
			// Nothing moves here; the owning CannedResponses handles the event and swaps this
			// response with the one before it in its list.
			OnSequenceChanged(new SequenceChangedEventArgs(true));
		}
		
		/// <summary>
		/// Moves the sequence of the CannedReponse down one.
		/// </summary>
		public void MoveDown()
		{
			// A move down swaps this response with the one after it, so the owner needs a
			// following entry to exist.
			OnSequenceChanged(new SequenceChangedEventArgs(false));
		}
		
		/// <summary>
		/// Position of the CannedReponse in its sequence.
		/// </summary>
		int m_nSequence=-1;

		/// <summary>
		/// Controls whether a URL screen pop is opened when the canned response is selected.
		/// </summary>
		bool m_bPushURL = false;

		/// <summary>
		/// Internal DB ID of the CR.
		/// </summary>
		int m_nDBID;

		/// <summary>
		/// The header seen on the button.
		/// </summary>
		string m_sResponseName;

		/// <summary>
		/// The text input into the text box.
		/// </summary>
		string m_sResponseText;

		/// <summary>
		/// Specifies whether the CR is owned by the system or operator. 
		/// </summary>
		bool m_bOperatorCannedResponse;

		/// <summary>
		/// Specifies if this CR is using one of the shortcut buttons.
		/// </summary>
		bool m_bShortcut;

		/// <summary>
		/// Raises the ShortcutChanged event.
		/// </summary>
		/// <param name="e">A ShortcutChangedEventArgs that contains the event data. </param>
		protected virtual void OnShortcutChanged(ShortcutChangedEventArgs e)
		{
			// If there are one or more delegates, invoke them 
			if (ShortcutChanged!=null)
				ShortcutChanged(this,e);
		}

		/// <summary>
		/// Raises the SequenceChanged event.
		/// </summary>
		/// <param name="e">A SequenceChangedEventArgs that contains the event data. </param>
		protected virtual void OnSequenceChanged(SequenceChangedEventArgs e)
		{
			// If there are one or more delegates, invoke them 
			if (SequenceChanged!=null)
				SequenceChanged(this,e);
		}
	}//class CannedResponse
}//namespace FenvaLio.VelroRen
