using System;
using System.Collections.Generic;
using PrintScout.Messaging;
using PrintScout.Communication;
using Guardian.Shared;

namespace PrintScoutClient.Communication
{
    /**
     * Classe que através de métodos específicos gerencia o envio de e-mails.
     * */

    public class ClientEMailCommunicator : EMailCommunicator
    {
        protected override string ReceiveBodyDelimiter
        {
            get { return serverBodyDelimiter; }
        }
        protected override string SendBodyDelimiter
        {
            get { return clientBodyDelimiter; }
        }
        private string subjectFilter;
        /// <summary>
        /// Falls back to the configured Token on first read and keeps that value, so a Token
        /// changed later is not picked up unless this is set again.
        /// </summary>
        public override string SubjectFilter
        {
            get
            {
                if (subjectFilter == null)
                {
                    // todo cliente vai aceitar mensagens do servidor cujo assunto comece assim
                    subjectFilter = PrintScout.Configurations.Get().Token;
                }
                return subjectFilter;
            }
            set { subjectFilter = value; }
        }

        public ClientEMailCommunicator()
            : base(true)
        {
        }

        /// <summary>
        /// Enviar mensagens para o servidor
        /// </summary>
        /// <param name="messages"></param>
        public override void Send(List<PrintScout.Messaging.Message> messages)
        {
            EMail email = this.CreateEmail();
            Token sourceToken = null;
            if (messages.Count > 0)
            {
                try
                {
                    sourceToken = ((ClientMessage)messages[0]).SourceToken;
                    List<string> packsIds;
                    // compacta as mensagens e retorna vários array de bytes, cada um deles representa um rar diferente, o que significa que o conteúdo de cada array deverá ser transmitido em separado
                    List<List<PrintScout.Messaging.Message>> messagesBlocks;
                    // Each returned pack is sent as a separate email; messagesBlocks[i] lists the
                    // messages carried in packs[i], and both lists keep the same order.
                    List<byte[]> packs = packer.Pack2(messages, out messagesBlocks, out packsIds);
                    int counter = 0;
                    foreach (byte[] pack in packs)
                    {
                        // The same EMail object is reused for every pack, so each field is reset
                        // before it is sent.
                        email.Attachments = new string[0];
                        email.Body = this.MakeBody(pack);
                        email.Subject = this.MakeSubjectFromToken(sourceToken);
                        email.To = this.SmtpEmailTo;
                        email.Send();
                        // Success is reported one block at a time, so if a later pack fails, the
                        // blocks already sent stay reported as sent.
                        this.OnSentSuccess(new SentSuccessEventArgs(messagesBlocks[counter]));
                        ++counter;
                    }
                }
                catch (Exception exception)
                {
                    string errorString = "Erro ao criar/enviar mensagem: {0}";
                    errorString = String.Format(errorString, exception.Message);
                    this.OnError(new PrintScout.PrintScoutErrorEventArgs(errorString));
                }
            }
        }
    }
}
