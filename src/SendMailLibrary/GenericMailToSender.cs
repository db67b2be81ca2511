/*
 * Hands a message to the default mail program by building a mailto: URI and starting it through
 * the shell, so delivery happens outside this process and is reported as asynchronous. SendMail
 * writes the To addresses before "?", then cc, bcc, subject, body and attachment parameters joined
 * with "&". Only subject, body and attachment text are URI-escaped. Errors, including a request
 * for direct sending, are logged and returned in err with false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualBasic;

namespace SendMailLibrary
{
    public class GenericMailToSender:BaseMailSender
    {

        private string SENDER_ID;

        public override string SenderID
        {
            get
            {
                return SENDER_ID;
            }
        }

        /// <summary>
        /// Factory that only calls the public constructor.
        /// </summary>
        public static GenericMailToSender GetNew(MailClientInfo mailClient, string defaultSenderAddress)
        {
            return new GenericMailToSender(mailClient, defaultSenderAddress);
        }

        public GenericMailToSender(MailClientInfo mailClient, string defaultSenderAddress) 
        {
            SENDER_ID = "Generic MailTo sender";

            _DefaultSenderAddress = defaultSenderAddress;
            _MailClient = mailClient;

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
            try
            {
                mailSentAsyncronously = true; //inviata in modo asincrono, perchè tramite mailto:

                AppendInfoLog("Invio mail - Preparazione intestazione");

                StringBuilder strb = new StringBuilder();

                // Tracks whether a query parameter has already been written, so that "&" goes only
                // between parameters; the To part sits before "?" and does not set it.
                bool addedSomething = false;

                if ((msg.Recipients != null) && (msg.Recipients.Count > 0))
                {
                    // Addresses are inserted exactly as ConvertAddresesToText returns them,
                    // without escaping.
                    strb.AppendFormat("{0}",
                       msg.ConvertAddresesToText(msg.Recipients, MailMessage.EmailTextAddressesConcatenationModes.Undefined));
                }

                strb.Append("?");

                if ((msg.CCRecipients != null) && (msg.CCRecipients.Count > 0))
                {
                    if (addedSomething) strb.Append("&");

                    strb.AppendFormat("cc={0}",
                      msg.ConvertAddresesToText(msg.CCRecipients, MailMessage.EmailTextAddressesConcatenationModes.Undefined));

                    addedSomething = true;
                }

                if ((msg.BCCRecipients != null) && (msg.BCCRecipients.Count > 0))
                {
                    if (addedSomething) strb.Append("&");

                    strb.AppendFormat("bcc={0}",
                        msg.ConvertAddresesToText(msg.BCCRecipients, MailMessage.EmailTextAddressesConcatenationModes.Undefined));

                    addedSomething = true;
                }

                if (!msg.Subject.IsEmpty())
                {
                    if (addedSomething) strb.Append("&");
                    strb.AppendFormat("subject={0}",
                        encodeValue(msg.Subject));

                    addedSomething = true;
                }

                if (!msg.Body.IsEmpty())
                {
                    if (addedSomething) strb.Append("&");

                    strb.AppendFormat("body={0}",
                        encodeValue(msg.Body));
                  
                    
                    
                    addedSomething = true;
                }

                AppendInfoLog("Invio mail - Aggiunta allegati");
                string concatenatedAttached = string.Empty;
                // Each non-empty path is followed by a comma, e.g. a.txt and b.txt give
                // "a.txt,b.txt," and the last comma is cut below.
                if (msg.Attachments != null && msg.Attachments.Count > 0)
                {
                    foreach (string attachment in msg.Attachments)
                    {
                        if (!string.IsNullOrEmpty(attachment))
                        {
                            concatenatedAttached = concatenatedAttached + attachment + ",";
                        }
                    }
                    

                }

                // Added only when some text other than commas remains; the escaped list is wrapped
                // in literal double quotes.
                if (concatenatedAttached.Replace(",", "") != "")
                {
                    if (addedSomething) strb.Append("&");
                    strb.AppendFormat("attachment=\"{0}\"", encodeValue(concatenatedAttached.Substring(0, concatenatedAttached.Length - 1)));
                }

                // The check runs after the URI is built, and the exception is caught below, so the
                // caller gets false with this message in err.
                if (msg.SendDirectly)
                {
                    throw new Exception("Le email inviate tramite MAILTO non supportano l'invio diretto");
                }
                else
                {
                    System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                    // UseShellExecute lets the operating system pass the mailto: URI to the
                    // registered mail program; Process.Start does not wait for the mail to be
                    // sent.
                    info.UseShellExecute = true;
                    info.RedirectStandardOutput = false;
                    info.FileName = "mailto:" + strb.ToString();
                    System.Diagnostics.Process.Start(info);
                    AppendInfoLog("Invio mail - MailTo effettuato");
                }

                return true;
            }
            catch (Exception ex)
            {
                AppendErrorLog("Invio mail", ex);
                err = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// URI-escapes the value, e.g. "A & B\r\nC" gives "A%20%26%20B%0D%0AC".
        /// </summary>
        private string encodeValue(string value)
        {
            value = Uri.EscapeDataString(value);

            return value;

        }

        /// <summary>
        /// Trims, removes one trailing separator and splits, keeping empty or space-padded entries;
        /// null gives an empty list.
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
