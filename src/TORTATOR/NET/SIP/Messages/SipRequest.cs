using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using TORTATOR.NET.SIP.Utils;

namespace TORTATOR.NET.SIP.Messages
{
    /// <summary>
    /// This class represents a derived type of SIPMessage in particular a RequestMessage.
    /// </summary>
    public class SipRequest : SipMessage
	{

        /// <summary>
        /// Stays UNKNOWN when a parsed start line does not match the request pattern or names a
        /// method this enum lacks.
        /// </summary>
        protected SIPMethodType methodType = SIPMethodType.UNKNOWN;
        protected SIPURI sipRequestURI = new SIPURI();
        protected AuthorizationInfo authInfo;


        /// <summary>
        /// Used for deserializing a raw SIP request message.
        /// </summary>
        /// <param name="rawSipMessage">A string containing a raw SIP request message.</param>
        public SipRequest(string rawSipMessage)
		{
            this.Deserialize(rawSipMessage);
		}

        /// <summary>
        /// Used for creating a new SIP request message of a certain type.
        /// </summary>
        /// <param name="methodType">A <see cref="SIPMethodType">SIP method type</see>.</param>
        public SipRequest(SIPMethodType methodType)
        {
            this.methodType = methodType;
            this.InitializeNew();
        }

        /// <summary>
        /// Used for creating a new SIP request message of a certain type with a certain SIP URI.
        /// </summary>
        /// <param name="methodType">A <see cref="SIPMethodType">SIP method type</see>.</param>
        /// <param name="requestURI">The SIP URI for the request.</param>
        public SipRequest(SIPMethodType methodType, SIPURI requestURI)
		{
            this.methodType = methodType;
            this.sipRequestURI = requestURI;
            this.InitializeNew();
		}

        /// <summary>
        /// Intialize the SIP request message.
        /// </summary>
        private void InitializeNew()
		{

            // Add a call specifc header fields for every Request message.
            this.HeaderFields.Add("Via");
            this.HeaderFields.Add("From");
            this.HeaderFields.Add("To");
            // The Call-ID is a fresh GUID tag joined to the local IP address by "@", so each new
            // request starts its own call identity.
            this.HeaderFields.Add("Call-ID", GUIDUtils.CreateNewGUIDTag() + @"@" + DNSUtils.GetLocalIPAddress());
            this.HeaderFields.Add("CSeq");
            this.HeaderFields.Add("User-Agent", SIPGlobals.SIPUserAgent);
            this.HeaderFields.Add("Max-Forwards", "70");
            this.HeaderFields.Add("Content-Length", "0");
            // This must run after the CSeq header is added, because the CSeq setter writes into
            // that header's value.
            this.CSeq = GUIDUtils.GenerateCSeqNumber();
        }

