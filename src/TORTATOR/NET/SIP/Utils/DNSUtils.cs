using System.Net;

namespace TORTATOR.NET.SIP.Utils
{
    internal sealed class DNSUtils
    {
        private DNSUtils(){}

        public static string GetLocalIPAddress()
        {
            string hostName = Dns.GetHostName();
            return GetHostIPAddressString(hostName);
        }

        public static string GetHostIPAddressString(string hostName)
        {
            return GetHostIPAddress(hostName).ToString();
        }

        public static IPAddress GetHostIPAddress(string hostName)
        {
            // Text after the one colon is dropped, so "host:5060" resolves "host". An IPv6
            // literal address has more colons and is kept whole.
            if(hostName.Contains(":") && hostName.IndexOf(':') == hostName.LastIndexOf(':'))
                hostName = hostName.Split(':')[0];

            IPAddress address;
            if (IPAddress.TryParse(hostName, out address))
                return address;

            IPHostEntry ipHostEntry = Dns.GetHostEntry(hostName);

            if (ipHostEntry.AddressList.Length > 0)
            {
                foreach( IPAddress hostAddress in ipHostEntry.AddressList )
                {
                    // Skips addresses that start with a zero byte, such as 0.0.0.0. IPv6 addresses
                    // like ::1 also start with 0, so they are passed over.
                    if(hostAddress.GetAddressBytes()[0] > 0)
                        return hostAddress;
                }
            }
            // new IPAddress(0) is 0.0.0.0. A name that cannot be resolved makes GetHostEntry throw
            // a SocketException before this line is reached.
            return new IPAddress(0);
        }
    }
}
