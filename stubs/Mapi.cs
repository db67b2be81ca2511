// Plain stand-in for Simple MAPI, Windows' own mail interface, which does not exist here
// (Obretor.Net.Tools.SDK.Core.MailServices.Mapi of the maker's SDK): MapiService writes to standard
// output which call it got and the mail it was handed.
using System;
using System.Collections.Generic;

namespace Obretor.Net.Tools.SDK.Core.MailServices.Mapi
{
	public class MailAddress
	{
		public string Address { get; }
		public string DisplayName { get; }

		public MailAddress(string address) : this(address, address)
		{
		}

		public MailAddress(string address, string displayName)
		{
			Address = address;
			DisplayName = displayName;
		}
	}

	public class MailMessage
	{
		public MailAddress Sender { get; set; }
		public List<MailAddress> Recipients { get; } = new List<MailAddress>();
		public List<MailAddress> CCRecipients { get; } = new List<MailAddress>();
		public List<MailAddress> BCCRecipients { get; } = new List<MailAddress>();
		public List<string> Attachments { get; } = new List<string>();
		public string Subject { get; set; }
		public string Body { get; set; }
	}

	public class MapiService : IDisposable
	{
		public void Logon(IntPtr parentWindowHandle)
		{
		}

		public void SendMessage(MailMessage message) => Write("SendMessage", message);

		public void ShowMessage(MailMessage message) => Write("ShowMessage", message);

		public void Logoff()
		{
		}

		public void Dispose()
		{
		}

		private static void Write(string call, MailMessage message)
		{
			Console.WriteLine("MAPI " + call);
			Console.WriteLine("From: " + message.Sender?.Address);
			Console.WriteLine("To: " + Join(message.Recipients));
			Console.WriteLine("CC: " + Join(message.CCRecipients));
			Console.WriteLine("BCC: " + Join(message.BCCRecipients));
			Console.WriteLine("Subject: " + message.Subject);
			Console.WriteLine("Body: " + message.Body);
			Console.WriteLine("Attachments: " + string.Join("; ", message.Attachments));
		}

		private static string Join(List<MailAddress> addresses) => string.Join("; ", addresses.ConvertAll(a => a.Address.Trim()));
	}
}
