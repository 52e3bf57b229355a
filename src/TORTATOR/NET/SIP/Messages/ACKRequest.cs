namespace TORTATOR.NET.SIP.Messages
{
    /// <summary>
    /// The ACK for a non-2xx final response to an INVITE (RFC 3261 17.1.1.3).
    /// </summary>
    internal class ACKRequest : SipRequest
    {
        /// <summary>
        /// Takes the INVITE's Request-URI, top Via, From, Call-ID and CSeq number and the
        /// response's To, and goes where the INVITE went.
        /// </summary>
        public ACKRequest(SIPClientTransaction inviteTransaction, SipResponse response)
            : base(SIPMethodType.ACK)
        {
            SipRequest invite = inviteTransaction.Request;
            this.RequestURI = invite.RequestURI;
            this.HeaderFields["Via"].CopyFrom(invite.HeaderFields["Via"]);
            this.HeaderFields["From"].CopyFrom(invite.HeaderFields["From"]);
            this.HeaderFields["To"].CopyFrom(response.HeaderFields["To"]);
            this.HeaderFields["Call-ID"].CopyFrom(invite.HeaderFields["Call-ID"]);
            this.CSeq = invite.CSeq;
            this.sendTo = invite.sendTo;
        }
    }
}
