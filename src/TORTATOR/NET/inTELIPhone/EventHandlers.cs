/*
 * Declares the public event delegate types, each taking an object sender plus its own EventArgs
 * type, in the usual .NET event pattern. Every delegate has a fixed Guid so that COM sees a stable
 * identity for it.
 */
using System;
using System.Runtime.InteropServices;

namespace TORTATOR.NET.inTELIPhone
{
	// Delegates
	[Guid("FDF7B6EB-FBDD-4701-B427-9F311B40F4E3")]
	public delegate void CallFailedEventHandler(object sender, CallFailedEventArgs e);

	/// <summary>
	/// COM clients identify these delegate types by their Guids, so changing a value breaks
	/// existing bindings.
	/// </summary>
	[Guid("04420F1C-6F72-4B66-B9B1-125F445CD7DC")]
	public delegate void CallStateEventHandler(object sender, CallStateEventArgs e);

	[Guid("D7B1AE6B-2D62-4CDC-B9DB-65FF3FC309A7")]
	public delegate void DTMFToneEventHandler(object sender, DTMFToneEventArgs e);

	[Guid("EBD69167-4E24-4EB5-9D3B-71B099EB5B0F")]
	public delegate void IncomingCallEventHandler(object sender, IncomingCallEventArgs e);

	[Guid("8542E073-AC82-4864-A4E1-52FB99014850")]
	public delegate void MessageWaitingEventHandler(object sender, MessageWaitingEventArgs e);

	[Guid("FD94CC2B-77C4-47F7-A113-1781F212F4A5")]
	public delegate void SIPProfileEventHandler(object sender, SIPProfileEventArgs e);

	[Guid("7E9B0DAE-290B-493D-9EE7-941E13AF716B")]
	public delegate void SpeechRecognitionEventHandler(object sender, SpeechRecognitionEventArgs e);
}
