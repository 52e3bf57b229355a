/*
 * Declares a dispatch-only COM event interface imported from a type library, along with one
 * delegate type per event that mirrors that event's signature. Six events pass an int lineNumber,
 * and two of them add a string marshalled as a BSTR. UnknownRTPPacketReceived takes no lineNumber;
 * it takes the packet as a SAFEARRAY of unsigned bytes and the sender address as a BSTR. The
 * delegates are marked ComVisible(false), so COM export leaves them out and they are used only
 * from managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace TORTATOR.NET.RTP
{
	// Delegates
	[ComVisible(false)]
	internal delegate void _IRTPClientEvents_DTMFToneRecognizedEventHandler([In] int lineNumber, [MarshalAs(UnmanagedType.BStr), In] string dtmfString);

	[ComVisible(false)]
	internal delegate void _IRTPClientEvents_SoundFinishedPlayingEventHandler([In] int lineNumber);

	[ComVisible(false)]
	internal delegate void _IRTPClientEvents_SpeechFinishedEventHandler([In] int lineNumber);

	[ComVisible(false)]
	internal delegate void _IRTPClientEvents_SpeechRecognizedEventHandler([In] int lineNumber, [MarshalAs(UnmanagedType.BStr), In] string recognizedString);

	[ComVisible(false)]
	internal delegate void _IRTPClientEvents_UnknownRTPPacketReceivedEventHandler([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] byte[] packetBytes, [MarshalAs(UnmanagedType.BStr), In] string senderAddress);

	[ComVisible(false)]
	internal delegate void _IRTPClientEvents_VADBeginEventHandler([In] int lineNumber);

	[ComVisible(false)]
	internal delegate void _IRTPClientEvents_VADEndEventHandler([In] int lineNumber);

	/// <summary>
	/// Calls on an IDispatch interface are matched by DispId rather than by name, so the numbers 1
	/// to 7 must match the type library; renumbering or reordering them would route events to the
	/// wrong method.
	/// </summary>
	[ComImport()]
	[Guid("05996A21-989C-4B83-9B85-A3DC42816FDA")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	internal interface _IRTPClientEvents
	{

		// methods
		[DispId(1)]
		void SoundFinishedPlaying([In] int lineNumber);

		[DispId(2)]
		void SpeechFinished([In] int lineNumber);

		[DispId(3)]
		void DTMFToneRecognized([In] int lineNumber, [MarshalAs(UnmanagedType.BStr), In] string dtmfString);

		[DispId(4)]
		void SpeechRecognized([In] int lineNumber, [MarshalAs(UnmanagedType.BStr), In] string recognizedString);

		[DispId(5)]
		void VADBegin([In] int lineNumber);

		[DispId(6)]
		void VADEnd([In] int lineNumber);

		/// <summary>
		/// The VT_UI1 SAFEARRAY subtype makes the marshaller deliver the packet as a byte[].
		/// </summary>
		[DispId(7)]
		void UnknownRTPPacketReceived([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] byte[] packetBytes, [MarshalAs(UnmanagedType.BStr), In] string senderAddress);
	}

}
