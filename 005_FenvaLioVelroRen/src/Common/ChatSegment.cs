// ChatSegment: one line of a chat or of an operator IM, already formatted as HTML, plus the
// formatters that produce that HTML.
using System;
using System.Data;
using System.Net;

namespace FenvaLio.VelroRen
{
	[Serializable]
	public class ChatSegment
	{
		private int				m_nChatID;
		private string			m_sChatName			= "";
		private int				m_nOperatorID;
		private Guid			m_guidSessionCookie	= Guid.Empty;
		private bool			m_bIsPrivate;
		private SegmentAction	m_Action;
		private string			m_sHtmlText			= "";
		private int				m_nTargetOperatorID;
		private int				m_nTargetQueue;
		private ChatAudio		m_Audio				= ChatAudio.None;
		private DateTime		m_dtTimestamp;
		private string			m_sChatStyle;

		/// <summary>
		/// A chat segment, stamped with the current UTC time. operatorID is -1 for the visitor.
		/// </summary>
		public ChatSegment(int chatID, string chatName, int operatorID, Guid sessionCookie, bool isPrivate,
			SegmentAction action, string html, int targetOperatorID, int targetQueue, ChatAudio audio)
		{
			m_nChatID			= chatID;
			m_sChatName			= chatName;
			m_nOperatorID		= operatorID;
			m_guidSessionCookie	= sessionCookie;
			m_bIsPrivate		= isPrivate;
			m_Action			= action;
			m_sHtmlText			= html;
			m_nTargetOperatorID	= targetOperatorID;
			m_nTargetQueue		= targetQueue;
			m_Audio				= audio;
			m_dtTimestamp		= DateTime.UtcNow;
		}

		/// <summary>
		/// An IM segment: ChatID holds the IM's ID, OperatorID the sender, TargetOperatorID the receiver.
		/// </summary>
		public ChatSegment(int imID, int opFromID, int opToID, SegmentAction action, string html, DateTime timestamp)
		{
			m_nChatID			= imID;
			m_nOperatorID		= opFromID;
			m_nTargetOperatorID	= opToID;
			m_Action			= action;
			m_sHtmlText			= html;
			m_dtTimestamp		= timestamp;
		}

		/// <summary>
		/// A segment from a row of the "chatSegments" sync table (chatID, operatorID, sessionCookie,
		/// private, segmentAction, htmlText, timestamp, targetOperatorID, targetQueue, audio, chatName,
		/// chatStyle). A missing column or NULL leaves the default.
		/// </summary>
		public ChatSegment(DataRow row)
		{
			object o;
			if (null != (o = Field(row, "chatID")))				m_nChatID			= Convert.ToInt32(o);
			if (null != (o = Field(row, "operatorID")))			m_nOperatorID		= Convert.ToInt32(o);
			if (null != (o = Field(row, "sessionCookie")))		m_guidSessionCookie	= (o is Guid) ? (Guid)o : new Guid(o.ToString());
			if (null != (o = Field(row, "private")))			m_bIsPrivate		= Convert.ToBoolean(o);
			if (null != (o = Field(row, "segmentAction")))		m_Action			= (SegmentAction)Convert.ToInt32(o);
			if (null != (o = Field(row, "htmlText")))			m_sHtmlText			= o.ToString();
			if (null != (o = Field(row, "timestamp")))			m_dtTimestamp		= Convert.ToDateTime(o);
			if (null != (o = Field(row, "targetOperatorID")))	m_nTargetOperatorID	= Convert.ToInt32(o);
			if (null != (o = Field(row, "targetQueue")))		m_nTargetQueue		= Convert.ToInt32(o);
			if (null != (o = Field(row, "audio")))				m_Audio				= (ChatAudio)Convert.ToInt32(o);
			if (null != (o = Field(row, "chatName")))			m_sChatName			= o.ToString();
			if (null != (o = Field(row, "chatStyle")))			m_sChatStyle		= o.ToString();
		}

		private static object Field(DataRow row, string sColumn)
		{
			int n = row.Table.Columns.IndexOf(sColumn);
			if (-1 == n || DBNull.Value == row[n])
				return null;
			return row[n];
		}

		/// <summary>
		/// A message line: &lt;div class="operatorMsg|visitorMsg|privateMsg"&gt;&lt;span class="sender"&gt;who:&lt;/span&gt; text&lt;/div&gt;.
		/// The text must already be HTML (callers encode it); the sender's name is encoded here.
		/// segmentNormal and HTML are operator lines, DeliverToOperator a visitor's line, Markdown_1 a
		/// private (operators-only) line.
		/// </summary>
		public static string FormatSegment(string who, string text, SegmentFormat format)
		{
			string sClass;
			switch (format)
			{
				case SegmentFormat.DeliverToOperator:	sClass = "visitorMsg";	break;
				case SegmentFormat.Markdown_1:			sClass = "privateMsg";	break;
				default:								sClass = "operatorMsg";	break;
			}
			return "<div class=\"" + sClass + "\"><span class=\"sender\">" + WebUtility.HtmlEncode(who) + ":</span> "
				+ text + "</div>";
		}

		/// <summary>
		/// A notice from the system: &lt;div class="systemMsg"&gt;text&lt;/div&gt; (text is HTML).
		/// </summary>
		public static string FormatSystemSegment(string text)
		{
			return "<div class=\"systemMsg\">" + text + "</div>";
		}

		public int ChatID				{ get { return m_nChatID; } }
		public string ChatName			{ get { return m_sChatName; } }
		public int OperatorID			{ get { return m_nOperatorID; } }
		public int TargetOperatorID		{ get { return m_nTargetOperatorID; } }
		public int TargetQueue			{ get { return m_nTargetQueue; } }
		public Guid SessionCookie		{ get { return m_guidSessionCookie; } }
		public bool IsPrivate			{ get { return m_bIsPrivate; } }
		public SegmentAction SegmentAction	{ get { return m_Action; } }
		public string HtmlText			{ get { return m_sHtmlText; } set { m_sHtmlText = value; } }
		/// <summary>The same text as HtmlText.</summary>
		public string Text				{ get { return m_sHtmlText; } }
		/// <summary>UTC.</summary>
		public DateTime Timestamp		{ get { return m_dtTimestamp; } }
		public ChatAudio Audio			{ get { return m_Audio; } }
		/// <summary>The queue's chat window style carried by a visitor segment; null when none.</summary>
		public string ChatStyle			{ get { return m_sChatStyle; } set { m_sChatStyle = value; } }
	}
}
