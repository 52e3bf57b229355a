using System;
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
	/// <summary>
	/// What client and server transactions share: the request, its answers, the dialog it
	/// belongs to and the caller's cookie.
	/// </summary>
	internal abstract class SIPTransaction
	{
		/// <summary>
		/// The RFC 3261 magic cookie that starts every branch this stack makes.
		/// </summary>
		public const string BranchIDPrefix = "z9hG4bK";

		protected bool isInvite;
		protected DateTime originationTime;
		private DateTime completionTime;
		protected SipRequest request;
		internal SipResponseCollection responses = new SipResponseCollection();
		private object tag;
		private Dialog dialog;

		public abstract string TransactionID{
			get;
		}

		public bool IsInvite{
			get{ return isInvite; }
		}

		public DateTime OriginationTime{
			get{ return originationTime; }
			set{ originationTime = value; }
		}

		/// <summary>
		/// When the final answer came in (client) or went out (server); the transaction layer
		/// ends the transaction timer D or T4 later.
		/// </summary>
		internal DateTime CompletionTime{
			get{ return completionTime; }
			set{ completionTime = value; }
		}

		public SipRequest Request{
			get{ return request; }
		}

		public object Tag{
			get{ return tag; }
			set{ tag = value; }
		}

		public Dialog Dialog{
			get{ return dialog; }
			set{ dialog = value; }
		}

		public SipResponseCollection Responses{
			get{ return responses; }
		}
	}
}
