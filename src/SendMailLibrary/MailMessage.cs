/*
 * Holds one message to send: sender, three recipient lists, attachment paths, subject, body and
 * send options. The Set methods rebuild a list from delimited text or an array, keeping only valid
 * entries, and ConvertAddresesToText turns a list back into text. The lists are exposed as the
 * live instances, so callers can also add to them directly; a sender reads them when building its
 * own message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;
using Obretor.Net.Tools.SDK.Core.MailServices;

namespace SendMailLibrary
{
	public class MailMessage
	{
		/// <summary>
		/// Chooses the separator for ConvertAddresesToText: OutlookStyle joins with a semicolon,
		/// and both other values join with a comma.
		/// </summary>
		public enum EmailTextAddressesConcatenationModes
		{
			Undefined = 0,
			OutlookStyle,
			MozillaStyle
		}

		private MailAddress _Sender;

		private List<MailAddress> _Recipients;

		private List<MailAddress> _CCRecipients;

		private List<MailAddress> _BCCRecipients;

		private List<string> _Attachments;

		private string _Subject;

		private string _Body;

		private bool _BodyIsHtml;

		private bool _SendDirectly;

		private string _FullPath;

		public MailAddress Sender
		{
			get
			{
				return _Sender;
			}
			set
			{
				_Sender = value;
			}
		}

		public List<MailAddress> Recipients => _Recipients;

		public List<MailAddress> CCRecipients => _CCRecipients;

		public List<MailAddress> BCCRecipients => _BCCRecipients;

		public List<string> Attachments => _Attachments;

		public string Subject
		{
			get
			{
				return _Subject;
			}
			set
			{
				_Subject = value;
			}
		}

		public string Body
		{
			get
			{
				return _Body;
			}
			set
			{
				_Body = value;
			}
		}

		public bool BodyIsHtml
		{
			get
			{
				return _BodyIsHtml;
			}
			set
			{
				_BodyIsHtml = value;
			}
		}

		public bool SendDirectly
		{
			get
			{
				return _SendDirectly;
			}
			set
			{
				_SendDirectly = value;
			}
		}

		/// <summary>
		/// Every list and string starts empty rather than null, so readers can iterate without null
		/// checks.
		/// </summary>
		public MailMessage()
		{
			_Recipients = new List<MailAddress>();
			_CCRecipients = new List<MailAddress>();
			_BCCRecipients = new List<MailAddress>();
			_Attachments = new List<string>();
			_Subject = string.Empty;
			_Body = string.Empty;
			_BodyIsHtml = false;
			_SendDirectly = false;
			_FullPath = string.Empty;
		}

		/// <summary>
		/// Replaces the To list; blank input leaves it empty.
		/// </summary>
		public void SetRecipients(string addresses)
		{
			_Recipients.Clear();
			if (StringExtensions.IsNullOrWhitespaces(addresses))
			{
				return;
			}
			// A semicolon anywhere makes it the only separator, otherwise a comma is used:
			// "a@x;b@y,c@z" splits into "a@x" and "b@y,c@z", and the second piece goes to
			// validation as one entry.
			char separator = ',';
			if (addresses.Contains(";"))
			{
				separator = ';';
			}
			else if (addresses.Contains(","))
			{
				separator = ',';
			}
			// Only the whole string is trimmed, so spaces after a separator stay on each piece
			// when it is validated; empty pieces from doubled separators are removed.
			string[] splitAddresses = addresses.Trim().Split(new char[1] { separator }, StringSplitOptions.RemoveEmptyEntries);
			if (splitAddresses == null || splitAddresses.Length <= 0)
			{
				return;
			}
			foreach (string mailAddress in splitAddresses)
			{
				// Entries that fail validation are dropped without any error.
				if (MailUtils.ValidateEmailAddress(mailAddress))
				{
					_Recipients.Add(new MailAddress(mailAddress));
				}
			}
		}

		/// <summary>
		/// Same parsing as SetRecipients, applied to the CC list.
		/// </summary>
		public void SetCCRecipients(string addresses)
		{
			_CCRecipients.Clear();
			if (StringExtensions.IsNullOrWhitespaces(addresses))
			{
				return;
			}
			char separator = ',';
			if (addresses.Contains(";"))
			{
				separator = ';';
			}
			else if (addresses.Contains(","))
			{
				separator = ',';
			}
			string[] splitAddresses = addresses.Trim().Split(new char[1] { separator }, StringSplitOptions.RemoveEmptyEntries);
			if (splitAddresses == null || splitAddresses.Length <= 0)
			{
				return;
			}
			foreach (string mailAddress in splitAddresses)
			{
				if (MailUtils.ValidateEmailAddress(mailAddress))
				{
					_CCRecipients.Add(new MailAddress(mailAddress));
				}
			}
		}

		/// <summary>
		/// Same parsing as SetRecipients, applied to the BCC list.
		/// </summary>
		public void SetBCCRecipients(string addresses)
		{
			_BCCRecipients.Clear();
			if (StringExtensions.IsNullOrWhitespaces(addresses))
			{
				return;
			}
			char separator = ',';
			if (addresses.Contains(";"))
			{
				separator = ';';
			}
			else if (addresses.Contains(","))
			{
				separator = ',';
			}
			string[] splitAddresses = addresses.Trim().Split(new char[1] { separator }, StringSplitOptions.RemoveEmptyEntries);
			if (splitAddresses == null || splitAddresses.Length <= 0)
			{
				return;
			}
			foreach (string mailAddress in splitAddresses)
			{
				if (MailUtils.ValidateEmailAddress(mailAddress))
				{
					_BCCRecipients.Add(new MailAddress(mailAddress));
				}
			}
		}

		/// <summary>
		/// Replaces the attachment list, skipping null or blank paths; the files themselves are not
		/// checked here.
		/// </summary>
		public void SetAttachments(string[] filePaths)
		{
			_Attachments.Clear();
			if (filePaths == null || filePaths.Length == 0)
			{
				return;
			}
			foreach (string filePath in filePaths)
			{
				if (!StringExtensions.IsNullOrWhitespaces(filePath))
				{
					_Attachments.Add(filePath);
				}
			}
		}

		/// <summary>
		/// Blank addresses are skipped and the rest are trimmed: addresses "a@x", " " and " b@y "
		/// in OutlookStyle give "a@x;b@y". A null sequence gives an empty string.
		/// </summary>
		public string ConvertAddresesToText(IEnumerable<MailAddress> addresses, EmailTextAddressesConcatenationModes concatenationMode)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string separator = concatenationMode == EmailTextAddressesConcatenationModes.OutlookStyle ? ";" : ",";
			if (addresses != null)
			{
				foreach (MailAddress address in addresses)
				{
					if (!StringExtensions.IsNullOrWhitespaces(address.Address))
					{
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(separator);
						}
						stringBuilder.Append(address.Address.Trim());
					}
				}
			}
			return stringBuilder.ToString();
		}
	}
}
