/*
 * Exchanges packed message batches with the web service through the generated PrintScoutWebService
 * proxy. Receive keeps pulling byte packs for Token until the service returns null, unpacks each
 * pack with the shared Packer, and raises NewPack and then NewMessage per message. Send packs
 * outgoing messages into byte packages, posts each package, and raises SentSuccess for the
 * messages inside it. The proxy object is created lazily by ConfigureWebService on first use, so
 * the URL, credentials and proxy settings must be assigned before the first call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PrintScout.Messaging;
using PrintScout.Communication;
using PrintScout;

namespace PrintScoutClient.Communication
{
    public class ClientWebServiceCommunicator : Communicator
    {
        private WebService.PrintScoutWebService webService;
        private Packer packer;

        public string Url { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public bool UseProxy { get; set; }
        public bool ProxyAuto { get; set; }
        public string ProxyAddress { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public string Token { get; set; }

        public ClientWebServiceCommunicator()
            : base()
        {
            this.packer = new Packer(10240, 0f);
        }

        public override void Send(List<Message> messages)
        {
            // This public overload reports failures only through the Error event; Test uses the
            // variant that also throws.
            Send(messages, false);
        }

        /// <summary>
        /// Sends a single information LogMessage tagged with token, with throwExceptions set to
        /// true. A failure therefore raises Error and is then rethrown to the caller.
        /// </summary>
        public void Test(string token)
        {
            LogMessage message = new LogMessage();
            message.Code = LogCodes.Information;
            message.CreationDateTime = DateTime.Now;
            message.LogDateTime = DateTime.Now;
            message.Notes = "WebService Test";
            message.SourceToken = new PrintScout.Messaging.Token(token);
            List<Message> messages = new List<Message>();
            messages.Add(message);
            this.Send(messages, true);
        }

        public override void Receive()
        {
            List<Message> messages;
            try
            {
                this.ConfigureWebService();
                while (true)
                {
                    // recebe os dados

                    byte[] data = this.webService.ReceiveFromServer(Token);
                    // A null reply is the only normal exit from the loop. Any exception leaves it
                    // through the outer catch.
                    if (data == null) break;

                    // desempacota o pacote
                    try
                    {
                        List<string> messagesText;
                        messages = this.packer.Unpack(data, out messagesText);

                        // Only the text of the first unpacked message goes with the pack event, or
                        // "" when the pack held none.
                        OnNewPack(new NewPackEventArgs(messagesText.Count == 0 ? "" : messagesText[0]));
                    }
                    catch (Exception ex)
                    {
                        string error = "Erro ao desempacotar mensagens: {0}";
                        error = string.Format(error, ex.Message);
                        // The unpack error is rethrown with context. The outer catch then stops
                        // receiving and raises Error, and none of that pack's messages are
                        // dispatched.
                        throw new Exception(error, ex);
                    }

                    // chama o evento de nova mensagem
                    for (int i = 0; i < messages.Count; i++)
                    {
                        // The second argument is true only for the first message of each pack.
                        this.OnNewMessage(new NewMesssageEventArgs(messages[i], i == 0));
                    }
                }
            }
            catch (Exception ex)
            {
                string error = "Erro ao receber mensagens do WebService: {0}";
                error = string.Format(error, ex.Message);
                OnError(new PrintScoutErrorEventArgs(error, ex));
            }
        }

        public override void SendAndReceive()
        {
            try
            {
                Tracer.Do("webservice receive");
                // Receive handles its own errors, so BuildMessagesAndSend still runs after a
                // failed receive.
                this.Receive();
                Tracer.Do("webservice build&send");
                this.BuildMessagesAndSend();
            }
            catch (Exception ex)
            {
                string error = "Erro ao comunicar-se com WebService: {0}";
                error = string.Format(error, ex.Message);
                OnError(new PrintScoutErrorEventArgs(error, ex));
            }
        }

        /// <summary>
        /// Estimates the server time corrected for network delay by adding half the round trip to
        /// the time the service returned. For example, if the call starts at 10:00:00.000 local
        /// time, returns at 10:00:00.400 and the service reports 10:00:05.000, the result is
        /// 10:00:05.200. Throws when the service sets success to false.
        /// </summary>
        public DateTime GetDateTime()
        {
            this.ConfigureWebService();
            bool success;
            DateTime dateTimeWS;
            DateTime now1 = DateTime.Now;
            this.webService.GetDateTime(out dateTimeWS, out success);
            if (!success)
                throw new Exception("WebService não retornou data e hora.");
            DateTime now2 = DateTime.Now;
            TimeSpan dt = now2 - now1;
            dt = new TimeSpan(dt.Ticks / 2);
            dateTimeWS = dateTimeWS.Add(dt);
            return dateTimeWS;
        }

        private void Send(List<Message> messages, bool throwExceptions)
        {
            List<List<Message>> messagesBlocks;
            List<string> packsIds;
            try
            {
                Tracer.Do("webservice send 1");
                // se não tiver mensagens, não faz nada
                if (messages.Count == 0) return;

                this.ConfigureWebService();

                Tracer.Do("webservice send 2");
                // messagesBlocks[i] holds the messages packed into pacotes[i]. The two lists must
                // stay aligned, because SentSuccess for each package reports its block.
                List<byte[]> pacotes = this.packer.Pack2(messages, out messagesBlocks, out packsIds);
                Tracer.Do("webservice send 3 - " + pacotes.Count.ToString() + " packages");

                // The source token is taken from the first message only and used for every
                // package. If that message is not a ClientMessage, the cast throws and the send is
                // reported as an error.
                string source = ((PrintScout.Messaging.ClientMessage)messages[0]).SourceToken.ToString();
                Tracer.Do("webservice send 4 - " + source);

                for (int i = 0; i < pacotes.Count; i++)
                {
                    byte[] package = pacotes[i];

                    Tracer.Do(string.Format("webservice sending {0}/{1}", i, pacotes.Count));
                    this.webService.SendToServer(source, package);
                    Tracer.Do("sent");

                    // Raised right after each package is posted. If a later package fails, the
                    // earlier blocks have already been reported as sent.
                    this.OnSentSuccess(new SentSuccessEventArgs(messagesBlocks[i]));
                }
            }
            catch (Exception ex)
            {
                string error = "Erro ao criar/enviar mensagem para WebService: {0}";
                error = string.Format(error, ex.Message);
                this.OnError(new PrintScoutErrorEventArgs(error));
                if (throwExceptions) throw ex;
            }
        }

        private void ConfigureWebService()
        {
            // The proxy object is configured once. Later changes to Url, User or the proxy
            // properties do not reach the existing object.
            if (this.webService == null)
            {
                this.webService = new WebService.PrintScoutWebService();
                this.webService.Url = this.Url;

                if (!webService.Url.EndsWith("/"))
                {
                    this.webService.Url += "/";
                }

                this.webService.Url += "PrintScoutWebService.svc";

                if (!string.IsNullOrEmpty(User)) this.webService.Credentials = new NetworkCredential(User, Password);
                // With ProxyAuto, Proxy is left at the proxy class's default; it is neither set
                // nor cleared.
                if (ProxyAuto) return;
                // When UseProxy is false, Proxy is set to null so requests go out directly.
                if (UseProxy)
                {
                    WebProxy proxy = new WebProxy(this.ProxyAddress, this.ProxyPort);
                    this.webService.Proxy = proxy;
                    if (!string.IsNullOrEmpty(ProxyUser))
                    {
                        proxy.Credentials = new NetworkCredential(this.ProxyUser, this.ProxyPassword);
                    }
                }
                else
                    this.webService.Proxy = null;
            }
        }
    }
}
