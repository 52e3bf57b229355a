using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
	// Delegates
	/// <summary>
	/// Cancel carries both transactions so the handler can match the CANCEL to the request it
	/// targets.
	/// </summary>
	internal delegate void CancelTransactionEventHandler(SIPServerTransaction originalTransaction, SIPServerTransaction cancelTransaction, SipRequest cancelRequest);

	internal delegate void IncomingRequestMessageHandler(SipRequest request);

	/// <summary>
	/// Implicit values make Proceeding 0 and Completed 1; inserting a member shifts them.
	/// </summary>
	internal enum ServerTransactionState
	{
		Proceeding,
		Completed
	}

}
