/*
 * Defines a mail sender that reuses GenericMapiMailSender unchanged apart from a fixed sender ID.
 */
using SendMailLibrary;
using System.Windows.Forms;
using CDObns = CDO;
using ADODBns = ADODB;

namespace SendMailLibrary
{
	#region OtherMailClientLibrary

	public class OtherMailSender : GenericMapiMailSender
	{
		private string SENDER_ID;
		public override string SenderID { get { return SENDER_ID; } }

		/// <summary>
		/// Outside code must use this factory, because the constructor is protected.
		/// </summary>
		public static OtherMailSender GetNew(MailClientInfo mailClient, string defaultSenderAddress, bool useCDO) { return new OtherMailSender(mailClient, defaultSenderAddress, useCDO); }

		/// <summary>
		/// Passes false as the base's third argument, so only useCDO is left to the caller.
		/// </summary>
		protected OtherMailSender(MailClientInfo mailClient, string defaultSenderAddress, bool useCDO) :
			base(mailClient, defaultSenderAddress, false, useCDO)
		{
			SENDER_ID = "Other mail sender";
		}
	}
	#endregion
}
