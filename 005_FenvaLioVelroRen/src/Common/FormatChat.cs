// FormatChat: renders a stored chat (the three result sets of sp_get_chat_and_surveys) as HTML
// for the operator's chat history.
using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Text;

namespace FenvaLio.VelroRen
{
	public static class FormatChat
	{
		/// <summary>
		/// Header (chat name, site, queue, start and end in local time = UTC - utcMinusLocal), the
		/// segments in order, then one table of answers per survey type. Private (operators-only)
		/// segments appear only when bIncludePrivate is set; the operator views pass true.
		/// Returns "" for a missing DataSet.
		/// </summary>
		public static string ForDisplay(TimeSpan utcMinusLocal, DataSet dsChat, bool bIncludePrivate)
		{
			if (null == dsChat || 0 == dsChat.Tables.Count)
				return "";

			StringBuilder sb = new StringBuilder();
			sb.Append("<div class=\"chatHistory\">");

			// [0] the chat
			DataTable dtChat = dsChat.Tables[0];
			if (dtChat.Rows.Count > 0)
			{
				DataRow row = dtChat.Rows[0];
				sb.Append("<table class=\"chatHeader\">");
				AppendHeaderRow(sb, "Chat", Encode(Str(row, "ChatName")));
				AppendHeaderRow(sb, "Site", Encode(Str(row, "SiteName")));
				AppendHeaderRow(sb, "Queue", Encode(Str(row, "QueueName")));
				object oStart = Value(row, "StartTime");
				if (null != oStart)
					AppendHeaderRow(sb, "Started", Encode(ToLocal(oStart, utcMinusLocal)));
				object oEnd = Value(row, "EndTime");
				if (null != oEnd)
					AppendHeaderRow(sb, "Ended", Encode(ToLocal(oEnd, utcMinusLocal)));
				sb.Append("</table>");
			}

			// [1] the segments (Text is stored HTML)
			if (dsChat.Tables.Count > 1)
			{
				sb.Append("<div class=\"chatSegments\">");
				foreach (DataRow row in dsChat.Tables[1].Rows)
				{
					string sText = Str(row, "Text");
					if (0 == sText.Length)
						continue;
					object oPrivate = Value(row, "Private");
					bool bPrivate = (null != oPrivate && Convert.ToBoolean(oPrivate));
					if (bPrivate && !bIncludePrivate)
						continue;
					object oTime = Value(row, "SegTime");
					sb.Append("<div class=\"" + (bPrivate ? "privateSegment" : "chatSegment") + "\"");
					if (null != oTime)
						sb.Append(" title=\"" + Encode(ToLocal(oTime, utcMinusLocal)) + "\"");
					sb.Append(">" + sText + "</div>");
				}
				sb.Append("</div>");
			}

			// [2] the survey answers, one table per survey type in order of first appearance
			if (dsChat.Tables.Count > 2)
			{
				ArrayList arTypes = new ArrayList();
				Hashtable htRows = new Hashtable();
				Hashtable htGroup = new Hashtable();	// type -> field type of the open group
				foreach (DataRow row in dsChat.Tables[2].Rows)
				{
					object oType = Value(row, "SurveyType");
					object oField = Value(row, "FieldType");
					ChatSurveyType type = (ChatSurveyType)(null == oType ? 0 : Convert.ToInt32(oType));
					ChatSurveyFieldType field = (ChatSurveyFieldType)(null == oField ? 0 : Convert.ToInt32(oField));
					object oData = Value(row, "Data");

					StringBuilder sbRows = htRows[type] as StringBuilder;
					if (null == sbRows)
					{
						sbRows = new StringBuilder();
						htRows[type] = sbRows;
						arTypes.Add(type);
					}

					// Members follow their group's own row: radio items always, check box items
					// only after a check box group (a lone check box is a CheckBoxItem too).
					object oGroup = htGroup[type];
					bool bMember = (ChatSurveyFieldType.RadioButtonItem == field && null != oGroup) ||
						(ChatSurveyFieldType.CheckBoxItem == field && null != oGroup && ChatSurveyFieldType.CheckBox == (ChatSurveyFieldType)oGroup);
					if (ChatSurveyFieldType.CheckBox == field || ChatSurveyFieldType.RadioButton == field)
						htGroup[type] = field;
					else if (!bMember)
						htGroup.Remove(type);

					sbRows.Append(SurveyForm.FormatSurveyItemRow(field, Str(row, "Label"),
						(null == oData) ? null : oData.ToString(), bMember));
				}
				foreach (ChatSurveyType type in arTypes)
					sb.Append(SurveyForm.FormatSurveyItemsIntoHtmlTable(type, htRows[type].ToString()));
			}

			sb.Append("</div><hr>");
			return sb.ToString();
		}

		private static void AppendHeaderRow(StringBuilder sb, string sName, string sHtmlValue)
		{
			sb.Append("<tr><td class=\"chatHeaderName\">" + sName + ":</td><td class=\"chatHeaderValue\">"
				+ sHtmlValue + "</td></tr>");
		}

		private static string ToLocal(object oUtc, TimeSpan utcMinusLocal)
		{
			return (Convert.ToDateTime(oUtc) - utcMinusLocal).ToString();
		}

		private static object Value(DataRow row, string sColumn)
		{
			int n = row.Table.Columns.IndexOf(sColumn);
			if (-1 == n || DBNull.Value == row[n])
				return null;
			return row[n];
		}

		private static string Str(DataRow row, string sColumn)
		{
			object o = Value(row, sColumn);
			return (null == o) ? "" : o.ToString();
		}

		private static string Encode(string s)
		{
			return WebUtility.HtmlEncode(s);
		}
	}
}
