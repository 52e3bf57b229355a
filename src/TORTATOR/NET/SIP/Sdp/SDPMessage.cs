namespace TORTATOR.NET.SIP.Sdp
{
	/// <summary>
	/// A session description, as kept for the remote side of a line (Line.RemoteSDP).
	/// </summary>
	class SDPMessage
	{
	}
}
