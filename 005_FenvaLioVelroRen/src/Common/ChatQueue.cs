// A chat queue of a site: its name, e-mail, status images and chat style, its live surveys
// (and temporary preview surveys from the survey editor) and the operators who serve it.
using System;
using System.Collections;
using System.Data;

namespace FenvaLio.VelroRen
{
	public class ChatQueue
	{
		private int			m_nSiteID;
		private int			m_nQueueID;
		private string		m_sQueueName;
		private string		m_sEmail;
		private byte[]		m_imgOnline;
		private byte[]		m_imgAway;
		private byte[]		m_imgBackIn5;
		private byte[]		m_imgLunch;
		private string		m_sChatStyle;

		// Surveys: live forms and their definition DataSets by type, temporary forms by type.
		private readonly object	m_surveySync = new object();
		private Hashtable	m_htSurveyForms = new Hashtable();
		private Hashtable	m_htSurveyData = new Hashtable();
		private Hashtable	m_htTempSurveys = new Hashtable();

		// OperatorID -> Operator of the operators granted this queue (the latest login of each)
		private Hashtable	m_htOperators = new Hashtable();

		/// <summary>
		/// Server side: a queue as loaded from the database.
		/// </summary>
		public ChatQueue(Site site, int nQueueID, string sDescription, string sEmail, ACDType acdType,
			byte[] imgOnline, byte[] imgAway, byte[] imgBackIn5, byte[] imgLunch, string sChatStyle)
		{
			m_nSiteID = site.SiteID;
			m_nQueueID = nQueueID;
			m_sQueueName = sDescription;
			m_sEmail = sEmail;
			m_imgOnline = imgOnline;
			m_imgAway = imgAway;
			m_imgBackIn5 = imgBackIn5;
			m_imgLunch = imgLunch;
			m_sChatStyle = sChatStyle;
		}

		/// <summary>
		/// Operator client: a queue known by its name only.
		/// </summary>
		public ChatQueue(Site site, int nQueueID, string sQueueName, ACDType acdType, string sEmail)
			: this(site, nQueueID, sQueueName, sEmail, acdType, null, null, null, null, "")
		{
		}

		#region Properties
		public int QueueID
		{
			get { return m_nQueueID; }
		}

		public string QueueName
		{
			get { return m_sQueueName; }
		}

		public int SiteID
		{
			get { return m_nSiteID; }
		}

		public string Email
		{
			get { return m_sEmail; }
		}

		internal string ChatStyle
		{
			get { return m_sChatStyle; }
		}
		#endregion

		#region Surveys
		/// <summary>
		/// Makes the sp_get_queue_survey result the queue's live survey of the given type. The four
		/// result sets are named Survey, SurveyItems, RadioButtons and CheckBoxes and the DataSet is
		/// kept as the survey's definition.
		/// </summary>
		public void LoadSurveyForm(ChatSurveyType type, DataSet ds, string sEmail)
		{
			if (null == ds)
				throw new ArgumentNullException("ds");
			if (ds.Tables.Count >= 4)
			{
				ds.Tables[0].TableName = "Survey";
				ds.Tables[1].TableName = "SurveyItems";
				ds.Tables[2].TableName = "RadioButtons";
				ds.Tables[3].TableName = "CheckBoxes";
			}
			SurveyForm form = new SurveyForm(type, sEmail, ds);
			lock (m_surveySync)
			{
				m_htSurveyData[type] = ds;
				m_htSurveyForms[type] = form;
			}
		}

		/// <summary>
		/// A copy of the survey of the given type, to be filled in by one visitor. A temporary
		/// survey of that type (the editor's preview: Monitor, PostChatMonitor, OfflineMonitor) comes first; a
		/// preview type with no temporary survey gives the live survey it previews. null if the
		/// queue has no survey of that type.
		/// </summary>
		public SurveyForm GetSurveyForm(ChatSurveyType type)
		{
			SurveyForm form;
			lock (m_surveySync)
			{
				form = m_htTempSurveys[type] as SurveyForm;
				if (null == form)
					form = m_htSurveyForms[LiveSurveyType(type)] as SurveyForm;
			}
			return (null == form) ? null : form.Clone();
		}

