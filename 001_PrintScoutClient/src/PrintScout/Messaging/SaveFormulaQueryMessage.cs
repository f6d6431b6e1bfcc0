/*
 * Server message that asks to store a formula for one query of a template, with output formatting
 * options. ToString shows only IdQuery, DataTypeName and Formula, for example
 * "SaveFormulaQueryMessage(7, Int32, a*2)".
 */
using System;

namespace PrintScout.Messaging
{
    [Serializable]
    public class SaveFormulaQueryMessage : ServerMessage
    {
        public SaveFormulaQueryMessage() : base() { }

        public int IdQuery { get; set; }
        public int IdTemplate { get; set; }
        public string Formula { get; set; }
        public int DecimalPlaces { get; set; }
        public string Suffix { get; set; }
        public bool FillZero { get; set; }
        public bool GeneralCounter { get; set; }
        public string DataTypeName { get; set; }

        public override string ToString()
        {
            string s = "SaveFormulaQueryMessage({0}, {1}, {2})";
            s = string.Format(s, IdQuery, DataTypeName, Formula);
            return s;
        }
    }
}
