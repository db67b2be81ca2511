// Stand-in for the maker's SDK (Obretor.Net.Tools.SDK.Core), which is not available here:
// only the members that SendMail calls, each doing its real work.
using System;
using System.IO;
using System.Text;

namespace Obretor.Net.Tools.SDK.Core
{
	public static class PathsUtils
	{
		/// <summary>
		/// Joins the parts with "\" (the Windows separator) without doubling it; empty parts are skipped.
		/// </summary>
		public static string CombineWinPath(params string[] paths)
		{
			string result = string.Empty;
			foreach (string path in paths)
			{
				if (string.IsNullOrEmpty(path))
					continue;
				result = result.Length == 0 ? path : result.TrimEnd('\\') + "\\" + path.TrimStart('\\');
			}
			return result;
		}
	}

	public static class FilesUtils
	{
		public enum NotExistentFileNameIdentifiers
		{
			ByGuid
		}

		/// <summary>
		/// Returns a file name (not a path) that does not exist in the folder.
		/// </summary>
		public static string GetNotExistentFileName(string dirPath, string prefix, string suffix, string extension, NotExistentFileNameIdentifiers identifier)
		{
			string fileName;
			do
			{
				fileName = prefix + Guid.NewGuid().ToString("N") + suffix + extension;
			}
			while (System.IO.File.Exists(PathsUtils.CombineWinPath(dirPath, fileName)));
			return fileName;
		}

		public static bool TryToDelete(string filePath)
		{
			try
			{
				System.IO.File.Delete(filePath);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public static class ApplicationsUtils
	{
		public static string GetFullCommandLine()
		{
			return Environment.CommandLine;
		}
	}

	public static class ObretorUtils
	{
		/// <summary>
		/// Request files (.stp) are written by the printing program in Windows-1252.
		/// </summary>
		public static class File
		{
			public static string ReadAllTerminalFile(string filePath)
			{
				return System.IO.File.ReadAllText(filePath, Encoding.GetEncoding(1252));
			}

			public static StreamReader OpenTerminalFile(string filePath)
			{
				return new StreamReader(filePath, Encoding.GetEncoding(1252));
			}
		}
	}
}

namespace Obretor.Net.Tools.SDK.Core.ExtensionMethods
{
	public static class StringExtensions
	{
		public static bool IsNullOrWhitespaces(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		public static string GetNotNull(this string value)
		{
			return value ?? string.Empty;
		}

		public static string GetNotNull(this string value, string defaultValue)
		{
			return value ?? defaultValue;
		}

		public static bool IsEqual(this string value, string other, bool ignoreCase)
		{
			return string.Equals(value, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}
	}
}

namespace Obretor.Net.Tools.SDK.Core.MailServices
{
	public static class MailUtils
	{
		/// <summary>
		/// True when the trimmed text is a plain mail address (no display name, no brackets).
		/// </summary>
		public static bool ValidateEmailAddress(string address)
		{
			string trimmed = (address ?? string.Empty).Trim();
			try
			{
				return trimmed.Length > 0 && new System.Net.Mail.MailAddress(trimmed).Address == trimmed;
			}
			catch (FormatException)
			{
				return false;
			}
		}
	}
}

namespace Obretor.Net.Tools.SDK.Core.Configuration
{
	/// <summary>
	/// Reads an ini file at every call, as Windows does; sections and keys are matched without regard
	/// to case, and a missing file, section or key gives the default.
	/// </summary>
	public class IniFile
	{
		private readonly string _FilePath;

		public IniFile(string filePath)
		{
			_FilePath = filePath;
		}

		public string GetValue(string section, string key, string defaultValue)
		{
			if (!System.IO.File.Exists(_FilePath))
				return defaultValue;
			bool inSection = false;
			foreach (string fileLine in System.IO.File.ReadAllLines(_FilePath, Encoding.GetEncoding(1252)))
			{
				string line = fileLine.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
					continue;
				}
				int separator = line.IndexOf('=');
				if (inSection && separator > 0 && line.Substring(0, separator).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
					return line.Substring(separator + 1).Trim();
			}
			return defaultValue;
		}
	}
}
