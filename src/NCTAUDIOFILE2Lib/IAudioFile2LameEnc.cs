/*
 * Declares a dual COM interface, with vtable slots fixed by declaration order, that sets MP3
 * encoder parameters from a command-line string or a numbered preset, with each preset defaulting
 * to 0.
 */
namespace NCTAUDIOFILE2Lib
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("FE0273D1-99DF-4AC0-87D5-1371C6271785"), TypeLibType((short) (0x1040))]
    internal interface IAudioFile2LameEnc
    {
        [DispId(1)]
        void SetParamsFromCommandLine([In, MarshalAs(UnmanagedType.BStr)] string CommandLine);
        [DispId(2)]
        void SetParamsFromPreset([In] short Preset = 0);
        [DispId(3)]
        void SetParamsFromAltPreset([In] short Preset = 0);
    }
}
