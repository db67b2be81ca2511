using System;
using System.IO;

using Microsoft.VisualBasic;
using Obretor.Net.Tools.SDK.Core;

namespace SendMailLibrary
{
	/// <summary>
	/// Base for the three senders. Each subclass supplies SenderID, which is appended to every log
	/// line so entries show which sender wrote them.
	/// </summary>
	public abstract class BaseMailSender
	{
		#region Properties

		/// <summary>
		/// Defines an email address to fill in the "From" field
		/// </summary>
		protected string _DefaultSenderAddress = "";
		/// <summary>
		/// Write-only; subclasses read the protected field directly when they need a fallback
		/// sender address.
		/// </summary>
		public string DefaultSenderAddress
		{
			set { _DefaultSenderAddress = value; }
		}

		/// <summary>
		/// Returns the Identifier of the Email Sender type
		/// </summary>
		protected abstract string SenderID { get; }

		#endregion

		#region Constructors, Destructors

		protected BaseMailSender()
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Sends the Email
		/// </summary>
		/// <param name="msg">An istance of the Message Model</param>
		public abstract bool InviaMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously);

		/// <summary>
		/// Generates the Information message for text file
		/// </summary>
		/// <param name="Tag"></param>
		protected void AppendInfoLog(string Tag)
		{
			// Logging failures are swallowed so that a broken log never turns into a failed send.
			try
			{
				Utility.WriteLog("INFO", Tag + " - " + SenderID);
			}
			catch (Exception ex)
			{
			}
		}

		protected void AppendErrorLog(string Tag, Exception ex)
		{
			try
			{
				Utility.WriteLog("ERR", Tag + " - " + SenderID + " - " + ex.Message);
				// The second line points to the log by folder and file name only, e.g.
				// "Logs\mail.log".
				FileInfo fi = new FileInfo(Utility.LogFile);
				Utility.WriteLog("INFO", Tag + " - Lo stesso errore è disponibile in " + fi.Directory.Name + "\\" + fi.Name);
			}
			catch (Exception ex2)
			{
			}
		}
		#endregion
	}
}
