using System;

namespace PrintScoutClient {

    /// <summary>
    /// Serializable relies on the protected SerializationInfo constructor below; without it,
    /// deserializing this exception throws instead of restoring its message and inner exception.
    /// </summary>
    [Serializable]
    public class ReadDatabaseException : Exception {

        //Create a new ReadDatabaseException.
        public ReadDatabaseException() {

        }

        //Create a new ReadDatabaseException with the specified error message.
        public ReadDatabaseException(string message) : base(message) {

        }

        //Create a new ReadDatabaseException with the specified error message and inner exception.
        public ReadDatabaseException(string message, Exception inner) : base(message, inner) {

        }

        //Create a new ReadDatabaseException during deserialization of a ReadDatabaseException.
        protected ReadDatabaseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {

        }

    }

}
