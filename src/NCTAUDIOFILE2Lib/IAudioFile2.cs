/*
 * Describes to the runtime a COM interface for audio files: opening or creating a file by name,
 * reading, writing and seeking through it in 16-bit sample arrays, checking whether MPEG or Ogg
 * Vorbis settings are available, and choosing an output format through a family of SetFormat
 * calls. The interface holds no state of its own. Each call is forwarded to the COM object behind
 * it, so any state shared between calls, such as an open file or a chosen format, lives in that
 * object. Optional parameters carry the defaults shown, so C# callers may omit trailing arguments.
 */
namespace NCTAUDIOFILE2Lib
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With no InterfaceType attribute the runtime treats this as a dual interface, and TypeLibType
    /// 0x1040 combines the FDual and FDispatchable flags. Early-bound calls use vtable slots in
    /// declaration order, so reordering, inserting or removing members here would route calls to
    /// the wrong native method. The DispId values serve late-bound IDispatch calls.
    /// </summary>
    [Guid("3F607E46-0D3C-4442-B1DE-DE7FA4768F5C"), ComImport, TypeLibType((short) (0x1040))]
    internal interface IAudioFile2
    {
        /// <summary>
        /// The file name is marshaled as a BSTR; FormatType and FlagOpen default to DEFAULT and
        /// READ when omitted.
        /// </summary>
        [DispId(1)]
        void OpenFile([In, MarshalAs(UnmanagedType.BStr)] string fileName, [In] FormatTypeConstants FormatType = FormatTypeConstants.DEFAULT, [In] FlagOpen FlagOpen = NCTAUDIOFILE2Lib.FlagOpen.READ);
        [DispId(2)]
        void CloseFile();
        [DispId(3)]
        void CreateFile([In, MarshalAs(UnmanagedType.BStr)] string fileName, [In] FormatTypeConstants FormatType = FormatTypeConstants.DEFAULT);
        /// <summary>
        /// The samples cross as a by-reference SAFEARRAY of VT_I2, so the Array passed must hold
        /// 16-bit signed short values.
        /// </summary>
        [DispId(4)]
        void WriteFile([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)] ref Array PCMArray);
        /// <summary>
        /// The result arrives as a SAFEARRAY of VT_I2 converted to a managed Array of shorts;
        /// nSamples gives the number of samples requested.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)]
        [DispId(5)]
        Array ReadFile([In] int nSamples);
        /// <summary>
        /// Origin defaults to BEGIN_POS when only a sample count is given, and the int result is
        /// handed back unchanged.
        /// </summary>
        [DispId(6)]
        int SeekFile([In] int nSamples, [In] FileSeekConstants Origin = FileSeekConstants.BEGIN_POS);
        [DispId(7)]
        bool IsFormatMpegAvailable([In] FrequencyConstants Frequency, [In] BitrateConstants Bitrate, [In] ChannelsConstants Channels);
        [DispId(8)]
        bool IsFormatOggVorbisAvailable([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO, [In] BitrateConstants NominalBitrate = BitrateConstants.BR_128_KBPS, [In] BitrateConstants MinBitrate = BitrateConstants.BR_NONE, [In] BitrateConstants MaxBitrate = BitrateConstants.BR_NONE);
        [DispId(9)]
        void SetFormatArray([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        /// <summary>
        /// Both strings are marshaled as BSTRs.
        /// </summary>
        [DispId(10)]
        void Register([In, MarshalAs(UnmanagedType.BStr)] string strUser, [In, MarshalAs(UnmanagedType.BStr)] string strPassword);
        [DispId(20)]
        bool SetFormatFromMenu();
        /// <summary>
        /// DispIds switch to hexadecimal here but stay consecutive: 20 is followed by 0x15, which
        /// is 21, and the run continues to 0x25, which is 37.
        /// </summary>
        [DispId(0x15)]
        void SetFormatLikeSample([In, MarshalAs(UnmanagedType.BStr)] string fileName);
        [DispId(0x16)]
        void SetFormatPCM([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.MONO, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_16_BIT);
        [DispId(0x17)]
        void SetFormatRAW([In] RawTypeCompressConstants TypeCompress = RawTypeCompressConstants.PCM, [In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_16_BIT);
        [DispId(0x18)]
        void SetFormatALAW([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.MONO);
        [DispId(0x19)]
        void SetFormatULAW([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.MONO);
        [DispId(0x1a)]
        void SetFormatADPCM([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        [DispId(0x1b)]
        void SetFormatGSM([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ);
        [DispId(0x1c)]
        void SetFormatVOX([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ);
        [DispId(0x1d)]
        void SetFormatDSP();
        [DispId(30)]
        void SetFormatMP2([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] BitrateConstants Bitrate = BitrateConstants.BR_128_KBPS, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        [DispId(0x1f)]
        void SetFormatMP3([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] BitrateConstants Bitrate = BitrateConstants.BR_128_KBPS, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        /// <summary>
        /// The LAME settings object is marshaled as a COM interface pointer rather than by value.
        /// </summary>
        [DispId(0x20)]
        void SetFormatMP3Ex([In, MarshalAs(UnmanagedType.Interface)] AudioFile2LameEnc LameFormat);
        /// <summary>
        /// Quality is a 16-bit value defaulting to -1, and MinBitrate and MaxBitrate default to
        /// BR_NONE.
        /// </summary>
        [DispId(0x21)]
        void SetFormatOggVorbis([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO, [In] BitrateConstants NominalBitrate = BitrateConstants.BR_128_KBPS, [In] BitrateConstants MinBitrate = BitrateConstants.BR_NONE, [In] BitrateConstants MaxBitrate = BitrateConstants.BR_NONE, [In] short Quality = -1);
        /// <summary>
        /// Profile is a plain int defaulting to 0x27, which is 39 in decimal, not one of the enum
        /// types the other format setters take.
        /// </summary>
        [DispId(0x22)]
        void SetFormatWMA([In] int Profile = 0x27);
        [DispId(0x23)]
        void SetFormatG721([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ);
        [DispId(0x24)]
        void SetFormatG723([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_3_BIT);
        [DispId(0x25)]
        void SetFormatG726([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_4_BIT);
    }
}
