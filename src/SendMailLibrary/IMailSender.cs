namespace SendMailLibrary
{
	/// <summary>
	/// What the program calls on every sender: the send itself and the trace of its logs.
	/// </summary>
	public interface IMailSender
	{
		bool InviaMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously);

		string GetLogsTrace();
	}
}
