/*
 * Checks the SIP message model without a live peer. It parses a raw INVITE and a 401 challenge,
 * splits header parameters, keeps header order, builds a response from a request, reads and writes
 * URIs, resolves host strings and uses the transaction collection. Several tests reuse the same
 * raw INVITE.
 */
using System;
using System.Net;
using System.Threading;
using TORTATOR.NET.SIP;
using TORTATOR.NET.SIP.Utils;
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.SIP.Messages.Headers;
using Xunit;

namespace TORTATOR.Tests
{
    public class SipMessageTests
    {
        /// <summary>
        /// Two Via headers, the top one from a proxy, and a Subject folded onto a line that begins
        /// with a space. Content-Length 19 matches the body: "v=0\r\n" is 5 bytes and "m=audio
        /// 4000\r\n" is 14.
        /// </summary>
        const string Invite =
            "INVITE sip:bob@127.0.0.1:5062 SIP/2.0\r\n" +
            "Via: SIP/2.0/UDP 10.0.0.2:5070;branch=z9hG4bKproxy;rport\r\n" +
            "Via: SIP/2.0/UDP 127.0.0.1:5060;branch=z9hG4bKabc\r\n" +
            "From: \"Alice\" <sip:alice@127.0.0.1:5060>;tag=1928\r\n" +
            "To: <sip:bob@127.0.0.1:5062>\r\n" +
            "Call-ID: a84b4c76@127.0.0.1\r\n" +
            "CSeq: 314 INVITE\r\n" +
            "Subject: a long\r\n subject\r\n" +
            "Content-Type: application/sdp\r\n" +
            "Content-Length: 19\r\n" +
            "\r\n" +
            "v=0\r\nm=audio 4000\r\n";

        [Fact]
        public void RawInviteParsesAndWritesBack()
        {
            SipRequest request = new SipRequest(Invite);

            Assert.Equal(SIPMethodType.INVITE, request.SIPMethodType);
            Assert.Equal("bob", request.RequestURI.User);
            Assert.Equal(5062, request.RequestURI.Port);
            // Header lookup by name ignores case, so "via" finds both Via lines.
            Assert.Equal(2, request.HeaderFields.GetMultiHeaderFields("via").Length);
            // The branch ID comes from the topmost Via.
            Assert.Equal("z9hG4bKproxy", request.BranchID);
            Assert.Equal("1928", request.HeaderFields["From"].Parameters["tag"]);
            // FieldValue stops before the parameters, so the tag appears only in Parameters.
            Assert.Equal("\"Alice\" <sip:alice@127.0.0.1:5060>", request.HeaderFields["From"].FieldValue);
            Assert.False(request.HeaderFields["To"].ContainsParameter("tag"));
            // The fold, a CRLF followed by a space, becomes a single space.
            Assert.Equal("a long subject", request.HeaderFields["Subject"].FieldValue);
            Assert.Equal(314, request.CSeq);
            Assert.Equal("v=0\r\nm=audio 4000\r\n", request.MessageBody);
            // A missing header gives null rather than an exception.
            Assert.Null(request.HeaderFields["Route"]);

            string written = request.ToString();
            Assert.StartsWith("INVITE sip:bob@127.0.0.1:5062 SIP/2.0\r\nVia: SIP/2.0/UDP 10.0.0.2:5070;branch=z9hG4bKproxy;rport\r\n", written);
            Assert.Contains("\r\nFrom: \"Alice\" <sip:alice@127.0.0.1:5060>;tag=1928\r\n", written);
            Assert.EndsWith("Content-Length: 19\r\n\r\nv=0\r\nm=audio 4000\r\n", written);
            // Parsing the written text and writing it again gives the same string, so writing is
            // stable.
            Assert.Equal(written, new SipRequest(written).ToString());
        }

        [Fact]
        public void RawChallengeParses()
        {
            SipResponse response = new SipResponse(
                "SIP/2.0 401 Unauthorized\r\n" +
                "Via: SIP/2.0/UDP 127.0.0.1:5060;branch=z9hG4bKreg\r\n" +
                "CSeq: 7 REGISTER\r\n" +
                "WWW-Authenticate: Digest realm=\"127.0.0.1\", nonce=\"ab;cd\"\r\n\r\n");

            Assert.Equal(401, response.ReasonCode);
            Assert.Equal("Unauthorized", response.ReasonPhrase);
            // The class is the hundreds of the code, so 401 gives 400.
            Assert.Equal(400, response.ReasonCodeClass);
            Assert.Equal("REGISTER", response.CSeqMethod);
            // The semicolon inside the quoted nonce does not start a parameter, so the whole
            // challenge stays in FieldValue.
            Assert.Equal("Digest realm=\"127.0.0.1\", nonce=\"ab;cd\"", response.HeaderFields["www-authenticate"].FieldValue);
            // A message without a body gives an empty string, not null.
            Assert.Equal("", response.MessageBody);
            Assert.StartsWith("SIP/2.0 401 Unauthorized\r\n", response.ToString());
        }

