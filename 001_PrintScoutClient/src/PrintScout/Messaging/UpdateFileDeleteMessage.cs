using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Server instruction to delete the update executable before its pieces are sent.
    /// </summary>
    [Serializable]
    public class UpdateFileDeleteMessage : ServerMessage
    {
        public UpdateFileDeleteMessage() : base() { }

        public override string ToString()
        {
            return "UpdateFileDeleteMessage";
        }
    }
}
