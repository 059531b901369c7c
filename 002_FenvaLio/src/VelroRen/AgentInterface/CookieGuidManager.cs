/*
 * Holds the request and response for one page hit, together with a browser Guid and a session Guid
 * that are both Empty until filled in. It also keeps a flag that is set once a new session Guid
 * has been issued.
 */
using System;
using System.Web;

namespace FenvaLio.VelroRen.AgentInterface
{
	/// <summary>
	/// Summary description for CookieGuidManager.
	/// </summary>
	internal partial struct CookieGuidManager
	{
		private HttpRequest _request;
		private HttpResponse _response;
		private Guid _browserGuid;
		private Guid _sessionGuid;
		private bool _isNewSession;

		public CookieGuidManager(HttpRequest request, HttpResponse response)
		{
			this._request = request;
			this._response = response;
			this._browserGuid = Guid.Empty;
			this._sessionGuid = Guid.Empty;
			this._isNewSession = false;
		}

		/// <summary>
		/// Looks up the browser Guid first, then returns whatever the session lookup reports.
		/// </summary>
		public bool GetGuids()
		{
			this.GetBrowserGuid();
			return this.GetSessionGuid();
		}

		public Guid SessionGuid
		{
			get
			{
				return this._sessionGuid;
			}
		}

		public Guid BrowserGuid
		{
			get
			{
				return this._browserGuid;
			}
		}

		public bool IsNewSiteSession
		{
			get
			{
				return this._isNewSession;
			}
		}

		public Guid CreateNewSessionGuid()
		{
			return this.CreateNewSessionGuid(Guid.NewGuid());
		}


		/// <summary>
		/// Marks the session as new and writes the Guid to a cookie with path /, so every page of
		/// the site sends it back. Because this is a struct, the updated fields are seen only
		/// through the variable this was called on, not through earlier copies.
		/// </summary>
		public Guid CreateNewSessionGuid(Guid newSessionGuid)
		{
			this._isNewSession = true;

			this._sessionGuid = newSessionGuid;

			HttpCookie sessionCookie = new HttpCookie(_sessionCookieName,this._sessionGuid.ToString());
			sessionCookie.Path = "/";
			this._response.Cookies.Add(sessionCookie);

			return this._sessionGuid;
		}
	}
}
