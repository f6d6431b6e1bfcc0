/*
 * Client-to-server message whose SourceToken and CreationDateTime come from its base classes, with
 * the entry fields set after construction.
 */
using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Client report of one log entry.
    /// </summary>
    [Serializable]
    public class LogMessage : ClientMessage
    {
        public LogMessage() : base() { }

        public int IdLog { get; set; }
        public int Code { get; set; }
        public DateTime LogDateTime { get; set; }
        public string Notes { get; set; }

        public override string ToString()
        {
            // LogDateTime is left out of the text, so IdLog 5, Code 2 and Notes x read
            // LogMessage(5, 2, x).
            string s = "LogMessage({0}, {1}, {2})";
            s = string.Format(s, IdLog, Code, Notes);
            return s;
        }
    }
}
