/*
 * Opens a compose window by launching the Thunderbird executable given to GetNew with a -compose
 * argument that carries the recipients, subject, body and attachments. Long text is moved into a
 * temporary text file, which becomes an extra attachment. InviaMail waits for the started process
 * to exit and, on success, returns the full command line in err.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Obretor.Net.Tools.SDK.Core;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;

namespace SendMailLibrary {
	public class ThunderbirdSend : BaseMailSender  {
		#region Attributi protected/private
		private String SENDER_ID = "Thunderbird Sender";
		private string thunderbirdPath = string.Empty;
		#endregion
		#region Proprietà protected/private

		#endregion
		#region Attributi e proprietà

		protected override string SenderID  {
			get { return SENDER_ID; }
		}

		#endregion

		#region Constructors

		public static ThunderbirdSend GetNew(string TempDirectoryPath, string MailFormat, string PercorsoExe) {
			if (string.IsNullOrEmpty(PercorsoExe) || PercorsoExe.Trim().Length == 0) {
				return null;
			}
			return new ThunderbirdSend(TempDirectoryPath, MailFormat) {
				thunderbirdPath = PercorsoExe
			};
		}
		protected ThunderbirdSend(string TempDirectoryPath, string MailFormat):base(TempDirectoryPath, MailFormat){
		}

		#endregion

		public override bool InviaMail(ref string err, ref bool mailSentAsyncronously) {
			if (string.IsNullOrEmpty(thunderbirdPath)) {
				err = "Thunderbird\r\nIl percorso all'eseguibile di Thunderbird non è stato trovato.";
				return false;
			}

			string pars = string.Empty;
			string temppath = string.Empty;
			try {
				mailSentAsyncronously = false; // Il processo thunderbird generato è sempre sincrono
				AppendInfoLog("Invio mail - Preparazione intestazione");
				//si dichiara lo StringBuilder
				StringBuilder sb = new StringBuilder();
				//inserimento nella stringa del mittente, del destinatario, etc.
				sb.Append(" -compose \"");
				// Semicolon lists become comma lists, and every value sits in single quotes inside
				// one double-quoted argument. The CC and CCN parts are added only when they are
				// not empty.
				sb.Append("to='" + EscapeArg(MailTo.Replace(";", ",")) + "'");
				if (CC != "") {
					sb.Append(",cc='" + EscapeArg(CC.Replace(";", ",")) + "'");
				}
				if (CCN != "") {
					sb.Append(",bcc='" + EscapeArg(CCN.Replace(";", ",")) + "'");
				}
				sb.Append(",subject='" + EscapeArg(Oggetto) + "'");

				//Se il messaggio è troppo lungo mando il testo come allegato
				AppendInfoLog("Invio mail - Preparazione Subject");
				if (!string.IsNullOrEmpty(Testo) && Testo.Length > 0) {
					// Text of 255 characters or more is saved in full to the temp folder and cut
					// to 255 characters, where the 40-character notice leaves 215 characters of
					// the original. The instance's Testo and FileAllegati are changed, so a later
					// call sees the shortened text and the extra file.
					if (Testo.Length >= 255) {
						Random rnd = new Random();
						int rndInt = rnd.Next(9999);
						// PadLeft puts zeros before the digits: 7 gives "0007", so each random
						// value gives its own file name.
						temppath = PathsUtils.CombineWinPath(TempDirectoryPath, string.Format("Allegato_{0}.txt", rndInt.ToString().PadLeft(4, '0')));
						File.WriteAllText(temppath, Testo);
						// aggiungo questo allegato agli allegati
						this.FileAllegati = FileAllegati == null ? new[] { temppath } : FileAllegati.Concat(new[] { temppath }).ToArray();
						string avviso = "...\r\nVedi allegato per il testo completo";
						Testo = Testo.Substring(0, 255 - avviso.Length) + avviso;
					}
					sb.Append(",body='" + EscapeArg(Testo) + "'");
				}

				//inserimento degli allegati
				AppendInfoLog("Invio mail - Aggiunta allegati");
				string ThunderbirdAttach = string.Empty;
				if (FileAllegati != null) {
					foreach (var FileAllegato in FileAllegati) {
						if (!(string.IsNullOrEmpty(FileAllegato))) {
							ThunderbirdAttach += FileAllegato + ",";
						}
					}
				}
				// The trailing comma left by the loop is removed before quoting.
				if (ThunderbirdAttach.Replace(",", "") != "") {
					sb.Append(",attachment='" + EscapeArg(ThunderbirdAttach.Substring(0, ThunderbirdAttach.Length - 1)) + "'");
				}
				sb.Append("\"");
				//valorizzo la variabile parametri
				pars = sb.ToString();
				// Line breaks anywhere in the argument, not only in the body, become <br>.
				pars = pars.Replace("\r\n", "<br>");
				// Thunderbird processes are listed before the launch; if any existed,
				// mailSentAsyncronously is reported as true, otherwise false.
				Process[] processesBefore = Process.GetProcessesByName("Thunderbird");
				ProcessStartInfo thunderbird = new ProcessStartInfo(thunderbirdPath, pars);
				thunderbird.UseShellExecute = false;
				Process thunderbirdProcess = Process.Start(thunderbird);
				thunderbirdProcess.WaitForExit();
				if (processesBefore != null && processesBefore.Length > 0) {
					mailSentAsyncronously = true;
				} else {
					mailSentAsyncronously = false;
				}
				// On success err is not empty, so callers must use the return value, not err, to
				// detect failure.
				err = thunderbirdPath + " " + pars;
				AppendInfoLog("Invio mail - Completato");
				return true;
			} catch (Exception ex) {
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Escapes double quotes for the Windows command line and doubles any backslashes right
		/// before them: say "hi" becomes say \"hi\", and a\"b becomes a\\\"b. Null is returned
		/// unchanged.
		/// </summary>
		private static string EscapeArg(string value) {
			if (value == null) {
				return value;
			}
			return System.Text.RegularExpressions.Regex.Replace(value, @"(\\*)""", @"$1$1\""");
		}

	}
}
