using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.VisualBasic.Devices;

namespace PrintScoutClient
{
    /// <summary>
    /// Informações do computador enviadas ao servidor (SiteInformationMessage).
    /// </summary>
    public class ComputerInformation
    {
        /// <summary>
        /// Domínio do computador.
        /// </summary>
        public string GetDomainSystemName()
        {
            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }

        /// <summary>
        /// Espaço livre, em bytes, do disco onde o cliente está instalado.
        /// </summary>
        public ulong GetLogicalDiskFreeSpace()
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Application.StartupPath));
            return (ulong)drive.TotalFreeSpace;
        }

        /// <summary>
        /// Nome do sistema operacional.
        /// </summary>
        public string GetOperationSystemName()
        {
            return new ComputerInfo().OSFullName;
        }

        /// <summary>
        /// Memória RAM total, em bytes.
        /// </summary>
        public ulong GetRamMemorySize()
        {
            return new ComputerInfo().TotalPhysicalMemory;
        }
    }
}
