/*
 * Declares process-wide static fields shared through AppVariables, and the MailClientType
 * enumeration that Utils.GetDefaultMailClient returns when it detects the default mail client.
 */
using SendMailLibrary;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing.Printing;
using Ionic.Zip; //--> usa la libreria Ionic.Zip.dll (.NET) nella cartella di sviluppo: http://dotnetzip.codeplex.com/
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;
using Obretor.Net.Tools.SDK.Core;

namespace SendMail
{
    class AppVariables
    {
        public static bool res = false;
        public static bool fromStampaExe = false;

        public static bool flagDebug = false;
        /// <summary>
        /// The array has exactly twelve slots, so any index above 11 throws.
        /// </summary>
        public static string[] arrInvio = new string[12];
        public static string login = "";
        public static string password = "";
        public static string nome = "";
        public static string smtp = "";
        public static string from_smtp = "";
        public static string cc_smtp = "";
        public static string send = "";
        public static string _corpo = "";
        public static string _corpoSendmailIni = "";
    }

    public abstract class Enums
    {
        /// <summary>
        /// Enums is abstract with a protected constructor, so it cannot be instantiated from
        /// outside and only groups the nested enum.
        /// </summary>
        protected Enums()
        {
        }
        public enum MailClientType
        {
            MsOutlook = 0,
            ThunderBird = 1,
            OutlookExpress = 2,
            WindowsLiveMail = 3,
            SMTP = 4,
            WindowsMail = 5,
            /// <summary>
            /// The values are not contiguous: None is 9, and 6 to 8 are unused.
            /// GetDefaultMailClient never returns SMTP.
            /// </summary>
            None = 9
        }
    }
}
