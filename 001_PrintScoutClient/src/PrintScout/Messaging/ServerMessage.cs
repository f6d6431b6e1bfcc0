using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Sent by the server; TargetToken identifies the receiving client.
    /// </summary>
    [Serializable]
    public abstract class ServerMessage : Message
    {
        /// <summary>
        /// Token do destino da mensagem.
        /// </summary>
        public virtual Token TargetToken { get; set; }
    }
}
