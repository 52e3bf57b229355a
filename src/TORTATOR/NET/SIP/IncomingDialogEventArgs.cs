/*
 * Holds the details of an incoming dialog request as event data. The constructor copies each
 * argument into the public field of the same meaning and derives nothing.
 */
using System;

namespace TORTATOR.NET.SIP
{
	/// <summary>
	/// Summary description for IncomingDialogEventArgs.
	/// </summary>
	internal class IncomingDialogEventArgs : System.EventArgs
	{
		public string DialogID;
		public string ReplacementDialogID;
		public SIPURI RemoteURI;
		public string RemoteIP;
		public int RemotePort;
		public SIPURI ToURI;
		public string ContentType;
		public string MessageContent;
		public bool ReInvite;
		public object CookieTag;

		/// <summary>
		/// Nothing is validated here. Null strings or URIs and any port value are stored as given,
		/// and every field stays writable after construction.
		/// </summary>
		public IncomingDialogEventArgs(string dialogID, string replacementDialogID, SIPURI remoteURI, string remoteIP, int remotePort, SIPURI toURI, string contentType, string messageContent, bool reinvite, object cookieTag){
			DialogID = dialogID;
			ReplacementDialogID = replacementDialogID;
			RemoteURI = remoteURI;
			RemoteIP = remoteIP;
			RemotePort = remotePort;
			ToURI = toURI;
			ContentType = contentType;
			MessageContent = messageContent;
			ReInvite = reinvite;
			CookieTag = cookieTag;
		}
	}
}
