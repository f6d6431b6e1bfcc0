using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Server request to scan the range from InitialIp up to, but not including, FinalIp.
    /// </summary>
    [Serializable]
    public class DetectEquipmentsMessage : ServerMessage
    {
        public DetectEquipmentsMessage() : base() { }

        /// <summary>
        /// IP inicial na faixa
        /// </summary>
        public string InitialIp { get; set; }
        /// <summary>
        /// IP final na faixa
        /// </summary>
        public string FinalIp { get; set; }
        /// <summary>
        /// Oid a ser consultada por SNMP
        /// </summary>
        public string Oid { get; set; }
        /// <summary>
        /// Token da operação de detecção
        /// </summary>
        public string OperationToken { get; set; }

        public override string ToString()
        {
            string s = "DetectEquipmentsMessage(InitialIp={0}, FinalIp={1}, Token={2})";
            s = string.Format(s, InitialIp, FinalIp, OperationToken);
            return s;
        }
    }
}
