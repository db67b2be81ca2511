using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SendMail.Tests
{
	/// <summary>
	/// The built program copied into a temporary folder (with its Temp folder beside it), Debian's
	/// aiosmtpd on 127.0.0.1:25 storing mails in a Maildir, and the program started on a request.
	/// </summary>
	public sealed class SendMailRun : IDisposable
	{
		public static readonly string RepoDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
		private static readonly string BuiltProgramDir = Path.Combine(RepoDir, "bin", "SendMail");

		private readonly Process _SmtpServer;

		public string Dir { get; } = Path.Combine(Path.GetTempPath(), "sendmail-test-" + Guid.NewGuid().ToString("N"));
		public string ProgramDir => Path.Combine(Dir, "SendMail");
		public string TempDir => Path.Combine(Dir, "Temp");
		public string RegistryDir => Path.Combine(Dir, "registry");
		public string LogPath => Path.Combine(ProgramDir, "Log", "Tools", "SendMail.log");
		public string Log => File.ReadAllText(LogPath);

		public SendMailRun()
		{
			Directory.CreateDirectory(TempDir);
			Directory.CreateDirectory(ProgramDir);
			foreach (string file in Directory.GetFiles(BuiltProgramDir))
				File.Copy(file, Path.Combine(ProgramDir, Path.GetFileName(file)));
			_SmtpServer = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox {Path.Combine(Dir, "mail")}") { UseShellExecute = false });
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", 25))
						break;
				}
				catch (SocketException) when (attempt < 100)
				{
					Thread.Sleep(100);
				}
			}
		}

		public void WriteFile(string name, params string[] lines)
		{
			File.WriteAllText(Path.Combine(Dir, name), string.Join("\r\n", lines) + "\r\n", Encoding.GetEncoding(1252));
		}

		/// <summary>
		/// Writes an ini file beside the program, in place of the shipped one.
		/// </summary>
		public void WriteIni(string name, params string[] lines) => WriteFile(Path.Combine("SendMail", name), lines);

		/// <summary>
		/// The default value of HKEY_CLASSES_ROOT\mailto\shell\open\command, in this run's own Mono registry.
		/// </summary>
		public void SetMailtoCommand(string command)
		{
			string keyDir = Path.Combine(RegistryDir, "ClassesRoot", "mailto", "shell", "open", "command");
			Directory.CreateDirectory(keyDir);
			File.WriteAllText(Path.Combine(keyDir, "values.xml"), $"<values>\n<value name=\"\"\ntype=\"string\">{System.Security.SecurityElement.Escape(command)}</value>\n</values>\n");
		}

		/// <summary>
		/// Writes the request (CR LF lines, as the printing program does), starts the program on it
		/// in console mode and returns what it printed.
		/// </summary>
		public string Send(params string[] requestLines)
		{
			WriteFile("request.stp", requestLines);
			return Start(Path.Combine(Dir, "request.stp"));
		}

		public string Start(string requestPath)
		{
			using (Process program = StartProcess(requestPath + " -s"))
			{
				string output = program.StandardOutput.ReadToEnd();
				Assert.True(program.WaitForExit(60000), "SendMail did not end");
				return output;
			}
		}

		/// <summary>
		/// Starts the program with these arguments; its output can be read from StandardOutput.
		/// </summary>
		public Process StartProcess(string arguments)
		{
			var startInfo = new ProcessStartInfo("mono", $"{Path.Combine(ProgramDir, "SendMail.exe")} {arguments}") { UseShellExecute = false, RedirectStandardOutput = true };
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryDir;
			return Process.Start(startInfo);
		}

		/// <summary>
		/// The mails received so far, oldest first, each as its raw text.
		/// </summary>
		public string[] Mails
		{
			get
			{
				string newDir = Path.Combine(Dir, "mail", "new");
				return !Directory.Exists(newDir) ? new string[0] : new DirectoryInfo(newDir).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).Select(f => File.ReadAllText(f.FullName)).ToArray();
			}
		}

		public static string Header(string mail, string name)
		{
			string line = mail.Split('\n').First(l => l.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase));
			return line.Substring(name.Length + 2).Trim();
		}

		/// <summary>
		/// The decoded content of the mail's attachment whose file name matches the pattern.
		/// </summary>
		public static byte[] Attachment(string mail, string fileNamePattern)
		{
			var part = System.Text.RegularExpressions.Regex.Match(mail, "filename=\"?" + fileNamePattern + "\"?\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)");
			Assert.True(part.Success, "No attachment " + fileNamePattern);
			return Convert.FromBase64String(part.Groups[1].Value);
		}

		public static string TextAttachment(string mail, string fileName) => Encoding.UTF8.GetString(Attachment(mail, System.Text.RegularExpressions.Regex.Escape(fileName)));

		public void Dispose()
		{
			try
			{
				_SmtpServer.Kill();
				_SmtpServer.WaitForExit();
			}
			catch (InvalidOperationException)
			{
			}
			Directory.Delete(Dir, true);
		}
	}
}
