using System.Net;

namespace PrintScoutClient
{
    /// <summary>
    /// O endereço IP seguinte ao informado: 10.0.0.9 dá 10.0.0.10 e 10.0.0.255 dá 10.0.1.0.
    /// </summary>
    public class IpIncrement
    {
        private byte[] address;

        public IpIncrement(string ip)
        {
            address = IPAddress.Parse(ip).GetAddressBytes();
            for (int i = address.Length - 1; i >= 0; i--)
            {
                // só passa ao byte anterior quando este volta a zero
                if (++address[i] != 0) break;
            }
        }

        public override string ToString()
        {
            return new IPAddress(address).ToString();
        }
    }
}
