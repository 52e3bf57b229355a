namespace TORTATOR.NET.SIP.Messages
{
    /// <summary>
    /// Represents a request message created with method type CANCEL.
    /// </summary>
    internal class CANCELRequest : SipRequest
	{
		// Constructors
        /// <summary>
        /// Create a CANCEL message.
        /// </summary>
        /// <param name="originalRequest">The original request message to cancel.</param>
        public CANCELRequest(SipRequest originalRequest)
            : base(SIPMethodType.CANCEL)
		{
            this.RequestURI = originalRequest.RequestURI;
            // Via, From, To, Call-ID and CSeq copy the original request's values, so the CANCEL
            // matches the transaction it ends, while the method stays CANCEL.
            this.HeaderFields["Via"].CopyFrom(originalRequest.HeaderFields["Via"]);
            this.HeaderFields["From"].CopyFrom(originalRequest.HeaderFields["From"]);
            this.HeaderFields["To"].CopyFrom(originalRequest.HeaderFields["To"]);
            this.HeaderFields["Call-ID"].CopyFrom(originalRequest.HeaderFields["Call-ID"]);
            // The CSeq number is reused, but the setter writes CANCEL as the method.
            this.CSeq = originalRequest.CSeq;
            this.sendTo = originalRequest.sendTo;
		}

	}
}
