/*
 * Holds one e-mail read from a POP server: sender, recipient, subject, its body parts and the raw
 * text the server sent. The constructor fills all five fields, and every property can be replaced
 * afterwards. Nothing is checked, so null or empty values are kept exactly as given. Bodies stores
 * the array reference it receives, so changes the caller later makes to that array show up here.
 */
namespace PrintScout.Communication.Pop
{
    public class ReceivedEMail
    {
        private string from;
        public string From
        {
            get { return this.from; }
            set { this.from = value; }
        }
        private string to;
        public string To
        {
            get { return this.to; }
            set { this.to = value; }
        }
        private string subject;
        public string Subject
        {
            get { return this.subject; }
            set { this.subject = value; }
        }
        // O e-mail pode vir com vários campos "body"
        private string[] bodies;
        public string[] Bodies
        {
            get { return this.bodies; }
            set { this.bodies = value; }
        }
        // o conteúdo "cru" enviado pelo servidor de e-mails
        private string rawContent;
        public string RawContent
        {
            get { return this.rawContent; }
            set { this.rawContent = value; }
        }

        public ReceivedEMail(string from, string to, string subject, string[] bodies, string rawContent)
        {
            this.from = from;
            this.to = to;
            this.subject = subject;
            this.bodies = bodies;
            this.rawContent = rawContent;
        }
    }
}
