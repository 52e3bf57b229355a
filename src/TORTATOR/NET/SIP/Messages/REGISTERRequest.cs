namespace TORTATOR.NET.SIP.Messages
{
    /// <summary>
    /// Represents a request message created with method type REGISTER.
    /// </summary>
    internal class REGISTERRequest : SipRequest
	{
		// Constructors
        /// <summary>
        /// Create a REGISTER request message.
        /// </summary>
        /// <param name="registrationURI">The SIP URI to register.</param>
        /// <param name="expires">The registration expire time in seconds.</param>
        public REGISTERRequest(SIPURI registrationURI, int expires)
            : base(SIPMethodType.REGISTER)
		{

            // The Request URI does not contain the user part of the address!
            this.RequestURI = new SIPURI(registrationURI.URIType, string.Empty, string.Empty, string.Empty, registrationURI.Host, registrationURI.Port);
            // To and From both carry the full registration address, including the user part that
            // the request URI leaves out.
            this.HeaderFields["To"].FieldValue = registrationURI.ExtendedURIStringWithParameters;
            this.HeaderFields["From"].FieldValue = registrationURI.ExtendedURIStringWithParameters;
            // The Expires value is placed right after CSeq, and Allow right after Expires, which
            // fixes the order of the serialized headers.
            this.HeaderFields.InsertAfter("CSeq", "Expires", expires.ToString());
            this.HeaderFields.InsertAfter("Expires", "Allow", SIPGlobals.SIPAllow);
        }

	}
}
