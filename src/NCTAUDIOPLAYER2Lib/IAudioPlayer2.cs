/*
 * Declares the dual COM interface through which the audio player coclass is called, covering
 * device control, 16-bit sample arrays, format and equalizer settings, sample and millisecond
 * conversion, and an indexed srcAdvancedValue property. With TypeLibType 0x1040 and no
 * InterfaceType attribute, early-bound calls use vtable slots in declaration order. That order
 * differs from the DispId order, so the members must stay exactly in this sequence.
 */
namespace NCTAUDIOPLAYER2Lib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("DDED59B4-7070-4EA5-A688-90D80387E9CD"), ComImport, TypeLibType((short) (0x1040))]
    internal interface IAudioPlayer2
    {
        [DispId(1)]
        void _OnTimer();
        /// <summary>
        /// The getter and setter of srcAdvancedValue share DispId 0x33, and the getter's vtable
        /// slot comes directly after _OnTimer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(0x33), MethodImpl(MethodImplOptions.InternalCall), SpecialName]
        object get_srcAdvancedValue([In] short index);
        [DispId(5)]
        void RestartDevice();
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)]
        Array GetCurrentArray([In] int nSamples);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(0x33)]
        void set_srcAdvancedValue([In] short index, [In, MarshalAs(UnmanagedType.Struct)] object pVal);
        [DispId(6)]
        void SetFormatArray([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        [DispId(8)]
        int SamplesToSec([In] int Samples);
        [DispId(7)]
        int SecToSamples([In] int Millisec);
        [DispId(9)]
        void SetEqualizerArray([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R4)] ref Array dbGainArray);
        [DispId(2)]
        void StartDevice();
        [DispId(3)]
        void StopDevice();
        [DispId(4)]
        void SendArray([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)] ref Array WavArray);
        [DispId(11)]
        void Register([In, MarshalAs(UnmanagedType.BStr)] string strUser, [In, MarshalAs(UnmanagedType.BStr)] string strPassword);
    }
}
