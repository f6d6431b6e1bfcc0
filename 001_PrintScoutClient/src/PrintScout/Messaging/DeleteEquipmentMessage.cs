/*
 * Server message asking for deletion of the equipment IdEquipment; Packer.Unpack reports its
 * ToString text, such as DeleteEquipment 7.
 */
using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Mensagem para excluir equipamento.
    /// </summary>
    [Serializable]
    public class DeleteEquipmentMessage : ServerMessage
    {
        public DeleteEquipmentMessage() : base() { }

        public int IdEquipment { get; set; }

        public override string ToString()
        {
            return "DeleteEquipment " + IdEquipment.ToString();
        }
    }
}
