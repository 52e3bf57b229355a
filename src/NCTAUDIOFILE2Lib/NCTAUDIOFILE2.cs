/*
 * Declares the managed face of a COM audio-file component: two creatable COM classes whose methods
 * are all externs that the runtime forwards to the registered COM object, plus the integer enums
 * those methods take. An AudioFile2Class instance keeps the opened or created file inside the COM
 * object, since CloseFile, ReadFile and SeekFile take no file argument; OpenFile or CreateFile,
 * the SetFormat calls, reads, writes, seeks and CloseFile all act on that one object.
 * AudioFile2LameEncClass is configured on its own and passed to SetFormatMP3Ex. Enum values cross
 * the COM boundary as raw integers, so they must match the component exactly.
 */
namespace NCTAUDIOFILE2Lib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;
    
    /// <summary>
    /// The Guid is the COM class id used when this class is instantiated with new; TypeLibType 2 is
    /// the creatable flag and ClassInterface 0 means no generated class interface, so calls go
    /// through the declared interfaces. Each DispId below is the dispatch id a late-bound caller
    /// uses, so changing one breaks the mapping to the component's member.
    /// </summary>
    [Guid("77829F14-D911-40FF-A2F0-D11DB8D6D0BC")]
    [TypeLibType(2)]
    [ClassInterface(((short)(0)))]
    [ComImport()]
    internal class AudioFile2Class : IAudioFile2, AudioFile2 {
        
        /// <summary>
        /// Omitting the optional arguments opens with FormatTypeConstants.DEFAULT (0) and
        /// FlagOpen.READ (1); READWRITE (2) must be passed explicitly. The file name is marshaled
        /// as a BSTR.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OpenFile([In] [MarshalAs(UnmanagedType.BStr)] string fileName, [In] FormatTypeConstants FormatType = FormatTypeConstants.DEFAULT, [In] FlagOpen FlagOpen = NCTAUDIOFILE2Lib.FlagOpen.READ);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CloseFile();
        
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateFile([In] [MarshalAs(UnmanagedType.BStr)] string fileName, [In] FormatTypeConstants FormatType = FormatTypeConstants.DEFAULT);
        
        /// <summary>
        /// The samples travel as a SAFEARRAY of VT_I2, so the managed array should hold 16-bit
        /// shorts; because it is passed by ref, the component may hand back a different array in
        /// the same variable.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void WriteFile([In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)] ref System.Array PCMArray);
        
        /// <summary>
        /// Returns a SAFEARRAY of VT_I2 as a System.Array, so each element is a 16-bit short;
        /// nSamples is the requested count and the returned array's length is what the caller
        /// should rely on.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)]
        public virtual extern System.Array ReadFile([In] int nSamples);
        
        /// <summary>
        /// Origin defaults to BEGIN_POS, which is 3, not 0; the int result comes straight from the
        /// component.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int SeekFile([In] int nSamples, [In] FileSeekConstants Origin = FileSeekConstants.BEGIN_POS);
        
        /// <summary>
        /// Unlike the Ogg Vorbis check below, all three arguments are required here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern bool IsFormatMpegAvailable([In] FrequencyConstants Frequency, [In] BitrateConstants Bitrate, [In] ChannelsConstants Channels);
        
        /// <summary>
        /// Takes the same frequency, channel and bitrate arguments with the same defaults as
        /// SetFormatOggVorbis, minus Quality, so a setting can be tested before it is applied.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsFormatOggVorbisAvailable([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO, [In] BitrateConstants NominalBitrate = BitrateConstants.BR_128_KBPS, [In] BitrateConstants MinBitrate = BitrateConstants.BR_NONE, [In] BitrateConstants MaxBitrate = BitrateConstants.BR_NONE);
        
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatArray([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        
        /// <summary>
        /// Both strings are marshaled as BSTRs and passed to the component unchanged.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Register([In] [MarshalAs(UnmanagedType.BStr)] string strUser, [In] [MarshalAs(UnmanagedType.BStr)] string strPassword);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern bool SetFormatFromMenu();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern void SetFormatLikeSample([In] [MarshalAs(UnmanagedType.BStr)] string fileName);
        
        /// <summary>
        /// With no arguments this selects 8000 Hz, one channel and 16 bits per sample, while
        /// SetFormatRAW and SetFormatADPCM default to 44100 Hz stereo.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        public virtual extern void SetFormatPCM([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.MONO, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_16_BIT);
        
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatRAW([In] RawTypeCompressConstants TypeCompress = RawTypeCompressConstants.PCM, [In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_16_BIT);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatALAW([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.MONO);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        public virtual extern void SetFormatULAW([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.MONO);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        public virtual extern void SetFormatADPCM([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        public virtual extern void SetFormatGSM([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ);
        
        [DispId(28)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatVOX([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ);
        
        [DispId(29)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatDSP();
        
        [DispId(30)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatMP2([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] BitrateConstants Bitrate = BitrateConstants.BR_128_KBPS, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        
        [DispId(31)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatMP3([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] BitrateConstants Bitrate = BitrateConstants.BR_128_KBPS, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        
        /// <summary>
        /// Takes an AudioFile2LameEnc interface, such as an AudioFile2LameEncClass already set up
        /// through its SetParams methods, instead of separate frequency, bitrate and channel
        /// values.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        public virtual extern void SetFormatMP3Ex([In] [MarshalAs(UnmanagedType.Interface)] AudioFile2LameEnc LameFormat);
        
        /// <summary>
        /// Quality is a 16-bit short whose default is -1; MinBitrate and MaxBitrate default to
        /// BR_NONE (0).
        /// </summary>
        [DispId(33)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatOggVorbis([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO, [In] BitrateConstants NominalBitrate = BitrateConstants.BR_128_KBPS, [In] BitrateConstants MinBitrate = BitrateConstants.BR_NONE, [In] BitrateConstants MaxBitrate = BitrateConstants.BR_NONE, [In] short Quality = -1);
        
        /// <summary>
        /// Profile is a plain int, defaulting to 39, with no enum to range-check it on the managed
        /// side.
        /// </summary>
        [DispId(34)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatWMA([In] int Profile = 39);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(35)]
        public virtual extern void SetFormatG721([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ);
        
        [DispId(36)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetFormatG723([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_3_BIT);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(37)]
        public virtual extern void SetFormatG726([In] FrequencyConstants Frequency = FrequencyConstants.FQ_8_KHZ, [In] BitsPerSampleConstants BitsPerSample = BitsPerSampleConstants.BPS_4_BIT);
    }
    
    /// <summary>
    /// A second creatable COM class with its own class id; its three methods only set encoder
    /// parameters, and their effect reaches a file through SetFormatMP3Ex.
    /// </summary>
    [Guid("35B8892D-C3FB-4D88-990D-31DB2EBD72BD")]
    [TypeLibType(2)]
    [ClassInterface(((short)(0)))]
    [ComImport()]
    internal class AudioFile2LameEncClass : IAudioFile2LameEnc, AudioFile2LameEnc {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void SetParamsFromCommandLine([In] [MarshalAs(UnmanagedType.BStr)] string CommandLine);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetParamsFromPreset([In] short Preset = 0);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void SetParamsFromAltPreset([In] short Preset = 0);
    }
    
    /// <summary>
    /// Each value equals the bitrate in kilobits per second, e.g. BR_128_KBPS is 128, so the
    /// integer sent over COM is the rate itself.
    /// </summary>
    internal enum BitrateConstants {
        
        BR_350_KBPS = 350,
        
        BR_320_KBPS = 320,
        
        BR_256_KBPS = 256,
        
        BR_224_KBPS = 224,
        
        BR_192_KBPS = 192,
        
        BR_160_KBPS = 160,
        
        BR_128_KBPS = 128,
        
        BR_112_KBPS = 112,
        
        BR_96_KBPS = 96,
        
        BR_80_KBPS = 80,
        
        BR_64_KBPS = 64,
        
        BR_56_KBPS = 56,
        
        BR_48_KBPS = 48,
        
        BR_40_KBPS = 40,
        
        BR_32_KBPS = 32,
        
        BR_24_KBPS = 24,
        
        BR_16_KBPS = 16,
        
        BR_8_KBPS = 8,
        
        /// <summary>
        /// Zero serves as the default for the optional minimum and maximum Ogg Vorbis bitrates.
        /// </summary>
        BR_NONE = 0,
    }
    
    /// <summary>
    /// Each value equals its bit count, e.g. BPS_16_BIT is 16; SetFormatG723 defaults to 3 and
    /// SetFormatG726 to 4.
    /// </summary>
    internal enum BitsPerSampleConstants {
        
        BPS_2_BIT = 2,
        
        BPS_3_BIT = 3,
        
        BPS_4_BIT = 4,
        
        BPS_5_BIT = 5,
        
        BPS_8_BIT = 8,
        
        BPS_16_BIT = 16,
        
        BPS_24_BIT = 24,
        
        BPS_32_BIT = 32,
    }
    
    /// <summary>
    /// The values are channel counts: MONO is 1, STEREO is 2.
    /// </summary>
    internal enum ChannelsConstants {
        
        MONO = 1,
        
        STEREO = 2,
    }
    
    /// <summary>
    /// Success is 0 and every other code is negative, running from -10 to -24 and then -40 for
    /// UNEXPECTED; keep the exact integers so they match the component's codes.
    /// </summary>
    internal enum ErrorConstants {
        
        NOERRORS = 0,
        
        BUSY = -10,
        
        MEMORY = -11,
        
        FORMATFILE = -12,
        
        FORMATNOTSUPPORT = -13,
        
        OUTDRIVER = -14,
        
        INPDRIVER = -15,
        
        MIXERDRIVER = -16,
        
        ACMDRIVER = -17,
        
        FILEACCESS = -18,
        
        INVALIDOPERATION = -19,
        
        INVALIDPARAM = -20,
        
        ASPIDRIVER = -21,
        
        CONTROLNOTINSTALLED = -22,
        
        INDEXOUTOFRANGE = -23,
        
        STREAM = -24,
        
        UNEXPECTED = -40,
    }
    
    /// <summary>
    /// The numbering differs from System.IO.SeekOrigin, where Begin is 0, Current 1 and End 2;
    /// casting a SeekOrigin here would turn Begin into 0, which is none of these members.
    /// </summary>
    internal enum FileSeekConstants {
        
        CURRENT_POS = 1,
        
        BEGIN_POS = 3,
        
        END_POS = 2,
    }
    
    internal enum FlagOpen {
        
        READ = 1,
        
        READWRITE = 2,
    }
    
    /// <summary>
    /// Values are listed out of numeric order, and gaps must not be closed by renumbering because
    /// the integer is what reaches the component.
    /// </summary>
    internal enum FormatTypeConstants {
        
        DEFAULT = 0,
        
        WAV = 1,
        
        MP3 = 2,
        
        VOX = 3,
        
        RAW = 4,
        
        G726 = 5,
        
        OGG = 6,
        
        G721 = 7,
        
        G723 = 8,
        
        AVI = 9,
        
        MPC = 10,
        
        /// <summary>
        /// MP2 is 12 and WMA 11, so sorting by declaration order does not sort by value.
        /// </summary>
        MP2 = 12,
        
        WMA = 11,
        
        G729 = 13,
    }
    
    /// <summary>
    /// Each value is the rate in hertz, and names round the kilohertz down: FQ_44_KHZ is 44100,
    /// FQ_22_KHZ 22050, FQ_11_KHZ 11025 and FQ_88_KHZ 88200.
    /// </summary>
    internal enum FrequencyConstants {
        
        FQ_96_KHZ = 96000,
        
        FQ_88_KHZ = 88200,
        
        FQ_48_KHZ = 48000,
        
        FQ_44_KHZ = 44100,
        
        FQ_32_KHZ = 32000,
        
        FQ_24_KHZ = 24000,
        
        FQ_22_KHZ = 22050,
        
        FQ_16_KHZ = 16000,
        
        FQ_12_KHZ = 12000,
        
        FQ_11_KHZ = 11025,
        
        FQ_8_KHZ = 8000,
        
        FQ_6_KHZ = 6000,
    }
}
