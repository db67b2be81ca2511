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
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com; bruno@example.com", "@CC__ carla@example.com", "@OGGE Fattura 12", "@CORP Buongiorno,", "@CORP in allegato la fattura.", "@EOM_");

				string mail = Assert.Single(run.Mails);
				Assert.Equal("ufficio@example.com", SendMailRun.Header(mail, "X-MailFrom"));
				Assert.Equal("anna@example.com, bruno@example.com, carla@example.com", SendMailRun.Header(mail, "X-RcptTo"));
				Assert.Contains("carla@example.com", SendMailRun.Header(mail, "Cc"));
				Assert.Equal("Fattura 12", SendMailRun.Header(mail, "Subject"));
				Assert.Contains("\n\nBuongiorno,\nin allegato la fattura.\n", mail);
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
		public void RequestWithoutEomEndsWithItsWarning()
		{
			using (var run = new SendMailRun())
			{
				run.Send("@SMTX 127.0.0.1", "@FROM ufficio@example.com", "@A___ anna@example.com", "@OGGE Senza fine");

				Assert.Contains("Formato del file in ingresso non valido", run.Log);
				Assert.Empty(run.Mails);
			}
		}
	}
}
