using System;
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// A received request offered to TransportLayer.PreprocessIncomingRequest; Handled keeps it
    /// from the transaction layer.
    /// </summary>
    internal class PreprocessSipRequestEventArgs : EventArgs
    {
        private SipRequest request;
        private bool handled = false;

        public PreprocessSipRequestEventArgs(SipRequest request)
        {
            this.request = request;
        }

        public SipRequest Request
        {
            get { return this.request; }
        }

        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }
    }

    /// <summary>
    /// A received response offered to TransportLayer.PreprocessIncomingResponse; Handled keeps it
    /// from the transaction layer.
    /// </summary>
    internal class PreprocessSipResponseEventArgs : EventArgs
    {
        private SipResponse response;
        private bool handled = false;

        public PreprocessSipResponseEventArgs(SipResponse response)
        {
            this.response = response;
        }

        public SipResponse Response
        {
            get { return this.response; }
        }

        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }
    }
}
