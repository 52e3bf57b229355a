using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// Pending transactions keyed by TransactionID. Adding a duplicate ID throws from the
    /// dictionary, and the mutex is then never released.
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
            Dictionary.Add(sipTransaction.TransactionID, sipTransaction);
            mutex.ReleaseMutex();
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
