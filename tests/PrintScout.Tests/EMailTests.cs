/*
 * Runs the client engine end to end over mail. The constructor makes sure SMTP on port 25 and POP3
 * on port 110 answer on loopback, opens a fresh database copy in a temp folder, points the shared
 * Configurations instance at those servers, and empties both the client and server mailboxes. Each
 * test then adjusts that shared configuration, may seed mail with ToMailbox or start the server
 * program from stubs, and calls RunClient. RunClient runs the engine until a condition over the
 * logs table (Count) or the server's captured output (Printed) holds, or about 60 seconds pass.
 * Mailbox then counts what is left, and Dispose kills the server process and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Guardian.Shared;
using OpenPOP.POP3;
using PrintScout.Communication;
using PrintScout.Communication.Pop;
using PrintScoutClient;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// The client engine with CommunicationMethod EMail, through exim4 (SMTP 127.0.0.1:25) and dovecot
    /// (POP3 127.0.0.1:110) as set up by stubs/mail/start.sh (run here when they are not listening), and the
    /// mail side of the server stand-in (stubs/PrintScoutServer --mail), on a copy of the install database brought up to date
    /// (CollectionFixture.Open).
    /// </summary>
    public class EMailTests : IDisposable
    {
        /// <summary>
        /// Seeded subjects are built as "Token " plus this value; the first test shows that mail
        /// whose subject names another token stays in the mailbox.
        /// </summary>
        const string Token = "7-mailtest";
        /// <summary>
        /// Found once for the class by walking up from the test assembly's folder.
        /// </summary>
        static readonly string Root = FindRoot();
        /// <summary>
        /// A new folder per test instance, so no two tests share a database copy.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "mailtest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled from the output-reading thread, so every access goes through a lock on this
        /// builder, as Printed does.
        /// </summary>
        readonly StringBuilder printed = new StringBuilder();
        /// <summary>
        /// Only the first test sets this, which is why Dispose checks for null.
        /// </summary>
        Process server;

        public EMailTests()
        {
            // Connecting to both ports first means the start script runs only when one of them is
            // down, and WaitForExit holds the constructor until the script ends.
            if (!Listening(25) || !Listening(110)) Process.Start("bash", Path.Combine(Root, "stubs", "mail", "start.sh")).WaitForExit();
            CollectionFixture.Open(folder);
            Configurations c = Configurations.Get();
            c.CommunicationMethod = CommunicationMethod.EMail;
            c.Token = Token;
            // Two-second intervals let several send and receive rounds fit in RunClient's
            // 60-second window.
            c.CommunicationInterval = TimeSpan.FromSeconds(2);
            c.FastInterval = TimeSpan.FromSeconds(2);
            c.SmtpServer = c.PopServer = "127.0.0.1";
            c.SmtpPort = 25;
            c.PopPort = 110;
            // Both servers get a login, which the wrong-password test relies on being refused.
            c.SmtpRequiresAuthentication = c.PopRequiresAuthentication = true;
            c.SmtpUserName = c.PopUserName = "mailclient";
            c.SmtpPassword = c.PopPassword = "clientpass";
            c.SmtpEmailFrom = "mailclient@localhost";
            c.SmtpEmailTo = "mailserver@localhost";
            // With clear set, every message is deleted so each test starts with empty boxes; the
            // count is ignored.
            Mailbox("mailclient", "clientpass", true);
            Mailbox("mailserver", "serverpass", true);
        }

        public void Dispose()
        {
            // The first test already kills the server after RunClient, so the HasExited check
            // avoids a second Kill.
            if (server != null && !server.HasExited) server.Kill();
            // Errors are swallowed so a file still held open cannot fail the test at cleanup.
            try { Directory.Delete(folder, true); } catch { }
        }

        [Fact]
        public void OrdersAndReportsTravelThroughOneSharedMailboxAndTheOtherSidesMailStays()
        {
            Configurations c = Configurations.Get();
            // The client now reads the server's mailbox, so both sides share mailserver for
            // incoming mail.
            c.PopUserName = "mailserver";
            c.PopPassword = "serverpass";
            c.SmtpEmailTo = "mailserver@localhost";
            // Mail for another token, which must still be there at the end.
            ToMailbox("mailserver@localhost", "Token 8-other", "not for this client");
            // A log row the client must report; its Notes show up in the server's printed output.
            Log.SaveLog("mailtest report", LogCodes.Information);
            string orders = Path.Combine(folder, "orders.txt");
            // The server program reads orders from this file; applying this one sets parameter
            // MailTest to ok in the client.
            File.WriteAllText(orders, "SaveConfigurationMessage ParameterName=MailTest ParameterValue=ok\n");
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" --orders \"{1}\" --mail --mail-token {2} --mail-interval 1 --mail-to mailserver@localhost",
                Path.Combine(Root, "stubs", "PrintScoutServer", "bin", "PrintScoutServer.exe"), orders, Token));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            server = Process.Start(info);
            // The handler is attached before BeginOutputReadLine, so no line is missed.
            server.OutputDataReceived += (s, e) => { lock (printed) printed.AppendLine(e.Data); };
            server.BeginOutputReadLine();

            // Waits for both directions: the order reached the client and the log reached the
            // server.
            RunClient(() => Configurations.Get().GetParameterValue("MailTest", "") == "ok" && Printed.Contains("Notes=\"mailtest report\""));
            server.Kill();
            Assert.Matches("LogMessage .*SourceToken=" + Token, Printed);
            // each side leaves the mail that holds no pack of the other
            Assert.Equal(0, Count("notes LIKE 'Erro ao ler e-mail%'"));
            Assert.DoesNotContain("Erro no e-mail", Printed);
            // The subject filter picks out only the foreign message, and clear false leaves it in
            // place.
            Assert.Equal(1, Mailbox("mailserver", "serverpass", false, "Token 8-other"));
        }

        [Fact]
        public void WrongSavedPasswordsAreRefusedByBothServers()
        {
            Configurations.Get().SmtpPassword = "wrong";
            Configurations.Get().PopPassword = "wrong";
            // Both passwords are wrong, so this waits until a send error and a POP authentication
            // error are both logged.
            RunClient(() => Count("notes LIKE 'Erro ao criar/enviar mensagem: %'") > 0 && Count("notes LIKE 'Erro ao receber e-mails: Error on authenticate%'") > 0);
            // Nothing the client tried to send reached the server mailbox.
            Assert.Equal(0, Mailbox("mailserver", "serverpass", false));
        }

        [Fact]
        public void BadPackAndSmtpDownAreLoggedAndTriedAgain()
        {
            // Only the client's SMTP port changes, so its sends fail while the mail below still
            // goes out through port 25.
            Configurations.Get().SmtpPort = 1;
            // a blind copy (no To) is read past, and stays for it holds no pack
            using (SmtpClient smtp = new SmtpClient("127.0.0.1", 25))
            {
                // The message has only a Bcc recipient and no To header.
                MailMessage blind = new MailMessage();
                blind.From = new MailAddress("mailserver@localhost");
                blind.Bcc.Add("mailclient@localhost");
                blind.Subject = "Token " + Token + " blind";
                blind.Body = "sem pacote";
                smtp.Send(blind);
            }
            // A body between the pack markers that the client fails to unpack.
            ToMailbox("mailclient@localhost", "Token " + Token, "=====PACOTE-SERVIDOR=====\r\nAAAA\r\n=====PACOTE-SERVIDOR=====\r\n");
            // Two send errors show the client tried again on a later round, by which time the
            // seeded mail has been read.
            RunClient(() => Count("notes LIKE 'Erro ao criar/enviar mensagem: %'") >= 2);
            // The bad pack is logged once, not on every round, with the mail subject in the note.
            Assert.Equal(1, Count("notes LIKE 'Erro ao ler e-mail \"Token " + Token + "\"%Erro ao desempacotar mensagens%'"));
            // Of the two seeded messages, only one is left, and the next line shows it is the
            // blind copy.
            Assert.Equal(1, Mailbox("mailclient", "clientpass", false));
            Assert.Equal(1, Mailbox("mailclient", "clientpass", false, "blind"));
        }

        [Fact]
        public void PopTestPassesOrSaysWhatFailed()
        {
            // With the right password, Test returns without throwing.
            new OpenPopEMailReceiver("127.0.0.1", 110, true, "mailclient", "clientpass").Test();
            Exception e = Assert.ThrowsAny<Exception>(() => new OpenPopEMailReceiver("127.0.0.1", 110, true, "mailclient", "wrong").Test());
            Assert.Equal("Usuário ou senha inválidos.", e.Message);
        }

        static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(EMailTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        static bool Listening(int port)
        {
            // A completed connect means something is listening; the using closes it at once.
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        static void ToMailbox(string to, string subject, string body)
        {
            // Seeds mail as mailserver@localhost through port 25, independently of the client's
            // settings.
            EMail email = new EMail("127.0.0.1", 25, false, null, null, "mailserver@localhost", 60000);
            email.To = to;
            email.Subject = subject;
            email.Body = body;
            email.Send();
        }

        /// <summary>
        /// Number of messages in the mailbox whose subject holds subject, after deleting them all when clear.
        /// </summary>
        static int Mailbox(string user, string password, bool clear, string subject = "")
        {
            POPClient pop = new POPClient();
            pop.Connect("127.0.0.1", 110, false);
            pop.Authenticate(user, password);
            // POP3 numbers messages from 1, so the loop runs from 1 to total.
            int count = 0, total = pop.GetMessageCount();
            for (int i = 1; i <= total; i++)
            {
                if (pop.GetMessageHeaders(i).Subject.Contains(subject)) count++;
                // Under POP3, messages marked for deletion are removed only when the session
                // closes, so later headers in this loop are still read.
                if (clear) pop.DeleteMessage(i);
            }
            pop.Disconnect();
            return count;
        }

        string Printed
        {
            // Takes a snapshot under the same lock the output handler uses.
            get { lock (printed) return printed.ToString(); }
        }

        /// <summary>
        /// Polls done up to 600 times with 100 ms sleeps, about 60 seconds plus the time done
        /// takes. Stop runs in finally, so a failed assertion still leaves no engine running into
        /// the next test.
        /// </summary>
        static void RunClient(Func<bool> done)
        {
            PrintScoutClientEngine engine = new PrintScoutClientEngine();
            engine.Start();
            try
            {
                bool ok = false;
                for (int i = 0; i < 600 && !ok; i++)
                {
                    ok = done();
                    if (!ok) Thread.Sleep(100);
                }
                Assert.True(ok);
            }
            finally
            {
                engine.Stop();
            }
        }

        static int Count(string where)
        {
            // The where text is appended to the SQL as is.
            return Convert.ToInt32(Database.Get().ExecuteScalar("SELECT COUNT(*) FROM logs WHERE " + where));
        }
    }
}
