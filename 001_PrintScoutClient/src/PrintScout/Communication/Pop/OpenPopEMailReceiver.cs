/*
 * Fetches mail from a POP3 server with the OpenPOP client and hands each message whose subject
 * matches SubjectFilter to Received subscribers. Receive connects, authenticates when
 * Authenticated is true, reads the message count and walks the messages by number. Each failure is
 * reported through the Error event rather than thrown. AbortReceive sets a flag that Receive
 * checks between stages and before each message. Test runs the same connect, authenticate and
 * count steps but throws readable exceptions. Delete works on the popClient of the last Receive or
 * Test, so a Delete from a Received handler reaches the still-open connection.
 */
using System;
using OpenPOP.POP3;

namespace PrintScout.Communication.Pop
{
    public class OpenPopEMailReceiver : EMailReceiver
    {
        private POPClient popClient;
        /// <summary>
        /// volatile so that a write from another thread through AbortReceive is seen by the
        /// receiving loop without delay.
        /// </summary>
        private volatile bool abortReceive;

        public OpenPopEMailReceiver(string address, int port, bool authenticated, string userName, string password)
            : base(address, port, authenticated, userName, password)
        { }

        public override void Receive()
        {
            try
            {
                try
                {
                    // Clearing the flag here means an abort requested before Receive starts has no
                    // effect.
                    this.abortReceive = false;
                    this.popClient = new POPClient();
                    this.popClient.Connect(this.Address, this.Port, false);
                }
                catch (Exception ex)
                {
                    this.OnError(new EMailReceiverErrorEventArgs("Error on connect: " + ex.Message, ex));
                    return;
                }
                try
                {
                    // An abort found between stages disconnects quietly and returns without
                    // raising Error.
                    if (this.abortReceive) { try { this.popClient.Disconnect(); } catch { } return; }
                    if (this.Authenticated)
                    {
                        this.popClient.Authenticate(this.UserName, this.Password);
                    }
                }
                catch (Exception ex)
                {
                    // Every failing stage disconnects before reporting, so no failure leaves the
                    // connection open. The event gets a stage-specific text plus the original
                    // exception.
                    try { this.popClient.Disconnect(); } catch { }
                    this.OnError(new EMailReceiverErrorEventArgs("Error on authenticate: " + ex.Message, ex));
                    return;
                }
                int messageCount;
                try
                {
                    if (this.abortReceive) { try { this.popClient.Disconnect(); } catch { } return; }
                    messageCount = popClient.GetMessageCount();
                }
                catch (Exception ex)
                {
                    try { this.popClient.Disconnect(); } catch { }
                    this.OnError(new EMailReceiverErrorEventArgs("Error on get message count: " + ex.Message, ex));
                    return;
                }

                // POP3 message numbers start at 1, so i runs from 1 to messageCount. With a count
                // of 0 the loop body never runs.
                for (int i = 1; i <= messageCount; i++)
                {
                    // Leaving here still runs the final Disconnect.
                    if (this.abortReceive) break;

                    // Headers are fetched first so the subject filter can reject a message before
                    // the full message is downloaded. The filter is a case-insensitive substring
                    // test: the filter "invoice" accepts the subject "Re: INVOICE 12".
                    OpenPOP.MIME.Header.MessageHeader header = null;
                    OpenPOP.MIME.Message message = null;
                    try
                    {
                        header = this.popClient.GetMessageHeaders(i);
                    }
                    catch
                    {
                        // A message whose headers cannot be read is skipped without an Error
                        // event.
                        continue;
                    }
                    // se não tiver filtro, ou conter o filtro 
                    if (string.IsNullOrEmpty(this.SubjectFilter) || header.Subject.ToLower().Contains(SubjectFilter.ToLower()))
                    {
                        // recebe a mensagem
                        try
                        {
                            message = this.popClient.GetMessage(i);
                            // A null message is skipped silently. A thrown error raises Error and
                            // moves on to the next message.
                            if (message == null) continue;
                        }
                        catch (Exception ex)
                        {
                            this.OnError(new EMailReceiverErrorEventArgs("Error on get message: " + ex.Message, ex));
                            continue;
                        }

                        string from = message.Headers.From.Address;
                        // Only the first To recipient is kept; a message without one (blind copy) gets "".
                        string to = message.Headers.To.Count > 0 ? message.Headers.To[0].Address : "";
                        string subject = message.Headers.Subject;
                        string[] data = message.MessageBody.ToArray();
                        string raw = message.RawMessage;

                        ReceivedEMail receivedEMail = new ReceivedEMail(from, to, subject, data, raw);
                        // i is passed along so a handler can call Delete with the same number
                        // while the connection is still open.
                        this.OnReceived(new EMailReceiverReceivedEventArgs(receivedEMail, this, i));
                    }
                }
                // desconecta
                try { this.popClient.Disconnect(); }
                catch { }
            }
            catch (Exception ex)
            {
                // Catches errors that no stage handles, such as reading the sender address, and
                // ends the whole receive with one Error event.
                this.OnError(new EMailReceiverErrorEventArgs("Error on receive: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// Only the listed OpenPOP login and server exceptions are turned into exceptions with
        /// Portuguese texts; any other exception propagates unchanged. The finally block
        /// disconnects in every case, including after success.
        /// </summary>
        public override void Test()
        {
            try
            {
                this.popClient = new POPClient();
                this.popClient.Connect(this.Address, this.Port, false);
                if (this.Authenticated)
                {
                    this.popClient.Authenticate(this.UserName, this.Password);
                }
                this.popClient.GetMessageCount();
            }
            catch (OpenPOP.POP3.InvalidLoginException)
            {
                throw new Exception("Usuário ou senha inválidos.");
            }
            catch (OpenPOP.POP3.InvalidLoginOrPasswordException)
            {
                throw new Exception("Usuário ou senha inválidos.");
            }
            catch (OpenPOP.POP3.InvalidPasswordException)
            {
                throw new Exception("Usuário ou senha inválidos.");
            }
            catch (OpenPOP.POP3.PopServerNotAvailableException)
            {
                throw new Exception("Servidor não disponível no momento.");
            }
            catch (OpenPOP.POP3.PopServerNotFoundException)
            {
                throw new Exception("Servidor não encontrado.");
            }
            catch (OpenPOP.POP3.PopServerLockException)
            {
                throw new Exception("Erro de lock.");
            }
            finally
            {
                // faz a desconexão em qualquer caso
                try { this.popClient.Disconnect(); }
                catch { }
            }

        }

        public override void AbortReceive()
        {
            // Only sets the flag. Receive stops at its next check, so a message already being
            // downloaded is still completed and delivered.
            this.abortReceive = true;
        }

        public override void Delete(int messageId)
        {
            try
            {
                // Any failure is wrapped in DeleteEmailException, so callers catch a single type.
                this.popClient.DeleteMessage(messageId);
            }
            catch (Exception ex)
            {
                throw new DeleteEmailException(ex);
            }
        }
    }
}
