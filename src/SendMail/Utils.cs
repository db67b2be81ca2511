/*
 * Provides static helpers for mail sending: checking addresses with a regex, resolving paths
 * against MyApp's working directory, zipping attachments whose total size is over a limit, reading
 * the default mail client from the registry, and rewriting an address's domain through MyApp's
 * email INI file. CambiaDominioEmail uses CheckEmailAddress for its final check, and
 * CheckAndCompressFilesIfTooBig hands archive creation to ZipFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SendMailLibrary;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Printing;
using Ionic.Zip; //--> usa la libreria Ionic.Zip.dll (.NET) nella cartella di sviluppo: http://dotnetzip.codeplex.com/
using Obretor.Net.Tools.SDK.Core.ExtensionMethods;
using Obretor.Net.Tools.SDK.Core;

namespace SendMail
{
    public abstract class Utils
    {
        protected Utils()
        {
        }

        public static bool CheckEmailAddress(string emailAddress)
        {
            string mailPattern = "^([a-z0-9_-])+([.a-z0-9_-])*@([a-z0-9-])+(\\.[a-z0-9-]+)*\\.([a-z]{2,6})$";
            Match match = Regex.Match(emailAddress.ToLower(), mailPattern);
            if (match.Success)
                return true;
            else
                return false;
        }

        public static string checkPath(string path)
        {
            string appo = String.Empty;

            // Climbs one level. With working directory C:\App\Bin, every segment but the last is
            // kept with a trailing backslash, giving C:\App\, and "..\x.txt" becomes C:\App\x.txt.
            // If the directory ends with a backslash, the last segment is empty and no folder is
            // dropped.
            if (path.StartsWith(@"..\"))
            {
                string[] dir = MyApp.AppWorkingDirectory.Split(@"\".ToCharArray());

                for (int i = 0; i <= dir.Length - 1; i++)
                {
                    if (i != dir.Length - 1)
                        appo += dir[i] + @"\";
                }

                appo += path.Substring(3);
            }
            else if (path.StartsWith(@"\\"))
                appo = path;   // è un path completo della risorsa (es. \\server\cartella\file.ext)
            else if (path.StartsWith(@"\"))
                appo = MyApp.AppWorkingDirectory + path;
            else
                appo = path;

            return appo;
        }

        public static string[] CheckAndCompressFilesIfTooBig(string[] Files, int ZipOverMb, string ZipFileDir, string ZipFilePrefix)
        {
            var rRes = new System.Collections.Generic.List<string>();
            if (Files == null || Files.Length == 0)
                return new string[] {}; // nessun file, niente da fare
            if (StringExtensions.IsNullOrWhitespaces(ZipFilePrefix))
                ZipFilePrefix = "Allegati_";
            double totalKb = 0;
            // Files that do not exist are dropped without notice, so the result can be shorter
            // than the input. Files that exist are returned as full paths.
            foreach (string path in Files)
            {
                var fi = new FileInfo(path);
                if (fi.Exists)
                {
                    rRes.Add(fi.FullName);
                    // Sizes are summed in kilobytes. Two 600 KB files give 1200 KB, which is over
                    // a ZipOverMb of 1 (1024 KB) and triggers zipping.
                    totalKb += fi.Length / 1024d;
                }
            }

            // checked makes a huge ZipOverMb throw OverflowException rather than wrap. A negative
            // limit zips any non-empty set.
            int limitKb = checked(ZipOverMb * 1024);
            if (rRes.Count > 0 && totalKb > limitKb)
            {
                string ZipFileName = FilesUtils.GetNotExistentFileName(ZipFileDir, ZipFilePrefix, "", ".zip", FilesUtils.NotExistentFileNameIdentifiers.ByGuid);
                string ZipFilePath = PathsUtils.CombineWinPath(ZipFileDir, ZipFileName);
                // A zip failure is logged inside ZipFiles and raised here as an exception, so the
                // caller gets either the original list or the single archive path.
                if (!ZipFiles(rRes, ZipFilePath))
                    throw new Exception("Generazione del file compresso da allegare alla mail fallita a causa di un errore imprevisto");
                rRes = new System.Collections.Generic.List<string>(new string[] { ZipFilePath });
            }
            return rRes.ToArray();
        }

        private static bool ZipFiles(System.Collections.Generic.List<string> inputFilesPath, string outputZipFilePath)
        {
            try
            {
                if (File.Exists(outputZipFilePath))
                    File.Delete(outputZipFilePath);
                using ZipFile zip = new ZipFile(outputZipFilePath);
                // The empty directory argument puts every file at the archive root, flattening
                // folder structure.
                zip.AddFiles(inputFilesPath, "");
                zip.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Any error is logged and turned into false, so CheckAndCompressFilesIfTooBig
                // decides how to report it.
                MyApp.Logs.AppendError(ex, true);
                return false;
            }
        }

        /// <summary>
        /// valore receives the raw mailto command. If the key or its default value is missing, the
        /// exception comes before the assignment and valore keeps its incoming value.
        /// </summary>
        public static Enums.MailClientType GetDefaultMailClient(ref string valore)
        {
            string dmc = null;
            Enums.MailClientType DefaultMailClient;

            try
            {
                using (RegistryKey commandKey = Registry.ClassesRoot.OpenSubKey(@"mailto\shell\open\command"))
                    dmc = commandKey.GetValue("").ToString();
                valore = dmc;

                // Matching uses substrings of the uppercased command, tested in this order, so a
                // command containing OUTLOOK.EXE is reported as MsOutlook even if other names also
                // appear.
                if (dmc.ToUpper().Contains("OUTLOOK.EXE"))
                {
                    DefaultMailClient = Enums.MailClientType.MsOutlook;
                }
                else if (dmc.ToUpper().Contains("THUNDERBIRD.EXE"))
                {
                    DefaultMailClient = Enums.MailClientType.ThunderBird;
                }
                else if (dmc.ToUpper().Contains("OUTLOOK EXPRESS"))
                {
                    DefaultMailClient = Enums.MailClientType.OutlookExpress;
                }
                else if (dmc.ToUpper().Contains("WLMAIL.EXE"))
                {
                    DefaultMailClient = Enums.MailClientType.WindowsLiveMail;
                }
                else if (dmc.ToUpper().Contains("WINMAIL.EXE"))
                {
                    DefaultMailClient = Enums.MailClientType.WindowsMail;
                }
                else
                {
                    DefaultMailClient = Enums.MailClientType.None;
                }
            }
            catch (Exception)
            {
                // A missing key or value is reported as None, the same as an unrecognized client.
                DefaultMailClient = Enums.MailClientType.None;
            }

            return DefaultMailClient;
        }

        public static string CambiaDominioEmail(string mail)
        {
            string rRes = string.Empty;
            if (mail.Contains("@"))
            {
                string[] arr = mail.Split('@');
                string dominio = "";

                rRes = mail;

                // se e il file exist
                if (arr.Length > 0 && File.Exists(MyApp.EmailIniFilePath))
                {
                    dominio = MyApp.EmailIniFile.GetValue("Email", arr[1], string.Empty);
                    if (dominio != "")
                        rRes = arr[0] + "@" + dominio;
                }
                // The trimmed text is what gets validated, but the untrimmed value is returned. An
                // invalid result, or an input without '@', yields an empty string.
                if (!CheckEmailAddress(rRes.Trim()))
                    rRes = "";
            }
            else
            {
                rRes = "";
            }
            return rRes;
        }
    }
}
