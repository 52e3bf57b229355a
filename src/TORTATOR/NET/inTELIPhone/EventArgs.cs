using System;

namespace TORTATOR.NET.inTELIPhone
{
	// The argument types of the public delegates in EventHandlers.cs; nothing here raises them yet.
	public class CallFailedEventArgs : EventArgs
	{
	}

	public class CallStateEventArgs : EventArgs
	{
	}

	public class DTMFToneEventArgs : EventArgs
	{
	}

	public class IncomingCallEventArgs : EventArgs
	{
	}

	public class MessageWaitingEventArgs : EventArgs
	{
	}

	public class SIPProfileEventArgs : EventArgs
	{
	}

	public class SpeechRecognitionEventArgs : EventArgs
	{
	}
}
