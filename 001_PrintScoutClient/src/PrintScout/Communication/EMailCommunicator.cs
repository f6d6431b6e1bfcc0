using System;
using System.Collections.Generic;
using PrintScout.Communication.Pop;
using PrintScout.Messaging;

namespace PrintScout.Communication
{
    /// <summary>
    /// Comunicação por e-mail: cada pacote vai num e-mail (SMTP), em Base64 no corpo, entre dois
    /// delimitadores, e os pacotes do outro lado são lidos da caixa POP3. Cliente e servidor usam
    /// delimitadores diferentes (serverBodyDelimiter, clientBodyDelimiter), de modo que cada lado só
    /// lê os pacotes do outro.
    /// </summary>
    public abstract class EMailCommunicator : Communicator
    {
        /// <summary>
        /// Delimita o pacote no corpo dos e-mails que o servidor envia.
        /// </summary>
        protected readonly string serverBodyDelimiter = "=====PACOTE-SERVIDOR=====";
        /// <summary>
        /// Delimita o pacote no corpo dos e-mails que o cliente envia.
        /// </summary>
        protected readonly string clientBodyDelimiter = "=====PACOTE-CLIENTE=====";
        /// <summary>
        /// Tamanho dos pacotes: Configurations.MaxPackSize e EstimatedCompressionLevel.
        /// </summary>
        protected Packer packer;
        private bool deleteReadEMails;

        public string PopServer { get; set; }
        public int PopPort { get; set; }
        public bool PopRequiresAuthentication { get; set; }
        public string PopUserName { get; set; }
        public string PopPassword { get; set; }
        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; }
        public bool SmtpRequiresAuthentication { get; set; }
        public string SmtpUserName { get; set; }
        public string SmtpPassword { get; set; }
        public string SmtpEmailFrom { get; set; }
        public string SmtpEmailTo { get; set; }
        /// <summary>
        /// Tempo máximo de envio de um e-mail, em milissegundos.
        /// </summary>
        public int SmtpTimeout { get; set; }

        /// <summary>
        /// Delimitador dos pacotes lidos.
        /// </summary>
        protected abstract string ReceiveBodyDelimiter { get; }
        /// <summary>
        /// Delimitador dos pacotes enviados.
        /// </summary>
        protected abstract string SendBodyDelimiter { get; }
        /// <summary>
        /// Só os e-mails cujo assunto contém este texto são lidos; vazio lê todos.
        /// </summary>
        public virtual string SubjectFilter { get; set; }

        /// <summary>
        /// deleteReadEMails: apaga da caixa POP3 cada e-mail lido que traz um pacote entre
        /// ReceiveBodyDelimiter (mesmo que o pacote não possa ser lido, para não repetir o erro a cada
        /// ciclo). Um e-mail sem esse pacote é do outro lado (caixa compartilhada) e fica na caixa.
        /// </summary>
        public EMailCommunicator(bool deleteReadEMails)
            : base()
        {
            this.deleteReadEMails = deleteReadEMails;
            this.packer = new Packer();
        }

        /// <summary>
        /// E-mail pronto para envio pelo servidor SMTP configurado, com o remetente SmtpEmailFrom.
        /// </summary>
        protected EMail CreateEmail()
        {
            return new EMail(SmtpServer, SmtpPort, SmtpRequiresAuthentication, SmtpUserName, SmtpPassword, SmtpEmailFrom, SmtpTimeout);
        }

        /// <summary>
        /// Corpo do e-mail: o pacote em Base64 entre dois SendBodyDelimiter.
        /// </summary>
        protected string MakeBody(byte[] pack)
        {
            return SendBodyDelimiter + "\r\n" + Convert.ToBase64String(pack, Base64FormattingOptions.InsertLineBreaks) + "\r\n" + SendBodyDelimiter + "\r\n";
        }

        /// <summary>
        /// Assunto dos e-mails de/para um token; contém o texto do token, que é o SubjectFilter do cliente.
        /// </summary>
        protected string MakeSubjectFromToken(Token token)
        {
            return string.Format("Token {0}", token);
        }

        /// <summary>
        /// Lê a caixa POP3: cada e-mail aceito pelo SubjectFilter tem o seu pacote desempacotado e as
        /// suas mensagens entregues por OnNewMessage. Erros são informados por OnError.
        /// </summary>
        public override void Receive()
        {
            OpenPopEMailReceiver receiver = new OpenPopEMailReceiver(PopServer, PopPort, PopRequiresAuthentication, PopUserName, PopPassword);
            receiver.SubjectFilter = this.SubjectFilter;
            receiver.Received += new EventHandler<EMailReceiverReceivedEventArgs>(receiver_Received);
            receiver.Error += new EventHandler<EMailReceiverErrorEventArgs>(receiver_Error);
            receiver.Receive();
        }

        void receiver_Error(object sender, EMailReceiverErrorEventArgs e)
        {
            string error = "Erro ao receber e-mails: {0}";
            error = string.Format(error, e.Message);
            OnError(new PrintScoutErrorEventArgs(error, e.Exception));
        }

        void receiver_Received(object sender, EMailReceiverReceivedEventArgs e)
        {
            // sem pacote deste lado: e-mail do outro lado, não é lido nem apagado
            string pack = FindPack(e.ReceivedEMail.Bodies);
            if (pack == null) return;
            try
            {
                byte[] data = Convert.FromBase64String(pack);
                List<Message> messages;
                try
                {
                    List<string> messagesText;
                    messages = this.packer.Unpack(data, out messagesText);
                    OnNewPack(new NewPackEventArgs(messagesText.Count == 0 ? "" : messagesText[0]));
                }
                catch (Exception ex)
                {
                    string error = "Erro ao desempacotar mensagens: {0}";
                    error = string.Format(error, ex.Message);
                    throw new Exception(error, ex);
                }

                for (int i = 0; i < messages.Count; i++)
                {
                    this.OnNewMessage(new NewMesssageEventArgs(messages[i], i == 0));
                }
            }
            catch (Exception ex)
            {
                string error = "Erro ao ler e-mail \"{0}\" de {1}: {2}";
                error = string.Format(error, e.ReceivedEMail.Subject, e.ReceivedEMail.From, ex.Message);
                OnError(new PrintScoutErrorEventArgs(error, ex));
            }

            if (deleteReadEMails)
            {
                try
                {
                    e.Receiver.Delete(e.MessageId);
                }
                catch (DeleteEmailException ex)
                {
                    OnError(new PrintScoutErrorEventArgs(ex.Message, ex));
                }
            }
        }

        /// <summary>
        /// O pacote (Base64) do primeiro corpo que o tem entre dois ReceiveBodyDelimiter; null se nenhum o tem.
        /// </summary>
        private string FindPack(string[] bodies)
        {
            foreach (string body in bodies)
            {
                int begin = body.IndexOf(ReceiveBodyDelimiter);
                if (begin < 0) continue;
                begin += ReceiveBodyDelimiter.Length;
                int end = body.IndexOf(ReceiveBodyDelimiter, begin);
                if (end < 0) continue;
                return body.Substring(begin, end - begin);
            }
            return null;
        }
    }
}
