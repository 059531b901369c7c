// SmartStyles: the CSS rules of the chat, IM and chat-history views, for the classes that the chat
// HTML uses (ChatSegment, SurveyForm, FormatChat).
using System.Collections;
using System.Text;

namespace FenvaLio.VelroRen
{
	public static class SmartStyles
	{
		/// <summary>A new table of CSS selector -> declarations.</summary>
		public static Hashtable Styles()
		{
			Hashtable ht = new Hashtable();
			ht["body"] = "font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 4px";
			ht[".operatorMsg"] = "color: #000080; margin: 2px 0px";
			ht[".visitorMsg"] = "color: #800000; margin: 2px 0px";
			ht[".privateMsg"] = "color: #808080; font-style: italic; margin: 2px 0px";
			ht[".sender"] = "font-weight: bold";
			ht[".systemMsg"] = "color: #008000; font-style: italic; margin: 2px 0px";
			ht[".survey"] = "border: 1px solid #C0C0C0; border-collapse: collapse; margin: 4px 0px";
			ht[".surveyTitle"] = "background-color: #E0E0F0; font-weight: bold; padding: 2px";
			ht[".surveyQuestion"] = "font-weight: bold; padding: 2px; vertical-align: top";
			ht[".surveyAnswer"] = "padding: 2px";
			ht[".surveyLabel"] = "padding: 2px";
			ht[".chatHistory"] = "margin: 0px";
			ht[".chatHeader"] = "border-bottom: 1px solid #C0C0C0; margin-bottom: 4px";
			ht[".chatHeaderName"] = "font-weight: bold; padding-right: 8px";
			ht[".chatHeaderValue"] = "padding: 0px";
			ht[".chatSegments"] = "margin: 4px 0px";
			ht[".chatSegment"] = "margin: 1px 0px";
			ht[".privateSegment"] = "margin: 1px 0px; background-color: #F0F0F0";
			return ht;
		}

		/// <summary>The same rules as one style sheet text ("selector { declarations }" lines).</summary>
		public static string StylesString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DictionaryEntry entry in Styles())
				sb.Append(entry.Key + " { " + entry.Value + " }\r\n");
			return sb.ToString();
		}
	}
}
