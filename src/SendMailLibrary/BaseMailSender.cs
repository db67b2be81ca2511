/*
 * Base for mail senders that records each step as a text line in memory; subclasses supply
 * SenderID and InviaMail, and callers read Logs or GetLogsTrace after a send.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;

namespace SendMailLibrary
{
	public abstract class BaseMailSender : IMailSender
	{
		protected List<string> _Logs;

		protected string _DefaultSenderAddress;

		protected abstract string SenderID { get; }

		public string DefaultSenderAddress
		{
			get
			{
				return _DefaultSenderAddress;
			}
			set
			{
				_DefaultSenderAddress = value;
			}
		}

		public List<string> Logs => _Logs;

		public abstract bool InviaMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously);

		protected BaseMailSender()
		{
			_Logs = new List<string>();
			_DefaultSenderAddress = null;
		}

		public void AppendErrorLog(string msg)
		{
			AppendLog("ERR", msg);
		}

		public void AppendErrorLog(Exception ex)
		{
			if (ex != null)
			{
				// A null exception adds no line.
				AppendLog("ERR", "Errore imprevisto" + ex.ToString());
			}
		}

		public void AppendErrorLog(string msg, Exception ex)
		{
			if (ex == null)
			{
				AppendErrorLog(msg);
			}
			else
			{
				AppendLog("ERR", msg + "\r\n" + ex.ToString());
			}
		}

		public void AppendInfoLog(string msg)
		{
			AppendLog("INF", msg);
		}

		public void AppendAlertLog(string msg)
		{
			AppendLog("WRN", msg);
		}

		/// <summary>
		/// Null messages are dropped. Each entry reads like "[INF] (14:03:07.125) &lt;SenderID&gt;
		/// - text", with the time taken from the local clock when the line is added.
		/// </summary>
		protected void AppendLog(string messageType, string msg)
		{
			if (msg != null)
			{
				_Logs.Add(string.Format("[{0}] ({1}) {2} - {3}", messageType, DateTime.Now.ToString("HH\\:mm\\:ss\\.fff"), SenderID, msg));
			}
		}

		/// <summary>
		/// Wraps every recorded line between start and end markers; with no entries the result is
		/// just the two marker lines.
		/// </summary>
		public string GetLogsTrace()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("[START SENDER LOGS TRACE]");
			foreach (string @log in _Logs)
			{
				stringBuilder.AppendLine(@log);
			}
			stringBuilder.AppendLine("[END SENDER LOGS TRACE]");
			return stringBuilder.ToString();
		}
	}
}
