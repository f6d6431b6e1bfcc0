/*
 * Defines three serializable activation request messages, each deriving from the one before and
 * adding fields. The base request carries the machine id, site name, e-mail, a password field and
 * a flag asking for the older client to be deactivated. Version 2 adds an installation code.
 * Version 3 adds machine details such as operating system, disk space, memory, domain, computer
 * name and LAN address. None of the ToString texts include the password field.
 */
using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Solicita que o cliente seja ativado
    /// </summary>
    [Serializable()]
    public class ActivateClientRequest : ClientMessage
    {
        public ActivateClientRequest()
            : base()
        {
        }

        public string MachineUniqueId { get; set; }

        public string SiteName { get; set; }

        public string ClientEmail { get; set; }

        public string ClientPasswordMd5 { get; set; }

        /// <summary>
        /// Solicita que o cliente mais antigo seja desativado e que a informaçao do clinte atual seja salva
        /// </summary>
        public bool DeactivateOldClient { get; set; }

        public override string ToString()
        {
            string val = "ActivateClientRequest(Site={0}, EMail={1}, UniqueId={2})";
            val = string.Format(val, this.SiteName, this.ClientEmail, this.MachineUniqueId);
            return val;
        }
    }

    [Serializable()]
    public class ActivateClientRequest2 : ActivateClientRequest
    {
        public string InstallationCode { get; set; }

        public override string ToString()
        {
            // With no installation code the text shows the e-mail instead. For example, an empty
            // code gives "EMail=..." and code "X" gives "InstallationCode=X".
            if (string.IsNullOrEmpty(this.InstallationCode))
            {
                string val1 = "ActivateClientRequest2(Site={0}, EMail={1}, UniqueId={2})";
                val1 = string.Format(val1, this.SiteName, this.ClientEmail, this.MachineUniqueId);
                return val1;
            }

            string val = "ActivateClientRequest2(Site={0}, InstallationCode={1}, UniqueId={2})";
            val = string.Format(val, this.SiteName, this.InstallationCode, this.MachineUniqueId);
            return val;
        }
    }

    [Serializable()]
    public class ActivateClientRequest3 : ActivateClientRequest2
    {
        public string OperatingSystem { get; set; }
        public int FreeDiskSpace { get; set; }
        public int TotalRamMemory { get; set; }
        public string DomainName { get; set; }
        public string ComputerName { get; set; }
        public string HardwareHash { get; set; }
        public string LanIp { get; set; }

        public override string ToString()
        {
            // Reuses the parent's text and only swaps the type name, so version 3 logs the same
            // fields as version 2 and none of its machine details.
            return base.ToString().Replace("ActivateClientRequest2", "ActivateClientRequest3");
        }
    }
}
