using System;
using System.Collections;
using System.Threading;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.SIP.Utils;
namespace TORTATOR.NET.SIP
{
	/// <summary>
	/// Summary description for TransactionLayer.
	/// </summary>
	internal class TransactionLayer
	{
		public event IncomingSipRequestHandler SipRequestReceived;

		public event IncomingSipResponseHandler SipResponseReceived;

		public event TransactionTimeoutEventHandler TransactionTimeout;

		public event CancelTransactionEventHandler CancelTransaction;

		/// <summary>
		/// How long a transaction should live (in milliseconds) until it's timed out.  Default is 32000 milliseconds (32 seconds).
		/// </summary>
		private int maxTimerValue = 32000;

		/// <summary>
		/// The amount of time a Non-INVITE client transaction will wait to receive a response after having sent a request before resending the request.
		/// </summary>
		internal const int T1Value = 500;

		/// <summary>
		/// The amount of time a Non-INVITE client transaction will wait after moving to completed state before transitioning to terminated state.
		/// </summary>
		private const int T4Value = 5000;

		/// <summary>
		/// The amount of time a client transaction will wait between resending requests until it transitions into the 'Proceeding' state.
		/// </summary>
		private const int T2Value = 4000;

		/// <summary>
		/// The amount of time a client INVITE transaction will wait after moving to completed state before transitioning to terminated state.
		/// </summary>
		private const int TimerDValue = 32000;

		/// <summary>
		/// Incomming and outgoing transport messages are processed by this message transprort object and raise events through the TransactionLayer.
		/// </summary>
		private TransportLayer msgTrans;

		/// <summary>
		/// A collection of dialog transactions that are currently outstanding.
		/// </summary>
		private SIPTransactionCollection clientTransactions;

		/// <summary>
		/// A collection of dialog transactions that are currently outstanding.
		/// </summary>
		private SIPTransactionCollection serverTransactions;

		/// <summary>
		/// This timer object controls the retranmission of request messages and 
		/// the destruction of transaction objects.
		/// </summary>
		private System.Threading.Timer clientTransactionTimer;

		/// <summary>
		/// Guards clientTransactions against the 100 ms timer thread; taken by SendRequest,
		/// response matching, the timer and LockClientTransactions callers.
		/// </summary>
		private System.Threading.Mutex clientTransactionMutex;

		/// <summary>
		/// Class constructor.
		/// </summary>
		public TransactionLayer(TransportLayer transportLayer)
		{
			clientTransactions = new SIPTransactionCollection();
            serverTransactions = new SIPTransactionCollection();

			msgTrans = transportLayer;
			
			// Register with the event delegate in message transport.
			msgTrans.RequestReceived += new IncomingRequestMessageHandler(msgTrans_RequestReceived);
			msgTrans.ResponseReceived += new IncomingResponseMessageHandler(msgTrans_ResponseReceived);

			clientTransactionMutex = new System.Threading.Mutex();
			// Fires immediately and then every 100 ms, so retransmit and timeout checks are
			// accurate to about 100 ms.
			clientTransactionTimer = new System.Threading.Timer(new TimerCallback(clientTransactionTimer_Elapsed), this, 0, 100);
		}

		public SIPTransactionCollection ClientTransactions
		{
			get{ return clientTransactions; }
		}

		/// <summary>
		/// Callers must pair this with UnlockClientTransactions on the same thread, because a Mutex
		/// may only be released by the thread that owns it.
		/// </summary>
		public void LockClientTransactions()
		{
			clientTransactionMutex.WaitOne();
		}

		public void UnlockClientTransactions()
		{
			clientTransactionMutex.ReleaseMutex();
		}

