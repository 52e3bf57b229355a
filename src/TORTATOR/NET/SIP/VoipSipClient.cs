namespace TORTATOR.NET.SIP {
	#region Using directives
	using System;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Net;
	using System.Net.Sockets;
	using TORTATOR.NET;
	using TORTATOR.NET.SIP.Messages.Headers;
	using TORTATOR.NET.SIP.Messages;
	using TORTATOR.NET.SIP.Sdp;
	using System.Collections.Specialized;
	using System.Collections.Generic;
	using TORTATOR.NET.SIP.Utils;
	using TORTATOR.NET.Tracing;
	#endregion
	
	/// <summary>
	/// Raised when an authorization is required for sent request
	/// </summary>
	public delegate void AuthorizationHandler(SIPURI userURI, AuthorizationInfo authorizationInfo, object cookieTag);
	/// <summary>
	/// Raised when a registration succeeds
	/// </summary>
	public delegate void RegistrationSuccessHandler(int expires, object cookieTag);
	/// <summary>
	/// Raised when a dialog fails
	/// </summary>
	public delegate void DialogFailedHandler(string dialogID, int failureCode, string failureDescription, object cookieTag);
	/// <summary>
	/// Raised when a message waiting indication is received
	/// </summary>
	public delegate void MessageWaitingHandler(SIPURI mailboxURI, bool newMessages);
	/// <summary>
	/// Raised when a dialog state change has occurred
	/// </summary>
	public delegate void DialogStateHandler(string dialogID, object cookieTag);
	/// <summary>
	/// Raised when an info request is received
	/// </summary>
	public delegate void InfoRequestReceivedHandler(string dialogID, string contentType, string content);
	/// <summary>
	/// Raised when a REFER request it received.
	/// </summary>
	public delegate void IncomingReferHandler(string dialogID, SIPURI referToURI, SIPURI referredByURI);
	/// <summary>
	/// Raised when a generic cookie handler needs raised. This is used only when registration fails.
	/// </summary>
	public delegate void GenericCookieHandler(object cookieTag);
	
	/// <summary>
	/// Summary description for VoipSipClient.
	/// </summary>
	internal class VoipSipClient {
		#region Class Fields
		private SIPClient						sipClient;
		
		private HybridDictionary				registrations = new HybridDictionary();
		
		// timer used to monitor dialogs to see if they should timeout (for call cancelling/rejecting)
		private System.Threading.Timer					dialogTimer;
		
		// dialogs that have been accepted, but we still have not received an ACK for
		// we do have a timeout mechanism that looks at these dialogs first to determine
		// if they still have not received an ACK.
		private List<Dialog>					pendingDialogAcks;
		#endregion
		
		
		#region Events
		/// <summary>
		/// This event occurs where authorization is required for a request to be sent.
		/// </summary>
		public event AuthorizationHandler RequestRequiresAuthorization;
		/// <summary>
		/// Occurs when authorization failure for an outgoing request
		/// </summary>
		public event AuthorizationHandler AuthorizationFailed;
		/// <summary>
		/// Occurs when SIP client has registered with a registrar successfully
		/// </summary>
		public event RegistrationSuccessHandler RegistrationSucceeded;
		/// <summary>
		/// Occurs when SIP client has not been able to register with a registrar
		/// </summary>
		public event GenericCookieHandler RegistrationFailed;
		/// <summary>
		/// Occurs when an outgoing dialog is starting, but has not been accepted yet.
		/// </summary>
		public event EventHandler<IncomingDialogEventArgs> DialogStarted;
		/// <summary>
		/// Occurs when an outgoing dialog is trying, but has not received a response yet.
		/// </summary>
		public event EventHandler<IncomingDialogEventArgs> DialogTrying;
		/// <summary>
		/// Occurs when an outgoing dialog fails, has timed out, or has been canceled.
		/// </summary>
		public event DialogFailedHandler DialogFailed;
		/// <summary>
		/// Occurs when a disconnect message has been successfully received or the other end has sent a disconnect message.
		/// </summary>
		public event DialogStateHandler DialogEnded;
		/// <summary>
		/// Occurs when an incoming dialog has been received.
		/// </summary>
		public event EventHandler<IncomingDialogEventArgs> IncomingDialogInvite;
		/// <summary>
		/// Occurs when a re-INVITE is received for an existing dialog.
		/// </summary>
		public event EventHandler<IncomingDialogEventArgs> DialogReInvite;
		/// <summary>
		/// Occurs when a transfer has been accepted. A 200OK response has been received for a REFER request.
		/// </summary>
		public event DialogStateHandler TransferAccepted;
		/// <summary>
		/// Occurs when a transfer has been denied. A non 200OK response has been received for a REFER request.
		/// </summary>
		public event DialogStateHandler TransferDenied;
		/// <summary>
		/// Occurs when message waiting indication has been received. This occurs when the SIP client has subscribed
		/// to another user's mailbox.
		/// </summary>
		public event MessageWaitingHandler MessageWaiting;
		/// <summary>
		/// Occurs when an INFO request has been received
		/// </summary>
		public event InfoRequestReceivedHandler InfoRequestReceived;
		/// <summary>
		/// Occurs when a REFER request has been received. REFER requests are used for call transfer
		/// </summary>
		public event IncomingReferHandler IncomingReferRequestReceived;
		#endregion
		
		
		#region Properties
		/// <summary>
		/// Returns the local IP address that the SIP client is bound to. Must be set before calling Initialize()
		/// </summary>
		public string LocalAddress {
			set {
				sipClient.LocalAddress = value;
			}
			
			get {
				return sipClient.LocalAddress;
			}
		}
		/// <summary>
		/// Returns the local port that the SIP client is bound to. Must be set before calling Initialize()
		/// </summary>
		public int LocalPort {
			set {
				sipClient.LocalPort = value;
			}
			
			get {
				return sipClient.LocalPort;
			}
		}
		/// <summary>
		/// Returns the AddressofRecord that the SIP client is currently using.
		/// </summary>
		public string AddressOfRecord {
			set {
				SIPGlobals.AddressOfRecord = value;
			}
			
			get {
				return SIPGlobals.AddressOfRecord;
			}
		}
		
		public TransportLayer TransportLayer {
			get {
				return sipClient.transportLayer;
			}
		}
		#endregion
		
		
		#region Public Methods
		/// <summary>
		/// Creates a SIP client with the given UDP port.
		/// </summary>
		/// <param name="localPort">port number for the SIP client to be bound to.</param>
		public VoipSipClient(int localPort) {
			sipClient = new SIPClient(localPort);
			
			// Wires up the transport events and starts the ack timer. LocalAddress and LocalPort
			// are passed through to the SIP client and can be set after this point.
			Initialize();
		}
		/// <summary>
		/// Sends an extremely short payload (3 zero bytes) to the specified destination so it keeps the port open
		/// </summary>
		public void SendKeepAlivePacket(string sendTo) {
			sipClient.SendKeepAlivePacket(sendTo);
		}
		/// <summary>
		/// Registers the SIP client to a registrar server
		/// </summary>
		/// <param name="registrationURI">SIP URI to register to.</param>
		/// <param name="expires">amount of time to register to each registrar in seconds.</param>
		/// <param name="cookie">user defined data object to attach to the registration request.</param>
		public void RegisterClient(SIPURI registrationURI, int expires, object cookie) {
			RegisterClient(registrationURI, null, expires, cookie);
		}
		/// <summary>
		/// Registers the SIP client to the given registrar server.
		/// </summary>
		/// <remarks>
		/// This method is typically used to register to Addressing for Computers in Telephony (ACT) registrars.
		/// The user may manually specified the registrar server this method is used to register the user.
		/// </remarks>
		/// <param name="registrarServer">SIP registrar server to use for registration.</param>
		/// <param name="registrationURI">URI to send register request for.</param>
		/// <param name="expires">amount of time to register to each registrar in seconds.</param>
		/// <param name="cookie">user defined data object to attach to the registration request.</param>
		public void RegisterClient(string registrarServer, SIPURI registrationURI, int expires, object cookie) {
			RegisterClient(registrarServer, registrationURI, null, expires, cookie);
		}
		/// <summary>
		/// Registers the SIP client to a registrar server for on user to forwared all incoming invites (calls) to another user.
		/// </summary>
		/// <param name="registrationURI">SIP URI to register to.</param>
		/// <param name="forwardToURI">SIP URI that all invites should be forwarded to.</param>
		/// <param name="expires">amount of time to register to each registrar in seconds.</param>
		/// <param name="cookie">user defined data object to attach to the registration request.</param>
		public void RegisterClient(SIPURI registrationURI, SIPURI forwardToURI, int expires, object cookie) {
			RegisterClient(null, registrationURI, forwardToURI, expires, cookie);
		}
		/// <summary>
		/// Registers the SIP client to a registrar server.
		/// </summary>
		/// <remarks>
		/// This method is typically used to register to Addressing for Computers in Telephony (ACT) registrars.
		/// The user may manually specified the registrar server this method is used to register the user.
		/// </remarks>
		/// <param name="registrarServer">SIP registrar server to use for registration.</param>
		/// <param name="registrationURI">URI to send register request for.</param>
		/// <param name="forwardToURI">SIP URI that all invites should be forwarded to.</param>
		/// <param name="expires">amount of time to register to each registrar in seconds.</param>
		/// <param name="cookie">user defined data object to attach to the registration request.</param>
		public void RegisterClient(string registrarServer, SIPURI registrationURI, SIPURI forwardToURI, int expires, object cookie) {
			REGISTERRequest registerRequest = new REGISTERRequest(registrationURI, expires);
			
			// process the registration request checking if it is one we have already sent and modifying
			// the request if needed
			ProcessRegistrationRequest(ref registerRequest);
			
			// if the forwardToURI is not null, add a contact header to direct calls to a user other than this user.
			if (forwardToURI != null) {
				// The Contact header is added after ProcessRegistrationRequest has run, so it is
				// not part of the stored registration state. Each call has to pass forwardToURI
				// again to keep the forwarding in place.
				registerRequest.HeaderFields.Add("Contact", forwardToURI.ExtendedURIStringWithParameters);
			}
			
			if (registrarServer == null) {
				sipClient.SendRequest(registerRequest, cookie);
			} else {
				sipClient.SendRequestThroughProxy(registerRequest, registrarServer, cookie);
			}
		}
		/// <summary>
		/// Sends the specified request directly to the IP, port address of the remote destination by passing the proxy server completely.
		/// </summary>
		/// <remarks>
		/// This should only be used occasionally. Because no contact headers are appended. Then the return trip can only be for the
		/// transaction corresponding to the request. This is very useful when subscribing to events where a new dialog does not need
		/// to be negotiated.
		/// </remarks>
		/// <param name="sipRequest">request to send.</param>
		public void SendSipRequestDirectToTransport(SipRequest sipRequest) {
			sipClient.transportLayer.SendSipRequest(sipRequest);
		}
		/// <summary>
		/// Sends the specified request directly to the IP, port address of the remote destination by passing the proxy server completely.
		/// </summary>
		/// <remarks>
		/// This should only be used occasionally. Because no contact headers are appended. Then the return trip can only be for the
		/// transaction corresponding to the request. This is very useful when subscribing to events where a new dialog does not need
		/// to be negotiated.
		/// </remarks>
		/// <param name="sipResponse">response to send.</param>
		public void SendSipResponseDirectToTransport(SipResponse sipResponse) {
			sipClient.transportLayer.SendSipResponse(sipResponse);
		}
		/// <summary>
		/// Sends the given SIP request through the specified proxy server.
		/// </summary>
		/// <remarks>
		/// This method can be used to send SIP request through a SIP proxy server that routes a request to the remote destination for the EA device.
		/// This can be used to send things like MESSAGE requests or OPTION. It is not used to send any dialog creating messages like INVITE.
		/// SIP requests with a dialog require sending via the URI and not through a fixed proxy server. Any request not found within a dialog can
		/// use this.
		/// </remarks>
		/// <param name="sipRequest">the SIP request to send.</param>
		/// <param name="proxyServer">the SIP proxy server to send the request via.</param>
		/// <param name="cookie">user defined data to attach to transaction corresponding to this outgoing request.</param>
		public void SendSipRequestThroughProxy(SipRequest sipRequest, string proxyServer, object cookie) {
			sipClient.SendRequestThroughProxy(sipRequest, proxyServer, cookie);
		}
		/// <summary>
		/// Sends the given SIP request through the specified proxy server.
		/// </summary>
		/// <remarks>
		/// This method can be used to send SIP request through a SIP proxy server that routes a request to the remote destination for the EA device.
		/// This can be used to send things like MESSAGE requests or OPTION. It is not used to send any dialog creating messages like INVITE.
		/// SIP requests with a dialog require sending via the URI and not through a fixed proxy server. Any request not found within a dialog can
		/// use this.
		/// </remarks>
		/// <param name="sipRequest">the SIP request to send.</param>
		/// <param name="cookie">user defined data to attach to transaction corresponding to this outgoing request.</param>
		public void SendSipRequest(SipRequest sipRequest, object cookie) {
			sipClient.SendRequest(sipRequest, cookie);
		}
		/// <summary>
		/// Subscribes to the specified event at the given SIP URI.
		/// </summary>
		/// <param name="subscribeURI">SIP URI to subscribe to</param>
		/// <param name="events">event type for subscription.</param>
		/// <param name="expires">amount of time the subscription should last for.</param>
		/// <param name="accept">content type that is being accepted.</param>
		/// <param name="cookieTag">user defined data to attach to this outgoing request.</param>
		public void SubscribeToEvent(SIPURI subscribeURI, string events, int expires, string accept, object cookieTag) {
			SipRequest subscribeRequest = new SipRequest(SIPMethodType.SUBSCRIBE);
			subscribeRequest.RequestURI = subscribeURI;
			// RequestURI is the same object as subscribeURI, so this line also adds user=phone to
			// the caller's URI. The To and From values below include that parameter.
			subscribeRequest.RequestURI.Parameters["user"] = "phone";
			subscribeRequest.HeaderFields["To"].FieldValue = subscribeURI.ExtendedURIStringWithParameters;
			subscribeRequest.HeaderFields["From"].FieldValue = subscribeURI.ExtendedURIStringWithParameters;
			// Each InsertAfter call names the header inserted just before it, which keeps the
			// order Event, Expires, Accept, Allow directly after CSeq.
			subscribeRequest.HeaderFields.InsertAfter("CSeq", "Event", events);
			subscribeRequest.HeaderFields.InsertAfter("Event", "Expires", expires.ToString());
			subscribeRequest.HeaderFields.InsertAfter("Expires", "Accept", accept);
			subscribeRequest.HeaderFields.InsertAfter("Accept", "Allow", SIPGlobals.SIPAllow);
			sipClient.SendRequest(subscribeRequest, cookieTag);
		}
		/// <summary>
		/// Subscribes to the specified event at the given SIP URI. The subscribe request is forced to go through the specified server, rather than
		/// allow the transaction to pass the request along where it sees fit.
		/// </summary>
		/// <param name="proxyServer">SIP server to force the SIP request through.</param>
		/// <param name="subscribeURI">SIP URI to subscribe to</param>
		/// <param name="events">event type for subscription.</param>
		/// <param name="accept">content type that is being accepted.</param>
		/// <param name="expires">amount of time the subscription should last for.</param>
		/// <param name="cookieTag">user defined data to attach to this outgoing request.</param>
		public void SubscribeToEvent(string proxyServer, SIPURI subscribeURI, string events, string accept, int expires, object cookieTag) {
			SipRequest subscribeRequest = new SipRequest(SIPMethodType.SUBSCRIBE);
			subscribeRequest.RequestURI = subscribeURI;
			subscribeRequest.RequestURI.Parameters["user"] = "phone";
			subscribeRequest.HeaderFields["To"].FieldValue = subscribeURI.ExtendedURIStringWithParameters;
			subscribeRequest.HeaderFields["From"].FieldValue = subscribeURI.ExtendedURIStringWithParameters;
			subscribeRequest.HeaderFields.InsertAfter("CSeq", "Event", events);
			subscribeRequest.HeaderFields.InsertAfter("Event", "Expires", expires.ToString());
			subscribeRequest.HeaderFields.InsertAfter("Expires", "Accept", accept);
			subscribeRequest.HeaderFields.InsertAfter("Accept", "Allow", SIPGlobals.SIPAllow);
			sipClient.SendRequestThroughProxy(subscribeRequest, proxyServer, cookieTag);
		}
		/// <summary>
		/// Initiates a SIP dialog with the given URI, and sends the given media description with the SIP INVITE.
		/// </summary>
		/// <remarks>
		/// The media description is expected to be in Session Description Protocol (SDP) format (application/sdp).
		/// </remarks>
		/// <param name="localURI">Local SIP URI to listen for incoming media on</param>
		/// <param name="remoteURI">SIP URI describing who to initiate dialog with</param>
		/// <param name="contentType">The MIME content type describing the media format.</param>
		/// <param name="messageBody">The media description that describes what formats and ports to receive media on.</param>
		/// <param name="cookieTag">user defined data to attach to this outgoing request and dialog.</param>
		/// <returns>Dialog ID is returned that can be used to track the dialog and end it.</returns>
		public string InitiateDialog(SIPURI localURI, SIPURI remoteURI, string contentType, string messageBody, object cookieTag) {
			INVITERequest inviteRequest = new INVITERequest(localURI, remoteURI, contentType, messageBody);
			
			return sipClient.SendRequest(inviteRequest, cookieTag);
		}
			/// <summary>
		/// Initiates a SIP dialog with the given URI, and sends the given media description with the SIP INVITE.
		/// </summary>
		/// <remarks>
		/// The media description is expected to be in Session Description Protocol (SDP) format (application/sdp).
		/// The initial INVITE is forced through the specified IP, so the SIP server is avoided. Often times this
		/// can be used to quickly resolve extension to extension dialing. Extension to outside is usually forced
		/// through the proxy server.
		/// </remarks>
		/// <param name="localURI">Local SIP URI to listen for incoming media on</param>
		/// <param name="remoteURI">SIP URI describing who to initiate dialog with</param>
		/// <param name="contentType">The MIME content type describing the media format.</param>
		/// <param name="messageBody">The media description that describes what formats and ports to receive media on.</param>
		/// <param name="cookieTag">user defined data to attach to this outgoing request and dialog.</param>
		/// <returns>Dialog ID is returned that can be used to track the dialog and end it.</returns>
		public string InitiateDialog(string proxyServer, SIPURI localURI, SIPURI remoteURI, string contentType, string messageBody, object cookieTag) {
			INVITERequest inviteRequest = new INVITERequest(localURI, remoteURI, contentType, messageBody);
			
			return sipClient.SendRequestThroughProxy(inviteRequest, proxyServer, cookieTag);
		}
		/// <summary>
		/// Forwards the given dialog ID, and incoming dialog invite request to another contact.
		/// </summary>
		/// <remarks>
		/// Specify no media description to forward the call without trying to answer it. If you
		/// do wish to first answer the call, thenw ant to use DeclineIncomingDialogInvite to cancel
		/// the invite and AcceptIncomingDialogInvite to transfer the call.
		/// </remarks>
		/// <param name="dialogID">dialog ID that describes the incoming call.</param>
		/// <param name="forwardToURI">SIP URI of the party to forward the call to.</param>
		public void ForwardIncomingDialogInvite(string dialogID, SIPURI forwardToURI) {
			Dialog incomingDialog = sipClient.GetDialog(dialogID);
			if (incomingDialog != null) {
				if (incomingDialog.DialogState == DialogState.Early) {
					// A 302 with a Contact header hands the caller the new target. The dialog is
					// removed at once, because this side sends no further messages on it.
					SipResponse forwardResponse = incomingDialog.GenerateResponse(incomingDialog.ServerTransaction.Request, 302, "Moved Temporarily");
					forwardResponse.HeaderFields.Add("Contact", forwardToURI.ExtendedURIStringWithParameters);
					sipClient.SendResponse(incomingDialog.ServerTransaction, forwardResponse);
					sipClient.RemoveDialog(incomingDialog);
				}
			}
		}
		/// <summary>
		/// Accepts and incoming dialog with the given dialog ID.
		/// </summary>
		/// <param name="dialogID">dialog ID that describes the incoming dialog.</param>
		/// <param name="cookieTag">user defined data to attach to the new dialog.</param>
		public void AcceptIncomingDialogInvite(string dialogID, object cookieTag) {
			AcceptIncomingDialogInvite(dialogID, "", "", cookieTag);
		}
		/// <summary>
		/// Accepts and incoming dialog with the given dialog ID.
		/// </summary>
		/// <remarks>
		/// The media description is expected to be in Session Description Protocol (SDP) format (application/sdp).
		/// </remarks>
		/// <param name="dialogID">dialog ID that describes the incoming dialog.</param>
		/// <param name="contentType">The MIME content type describing the media format.</param>
		/// <param name="messageBody">The media description that describes what formats and ports to receive/send media on.</param>
		/// <param name="cookieTag">user defined data to attach to the new dialog.</param>
		public void AcceptIncomingDialogInvite(string dialogID, string contentType, string messageBody, object cookieTag) {
			Dialog incomingDialog = sipClient.GetDialog(dialogID);
			if (incomingDialog != null) {
				if (incomingDialog.DialogState == DialogState.Early) {
					
					SipResponse acceptResponse = incomingDialog.GenerateResponse(incomingDialog.ServerTransaction.Request, 200, "OK", contentType, messageBody);
					
					// The dialog is updated with the 200 OK before the response goes out, so its
					// state already reflects the acceptance when the ACK arrives.
					incomingDialog.UpdateDialog(incomingDialog.ServerTransaction, acceptResponse);
					incomingDialog.Tag = cookieTag;
					
					sipClient.SendResponse(incomingDialog.ServerTransaction, acceptResponse);
				} else if ((incomingDialog.DialogState == DialogState.Completed) || (incomingDialog.DialogState == DialogState.Confirmed)) {
					// A re-INVITE is answered on the stored PendingReInviteTransaction, which
					// either side of the call may hold.
					SipResponse acceptResponse = incomingDialog.GenerateResponse(incomingDialog.PendingReInviteTransaction.Request, 200, "OK", contentType, messageBody);
					
					incomingDialog.UpdateDialog(incomingDialog.PendingReInviteTransaction, acceptResponse);
					incomingDialog.Tag = cookieTag;
					
					sipClient.SendResponse(incomingDialog.PendingReInviteTransaction, acceptResponse);
				}
				
				// add the dialog to the pending acks list for a pending disconnect/connect; its ACK
				// is awaited from now on
				incomingDialog.AcceptTime = DateTime.Now;
				lock (pendingDialogAcks) {
					pendingDialogAcks.Add(incomingDialog);
				}
			}
		}
		/// <summary>
		/// Sends early media to the remote end for the incoming dialog INVITE.
		/// </summary>
		/// <remarks>
		/// Send 183 Session Progress response with SDP for the remote end to receive data before a dialog is confirmed.
		/// </remarks>
		/// <param name="dialogID">dialog ID of the incoming early media dialog.</param>
		/// <param name="contentType">The MIME content type describing the media format.</param>
		/// <param name="messageBody">The media description that describes what formats and ports to receive/send media on.</param>
		/// <param name="cookieTag">user defined data to attach to the new dialog.</param>
		public void SendEarlyMediaForIncomingDialogInvite(string dialogID, string contentType, string messageBody, object cookieTag) {
			Dialog incomingDialog = sipClient.GetDialog(dialogID);
			if (incomingDialog != null) {
				if (incomingDialog.DialogState == DialogState.Early) {
					SipResponse sessionProgressResponse = incomingDialog.GenerateResponse(incomingDialog.ServerTransaction.Request, 183, "Session Progress", contentType, messageBody);
					
					incomingDialog.UpdateDialog(incomingDialog.ServerTransaction, sessionProgressResponse);
					incomingDialog.Tag = cookieTag;
					
					sipClient.SendResponse(incomingDialog.ServerTransaction, sessionProgressResponse);
				}
			}
		}
		/// <summary>
		/// Declines an incoming dialog with the default reason code of 486-Busy.
		/// </summary>
		/// <param name="dialogID">dialog ID that describes the incoming dialog.</param>
		public void DeclineIncomingDialogInvite(string dialogID) {
			DeclineIncomingDialogInvite(dialogID, 486, "Busy Here");
		}
		/// <summary>
		/// Declines an incoming dialog. Specify the reason code and phrase to give a reason for declining.
		/// </summary>
		/// <param name="dialogID">dialog ID that describes the incoming dialog.</param>
		/// <param name="reasonCode">SIP reason code describing why the request was declined.</param>
		/// <param name="reasonPhrase">SIP reason phrase describing why the request was declined in English.</param>
		public void DeclineIncomingDialogInvite(string dialogID, int reasonCode, string reasonPhrase) {
			Dialog incomingDialog = sipClient.GetDialog(dialogID);
			if (incomingDialog != null) {
				if (incomingDialog.DialogState == DialogState.Early) {
					// The final response moves the dialog out of Early, and the dialog is then
					// removed from the client. A later call with this dialog ID finds nothing.
					SipResponse busyResponse = incomingDialog.GenerateResponse(incomingDialog.ServerTransaction.Request, reasonCode, reasonPhrase);
					sipClient.SendResponse(incomingDialog.ServerTransaction, busyResponse);
					sipClient.RemoveDialog(incomingDialog);
				} else if (incomingDialog.DialogState == DialogState.Confirmed) {
					// Declining a re-INVITE leaves the existing call in place; no dialog is
					// removed.
					SipResponse busyResponse = incomingDialog.PendingReInviteTransaction.Request.CreateResponse(reasonCode, reasonPhrase);
					sipClient.SendResponse(incomingDialog.PendingReInviteTransaction, busyResponse);
				}
			}
		}
		/// <summary>
		/// Sends an INFO messages for the specified dialog ID. An INFO message is used to send things like DTMF tone info for an existing dialog.
		/// The message is forced to the proxy server.
		/// </summary>
		/// <param name="proxyServer">proxy server to send the INFO message through.</param>
		/// <param name="dialogID">dialog that this INFO message correlates to.</param>
		/// <param name="contentType">content type of the INFO message content.</param>
		/// <param name="content">content of the INFO message.</param>
		public void SendINFOMessage(string proxyServer, string dialogID, string contentType, string content) {
			Dialog dialog = sipClient.GetDialog(dialogID);
			if (dialog != null) {
				// The true flag is passed to every in-dialog request built in this class (INFO,
				// INVITE, BYE, REFER, NOTIFY).
				SipRequest infoRequest = dialog.GenerateRequest(SIPMethodType.INFO, true);
				infoRequest.HeaderFields.InsertAfter("CSeq", "Content-Type", contentType);
				infoRequest.MessageBody = content;
				sipClient.SendRequestThroughProxy(infoRequest, proxyServer, null);
			}
		}
		/// <summary>
		/// Sends an INFO message for the specified dialog ID. An info message is used to send things like DTMF tones for existing dialog.
		/// </summary>
		/// <param name="dialogID">dialog this INFO message correlates to.</param>
		/// <param name="contentType">content type of the INFO message content.</param>
		/// <param name="content">content of the INFO message.</param>
		public void SendINFOMessage(string dialogID, string contentType, string content) {
			Dialog dialog = sipClient.GetDialog(dialogID);
			if (dialog != null) {
				SipRequest infoRequest = dialog.GenerateRequest(SIPMethodType.INFO, true);
				infoRequest.HeaderFields.InsertAfter("CSeq", "Content-Type", contentType);
				infoRequest.MessageBody = content;
				sipClient.SendRequest(infoRequest, null);
			}
		}
		/// <summary>
		/// Sends a re-INVITE message through a proxy server for the given dialog ID. A re-INVITE message is sent to change something with the dialog (i.e. hold).
		/// </summary>
		/// <param name="proxyServer">proxy server to send the re-INVITE message through.</param>
		/// <param name="dialogID">dialog this re-INVITE message correlates to.</param>
		/// <param name="contentType">content type of the insert media being sent.</param>
		/// <param name="content">new media description for the dialog.</param>
		public void ReInvite(string proxyServer, string dialogID, string contentType, string content) {
			Dialog dialog = sipClient.GetDialog(dialogID);
			if (dialog != null) {
				if (dialog.DialogState == DialogState.Confirmed) {
					SipRequest reInviteRequest = dialog.GenerateRequest(SIPMethodType.INVITE, true);
					reInviteRequest.HeaderFields.InsertAfter("CSeq", "Content-Type", contentType);
					reInviteRequest.MessageBody = content;
					
					// This flag marks the outstanding request as a client re-INVITE, so that its
					// 200 OK is reported with reInvite = true rather than as a new call.
					dialog.ClientReInvite = true;
					
					if (proxyServer == null) {
						sipClient.SendRequest(reInviteRequest, null);
					} else {
						sipClient.SendRequestThroughProxy(reInviteRequest, proxyServer, null);
					}
				}
			}
		}
		/// <summary>
		/// Sends a re-INVITE message for the given dialog ID. A re-INVITE message is sent to change something with the dialog (i.e. hold).
		/// </summary>
		/// <param name="dialogID">dialog this re-INVITE message correlates to.</param>
		/// <param name="contentType">content type of the insert media being sent.</param>
		/// <param name="content">new media description for the dialog.</param>
		public void ReInvite(string dialogID, string contentType, string content) {
			ReInvite(null, dialogID, contentType, content);
		}
		/// <summary>
		/// Terminates a dialog for the given dialog ID through a proxy server.
		/// </summary>
		/// <param name="proxyServer">proxy server to send the terminate dialog request through.</param>
		/// <param name="dialogID">dialog to terminate.</param>
		public void TerminateDialog(string proxyServer, string dialogID) {
			Dialog dialog = sipClient.GetDialog(dialogID);
			
			if (dialog != null) {
				// Removing the dialog here first keeps the ack timer from calling TerminateDialog
				// on it a second time.
				lock (pendingDialogAcks) {
					if (pendingDialogAcks.Contains(dialog)) {
						pendingDialogAcks.Remove(dialog);
					}
				}
				
				// Confirmed or Completed dialogs are ended with BYE. An early outgoing dialog is
				// ended with CANCEL on its INVITE. An early incoming dialog has no
				// ClientTransaction, so neither branch runs and nothing is sent.
				if ((dialog.DialogState == DialogState.Confirmed) || (dialog.DialogState == DialogState.Completed)) {
					SipRequest byeRequest = dialog.GenerateRequest(SIPMethodType.BYE, true);
					if ((proxyServer == null) || (proxyServer.Length == 0)) {
						sipClient.SendRequest(byeRequest, null);
					} else {
						sipClient.SendRequestThroughProxy(byeRequest, proxyServer, null);
					}
				} else if ((dialog.DialogState == DialogState.Early) && (dialog.ClientTransaction != null)) {
					CANCELRequest cancelRequest = new CANCELRequest(dialog.ClientTransaction.Request);
					if ((proxyServer == null) || (proxyServer.Length == 0)) {
						// The Dialog is the transaction cookie, so CANCELResponseHandler can
						// remove it and raise DialogEnded when the CANCEL is answered.
						sipClient.SendRequest(cancelRequest, dialog);
					} else {
						sipClient.SendRequestThroughProxy(cancelRequest, proxyServer, dialog);
					}
				}
			} else {
				// With no dialog yet, the ID is looked up as a client-transaction key, the value
				// InitiateDialog returned. The transaction is removed under the client's lock
				// before the CANCEL is sent.
				SIPClientTransaction clientTransaction = (SIPClientTransaction)sipClient.ClientTransactions[dialogID];
				if (clientTransaction != null) {
					CANCELRequest cancelRequest = new CANCELRequest(clientTransaction.Request);
					sipClient.LockClientTransactions();
					sipClient.ClientTransactions.Remove(dialogID);
					sipClient.UnlockClientTransactions();
					if ((proxyServer == null) || (proxyServer.Length == 0)) {
						sipClient.SendRequest(cancelRequest, null);
					} else {
						sipClient.SendRequestThroughProxy(cancelRequest, proxyServer, null);
					}
				}
			}
		}
		/// <summary>
		/// Terminates a given dialog ID.
		/// </summary>
		/// <param name="dialogID">dialog to terminate.</param>
		public void TerminateDialog(string dialogID) {
			TerminateDialog(null, dialogID);
		}
		/// <summary>
		/// Sends a REFER request to refer two connected dialogs together for an attended transfer scenario. dialogID1 is the primary local dialog.
		/// </summary>
		/// <param name="dialogID1">Dialog ID of the logical local dialog.</param>
		/// <param name="dialogID2">Dialog ID of the logical other connected dialog.</param>
		/// <param name="cookieTag">user defined data to attach to the REFER request.</param>
		public void ReferConnectedDialogs(string dialogID1, string dialogID2, object cookieTag) {
			Dialog dialog1 = sipClient.GetDialog(dialogID1);
			Dialog dialog2 = sipClient.GetDialog(dialogID2);
			if ((dialog1 != null) && (dialog2 != null)) {
				SipRequest referRequest = dialog1.GenerateRequest(SIPMethodType.REFER, true);
				
				SIPURI referToURI = dialog2.RemoteURI;
				// The Replaces parameter names dialog2 as the party being transferred will see it.
				// Its remote tag is given as to-tag and its local tag as from-tag.
				string appendString = "?Replaces=" + dialog2.CallID + ";to-tag=" + dialog2.RemoteTag + ";from-tag=" + dialog2.LocalTag;
				
				HeaderField referToHeader = new HeaderField("Refer-To", "<" + referToURI.BasicURIStringWithoutParameters + appendString + ">");
				HeaderField referredByHeader = new HeaderField("Referred-By", dialog1.LocalURI.ExtendedURIStringWithParameters);
				
				// Both headers are inserted after CSeq, so the one inserted second ends up first:
				// Refer-To comes before Referred-By.
				referRequest.HeaderFields.InsertAfter("CSeq", referredByHeader);
				referRequest.HeaderFields.InsertAfter("CSeq", referToHeader);
				
				sipClient.SendRequest(referRequest, cookieTag);
			}
		}
		/// <summary>
		/// Sends a REFER request to transfer a call from one user to another possibly third party.
		/// </summary>
		/// <param name="dialogID">dialog ID of the dialog that will send the REFER request.</param>
		/// <param name="referToURI">SIP URI of the party being transferred.</param>
		/// <param name="cookieTag">user defined data to attach to the REFER request.</param>
		public void ReferDialog(string dialogID, SIPURI referToURI, object cookieTag) {
			ReferDialog(null, dialogID, referToURI, cookieTag);
		}
		/// <summary>
		/// Sends a REFER request to transfer a call from one user to another possibly third party.
		/// </summary>
		/// <param name="proxyServer">SIP proxy server to send the REFER request to.</param>
		/// <param name="dialogID">dialog ID of the dialog that will send the REFER request.</param>
		/// <param name="referToURI">SIP URI of the party being transferred.</param>
		/// <param name="cookieTag">user defined data to attach to the REFER request.</param>
		public void ReferDialog(string proxyServer, string dialogID, SIPURI referToURI, object cookieTag) {
			Dialog dialog = sipClient.GetDialog(dialogID);
			
			if (dialog != null) {
				SipRequest referRequest = dialog.GenerateRequest(SIPMethodType.REFER, true);
				
				// This changes the caller's SIPURI object, which is passed in by reference, adding
				// method=INVITE to it.
				referToURI.Parameters["method"] = "INVITE";
				HeaderField referToHeader = new HeaderField("Refer-To", referToURI.ExtendedURIStringWithParameters);
				HeaderField referredByHeader = new HeaderField("Referred-By", dialog.LocalURI.ExtendedURIStringWithParameters);
				
				referRequest.HeaderFields.InsertAfter("CSeq", referredByHeader);
				referRequest.HeaderFields.InsertAfter("CSeq", referToHeader);
				
				if (proxyServer == null) {
					sipClient.SendRequest(referRequest, cookieTag);
				} else {
					sipClient.SendRequestThroughProxy(referRequest, proxyServer, cookieTag);
				}
			}
		}
		
		public void AcceptReplacementRefer(string existingDialogID, string replacementDialogID, string contentType, string messageBody, object cookieTag) {
			Dialog dialog1 = sipClient.GetDialog(existingDialogID);
			Dialog dialog2 = sipClient.GetDialog(replacementDialogID);
			// The existing dialog is a confirmed call. The replacement call is answered before the
			// old dialog is ended with BYE.
			if ((dialog1 != null) && (dialog2 != null) && (dialog1.DialogState == DialogState.Confirmed)) {
				AcceptIncomingDialogInvite(replacementDialogID, contentType, messageBody, cookieTag);
				TerminateDialog(existingDialogID);
			}
		}
		
		public void DeclineReplacementRefer(string replacementDialogID) {
			DeclineIncomingDialogInvite(replacementDialogID);
		}
		
		public void AcceptRefer(string dialogID) {
			Dialog dialog = sipClient.GetDialog(dialogID);
			if ((dialog != null) && (dialog.PendingReferTransaction != null) && (dialog.DialogState == DialogState.Confirmed)) {
				// The 202 is followed at once by a NOTIFY with a 200 sipfrag. The NOTIFY reports
				// success without waiting for the new call to be set up.
				sipClient.SendResponse(dialog.PendingReferTransaction, 202, "Accepted");
				
				SipRequest notifyRequest = dialog.GenerateRequest(SIPMethodType.NOTIFY, true);
				notifyRequest.HeaderFields.Add("Content-Type", "message/sipfrag;version=2.0");
				notifyRequest.MessageBody = "SIP/2.0 200 OK";
				
				sipClient.SendRequest(notifyRequest, null);
			}
		}
		
		public void DeclineRefer(string dialogID) {
			Dialog dialog = sipClient.GetDialog(dialogID);
			if ((dialog != null) && (dialog.PendingReferTransaction != null) && (dialog.DialogState == DialogState.Confirmed)) {
				sipClient.SendResponse(dialog.PendingReferTransaction, 403, "Forbidden");
			}
		}
		#endregion
		
		
		#region Tracing Methods
		/// <summary>
		/// Enables or disables logging of research data.
		/// </summary>
		public static bool EnableTracing {
			set {
				TraceManager.EnableUpdates = value;
			}
			get {
				return TraceManager.EnableUpdates;
			}
		}
		/// <summary>
		/// Adds a tracing message and associated title and description text.
		/// </summary>
		/// <param name="title">message title.</param>
		/// <param name="description">message description.</param>
		public static void AddInformationalTraceMessage(string title, string description) {
			TraceManager.AddTraceMessage(TraceMessageType.Informational, title, description, "", "");
		}
		/// <summary>
		/// Adds a warning tracing message and associated title and description text.
		/// </summary>
		/// <param name="title">message title.</param>
		/// <param name="description">message description.</param>
		public static void AddWarningTraceMessage(string title, string description) {
			TraceManager.AddTraceMessage(TraceMessageType.Warning, title, description, "", "");
		}
		/// <summary>
		/// Adds an error tracing message and associated title and description text.
		/// </summary>
		/// <param name="title">message title.</param>
		/// <param name="description">message description.</param>
		public static void AddErrorTraceMessage(string title, string description) {
			TraceManager.AddTraceMessage(TraceMessageType.Error, title, description, "", "");
		}
		/// <summary>
		/// Shows the tracing log user interface.
		/// </summary>
		public static void ShowTracingUI() {
			TraceManager.ShowTracingUI();
		}
		/// <summary>
		/// Hides the tracing log user interface.
		/// </summary>
		public static void HideTracingUI() {
			TraceManager.HideTracingUI();
		}
		/// <summary>
		/// Saves the tracing file to the given filename
		/// </summary>
		/// <param name="filename">filename to save logging log to.</param>
		public static void SaveTraceFile(string filename) {
			TraceManager.SaveTracefile(filename);
		}
		/// <summary>
		/// Clears all tracing data that has been accumulated.
		/// </summary>
		public static void ClearTraceData() {
			TraceManager.ClearMessages();
		}
		#endregion
		
		
		#region Private Methods
		/// <summary>
		/// This method initializes the SIP client and should only be called once in an applications life.
		/// </summary>
		private void Initialize() {
			sipClient.Response += new ResponseEventHandler(sipClient_Response);
			
			sipClient.Request += new RequestEventHandler(sipClient_Request);
			
			sipClient.RequestTimeout += new RequestTimeoutHandler(sipClient_RequestTimeout);
			
			sipClient.RequestCanceled += new RequestCanceledEventHandler(sipClient_RequestCanceled);
			
			pendingDialogAcks = new List<Dialog>();
			// The first tick fires immediately, and later ticks every 2000 ms. The timer is
			// created last, after the list it scans.
			dialogTimer = new Timer(new TimerCallback(DialogTimer), this, 0, 2000);
		}
		
		private void ProcessRegistrationRequest(ref REGISTERRequest regRequest) {
			RegistrationContainer container = null;
			
			// check if we have registered for this URI, in which case the CSeqNumber must be incremented for the new request
			container = (RegistrationContainer)registrations[regRequest.RequestURI.BasicURIStringWithoutParameters];
			// CSeq is an int, so container.CSeq + 1 wraps to a negative number instead of
			// exceeding Int32.MaxValue, and this comparison can never be true. At CSeq =
			// 2147483647, the increment below wraps to -2147483648.
			if ((container != null) && ((container.CSeq + 1) > Int32.MaxValue)) {
				// we cannot increment the counter anymore since it would go over the 32-bit word limit, so re-register instead.
				registrations.Remove(regRequest.RequestURI.BasicURIStringWithoutParameters);
				container = null;
			}
			
			// A new registration starts with a new Call-ID, From tag and CSeq. Every later
			// REGISTER for the same URI reuses the Call-ID and tag and bumps CSeq by one, so the
			// registrar sees the same registration being refreshed rather than a second one.
			if (container == null) {
				// we did not register for this container, so create a new one
				container = new RegistrationContainer();
				container.CallID = GUIDUtils.CreateNewGUIDTag() + "@" + DNSUtils.GetLocalIPAddress();
				container.registrationURI = regRequest.RequestURI;
				container.CSeq = GUIDUtils.GenerateCSeqNumber();
				container.Tag = GUIDUtils.CreateNewGUIDTag();
				// The key is the request URI without parameters, so two URIs that differ only in
				// parameters share a single container.
				registrations.Add(regRequest.RequestURI.BasicURIStringWithoutParameters, container);
			} else {
				container.CSeq++;
			}
			
			// add a tag to the From header since registrations always require this for some reason (even though it is a forbidden header tag).
			regRequest.HeaderFields["From"].Parameters["tag"] = container.Tag;
			// patch the CSeq of the request
			regRequest.CSeq = container.CSeq;
			// patch the call ID from previous registrations
			regRequest.HeaderFields["Call-ID"].FieldValue = container.CallID;
		}
		#endregion
		
		
		#region Internal Event Methods
		/// <summary>
		/// Raises a new IncomingReferRequest.
		/// </summary>
		/// <param name="dialogID">dialog ID that describes the REFER that was received.</param>
		/// <param name="referToURI">SIP URI referring to what SIP URI the call is being transferred to.</param>
		/// <param name="referredByURI">SIP URI referring to the user request the transfer.</param>
		internal void RaiseIncomingReferRequestEvent(string dialogID, SIPURI referToURI, SIPURI referredByURI) {
			if (IncomingReferRequestReceived != null) {
				IncomingReferRequestReceived(dialogID, referToURI, referredByURI);
			}
		}
		/// <summary>
		/// Raises an event to indicate that a dialog has ended for the given dialog ID.
		/// </summary>
		/// <param name="dialogID">dialog ID that ended.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseDialogEndedEvent(string dialogID, object cookieTag) {
			if (DialogEnded != null) {
				DialogEnded(dialogID, cookieTag);
			}
		}
		/// <summary>
		/// Raises a Message Waiting event specifying wether there are new messages waiting.
		/// </summary>
		/// <param name="mailboxURI">URI of the mailbox who may or may not have new messages waiting.</param>
		/// <param name="newMessages">True to indicate there are new messages waiting. False to indicate there are no new messages waiting.</param>
		internal void RaiseMessageWaitingEvent(SIPURI mailboxURI, bool newMessages) {
			if (MessageWaiting != null) {
				MessageWaiting(mailboxURI, newMessages);
			}
		}
		/// <summary>
		/// Raises an event to indicate that a dialog has failed.
		/// </summary>
		/// <param name="dialogID">dialog ID that has failed.</param>
		/// <param name="failureCode">SIP failure reason code.</param>
		/// <param name="failureDescription">SIP failure reason phrase.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseDialogFailedEvent(string dialogID, int failureCode, string failureDescription, object cookieTag) {
			if (DialogFailed != null) {
				DialogFailed(dialogID, failureCode, failureDescription, cookieTag);
			}
		}
		/// <summary>
		/// Raises an event that authorization is required for the specified transaction.
		/// </summary>
		/// <param name="originalTransaction">transaction that requires authorization.</param>
		/// <param name="authInfo">user defined authorization info to be sent with the authorization (web site, username/password info)</param>
		internal void RaiseRequestRequiresAuthEvent(SIPClientTransaction originalTransaction, ref AuthorizationInfo authInfo) {
			if (RequestRequiresAuthorization != null) {
				RequestRequiresAuthorization(new SIPURI(originalTransaction.Request.HeaderFields["From"].FieldValue), authInfo, originalTransaction.Tag);
			}
		}
		/// <summary>
		/// Raises an event that authorization has failed for a registration.
		/// </summary>
		/// <param name="originalTransaction">transaction that authorization failed on.</param>
		internal void RaiseAuthorizationFailedEvent(SIPClientTransaction originalTransaction) {
			if (AuthorizationFailed != null) {
				AuthorizationFailed(new SIPURI(originalTransaction.Request.HeaderFields["From"].FieldValue), originalTransaction.Request.AuthorizationInfo, originalTransaction.Tag);
			}
		}
		/// <summary>
		/// Raises an event telling if a registration was successful and at what duration the registration is valid for in seconds.
		/// </summary>
		/// <param name="expires">number of seconds the registration is valid for.</param>
		/// <param name="cookieTag">user defined data for the registration.</param>
		internal void RaiseRegistrationSucceededEvent(int expires, object cookieTag) {
			if (RegistrationSucceeded != null) {
				RegistrationSucceeded(expires, cookieTag);
			}
		}
		/// <summary>
		/// Raises an event telling that a registration has failed.
		/// </summary>
		/// <param name="cookieTag">user defined data for the registration that failed.</param>
		internal void RaiseRegistrationFailedEvent(object cookieTag) {
			if (RegistrationFailed != null) {
				RegistrationFailed(cookieTag);
			}
		}
		/// <summary>
		/// Raises a dialog trying event indicating that the SIP client has sent a new outgoing INVITE (call) and has not received a response yet.
		/// </summary>
		/// <param name="dialogID">dialog ID of the this dialog that is starting.</param>
		/// <param name="replacementDialogID">dialog ID of the replacement dialog if this dialog is replacing another dialog. otherwise null.</param>
		/// <param name="remoteURI">SIP URI for the remote extension.</param>
		/// <param name="remoteIP">SIP IP that the remote server was received from.</param>
		/// <param name="remotePort">SIP port that the remote server was received from.</param>
		/// <param name="toURI">SIP URI that this call was sent to.</param>
		/// <param name="contentType">content type of the message body (SDP).</param>
		/// <param name="messageContent">message body from the response.</param>
		/// <param name="reInvite">True to indicate this is a re-INVITE dialog. False to indicate otherwise.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseDialogTryingEvent(string dialogID, string replacementDialogID, SIPURI remoteURI, string remoteIP, int remotePort, SIPURI toURI, string contentType, string messageContent, bool reInvite, object cookieTag) {
			if (DialogTrying != null) {
				DialogTrying(this, new IncomingDialogEventArgs(dialogID, replacementDialogID, remoteURI, remoteIP, remotePort, toURI, contentType, messageContent, reInvite, cookieTag));
			}
		}
		/// <summary>
		/// Raises a dialog started event indicating that the SIP client has sent a new outgoing INVITE (call) and it has been accepted.
		/// </summary>
		/// <param name="dialogID">dialog ID of the this dialog that is starting.</param>
		/// <param name="replacementDialogID">dialog ID of the replacement dialog if this dialog is replacing another dialog. otherwise null.</param>
		/// <param name="remoteURI">SIP URI for the remote extension.</param>
		/// <param name="remoteIP">SIP IP that the remote server was received from.</param>
		/// <param name="remotePort">SIP port that the remote server was received from.</param>
		/// <param name="toURI">SIP URI that this call was sent to.</param>
		/// <param name="contentType">content type of the message body (SDP).</param>
		/// <param name="messageContent">message body from the response.</param>
		/// <param name="reInvite">True to indicate this is a re-INVITE dialog. False to indicate otherwise.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseDialogStartedEvent(string dialogID, string replacementDialogID, SIPURI remoteURI, string remoteIP, int remotePort, SIPURI toURI, string contentType, string messageContent, bool reInvite, object cookieTag) {
			if (DialogStarted != null) {
				DialogStarted(this, new IncomingDialogEventArgs(dialogID, replacementDialogID, remoteURI, remoteIP, remotePort, toURI, contentType, messageContent, reInvite, cookieTag));
			}
		}
		/// <summary>
		/// Raises a transfer accepted event for the given dialog with the specified extension.
		/// </summary>
		/// <param name="dialogID">dialog ID of the dialog being transferred.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseTransferAcceptedEvent(string dialogID, object cookieTag) {
			if (TransferAccepted != null) {
				TransferAccepted(dialogID, cookieTag);
			}
		}
		/// <summary>
		/// Raises a transfer denied event for the given dialog and extension.
		/// </summary>
		/// <param name="dialogID">dialog ID of the dialog failing the transfer.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseTransferDeniedEvent(string dialogID, object cookieTag) {
			if (TransferDenied != null) {
				TransferDenied(dialogID, cookieTag);
			}
		}
		/// <summary>
		/// Raises an incoming dialog event for an incoming INVITE request that has not been answered.
		/// </summary>
		/// <param name="dialogID">dialog ID of the dialog that is starting.</param>
		/// <param name="replacementDialogID">dialog ID of the replacement dialog if this dialog is replacing another dialog. otherwise null.</param>
		/// <param name="remoteURI">SIP URI for the remote extension that has called.</param>
		/// <param name="remoteIP">SIP IP that the remote server was received from.</param>
		/// <param name="remotePort">SIP port that the remote server was received from.</param>
		/// <param name="toURI">SIP URI that this call was sent to.</param>
		/// <param name="contentType">content type of the message body (SDP).</param>
		/// <param name="messageContent">message body from the response.</param>
		/// <param name="reInvite">True to indicate this is a re-INVITE dialog. False to indicate otherwise.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseIncomingDialogInviteEvent(string dialogID, string replacementDialogID, SIPURI remoteURI, string remoteIP, int remotePort, SIPURI toURI, string contentType, string messageContent, bool reInvite, object cookieTag) {
			if (IncomingDialogInvite != null) {
				IncomingDialogInvite(this, new IncomingDialogEventArgs(dialogID, replacementDialogID, remoteURI, remoteIP, remotePort, toURI, contentType, messageContent, reInvite, cookieTag));
			}
		}
		/// <summary>
		/// Raises a Dialog ReInvite event indicating that a re-INVITE message was received for an existing confirmed dialog.
		/// </summary>
		/// <param name="dialogID">dialog ID of the dialog receiving the re-INVITE.</param>
		/// <param name="replacementDialogID">dialog ID of the replacement dialog if this dialog is replacing another dialog. otherwise null.</param>
		/// <param name="remoteURI">SIP URI for the remote extension that has called.</param>
		/// <param name="remoteIP">SIP IP that the remote server was received from.</param>
		/// <param name="remotePort">SIP port that the remote server was received from.</param>
		/// <param name="toURI">SIP URI that this call was sent to.</param>
		/// <param name="contentType">content type of the message body (SDP).</param>
		/// <param name="messageContent">message body from the response.</param>
		/// <param name="reInvite">True to indicate this is a re-INVITE dialog. False to indicate otherwise.</param>
		/// <param name="cookieTag">user defined data from the dialog.</param>
		internal void RaiseDialogReInviteEvent(string dialogID, string replacementDialogID, SIPURI remoteURI, string remoteIP, int remotePort, SIPURI toURI, string contentType, string messageContent, bool reInvite, object cookieTag) {
			if (DialogReInvite != null) {
				DialogReInvite(this, new IncomingDialogEventArgs(dialogID, replacementDialogID, remoteURI, remoteIP, remotePort, toURI, contentType, messageContent, reInvite, cookieTag));
			}
		}
		/// <summary>
		/// Raises an event to indicate that an INFO message has been received.
		/// </summary>
		/// <param name="dialogID">dialog ID of the dialog that sent the INFO message.</param>
		/// <param name="contentType">content type of the INFO message contents.</param>
		/// <param name="content">content of the INFO message.</param>
		internal void RaiseInfoRequestReceivedEvent(string dialogID, string contentType, string content) {
			if (InfoRequestReceived != null) {
				InfoRequestReceived(dialogID, contentType, content);
			}
		}
		#endregion
		
		
		#region Classes
		/// <summary>
		/// Per-URI registration state kept between REGISTER requests, so that refreshes reuse the
		/// same Call-ID and From tag and carry a CSeq that always goes up.
		/// </summary>
		private class RegistrationContainer {
			public string CallID = "";
			public SIPURI registrationURI;
			public int CSeq;
			public string Tag = "";
		}
		#endregion
		
		
		#region Event Handling Methods
		private void sipClient_RequestCanceled(object sender, RequestEventArgs e) {
			// The dialog is removed before the event is raised, so a DialogEnded handler that
			// looks up this dialog ID no longer finds it.
			if (e.Transaction.Dialog != null) {
				sipClient.RemoveDialog(e.Transaction.Dialog);
				RaiseDialogEndedEvent(e.Transaction.Dialog.DialogID, e.Transaction.Dialog.Tag);
			}
		}
		
		private void sipClient_RequestTimeout(object sender, RequestTimeoutEventArgs e) {
			switch (e.Transaction.Request.SIPMethodType) {
				case SIPMethodType.REGISTER:
					RaiseRegistrationFailedEvent(e.Cookie);
					break;
				case SIPMethodType.INVITE:
					if (e.Transaction.Dialog != null) {
						// An INVITE that timed out before any dialog existed is reported with an
						// empty dialog ID. The failure-response path in INVITEResponseHandler
						// reports the same case with null, so handlers must accept both.
						RaiseDialogFailedEvent(e.Transaction.Dialog.DialogID, 408, "Request Timeout", e.Cookie);
					} else {
						RaiseDialogFailedEvent("", 408, "Request Timeout", e.Cookie);
					}
					break;
				case SIPMethodType.BYE:
				case SIPMethodType.CANCEL:
					if (e.Transaction.Dialog != null) {
						sipClient.RemoveDialog(e.Transaction.Dialog);
						RaiseDialogEndedEvent(e.Transaction.Dialog.DialogID, e.Transaction.Dialog.Tag);
					}
					break;
				default:
					break;
			}
		}
		
		private void sipClient_Request(object sender, RequestEventArgs e) {
			switch (e.Request.SIPMethodType) {
				case SIPMethodType.OPTIONS:
					OPTIONSRequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.INVITE:
					INVITERequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.ACK:
					ACKRequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.CANCEL:
					CANCELRequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.BYE:
					BYERequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.NOTIFY:
					NOTIFYRequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.REFER:
					REFERRequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.REGISTER:
					REGISTERRequestHandler(e.Transaction, e.Request);
					break;
				case SIPMethodType.INFO:
					INFORequestHandler(e.Transaction, e.Request);
					break;
				default:
					// Any method not listed in this switch gets a 501. MESSAGE and SUBSCRIBE, for
					// example, are refused.
					sipClient.SendResponse(e.Transaction, 501, "Not Implemented");
					break;
			}
		}
		
		private void sipClient_Response(object sender, ResponseEventArgs e) {
			// filter out authenticate responses which will occur for any method type.
			if ((e.Response.ReasonCode == 401) || (e.Response.ReasonCode == 407)) {
				AuthenticationResponseHandler(e.Transaction, e.Response);
				return;
			}
			
			switch (e.Transaction.Request.SIPMethodType) {
				case SIPMethodType.REGISTER:
					REGISTERResponseHandler(e.Transaction, e.Response);
					break;
				case SIPMethodType.INVITE:
					INVITEResponseHandler(e.Transaction, e.Response);
					break;
				case SIPMethodType.REFER:
					REFERResponseHandler(e.Transaction, e.Response);
					break;
				case SIPMethodType.CANCEL:
					CANCELResponseHandler(e.Transaction, e.Response);
					break;
				case SIPMethodType.BYE:
					BYEResponseHandler(e.Transaction, e.Response);
					break;
				default:
					break;
			}
		}
		#endregion
		
		
		#region SIP Request Handling Methods
		private void REFERRequestHandler(SIPServerTransaction transaction, SipRequest request) {
			if (transaction.Dialog != null) {
				if (request.HeaderFields.Contains("Refer-To")) {
					transaction.Dialog.PendingReferTransaction = transaction;
					
					SIPURI referToURI = new SIPURI(request.HeaderFields["Refer-To"].FieldValue);
					SIPURI referredByURI = new SIPURI();
					if (request.HeaderFields.Contains("Referred-By")) {
						referredByURI.ParseURI(request.HeaderFields["Referred-By"].FieldValue);
					}
					
					// REFER is answered here only with 100 Trying, and the transaction is kept in
					// PendingReferTransaction. The final 202 or 403 is sent later, by AcceptRefer
					// or DeclineRefer, once the application has decided.
					sipClient.SendResponse(transaction, 100, "Trying");
					
					RaiseIncomingReferRequestEvent(transaction.Dialog.DialogID, referToURI, referredByURI);
				} else {
					sipClient.SendResponse(transaction, 400, "Bad Request");
				}
			} else {
				// A REFER outside an existing dialog is refused.
				sipClient.SendResponse(transaction, 481, "Call/Transaction Does Not Exist");
			}
		}
		
		private void INFORequestHandler(SIPServerTransaction transaction, SipRequest request) {
			// The 200 OK is sent before any checks, so INFO is acknowledged even outside a dialog
			// or without a Content-Type. In those two cases no event is raised.
			sipClient.SendResponse(transaction, 200, "OK");
			
			if ((transaction.Dialog != null) && (request.HeaderFields.Contains("Content-Type"))) {
				RaiseInfoRequestReceivedEvent(transaction.Dialog.DialogID, request.HeaderFields["Content-Type"].FieldValue, request.MessageBody);
			}
		}
		
		private void NOTIFYRequestHandler(SIPServerTransaction transaction, SipRequest request) {
			// NOTIFY is always acknowledged with 200 OK, whatever its body contains.
			sipClient.SendResponse(transaction, 200, "OK");
			
			if (transaction.Dialog != null) { // an existing dialog notifying of something like a transfer
				try {
                    // Expects a sipfrag status line such as "SIP/2.0 200 OK"; StatusCode captures
                    // 200. If the body is null, Regex.Match throws and the catch below swallows
                    // the exception.
                    Match statusMatch = Regex.Match(request.MessageBody, @"SIP/(?<ProtocolVersion>.+)\s+(?<StatusCode>\d+)\s+(?<ReasonPhrase>.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
					if (statusMatch.Success) {
						// A 2xx status in the sipfrag means the transferee has reached the
						// transfer target, so this leg of the call is hung up.
						if (statusMatch.Groups["StatusCode"].Value.StartsWith("2")) { // call confirmed, disconnect from the call
							TerminateDialog(transaction.Dialog.DialogID);
						}
					}
				} catch {
					// invalid content type, we don't have to worry about ending the dialog though
				}
			} else { // a new NOTIFY sent out of the blue as specified by events
				if (request.HeaderFields.Contains("Event")) {
					// A mailbox's message-summary (RFC 3842) tells whether messages are waiting.
					if (String.Compare(request.HeaderFields["Event"].FieldValue, "message-summary", true) == 0) {
						RaiseMessageWaitingEvent(new SIPURI(request.HeaderFields["From"].FieldValue), Regex.IsMatch(request.MessageBody, @"Messages-Waiting:\s*yes", RegexOptions.IgnoreCase));
					}
				}
			}
		}
		
		private void BYERequestHandler(SIPServerTransaction transaction, SipRequest request) {
			Dialog dialog = transaction.Dialog;
			if (dialog != null) {
				// A BYE for a dialog still in Early state gets no response at all here.
				if ((dialog.DialogState == DialogState.Confirmed) || (dialog.DialogState == DialogState.Completed)) {
					SipResponse byeResponse = dialog.GenerateResponse(request, 200, "OK");
					sipClient.SendResponse(transaction, byeResponse);
					sipClient.RemoveDialog(dialog);
					RaiseDialogEndedEvent(dialog.DialogID, dialog.Tag);
				}
			}
		}
		
		private void CANCELRequestHandler(SIPServerTransaction transaction, SipRequest request) {
			Dialog dialog = transaction.Dialog;
			if (dialog != null) {
				if (dialog.DialogState == DialogState.Early) {
					// sent by the client. no action should be taken here.
				}
			}
		}
		
		private void ACKRequestHandler(SIPServerTransaction transaction, SipRequest request) {
			Dialog dialog = transaction.Dialog;
			if (dialog != null) {
				// Only the ACK that completes a 200 OK confirms the dialog. An ACK that arrives in
				// any other state is ignored.
				if (dialog.DialogState == DialogState.Completed) {
					dialog.Confirm();
					
					string contentType = "";
					// The media description reported is the one from the dialog's original
					// request, not from this ACK.
					if (dialog.OriginalRequest.HeaderFields.Contains("Content-Type")) {
						contentType = dialog.OriginalRequest.HeaderFields["Content-Type"].FieldValue;
					}
					bool reInvite = false;
					if (dialog.PendingReInviteTransaction != null) {
						reInvite = true;
					}
					
					// Taking the dialog off pendingDialogAcks stops the 10-second timer from
					// hanging up a call whose ACK arrived in time.
					lock (pendingDialogAcks) {
						if (pendingDialogAcks.Contains(dialog)) {
							pendingDialogAcks.Remove(dialog);
						}
					}
					
					RaiseDialogStartedEvent(dialog.DialogID, null, dialog.RemoteURI, request.SentFrom, request.SentFromPort, dialog.LocalURI, contentType, dialog.OriginalRequest.MessageBody, reInvite, dialog.Tag);
				}
			}
		}
		
		private void INVITERequestHandler(SIPServerTransaction transaction, SipRequest request) {
			string contentType = "";
			if (request.HeaderFields.Contains("Content-Type")) {
				contentType = request.HeaderFields["Content-Type"].FieldValue;
			}
			
			// check if this is a REFER
			string replacementDialogID = null;
			// The Replaces header carries the Call-ID plus to-tag and from-tag parameters; all
			// three must match a known dialog. An INVITE that names a dialog this client does not
			// have is refused with 481, and no dialog is created for it.
			if (request.HeaderFields.Contains("Replaces")) {
				Dialog replaceDialog = sipClient.Dialogs.FindDialog(request.HeaderFields["Replaces"].FieldValue, request.HeaderFields["Replaces"].Parameters["to-tag"], request.HeaderFields["Replaces"].Parameters["from-tag"]);
				if (replaceDialog != null) {
					replacementDialogID = replaceDialog.DialogID;
				} else {
					sipClient.SendResponse(transaction, 481, "Call/Transaction Does Not Exist");
					return;
				}
			}
			
			SIPURI remoteURI = new SIPURI(request.HeaderFields["From"].FieldValue);
			SIPURI toURI = request.RequestURI;
			
			// Only an INVITE on a Confirmed dialog counts as a re-INVITE. Its transaction is
			// stored so that AcceptIncomingDialogInvite or DeclineIncomingDialogInvite can answer
			// it later. Any other INVITE creates a new dialog.
			if ((transaction.Dialog != null) && (transaction.Dialog.DialogState == DialogState.Confirmed)) {
				// re-INVITE
				transaction.Dialog.PendingReInviteTransaction = transaction;
				
				RaiseDialogReInviteEvent(transaction.Dialog.DialogID, replacementDialogID, remoteURI, request.SentFrom, request.SentFromPort,
					toURI, contentType, request.MessageBody, true, null);
			} else {
				// respond with 180 Ringing at first
				Dialog dialog = sipClient.CreateNewDialog(transaction, 180, "Ringing");
				
				// call incoming event
				RaiseIncomingDialogInviteEvent(dialog.DialogID, replacementDialogID, remoteURI, request.SentFrom, request.SentFromPort,
					toURI, contentType, request.MessageBody, false, null);
			}
		}
		
		private void OPTIONSRequestHandler(SIPServerTransaction transaction, SipRequest request) {
			// The Allow list here matches the methods handled in sipClient_Request, apart from
			// REGISTER, which is dispatched but answered by nothing.
			SipResponse optionsResponse = transaction.Request.CreateResponse(200, "OK");
			optionsResponse.HeaderFields.Add("Allow", SIPGlobals.SIPAllow);
			optionsResponse.HeaderFields.Add("Accept", "application/sdp");
			optionsResponse.HeaderFields.Add("Accept-Language", "en");
			sipClient.SendResponse(transaction, optionsResponse);
		}
		
		private void REGISTERRequestHandler(SIPServerTransaction transaction, SipRequest request) {
		}
		#endregion
		
		
		#region SIP Response Handling Methods
		private void CANCELResponseHandler(SIPClientTransaction transaction, SipResponse response) {
			// A CANCEL sent by TerminateDialog for an early dialog carries the Dialog object as
			// its cookie. That cookie is how the dialog is found here. The CANCEL sent for a bare
			// client transaction passes a null cookie and ends nothing here.
			if ((transaction.Tag != null) && (transaction.Tag is Dialog)) {
				Dialog dialog = (Dialog)transaction.Tag;
				sipClient.RemoveDialog(dialog);
				RaiseDialogEndedEvent(dialog.DialogID, dialog.Tag);
			}
		}
		
		private void BYEResponseHandler(SIPClientTransaction transaction, SipResponse response) {
			if (transaction.Dialog != null) {
				// The dialog is removed on any final BYE response, not only on 2xx, so a rejected
				// BYE still ends the call locally.
				sipClient.RemoveDialog(transaction.Dialog);
				RaiseDialogEndedEvent(transaction.Dialog.DialogID, transaction.Dialog.Tag);
			}
		}
		
		private void REFERResponseHandler(SIPClientTransaction transaction, SipResponse response) {
			int status = response.ReasonCodeClass;
			
			// ReasonCodeClass groups response codes by hundreds, so any 2xx, including 202
			// Accepted, counts as the transfer being accepted. A 1xx provisional response waits
			// for the final one; every other class raises TransferDenied.
			if (status == 200) {
				if (transaction.Dialog != null) {
					RaiseTransferAcceptedEvent(transaction.Dialog.DialogID, transaction.Tag);
				}
			} else if (status != 100) {
				if (transaction.Dialog != null) {
					RaiseTransferDeniedEvent(transaction.Dialog.DialogID, transaction.Tag);
				}
			}
		}
		
		private void INVITEResponseHandler(SIPClientTransaction transaction, SipResponse response) {
			int status = response.ReasonCodeClass;
			
			switch (status) {
				case 100:
					if (transaction.Dialog != null) {
						string contentType = "";
						if (response.HeaderFields.Contains("Content-Type")) {
							contentType = response.HeaderFields["Content-Type"].FieldValue;
						}
						SIPURI toURI = new SIPURI(response.HeaderFields["To"].FieldValue);
						SIPURI remoteURI = new SIPURI(response.HeaderFields["From"].FieldValue);
						
						bool reInvite = false;
						if (transaction.Dialog.PendingReInviteTransaction != null) {
							reInvite = true;
						}
						
						// The URIs are taken from the response's To and From headers. In the event
						// arguments, To is passed as the remote URI and From as the to-URI, the
						// reverse of the order used for incoming dialogs.
						RaiseDialogTryingEvent(transaction.Dialog.DialogID, null, toURI, response.SentFrom, response.SentFromPort, remoteURI, contentType, response.MessageBody, reInvite, transaction.Tag);
					}
					break;
				case 200:
					if (transaction.Dialog != null) {
						string contentType = "";
						if (response.HeaderFields.Contains("Content-Type")) {
							contentType = response.HeaderFields["Content-Type"].FieldValue;
						}
						
						bool reInvite = false;
						// The same 200 class completes both a first INVITE and a re-INVITE.
						// ClientReInvite is set by ReInvite() and cleared here, so only the 200
						// that answers that re-INVITE is reported with reInvite = true.
						if ((transaction.Dialog.PendingReInviteTransaction != null) || (transaction.Dialog.ClientReInvite)) {
							reInvite = true;
						}
						
						transaction.Dialog.ClientReInvite = false;
						
						RaiseDialogStartedEvent(transaction.Dialog.DialogID, null, transaction.Dialog.RemoteURI, response.SentFrom, response.SentFromPort, transaction.Dialog.LocalURI, contentType, response.MessageBody, reInvite, transaction.Tag);
					}
					break;
				case 300:
					if (transaction.Dialog != null) {
						if (response.HeaderFields.Contains("Contact")) {
							// The redirect target becomes the To header and the Request-URI, and the
							// next hop is chosen from it again. The resend uses the same
							// transaction tag.
							transaction.Request.HeaderFields["To"].CopyValueWithParametersFrom(response.HeaderFields["Contact"]);
							transaction.Request.RequestURI = new SIPURI(response.HeaderFields["Contact"].FieldValue);
							transaction.Request.sendTo = "";
							
							sipClient.SendRequest(transaction.Request, transaction.Tag);
						} else {
							RaiseDialogFailedEvent(transaction.Dialog.DialogID, response.ReasonCode, response.ReasonPhrase, transaction.Tag);
						}
					}
					break;
				case 400:
					// we don't need to handle this case since there is a special invite cancel call
					if (response.ReasonCode != 487) {
						if (transaction.Dialog != null) {
							RaiseDialogFailedEvent(transaction.Dialog.DialogID, response.ReasonCode, response.ReasonPhrase, transaction.Tag);
						} else {
							RaiseDialogFailedEvent(null, response.ReasonCode, response.ReasonPhrase, transaction.Tag);
						}
					}
					break;
				default:
					if (transaction.Dialog != null) {
						RaiseDialogFailedEvent(transaction.Dialog.DialogID, response.ReasonCode, response.ReasonPhrase, transaction.Tag);
					} else {
						RaiseDialogFailedEvent(null, response.ReasonCode, response.ReasonPhrase, transaction.Tag);
					}
					break;
			}
		}
		
		private void REGISTERResponseHandler(SIPClientTransaction transaction, SipResponse response) {
			int responseClass = response.ReasonCodeClass;
			
			switch (responseClass) {
				case 100: // no-op
					break;
				case 200:
					// This 30-second value is used when the 200 OK has no Contact header with an
					// expires parameter. A top-level Expires header in the response is not read.
					// Convert.ToInt32 throws if the parameter is not numeric.
					int expires = 30;
					
					if (response.HeaderFields.Contains("Contact") && response.HeaderFields["Contact"].ContainsParameter("expires")) {
						expires = Convert.ToInt32(response.HeaderFields["Contact"].Parameters["expires"]);
					}
					
					// A REGISTER sent with Expires: 0 is an unregister. Dropping the container
					// makes the next registration for the URI start with a new Call-ID, tag and
					// CSeq.
					if ((transaction.Request.HeaderFields.Contains("Expires")) && (transaction.Request.HeaderFields["Expires"].FieldValue == "0")) {
						registrations.Remove(transaction.Request.RequestURI.BasicURIStringWithoutParameters);
					}
					
					RaiseRegistrationSucceededEvent(expires, transaction.Tag);
					break;
				default:
					// Any non-1xx, non-2xx response discards the registration state, so a retry
					// starts over with a new Call-ID. 401 and 407 never arrive here, because
					// sipClient_Response filters them out first.
					registrations.Remove(transaction.Request.RequestURI.BasicURIStringWithoutParameters);
					RaiseRegistrationFailedEvent(transaction.Tag);
					break;
			}
		}
		
		private void AuthenticationResponseHandler(SIPClientTransaction transaction, SipResponse response) {
			// we sent the authentication info already, so the authentication failed.
			if ((transaction.Request.HeaderFields.Contains("Authorization")) || (transaction.Request.HeaderFields.Contains("Proxy-Authorization"))) {
				// authorization failure
				RaiseAuthorizationFailedEvent(transaction);
			} else {
				AuthorizationInfo authInfo = new AuthorizationInfo();
				authInfo.method = transaction.Request.SIPMethodType;
				authInfo.SendRerequest = true;
				authInfo.uri = transaction.Request.RequestURI;
				
				// 401 code
				if (response.HeaderFields.Contains("WWW-Authenticate")) {
					authInfo.authType = AuthType.WWW;
					string wwwAuthInfo = response.HeaderFields["WWW-Authenticate"].FieldValue;
					
					// The value runs up to the first quote or comma, or to the end of the header.
					// Given realm="a.b", nonce="xyz", realm becomes a.b and nonce becomes xyz. If
					// the parameter is absent the match fails and the group value is an empty
					// string, never null.
					authInfo.realm = Regex.Match(wwwAuthInfo, @"realm\s*=\s*""?(?<Value>.*?)(?:["",]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled).Groups["Value"].Value;
					authInfo.nonce = Regex.Match(wwwAuthInfo, @"nonce\s*=\s*""?(?<Value>.*?)(?:["",]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled).Groups["Value"].Value;
					
					Match opaqueMatch = Regex.Match(wwwAuthInfo, @"opaque\s*=\s*""?(?<Value>.*?)(?:["",]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
					if (opaqueMatch.Success) {
						authInfo.opaque = opaqueMatch.Groups["Value"].Value;
					}
				} else if (response.HeaderFields.Contains("Proxy-Authenticate")) {
					authInfo.authType = AuthType.Proxy;
					string proxyAuthInfo = response.HeaderFields["Proxy-Authenticate"].FieldValue;
					
					authInfo.realm = Regex.Match(proxyAuthInfo, @"realm\s*=\s*""?(?<Value>.*?)(?:["",]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled).Groups["Value"].Value;
					authInfo.nonce = Regex.Match(proxyAuthInfo, @"nonce\s*=\s*""?(?<Value>.*?)(?:["",]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled).Groups["Value"].Value;
					
					Match opaqueMatch = Regex.Match(proxyAuthInfo, @"opaque\s*=\s*""?(?<Value>.*?)(?:["",]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
					if (opaqueMatch.Success) {
						authInfo.opaque = opaqueMatch.Groups["Value"].Value;
					}
				}
				
				RaiseRequestRequiresAuthEvent(transaction, ref authInfo);
				
				// The handler receives authInfo with SendRerequest already set to true, and can
				// set it to false to stop the retry. AuthorizationInfo is a class, so the handler's
				// changes reach this point.
				if (authInfo.SendRerequest) {
					// A REGISTER resend goes back through ProcessRegistrationRequest, which bumps
					// the stored CSeq and re-applies the stored Call-ID and tag, so the container
					// and the request stay in step. Bumping only the request's CSeq, as the other
					// branch does, would leave the container one behind, and the next refresh
					// would reuse a CSeq the registrar has already seen.
					if (transaction.Request.SIPMethodType == SIPMethodType.REGISTER) { // hack. might mess something up, but required for registrations to work
						REGISTERRequest registerRequest = (REGISTERRequest)transaction.Request;
						ProcessRegistrationRequest(ref registerRequest);
					} else {
						// A challenged request is resent with the next CSeq. For example, an
						// INVITE sent with CSeq 5 and answered with 407 goes out again as CSeq 6.
						transaction.Request.CSeq++;
					}
					transaction.Request.AuthorizationInfo = authInfo;
					sipClient.ResendRequest(transaction.Request, transaction.Tag);
				}
			}
		}
		#endregion
		
		
		#region Timeout Methods
		// this is really only meant to be an implementation detail that is completely hidden from the user.
		private static void DialogTimer(object state) {
			VoipSipClient client = (VoipSipClient)state;
			
			// Runs on a thread-pool thread every 2 seconds, starting immediately, while the public
			// methods add to and remove from pendingDialogAcks on other threads under its lock.
			// The scan walks a copy, so TerminateDialog, called below, may remove from the list.
			Dialog[] pendingDialogs;
			lock (client.pendingDialogAcks) {
				pendingDialogs = client.pendingDialogAcks.ToArray();
			}
			for (int i = 0; i< pendingDialogs.Length; i++) {
				Dialog dialog = pendingDialogs[i];
				// Dialogs already in Confirmed state are left alone here; they leave the list when
				// their ACK arrives or when TerminateDialog runs.
				if ((dialog.DialogState == DialogState.Early) || (dialog.DialogState == DialogState.Completed) || (dialog.DialogState == DialogState.Terminated)) {
					// The age is measured from AcceptTime, when the 200 OK went out, so how long
					// the call rang does not count. With a 2-second timer period, a dialog can
					// live for up to about 12 seconds before it is ended.
					if ((DateTime.Now - dialog.AcceptTime).TotalSeconds > 10) { // timeout after 10 seconds
						client.TerminateDialog(dialog.DialogID);
					}
				}
			}
		}
		#endregion
	}
}
