using System;
using System.Collections.Generic;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.SIP.Messages.Headers;
using TORTATOR.NET.SIP.Utils;

namespace TORTATOR.NET.SIP
{
	/// <summary>
	/// A SIP dialog (RFC 3261 12): the peer-to-peer relation an INVITE sets up, with what is
	/// needed to send requests and answers inside it.
	/// </summary>
	internal class Dialog
	{
		private string dialogID;
		private string callID;
		private string localTag = "";
		private string remoteTag = "";
		private SIPURI localURI;
		private SIPURI remoteURI;
		private SIPURI remoteTarget;
		private List<string> routeSet = new List<string>();
		private int localCSeq;
		private DialogState dialogState = DialogState.Early;
		private SIPServerTransaction serverTransaction;
		private SIPClientTransaction clientTransaction;
		private SIPServerTransaction pendingReInviteTransaction;
		private SIPServerTransaction pendingReferTransaction;
		private bool clientReInvite = false;
		private SipRequest originalRequest;
		private object tag;
		private DateTime dialogCreateTime = DateTime.Now;
		private DateTime acceptTime;

		/// <summary>
		/// The called side's dialog, made when the first answer with a To tag goes out.
		/// </summary>
		public Dialog(SIPServerTransaction transaction, SipResponse response)
		{
			SipRequest request = transaction.Request;
			serverTransaction = transaction;
			Initialize(transaction, request);

			localTag = GetTag(response.HeaderFields["To"]);
			remoteTag = GetTag(request.HeaderFields["From"]);
			localURI = new SIPURI(request.HeaderFields["To"].FieldValue);
			remoteURI = new SIPURI(request.HeaderFields["From"].FieldValue);
			remoteTarget = GetContact(request);
			localCSeq = GUIDUtils.GenerateCSeqNumber();

			// The called side keeps the Record-Route order of the request.
			foreach (HeaderField route in request.HeaderFields.GetMultiHeaderFields("Record-Route")) {
				routeSet.Add(route.RawFieldValue);
			}

			UpdateDialog(transaction, response);
		}

		/// <summary>
		/// The calling side's dialog, made from an answer to its INVITE that carries a To tag. It
		/// keeps the cookie of that INVITE.
		/// </summary>
		public Dialog(SIPClientTransaction transaction, SipResponse response)
		{
			SipRequest request = transaction.Request;
			clientTransaction = transaction;
			tag = transaction.Tag;
			Initialize(transaction, request);

			localTag = GetTag(request.HeaderFields["From"]);
			localURI = new SIPURI(request.HeaderFields["From"].FieldValue);
			remoteURI = new SIPURI(request.HeaderFields["To"].FieldValue);
			localCSeq = request.CSeq;

			// The calling side keeps the Record-Route of the answer in reverse.
			foreach (HeaderField route in response.HeaderFields.GetMultiHeaderFields("Record-Route")) {
				routeSet.Insert(0, route.RawFieldValue);
			}

			UpdateDialog(transaction, response);
		}

		private void Initialize(SIPTransaction transaction, SipRequest request)
		{
			dialogID = transaction.TransactionID;
			originalRequest = request;
			callID = request.HeaderFields["Call-ID"].FieldValue;
		}

		/// <summary>
		/// A 2xx confirms the calling side and completes the called side, which the ACK then
		/// confirms. An answer received also names the peer's tag and target.
		/// </summary>
		public void UpdateDialog(SIPTransaction transaction, SipResponse response)
		{
			if (transaction is SIPClientTransaction) {
				remoteTag = GetTag(response.HeaderFields["To"]);
				remoteTarget = GetContact(response);
			}

			if (response.ReasonCodeClass == 200) {
				dialogState = (transaction is SIPClientTransaction) ? DialogState.Confirmed : DialogState.Completed;
			}
		}

		public void Confirm()
		{
			dialogState = DialogState.Confirmed;
		}

