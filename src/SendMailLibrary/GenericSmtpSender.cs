using System;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Obretor.Net.Tools.SDK.Core;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;

#region Enhanced Collections

using MailAddressCollection = System.Collections.Generic.List<SendMailLibrary.MailAddress>;
using StringCollection = System.Collections.Generic.List<string>;
using System.Collections.Generic;

#endregion

namespace SendMailLibrary
{
	/// <summary>
	/// Sends through System.Net.Mail with a fixed port and optional login. Instances come from
	/// GetNew because the constructor is protected.
	/// </summary>
	public class GenericSmtpSender : BaseMailSender
	{

		#region "Properties"

		/// <summary>
		/// Returns the Identifier for diagnostic purposes
		/// </summary>
		string SENDER_ID = "SMTP Sender";
		protected override string SenderID
		{
			get
			{
				return SENDER_ID;
			}
		}

		string _ServerSMTP = "";
		string _User = "";
		string _Password = "";

		#endregion

		#region "Constructors, Destructors"

		/// <summary>
		/// Creates an istance of the class
		/// </summary>
		public static GenericSmtpSender GetNew(string defaultSenderAddress, string smtpServerName, string userName, string userPassword)
		{
			GenericSmtpSender n = new GenericSmtpSender();
			{
				n.DefaultSenderAddress = defaultSenderAddress;
				n._ServerSMTP = smtpServerName;
				n._User = userName;
				n._Password = userPassword;
			}
			return n;
		}

		protected GenericSmtpSender()
		{
		}

		#endregion

		#region "Public methods"

		/// <summary>
		/// Sends the Email
		/// </summary>
		/// <param name="msg">An istance of the Message Model</param>
		public override bool InviaMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously)
		{
			try
			{
				mailSentAsyncronously = false;
				err = string.Empty;

				AppendInfoLog("Invio mail - Inizio preparazione");

				using System.Net.Mail.MailMessage eMsg = new System.Net.Mail.MailMessage();
				// Mono's MailMessage.Dispose leaves the attachment files open, so they are disposed too.
				using AttachmentCollection eMsgAttachments = eMsg.Attachments;
				{
					if (msg.Sender != null)
					{
						// The message's own sender takes precedence over the default. When neither
						// is set, Sender (and so From) stays unset.
						eMsg.Sender = new System.Net.Mail.MailAddress(msg.Sender.Address, msg.Sender.DisplayName);
					}
					else if (!_DefaultSenderAddress.IsNullOrWhitespaces())
					{
						eMsg.Sender = new System.Net.Mail.MailAddress(_DefaultSenderAddress);
					}
					eMsg.From = eMsg.Sender;
					if ((msg.Recipients != null))
					{
						foreach (MailAddress recipient in msg.Recipients)
						{
							eMsg.To.Add(new System.Net.Mail.MailAddress(recipient.Address, recipient.DisplayName));
						}
					}
					if ((msg.CCRecipients != null))
					{
						foreach (MailAddress recipientCC in msg.CCRecipients)
						{
							eMsg.CC.Add(new System.Net.Mail.MailAddress(recipientCC.Address, recipientCC.DisplayName));
						}
					}
					if ((msg.BCCRecipients != null))
					{
						foreach (MailAddress recipientBCC in msg.BCCRecipients)
						{
							eMsg.Bcc.Add(new System.Net.Mail.MailAddress(recipientBCC.Address, recipientBCC.DisplayName));
						}
					}
					if ((msg.Attachments != null))
					{
						foreach (string Attachment in msg.Attachments)
						{
							// The attachment path is opened here, so a missing or locked file
							// throws. The catch below then logs it and returns false before
							// anything is sent.
							eMsg.Attachments.Add(new System.Net.Mail.Attachment(Attachment));
						}
					}

					eMsg.Subject = msg.Subject.GetNotNull(string.Empty);
					eMsg.Body = msg.Body.GetNotNull(string.Empty);
					eMsg.IsBodyHtml = msg.BodyIsHtml;
				}

				AppendInfoLog("Invio mail - Mail preparata");

				using SmtpClient smtp = new SmtpClient();
				smtp.Host = _ServerSMTP;
				// Port 25 is always used.
				smtp.Port = 25;

				// Credentials are attached when either user or password is non-empty, and then
				// only over SSL (STARTTLS). With both empty, the client keeps its default
				// credential settings.
				if (!(string.IsNullOrEmpty(_User) & string.IsNullOrEmpty(_Password)))
				{
					NetworkCredential credentials = new NetworkCredential(_User, _Password);
					smtp.UseDefaultCredentials = false;
					smtp.Credentials = credentials;
					smtp.EnableSsl = true;
				}

				smtp.Send(eMsg);

				// err was cleared at the start and is not set again on this path, so a Send that
				// does not throw returns true.
				return (err.IsNullOrWhitespaces());

			}
			catch (Exception ex)
			{
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}

		private bool EmailAddressCheck(string emailAddress)
		{
			string pattern = @"^([a-z0-9_-])+([.a-z0-9_-])*@([a-z0-9-])+(\.[a-z0-9-]+)*\.([a-z]{2,6})$";
			Match emailAddressMatch = Regex.Match(emailAddress.ToLower(), pattern);
			if (emailAddressMatch.Success)
				return true;
			else
				return false;
		}
		#endregion
	}
}
