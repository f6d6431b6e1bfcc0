using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Server instruction to deactivate the client: every query, template and equipment is marked
    /// for deletion.
    /// </summary>
    [Serializable]
    public class DeactivateClientMessage : ServerMessage
    {
        public DeactivateClientMessage() : base() { }

        public override string ToString()
        {
            return "DeactivateClientMessage";
        }
    }
}
