using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PrintScoutClient
{
    /// <summary>
    /// Without this attribute, passing the exception across a remoting or process boundary fails
    /// with a SerializationException.
    /// </summary>
    [Serializable()]
    public class InsertDatabaseException : System.Exception
    {
        public InsertDatabaseException() : base() { }
        public InsertDatabaseException(string message) : base(message) { }
        /// <summary>
        /// Keeps the original database error as InnerException.
        /// </summary>
        public InsertDatabaseException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected InsertDatabaseException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
