/*
 * Runs one send job from a form that is never shown. Load calls Start, which reads the command
 * line, shows the progress dialog outside console mode and starts a BackgroundWorker. On the
 * worker thread, MainWorker_ProcessInputFile turns the tagged input file into MailSendRequest
 * objects, or stops early when the file is for the terminal; the outcome travels back in a
 * MainWorker_WorkerCompletedInfo. On the UI thread, RunWorkerCompleted reports the errors or
 * warnings, sends the file to the clipboard for terminal mode, or sends each request. It then
 * counts down and closes the form, which exits the application. The parsing steps share message
 * body, login and SMTP settings through static AppVariables fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Obretor.Net.Tools.SDK.Core;
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;
using Obretor.Net.Tools.SDK.WinControls.GenericDialogs;

using SendMailLibrary;

namespace SendMail
{
    public partial class MainHiddenForm
    {
        /// <summary>
        /// Load is hooked before InitializeComponent, so the hidden form starts its work through
        /// MainHiddenForm_Load as soon as it loads.
        /// </summary>
        public MainHiddenForm()
        {
            Load += MainHiddenForm_Load;
            FormClosing += MainHiddenForm_FormClosing;
            InitializeComponent();
        }


        #region Variabili

        /// <summary>
        /// Sets the default attachment size limit in MB, used when the "zip"/"dimensioneMassima"
        /// entry of the email ini is empty or missing. ExecTerminalWork also uses the same value,
        /// 10, as its maximum number of clipboard attempts.
        /// </summary>
        private const int MAXIMUM_ATTACHMENTS_FILES_MB_SIZE = 10;

        #endregion

        #region Thread di lavoro

        /// <summary>
        /// Backing field for MainWorker. Assign through the property so the event handlers move
        /// with the instance.
        /// </summary>
        private BackgroundWorker _MainWorker;
        /// <summary>
        /// The setter unhooks the three worker events from the old instance and hooks them on the
        /// new one. Assigning a new BackgroundWorker in Start is therefore all it takes to route
        /// DoWork, ProgressChanged and RunWorkerCompleted here. Assigning null only unhooks. The
        /// Synchronized attribute locks the form instance during the swap.
        /// </summary>
        private BackgroundWorker MainWorker
        {
            get
            {
                return _MainWorker;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                RunWorkerCompletedEventHandler RunWorkerCompletedEventHandler = MainWorker_RunWorkerCompleted;
                DoWorkEventHandler DoWorkEventHandler = MainWorker_DoWork;
                ProgressChangedEventHandler ProgressChangedEventHandler = MainWorker_ProgressChanged;
                if (_MainWorker is not null)
                {
                    _MainWorker.RunWorkerCompleted -= RunWorkerCompletedEventHandler;
                    _MainWorker.DoWork -= DoWorkEventHandler;
                    _MainWorker.ProgressChanged -= ProgressChangedEventHandler;
                }

                _MainWorker = value;
                if (_MainWorker is not null)
                {
                    _MainWorker.RunWorkerCompleted += RunWorkerCompletedEventHandler;
                    _MainWorker.DoWork += DoWorkEventHandler;
                    _MainWorker.ProgressChanged += ProgressChangedEventHandler;
                }
            }
        }

        /// <summary>
        /// Argument passed to RunWorkerAsync and read back in DoWork from e.Argument. Both values
        /// are set once in the constructor and exposed read-only.
        /// </summary>
        private class MainWorker_DoWorkInfo
        {

            private AppInputParameters _AppInputParams;
            private string _AppTempDirPath;

            public MainWorker_DoWorkInfo(AppInputParameters AppInputParams, string AppTempDirPath)
            {
                _AppInputParams = AppInputParams;
                _AppTempDirPath = AppTempDirPath;
            }

            public AppInputParameters AppInputParams
            {
                get
                {
                    return _AppInputParams;
                }
            }

            public string AppTempDirPath
            {
                get
                {
                    return _AppTempDirPath;
                }
            }

        }

        /// <summary>
        /// UserState payload for ProgressChanged. Its three strings go straight to
        /// ProgressDialog.ReportProgress. The calls in this file pass null for CurrentAction and
        /// Line2 when only the middle line changes.
        /// </summary>
        private class MainWorker_ProgressInfo
        {
            public string CurrentAction;
            public string Line1;
            public string Line2;

            public MainWorker_ProgressInfo()
            {
            }

            public MainWorker_ProgressInfo(string CurrentAction, string Line1, string Line2)
            {
                this.CurrentAction = CurrentAction;
                this.Line1 = Line1;
                this.Line2 = Line2;
            }
        }

        /// <summary>
        /// Outcome codes of MainWorker_ProcessInputFile. DoWork turns InputFileNotFound and
        /// InvalidInputFileFormat into warnings, ManagedErrors and UnknownError into errors, and
        /// the two completed values into successes. Every failure code is negative.
        /// </summary>
        private enum MainWorker_ProcessInputFileResults
        {
            CompletedSuccesfully = 0,
            CompletedInTerminal = 1,
            UnknownError = -1,
            ManagedErrors = -2,
            InvalidInputFileFormat = -10,
            InputFileNotFound = -11
        }

        /// <summary>
        /// Result that DoWork stores in e.Result for RunWorkerCompleted. The constructor is
        /// private, and the three factories give three shapes: an error carries only exceptions, a
        /// warning carries only a message, and a success carries the requests, the error recipients
        /// and the terminal flag.
        /// </summary>
        private class MainWorker_WorkerCompletedInfo
        {
            private AppInputParameters _AppInputParams;
            private Exception[] _RaisedExceptions;
            private bool _CompleteExecutionInTerminal;
            private string _WarningMessage;
            private MailSendRequest[] _MailSendRequests;
            private string _OnErrorRecipients;

            private MainWorker_WorkerCompletedInfo(AppInputParameters AppInputParams, Exception[] RaisedExceptions, MailSendRequest[] MailSendRequests, string onErrorRecipients, bool CompleteExecutionInTerminal, string WarningMessage)
            {
                _AppInputParams = AppInputParams;
                _RaisedExceptions = RaisedExceptions;
                _CompleteExecutionInTerminal = CompleteExecutionInTerminal;
                _WarningMessage = WarningMessage;
                _MailSendRequests = MailSendRequests;
                _OnErrorRecipients = onErrorRecipients;
            }

            /// <summary>
            /// Builds an error result. The requests, error recipients and warning are left null,
            /// and the terminal flag is false.
            /// </summary>
            public static MainWorker_WorkerCompletedInfo GetNewError(AppInputParameters AppInputParams, Exception[] RaisedExceptions)
            {
                return new MainWorker_WorkerCompletedInfo(AppInputParams, RaisedExceptions, null, null, false, null);
            }

            /// <summary>
            /// Builds a success result. CompleteExecutionInTerminal decides whether
            /// RunWorkerCompleted forwards the file to the clipboard or sends the requests.
            /// </summary>
            public static MainWorker_WorkerCompletedInfo GetNewSuccess(AppInputParameters AppInputParams, MailSendRequest[] MailSendRequests, string onErrorRecipients, bool CompleteExecutionInTerminal)
            {
                return new MainWorker_WorkerCompletedInfo(AppInputParams, null, MailSendRequests, onErrorRecipients, CompleteExecutionInTerminal, null);
            }

            /// <summary>
            /// The return type is object; the value is only ever assigned to e.Result and cast back
            /// to MainWorker_WorkerCompletedInfo in RunWorkerCompleted.
            /// </summary>
            public static object GetNewWarning(AppInputParameters AppInputParams, string warningMessage)
            {
                return new MainWorker_WorkerCompletedInfo(AppInputParams, null, null, null, false, warningMessage);
            }

            /// <summary>
            /// True for both error and warning results. RunWorkerCompleted tells them apart by
            /// whether WarningMessage is blank. An error built from an empty exception array does
            /// not count as failed, so it goes down the success branches.
            /// </summary>
            public bool HasFailed
            {
                get
                {
                    if (_RaisedExceptions is not null && _RaisedExceptions.Length > 0 || !_WarningMessage.IsNullOrWhitespaces())
                    {
                        return true;
                    }

                    return false;
                }
            }

            public Exception[] RaisedExceptions
            {
                get
                {
                    return _RaisedExceptions;
                }
            }

            public AppInputParameters AppInputParams
            {
                get
                {
                    return _AppInputParams;
                }
            }

            public bool CompleteExecutionInTerminal
            {
                get
                {
                    return _CompleteExecutionInTerminal;
                }
            }

            public string WarningMessage
            {
                get
                {
                    return _WarningMessage;
                }
            }

            public MailSendRequest[] MailSendRequests
            {
                get
                {
                    return _MailSendRequests;
                }
            }

            public string OnErrorRecipients
            {
                get
                {
                    return _OnErrorRecipients;
                }
            }
        }

        /// <summary>
        /// Raised on the thread that started the worker, the UI thread in Start. It only forwards
        /// the three strings to the progress dialog, which is why DoWork reports progress through
        /// the worker instead of touching the dialog.
        /// </summary>
        private void MainWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var progressInfo = (MainWorker_ProgressInfo)e.UserState;
            MyApp.ProgressDialog.ReportProgress(progressInfo.CurrentAction, progressInfo.Line1, progressInfo.Line2);
        }

        /// <summary>
        /// Runs on a worker thread. It parses the input file and turns the parse outcome into a
        /// MainWorker_WorkerCompletedInfo, so RunWorkerCompleted always finds a result. It sends no
        /// mail itself; sending happens later on the UI thread.
        /// </summary>
        private void MainWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = (MainWorker_DoWorkInfo)e.Argument;
            try
            {
                MainWorker.ReportProgress(0, new MainWorker_ProgressInfo("Inizializzazione", "Preparazione dell'email in corso...", ""));
                var mailSendRequests = new List<MailSendRequest>();
                var raisedExceptions = new List<Exception>();
                string onErrorRecipients = string.Empty;
                // The three lists are passed by ref and replaced with fresh instances inside the
                // parser. This method reads them only after the call returns.
                var processInputResult = MainWorker_ProcessInputFile(args.AppInputParams, ref mailSendRequests, ref onErrorRecipients, ref raisedExceptions);
                switch (processInputResult)
                {
                    case MainWorker_ProcessInputFileResults.InputFileNotFound:
                        {
                            // A missing file becomes a warning, so RunWorkerCompleted shows the
                            // "cancelled" message instead of an error list.
                            e.Result = MainWorker_WorkerCompletedInfo.GetNewWarning(args.AppInputParams, "Il file in ingresso non esiste o non è raggiungibile");
                            break;
                        }

                    case MainWorker_ProcessInputFileResults.InvalidInputFileFormat:
                        {
                            e.Result = MainWorker_WorkerCompletedInfo.GetNewWarning(args.AppInputParams, "Formato del file in ingresso non valido");
                            break;
                        }

                    case MainWorker_ProcessInputFileResults.ManagedErrors:
                    case MainWorker_ProcessInputFileResults.UnknownError:
                        {
                            // Both error codes keep the exceptions collected during parsing and
                            // pass them on for logging and display.
                            e.Result = MainWorker_WorkerCompletedInfo.GetNewError(args.AppInputParams, raisedExceptions.ToArray());
                            break;
                        }

                    case MainWorker_ProcessInputFileResults.CompletedSuccesfully:
                        {
                            // Parsing finished with at least one @EOM_ line. The requests are
                            // handed over to be sent on the UI thread.
                            e.Result = MainWorker_WorkerCompletedInfo.GetNewSuccess(args.AppInputParams, mailSendRequests?.ToArray(), onErrorRecipients, false);
                            break;
                        }

                    case MainWorker_ProcessInputFileResults.CompletedInTerminal:
                        {
                            // The terminal check returns before any parsing, so the request list
                            // is empty here. The true flag routes RunWorkerCompleted to
                            // ExecTerminalWork.
                            e.Result = MainWorker_WorkerCompletedInfo.GetNewSuccess(args.AppInputParams, mailSendRequests?.ToArray(), onErrorRecipients, true);
                            break;
                        }

                    default:
                        {
                            e.Result = MainWorker_WorkerCompletedInfo.GetNewError(args.AppInputParams, raisedExceptions.ToArray());
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the parse is logged and wrapped. e.Result is still set,
                // so RunWorkerCompleted can cast it.
                MyApp.Logs.AppendError(ex, true);
                e.Result = MainWorker_WorkerCompletedInfo.GetNewError(args.AppInputParams, new Exception[] { new Exception("Errore imprevisto durante l'invia delle email", ex) });
            }
        }

        /// <summary>
        /// Runs on the UI thread, which the clipboard and message boxes need. Branches are tried in
        /// order: error result, warning result, terminal forwarding, then the actual sending. Every
        /// path ends in the countdown and then Close in finally.
        /// </summary>
        private void MainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var args = (MainWorker_WorkerCompletedInfo)e.Result;
                // Failed with a blank warning means the result came from GetNewError, so
                // RaisedExceptions holds the errors to list.
                if (args.HasFailed && StringExtensions.IsNullOrWhitespaces(args.WarningMessage))
                {
                    MyApp.ProgressDialog.ReportProgress("Invio email terminato", "Invio fallito", "");
                    MyApp.Logs.AppendInfo("Invio email fallito a causa di un serie di errori (Seguono log dettagliati)");
                    var emsgBuilder = new StringBuilder();
                    emsgBuilder.AppendLine("Durante l'invio delle mail si sono verificati i seguenti errori:").AppendLine();
                    foreach (var emsg in args.RaisedExceptions)
                    {
                        MyApp.Logs.AppendError(emsg, true);
                        // Each exception is logged in full, while the message box gets one "-
                        // message" line per error.
                        emsgBuilder.AppendFormat("- {0}", emsg.Message).AppendLine();
                    }

                    // Hiding the dialog and pumping messages first clears it from the screen
                    // before the modal warning box blocks.
                    MyApp.ProgressDialog.Hide();
                    Application.DoEvents();
                    ShowWarningMessage(emsgBuilder.ToString());
                }
                else if (args.HasFailed && !StringExtensions.IsNullOrWhitespaces(args.WarningMessage))
                {
                    MyApp.ProgressDialog.ReportProgress("Invio email terminato", "Invio annullato", "");
                    MyApp.Logs.AppendInfo("Invio email annullato a causa dei seguente problema: " + args.WarningMessage);
                    MyApp.ProgressDialog.Hide();
                    Application.DoEvents();
                    var emsgBuilder = new StringBuilder();
                    emsgBuilder.AppendLine("Invio email annullato a causa dei seguenti problemi:");
                    emsgBuilder.AppendLine();
                    emsgBuilder.AppendFormat("- {0}", args.WarningMessage).AppendLine();
                    emsgBuilder.AppendLine();
                    emsgBuilder.AppendLine("L'applicazione verrà terminata.");
                    ShowWarningMessage(emsgBuilder.ToString());
                }
                else if (args.CompleteExecutionInTerminal)
                {
                    MyApp.ProgressDialog.ReportProgress("Trasmissione dati email al client", "Trasmissione in corso...", string.Empty);
                    MyApp.Logs.AppendInfo("Trasmissione email al client via terminal server in corso...");
                    ExecTerminalWork(args.AppInputParams.InputFilePath);
                    MyApp.ProgressDialog.ReportProgress("Invio email completato", "Email correttamente trasmessa", string.Empty, 3);
                    MyApp.Logs.AppendInfo("Email correttamente trasmessa al cliente (modalità terminal server)");
                }
                else
                {
                    // ProcessMailSendRequests fills both arrays in its finally block, so they are
                    // non-null after the call even when it fails.
                    Exception[] raisedExceptions = null;
                    string[] raisedWarnings = null;
                    // True only when no exception was collected while sending. A sender that
                    // failed without an error message does not make it false.
                    if (ProcessMailSendRequests(args.AppInputParams.InputFilePath, args.MailSendRequests, args.OnErrorRecipients, ref raisedExceptions, ref raisedWarnings))
                    {
                        MyApp.ProgressDialog.ReportProgress("Invio email completato", "Email correttamente inviata o annullata dall'utente", string.Empty, 2);
                        MyApp.Logs.AppendInfo("Email correttamente inviata");
                    }
                    else if (raisedExceptions is not null && raisedExceptions.Length > 0)
                    {
                        MyApp.ProgressDialog.ReportProgress("Invio email terminato", "Invio fallito", "");
                        MyApp.Logs.AppendInfo("Invio email fallito a causa di un serie di errori (Seguono log dettagliati)");
                        var emsgBuilder = new StringBuilder();
                        emsgBuilder.AppendLine("Durante l'invio delle mail si sono verificati i seguenti errori:").AppendLine();
                        foreach (Exception emsg in raisedExceptions)
                        {
                            MyApp.Logs.AppendError(emsg, true);
                            emsgBuilder.AppendFormat("- {0}", emsg.Message).AppendLine();
                        }

                        MyApp.ProgressDialog.Hide();
                        Application.DoEvents();
                        ShowWarningMessage(emsgBuilder.ToString());
                    }
                    else if (raisedWarnings is not null && raisedWarnings.Length > 0)
                    {
                        MyApp.ProgressDialog.ReportProgress("Invio email terminato", "Invio annullato", "");
                        MyApp.Logs.AppendInfo("Invio email annullato a causa dei seguente problema: " + args.WarningMessage);
                        MyApp.ProgressDialog.Hide();
                        Application.DoEvents();
                        var emsgBuilder = new StringBuilder();
                        emsgBuilder.AppendLine("Invio email annullato a causa dei seguenti problemi:");
                        emsgBuilder.AppendLine();
                        foreach (string wmsg in raisedWarnings)
                        {
                            MyApp.Logs.AppendAlert(wmsg);
                            emsgBuilder.AppendFormat("- {0}", wmsg).AppendLine();
                        }

                        emsgBuilder.AppendLine();
                        emsgBuilder.AppendLine("L'applicazione verrà terminata.");
                        ShowWarningMessage(emsgBuilder.ToString());
                    }
                }

                // The dialog stays open with its close button shown until the countdown ends or
                // the user closes it. Close in finally then ends the application through FormClosing.
                MyApp.ProgressDialog.CloseDialogButtonVisible = true;
                Application.DoEvents();
                WaitAppTermination(3);
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex, true);
                ShowErrorMessage("Si è verificato un errore imprevisto e l'applicazione verrà terminata \r\n" + ex.ToString());
            }
            finally
            {
                // Runs on every path, including after the catch. Closing the form raises
                // FormClosing, which exits the application.
                Close();
            }
        }

        #endregion

        #region Metodi

        /// <summary>
        /// Counts down before the form closes, Timeout seconds in half-second steps, while pumping
        /// messages so the dialog's close button still works. It returns at once in console mode,
        /// when there is no dialog, or when the dialog is already hidden; the error branches hide
        /// it, so they skip the wait. A checked product throws OverflowException for very large
        /// timeouts.
        /// </summary>
        private void WaitAppTermination(int Timeout)
        {
            if (!MyApp.ConsoleMode)
            {
                if (MyApp.ProgressDialog is null)
                    return;
                if (!MyApp.ProgressDialog.Visible)
                    return;
                for (int i = checked(Timeout * 2); i >= 1; i--)
                {
                    // The loop variable counts half-seconds, and integer division turns it into
                    // whole seconds. With Timeout 3, i runs 6 to 1 and the text shows 3, 2, 2, 1,
                    // 1, 0.
                    MyApp.ProgressDialog.ReportProgress(null, null, string.Format("L'applicazione verrà terminata in {0} secondi", (i / 2).ToString()), 0);
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                    // The dialog is checked again after each sleep because a close request can
                    // hide it during DoEvents. A hidden dialog ends the countdown early.
                    if (MyApp.ProgressDialog is null)
                        break;
                    if (!MyApp.ProgressDialog.Visible)
                        return;
                }
            }
        }

        /// <summary>
        /// Reads the input file path and mode from the command line, opens the progress dialog and
        /// starts the worker. It returns false on any problem, and MainHiddenForm_Load then exits.
        /// True means only that the background work has started.
        /// </summary>
        public bool Start()
        {
            var args = new AppInputParameters();
            try
            {
                // With no arguments at all the input path is missing, so the run stops with an
                // error box (only logged in console mode).
                if (My.MyProject.Application.CommandLineArgs is null || My.MyProject.Application.CommandLineArgs.Count == 0)
                {
                    ShowErrorMessage("Percorso del file di input non specificato");
                    return false;
                }

                // A trailing "-s" selects console (silent) mode. The path is then the first
                // space-separated token of the command string, so "in.stp -s" gives "in.stp"; a
                // path that contains a space would be cut at that space.
                if (ApplicationsUtils.GetFullCommandLine().EndsWith("-s", StringComparison.CurrentCultureIgnoreCase))
                {
                    args.InputFilePath = Interaction.Command().Split(' ')[0];
                    // Both flags are set. The later MyApp.ConsoleMode checks, which suppress the
                    // dialog and message boxes, depend on EnableConsoleMode, not on args.
                    args.ConsoleMode = true;
                    MyApp.EnableConsoleMode();
                }
                else if (ApplicationsUtils.GetFullCommandLine().EndsWith("-d", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A trailing "-d" takes the path the same way and sets DebugMode. In this file
                    // that flag is only written to the startup log line.
                    args.InputFilePath = Interaction.Command().Split(' ')[0];
                    args.DebugMode = true;
                }
                else
                {
                    // Without a flag the whole command string is the path, spaces included.
                    args.InputFilePath = Interaction.Command();
                }

                // An empty or blank path, for example from a command that was only "-s", stops the
                // run with a warning.
                if (string.IsNullOrEmpty(args.InputFilePath) || args.InputFilePath.Trim().Length == 0)
                {
                    ShowWarningMessage("I parametri passati all'applicazione non sono validi, verificare che sia stato specificato il percorso al file'.stp' di input.\r\nL'applicazione verrà terminata.");
                    return false;
                }

                var debugMessage = new StringBuilder();
                debugMessage.Append("Applicazione avviata con i seguenti parametri: ");
                debugMessage.AppendFormat("SilentMode: {0} | DebugMode: {1}", args.ConsoleMode.ToString(), args.DebugMode.ToString());
                MyApp.Logs.AppendInfo(debugMessage.ToString());
                if (!MyApp.ConsoleMode)
                {
                    MyApp.ProgressDialog.CloseDialogRequested += ProgressDialog_CloseDialogRequested;
                    // The progress dialog exists only outside console mode. Its close button closes
                    // only the dialog: that ends the countdown, and the Close in the finally of
                    // MainWorker_RunWorkerCompleted ends the application.
                    MyApp.ProgressDialog.Show(this, true, false);
                    MyApp.ProgressDialog.ReportProgress("Inizializzazione", "Inizializzazione in corso...", string.Empty);
                }

                MyApp.Logs.AppendInfo("Inizializzazione in corso...");
                // Assigning the property hooks the three handlers. Progress reporting must be
                // enabled before RunWorkerAsync, or the ReportProgress calls in DoWork would
                // throw.
                MainWorker = new BackgroundWorker();
                MainWorker.WorkerSupportsCancellation = false;
                MainWorker.WorkerReportsProgress = true;
                // The temp folder is passed in with the arguments, but parsing still reads
                // MyApp.ObretorTempDirPath directly.
                MainWorker.RunWorkerAsync(new MainWorker_DoWorkInfo(args, MyApp.ObretorTempDirPath));
                // The form stays alive with its message loop running. RunWorkerCompleted takes
                // over when the parse finishes.
                return true;
            }
            catch (Exception ex)
            {
                // An exception here is only logged. The false result makes MainHiddenForm_Load
                // call Application.Exit.
                MyApp.Logs.AppendError(ex, true);
                return false;
            }
        }

        private MainWorker_ProcessInputFileResults MainWorker_ProcessInputFile(AppInputParameters AppInputParams, ref List<MailSendRequest> mailSendRequests, ref string onErrorRecipients, ref List<Exception> raisedExceptions)
        {
            // These locals hold the message under construction. Only some of them are reset at
            // each @EOM_.
            bool TakeAttachment = false;
            System.IO.StreamWriter newAttachmentFileStreamWriter = null;
            string recipients = "";
            string recipientToCC = "";
            string recipientsOnCCN = "";
            string subject = "";
            bool ShowMailBeforeSending = false;
            bool passwordFlag = false;
            string smtp_username = "";
            string smtp_password = "";
            bool TpProvenienza = true;
            bool eomFound = false;
            var mailSenderParams = new List<string>();
            var attachmentsFilePaths = new List<string>();
            var attachmentsFileNames = new List<string>();
            Enums.MailClientType mailClient = Enums.MailClientType.None;
            string mailClientRegKeyData = "";
            bool isSmtpClient = false;
            try
            {
                // Inizializzazione
                // ----------------
                onErrorRecipients = string.Empty;
                // The ref outputs are replaced before the first early return, so the caller never
                // sees stale contents.
                mailSendRequests = new List<MailSendRequest>();
                raisedExceptions = new List<Exception>();
                {
                    // Partiamo dal presupposto che il file esista, altrimenti termino
                    // ---------------------------------------------------------------
                    if (!System.IO.File.Exists(AppInputParams.InputFilePath))
                        return MainWorker_ProcessInputFileResults.InputFileNotFound;
                    // The terminal check comes before reading the file, so a file whose first line
                    // contains "LOCALE" is never parsed here.
                    if (CheckIfRequestIsForTerminal(AppInputParams.InputFilePath))
                        return MainWorker_ProcessInputFileResults.CompletedInTerminal;
                    // Lettura del file di inout
                    // -------------------------
                    string fileCode = Obretor.Net.Tools.SDK.Core.ObretorUtils.File.ReadAllTerminalFile(AppInputParams.InputFilePath);
                    // Splittiamo la stringa in righe senza ignorare le righe vuote
                    // ------------------------------------------------------------
                    var fileCodeLines = fileCode.Split('\r');
                    // The text is split on '\r' only. The '\n' left at the start of each piece is
                    // removed by Trim, and blank pieces are skipped.
                    foreach (int k in Enumerable.Range(0, fileCodeLines.Length))
                    {
                        // Trim also removes leading spaces, so an indented tag is still
                        // recognised.
                        string line = fileCodeLines[k].Trim();
                        if (line.IsNullOrWhitespaces())
                            continue;
                        // Tutte le linee con lunghezze inferiore a 5 caratteri possono essere scartate
                        // -----------------------------------
                        if (line.Length >= 5)
                        {
                            // Gen-2016 - Ricerco l'@EMAE nella sua posizione standard
                            string tag = line.Substring(0, 5).ToUpper();
                            // ToUpper makes tags case-insensitive. Lines shorter than five
                            // characters are dropped before this, even inside an attachment block.
                            // A line of exactly five characters that matches a tag makes
                            // Substring(6) throw, and the outer catch turns that into
                            // UnknownError.
                            if (Operators.CompareString(tag, "@EMAE", false) == 0)
                            {
                                // The last @EMAE line wins. ProcessMailSendRequests mails a
                                // failure notice to these recipients.
                                onErrorRecipients = line.Substring(6);
                            }
                            else if (Operators.CompareString(tag, "@PSW_", false) == 0)
                            {
                                // The flag makes @EOM_ load the "password" section of
                                // sendmail.ini, whose text then becomes the body.
                                passwordFlag = true;
                            }
                            else if (Operators.CompareString(tag, "@LOGI", false) == 0)
                            {
                                // Login and password go into static fields so
                                // leggiSezioneSendmailIni can substitute the <<LOGIN>> and
                                // <<PASSWORD>> placeholders.
                                AppVariables.login = line.Substring(6);
                            }
                            else if (Operators.CompareString(tag, "@PASS", false) == 0)
                            {
                                AppVariables.password = line.Substring(6);
                            }
                            else if (Operators.CompareString(tag, "@BOM_", false) == 0)
                            {
                                // scarto la riga
                                continue;
                            }
                            else if (Operators.CompareString(tag, "@A___", false) == 0)
                            {
                                // Entries are split on ';' and empty ones are skipped. Each is
                                // passed, untrimmed, through Utils.CambiaDominioEmail and appended
                                // with "; ". For example "a@x;;b@y" adds two entries. Repeated
                                // @A___ lines keep adding to the same string.
                                var recipientsList = line.Substring(6).Trim().Split(';');
                                foreach (int j in Enumerable.Range(0, recipientsList.Length))
                                {
                                    if (Operators.CompareString(recipientsList[j].Trim(), "", false) != 0)
                                        recipients = recipients + Utils.CambiaDominioEmail(recipientsList[j]) + "; ";
                                }
                            }
                            else if (Operators.CompareString(tag, "@CC__", false) == 0)
                            {
                                // Same splitting and per-entry conversion as @A___, collected into
                                // the CC list.
                                var recipientsList = line.Substring(6).Trim().Split(';');
                                foreach (int j in Enumerable.Range(0, recipientsList.Length))
                                {
                                    if (Operators.CompareString(recipientsList[j].Trim(), "", false) != 0)
                                        recipientToCC = recipientToCC + Utils.CambiaDominioEmail(recipientsList[j]) + "; ";
                                }
                            }
                            else if (Operators.CompareString(tag, "@CCN_", false) == 0)
                            {
                                // Same splitting and per-entry conversion as @A___, collected into
                                // the BCC list.
                                var recipientsList = line.Substring(6).Trim().Split(';');
                                foreach (int j in Enumerable.Range(0, recipientsList.Length))
                                {
                                    if (Operators.CompareString(recipientsList[j].Trim(), "", false) != 0)
                                        recipientsOnCCN = recipientsOnCCN + Utils.CambiaDominioEmail(recipientsList[j]) + "; ";
                                }
                            }
                            else if (Operators.CompareString(tag, "@OGGE", false) == 0)
                            {
                                // The last @OGGE line before @EOM_ wins.
                                subject = line.Substring(6).Trim();
                            }
                            else if (Operators.CompareString(tag, "@CORP", false) == 0)
                            {
                                // Each @CORP line adds one body line ending in CRLF to the static
                                // body buffer, which @EOM_ clears after building the message.
                                AppVariables._corpo = AppVariables._corpo + line.Substring(6).Trim();
                                AppVariables._corpo = AppVariables._corpo + "\r\n";
                            }
                            else if (Operators.CompareString(tag, "@NOME", false) == 0)
                            {
                                // Supplies the value for the <<NOME>> placeholder in the password
                                // section.
                                AppVariables.nome = line.Substring(6).Trim();
                            }
                            else if (Operators.CompareString(tag, "@FILE", false) == 0)
                            {
                                // 2016.06 - Prelevo i path dei files allegati
                                if (!string.IsNullOrEmpty(line.Substring(6).Trim()))
                                {
                                    // Non-empty @FILE values add an attachment path, resolved
                                    // through Utils.checkPath.
                                    string nomeFile = line.Substring(6).Trim();
                                    attachmentsFileNames.Add(nomeFile);
                                    attachmentsFilePaths.Add(Utils.checkPath(line.Substring(6).Trim()));
                                }
                            }
                            else if (Operators.CompareString(tag, "@FILT", false) == 0)
                            {
                                // file da prelevare dalla clipboard
                                string filePath = PathsUtils.CombineWinPath(MyApp.ObretorTempDirPath, Path.GetFileName(line.Substring(6).Trim()));
                                // @FILT starts an inline attachment: a file with the same name is
                                // created in the temp folder, and each following line that matches
                                // no tag is written to it until @FINF. Lines inside the block that
                                // match a tag are still handled as tags.
                                attachmentsFilePaths.Add(filePath);
                                TakeAttachment = true;
                                newAttachmentFileStreamWriter = new StreamWriter(filePath);
                            }
                            else if (Operators.CompareString(tag, "@SHOW", false) == 0)
                            {
                                // ora si visualizza solo se lo si vuol vedere
                                if (Operators.CompareString(line.Substring(6).Trim().ToUpper(), "SI", false) == 0)
                                    ShowMailBeforeSending = true;
                            }
                            else if (Operators.CompareString(tag, "@SMTP", false) == 0)
                            {
                                // @SMTP switches to SMTP sending and takes host, sender, CC, user
                                // and password from the "smtp" section of the email ini.
                                AppVariables.send = "si";
                                AppVariables.smtp = MyApp.EmailIniFile.GetValue("smtp", "smtp", string.Empty);
                                AppVariables.from_smtp = MyApp.EmailIniFile.GetValue("smtp", "from", string.Empty);
                                AppVariables.cc_smtp = MyApp.EmailIniFile.GetValue("smtp", "cc", string.Empty);
                                smtp_username = MyApp.EmailIniFile.GetValue("smtp", "usr", string.Empty);
                                smtp_password = MyApp.EmailIniFile.GetValue("smtp", "psw", string.Empty);
                            }
                            else if (Operators.CompareString(tag, "@FINF", false) == 0)
                            {
                                // Closing the writer flushes the inline attachment to disk before
                                // it is checked or attached at @EOM_.
                                if (newAttachmentFileStreamWriter != null)
                                {
                                    newAttachmentFileStreamWriter.Close();
                                }

                                TakeAttachment = false;
                            }
                            else if (Operators.CompareString(tag, "@SMTX", false) == 0)
                            {
                                // @SMTX takes the SMTP host from the line itself and sets
                                // isSmtpClient. @USRX, @PSWX and @FROM have an effect only when
                                // they come after it.
                                AppVariables.send = "si";
                                isSmtpClient = true;
                                AppVariables.smtp = line.Substring(6).Trim();
                            }
                            else if (Operators.CompareString(tag, "@USRX", false) == 0)
                            {
                                // Without a preceding @SMTX the user name is cleared instead of
                                // set.
                                if (isSmtpClient)
                                {
                                    smtp_username = line.Substring(6).Trim();
                                }
                                else
                                {
                                    smtp_username = "";
                                }
                            }
                            else if (Operators.CompareString(tag, "@PSWX", false) == 0)
                            {
                                // Without a preceding @SMTX the password is cleared instead of
                                // set.
                                if (isSmtpClient)
                                {
                                    smtp_password = line.Substring(6).Trim();
                                }
                                else
                                {
                                    smtp_password = "";
                                }
                            }
                            else if (Operators.CompareString(tag, "@FROM", false) == 0)
                            {
                                if (isSmtpClient)
                                    AppVariables.from_smtp = line.Substring(6).Trim();
                            }
                            else if (Operators.CompareString(tag, "@MOVE", false) == 0)
                            {
                                // ora si trova di default
                                if (Operators.CompareString(line.Substring(6).Trim().ToUpper(), "NO", false) == 0)
                                    TpProvenienza = false;
                            }
                            else if (Operators.CompareString(tag, "@EOM_", false) == 0)
                            {
                                // @EOM_ closes one message: it picks the sending method, builds
                                // the MailMessage and its sender, handles attachments and queues a
                                // MailSendRequest.
                                eomFound = true;
                                MyApp.Logs.AppendInfo("Preparazione email in corso...");
                                MainWorker.ReportProgress(0, new MainWorker_ProgressInfo("Preparazione email", "Verifica delle informazioni di invio in corso...", string.Empty));
                                // 2016.06 - Correggo le email di CC e CCN da eventuali separatori ";" finali
                                recipientToCC = recipientToCC.GetNotNull().Trim(';');
                                recipientsOnCCN = recipientsOnCCN.GetNotNull().Trim(';');
                                // ************* FIRMA EMAIL *************
                                string firmaMail = "";
                                // The signature is built only when the email ini file exists, and
                                // it is appended to the body later.
                                if (Microsoft.VisualBasic.FileIO.FileSystem.FileExists(MyApp.EmailIniFilePath))
                                    firmaMail = getTestoFirma();
                                // ***************************************
                                if (Operators.CompareString(AppVariables.send, "si", false) == 0)
                                {
                                    // del client smtp generico
                                    mailClient = Enums.MailClientType.SMTP;

                                    // Cambio 7.6.0 - Possibilità di settare il CC anche sulle email via SMTP
                                    if (!string.IsNullOrEmpty(AppVariables.cc_smtp))
                                    {
                                        // Se ci sono dei ";" lo ritriamo
                                        if (AppVariables.cc_smtp.Trim().EndsWith(";"))
                                            AppVariables.cc_smtp = AppVariables.cc_smtp.Substring(0, AppVariables.cc_smtp.Length - 1);
                                        // Immetto il CC passato nel ini all'inizio dei CC immessi nel file STP, separandoli con un ";"
                                        recipientToCC = AppVariables.cc_smtp + "; " + recipientToCC;
                                    }

                                    // The order from, host, user, password must match the indexes
                                    // GenericSmtpSender.GetNew reads in createMailSender. SMTP
                                    // mail is always sent directly, so a preview requested by
                                    // @SHOW is dropped.
                                    mailSenderParams.Add(AppVariables.from_smtp);
                                    mailSenderParams.Add(AppVariables.smtp);
                                    mailSenderParams.Add(smtp_username);
                                    mailSenderParams.Add(smtp_password);
                                    ShowMailBeforeSending = false;
                                }
                                else
                                {
                                    // del client di default (outlook o thunderbird)
                                    mailClient = Utils.GetDefaultMailClient(ref mailClientRegKeyData);
                                }
                                // Create new email
                                // -----------------
                                var mail = new SendMailLibrary.MailMessage();
                                // For SMTP the parameters above are used. For other clients the
                                // type and registry data come from Utils.GetDefaultMailClient. The
                                // sender can be null for client types that createMailSender does
                                // not handle.
                                var mailSender = createMailSender(mailClient, mailSenderParams?.ToArray(), mailClientRegKeyData);

                                mail.SetRecipients(recipients);
                                mail.SetCCRecipients(  recipientToCC);
                                mail.SetBCCRecipients( recipientsOnCCN);
                                mail.Subject = subject;
                                // SendDirectly is false only when @SHOW asked for a preview and
                                // the client is not SMTP.
                                mail.SendDirectly = !ShowMailBeforeSending;
                                if (!string.IsNullOrEmpty(firmaMail))
                                {
                                    // 2016.04 - Ridondanza per forzare l'aggiunta dell'a capo ad una firma automatica dell'email.
                                    // In caso di html, ma il separatore alla fine del testo dell'email è \r\n per prassi.
                                    AppVariables._corpo = AppVariables._corpo + "\r\n" + firmaMail;
                                }

                                // The password section is read after the signature has been added
                                // to the body. When found, its text replaces the body below, so
                                // the signature is not part of that text.
                                if (passwordFlag)
                                    leggiSezioneSendmailIni("password");
                                // Text collected from sendmail.ini, by @PSW_ or by @TIPO
                                // ARCHIVIADOC, replaces the @CORP body.
                                if (Operators.CompareString(AppVariables._corpoSendmailIni, "", false) != 0)
                                {
                                    mail.Body = AppVariables._corpoSendmailIni;
                                }
                                else
                                {
                                    mail.Body = AppVariables._corpo;
                                }

                                // HTML is used only when "formatomail" in the "impostazioni"
                                // section of sendmail.ini is "HTML", in any case. Anything else
                                // means plain text.
                                mail.BodyIsHtml = Operators.CompareString(MyApp.SendMailIniFile.GetValue("impostazioni", "formatomail", string.Empty).Trim().ToUpper(), "HTML", false) == 0;

                                // Only when there are attachments is the size limit checked, and
                                // oversized files may be compressed.
                                if (attachmentsFilePaths.Count is not 0)
                                {
                                    MainWorker.ReportProgress(0, new MainWorker_ProgressInfo(null, "Verifica degli allegati...", null));
                                    {
                                        var MaxZipSizeMB = MAXIMUM_ATTACHMENTS_FILES_MB_SIZE;
                                        if (!string.IsNullOrEmpty(MyApp.EmailIniFile.GetValue("zip", "dimensioneMassima", string.Empty)))
                                        {
                                            // A value that is not a number makes TryParse set the
                                            // limit to 0, which skips compression. A value of 0 or
                                            // below turns it off on purpose.
                                            _ = int.TryParse(MyApp.EmailIniFile.GetValue("zip", "dimensioneMassima", string.Empty), out MaxZipSizeMB);
                                        }

                                        if (MaxZipSizeMB > 0)
                                        {
                                            // The returned list replaces the original paths, for
                                            // example with archives named "Allegati_…" created in
                                            // the temp folder.
                                            string[] newAttachmentsFilePaths = Utils.CheckAndCompressFilesIfTooBig(attachmentsFilePaths.ToArray(), MaxZipSizeMB, MyApp.ObretorTempDirPath, "Allegati_");
                                            attachmentsFilePaths = new List<string>(newAttachmentsFilePaths);
                                        }
                                    }
                                }

                                if (attachmentsFilePaths.Count > 0)
                                {
                                    mail.SetAttachments(attachmentsFilePaths.ToArray());
                                }

                                MainWorker.ReportProgress(0, new MainWorker_ProgressInfo(null, "Preparazione del contenuto...", null));

                                // Only the progress text differs here; whether the mail is shown
                                // first is decided by SendDirectly.
                                if (ShowMailBeforeSending)
                                {
                                    MyApp.Logs.AppendInfo("Mail pronta per l'invio");
                                    MainWorker.ReportProgress(0, new MainWorker_ProgressInfo("Invio email", "Mail pronta per l'invio", "In attesa di un operazione da parte dell'utente..."));
                                }
                                else
                                {
                                    MyApp.Logs.AppendInfo("Invio email in corso...");
                                    MainWorker.ReportProgress(0, new MainWorker_ProgressInfo("Invio email", "Invio email in corso...", ""));
                                }

                                // The mail is only queued here. It is sent later on the UI thread
                                // by ProcessMailSendRequests.
                                mailSendRequests.Add(new MailSendRequest(mail, mailSender));
                                // Resetto le variabili
                                // --------------------
                                recipients = "";
                                // Recipients, subject, body buffers, the password flag, sender
                                // parameters and attachment paths are reset. The SMTP settings,
                                // isSmtpClient, preview flag, mail client choice and error
                                // recipients carry over to the next message.
                                recipientToCC = "";
                                recipientsOnCCN = "";
                                subject = "";
                                AppVariables._corpo = "";
                                AppVariables._corpoSendmailIni = "";
                                passwordFlag = false;
                                mailSenderParams.Clear();
                                attachmentsFilePaths.Clear();
                            }
                            else if (Operators.CompareString(tag, "@TIPO", false) == 0)
                            {
                                // @TIPO ARCHIVIADOC reads the "allegati" section of sendmail.ini
                                // right away. Its settings and text are in place before the next
                                // @EOM_.
                                if (Operators.CompareString(line.Substring(6).Trim().ToUpper(), "ARCHIVIADOC", false) == 0)
                                {
                                    // Leggo il file sendmail.ini
                                    // --------------------------
                                    leggiSezioneSendmailIni("allegati");
                                }
                            }
                            else if (TakeAttachment == true)
                            {
                                // Prendo gli allegati
                                // -------------------
                                newAttachmentFileStreamWriter.WriteLine(line);
                            }
                        }
                    }
                }

                // Exceptions take precedence. A file without any @EOM_ line counts as invalid even
                // if it had valid tags.
                if (raisedExceptions is not null && raisedExceptions.Count > 0)
                {
                    return MainWorker_ProcessInputFileResults.UnknownError;
                }
                else if (!eomFound)
                {
                    return MainWorker_ProcessInputFileResults.InvalidInputFileFormat;
                }
                else
                {
                    return MainWorker_ProcessInputFileResults.CompletedSuccesfully;
                }
            }
            catch (Exception ex)
            {
                // Any failure while parsing, such as a file that cannot be opened, is collected
                // and reported as UnknownError.
                raisedExceptions.Add(new Exception("Errore imprevisto durante l'invio delle email", ex));
                return MainWorker_ProcessInputFileResults.UnknownError;
            }
        }

        private void leggiSezioneSendmailIni(string sezione)
        {
            // 20151007 - Nuova lettura del sendmail.ini secondo le nuove specifiche
            // PRENDO IN INGRESSO LA SEZIONE
            // - PASSWORD
            // - ALLEGATI

            {
                // Controllo se il file __sendmail.ini__ esiste
                bool SendmailIniFileExists = System.IO.File.Exists(MyApp.SendMailIniFilePath);

                // se il file esiste, elaboro le righe
                if (SendmailIniFileExists)
                {
                    // The whole file is read into a list first, so the markers can be found with
                    // IndexOf before the block is processed.
                    var SR = new System.IO.StreamReader(MyApp.SendMailIniFilePath, System.Text.Encoding.GetEncoding(1252));
                    var totale_righe = new List<string>();

                    // Leggo il file __sendmail.ini__ riga per riga fino alla fine
                    while (!SR.EndOfStream)
                        totale_righe.Add(SR.ReadLine());
                    SR.Close();
                    // Contengono la posizione corrispondente all'inizio o alla fine della sezione passata in input
                    // Esempio sezione "password", iniz_cond = "[invio password]", fine_cond = "[/invio password]"
                    {
                        var iniz_cond = -1;
                        var fine_cond = -1;
                        switch (sezione ?? "")
                        {
                            case "password":
                                {
                                    // per prelevare i dati personalizzati per l'invio di mail con password
                                    iniz_cond = totale_righe.IndexOf("[invio password]");
                                    if (iniz_cond == -1)
                                        iniz_cond = totale_righe.IndexOf("[INVIO PASSWORD]");
                                    fine_cond = totale_righe.IndexOf("[/invio password]");
                                    if (fine_cond == -1)
                                        fine_cond = totale_righe.IndexOf("[/INVIO PASSWORD]");
                                    // se iniz_cond e fine_cond != -1 allora la condizione esiste, entro nella stessa e carico i dati
                                    if (iniz_cond != -1 && fine_cond != -1)
                                    {
                                        iniz_cond += 1;
                                        fine_cond -= 1;
                                        for (int p = iniz_cond; p <= fine_cond; p++)
                                        {
                                            // passo riga per riga la condizione individuata e se trova un nome di tag
                                            // mi preleva la parte successiva e mi va a formare l'oggetto per l'invio del messaggio
                                            string tmpline = totale_righe[p];
                                            // Placeholders are replaced before the directive
                                            // checks, using the values set by @LOGI, @PASS and
                                            // @NOME.
                                            if (tmpline.Contains("<<LOGIN>>"))
                                            {
                                                tmpline = tmpline.Replace("<<LOGIN>>", AppVariables.login);
                                            }

                                            if (tmpline.Contains("<<PASSWORD>>"))
                                            {
                                                tmpline = tmpline.Replace("<<PASSWORD>>", AppVariables.password);
                                            }

                                            if (tmpline.Contains("<<NOME>>"))
                                            {
                                                tmpline = tmpline.Replace("<<NOME>>", AppVariables.nome);
                                            }

                                            // Contains matches the marker anywhere in the line,
                                            // but the value is always taken from index 6 onward.
                                            if (tmpline.Contains("@SMTP"))
                                            {
                                                AppVariables.smtp = tmpline.Substring(6).Trim();
                                            }

                                            if (tmpline.Contains("@FROM"))
                                            {
                                                AppVariables.from_smtp = tmpline.Substring(6).Trim();
                                            }

                                            if (tmpline.Contains("@CC2_"))
                                            {
                                                AppVariables.cc_smtp = tmpline.Substring(6).Trim();
                                            }

                                            if (tmpline.Contains("@SEND"))
                                            {
                                                AppVariables.send = tmpline.Substring(6).Trim();
                                            }

                                            // Every line of the block, including directive lines,
                                            // becomes part of the body text.
                                            AppVariables._corpoSendmailIni = AppVariables._corpoSendmailIni + tmpline + "\r\n";
                                        }
                                    }

                                    break;
                                }
                            // Same block handling as "password" but without placeholder
                            // substitution.
                            case "allegati":
                                {
                                    // per prelevare i dati personalizzati per l'invio degli allegati
                                    iniz_cond = totale_righe.IndexOf("[invio archiviadoc]");
                                    if (iniz_cond == -1)
                                        iniz_cond = totale_righe.IndexOf("[INVIO ARCHIVIADOC]");
                                    fine_cond = totale_righe.IndexOf("[/invio archiviadoc]");
                                    if (fine_cond == -1)
                                        fine_cond = totale_righe.IndexOf("[/INVIO ARCHIVIADOC]");
                                    if (iniz_cond != -1 && fine_cond != -1)
                                    {
                                        iniz_cond += 1;
                                        fine_cond -= 1;
                                        for (int p = iniz_cond; p <= fine_cond; p++)
                                        {
                                            string tmpline = totale_righe[p];
                                            if (tmpline.Contains("@SMTP"))
                                            {
                                                AppVariables.smtp = tmpline.Substring(6).Trim();
                                            }

                                            if (tmpline.Contains("@FROM"))
                                            {
                                                AppVariables.from_smtp = tmpline.Substring(6).Trim();
                                            }

                                            if (tmpline.Contains("@CC2_"))
                                            {
                                                AppVariables.cc_smtp = tmpline.Substring(6).Trim();
                                            }

                                            if (tmpline.Contains("@SEND"))
                                            {
                                                AppVariables.send = tmpline.Substring(6).Trim();
                                            }

                                            AppVariables._corpoSendmailIni = AppVariables._corpoSendmailIni + tmpline + "\r\n";
                                        }
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes "SendMail-KeepAttachments.tmp" in the temp folder with an [INFO] header and a
        /// LastSend line in yyyyMMddHHmmss form. ProcessMailSendRequests calls it only after a
        /// successful send that the sender allowed. Any failure is only logged.
        /// </summary>
        private void createKeepFile(DateTime lastSendDate)
        {
            try
            {
                // Salva l'ultima data di invio degli allegati richiesti dall'applicazione AssistenzaOnLine.
                // Gli allegati vengono inviati solo in caso di invio dell'email andato a buon fine.
                string filePath = PathsUtils.CombineWinPath(MyApp.ObretorTempDirPath, "SendMail-KeepAttachments.tmp");
                // The old file is removed first because AppendAllText would otherwise add to it
                // instead of replacing it.
                if (File.Exists(filePath))
                {
                    FilesUtils.TryToDelete(filePath);
                }

                var fileData = new StringBuilder();
                fileData.AppendLine("[INFO]");
                fileData.AppendFormat("LastSend={0}", lastSendDate.ToString("yyyyMMddHHmmss"));
                File.AppendAllText(filePath, fileData.ToString());
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex, true);
            }
        }

        /// <summary>
        /// Builds the signature from keys "1" to "30" of the "Firma mail" section of the email ini.
        /// Keys that are empty, missing or set to "*" are skipped. In text mode each line ends with
        /// a line break; in HTML mode the lines are joined without one.
        /// </summary>
        private string getTestoFirma()
        {
            // legge la parte riguardante la firma.
            // le righe vuote o con "*" vengono scartate, si leggono al massimo 30 righe.
            string txt_firma = MyApp.SendMailIniFile.GetValue("Impostazioni", "formatomail", "text").Trim();
            // FALSE = text
            bool isHtmlFirma = txt_firma.IsEqual("HTML", true);
            var firmaBuilder = new StringBuilder();
            int j = 1;
            do
            {
                string line = MyApp.EmailIniFile.GetValue("Firma mail", j.ToString(), string.Empty).Trim();
                if (Operators.CompareString(line, "", false) != 0 && Operators.CompareString(line, "*", false) != 0)
                {
                    firmaBuilder.Append(line);
                    // These line could cause errors with html email objects
                    // --------------------------------------------------
                    if (!isHtmlFirma)
                    {
                        firmaBuilder.AppendLine();
                    }
                }

                j++;
            }
            while (j <= 30);
            return firmaBuilder.ToString();
        }

        /// <summary>
        /// Picks the sender for the client type. The desktop client senders get the SMTP sender
        /// address. SMTP gets the four parameters in the order from, host, user, password. Types
        /// without a case, including None, yield null.
        /// </summary>
        private IMailSender createMailSender(Enums.MailClientType mailClient, string[] @params, string regKey)
        {
            IMailSender mailSender = null;
            switch (mailClient)
            {
                case Enums.MailClientType.MsOutlook:
                    {
                        mailSender = OutlookSender.GetNew(AppVariables.from_smtp);
                        if (mailSender is null)
                            return null;
                        break;
                    }

                case Enums.MailClientType.ThunderBird:
                    {
                        // The registry command is cut right after the last "THUNDERBIRD.EXE", in
                        // any case, and its quotes are removed, so "\"C:\\App\\thunderbird.exe\"
                        // -compose" becomes "C:\\App\\thunderbird.exe". Without a match,
                        // LastIndexOf gives -1 and the cut keeps the first 14 characters.
                        int idx = regKey.ToUpper().LastIndexOf("THUNDERBIRD.EXE");
                        idx += "THUNDERBIRD.EXE".Length;
                        string regKeyData = regKey.Substring(0, idx);
                        mailSender = ThunderbirdSender.GetNew(AppVariables.from_smtp, regKeyData.Replace("\"", ""));
                        if (mailSender is null)
                            return null;
                        break;
                    }

                case Enums.MailClientType.OutlookExpress:
                    {
                        mailSender = OutlookExpressSender.GetNew(AppVariables.from_smtp);
                        break;
                    }

                case Enums.MailClientType.WindowsLiveMail:
                    {
                        mailSender = WindowsLiveMailSender.GetNew(AppVariables.from_smtp);
                        break;
                    }

                case Enums.MailClientType.SMTP:
                    {
                        mailSender = GenericSmtpSender.GetNew(@params[0], @params[1], @params[2], @params[3]);
                        break;
                    }

                case Enums.MailClientType.WindowsMail:
                    {
                        mailSender = WindowsMailSender.GetNew(AppVariables.from_smtp);
                        break;
                    }
            }

            return mailSender;
        }

        private bool ProcessMailSendRequests(string inputFilePath, MailSendRequest[] emailSendRequests, string onErrorRecipients, ref Exception[] raisedExceptions, ref string[] raisedWarning)
        {
            bool isKeepAttachmentsFileAllowed = false;

            var raisedExceptions_tmp = new List<Exception>();
            var raisedWarning_tmp = new List<string>();
            try
            {
                foreach (var emailSendRequest in emailSendRequests)
                {
                    // Null entries are skipped.
                    if (emailSendRequest is null)
                        continue;
                    // L'invio della mail vero e proprio
                    // ---------------------------------
                    string errorMessage = string.Empty;
                    // Each request is sent on its own. A failure is recorded and the loop goes on
                    // to the next request; the method returns false once a failure came with an
                    // error message.
                    if (!emailSendRequest.Sender.InviaMail(emailSendRequest.Message, ref errorMessage, ref isKeepAttachmentsFileAllowed))
                    {
                        // Gestione degli errori in caso di irregulates
                        // --------------------------------------------
                        Application.DoEvents();
                        // The sender's trace is logged for every failed send, with or without an
                        // error message.
                        MyApp.Logs.AppendDebug(emailSendRequest.Sender.GetLogsTrace());
                        if (!errorMessage.IsNullOrWhitespaces())
                        {
                            // The error is kept for the summary before the notice is attempted.
                            raisedExceptions_tmp.Add(new Exception(errorMessage));
                            // Costruzione di una nuova mail di errore
                            // ---------------------------------------
                            var mail = new SendMailLibrary.MailMessage();
                            mail.SetRecipients(onErrorRecipients);
                            mail.SetAttachments(new string[] { MyApp.Logs.CurrentLogFilePath });
                            mail.Subject = "Errore: Impossibile inviare un email";
                            mail.Body = "Si è verificato un errore nell'invio mail. Consultare il file log allegato.";

                            // Invia email di errore
                            // ---------------------
                            bool isKeepAttachmentsFilesAllowed_tmp = false;
                            // A separate flag keeps the notice from changing the keep-file flag of
                            // the original send. errorMessage is reused, so it now holds the
                            // notice's own error.
                            if (!emailSendRequest.Sender.InviaMail(mail, ref errorMessage, ref isKeepAttachmentsFilesAllowed_tmp))
                            {
                                MyApp.Logs.AppendDebug("Invio mail di errore" + "\r\n" + emailSendRequest.Sender.GetLogsTrace());
                                raisedExceptions_tmp.Add(new Exception("Invio email di avviso: " + errorMessage));
                            }
                        }
                    }
                    else
                    {
                        // In caso di email corretta, si salva l'ultima data di invio 
                        // ----------------------------------------------------------
                        if (isKeepAttachmentsFileAllowed)
                        {
                            createKeepFile(DateTime.Now);
                        }

                        // Utils.CreaSemaforoXStampa is called with the temp folder and input file
                        // after every successful send.
                        SendMailLibrary.Utils.CreaSemaforoXStampa(MyApp.ObretorTempDirPath, inputFilePath);
                    }
                }

                return raisedExceptions_tmp.Count == 0;
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so later requests are not sent, and the result is
                // false.
                raisedExceptions_tmp.Add(ex);
                return false;
            }
            finally
            {
                // Copying in finally sets both outputs on every path, including after the catch.
                raisedExceptions = raisedExceptions_tmp.ToArray();
                raisedWarning = raisedWarning_tmp.ToArray();
            }
        }

        private bool CheckIfRequestIsForTerminal(string nomeFile)
        {
            // Opened with using, so the reader is released before the caller opens the file again.
            using (var streamReader = Obretor.Net.Tools.SDK.Core.ObretorUtils.File.OpenTerminalFile(nomeFile))
            {
                string linea1 = streamReader.ReadLine();
                // Only the first line is checked for the "LOCALE" marker. An empty file has no
                // first line and is not for the terminal.
                if (linea1.GetNotNull().Contains("LOCALE"))
                {
                    return true;
                }
            }

            return false;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining | global::System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private bool ExecTerminalWork(string nomeFile)
        {
            var data_to_clipboard = new StringBuilder();
            using (var streamReader = Obretor.Net.Tools.SDK.Core.ObretorUtils.File.OpenTerminalFile(nomeFile))
            {
                string line = streamReader.ReadLine();
                // A first line without "LOCALE" returns false without touching the clipboard.
                if (line.Contains("LOCALE"))
                {
                    data_to_clipboard.AppendLine(line.Trim());
                    data_to_clipboard.AppendLine("@OBRETOR=SENDMA");
                    data_to_clipboard.AppendLine("@VERSIONE=" + My.MyProject.Application.Info.Version.Major + "." + My.MyProject.Application.Info.Version.Minor + "." + My.MyProject.Application.Info.Version.Revision);
                    while (!streamReader.EndOfStream)
                    {
                        // Ci deve essere il Trim in quanto altrimenti in alcuni casi non legge il Tag @FILE
                        // Questo forse dovuto dal fatto che sul file inviato dal terminal serber
                        // i separatori vengono inseriti come CR + LF
                        // ---------------------------------
                        line = streamReader.ReadLine().Trim();
                        if (Operators.CompareString(line, "", false) != 0)
                        {
                            // The "@FILE" match here is case-sensitive, unlike the uppercased tags
                            // in MainWorker_ProcessInputFile.
                            if (Operators.CompareString(line.Substring(0, 5), "@FILE", false) == 0)
                            {
                                // The attached file is read line by line and disposed in finally
                                // even if reading fails.
                                var fileStreamReader = Obretor.Net.Tools.SDK.Core.ObretorUtils.File.OpenTerminalFile(line.Substring(6));
                                try
                                {
                                    data_to_clipboard.AppendLine("@FILT=" + line.Substring(6));
                                    while (!fileStreamReader.EndOfStream)
                                    {
                                        data_to_clipboard.AppendLine(fileStreamReader.ReadLine());
                                    }
                                }
                                finally
                                {
                                    fileStreamReader?.Dispose();
                                }

                                data_to_clipboard.AppendLine("@FINF");
                            }
                            else
                            {
                                data_to_clipboard.AppendLine(line);
                            }
                        }
                    }

                    {
                        // Each attempt clears the clipboard, waits and sets the text. The loop
                        // ends on the first success, and reaching the tenth attempt (the value of
                        // MAXIMUM_ATTACHMENTS_FILES_MB_SIZE) throws. The exception is caught in
                        // RunWorkerCompleted.
                        bool success = false;
                        int attempts = 0;
                        while (!success)
                        {
                            attempts++;
                            success = SetClipboard(data_to_clipboard.ToString());
                            if (attempts == MAXIMUM_ATTACHMENTS_FILES_MB_SIZE)
                                throw new Exception("Non è stato possibile accedere alla clipboard, operazione annullata.");
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Any exception from the clipboard, such as when another process holds it, counts as a
        /// failed attempt for the retry loop in ExecTerminalWork. The 400 ms pause separates the
        /// clear from the set.
        /// </summary>
        private bool SetClipboard(string text)
        {
            try
            {
                Clipboard.Clear();
                System.Threading.Thread.Sleep(400);
                Clipboard.SetText(text);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always logs the message, and shows a box only outside console mode, so silent runs never
        /// block on a dialog.
        /// </summary>
        private void ShowMessage(string msg)
        {
            MyApp.Logs.AppendInfo(msg);
            if (!MyApp.ConsoleMode)
            {
                MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Same as ShowMessage but logs as an error and shows an error icon.
        /// </summary>
        private void ShowErrorMessage(string msg)
        {
            MyApp.Logs.AppendError(msg);
            if (!MyApp.ConsoleMode)
            {
                MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same as ShowMessage but logs as an alert and shows a warning icon.
        /// </summary>
        private void ShowWarningMessage(string msg)
        {
            MyApp.Logs.AppendAlert(msg);
            if (!MyApp.ConsoleMode)
            {
                MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// Hides the form again at load, since it only carries the message loop. A failed Start
        /// exits at once.
        /// </summary>
        private void MainHiddenForm_Load(object sender, EventArgs e)
        {
            Hide();
            if (!Start())
                Application.Exit();
        }

        /// <summary>
        /// The handler does not set e.Cancel, so any close ends the application: it hides the
        /// dialog, then ends this thread's message loop and all the others.
        /// </summary>
        private void MainHiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            MyApp.ProgressDialog.Hide();
            Application.ExitThread();
            Application.Exit();
        }

        /// <summary>
        /// Hooked in Start. Closing only the dialog makes it not visible, which ends the
        /// WaitAppTermination countdown.
        /// </summary>
        private void ProgressDialog_CloseDialogRequested(object Sender, EventArgs Args)
        {
            MyApp.ProgressDialog.Close();
        }

        #endregion


    }
}
