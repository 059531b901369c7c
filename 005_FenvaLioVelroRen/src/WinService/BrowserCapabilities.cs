using System;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Encapsulates a Browser's capabilities
	/// </summary>
	[Serializable]
	public struct BrowserCapabilities
	{
		#region DATA MEMBERS
		/// <summary>
		/// Fields are set only by the constructor and exposed through getters alone, so a value
		/// never changes after construction. A default instance has false flags and null Browser
		/// and UserAgent.
		/// </summary>
		private bool _aol;
		private bool _beta;
		private string _browser;
		private bool _cookies;
		private bool _crawler;
		private string _userAgent;
		#endregion

		#region PROPERTIES
		/// <summary>
		/// return true if the browser is an AOL browser
		/// </summary>
		public bool AOL
		{
			get { return _aol; }
		}

		/// <summary>
		/// return true if the browser is a beta version
		/// </summary>
		public bool Beta
		{
			get { return _beta; }
		}

		/// <summary>
		/// Short name of the browser, i.e.: IE, Moz
		/// </summary>
		public string Browser
		{
			get { return _browser; }
		}

		/// <summary>
		/// True if the browser supports cookies
		/// </summary>
		public bool Cookies
		{
			get { return _cookies; }
		}

		/// <summary>
		/// True if the browser has been recognized as a crawler
		/// </summary>
		public bool Crawler
		{
			get { return _crawler; }
		}

		/// <summary>
		/// Browser UA string
		/// </summary>
		public string UserAgent
		{
			get { return _userAgent; }
		}
		#endregion

		/// <summary>
		/// Ctor
		/// </summary>
		public BrowserCapabilities(bool aol, bool beta, string browser, bool cookies, bool crawler, string userAgent)
		{
			_aol = aol;
			_beta = beta;
			_browser = browser;
			_cookies = cookies;
			_crawler = crawler;
			_userAgent = userAgent;
		}
	}
}
