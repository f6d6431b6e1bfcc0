using System;

namespace PrintScoutClient
{
    /// <summary>
    /// Raised when a row cannot be deleted; the original database error is kept as InnerException.
    /// </summary>
    [Serializable()]
    public class DeleteDatabaseException : System.Exception
    {
        public DeleteDatabaseException() : base() { }
        public DeleteDatabaseException(string message) : base(message) { }
        public DeleteDatabaseException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected DeleteDatabaseException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
