/*
 * Exercises registration against a local registrar that answers with a digest challenge. Probe
 * wraps a client: it counts challenges and supplies credentials, records each incoming response,
 * and turns the success, authorization-failure and failure events into an outcome string plus a
 * signalled event. Run clears that state, starts a registration, waits up to 5 s for an outcome
 * and returns the last response received. The tests cover a register, refresh and unregister
 * cycle, a wrong password, and a registrar given separately from the address of record.
 */
using System.Collections.Generic;
using System.Threading;
using TORTATOR.NET.SIP;
using TORTATOR.NET.SIP.Messages;
using Xunit;

namespace TORTATOR.Tests
{
    // Needs kamailio on 127.0.0.1:5060 started with tests/kamailio.cfg (password "tortator-pw").
    [Collection("SIP")]
    public class RegistrationTests
    {
        private class Probe
        {
            public readonly VoipSipClient Client;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly List<SipResponse> Responses = new List<SipResponse>();
            /// <summary>
            /// Expires stays -1 until a success reports the granted time.
            /// </summary>
            public int Challenges, Expires = -1;
            public string Outcome;

            public Probe(int port, string password)
            {
                // The global address of record is set before the client is constructed.
                SIPGlobals.AddressOfRecord = "127.0.0.1";
                Client = new VoipSipClient(port);
                Client.TransportLayer.PreprocessIncomingResponse += (s, e) => { lock (Responses) Responses.Add(e.Response); };
                // Each challenge is counted and answered with the URI's user part and the probe's
                // password.
                Client.RequestRequiresAuthorization += (uri, info, cookie) =>
                {
                    Challenges++;
                    info.UserName = uri.User;
                    info.Password = password;
                };
                Client.RegistrationSucceeded += (expires, cookie) => { Expires = expires; Finish("succeeded"); };
                Client.AuthorizationFailed += (uri, info, cookie) => Finish("authorization failed");
                Client.RegistrationFailed += cookie => Finish("failed");
            }

            private void Finish(string outcome) { Outcome = outcome; Done.Set(); }

            public SipResponse Run(System.Action register)
            {
                Done.Reset();
                Outcome = null;
                // Cleared before registering, so the response returned belongs to this run alone.
                lock (Responses) Responses.Clear();
                register();
                Assert.True(Done.WaitOne(5000), "no registration outcome within 5 s");
                // The last response received is taken as the final answer. If none arrived,
                // indexing throws.
                lock (Responses) return Responses[Responses.Count - 1];
            }
        }

        [Fact]
        public void RegisterRefreshAndUnregister()
        {
            Probe p = new Probe(15401, "tortator-pw");
            SIPURI aor = new SIPURI("sip:alice@127.0.0.1:5060");

            SipResponse first = p.Run(() => p.Client.RegisterClient(aor, 120, null));
            Assert.Equal("succeeded", p.Outcome);
            // One challenge: the first REGISTER is challenged, and the retry with credentials
            // succeeds.
            Assert.Equal(1, p.Challenges);
            Assert.Equal(200, first.ReasonCode);
            Assert.Equal(120, p.Expires);

            SipResponse refresh = p.Run(() => p.Client.RegisterClient(aor, 120, null));
            Assert.Equal("succeeded", p.Outcome);
            // A refresh must reuse the Call-ID and raise CSeq, so the registrar treats it as the
            // same registration.
            Assert.Equal(first.HeaderFields["Call-ID"].FieldValue, refresh.HeaderFields["Call-ID"].FieldValue);
            Assert.True(refresh.CSeq > first.CSeq);

            // Expires 0 removes the binding. A 200 with no Contact header shows that no bindings
            // remain.
            SipResponse gone = p.Run(() => p.Client.RegisterClient(aor, 0, null));
            Assert.Equal("succeeded", p.Outcome);
            Assert.Equal(200, gone.ReasonCode);
            Assert.False(gone.HeaderFields.Contains("Contact"));
        }

        [Fact]
        public void WrongPasswordEndsInAuthorizationFailed()
        {
            Probe p = new Probe(15402, "not-the-password");
            p.Run(() => p.Client.RegisterClient(new SIPURI("sip:bob@127.0.0.1:5060"), 120, null));
            Assert.Equal("authorization failed", p.Outcome);
            // Still one challenge: the rejection of the retried request is reported as
            // AuthorizationFailed rather than prompting for credentials again.
            Assert.Equal(1, p.Challenges);
        }

        [Fact]
        public void RegistrarGivenByAddressReceivesTheRegister()
        {
            // Nothing listens on 5999: only the registrar given by address can answer.
            Probe p = new Probe(15403, "tortator-pw");
            // The registrar string decides where the REGISTER goes, while the address of record
            // names port 5999.
            SipResponse ok = p.Run(() => p.Client.RegisterClient("127.0.0.1:5060", new SIPURI("sip:carol@127.0.0.1:5999"), 120, null));
            Assert.Equal("succeeded", p.Outcome);
            Assert.Equal("127.0.0.1", ok.SentFrom);
            Assert.Equal(5060, ok.SentFromPort);
            Assert.Equal(120, p.Expires);
        }
    }
}
