/*
 * Pairs a mail message with the IMailSender that delivers it. Both are fixed by the constructor
 * and exposed only through read-only properties.
 */
using System.Runtime.CompilerServices;
using SendMailLibrary;

namespace SendMail
{
    public class MailSendRequest
    {
        private MailMessage _Message;

        private IMailSender _Sender;

        public MailMessage Message
        {
            get
            {
                return _Message;
            }
        }

        public IMailSender Sender
        {
            get
            {
                return _Sender;
            }
        }

        public MailSendRequest(MailMessage message, IMailSender sender)
        {
            _Message = message;
            _Sender = sender;
        }
    }
}