        [Fact]
        public void ParametersSplitOutsideQuotesAndBrackets()
        {
            HeaderField contentType = new HeaderField("Content-Type", "message/sipfrag;version=2.0");
            Assert.Equal("message/sipfrag", contentType.FieldValue);
            Assert.Equal("2.0", contentType.Parameters["version"]);

            // Semicolons inside angle brackets belong to the URI, so no parameters are split off.
            HeaderField referTo = new HeaderField("Refer-To", "<sip:carol@h?Replaces=id;to-tag=1;from-tag=2>");
            Assert.Equal("<sip:carol@h?Replaces=id;to-tag=1;from-tag=2>", referTo.FieldValue);
            Assert.Empty(referTo.Parameters);

            // A value that begins with ';' yields an empty value and two parameters. Setting
            // FieldValue keeps them, and RawFieldValue joins them back.
            HeaderField via = new HeaderField("Via", ";branch=z9hG4bK1;rport");
            via.FieldValue = "SIP/2.0/UDP 127.0.0.1:5060";
            Assert.Equal("SIP/2.0/UDP 127.0.0.1:5060;branch=z9hG4bK1;rport", via.RawFieldValue);

            HeaderField to = new HeaderField("To", "<sip:bob@h>");
            // CopyFrom takes the value and parameters but keeps the target's name. The later
            // change to via leaves "to" untouched, so the parameters are not shared.
            to.CopyFrom(via);
            via.Parameters["branch"] = "changed";
            Assert.Equal("To", to.Name);
            Assert.Equal("z9hG4bK1", to.Parameters["branch"]);
        }

        [Fact]
        public void HeadersKeepTheirOrder()
        {
            HeaderFieldCollection fields = new HeaderFieldCollection();
            fields.Add("CSeq", "1 REGISTER");
            fields.Add("Content-Length", "0");
            // InsertAfter places the new header directly after the named one, so Allow ends up
            // after Expires. Remove matches names regardless of case.
            fields.InsertAfter("CSeq", "Expires", "60");
            fields.InsertAfter("Expires", "Allow", "INVITE");
            fields.Remove("content-length");

            string order = "";
            foreach (HeaderField field in fields)
            {
                order += field.Name + ",";
            }
            Assert.Equal("CSeq,Expires,Allow,", order);
        }

        [Fact]
        public void CreateResponseCopiesTheTransactionHeadersAndAnswersTheSender()
        {
            SipRequest request = new SipRequest(Invite);
            request.sentFrom = "10.0.0.2";

            SipResponse response = request.CreateResponse(180, "Ringing");

            // Both Via headers are copied in order, the proxy's first.
            Assert.Equal(2, response.HeaderFields.GetMultiHeaderFields("Via").Length);
            Assert.Equal("z9hG4bKproxy", response.HeaderFields["Via"].Parameters["branch"]);
            foreach (string name in new string[] { "From", "To", "Call-ID", "CSeq" })
            {
                Assert.Equal(request.HeaderFields[name].RawFieldValue, response.HeaderFields[name].RawFieldValue);
            }
            // The response carries no body, so its Content-Length is 0.
            Assert.Equal("0", response.HeaderFields["Content-Length"].FieldValue);
            Assert.Equal("10.0.0.2:5070", response.sendTo);
        }
        [Fact]
        public void UriParsesAndWritesItsForms()
        {
            SIPURI uri = new SIPURI("\"Bob\" <sip:bob@127.0.0.1:5062;transport=udp>");

            Assert.Equal(URIType.SIP, uri.URIType);
            // The display name may keep the space before the '<', so it is trimmed.
            Assert.Equal("Bob", uri.DisplayName.Trim());
            Assert.Equal("bob", uri.User);
            Assert.Equal("127.0.0.1", uri.Host);
            Assert.Equal(5062, uri.Port);
            Assert.Equal("udp", uri.Parameters["transport"]);
            Assert.Equal("sip:bob@127.0.0.1:5062", uri.BasicURIStringWithoutParameters);
            // The extended form wraps the URI in angle brackets and keeps its parameters.
            Assert.Equal("<sip:bob@127.0.0.1:5062;transport=udp>", new SIPURI("sip:bob@127.0.0.1:5062;transport=udp").ExtendedURIStringWithParameters);
            Assert.Equal("sip:127.0.0.1", new SIPURI("<sip:127.0.0.1>").BasicURIStringWithoutParameters);
            // A password is written after the user, separated by a colon.
            Assert.Equal("sip:bob:secret@127.0.0.1:5062", new SIPURI(URIType.SIP, "", "bob", "secret", "127.0.0.1", 5062).BasicURIStringWithoutParameters);
        }

        [Fact]
        public void HostStringsResolveWithOrWithoutAPort()
        {
            // A port suffix is ignored when resolving.
            Assert.Equal(IPAddress.Loopback, DNSUtils.GetHostIPAddress("127.0.0.1:5060"));
            Assert.Equal(IPAddress.IPv6Loopback, DNSUtils.GetHostIPAddress("::1"));
        }

        [Fact]
        public void DuplicateTransactionLeavesTheCollectionUsable()
        {
            SIPTransactionCollection transactions = new SIPTransactionCollection();
            SIPServerTransaction transaction = new SIPServerTransaction(new SipRequest(Invite), "id");
            transactions.Add(transaction);
            // Adding the same transaction again throws ArgumentException.
            Assert.Throws<ArgumentException>(() => transactions.Add(transaction));

            // Removing from another thread within 2 s shows that the failed Add left the
            // collection unlocked.
            Thread other = new Thread(() => transactions.Remove(transaction));
            other.Start();
            Assert.True(other.Join(2000), "the collection stayed locked");
            Assert.False(transactions.Contains("id"));
        }
    }
}
