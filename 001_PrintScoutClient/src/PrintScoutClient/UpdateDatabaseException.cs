using System;

namespace PrintScoutClient
{
    /// <summary>
    /// Raised when a row cannot be updated; the original database error is kept as InnerException.
    /// </summary>
    [Serializable()]
    public class UpdateDatabaseException : System.Exception
    {
        public UpdateDatabaseException() : base() { }
        public UpdateDatabaseException(string message) : base(message) { }
        public UpdateDatabaseException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected UpdateDatabaseException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
