/*
 * Declares the callbacks that a COM tone-decoder source raises. A managed sink implementing this
 * dispatch interface receives each callback through IDispatch, matched by DispId. Most callbacks
 * carry a Position argument alongside their decoded key, text, frequency or status.
 */
namespace TORTATOR.NET.RTP {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// With InterfaceIsIDispatch, events arrive through IDispatch::Invoke and are matched by DispId
    /// alone. Renumbering a DispId therefore routes that event to a different method or to none,
    /// while reordering the members changes nothing.
    /// </summary>
    [ComImport()]
    [Guid("D2ED31A6-E080-43F3-80DF-DE27E8D8C715")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface _IPhoneToneDecoderEvents {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void OnDTMF([In()] int Key, [In()] int Position);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void OnSilenceStart([In()] int StartPos);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void OnSilenceEnd([In()] int EndPos, [In()] int duration);
        
        /// <summary>
        /// Two doubles carry the detected frequencies; duration and StartPos are ints with no units
        /// declared here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void OnFrequencyDetected([In()] double Frequency, [In()] double secondFreq, [In()] int duration, [In()] int StartPos);
        
        /// <summary>
        /// OnSpectrumData takes no arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void OnSpectrumData();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void OnTTY([In()] int RecvChar, [In()] int Position);
        
        /// <summary>
        /// DateTime arrives as a BSTR string, not a parsed date, so its format is whatever the
        /// source sends.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        void OnCallerID([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Number, [In()] [MarshalAs(UnmanagedType.BStr)] string DateTime, [In()] int Position);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void OnDebug([In()] [MarshalAs(UnmanagedType.BStr)] string sMsg, [In()] int RefCode);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        void OnToneDetected([In()] int AppSpecific, [In()] int Position);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        void OnMF([In()] int Key, [In()] int Position);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        void OnPaging([In()] int Key, [In()] int Position);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        void OnSAME([In()] [MarshalAs(UnmanagedType.BStr)] string RecvData, [In()] int Position);
        
        /// <summary>
        /// ComAliasName types the incoming integer as VMWI_STATUS. A value outside 0 to 2 still
        /// arrives as an unnamed enum value, so a handler that switches on Status needs a default
        /// case.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        void OnVMWI([In()] [ComAliasName("TORTATOR.NET.RTP.VMWI_STATUS")] VMWI_STATUS Status, [In()] int ParamsData, [In()] int Position);
    }
}
