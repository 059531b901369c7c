// Stand-in for SQL Server: the in-memory tables (lists of rows), loaded from the seed file.
// Writes made inside a transaction record how to undo them, so a rollback restores the tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SqlServerStandIn
{
	/// <summary>One table row: column name (any case) to value; null = NULL.</summary>
	class Row : Dictionary<string, object>
	{
		public Row() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>
		/// A name that is not a column of the table gives null here, while SQL Server rejects an
		/// unknown column name with an error.
		/// </summary>
		public object Get(string column)
		{
			object v;
			return TryGetValue(column, out v) ? v : null;
		}

		public int Int(string column) { return Convert.ToInt32(this[column]); }
		public bool Bit(string column) { object v = Get(column); return null != v && Convert.ToBoolean(v); }
		public string Str(string column) { return Get(column) as string; }
	}

	class Table
	{
		public readonly string Name;
		public readonly Dictionary<string, ColType> Columns = new Dictionary<string, ColType>(StringComparer.OrdinalIgnoreCase);
		public readonly string IdentityColumn;	// the first column, when it is an identity
		public readonly List<Row> Rows = new List<Row>();
		public int NextId = 1;

		public Table(string name, bool identity, string[] columns)
		{
			Name = name;
			foreach (string c in columns)
			{
				int colon = c.IndexOf(':');
				Columns.Add(c.Substring(0, colon), Database.ParseType(c[colon + 1]));
			}
			if (identity)
				IdentityColumn = columns[0].Substring(0, columns[0].IndexOf(':'));
		}
	}

	class Database
	{
		readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Where the running call records its undo steps (null outside a transaction).</summary>
		public List<Action> Undo;

		public Database()
		{
			Define("SysAdmins", true, "SysAdminID:I", "Username:S", "Password:S");
			Define("Accounts", true, "AccountID:I", "AccountName:S");
			Define("Sites", true, "SiteID:I", "AccountID:I", "SiteName:S", "SMTP:S");
			Define("Queues", true, "QueueID:I", "SiteID:I", "QueueName:S", "Email:S", "ACDType:I",
				"ImageOnline:X", "ImageAway:X", "ImageBackIn5:X", "ImageLunch:X",
				"ImageOnlineDesc:S", "ImageAwayDesc:S", "ImageBackIn5Desc:S", "ImageLunchDesc:S", "ChatStyle:T");
			Define("Operators", true, "OperatorID:I", "AccountID:I", "OperatorLogin:S", "Password:S",
				"IsAccountAdmin:B", "MaxSimultaneousChats:I", "IMAvail:B");
			Define("OperatorSites", false, "OperatorID:I", "SiteID:I", "IsSiteAdmin:B");
			Define("OperatorQueues", false, "OperatorID:I", "SiteID:I", "QueueID:I");
			Define("ActiveQueues", false, "OperatorID:I", "SiteID:I", "QueueID:I");
			Define("AccountCannedResponses", true, "ResponseID:I", "AccountID:I", "ResponseName:S", "ResponseText:T");
			Define("OperatorCannedResponses", true, "ResponseID:I", "OperatorID:I", "ResponseName:S", "ResponseText:T",
				"Sequence:I", "Shortcut:B", "IsURL:B", "PendingDelete:B");
			Define("AccountResponseAssoc", false, "OperatorID:I", "AcctResponseID:I", "Sequence:I", "PendingDelete:B");
			Define("Surveys", true, "SurveyID:I", "QueueID:I", "SurveyType:I", "Enabled:B");
			Define("SurveyItems", true, "SurveyItemID:I", "SurveyID:I", "FieldType:I", "FieldLabel:S", "Required:B",
				"PrePopulate:S", "ToolTip:S", "Sequence:I", "LiveSurveyItem:B");
			// Members of check box and radio button groups
			Define("SurveyChoices", true, "ItemID:I", "SurveyItemsID:I", "IsRadioButton:B", "Label:S", "Selected:B", "Sequence:I");
			Define("Chats", true, "ChatID:I", "SiteID:I", "QueueID:I", "StartTime:D", "EndTime:D", "ChatName:S",
				"AcceptingOperatorID:I", "TypeOfChat:I");
			Define("SurveyResponses", true, "ResponseItemID:I", "ChatID:I", "SurveyType:I", "FieldType:I", "SurveyItemID:I",
				"CheckBoxID:I", "RadioButtonID:I", "DropDownOrListID:I", "Data:T");
			Define("ChatSegments", true, "SegmentID:I", "ChatID:I", "OperatorID:I", "SessionID:I", "Private:B",
				"ChatActionID:I", "Text:T", "SegTime:D", "TargetOperatorID:I", "TargetQueueID:I");
			Define("SiteSessions", true, "SessionID:I", "SiteID:I", "BrowserCookie:G", "SessionCookie:G", "ClientIP:S",
				"HostName:S", "UserAgent:S", "ScreenRes:S", "StartTime:D", "EndTime:D");
			Define("SiteSessionPages", true, "PageID:I", "SessionID:I", "PageTime:D", "Target:T", "QueryString:T",
				"PageTitle:S", "Referrer:T", "Cookies:T");
			Define("OperatorIMs", true, "IMID:I", "OpFromID:I", "OpToID:I", "StartTime:D", "EndTime:D", "TypeOfChat:I");
			Define("OperatorIMSegments", true, "SegmentID:I", "IMID:I", "OpFromID:I", "OpToID:I", "Timestamp:D",
				"ChatAction:I", "Text:T");
		}

		public static ColType ParseType(char c)
		{
			switch (c)
			{
				case 'I': return ColType.Int;
				case 'B': return ColType.Bit;
				case 'S': return ColType.Str;
				case 'T': return ColType.Text;
				case 'D': return ColType.DateTime;
				case 'G': return ColType.Guid;
				case 'X': return ColType.Bin;
				default: throw new ArgumentException("Unknown column type " + c);
			}
		}

		void Define(string name, bool identity, params string[] columns)
		{
			_tables.Add(name, new Table(name, identity, columns));
		}

		public Table this[string name] { get { return _tables[name]; } }

		// ---------------------------------------------------------------- queries and writes

		public List<Row> Where(string table, Func<Row, bool> match)
		{
			return this[table].Rows.Where(match).ToList();
		}

		public Row First(string table, Func<Row, bool> match)
		{
			return this[table].Rows.FirstOrDefault(match);
		}

		/// <summary>Inserts a row from name/value pairs; an identity column left out gets the next value.</summary>
		public Row Insert(string table, params object[] nameValues)
		{
			Table t = this[table];
			Row row = new Row();
			foreach (string c in t.Columns.Keys)
				row[c] = null;
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				string column = (string)nameValues[i];
				if (!t.Columns.ContainsKey(column))
					throw new ArgumentException("Table " + table + " has no column " + column);
				// The value is kept exactly as passed, with no check against the column's declared
				// type, while SQL Server converts each value to the column type or fails the
				// insert.
				row[column] = nameValues[i + 1];
			}
			if (null != t.IdentityColumn)
			{
				// An explicit value for the identity column is accepted and NextId is moved past
				// it, while SQL Server refuses an explicit identity value unless IDENTITY_INSERT
				// is on for that table.
				if (null == row[t.IdentityColumn])
					row[t.IdentityColumn] = t.NextId++;
				else
					t.NextId = Math.Max(t.NextId, row.Int(t.IdentityColumn) + 1);
			}
			t.Rows.Add(row);
			if (null != Undo)
				Undo.Add(delegate { t.Rows.Remove(row); });
			return row;
		}

		public void Set(Row row, string column, object value)
		{
			object old = row[column];
			row[column] = value;
			if (null != Undo)
				Undo.Add(delegate { row[column] = old; });
		}

		public int Delete(string table, Func<Row, bool> match)
		{
			Table t = this[table];
			List<Row> gone = t.Rows.Where(match).ToList();
			foreach (Row row in gone)
			{
				int index = t.Rows.IndexOf(row);
				t.Rows.RemoveAt(index);
				if (null != Undo)
					Undo.Add(delegate { t.Rows.Insert(Math.Min(index, t.Rows.Count), row); });
			}
			return gone.Count;
		}

		// ---------------------------------------------------------------- seed

		/// <summary>Each element under the root is one row: its name is the table, its attributes and
		/// child elements are columns (binary columns in base64, times in ISO 8601 UTC).</summary>
		public void LoadSeed(string path)
		{
			XDocument doc = XDocument.Load(path);
			foreach (XElement e in doc.Root.Elements())
			{
				Table t = this[e.Name.LocalName];
				List<object> nameValues = new List<object>();
				foreach (XAttribute a in e.Attributes())
				{
					nameValues.Add(a.Name.LocalName);
					nameValues.Add(Parse(t, a.Name.LocalName, a.Value));
				}
				foreach (XElement c in e.Elements())
				{
					nameValues.Add(c.Name.LocalName);
					nameValues.Add(Parse(t, c.Name.LocalName, c.Value));
				}
				Insert(t.Name, nameValues.ToArray());
			}
		}

		static object Parse(Table t, string column, string text)
		{
			ColType type;
			if (!t.Columns.TryGetValue(column, out type))
				throw new ArgumentException("Table " + t.Name + " has no column " + column);
			switch (type)
			{
				case ColType.Int: return int.Parse(text, CultureInfo.InvariantCulture);
				case ColType.Bit: return "1" == text || "true".Equals(text, StringComparison.OrdinalIgnoreCase);
				case ColType.DateTime: return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				case ColType.Guid: return new Guid(text);
				case ColType.Bin: return Convert.FromBase64String(string.Concat(text.Where(ch => !char.IsWhiteSpace(ch))));
				default: return text;
			}
		}
	}
}
