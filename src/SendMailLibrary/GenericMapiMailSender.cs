/*
 * Sends a message through the SDK's MapiService, or through CDO when direct sending is requested
 * and the sender was built with useCdo. SendMail picks the route. SendMailWithMapi copies the
 * generic message into a MAPI message, logs on, then either sends it directly or opens the
 * client's compose window, and logs off. CompatibilityMode is fixed at construction, chosen by
 * subclasses, and passed to every send or show call. Errors are logged and returned in err with
 * false.
 */
using System;
using System.Collections.Generic;
using Obretor.Net.Tools.SDK.Core.MailServices.Mapi;
using Microsoft.VisualBasic;
using Obretor.Compatibility;

namespace SendMailLibrary
{
    public class GenericMapiMailSender:BaseMailSender, ICDOEnabledMailSender
    {

        private string SENDER_ID;

        /// <summary>
        /// Both flags are set only in the constructor and exposed read-only.
        /// </summary>
        bool _UseCDO;
        bool _CompatibilityMode;

        public bool CompatibilityMode
        {
            get { return _CompatibilityMode; }
        }

        public override string SenderID
        {
            get
            {
                return SENDER_ID;
            }
        }

        public bool UseCDO
        {
            get
            {
                return _UseCDO;
            }
        }

        public GenericMapiMailSender(MailClientInfo mailClient, string defaultSenderAddress, bool compatibilityMode, bool useCdo) 
        {
            SENDER_ID = "Generic MAPI sender";

            _UseCDO = false;
            _CompatibilityMode = false;

            _DefaultSenderAddress = defaultSenderAddress;
            _MailClient = mailClient;

            _CompatibilityMode = compatibilityMode;
            _UseCDO = useCdo;
        }

        

        protected override void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                _Logs = null;
                _MailClient = null;
            }
            this.disposedValue = true;
        }


        public override bool SendMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously)
        {
            // Only SendDirectly together with UseCDO goes to CDO; a compose-window request always
            // uses MAPI even when UseCDO is true. The temporary CDO sender shares this sender's
            // mail client and default address, and it is disposed in finally whether the send
            // succeeds or throws.
            if (msg.SendDirectly && this.UseCDO)
            {
                GenericCDOMailSender sender = new GenericCDOMailSender(this.MailClient, this.DefaultSenderAddress);
                try
                {
                    return sender.SendMail(msg, ref err, ref mailSentAsyncronously);
                }
                finally
                {
                    if (sender != null) ((IDisposable)sender).Dispose();
                }
            }
            else
            {
                return this.SendMailWithMapi(msg, ref err, ref mailSentAsyncronously);
            }
        }

        public bool SendMailWithMapi(MailMessage msg, ref string err, ref bool mailSentAsyncronously)
        {
            

            try
            {
                AppendInfoLog("Invio mail - Inizio preparazione");

                Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailMessage mailMessage
                    = new Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailMessage();

                mailSentAsyncronously = false; //inviata in modo sincronizzato, perchè tramite MAPI (realizzato per invio non automatico di posta)
                err = string.Empty;

                // Properties are set by name at run time through this alias; an unknown member
                // throws into the catch block.
                dynamic dynMailMessage = mailMessage;

                // The message's Sender wins; otherwise the default address is used without a
                // display name, and with neither, Sender stays unset.
                if (msg.Sender != null)
                {
                    dynMailMessage.Sender = new Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailAddress(msg.Sender.Address, msg.Sender.DisplayName);
                }
                else if (!_DefaultSenderAddress.IsEmpty())
                {
                    dynMailMessage.Sender = new Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailAddress(_DefaultSenderAddress);
                }

                // Recipients are copied entry by entry and keep their display names, whereas the
                // CDO route joins bare addresses.
                if (msg.Recipients != null)
                {
                    foreach (MailAddress r in msg.Recipients)
                    {
                        dynMailMessage.Recipients.Add(new Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailAddress(r.Address, r.DisplayName));
                    }
                }

                if (msg.CCRecipients != null)
                {
                    foreach (MailAddress r in msg.CCRecipients)
                    {
                        dynMailMessage.CCRecipients.Add(new Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailAddress(r.Address, r.DisplayName));
                    }
                }

                if (msg.BCCRecipients != null)
                {
                    foreach (MailAddress r in msg.BCCRecipients)
                    {
                        dynMailMessage.BCCRecipients.Add(new Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MailAddress(r.Address, r.DisplayName));
                    }
                }


                if (msg.Attachments != null)
                {
                    foreach (string attach in msg.Attachments)
                    {
                        dynMailMessage.Attachments.Add(attach);
                    }
                }

                dynMailMessage.Subject = msg.Subject.GetNotNull(string.Empty);
                dynMailMessage.Body = msg.Body.GetNotNull(string.Empty);
                dynMailMessage.BodyIsHtml = msg.BodyIsHtml;

                dynMailMessage = null;

                AppendInfoLog("Invio mail - Mail preparata");

                using (Obretor.Net.Tools.SDK.Core.MailServices.Mapi.MapiService msvr = new MapiService())
                {
                    // A zero handle means Logon gets no parent window.
                    IntPtr hWindow = new IntPtr(0);
                    msvr.Logon(hWindow);
                    // Direct sending stays synchronous; the compose window is reported as
                    // asynchronous because the user completes the send later.
                    if (msg.SendDirectly)
                    {
                        mailSentAsyncronously = false; //inviata in modo sincronizzato, perchè tramite MAPI
                        AppendInfoLog("Invio mail - Invio diretto");
                        msvr.SendMessage(mailMessage, this.CompatibilityMode);
                    }
                    else
                    {
                        mailSentAsyncronously = true;
                        AppendInfoLog("Invio mail - Apertura finestra di invio");
                        msvr.ShowMessage(mailMessage, this.CompatibilityMode);
                    }
                    
                    // Reached only when the send or show call returns normally; an exception skips
                    // Logoff, while the using block still disposes the service.
                    msvr.Logoff();
                }


                // err is cleared at the start, and nothing in the try block sets it, so a run
                // without exceptions returns true.
                return err.IsEmpty();            

            }
            catch (Exception ex)
            {
                AppendErrorLog("Invio mail", ex);
                err = ex.Message;
                return false;
            }

        }


        /// <summary>
        /// Trims, drops one trailing separator and splits; null gives an empty list.
        /// </summary>
        private List<string> controllaMail(string emails, char separatorChar)
        {
            List<string> list = new List<string>();

            if (emails != null)
            {
                emails = emails.Trim();
                if (emails.EndsWith(separatorChar.ToString()))
                {
                    emails = emails.Substring(0, emails.Length - 1);
                }

                string[] sEmails = emails.Split(separatorChar);
                for (int i = 0; i < sEmails.Length; i++)
                {
                    string sEmail = sEmails[i];
                    list.Add(sEmail);
                }

            }

            return list;
        }

    }
}
