using System;
using System.Diagnostics;
using Microsoft.VisualBasic;

namespace SendMail.My
{
    // The following events are available for MyApplication:
    // 
    // Startup: Raised when the application starts, before the startup form is created.
    // Shutdown: Raised after all application forms are closed.  This event is not raised if the application terminates abnormally.
    // UnhandledException: Raised if the application encounters an unhandled exception.
    // StartupNextInstance: Raised when launching a single-instance application and the application is already active. 
    // NetworkAvailabilityChanged: Raised when the network connection is connected or disconnected.

    partial class MyApplication : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining | global::System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        [STAThread()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        [global::System.Diagnostics.DebuggerHiddenAttribute()]
        internal static void Main(string[] Args)
        {
            // SetCompatibleTextRenderingDefault must run before any form or control is created, so
            // it sits ahead of Run.
            try { System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(UseCompatibleTextRendering); }
            finally { ; }
            // Run raises Startup, creates the main form through OnCreateMainForm and returns only
            // after shutdown.
            global::SendMail.My.MyProject.Application.Run(Args);
        }

        /// <summary>
        /// Logging here happens only if MyApp.Initialize succeeded, because Logs is used only when
        /// Initialized is true.
        /// </summary>
        private void MyApplication_Startup(object sender, Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            MyApp.Initialize();
            if (MyApp.Initialized)
                MyApp.Logs.AppendInfo(string.Format("{0} avviato con la seguente linea di comando: [{1}]", MyApp.FullAppTitle, Environment.CommandLine));
        }

        /// <summary>
        /// Raised only on a normal exit; after an abnormal termination MyApp.Dispose is not reached
        /// from here.
        /// </summary>
        private void MyApplication_Shutdown(object sender, EventArgs e)
        {
            if (MyApp.Initialized)
                MyApp.Logs.AppendInfo("Applicazione terminata");
            // Dispose runs even when initialization failed, so it is called whether or not
            // Initialized is true.
            MyApp.Dispose();
        }

        /// <summary>
        /// The error is logged only when logging was set up, and the application always exits
        /// afterwards.
        /// </summary>
        private void MyApplication_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            if (MyApp.Initialized)
                MyApp.Logs.AppendError(e.Exception, true);

            e.ExitApplication = true;
        }
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        public MyApplication() :
                base(Microsoft.VisualBasic.ApplicationServices.AuthenticationMode.Windows)
        {
            this.Startup += this.MyApplication_Startup;
            this.UnhandledException += this.MyApplication_UnhandledException;
            this.Shutdown += this.MyApplication_Shutdown;
            // With IsSingleInstance false, every launch runs its own send and StartupNextInstance
            // is never raised.
            this.IsSingleInstance = false;
            this.EnableVisualStyles = true;
            this.SaveMySettingsOnExit = false;
            // The program ends when the hidden main form closes, so closing that form finishes the
            // send.
            this.ShutdownStyle = Microsoft.VisualBasic.ApplicationServices.ShutdownMode.AfterMainFormCloses;
        }
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        protected override void OnCreateMainForm()
        {
            // The main form is the hidden one, so no visible window is shown at startup.
            this.MainForm = SendMail.My.MyProject.Forms.MainHiddenForm;
        }
    }
}
