using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Mensagem enviada pelo cliente ao servidor.
    /// </summary>
    [Serializable]
    public abstract class ClientMessage : Message
    {
        /// <summary>
        /// Token do cliente que enviou a mensagem.
        /// </summary>
        public Token SourceToken { get; set; }

        public ClientMessage()
            : base()
        {
        }
    }
}
