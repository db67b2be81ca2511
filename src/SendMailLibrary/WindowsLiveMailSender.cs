namespace SendMailLibrary
{
	public class WindowsLiveMailSender : BaseMapiMailSender
	{
		#region "Properties"

		/// <summary>
		/// Returns the Identifier for diagnostic purposes
		/// </summary>
		string SENDER_ID = "Windows Live Mail Sender";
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
		public static WindowsLiveMailSender GetNew(string defaultSenderAddress)
		{
			return new WindowsLiveMailSender(defaultSenderAddress);
		}

		protected WindowsLiveMailSender(string defaultSenderAddress) : base(defaultSenderAddress)
		{
		}

		#endregion
	}
}
