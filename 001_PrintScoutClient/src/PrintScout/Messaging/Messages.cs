/*
 * Defines three versions of the site information message, each subclass adding one field: version
 * 2 adds the client version and version 3 adds the LAN IP. A receiver can test for a subclass to
 * learn which fields are present.
 */
using System;

namespace PrintScout.Messaging
{
	
	[Serializable]
	public class SiteInformationMessage : ClientMessage
	{
		public string OperatingSystem { get; set; }
		/// <summary>
		/// Filled by the client as the disk-space value divided by 1024 with integer division, then
		/// cast to int.
		/// </summary>
		public int FreeDiskSpace { get; set; }
		public int TotalRamMemory { get; set; }
		public string DomainName { get; set; }
		public string ComputerName { get; set; }
		public string HardwareHash { get; set; }
		
		public SiteInformationMessage()
		{ }
		
		public override string ToString()
		{
			string s = "SiteInformationMessage(Site={0}, Computer={1}, Hash={2})";
			s = string.Format(s, SourceToken.SiteId.ToString(), ComputerName, HardwareHash);
			return s;
		}
	}
	
	[Serializable]
	public class SiteInformationMessage2 : SiteInformationMessage
	{
		public SiteInformationMessage2()
		{ }

		public string ClientVersion { get; set; }
	}
	
	[Serializable]
	public class SiteInformationMessage3 : SiteInformationMessage2
	{
		public SiteInformationMessage3()
		{ }
		
		public string LanIp { get; set; }
	}
	
}