		/// <summary>
		/// A copy of the definition (tables Survey, SurveyItems, RadioButtons, CheckBoxes) of the
		/// live survey of the given type, for the survey editor; null if there is none.
		/// </summary>
		public DataSet this[ChatSurveyType type]
		{
			get
			{
				lock (m_surveySync)
				{
					DataSet ds = m_htSurveyData[type] as DataSet;
					return (null == ds) ? null : ds.Copy();
				}
			}
		}

		/// <summary>
		/// Sets the temporary survey of a type. false if the queue already has one of that type
		/// (another editor's).
		/// </summary>
		public bool AddTempSurvey(ChatSurveyType type, SurveyForm form)
		{
			if (null == form)
				throw new ArgumentNullException("form");
			lock (m_surveySync)
			{
				if (m_htTempSurveys.ContainsKey(type))
					return false;
				m_htTempSurveys[type] = form;
				return true;
			}
		}

		public void RemoveTempSurvey(ChatSurveyType type)
		{
			lock (m_surveySync)
			{
				m_htTempSurveys.Remove(type);
			}
		}

		/// <summary>
		/// An object whose PersistCallback saves the current temporary survey of the type as the
		/// queue's live survey (Monitor -> PreChat, PostChatMonitor -> PostChat, OfflineMonitor -> Offline).
		/// </summary>
		/// <exception cref="System.InvalidOperationException">if the queue has no temporary survey of that type</exception>
		public PersistTempSurvey GetTempSurveyPersistObject(ChatSurveyType type, string sConnectionString)
		{
			SurveyForm form;
			lock (m_surveySync)
			{
				form = m_htTempSurveys[type] as SurveyForm;
			}
			if (null == form)
				throw new InvalidOperationException(string.Format("Queue {0} has no temporary {1} survey", m_nQueueID, type));
			return new PersistTempSurvey(this, LiveSurveyType(type), form, sConnectionString);
		}

		/// <summary>
		/// The live survey type that a survey type stands for: the editor's preview types map to the
		/// pre-chat, post-chat and offline surveys, all others to themselves.
		/// </summary>
		internal static ChatSurveyType LiveSurveyType(ChatSurveyType type)
		{
			switch (type)
			{
				case ChatSurveyType.Monitor:			return ChatSurveyType.PreChat;
				case ChatSurveyType.PostChatMonitor:	return ChatSurveyType.PostChat;
				case ChatSurveyType.OfflineMonitor:		return ChatSurveyType.Offline;
				default:								return type;
			}
		}
		#endregion

		#region Operators
		internal void AddOperator(Operator op)
		{
			lock (m_htOperators.SyncRoot)
			{
				m_htOperators[op.OperatorID] = op;
			}
		}

		internal void RemoveOperator(Operator op)
		{
			lock (m_htOperators.SyncRoot)
			{
				// Only this login of the operator; a newer login stays.
				if (m_htOperators[op.OperatorID] == op)
					m_htOperators.Remove(op.OperatorID);
			}
		}

		// The queue's operators who are online and signed into it
		private ArrayList OperatorsServing()
		{
			ArrayList arOps = new ArrayList();
			lock (m_htOperators.SyncRoot)
			{
				foreach (Operator op in m_htOperators.Values)
				{
					if (op.Online && op.IsActiveInQueue(m_nSiteID, m_nQueueID))
						arOps.Add(op);
				}
			}
			return arOps;
		}

		internal int NumOperatorsOnline
		{
			get { return OperatorsServing().Count; }
		}

		/// <summary>
		/// The status image for the best availability among the operators serving the queue:
		/// online if one is online, else back in 5, else out to lunch, else away (also when
		/// nobody serves the queue).
		/// </summary>
		internal byte[] CurrentStatusImage
		{
			get
			{
				OperatorAvailability best = OperatorAvailability.Offline;
				foreach (Operator op in OperatorsServing())
				{
					OperatorAvailability avail = op.Availability;
					if (OperatorAvailability.Online == avail)
						return m_imgOnline;
					if (OperatorAvailability.BackIn5 == avail || (OperatorAvailability.OutToLunch == avail && OperatorAvailability.BackIn5 != best))
						best = avail;
				}
				if (OperatorAvailability.BackIn5 == best)
					return m_imgBackIn5;
				if (OperatorAvailability.OutToLunch == best)
					return m_imgLunch;
				return m_imgAway;
			}
		}
		#endregion
	}
}
