// Stand-in for the IE DOM interfaces of Microsoft.mshtml.dll that VelroRen.exe calls, with a simple
// in-memory document behind them: it keeps what is written into it, tells its viewer when that
// changes, and renders nothing.
using System;
using System.Collections;
using System.Text;

namespace mshtml
{
	public interface IHTMLDocument2
	{
		IHTMLElement body { get; }
		IHTMLStyleSheetsCollection styleSheets { get; }
		IHTMLStyleSheet createStyleSheet(string bstrHref, int lIndex);
		IHTMLElement createElement(string eTag);
		object open(string url, object name, object features, object replace);
		void close();
	}

	public interface IHTMLElement
	{
		string innerHTML { get; set; }
		void scrollIntoView(object varargStart);
	}

	public interface IHTMLElement2
	{
		IHTMLElement insertAdjacentElement(string where, IHTMLElement insertedElement);
	}

	public interface IHTMLStyleSheetsCollection
	{
		int length { get; }
		object item(ref object pvarIndex);
	}

	public interface IHTMLStyleSheet
	{
		IHTMLStyleSheetRulesCollection rules { get; }
		int addRule(string bstrSelector, string bstrStyle, int lIndex);
		void removeRule(int lIndex);
	}

	public interface IHTMLStyleSheetRulesCollection
	{
		int length { get; }
	}

	/// <summary>The document: a body element and its style sheets; open() empties both.</summary>
	public class HTMLDocumentClass : IHTMLDocument2, IHTMLStyleSheetsCollection
	{
		private HTMLElement m_Body;
		private ArrayList m_StyleSheets = new ArrayList();

		/// <summary>Raised when the body's content changes (opened, an element inserted, innerHTML set).</summary>
		public event EventHandler Changed;
		/// <summary>Raised when an element of the document is scrolled into view.</summary>
		public event EventHandler ScrollRequested;

		public HTMLDocumentClass()
		{
			m_Body = new HTMLElement("body", this);
		}

		internal void OnChanged()
		{
			if (null != Changed)
				Changed(this, EventArgs.Empty);
		}

		internal void OnScrollRequested()
		{
			if (null != ScrollRequested)
				ScrollRequested(this, EventArgs.Empty);
		}

		public IHTMLElement body { get { return m_Body; } }
		public IHTMLStyleSheetsCollection styleSheets { get { return this; } }

		public IHTMLStyleSheet createStyleSheet(string bstrHref, int lIndex)
		{
			HTMLStyleSheet sheet = new HTMLStyleSheet();
			if (lIndex < 0 || lIndex > m_StyleSheets.Count)
				m_StyleSheets.Add(sheet);
			else
				m_StyleSheets.Insert(lIndex, sheet);
			return sheet;
		}

		public IHTMLElement createElement(string eTag)
		{
			return new HTMLElement(eTag, this);
		}

		public object open(string url, object name, object features, object replace)
		{
			m_Body = new HTMLElement("body", this);
			m_StyleSheets.Clear();
			OnChanged();
			return this;
		}

		public void close()
		{
		}

		int IHTMLStyleSheetsCollection.length { get { return m_StyleSheets.Count; } }

		/// <summary>An index outside the collection gives null.</summary>
		object IHTMLStyleSheetsCollection.item(ref object pvarIndex)
		{
			int n = Convert.ToInt32(pvarIndex);
			return (n < 0 || n >= m_StyleSheets.Count) ? null : m_StyleSheets[n];
		}
	}

	public class HTMLElement : IHTMLElement, IHTMLElement2
	{
		private string m_sTag;
		private string m_sInnerHTML = "";
		private ArrayList m_Children = new ArrayList();
		private HTMLDocumentClass m_Document;

		public HTMLElement(string tag, HTMLDocumentClass document)
		{
			m_sTag = tag;
			m_Document = document;
		}

		/// <summary>Own text followed by the inserted elements.</summary>
		public string innerHTML
		{
			get
			{
				StringBuilder sb = new StringBuilder(m_sInnerHTML);
				foreach (HTMLElement child in m_Children)
					sb.Append(child.outerHTML);
				return sb.ToString();
			}
			set
			{
				m_sInnerHTML = (null == value) ? "" : value;
				m_Children.Clear();
				m_Document.OnChanged();
			}
		}

		public string outerHTML
		{
			get { return "<" + m_sTag + ">" + innerHTML + "</" + m_sTag + ">"; }
		}

		public void scrollIntoView(object varargStart)
		{
			m_Document.OnScrollRequested();
		}

		/// <summary>Only the positions inside the element (AfterBegin, BeforeEnd) are kept.</summary>
		public IHTMLElement insertAdjacentElement(string where, IHTMLElement insertedElement)
		{
			if (0 == string.Compare(where, "BeforeEnd", true))
				m_Children.Add(insertedElement);
			else if (0 == string.Compare(where, "AfterBegin", true))
				m_Children.Insert(0, insertedElement);
			else
				throw new NotSupportedException("insertAdjacentElement: " + where);
			m_Document.OnChanged();
			return insertedElement;
		}
	}

	public class HTMLStyleSheet : IHTMLStyleSheet, IHTMLStyleSheetRulesCollection
	{
		/// <summary>"selector { style }" strings, in order.</summary>
		public readonly ArrayList Rules = new ArrayList();

		public IHTMLStyleSheetRulesCollection rules { get { return this; } }
		int IHTMLStyleSheetRulesCollection.length { get { return Rules.Count; } }

		public int addRule(string bstrSelector, string bstrStyle, int lIndex)
		{
			string rule = bstrSelector + " { " + bstrStyle + " }";
			if (lIndex < 0 || lIndex > Rules.Count)
				lIndex = Rules.Add(rule);
			else
				Rules.Insert(lIndex, rule);
			return lIndex;
		}

		public void removeRule(int lIndex)
		{
			Rules.RemoveAt(lIndex);
		}
	}
}
