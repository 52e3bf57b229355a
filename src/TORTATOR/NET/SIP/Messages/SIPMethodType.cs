/*
 * Lists SIP request methods; USERDEFINED is zero, so it is the default, and UNKNOWN is last.
 */
namespace TORTATOR.NET.SIP.Messages
{
	public enum SIPMethodType
	{
		USERDEFINED = 0,
		INVITE = 1,
		ACK = 2,
		BYE = 3,
		CANCEL = 4,
		REGISTER = 5,
		OPTIONS = 6,
		INFO = 7,
		PRACK = 8,
		COMET = 9,
		REFER = 10,
		SUBSCRIBE = 11,
		UNSUBSCRIBE = 12,
		NOTIFY = 13,
		MESSAGE = 14,
		UNKNOWN = 15
	}
}
