/*
 * Declares a callback that passes NAT information with an opaque cookie object, and the NAT
 * classifications.
 */
namespace TORTATOR.NET.STUN
{
	// Delegates
	internal delegate void NATMappingReadyHandler(NATInformation natInfo, object cookie);

	internal enum NATType
	{
		NotConnected = 0,
		None = 1,
		FullCone = 2,
		RestrictedCone = 3,
		PortRestrictedCone = 4,
		Symmetric = 5
	}
}
