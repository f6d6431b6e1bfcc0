using System;
using System.Net.NetworkInformation;
using System.Text;

namespace LicenseManager
{
    /// <summary>
    /// Identificação do hardware do computador, enviada ao servidor com as informações do sistema.
    /// </summary>
    public class HardwareHash
    {
        static HardwareHash singletone;

        string hash;

        /// <summary>
        /// Instância única, calculada no primeiro uso.
        /// </summary>
        public static HardwareHash Singletone
        {
            get
            {
                if (singletone == null)
                {
                    singletone = new HardwareHash();
                }
                return singletone;
            }
        }

        HardwareHash()
        {
            // Nome da máquina, número de processadores e endereços físicos das placas de rede
            StringBuilder data = new StringBuilder(Environment.MachineName);
            data.Append(Environment.ProcessorCount);
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    data.Append(ni.GetPhysicalAddress().ToString());
                }
            }
            hash = PrintScoutClient.Utilities.GetMD5(data.ToString());
        }

        public override string ToString()
        {
            return hash;
        }
    }
}
