using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Server instruction to store an SNMP query of a template.
    /// </summary>
    [Serializable]
    public class SaveQueryMessage : ServerMessage
    {
        public SaveQueryMessage() : base() { }

        public int IdQuery { get; set; }
        public string Question { get; set; }
        public int IdTemplate { get; set; }

        public override string ToString()
        {
            string s = "SaveQueryMessage({0}, {1}, {2})";
            s = string.Format(s, IdQuery, IdTemplate, Question);
            return s;
        }
    }

    /// <summary>
    /// Adds the general counter flag.
    /// </summary>
    [Serializable]
    public class SaveQueryMessage2 : SaveQueryMessage
    {
        public SaveQueryMessage2() : base() { }

        public bool GeneralCounter { get; set; }
    }

    /// <summary>
    /// Adds the data type name.
    /// </summary>
    [Serializable]
    public class SaveQueryMessage3 : SaveQueryMessage2
    {
        public SaveQueryMessage3() : base() { }

        public string DataTypeName { get; set; }
    }
}
