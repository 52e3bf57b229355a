using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TORTATOR.NET.SIP
{
    #region DialogCollection Class
    /// <summary>
    /// Implements a collection of dialogs.
    /// </summary>
    internal class DialogCollection : DictionaryBase
    {
        #region Public Methods

        /// <summary>
        /// Adds a dialog to the collection.
        /// </summary>
        /// <param name="sipDialog">The dialog to add.</param>
        /// <returns>The added dialog.</returns>
        public Dialog Add(Dialog sipDialog)
        {
            // Keyed by DialogID. A second dialog with the same ID makes Dictionary.Add throw, and
            // a null ID is rejected as a key.
            Dictionary.Add(sipDialog.DialogID, sipDialog);
            return sipDialog;
        }

        /// <summary>
        /// Returns a snapshot array, so the collection can change while callers walk the result.
        /// Order follows the hash table, not the order of insertion.
        /// </summary>
        public Dialog[] GetDialogs()
        {
            List<Dialog> dialogs = new List<Dialog>();

            IDictionaryEnumerator myEnumerator = GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                dialogs.Add((Dialog)myEnumerator.Value);
            }

            return dialogs.ToArray();
        }


        /// <summary>
        /// Gets a dialog by dialog ID.
        /// </summary>
        public Dialog this[string dialogID]
        {
            // Yields null rather than throwing when no dialog has this ID.
            get { return (Dialog)Dictionary[dialogID]; }
        }

        /// <summary>
        /// Gets a dialog by SIP response message.
        /// </summary>
        public Dialog this[SIP.Messages.SipResponse sipResponse]
        {
            get { return FindDialog(sipResponse); }
        }

        /// <summary>
        /// Gets a dialog by SIP request message.
        /// </summary>
        public Dialog this[SIP.Messages.SipRequest sipRequest]
        {
            get { return FindDialog(sipRequest); }
        }

        /// <summary>
        /// Removes the specified dialog from the collection.
        /// </summary>
        /// <param name="dialogID">The dialog ID.</param>
        public void Remove(string dialogID)
        {
            // Removing an ID that is not present does nothing.
            Dictionary.Remove(dialogID);
        }

        /// <summary>
        /// Removes the specified dialog from the collection.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public void Remove(Dialog dialog)
        {
            Dictionary.Remove(dialog.DialogID);
        }

        /// <summary>
        /// Finds the dialog.
        /// </summary>
        /// <param name="callID">The call ID.</param>
        /// <param name="toTag">To tag.</param>
        /// <param name="fromTag">From tag.</param>
        /// <returns></returns>
        public Dialog FindDialog(string callID, string toTag, string fromTag)
        {
            // This is a linear scan. toTag is matched against LocalTag and fromTag against
            // RemoteTag, so callers pass the local tag first. If several dialogs match, the one
            // the hash table yields first is returned.
            IDictionaryEnumerator myEnumerator = GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                Dialog sipDialog = (Dialog)myEnumerator.Value;

                if (sipDialog.CallID == callID &&
                    sipDialog.LocalTag == toTag &&
                    sipDialog.RemoteTag == fromTag
                    )
                {
                    return sipDialog;
                }
            }

            return null;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Finds a dialog by SIP request message.
        /// </summary>
        /// <param name="sipRequest">The SIP request message.</param>
        /// <returns></returns>
        private Dialog FindDialog(SIP.Messages.SipRequest sipRequest)
        {
            string callID = "";
            string toTag = "";
            string fromTag = "";


            callID = sipRequest.HeaderFields["Call-ID"].FieldValue;

            // For a received request the peer is in From, so the To tag is ours. For a request
            // sent from here the roles flip and From carries the local tag. A missing tag stays an
            // empty string, which only matches a dialog whose tag is also empty.
            if (sipRequest.Received)
            {
                if (sipRequest.HeaderFields["To"].ContainsParameter("tag"))
                    toTag = sipRequest.HeaderFields["To"].Parameters["tag"];

                if (sipRequest.HeaderFields["From"].ContainsParameter("tag"))
                    fromTag = sipRequest.HeaderFields["From"].Parameters["tag"];
            }
            else
            {
                if (sipRequest.HeaderFields["To"].ContainsParameter("tag"))
                    fromTag = sipRequest.HeaderFields["To"].Parameters["tag"];

                if (sipRequest.HeaderFields["From"].ContainsParameter("tag"))
                    toTag = sipRequest.HeaderFields["From"].Parameters["tag"];
            }

            IDictionaryEnumerator myEnumerator = GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                Dialog sipDialog = (Dialog)myEnumerator.Value;

                if (sipDialog.CallID == callID &&
                    sipDialog.LocalTag == toTag &&
                    sipDialog.RemoteTag == fromTag
                    )
                {
                    return sipDialog;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a dialog by SIP response message.
        /// </summary>
        /// <param name="sipResponse">The SIP response message.</param>
        /// <returns></returns>
        private Dialog FindDialog(SIP.Messages.SipResponse sipResponse)
        {
            string callID = "";
            string toTag = "";
            string fromTag = "";

            callID = sipResponse.HeaderFields["Call-ID"].FieldValue;

            // Received is not checked here. The From tag is always compared with LocalTag and the
            // To tag with RemoteTag, which fits responses to requests sent from this side.
            if (sipResponse.HeaderFields["From"].ContainsParameter("tag"))
                toTag = sipResponse.HeaderFields["From"].Parameters["tag"];

            if (sipResponse.HeaderFields["To"].ContainsParameter("tag"))
                fromTag = sipResponse.HeaderFields["To"].Parameters["tag"];

            IDictionaryEnumerator myEnumerator = GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                Dialog sipDialog = (Dialog)myEnumerator.Value;

                if (
                    sipDialog.CallID == callID &&
                    sipDialog.LocalTag == toTag &&
                    sipDialog.RemoteTag == fromTag
                    )
                {
                    return sipDialog;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks if Dialog exists by SIP Response
        /// </summary>
        /// <param name="sipResponse">The SIP response.</param>
        /// <returns></returns>
        public bool DialogExists(SIP.Messages.SipResponse sipResponse)
        {
            // Each call runs a full scan of the collection.
            if (FindDialog(sipResponse) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if Dialog exists by SIP Request
        /// </summary>
        /// <param name="sipRequest">The SIP request.</param>
        /// <returns></returns>
        public bool DialogExists(SIP.Messages.SipRequest sipRequest)
        {
            if (FindDialog(sipRequest) == null)
            {
                return false;
            }
            return true;
        }
        #endregion

    }
    #endregion
}
