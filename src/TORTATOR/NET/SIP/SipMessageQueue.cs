using System.Collections.Generic;
using System.Collections;
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// Typed wrapper over Queue that lets callers chain on the message just queued. It has no
    /// locking of its own.
    /// </summary>
    class SipMessageQueue : Queue
    {
        public SipMessage Enqueue(SipMessage sipMessage)
        {
            base.Enqueue(sipMessage);
            return sipMessage;
        }

        /// <summary>
        /// Throws when empty, as the base Queue does.
        /// </summary>
        public new SipMessage Dequeue()
        {
            return (SipMessage)base.Dequeue();
        }
    }
}
