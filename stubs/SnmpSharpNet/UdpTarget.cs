// Stand-in for the SNMP library SnmpSharpNet (not served here): the request calls that
// PrintScoutClient.Snmp.SnmpVerifierSnmpSharpNet makes - an SNMP v1 GET sent over UDP and its
// response read back.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace SnmpSharpNet
{
    /// <summary>
    /// Only Ver1 is defined in this stub; SnmpSharpNet's SnmpVersion also has Ver2 and Ver3, so
    /// only SNMP v1 requests can be built.
    /// </summary>
    public enum SnmpVersion
    {
        Ver1 = 0,
    }

    /// <summary>
    /// Only Get and Response exist here; SnmpSharpNet's PduType also has GetNext, GetBulk, Set and
    /// the trap, inform and report types.
    /// </summary>
    public enum PduType
    {
        Get = 0xA0,
        Response = 0xA2,
    }

    public class AgentParameters
    {
        public OctetString Community { get; private set; }
        public SnmpVersion Version { get; set; }

        public AgentParameters(SnmpVersion version, OctetString community)
        {
            Version = version;
            Community = community;
        }
    }

    public class Vb
    {
        internal string Oid;
        public AsnType Value { get; internal set; }
    }

    public class VbCollection : List<Vb>
    {
        /// <summary>
        /// Adds the OID with a Null value, as a GET carries it.
        /// </summary>
        public void Add(string oid)
        {
            Vb vb = new Vb();
            vb.Oid = oid;
            vb.Value = new AsnType(SnmpConstants.SMI_NULL);
            Add(vb);
        }
    }

    public class Pdu
    {
        public PduType Type { get; private set; }
        public int RequestId { get; internal set; }
        public int ErrorStatus { get; internal set; }
        public VbCollection VbList { get; private set; }

        public Pdu(PduType type)
        {
            Type = type;
            VbList = new VbCollection();
        }
    }

    public class SnmpPacket
    {
        public Pdu Pdu { get; internal set; }
    }

    public class SnmpException : Exception
    {
        public const int InvalidPacket = 3;
        public const int RequestTimedOut = 13;

        public int ErrorCode { get; private set; }

        public SnmpException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public class UdpTarget
    {
        private static Random random = new Random();
        private IPEndPoint peer;
        private int timeout;
        private int retry;
        private Socket socket;

        /// <param name="timeout">Milliseconds to wait for each answer.</param>
        /// <param name="retry">Resends after the first unanswered request.</param>
        public UdpTarget(IPAddress peer, int port, int timeout, int retry)
        {
            this.peer = new IPEndPoint(peer, port);
            this.timeout = timeout;
            this.retry = retry;
            socket = new Socket(peer.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        }

        /// <summary>
        /// Sends the request and returns the agent's response with the same request id; throws
        /// SnmpException RequestTimedOut when no attempt is answered in time.
        /// </summary>
        public SnmpPacket Request(Pdu pdu, AgentParameters parameters)
        {
            int requestId;
            lock (random)
                requestId = random.Next(1, int.MaxValue);
            List<byte[]> vbs = new List<byte[]>();
            foreach (Vb vb in pdu.VbList)
                vbs.Add(Ber.Tlv(SnmpConstants.SMI_SEQUENCE, Ber.ObjectId(vb.Oid), Ber.Tlv(SnmpConstants.SMI_NULL)));
            byte[] request = Ber.Tlv(SnmpConstants.SMI_SEQUENCE,
                Ber.Integer((int)parameters.Version),
                Ber.Tlv(SnmpConstants.SMI_STRING, parameters.Community.ToArray()),
                Ber.Tlv((byte)pdu.Type, Ber.Integer(requestId), Ber.Integer(0), Ber.Integer(0),
                    Ber.Tlv(SnmpConstants.SMI_SEQUENCE, vbs.ToArray())));

            byte[] buffer = new byte[65535];
            for (int attempt = 0; attempt <= retry; attempt++)
            {
                socket.SendTo(request, peer);
                DateTime end = DateTime.Now.AddMilliseconds(timeout);
                while (true)
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    // Poll takes microseconds; an unconnected socket ignores ICMP errors, so a
                    // closed port simply stays silent until the timeout.
                    if (left <= 0 || !socket.Poll(left * 1000, SelectMode.SelectRead))
                        break;
                    EndPoint from = new IPEndPoint(peer.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int n;
                    try
                    {
                        n = socket.ReceiveFrom(buffer, ref from);
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    if (!from.Equals(peer))
                        continue;
                    byte[] data = new byte[n];
                    Array.Copy(buffer, data, n);
                    SnmpPacket packet = Decode(data);
                    if (packet != null && packet.Pdu.RequestId == requestId)
                        return packet;
                }
            }
            throw new SnmpException(SnmpException.RequestTimedOut, "Request has reached maximum retries.");
        }

        /// <summary>
        /// Decodes a response message; null when it is not an SNMP response.
        /// </summary>
        private static SnmpPacket Decode(byte[] data)
        {
            try
            {
                byte tag;
                int offset = 0;
                byte[] message = Ber.Read(data, ref offset, out tag);
                offset = 0;
                // version, community, then the PDU
                Ber.Read(message, ref offset, out tag);
                SnmpPacket packet = new SnmpPacket();
                Ber.Read(message, ref offset, out tag);
                byte[] pduData = Ber.Read(message, ref offset, out tag);
                if (tag != (byte)PduType.Response)
                    return null;
                Pdu pdu = new Pdu(PduType.Response);
                offset = 0;
                pdu.RequestId = (int)Ber.ToInteger(Ber.Read(pduData, ref offset, out tag), true);
                // The error index that follows is read past and not kept, because this stub's Pdu
                // has no ErrorIndex property; SnmpSharpNet's Pdu has one.
                pdu.ErrorStatus = (int)Ber.ToInteger(Ber.Read(pduData, ref offset, out tag), true);
                // error index
                Ber.Read(pduData, ref offset, out tag);
                byte[] list = Ber.Read(pduData, ref offset, out tag);
                offset = 0;
                while (offset < list.Length)
                {
                    byte[] vbData = Ber.Read(list, ref offset, out tag);
                    int vbOffset = 0;
                    // the OID, then its value
                    Ber.Read(vbData, ref vbOffset, out tag);
                    // Each binding's OID is read past, so Vb.Oid stays null on a decoded response,
                    // whereas SnmpSharpNet gives every returned binding its Oid; values can be
                    // matched to the requested OIDs only by their order.
                    Vb vb = new Vb();
                    vb.Value = AsnType.Decode(vbData, ref vbOffset);
                    pdu.VbList.Add(vb);
                }
                packet.Pdu = pdu;
                return packet;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Close()
        {
            socket.Close();
        }
    }
}
