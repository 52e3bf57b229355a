using System;

// Called when a dialog is initiated

namespace TORTATOR.NET.SIP
{
    internal delegate void DialogInitiationHandler(String dialogID, String replacementDialogID, SIPURI remoteURI, SIPURI toURI, String contentType, String  messageContent, Boolean reInvite, Object cookieTag);  
}
