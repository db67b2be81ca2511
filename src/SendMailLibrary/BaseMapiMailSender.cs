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

		/// <summary>
		/// Returns true on success. On failure it returns false, logs the exception and puts its
		/// message in err.
		/// </summary>
		public override bool InviaMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously)
		{
			try
			{
				mailSentAsyncronously = false;
				err = string.Empty;
				AppendInfoLog("Invio mail - Inizio preparazione");
				MapiMailMessage mailMessage = new MapiMailMessage();
				MapiMailMessage mailMessage2 = mailMessage;
				// An explicit sender always wins. The default address is used only when no sender
				// is set and the default is not blank.
				if (msg.Sender != null)
				{
					mailMessage2.Sender = new MapiMailAddress(msg.Sender.Address, msg.Sender.DisplayName);
				}
				else if (!StringExtensions.IsNullOrWhitespaces(_DefaultSenderAddress))
				{
					mailMessage2.Sender = new MapiMailAddress(_DefaultSenderAddress);
				}
				if (msg.Recipients != null)
				{
					foreach (MailAddress recipient in msg.Recipients)
					{
						mailMessage2.Recipients.Add(new MapiMailAddress(recipient.Address, recipient.DisplayName));
					}
				}
				if (msg.CCRecipients != null)
				{
					foreach (MailAddress cCRecipient in msg.CCRecipients)
					{
						mailMessage2.CCRecipients.Add(new MapiMailAddress(cCRecipient.Address, cCRecipient.DisplayName));
					}
				}
				if (msg.BCCRecipients != null)
				{
					foreach (MailAddress bCCRecipient in msg.BCCRecipients)
					{
						mailMessage2.BCCRecipients.Add(new MapiMailAddress(bCCRecipient.Address, bCCRecipient.DisplayName));
					}
				}
				if (msg.Attachments != null)
				{
					foreach (string attachment in msg.Attachments)
					{
						mailMessage2.Attachments.Add(attachment);
					}
				}
				mailMessage2.Subject = StringExtensions.GetNotNull(msg.Subject, string.Empty);
				mailMessage2.Body = StringExtensions.GetNotNull(msg.Body, string.Empty);
				// Only the alias is cleared; mailMessage still holds the prepared message used
				// below.
				mailMessage2 = null;
				AppendInfoLog("Invio mail - Mail preparata");
				using (MapiService mapiService = new MapiService())
				{
					// Logon is given a zero window handle, so no parent window is passed.
					mapiService.Logon(new IntPtr(0));
					// SendDirectly sends without showing anything; otherwise the mail client opens
					// the message for the user to review.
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
				// err is emptied at the start and not changed in this block, so reaching this line
				// returns true.
				return StringExtensions.IsNullOrWhitespaces(err);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				AppendErrorLog("Invio mail", ex2);
				err = ex2.Message;
				ProjectData.ClearProjectError();
				return false;
			}
		}
	}
}
