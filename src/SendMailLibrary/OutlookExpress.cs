/*
 * Hands a message to the Windows mail client through a MapiMailMessage. InviaMail copies the
 * subject, body, recipients and attachment paths onto it, and ShowMail performs the hand-off. The
 * Display flag chosen in GetNew is passed through to the message. Success is judged from the
 * string ShowMail returns, and that string is also left in err.
 */
using System;
using System.Collections.Generic;
using Obretor.Net.Tools.SDK.Core.MailServices.Mapi;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;
using System.Windows.Forms;

namespace SendMailLibrary {
	public class OutlookExpress : BaseMailSender  {

		#region Attributi protected/private

		private bool _display = false; //Determina se il messaggio deve essere visualizzato o meno prima dell'invio

		private String SENDER_ID = "OutlookExpress sender";
		#endregion
		#region Proprietà protected/private

		#endregion

		#region Constructors

		public static OutlookExpress GetNew(string TempDirectoryPath, string MailFormat, bool Display) {
			return new OutlookExpress(TempDirectoryPath, MailFormat) {
				_display = Display
			};
		}
		protected OutlookExpress(string TempDirectoryPath, string MailFormat):base(TempDirectoryPath, MailFormat) {
		}

		#endregion

		#region Attributi e proprietà

		protected override string SenderID  {
			get { return SENDER_ID; }
		}

		#endregion

		public override bool InviaMail(ref string err, ref bool mailSentAsyncronously) {
			mailSentAsyncronously = false; //invio non asincrono
			MapiMailMessage message = null;

			// Apre il client della posta di Windows per l'invio della mail
			try {
				AppendInfoLog("Invio mail - Inizio preparazione");
				err = string.Empty;

				message = new MapiMailMessage();

				AppendInfoLog("Invio mail - Imposta oggetto");
				message.Subject = Oggetto.GetNotNull(string.Empty);
				AppendInfoLog("Invio mail - Imposta BODY");
				message.Body = Testo.GetNotNull(string.Empty);
				message.Display = _display;

				AppendInfoLog("Invio mail - Imposta TO");

				// MailTo has no null check here, unlike CC and CCN, because controllaMail returns
				// an empty list for null. Blank entries are skipped.
				foreach (var mail in controllaMail(MailTo, ';')) {
					if (!(string.IsNullOrEmpty(mail))) {
						message.Recipients.Add(mail, MapiMailMessage.RecipientType.To);
					}
				}

				AppendInfoLog("Invio mail - Imposta CC");
				if (CC != null) {
					foreach (var mail in controllaMail(CC, ';')) {
						if (!(string.IsNullOrEmpty(mail))) {
							message.Recipients.Add(mail, MapiMailMessage.RecipientType.CC);
						}
					}
				}

				AppendInfoLog("Invio mail - Imposta CCN");
				if (CCN != null) {
					foreach (var mail in controllaMail(CCN, ';')) {
						if (!(string.IsNullOrEmpty(mail))) {
							message.Recipients.Add(mail, MapiMailMessage.RecipientType.BCC);
						}
					}
				}

				AppendInfoLog("Invio mail - Imposta allegati");
				if (FileAllegati != null) {
					foreach (var FileAllegato in FileAllegati) {
						if (!(string.IsNullOrEmpty(FileAllegato))) {
							message.Files.Add(FileAllegato);
						}
					}
				}

				// Returns true only when the returned string passes IsNullOrWhitespaces; any other
				// text is treated as the error and stays in err.
				err = message.ShowMail();
				AppendInfoLog("Invio mail - Completato");
				return err.IsNullOrWhitespaces();
			} catch (Exception ex) {
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			} finally {
				if (message != null)
					message = null;
			}
		}


		/// <summary>
		/// Trims the list, removes at most one trailing separator and splits without trimming the
		/// parts. "a; b;" gives "a" and " b", "a;;b" gives an empty middle entry that callers skip,
		/// and null gives an empty list.
		/// </summary>
		private List<string> controllaMail(string emails, char separatorChar) {
			List<string> result = new List<string>();
			if (emails != null) {
				emails = emails.Trim();
				if (emails.EndsWith(separatorChar.ToString())) {
					emails = emails.Substring(0, emails.Length - 1);
				}
				foreach (var item in emails.Split(separatorChar)) {
					result.Add(item);
				}
			}
			return result;
		}

	}
}
