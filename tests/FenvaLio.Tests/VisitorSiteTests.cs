// Jobs of the visitors' site (002) as the web host serves it at http://127.0.0.1:8080/VelroRenAgentInterface,
// with the operator's side through WebSvcMgr; the service runs in this process (ServiceFixture).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FenvaLio.VelroRen;
using FenvaLio.VelroRen.WinService;
using Xunit;

namespace FenvaLio.Tests
{
	/// <summary>
	/// xUnit runs tests in the same named collection one after another, not in parallel. All of
	/// these share the running service and its seeded queue.
	/// </summary>
	[Collection("service")]
	public class VisitorSiteTests
	{
		/// <summary>
		/// Every request path is appended to this base. Cookie() also looks up cookies for this
		/// exact URI.
		/// </summary>
		private const string Site = "http://127.0.0.1:8080/VelroRenAgentInterface/";

		/// <summary>A visitor's browser: keeps the site's cookies between requests.</summary>
		private class Browser
		{
			/// <summary>
			/// One container per Browser, so a cookie set by one response (the session cookie) is
			/// sent back on later requests, as a real browser would.
			/// </summary>
			public CookieContainer Cookies = new CookieContainer();
			public HttpStatusCode Status;
			public string ContentType;
			public byte[] Body;

			/// <summary>
			/// Decodes the body as UTF-8 whatever charset the response declares.
			/// </summary>
			public string Text { get { return Encoding.UTF8.GetString(Body); } }

			/// <summary>The answer images differ in width (the answer's value / 10 pixels).</summary>
			public int GifWidth
			{
				get
				{
					// Checking the GIF signature first makes an error page fail here, instead of
					// returning a meaningless width.
					Assert.Equal("GIF89a", Encoding.ASCII.GetString(Body, 0, 6));
					// The GIF logical screen width is a 16-bit little-endian value at bytes 6–7.
					// For example, bytes 05 00 give 5 and 01 00 give 1.
					return Body[6] | (Body[7] << 8);
				}
			}

			/// <summary>
			/// Returns the same Browser, so a request and a read of its result can be chained.
			/// </summary>
			public Browser Get(string url)
			{
				return Send((HttpWebRequest)WebRequest.Create(Site + url), null);
			}

			public Browser Post(string url, NameValueCollection form)
			{
				// Builds an x-www-form-urlencoded body: pairs joined by "&", each key and value
				// encoded with WebUtility.UrlEncode. For example, a="x y", b="1" becomes
				// "a=x+y&b=1".
				StringBuilder data = new StringBuilder();
				foreach (string key in form.Keys)
					data.Append(data.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(key)).Append('=').Append(WebUtility.UrlEncode(form[key]));
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + url);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				return Send(request, Encoding.UTF8.GetBytes(data.ToString()));
			}

			private Browser Send(HttpWebRequest request, byte[] data)
			{
				// The cookie container must be set before the request is sent for cookies to go
				// out and come back.
				request.CookieContainer = Cookies;
				request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";
				// Allows up to sixty seconds per request.
				request.Timeout = 60000;
				// Only POSTs carry data. The body has to be written before GetResponse sends the
				// request.
				if (data != null)
					using (Stream s = request.GetRequestStream())
						s.Write(data, 0, data.Length);
				HttpWebResponse response;
				// HttpWebRequest throws WebException for error statuses such as 500. Taking
				// ex.Response lets tests assert on error pages. Only failures with no response at
				// all are rethrown.
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException ex)
				{
					if (ex.Response == null) throw;
					response = (HttpWebResponse)ex.Response;
				}
				using (response)
				using (MemoryStream body = new MemoryStream())
				{
					// The whole body is copied into memory before the response is disposed, so
					// Status, ContentType and Body stay readable afterwards.
					response.GetResponseStream().CopyTo(body);
					Status = response.StatusCode;
					ContentType = response.ContentType;
					Body = body.ToArray();
				}
				return this;
			}

