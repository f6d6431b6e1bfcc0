// Stand-in for the central server's mail side: it reads the clients' mail from the server's mailbox by
// POP3 and sends the orders of the orders file by SMTP to the client's mailbox, through the project's own
// EMailCommunicator (a server subclass: it reads the packs between the client's delimiter and writes its
// own between the server's), so the mails are exactly what the client reads and writes.
// Options (with --mail; defaults fit stubs/mail/start.sh):
//   --mail-host <host>          SMTP and POP3 server (127.0.0.1)
//   --mail-smtp-port <port>     SMTP port (25)          --mail-pop-port <port>   POP3 port (110)
//   --mail-user <user>          login of the server's mailbox, POP3 and SMTP (mailserver)
//   --mail-password <password>  its password (serverpass)
//   --mail-from <address>       sender of the orders (mailserver@localhost)
//   --mail-to <address>         the client's mailbox (mailclient@localhost)
//   --mail-token <token>        a client to send orders to before it writes (more than one allowed);
//                               every client whose mail is read is added
//   --mail-interval <seconds>   time between two cycles (10)
// Each cycle reads (and deletes) the clients' mail of the server's mailbox (mail without a client's pack is
// left there, so the mailbox may be shared with a client), prints the messages, then mails the orders of the
// file to the known clients.
using System;
using System.Collections.Generic;
using System.Threading;
using PrintScout.Communication;
using PrintScout.Messaging;

namespace PrintScoutServer
{
    public static partial class Program
    {
        static partial void StartEMail(string[] args)
        {
            EMailServer server = new EMailServer();
            string host = "127.0.0.1";
            int smtpPort = 25, popPort = 110, interval = 10;
            string user = "mailserver", password = "serverpass";
            server.SmtpEmailFrom = "mailserver@localhost";
            server.SmtpEmailTo = "mailclient@localhost";
            for (int i = 0; i < args.Length - 1; i++)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--mail-host": host = value; break;
                    case "--mail-smtp-port": smtpPort = int.Parse(value); break;
                    case "--mail-pop-port": popPort = int.Parse(value); break;
                    case "--mail-user": user = value; break;
                    case "--mail-password": password = value; break;
                    case "--mail-from": server.SmtpEmailFrom = value; break;
                    case "--mail-to": server.SmtpEmailTo = value; break;
                    case "--mail-token": server.AddClient(value); break;
                    case "--mail-interval": interval = int.Parse(value); break;
                }
            }
            server.SmtpServer = server.PopServer = host;
            server.SmtpPort = smtpPort;
            server.PopPort = popPort;
            server.SmtpRequiresAuthentication = server.PopRequiresAuthentication = true;
            server.SmtpUserName = server.PopUserName = user;
            server.SmtpPassword = server.PopPassword = password;
            server.SmtpTimeout = 60 * 1000;
            server.Start(TimeSpan.FromSeconds(interval));
            Console.WriteLine(string.Format("E-mail: lendo {0}@{1}:{2}, ordens para {3} por {1}:{4}", user, host, popPort, server.SmtpEmailTo, smtpPort));
        }
    }

    public class EMailServer : EMailCommunicator
    {
        private List<string> clients = new List<string>();

        protected override string ReceiveBodyDelimiter
        {
            get { return clientBodyDelimiter; }
        }
        protected override string SendBodyDelimiter
        {
            get { return serverBodyDelimiter; }
        }

        public EMailServer()
            : base(true)
        {
            this.NewMessage += new EventHandler<NewMesssageEventArgs>(EMailServer_NewMessage);
            this.Error += new EventHandler<PrintScout.PrintScoutErrorEventArgs>(EMailServer_Error);
        }

        /// <summary>
        /// Token de um cliente a quem enviar as ordens.
        /// </summary>
        public void AddClient(string token)
        {
            lock (clients)
            {
                if (!clients.Contains(token)) clients.Add(token);
            }
        }

        public void Start(TimeSpan interval)
        {
            Thread thread = new Thread(delegate ()
            {
                while (true)
                {
                    this.Receive();
                    this.SendOrders();
                    Thread.Sleep(interval);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Envia mensagens ao cliente do TargetToken da primeira, um e-mail por pacote.
        /// </summary>
        public override void Send(List<Message> messages)
        {
            List<List<Message>> blocks;
            List<string> ids;
            Token target = ((ServerMessage)messages[0]).TargetToken;
            foreach (byte[] pack in this.packer.Pack2(messages, out blocks, out ids))
            {
                this.SendPack(target, pack);
            }
        }

        private void SendOrders()
        {
            string[] tokens;
            // the mail side asks every cycle: nothing to do while the orders file is empty
            System.IO.FileInfo file = new System.IO.FileInfo(ServerCore.OrdersFile);
            if (!file.Exists || file.Length == 0) return;
            lock (clients)
            {
                tokens = clients.ToArray();
            }
            foreach (string token in tokens)
            {
                try
                {
                    foreach (byte[] pack in ServerCore.TakeOrders(new Token(token)))
                    {
                        this.SendPack(new Token(token), pack);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("Erro ao enviar ordens por e-mail para {0}: {1}", token, ex.Message));
                }
            }
        }

        private void SendPack(Token token, byte[] pack)
        {
            EMail email = this.CreateEmail();
            email.To = this.SmtpEmailTo;
            email.Subject = this.MakeSubjectFromToken(token);
            email.Body = this.MakeBody(pack);
            email.Send();
            Console.WriteLine(string.Format("Pacote de {0} bytes enviado por e-mail a {1} ({2})", pack.Length, this.SmtpEmailTo, token));
        }

        void EMailServer_NewMessage(object sender, NewMesssageEventArgs e)
        {
            ServerCore.Print(e.Message);
            ClientMessage message = e.Message as ClientMessage;
            if (message != null && message.SourceToken != null) AddClient(message.SourceToken.ToString());
        }

        void EMailServer_Error(object sender, PrintScout.PrintScoutErrorEventArgs e)
        {
            Console.WriteLine(string.Format("Erro no e-mail: {0}", e.Message));
        }
    }
}
