/*
 * Sends one message through an SMTP server with System.Net.Mail, taking the sender, server and
 * optional login from GetNew and the recipients, subject, text, format and attachments from the
 * base class. InviaMail first checks the required fields and the address syntax, and returns false
 * with an Italian message in err before anything is built. Only after that does it assemble a
 * MailMessage and send it synchronously on port 25. Any exception raised while building or sending
 * is logged, and its message is returned in err.
 */
using System;
using Microsoft.VisualBasic;
namespace SendMailLibrary {
	public class InvioSMTP : BaseMailSender  {

		#region Attributi e proprietà

		private string SENDER_ID = "SMTP Sender";
		private string _from = "";
		private string _serverSMTP = "";
		private string _user = "";
		private string _password = "";

		protected override string SenderID {
			get { return SENDER_ID; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Instances are built here: the protected constructor passes the temp folder and format to
		/// the base class, then the sender is trimmed and the server and credentials are stored as
		/// given.
		/// </summary>
		public static InvioSMTP GetNew(string TempDirectoryPath, string MailFormat
								, string Da
								, string SmtpServer
								, string UserName
								, string UserPassword) {
			InvioSMTP sm = new InvioSMTP(TempDirectoryPath, MailFormat);
			sm._from = Da.Trim();
			sm._serverSMTP = SmtpServer;
			sm._user = UserName;
			sm._password = UserPassword;
			return sm;
		}
		protected InvioSMTP(string TempDirectoryPath, string MailFormat):base(TempDirectoryPath, MailFormat) {
		}

		#endregion

		#region Metodi pubblici

		/// <summary>
		/// Validation failures return before the try block, so they set err without writing an
		/// error log. mailSentAsyncronously is always false because Send blocks until it is done.
		/// </summary>
		public override bool InviaMail(ref string err, ref bool mailSentAsyncronously) {
			mailSentAsyncronously = false;
			AppendInfoLog("Invio mail - Inizio preparazione");
			if (MailTo == "") {
				err = "Invio con SMTP" + "\r\n" + "Manca l'indirizzo mail del destinatario";
				return false;
			}
			if (this._from == "") {
				err = "Invio con SMTP" + "\r\n" + "Manca l'indirizzo mail del mittente";
				return false;
			}
			if (this.Oggetto == "") {
				err = "Invio con SMTP" + "\r\n" + "Manca l'oggetto della mail";
				return false;
			}
			if (this._serverSMTP == "") {
				err = "Invio con SMTP" + "\r\n" + "Manca l'indirizzo del server SMTP";
				return false;
			}

			if (MailTo.Trim().EndsWith(";")) {
				MailTo = MailTo.Trim().Substring(0, (Strings.Len(MailTo.Trim()) - 1));
			}

			if (this._from.Trim().EndsWith(";")) {
				this._from = this._from.Trim().Substring(0, (Strings.Len(this._from.Trim()) - 1));
			}

			// Each address of the list is checked on its own.
			foreach (var mailTo in MailTo.Split(';')) {
				if (!(string.IsNullOrEmpty(mailTo.Trim())) && !this.EmailAddressCheck(mailTo.Trim())) {
					err = "L'indirizzo mail di destinazione '" + mailTo.Trim() + "' non è corretto.";
					return false;
				}
			}

			if (!this.EmailAddressCheck(this._from)) {
				err = "L'indirizzo mail del mittente '" + this._from.Trim() + "' non è corretto.";
				return false;
			}

			try {

				AppendInfoLog("Invio mail - Creazione messaggio");
				using System.Net.Mail.MailMessage _email = new System.Net.Mail.MailMessage();
				// Mono's MailMessage.Dispose leaves the attachment files open, so they are disposed too.
				using System.Net.Mail.AttachmentCollection _emailAttachments = _email.Attachments;
				// Gestione indirizzo mail dal quale viene inviato il messaggio
				AppendInfoLog("Invio mail - Aggiunta: FROM");
				_email.From = new System.Net.Mail.MailAddress(this._from);
				// Gestione indirizzi mail dei destinatari
				AppendInfoLog("Invio mail - Aggiunta: TO");
				foreach (var mailTo in MailTo.Split(';')) {
					if (!(string.IsNullOrEmpty(mailTo.Trim()))) {
						_email.To.Add(new System.Net.Mail.MailAddress(mailTo.Trim()));
					}
				}
				// Gestione indirizzi mail da copiare
				AppendInfoLog("Invio mail - Aggiunta: CC");
				// CC and CCN are optional and are not checked with the regex. An address that
				// MailAddress cannot parse throws and ends in the catch block.
				if (!(string.IsNullOrEmpty(CC.Trim()))) {
					foreach (var mailCC in CC.Split(';')) {
						if (!(string.IsNullOrEmpty(mailCC.Trim()))) {
							_email.CC.Add(new System.Net.Mail.MailAddress(mailCC.Trim()));
						}
					}
				}
				AppendInfoLog("Invio mail - Aggiunta: CCN");
				if (!(string.IsNullOrEmpty(CCN.Trim()))) {
					foreach (var mailCCN in CCN.Split(';')) {
						if (!(string.IsNullOrEmpty(mailCCN.Trim()))) {
							_email.Bcc.Add(new System.Net.Mail.MailAddress(mailCCN.Trim()));
						}
					}
				}
				// Gestione del soggetto della mail
				AppendInfoLog("Invio mail - Aggiunta: Subject");
				_email.Subject = Oggetto;
				AppendInfoLog("Invio mail - Aggiunta: Body");
				// The format match ignores case. For HTML only "\r\n" pairs become <br>, and the
				// rest of the text goes into the body as written.
				if (string.Compare(MailFormat, "html", true) == 0) {
					_email.IsBodyHtml = true;
					_email.Body = Testo.Replace("\r\n", "<br>");
				} else {
					_email.IsBodyHtml = false;
					_email.Body = Testo;
				}

				if (FileAllegati != null) {
					foreach (var Allegato in FileAllegati) {
						if (!(string.IsNullOrEmpty(Allegato))) {
							// Attachment opens the file by its path, so a missing file throws here
							// and nothing is sent.
							_email.Attachments.Add(new System.Net.Mail.Attachment(Allegato));
						}
					}
				}
				System.Net.Mail.SmtpClient SmtpClient = new System.Net.Mail.SmtpClient();
				SmtpClient.Host = _serverSMTP;
				SmtpClient.Port = 25;
				// Credentials are set when either the user or the password is not empty, and are
				// then sent only over SSL (STARTTLS); with both empty, the client's default
				// credentials are left in place.
				if ((_user != "") | (_password != "")) {
					System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(_user, _password);
					SmtpClient.UseDefaultCredentials = false;
					SmtpClient.Credentials = credentials;
					SmtpClient.EnableSsl = true;
				}
				SmtpClient.Send(_email);
				AppendInfoLog("Invio mail - Completato");
				return true;
			} catch (Exception ex) {
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}

		#endregion

		#region Metodi privati
		private bool EmailAddressCheck(string emailAddress) {
			string pattern = "^([a-z0-9_-])+([.a-z0-9_-])*@([a-z0-9-])+(\\.[a-z0-9-]+)*\\.([a-z]{2,6})$";
			System.Text.RegularExpressions.Match emailAddressMatch = System.Text.RegularExpressions.Regex.Match(emailAddress.ToLower(), pattern);
			if (emailAddressMatch.Success)
				return true;
			else
				return false;
		}
		#endregion

	}
}
