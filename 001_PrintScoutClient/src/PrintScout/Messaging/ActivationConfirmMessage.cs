using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Mensagem de confirmação de ativação do cliente.
    /// </summary>
    [Serializable]
    public class ActivationConfirmMessage : ClientMessage
    {
        /// <summary>
        /// Constrói mensagem.
        /// </summary>
        public ActivationConfirmMessage()
        {
        }

        /// <summary>
        /// Retorna descrição.
        /// </summary>
        public override string ToString()
        {
            // Text used when the message is logged on receipt; it includes the source token.
            return "ActivationConfirmMessage " + this.SourceToken.ToString();
        }
    }
}
