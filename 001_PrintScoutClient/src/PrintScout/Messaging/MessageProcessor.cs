using Guardian.Shared;

namespace PrintScout.Messaging
{
	/// <summary>
	/// Base for processors of received messages. Subclasses work on the database passed to the
	/// constructor.
	/// </summary>
	internal abstract class MessageProcessor
	{
		/// <summary>
		/// The database
		/// </summary>
		protected Database database;
		
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="database">Database.</param>
		public MessageProcessor(Database database)
		{
			this.database = database;
		}
		
		/// <summary>
		/// Processa uma mensagem.
		/// </summary>
		/// <param name="message">Mensagem.</param>
		public abstract void ProcessMessage(Message message);
	}
}
