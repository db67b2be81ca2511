/*
 * Checks that a request whose first line is LOCALE is not mailed but placed on the clipboard. The
 * clipboard text adds @OBRETOR and @VERSIONE lines after LOCALE, and replaces each @FILE line with
 * @FILT, the file's lines and @FINF.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SendMail.Tests
{
	public class TerminalTests
	{
		[Fact]
		public void LocaleRequestGoesToTheClipboardWithItsFilesInlinedAndNothingIsSent()
		{
			using (var run = new SendMailRun())
			{
				run.WriteFile("a.txt", "prima riga del file", "seconda riga del file");
				string attachment = Path.Combine(run.Dir, "a.txt");
				string[] request = { "LOCALE PC-UFFICIO", "@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@CORP riga uno", "@CORP riga due", "@FILE=" + attachment, "@EOM_" };

				run.Send(request);

				Assert.Contains("Email correttamente trasmessa al cliente (modalità terminal server)", run.Log);
				Assert.Empty(run.Mails);

				// The clipboard is read back by the process that set it: the program's own ExecTerminalWork, run here.
				string clipboard = null;
				var thread = new Thread(() =>
				{
					using (var form = new MainHiddenForm())
					{
						// ExecTerminalWork is private, so it is called by reflection on the same
						// request file the program already handled.
						typeof(MainHiddenForm).GetMethod("ExecTerminalWork", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { Path.Combine(run.Dir, "request.stp") });
						clipboard = Clipboard.GetText();
					}
				});
				// The Windows Forms clipboard needs a single-threaded apartment, which the test
				// runner's thread is not guaranteed to have.
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				thread.Join();

				var version = typeof(MainHiddenForm).Assembly.GetName().Version;
				// The version line uses Major, Minor and Revision, skipping Build, and lines are
				// joined by LF where the request used CR LF.
				Assert.Equal(string.Join("\n", "LOCALE PC-UFFICIO", "@OBRETOR=SENDMA", $"@VERSIONE={version.Major}.{version.Minor}.{version.Revision}", "@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@CORP riga uno", "@CORP riga due", "@FILT=" + attachment, "prima riga del file", "seconda riga del file", "@FINF", "@EOM_") + "\n", clipboard);
			}
		}
	}
}
