using System;

using TORTATOR.NET.SIP.Utils;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.Tracing;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// Encapsulates information about a received response
    /// </summary>
    internal class ResponseEventArgs
    {
        #region Variables
        private SIPClientTransaction transaction;
        private SipResponse response;
        private object cookie;
        #endregion

        #region Constructor
        public ResponseEventArgs(SIPClientTransaction transaction, SipResponse response, object cookie)
        {
            this.transaction = transaction;
            this.response = response;
            this.cookie = cookie;
        }
        #endregion

        #region Public Properties
        public SIPClientTransaction Transaction
        {
            get
            {
                return this.transaction;
            }
        }

        public SipResponse Response
        {
            get
            {
                return this.response;
            }
        }

        public object Cookie
        {
            get
            {
                return this.cookie;
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates information about a received request
    /// </summary>
    internal class RequestEventArgs
    {
        #region Variables
        private SIPServerTransaction transaction;
        private SipRequest request;
        private object cookie;
        #endregion

        #region Constructor
        public RequestEventArgs(SIPServerTransaction transaction, SipRequest request, object cookie)
        {
            this.transaction = transaction;
            this.request = request;
            this.cookie = cookie;
        }
        #endregion

        #region Public Properties
        public SIPServerTransaction Transaction
        {
            get
            {
                return this.transaction;
            }
        }

        public SipRequest Request
        {
            get
            {
                return this.request;
            }
        }

        public object Cookie
        {
            get
            {
                return this.cookie;
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates information about a request timeout
    /// </summary>
    internal class RequestTimeoutEventArgs
    {
        #region Variables
        private SIPClientTransaction transaction;
        private object cookie;
        #endregion

        #region Constructor
        public RequestTimeoutEventArgs(SIPClientTransaction transaction, object cookie)
        {
            this.transaction = transaction;
            this.cookie = cookie;
        }
        #endregion

        #region Public Properties
        public SIPClientTransaction Transaction
        {
            get
            {
                return this.transaction;
            }
        }

        public object Cookie
        {
            get
            {
                return this.cookie;
            }
        }
        #endregion
    }

    /// <summary>
    /// Class that handles the SIP dialogs and transactions that occur
    /// </summary>
    internal class SIPClient
    {
        #region Event declarations
        public event RequestTimeoutHandler RequestTimeout;
        public event ResponseEventHandler Response;
        public event RequestEventHandler Request;
        public event RequestCanceledEventHandler RequestCanceled;
        #endregion

        #region Variables
        private TransactionLayer transactionLayer;
        public TransportLayer transportLayer;
        
        private DialogCollection dialogs = new DialogCollection();
        #endregion

        #region Constructor and Initialization
        public SIPClient(int localPort)
        {
            this.transportLayer = new TransportLayer(localPort);
            
            Initialize();
        }

        /// <summary>
        /// addressOfRecord is not used; the Via header takes SIPGlobals.AddressOfRecord.
        /// </summary>
        public SIPClient(string addressOfRecord, int localPort)
        {
            this.transportLayer = new TransportLayer(localPort);

            Initialize();
        }

        private void Initialize()
        {
            this.transactionLayer = new TransactionLayer(this.transportLayer);
            this.transactionLayer.SipResponseReceived += new IncomingSipResponseHandler(transactionLayer_SipResponseReceived);
            this.transactionLayer.SipRequestReceived += new IncomingSipRequestHandler(transactionLayer_SipRequestReceived);
            this.transactionLayer.TransactionTimeout += new TransactionTimeoutEventHandler(transactionLayer_TransactionTimeout);
            this.transactionLayer.CancelTransaction += new CancelTransactionEventHandler(transactionLayer_CancelTransaction);
        }
        #endregion

        #region Public Properties
        public string LocalAddress
        {
            get
            {
                return this.transportLayer.LocalAddress;
            }
            set
            {
                this.transportLayer.LocalAddress = value;
            }
        }

        public int LocalPort
        {
            get
            {
                return this.transportLayer.LocalPort;
            }
            set
            {
                this.transportLayer.LocalPort = value;
            }
        }

        public SIPTransactionCollection ClientTransactions
        {
            get
            {
                return this.transactionLayer.ClientTransactions;
            }
        }

        public void LockClientTransactions()
        {
            this.transactionLayer.LockClientTransactions();
        }

        public void UnlockClientTransactions()
        {
            this.transactionLayer.UnlockClientTransactions();
        }

        public DialogCollection Dialogs
        {
            get
            {
                return this.dialogs;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Creates a new SIP Dialog using the specified server transaction as the basis
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="responseReasonCode"></param>
        /// <param name="responseReasonPhrase"></param>
        /// <returns></returns>
        public Dialog CreateNewDialog(SIPServerTransaction transaction, int responseReasonCode, string responseReasonPhrase)
        {
            SipResponse initialResponse = transaction.Request.CreateResponse(responseReasonCode, responseReasonPhrase);
            // A fresh To tag on our first response sets the local half of the dialog ID; it must
            // be set before the Dialog is built from this response.
            initialResponse.HeaderFields["To"].Parameters["tag"] = GUIDUtils.CreateNewGUIDTag();
            Dialog dialog = new Dialog(transaction, initialResponse);
            dialogs.Add(dialog);
            // The dialog is linked to the transaction and stored before the response goes out, so
            // a request that follows at once on this dialog finds it.
            transaction.Dialog = dialog;

            this.SendResponse(transaction, initialResponse);

            return dialog;
        }

        /// <summary>
        /// Get a dialog with the specified dialog ID
        /// </summary>
        /// <param name="dialogID"></param>
        /// <returns></returns>
        public Dialog GetDialog(string dialogID)
        {
            return this.dialogs[dialogID];
        }

        /// <summary>
        /// Get the dialog associated with this request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Dialog GetDialog(SipRequest request)
        {
            return this.dialogs[request];
        }

        /// <summary>
        /// Removes the specified dialog
        /// </summary>
        /// <param name="dialog"></param>
        public void RemoveDialog(Dialog dialog)
        {
            // Terminated before removal so that the dialog leaves its state before it drops out of
            // the lookup.
            dialog.Terminate();
            this.dialogs.Remove(dialog);
        }

        /// <summary>
        /// Sends a keep-alive packet to the specified endpoint
        /// </summary>
        /// <param name="sendTo"></param>
        public void SendKeepAlivePacket(string sendTo)
        {
            this.transportLayer.SendKeepAlivePacket(sendTo);
        }

        /// <summary>
        /// Sends a predefined response to a specified server transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="response"></param>
        public void SendResponse(SIPServerTransaction transaction, SipResponse response)
        {
            this.transactionLayer.SendResponse(transaction, response);
        }

        /// <summary>
        /// Creates and sends a response specified response to a request
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="reasonCode"></param>
        /// <param name="reasonPhrase"></param>
        public void SendResponse(SIPServerTransaction transaction, int reasonCode, string reasonPhrase)
        {
            SipResponse response = transaction.Request.CreateResponse(reasonCode, reasonPhrase);
            this.transactionLayer.SendResponse(transaction, response);
        }

        /// <summary>
        /// Resends the specified request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public string ResendRequest(SipRequest request, object cookie)
        {
            // Unlike SendRequest, this skips address selection and reuses the sendTo already set
            // on the request.
            return this.transactionLayer.SendRequest(request, cookie).TransactionID;
        }

        /// <summary>
        /// Sends the specified request to the appropriate endpoint address
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public string SendRequest(SipRequest request, object cookie)
        {
            DetermineSendToAddress(ref request);
            return this.transactionLayer.SendRequest(request, cookie).TransactionID;
        }

        /// <summary>
        /// Determine who the request is sent to based upon where the request says its for
        /// * Request-URI
        /// * Route Header
        /// </summary>
        /// <param name="request"></param>
        private void DetermineSendToAddress(ref SipRequest request)
        {
            // A sendTo that is already set, for example by a proxy, is never overwritten.
            if (request.sendTo.Length == 0)
            {
                string host = "";
                int port = 0;

                //Determine peer based upon original request destination and Route Header
                if (request.HeaderFields.Contains("Route"))
                {
                    //Check the lr parameter
                    //-no lr parameter, the destination is in the request-uri
                    //-lr parameter, the dest is in the route header
                    SIPURI routeHeader = new SIPURI(request.HeaderFields["Route"].FieldValue);
                    // With the lr parameter (loose routing) the next hop is the Route host;
                    // without it the Request-URI is used.
                    if (routeHeader.Parameters["lr"] != null)
                    {
                        host = routeHeader.Host;
                        port = routeHeader.Port;
                    }
                    else
                    {
                        host = request.RequestURI.Host;
                        port = request.RequestURI.Port;
                    }
                }
                else
                {
                    host = request.RequestURI.Host;
                    port = request.RequestURI.Port;
                }

                //Convert port into host string
                if (port > 0)
                {
                    host += ":" + port;
                }

                request.sendTo = host;
            }
        }

        /// <summary>
        /// Sends the specified request through the specified proxy server
        /// </summary>
        /// <param name="request"></param>
        /// <param name="proxyServer"></param>
        /// <returns></returns>
        public string SendRequestThroughProxy(SipRequest request, string proxyServer, object cookie)
        {
            request.sendTo = proxyServer;
            return this.transactionLayer.SendRequest(request, cookie).TransactionID;
        }
        #endregion

        #region Transaction Event Handlers
        private void transactionLayer_CancelTransaction(SIPServerTransaction originalTransaction, SIPServerTransaction cancelTransaction, SipRequest cancelRequest)
        {
            // The INVITE gets 487 and the CANCEL gets its own 200; both are sent before handlers
            // hear of it.
            this.SendResponse(originalTransaction, 487, "Request Terminated");
            this.SendResponse(cancelTransaction, 200, "OK");

            if (this.RequestCanceled != null)
            {
                this.RequestCanceled(this, new RequestEventArgs(originalTransaction, originalTransaction.Request, originalTransaction.Tag));
            }
        }

        private void transactionLayer_TransactionTimeout(SIPClientTransaction transaction)
        {
            // A timed-out request ends any dialog built on it, so no half-open call stays in the
            // collection.
            transaction.Dialog = this.dialogs[transaction.Request];
            if (transaction.Dialog != null)
            {
                transaction.Dialog.Terminate();
                this.dialogs.Remove(transaction.Dialog);
            }

            if (this.RequestTimeout != null)
            {
                this.RequestTimeout(this, new RequestTimeoutEventArgs(transaction, transaction.Tag));
            }
        }

        private void transactionLayer_SipRequestReceived(SIPServerTransaction transaction, SipRequest sipRequest)
        {
            transaction.Dialog = this.dialogs[sipRequest];

            if (this.Request != null)
            {
                this.Request(this, new RequestEventArgs(transaction, sipRequest, transaction.Tag));
            }
        }

        private void transactionLayer_SipResponseReceived(SIPClientTransaction transaction, SipResponse sipResponse)
        {
            // Looked up first so that CreateClientDialog reuses an existing dialog rather than
            // creating a second one.
            transaction.Dialog = this.dialogs[sipResponse];

            if (transaction.IsInvite)
            {
                // Only a provisional reply (101–199) carrying a To tag can open an early dialog;
                // 100 Trying never has one.
                if (sipResponse.ReasonCode >= 101 && sipResponse.ReasonCode <= 199 && sipResponse.HeaderFields["To"].ContainsParameter("tag"))
                {
                    //Create a respond dialog as soon as possible
                    this.CreateClientDialog(transaction, sipResponse);
                }
                else if (sipResponse.ReasonCodeClass == 200)
                {
                    //Send ACK
                    //Create the dialog just in case the 1XX was dropped
                    Dialog dialog = this.CreateClientDialog(transaction, sipResponse);

                    // A 2xx after a 1xx moves the dialog out of the early state; a dialog made
                    // straight from this 2xx skips the update.
                    if (dialog.DialogState == DialogState.Early)
                    {
                        dialog.UpdateDialog(transaction, sipResponse);
                    }

                    SipRequest ackRequest = dialog.GenerateRequest(SIPMethodType.ACK, false);
                    // An ACK for a 2xx reuses the INVITE's CSeq, and a new branch makes it a
                    // separate transaction; BranchIDPrefix is the prefix RFC 3261 requires.
                    ackRequest.CSeq = transaction.Request.CSeq;
                    ackRequest.HeaderFields["Via"].Parameters["branch"] = SIPTransaction.BranchIDPrefix + GUIDUtils.CreateNewGUIDTag();

                    DetermineSendToAddress(ref ackRequest);
                    // The ACK goes straight to the transport layer and bypasses the transaction
                    // layer, so no retransmit timer is set for it.
                    this.transportLayer.SendSipRequest(ackRequest);
                }
            }

            // Listeners hear of every response, after any dialog work and the ACK.
            if (this.Response != null)
            {
                this.Response(this, new ResponseEventArgs(transaction, sipResponse, transaction.Tag));
            }
        }

        /// <summary>
        /// Create a dialog size we have a valid response with a to tag
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private Dialog CreateClientDialog(SIPClientTransaction transaction, SipResponse response)
        {
            if (transaction.Dialog != null)
            {
                //We have a dialog, so no need to create
                return transaction.Dialog;
            }
            else if (!this.dialogs.DialogExists(response))
            {
                //We don't have an existing dialog, so create one
                Dialog dialog = new Dialog(transaction, response);
                transaction.Dialog = dialog;
                this.dialogs.Add(dialog);
                return dialog;
            }
            else
            {
                //Shouldn't really happend, but certainly return an existing dialog, just incase
                return this.dialogs[response];
            }
        }
        #endregion
    }
}
