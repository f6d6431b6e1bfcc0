using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Adds the USB flag; it derives from EquipmentDetected so both are handled as the same message
    /// type.
    /// </summary>
    [Serializable]
    public class EquipmentDetected2 : EquipmentDetected
    {
        public EquipmentDetected2() : base() { }

        /// <summary>
        /// Identifica se o equipamento foi reconhecido por USB, nesse caso o endereço pode ser usb:\\\\localhost\\nn para acesso local
        /// </summary>
        public bool IsUsb { get; set; }

        public override string ToString()
        {
            string s = "EquipmentDetected(Ip={0}, Name={1}, Token={2}, USB={3})";
            // Uses the same prefix as the base class, so log text does not show which of the two
            // types it was.
            s = string.Format(s, this.IpAddress, this.Name, OperationToken, IsUsb);
            return s;
        }

    }
}
