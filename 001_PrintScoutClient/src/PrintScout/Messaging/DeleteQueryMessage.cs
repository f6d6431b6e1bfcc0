/*
 * Server message asking for deletion of the query IdQuery; Packer.Unpack reports its ToString
 * text, such as DeleteQuery 3.
 */
using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Mensagem para excluir consulta.
    /// </summary>
    [Serializable]
    public class DeleteQueryMessage : ServerMessage
    {
        public DeleteQueryMessage() : base() { }

        public int IdQuery { get; set; }

        public override string ToString()
        {
            return "DeleteQuery " + IdQuery.ToString();
        }
    }
}