        /// <summary>
        /// Deserializes the request message from a raw SIP message.
        /// </summary>
        /// <param name="rawSipMessage">A string containing the raw SIP request message.</param>
        protected override void Deserialize(string rawSipMessage)
        {
            base.Deserialize(rawSipMessage);

            // The start line is split on whitespace into method, request URI and protocol version;
            // the URI group is greedy, so everything between the first and last whitespace before
            // "SIP/" becomes the URI.
            Match m = Regex.Match(StartLine, @"(?<Method>\w*)\s+(?<RequestURI>.*)\s+SIP/(?<ProtocolVersion>.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (m.Success)
            {
                // The method is upper-cased with the invariant culture so that Enum.IsDefined,
                // which is case-sensitive, matches the enum names.
                string method = m.Groups["Method"].Value.ToUpper(CultureInfo.InvariantCulture);

                // Set the method type if I understand it.
                if (Enum.IsDefined(typeof(SIPMethodType), method))
                {
                    this.methodType = (SIPMethodType) Enum.Parse(typeof(SIPMethodType), method, true);

                }
                else
                {
                    this.methodType = SIPMethodType.UNKNOWN;
                }

                this.sipRequestURI = new SIPURI(m.Groups["RequestURI"].Value);
            }
        }

        /// <summary>
        /// Sets the message content for the request and adjusts the Content-Length header accordingly.
        /// </summary>
        public override string MessageBody
        {
            get
            {
                return base.MessageBody;
            }
            set
            {
                base.MessageBody = value;
                // Content-Length counts the bytes of the body as the transport sends it (UTF-8),
                // not its characters; a body "abc" gives "3" and "é" gives "2".
                this.HeaderFields["Content-Length"].FieldValue = System.Text.Encoding.UTF8.GetByteCount(base.MessageBody).ToString();
            }
        }

        /// <summary>
        /// Converts a SipRequest object to its string representation.
        /// </summary>
        /// <returns>The string representation of the SipRequest.</returns>
        public override string ToString()
        {
            // The start line is rebuilt on every call from the current method and request URI, so
            // changes to either show up in the next serialization.
            this.StartLine = string.Format(
                "{0} {1} SIP/{2}", this.Method.ToString(), this.sipRequestURI.BasicURIStringWithParameters, SIPGlobals.SIPVersion);

            return base.ToString();
        }


        /// <summary>
        /// Get / set the request URI for the request.
        /// </summary>
        /// <value>A <see cref="SIPURI">SIP URI</see>.</value>
        public SIPURI RequestURI
		{
            get
			{
                return this.sipRequestURI;
			}

            set
			{
                this.sipRequestURI = value;
			}
		}

        /// <summary>
        /// Gets the method type.
        /// </summary>
        /// <value>The SIP method type for the message.</value>
        public SIPMethodType SIPMethodType
        {
            get
            {
                return this.methodType;
            }
        }

        /// <summary>
        /// The method of the request message in a string.
        /// </summary>
        /// <value>A string containing the SIP method.</value>
        public string Method
        {
            get
            {
                return this.methodType.ToString();
            }
        }

        /// <summary>
        /// Create a response based on the request.
        /// </summary>
        /// <returns>A SipResponse object.</returns>
        public SipResponse CreateResponse(int reasonCode, string reasonPhrase, string contentType, string messageBody)
		{
            SipResponse response = new SipResponse(reasonCode, reasonPhrase);

            if (this.HeaderFields.Contains("Via"))
            {
                // Every Via header is copied in its original order, which keeps the path the
                // response has to travel back.
                response.HeaderFields.AddRange(this.HeaderFields.GetMultiHeaderFields("Via"));
            }

            if (this.HeaderFields.Contains("From"))
            {
                response.HeaderFields.Add(this.HeaderFields["From"]);
            }

            if (this.HeaderFields.Contains("To"))
            {
                response.HeaderFields.Add(this.HeaderFields["To"]);
            }

            if (this.HeaderFields.Contains("Call-ID"))
            {
                response.HeaderFields.Add(this.HeaderFields["Call-ID"]);
            }

            if (this.HeaderFields.Contains("Record-Route"))
            {
                response.HeaderFields.AddRange(this.HeaderFields.GetMultiHeaderFields("Record-Route"));
            }

            if (this.HeaderFields.Contains("CSeq"))
            {
                response.HeaderFields.Add(this.HeaderFields["CSeq"]);
            }

            // Neither contentType nor messageBody may be null, because their Length is read
            // directly.
            if (contentType.Length > 0)
            {
                response.HeaderFields.Add("Content-Type", contentType);
            }

            if (messageBody.Length > 0)
            {
                response.MessageBody = messageBody;
            }

            // The response always gets a Content-Length header, and it is "0" when no body was
            // given.
            response.HeaderFields.Add("Content-Length", System.Text.Encoding.UTF8.GetByteCount(response.MessageBody).ToString(CultureInfo.InvariantCulture));

            // The port defaults to 5060 whenever the topmost Via names no port.
            IPEndPoint sendTo = TransportLayer.GetIPEndpointFromHostString(SentFrom);
            sendTo.Port = 5060;

            if (this.HeaderFields.Contains("Via"))
            {
                // Only the first Via value is examined, and only a UDP transport matches; an empty
                // port group keeps the default.
                Match m = Regex.Match(this.HeaderFields["Via"].FieldValue, @"SIP/\d+.\d+/UDP\s*(?<IPAddress>.*?)(?:(?:\:(?<Port>\d*))|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    if (m.Groups["Port"].Value.Length > 0)
                    {
                        sendTo.Port = Convert.ToInt32(m.Groups["Port"].Value);
                    }
                }
            }

            response.sendTo = sendTo.Address.ToString() + ":" + sendTo.Port;

            return response;
        }

        /// <summary>
        /// Create a response based on the request.
        /// </summary>
        /// <param name="reasonCode">Reason code for the response.</param>
        /// <param name="reasonPhrase">Reason phrase.</param>
        /// <returns>A SipResponse object.</returns>
        public SipResponse CreateResponse(int reasonCode, string reasonPhrase)
        {

            return this.CreateResponse(reasonCode, reasonPhrase, string.Empty, string.Empty);
        }


        /// <summary>
        /// Get / set the authorization credentials for a request message.
        /// </summary>
        /// <value>A <see cref="AuthorizationInfo">AuthorizationInfo object</see>.</value>
        public AuthorizationInfo AuthorizationInfo
        {
            get
            {
                return this.authInfo;
            }

            set
            {
                this.authInfo = value;
                if (this.authInfo == null)
				{
                    this.HeaderFields.Remove("Authorization");
                    this.HeaderFields.Remove("Proxy-Authorization");
				}
				else
				{
					// An existing Authorization or Proxy-Authorization header is left untouched,
					// so setting new credentials does not replace it. Clearing them with null
					// removes both headers first.
					if (!this.HeaderFields.Contains("Authorization") && !this.HeaderFields.Contains("Proxy-Authorization"))
					{
						if (this.authInfo.authType == AuthType.WWW)
						{
                            this.HeaderFields.Add("Authorization", this.authInfo.CreateAuthHeaderString());
						}
						else if (this.authInfo.authType == AuthType.Proxy)
						{
                            this.HeaderFields.Add("Proxy-Authorization", this.authInfo.CreateAuthHeaderString());
						}
					}
				}
			}
		}

        /// <summary>
        /// Get / set the branch ID for the message.
        /// </summary>
        /// <value>A string containing the branch ID.</value>
		public string BranchID
		{
			get
			{
                // This throws if the message has no Via header.
                return this.HeaderFields["Via"].Parameters["branch"];
			}

			set
			{
                // The old branch parameter is removed before the new one is set, so only a single
                // branch value remains.
                this.HeaderFields["Via"].Parameters.Remove("branch");

                // Now insert a fresh new branch ID.
                this.HeaderFields["Via"].Parameters["branch"] = value;
			}
		}

        /// <summary>
        /// Get / set the CSeq number for the request and adjusts the CSeq header accordingly.
        /// </summary>
        /// <value>An integer value of the CSeq number.</value>
        public int CSeq
        {
            get
            {
                // The header value must look like "<digits> <method>"; any other text reads as 0.
                Match m = Regex.Match(this.HeaderFields["CSeq"].FieldValue, @"(?<SeqNum>\d+)\s+(?<Method>.*)", RegexOptions.Compiled);
                if (m.Success)
                {
                    return Convert.ToInt32(m.Groups["SeqNum"].Value);
                }

                return 0;
            }

            set
            {
                // The CSeq method part is always taken from this request's method, so "42
                // REGISTER" is written for a REGISTER.
                this.HeaderFields["CSeq"].FieldValue = string.Format("{0} {1}", value, this.Method);
            }
        }
    }
}
