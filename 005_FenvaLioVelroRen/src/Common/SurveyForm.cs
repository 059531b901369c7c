// SurveyForm: a queue's survey (pre-chat, post-chat, offline) built from the sp_get_queue_survey
// DataSet, with its items and the visitor's answers; also formats stored answers as HTML rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;

namespace FenvaLio.VelroRen
{
	[Serializable]
	public class SurveyForm
	{
		private ChatSurveyType	m_SurveyType;
		private string			m_sQueueEmail;
		private ArrayList		m_arItems = new ArrayList();

		// Column ordinals of the SurveyItems, RadioButtons and CheckBoxes tables
		private int m_nColSurveyItemID = 0, m_nColSurveyID = 1, m_nColFieldType = 2, m_nColFieldLabel = 3,
			m_nColRequired = 4, m_nColPrePopulate = 5, m_nColToolTip = 6, m_nColSequence = 7, m_nColLiveSurveyItem = 8;
		private int m_nColItemID_RB = 0, m_nColSurveyItemsID_RB = 1, m_nColLabel_RB = 2, m_nColSelected_RB = 3, m_nColSequence_RB = 4;
		private int m_nColItemID_CB = 0, m_nColSurveyItemsID_CB = 1, m_nColLabel_CB = 2, m_nColSelected_CB = 3, m_nColSequence_CB = 4;

		public SurveyForm(ChatSurveyType type, DataSet dsSurvey) : this(type, "", dsSurvey)
		{
		}

		/// <summary>
		/// Builds the form from the tables Survey, SurveyItems, RadioButtons and CheckBoxes (or the
		/// unnamed Table..Table3 of a fresh Fill). Only live items are taken, ordered by Sequence.
		/// </summary>
		public SurveyForm(ChatSurveyType type, string queueEmail, DataSet dsSurvey)
		{
			// Type and e-mail are stored before the null check, so a null DataSet still yields an
			// empty form that reports its survey type and queue address.
			m_SurveyType	= type;
			m_sQueueEmail	= queueEmail;

			if (null == dsSurvey)
				return;

			// Each table is looked up by name first, then at its position in a freshly filled
			// DataSet: index 1 for items, 2 for radio buttons and 3 for check boxes. Index 0, the
			// Survey table, is not read here.
			DataTable dtItems	= GetTable(dsSurvey, "SurveyItems", 1);
			DataTable dtRadio	= GetTable(dsSurvey, "RadioButtons", 2);
			DataTable dtCheck	= GetTable(dsSurvey, "CheckBoxes", 3);

			// Ordinals must be resolved before LoadItems runs, because LoadItems and GetMembers
			// index rows through these fields. A column missing by name keeps its default ordinal;
			// for example, a table without "ToolTip" keeps reading column 6.
			if (null != dtItems)
			{
				m_nColSurveyItemID		= Ordinal(dtItems, "SurveyItemID", m_nColSurveyItemID);
				m_nColSurveyID			= Ordinal(dtItems, "SurveyID", m_nColSurveyID);
				m_nColFieldType			= Ordinal(dtItems, "FieldType", m_nColFieldType);
				m_nColFieldLabel		= Ordinal(dtItems, "FieldLabel", m_nColFieldLabel);
				m_nColRequired			= Ordinal(dtItems, "Required", m_nColRequired);
				m_nColPrePopulate		= Ordinal(dtItems, "PrePopulate", m_nColPrePopulate);
				m_nColToolTip			= Ordinal(dtItems, "ToolTip", m_nColToolTip);
				m_nColSequence			= Ordinal(dtItems, "Sequence", m_nColSequence);
				m_nColLiveSurveyItem	= Ordinal(dtItems, "LiveSurveyItem", m_nColLiveSurveyItem);
			}
			if (null != dtRadio)
			{
				m_nColItemID_RB			= Ordinal(dtRadio, "ItemID", m_nColItemID_RB);
				m_nColSurveyItemsID_RB	= Ordinal(dtRadio, "SurveyItemsID", m_nColSurveyItemsID_RB);
				m_nColLabel_RB			= Ordinal(dtRadio, "Label", m_nColLabel_RB);
				m_nColSelected_RB		= Ordinal(dtRadio, "Selected", m_nColSelected_RB);
				m_nColSequence_RB		= Ordinal(dtRadio, "Sequence", m_nColSequence_RB);
			}
			if (null != dtCheck)
			{
				m_nColItemID_CB			= Ordinal(dtCheck, "ItemID", m_nColItemID_CB);
				m_nColSurveyItemsID_CB	= Ordinal(dtCheck, "SurveyItemsID", m_nColSurveyItemsID_CB);
				m_nColLabel_CB			= Ordinal(dtCheck, "Label", m_nColLabel_CB);
				m_nColSelected_CB		= Ordinal(dtCheck, "Selected", m_nColSelected_CB);
				m_nColSequence_CB		= Ordinal(dtCheck, "Sequence", m_nColSequence_CB);
			}

			// Without an items table the form stays empty, even if radio or check tables were
			// found.
			if (null != dtItems)
				LoadItems(dtItems, dtRadio, dtCheck);
		}

