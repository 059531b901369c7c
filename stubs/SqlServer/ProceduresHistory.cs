// Stand-in for SQL Server: the stored procedures that read stored chats and instant messages
// (chat history, one chat with its surveys, chats of a browser, IM history), queue images, and
// chat deletion.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	partial class Procedures
	{
		const int ActionAccept = 1, ActionMessage = 6;

		/// <summary>Chats on the sites the operator may see (an account administrator: the account's
		/// sites). NULL filters are ignored; @ChatName is a LIKE pattern.</summary>
		void sp_get_chat_summary(Call c)
		{
			ResultSet set = c.NewSet("ChatID:I", "TypeOfChat:I", "StartTime:D", "EndTime:D", "ChatName:S", "SiteID:I",
				"QueueID:I", "OperatorID:I", "AcceptedSegmentID:I", "OperatorID2:I", "FirstVisitorSegmentID:I");
			Row op = Operator(c.Int("ThisOperatorID"));
			if (null == op)
				return;
			HashSet<int> sites = new HashSet<int>(op.Bit("IsAccountAdmin")
				? _db.Where("Sites", s => Is(s, "AccountID", op.Int("AccountID"))).Select(s => s.Int("SiteID"))
				: _db.Where("OperatorSites", p => Is(p, "OperatorID", op.Int("OperatorID"))).Select(p => p.Int("SiteID")));
			DateTime? min = c.Date("MinTime"), max = c.Date("MaxTime");
			string name = c.Str("ChatName");
			Regex like = (null == name) ? null : Like(name);
			int? siteID = c.Int("SiteID"), queueID = c.Int("QueueID"), acceptingID = c.Int("AcceptingOperatorID");

			foreach (Row chat in _db["Chats"].Rows.OrderBy(r => r.Get("StartTime") ?? DateTime.MinValue).ThenBy(r => r.Int("ChatID")))
			{
				object start = chat.Get("StartTime");
				if (null == chat.Get("SiteID") || !sites.Contains(chat.Int("SiteID")))
					continue;
				if ((null != min && (null == start || (DateTime)start < min.Value)) || (null != max && (null == start || (DateTime)start > max.Value)))
					continue;
				if (null != like && (null == chat.Str("ChatName") || !like.IsMatch(chat.Str("ChatName"))))
					continue;
				if ((null != siteID && !Is(chat, "SiteID", siteID)) || (null != queueID && !Is(chat, "QueueID", queueID))
					|| (null != acceptingID && !Is(chat, "AcceptingOperatorID", acceptingID)))
					continue;
				List<Row> segments = Segments(chat.Int("ChatID"));
				Row accepted = segments.FirstOrDefault(s => Is(s, "ChatActionID", ActionAccept));
				Row visitor = segments.FirstOrDefault(s => null == s.Get("OperatorID") && Is(s, "ChatActionID", ActionMessage));
				set.Add(chat["ChatID"], chat["TypeOfChat"], start, chat["EndTime"], chat["ChatName"], chat["SiteID"],
					chat["QueueID"], chat["AcceptingOperatorID"], (null == accepted) ? null : accepted["SegmentID"],
					(null == accepted) ? null : accepted["OperatorID"], (null == visitor) ? null : visitor["SegmentID"]);
			}
		}

		static Regex Like(string pattern)
		{
			// Only % and _ become wildcards here, and Regex.Escape makes [ and ] match themselves,
			// unlike SQL Server LIKE, where [...] is a character class. For example, "a[bc]%"
			// matches "a[bc]x" here but "abx" in SQL Server. This stub also has no ESCAPE clause,
			// and it always ignores case, while in SQL Server case-sensitivity depends on the
			// collation.
			string re = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
			return new Regex(re, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		List<Row> Segments(int chatID)
		{
			return _db.Where("ChatSegments", s => Is(s, "ChatID", chatID))
				.OrderBy(s => s.Get("SegTime") ?? DateTime.MinValue).ThenBy(s => s.Int("SegmentID")).ToList();
		}

		/// <summary>3 sets: the chat, its segments (OperatorLogin NULL = visitor), its survey answers.
		/// An unknown chat returns no sets.</summary>
		void sp_get_chat_and_surveys(Call c)
		{
			Row chat = _db.First("Chats", r => Is(r, "ChatID", c.Int("ChatID")));
			if (null == chat)
				return;
			int chatID = chat.Int("ChatID");
			Row site = Site(chat.Get("SiteID") as int?);
			Row queue = Queue(chat.Get("QueueID") as int?);
			c.NewSet("ChatID:I", "ChatName:S", "StartTime:D", "EndTime:D", "SiteName:S", "QueueName:S", "TypeOfChat:I")
				.Add(chatID, chat["ChatName"], chat["StartTime"], chat["EndTime"], (null == site) ? null : site["SiteName"],
					(null == queue) ? null : queue["QueueName"], chat["TypeOfChat"]);

			ResultSet segments = c.NewSet("SegTime:D", "OperatorID:I", "OperatorLogin:S", "Private:B", "ChatActionID:I", "Text:T");
			foreach (Row s in Segments(chatID))
			{
				Row op = Operator(s.Get("OperatorID") as int?);
				segments.Add(s["SegTime"], s["OperatorID"], (null == op) ? null : op["OperatorLogin"], s.Bit("Private"), s["ChatActionID"], s["Text"]);
			}

			ResultSet answers = c.NewSet("SurveyType:I", "FieldType:I", "Label:S", "Data:T");
			foreach (Row a in _db.Where("SurveyResponses", r => Is(r, "ChatID", chatID)).OrderBy(r => r.Int("ResponseItemID")))
			{
				Row item = _db.First("SurveyItems", r => Is(r, "SurveyItemID", a.Get("SurveyItemID") as int?));
				Row choice = _db.First("SurveyChoices", r => Is(r, "ItemID", a.Get("CheckBoxID") as int?) || Is(r, "ItemID", a.Get("RadioButtonID") as int?));
				object label = (null != item) ? item["FieldLabel"] : (null != choice) ? choice["Label"] : null;
				answers.Add(a["SurveyType"], a["FieldType"], label, a["Data"]);
			}
		}

		/// <summary>1 set: the chats whose visitor segments came from sessions of this browser.</summary>
		void sp_get_chat_ids_from_browser_cookie(Call c)
		{
			Guid? cookie = c.Guid("BrowserCookie");
			if (null == cookie)
			{
				c.Out("ErrMsg", "No browser cookie given");
				return;
			}
			HashSet<int> sessions = new HashSet<int>(_db.Where("SiteSessions", s => cookie.Equals(s.Get("BrowserCookie"))).Select(s => s.Int("SessionID")));
			ResultSet set = c.NewSet("ChatID:I");
			foreach (int chatID in _db["ChatSegments"].Rows.Where(s => null != s.Get("SessionID") && sessions.Contains(s.Int("SessionID")))
				.Select(s => s.Int("ChatID")).Distinct().OrderBy(id => id))
			{
				set.Add(chatID);
			}
		}

		/// <summary>1 set: the segments of all instant messages between the two operators, oldest first.</summary>
		void sp_get_im_history(Call c)
		{
			int? me = c.Int("OpMeID"), with = c.Int("OpIMWithID");
			if (null == Operator(me) || null == Operator(with))
			{
				c.Out("ErrMsg", "Unknown operator (" + me + ", " + with + ")");
				return;
			}
			HashSet<int> ims = new HashSet<int>(_db.Where("OperatorIMs", r => (Is(r, "OpFromID", me) && Is(r, "OpToID", with))
				|| (Is(r, "OpFromID", with) && Is(r, "OpToID", me))).Select(r => r.Int("IMID")));
			ResultSet set = c.NewSet("SegmentActionID:I", "Text:T", "TimeStamp:D", "OpFromID:I", "OpToID:I");
			foreach (Row s in _db["OperatorIMSegments"].Rows.Where(r => ims.Contains(r.Int("IMID")))
				.OrderBy(r => r.Get("Timestamp") ?? DateTime.MinValue).ThenBy(r => r.Int("SegmentID")))
			{
				set.Add(s["ChatAction"], s["Text"], s["Timestamp"], s["OpFromID"], s["OpToID"]);
			}
		}

		void sp_delete_chat(Call c)
		{
			int? chatID = c.Int("ChatID");
			if (0 == _db.Delete("Chats", r => Is(r, "ChatID", chatID)))
				throw new SqlErrorException("Chat " + chatID + " does not exist");
			_db.Delete("ChatSegments", r => Is(r, "ChatID", chatID));
			_db.Delete("SurveyResponses", r => Is(r, "ChatID", chatID));
		}

		/// <summary>1 set: the queue's four status images (no row for an unknown queue).</summary>
		void sp_get_queue_images(Call c)
		{
			ResultSet set = c.NewSet("ImageOnline:X", "ImageAway:X", "ImageBackIn5:X", "ImageLunch:X");
			Row q = Queue(c.Int("QueueID"));
			if (null != q)
				set.AddFrom(q);
		}
	}
}
