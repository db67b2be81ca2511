/*
 * Sends a library MailMessage through MAPI: it copies sender, recipients, attachments, subject and
 * body into the MAPI message type, opens a MAPI session, then either sends at once or opens the
 * mail client's compose window, depending on SendDirectly. Failures are reported through the
 * return value, err and the log, not by throwing.
 */
using System;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;
using Obretor.Net.Tools.SDK.Core.MailServices.Mapi;
using Microsoft.VisualBasic.CompilerServices;
using MapiMailAddress = Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailAddress;
using MapiMailMessage = Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailMessage;

namespace SendMailLibrary
{
	public abstract class BaseMapiMailSender : BaseMailSender
	{
		private string SENDER_ID = "OutlookExpress sender";

		protected BaseMapiMailSender(string defaultSenderAddress)
		{
			_DefaultSenderAddress = defaultSenderAddress;
		}

		public override bool InviaMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously)
		{
			try
			{
				mailSentAsyncronously = false;
				err = string.Empty;
				AppendInfoLog("Invio mail - Inizio preparazione");
				MapiMailMessage mailMessage = new MapiMailMessage();
				// An explicit sender wins; otherwise the configured default is used, and with
				// neither the MAPI message keeps whatever sender it starts with.
				if (msg.Sender != null)
				{
					mailMessage.Sender = new MapiMailAddress(msg.Sender.Address, msg.Sender.DisplayName);
				}
				else if (!StringExtensions.IsNullOrWhitespaces(_DefaultSenderAddress))
				{
					mailMessage.Sender = new MapiMailAddress(_DefaultSenderAddress);
				}
				if (msg.Recipients != null)
				{
					foreach (MailAddress recipient in msg.Recipients)
					{
						mailMessage.Recipients.Add(new MapiMailAddress(recipient.Address, recipient.DisplayName));
					}
				}
				if (msg.CCRecipients != null)
				{
					foreach (MailAddress ccRecipient in msg.CCRecipients)
					{
						mailMessage.CCRecipients.Add(new MapiMailAddress(ccRecipient.Address, ccRecipient.DisplayName));
					}
				}
				if (msg.BCCRecipients != null)
				{
					foreach (MailAddress bccRecipient in msg.BCCRecipients)
					{
						mailMessage.BCCRecipients.Add(new MapiMailAddress(bccRecipient.Address, bccRecipient.DisplayName));
					}
				}
				if (msg.Attachments != null)
				{
					foreach (string attachment in msg.Attachments)
					{
						mailMessage.Attachments.Add(attachment);
					}
				}
				// A null subject or body becomes an empty string before reaching MAPI.
				mailMessage.Subject = StringExtensions.GetNotNull(msg.Subject, string.Empty);
				mailMessage.Body = StringExtensions.GetNotNull(msg.Body, string.Empty);
				AppendInfoLog("Invio mail - Mail preparata");
				// The using block disposes the service even when sending throws, though Logoff is
				// then skipped.
				using (MapiService mapiService = new MapiService())
				{
					mapiService.Logon(new IntPtr(0));
					if (msg.SendDirectly)
					{
						AppendInfoLog("Invio mail - Invio diretto");
						mapiService.SendMessage(mailMessage);
					}
					else
					{
						AppendInfoLog("Invio mail - Apertura finestra di invio");
						mapiService.ShowMessage(mailMessage);
					}
					mapiService.Logoff();
				}
				// err was cleared at the start and nothing on this path sets it, so reaching here
				// returns true.
				return StringExtensions.IsNullOrWhitespaces(err);
			}
			catch (Exception ex)
			{
				// The full exception goes to the log, while only its message is handed back to the
				// caller.
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}
	}
}
