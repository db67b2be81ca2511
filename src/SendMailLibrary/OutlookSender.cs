using System;

using Outlook;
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
	public class OutlookSender : BaseMailSender
	{
		#region "Properties"

		/// <summary>
		/// Returns the Identifier for diagnostic purposes
		/// </summary>
		string SENDER_ID = "Outlook Sender";
		protected override string SenderID
		{
			get
			{
				return SENDER_ID;
			}
		}

		Application moApp;

		#endregion

		#region "Constructors, Destructors"

		/// <summary>
		/// Creates an istance of the class
		/// </summary>
		public static OutlookSender GetNew(string defaultSenderAddress)
		{
			OutlookSender n = new OutlookSender();
			{
				//nb. l'oggetto Application è capace di connettersi alla eventuale applicazione Outlook già esistente e aperta. 
				// - se non c'è outlook aperto, invece, ne crea di nuovi

				// prima di praticare la ApplicationClass(), mi agancio ad una eventuale applicazione Outlook già in esecutzione
				try
				{
					// Attaches to an Outlook instance that is already running. If that throws, a
					// new instance is created instead. If both fail, GetNew returns null, so
					// callers must check the result.
					n.moApp = (Application)Interaction.GetObject(null, "Outlook.Application");

				}
				catch (System.Exception ex)
				{
					if (n.moApp == null)
					{
						try
						{
							//quindi, se non riesco a handlare il processo Outlook esistente, ne ricreo uno io
							n.moApp = new Outlook.ApplicationClass();
						}
						catch (System.Exception ex2)
						{
						}
					}

					if (n.moApp == null)
					{
						return null;
					}
				}

				n.DefaultSenderAddress = defaultSenderAddress;
			}
			return n;
		}

		protected OutlookSender()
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

				// Uses the Outlook instance obtained in GetNew. A null moApp throws here and ends
				// in the catch below.
				MailItem oMessage = (MailItem)this.moApp.CreateItem(OlItemType.olMailItem);
				{
					if ((msg.Recipients != null))
					{
						oMessage.To = msg.ConvertAddresesToText(msg.Recipients, MailMessage.EmailTextAddressesConcatenationModes.OutlookStyle);
					}
					if ((msg.CCRecipients != null))
					{
						oMessage.CC = msg.ConvertAddresesToText(msg.CCRecipients, MailMessage.EmailTextAddressesConcatenationModes.OutlookStyle);
					}
					if ((msg.BCCRecipients != null))
					{
						oMessage.BCC = msg.ConvertAddresesToText(msg.BCCRecipients, MailMessage.EmailTextAddressesConcatenationModes.OutlookStyle);
					}
					if ((msg.Attachments != null))
					{
						foreach (string Attachment in msg.Attachments)
						{
							oMessage.Attachments.Add(Attachment);
						}
					}
					oMessage.Subject = msg.Subject.GetNotNull(string.Empty);
					// The format is chosen before the body is filled, and only the matching body
					// property is written.
					oMessage.BodyFormat = !msg.BodyIsHtml ? OlBodyFormat.olFormatPlain : OlBodyFormat.olFormatHTML;

					if (msg.BodyIsHtml)
					{
						// Line breaks become HTML breaks, e.g. "a\r\nb" becomes "a<BR />b".
						oMessage.HTMLBody = msg.Body.GetNotNull(string.Empty).Replace("\r\n", "<BR />");
					}
					else
					{
						oMessage.Body = msg.Body.GetNotNull(string.Empty);
					}
				}

				//avvio procedure di risoluzione indirizzi
				AppendInfoLog("Invio mail - Risoluzione indirizzi");
				// Addresses are resolved against Outlook before the item is saved, so the saved
				// copy carries the resolved recipients.
				oMessage.Recipients.ResolveAll();

				// salvo il messaggio
				AppendInfoLog("Invio mail - Salvataggio");
				oMessage.Save();

				//invio del messaggio
				if (msg.SendDirectly)
				{
					AppendInfoLog("Invio mail - Invio diretto in corso...");
					oMessage.Send();
				}
				else
				{
					AppendInfoLog("Invio mail - Visualizzazione in corso...");
					// Display(true) opens the window modally and blocks this call until the user
					// closes it. A true result then only means the window was shown.
					oMessage.Display(true);
				}

				// err is still empty here, so reaching this line without an exception returns
				// true.
				return err.IsNullOrWhitespaces();

			}
			catch (System.Exception ex)
			{
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}
		#endregion
	}
}