		/// <summary>
		/// Creates and registers a client transaction, fills in a Via branch, a From tag and a
		/// Contact where missing, and then sends the request. The returned transaction carries the
		/// cookie in Tag.
		/// </summary>
		public SIPClientTransaction SendRequest(SipRequest request, object cookie)
		{
			SIPClientTransaction transaction = new SIPClientTransaction(request);
			transaction.Tag = cookie;
			
			// Setup required headers.
			if (request.SIPMethodType != SIPMethodType.CANCEL) {
				// The branch is the key that responses are matched on. A CANCEL keeps the branch
				// of the request it cancels, and its transaction ID adds a "CANCEL" suffix
				// instead.
				request.HeaderFields["Via"].Parameters["branch"] = transaction.TransactionID;
			}
			
			// If there's 'tag' client param, We've set one so we need to check the other one.
			if (!request.HeaderFields["From"].ContainsParameter("tag"))
			{
				// An existing From tag is kept, so a request sent within an established dialog
				// does not change its tag.
				request.HeaderFields["From"].Parameters["tag"] = GUIDUtils.CreateNewGUIDTag();
			}

			if (!request.HeaderFields.Contains("Contact"))
			{
				SIPURI uri = new SIPURI(request.HeaderFields["From"].FieldValue);

				if(uri.User.Length == 0)
				{
					uri.User = "user";
				}
				// An empty user part falls back to "user". Example: with the record address A and
				// local port 5060, the header becomes "<sip:user@A:5060>".
				request.HeaderFields.InsertAfter("To", "Contact", "<sip:" + uri.User + "@" + SIPGlobals.AddressOfRecord + ":" + msgTrans.LocalPort + ">");
			}

			// The overall timeout is measured from OriginationTime, and retransmission is measured
			// from LastSent.
			transaction.OriginationTime = DateTime.Now;
			transaction.LastSent = DateTime.Now;
			if(transaction.IsInvite){
				transaction.TransactionState = ClientTransactionState.Calling;
			}else{
				transaction.TransactionState = ClientTransactionState.Trying;
			}

			// The transaction is added before sending, so a fast response can already be matched
			// to it.
			clientTransactionMutex.WaitOne();
			try{
				clientTransactions.Add(transaction);
			}finally{
				clientTransactionMutex.ReleaseMutex();
			}

			msgTrans.SendSipRequest(request);

			return transaction;
		}

		/// <summary>
		/// Records and sends a response. Any final (non-1xx) response completes the server
		/// transaction, which stays for timer D so that a retransmitted request or the ACK of a
		/// non-2xx answer is absorbed; the timer then removes it.
		/// </summary>
		public void SendResponse(SIPServerTransaction serverTransaction, SipResponse response)
		{
			serverTransaction.responses.Add(response);
			
			if (!response.HeaderFields.Contains("Contact"))
			{
				SIPURI uri = new SIPURI(response.HeaderFields["To"].FieldValue);

				if(uri.User.Length == 0)
				{
					uri.User = "user";
				}
				response.HeaderFields.InsertAfter("To", "Contact", "<sip:" + uri.User + "@" + SIPGlobals.AddressOfRecord + ":" + msgTrans.LocalPort + ">");
			}

			msgTrans.SendSipResponse(response);

			// ReasonCodeClass rounds down to the hundred. Example: 183 gives 100, and 486 gives
			// 400.
			if(response.ReasonCodeClass != 100){
				serverTransaction.CompletionTime = DateTime.Now;
				serverTransaction.TransactionState = ServerTransactionState.Completed;
			}
		}

		private SIPClientTransaction MatchResponseToClientTransaction(SipResponse response)
		{
			string clientTransactionID = response.HeaderFields["Via"].Parameters["branch"];

            // CANCEL transactions are stored under branch + "CANCEL", so they are found with a
            // direct lookup instead of the scan below.
            if(String.Compare(response.CSeqMethod, "CANCEL", true) == 0){
                return (SIPClientTransaction)clientTransactions[clientTransactionID + "CANCEL"];
			}
			
			clientTransactionMutex.WaitOne();
			IDictionaryEnumerator transEnum = clientTransactions.GetEnumerator();
			while(transEnum.MoveNext()){
				SIPClientTransaction transaction = (SIPClientTransaction)transEnum.Value;
                // A match needs both the branch and the CSeq method to agree, ignoring case. An
                // empty CSeq method never matches.
                if (response.CSeqMethod.Length > 0 && String.Compare(transaction.TransactionID, clientTransactionID, true) == 0 && String.Compare(response.CSeqMethod, transaction.Request.Method, true) == 0) {
					// The mutex is released before every return, including the early one inside
					// the loop.
					clientTransactionMutex.ReleaseMutex();
                    return transaction;
				}
			}
			clientTransactionMutex.ReleaseMutex();

            return null;
		}

