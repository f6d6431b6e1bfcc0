/*
 * One unit of work for ThreadsManager that checks whether a device answers at IpAddress. Do pings
 * first and stops when there is no reply. It then queries Oid over SNMP, falls back to Oid2 only
 * when the first object is not implemented, and raises Detected on an Ok answer. Otherwise it asks
 * UsbVerifier, which may supply a new address and mark the action as USB before Detected is
 * raised.
 */
using System;
using PrintScout;
using System.Net.NetworkInformation;
using PrintScoutClient.Snmp;
using PrintScoutClient.Usb;
using System.Runtime.CompilerServices;

namespace PrintScoutClient
{
    class DetectAction : ThreadsManager.Action
    {
        private static int pingTimeout = 1000;
        private static TimeSpan snmpTimeout = new TimeSpan(0, 0, 10);

        /// <summary>
        /// Replaces the field defaults with configured values once, before the first DetectAction
        /// is used.
        /// </summary>
        static DetectAction()
        {
            pingTimeout = (int)Configurations.Get().PingTimeout.TotalMilliseconds;
            snmpTimeout = Configurations.Get().SnmpTimeout;
        }

        public string IpAddress { get; set; }
        public string Oid { get; set; }
        public string Oid2 { get; set; }
        public bool IsUsb { get; set; }
        public string UsbPort { get; set; }

        public event EventHandler Detected;
        protected virtual void OnDetected()
        {
            if (Detected != null) Detected(this, EventArgs.Empty);
        }

        protected override void Do()
        {
            bool ping = Ping.Do(this.IpAddress, pingTimeout);
            if (!ping) return;

            SnmpVerifier sv = SnmpVerifier.Create();
            sv.Address = this.IpAddress;
            sv.Timeout = snmpTimeout;
            sv.ConvertOctetToHex = false;

            SnmpQuery sq = sv.Do(this.Oid);
            // Oid2 is tried only for ObjectNotImplemented. A timeout or any other status on Oid
            // goes straight to the USB check.
            if (sq.QueryStatus == SnmpQueryStatus.ObjectNotImplemented)
            {
                sq = sv.Do(this.Oid2);
            }

            if (sq.QueryStatus == SnmpQueryStatus.Ok)
            {
                OnDetected();
                return;
            }

            UsbVerifier usb = new UsbVerifier(UsbPort);
            string newIp = usb.DetectEquipmentsUsb(IpAddress);
            if (!string.IsNullOrEmpty(newIp))
            {
                // Set before OnDetected because the handler reads IpAddress and IsUsb from the
                // sender.
                IpAddress = newIp;
                IsUsb = true;
                OnDetected();
            }
        }

        public override string ToString()
        {
            return "DetectAction " + this.IpAddress + " / " + this.Oid;
        }
    }
}
