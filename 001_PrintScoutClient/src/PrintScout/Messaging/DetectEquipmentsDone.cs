using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Client report that closes an equipment detection, sent after its EquipmentDetected
    /// messages.
    /// </summary>
    [Serializable]
    public class DetectEquipmentsDone : ClientMessage
    {
        public DetectEquipmentsDone() : base() { }

        public string OperationToken { get; set; }
        public TimeSpan TimeConsumed { get; set; }

        public override string ToString()
        {
            string s = "DetectEquipmentsDone(Token={0}, Time={1})";
            s = string.Format(s, OperationToken, TimeConsumed);
            return s;
        }
    }
}
