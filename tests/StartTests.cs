/*
 * Runs the program end to end against a local SMTP server and checks the outcome through the
 * received mails and the program's log. Each test creates its own SendMailRun, so every test gets
 * a fresh folder, server and log, and disposing the run removes them.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SendMail.Tests
{
	public class StartTests
	{
		[Fact]
		public void SmtxRequestArrivesOnceWithItsRecipientsSubjectAndBody()
		{
			using (var run = new SendMailRun())
			{
				// The @A___ line lists two addresses separated by a semicolon, so together with
				// the @CC__ line three envelope recipients are expected.
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com; bruno@example.com", "@CC__ carla@example.com", "@OGGE Fattura 12", "@CORP Buongiorno,", "@CORP in allegato la fattura.", "@EOM_");

				string mail = Assert.Single(run.Mails);
				Assert.Equal("ufficio@example.com", SendMailRun.Header(mail, "X-MailFrom"));
				// The server records envelope recipients here, so the Cc address appearing in this
				// list shows that it was sent to as well as named in the header.
				Assert.Equal("anna@example.com, bruno@example.com, carla@example.com", SendMailRun.Header(mail, "X-RcptTo"));
				Assert.Contains("carla@example.com", SendMailRun.Header(mail, "Cc"));
				Assert.Equal("Fattura 12", SendMailRun.Header(mail, "Subject"));
				Assert.Contains("\n\nBuongiorno,\nin allegato la fattura.\n", mail);
			}
		}

		[Fact]
		public void ChiudiClickedDuringTheClosingCountdownEndsTheProgram()
		{
			using (var run = new SendMailRun())
			{
				run.WriteFile("request.stp", "@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Fattura 12", "@EOM_");
				// Started without " -s", so the window is shown and stays open through its
				// countdown.
				using (Process program = run.StartProcess(Path.Combine(run.Dir, "request.stp")))
				{
					try
					{
						// The countdown of 3 seconds starts once the mail is sent.
						for (int attempt = 0; !(File.Exists(run.LogPath) && run.Log.Contains("Email correttamente inviata")); attempt++)
						{
							Assert.True(attempt < 300, "The mail was not sent");
							Thread.Sleep(50);
						}
						string window = Xdotool("search --onlyvisible --name \"Send Mail\"").Trim();
						// Clicks the Chiudi button, at that position relative to the window found
						// above.
						Xdotool($"mousemove --window {window} 327 99 click 1");

						Assert.True(program.WaitForExit(10000), "SendMail did not end after Chiudi");
						Assert.EndsWith("Applicazione terminata", run.Log.TrimEnd());
					}
					finally
					{
						// Kills the program if an assertion failed, so it cannot outlive the test
						// and its deleted folder.
						if (!program.HasExited)
							program.Kill();
					}
				}
			}
		}

		private static string Xdotool(string arguments)
		{
			using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				string output = xdotool.StandardOutput.ReadToEnd();
				xdotool.WaitForExit();
				// A search that finds no window exits with a nonzero code, so the test fails here
				// instead of clicking with an empty window id.
				Assert.Equal(0, xdotool.ExitCode);
				return output;
			}
		}

		[Fact]
		public void RequestFileThatDoesNotExistEndsWithItsWarning()
		{
			using (var run = new SendMailRun())
			{
				run.Start(System.IO.Path.Combine(run.Dir, "missing.stp"));

				Assert.Contains("Il file in ingresso non esiste o non è raggiungibile", run.Log);
				Assert.Empty(run.Mails);
			}
		}

		[Fact]
		public void EmptyRequestOrOneWithoutEomEndsWithItsWarning()
		{
			using (var run = new SendMailRun())
			{
				File.WriteAllText(Path.Combine(run.Dir, "vuoto.stp"), "");
				run.Start(Path.Combine(run.Dir, "vuoto.stp"));
				Assert.Contains("Formato del file in ingresso non valido", run.Log);

				// Deleting the log means the second assertion can only be satisfied by the run on
				// a request without @EOM_.
				File.Delete(run.LogPath);
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Senza fine");

				Assert.Contains("Formato del file in ingresso non valido", run.Log);
				Assert.Empty(run.Mails);
			}
		}
	}
}
