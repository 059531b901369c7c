// Stand-in for the IE WebBrowser ActiveX wrapper (AxSHDocVw.AxWebBrowser) of AxInterop.SHDocVw.dll:
// a plain control whose Document is an in-memory mshtml document, shown as read-only plain text
// (tags stripped, entities decoded); nothing is fetched, no styles or images are rendered.
using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AxSHDocVw
{
	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);
	public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object sender, DWebBrowserEvents2_NavigateComplete2Event e);

	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		public object pDisp;
		public object uRL;
		public object flags;
		public object targetFrameName;
		public object postData;
		public object headers;
		public bool cancel;

		public DWebBrowserEvents2_BeforeNavigate2Event(object pDisp, object uRL, object flags, object targetFrameName, object postData, object headers, bool cancel)
		{
			this.pDisp = pDisp;
			this.uRL = uRL;
			this.flags = flags;
			this.targetFrameName = targetFrameName;
			this.postData = postData;
			this.headers = headers;
			this.cancel = cancel;
		}
	}

	public class DWebBrowserEvents2_NavigateComplete2Event
	{
		public object pDisp;
		public object uRL;

		public DWebBrowserEvents2_NavigateComplete2Event(object pDisp, object uRL)
		{
			this.pDisp = pDisp;
			this.uRL = uRL;
		}
	}

	public class AxWebBrowser : Control, ISupportInitialize
	{
		private mshtml.HTMLDocumentClass m_Document;
		private TextBox m_Text = new TextBox();

		private static readonly Regex s_Markup = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+|<", RegexOptions.Compiled);
		private static readonly Regex s_Space = new Regex(@"\s+", RegexOptions.Compiled);

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;

		/// <summary>The ActiveX control's saved state; kept, never used (null is fine).</summary>
		public AxHost.State OcxState { get; set; }
		public ContainerControl ContainingControl { get; set; }
		public bool RegisterAsDropTarget { get; set; }

		public AxWebBrowser()
		{
			m_Text.Multiline = true;
			m_Text.ReadOnly = true;
			m_Text.WordWrap = true;
			m_Text.ScrollBars = ScrollBars.Vertical;
			m_Text.BackColor = System.Drawing.SystemColors.Window;
			m_Text.Dock = DockStyle.Fill;
			Controls.Add(m_Text);
			SetDocument(new mshtml.HTMLDocumentClass());
		}

		/// <summary>The current document (an mshtml.IHTMLDocument2).</summary>
		public object Document
		{
			get { return m_Document; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// Raises BeforeNavigate2 (a handler may cancel), then starts an empty document for the
		/// URL and raises NavigateComplete2. Missing headers reach the handlers as "".
		/// </summary>
		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			DWebBrowserEvents2_BeforeNavigate2Event before = new DWebBrowserEvents2_BeforeNavigate2Event(
				this, URL, Flags, TargetFrameName, PostData, (null == Headers) ? "" : Headers, false);
			if (null != BeforeNavigate2)
				BeforeNavigate2(this, before);
			if (before.cancel)
				return;

			SetDocument(new mshtml.HTMLDocumentClass());
			if (null != NavigateComplete2)
				NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event(this, URL));
		}

		private void SetDocument(mshtml.HTMLDocumentClass document)
		{
			if (null != m_Document)
			{
				m_Document.Changed -= new EventHandler(OnDocumentChanged);
				m_Document.ScrollRequested -= new EventHandler(OnScrollRequested);
			}
			m_Document = document;
			m_Document.Changed += new EventHandler(OnDocumentChanged);
			m_Document.ScrollRequested += new EventHandler(OnScrollRequested);
			OnDocumentChanged(m_Document, EventArgs.Empty);
		}

		/// <summary>Shows the text of the current document's body; the view stays where it is while the text is the same.</summary>
		private void OnDocumentChanged(object sender, EventArgs e)
		{
			if (InvokeRequired && IsHandleCreated)
			{
				BeginInvoke(new EventHandler(OnDocumentChanged), new object[] { sender, e });
				return;
			}
			if (sender != m_Document)
				return;
			string text = ToText(m_Document.body.innerHTML);
			if (text != m_Text.Text)
				m_Text.Text = text;
		}

		private void OnScrollRequested(object sender, EventArgs e)
		{
			if (InvokeRequired && IsHandleCreated)
			{
				BeginInvoke(new EventHandler(OnScrollRequested), new object[] { sender, e });
				return;
			}
			m_Text.SelectionStart = m_Text.TextLength;
			m_Text.ScrollToCaret();
		}

		/// <summary>
		/// The text of an HTML fragment: tags dropped, entities decoded, white space collapsed as a
		/// browser does; br ends a line, div, p, li and table rows stand on lines of their own, and
		/// table cells are set apart by a tab.
		/// </summary>
		private static string ToText(string html)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Match m in s_Markup.Matches(html))
			{
				string tag = m.Groups[2].Value.ToLowerInvariant();
				char last = (0 == sb.Length) ? '\n' : sb[sb.Length - 1];
				if (!m.Groups[2].Success)
				{
					string text = WebUtility.HtmlDecode(s_Space.Replace(m.Value, " "));
					sb.Append(('\n' == last || '\t' == last) ? text.TrimStart(' ') : text);
				}
				else if ("br" == tag)
					EndLine(sb, true);
				else if ("div" == tag || "p" == tag || "li" == tag || "tr" == tag || "table" == tag)
					EndLine(sb, false);
				else if (("td" == tag || "th" == tag) && "/" == m.Groups[1].Value && '\n' != last)
					sb.Append('\t');
			}
			return sb.ToString().Replace("\n", "\r\n");
		}

		/// <summary>Ends the current line (drops its trailing spaces); unless always, only a line that holds text.</summary>
		private static void EndLine(StringBuilder sb, bool always)
		{
			while (0 < sb.Length && (' ' == sb[sb.Length - 1] || '\t' == sb[sb.Length - 1]))
				sb.Length--;
			if (always || (0 < sb.Length && '\n' != sb[sb.Length - 1]))
				sb.Append('\n');
		}
	}
}
