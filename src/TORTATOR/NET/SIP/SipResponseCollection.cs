/*
 * A typed list of SIP responses. Add is visible only inside the assembly, and the indexer casts
 * back to SipResponse and throws on an index out of range.
 */
using System.Collections.Generic;
using System.Collections;
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
    class SipResponseCollection : CollectionBase
    {
        internal void Add(SipResponse sipResponse)
        {
            List.Add(sipResponse);
        }

        public SipResponse this[int index]
        {
            get { return (SipResponse)List[index]; }
        }
    }
}
