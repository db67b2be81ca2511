namespace SendMailLibrary
{
	public class WindowsMailSender : BaseMapiMailSender
	{
		#region "Properties"

		/// <summary>
		/// Returns the Identifier for diagnostic purposes
		/// </summary>
		string SENDER_ID = "Windows Mail Sender";
		protected override string SenderID
		{
			get
			{
				return SENDER_ID;
			}
		}

		#endregion

		#region "Constructors, Destructors"

		/// <summary>
		/// Creates an istance of the class
		/// </summary>
		public static WindowsMailSender GetNew(string defaultSenderAddress)
		{
			return new WindowsMailSender(defaultSenderAddress);
		}

		protected WindowsMailSender(string defaultSenderAddress) : base(defaultSenderAddress)
		{
		}

		#endregion
	}
}
