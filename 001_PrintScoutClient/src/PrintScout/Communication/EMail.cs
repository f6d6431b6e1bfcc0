using System;
using System.Net;
using System.Net.Mail;

namespace PrintScout.Communication
{
    /// <summary>
    /// Um e-mail a enviar pelo servidor SMTP com que foi criado (EMailCommunicator.CreateEmail); o mesmo
    /// objeto pode ser enviado várias vezes, com outros destinatário, assunto e corpo.
    /// </summary>
    public class EMail
    {
        private string smtpServer;
        private int smtpPort;
        private bool smtpRequiresAuthentication;
        private string smtpUserName;
        private string smtpPassword;
        private string from;
        private int timeout;

        /// <summary>
        /// Destinatários; vários vão separados por vírgula.
        /// </summary>
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Caminhos dos arquivos anexados.
        /// </summary>
        public string[] Attachments { get; set; }

        public EMail(string smtpServer, int smtpPort, bool smtpRequiresAuthentication, string smtpUserName, string smtpPassword, string from, int timeout)
        {
            this.smtpServer = smtpServer;
            this.smtpPort = smtpPort;
            this.smtpRequiresAuthentication = smtpRequiresAuthentication;
            this.smtpUserName = smtpUserName;
            this.smtpPassword = smtpPassword;
            this.from = from;
            this.timeout = timeout;
        }

        /// <summary>
        /// Envia o e-mail; lança exceção se o servidor SMTP não o aceitar.
        /// </summary>
        public void Send()
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient smtp = new SmtpClient(this.smtpServer, this.smtpPort))
            {
                message.From = new MailAddress(this.from);
                message.To.Add(this.To);
                message.Subject = this.Subject;
                message.Body = this.Body;
                if (this.Attachments != null)
                {
                    foreach (string file in this.Attachments)
                    {
                        message.Attachments.Add(new Attachment(file));
                    }
                }
                smtp.Timeout = this.timeout;
                if (this.smtpRequiresAuthentication)
                {
                    smtp.Credentials = new NetworkCredential(this.smtpUserName, this.smtpPassword);
                }
                smtp.Send(message);
            }
        }
    }
}
