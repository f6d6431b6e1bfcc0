using System;

namespace PrintScout.Snmp
{
    /// <summary>
    /// Raised by SmartSnmpVerifier before a get goes through net-snmp's snmpwalk program.
    /// </summary>
    public class UsingSnmpWalkEventArgs : EventArgs
    {
    }
}