		private void msgTrans_RequestReceived(SipRequest request)
		{
			SIPServerTransaction serverTransaction = CreateNewServerTransaction(request);
			
			// A retransmitted request maps to an existing transaction ID and gets null here, so it
			// is dropped without raising an event.
			if(serverTransaction != null){  // If NULL it's a duplicate transaction request.

				#region INVITE

				if(request.SIPMethodType == SIPMethodType.INVITE){
					
					// We need to send a trying message back.
					SendResponse(serverTransaction, serverTransaction.Request.CreateResponse(100, "Trying"));

					// Notify any subscribers of this message.
					RaiseSipRequestReceived(serverTransaction, request);
				}

				#endregion

				#region CANCEL

				else if(request.SIPMethodType == SIPMethodType.CANCEL){
					
					string origTransactionID = "";

					// Per rfc3261 only UA's on older SIP systems (prior to rfc3261) will use the 
					// transport thru to tag and the other tags to identify the transaction. Otherwise 
					// we generate the hash based on the dialog info in the CANCEL request.
					if(request.HeaderFields.Contains("Via") && request.HeaderFields["Via"].ContainsParameter("branch") && request.HeaderFields["Via"].Parameters["branch"].StartsWith(SIPTransaction.BranchIDPrefix)){
						origTransactionID = request.HeaderFields["Via"].Parameters["branch"];
					}else{
						string cancelRequestURI = request.RequestURI.BasicURIStringWithoutParameters;
						
						string cancelTo = "";
						if(request.HeaderFields["To"].ContainsParameter("tag")){
							cancelTo = request.HeaderFields["To"].Parameters["tag"];
						}
						
						string cancelFrom = "";
						if(request.HeaderFields["From"].ContainsParameter("tag")){
							cancelFrom = request.HeaderFields["From"].Parameters["tag"];
						}

						string cancelCallID = request.HeaderFields["Call-ID"].FieldValue;
						string cancelCSeq = request.CSeq + " INVITE";

						string cancelTopVia = request.HeaderFields["Via"].RawFieldValue;

						origTransactionID = CryptoUtils.CreateMD5Hash(cancelRequestURI + cancelTo + cancelFrom + cancelCallID + cancelCSeq + cancelTopVia);
					}

					// The CANCEL is matched to the INVITE's server transaction through the same ID
					// scheme as GetBranchIDFromRequest. When there is no match, or the INVITE is
					// already completed, the reply is 481.
					if(serverTransactions.Contains(origTransactionID)){
						
						SIPServerTransaction origServerTransaction = (SIPServerTransaction)serverTransactions[origTransactionID];

						if(origServerTransaction.TransactionState != ServerTransactionState.Completed){

							// Raise an event to cancel any associated dialogs.
							RaiseCancelTransaction(origServerTransaction, serverTransaction, request);
						}else{
							SipResponse cancelResponse = request.CreateResponse(481, "Call Leg/Transaction Does Not Exist");
							SendResponse(serverTransaction, cancelResponse);
						}
					}else{
						// Reject Cancel request, No corresponding transaction found.
						SipResponse cancelResponse = request.CreateResponse(481, "Call Leg/Transaction Does Not Exist");
						SendResponse(serverTransaction, cancelResponse);
					}
				}

				#endregion

				#region OTHER
				
				else{
					// Notify any subscribers of this message.
					RaiseSipRequestReceived(serverTransaction, request);
				}

				#endregion

			}
		}

