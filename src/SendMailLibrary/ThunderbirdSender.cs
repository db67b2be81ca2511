/*
 * Builds one Thunderbird "-compose" command line from a MailMessage and runs the configured
 * executable, waiting for that process to exit. GetNew stores the executable path and default
 * sender, and InviaMail turns recipients, subject, format, body and attachments into a single
 * quoted argument. Each value in that argument goes through EscapeArgument. On success err is not
 * cleared: it holds the full command line.
 */
using System;
using System.Diagnostics;
using System.Text;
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
	public class ThunderbirdSender : BaseMailSender
	{

		#region "Properties"

		/// <summary>
		/// Returns the Identifier for diagnostic purposes
		/// </summary>
		string SENDER_ID = "Thunderbird Sender";
		protected override string SenderID
		{
			get
			{
				return SENDER_ID;
			}
		}

		#endregion

		#region "Constructors, Destructors"

		string thunderbirdPath = string.Empty;

		/// <summary>
		/// Creates an istance of the class
		/// </summary>
		public static ThunderbirdSender GetNew(string defaultSenderAddress, string PercorsoExe)
		{
			// Null, empty and whitespace-only paths all make GetNew return null, so callers must
			// check for null.
			if (string.IsNullOrEmpty(PercorsoExe) || PercorsoExe.Trim().Length == 0)
				return null;

			ThunderbirdSender n = new ThunderbirdSender();
			{
				n.DefaultSenderAddress = defaultSenderAddress;
				n.thunderbirdPath = PercorsoExe;
			}

			return n;
		}

		protected ThunderbirdSender()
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
			// An instance not created through GetNew keeps the empty default path, so this returns
			// false before anything is logged.
			if (string.IsNullOrEmpty(thunderbirdPath))
			{
				err = "Thunderbird" + Environment.NewLine + "Il percorso all'eseguibile di Thunderbird non è stato trovato.";
				return false;
			}

			string sCommandLineParams = string.Empty;
			string jsParameters = string.Empty;

			try
			{
				mailSentAsyncronously = false;

				//preparazione headers
				AppendInfoLog("Invio mail - Preparazione intestazione");

				StringBuilder oContent = new StringBuilder();
				// The field list becomes one double-quoted argument, closed at the end of the
				// builder. Fields are separated by commas and their values are in single quotes.
				oContent.Append(" -compose");
				oContent.Append(" \"");

				if ((msg.Recipients != null) && (msg.Recipients.Count > 0))
				{
					oContent.Append("to='" + EscapeArgument(msg.ConvertAddresesToText(msg.Recipients, MailMessage.EmailTextAddressesConcatenationModes.OutlookStyle)) + "'");
				}
				if ((msg.CCRecipients != null) && (msg.CCRecipients.Count > 0))
				{
					oContent.Append(",cc='" + EscapeArgument(msg.ConvertAddresesToText(msg.CCRecipients, MailMessage.EmailTextAddressesConcatenationModes.OutlookStyle)) + "'");
				}
				if ((msg.BCCRecipients != null) && (msg.BCCRecipients.Count > 0))
				{
					oContent.Append(",bcc='" + EscapeArgument(msg.ConvertAddresesToText(msg.BCCRecipients, MailMessage.EmailTextAddressesConcatenationModes.OutlookStyle)) + "'");
				}

				// A null subject passes through EscapeArgument unchanged and concatenates as
				// empty, which gives subject=''.
				oContent.Append(",subject='" + EscapeArgument(msg.Subject) + "'");

				// HTML bodies are sent as format=1 and plain text as format=2.
				if (msg.BodyIsHtml)
				{
					oContent.Append(",format=1");
				}
				else
				{
					oContent.Append(",format=2");
				}

				AppendInfoLog("Invio mail - Preparazione Subject");

				string BodyPlainNewLine = string.Empty;
				// In HTML mode each CRLF becomes <BR /> so line breaks survive. A plain-text body
				// is passed unchanged.
				if (msg.BodyIsHtml)
				{
					//letto tramite una singola stringa (non ho capito come fare per passare più parametri, quindi glieli passo concatenati ad uno)
					// - da addestrare in questo formato
					BodyPlainNewLine = msg.Body.GetNotNull().Replace("\r\n", "<BR />");
				}
				else
				{
					BodyPlainNewLine = msg.Body.GetNotNull();
				}

				oContent.Append(",body='" + EscapeArgument(BodyPlainNewLine) + "'");

				//preparazione javascript array con elenco allegati

				AppendInfoLog("Invio mail - Aggiunta allegati");

				string jsAttachs = string.Empty;
				// Non-empty paths are joined with a trailing comma, which Substring then removes.
				// For example, ["C:\a.txt", "", "C:\b.pdf"] becomes
				// attachment='C:\a.txt,C:\b.pdf'.
				if ((msg.Attachments != null) && (msg.Attachments.Count > 0))
				{
					foreach (string aatch in msg.Attachments)
					{
						if (!string.IsNullOrEmpty(aatch))
						{
							jsAttachs += aatch + ",";
						}
					}
				}
				if (Operators.CompareString(jsAttachs.Replace(",", ""), "", false) != 0)
				{
					oContent.Append(",attachment='" + EscapeArgument(jsAttachs.Substring(0, jsAttachs.Length - 1)) + "'");
				}

				oContent.Append("\"");
				jsParameters = oContent.ToString();

				// This snapshot is taken before launch. If any process named Thunderbird already
				// existed, mailSentAsyncronously is set to true.
				System.Diagnostics.Process[] processsesBefore = Process.GetProcessesByName("Thunderbird");

				ProcessStartInfo startInfo = new ProcessStartInfo(thunderbirdPath, jsParameters);
				// The executable is started directly, with the built string as its argument line.
				startInfo.UseShellExecute = false;
				Process myProcess = Process.Start(startInfo);
				// The caller is blocked until the launched process exits.
				myProcess.WaitForExit();

				if ((processsesBefore != null) && (processsesBefore.Length > 0))
					mailSentAsyncronously = true;
				else
					mailSentAsyncronously = false;

				// Even on success, err carries the command line, so a non-empty err does not mean
				// failure here.
				err = thunderbirdPath + " " + jsParameters;

				AppendInfoLog("Invio mail - Completato");

				return true;

				//fonti --> https://developer.mozilla.org/en/Thunderbird/Command_Line_Options
				//http://kb.mozillazine.org/Command_line_arguments_(Thunderbird)
			}
			catch (Exception ex)
			{
				AppendErrorLog("Invio mail", ex);
				err = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// A double quote inside a value would end the enclosing argument early, so this escapes
		/// it. The backslashes before it are doubled. For example, a"b becomes a\"b, and a\"b
		/// becomes a\\\"b. Null or empty values are returned unchanged.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			return Regex.Replace(value, @"(\\*)""", @"$1$1\""");
		}

		#endregion
	}
}
