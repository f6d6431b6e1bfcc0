using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Server instruction to store an equipment of the client.
    /// </summary>
    [Serializable]
    public class SaveEquipmentMessage : ServerMessage
    {
        public SaveEquipmentMessage() : base() { }

        public int IdEquipment { get; set; }
        public string IpAddress { get; set; }
        public int IdTemplate { get; set; }

        public override string ToString()
        {
            string s = "SaveEquipmentMessage({0}, {1}, {2})";
            s = string.Format(s, IdEquipment, IpAddress, IdTemplate);
            return s;
        }
    }

    /// <summary>
    /// Adds the USB flag; it derives from SaveEquipmentMessage so both are handled as the same
    /// message type.
    /// </summary>
    [Serializable]
    public class SaveEquipmentMessage2 : SaveEquipmentMessage
    {
        public SaveEquipmentMessage2() : base() { }

        public bool IsUsb { get; set; }

        public override string ToString()
        {
            string s = "SaveEquipmentMessage2({0}, {1}, {2}, USB={3})";
            s = string.Format(s, IdEquipment, IpAddress, IdTemplate, IsUsb);
            return s;
        }
    }
}