			public string Cookie(string name)
			{
				// Returns null when the site never set a cookie of that name.
				Cookie c = Cookies.GetCookies(new Uri(Site))[name];
				return c == null ? null : c.Value;
			}
		}

		/// <summary>The seeded site and queue, as alice's login lists them.</summary>
		private static void SeededQueue(out int siteID, out int queueID)
		{
			// The login is disposed before this returns, so only the IDs outlive it. The operator
			// is logged out again afterwards.
			using (ServiceTests.OperatorSession op = new ServiceTests.OperatorSession("alice"))
			{
				siteID = op.SiteID;
				queueID = op.QueueID;
			}
		}

		/// <summary>The survey page's form as a browser posts it: hidden fields, the text fields filled with text.</summary>
		private static NameValueCollection FillSurvey(string page, string text)
		{
			// Mimics what the browser submits. Submit, check box and radio inputs are skipped.
			// Hidden inputs keep their decoded value. Other inputs get the text if their name
			// starts with "surv", else an empty string. Every textarea gets the text.
			NameValueCollection form = new NameValueCollection();
			foreach (Match input in Regex.Matches(page, "<input[^>]*>", RegexOptions.IgnoreCase))
			{
				string name = Attribute(input.Value, "name");
				string type = Attribute(input.Value, "type");
				if (name == null || type == "submit" || type == "checkbox" || type == "radio")
					continue;
				if (type == "hidden")
					form[name] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "");
				else
					form[name] = name.StartsWith("surv") ? text : "";
			}
			// Textareas are found by the name attribute in their opening tag. Their content in the
			// page is ignored.
			foreach (Match area in Regex.Matches(page, "<textarea[^>]*name=\"([^\"]+)\"", RegexOptions.IgnoreCase))
				form[area.Groups[1].Value] = text;
			return form;
		}

		private static string Attribute(string tag, string name)
		{
			// Matches only a double-quoted value preceded by white space, so single-quoted or
			// unquoted attributes give null. The name is used as a regex fragment unescaped. For
			// example, value in <input name="chatID" value="42"> returns "42".
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
			return m.Success ? m.Groups[1].Value : null;
		}

		[Fact]
		public void TrackingScriptAndActivityReport()
		{
			int siteID, queueID;
			SeededQueue(out siteID, out queueID);
			Browser visitor = new Browser();

			// The first script request issues the session cookie, and the script must carry the
			// same session ID.
			string script = visitor.Get("Monitor.smjs?siteID=" + siteID + "&queueID=" + queueID).Text;
			Assert.Equal(HttpStatusCode.OK, visitor.Status);
			string session = visitor.Cookie("FenvaLioSession");
			Assert.NotNull(session);
			Assert.Contains("var sessionID = \"" + session + "\"", script);
			Assert.Contains("commandmonitor.smgif", script);
			Assert.DoesNotContain("%%", script);

			string ids = "siteID=" + siteID + "&sessionID=" + session;
			// The page URL is URL-encoded so its scheme separator and slashes survive inside the
			// query string.
			visitor.Get("commandinit.smgif?" + ids + "&screenRes=1280x1024&currentPage=" +
				WebUtility.UrlEncode("http://shop.example/products.html") + "&pageTitle=Products");
			Assert.Equal("image/gif", visitor.ContentType);
			Assert.Equal(1, visitor.GifWidth);	// MonitorCommand.NOOP: keep polling
			Assert.Equal(1, visitor.Get("commandmonitor.smgif?" + ids).GifWidth);
			// A new Guid is a session the service has never seen, and the answer for it is 5.
			Assert.Equal(5, visitor.Get("commandmonitor.smgif?siteID=" + siteID + "&sessionID=" + Guid.NewGuid()).GifWidth);	// StopPolling

			// The next page of the visit keeps the session
			Assert.Contains("var sessionID = \"" + session + "\"", visitor.Get("Monitor.smjs?siteID=" + siteID + "&queueID=" + queueID).Text);
		}

		[Fact]
		public void QueueStatusImage()
		{
			int siteID, queueID;
			SeededQueue(out siteID, out queueID);
			// The queue status image is fetched with only site and queue IDs and no session.
			Browser visitor = new Browser().Get("chat.smgif?siteID=" + siteID + "&queueID=" + queueID);
			Assert.Equal(HttpStatusCode.OK, visitor.Status);
			Assert.Equal("image/gif", visitor.ContentType);
			Assert.NotEmpty(visitor.Body);
		}

		[Fact]
		public void SurveyPostedThenChatLinesBothWays()
		{
			// The operator stays logged in for the whole test, so the queue has someone online and
			// the survey page is served as a pre-chat survey.
			using (ServiceTests.OperatorSession op = new ServiceTests.OperatorSession("alice"))
			{
				Browser visitor = new Browser();
				string page = visitor.Get("PreChatSurvey.aspx?siteID=" + op.SiteID + "&queueID=" + op.QueueID).Text;
				Assert.Equal(HttpStatusCode.OK, visitor.Status);
				// The page's hidden fields carry surveyType, chatID and sessionID. The test reads
				// them from the parsed form rather than from cookies.
				NameValueCollection form = FillSurvey(page, "Vera");
				Assert.Equal(((int)ChatSurveyType.PreChat).ToString(), form["surveyType"]);
				int chatID = int.Parse(form["chatID"]);
				string session = form["sessionID"];
				Assert.NotEqual(0, chatID);
				Assert.Contains("PreChatSurvey.smjs?chatID=" + chatID, page);

				// Posting the filled survey back to the same page is what yields the waiting page
				// for this chat and session.
				string waiting = visitor.Post("PreChatSurvey.aspx?siteID=" + op.SiteID + "&queueID=" + op.QueueID, form).Text;
				Assert.Equal(HttpStatusCode.OK, visitor.Status);
				Assert.Contains("WaitingForOperator.smjs?sessionID=" + session + "&chatID=" + chatID, waiting);
				Assert.DoesNotContain("%%", visitor.Get("WaitingForOperator.smjs?sessionID=" + session + "&chatID=" + chatID + "&siteID=" + op.SiteID).Text);

				string ids = "siteID=" + op.SiteID + "&chatID=" + chatID + "&sessionID=" + session;
				Assert.Equal(1, visitor.Get("ischataccepted.smgif?" + ids).GifWidth);	// ok: still waiting
				// The operator's Accept segment is what moves the acceptance image from 1 to 4.
				op.Svc.SendChatSegment(op.Gui, op.AccountID, chatID, "Vera", "alice", op.OperatorID, false, SegmentAction.Accept,
					"Hello Vera", 0, 0, ChatAudio.On, SegmentFormat.segmentNormal);
				Assert.Equal(4, visitor.Get("ischataccepted.smgif?" + ids).GifWidth);	// operatorAccepted

				Assert.Contains("alice", visitor.Get("Chat.aspx?" + ids).Text);
				Assert.Equal(HttpStatusCode.OK, visitor.Status);
				// The chat engine script must carry the chat ID as a JavaScript string.
				string engine = visitor.Get("ChatEngine.smjs?" + ids).Text;
				Assert.Contains("var VelroRen_chatID = \"" + chatID + "\"", engine);
				Assert.DoesNotContain("%%", engine);

				// operator to visitor
				Assert.Equal(2, visitor.Get("chatstatus.smgif?" + ids).GifWidth);	// chatPending
				// One request both sends the visitor's line (M0, with raw "<b>") and returns the
				// pending operator lines, including the acceptance text.
				string frame = visitor.Get("processchat.smhtml?" + ids + "&M0=" + WebUtility.UrlEncode("Hi there <b>")).Text;
				Assert.Contains("Hello Vera", frame);
				Assert.Contains("parent.VelroRen_ConversationCallBack();", frame);

				// visitor to operator
				bool seen = false;
				// The visitor's line reaches the operator side asynchronously. SyncGui is polled
				// up to 20 times, 200 ms apart (about four seconds), until a row for this chat
				// shows the text HTML-encoded.
				for (int i = 0; i < 20 && !seen; i++)
				{
					// SyncGui may return no chatSegments table, which is treated like an empty
					// one.
					DataTable segments = op.Svc.SyncGui(op.Gui).Tables["chatSegments"];
					if (segments != null)
						foreach (DataRow row in segments.Rows)
							seen |= (int)row["chatID"] == chatID && row["htmlText"].ToString().Contains("Hi there &lt;b&gt;");
					if (!seen) Thread.Sleep(200);
				}
				Assert.True(seen);

				// Typing status shows as width 3. After the next operator line has been fetched,
				// the status reads 1 again.
				op.Svc.SetOperatorTypingStatus(op.Gui, op.OperatorID, chatID, true);
				Assert.Equal(3, visitor.Get("chatstatus.smgif?" + ids).GifWidth);	// operatorIsTyping
				op.Svc.SendChatSegment(op.Gui, op.AccountID, chatID, "Vera", "alice", op.OperatorID, false, SegmentAction.Message,
					"How can I help?", 0, 0, ChatAudio.On, SegmentFormat.segmentNormal);
				Assert.Contains("How can I help?", visitor.Get("processchat.smhtml?" + ids).Text);
				Assert.Equal(1, visitor.Get("chatstatus.smgif?" + ids).GifWidth);	// ok

				// Ending the chat needs only the chat and session IDs. Only the status is checked.
				visitor.Get("endchat.smgif?chatID=" + chatID + "&sessionID=" + session);
				Assert.Equal(HttpStatusCode.OK, visitor.Status);
			}
		}

		[Fact]
		public void LeaveAMessageWhenNoOperatorIsOnline()
		{
			int siteID, queueID;
			SeededQueue(out siteID, out queueID);	// alice has logged out again: nobody is online

			// Mails already in the folder are remembered, so only a mail written during this test
			// can match.
			string folder = MailFolder();
			Directory.CreateDirectory(folder);
			List<string> before = new List<string>(Directory.GetFiles(folder));

			Browser visitor = new Browser();
			string page = visitor.Get("PreChatSurvey.aspx?siteID=" + siteID + "&queueID=" + queueID).Text;
			Assert.Equal(HttpStatusCode.OK, visitor.Status);
			// A new Guid in the marker keeps a mail from an earlier run from matching.
			string marker = "Please call me back " + Guid.NewGuid().ToString("N");
			NameValueCollection form = FillSurvey(page, marker);
			Assert.Equal(((int)ChatSurveyType.Offline).ToString(), form["surveyType"]);
			// The submit posts back through the page's script with validation on, so the browser keeps the
			// form until the required fields are filled.
			Assert.Contains("WebForm_DoPostback(&quot;submitSurvey&quot;,&quot;&quot;,null,false,true", page);

			// After an offline survey is posted, the response is expected to close the window.
			Assert.Contains("top.close()", visitor.Post("PreChatSurvey.aspx?siteID=" + siteID + "&queueID=" + queueID, form).Text);

			// The service sends its mail on its one-second timer to the site's SMTP server (hosting/start-smtp.sh)
			string mail = null;
			// Polls up to 100 times, 200 ms apart (about twenty seconds), for a new .eml file
			// containing the marker.
			for (int i = 0; i < 100 && mail == null; i++)
			{
				foreach (string file in Directory.GetFiles(folder, "*.eml"))
					if (!before.Contains(file) && File.ReadAllText(file).Contains(marker))
						mail = file;
				if (mail == null) Thread.Sleep(200);
			}
			Assert.NotNull(mail);
		}

		[Fact]
		public void RequestWithoutSiteIDGetsTheHelpersError()
		{
			// No siteID is in the query, and the service's error page is returned with status 500.
			Browser visitor = new Browser().Get("chatstatus.smgif?chatID=1&sessionID=" + Guid.NewGuid());
			Assert.Equal(HttpStatusCode.InternalServerError, visitor.Status);
			Assert.Contains("System.NullReferenceException", visitor.Text);
			Assert.Contains("The name value pair siteID must be present on the query string", visitor.Text);
		}

		/// <summary>Where hosting/start-smtp.sh writes the mails: $VELROREN_MAIL_DIR, else .run/mail in the repo.</summary>
		private static string MailFolder()
		{
			// The environment variable, when set and non-empty, overrides the search below.
			string folder = Environment.GetEnvironmentVariable("VELROREN_MAIL_DIR");
			if (!string.IsNullOrEmpty(folder))
				return folder;
			// Walks up from the test binaries' folder until a directory containing "hosting" is
			// found. The assert fails if the root is reached without one.
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "hosting")))
				dir = dir.Parent;
			Assert.NotNull(dir);
			return Path.Combine(dir.FullName, ".run", "mail");
		}
	}
}
