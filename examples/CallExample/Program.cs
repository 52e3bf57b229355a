/*
 * Runs two SIP user agents in one process on loopback ports 15060 and 15062, and has alice call
 * bob, send an INFO, then hang up. The main thread drives the call in order (INVITE, answer, INFO,
 * BYE) and blocks between steps on three AutoResetEvents that the clients' event handlers set.
 * Each wait has a five-second limit. A missing answer or a missing end of call makes Main return
 * 1; otherwise it returns 0.
 */
using System;
using System.Threading;
using TORTATOR.NET.SIP;

namespace CallExample
{
    /// <summary>
    /// Two user agents on loopback: alice calls bob with an SDP offer, bob answers, alice sends
    /// an INFO and hangs up. Each event is printed as it comes.
    /// </summary>
    class Program
    {
        const string Sdp = "v=0\r\no=alice 1 1 IN IP4 127.0.0.1\r\ns=call\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 40000 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\n";

        static int Main(string[] args)
        {
            // Each event starts unsignaled, and each Set releases exactly one WaitOne in Main.
            AutoResetEvent answered = new AutoResetEvent(false);
            AutoResetEvent ended = new AutoResetEvent(false);
            AutoResetEvent infoReceived = new AutoResetEvent(false);

            VoipSipClient alice = new VoipSipClient(15060);
            VoipSipClient bob = new VoipSipClient(15062);
            alice.AddressOfRecord = "127.0.0.1";

            bob.IncomingDialogInvite += delegate(object sender, IncomingDialogEventArgs e)
            {
                Console.WriteLine("bob:   incoming call from {0} ({1})", e.RemoteURI.BasicURIStringWithoutParameters, e.ContentType);
                // The answer reuses alice's SDP with the origin name and media port replaced, so
                // bob advertises port 40002 and alice 40000. e.DialogID picks which pending invite
                // gets accepted.
                bob.AcceptIncomingDialogInvite(e.DialogID, "application/sdp", Sdp.Replace("alice", "bob").Replace("40000", "40002"), "bob's call");
            };
            bob.DialogStarted += delegate(object sender, IncomingDialogEventArgs e)
            {
                Console.WriteLine("bob:   call started (ACK received)");
            };
            bob.InfoRequestReceived += delegate(string dialogID, string contentType, string content)
            {
                Console.WriteLine("bob:   INFO {0}: {1}", contentType, content.Trim());
                // This releases the wait that follows SendINFOMessage in Main.
                infoReceived.Set();
            };
            bob.DialogEnded += delegate(string dialogID, object cookie)
            {
                Console.WriteLine("bob:   call ended ({0})", cookie);
            };

            alice.DialogTrying += delegate(object sender, IncomingDialogEventArgs e)
            {
                Console.WriteLine("alice: ringing at {0}:{1}", e.RemoteIP, e.RemotePort);
            };
            alice.DialogStarted += delegate(object sender, IncomingDialogEventArgs e)
            {
                Console.WriteLine("alice: call answered, remote SDP:\r\n{0}", e.MessageContent.Trim());
                // This releases Main's first wait, which must succeed before the INFO and BYE are
                // sent.
                answered.Set();
            };
            alice.DialogFailed += delegate(string dialogID, int code, string description, object cookie)
            {
                // This only prints, so a rejected call still ends as "no answer" after the
                // five-second wait.
                Console.WriteLine("alice: call failed: {0} {1}", code, description);
            };
            alice.DialogEnded += delegate(string dialogID, object cookie)
            {
                Console.WriteLine("alice: call ended ({0})", cookie);
                // This releases the final wait after TerminateDialog.
                ended.Set();
            };

            // The returned ID names this dialog in the later SendINFOMessage and TerminateDialog
            // calls.
            string callID = alice.InitiateDialog(new SIPURI("sip:alice@127.0.0.1:15060"), new SIPURI("sip:bob@127.0.0.1:15062"), "application/sdp", Sdp, "alice's call");
            Console.WriteLine("alice: calling bob");

            // WaitOne(5000) returns false when no answer came within five seconds.
            if (!answered.WaitOne(5000))
            {
                Console.WriteLine("no answer");
                return 1;
            }

            alice.SendINFOMessage(callID, "application/dtmf-relay", "Signal=5\r\nDuration=160\r\n");
            // The result is not checked, so the call is hung up even if the INFO never arrived.
            infoReceived.WaitOne(5000);

            Console.WriteLine("alice: hanging up");
            alice.TerminateDialog(callID);

            if (!ended.WaitOne(5000))
            {
                Console.WriteLine("no answer to BYE");
                return 1;
            }

            // The pause gives any handler still pending time to print before Main returns.
            Thread.Sleep(200);
            return 0;
        }
    }
}
