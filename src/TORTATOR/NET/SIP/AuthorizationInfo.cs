/*
 * Holds a user's credentials together with the values of an authentication challenge, and turns
 * them into an Authorization header value. UserName, Password and SendRerequest are public. The
 * method, nonce, realm, opaque and URI fields are internal, and CreateAuthHeaderString reads them
 * as they stand, so they need to be set first.
 */
using System;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.SIP.Utils;

namespace TORTATOR.NET.SIP
{
    public class AuthorizationInfo
    {
        private String username = "";
        private String password = "";
        private bool sendRerequest = true;
        internal SIPMethodType method;
        internal AuthType authType;
        internal String nonce = "";
        internal String realm = "";
        internal String opaque = "";
        
        internal SIPURI uri = new SIPURI();

        public AuthorizationInfo()
        {
        }

        public String UserName
        {
            get { return username; }
            set { username = value; }
        }

        public bool SendRerequest
        {
            get { return sendRerequest; }
            set { sendRerequest = value; }
        }

        public String Password
        {
            get { return password; }
            set { password = value; }
        }

        internal String CreateAuthHeaderString()
        {
            // The request URI goes in without display name or parameters. A non-empty opaque is
            // appended after what CryptoUtils returns, so opaque "abc" adds ,opaque="abc" and an
            // empty one adds nothing.
            String authHeader = CryptoUtils.CreateAuthorizationHeaderValue(username, realm, password, method.ToString(), uri.BasicURIStringWithoutParameters, nonce);
            if (opaque.Length > 0)
            {
                authHeader += ",opaque=\"" + opaque + "\"";
            }
            return authHeader;
        }
    }
}
