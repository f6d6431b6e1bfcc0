/*
 * Server message carrying one numbered piece of file data.
 */
using System;

namespace PrintScout.Messaging
{
    [Serializable]
    class UpdateFilePieceMessage : ServerMessage
    {
        public UpdateFilePieceMessage() : base()
        { }

        public int PieceNumber { get; set; }
        public byte[] Data { get; set; }

        public override string ToString()
        {
            string s = "UpdateFilePieceMessage(Number={0},Length={1})";
            // Data.Length is read here, so Data must be non-null before the message is formatted.
            s = string.Format(s, PieceNumber.ToString(), Data.Length.ToString());
            return s;
        }

    }
}
