/*
 * Records one incoming request under the ID the transaction layer derived for it. It marks whether
 * the request is an INVITE and stamps its arrival time.
 */
using System;
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.NET.SIP
{
	/// <summary>
	/// Summary description for SIPServerTransaction.
	/// </summary>
	internal class SIPServerTransaction : SIPTransaction
	{
        private string transactionID = "";
        private ServerTransactionState transactionState;

		public SIPServerTransaction(SipRequest sipRequest, string transactionID)
		{
			// The caller supplies the ID. CreateNewServerTransaction rejects a request whose ID is
			// already held, so duplicates are caught only if retransmissions yield the same ID.
			this.transactionID = transactionID;
            
			if(sipRequest.SIPMethodType == SIPMethodType.INVITE){
				isInvite = true;
			}else{
				isInvite = false;
			}
            
			originationTime = DateTime.Now;
			
			request = sipRequest;
		}

		public ServerTransactionState TransactionState{
			get{ return transactionState; }
			set{ transactionState = value; }
		}

		public override string TransactionID{
			get{ return transactionID; }
		}
	}
}
