/*
 * Declares an enum of three named states and an imported dispatch-only COM event interface with
 * two callbacks.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace TORTATOR.NET.RTP
{
	internal enum __MIDL___MIDL_itf_ToneDecoder_0000_0007
	{
		VMWI_OFF = 0,
		VMWI_ON = 1,
		VMWI_UNKNOWN = 2
	}

	[ComImport()]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("DFA48805-F792-42E1-A405-091C68E5214F")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[DefaultMember("OnDebug")]
	internal interface _IToneEncoderEvents
	{

		// methods
		[DispId(0)]
		void OnDebug([MarshalAs(UnmanagedType.BStr), In] string sMsg, [In] int RefCode);

		[DispId(1)]
		void OnComplete([In] int RequestID);
	}

}
