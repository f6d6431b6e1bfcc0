// Stand-in for the POP3 client of the OpenPOP library (OpenPOP.POP3.POPClient and its exceptions), not
// served here: the members PrintScout.Communication.Pop.OpenPopEMailReceiver calls, handing on to MailKit's
// Pop3Client. Message numbers start at 1, as in OpenPOP; deletions take effect on Disconnect (QUIT).
using System;
using System.IO;
using System.Net.Sockets;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Security;
using OpenPOP.MIME.Header;

namespace OpenPOP.POP3
{
    public class POPClient
    {
        private Pop3Client client = new Pop3Client();

        /// <summary>
        /// Connects without SSL when useSsl is false; a host that cannot be reached throws
        /// PopServerNotFoundException and a server that does not greet with +OK throws
        /// PopServerNotAvailableException.
        /// </summary>
        public void Connect(string hostname, int port, bool useSsl)
        {
            try
            {
                client.Connect(hostname, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            }
            catch (SocketException ex)
            {
                throw new PopServerNotFoundException(ex.Message, ex);
            }
            catch (Exception ex) when (ex is ProtocolException || ex is IOException || ex is Pop3CommandException)
            {
                throw new PopServerNotAvailableException(ex.Message, ex);
            }
        }

        /// <summary>
        /// A refused login throws InvalidLoginOrPasswordException (the server does not say which of the
        /// two was wrong), a locked mailbox PopServerLockException.
        /// </summary>
        public void Authenticate(string username, string password)
        {
            try
            {
                client.Authenticate(username, password);
            }
            catch (Exception ex) when (ex is AuthenticationException || ex is Pop3CommandException)
            {
                if (ex.Message.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0 || ex.Message.Contains("IN-USE"))
                    throw new PopServerLockException(ex.Message, ex);
                throw new InvalidLoginOrPasswordException(ex.Message, ex);
            }
        }

        public int GetMessageCount()
        {
            return client.GetMessageCount();
        }

        public MessageHeader GetMessageHeaders(int messageNumber)
        {
            return new MessageHeader(client.GetMessageHeaders(messageNumber - 1));
        }

        /// <summary>
        /// The whole message, with its raw text as the server sent it.
        /// </summary>
        public OpenPOP.MIME.Message GetMessage(int messageNumber)
        {
            using (Stream stream = client.GetStream(messageNumber - 1))
            {
                MemoryStream raw = new MemoryStream();
                stream.CopyTo(raw);
                return new OpenPOP.MIME.Message(raw.ToArray());
            }
        }

        public void DeleteMessage(int messageNumber)
        {
            client.DeleteMessage(messageNumber - 1);
        }

        /// <summary>
        /// Sends QUIT, so the messages marked by DeleteMessage are removed by the server.
        /// </summary>
        public void Disconnect()
        {
            if (client.IsConnected) client.Disconnect(true);
        }
    }

    public class InvalidLoginException : Exception
    {
        public InvalidLoginException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class InvalidLoginOrPasswordException : Exception
    {
        public InvalidLoginOrPasswordException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class PopServerNotAvailableException : Exception
    {
        public PopServerNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class PopServerNotFoundException : Exception
    {
        public PopServerNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class PopServerLockException : Exception
    {
        public PopServerLockException(string message, Exception innerException) : base(message, innerException) { }
    }
}
