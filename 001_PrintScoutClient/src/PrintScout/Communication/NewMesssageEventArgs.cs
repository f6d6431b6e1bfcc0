using System;
using PrintScout.Messaging;

namespace PrintScout.Communication
{
    /// <summary>
    /// A message received by a communicator; First marks the first message of its pack.
    /// </summary>
    public class NewMesssageEventArgs : EventArgs
    {
        private Message message;
        private bool first;

        public Message Message
        {
            get { return message; }
        }
        public bool First
        {
            get { return first; }
        }

        public NewMesssageEventArgs(Message message, bool first)
        {
            this.message = message;
            this.first = first;
        }
    }
}
