/*
 * Defines the shape every mail receiver shares: server and login settings, an optional subject
 * filter, four operations for a concrete receiver to implement, and the events raised while
 * receiving. Subclasses report progress, messages and failures by calling the protected On...
 * methods. Each of these invokes the handlers only when at least one is attached, so raising an
 * event with no subscribers does nothing.
 */
using System;

namespace PrintScout.Communication.Pop
{
    public abstract class EMailReceiver
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public bool Authenticated { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string SubjectFilter { get; set; }

        public EMailReceiver(string address, int port, bool authenticated, string userName, string password)
        {
            this.Address = address;
            this.Port = port;
            this.Authenticated = authenticated;
            this.UserName = userName;
            this.Password = password;
        }

        public abstract void Receive();
        public abstract void Test();
        public abstract void AbortReceive();
        /// <summary>
        /// Takes the number that a concrete receiver passes with Received; OpenPopEMailReceiver
        /// uses the 1-based message position on the server.
        /// </summary>
        public abstract void Delete(int messageId);

        public event EventHandler ConnectionBegin;
        protected virtual void OnConnectionBegin(EventArgs e)
        {
            if (this.ConnectionBegin != null) this.ConnectionBegin(this, e);
        }

        public event EventHandler ConnectionEnd;
        protected virtual void OnConnectionEnd(EventArgs e)
        {
            if (this.ConnectionEnd != null) this.ConnectionEnd(this, e);
        }

        public event EventHandler MessageReceiveBegin;
        protected virtual void OnMessageReceiveBegin(EventArgs e)
        {
            if (this.MessageReceiveBegin != null) this.MessageReceiveBegin(this, e);
        }

        public event EventHandler MessageReceiveEnd;
        protected virtual void OnMessageReceiveEnd(EventArgs e)
        {
            if (this.MessageReceiveEnd != null) this.MessageReceiveEnd(this, e);
        }

        /// <summary>
        /// Received carries each accepted message. Error carries failures that a receiver reports
        /// instead of throwing.
        /// </summary>
        public event EventHandler<EMailReceiverReceivedEventArgs> Received;
        protected virtual void OnReceived(EMailReceiverReceivedEventArgs e)
        {
            if (this.Received != null) this.Received(this, e);
        }

        public event EventHandler<EMailReceiverErrorEventArgs> Error;
        protected virtual void OnError(EMailReceiverErrorEventArgs e)
        {
            if (this.Error != null) this.Error(this, e);
        }
    }
}
