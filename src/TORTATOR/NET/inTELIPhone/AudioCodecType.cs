/*
 * Lists six audio codecs; the Guid attribute gives the enum a fixed COM identity.
 */
using System;
using System.Runtime.InteropServices;

namespace TORTATOR.NET.inTELIPhone
{
	[Guid("FAB195F6-827F-4A78-AD41-3F8164190726")]
	public enum AudioCodecType
	{
		PCMu = 0,
		PCMa = 1,
		GSM = 2,
		iLBC = 3,
		LPC = 4,
		Speex = 5
	}
}
