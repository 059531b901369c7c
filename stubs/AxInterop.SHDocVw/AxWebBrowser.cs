// Stand-in for the IE WebBrowser ActiveX wrapper (AxSHDocVw.AxWebBrowser) of AxInterop.SHDocVw.dll:
// a plain control whose Document is an in-memory mshtml document; nothing is fetched or rendered.
using System;
using System.ComponentModel;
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
		private mshtml.HTMLDocumentClass m_Document = new mshtml.HTMLDocumentClass();

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;

		/// <summary>The ActiveX control's saved state; kept, never used (null is fine).</summary>
		public AxHost.State OcxState { get; set; }
		public ContainerControl ContainingControl { get; set; }
		public bool RegisterAsDropTarget { get; set; }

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

			m_Document = new mshtml.HTMLDocumentClass();
			if (null != NavigateComplete2)
				NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event(this, URL));
		}
	}
}
