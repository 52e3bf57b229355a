/*
 * Models a SIP response. It is built either by parsing the status line of raw text into a code and
 * phrase, or from a code and phrase given directly. The status line is rebuilt from those two
 * values each time the response is serialized. CSeq number and method are parsed from the CSeq
 * header on each read.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using TORTATOR.NET.SIP.Messages.Headers;
using TORTATOR.NET.SIP.Utils;

namespace TORTATOR.NET.SIP.Messages
{
	/// <summary>
	/// SIP response class.
	/// </summary>
	public class SipResponse : SipMessage
	{
		private string reasonPhrase = "";
		private int reasonCode = 200;

		public SipResponse(string rawSipMessage) : base(){
			Deserialize(rawSipMessage);
		}
		
		/// <summary>
		/// Only the code and phrase are stored. StartLine stays unset until ToString builds it.
		/// </summary>
		public SipResponse(int reasonCode, string reasonPhrase) : base(){
			ReasonPhrase = reasonPhrase;
			this.reasonCode = reasonCode;
		}

		protected override void Deserialize(string rawSipMessage) {
			
			base.Deserialize(rawSipMessage);
			
			// Traces for "SIP/2.0 404 Not Found": the version takes "2.0", the code takes "404",
			// and the phrase takes "Not Found". On no match, the defaults of 200 and an empty
			// phrase remain.
			Match m = Regex.Match(StartLine, @"SIP/(?<ProtocolVersion>.*)\s+(?<StatusCode>\d*)\s+(?<ReasonPhrase>.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			if (m.Success) {
				reasonCode = Convert.ToInt16(m.Groups["StatusCode"].Value, CultureInfo.InvariantCulture);
				reasonPhrase = m.Groups["ReasonPhrase"].Value;
			}
		}

		#region Public properties.

		public string ReasonPhrase{
			get{ return reasonPhrase; }
			set{ reasonPhrase = value; }
		}
		
		public int ReasonCode{
			get{ return reasonCode; }
			set{ reasonCode = value; }
		}
		
		public int ReasonCodeClass{
			// Rounds the code down to its hundred, so 486 gives 400 and 180 gives 100. The
			// transaction layer compares this with 100 to tell provisional responses from final
			// ones.
			get{ return reasonCode - (reasonCode % 100); }
		}

		#endregion

		public override string ToString()
		{
			// The start line is rebuilt from the current code and phrase on every serialization,
			// so setter changes are reflected. The version is always SIPGlobals.SIPVersion.
			StartLine = string.Format("SIP/{0} {1} {2}", SIPGlobals.SIPVersion, this.reasonCode, this.reasonPhrase);
			return base.ToString();
		}
		
		public int CSeq
		{
			get{
				// For the value "314 INVITE" this returns 314. It returns 0 when no digits
				// followed by whitespace occur.
				Match m = Regex.Match(HeaderFields["CSeq"].FieldValue, @"(?<SeqNum>\d+)\s+(?<Method>.*)", RegexOptions.Compiled);
				if(m.Success) {
					return Convert.ToInt32(m.Groups["SeqNum"].Value);
				}else{
					return 0;
				}
			}
		}
        
		public string CSeqMethod
		{
			get{
				// For the value "314 INVITE" this returns "INVITE", and it returns empty on no
				// match. MatchResponseToClientTransaction finds no transaction when this is empty.
				Match m = Regex.Match(HeaderFields["CSeq"].FieldValue, @"(?<SeqNum>\d+)\s+(?<Method>.*)", RegexOptions.Compiled);
				if(m.Success) {
					return m.Groups["Method"].Value;
				}else{
					return "";
				}
			}
		}
	}
}
