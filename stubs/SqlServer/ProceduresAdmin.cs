// Stand-in for SQL Server: the system administrator's stored procedures (login with the whole
// configuration, and adding, changing and deleting accounts, sites, queues, operators, their
// permissions, system administrators and account canned responses). Failures set @ErrMsg.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	partial class Procedures
	{
		/// <summary>No sets for a bad login; otherwise 7: Accounts, Sites, Queues, SysAdmins,
		/// AcctAdmins, Operators (one row per site and queue permission), Responses.</summary>
		void sp_authenticate_sys_admin(Call c)
		{
			string login = c.Str("OperatorLogin"), password = c.Str("OperatorPassword");
			if (null == password || null == _db.First("SysAdmins", r => Same(r["Username"], login) && password == r.Str("Password")))
				return;

			ResultSet accounts = c.NewSet("AccountID:I", "AccountName:S");
			foreach (Row r in _db["Accounts"].Rows)
				accounts.AddFrom(r);
			ResultSet sites = c.NewSet("AccountID:I", "SiteID:I", "SiteName:S", "SMTP:S");
			foreach (Row r in _db["Sites"].Rows)
				sites.AddFrom(r);
			ResultSet queues = c.NewSet("AccountID:I", "SiteID:I", "QueueID:I", "QueueName:S", "Email:S");
			foreach (Row q in _db["Queues"].Rows)
			{
				Row s = Site(q.Int("SiteID"));
				queues.Add((null == s) ? null : s["AccountID"], q["SiteID"], q["QueueID"], q["QueueName"], q["Email"]);
			}
			ResultSet admins = c.NewSet("SysAdminID:I", "SysAdminUsername:S", "SysAdminPassword:S");
			foreach (Row r in _db["SysAdmins"].Rows)
				admins.Add(r["SysAdminID"], r["Username"], r["Password"]);
			ResultSet accountAdmins = c.NewSet("AccountID:I", "OperatorID:I", "Operator:S", "Password:S");
			foreach (Row r in _db.Where("Operators", o => o.Bit("IsAccountAdmin")))
				accountAdmins.Add(r["AccountID"], r["OperatorID"], r["OperatorLogin"], r["Password"]);

			ResultSet operators = c.NewSet("AccountID:I", "SiteID:I", "OperatorID:I", "Operator:S", "Password:S", "SiteAdmin:B", "QueueID:I");
			foreach (Row op in _db["Operators"].Rows)
			{
				int operatorID = op.Int("OperatorID");
				List<Row> permissions = _db.Where("OperatorSites", p => Is(p, "OperatorID", operatorID));
				if (0 == permissions.Count)
					operators.Add(op["AccountID"], null, operatorID, op["OperatorLogin"], op["Password"], null, null);
				foreach (Row p in permissions)
				{
					int siteID = p.Int("SiteID");
					List<Row> queuePermissions = _db.Where("OperatorQueues", q => Is(q, "OperatorID", operatorID) && Is(q, "SiteID", siteID));
					if (0 == queuePermissions.Count)
						operators.Add(op["AccountID"], siteID, operatorID, op["OperatorLogin"], op["Password"], p.Bit("IsSiteAdmin"), null);
					foreach (Row q in queuePermissions)
						operators.Add(op["AccountID"], siteID, operatorID, op["OperatorLogin"], op["Password"], p.Bit("IsSiteAdmin"), q["QueueID"]);
				}
			}

			ResultSet responses = c.NewSet("ID:I", "AccountID:I", "ResponseName:S", "ResponseText:T");
			foreach (Row r in _db["AccountCannedResponses"].Rows)
				responses.Add(r["ResponseID"], r["AccountID"], r["ResponseName"], r["ResponseText"]);
		}

		// ---------------------------------------------------------------- cascading deletes

		void DeleteQueue(int queueID)
		{
			foreach (Row s in _db.Where("Surveys", r => Is(r, "QueueID", queueID)))
			{
				foreach (Row item in _db.Where("SurveyItems", r => Is(r, "SurveyID", s.Int("SurveyID"))))
					_db.Delete("SurveyChoices", r => Is(r, "SurveyItemsID", item.Int("SurveyItemID")));
				_db.Delete("SurveyItems", r => Is(r, "SurveyID", s.Int("SurveyID")));
			}
			_db.Delete("Surveys", r => Is(r, "QueueID", queueID));
			_db.Delete("OperatorQueues", r => Is(r, "QueueID", queueID));
			_db.Delete("ActiveQueues", r => Is(r, "QueueID", queueID));
			_db.Delete("Queues", r => Is(r, "QueueID", queueID));
		}

		void DeleteSite(int siteID)
		{
			foreach (Row q in _db.Where("Queues", r => Is(r, "SiteID", siteID)))
				DeleteQueue(q.Int("QueueID"));
			_db.Delete("OperatorSites", r => Is(r, "SiteID", siteID));
			_db.Delete("OperatorQueues", r => Is(r, "SiteID", siteID));
			_db.Delete("ActiveQueues", r => Is(r, "SiteID", siteID));
			_db.Delete("Sites", r => Is(r, "SiteID", siteID));
		}

		void DeleteOperator(int operatorID)
		{
			_db.Delete("OperatorSites", r => Is(r, "OperatorID", operatorID));
			_db.Delete("OperatorQueues", r => Is(r, "OperatorID", operatorID));
			_db.Delete("ActiveQueues", r => Is(r, "OperatorID", operatorID));
			_db.Delete("OperatorCannedResponses", r => Is(r, "OperatorID", operatorID));
			_db.Delete("AccountResponseAssoc", r => Is(r, "OperatorID", operatorID));
			_db.Delete("Operators", r => Is(r, "OperatorID", operatorID));
		}

		void DeleteAccountResponse(int responseID)
		{
			_db.Delete("AccountResponseAssoc", r => Is(r, "AcctResponseID", responseID));
			_db.Delete("AccountCannedResponses", r => Is(r, "ResponseID", responseID));
		}

		static bool Blank(string s)
		{
			return null == s || 0 == s.Trim().Length;
		}

		// ---------------------------------------------------------------- modify

		/// <summary>Delete @CurrentName; add @NewName (when @CurrentName is NULL); or rename.</summary>
		void sp_modify_account(Call c)
		{
			string current = c.Str("CurrentName"), name = c.Str("NewName");
			Row a = (null == current) ? null : _db.First("Accounts", r => Same(r["AccountName"], current));
			bool delete = c.Bool("Delete") ?? false;
			if ((delete || null != current) && null == a)
			{
				c.Out("ErrMsg", "Account '" + current + "' does not exist");
				return;
			}
			if (delete)
			{
				int accountID = a.Int("AccountID");
				foreach (Row s in _db.Where("Sites", r => Is(r, "AccountID", accountID)))
					DeleteSite(s.Int("SiteID"));
				foreach (Row o in _db.Where("Operators", r => Is(r, "AccountID", accountID)))
					DeleteOperator(o.Int("OperatorID"));
				foreach (Row r in _db.Where("AccountCannedResponses", x => Is(x, "AccountID", accountID)))
					DeleteAccountResponse(r.Int("ResponseID"));
				_db.Delete("Accounts", r => Is(r, "AccountID", accountID));
				return;
			}
			if (Blank(name))
			{
				c.Out("ErrMsg", "An account name is required");
				return;
			}
			if (null != _db.First("Accounts", r => Same(r["AccountName"], name) && r != a))
			{
				c.Out("ErrMsg", "An account named '" + name + "' already exists");
				return;
			}
			if (null == a)
				_db.Insert("Accounts", "AccountName", name);
			else
				_db.Set(a, "AccountName", name);
		}

		/// <summary>Delete @SiteID; add (@SiteID NULL) to @AccountID; or change name and SMTP server
		/// (NULL = unchanged).</summary>
		void sp_modify_site(Call c)
		{
			int? accountID = c.Int("AccountID"), siteID = c.Int("SiteID");
			string name = c.Str("NewName"), smtp = c.Str("SMTP");
			Row s = Site(siteID);
			if (null != siteID && null == s)
			{
				c.Out("ErrMsg", "Site " + siteID + " does not exist");
				return;
			}
			if (c.Bool("Delete") ?? false)
			{
				if (null == s)
					c.Out("ErrMsg", "No site given");
				else
					DeleteSite(s.Int("SiteID"));
				return;
			}
			int account = (null != s) ? s.Int("AccountID") : accountID ?? 0;
			if (null == Account(account))
			{
				c.Out("ErrMsg", "Account " + accountID + " does not exist");
				return;
			}
			if (null == s && Blank(name))
			{
				c.Out("ErrMsg", "A site name is required");
				return;
			}
			if (null != name && null != _db.First("Sites", r => Is(r, "AccountID", account) && Same(r["SiteName"], name) && r != s))
			{
				c.Out("ErrMsg", "The account already has a site named '" + name + "'");
				return;
			}
			if (null == s)
			{
				_db.Insert("Sites", "AccountID", account, "SiteName", name, "SMTP", smtp);
				return;
			}
			if (null != name)
				_db.Set(s, "SiteName", name);
			if (null != smtp)
				_db.Set(s, "SMTP", smtp);
		}

		/// <summary>Delete @QueueID; add (@QueueID NULL) to @SiteID; or change it. NULL values
		/// (name, e-mail, images, descriptions) leave the stored ones unchanged.</summary>
		void sp_modify_queue(Call c)
		{
			int? siteID = c.Int("SiteID"), queueID = c.Int("QueueID");
			string name = c.Str("NewName");
			Row q = Queue(queueID);
			if (null != queueID && null == q)
			{
				c.Out("ErrMsg", "Queue " + queueID + " does not exist");
				return;
			}
			if (c.Bool("Delete") ?? false)
			{
				if (null == q)
					c.Out("ErrMsg", "No queue given");
				else
					DeleteQueue(q.Int("QueueID"));
				return;
			}
			int site = (null != q) ? q.Int("SiteID") : siteID ?? 0;
			if (null == Site(site))
			{
				c.Out("ErrMsg", "Site " + siteID + " does not exist");
				return;
			}
			if (null == q && Blank(name))
			{
				c.Out("ErrMsg", "A queue name is required");
				return;
			}
			if (null != name && null != _db.First("Queues", r => Is(r, "SiteID", site) && Same(r["QueueName"], name) && r != q))
			{
				c.Out("ErrMsg", "The site already has a queue named '" + name + "'");
				return;
			}
			if (null == q)
				q = _db.Insert("Queues", "SiteID", site, "QueueName", name, "ACDType", 0, "ChatStyle", DefaultChatStyle);
			string[] columns = { "QueueName", "Email", "ImageOnline", "ImageAway", "ImageBackIn5", "ImageLunch",
				"ImageOnlineDesc", "ImageAwayDesc", "ImageBackIn5Desc", "ImageLunchDesc" };
			string[] parameters = { "NewName", "Email", "ImageOnline", "ImageAway", "ImageBackIn5", "ImageLunch",
				"ImageOnlineDesc", "ImageAwayDesc", "ImageBackIn5Desc", "ImageLunchDesc" };
			for (int i = 0; i < columns.Length; i++)
			{
				object v = c.Value(parameters[i]);
				if (null != v)
					_db.Set(q, columns[i], v);
			}
		}

		/// <summary>Delete @OperatorID; add (@OperatorID NULL, new ID in @NewOperatorID); or change
		/// it (name and password NULL = unchanged).</summary>
		void sp_modify_operator(Call c)
		{
			int? accountID = c.Int("AccountID"), operatorID = c.Int("OperatorID");
			string name = c.Str("NewName"), password = c.Str("NewPassword");
			Row op = Operator(operatorID);
			if (null != operatorID && (null == op || !Is(op, "AccountID", accountID)))
			{
				c.Out("ErrMsg", "Operator " + operatorID + " does not exist in account " + accountID);
				return;
			}
			if (c.Bool("Delete") ?? false)
			{
				if (null == op)
					c.Out("ErrMsg", "No operator given");
				else
					DeleteOperator(op.Int("OperatorID"));
				return;
			}
			if (null == Account(accountID))
			{
				c.Out("ErrMsg", "Account " + accountID + " does not exist");
				return;
			}
			if (null == op && (Blank(name) || null == password))
			{
				c.Out("ErrMsg", "An operator needs a name and a password");
				return;
			}
			if (null != name && null != _db.First("Operators", r => Is(r, "AccountID", accountID) && Same(r["OperatorLogin"], name) && r != op))
			{
				c.Out("ErrMsg", "The account already has an operator named '" + name + "'");
				return;
			}
			if (null == op)
			{
				op = _db.Insert("Operators", "AccountID", accountID, "OperatorLogin", name, "Password", password,
					"IsAccountAdmin", c.Bool("NewIsAccountAdmin") ?? false, "MaxSimultaneousChats", c.Int("MaxSimultaneousChats") ?? 100,
					"IMAvail", true);
				c.Out("NewOperatorID", op["OperatorID"]);
				return;
			}
			if (null != name)
				_db.Set(op, "OperatorLogin", name);
			if (null != password)
				_db.Set(op, "Password", password);
			if (null != c.Bool("NewIsAccountAdmin"))
				_db.Set(op, "IsAccountAdmin", c.Bool("NewIsAccountAdmin").Value);
			if (null != c.Int("MaxSimultaneousChats"))
				_db.Set(op, "MaxSimultaneousChats", c.Int("MaxSimultaneousChats").Value);
			c.Out("NewOperatorID", op["OperatorID"]);
		}

		/// <summary>Grants (or changes the admin flag of) the operator's permission on a site of its
		/// account; @Delete removes it with the operator's queue permissions on that site.</summary>
		void sp_modify_operator_site_permissions(Call c)
		{
			int? operatorID = c.Int("OperatorID"), siteID = c.Int("SiteID");
			Row op = Operator(operatorID), s = Site(siteID);
			if (null == op || null == s || op.Int("AccountID") != s.Int("AccountID"))
			{
				c.Out("ErrMsg", "Operator " + operatorID + " or site " + siteID + " does not exist in one account");
				return;
			}
			Func<Row, bool> match = r => Is(r, "OperatorID", operatorID) && Is(r, "SiteID", siteID);
			if (c.Bool("Delete") ?? false)
			{
				_db.Delete("OperatorSites", match);
				_db.Delete("OperatorQueues", match);
				_db.Delete("ActiveQueues", match);
				return;
			}
			Row p = _db.First("OperatorSites", match);
			if (null == p)
				_db.Insert("OperatorSites", "OperatorID", operatorID, "SiteID", siteID, "IsSiteAdmin", c.Bool("IsSiteAdmin") ?? false);
			else
				_db.Set(p, "IsSiteAdmin", c.Bool("IsSiteAdmin") ?? false);
		}

		/// <summary>Grants the operator a queue of the site (and the site, when it had no permission on
		/// it); @Delete removes the queue permission.</summary>
		void sp_modify_operator_queue_permissions(Call c)
		{
			int? siteID = c.Int("SiteID"), queueID = c.Int("QueueID"), operatorID = c.Int("OperatorID");
			Row op = Operator(operatorID), s = Site(siteID), q = Queue(queueID);
			if (null == op || null == s || null == q || !Is(q, "SiteID", siteID) || op.Int("AccountID") != s.Int("AccountID"))
			{
				c.Out("ErrMsg", "Operator " + operatorID + ", site " + siteID + " or queue " + queueID + " does not exist in one account");
				return;
			}
			Func<Row, bool> match = r => Is(r, "OperatorID", operatorID) && Is(r, "SiteID", siteID) && Is(r, "QueueID", queueID);
			if (c.Bool("Delete") ?? false)
			{
				_db.Delete("OperatorQueues", match);
				_db.Delete("ActiveQueues", match);
				return;
			}
			if (null == _db.First("OperatorSites", r => Is(r, "OperatorID", operatorID) && Is(r, "SiteID", siteID)))
				_db.Insert("OperatorSites", "OperatorID", operatorID, "SiteID", siteID, "IsSiteAdmin", false);
			if (null == _db.First("OperatorQueues", match))
				_db.Insert("OperatorQueues", "OperatorID", operatorID, "SiteID", siteID, "QueueID", queueID);
		}

		/// <summary>Delete @CurrentUsername (not the last one); add (@CurrentUsername NULL); or change
		/// name and password (NULL = unchanged; @CurrentPassword, when given, must match).</summary>
		void sp_modify_sys_admin(Call c)
		{
			string current = c.Str("CurrentUsername"), currentPassword = c.Str("CurrentPassword");
			string name = c.Str("NewUsername"), password = c.Str("NewPassword");
			Row a = (null == current) ? null : _db.First("SysAdmins", r => Same(r["Username"], current));
			bool delete = c.Bool("Delete") ?? false;
			if ((delete || null != current) && null == a)
			{
				c.Out("ErrMsg", "System administrator '" + current + "' does not exist");
				return;
			}
			if (null != a && null != currentPassword && currentPassword != a.Str("Password"))
			{
				c.Out("ErrMsg", "The current password is not correct");
				return;
			}
			if (delete)
			{
				if (1 == _db["SysAdmins"].Rows.Count)
					c.Out("ErrMsg", "The last system administrator cannot be deleted");
				else
					_db.Delete("SysAdmins", r => r == a);
				return;
			}
			if (null == a && (Blank(name) || null == password))
			{
				c.Out("ErrMsg", "A system administrator needs a name and a password");
				return;
			}
			if (null != name && null != _db.First("SysAdmins", r => Same(r["Username"], name) && r != a))
			{
				c.Out("ErrMsg", "A system administrator named '" + name + "' already exists");
				return;
			}
			if (null == a)
			{
				_db.Insert("SysAdmins", "Username", name, "Password", password);
				return;
			}
			if (null != name)
				_db.Set(a, "Username", name);
			if (null != password)
				_db.Set(a, "Password", password);
		}

		/// <summary>Delete @ResponseID; add (@ResponseID NULL) to @AccountID; or change name and text
		/// (NULL = unchanged).</summary>
		void sp_modify_system_canned_response(Call c)
		{
			int? responseID = c.Int("ResponseID"), accountID = c.Int("AccountID");
			string name = c.Str("ResponseName"), text = c.Str("ResponseText");
			Row r = _db.First("AccountCannedResponses", x => Is(x, "ResponseID", responseID));
			if (null != responseID && null == r)
			{
				c.Out("ErrMsg", "Canned response " + responseID + " does not exist");
				return;
			}
			if (c.Bool("Delete") ?? false)
			{
				if (null == r)
					c.Out("ErrMsg", "No canned response given");
				else
					DeleteAccountResponse(r.Int("ResponseID"));
				return;
			}
			if (null == r)
			{
				if (null == Account(accountID))
					c.Out("ErrMsg", "Account " + accountID + " does not exist");
				else if (Blank(name))
					c.Out("ErrMsg", "A canned response needs a name");
				else
					_db.Insert("AccountCannedResponses", "AccountID", accountID, "ResponseName", name, "ResponseText", text ?? "");
				return;
			}
			if (null != name)
				_db.Set(r, "ResponseName", name);
			if (null != text)
				_db.Set(r, "ResponseText", text);
		}
	}
}
