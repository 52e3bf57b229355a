/*
 * Selects how much STUN-based NAT traversal is used, from none through partial to full.
 */
namespace TORTATOR.NET.inTELIPhone
{
	public enum NATTraversalType
	{
		None = 0,
		PartialSTUN = 1,
		FullSTUN = 2
	}
}
