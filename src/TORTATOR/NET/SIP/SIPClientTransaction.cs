/*
 * Keeps the state of one outgoing request. The constructor picks the transaction ID from the
 * request method and flags INVITEs. The transaction layer's timer then reads and updates the send
 * time, resend interval and state.
 */
using System;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.SIP.Utils;

namespace TORTATOR.NET.SIP
{
	/// <summary>
	/// Summary description for ClientSIPTransaction.
	/// </summary>
	internal class SIPClientTransaction : SIPTransaction
	{
		private DateTime lastSent;
		/// <summary>
		/// Starts at T1, which is 500 ms. The timer doubles it after each resend, capped at T2,
		/// giving gaps of 500, 1000, 2000, 4000 and then 4000 ms.
		/// </summary>
		private int timerInterval = TransactionLayer.T1Value;
		private string transactionID;
		private ClientTransactionState transactionState;

		public SIPClientTransaction(SipRequest sipRequest)
		{
			// A CANCEL reuses its request's branch plus a "CANCEL" suffix, keeping it apart from
			// the INVITE it cancels. Other requests get a fresh prefixed tag, which SendRequest
			// writes into the Via branch.
			if(sipRequest.SIPMethodType == SIPMethodType.CANCEL){
				transactionID = sipRequest.BranchID + "CANCEL";
			}else{
				transactionID = BranchIDPrefix + GUIDUtils.CreateNewGUIDTag();
			}

			if(sipRequest.SIPMethodType == SIPMethodType.INVITE){
				isInvite = true;
			}else{
				isInvite = false;
			}
			
			request = sipRequest;
		}

		#region Public properties.

		public override string TransactionID{
			get{ return transactionID; }
		}
		
		internal int TimerInterval{
			get{ return timerInterval; }
			set{ timerInterval = value; }
		}
		
		public DateTime LastSent{
			get{ return lastSent; }
			set{ lastSent = value; }
		}

		public ClientTransactionState TransactionState{
			get{ return transactionState; }
			set{ transactionState = value; }
		}

		#endregion
	}
}
