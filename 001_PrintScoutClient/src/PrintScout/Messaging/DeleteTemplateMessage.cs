using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Mensagem para excluir template.
    /// </summary>
    [Serializable]
    public class DeleteTemplateMessage : ServerMessage
    {
        /// <summary>
        /// Id do template.
        /// </summary>
        public int IdTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Constrói a mensagem.
        /// </summary>
        public DeleteTemplateMessage()
        {
        }

        /// <summary>
        /// Retorna descrição.
        /// </summary>
        public override string ToString()
        {
            // Text used when the message is logged.
            return "DeleteTemplate " + this.IdTemplate.ToString();
        }
    }
}
