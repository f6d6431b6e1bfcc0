// Stand-in for the MIME classes of the OpenPOP library (OpenPOP.MIME.Message, OpenPOP.MIME.Header.MessageHeader),
// not served here: the members PrintScout.Communication.Pop.OpenPopEMailReceiver reads, parsed by MimeKit.
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;

namespace OpenPOP.MIME
{
    public class Message
    {
        public Header.MessageHeader Headers { get; private set; }
        /// <summary>
        /// The decoded text of each text part of the message, in order.
        /// </summary>
        public List<string> MessageBody { get; private set; }
        /// <summary>
        /// The message exactly as the server sent it (bytes read as Latin-1).
        /// </summary>
        public string RawMessage { get; private set; }

        public Message(byte[] raw)
        {
            MimeMessage message = MimeMessage.Load(new MemoryStream(raw));
            Headers = new Header.MessageHeader(message.Headers);
            MessageBody = new List<string>();
            foreach (MimeEntity part in message.BodyParts)
            {
                if (part is TextPart) MessageBody.Add(((TextPart)part).Text);
            }
            RawMessage = Encoding.GetEncoding("ISO-8859-1").GetString(raw);
        }
    }
}

namespace OpenPOP.MIME.Header
{
    public class RfcMailAddress
    {
        public string Address { get; private set; }

        public RfcMailAddress(string address)
        {
            Address = address;
        }
    }

    public class MessageHeader
    {
        /// <summary>
        /// Decoded subject; empty when the message has none.
        /// </summary>
        public string Subject { get; private set; }
        public RfcMailAddress From { get; private set; }
        public List<RfcMailAddress> To { get; private set; }

        public MessageHeader(HeaderList headers)
        {
            Subject = headers[HeaderId.Subject] ?? "";
            List<RfcMailAddress> from = Addresses(headers[HeaderId.From]);
            From = from.Count > 0 ? from[0] : null;
            To = Addresses(headers[HeaderId.To]);
        }

        private static List<RfcMailAddress> Addresses(string value)
        {
            List<RfcMailAddress> list = new List<RfcMailAddress>();
            InternetAddressList addresses;
            if (value != null && InternetAddressList.TryParse(value, out addresses))
            {
                foreach (MailboxAddress mailbox in addresses.Mailboxes) list.Add(new RfcMailAddress(mailbox.Address));
            }
            return list;
        }
    }
}
