using System;

namespace PrintScout.Communication.Pop
{
    /// <summary>
    /// A message could not be deleted from the server; the cause is the inner exception.
    /// </summary>
    public class DeleteEmailException : Exception
    {
        public DeleteEmailException(Exception innerException)
            : base(string.Format("Erro ao apagar e-mail: {0}", innerException.Message), innerException)
        {
        }
    }
}
