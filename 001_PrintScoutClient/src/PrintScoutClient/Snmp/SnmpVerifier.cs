using System;

namespace PrintScoutClient.Snmp
{
    /// <summary>
    /// Base for SNMP gets; Create picks the concrete implementation, so callers never name it.
    /// </summary>
    abstract class SnmpVerifier
    {
        /// <summary>
        /// Standard SNMP agent port.
        /// </summary>
        protected int SnmpPort = 161;

        public string Address { get; set; }
        public TimeSpan Timeout { get; set; }
        public bool ConvertOctetToHex { get; set; }

        public abstract SnmpQuery Do(string objectId);

        public static SnmpVerifier Create()
        {
            return new SnmpVerifierSnmpSharpNet();
        }

        /// <summary>
        /// One-shot helper; ConvertOctetToHex keeps its default of false.
        /// </summary>
        public static SnmpQuery Do(string address, TimeSpan timeout, string objectId)
        {
            SnmpVerifier v = Create();
            v.Address = address;
            v.Timeout = timeout;
            return v.Do(objectId);
        }
    }
}
