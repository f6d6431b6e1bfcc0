using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Base de todas as mensagens trocadas entre cliente e servidor.
    /// </summary>
    [Serializable]
    public abstract class Message
    {
        /// <summary>
        /// Data e hora de criação da mensagem.
        /// </summary>
        public DateTime CreationDateTime { get; set; }

        public Message()
        {
        }

        /// <summary>
        /// Serializa a mensagem, com os tipos PrintScout.* nomeados no assembly de destino, para
        /// que o outro lado a desserialize com as suas próprias classes.
        /// </summary>
        /// <param name="destinationAssemblyName">Assembly que vai ler a mensagem.</param>
        public byte[] Serialize(string destinationAssemblyName)
        {
            return Serialize(this, destinationAssemblyName);
        }

        /// <summary>
        /// Serializa qualquer grafo de objetos (mensagem ou lista de mensagens) para o assembly de
        /// destino.
        /// </summary>
        internal static byte[] Serialize(object graph, string destinationAssemblyName)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new MessageBinder(destinationAssemblyName);
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, graph);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Desserializa o que o outro lado serializou, ligando os tipos PrintScout.* a este
        /// assembly.
        /// </summary>
        internal static object Deserialize(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new MessageBinder(null);
            return formatter.Deserialize(stream);
        }

        /// <summary>
        /// Troca o assembly dos tipos PrintScout.*: ao serializar, para o de destino; ao
        /// desserializar, para o assembly local.
        /// </summary>
        private class MessageBinder : SerializationBinder
        {
            private string destinationAssemblyName;

            public MessageBinder(string destinationAssemblyName)
            {
                this.destinationAssemblyName = destinationAssemblyName;
            }

            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = null;
                if (serializedType.Assembly == typeof(Message).Assembly && serializedType.FullName.StartsWith("PrintScout."))
                {
                    assemblyName = destinationAssemblyName;
                    typeName = serializedType.FullName;
                }
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName.StartsWith("PrintScout."))
                {
                    return typeof(Message).Assembly.GetType(typeName, true);
                }
                return null;
            }
        }
    }
}
