// The half of CookieGuidManager that reads the visitor's cookies: a lasting browser id and the
// session id ("FenvaLioSession"), each created and set when the request does not carry it.
using System;
using System.Web;

namespace FenvaLio.VelroRen.AgentInterface
{
	internal partial struct CookieGuidManager
	{
		private const string _browserCookieName = "FenvaLioBrowser";
		private const string _sessionCookieName = "FenvaLioSession";

		/// <summary>
		/// Takes the browser id from its cookie, or makes a new one and sets it for ten years.
		/// </summary>
		public void GetBrowserGuid()
		{
			Guid browserGuid;
			if(this.ReadGuidCookie(_browserCookieName, out browserGuid))
			{
				this._browserGuid = browserGuid;
				return;
			}

			this._browserGuid = Guid.NewGuid();

			HttpCookie browserCookie = new HttpCookie(_browserCookieName,this._browserGuid.ToString());
			browserCookie.Path = "/";
			browserCookie.Expires = DateTime.Now.AddYears(10);
			this._response.Cookies.Add(browserCookie);
		}

		/// <summary>
		/// Takes the session id from its cookie and returns false; without one it creates a new
		/// session id and returns true.
		/// </summary>
		public bool GetSessionGuid()
		{
			Guid sessionGuid;
			if(this.ReadGuidCookie(_sessionCookieName, out sessionGuid))
			{
				this._sessionGuid = sessionGuid;
				this._isNewSession = false;
				return false;
			}

			this.CreateNewSessionGuid();
			return true;
		}

		private bool ReadGuidCookie(string name, out Guid value)
		{
			value = Guid.Empty;

			HttpCookie cookie = this._request.Cookies[name];
			if(cookie==null || cookie.Value==null || cookie.Value.Length==0)
				return false;

			try
			{
				value = new Guid(cookie.Value);
			}
			catch(FormatException)
			{
				return false;
			}
			catch(OverflowException)
			{
				return false;
			}

			return value!=Guid.Empty;
		}
	}
}
