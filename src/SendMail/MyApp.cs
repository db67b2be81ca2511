/*
 * Holds the application-wide state as static members: file paths, the two INI files, the logger
 * and the progress dialog. Initialize derives every path from AppWorkingDirectory, opens the INI
 * files and builds the dialog, so those properties stay null until it has run; Initialized reports
 * whether it got through. Logs starts as a null logger, so code can log before start-up or after a
 * failed one without checks. Dispose releases the dialog at shutdown.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Obretor.Net.Tools.SDK.Core;
using Obretor.Net.Tools.SDK.Core.Configuration;
using Obretor.Net.Tools.SDK.Core.Logging;
using Obretor.Net.Tools.SDK.WinControls.GenericDialogs;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SendMail;

internal abstract class MyApp
{
	public const string APPLICATION_TITLE = "Send Mail";

	private static string _ObretorTempDirPath;

	private static string _LogsDirPath;

	private static string _SendMailIniFilePath;

	private static string _EmailIniFilePath;

	private static IniFile _EmailIniFile;

	private static IniFile _SendMailIniFile;

	private static AppProgressDialog _ProgressDialog;

	private static bool _Initialized;

	private static bool _ConsoleMode;

	private static string _AppWorkingDirectory;

	private static string _FullAppTitle;

	private static IGenericLoggingService _Logs = new NullDailyLoggingService();

	public static bool DebugModeEnabled => false;

	public static bool Initialized => _Initialized;

	public static bool ConsoleMode => _ConsoleMode;

	public static string FullAppTitle
	{
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		get
		{
			if (string.IsNullOrEmpty(_FullAppTitle))
			{
				if (My.MyProject.Application.Info.Version.Revision > 0)
				{
					_FullAppTitle = string.Format("{0} v.{1}.{2}.{3} (T{4})", APPLICATION_TITLE, My.MyProject.Application.Info.Version.Major, My.MyProject.Application.Info.Version.Minor, My.MyProject.Application.Info.Version.Build, My.MyProject.Application.Info.Version.Revision);
				}
				else
				{
					_FullAppTitle = string.Format("{0} v.{1}.{2}.{3}", APPLICATION_TITLE, My.MyProject.Application.Info.Version.Major, My.MyProject.Application.Info.Version.Minor, My.MyProject.Application.Info.Version.Build);
				}
			}
			return _FullAppTitle;
		}
	}

	public static string ObretorTempDirPath => _ObretorTempDirPath;

	public static string SendMailIniFilePath => _SendMailIniFilePath;

	public static string EmailIniFilePath => _EmailIniFilePath;

	public static IniFile EmailIniFile => _EmailIniFile;

	public static IniFile SendMailIniFile => _SendMailIniFile;

	public static IGenericLoggingService Logs => _Logs;

	public static AppProgressDialog ProgressDialog => _ProgressDialog;

	public static string AppWorkingDirectory
	{
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		get
		{
			if (string.IsNullOrEmpty(_AppWorkingDirectory))
			{
				// DebugModeEnabled is fixed to false, so this resolves to the executable's folder
				// rather than the process's current directory.
				_AppWorkingDirectory = ((!DebugModeEnabled) ? My.MyProject.Application.Info.DirectoryPath : Environment.CurrentDirectory);
			}
			return _AppWorkingDirectory;
		}
	}

	public static void Initialize()
	{
		_Initialized = false;
		try
		{
			// Reset to the null logger first, so the catch block below has a logger to write to
			// even if building the file logger fails.
			_Logs = new NullDailyLoggingService();
			// Temp sits beside the working folder: for C:\App\Bin this gives C:\App\Temp.
			_ObretorTempDirPath = PathsUtils.CombineWinPath(Directory.GetParent(AppWorkingDirectory).FullName, "Temp");
			_LogsDirPath = PathsUtils.CombineWinPath(AppWorkingDirectory, "Log\\Tools");
			_SendMailIniFilePath = PathsUtils.CombineWinPath(AppWorkingDirectory, "sendmail.ini");
			_EmailIniFilePath = PathsUtils.CombineWinPath(AppWorkingDirectory, "email.ini");
			_Logs = SingleFileLoggingService.GetNew(_LogsDirPath, "SendMail", ".log");
			// The cast relies on GetNew returning a SingleFileLoggingService; if it does not, the
			// exception lands in the catch and Initialized stays false.
			SingleFileLoggingService singleFileLoggingService = (SingleFileLoggingService)_Logs;
			singleFileLoggingService.CleanOnFileSizeReached(1L, SingleFileLoggingService.FileSizeFormats.Mb);
			_EmailIniFile = new IniFile(EmailIniFilePath);
			_SendMailIniFile = new IniFile(SendMailIniFilePath);
			_ProgressDialog = new AppProgressDialog(FullAppTitle);
			_Initialized = true;
		}
		catch (Exception ex)
		{
			if (_Logs != null)
			{
				_Logs.AppendError(ex.ToString());
			}
			_Initialized = false;
		}
	}

	/// <summary>
	/// Disposes the progress dialog and clears the field, so a second call does nothing.
	/// </summary>
	public static void Dispose()
	{
		if (_ProgressDialog != null)
		{
			_ProgressDialog.Dispose();
			_ProgressDialog = null;
		}
	}

	public static void EnableConsoleMode()
	{
		_ConsoleMode = true;
	}
}
