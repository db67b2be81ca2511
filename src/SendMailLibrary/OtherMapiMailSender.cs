/*
 * MAPI sender with its own identifier that always runs with compatibility mode off. The
 * constructor is protected, so code outside the class hierarchy creates it through GetNew.
 */
using Obretor.Compatibility;

namespace SendMailLibrary
{
    public class OtherMapiMailSender:GenericMapiMailSender
    {

        private string SENDER_ID;

        public override string SenderID
        {
            get
            {
                return SENDER_ID;
            }
        }

        public static OtherMapiMailSender GetNew(MailClientInfo mailClient, string defaultSenderAddress, bool useCDO)
        {
            return new OtherMapiMailSender(mailClient, defaultSenderAddress, useCDO);
        }

        protected OtherMapiMailSender(MailClientInfo mailClient, string defaultSenderAddress, bool useCDO) :
            base (mailClient, defaultSenderAddress, false, useCDO)
        {
            SENDER_ID = "Other mail sender";
        }

     
    }
}
