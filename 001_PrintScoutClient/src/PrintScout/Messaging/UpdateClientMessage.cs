/*
 * Server message carrying a version string, SQL statement texts and raw executable bytes.
 */
using System;

namespace PrintScout.Messaging
{
    [Serializable()]
    public class UpdateClientMessage : ServerMessage
    {
        public string Version { get; set; }
        public string[] Sqls { get; set; }
        public byte[] ExecutableData { get; set; }

        public UpdateClientMessage()
            : base()
        {
        }
    }
}
