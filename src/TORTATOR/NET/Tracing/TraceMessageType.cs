/*
 * Declares a click callback for endpoint connectors and seven trace message kinds, split by
 * direction or severity.
 */
namespace TORTATOR.NET.Tracing
{
	// Delegates
	internal delegate void EndpointConnectorClickedHandler(EndpointConnector epConnector);

	internal enum TraceMessageType
	{
		SIPIncoming = 0,
		SIPOutgoing = 1,
		NetworkIncoming = 2,
		NetworkOutgoing = 3,
		Informational = 4,
		Warning = 5,
		Error = 6
	}
}
