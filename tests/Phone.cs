/*
 * Runs a SIP client on a loopback port and records what it raises so a test can wait for it. Every
 * client event, incoming request and incoming response is appended under a name to one list. That
 * list is also the lock and monitor that Add and NextArgs share. Add appends an entry and wakes
 * waiters, and NextArgs takes out the earliest entry with the wanted name or blocks until its
 * deadline. Call chains these waits on two instances to set up a full dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TORTATOR.NET.SIP;
using TORTATOR.NET.SIP.Messages;

namespace TORTATOR.Tests
{
    /// <summary>
    /// A VoipSipClient on a loopback port that records its events and the SIP messages it
    /// receives, so a test can wait for them.
    /// </summary>
    class Phone
    {
        public readonly VoipSipClient Client;
        public readonly SIPURI URI;
        /// <summary>
        /// Entries stay in arrival order, and each is removed when taken, so an event is consumed
        /// only once. The list is also the object locked and waited on.
        /// </summary>
        readonly List<KeyValuePair<string, object[]>> events = new List<KeyValuePair<string, object[]>>();

        public Phone(string user, int port)
        {
            Client = new VoipSipClient(port);
            Client.AddressOfRecord = "127.0.0.1";
            URI = new SIPURI("sip:" + user + "@127.0.0.1:" + port);

            Client.IncomingDialogInvite += (s, e) => Add("IncomingDialogInvite", e);
            Client.DialogTrying += (s, e) => Add("DialogTrying", e);
            Client.DialogStarted += (s, e) => Add("DialogStarted", e);
            Client.DialogReInvite += (s, e) => Add("DialogReInvite", e);
            // DialogFailed drops its cookie, so its arguments are id, code and text. For every
            // delegate-style event the first argument is the dialog ID or the mailbox.
            Client.DialogFailed += (id, code, text, cookie) => Add("DialogFailed", id, code, text);
            Client.DialogEnded += (id, cookie) => Add("DialogEnded", id, cookie);
            Client.InfoRequestReceived += (id, type, content) => Add("InfoRequestReceived", id, type, content);
            Client.IncomingReferRequestReceived += (id, referTo, referredBy) => Add("IncomingReferRequestReceived", id, referTo, referredBy);
            Client.TransferAccepted += (id, cookie) => Add("TransferAccepted", id);
            Client.TransferDenied += (id, cookie) => Add("TransferDenied", id);
            Client.MessageWaiting += (mailbox, waiting) => Add("MessageWaiting", mailbox, waiting);
            // Requests are recorded under their method, so a test can wait for a method name much
            // as it waits for an event.
            Client.TransportLayer.PreprocessIncomingRequest += (s, e) => Add(e.Request.Method, e.Request);
            // Responses are recorded under their status code as text, so a 180 arrives as "180".
            Client.TransportLayer.PreprocessIncomingResponse += (s, e) => Add(e.Response.ReasonCode.ToString(), e.Response);
        }

        void Add(string name, params object[] args)
        {
            lock (events)
            {
                events.Add(new KeyValuePair<string, object[]>(name, args));
                // PulseAll rather than Pulse, because waiters may want different names and each
                // must recheck the list.
                Monitor.PulseAll(events);
            }
        }

        /// <summary>
        /// The first argument of the next event of that name not taken yet, waiting up to the
        /// time limit.
        /// </summary>
        public T Next<T>(string name, int milliseconds = 5000)
        {
            // Throws InvalidCastException if the first argument is not a T. For the EventArgs
            // events that argument is the args object.
            return (T)NextArgs(name, milliseconds)[0];
        }

        public object[] NextArgs(string name, int milliseconds = 5000)
        {
            // The deadline is fixed once, so wake-ups for other names do not extend the wait. The
            // default is 5000 ms from now.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            lock (events)
            {
                while (true)
                {
                    // FindIndex picks the earliest match, so two events of the same name are taken
                    // in the order they arrived.
                    int index = events.FindIndex(e => e.Key == name);
                    if (index >= 0)
                    {
                        object[] args = events[index].Value;
                        events.RemoveAt(index);
                        return args;
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("no " + name);
                    }
                    // Wait releases the lock so Add can run, then returns on a pulse or when the
                    // time left runs out. The loop rechecks, then throws once the deadline has
                    // passed.
                    Monitor.Wait(events, left);
                }
            }
        }

        /// <summary>
        /// Only looks, and removes nothing, so a later Next can still take the event.
        /// </summary>
        public bool Saw(string name)
        {
            lock (events)
            {
                return events.Exists(e => e.Key == name);
            }
        }

        /// <summary>
        /// Calls the other phone and has it answer; returns the caller's and the called side's
        /// dialog IDs once both have started.
        /// </summary>
        public string[] Call(Phone callee)
        {
            // The caller invites first. The callee's dialog ID is known only from its
            // IncomingDialogInvite event, so the answer must wait for it. After that both sides
            // must report DialogStarted.
            string callerID = Client.InitiateDialog(URI, callee.URI, "application/sdp", Sdp, null);
            string calleeID = callee.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID;
            callee.Client.AcceptIncomingDialogInvite(calleeID, "application/sdp", Sdp, null);
            Next<IncomingDialogEventArgs>("DialogStarted");
            callee.Next<IncomingDialogEventArgs>("DialogStarted");
            return new string[] { callerID, calleeID };
        }

        /// <summary>
        /// The SDP body that both sides offer in Call.
        /// </summary>
        public const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 40000 RTP/AVP 0\r\n";
    }
}
