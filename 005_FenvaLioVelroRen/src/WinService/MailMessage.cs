using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Web.Mail;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Encapsulates a MailMessage.
	/// </summary>
	public class MailMessage : System.Web.Mail.MailMessage
	{
		private int _siteID;
		private int _failedCount;
		private string _smtpServer;

		/// <summary>
		/// Initializes a new instance of the EmailMessage class
		/// </summary>
		/// <param name="siteID">SiteID to be used for this message (determines SMTP Server)</param>
		/// <param name="from">from email addr</param>
		/// <param name="to">to email addr</param>
		/// <param name="subject">The subject of the email</param>
		/// <param name="body">The body of the message</param>
		public MailMessage(int siteID, string from, string to, string subject, string body)
		{
			_siteID = siteID;
			_failedCount = 0;
			// The SMTP server is resolved once, here, and reused for every retry of this message.
			// The lookup runs before 'to' is checked, so it happens even for a message that is
			// then rejected.
			_smtpServer = Svc.LiveDataManager.GetSmtpServerForSite(_siteID);

			if (null == to)
				throw new ArgumentException("null 'to' field", "to");
			if (""== to)
				throw new ArgumentException("empty 'to' field", "to");

			// A null or empty sender is replaced by a fixed placeholder, so From is never empty.
			if (null == from || "" == from)
				this.From = "unkown@unkown.com";
			else
				this.From = from;

			this.To = to;
			this.Subject = subject;
			this.Body = body;
			this.BodyFormat = MailFormat.Text;

			Trace.WriteLine(string.Format("MailMessage ctor:\r\n   Site ID: {0}\r\n   From: {1}\r\n   To: {2}\r\n   Subject: {3}\r\n   Body\r\n{4}", _siteID, this.From, this.To, this.Subject, this.Body));
		}

		#region PROPERTIES
		/// <summary>
		/// Returns the # of times the message has failed
		/// </summary>
		public int FailureCount
		{
			get { return _failedCount; }
		}
		
		/// <summary>
		/// Returns the name of the smtp server for this message's SiteID
		/// </summary>
		public string SmtpServer
		{
			get { return _smtpServer; }
		}
		#endregion

		/// <summary>
		/// Attempt to send a the EmailMessage
		/// </summary>
		public void TrySendMessage()
		{
            // failed stays true unless Send returns. The finally counts the failure while the
            // exception still propagates to the caller.
            bool failed = true;
            try
            {
                Trace.WriteLine("EmailMessage.TrySendMessage() - On SMTP server " + SmtpServer + " with a to of " + this.To + " and a from of " + this.From);
                // SmtpMail.SmtpServer is static, so it is set immediately before each send to this
                // message's server.
                SmtpMail.SmtpServer = SmtpServer;
                SmtpMail.Send(this);
                failed = false;
            }
            finally
            {
                if (failed)
                    ++_failedCount;
            }
		}

	}
}