		/// <summary>
		/// Turns the live item rows into survey item objects in Sequence order and appends them to
		/// m_arItems. Groups pull their members from the radio or check table through GetMembers.
		/// </summary>
		private void LoadItems(DataTable dtItems, DataTable dtRadio, DataTable dtCheck)
		{
			List<DataRow> rows = new List<DataRow>();
			foreach (DataRow row in dtItems.Rows)
			{
				// Deleted rows are skipped because reading their values throws. A null
				// LiveSurveyItem converts to false, so that row is left out.
				if (DataRowState.Deleted != row.RowState && ToBool(row[m_nColLiveSurveyItem]))
					rows.Add(row);
			}
			SortBySequence(rows, m_nColSequence);

			foreach (DataRow row in rows)
			{
				int		nID			= ToInt(row[m_nColSurveyItemID]);
				int		nFieldType	= ToInt(row[m_nColFieldType]);
				string	sLabel		= ToStr(row[m_nColFieldLabel]);
				bool	bRequired	= ToBool(row[m_nColRequired]);
				string	sDefault	= ToStr(row[m_nColPrePopulate]);
				string	sToolTip	= ToStr(row[m_nColToolTip]);

				// A field type with no case here, RadioButtonItem among them, adds nothing to the
				// form.
				switch ((ChatSurveyFieldType)nFieldType)
				{
					case ChatSurveyFieldType.String:
					case ChatSurveyFieldType.Number:
						// String and Number both become a text box; only TypeEnumValue keeps them
						// apart.
						m_arItems.Add(new SurveyTextBox(nID, nFieldType, sLabel, sToolTip, bRequired, sDefault));
						break;
					case ChatSurveyFieldType.Paragraph:
						m_arItems.Add(new SurveyTextArea(nID, nFieldType, sLabel, sToolTip, bRequired, sDefault));
						break;
					case ChatSurveyFieldType.VisitorName:
						m_arItems.Add(new SurveyVisitorName(nID, nFieldType, sLabel, sToolTip, bRequired, sDefault));
						break;
					case ChatSurveyFieldType.VisitorEmailAddress:
						m_arItems.Add(new SurveyVisitorEmailAddress(nID, nFieldType, sLabel, sToolTip, bRequired, sDefault));
						break;
					case ChatSurveyFieldType.DisplayText:
					case ChatSurveyFieldType.RichText:
						// Static text keeps only FieldLabel as its value; tooltip, Required and
						// PrePopulate are dropped.
						m_arItems.Add(new SurveyLabel(nID, nFieldType, sLabel));
						break;
					// sDefault comes from ToStr, so it is never null and Trim is safe. The compare
					// ignores case, so " selected " trims to "selected" and starts the box ticked.
					case ChatSurveyFieldType.CheckBoxItem:
						// A lone check box keeps its initial state as "Selected" in PrePopulate
						m_arItems.Add(new SurveyCheckBox(nID, nFieldType, sLabel, sToolTip,
							0 == String.Compare("Selected", sDefault.Trim(), true)));
						break;
					case ChatSurveyFieldType.CheckBox:
					{
						// Members are the CheckBoxes rows whose SurveyItemsID equals this item's
						// ID, in Sequence order. Each member takes the group's tooltip and the
						// CheckBoxItem type. A group with no matching rows is still added, empty.
						SurveyCheckBoxGroup grp = new SurveyCheckBoxGroup(nID, nFieldType, sLabel, sToolTip);
						foreach (DataRow member in GetMembers(dtCheck, nID, m_nColSurveyItemsID_CB, m_nColSequence_CB))
						{
							grp.CheckBoxes.Add(new SurveyCheckBox(ToInt(member[m_nColItemID_CB]),
								(int)ChatSurveyFieldType.CheckBoxItem, ToStr(member[m_nColLabel_CB]), sToolTip,
								ToBool(member[m_nColSelected_CB])));
						}
						m_arItems.Add(grp);
						break;
					}
					case ChatSurveyFieldType.RadioButton:
					{
						// Members are matched through SurveyItemsID just as check boxes are. Radio
						// buttons carry no tooltip of their own.
						SurveyRadioButtonGroup grp = new SurveyRadioButtonGroup(nID, nFieldType, sLabel, sToolTip);
						foreach (DataRow member in GetMembers(dtRadio, nID, m_nColSurveyItemsID_RB, m_nColSequence_RB))
						{
							grp.Buttons.Add(new SurveyRadioButtonGroup.SurveyRadioButton(ToInt(member[m_nColItemID_RB]),
								(int)ChatSurveyFieldType.RadioButtonItem, ToStr(member[m_nColLabel_RB]),
								ToBool(member[m_nColSelected_RB])));
						}
						m_arItems.Add(grp);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the non-deleted rows of dt whose parent column equals nParentID, sorted by
		/// sequence. A null table gives an empty list. A null parent value reads as 0, so such rows
		/// match a parent ID of 0.
		/// </summary>
		private static List<DataRow> GetMembers(DataTable dt, int nParentID, int nColParent, int nColSequence)
		{
			List<DataRow> rows = new List<DataRow>();
			if (null != dt)
			{
				foreach (DataRow row in dt.Rows)
				{
					if (DataRowState.Deleted != row.RowState && nParentID == ToInt(row[nColParent]))
						rows.Add(row);
				}
			}
			SortBySequence(rows, nColSequence);
			return rows;
		}

		// Orders by the sequence column; rows with equal sequence keep their table order
		private static void SortBySequence(List<DataRow> rows, int nColSequence)
		{
			// List.Sort is not stable, so each row's starting index is recorded and used to break
			// ties. For example, rows A(2), B(1), C(2) sort to B, A, C. Null sequences read as 0
			// and sort first.
			Dictionary<DataRow, int> position = new Dictionary<DataRow, int>();
			for (int i = 0; i < rows.Count; i++)
				position[rows[i]] = i;
			rows.Sort(delegate(DataRow a, DataRow b)
			{
				int n = ToInt(a[nColSequence]).CompareTo(ToInt(b[nColSequence]));
				return (0 != n) ? n : position[a].CompareTo(position[b]);
			});
		}

		private static DataTable GetTable(DataSet ds, string sName, int nIndex)
		{
			DataTable dt = ds.Tables[sName];
			// The positional fallback applies only when the table at that index still has a
			// default name starting with "Table". For example, when a four-result Fill names its
			// tables Table..Table3 and "SurveyItems" is absent, "Table1" is used.
			if (null == dt && ds.Tables.Count > nIndex && ds.Tables[nIndex].TableName.StartsWith("Table"))
				dt = ds.Tables[nIndex];
			return dt;
		}

		private static int Ordinal(DataTable dt, string sColumn, int nDefault)
		{
			// IndexOf gives -1 for an unknown column, and the caller's default ordinal is returned
			// in that case.
			int n = dt.Columns.IndexOf(sColumn);
			return (-1 == n) ? nDefault : n;
		}

		private static int ToInt(object o)
		{
			// null and DBNull give 0. Any other value goes through Convert.ToInt32, which throws
			// on text that isn't a number.
			return (null == o || DBNull.Value == o) ? 0 : Convert.ToInt32(o);
		}

		private static bool ToBool(object o)
		{
			// null and DBNull give false. Numbers convert as nonzero meaning true; strings must
			// read "True" or "False" to convert.
			return (null == o || DBNull.Value == o) ? false : Convert.ToBoolean(o);
		}

		private static string ToStr(object o)
		{
			// null and DBNull give "", so callers can call Trim or Length on the result without a
			// check.
			return (null == o || DBNull.Value == o) ? "" : o.ToString();
		}

		/// <summary>
		/// A deep copy: the copy's items can be answered without touching this form.
		/// </summary>
		public SurveyForm Clone()
		{
			// MemberwiseClone would leave the copy pointing at this form's item list. A new list
			// of copied items is therefore built, so answers set on the copy never reach this
			// form.
			SurveyForm form = (SurveyForm)this.MemberwiseClone();
			form.m_arItems = new ArrayList(m_arItems.Count);
			foreach (object item in m_arItems)
				form.m_arItems.Add(((ISurveyItemCopy)item).Copy());
			return form;
		}

		public ChatSurveyType SurveyType
		{
			get { return m_SurveyType; }
		}

		/// <summary>
		/// This is the form's own list, not a copy; changes made through it change the form.
		/// </summary>
		public ArrayList SurveyFormItems
		{
			get { return m_arItems; }
		}

		/// <summary>
		/// The name the visitor gave in the visitor-name item, or "Visitor".
		/// </summary>
		public string ChatName
		{
			get
			{
				// The first visitor-name item with a non-blank answer wins, and its answer is
				// returned trimmed. An empty or all-space answer is passed over, and "Visitor" is
				// returned when no item qualifies.
				foreach (object item in m_arItems)
				{
					SurveyVisitorName vn = item as SurveyVisitorName;
					if (null != vn && null != vn.Value && vn.Value.Trim().Length > 0)
						return vn.Value.Trim();
				}
				return "Visitor";
			}
		}

		public string QueueEmailAddress
		{
			get { return m_sQueueEmail; }
		}

		public string EmailSubject
		{
			get
			{
				// Only the Offline type gets "Offline message from"; every other type reads
				// "Survey response from".
				if (ChatSurveyType.Offline == m_SurveyType)
					return "Offline message from " + ChatName;
				return "Survey response from " + ChatName;
			}
		}

		/// <summary>
		/// Plain-text e-mail body: one "label: answer" line per question (display texts are left out).
		/// </summary>
		public string ConvertItemsToEmail()
		{
			// Static labels match no branch, so they are left out of the body. Each line ends in
			// CRLF, and a null text answer prints as empty.
			StringBuilder sb = new StringBuilder();
			foreach (object item in m_arItems)
			{
				if (item is SurveyTextItem)
				{
					SurveyTextItem txt = (SurveyTextItem)item;
					sb.AppendFormat("{0}: {1}\r\n", txt.Label, txt.Value);
				}
				else if (item is SurveyCheckBox)
				{
					SurveyCheckBox chk = (SurveyCheckBox)item;
					sb.AppendFormat("{0}: {1}\r\n", chk.Label, chk.Checked ? "Yes" : "No");
				}
				else if (item is SurveyCheckBoxGroup)
				{
					SurveyCheckBoxGroup grp = (SurveyCheckBoxGroup)item;
					ArrayList chosen = new ArrayList();
					foreach (SurveyCheckBox chk in grp.CheckBoxes)
						if (chk.Checked) chosen.Add(chk.Label);
					// Only ticked labels are joined: a group "Topics" with Billing and Sales
					// ticked gives "Topics: Billing, Sales". With none ticked, the line is
					// "Topics: ".
					sb.AppendFormat("{0}: {1}\r\n", grp.GroupLabel, String.Join(", ", (string[])chosen.ToArray(typeof(string))));
				}
				else if (item is SurveyRadioButtonGroup)
				{
					SurveyRadioButtonGroup grp = (SurveyRadioButtonGroup)item;
					ArrayList chosen = new ArrayList();
					foreach (SurveyRadioButtonGroup.SurveyRadioButton rb in grp.Buttons)
						if (rb.Checked) chosen.Add(rb.Label);
					sb.AppendFormat("{0}: {1}\r\n", grp.GroupLabel, String.Join(", ", (string[])chosen.ToArray(typeof(string))));
				}
			}
			return sb.ToString();
		}

		#region Column ordinals (used by the GUI's survey editor)
		/// <summary>
		/// These are the ordinals resolved by the constructor. For a null DataSet, or a table
		/// lacking a column, they are the built-in defaults.
		/// </summary>
		public int ColSurveyItemID		{ get { return m_nColSurveyItemID; } }
		public int ColSurveyID			{ get { return m_nColSurveyID; } }
		public int ColFieldType			{ get { return m_nColFieldType; } }
		public int ColFieldLabel		{ get { return m_nColFieldLabel; } }
		public int ColRequired			{ get { return m_nColRequired; } }
		public int ColPrePopulate		{ get { return m_nColPrePopulate; } }
		public int ColToolTip			{ get { return m_nColToolTip; } }
		public int ColSequence			{ get { return m_nColSequence; } }
		public int ColLiveSurveyItem	{ get { return m_nColLiveSurveyItem; } }
		public int ColItemID_RB			{ get { return m_nColItemID_RB; } }
		public int ColSurveyItemsID_RB	{ get { return m_nColSurveyItemsID_RB; } }
		public int ColLabel_RB			{ get { return m_nColLabel_RB; } }
		public int ColSelected_RB		{ get { return m_nColSelected_RB; } }
		public int ColSequence_RB		{ get { return m_nColSequence_RB; } }
		public int ColItemID_CB			{ get { return m_nColItemID_CB; } }
		public int ColSurveyItemsID_CB	{ get { return m_nColSurveyItemsID_CB; } }
		public int ColLabel_CB			{ get { return m_nColLabel_CB; } }
		public int ColSelected_CB		{ get { return m_nColSelected_CB; } }
		public int ColSequence_CB		{ get { return m_nColSequence_CB; } }
		#endregion

		#region Answered surveys as HTML (the "ChatSurveys" table sent to the operator GUI)
		/// <summary>
		/// Reads the ChatSurveys table (ChatID, SurveyType, FieldType, SurveyItemLabel, CheckBoxLabel,
		/// RadioButtonLabel, Data) into ChatSurveyType -> (chatID -> ArrayList of HTML table rows).
		/// </summary>
		public static Hashtable LoadChatSurveyItems(DataTable dtChatSurveys)
		{
			// The result is a two-level table: survey type, then chat ID, then a list of row
			// strings in the order the rows appear in the table.
			Hashtable htTypes = new Hashtable();
			if (null == dtChatSurveys)
				return htTypes;

			DataColumnCollection cols = dtChatSurveys.Columns;
			int nChatID		= cols.IndexOf("ChatID");
			int nType		= cols.IndexOf("SurveyType");
			int nField		= cols.IndexOf("FieldType");
			int nLabel		= cols.IndexOf("SurveyItemLabel");
			int nCheckBox	= cols.IndexOf("CheckBoxLabel");
			int nRadio		= cols.IndexOf("RadioButtonLabel");
			int nData		= cols.IndexOf("Data");
			// ChatID and SurveyType are required, and the result is empty without them. Any other
			// missing column reads as 0, "" or null below.
			if (-1 == nChatID || -1 == nType)
				return htTypes;

			foreach (DataRow row in dtChatSurveys.Rows)
			{
				if (DataRowState.Deleted == row.RowState)
					continue;

				ChatSurveyType type	= (ChatSurveyType)ToInt(row[nType]);
				int nChat			= ToInt(row[nChatID]);

				// Keys are boxed ChatSurveyType values, and chats are keyed by boxed int. Callers
				// must look up with a ChatSurveyType, because a boxed int does not equal a boxed
				// enum value.
				Hashtable htChats = htTypes[type] as Hashtable;
				if (null == htChats)
				{
					htChats = new Hashtable();
					htTypes[type] = htChats;
				}
				ArrayList arRows = htChats[nChat] as ArrayList;
				if (null == arRows)
				{
					arRows = new ArrayList();
					htChats[nChat] = arRows;
				}

				ChatSurveyFieldType field	= (ChatSurveyFieldType)(-1 == nField ? 0 : ToInt(row[nField]));
				string sMember				= (-1 == nCheckBox) ? "" : ToStr(row[nCheckBox]);
				// CheckBoxLabel takes precedence. RadioButtonLabel is read only when the check-box
				// label is empty or the column is missing.
				if (0 == sMember.Length && -1 != nRadio)
					sMember = ToStr(row[nRadio]);
				object oData				= (-1 == nData) ? null : row[nData];
				string sData				= (null == oData || DBNull.Value == oData) ? null : oData.ToString();

				// A non-empty member label marks the row as a group member, which shows only when
				// Data is non-empty. Otherwise the row is formatted from SurveyItemLabel.
				if (sMember.Length > 0)
					arRows.Add(FormatSurveyItemRow(field, sMember, sData, true));
				else
					arRows.Add(FormatSurveyItemRow(field, (-1 == nLabel) ? "" : ToStr(row[nLabel]), sData, false));
			}
			return htTypes;
		}

		/// <summary>
		/// Wraps rows made by LoadChatSurveyItems (or FormatChat) in a titled table; "" when there are none.
		/// </summary>
		public static string FormatSurveyItemsIntoHtmlTable(ChatSurveyType type, string sItems)
		{
			// null or empty row text yields "", so callers can skip an empty survey without
			// testing for it.
			if (null == sItems || 0 == sItems.Length)
				return "";
			return "<table class=\"survey\"><tr><th class=\"surveyTitle\" colspan=\"2\">"
				+ SurveyTitle(type) + "</th></tr>" + sItems + "</table>";
		}

		/// <summary>
		/// Types without a named case fall back to the enum name followed by " survey".
		/// </summary>
		private static string SurveyTitle(ChatSurveyType type)
		{
			switch (type)
			{
				case ChatSurveyType.PreChat:	return "Pre-chat survey";
				case ChatSurveyType.PostChat:	return "Post-chat survey";
				case ChatSurveyType.Offline:	return "Offline message";
				default:						return type.ToString() + " survey";
			}
		}

		/// <summary>
		/// One answered item as an HTML table row. Labels are the survey's own (may hold HTML);
		/// the visitor's data is encoded. A group member shows only when selected; a non-empty Data
		/// means selected.
		/// </summary>
		internal static string FormatSurveyItemRow(ChatSurveyFieldType field, string sLabel, string sData, bool bGroupMember)
		{
			// Any non-empty Data counts as selected, whatever its text.
			bool bSelected = (null != sData && sData.Length > 0);
			if (bGroupMember)
			{
				// An unselected member returns "", so concatenating all rows simply leaves it out.
				// A selected member shows its label in the answer column under an empty question
				// cell.
				return bSelected
					? "<tr><td class=\"surveyQuestion\"></td><td class=\"surveyAnswer\">" + sLabel + "</td></tr>"
					: "";
			}
			switch (field)
			{
				case ChatSurveyFieldType.DisplayText:
				case ChatSurveyFieldType.RichText:
					return "<tr><td class=\"surveyLabel\" colspan=\"2\">" + sLabel + "</td></tr>";
				case ChatSurveyFieldType.CheckBox:
				case ChatSurveyFieldType.RadioButton:
					// A group heading gets an empty answer cell; its selected members follow as
					// their own rows.
					return "<tr><td class=\"surveyQuestion\">" + sLabel + "</td><td class=\"surveyAnswer\"></td></tr>";
				case ChatSurveyFieldType.CheckBoxItem:
				case ChatSurveyFieldType.RadioButtonItem:
					return "<tr><td class=\"surveyQuestion\">" + sLabel + "</td><td class=\"surveyAnswer\">"
						+ (bSelected ? "Yes" : "No") + "</td></tr>";
				default:
					// The answer is encoded before line breaks become <br>, so the inserted tags
					// are not escaped. "\r\n" is replaced first so it yields one <br>, not two;
					// for example "a\r\nb" becomes "a<br>b". Labels are inserted as they stand.
					string sAnswer = WebUtility.HtmlEncode(null == sData ? "" : sData)
						.Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("\r", "<br>");
					return "<tr><td class=\"surveyQuestion\">" + sLabel + "</td><td class=\"surveyAnswer\">" + sAnswer + "</td></tr>";
			}
		}
		#endregion

		#region Survey items
		// Lets Clone copy any item without knowing its class
		private interface ISurveyItemCopy
		{
			/// <summary>
			/// Returns an independent copy of the item for Clone; groups also copy their members.
			/// </summary>
			object Copy();
		}

		/// <summary>Static text (display text or rich text).</summary>
		[Serializable]
		public class SurveyLabel : ISurveyItemCopy
		{
			/// <summary>
			/// m_sValue holds the display text itself; a label has no answer.
			/// </summary>
			private int		m_nDatabaseID;
			private int		m_nType;
			private string	m_sValue;

			internal SurveyLabel(int nDatabaseID, int nType, string sValue)
			{
				m_nDatabaseID	= nDatabaseID;
				m_nType			= nType;
				m_sValue		= sValue;
			}

			public int DatabaseID		{ get { return m_nDatabaseID; } }
			public int TypeEnumValue	{ get { return m_nType; } }
			public string Value			{ get { return m_sValue; } set { m_sValue = value; } }

			/// <summary>
			/// A shallow copy suffices because every field is an int or a string.
			/// </summary>
			object ISurveyItemCopy.Copy() { return MemberwiseClone(); }
		}

		/// <summary>
		/// Shared state of the text-entry items. The four entry classes derive only from this,
		/// never from one another, so callers can test them with "is" in any order.
		/// </summary>
		[Serializable]
		public abstract class SurveyTextItem : ISurveyItemCopy
		{
			/// <summary>
			/// Fields are set once by LoadItems; only Value changes as the visitor answers.
			/// </summary>
			private int		m_nDatabaseID;
			private int		m_nType;
			private string	m_sLabel;
			private string	m_sToolTip;
			private bool	m_bRequired;
			private string	m_sValue;

			internal SurveyTextItem(int nDatabaseID, int nType, string sLabel, string sToolTip, bool bRequired, string sValue)
			{
				m_nDatabaseID	= nDatabaseID;
				m_nType			= nType;
				m_sLabel		= sLabel;
				m_sToolTip		= sToolTip;
				m_bRequired		= bRequired;
				m_sValue		= sValue;
			}

			public int DatabaseID		{ get { return m_nDatabaseID; } }
			public int TypeEnumValue	{ get { return m_nType; } }
			public string Label			{ get { return m_sLabel; } }
			public string ToolTip		{ get { return m_sToolTip; } }
			public bool Required		{ get { return m_bRequired; } }
			public string Value			{ get { return m_sValue; } set { m_sValue = value; } }

			/// <summary>
			/// A shallow copy suffices here; strings are immutable, so the copy's Value can be
			/// replaced without affecting the original.
			/// </summary>
			object ISurveyItemCopy.Copy() { return MemberwiseClone(); }
		}

		/// <summary>Single-line entry (text or number).</summary>
		[Serializable]
		public sealed class SurveyTextBox : SurveyTextItem
		{
			internal SurveyTextBox(int nDatabaseID, int nType, string sLabel, string sToolTip, bool bRequired, string sValue)
				: base(nDatabaseID, nType, sLabel, sToolTip, bRequired, sValue) {}
		}

		/// <summary>Multi-line entry.</summary>
		[Serializable]
		public sealed class SurveyTextArea : SurveyTextItem
		{
			internal SurveyTextArea(int nDatabaseID, int nType, string sLabel, string sToolTip, bool bRequired, string sValue)
				: base(nDatabaseID, nType, sLabel, sToolTip, bRequired, sValue) {}
		}

		/// <summary>The visitor's name; it becomes the chat's name.</summary>
		[Serializable]
		public sealed class SurveyVisitorName : SurveyTextItem
		{
			internal SurveyVisitorName(int nDatabaseID, int nType, string sLabel, string sToolTip, bool bRequired, string sValue)
				: base(nDatabaseID, nType, sLabel, sToolTip, bRequired, sValue) {}
		}

		/// <summary>The visitor's e-mail address.</summary>
		[Serializable]
		public sealed class SurveyVisitorEmailAddress : SurveyTextItem
		{
			internal SurveyVisitorEmailAddress(int nDatabaseID, int nType, string sLabel, string sToolTip, bool bRequired, string sValue)
				: base(nDatabaseID, nType, sLabel, sToolTip, bRequired, sValue) {}
		}

		/// <summary>A tick box, alone or as a member of a SurveyCheckBoxGroup.</summary>
		[Serializable]
		public sealed class SurveyCheckBox : ISurveyItemCopy
		{
			/// <summary>
			/// Used both for a lone tick box (CheckBoxItem with PrePopulate) and as a group member
			/// built from the CheckBoxes table.
			/// </summary>
			private int		m_nDatabaseID;
			private int		m_nType;
			private string	m_sLabel;
			private string	m_sToolTip;
			private bool	m_bChecked;

			internal SurveyCheckBox(int nDatabaseID, int nType, string sLabel, string sToolTip, bool bChecked)
			{
				m_nDatabaseID	= nDatabaseID;
				m_nType			= nType;
				m_sLabel		= sLabel;
				m_sToolTip		= sToolTip;
				m_bChecked		= bChecked;
			}

			public int DatabaseID		{ get { return m_nDatabaseID; } }
			public int TypeEnumValue	{ get { return m_nType; } }
			public string Label			{ get { return m_sLabel; } }
			public string ToolTip		{ get { return m_sToolTip; } }
			public bool Checked			{ get { return m_bChecked; } set { m_bChecked = value; } }

			/// <summary>
			/// All fields are value types or strings, so a memberwise copy is already independent.
			/// </summary>
			object ISurveyItemCopy.Copy() { return MemberwiseClone(); }
		}

		/// <summary>A labelled group of tick boxes (CheckBoxes holds SurveyCheckBox).</summary>
		[Serializable]
		public sealed class SurveyCheckBoxGroup : ISurveyItemCopy
		{
			private int			m_nID;
			private int			m_nType;
			private string		m_sGroupLabel;
			private string		m_sToolTip;
			/// <summary>
			/// Filled by LoadItems after construction through the CheckBoxes property.
			/// </summary>
			private ArrayList	m_arCheckBoxes = new ArrayList();

			internal SurveyCheckBoxGroup(int nID, int nType, string sGroupLabel, string sToolTip)
			{
				m_nID			= nID;
				m_nType			= nType;
				m_sGroupLabel	= sGroupLabel;
				m_sToolTip		= sToolTip;
			}

			public int ID				{ get { return m_nID; } }
			public int TypeEnumValue	{ get { return m_nType; } }
			public string GroupLabel	{ get { return m_sGroupLabel; } }
			public string ToolTip		{ get { return m_sToolTip; } }
			public IList CheckBoxes		{ get { return m_arCheckBoxes; } }

			object ISurveyItemCopy.Copy()
			{
				// MemberwiseClone shares the member list, so a new list of copied boxes is built;
				// ticking a box in the copy leaves the original unchanged.
				SurveyCheckBoxGroup grp = (SurveyCheckBoxGroup)MemberwiseClone();
				grp.m_arCheckBoxes = new ArrayList(m_arCheckBoxes.Count);
				foreach (ISurveyItemCopy chk in m_arCheckBoxes)
					grp.m_arCheckBoxes.Add(chk.Copy());
				return grp;
			}
		}

		/// <summary>A one-of-N choice (Buttons holds SurveyRadioButton).</summary>
		[Serializable]
		public sealed class SurveyRadioButtonGroup : ISurveyItemCopy
		{
			private int			m_nID;
			private int			m_nType;
			private string		m_sGroupLabel;
			private string		m_sToolTip;
			private ArrayList	m_arButtons = new ArrayList();

			internal SurveyRadioButtonGroup(int nID, int nType, string sGroupLabel, string sToolTip)
			{
				m_nID			= nID;
				m_nType			= nType;
				m_sGroupLabel	= sGroupLabel;
				m_sToolTip		= sToolTip;
			}

			public int ID				{ get { return m_nID; } }
			public int TypeEnumValue	{ get { return m_nType; } }
			public string GroupLabel	{ get { return m_sGroupLabel; } }
			public string ToolTip		{ get { return m_sToolTip; } }
			public IList Buttons		{ get { return m_arButtons; } }

			object ISurveyItemCopy.Copy()
			{
				// Same as the check-box group: members are copied into a new list so the copy's
				// Checked flags stay separate.
				SurveyRadioButtonGroup grp = (SurveyRadioButtonGroup)MemberwiseClone();
				grp.m_arButtons = new ArrayList(m_arButtons.Count);
				foreach (SurveyRadioButton rb in m_arButtons)
					grp.m_arButtons.Add(rb.Copy());
				return grp;
			}

			/// <summary>
			/// Does not implement ISurveyItemCopy; it is copied only through its group's Copy.
			/// </summary>
			[Serializable]
			public sealed class SurveyRadioButton
			{
				private int		m_nDatabaseID;
				private int		m_nType;
				private string	m_sLabel;
				private bool	m_bChecked;

				internal SurveyRadioButton(int nDatabaseID, int nType, string sLabel, bool bChecked)
				{
					m_nDatabaseID	= nDatabaseID;
					m_nType			= nType;
					m_sLabel		= sLabel;
					m_bChecked		= bChecked;
				}

				public int DatabaseID		{ get { return m_nDatabaseID; } }
				public int TypeEnumValue	{ get { return m_nType; } }
				public string Label			{ get { return m_sLabel; } }
				public bool Checked			{ get { return m_bChecked; } set { m_bChecked = value; } }

				/// <summary>
				/// Every field is a value type or a string, so a memberwise copy is enough.
				/// </summary>
				internal SurveyRadioButton Copy() { return (SurveyRadioButton)MemberwiseClone(); }
			}
		}
		#endregion
	}
}
