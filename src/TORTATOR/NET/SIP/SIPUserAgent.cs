namespace TORTATOR.NET.SIP
{
	// Delegates
	/// <summary>
	/// Cancel and request handlers share one argument type, so handlers can be reused between them.
	/// </summary>
	internal delegate void RequestCanceledEventHandler(object sender, RequestEventArgs e);

	internal delegate void RequestEventHandler(object sender, RequestEventArgs e);

	internal delegate void RequestTimeoutHandler(object sender, RequestTimeoutEventArgs e);

	internal delegate void ResponseEventHandler(object sender, ResponseEventArgs e);
}
