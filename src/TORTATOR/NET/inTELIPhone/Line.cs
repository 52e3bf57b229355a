/*
 * Holds the state of one phone line in a SIP client: whether it is in use, the call and dialog
 * identifiers, the remote endpoint, the hold flags, the RTP ports and start time, and the remote
 * SDP. Almost every member is a plain get/set property with no checks, so callers must keep the
 * values consistent. The exception is RTPStarted, which also stamps a start time. Reset returns
 * the call fields to their defaults between calls, and Copy takes a shallow snapshot.
 */
using System;
using System.Timers;
using TORTATOR.NET.SIP;
using TORTATOR.NET.SIP.Sdp;


namespace TORTATOR.NET.inTELIPhone
{
    class Line
    {
        private bool inUse = false;
        private int localRtpPort = 0;
        private int externalRtpPort = 0;
        /// <summary>
        /// Starts as null, unlike the other string fields, which start empty. Reset does not clear
        /// it, so readers must expect null until a caller sets it.
        /// </summary>
        private string externalRtpAddress = null;
        /// <summary>
        /// callID and remoteHost start as empty strings, and Reset puts them back to empty rather
        /// than null.
        /// </summary>
        private string callID = "";
        private string remoteHost = "";
        private bool onHold = false;
        private bool onRemoteHold = false;
        private int lineNumber = 0;
        private bool initialized = false;
        private bool useProxy = false;
        private SIPProfile profile = null;
        private int remotePort = 0;
        private int remoteReceivePort = 0;
        private string replacementDialogID = null;
        private string remoteReceiveIP = "";
        private bool locked = false;
        private bool rtpStarted = false;
        /// <summary>
        /// Holds DateTime.MinValue whenever RTP is not marked started. Only the RTPStarted setter
        /// and Reset change it.
        /// </summary>
        private DateTime rtpStartTime = DateTime.MinValue;
        private SDPMessage remoteSDP;
        
        private SIPURI referToURI = null;

        public Line()
        {

        }

        public Line Copy()
        {
            // MemberwiseClone copies the fields one by one, so the copy shares the same
            // SIPProfile, SDPMessage and SIPURI objects with this line.
            return (Line) this.MemberwiseClone();
        }

        ~Line()
        {
        }

        public SDPMessage RemoteSDP
        {
            get
            {
                return remoteSDP;
            }
            set
            {
                remoteSDP = value;
            }
        }

        public bool Initialized
        {
            get
            {   
                return initialized;
            }
            set
            {
                initialized = value;
            }
        }

        public bool OnHold
        {
            get
            {
                return onHold;
            }
            set
            {
                onHold = value;
            }
        }

        public string ReplacementDialogID
        {
            get
            {
                return replacementDialogID;
            }
            set
            {
                replacementDialogID = value;
            }
        }

        public bool OnRemoteHold
        {
            get
            {
                return onRemoteHold;
            }
            set
            {
                onRemoteHold = value;
            }
        }

        public SIPURI ReferToURI
        {
            get
            {
                return referToURI;
            }
            set
            {
                referToURI = value;
            }
        }

        public string CallID
        {
            get
            {
                return callID;
            }
            set
            {
                callID = value;
            }
        }

        public bool RTPStarted
        {
            get
            {
                return rtpStarted;
            }
            // Every assignment restamps the time, not just a change of state. Setting true at
            // 10:00:00 and again at 10:00:05 leaves RTPStartTime at 10:00:05. Setting false puts
            // it back to MinValue.
            set
            {
                rtpStarted = value;
                if (rtpStarted)
                {
                    this.rtpStartTime = DateTime.Now;
                }
                else
                {
                    this.rtpStartTime = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Read-only; it changes only through RTPStarted or Reset.
        /// </summary>
        public DateTime RTPStartTime
        {
            get
            {
                return rtpStartTime;
            }
        }

        /// <summary>
        /// Called when the line is really freed
        /// </summary>
        public void Reset()
        {
            referToURI = null;
            callID = "";
            remoteHost = "";
            remotePort = 0;
            inUse = false;
            profile = null;
            useProxy = false;
            onHold = false;
            onRemoteHold = false;
            replacementDialogID = null;
            remoteReceiveIP = "";
            remoteReceivePort = 0;
            rtpStarted = false;
            rtpStartTime = DateTime.MinValue;
        }

        public string RemoteHost
        {
            get
            {
                return remoteHost;
            }
            set
            {
                remoteHost = value;
            }
        }

        public int RemotePort
        {
            get
            {
                return remotePort;
            }
            set
            {
                remotePort = value;
            }
        }

       

        public bool InUse
        {
            get
            {
                lock(new object())
                {
                    return inUse;
                }
            }
            set
            {
                lock(new object())
                {
                    inUse = value;
                }
            }
        }

        /// <summary>
        /// Kept apart from InUse; Reset does not clear it.
        /// </summary>
        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
            }
        }

        /// <summary>
        /// Reset keeps this value, so the port stays with the line across calls unless a caller
        /// changes it.
        /// </summary>
        public int LocalRTPPort
        {
            get
            {
                return localRtpPort;
            }
            set
            {
                localRtpPort = value;
            }
        }

        public int ExternalRTPPort
        {
            get
            {
                return externalRtpPort;
            }
            set
            {
                externalRtpPort = value;
            }
        }

        public string ExternalRTPAddress
        {
            get
            {
                return externalRtpAddress;
            }
            set
            {
                externalRtpAddress = value;
            }
        }

        public bool UseProxy
        {
            get
            {
                return useProxy;
            }
            set
            {
                useProxy = value;
            }
        }

        public SIPProfile Profile
        {
            get
            {
                return profile;
            }
            set
            {
                profile = value;
            }
        }

        /// <summary>
        /// Reset does not change this, so a line keeps its number for its whole life.
        /// </summary>
        public int LineNumber
        {
            get
            {
                return lineNumber;
            }
            set
            {
                lineNumber = value;
            }
        }
    }
}
