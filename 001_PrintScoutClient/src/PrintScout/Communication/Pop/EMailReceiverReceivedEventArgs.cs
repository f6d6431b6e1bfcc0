using System;

namespace PrintScout.Communication.Pop
{
    /// <summary>
    /// One message accepted by a receiver; Receiver and MessageId let the handler delete it while the
    /// receiver is still connected.
    /// </summary>
    public class EMailReceiverReceivedEventArgs : EventArgs
    {
        private ReceivedEMail receivedEMail;
        private EMailReceiver receiver;
        private int messageId;

        public ReceivedEMail ReceivedEMail
        {
            get { return receivedEMail; }
        }
        public EMailReceiver Receiver
        {
            get { return receiver; }
        }
        public int MessageId
        {
            get { return messageId; }
        }

        public EMailReceiverReceivedEventArgs(ReceivedEMail receivedEMail, EMailReceiver receiver, int messageId)
        {
            this.receivedEMail = receivedEMail;
            this.receiver = receiver;
            this.messageId = messageId;
        }
    }
}
