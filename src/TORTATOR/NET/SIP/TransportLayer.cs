/*
 * Sends and receives SIP messages over a single UDP socket using three background threads. The
 * receive thread reads datagrams into a queue of RawSIPData. The message thread parses each one
 * into a SipRequest or SipResponse, offers it to the preprocess events, and then raises
 * RequestReceived or ResponseReceived. The send thread drains the outgoing queue and resolves each
 * message's sendTo string to an endpoint before writing it. The socket and all three threads are
 * created in the constructor and recreated whenever LocalAddress or LocalPort is set; the Send
 * methods only enqueue, while keep-alives are written directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Globalization;

using TORTATOR.NET.SIP.Utils;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.Tracing;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// Class that handles the UDP sending and receiving of SIP messages
    /// </summary>
    internal class TransportLayer
    {
        #region Event declarations
        /// <summary>
        /// Raised first for each parsed incoming request; setting Handled on the args stops the
        /// request from reaching RequestReceived.
        /// </summary>
        public event EventHandler<PreprocessSipRequestEventArgs> PreprocessIncomingRequest;
        /// <summary>
        /// Raised first for each parsed incoming response; setting Handled on the args stops the
        /// response from reaching ResponseReceived.
        /// </summary>
        public event EventHandler<PreprocessSipResponseEventArgs> PreprocessIncomingResponse;
        /// <summary>
        /// Raised on the message thread only for requests that no preprocess handler marked as
        /// handled.
        /// </summary>
        internal event IncomingRequestMessageHandler RequestReceived;
        internal event IncomingResponseMessageHandler ResponseReceived;
        #endregion

        #region Variables
        /// <summary>
        /// Fixed three-byte payload that SendKeepAlivePacket sends as-is; nothing here ever fills
        /// it in.
        /// </summary>
        private byte[] keepAlivePacket = new byte[3];
        /// <summary>
        /// Each datagram is read into this shared buffer on the receive thread and decoded only up
        /// to the byte count that ReceiveFrom returns.
        /// </summary>
        private byte[] receiveBuffer = new byte[5000];

        private Socket udpSocket;
        private IPEndPoint localEP;
        /// <summary>
        /// Field initializers run before the constructor, so Initialize already has this value; it
        /// is used to filter looped-back packets and for tracing, not for the bind itself.
        /// </summary>
        private string localAddress = DNSUtils.GetLocalIPAddress();
        /// <summary>
        /// Overwritten by the constructor before Initialize runs.
        /// </summary>
        private int localPort = 5060;

        private Thread incomingThread;
        private Thread outgoingThread;
        private Thread incomingMessageThread;
        /// <summary>
        /// Filled by the Send methods on any caller's thread and drained by the send thread.
        /// </summary>
        private SipMessageQueue outgoingQueue;
        /// <summary>
        /// Filled by the receive thread and drained by the message thread, through a
        /// synchronized wrapper.
        /// </summary>
        private Queue incomingQueue;
        #endregion

        #region Constructor and Initialization
        /// <summary>
        /// Creating an instance binds the socket and starts all three threads immediately.
        /// </summary>
        public TransportLayer(int localPort)
        {
            this.localPort = localPort;

            Initialize();
        }

        private void Initialize()
        {
            this.outgoingQueue = new SipMessageQueue();
            // The queue must exist before UpdateLocalAddressBinding starts the threads that read
            // and write it.
            this.incomingQueue = Queue.Synchronized(new Queue());
            this.UpdateLocalAddressBinding(this.localAddress);
        }
        #endregion

        #region Public Methods
        public void SendSipRequest(SipRequest sipRequest, string toAddress, int toPort)
        {
            // Builds the "address:port" form that GetIPEndpointFromHostString later splits apart
            // on the send thread.
            sipRequest.sendTo = String.Format("{0}:{1}", toAddress, toPort);
            SendSipRequest(sipRequest);
        }

        public void SendSipRequest(SipRequest sipRequest)
        {
            // no via header, assume our address
            if (sipRequest.HeaderFields["Via"].FieldValue.Length == 0)
            {
                // An empty Via is filled with the address of record and the local port, giving for
                // example "SIP/2.0/UDP host:5060"; an existing Via is left unchanged.
                sipRequest.HeaderFields["Via"].FieldValue = String.Format("SIP/2.0/UDP {0}:{1}", SIPGlobals.AddressOfRecord, this.localPort);
            }

            // Only queues the message, so sendTo must already be set; the send thread resolves it
            // and drops messages whose destination cannot be resolved.
            this.outgoingQueue.Enqueue(sipRequest);
        }

        public void SendSipResponse(SipResponse sipResponse, string toAddress, int toPort)
        {
            sipResponse.sendTo = String.Format("{0}:{1}", toAddress, toPort);
            SendSipResponse(sipResponse);
        }

        public void SendSipResponse(SipResponse sipResponse)
        {
            this.outgoingQueue.Enqueue(sipResponse);
        }

        public void SendKeepAlivePacket(string sendTo)
        {
            // Null when the host string cannot be parsed or resolved; in that case nothing is sent
            // and nothing is traced.
            IPEndPoint remoteEP = GetIPEndpointFromHostString(sendTo);

            try
            {
                if (remoteEP != null)
                {
                    // Sent directly on the caller's thread, bypassing the outgoing queue.
                    this.udpSocket.SendTo(this.keepAlivePacket, remoteEP);
                }
            }
            catch (SocketException ex)
            {
                TraceManager.AddTraceMessage(TraceMessageType.Error, "Network Error", ex.Message, "", "");
            }
        }
        #endregion

        #region SIP Communication Thread Processes
        private void IncomingMessageThread()
        {
            // The thread tests its own liveness, so this loop ends only when
            // UpdateLocalAddressBinding aborts the thread.
            while (this.incomingMessageThread.IsAlive)
            {
                // Get new items while we have some
                while (this.incomingQueue.Count > 0)
                {
                    // Only the receive thread enqueues here and only this thread dequeues, so a
                    // count above zero means Dequeue has an item.
                    RawSIPData rawData = (RawSIPData)this.incomingQueue.Dequeue();

                    string dataMessage = rawData.SipMessage;
                    IPEndPoint remoteEP = (IPEndPoint)rawData.RemoteEndPoint;

                    // Process SIP Message
                    try
                    {
                        // Status lines start with the protocol name, as in "SIP/2.0 200 OK", while
                        // request lines start with a method name, so a leading "SIP" in any letter
                        // case marks a response.
                        if (dataMessage.Trim().ToUpper(CultureInfo.InvariantCulture).StartsWith("SIP"))
                        {
                            // Response

                            SipResponse sipResponse = new SipResponse(dataMessage);
                            // Records the datagram's actual source endpoint on the parsed message.
                            sipResponse.sentFrom = remoteEP.Address.ToString();
                            sipResponse.sentFromPort = remoteEP.Port;
                            sipResponse.received = true;
                            sipResponse.timeReceived = DateTime.Now;

                            TraceManager.AddTraceMessage(TraceMessageType.SIPIncoming, String.Concat(sipResponse.ReasonCode, " ", sipResponse.ReasonPhrase), dataMessage, remoteEP.ToString(), this.localAddress);

                            bool handled = false;

                            if (this.PreprocessIncomingResponse != null)
                            {
                                PreprocessSipResponseEventArgs args = new PreprocessSipResponseEventArgs(sipResponse);
                                this.PreprocessIncomingResponse(this, args);

                                if (args.Handled)
                                {
                                    handled = true;
                                }
                            }

                            // A response a preprocess handler marked as handled goes no further.
                            if (!handled)
                            {
                                if (this.ResponseReceived != null)
                                {
                                    this.ResponseReceived(sipResponse);
                                }
                            }
                        }
                        else
                        {
                            // Request

                            try
                            {
                                SipRequest sipRequest = new SipRequest(dataMessage);
                                sipRequest.sentFrom = remoteEP.Address.ToString();
                                sipRequest.sentFromPort = remoteEP.Port;
                                sipRequest.received = true;
                                sipRequest.timeReceived = DateTime.Now;

                                TraceManager.AddTraceMessage(TraceMessageType.SIPIncoming, sipRequest.Method, dataMessage, remoteEP.ToString(), this.localAddress);

                                bool handled = false;

                                if (this.PreprocessIncomingRequest != null)
                                {
                                    PreprocessSipRequestEventArgs args = new PreprocessSipRequestEventArgs(sipRequest);
                                    this.PreprocessIncomingRequest(this, args);

                                    if (args.Handled)
                                    {
                                        handled = true;
                                    }
                                }

                                if (!handled)
                                {
                                    if (this.RequestReceived != null)
                                    {
                                        this.RequestReceived(sipRequest);
                                    }
                                }
                            }
                            catch (Exception invalidRequestError)
                            {
                                // Parses the same text again to build a request that can be
                                // answered with a 500 before the error propagates.
                                SipRequest fakeSipRequest = new SipRequest(dataMessage);
                                fakeSipRequest.sentFrom = remoteEP.Address.ToString();
                                fakeSipRequest.sentFromPort = remoteEP.Port;
                                fakeSipRequest.received = true;
                                fakeSipRequest.timeReceived = DateTime.Now;

                                SipResponse errorResponse = fakeSipRequest.CreateResponse(500, "Server Internal Error");
                                SendSipResponse(errorResponse);

                                // Rethrown so that the outer catch traces the error together with
                                // the sender's endpoint.
                                throw invalidRequestError;
                            }
                        }
                    }
                    catch (Exception processSipMessageException)
                    {
                        // Any parse or handler failure is traced, and the loop moves on to the
                        // next queued message.
                        TraceManager.AddTraceMessage(TraceMessageType.Error, "Error", processSipMessageException.Message + "\r\n\r\nSource: " + processSipMessageException.Source + "\r\n\r\n" + processSipMessageException.StackTrace, remoteEP.ToString(), this.localAddress);
                    }

                    // Yields between messages; the Sleep(1) below keeps the loop from spinning
                    // while the queue is empty.
                    Thread.Sleep(0);
                }

                // Wait a bit
                Thread.Sleep(1);
            }
        }

        private void IncomingThread()
        {
            // Loops until the thread is aborted; ReceiveFrom blocks until a datagram arrives.
            while (this.incomingThread.IsAlive)
            {
                this.receiveBuffer.Initialize();

                RawSIPData dataIn = new RawSIPData();
                // ReceiveFrom overwrites this placeholder with the sender's endpoint.
                dataIn.RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

                try
                {
                    int dataReceived = this.udpSocket.ReceiveFrom(this.receiveBuffer, ref dataIn.RemoteEndPoint);

                    // Drops datagrams whose source matches both the local address (compared
                    // case-insensitively) and the local port, such as a packet sent from
                    // localAddress:5060 to this socket bound on 5060.
                    if (String.Compare(((IPEndPoint)dataIn.RemoteEndPoint).Address.ToString(), this.localAddress, true) != 0 || ((IPEndPoint)dataIn.RemoteEndPoint).Port != this.localPort)
                    {
                        dataIn.SipMessage = System.Text.Encoding.UTF8.GetString(this.receiveBuffer, 0, dataReceived);

                        // Datagrams made only of NUL, CR or LF characters are discarded rather
                        // than queued for parsing.
                        if (dataIn.SipMessage.Trim(new char[] { '\0', '\r', '\n' }).Length > 0)
                        {
                            this.incomingQueue.Enqueue(dataIn);
                        }
                    }
                }
                catch (SocketException ex)
                {
                    // Socket errors are traced, and the loop continues with the next receive.
                    TraceManager.AddTraceMessage(TraceMessageType.Error, "Network Error", ex.Message, "", "");
                }
                catch (ThreadAbortException)
                {
                    //this is expected
                }
                catch (System.Exception exception)
                {
                    TraceManager.AddTraceMessage(TraceMessageType.Error, exception.Message, exception.Message, "", "");
                }

            }
        }

        private void OutgoingThread()
        {
            while (this.outgoingThread.IsAlive)
            {
                // Get new items while we have some
                while (this.outgoingQueue.Count > 0)
                {
                    // Messages are sent in queue order, one message per datagram.
                    SipMessage request = outgoingQueue.Dequeue();

                    // Resolved again for each message, so a host name is looked up on every send.
                    IPEndPoint remoteEP = GetIPEndpointFromHostString(request.sendTo);

                    if (remoteEP != null)
                    {
                        try
                        {
                            string message = request.ToString();
                            // Encoded as UTF-8, matching the decoding on the receive side.
                            byte[] messageData = System.Text.Encoding.UTF8.GetBytes(message);

                            this.udpSocket.SendTo(messageData, remoteEP);

                            // Set only after SendTo returns; a SocketException leaves timeSent and
                            // received unchanged.
                            request.timeSent = DateTime.Now;
                            request.received = false;

                            // Log send request
                            string requestType = "";
                            // Matches the type itself or a direct subclass only, and picks the
                            // method, or the status code and phrase, as the trace title.
                            if (request.GetType().BaseType == typeof(SipRequest) || request.GetType() == typeof(SipRequest))
                            {
                                requestType = ((SipRequest)request).Method;
                            }
                            else if (request.GetType().BaseType == typeof(SipResponse) || request.GetType() == typeof(SipResponse))
                            {
                                requestType = String.Concat(((SipResponse)request).ReasonCode, " ", ((SipResponse)request).ReasonPhrase);
                            }

                            TraceManager.AddTraceMessage(TraceMessageType.SIPOutgoing, requestType, message, this.localAddress, remoteEP.ToString());
                        }
                        catch (SocketException ex)
                        {
                            TraceManager.AddTraceMessage(TraceMessageType.Error, "Network Error", ex.Message, "", "");
                        }
                    }
                    else
                    {
                        // A destination that cannot be resolved is traced, and the message is
                        // dropped.
                        TraceManager.AddTraceMessage(TraceMessageType.Error, "Unable to resolve host " + request.sendTo, "", "", "");
                    }

                    Thread.Sleep(0);
                }

                // Wait a bit
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Splits "host:port" on ':' and uses port 5060 when none is given, so "host:5070" gives
        /// port 5070 and "host" gives 5060; only the first two segments are read.
        /// </summary>
        public static IPEndPoint GetIPEndpointFromHostString(string hostString)
        {
            try
            {
                string[] parts = hostString.Split(new char[] { ':' });

                string host = parts[0];
                int port = 5060;

                if (parts.Length > 1)
                {
                    port = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                }

                return new IPEndPoint(DNSUtils.GetHostIPAddress(host), port);
            }
            catch
            {
                // Any failure, including a null string, a non-numeric port or a failed lookup,
                // returns null instead of throwing.
                return null;
            }
        }
        #endregion

        #region Properties
        public string LocalAddress
        {
            get
            {
                return localAddress;
            }
            set
            {
                // Setting the address rebinds the socket and restarts every thread.
                this.UpdateLocalAddressBinding(value);
            }
        }

        private void UpdateLocalAddressBinding(string newAddress)
        {
            // Stops the old threads before the socket they use is closed and replaced.
            if (this.incomingMessageThread != null)
            {
                this.incomingMessageThread.Abort();
            }

            if (this.incomingThread != null)
            {
                this.incomingThread.Abort();
            }

            if (this.outgoingThread != null)
            {
                this.outgoingThread.Abort();
            }

            // Always binds to every interface on localPort; newAddress changes only localAddress.
            this.localEP = new IPEndPoint(IPAddress.Any, localPort);

            if (this.udpSocket != null)
            {
                this.udpSocket.Close();
                this.udpSocket = null;
            }
            this.udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // ReuseAddress lets the port be bound again right after the previous socket on it is
            // closed.
            this.udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            this.udpSocket.Bind(this.localEP);
 
            // Stored before the threads start, so the receive thread's self-filter uses the new
            // value.
            this.localAddress = newAddress;

            this.incomingThread = new Thread(new ThreadStart(this.IncomingThread));
            // Background threads do not keep the process alive.
            this.incomingThread.IsBackground = true;

            this.incomingMessageThread = new Thread(new ThreadStart(this.IncomingMessageThread));
            this.incomingMessageThread.IsBackground = true;

            this.outgoingThread = new Thread(new ThreadStart(this.OutgoingThread));
            this.outgoingThread.IsBackground = true;

            this.incomingThread.Start();
            this.incomingMessageThread.Start();
            this.outgoingThread.Start();
        }

        public int LocalPort
        {
            get
            {
                return localPort;
            }
            set
            {
                // Stored first because UpdateLocalAddressBinding binds to this.localPort.
                this.localPort = value;
                this.UpdateLocalAddressBinding(this.localAddress);
            }
        }
        #endregion
    }
}
