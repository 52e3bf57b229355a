namespace TORTATOR.NET.inTELIPhone
{
	/// <summary>
	/// The SIP account a line is used with (Line.Profile).
	/// </summary>
	class SIPProfile
	{
	}
}
