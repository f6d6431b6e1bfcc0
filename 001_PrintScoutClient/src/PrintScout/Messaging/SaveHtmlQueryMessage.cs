using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Server instruction to store a query read from an equipment's web page. It does not derive
    /// from SaveQueryMessage, which ProcessMessage tests first.
    /// </summary>
    [Serializable]
    public class SaveHtmlQueryMessage : ServerMessage
    {
        public SaveHtmlQueryMessage() : base() { }

        public int IdQuery { get; set; }
        public int IdTemplate { get; set; }
        public string Url { get; set; }
        public string InitialString1 { get; set; }
        public string InitialString2 { get; set; }
        public string InitialString3 { get; set; }
        public string FinalString { get; set; }

        public override string ToString()
        {
            string s = "SaveHtmlQueryMessage({0}, {1}, {2})";
            s = string.Format(s, IdQuery, IdTemplate, Url);
            return s;
        }
    }

    /// <summary>
    /// Adds the general counter flag.
    /// </summary>
    [Serializable]
    public class SaveHtmlQueryMessage2 : SaveHtmlQueryMessage
    {
        public SaveHtmlQueryMessage2() : base() { }

        public bool GeneralCounter { get; set; }
    }

    /// <summary>
    /// Adds the data type name.
    /// </summary>
    [Serializable]
    public class SaveHtmlQueryMessage3 : SaveHtmlQueryMessage2
    {
        public SaveHtmlQueryMessage3() : base() { }

        public string DataTypeName { get; set; }
    }
}
