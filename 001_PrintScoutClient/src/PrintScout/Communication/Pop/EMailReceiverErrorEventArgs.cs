using System;

namespace PrintScout.Communication.Pop
{
    /// <summary>
    /// An error of a receiver: a readable message and the exception that caused it.
    /// </summary>
    public class EMailReceiverErrorEventArgs : EventArgs
    {
        private string message;
        private Exception exception;

        public string Message
        {
            get { return message; }
        }
        public Exception Exception
        {
            get { return exception; }
        }

        public EMailReceiverErrorEventArgs(string message, Exception exception)
        {
            this.message = message;
            this.exception = exception;
        }
    }
}
