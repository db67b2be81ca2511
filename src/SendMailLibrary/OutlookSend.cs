/*
 * Creates a mail item through Outlook automation and either sends it or shows it to the user,
 * depending on the Display flag passed to GetNew. GetNew binds to an Outlook instance and returns
 * null when none can be reached, so callers must check its result before calling InviaMail.
 * InviaMail filters the attachments, fills in a subject when needed and validates only when
 * sending. It then sets the fields, body and attachments, resolves the recipients and saves the
 * item before the final Send or Display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;
using Obretor.Net.Tools.SDK.Core;

namespace SendMailLibrary {
	public class OutlookSend : BaseMailSender  {
		#region Attributi protected/private
		private String SENDER_ID = "Outlook Sender";
		/// <summary>
		/// Set only by GetNew and used by InviaMail to create each mail item.
		/// </summary>
		private Outlook.Application moApp;
		private bool _msgMostra = false; //determina se il messaggio deve essere mostrato o se va inviato
		#endregion
		#region Proprietà protected/private
		#endregion

		#region Attributi e proprietà

		protected override string SenderID  {
			get { return SENDER_ID; }
		}

		#endregion

		#region Constructors

		public static OutlookSend GetNew(string TempDirectoryPath, string MailFormat, bool Display) {
			var result = new OutlookSend(TempDirectoryPath, MailFormat)
			{
				_msgMostra = Display
			};
			//Aggancio l'oggetto outlook
			try {
				// GetObject with a null path attaches to a running Outlook. A new instance is
				// created only if that call throws, and null is returned when both attempts fail.
				result.moApp = (Outlook.Application)Microsoft.VisualBasic.Interaction.GetObject(null, "Outlook.Application");
			} catch (Exception) {
				if (result.moApp == null) {
					try {
						result.moApp = new Outlook.ApplicationClass();
					} catch (Exception) {
					}
				}
				if (result.moApp == null) {
					return null;
				}
			}
			return result;
		}
		protected OutlookSend(string TempDirectoryPath, string MailFormat):base(TempDirectoryPath, MailFormat) {
		}

		#endregion

		public override bool InviaMail(ref string err, ref bool mailSentAsyncronously) {
			List<string> Allegati = new List<string>();
			List<string> AllegatiNomi = new List<string>();
			try {
				mailSentAsyncronously = false; //invio non asincrono

				AppendInfoLog("Invio mail - Preparazione allegati");
				//Inizializzo gli allegati
				if (FileAllegati != null) {
					foreach (var FileAllegato in FileAllegati) {
						// Blank paths and files that do not exist are dropped without an error.
						// The two lists stay parallel, with one name for each kept path.
						if (!(FileAllegato.IsNullOrWhitespaces()) && System.IO.File.Exists(FileAllegato)) {
							Allegati.Add(FileAllegato);
							AllegatiNomi.Add(PathsUtils.GetFileName(FileAllegato));
						}
					}
				}

				AppendInfoLog("Invio mail - Imposta oggetto");
				// A missing subject is built from the attachment names joined by commas, after the
				// fixed prefix.
				if (this.Oggetto.IsNullOrWhitespaces() && Allegati.Count > 0) {
					this.Oggetto = "Invio dei files: " + string.Join(",", AllegatiNomi.ToArray());
				}
				// When the item is only displayed, missing recipients or subject are not checked.
				// When sending, at least one of To, CC or CCN and a subject are required.
				if (!_msgMostra) { //controllo se stiamo mostrando il messaggio o lo stiamo inviando, se stiamo inviando devo controllare i parametri
					AppendInfoLog("Invio mail - Validazione destinatari e oggetto");
					if (this.MailTo.IsNullOrWhitespaces() && this.CC.IsNullOrWhitespaces() && this.CCN.IsNullOrWhitespaces()) {
						err = "Impossibile inviare l'email, destinatari mancanti";
						return false;
					}
					if (this.Oggetto.IsNullOrWhitespaces()) {
						err = "Impossibile inviare l'email, oggetto mancante";
						return false;
					}
				}
				AppendInfoLog("Invio mail - Preparazione");
				Outlook.MailItem moMailItem = (Outlook.MailItem)((Outlook._Application)moApp).CreateItem(Outlook.OlItemType.olMailItem);
				((Outlook._MailItem)moMailItem).To = this.MailTo;
				((Outlook._MailItem)moMailItem).CC = this.CC;
				((Outlook._MailItem)moMailItem).BCC = this.CCN;
				((Outlook._MailItem)moMailItem).Subject = this.Oggetto;

				try {
					// Format names are matched in lower case, and unknown ones fall back to plain
					// text. Only the HTML case turns "\r\n" into <br>.
					switch ((this.MailFormat.ToLower())) {
						case "txt":
							((Outlook._MailItem)moMailItem).BodyFormat = Outlook.OlBodyFormat.olFormatPlain;
							((Outlook._MailItem)moMailItem).Body = this.Testo;
							break;
						case "html":
							((Outlook._MailItem)moMailItem).BodyFormat = Outlook.OlBodyFormat.olFormatHTML;
							((Outlook._MailItem)moMailItem).HTMLBody = this.Testo.Replace("\r\n", "<br>");
							break;
						case "rtf":
							((Outlook._MailItem)moMailItem).BodyFormat = Outlook.OlBodyFormat.olFormatRichText;
							((Outlook._MailItem)moMailItem).Body = this.Testo;
							break;
						default:
							((Outlook._MailItem)moMailItem).BodyFormat = Outlook.OlBodyFormat.olFormatPlain;
							((Outlook._MailItem)moMailItem).Body = this.Testo;
							break;
					}
				} catch (Exception ex) {
					// Errors while setting the body are logged as an alert and swallowed, so the
					// item is still saved and then sent or shown.
					AppendAlertLog("Invio mail - Possibile errore in preparazione email soppresso: " + ex.Message);
				}

				AppendInfoLog("Invio mail - Aggiunta allegati");
				foreach (var FileAllegato in Allegati) {
					((Outlook._MailItem)moMailItem).Attachments.Add(FileAllegato, Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);
				}
				AppendInfoLog("Invio mail - Risoluzione indirizzi e salvataggio");
				((Outlook._MailItem)moMailItem).Recipients.ResolveAll();
				((Outlook._MailItem)moMailItem).Save();
				if (_msgMostra) {
					AppendInfoLog("Invio mail - Visualizzazione");
					((Outlook._MailItem)moMailItem).Display(true);  //mostra il messaggaio di posta
				} else {
					AppendInfoLog("Invio mail - Invio");
					((Outlook._MailItem)moMailItem).Send(); //invia il messaggio
				}
				AppendInfoLog("Invio mail - Operazione completata");
				return true;
			} catch (Exception ex) {
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}
	}
}
