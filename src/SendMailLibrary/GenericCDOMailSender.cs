/*
 * Sends a message synchronously through the CDO COM library, configured to deliver over the
 * network port. SendMail creates a CDO message and configuration, fills sender, recipients,
 * attachments, subject and body through late-bound property sets, then calls Send. Any exception
 * is logged, copied into err and returned as false. The GetCDOEmailAddress overloads build the
 * address text that is written into the headers, and Dispose drops the log and mail client
 * references.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml.Serialization;
using Obretor.Compatibility;
using Microsoft.VisualBasic;

namespace SendMailLibrary
{
    public class GenericCDOMailSender:BaseMailSender
    {

        private string SENDER_ID;

        public override string SenderID
        {
            get
            {
                return SENDER_ID;
            }
        }

        public GenericCDOMailSender(MailClientInfo mailClient, string defaultSenderAddress) 
        {
            SENDER_ID = "Generic CDO sender";
            _DefaultSenderAddress = defaultSenderAddress;
            _MailClient = mailClient;
        }

        /// <summary>
        /// Clears the references only on the first call; the disposing flag is not consulted, so
        /// both dispose paths behave alike.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                _Logs = null;
                _MailClient = null;
            }
            this.disposedValue = true;
        }


        private string GetCDOEmailAddress(string address)
        {
            return GetCDOEmailAddress(address, string.Empty);
        }

        private string GetCDOEmailAddress(MailAddress mailAddress)
        {
            if (mailAddress == null) return string.Empty;

            return GetCDOEmailAddress(mailAddress.Address, mailAddress.DisplayName);
        }

        private string GetCDOEmailAddress(List<MailAddress> mailAddresses)
        {
            if (mailAddresses == null) return string.Empty;

            StringBuilder strb = new StringBuilder();

            for (int i = 0; i <= mailAddresses.Count - 1; i++)
            {
                if (i > 0) strb.Append(";");
                strb.Append(mailAddresses[i].Address);
            }

            return strb.ToString();
        }

        private string GetCDOEmailAddress(string address, string displayName)
        {
            if (displayName.IsEmpty())
            {
                return address;
            }
            else
            {
                return string.Format("\"{0}\" <{1}>", displayName.Replace("\"", ""), address);
            }

        }



        public override bool SendMail(MailMessage msg, ref string err, ref bool mailSentAsyncronously)
        {
            CDO.Message mailMessage = null;
            CDO.Configuration mailConfiguration = null;
            ADODB.Fields mailConfigurationFields = null;
            ADODB.Field fld = null;

            try
            {
                AppendInfoLog("Invio mail - Inizio preparazione");

                mailSentAsyncronously = false; //inviata in modo sincronizzato, perchè tramite CDO (realizzato per invio automatico di posta)
                err = string.Empty;

                mailMessage = new CDO.Message();
                mailConfiguration = new CDO.Configuration();
                // The Fields collection is changed and committed with Update before the
                // configuration is attached to the message.
                mailConfigurationFields = mailConfiguration.Fields;

                //Accesso al camo http://schemas.microsoft.com/cdo/configuration/sendusing
                fld = mailConfigurationFields["http://schemas.microsoft.com/cdo/configuration/sendusing"];
                fld.Value = 2; //cdoSendUsingPort

                mailConfigurationFields.Update();

                mailMessage.Configuration = mailConfiguration;

                // Properties set through this dynamic alias are resolved by name at run time, so a
                // wrong member name fails only when its line runs and ends up in the catch block.
                dynamic cdoMailMessage = mailMessage;

                // Sender and From get the same text. The message's own Sender wins, and the
                // default address is used without a display name only when Sender is null; with
                // neither, both headers stay unset.
                if (msg.Sender != null)
                {
                    cdoMailMessage.Sender = GetCDOEmailAddress(msg.Sender.Address, msg.Sender.DisplayName);
                    cdoMailMessage.From = GetCDOEmailAddress(msg.Sender.Address, msg.Sender.DisplayName);
                }
                else if (!_DefaultSenderAddress.IsEmpty())
                {
                    cdoMailMessage.Sender = GetCDOEmailAddress(_DefaultSenderAddress);
                    cdoMailMessage.From = GetCDOEmailAddress(_DefaultSenderAddress);
                }

                if (msg.Recipients != null)
                {
                    cdoMailMessage.To = GetCDOEmailAddress(msg.Recipients);
                }

                if (msg.CCRecipients != null)
                {
                    cdoMailMessage.CC = GetCDOEmailAddress(msg.CCRecipients);
                }

                if (msg.BCCRecipients != null)
                {
                    cdoMailMessage.BCC = GetCDOEmailAddress(msg.BCCRecipients);
                }



                // One attachment that fails to load aborts the whole send through the catch block.
                if (msg.Attachments != null)
                {
                    foreach (string attach in msg.Attachments)
                    {
                        mailMessage.AddAttachment(attach);
                    }
                }

                cdoMailMessage.Subject = msg.Subject.GetNotNull(string.Empty);

                if (msg.BodyIsHtml)
                {
                    cdoMailMessage.HTMLBody = msg.Body.GetNotNull(string.Empty);
                }
                else
                {
                    cdoMailMessage.TextBody = msg.Body.GetNotNull(string.Empty);
                }

                cdoMailMessage = null;

                // Send runs synchronously, so true means CDO returned without throwing.
                mailMessage.Send();

                return true;

            }
            catch (Exception ex)
            {
                AppendErrorLog("Invio mail", ex);
                err = ex.Message;
                return false;
            }
            finally
            {
                mailMessage = null;
                mailConfiguration = null;
                mailConfigurationFields = null;
            }

        }


        /// <summary>
        /// Trims the text, drops one trailing separator and splits on the rest, e.g. ("a@x; b@y;",
        /// ';') gives "a@x" and " b@y", with the inner space kept; null gives an empty list.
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
