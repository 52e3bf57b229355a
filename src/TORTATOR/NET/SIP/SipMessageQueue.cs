using System.Collections.Generic;
using System.Collections;
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// Typed wrapper over Queue that lets callers chain on the message just queued. Many threads
    /// queue and the transport's send thread takes, so both hold the queue's SyncRoot.
    /// </summary>
    class SipMessageQueue : Queue
    {
        public SipMessage Enqueue(SipMessage sipMessage)
        {
            lock (this.SyncRoot)
            {
                base.Enqueue(sipMessage);
            }
            return sipMessage;
        }

        /// <summary>
        /// Throws when empty, as the base Queue does.
        /// </summary>
        public new SipMessage Dequeue()
        {
            lock (this.SyncRoot)
            {
                return (SipMessage)base.Dequeue();
            }
        }
    }
}
