/*
 * An immutable pair of an address and its display name; the one-argument constructor uses the
 * address as the display name too.
 */
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;

namespace SendMailLibrary
{
	public class MailAddress
	{
		private string _DisplayName;

		private string _Address;

		public string DisplayName => _DisplayName;

		public string Address => _Address;

		public MailAddress(string address, string displayName)
		{
			_DisplayName = string.Empty;
			_Address = string.Empty;
			_DisplayName = displayName;
			_Address = address;
		}

		public MailAddress(string address)
		{
			_DisplayName = string.Empty;
			_Address = string.Empty;
			_DisplayName = address;
			_Address = address;
		}
	}
}
