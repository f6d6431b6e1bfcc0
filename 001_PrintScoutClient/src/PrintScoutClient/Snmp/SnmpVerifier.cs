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
        /// <summary>
        /// Resends after an unanswered first request (0: a single send).
        /// </summary>
        public byte RetryCount { get; set; }
        public string Comunity { get; set; } = "public";
        public int Port
        {
            get { return SnmpPort; }
            set { SnmpPort = value; }
        }

        public abstract SnmpQuery Do(string objectId);

        /// <summary>
        /// Nothing stays open between gets here; WinAPISnmpVerifier closes its WinSNMP session.
        /// </summary>
        public virtual void Dispose()
        {
        }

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
