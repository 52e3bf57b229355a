namespace TORTATOR.NET.Tracing
{
	/// <summary>
	/// An endpoint of a traced message, as handed to EndpointConnectorClickedHandler.
	/// </summary>
	internal class EndpointConnector
	{
	}
}
