/*
 * Declares the two authentication kinds and the three URI scheme kinds.
 */
using TORTATOR.NET.SIP.Messages;
using TORTATOR.NET.STUN;
using TORTATOR.NET.Tracing;

namespace TORTATOR.NET.SIP
{
	internal enum AuthType
	{
		WWW = 0,
		Proxy = 1
	}

	public enum URIType
	{
		SIP = 0,
		SIPS = 1,
		TEL = 2
	}
}
