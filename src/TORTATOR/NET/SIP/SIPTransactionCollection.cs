using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// Pending transactions keyed by TransactionID. Adding a duplicate ID throws from the
    /// dictionary, and the mutex is released all the same.
    /// </summary>
    class SIPTransactionCollection : DictionaryBase
    {
        private Mutex mutex;

        public SIPTransactionCollection()
        {
            mutex = new Mutex();
        }

        public void Add(SIPTransaction sipTransaction)
        {
            // Writes are serialised by the mutex, but the indexer and Contains read without taking
            // it.
            mutex.WaitOne();
            try
            {
                Dictionary.Add(sipTransaction.TransactionID, sipTransaction);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public SIPTransaction this[string transactionID]
        {
            get { return (SIPTransaction)Dictionary[transactionID]; }
        }

        public void Remove( string transactionID )
        {
            mutex.WaitOne();
            Dictionary.Remove(transactionID);
            mutex.ReleaseMutex();
        }

        public void Remove(SIPTransaction sipTransaction)
        {
            Remove(sipTransaction.TransactionID);
        }

        /// <summary>
        /// A copy of the transactions, taken under the mutex, that may be walked while others
        /// add and remove.
        /// </summary>
        public SIPTransaction[] ToArray()
        {
            mutex.WaitOne();
            try
            {
                SIPTransaction[] transactions = new SIPTransaction[Count];
                Dictionary.Values.CopyTo(transactions, 0);
                return transactions;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public bool Contains(string transactionID)
        {
            return Dictionary.Contains(transactionID);
        }

        public bool Contains(SIPTransaction sipTransaction)
        {
            return Contains(sipTransaction.TransactionID);
        }
    }
}
