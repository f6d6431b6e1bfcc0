using System;
using System.Collections.Generic;
using PrintScout.Messaging;

namespace PrintScout.Communication
{
    /// <summary>
    /// Raised when a communicator is about to send; the handler puts the messages to send in
    /// MessagesToSend (null sends nothing).
    /// </summary>
    public class SendTimeEventArgs : EventArgs
    {
        public List<Message> MessagesToSend { get; set; }
    }
}
