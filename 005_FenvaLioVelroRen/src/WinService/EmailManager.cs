using System;
using System.Collections;
using System.Web;
using System.Diagnostics;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Holds outgoing mail and tries to send all of it once a second on the service timer.
	/// </summary>
	public class EmailManager
	{
		Queue					_pendingMessages;

		public EmailManager()
		{
			_pendingMessages = new Queue();
			Svc.SvcOneSecondTimerEvent +=new Svc.SvcOneSecondTimerEventHandler(OnOneSecondTimer);
		}

		public void AddChat(Chat chat)
		{
			SurveyForm form = chat.GetSurvey(ChatSurveyType.cstPreChatQueueModified);
			AddMsg(
				chat.SiteID,
				form.QueueEmailAddress,
				form.QueueEmailAddress,
				form.EmailSubject,
				form.ConvertItemsToEmail()
				);
		}

		//this method should be used instead of the overloaded AddMsg public method - to add email message to the queue of mails pending the send-out.
		public void AddMsg(
			int siteID, string senderEmailAddress, string receiverEmailAddress, 
			string emailSubject, string emailBody)
		{
			lock(_pendingMessages.SyncRoot)
			{
				_pendingMessages.Enqueue(
					new MailMessage(siteID, senderEmailAddress, receiverEmailAddress, emailSubject, emailBody)
					);
			}
		}

		//not recommended - as it does not implement a way to find out the site id the email is coming out of. 
		//the overloaded method - should be used to add email message to the queue of mails pending the send-out.
		public void AddMsg(MailMessage newMsg)
		{
			lock(_pendingMessages.SyncRoot)
			{
				_pendingMessages.Enqueue(newMsg);
			}
		}

		private void OnOneSecondTimer(object sender, Svc.SvcOneSecondTimerEventArgs args)
		{
			lock(_pendingMessages.SyncRoot)
			{
				// Failed messages are collected here and requeued only after the drain loop ends;
				// requeuing inside the loop would retry them again in the same tick.
				ArrayList messagesToReprocess = new ArrayList();
				while(0 < _pendingMessages.Count)
				{
					MailMessage mmMsg = _pendingMessages.Dequeue() as MailMessage;
					// After 500 failed sends the message is written to the event log and dropped
					// instead of being requeued.
					if(mmMsg.FailureCount >= 500)
					{
						// We have to give up
						// on this email. Log to Event Log.
						string sMessage = 
							"Giving up on email details below.\r\n" 
							+ "Using server : {0}\r\n"
							+ "From: {1}\r\n"
							+ "To: {2}\r\n"
							+ "Subject: {3}\r\n"
							+ "Body: \r\n{4}";
						sMessage = string.Format(sMessage, mmMsg.SmtpServer, mmMsg.From, mmMsg.To, mmMsg.Subject, mmMsg.Body);
						SmartEventLog.WriteEntry("VelroRen", sMessage, EventLogEntryType.Error, 1207);
					}
					else
					{				
						try
						{
							mmMsg.TrySendMessage();
						}
						catch(System.Web.HttpException exc)
						{
							Trace.WriteLine("Failed to send an email message error follows:\r\n"
								+ exc.ToString());
							messagesToReprocess.Add(mmMsg);
						}
					}
				}

				foreach(MailMessage mmMsg in messagesToReprocess)
					_pendingMessages.Enqueue(mmMsg);
			}//end of 'lock'
		}
	}
}
