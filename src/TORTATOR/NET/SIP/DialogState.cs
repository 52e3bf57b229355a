/*
 * Lists the five dialog states, with None as zero.
 */
namespace TORTATOR.NET.SIP
{
	internal enum DialogState
	{
		None = 0,
		Early = 1,
		Completed = 2,
		Confirmed = 3,
		Terminated = 4
	}
}
