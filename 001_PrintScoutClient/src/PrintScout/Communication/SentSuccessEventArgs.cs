using System;
using System.Collections.Generic;
using PrintScout.Messaging;

namespace PrintScout.Communication
{
    /// <summary>
    /// The messages of one pack that was sent successfully.
    /// </summary>
    public class SentSuccessEventArgs : EventArgs
    {
        private List<Message> messagesSent;

        public List<Message> MessagesSent
        {
            get { return messagesSent; }
        }

        public SentSuccessEventArgs(List<Message> messagesSent)
        {
            this.messagesSent = messagesSent;
        }
    }
}
