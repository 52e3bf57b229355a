/*
 * A plain data holder for a NAT type and the externally seen address and port.
 */
namespace TORTATOR.NET.STUN
{
    class NATInformation
    {
        public NATType NATType;
        public int ExternalPort;
        public string ExternalIPAddress = "";
    }  
}
