/*
 * Builds an INVITE request aimed at the remote URI. It sets From and To to the full bracketed
 * forms of both URIs, with display names and parameters, adds a Supported header and sets the
 * given body.
 */
using TORTATOR.NET.SIP;

namespace TORTATOR.NET.SIP.Messages
{
    class INVITERequest : SipRequest
    {
        public INVITERequest(SIPURI localURI, SIPURI remoteURI, string contentType, string messageBody) :
            base(SIPMethodType.INVITE)
        {
            this.RequestURI = remoteURI;

            HeaderFields["From"].FieldValue = localURI.ExtendedURIStringWithParameters;
            HeaderFields["To"].FieldValue = remoteURI.ExtendedURIStringWithParameters;
            HeaderFields.Add("Supported", SIPGlobals.SIPSupports);
            // contentType must not be null; an empty string leaves out the Content-Type header.
            if( contentType.Length > 0 )
            {
                HeaderFields.Add("Content-Type", contentType);
            }

            this.MessageBody = messageBody;
        }
    }
}
