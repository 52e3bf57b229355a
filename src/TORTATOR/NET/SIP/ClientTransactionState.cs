/*
 * Declares callbacks for a received SIP response and a timed-out client transaction, plus the six
 * client transaction states.
 */
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
	// Delegates
	internal delegate void IncomingResponseMessageHandler(SipResponse response);

	internal delegate void TransactionTimeoutEventHandler(SIPClientTransaction transaction);

	internal enum ClientTransactionState
	{
		Trying = 0,
		Calling = 1,
		Proceeding = 2,
		Completed = 3,
		Cancelled = 4,
		Terminated = 5
	}

}
