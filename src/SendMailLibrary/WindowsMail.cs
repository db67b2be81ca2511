/*
 * Sends or shows a message through a LiveMapi object held by each instance, choosing popup or
 * direct sending from the Display flag passed to GetNew. Success is judged from the string
 * LiveMapi returns, which is left in err.
 */
using System;
using Obretor.Net.Tools.SDK.Core;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;

namespace SendMailLibrary {
	public class WindowsMail : BaseMailSender  {

		#region Attributi protected/private
		private LiveMapi lm = new LiveMapi();
		private bool _display = false;
		private String SENDER_ID = "WindowsMail Sender";
		#endregion
		#region Proprietà protected/private

		#endregion
		#region Attributi e proprietà

		protected override string SenderID  {
			get { return SENDER_ID; }
		}

		#endregion
		#region Constructors

		public static WindowsMail GetNew(string TempDirectoryPath, string MailFormat, bool Display, string FileName) {
			return new WindowsMail(TempDirectoryPath, MailFormat) {
				_display = Display,
				NomeFile = FileName
			};
		}
		protected WindowsMail(string TempDirectoryPath, string MailFormat):base(TempDirectoryPath, MailFormat) {
		}

		#endregion

		public override bool InviaMail(ref string err, ref bool mailSentAsyncronously) {
			try {
				mailSentAsyncronously = false; // Il processo di WindowsLiveMail generato è sempre sincrono
				if (this.MailTo == "") {
					//LiveMapi non supporta l'inoltro ai CC e ai CCN
					if (this.CC != "") {
						this.MailTo = this.CC;
						this.CC = "";
					} else if (this.CCN != "") {
						this.MailTo = this.CCN;
						this.CCN = "";
					}
				}

				//Imposto i destinatari
				lm.AddRecipientTo(this.MailTo);
				if (this.CC != "") {
					lm.AddRecipientCC(this.CC);
				}
				if (this.CCN != "") {
					lm.AddRecipientBCC(this.CCN);
				}

				//Aggiungo gli allegati
				if (FileAllegati != null) {
					foreach (var FileAllegato in FileAllegati) {
						if (!(string.IsNullOrEmpty(FileAllegato))) {
							lm.AddAttachment(FileAllegato);
						}
					}
				}
				if (_display) {
					err = lm.SendMailPopup(this.Oggetto, this.Testo);
				} else {
					err = lm.SendMailDirect(this.Oggetto, this.Testo);
				}

				return (err.IsNullOrWhitespaces());
			} catch (Exception ex) {
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}

	}
}
