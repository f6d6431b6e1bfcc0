/*
 * Exception carrying only a text description of an SNMP failure, internal to its assembly.
 */
using System;
using Guardian.Shared;

namespace PrintScoutClient.Snmp
{
    internal class WinAPISnmpException : Exception
    {
        public WinAPISnmpException(string errorDescription)
            : base(errorDescription)
        {
        }
    } 
}
