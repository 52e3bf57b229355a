namespace TORTATOR.NET.SIP
{
	// Delegates
	internal delegate void MessageWaitingHandler(SIPURI mailboxURI, bool newMessages);

	/// <summary>
	/// Expires reports the registration lifetime the handler receives.
	/// </summary>
	internal delegate void RegistrationSuccessHandler(int expires, object cookieTag);

	/// <summary>
	/// Cancel and request handlers share one argument type, so handlers can be reused between them.
	/// </summary>
	internal delegate void RequestCanceledEventHandler(object sender, RequestEventArgs e);

	internal delegate void RequestEventHandler(object sender, RequestEventArgs e);

	internal delegate void RequestTimeoutHandler(object sender, RequestTimeoutEventArgs e);

	internal delegate void ResponseEventHandler(object sender, ResponseEventArgs e);
}