		private void msgTrans_ResponseReceived(SipResponse response)
		{
			// Match the response to the corresponding client transaction.
			SIPClientTransaction clientTransaction = MatchResponseToClientTransaction(response);

			if(clientTransaction != null){

				clientTransaction.Responses.Add(response);

				if(clientTransaction.IsInvite){

					switch(response.ReasonCodeClass){

						// Provisional responses move Calling or Proceeding to Proceeding, which
						// stops retransmission of the INVITE in the timer.
						case 100:
							switch(clientTransaction.TransactionState){
								case ClientTransactionState.Calling:
								case ClientTransactionState.Proceeding:
									clientTransaction.TransactionState = ClientTransactionState.Proceeding;
									RaiseSipResponseReceived(clientTransaction, response);
									break;
								default:
									break;
							}
							break;

						// A 2xx removes the transaction at once, so no timer-D wait follows.
						case 200:
							switch(clientTransaction.TransactionState){
								case ClientTransactionState.Completed:
									ACKRequest ackRequest200 = new ACKRequest(clientTransaction, response);
									msgTrans.SendSipRequest(ackRequest200);
									break;
								case ClientTransactionState.Calling:
								case ClientTransactionState.Proceeding:
									clientTransaction.CompletionTime = DateTime.Now;
									clientTransaction.TransactionState = ClientTransactionState.Terminated;

									clientTransactionMutex.WaitOne();
									clientTransactions.Remove(clientTransaction);
									clientTransactionMutex.ReleaseMutex();

									RaiseSipResponseReceived(clientTransaction, response);
									break;
								default:
									break;
							}
							break;
						
						// In Completed state a retransmitted final response is ACKed again without
						// being passed up, so each answer reaches the caller only once.
						case  300:
						case  400:
						case  500:
						case  600:
							switch(clientTransaction.TransactionState){
								case ClientTransactionState.Completed:
									ACKRequest ackRequest = new ACKRequest(clientTransaction, response);
									msgTrans.SendSipRequest(ackRequest);
									break;
								case ClientTransactionState.Calling:
								case ClientTransactionState.Proceeding:
									clientTransaction.CompletionTime = DateTime.Now;
									clientTransaction.TransactionState = ClientTransactionState.Completed;
									
									// The ACK for a non-2xx final response is sent here, and the
									// transaction stays Completed until timer D expires.
									ACKRequest ackRequest400 = new ACKRequest(clientTransaction, response);
									msgTrans.SendSipRequest(ackRequest400);
									RaiseSipResponseReceived(clientTransaction, response);
									break;
								default:
									break;
							}
							break;
						
						default:
							break;
					}
					
				}else{  // Not a SIP Invite transaction.
					
					if(response.ReasonCodeClass == 100){  // Provisional response, waiting for final response.

						if(clientTransaction.TransactionState == ClientTransactionState.Trying){
							clientTransaction.TransactionState = ClientTransactionState.Proceeding;
							RaiseSipResponseReceived(clientTransaction, response);
						}

					}else{  // Transaction completed.

						if(clientTransaction.TransactionState == ClientTransactionState.Trying || clientTransaction.TransactionState == ClientTransactionState.Proceeding){
							clientTransaction.CompletionTime = DateTime.Now;
							clientTransaction.TransactionState = ClientTransactionState.Completed;
							RaiseSipResponseReceived(clientTransaction, response);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs every 100 ms. It removes Terminated transactions, moves Completed ones to
		/// Terminated after D (INVITE) or T4 (others), times out requests still pending after
		/// maxTimerValue, and otherwise retransmits with a doubling gap. Completed server
		/// transactions are removed after D.
		/// </summary>
		private static void clientTransactionTimer_Elapsed(object state)
		{
			TransactionLayer transLayer = (TransactionLayer)state;

			transLayer.clientTransactionMutex.WaitOne();
   
			//Iterate through the client transactions to retransmitting client requests.
			IDictionaryEnumerator transEnum = transLayer.clientTransactions.GetEnumerator();
			while(transEnum.MoveNext()){
				SIPClientTransaction transaction = (SIPClientTransaction)transEnum.Value;
				if(transaction.TransactionState == ClientTransactionState.Terminated){

					// This transaction has expired.  Remove it.
					transLayer.clientTransactions.Remove(transaction);
					// Removal invalidates the enumerator, so the scan restarts from the beginning.
					// Earlier entries are visited again in the same tick.
					transEnum = transLayer.clientTransactions.GetEnumerator();
				}else if(transaction.TransactionState == ClientTransactionState.Completed){

					TimeSpan ts = DateTime.Now - transaction.CompletionTime;
					int msSinceCompletion = (int)ts.TotalMilliseconds;
					
					if(transaction.IsInvite){
						if(msSinceCompletion >= TimerDValue){
							transaction.TransactionState = ClientTransactionState.Terminated;
						}
					}else{
						if(msSinceCompletion >= T4Value){
							transaction.TransactionState = ClientTransactionState.Terminated;
						}
					}
				}else{ // In another state, still waiting for a response.

					// See if this request has run is course.
					TimeSpan ts = DateTime.Now - transaction.OriginationTime;
					int msSinceOrigination = (int)ts.TotalMilliseconds;
					
					// Only an INVITE still in Calling times out. Once in Proceeding it waits for a
					// final response without any limit.
					if(msSinceOrigination >= transLayer.maxTimerValue){

						if(transaction.IsInvite){
							if(transaction.TransactionState == ClientTransactionState.Calling){
								transaction.TransactionState = ClientTransactionState.Terminated;
                                transLayer.RaiseTransactionTimeout(transaction);
							}
						}else{
							if(transaction.TransactionState == ClientTransactionState.Trying || transaction.TransactionState == ClientTransactionState.Proceeding){
								transaction.TransactionState = ClientTransactionState.Terminated;
                                transLayer.RaiseTransactionTimeout(transaction);
							}
						}
					}else{
						msSinceOrigination = (int)(DateTime.Now - transaction.LastSent).TotalMilliseconds;
						if(msSinceOrigination >= transaction.TimerInterval){
							if(transaction.IsInvite){
								// An INVITE in Proceeding has received a provisional answer, so it
								// is not resent.
								if(transaction.TransactionState != ClientTransactionState.Proceeding){
									// The gap doubles from 500 ms and is capped at T2. The sends
									// therefore come at 0.5, 1, 2, 4, 4, 4 seconds and so on,
									// until 32 seconds have passed.
									transaction.TimerInterval = Math.Min(transaction.TimerInterval * 2, T2Value);
									transaction.LastSent = DateTime.Now;
									transLayer.msgTrans.SendSipRequest(transaction.Request);
								}
							}else{
								transaction.TimerInterval = Math.Min(transaction.TimerInterval * 2, T2Value);
								transaction.LastSent = DateTime.Now;
								transLayer.msgTrans.SendSipRequest(transaction.Request);
							}
						}
					}
				}
			}

			transLayer.clientTransactionMutex.ReleaseMutex();

			// Completed server transactions go once timer D has passed since their final answer.
			foreach(SIPServerTransaction serverTransaction in transLayer.serverTransactions.ToArray()){
				if(serverTransaction.TransactionState == ServerTransactionState.Completed && (DateTime.Now - serverTransaction.CompletionTime).TotalMilliseconds >= TimerDValue){
					transLayer.serverTransactions.Remove(serverTransaction);
				}
			}
		}

		private void RaiseTransactionTimeout(SIPClientTransaction transaction)
		{
			if(TransactionTimeout != null){
				TransactionTimeout(transaction);
			}
		}

		private void RaiseSipResponseReceived(SIPClientTransaction transaction, SipResponse response)
		{
			if(SipResponseReceived != null){
				SipResponseReceived(transaction, response);
			}
		}

		private void RaiseSipRequestReceived(SIPServerTransaction transaction, SipRequest request)
		{
			if(SipRequestReceived != null){
				SipRequestReceived(transaction, request);
			}
		}

		private void RaiseCancelTransaction(SIPServerTransaction originalTransaction, SIPServerTransaction cancelTransaction, SipRequest cancelRequest)
		{
			if(CancelTransaction != null){
				CancelTransaction(originalTransaction, cancelTransaction, cancelRequest);
			}
		}

		/// <summary>
		/// Creates a new server transaction object if it doesn't already exist,
		/// otherwise it returns null.
		/// </summary>
		private SIPServerTransaction CreateNewServerTransaction(SipRequest sipRequest)
		{
			// The ID must be the same for every retransmission of a request, so that duplicates
			// are detected in CreateNewServerTransaction.
			string transactionID = GetBranchIDFromRequest(sipRequest);

			if(!serverTransactions.Contains(transactionID)){
				// New transaction.
				SIPServerTransaction serverTransaction = new SIPServerTransaction(sipRequest, transactionID);
				serverTransactions.Add(serverTransaction);
				return serverTransaction;
			}
			return null;
		}

		private static string GetBranchIDFromRequest(SipRequest sipRequest)
		{
			// Per rfc3261 only UA's on older SIP systems (prior to rfc3261) will use the 
			// transport thru to tag and the other tags to identify the transaction. Otherwise 
			// we generate the hash based on the dialog info in the request.
			if(sipRequest.HeaderFields.Contains("Via") && sipRequest.HeaderFields["Via"].ContainsParameter("branch") && sipRequest.HeaderFields["Via"].Parameters["branch"].StartsWith(SIPTransaction.BranchIDPrefix)){
				// A CANCEL carries the branch of the INVITE it cancels, so its own transaction
				// takes a "CANCEL" suffix, as on the client side.
				return sipRequest.HeaderFields["Via"].Parameters["branch"] + (sipRequest.SIPMethodType == SIPMethodType.CANCEL ? "CANCEL" : "");
			}else{
				// Generate the transaction ID per rfc2543 compliance:
				if(sipRequest.SIPMethodType == SIPMethodType.INVITE){
					string requestURI = sipRequest.RequestURI.BasicURIStringWithoutParameters;
					
					string to = "";
					if(sipRequest.HeaderFields["To"].ContainsParameter("tag")){
						to = sipRequest.HeaderFields["To"].Parameters["tag"];
					}
					
					string cFrom = "";
					if(sipRequest.HeaderFields["From"].ContainsParameter("tag")){
						cFrom = sipRequest.HeaderFields["From"].Parameters["tag"];
					}

					string cCallID = sipRequest.HeaderFields["Call-ID"].FieldValue;
					string cCSeq = sipRequest.HeaderFields["CSeq"].FieldValue;
					string cTopVia = sipRequest.HeaderFields["Via"].RawFieldValue;

					return CryptoUtils.CreateMD5Hash(requestURI + to + cFrom + cCallID + cCSeq + cTopVia);
				}else{
					string requestURI = sipRequest.RequestURI.BasicURIStringWithoutParameters;
					
					string to = "";
					if(sipRequest.HeaderFields["To"].ContainsParameter("tag")){
						to = sipRequest.HeaderFields["To"].Parameters["tag"];
					}
					
					string cFrom = "";
					if(sipRequest.HeaderFields["From"].ContainsParameter("tag")){
						cFrom = sipRequest.HeaderFields["From"].Parameters["tag"];
					}

					string cCallID = sipRequest.HeaderFields["Call-ID"].FieldValue;
					string cCSeq = sipRequest.HeaderFields["CSeq"].FieldValue;
					string cTopVia = sipRequest.HeaderFields["Via"].RawFieldValue;

					return CryptoUtils.CreateMD5Hash(requestURI + to + cFrom + cCallID + cCSeq + cTopVia);
				}
			}
		}
	}
}
