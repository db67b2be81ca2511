/*
 * MAPI sender with its own identifier that always runs with compatibility mode on. The constructor
 * is protected, so code outside the class hierarchy creates it through GetNew.
 */
using Obretor.Compatibility;

namespace SendMailLibrary
{
    public class IncrediMailSender:GenericMapiMailSender
    {
        private string SENDER_ID;

        public override string SenderID
        {
            get
            {
                return SENDER_ID;
            }
        }

        public static IncrediMailSender GetNew(MailClientInfo mailClient, string defaultSenderAddress, bool useCDO)
        {
            return new IncrediMailSender(mailClient, defaultSenderAddress, useCDO);
        }

        protected IncrediMailSender(MailClientInfo mailClient, string defaultSenderAddress, bool useCDO) :
            base (mailClient, defaultSenderAddress, true, useCDO)
        {
            SENDER_ID = "Incredimail sender";
        }

     
    }
}
