/*
 * Drives two or three Phone clients, each on its own loopback port, through call forwarding, early
 * media, INFO, re-INVITEs in both directions, blind and attended transfer, OPTIONS, a mailbox
 * subscription and an unanswered INVITE. In some tests the far side is played by hand on a raw
 * UdpClient. Each test starts a call with InitiateDialog or the Call helper. In the pair of IDs
 * that Call returns, slot 0 is used on the caller and slot 1 on the called side. Tests then take
 * the raised events in order through Next, NextArgs and Saw. Every test uses ports of its own, so
 * no two tests share a socket.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using TORTATOR.NET.SIP;
using TORTATOR.NET.SIP.Messages;
using Xunit;

namespace TORTATOR.Tests
{
    /// <summary>
    /// xUnit runs classes that share a collection name, here also CallTests, one after another
    /// rather than in parallel.
    /// </summary>
    [Collection("SIP")]
    public class CallFeatureTests
    {
        [Fact]
        public void ForwardedCallRingsTheNewContact()
        {
            Phone alice = new Phone("alice", 15320), bob = new Phone("bob", 15322), carol = new Phone("carol", 15324);
            alice.Client.InitiateDialog(alice.URI, bob.URI, "application/sdp", Phone.Sdp, null);
            string calleeID = bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID;
            alice.Next<IncomingDialogEventArgs>("DialogTrying");

            // Forwarding answers alice's INVITE with a 302 whose Contact names carol. Carol then
            // receives an INVITE from alice with the same body, which is what the asserts below
            // check.
            bob.Client.ForwardIncomingDialogInvite(calleeID, carol.URI);

            Assert.Equal("<sip:carol@127.0.0.1:15324>", alice.Next<SipResponse>("302").HeaderFields["Contact"].FieldValue);
            IncomingDialogEventArgs forwarded = carol.Next<IncomingDialogEventArgs>("IncomingDialogInvite");
            Assert.Equal("alice", forwarded.RemoteURI.User);
            Assert.Equal(Phone.Sdp, forwarded.MessageContent);
            // Once bob has forwarded the call, he must not see another IncomingDialogInvite.
            Assert.False(bob.Saw("IncomingDialogInvite"));
        }

        [Fact]
        public void EarlyMediaReachesTheCaller()
        {
            Phone alice = new Phone("alice", 15326), bob = new Phone("bob", 15328);
            alice.Client.InitiateDialog(alice.URI, bob.URI, "application/sdp", Phone.Sdp, null);
            string calleeID = bob.Next<IncomingDialogEventArgs>("IncomingDialogInvite").DialogID;
            // Before any early media, the caller's DialogTrying carries no body, so ContentType is
            // the empty string, not null.
            Assert.Equal("", alice.Next<IncomingDialogEventArgs>("DialogTrying").ContentType);

            // A provisional answer with a body reaches the caller as a second DialogTrying. It
            // carries the content type and the body given here.
            bob.Client.SendEarlyMediaForIncomingDialogInvite(calleeID, "application/sdp", "early", null);

            IncomingDialogEventArgs trying = alice.Next<IncomingDialogEventArgs>("DialogTrying");
            Assert.Equal("application/sdp", trying.ContentType);
            Assert.Equal("early", trying.MessageContent);
        }

        [Fact]
        public void InfoReachesTheOtherSide()
        {
            Phone alice = new Phone("alice", 15330), bob = new Phone("bob", 15332);
            string[] ids = alice.Call(bob);

            // The body has 5 characters but 7 UTF-8 bytes, because ü and ß take two each. The
            // Content-Length assert below shows that the header counts encoded bytes.
            alice.Client.SendINFOMessage(ids[0], "text/plain", "Grüße");

            // The three arguments of InfoRequestReceived are the receiver's own dialog ID, the
            // content type and the body.
            object[] info = bob.NextArgs("InfoRequestReceived");
            Assert.Equal(new object[] { ids[1], "text/plain", "Grüße" }, info);
            Assert.Equal("7", bob.Next<SipRequest>("INFO").HeaderFields["Content-Length"].FieldValue);
        }

        [Fact]
        public void ReInviteIsAcceptedAsAReInvite()
        {
            Phone alice = new Phone("alice", 15334), bob = new Phone("bob", 15336);
            string[] ids = alice.Call(bob);

            // On bob, a re-INVITE on the existing dialog is raised as DialogReInvite, not
            // IncomingDialogInvite. It is answered with the same AcceptIncomingDialogInvite used
            // for a new call.
            alice.Client.ReInvite(ids[0], "application/sdp", "hold");

            IncomingDialogEventArgs reInvite = bob.Next<IncomingDialogEventArgs>("DialogReInvite");
            Assert.Equal(ids[1], reInvite.DialogID);
            Assert.Equal("hold", reInvite.MessageContent);
            bob.Client.AcceptIncomingDialogInvite(ids[1], "application/sdp", "held", null);

            // Both sides raise DialogStarted again with ReInvite set, and the caller receives the
            // answer body.
            IncomingDialogEventArgs started = alice.Next<IncomingDialogEventArgs>("DialogStarted");
            Assert.True(started.ReInvite);
            Assert.Equal("held", started.MessageContent);
            Assert.True(bob.Next<IncomingDialogEventArgs>("DialogStarted").ReInvite);
        }

        [Fact]
        public void CallerAnswersAndDeclinesTheCalledSidesReInvite()
        {
            Phone alice = new Phone("alice", 15368), bob = new Phone("bob", 15370);
            string[] ids = alice.Call(bob);

            // Here the called side sends the re-INVITE, so alice answers it with her own ID,
            // ids[0].
            bob.Client.ReInvite(ids[1], "application/sdp", "hold");
            Assert.Equal("hold", alice.Next<IncomingDialogEventArgs>("DialogReInvite").MessageContent);
            alice.Client.AcceptIncomingDialogInvite(ids[0], "application/sdp", "held", null);
            Assert.True(bob.Next<IncomingDialogEventArgs>("DialogStarted").ReInvite);
            Assert.True(alice.Next<IncomingDialogEventArgs>("DialogStarted").ReInvite);

            bob.Client.ReInvite(ids[1], "application/sdp", "video");
            alice.Next<IncomingDialogEventArgs>("DialogReInvite");
            // Declining the second re-INVITE with 488 reaches bob as DialogFailed, with the code
            // in slot 1. The call itself stays up: the hang-up below still ends it on both sides.
            alice.Client.DeclineIncomingDialogInvite(ids[0], 488, "Not Acceptable Here");
            Assert.Equal(488, bob.NextArgs("DialogFailed")[1]);

            bob.Client.TerminateDialog(ids[1]);
            Assert.Equal(ids[0], alice.Next<string>("DialogEnded"));
            Assert.Equal(ids[1], bob.Next<string>("DialogEnded"));
        }

        [Fact]
        public void AcceptedBlindTransferEndsTheReferrersCall()
        {
            Phone alice = new Phone("alice", 15340), bob = new Phone("bob", 15342);
            string[] ids = alice.Call(bob);

            alice.Client.ReferDialog(ids[0], new SIPURI("sip:carol@127.0.0.1:15344"), null);

            // IncomingReferRequestReceived gives the dialog ID, the transfer target and the
            // referrer, in that order.
            object[] refer = bob.NextArgs("IncomingReferRequestReceived");
            Assert.Equal(ids[1], refer[0]);
            Assert.Equal("carol", ((SIPURI)refer[1]).User);
            Assert.Equal("alice", ((SIPURI)refer[2]).User);
            // After bob accepts the REFER, alice gets TransferAccepted and a NOTIFY with a
            // message/sipfrag body. The original call then ends on both sides.
            bob.Client.AcceptRefer(ids[1]);

            Assert.Equal(ids[0], alice.Next<string>("TransferAccepted"));
            Assert.Equal("message/sipfrag", alice.Next<SipRequest>("NOTIFY").HeaderFields["Content-Type"].FieldValue);
            Assert.Equal(ids[0], alice.Next<string>("DialogEnded"));
            Assert.Equal(ids[1], bob.Next<string>("DialogEnded"));
            Assert.False(alice.Saw("TransferDenied"));
        }

        [Fact]
        public void DeclinedBlindTransferIsDenied()
        {
            Phone alice = new Phone("alice", 15346), bob = new Phone("bob", 15348);
            string[] ids = alice.Call(bob);

            alice.Client.ReferDialog(ids[0], new SIPURI("sip:carol@127.0.0.1:15344"), null);
            bob.NextArgs("IncomingReferRequestReceived");
            // A declined REFER is answered with 403. Alice raises TransferDenied and keeps the
            // call, so no DialogEnded follows.
            bob.Client.DeclineRefer(ids[1]);

            alice.Next<SipResponse>("403");
            Assert.Equal(ids[0], alice.Next<string>("TransferDenied"));
            Assert.False(alice.Saw("DialogEnded"));
        }

        [Fact]
        public void AttendedTransferReplacesTheConnectedCall()
        {
            Phone alice = new Phone("alice", 15350), bob = new Phone("bob", 15352), carol = new Phone("carol", 15354);
            string[] toBob = alice.Call(bob);
            string[] toCarol = alice.Call(carol);

            // Alice holds one call to bob and one to carol. The REFER goes to bob and names carol,
            // with a Replaces part that identifies carol's leg of her call with alice.
            alice.Client.ReferConnectedDialogs(toBob[0], toCarol[0], null);

            string referTo = bob.Next<SipRequest>("REFER").HeaderFields["Refer-To"].FieldValue;
            // The Replaces value is everything after "?Replaces=" (10 characters) minus the
            // closing '>'. For example, <sip:carol@host?Replaces=X> gives X.
            string replaces = referTo.Substring(referTo.IndexOf("?Replaces=") + 10).TrimEnd('>');
            // Bob's side of the transfer is done by hand: a new INVITE to carol that carries that
            // Replaces header.
            INVITERequest invite = new INVITERequest(bob.URI, carol.URI, "application/sdp", Phone.Sdp);
            invite.HeaderFields.Add("Replaces", replaces);
            bob.Client.SendSipRequest(invite, null);

            IncomingDialogEventArgs replacement = carol.Next<IncomingDialogEventArgs>("IncomingDialogInvite");
            // Carol's client matches the Replaces header to her dialog with alice and reports that
            // dialog's ID as ReplacementDialogID.
            Assert.Equal(toCarol[1], replacement.ReplacementDialogID);
            // Accepting the replacement starts bob's new call and ends the replaced call on both
            // carol's side and alice's side.
            carol.Client.AcceptReplacementRefer(toCarol[1], replacement.DialogID, "application/sdp", Phone.Sdp, null);

            bob.Next<IncomingDialogEventArgs>("DialogStarted");
            Assert.Equal(toCarol[1], carol.Next<string>("DialogEnded"));
            Assert.Equal(toCarol[0], alice.Next<string>("DialogEnded"));

            // A Replaces header that names no known dialog is refused with 481, which reaches bob
            // as DialogFailed.
            INVITERequest unknown = new INVITERequest(bob.URI, carol.URI, "", "");
            unknown.HeaderFields.Add("Replaces", "nobody;to-tag=1;from-tag=2");
            bob.Client.SendSipRequest(unknown, null);
            Assert.Equal(481, bob.NextArgs("DialogFailed")[1]);
        }

        [Fact]
        public void OptionsIsAnsweredAndUnknownMethodsRefused()
        {
            Phone alice = new Phone("alice", 15356), bob = new Phone("bob", 15358);

            // OPTIONS is answered with 200. Allow lists the methods the client handles, and Accept
            // gives application/sdp.
            alice.Client.SendSipRequest(new SipRequest(SIPMethodType.OPTIONS, bob.URI), null);
            SipResponse options = alice.Next<SipResponse>("200");
            Assert.Equal("OPTIONS", options.CSeqMethod);
            Assert.Equal("INVITE,ACK,CANCEL,REFER,BYE,NOTIFY,OPTIONS,INFO", options.HeaderFields["Allow"].FieldValue);
            Assert.Equal("application/sdp", options.HeaderFields["Accept"].FieldValue);

            // MESSAGE is not in that list, so it gets 501.
            alice.Client.SendSipRequest(new SipRequest(SIPMethodType.MESSAGE, bob.URI), null);
            Assert.Equal("MESSAGE", alice.Next<SipResponse>("501").CSeqMethod);
        }

        [Fact]
        public void SubscribedMailboxRaisesMessageWaitingAndGetsKeepAlives()
        {
            Phone alice = new Phone("alice", 15360);
            // The mailbox is a bare UDP socket, so the test reads and writes the SIP text itself.
            // The 5-second receive timeout makes a missing packet fail the test with a
            // SocketException instead of hanging.
            using (UdpClient mailbox = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15362)))
            {
                mailbox.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;

                // The subscription asks for message-summary for 3600 seconds with that Accept
                // type. The asserts below check that these values reach the SUBSCRIBE headers.
                alice.Client.SubscribeToEvent(new SIPURI("sip:mailbox@127.0.0.1:15362"), "message-summary", 3600, "application/simple-message-summary", null);
                SipRequest subscribe = new SipRequest(Encoding.ASCII.GetString(mailbox.Receive(ref from)));
                Assert.Equal(SIPMethodType.SUBSCRIBE, subscribe.SIPMethodType);
                Assert.Equal("message-summary", subscribe.HeaderFields["Event"].FieldValue);
                Assert.Equal("3600", subscribe.HeaderFields["Expires"].FieldValue);
                Assert.Equal("application/simple-message-summary", subscribe.HeaderFields["Accept"].FieldValue);
                // Building the 200 from the received request lets alice's client match the answer
                // to its subscription.
                byte[] data = Encoding.ASCII.GetBytes(subscribe.CreateResponse(200, "OK").ToString());
                mailbox.Send(data, data.Length, from);

                // Each string finishes the Event header, and after the blank line gives the body:
                // first a presence NOTIFY with no body, then message-summary bodies saying yes and
                // then no.
                string[] events = { "presence\r\n\r\n", "message-summary\r\n\r\nMessages-Waiting: yes", "message-summary\r\n\r\nMessages-Waiting: no" };
                for (int i = 0; i < events.Length; i++)
                {
                    // Each NOTIFY reuses the subscription's Call-ID and copies alice's From, tag
                    // included, into To. It also takes a fresh branch and a CSeq of 1, 2 and 3 in
                    // turn.
                    string notify = "NOTIFY sip:alice@127.0.0.1:15360 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:15362;branch=z9hG4bKmwi" + i + "\r\n" +
                        "From: <sip:mailbox@127.0.0.1:15362>;tag=m1\r\nTo: " + subscribe.HeaderFields["From"].RawFieldValue + "\r\nCall-ID: " + subscribe.HeaderFields["Call-ID"].FieldValue +
                        "\r\nCSeq: " + (i + 1) + " NOTIFY\r\nEvent: " + events[i];
                    data = Encoding.ASCII.GetBytes(notify);
                    mailbox.Send(data, data.Length, from);
                    SipResponse ok;
                    // Other datagrams can arrive first, so reading goes on until the answer to a
                    // NOTIFY arrives.
                    do
                    {
                        ok = new SipResponse(Encoding.ASCII.GetString(mailbox.Receive(ref from)));
                    } while (ok.CSeqMethod != "NOTIFY");
                    Assert.Equal(200, ok.ReasonCode);
                }

                // The presence NOTIFY came first, so the first event is the mailbox's "yes".
                object[] waiting = alice.NextArgs("MessageWaiting");
                // Slot 0 is the notifying mailbox URI; slot 1 says whether messages are waiting.
                Assert.Equal("sip:mailbox@127.0.0.1:15362", ((SIPURI)waiting[0]).BasicURIStringWithoutParameters);
                Assert.Equal(true, waiting[1]);
                Assert.Equal(false, alice.NextArgs("MessageWaiting")[1]);

                // The keep-alive must be three zero bytes sent from alice's SIP port 15360, as the
                // last two asserts check.
                alice.Client.SendKeepAlivePacket("127.0.0.1:15362");
                Assert.Equal(new byte[3], mailbox.Receive(ref from));
                Assert.Equal(15360, from.Port);
            }
        }

        [Fact]
        public void UnansweredCallTimesOut()
        {
            Phone alice = new Phone("alice", 15364);
            using (UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15366)))
            {
                // Nothing ever answers on the silent socket.
                alice.Client.InitiateDialog(alice.URI, new SIPURI("sip:bob@127.0.0.1:15366"), "", "", null);

                // NextArgs is given 40 seconds here, so the client's own timeout, reported as
                // DialogFailed with 408, has time to run.
                object[] failed = alice.NextArgs("DialogFailed", 40000);
                Assert.Equal(408, failed[1]);
                IPEndPoint from = null;
                // Reading one datagram and still finding more queued shows that the INVITE went
                // out more than once.
                silent.Receive(ref from);
                Assert.True(silent.Available > 0, "the INVITE was not resent");
            }
        }
    }
}
