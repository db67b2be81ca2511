/*
 * Runs the program through SendMailRun and picks the mail client by the mailto command it writes.
 * Each test then checks what the client printed or, for a failed SMTP send, the report mail and
 * the log. The shared request has two To addresses, one CC, a subject and a two-line body, closed
 * by @EOM_.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SendMail.Tests
{
	/// <summary>
	/// Without @SMTP/@SMTX the mail goes through the client that the registry names as the mailto handler.
	/// </summary>
	public class ClientTests
	{
		private static readonly string[] Request = { "@A___ anna@example.com; bruno@example.com", "@CC__ carla@example.com", "@OGGE Fattura 12", "@CORP Buongiorno,", "@CORP in allegato la fattura.", "@EOM_" };

		[Fact]
		public void OutlookSendsDirectlyWithoutShowAndDisplaysWithShowSi()
		{
			using (var run = new SendMailRun())
			{
				run.SetMailtoCommand(@"C:\Program Files\Microsoft Office\Office16\OUTLOOK.EXE -c IPM.Note /m ""%1""");

				// In the expected Outlook text the To addresses are joined by ";" with the space
				// dropped, and the two @CORP lines are joined by CRLF.
				string sent = run.Send(Request);
				// The same request led by @SHOW SI is expected to open the mail for display and
				// never to send it.
				string shown = run.Send(new[] { "@SHOW SI" }.Concat(Request).ToArray());

				Assert.Contains("Outlook Send\nTo: anna@example.com;bruno@example.com\nCC: carla@example.com\nBCC: \nSubject: Fattura 12\nBodyFormat: olFormatPlain\nBody: Buongiorno,\r\nin allegato la fattura.", sent);
				Assert.Contains("Outlook Display\nTo: anna@example.com;bruno@example.com", shown);
				Assert.DoesNotContain("Outlook Send", shown);
			}
		}

		[Fact]
		public void ThunderbirdIsStartedWithComposeArguments()
		{
			using (var run = new SendMailRun())
			{
				run.SetMailtoCommand($"\"{Path.Combine(SendMailRun.RepoDir, "stubs", "thunderbird.exe")}\" -osint -compose \"%1\"");

				string output = run.Send(Request);

				// The whole mail reaches Thunderbird as the one argument after -compose, in
				// name='value' pairs, and here the body ends with CRLF.
				Assert.Contains("Thunderbird arg: -compose\nThunderbird arg: to='anna@example.com;bruno@example.com',cc='carla@example.com',subject='Fattura 12',format=2,body='Buongiorno,\r\nin allegato la fattura.\r\n'\n", output);
			}
		}

		[Fact]
		public void WindowsMailGetsTheMailThroughSimpleMapi()
		{
			using (var run = new SendMailRun())
			{
				run.SetMailtoCommand(@"""C:\Program Files\Windows Mail\WinMail.exe"" /mailurl:%1");

				string output = run.Send(Request);

				// MAPI gets an empty sender and addresses joined by "; ", and the body keeps a
				// final CRLF, unlike the Outlook case.
				Assert.Contains("MAPI SendMessage\nFrom: \nTo: anna@example.com; bruno@example.com\nCC: carla@example.com\nBCC: \nSubject: Fattura 12\nBody: Buongiorno,\r\nin allegato la fattura.\r\n", output);
			}
		}

		[Fact]
		public void FailedSendReportsToEmaeWithTheLogAttached()
		{
			using (var run = new SendMailRun())
			{
				run.WriteIni("email.ini", "[zip]", "dimensioneMassima=0");

				// manca.pdf is never written. The test expects the send to fail and a single mail
				// to reach the @EMAE address, with an attached SendMail.log that names that file.
				run.Send("@EMAE assistenza@example.com", "@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Fattura 12", "@FILE " + Path.Combine(run.Dir, "manca.pdf"), "@EOM_");

				string report = Assert.Single(run.Mails);
				Assert.Equal("assistenza@example.com", SendMailRun.Header(report, "X-RcptTo"));
				Assert.Equal("Errore: Impossibile inviare un email", SendMailRun.Header(report, "Subject"));
				Assert.Contains("manca.pdf", SendMailRun.TextAttachment(report, "SendMail.log"));
				Assert.Contains("Invio email fallito", run.Log);
				Assert.DoesNotContain("Email correttamente inviata", run.Log);
			}
		}
	}
}
