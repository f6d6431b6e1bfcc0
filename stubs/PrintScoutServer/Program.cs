// Stand-in for the maker's central server (its web service and its mail reader/writer). It links the
// project's own message classes and Packer, built as assembly "PrintScoutServer" (what the client's
// Configurations.DestinationAssemblyName names), and packs its orders for assembly "PrintScoutClient".
//
// Usage: mono PrintScoutServer.exe --orders <file> [--http <prefix, e.g. http://127.0.0.1:8090/>] [--mail ...]
//
// Orders file: one server message per line, the type name (PrintScout.Messaging) and Property=Value pairs;
// a value with spaces goes in double quotes; string[] values are separated by '|'; byte[] values are
// Base64 or @path of a file. Blank lines and lines starting with '#' are skipped. Example:
//   SaveEquipmentMessage2 IdEquipment=5 IpAddress=127.0.0.1 IdTemplate=1 IsUsb=False
//   SaveConfigurationMessage ParameterName=CommunicationInterval ParameterValue=00:01:00
// The next client that asks takes every order of the file (TargetToken = its token) and the file is
// emptied; the orders taken are appended to <file>.sent.
// Every client message received is printed on standard output, one line each: the type name and every
// property as Property=Value (the same syntax as the orders file).
//
// Hooks for the two sides (other files of this folder):
//   static List<byte[]> ServerCore.TakeOrders(Token token)   packed orders for that client (each pack
//                                                            fits 10240 bytes); empty list when none
//   static List<Message> ServerCore.Received(byte[] pack)    unpacks a client pack, prints its messages
//                                                            and returns them
//   static void ServerCore.Print(Message message)            prints one message line
//   WebServiceServer.cs implements:  partial class Program { static partial void StartWebService(string prefix); }
//   EMailServer.cs implements:       partial class Program { static partial void StartEMail(string[] args); }
// Both are called from Main (--http <prefix>; --mail, with all the command-line arguments so that the mail
// side reads its own options) and must return once their listener/poller thread runs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PrintScout.Communication;
using PrintScout.Messaging;

namespace PrintScoutServer
{
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            string prefix = null;
            bool mail = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--orders" && i + 1 < args.Length) ServerCore.OrdersFile = args[++i];
                else if (args[i] == "--http" && i + 1 < args.Length) prefix = args[++i];
                else if (args[i] == "--mail") mail = true;
            }
            if (ServerCore.OrdersFile == null || (prefix == null && !mail))
            {
                Console.Error.WriteLine("Uso: PrintScoutServer.exe --orders <arquivo> [--http <prefixo>] [--mail ...]");
                return 1;
            }

            if (prefix != null) StartWebService(prefix);
            if (mail) StartEMail(args);
            Console.WriteLine(string.Format("Servidor pronto; ordens em {0}", ServerCore.OrdersFile));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static partial void StartWebService(string prefix);

        static partial void StartEMail(string[] args);
    }

    /// <summary>
    /// Ordens do arquivo para os clientes e impressão das mensagens dos clientes.
    /// </summary>
    public static class ServerCore
    {
        private static readonly object syncRoot = new object();
        private static readonly Regex pair = new Regex("(\\w+)=(\"([^\"]*)\"|\\S*)");

        /// <summary>
        /// Arquivo de ordens (--orders).
        /// </summary>
        public static string OrdersFile { get; set; }

        /// <summary>
        /// Lê as ordens do arquivo, endereça-as ao token, esvazia o arquivo e devolve os pacotes.
        /// </summary>
        public static List<byte[]> TakeOrders(Token token)
        {
            List<Message> orders = new List<Message>();
            lock (syncRoot)
            {
                if (!File.Exists(OrdersFile)) return new List<byte[]>();
                string[] lines = File.ReadAllLines(OrdersFile);
                foreach (string line in lines)
                {
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                    ServerMessage order = ParseOrder(line);
                    order.TargetToken = token;
                    order.CreationDateTime = DateTime.Now;
                    orders.Add(order);
                }
                File.AppendAllLines(OrdersFile + ".sent", lines);
                File.WriteAllText(OrdersFile, "");
            }

            List<List<Message>> blocks;
            List<string> ids;
            List<byte[]> packs = new Packer().Pack2(orders, out blocks, out ids);
            if (packs.Count > 0)
                Console.WriteLine(string.Format("{0} ordens em {1} pacotes para {2}", orders.Count, packs.Count, token));
            return packs;
        }

        /// <summary>
        /// Desempacota um pacote de um cliente e imprime as suas mensagens.
        /// </summary>
        public static List<Message> Received(byte[] pack)
        {
            List<string> texts;
            List<Message> messages = new Packer().Unpack(pack, out texts);
            foreach (Message message in messages)
            {
                Print(message);
            }
            return messages;
        }

        /// <summary>
        /// Imprime uma linha com o tipo e todas as propriedades da mensagem.
        /// </summary>
        public static void Print(Message message)
        {
            StringBuilder line = new StringBuilder(message.GetType().Name);
            foreach (PropertyInfo property in message.GetType().GetProperties())
            {
                line.Append(' ').Append(property.Name).Append('=').Append(Format(property.GetValue(message, null)));
            }
            lock (syncRoot)
            {
                Console.WriteLine(line.ToString());
            }
        }

        /// <summary>
        /// Monta uma ordem de uma linha do arquivo: nome do tipo e pares Propriedade=Valor.
        /// </summary>
        public static ServerMessage ParseOrder(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string typeName = space < 0 ? line : line.Substring(0, space);
            Type type = typeof(Message).Assembly.GetType("PrintScout.Messaging." + typeName);
            if (type == null || !typeof(ServerMessage).IsAssignableFrom(type))
                throw new ArgumentException(string.Format("Tipo de ordem desconhecido: {0}", typeName));
            ServerMessage order = (ServerMessage)Activator.CreateInstance(type, true);
            if (space < 0) return order;

            foreach (Match match in pair.Matches(line.Substring(space)))
            {
                string name = match.Groups[1].Value;
                string value = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[2].Value;
                PropertyInfo property = type.GetProperty(name);
                if (property == null)
                    throw new ArgumentException(string.Format("{0} não tem a propriedade {1}", typeName, name));
                property.SetValue(order, Parse(property.PropertyType, value), null);
            }
            return order;
        }

        private static object Parse(Type type, string value)
        {
            if (type == typeof(Token)) return new Token(value);
            if (type == typeof(string[])) return value.Split('|');
            if (type == typeof(byte[]))
                return value.StartsWith("@") ? File.ReadAllBytes(value.Substring(1)) : Convert.FromBase64String(value);
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        private static string Format(object value)
        {
            string text;
            if (value == null) return "";
            if (value is byte[]) text = Convert.ToBase64String((byte[])value);
            else if (value is string[]) text = string.Join("|", (string[])value);
            else if (value is DateTime) text = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            else text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            text = text.Replace("\r", "\\r").Replace("\n", "\\n");
            return text.IndexOfAny(new char[] { ' ', '"', '\t' }) < 0 ? text : "\"" + text + "\"";
        }
    }
}
