using System;
using System.Collections.Generic;
using PrintScout.Messaging;

namespace PrintScout.Communication
{
    /// <summary>
    /// Base of the communicators (web service, e-mail): derived classes send and receive the
    /// packed messages and report received messages, sent messages and errors through the events
    /// below instead of throwing.
    /// </summary>
    public abstract class Communicator
    {
        public Communicator()
        {
        }

        /// <summary>
        /// Envia as mensagens; OnSentSuccess é chamado para cada bloco enviado.
        /// </summary>
        public abstract void Send(List<Message> messages);

        /// <summary>
        /// Recebe as mensagens pendentes; OnNewMessage é chamado para cada mensagem recebida.
        /// </summary>
        public abstract void Receive();

        /// <summary>
        /// One communication cycle: receives first, so replies to what is sent now arrive on the
        /// next cycle, then builds and sends the messages.
        /// </summary>
        public virtual void SendAndReceive()
        {
            try
            {
                this.Receive();
                this.BuildMessagesAndSend();
            }
            catch (Exception ex)
            {
                string error = "Erro ao comunicar-se com o servidor: {0}";
                error = string.Format(error, ex.Message);
                OnError(new PrintScoutErrorEventArgs(error, ex));
            }
        }

        /// <summary>
        /// Asks the SendTime handlers for the messages to send and sends them; nothing is sent
        /// when no handler sets MessagesToSend.
        /// </summary>
        public virtual void BuildMessagesAndSend()
        {
            SendTimeEventArgs e = new SendTimeEventArgs();
            OnSendTime(e);
            if (e.MessagesToSend != null)
            {
                this.Send(e.MessagesToSend);
            }
        }

        public event EventHandler<PrintScoutErrorEventArgs> Error;
        protected virtual void OnError(PrintScoutErrorEventArgs e)
        {
            if (this.Error != null) this.Error(this, e);
        }

        public event EventHandler<NewMesssageEventArgs> NewMessage;
        protected virtual void OnNewMessage(NewMesssageEventArgs e)
        {
            if (this.NewMessage != null) this.NewMessage(this, e);
        }

        public event EventHandler<SendTimeEventArgs> SendTime;
        protected virtual void OnSendTime(SendTimeEventArgs e)
        {
            if (this.SendTime != null) this.SendTime(this, e);
        }

        public event EventHandler<SentSuccessEventArgs> SentSuccess;
        protected virtual void OnSentSuccess(SentSuccessEventArgs e)
        {
            if (this.SentSuccess != null) this.SentSuccess(this, e);
        }

        /// <summary>
        /// Raised once per received pack with the text of its first message.
        /// </summary>
        public event EventHandler<NewPackEventArgs> NewPack;
        protected virtual void OnNewPack(NewPackEventArgs e)
        {
            if (this.NewPack != null) this.NewPack(this, e);
        }
    }
}
