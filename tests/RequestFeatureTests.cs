using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SendMail.Tests
{
	/// <summary>
	/// What the request file and the two ini files beside the program put into the mail.
	/// </summary>
	public class RequestFeatureTests
	{
		[Fact]
		public void SmtpSendsWithTheSettingsOfEmailIniAndItsCcFirstInTheFormatOfSendmailIni()
		{
			using (var run = new SendMailRun())
			{
				// @SMTP here names no server, so the test expects smtp and from to come from
				// email.ini. The trailing ";" of cc adds no empty recipient.
				run.WriteIni("email.ini", "[smtp]", "smtp=localhost", "from=ufficio@example.com", "cc=copia@example.com;", "usr=", "psw=");
				run.WriteIni("sendmail.ini", "[impostazioni]", "formatomail=HTML");

				run.Send("@SMTP", "@A___ anna@example.com", "@CC__ carla@example.com", "@OGGE Ordine", "@CORP Testo", "@EOM_");

				string mail = Assert.Single(run.Mails);
				Assert.Equal("ufficio@example.com", SendMailRun.Header(mail, "X-MailFrom"));
				// The expected order puts the email.ini cc between the request's To and its own
				// CC.
				Assert.Equal("anna@example.com, copia@example.com, carla@example.com", SendMailRun.Header(mail, "X-RcptTo"));
				Assert.StartsWith("text/html", SendMailRun.Header(mail, "Content-Type"));
			}
		}

		[Fact]
		public void SmtpLoginIsNotSentToAServerWithoutTls()
		{
			using (var run = new SendMailRun())
			{
				var server = new TcpListener(IPAddress.Parse("127.0.0.2"), 25);
				server.Start();
				var commands = new StringBuilder();
				var serving = Task.Run(() =>
				{
					try
					{
						// The loop ends when Stop makes AcceptTcpClient throw the SocketException
						// caught below.
						while (true)
							using (TcpClient client = server.AcceptTcpClient())
							using (var reader = new StreamReader(client.GetStream()))
							using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
							{
								writer.WriteLine("220 localhost");
								// Each command is recorded after its reply is written. WriteLine
								// adds CRLF, so the EHLO reply goes out as two lines.
								for (string line; (line = reader.ReadLine()) != null; commands.AppendLine(line))
									writer.WriteLine(line.StartsWith("EHLO") ? "250-localhost\r\n250 AUTH LOGIN PLAIN" : line.StartsWith("QUIT") ? "221 localhost" : "502 5.5.1 Comando non disponibile");
							}
					}
					catch (SocketException)
					{
					}
				});

				run.Send("@SMTX 127.0.0.2", "@USRX mrossi", "@PSWX segreta", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Login", "@EOM_");
				// The server is stopped and its task awaited before commands is read, so no line
				// is still being appended.
				server.Stop();
				serving.Wait();

				Assert.StartsWith("EHLO", commands.ToString());
				// With no TLS the credentials of @USRX and @PSWX must never go out, and the send
				// is expected to fail.
				Assert.DoesNotContain("AUTH", commands.ToString());
				Assert.Contains("Invio email fallito", run.Log);
			}
		}

		[Fact]
		public void FileAndInlineAttachmentsAreAttachedAndAMissingFileIsLeftOut()
		{
			using (var run = new SendMailRun())
			{
				run.WriteFile("listino.txt", "articolo 1");

				// The lines between @FILT nota.txt and @FINF become the file nota.txt, which is
				// expected to stay in the temp folder. The @FILE naming an absent file is dropped
				// without stopping the mail.
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Allegati", "@FILE " + Path.Combine(run.Dir, "listino.txt"), "@FILE " + Path.Combine(run.Dir, "manca.txt"), "@FILT nota.txt", "prima riga", "seconda riga", "@FINF", "@EOM_");

				string mail = Assert.Single(run.Mails);
				Assert.Equal("articolo 1\r\n", SendMailRun.TextAttachment(mail, "listino.txt"));
				Assert.Equal("prima riga\nseconda riga\n", SendMailRun.TextAttachment(mail, "nota.txt").Replace("\r\n", "\n"));
				Assert.DoesNotContain("manca.txt", mail);
				Assert.True(File.Exists(Path.Combine(run.TempDir, "nota.txt")));
			}
		}

		[Fact]
		public void AttachmentsOverTheLimitAreReplacedByOneZip()
		{
			using (var run = new SendMailRun())
			{
				run.WriteIni("email.ini", "[zip]", "dimensioneMassima=1");
				// 40,000 lines of 27 characters plus CRLF make 1,160,000 bytes, which the test
				// expects to pass the limit of 1. The small file then ends up in the same zip.
				run.WriteFile("grande.txt", Enumerable.Repeat("riga di testo del documento", 40000).ToArray());
				run.WriteFile("piccolo.txt", "poco");

				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Zip", "@FILE " + Path.Combine(run.Dir, "grande.txt"), "@FILE " + Path.Combine(run.Dir, "piccolo.txt"), "@EOM_");

				string mail = Assert.Single(run.Mails);
				Assert.DoesNotContain("filename=grande.txt", mail);
				using (var zip = new ZipArchive(new MemoryStream(SendMailRun.Attachment(mail, "Allegati_[0-9a-f]+\\.zip"))))
					Assert.Equal(new[] { "grande.txt", "piccolo.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
				Assert.Single(Directory.GetFiles(run.TempDir, "Allegati_*.zip"));
			}
		}

		[Fact]
		public void TemplatesOfSendmailIniMakeTheBodyAndSetTheSendOptions()
		{
			using (var run = new SendMailRun())
			{
				// [invio password] fills <<NOME>>, <<LOGIN>> and <<PASSWORD>> from @NOME, @LOGI
				// and @PASS. The @ lines of [invio archiviadoc] set the send options and are also
				// expected to stay in the body as written.
				run.WriteIni("sendmail.ini", "[invio password]", "Gentile <<NOME>>,", "utente <<LOGIN>>, password <<PASSWORD>>", "[/invio password]", "[invio archiviadoc]", "@SEND si", "@SMTP 127.0.0.1", "@FROM archivio@example.com", "@CC2_ copia@example.com", "Documenti archiviati.", "[/invio archiviadoc]");

				// The template is expected to replace the @CORP of a @PSW_ mail, and the second
				// mail must not keep the first one's values.
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Credenziali", "@PSW_", "@LOGI mrossi", "@PASS segreta", "@NOME Mario Rossi", "@CORP ignorato", "@EOM_", "@A___ carla@example.com", "@OGGE Altre credenziali", "@PSW_", "@LOGI cbianchi", "@PASS altra", "@NOME Carla Bianchi", "@EOM_");
				run.Send("@TIPO ARCHIVIADOC", "@A___ bruno@example.com", "@OGGE Archivio", "@EOM_");

				string[] mails = run.Mails;
				Assert.Equal(3, mails.Length);
				Assert.Contains("\n\nGentile Mario Rossi,\nutente mrossi, password segreta\n", mails[0]);
				Assert.DoesNotContain("ignorato", mails[0]);
				Assert.Contains("\n\nGentile Carla Bianchi,\nutente cbianchi, password altra\n", mails[1]);
				Assert.DoesNotContain("segreta", mails[1]);
				Assert.Equal("archivio@example.com", SendMailRun.Header(mails[2], "X-MailFrom"));
				Assert.Equal("bruno@example.com, copia@example.com", SendMailRun.Header(mails[2], "X-RcptTo"));
				Assert.Contains("\n\n@SEND si\n@SMTP 127.0.0.1\n@FROM archivio@example.com\n@CC2_ copia@example.com\nDocumenti archiviati.\n", mails[2]);
			}
		}

		[Fact]
		public void EmailIniChangesTheDomainAndAddsTheSignatureAndSendmailIniMakesTheBodyHtml()
		{
			using (var run = new SendMailRun())
			{
				run.SetMailtoCommand(@"C:\Program Files\Microsoft Office\Office16\OUTLOOK.EXE /c ipm.note /m ""%1""");
				// [Email] maps the old domain to the new one. The signature lines are expected to
				// be joined with nothing between them, and the line holding "*" adds nothing.
				run.WriteIni("email.ini", "[Email]", "vecchio.it=nuovo.it", "[Firma mail]", "1=Cordiali saluti", "2=*", "3=Ufficio vendite");
				run.WriteIni("sendmail.ini", "[impostazioni]", "formatomail=HTML");

				string output = run.Send("@A___ anna@vecchio.it; bruno@example.com", "@OGGE Firma", "@CORP Testo", "@EOM_");

				Assert.Contains("To: anna@nuovo.it;bruno@example.com\n", output);
				Assert.Contains("BodyFormat: olFormatHTML\nBody: Testo<BR /><BR />Cordiali salutiUfficio vendite\n", output);
			}
		}

		[Fact]
		public void EachEomMakesItsOwnMail()
		{
			using (var run = new SendMailRun())
			{
				// The second mail sets its own @FROM and body, and the test expects nothing of the
				// first mail's body in it.
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Prima", "@CORP Corpo uno", "@EOM_", "@FROM vendite@example.com", "@A___ bruno@example.com", "@OGGE Seconda", "@CORP Corpo due", "@EOM_");

				string[] mails = run.Mails;
				Assert.Equal(2, mails.Length);
				var first = mails.Single(m => SendMailRun.Header(m, "Subject") == "Prima");
				var second = mails.Single(m => SendMailRun.Header(m, "Subject") == "Seconda");
				Assert.Equal("anna@example.com", SendMailRun.Header(first, "X-RcptTo"));
				Assert.Equal("bruno@example.com", SendMailRun.Header(second, "X-RcptTo"));
				Assert.Equal("vendite@example.com", SendMailRun.Header(second, "X-MailFrom"));
				Assert.Contains("\n\nCorpo uno\n", first);
				Assert.DoesNotContain("Corpo uno", second);
			}
		}

		[Fact]
		public void PrintSemaphoreIsLeftAfterASentMailOnly()
		{
			using (var run = new SendMailRun())
			{
				// The expected name follows CreaSemaforoXStampa: the request file's name without
				// extension plus .sem, in the temp folder.
				string semaphore = Path.Combine(run.TempDir, "request.sem");
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Stampa", "@EOM_");
				Assert.True(File.Exists(semaphore));

				File.Delete(semaphore);
				// Without @FROM the mail is not expected to go out, and then no semaphore may be
				// written.
				run.Send("@SMTX 127.0.0.1", "@A___ anna@example.com", "@OGGE Senza mittente", "@EOM_");
				Assert.False(File.Exists(semaphore));
			}
		}
	}
}
