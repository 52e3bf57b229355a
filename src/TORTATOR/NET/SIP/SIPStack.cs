using System;
using System.Net;
using System.Net.Sockets;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.Tracing;

namespace TORTATOR.NET.SIP
{
	/// <summary>
	/// Delegate method signature for IncomingSipRequest event handling.
	/// </summary>
	/// <param name="transaction">SIPServerTransaction for SIP Request being received.</param>
	/// <param name="sipRequest">Incoming SipRequest.</param>
	internal delegate void IncomingSipRequestHandler(SIPServerTransaction transaction, SipRequest sipRequest);
	/// <summary>
	/// Delegate method signature for IncomingSipResponse event handling.
	/// </summary>
	/// <param name="transaction">SIPClientTransaction for SIP Response being received.</param>
	/// <param name="sipResponse">Incoming SipResponse.</param>
	internal delegate void IncomingSipResponseHandler(SIPClientTransaction transaction, SipResponse sipResponse);
	/// <summary>
	/// Value type pairing raw message text with its sender, so copies are independent of the
	/// original.
	/// </summary>
	internal struct RawSIPData
	{
		public EndPoint RemoteEndPoint;
		public string SipMessage;

	}
}
