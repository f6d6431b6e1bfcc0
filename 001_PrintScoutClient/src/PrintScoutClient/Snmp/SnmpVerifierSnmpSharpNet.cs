/*
 * Reads one SNMP object from a device, using the address, port, community, timeout and retry count
 * held by the base class. Do sends a single version 1 Get carrying one object id. It turns an
 * agent error or a request timeout into the matching SnmpQuery status, and otherwise hands the
 * first returned value to ValueToSnmpQuery. ValueToSnmpQuery picks the data type from the value's
 * SMI type. The UDP target is closed in the finally block on every path through the try.
 */
using System;
using System.Net;
using System.Text;
using SnmpSharpNet;

namespace PrintScoutClient.Snmp
{
    /// <summary>
    /// SNMP v1 gets through the SnmpSharpNet library, one UDP target per get; replies are mapped as
    /// WinAPISnmpVerifier maps the WinSNMP syntaxes.
    /// </summary>
    internal class SnmpVerifierSnmpSharpNet : SnmpVerifier
    {
        public override SnmpQuery Do(string objectId)
        {
            AgentParameters param = new AgentParameters(SnmpVersion.Ver1, new OctetString(this.Comunity));
            // The timeout is passed in whole milliseconds, so 2.5 seconds gives 2500.
            // IPAddress.Parse runs before the try, so a malformed address throws with no target to
            // close.
            UdpTarget target = new UdpTarget(IPAddress.Parse(this.Address), this.Port, (int)this.Timeout.TotalMilliseconds, this.RetryCount);
            try
            {
                Pdu pdu = new Pdu(PduType.Get);
                pdu.VbList.Add(objectId);
                SnmpPacket result = target.Request(pdu, param);

                // noSuchName is how a version 1 agent reports an object it does not have.
                if (result.Pdu.ErrorStatus == SnmpConstants.ErrNoSuchName)
                    return new SnmpQuery(SnmpQueryStatus.ObjectNotImplemented, SnmpDataType.Null, null);
                // Any other error status, or a reply with no varbinds, is reported as a generic
                // error.
                if (result.Pdu.ErrorStatus != SnmpConstants.ErrNoError || result.Pdu.VbList.Count == 0)
                    return new SnmpQuery(SnmpQueryStatus.GenericError, SnmpDataType.Null, null);

                return ValueToSnmpQuery(result.Pdu.VbList[0].Value);
            }
            catch (SnmpException ex)
            {
                // Only a timed-out request becomes a status; every other SNMP error keeps
                // propagating with its stack.
                if (ex.ErrorCode == SnmpException.RequestTimedOut)
                    return new SnmpQuery(SnmpQueryStatus.Timeout, SnmpDataType.Null, null);
                throw;
            }
            finally
            {
                target.Close();
            }
        }

        /// <summary>
        /// Converte o valor recebido em <see cref="SnmpQuery"/>
        /// </summary>
        private SnmpQuery ValueToSnmpQuery(AsnType value)
        {
            switch (value.Type)
            {
                case SnmpConstants.SMI_INTEGER:
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Int32, ((Integer32)value).Value);
                case SnmpConstants.SMI_COUNTER32:
                // These four syntaxes are all unsigned 32-bit values and share one data type.
                case SnmpConstants.SMI_GAUGE32:
                case SnmpConstants.SMI_TIMETICKS:
                case SnmpConstants.SMI_UNSIGNED32:
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, ((UInteger32)value).Value);
                case SnmpConstants.SMI_COUNTER64:
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt64, ((Counter64)value).Value);
                case SnmpConstants.SMI_STRING:
                    byte[] octets = ((OctetString)value).ToArray();
                    // Hex as WinAPISnmpVerifier writes it: bytes 0x48 0x69 give "48 69".
                    string data = this.ConvertOctetToHex
                        ? BitConverter.ToString(octets).Replace('-', ' ')
                        : Encoding.Default.GetString(octets);
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.String, data);
                case SnmpConstants.SMI_NULL:
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Null, null);
                // These are the exception values of later protocol versions, and they are treated
                // like noSuchName above.
                case SnmpConstants.SMI_NOSUCHOBJECT:
                case SnmpConstants.SMI_NOSUCHINSTANCE:
                    return new SnmpQuery(SnmpQueryStatus.ObjectNotImplemented, SnmpDataType.Other, null);
                case SnmpConstants.SMI_ENDOFMIBVIEW:
                    return new SnmpQuery(SnmpQueryStatus.GenericError, SnmpDataType.Null, null);
                // Types not listed here, such as object identifiers or IP addresses, still count
                // as success but carry no value.
                default:
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, null);
            }
        }
    }
}
