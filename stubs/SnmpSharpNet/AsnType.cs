// Stand-in for the SNMP library SnmpSharpNet (not served here): the value types and constants that
// PrintScoutClient.Snmp.SnmpVerifierSnmpSharpNet reads, with their BER encoding and decoding.
using System;
using System.Collections.Generic;
using System.Text;

namespace SnmpSharpNet
{
    /// <summary>
    /// Only the tags and error statuses the client reads are defined here; the SnmpSharpNet
    /// SnmpConstants class also has the others, such as the object identifier and IP address tags.
    /// </summary>
    public static class SnmpConstants
    {
        public const byte SMI_INTEGER = 0x02;
        public const byte SMI_STRING = 0x04;
        public const byte SMI_NULL = 0x05;
        public const byte SMI_SEQUENCE = 0x30;
        public const byte SMI_COUNTER32 = 0x41;
        public const byte SMI_GAUGE32 = 0x42;
        public const byte SMI_TIMETICKS = 0x43;
        public const byte SMI_COUNTER64 = 0x46;
        public const byte SMI_UNSIGNED32 = 0x47;
        public const byte SMI_NOSUCHOBJECT = 0x80;
        public const byte SMI_NOSUCHINSTANCE = 0x81;
        public const byte SMI_ENDOFMIBVIEW = 0x82;
        public const int ErrNoError = 0;
        public const int ErrNoSuchName = 2;
    }

    /// <summary>
    /// A BER value: its tag in Type; the subclasses hold the decoded value of the types they name.
    /// </summary>
    public class AsnType
    {
        public byte Type { get; protected set; }

        internal AsnType(byte type)
        {
            Type = type;
        }

        /// <summary>
        /// Decodes the TLV at offset (moved past it); values of other types keep only their tag.
        /// </summary>
        internal static AsnType Decode(byte[] data, ref int offset)
        {
            byte tag;
            byte[] v = Ber.Read(data, ref offset, out tag);
            switch (tag)
            {
                case SnmpConstants.SMI_INTEGER:
                    return new Integer32((int)Ber.ToInteger(v, true));
                case SnmpConstants.SMI_COUNTER32:
                // Counter32, Gauge32 and TimeTicks values come back here as plain UInteger32
                // objects, told apart only by Type, whereas SnmpSharpNet gives each its own
                // UInteger32 subclass.
                case SnmpConstants.SMI_GAUGE32:
                case SnmpConstants.SMI_TIMETICKS:
                case SnmpConstants.SMI_UNSIGNED32:
                    return new UInteger32(tag, (uint)Ber.ToInteger(v, false));
                case SnmpConstants.SMI_COUNTER64:
                    return new Counter64(Ber.ToInteger(v, false));
                case SnmpConstants.SMI_STRING:
                    return new OctetString(v);
                // Null, object identifiers, IP addresses and the SNMPv2 noSuchObject,
                // noSuchInstance and endOfMibView markers come back here as a bare AsnType that
                // keeps only the tag, whereas SnmpSharpNet decodes each into its own class.
                default:
                    return new AsnType(tag);
            }
        }
    }

    public class Integer32 : AsnType
    {
        public int Value { get; private set; }

        public Integer32(int value) : base(SnmpConstants.SMI_INTEGER)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Counter32, Gauge32, TimeTicks and UInteger32, told apart by Type.
    /// </summary>
    public class UInteger32 : AsnType
    {
        public uint Value { get; private set; }

        internal UInteger32(byte type, uint value) : base(type)
        {
            Value = value;
        }
    }

    public class Counter64 : AsnType
    {
        public ulong Value { get; private set; }

        public Counter64(ulong value) : base(SnmpConstants.SMI_COUNTER64)
        {
            Value = value;
        }
    }

    public class OctetString : AsnType
    {
        private byte[] data;

        public OctetString(string value) : this(Encoding.ASCII.GetBytes(value))
        {
        }

        public OctetString(byte[] data) : base(SnmpConstants.SMI_STRING)
        {
            this.data = data;
        }

        public byte[] ToArray()
        {
            return (byte[])data.Clone();
        }
    }

    /// <summary>
    /// Basic Encoding Rules: tag, length, value.
    /// </summary>
    internal static class Ber
    {
        public static byte[] Tlv(byte tag, params byte[][] parts)
        {
            List<byte> value = new List<byte>();
            foreach (byte[] p in parts)
                value.AddRange(p);
            List<byte> r = new List<byte>();
            r.Add(tag);
            if (value.Count < 0x80)
                r.Add((byte)value.Count);
            else
            {
                byte[] len = BitConverter.GetBytes(value.Count);
                int n = value.Count > 0xFFFF ? 3 : value.Count > 0xFF ? 2 : 1;
                r.Add((byte)(0x80 | n));
                for (int i = n - 1; i >= 0; i--)
                    r.Add(len[i]);
            }
            r.AddRange(value);
            return r.ToArray();
        }

        public static byte[] Integer(int value)
        {
            // Minimal two's complement, most significant byte first.
            List<byte> b = new List<byte>(BitConverter.GetBytes(value));
            b.Reverse();
            while (b.Count > 1 && ((b[0] == 0 && b[1] < 0x80) || (b[0] == 0xFF && b[1] >= 0x80)))
                b.RemoveAt(0);
            return Tlv(SnmpConstants.SMI_INTEGER, b.ToArray());
        }

        public static byte[] ObjectId(string oid)
        {
            string[] parts = oid.Trim().TrimStart('.').Split('.');
            if (parts.Length < 2)
                throw new ArgumentException("Invalid OID: " + oid);
            List<uint> arcs = new List<uint>();
            foreach (string p in parts)
                arcs.Add(uint.Parse(p));
            List<byte> r = new List<byte>();
            r.Add((byte)(arcs[0] * 40 + arcs[1]));
            for (int i = 2; i < arcs.Count; i++)
            {
                // Base 128, high bit set on every byte but the last.
                List<byte> sub = new List<byte>();
                uint a = arcs[i];
                sub.Add((byte)(a & 0x7F));
                while ((a >>= 7) > 0)
                    sub.Insert(0, (byte)(0x80 | (a & 0x7F)));
                r.AddRange(sub);
            }
            return Tlv(0x06, r.ToArray());
        }

        /// <summary>
        /// Reads one TLV at offset, returning its value bytes and moving offset past it.
        /// </summary>
        public static byte[] Read(byte[] data, ref int offset, out byte tag)
        {
            tag = data[offset++];
            int length = data[offset++];
            if (length >= 0x80)
            {
                int n = length & 0x7F;
                length = 0;
                for (int i = 0; i < n; i++)
                    length = (length << 8) | data[offset++];
            }
            if (length < 0 || offset + length > data.Length)
                throw new SnmpException(SnmpException.InvalidPacket, "Invalid BER length.");
            byte[] v = new byte[length];
            Array.Copy(data, offset, v, 0, length);
            offset += length;
            return v;
        }

        public static ulong ToInteger(byte[] v, bool signed)
        {
            ulong r = signed && v.Length > 0 && v[0] >= 0x80 ? ulong.MaxValue : 0;
            foreach (byte b in v)
                r = (r << 8) | b;
            return r;
        }
    }
}
