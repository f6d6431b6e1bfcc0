using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Server instruction to store one configuration parameter of the client.
    /// </summary>
    [Serializable]
    public class SaveConfigurationMessage : ServerMessage
    {
        public SaveConfigurationMessage() : base() { }

        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }

        public override string ToString()
        {
            string s = "SaveConfigurationMessage({0}, {1})";
            s = string.Format(s, ParameterName, ParameterValue);
            return s;
        }
    }

    /// <summary>
    /// Server instruction to delete one configuration parameter of the client.
    /// </summary>
    [Serializable]
    public class DeleteConfigurationMessage : ServerMessage
    {
        public DeleteConfigurationMessage() : base() { }

        public string ParameterName { get; set; }

        public override string ToString()
        {
            return "DeleteConfiguration " + ParameterName;
        }
    }
}
