/*
 * Checks the basic life of a call between two Phone clients on loopback: answer, busy decline,
 * hang-up, cancel while ringing, and the cookie each side attaches. Two tests play the caller on a
 * raw UdpClient to control timing and retransmission. One lets the call ring for over ten seconds
 * and then holds back the ACK. The other resends the same INVITE and sends a CANCEL that matches
 * nothing.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using TORTATOR.NET.SIP;
using TORTATOR.NET.SIP.Messages;
using Xunit;

namespace TORTATOR.Tests
{
    [Collection("SIP")]
    public class CallTests
    {
        [Fact]
        public void CallIsAnsweredAndStartsOnBothSides()
        {
            Phone alice = new Phone("alice", 15300), bob = new Phone("bob", 15302);

            // The last argument is a cookie, which the caller gets back as CookieTag on
            // DialogStarted.
            string callerID = alice.Client.InitiateDialog(alice.URI, bob.URI, "application/sdp", Phone.Sdp, "cookie");
            IncomingDialogEventArgs invite = bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite");
            Assert.Equal("alice", invite.RemoteURI.User);
            Assert.Equal(Phone.Sdp, invite.MessageContent);
            // RemotePort is the caller's own port, 15300.
            Assert.Equal(15300, invite.RemotePort);

            Assert.Equal(callerID, alice.Next<IncomingDialogEventArgs>("DialogTrying").DialogID);
            bob.Client.AcceptIncomingDialogInvite(invite.DialogID, "application/sdp", "answer", null);

            IncomingDialogEventArgs started = alice.Next<IncomingDialogEventArgs>("DialogStarted");
            Assert.Equal(callerID, started.DialogID);
            Assert.Equal("answer", started.MessageContent);
            Assert.False(started.ReInvite);
            Assert.Equal("cookie", started.CookieTag);

            // Bob's DialogStarted is taken only after the ACK for his 200 has been seen.
            bob.Next<SipRequest>("ACK");
            Assert.Equal(invite.DialogID, bob.Next<IncomingDialogEventArgs>("DialogStarted").DialogID);
        }

        [Fact]
        public void DeclinedCallFailsWithBusy()
        {
            Phone alice = new Phone("alice", 15304), bob = new Phone("bob", 15306);

            string callerID = alice.Client.InitiateDialog(alice.URI, bob.URI, "application/sdp", Phone.Sdp, null);
            // Declining with only the dialog ID answers 486, as the asserts below expect.
            bob.Client.DeclineIncomingDialogInvite(bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID);

            object[] failed = alice.NextArgs("DialogFailed");
            Assert.Equal(callerID, failed[0]);
            Assert.Equal(486, failed[1]);
            string busyTag = alice.Next<SipResponse>("486").HeaderFields["To"].Parameters["tag"];
            Assert.NotNull(busyTag);
            // The ACK to a failure answer must carry the To tag from that answer. RFC 3261 uses it
            // to match the ACK to the INVITE transaction.
            Assert.Equal(busyTag, bob.Next<SipRequest>("ACK").HeaderFields["To"].Parameters["tag"]);
        }

        [Fact]
        public void HangUpEndsTheCallOnBothSides()
        {
            Phone alice = new Phone("alice", 15308), bob = new Phone("bob", 15310);
            string[] ids = alice.Call(bob);

            // Ending an answered call sends BYE. Each side then reports DialogEnded with its own
            // dialog ID.
            alice.Client.TerminateDialog(ids[0]);

            bob.Next<SipRequest>("BYE");
            Assert.Equal(ids[1], bob.Next<string>("DialogEnded"));
            Assert.Equal(ids[0], alice.Next<string>("DialogEnded"));
        }

        [Fact]
        public void CallersCookieIsReportedWhenTheCallEnds()
        {
            Phone alice = new Phone("alice", 15376), bob = new Phone("bob", 15378);
            alice.Client.InitiateDialog(alice.URI, bob.URI, "application/sdp", Phone.Sdp, "alice's call");
            string calleeID = bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID;
            bob.Client.AcceptIncomingDialogInvite(calleeID, "application/sdp", Phone.Sdp, "bob's call");
            bob.Next<IncomingDialogEventArgs>("DialogStarted");

            bob.Client.TerminateDialog(calleeID);

            // DialogEnded carries the cookie in slot 1: bob's comes from
            // AcceptIncomingDialogInvite and alice's from InitiateDialog.
            Assert.Equal("bob's call", bob.NextArgs("DialogEnded")[1]);
            Assert.Equal("alice's call", alice.NextArgs("DialogEnded")[1]);
        }

        [Fact]
        public void CancelEndsARingingCall()
        {
            Phone alice = new Phone("alice", 15312), bob = new Phone("bob", 15314);
            string callerID = alice.Client.InitiateDialog(alice.URI, bob.URI, "application/sdp", Phone.Sdp, null);
            string calleeID = bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID;
            alice.Next<IncomingDialogEventArgs>("DialogTrying");

            // The same TerminateDialog on a call that is still ringing sends CANCEL instead of
            // BYE.
            alice.Client.TerminateDialog(callerID);

            bob.Next<SipRequest>("CANCEL");
            Assert.Equal(calleeID, bob.Next<string>("DialogEnded"));
            // Bob answers the cancelled INVITE with 487, whose CSeq method is INVITE rather than
            // CANCEL.
            Assert.Equal("INVITE", alice.Next<SipResponse>("487").CSeqMethod);
            Assert.Equal(callerID, alice.Next<string>("DialogEnded"));
        }
        [Fact]
        public void CallThatRangLongWaitsForItsAckFromTheAnswer()
        {
            Phone bob = new Phone("bob", 15380);
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15382)))
            {
                peer.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                // The INVITE is written by hand, so the test itself decides when the ACK is sent.
                string invite = "INVITE sip:bob@127.0.0.1:15380 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:15382;branch=z9hG4bKlong\r\n" +
                    "From: <sip:peer@127.0.0.1:15382>;tag=p1\r\nTo: <sip:bob@127.0.0.1:15380>\r\nCall-ID: long@127.0.0.1\r\nCSeq: 1 INVITE\r\nContent-Length: 0\r\n\r\n";
                byte[] data = Encoding.ASCII.GetBytes(invite);
                peer.Send(data, data.Length, "127.0.0.1", 15380);
                string calleeID = bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID;

                // The call rings for 10.5 seconds before bob answers. The check below then shows
                // that the wait for the ACK is counted from the answer, not from the INVITE.
                System.Threading.Thread.Sleep(10500);
                bob.Client.AcceptIncomingDialogInvite(calleeID, null);
                SipResponse ok;
                // Provisional responses can arrive first, so reading goes on until the 200.
                do
                {
                    ok = new SipResponse(Encoding.ASCII.GetString(peer.Receive(ref from)));
                } while (ok.ReasonCode != 200);

                // Nothing for longer than one tick of the 2-second ACK timer: no BYE.
                peer.Client.ReceiveTimeout = 2500;
                string sent = "";
                // Every datagram is collected until a receive times out after 2.5 seconds, which
                // surfaces as a SocketException.
                try
                {
                    while (true) sent += Encoding.ASCII.GetString(peer.Receive(ref from));
                }
                catch (SocketException)
                {
                }
                Assert.DoesNotContain("BYE", sent);
                // The ACK copies the 200's To header, with bob's tag, and the INVITE's CSeq
                // number. It therefore matches the answered call and lets bob's DialogStarted
                // follow.
                string ack = "ACK sip:bob@127.0.0.1:15380 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:15382;branch=z9hG4bKlongack\r\n" +
                    "From: <sip:peer@127.0.0.1:15382>;tag=p1\r\nTo: " + ok.HeaderFields["To"].RawFieldValue + "\r\nCall-ID: long@127.0.0.1\r\nCSeq: 1 ACK\r\nContent-Length: 0\r\n\r\n";
                data = Encoding.ASCII.GetBytes(ack);
                peer.Send(data, data.Length, "127.0.0.1", 15380);
                Assert.Equal(calleeID, bob.Next<IncomingDialogEventArgs>("DialogStarted").DialogID);
            }
        }

        [Fact]
        public void RetransmittedInviteIsOneCallAndStrayCancelIsRefused()
        {
            Phone bob = new Phone("bob", 15316);
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15318)))
            {
                peer.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                string invite = "INVITE sip:bob@127.0.0.1:15316 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:15318;branch=z9hG4bKretry\r\n" +
                    "From: <sip:peer@127.0.0.1:15318>;tag=p1\r\nTo: <sip:bob@127.0.0.1:15316>\r\nCall-ID: retry@127.0.0.1\r\nCSeq: 1 INVITE\r\nContent-Length: 0\r\n\r\n";
                byte[] data = Encoding.ASCII.GetBytes(invite);
                peer.Send(data, data.Length, "127.0.0.1", 15316);
                // Both copies of the INVITE are recorded as messages, but only one
                // IncomingDialogInvite follows. The Saw assert at the end checks this again.
                bob.Next<SipRequest>("INVITE");
                peer.Send(data, data.Length, "127.0.0.1", 15316);
                bob.Next<SipRequest>("INVITE");
                // The RFC 3261 branch is the transaction's key, and so the called side's dialog ID.
                string calleeID = bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID;
                Assert.Equal("z9hG4bKretry", calleeID);

                // After the final answer the transaction stays, so a resent INVITE is no new call.
                bob.Client.DeclineIncomingDialogInvite(calleeID);
                // A third copy sent after the decline still makes no new call.
                peer.Send(data, data.Length, "127.0.0.1", 15316);
                bob.Next<SipRequest>("INVITE");

                // Replacing INVITE with CANCEL changes both the request line and the CSeq method.
                // Replacing retry with stray changes the branch and the Call-ID, so this CANCEL
                // matches no transaction and gets 481.
                data = Encoding.ASCII.GetBytes(invite.Replace("INVITE", "CANCEL").Replace("retry", "stray"));
                peer.Send(data, data.Length, "127.0.0.1", 15316);
                SipResponse refused;
                // Answers to the INVITE copies can still arrive first, so reading goes on until
                // the CANCEL's answer arrives.
                do
                {
                    refused = new SipResponse(Encoding.ASCII.GetString(peer.Receive(ref from)));
                } while (refused.CSeqMethod != "CANCEL");
                Assert.Equal(481, refused.ReasonCode);
                Assert.False(bob.Saw("IncomingDialogInvite"));
            }
        }
    }
}
