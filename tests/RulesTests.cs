/*
 * Calls the library's helpers directly, without running the program: address checks, domain
 * change, the attachment size check with its zip, and how MailMessage splits and joins address
 * lists.
 */
using System;
using System.IO;
using System.Linq;
using SendMailLibrary;
using Xunit;

namespace SendMail.Tests
{
	/// <summary>
	/// The rules the jobs rest on, called in this process.
	/// </summary>
	public class RulesTests
	{
		[Fact]
		public void CheckEmailAddressTakesAnyCaseAndRefusesMalformedAddresses()
		{
			Assert.True(Utils.CheckEmailAddress("Mario.Rossi@Example.COM"));
			Assert.False(Utils.CheckEmailAddress("mario rossi@example.com"));
			// A space in the local part and a one-letter top-level domain are both refused.
			Assert.False(Utils.CheckEmailAddress("mario@example.c"));
		}

		[Fact]
		public void CambiaDominioEmailGivesEmptyForTextWithoutAtOrAnInvalidAddress()
		{
			Assert.Equal("", Utils.CambiaDominioEmail("mario.example.com"));
			Assert.Equal("", Utils.CambiaDominioEmail("mario@@example.com"));
			// A valid address comes back as given, leading space included.
			Assert.Equal(" mario@example.com", Utils.CambiaDominioEmail(" mario@example.com"));
		}

		[Fact]
		public void CheckAndCompressFilesIfTooBigDropsMissingFilesAndZipsOverTheLimit()
		{
			string dir = Path.Combine(Path.GetTempPath(), "sendmail-rules-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string present = Path.Combine(dir, "present.txt");
				File.WriteAllText(present, "dati");
				string[] files = { present, Path.Combine(dir, "missing.txt") };

				// With a limit of 1 the absent file is dropped and the present one kept. With 0
				// the present file goes into one zip in dir.
				Assert.Equal(new[] { present }, Utils.CheckAndCompressFilesIfTooBig(files, 1, dir, null));
				string zip = Assert.Single(Utils.CheckAndCompressFilesIfTooBig(files, 0, dir, null));
				// The returned path may be joined with "\", which Path.GetFileName splits on only
				// on Windows. Turning it into "/" lets the name be read elsewhere.
				Assert.StartsWith("Allegati_", Path.GetFileName(zip.Replace('\\', '/')));
				Assert.True(File.Exists(zip));
				// With no file left there is nothing to zip, and the list comes back empty.
				Assert.Empty(Utils.CheckAndCompressFilesIfTooBig(new[] { Path.Combine(dir, "missing.txt") }, 0, dir, null));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void SetRecipientsSplitsOnSemicolonOrCommaAndDropsInvalidAddresses()
		{
			var mail = new MailMessage();

			mail.SetRecipients("anna@example.com; non valido; bruno@example.com;");
			// Each piece is checked as an address, so "non valido" and the empty piece after the
			// last ";" are dropped. Trim is applied because a kept address may still hold its
			// leading space.
			Assert.Equal(new[] { "anna@example.com", "bruno@example.com" }, mail.Recipients.Select(a => a.Address.Trim()));

			// A second call replaces the list rather than adding to it.
			mail.SetRecipients("carla@example.com,dario@example.com");
			Assert.Equal(new[] { "carla@example.com", "dario@example.com" }, mail.Recipients.Select(a => a.Address));

			mail.SetRecipients("  ");
			Assert.Empty(mail.Recipients);
		}

		[Fact]
		public void ConvertAddresesToTextJoinsWithSemicolonOnlyInOutlookStyleAndSkipsBlanks()
		{
			var mail = new MailMessage();
			var addresses = new[] { new MailAddress(" anna@example.com "), new MailAddress(" "), new MailAddress("bruno@example.com") };

			// Blank addresses are skipped and the others trimmed. OutlookStyle joins with ";" and
			// Undefined with ",".
			Assert.Equal("anna@example.com;bruno@example.com", mail.ConvertAddresesToText(addresses, MailMessage.EmailTextAddressesConcatenationModes.OutlookStyle));
			Assert.Equal("anna@example.com,bruno@example.com", mail.ConvertAddresesToText(addresses, MailMessage.EmailTextAddressesConcatenationModes.Undefined));
		}
	}
}
