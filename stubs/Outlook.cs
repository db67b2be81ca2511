// Plain stand-in for Outlook's object model (the host program is not available here): only what
// OutlookSender calls; Send() and Display() write the mail item to standard output.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Outlook
{
	public enum OlItemType
	{
		olMailItem = 0
	}

	public enum OlBodyFormat
	{
		olFormatPlain = 1,
		olFormatHTML = 2
	}

	public interface Application
	{
		object CreateItem(OlItemType itemType);
	}

	[ProgId("Outlook.Application")]
	public class ApplicationClass : Application
	{
		public object CreateItem(OlItemType itemType) => new MailItem();
	}

	public class Recipients
	{
		/// <summary>
		/// ResolveAll always gives true in this stub, while Outlook gives false when any recipient
		/// cannot be resolved.
		/// </summary>
		public bool ResolveAll() => true;
	}

	public class MailItem
	{
		public string To { get; set; }
		public string CC { get; set; }
		public string BCC { get; set; }
		public string Subject { get; set; }
		public OlBodyFormat BodyFormat { get; set; }
		public string Body { get; set; }
		public string HTMLBody { get; set; }
		public List<string> Attachments { get; } = new List<string>();
		public Recipients Recipients { get; } = new Recipients();

		/// <summary>
		/// Save does nothing in this stub, while Outlook saves the item.
		/// </summary>
		public void Save()
		{
		}

		public void Send() => Write("Send");

		public void Display(bool modal) => Write("Display");

		private void Write(string call)
		{
			Console.WriteLine("Outlook " + call);
			Console.WriteLine("To: " + To);
			Console.WriteLine("CC: " + CC);
			Console.WriteLine("BCC: " + BCC);
			Console.WriteLine("Subject: " + Subject);
			Console.WriteLine("BodyFormat: " + BodyFormat);
			Console.WriteLine("Body: " + (BodyFormat == OlBodyFormat.olFormatHTML ? HTMLBody : Body));
			Console.WriteLine("Attachments: " + string.Join("; ", Attachments));
		}
	}
}
