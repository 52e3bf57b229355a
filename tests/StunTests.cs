using System.Net;
using System.Threading;
using TORTATOR.NET.STUN;
using Xunit;

namespace TORTATOR.Tests
{
    // Needs stund -h 127.0.0.1 -a 127.0.0.2 (started by .ci/run).
    public class StunTests
    {
        static NATInformation Map(int localPort, string server)
        {
            var client = new STUNClient();
            NATInformation info = null;
            object cookie = null;
            var done = new ManualResetEvent(false);
            client.NATMappingInfoReady += (i, c) => { info = i; cookie = c; done.Set(); };
            client.GetNATMapping(localPort, server, "cookie");
            Assert.True(done.WaitOne(30000), "NATMappingInfoReady not raised");
            Assert.Equal("cookie", cookie);
            return info;
        }

        [Fact]
        public void GetNATMappingReportsNoNATAndMappedAddress()
        {
            // The mapped address is the one this host sends from, and the change request is
            // answered from 127.0.0.2:3479, which the Any-bound socket receives.
            var info = Map(15500, "127.0.0.1");
            Assert.Equal(NATType.None, info.NATType);
            Assert.Equal("127.0.0.1", info.ExternalIPAddress);
            Assert.Equal(15500, info.ExternalPort);
        }

        [Fact]
        public void GetExternalIPReturnsMappedEndpoint()
        {
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 15501),
                STUNClient.GetExternalIP(15501, "127.0.0.1:3478"));
        }

        [Fact]
        public void SilentServerEndsInNotConnected()
        {
            // nothing listens on 3477: nine sends, about 9.5 s of timeouts
            Assert.Equal(NATType.NotConnected, Map(15502, "127.0.0.1:3477").NATType);
        }

        [Fact]
        public void SilentServerIsPassedForTheNext()
        {
            Assert.Equal(NATType.None, Map(15503, "127.0.0.1:3477;127.0.0.1").NATType);
        }
    }
}
