/*
 * Carries one query result of an equipment from the client to the server, as a serializable
 * ClientMessage naming the equipment, the query and the stored result.
 */
using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Client report of one query result of an equipment.
    /// </summary>
    [Serializable]
    public class QueryResultMessage : ClientMessage
    {
        public QueryResultMessage() : base() { }

        public int IdEquipment { get; set; }
        public int IdQuery { get; set; }
        public int IdQueryResult { get; set; }
        public string Notes { get; set; }
        public DateTime QueryTime { get; set; }
        public string Response { get; set; }
        public bool Successfull { get; set; }

        public override string ToString()
        {
            // The text shows only the equipment, the query and the response; the notes, query time
            // and success flag are left out.
            string s = "QueryResultMessage(Equipment={0}, Query={1}, Response={2})";
            s = string.Format(s, IdEquipment, IdQuery, Response);
            return s;
        }
    }
}