		public void Terminate()
		{
			dialogState = DialogState.Terminated;
		}

		/// <summary>
		/// A request inside the dialog, sent to the remote target along the route set. Every
		/// request but the ACK advances the local CSeq.
		/// </summary>
		public SipRequest GenerateRequest(SIPMethodType method, bool incrementCSeq)
		{
			SipRequest request = new SipRequest(method, remoteTarget);

			request.HeaderFields["From"].FieldValue = localURI.ExtendedURIStringWithParameters;
			request.HeaderFields["From"].Parameters["tag"] = localTag;
			request.HeaderFields["To"].FieldValue = remoteURI.ExtendedURIStringWithParameters;
			if (remoteTag.Length > 0) {
				request.HeaderFields["To"].Parameters["tag"] = remoteTag;
			}
			request.HeaderFields["Call-ID"].FieldValue = callID;

			if (incrementCSeq) {
				localCSeq++;
			}
			request.CSeq = localCSeq;

			foreach (string route in routeSet) {
				request.HeaderFields.Add("Route", route);
			}

			return request;
		}

		public SipResponse GenerateResponse(SipRequest request, int reasonCode, string reasonPhrase)
		{
			return GenerateResponse(request, reasonCode, reasonPhrase, string.Empty, string.Empty);
		}

		/// <summary>
		/// An answer to a request of this dialog, with the local tag on To.
		/// </summary>
		public SipResponse GenerateResponse(SipRequest request, int reasonCode, string reasonPhrase, string contentType, string messageBody)
		{
			SipResponse response = request.CreateResponse(reasonCode, reasonPhrase, contentType, messageBody);
			response.HeaderFields["To"].Parameters["tag"] = localTag;
			return response;
		}

		private static string GetTag(HeaderField field)
		{
			return field.ContainsParameter("tag") ? field.Parameters["tag"] : "";
		}

		/// <summary>
		/// The peer's Contact, or its address of record when it sent none.
		/// </summary>
		private SIPURI GetContact(SipMessage message)
		{
			if (message.HeaderFields.Contains("Contact")) {
				return new SIPURI(message.HeaderFields["Contact"].FieldValue);
			}
			return (remoteTarget != null) ? remoteTarget : remoteURI;
		}

		#region Public properties.

		public string DialogID{
			get{ return dialogID; }
		}

		public string CallID{
			get{ return callID; }
		}

		public string LocalTag{
			get{ return localTag; }
		}

		public string RemoteTag{
			get{ return remoteTag; }
		}

		public SIPURI LocalURI{
			get{ return localURI; }
		}

		public SIPURI RemoteURI{
			get{ return remoteURI; }
		}

		public DialogState DialogState{
			get{ return dialogState; }
		}

		public SIPServerTransaction ServerTransaction{
			get{ return serverTransaction; }
		}

		public SIPClientTransaction ClientTransaction{
			get{ return clientTransaction; }
		}

		public SIPServerTransaction PendingReInviteTransaction{
			get{ return pendingReInviteTransaction; }
			set{ pendingReInviteTransaction = value; }
		}

		public SIPServerTransaction PendingReferTransaction{
			get{ return pendingReferTransaction; }
			set{ pendingReferTransaction = value; }
		}

		public bool ClientReInvite{
			get{ return clientReInvite; }
			set{ clientReInvite = value; }
		}

		public SipRequest OriginalRequest{
			get{ return originalRequest; }
		}

		public object Tag{
			get{ return tag; }
			set{ tag = value; }
		}

		public DateTime DialogCreateTime{
			get{ return dialogCreateTime; }
		}

		/// <summary>
		/// When this side last sent a 200 OK to an INVITE of the dialog and began to wait for its
		/// ACK.
		/// </summary>
		public DateTime AcceptTime{
			get{ return acceptTime; }
			set{ acceptTime = value; }
		}

		#endregion
	}
}
