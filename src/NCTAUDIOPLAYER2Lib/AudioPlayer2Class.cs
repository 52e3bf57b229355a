/*
 * Binds the COM audio player coclass to a managed class, so creating it with new creates the COM
 * object. Through IAudioPlayer2 a program can start, stop and restart an output device, send and
 * fetch 16-bit sample arrays, set a format and equalizer gains, and convert between milliseconds
 * and sample counts. Every method is an extern InternalCall stub that the runtime forwards to the
 * COM object, which holds the device and buffer state. The class also names _IAudioPlayer2Events
 * as its event source.
 */
namespace NCTAUDIOPLAYER2Lib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid is the CLSID used at creation, and ClassInterfaceType.None exposes no class
    /// interface of its own. The ComSourceInterfaces string is a null-terminated list of event
    /// interfaces, which is why it ends in \0.
    /// </summary>
    [Guid("8532DECB-E102-48A8-BE72-DADC2B02C49F"), ComImport, ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("NCTAUDIOPLAYER2Lib._IAudioPlayer2Events\0"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    internal class AudioPlayer2Class : IAudioPlayer2, AudioPlayer2, _IAudioPlayer2Events_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern void _OnTimer();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern void Register([In, MarshalAs(UnmanagedType.BStr)] string strUser, [In, MarshalAs(UnmanagedType.BStr)] string strPassword);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern void RestartDevice();
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public virtual extern Array GetCurrentArray([In] int nSamples);
        /// <summary>
        /// C# cannot declare an indexed property, so srcAdvancedValue appears as this set_ method
        /// and the get_ method below. Both share DispId 0x33, SpecialName marks them as accessors,
        /// and the value travels as a VARIANT.
        /// </summary>
        [SpecialName, MethodImpl(MethodImplOptions.InternalCall), DispId(0x33)]
        public virtual extern void set_srcAdvancedValue([In] short index, [In, MarshalAs(UnmanagedType.Struct)] object pVal);
        /// <summary>
        /// Gains travel as a by-reference SAFEARRAY of VT_R4, that is 32-bit floats.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        public virtual extern void SetEqualizerArray([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R4)] ref Array dbGainArray);
        [return: MarshalAs(UnmanagedType.Struct)]
        [SpecialName, MethodImpl(MethodImplOptions.InternalCall), DispId(0x33)]
        public virtual extern object get_srcAdvancedValue([In] short index);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern void SetFormatArray([In] FrequencyConstants Frequency = FrequencyConstants.FQ_44_KHZ, [In] ChannelsConstants nChannels = ChannelsConstants.STEREO);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern int SecToSamples([In] int Millisec);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        public virtual extern int SamplesToSec([In] int Samples);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void StartDevice();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void StopDevice();
        /// <summary>
        /// WavArray is a by-reference SAFEARRAY of VT_I2, so callers pass an Array of short
        /// samples.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern void SendArray([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I2)] ref Array WavArray);
    }
}
