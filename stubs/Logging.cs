// Stand-in for the maker's SDK (Obretor.Net.Tools.SDK.Core.Logging), which is not available here:
// only the members that SendMail calls, each doing its real work.
using System;
using System.IO;
using System.Text;

namespace Obretor.Net.Tools.SDK.Core.Logging
{
	public interface IGenericLoggingService
	{
		string CurrentLogFilePath { get; }
		void AppendInfo(string message);
		void AppendAlert(string message);
		void AppendDebug(string message);
		void AppendError(string message);
		void AppendError(Exception ex, bool withDetails);
	}

	/// <summary>
	/// Writes nothing: the logger in use until the real one is set up.
	/// </summary>
	public class NullDailyLoggingService : IGenericLoggingService
	{
		public string CurrentLogFilePath => null;
		public void AppendInfo(string message) { }
		public void AppendAlert(string message) { }
		public void AppendDebug(string message) { }
		public void AppendError(string message) { }
		public void AppendError(Exception ex, bool withDetails) { }
	}

	/// <summary>
	/// Appends timestamped lines to one file and closes it after each line, so that the file can be
	/// read (and attached to a mail) while the program runs.
	/// </summary>
	public class SingleFileLoggingService : IGenericLoggingService
	{
		public enum FileSizeFormats
		{
			Mb
		}

		private readonly string _FilePath;
		private long _CleanOnFileSizeBytes;

		public string CurrentLogFilePath => _FilePath;

		protected SingleFileLoggingService(string filePath)
		{
			_FilePath = filePath;
		}

		public static SingleFileLoggingService GetNew(string dirPath, string fileName, string extension)
		{
			Directory.CreateDirectory(dirPath);
			return new SingleFileLoggingService(PathsUtils.CombineWinPath(dirPath, fileName + extension));
		}

		/// <summary>
		/// The file is emptied before the next line once it has reached this size.
		/// </summary>
		public void CleanOnFileSizeReached(long size, FileSizeFormats format)
		{
			_CleanOnFileSizeBytes = size * 1024 * 1024;
		}

		public void AppendInfo(string message) => Append("INFO", message);
		public void AppendAlert(string message) => Append("ALERT", message);
		public void AppendDebug(string message) => Append("DEBUG", message);
		public void AppendError(string message) => Append("ERROR", message);
		public void AppendError(Exception ex, bool withDetails) => Append("ERROR", withDetails ? ex.ToString() : ex.Message);

		private void Append(string level, string message)
		{
			lock (this)
			{
				FileMode mode = _CleanOnFileSizeBytes > 0 && File.Exists(_FilePath) && new FileInfo(_FilePath).Length >= _CleanOnFileSizeBytes ? FileMode.Create : FileMode.Append;
				try
				{
					using (var writer = new StreamWriter(new FileStream(_FilePath, mode, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false)))
					{
						writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
					}
				}
				catch (IOException)
				{
					// The file is held by another reader (a mail that attaches it): a log line never stops the program.
				}
			}
		}
	}
}
