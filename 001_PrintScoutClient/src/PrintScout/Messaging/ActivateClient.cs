/*
 * Defines two serializable activation messages. The server's response carries a status, a text
 * message and the client token. The client's cancel names the site and machine, and its ToString
 * prints only those two fields and leaves out both flags.
 */
using System;

namespace PrintScout.Messaging
{
	[Serializable]
	public class ActivateClientResponse : ServerMessage
	{
		public ActiveClientStatus Status { get; set; }
		public string Message { get; set; }
		public Token ClientToken { get; set; }
		
		public ActivateClientResponse()
		{ }
	}
	
	
	[Serializable]
	public class ActivateClientCancel : ClientMessage
	{
		public string SiteName { get; set; }
		public string MachineUniqueId { get; set; }
		public bool UsingInstallationCode { get; set; }
		public bool ReusingSiteName { get; set; }

		public ActivateClientCancel()
		{ }

		public override string ToString()
		{
			string s = "ActivateClientCancel(Site={0}, MachineUniqueId={1})";
			s = string.Format(s, SiteName, MachineUniqueId);
			return s;
		}
	}
}
