// Stand-in for SQL Server: the stored procedures the product calls, over the in-memory tables.
// This part: the call plumbing, start-up data, operator login, canned responses, surveys, and
// what the service writes (visitor sessions, chats, instant messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SqlServerStandIn
{
	/// <summary>An error the stand-in reports to the client as a SQL Server error (severity 16).</summary>
	class SqlErrorException : Exception
	{
		public readonly int Number;

		public SqlErrorException(int number, string message) : base(message)
		{
			Number = number;
		}

		public SqlErrorException(string message) : this(50000, message)
		{
		}
	}

	/// <summary>One procedure call: its parameters (by name, without '@') and the result sets it returns.</summary>
	class Call
	{
		readonly Dictionary<string, Param> _params = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
		public readonly List<ResultSet> Sets = new List<ResultSet>();

		public Call(List<Param> parameters)
		{
			foreach (Param p in parameters)
				_params[p.Name] = p;
		}

		public ResultSet NewSet(params string[] columns)
		{
			ResultSet set = new ResultSet(columns);
			Sets.Add(set);
			return set;
		}

		public object Value(string name)
		{
			Param p;
			return _params.TryGetValue(name, out p) ? p.Value : null;
		}

		public int? Int(string name) { object v = Value(name); return (null == v) ? (int?)null : Convert.ToInt32(v); }
		public bool? Bool(string name) { object v = Value(name); return (null == v) ? (bool?)null : Convert.ToBoolean(v); }
		public string Str(string name) { object v = Value(name); return (null == v) ? null : Convert.ToString(v); }
		public DateTime? Date(string name) { object v = Value(name); return (null == v) ? (DateTime?)null : (DateTime)v; }
		public Guid? Guid(string name) { object v = Value(name); return (null == v) ? (Guid?)null : (Guid)v; }
		public byte[] Bytes(string name) { return Value(name) as byte[]; }

		/// <summary>Sets an output parameter (ignored when the caller did not pass it).</summary>
		public void Out(string name, object value)
		{
			Param p;
			if (_params.TryGetValue(name, out p))
				p.Value = value;
		}
	}

	partial class Procedures
	{
		// Style for queues made without one (the chat page reads it as CSS)
		const string DefaultChatStyle = "body { font-family: Verdana, Arial, sans-serif; font-size: 10pt; }";

		readonly Database _db;
		readonly Dictionary<string, Action<Call>> _procs = new Dictionary<string, Action<Call>>(StringComparer.OrdinalIgnoreCase);

		public Procedures(Database db)
		{
			_db = db;
			foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				if (m.Name.StartsWith("sp_"))
					_procs.Add(m.Name, (Action<Call>)Delegate.CreateDelegate(typeof(Action<Call>), this, m));
			}
		}

		/// <summary>Runs one procedure; its writes are recorded in undo when a transaction is open.</summary>
		public void Run(string name, Call call, List<Action> undo)
		{
			// Only square brackets and a leading dbo. are removed, so a name qualified with a
			// database or with another schema is not found here, though SQL Server would resolve
			// it.
			string key = name.Replace("[", "").Replace("]", "");
			if (key.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
				key = key.Substring(4);
			Action<Call> proc;
			if (!_procs.TryGetValue(key, out proc))
				throw new SqlErrorException(2812, "Could not find stored procedure '" + name + "'.");
			// One lock makes every call run alone over the whole database, while SQL Server runs
			// calls from separate connections at the same time.
			lock (_db)
			{
				// Writes go straight into the shared tables, and only their undo steps wait for
				// the end of the transaction, so other calls see uncommitted rows; SQL Server's
				// default read-committed isolation does not let other sessions read them before
				// commit.
				_db.Undo = undo;
				try
				{
					proc(call);
				}
				finally
				{
					_db.Undo = null;
				}
			}
		}

		public void Undo(List<Action> undo)
		{
			lock (_db)
			{
				for (int i = undo.Count - 1; i >= 0; i--)
					undo[i]();
				undo.Clear();
			}
		}

		// ---------------------------------------------------------------- helpers

		static bool Same(object a, string b)
		{
			// Compares ordinally and ignores case; SQL Server's = also ignores trailing spaces,
			// which this comparison does not.
			return null != a && null != b && string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);
		}

		static bool Is(Row row, string column, int? value)
		{
			object v = row.Get(column);
			return null != v && value.HasValue && Convert.ToInt32(v) == value.Value;
		}

		Row Account(int? id) { return _db.First("Accounts", r => Is(r, "AccountID", id)); }
		Row Site(int? id) { return _db.First("Sites", r => Is(r, "SiteID", id)); }
		Row Queue(int? id) { return _db.First("Queues", r => Is(r, "QueueID", id)); }
		Row Operator(int? id) { return _db.First("Operators", r => Is(r, "OperatorID", id)); }

		// ---------------------------------------------------------------- start-up

		/// <summary>Exactly 3 sets: sites (with account and SMTP server), queues, database version.</summary>
		void sp_init_velroren(Call c)
		{
			ResultSet sites = c.NewSet("SiteID:I", "SiteName:S", "AccountID:I", "AccountName:S", "SMTPServer:S");
			foreach (Row s in _db["Sites"].Rows)
			{
				Row a = Account(s.Int("AccountID"));
				sites.Add(s["SiteID"], s["SiteName"], s["AccountID"], (null == a) ? null : a["AccountName"], s["SMTP"]);
			}
			ResultSet queues = c.NewSet("SiteID:I", "QueueID:I", "Description:S", "ACDType:I", "Email:S",
				"ImageOnline:X", "ImageAway:X", "ImageBackIn5:X", "ImageLunch:X", "ChatStyle:T");
			foreach (Row q in _db["Queues"].Rows)
			{
				queues.Add(q["SiteID"], q["QueueID"], q["QueueName"], q["ACDType"], q["Email"],
					q["ImageOnline"], q["ImageAway"], q["ImageBackIn5"], q["ImageLunch"], q["ChatStyle"]);
			}
			c.NewSet("DBVersion:S").Add("1.0");
		}

		/// <summary>Exactly 4 sets: Survey (0 or 1 row), SurveyItems, RadioButtons, CheckBoxes.
		/// @Enabled NULL = any survey; several match = the newest.</summary>
		void sp_get_queue_survey(Call c)
		{
			int? queueID = c.Int("QueueID"), type = c.Int("SurveyType");
			bool? enabled = c.Bool("Enabled");
			ResultSet survey = c.NewSet("SurveyID:I", "QueueID:I", "SurveyType:I", "Enabled:B");
			ResultSet items = c.NewSet("SurveyItemID:I", "SurveyID:I", "FieldType:I", "FieldLabel:S", "Required:B",
				"PrePopulate:S", "ToolTip:S", "Sequence:I", "LiveSurveyItem:B");
			ResultSet radios = c.NewSet("ItemID:I", "SurveyItemsID:I", "Label:S", "Selected:B", "Sequence:I");
			ResultSet checks = c.NewSet("ItemID:I", "SurveyItemsID:I", "Label:S", "Selected:B", "Sequence:I");

			Row s = _db["Surveys"].Rows
				.Where(r => Is(r, "QueueID", queueID) && Is(r, "SurveyType", type) && (null == enabled || r.Bit("Enabled") == enabled.Value))
				.OrderByDescending(r => r.Int("SurveyID")).FirstOrDefault();
			if (null == s)
				return;
			survey.AddFrom(s);
			foreach (Row item in _db["SurveyItems"].Rows.Where(r => Is(r, "SurveyID", s.Int("SurveyID")))
				.OrderBy(r => r.Int("Sequence")).ThenBy(r => r.Int("SurveyItemID")))
			{
				items.AddFrom(item);
				foreach (Row choice in _db["SurveyChoices"].Rows.Where(r => Is(r, "SurveyItemsID", item.Int("SurveyItemID")))
					.OrderBy(r => r.Int("Sequence")).ThenBy(r => r.Int("ItemID")))
				{
					(choice.Bit("IsRadioButton") ? radios : checks).AddFrom(choice);
				}
			}
		}

		/// <summary>Disables the queue's current survey of the type and creates a new, enabled one.</summary>
		void sp_add_queue_survey(Call c)
		{
			int? queueID = c.Int("QueueID"), type = c.Int("SurveyType");
			if (null == Queue(queueID))
			{
				c.Out("ErrMsg", "Queue " + queueID + " does not exist");
				return;
			}
			foreach (Row s in _db.Where("Surveys", r => Is(r, "QueueID", queueID) && Is(r, "SurveyType", type) && r.Bit("Enabled")))
				_db.Set(s, "Enabled", false);
			Row n = _db.Insert("Surveys", "QueueID", queueID, "SurveyType", type, "Enabled", true);
			c.Out("SurveyID", n["SurveyID"]);
		}

		void sp_add_queue_survey_item(Call c)
		{
			int? surveyID = c.Int("SurveyID");
			if (null == _db.First("Surveys", r => Is(r, "SurveyID", surveyID)))
				throw new SqlErrorException("Survey " + surveyID + " does not exist");
			Row n = _db.Insert("SurveyItems", "SurveyID", surveyID, "FieldType", c.Int("FieldType"),
				"FieldLabel", c.Str("FieldLabel") ?? "", "Required", c.Bool("Required") ?? false,
				"PrePopulate", c.Str("PrePopulate"), "ToolTip", c.Str("ToolTip"), "Sequence", c.Int("Sequence") ?? 0,
				"LiveSurveyItem", true);
			c.Out("SurveyItemID", n["SurveyItemID"]);
		}

		void sp_add_queue_survey_choice(Call c)
		{
			int? itemID = c.Int("SurveyItemID");
			if (null == _db.First("SurveyItems", r => Is(r, "SurveyItemID", itemID)))
				throw new SqlErrorException("Survey item " + itemID + " does not exist");
			_db.Insert("SurveyChoices", "SurveyItemsID", itemID, "IsRadioButton", c.Bool("IsRadioButton") ?? false,
				"Label", c.Str("Label") ?? "", "Selected", c.Bool("Selected") ?? false, "Sequence", c.Int("Sequence") ?? 0);
		}

		// ---------------------------------------------------------------- operators

		static readonly string[] SitesAndQueuesColumns =
		{
			"OperatorID:I", "OperatorLogin:S", "IsAcctAdmin:B", "IMAvail:B", "MaxSimultaneousChats:I",
			"SiteID:I", "SiteName:S", "IsSiteAdmin:B", "QueueID:I", "QueueName:S", "ActiveQueue:I"
		};

		/// <summary>Exactly 4 sets: Authentication (1 row, or 0 rows for a bad login), MySitesAndQueues,
		/// OtherOperatorsSitesAndQueues (other operators of the account on my sites), CannedResponses.</summary>
		void sp_authenticate_operator(Call c)
		{
			string account = c.Str("Account"), login = c.Str("OperatorLogin"), password = c.Str("OperatorPassword");
			ResultSet auth = c.NewSet("AccountID:I", "OperatorID:I", "IsAccountAdmin:B", "IMAvail:B", "Availability:I", "OperatorLogin:S");
			ResultSet mine = c.NewSet(SitesAndQueuesColumns);
			ResultSet others = c.NewSet(SitesAndQueuesColumns);
			ResultSet canned = c.NewSet("ID:I", "IsOperatorResponse:B", "ResponseName:S", "ResponseText:T", "Shortcut:B", "IsURL:B", "Sequence:I");

			Row a = _db.First("Accounts", r => Same(r["AccountName"], account));
			if (null == a || null == password)
				return;
			int accountID = a.Int("AccountID");
			Row op = _db.First("Operators", r => Is(r, "AccountID", accountID) && Same(r["OperatorLogin"], login) && password == r.Str("Password"));
			if (null == op)
				return;
			int operatorID = op.Int("OperatorID");
			auth.Add(accountID, operatorID, op.Bit("IsAccountAdmin"), op.Bit("IMAvail"), 0, op["OperatorLogin"]);

			List<int> mySites = AddSitesAndQueues(mine, op, null);
			foreach (Row other in _db.Where("Operators", r => Is(r, "AccountID", accountID) && r.Int("OperatorID") != operatorID))
				AddSitesAndQueues(others, other, mySites);

			// Operator responses in their order, then account responses: the operator's shortcuts first
			int sequence = 0;
			foreach (Row r in _db.Where("OperatorCannedResponses", x => Is(x, "OperatorID", operatorID) && !x.Bit("PendingDelete"))
				.OrderBy(x => x.Int("Sequence")).ThenBy(x => x.Int("ResponseID")))
			{
				canned.Add(r["ResponseID"], true, r["ResponseName"], r["ResponseText"], r.Bit("Shortcut"), r.Bit("IsURL"), sequence++);
			}
			List<Row> accountResponses = _db.Where("AccountCannedResponses", x => Is(x, "AccountID", accountID));
			List<int> shortcuts = _db.Where("AccountResponseAssoc", x => Is(x, "OperatorID", operatorID) && !x.Bit("PendingDelete"))
				.OrderBy(x => x.Int("Sequence")).Select(x => x.Int("AcctResponseID")).ToList();
			foreach (int id in shortcuts)
			{
				Row r = accountResponses.FirstOrDefault(x => x.Int("ResponseID") == id);
				if (null != r)
					canned.Add(r["ResponseID"], false, r["ResponseName"], r["ResponseText"], true, false, sequence++);
			}
			foreach (Row r in accountResponses.Where(x => !shortcuts.Contains(x.Int("ResponseID"))).OrderBy(x => x.Int("ResponseID")))
				canned.Add(r["ResponseID"], false, r["ResponseName"], r["ResponseText"], false, false, sequence++);
		}

		/// <summary>One row per site and queue the operator may work in (a site without queues: one row
		/// with a NULL queue). An account administrator has every site and queue of the account.
		/// ActiveQueue is the queue ID while the operator is signed into it. Returns the site IDs.</summary>
		List<int> AddSitesAndQueues(ResultSet set, Row op, List<int> onlySites)
		{
			List<int> siteIDs = new List<int>();
			int operatorID = op.Int("OperatorID");
			bool accountAdmin = op.Bit("IsAccountAdmin");
			List<Row> sites = accountAdmin
				? _db.Where("Sites", s => Is(s, "AccountID", op.Int("AccountID")))
				: _db.Where("OperatorSites", p => Is(p, "OperatorID", operatorID)).Select(p => Site(p.Int("SiteID"))).Where(s => null != s).ToList();
			foreach (Row site in sites.OrderBy(s => s.Int("SiteID")))
			{
				int siteID = site.Int("SiteID");
				if (null != onlySites && !onlySites.Contains(siteID))
					continue;
				Row permission = _db.First("OperatorSites", p => Is(p, "OperatorID", operatorID) && Is(p, "SiteID", siteID));
				bool siteAdmin = accountAdmin || (null != permission && permission.Bit("IsSiteAdmin"));
				List<Row> queues = accountAdmin
					? _db.Where("Queues", q => Is(q, "SiteID", siteID))
					: _db.Where("OperatorQueues", p => Is(p, "OperatorID", operatorID) && Is(p, "SiteID", siteID))
						.Select(p => Queue(p.Int("QueueID"))).Where(q => null != q).ToList();
				object[] head = { operatorID, op["OperatorLogin"], accountAdmin, op.Bit("IMAvail"), op["MaxSimultaneousChats"], siteID, site["SiteName"], siteAdmin };
				if (0 == queues.Count)
					set.Add(head.Concat(new object[] { null, null, null }).ToArray());
				foreach (Row q in queues.OrderBy(x => x.Int("QueueID")))
				{
					int queueID = q.Int("QueueID");
					bool active = null != _db.First("ActiveQueues", x => Is(x, "OperatorID", operatorID) && Is(x, "SiteID", siteID) && Is(x, "QueueID", queueID));
					set.Add(head.Concat(new object[] { queueID, q["QueueName"], active ? (object)queueID : null }).ToArray());
				}
				siteIDs.Add(siteID);
			}
			return siteIDs;
		}

		/// <summary>Records (@Add = 1) or removes that the operator is signed into the queue.</summary>
		void sp_modify_active_queues(Call c)
		{
			int? siteID = c.Int("SiteID"), queueID = c.Int("QueueID"), operatorID = c.Int("OperatorID");
			Func<Row, bool> match = r => Is(r, "OperatorID", operatorID) && Is(r, "SiteID", siteID) && Is(r, "QueueID", queueID);
			if (c.Bool("Add") ?? false)
			{
				if (null == _db.First("ActiveQueues", match))
					_db.Insert("ActiveQueues", "OperatorID", operatorID, "SiteID", siteID, "QueueID", queueID);
			}
			else
				_db.Delete("ActiveQueues", match);
		}

		// ---------------------------------------------------------------- operator canned responses
		// At logout: mark all, add the current ones, then purge what is still marked.

		void sp_set_operator_canned_responses_pending_delete(Call c)
		{
			int? operatorID = c.Int("OperatorID");
			foreach (Row r in _db.Where("OperatorCannedResponses", x => Is(x, "OperatorID", operatorID)))
				_db.Set(r, "PendingDelete", true);
			foreach (Row r in _db.Where("AccountResponseAssoc", x => Is(x, "OperatorID", operatorID)))
				_db.Set(r, "PendingDelete", true);
		}

		void sp_add_operator_canned_response(Call c)
		{
			int? operatorID = c.Int("OperatorID");
			if (null == Operator(operatorID))
				throw new SqlErrorException("Operator " + operatorID + " does not exist");
			_db.Insert("OperatorCannedResponses", "OperatorID", operatorID, "ResponseName", c.Str("ResponseName") ?? "",
				"ResponseText", c.Str("ResponseText") ?? "", "Sequence", c.Int("Sequence") ?? 0,
				"Shortcut", c.Bool("Shortcut") ?? false, "IsURL", c.Bool("IsURL") ?? false, "PendingDelete", false);
		}

		void sp_associate_account_canned_response(Call c)
		{
			int? operatorID = c.Int("OperatorID"), responseID = c.Int("AcctResponseID");
			if (null == _db.First("AccountCannedResponses", r => Is(r, "ResponseID", responseID)))
				throw new SqlErrorException("Account canned response " + responseID + " does not exist");
			_db.Insert("AccountResponseAssoc", "OperatorID", operatorID, "AcctResponseID", responseID,
				"Sequence", c.Int("Sequence") ?? 0, "PendingDelete", false);
		}

		void sp_operator_canned_responses_delete_pending(Call c)
		{
			int? operatorID = c.Int("OperatorID");
			_db.Delete("OperatorCannedResponses", r => Is(r, "OperatorID", operatorID) && r.Bit("PendingDelete"));
			_db.Delete("AccountResponseAssoc", r => Is(r, "OperatorID", operatorID) && r.Bit("PendingDelete"));
		}

		// ---------------------------------------------------------------- what the service saves

		void sp_add_site_session(Call c)
		{
			Row n = _db.Insert("SiteSessions", "SiteID", c.Int("SiteID"), "BrowserCookie", c.Guid("BrowserCookie"),
				"SessionCookie", c.Guid("SessionCookie"), "ClientIP", c.Str("ClientIP"), "HostName", c.Str("HostName"),
				"UserAgent", c.Str("UserAgent"), "ScreenRes", c.Str("ScreenRes"),
				"StartTime", c.Date("StartTime"), "EndTime", c.Date("EndTime"));
			c.Out("SessionID", n["SessionID"]);
		}

		void sp_add_site_session_page(Call c)
		{
			int? sessionID = c.Int("SessionID");
			if (null == _db.First("SiteSessions", r => Is(r, "SessionID", sessionID)))
				throw new SqlErrorException("Session " + sessionID + " does not exist");
			_db.Insert("SiteSessionPages", "SessionID", sessionID, "PageTime", c.Date("PageTime"), "Target", c.Str("Target"),
				"QueryString", c.Str("QueryString"), "PageTitle", c.Str("PageTitle"), "Referrer", c.Str("Referrer"),
				"Cookies", c.Str("Cookies"));
		}

		void sp_add_chat(Call c)
		{
			Row n = _db.Insert("Chats", "SiteID", c.Int("SiteID"), "QueueID", c.Int("QueueID"),
				"StartTime", c.Date("StartTime"), "EndTime", c.Date("EndTime"), "ChatName", c.Str("ChatName"),
				"AcceptingOperatorID", c.Int("AcceptingOperatorID"), "TypeOfChat", c.Int("TypeOfChat"));
			c.Out("ChatID", n["ChatID"]);
		}

		void sp_add_survey_response_item(Call c)
		{
			int? chatID = c.Int("ChatID");
			if (null == _db.First("Chats", r => Is(r, "ChatID", chatID)))
				throw new SqlErrorException("Chat " + chatID + " does not exist");
			_db.Insert("SurveyResponses", "ChatID", chatID, "SurveyType", c.Int("SurveyType"), "FieldType", c.Int("FieldType"),
				"SurveyItemID", c.Int("SurveyItemID"), "CheckBoxID", c.Int("CheckBoxID"), "RadioButtonID", c.Int("RadioButtonID"),
				"DropDownOrListID", c.Int("DropDownOrListID"), "Data", c.Str("Data"));
		}

		void sp_add_chat_segment(Call c)
		{
			int? chatID = c.Int("ChatID");
			if (null == _db.First("Chats", r => Is(r, "ChatID", chatID)))
				throw new SqlErrorException("Chat " + chatID + " does not exist");
			_db.Insert("ChatSegments", "ChatID", chatID, "OperatorID", c.Int("OperatorID"), "SessionID", c.Int("SessionID"),
				"Private", c.Bool("Private") ?? false, "ChatActionID", c.Int("ChatActionID"), "Text", c.Str("Text"),
				"SegTime", c.Date("SegTime"), "TargetOperatorID", c.Int("TargetOperatorID"), "TargetQueueID", c.Int("TargetQueueID"));
		}

		void sp_add_operator_im(Call c)
		{
			int? from = c.Int("OpFromID"), to = c.Int("OpToID");
			if (null == Operator(from) || null == Operator(to))
			{
				c.Out("ErrMsg", "Unknown operator in instant message (" + from + ", " + to + ")");
				return;
			}
			Row n = _db.Insert("OperatorIMs", "OpFromID", from, "OpToID", to, "StartTime", c.Date("StartTime"),
				"EndTime", c.Date("EndTime"), "TypeOfChat", c.Int("TypeOfChat") ?? 0);
			c.Out("IMID", n["IMID"]);
		}

		void sp_add_operator_im_segment(Call c)
		{
			int? imID = c.Int("IMID");
			if (null == _db.First("OperatorIMs", r => Is(r, "IMID", imID)))
			{
				c.Out("ErrMsg", "Instant message " + imID + " does not exist");
				return;
			}
			_db.Insert("OperatorIMSegments", "IMID", imID, "OpFromID", c.Int("OpFromID"), "OpToID", c.Int("OpToID"),
				"Timestamp", c.Date("Timestamp"), "ChatAction", c.Int("ChatAction"), "Text", c.Str("Text"));
		}
	}
}
