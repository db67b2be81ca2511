namespace SendMailLibrary
{
	public class OutlookExpressSender : BaseMapiMailSender
	{
		#region "Properties"

		/// <summary>
		/// Returns the Identifier for diagnostic purposes
		/// </summary>
		string SENDER_ID = "OutlookExpress Sender";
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
		public static OutlookExpressSender GetNew(string defaultSenderAddress)
		{
			return new OutlookExpressSender(defaultSenderAddress);
		}

		protected OutlookExpressSender(string defaultSenderAddress) : base(defaultSenderAddress)
		{
		}

		#endregion
	}
}
