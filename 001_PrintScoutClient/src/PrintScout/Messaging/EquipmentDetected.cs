/*
 * Carries one detected device back as a client message: its address, name, the token of the
 * detection operation and the time it was found. ToString leaves out DetectionTime.
 */
using System;

namespace PrintScout.Messaging
{
    [Serializable]
    public class EquipmentDetected : ClientMessage
    {
        public EquipmentDetected()
            : base()
        {
        }

        public string IpAddress { get; set; }
        public string Name { get; set; }
        public string OperationToken { get; set; }
        public DateTime DetectionTime { get; set; }

        public override string ToString()
        {
            string s = "EquipmentDetected(Ip={0}, Name={1}, Token={2})";
            s = string.Format(s, this.IpAddress, this.Name, OperationToken);
            return s;
        }


    }
}
