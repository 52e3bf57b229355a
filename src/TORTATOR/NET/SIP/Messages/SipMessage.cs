using System;
using System.Text;
using TORTATOR.NET.SIP.Messages.Headers;

namespace TORTATOR.NET.SIP.Messages
{
    /// <summary>
    /// The parts every SIP message shares: the start line, the header fields in order and the
    /// body, with where it came from or goes to.
    /// </summary>
    public class SipMessage
    {
        private string startLine = "";
        private HeaderFieldCollection headerFields = new HeaderFieldCollection();
        private string messageBody = "";

        /// <summary>
        /// "host:port" the transport layer sends the message to.
        /// </summary>
        internal string sendTo = "";
        internal string sentFrom = "";
        internal int sentFromPort;
        internal bool received;
        internal DateTime timeReceived;
        internal DateTime timeSent;

        public string StartLine
        {
            get { return this.startLine; }
            set { this.startLine = value; }
        }

        public HeaderFieldCollection HeaderFields
        {
            get { return this.headerFields; }
        }

        public virtual string MessageBody
        {
            get { return this.messageBody; }
            set { this.messageBody = (value == null) ? "" : value; }
        }

        public string SentFrom
        {
            get { return this.sentFrom; }
        }

        public int SentFromPort
        {
            get { return this.sentFromPort; }
        }

        public bool Received
        {
            get { return this.received; }
        }

        /// <summary>
        /// Reads the start line, the header lines up to the first blank line and the body after
        /// it. A line that begins with white space continues the header line before it.
        /// </summary>
        protected virtual void Deserialize(string rawSipMessage)
        {
            string text = rawSipMessage.TrimStart('\r', '\n');
            string separator = (text.IndexOf("\r\n\r\n", StringComparison.Ordinal) >= 0) ? "\r\n\r\n" : "\n\n";
            int bodyStart = text.IndexOf(separator, StringComparison.Ordinal);
            string head = (bodyStart < 0) ? text : text.Substring(0, bodyStart);
            this.messageBody = (bodyStart < 0) ? "" : text.Substring(bodyStart + separator.Length);

            string[] lines = head.Replace("\r\n", "\n").Split('\n');
            this.startLine = lines[0].Trim();

            StringBuilder headerLine = new StringBuilder();
            for (int i = 1; i <= lines.Length; i++)
            {
                if (i < lines.Length && lines[i].Length > 0 && (lines[i][0] == ' ' || lines[i][0] == '\t'))
                {
                    headerLine.Append(' ').Append(lines[i].Trim());
                    continue;
                }

                int colon = headerLine.ToString().IndexOf(':');
                if (colon > 0)
                {
                    this.headerFields.Add(headerLine.ToString(0, colon).Trim(), headerLine.ToString(colon + 1, headerLine.Length - colon - 1).Trim());
                }

                headerLine.Length = 0;
                if (i < lines.Length)
                {
                    headerLine.Append(lines[i]);
                }
            }
        }

        /// <summary>
        /// The message as sent on the wire: start line, headers, a blank line and the body.
        /// </summary>
        public override string ToString()
        {
            StringBuilder message = new StringBuilder();
            message.Append(this.startLine).Append("\r\n");
            foreach (HeaderField field in this.headerFields)
            {
                message.Append(field.Name).Append(": ").Append(field.RawFieldValue).Append("\r\n");
            }
            message.Append("\r\n").Append(this.MessageBody);
            return message.ToString();
        }
    }
}
