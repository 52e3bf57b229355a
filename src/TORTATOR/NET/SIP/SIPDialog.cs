namespace TORTATOR.NET.SIP
{
	// Delegates
	internal delegate void DialogFailedHandler(string dialogID, int failureCode, string failureDescription, object cookieTag);

	/// <summary>
	/// Dialog handlers identify the dialog by string id and return the caller's cookie unchanged.
	/// </summary>
	internal delegate void DialogStateHandler(string dialogID, object cookieTag);

	internal delegate void IncomingReferHandler(string dialogID, SIPURI referToURI, SIPURI referredByURI);

	internal delegate void InfoRequestReceivedHandler(string dialogID, string contentType, string content);

	/// <summary>
	/// None is 0, so a default-initialized state reads as no dialog.
	/// </summary>
	internal enum DialogState
	{
		None = 0,
		Early = 1,
		Completed = 2,
		Confirmed = 3,
		Terminated = 4
	}
}
