/*
 * Declares a COM class so that managed code can drive an audio-line engine, which is implemented
 * on the COM side. Each member is an extern stub with no managed body: because the class is
 * ComImport, the runtime forwards each call, by its DispId, to the COM object created from the
 * class Guid. Most members take a lineNumber as their first argument, which selects the line the
 * call acts on. The engine reports back in two ways: through return values, and through events
 * raised on the interface named in ComSourceInterfaces.
 */
namespace TORTATOR.NET.RTP {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport with Guid makes new RTPClientClass() ask COM to create the registered class with
    /// that CLSID instead of running a managed constructor. ClassInterface None means callers reach
    /// the object only through the interfaces it implements. The ComSourceInterfaces string is a
    /// null-separated list of event interface names, and the trailing \0 ends it. If
    /// _IRTPClientEvents were renamed without updating this string, event subscriptions through
    /// _IRTPClientEvents_Event would no longer find their source.
    /// </summary>
    [ComImport()]
    [Guid("5C234DB1-0F52-4BB0-B692-6E0F1111BD10")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("TORTATOR.NET.RTP._IRTPClientEvents\0")]
    internal class RTPClientClass : IRTPClient, RTPClient, _IRTPClientEvents_Event {
        
        /// <summary>
        /// The arguments cross to COM as declared: the ints by value, destAddress as a BSTR and
        /// audioCodec as its enum's integer value. The signature does not preserve HRESULTs, so a
        /// failing HRESULT from the COM side surfaces here as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void StartSession([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string destAddress, [In()] int destPort, [In()] AudioCodecType audioCodec);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void EndSession([In()] int lineNumber);
        
        /// <summary>
        /// SendInBandDTMF has the same parameter list as SendOutofBandDTMF. Only DispId 4 versus 15
        /// tells COM which routine to run, so swapping the two DispIds would silently exchange the
        /// behaviours.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void SendInBandDTMF([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string dtmfString, [In()] int toneDuration, [In()] int breakDuration);
        
        /// <summary>
        /// The output file is described entirely by these six arguments. stereo crosses as a
        /// VARIANT_BOOL, which is the default marshaling for bool on COM methods, and sampleRate
        /// and sampleBits pass through unchecked.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void StartRecording([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string filename, [In()] AudioFileFormat fileFormat, [In()] int sampleRate, [In()] int sampleBits, [In()] bool stereo);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void StopRecording([In()] int lineNumber);
        
        /// <summary>
        /// get_MuteOutput and set_MuteOutput share DispId 8 because they are the read and write
        /// halves of one indexed COM property, with lineNumber as the index and pVal as the new
        /// value. Every get_/set_ pair below is paired under a shared DispId in the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern bool get_MuteOutput([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void set_MuteOutput([In()] int lineNumber, [In()] bool pVal);
        
        /// <summary>
        /// The result is marshaled from a VARIANT, so the caller receives whatever managed object
        /// that VARIANT converts to and must cast it. Its shape is fixed by the COM side, not by
        /// this declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetAudioInputDevices();
        
        /// <summary>
        /// Returns a VARIANT-backed object, exactly as GetAudioInputDevices does, so callers must
        /// cast the result in the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetAudioOutputDevices();
        
        /// <summary>
        /// filename crosses as a BSTR, and no check on the managed side confirms that the file
        /// exists before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void PlaySoundW([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string filename);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void StopSound([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern int get_AudioOutputDeviceID([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern void set_AudioOutputDeviceID([In()] int lineNumber, [In()] int pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern int get_AudioInputDeviceID([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void set_AudioInputDeviceID([In()] int lineNumber, [In()] int pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern void SendOutofBandDTMF([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string dtmfString, [In()] int toneDuration, [In()] int breakDuration);
        
        /// <summary>
        /// Each string argument is marshaled as a separate BSTR and track and year as plain ints,
        /// with no validation before the call. Keeping the argument order exact matters because
        /// four of the parameters are strings, so misordered strings compile without error.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern void StopRecording2([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string comments, [In()] [MarshalAs(UnmanagedType.BStr)] string copyright, [In()] [MarshalAs(UnmanagedType.BStr)] string title, [In()] int track, [In()] [MarshalAs(UnmanagedType.BStr)] string url, [In()] int year);
        
        /// <summary>
        /// The volume is a 16-bit short. Nothing on the managed side limits the range, so any value
        /// from -32768 to 32767 is passed through. The same holds for the microphone, output,
        /// speech and record volumes and for VADThreshold.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        public virtual extern short get_SoundVolume([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        public virtual extern void set_SoundVolume([In()] int lineNumber, [In()] short pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        public virtual extern void SpeakText([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string textToSpeak);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        public virtual extern void StopSpeaking([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern void PauseRecording([In()] int lineNumber, [In()] bool pause);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern bool get_EnableSilenceSuppression([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern void set_EnableSilenceSuppression([In()] int lineNumber, [In()] bool pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        public virtual extern void StartInBandDTMFRecognition([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        public virtual extern void StopInBandDTMFRecognition([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        public virtual extern short get_MicrophoneVolume([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        public virtual extern void set_MicrophoneVolume([In()] int lineNumber, [In()] short pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        public virtual extern short get_OutputVolume([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        public virtual extern void set_OutputVolume([In()] int lineNumber, [In()] short pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(28)]
        public virtual extern void AddSpeechRecognitionPhrase([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string phrase);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(29)]
        public virtual extern void ClearSpeechRecognitionPhrases([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        public virtual extern short get_SpeechVolume([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        public virtual extern void set_SpeechVolume([In()] int lineNumber, [In()] short pVal);
        
        /// <summary>
        /// This property is read-only: no set_ member exists under DispId 31. The same is true of
        /// DispIds 32, 33 and 35.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(31)]
        public virtual extern bool get_IsRecording([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        public virtual extern bool get_IsSoundPlaying([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(33)]
        public virtual extern bool get_IsSpeaking([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        public virtual extern void InitializeSpeech([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(35)]
        public virtual extern bool get_IsSpeechInitialized([In()] int lineNumber);
        
        /// <summary>
        /// The jitter buffer size is a plain int per line, and no unit is declared here, so callers
        /// must keep to whatever unit the COM side expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(37)]
        public virtual extern int get_JitterBufferSize([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(37)]
        public virtual extern void set_JitterBufferSize([In()] int lineNumber, [In()] int pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        public virtual extern bool get_EnableVAD([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        public virtual extern void set_EnableVAD([In()] int lineNumber, [In()] bool pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(39)]
        public virtual extern short get_VADThreshold([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(39)]
        public virtual extern void set_VADThreshold([In()] int lineNumber, [In()] short pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(40)]
        public virtual extern void InitializeLine([In()] int lineNumber, [In()] int port);
        
        /// <summary>
        /// Initialize takes a line count rather than a line number. Zero or negative counts are not
        /// rejected on the managed side before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(41)]
        public virtual extern void Initialize([In()] int lineCount);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(42)]
        public virtual extern void AddParticipant([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string destAddress, [In()] int destPort);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(43)]
        public virtual extern void ClearParticipants([In()] int lineNumber);
        
        /// <summary>
        /// lineList crosses as a VARIANT, so any object that COM interop can convert is accepted at
        /// compile time; for example, an int[] becomes a SAFEARRAY of VT_I4. Which shapes the COM
        /// side actually accepts is not expressed in this signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(44)]
        public virtual extern void ConferenceLines([In()] int conferenceID, [In()] [MarshalAs(UnmanagedType.Struct)] object lineList);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(45)]
        public virtual extern void RemoveLineFromConference([In()] int lineNumber);
        
        /// <summary>
        /// The argument order is conferenceID then lineNumber, the reverse of most members. Because
        /// both are int, swapping them compiles without error and sends the line number as the
        /// conference ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(46)]
        public virtual extern void AddLineToConference([In()] int conferenceID, [In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(47)]
        public virtual extern short get_RecordVolume([In()] int lineNumber);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(47)]
        public virtual extern void set_RecordVolume([In()] int lineNumber, [In()] short pVal);
        
        /// <summary>
        /// The five timing and frequency values are plain ints with no declared units. The managed
        /// side does no range checking before they reach COM.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(48)]
        public virtual extern void SendInBandTones([In()] int lineNumber, [In()] int onTime, [In()] int offTime, [In()] int freq1, [In()] int freq2, [In()] int freq3);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(49)]
        public virtual extern void JoinMulticastSession([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string multicastAddress, [In()] int multicastPort);

        /// <summary>
        /// soundBytes crosses as a one-dimensional SAFEARRAY whose elements are VT_UI1, and the
        /// declaration places no length limit on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(50)]
        public virtual extern void PlaySoundBytes([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] byte[] soundBytes);
        
        /// <summary>
        /// Uses the same SAFEARRAY of VT_UI1 marshaling as PlaySoundBytes, and the bytes are handed
        /// over as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(51)]
        public virtual extern void SendRawPacket([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] byte[] packetBytes);
        
        /// <summary>
        /// Returns a 64-bit value whose unit and epoch are not stated here, so it is safe only to
        /// compare it with other results from this same method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(52)]
        public virtual extern long GetLastPacketTime([In()] int lineNumber);
        
        /// <summary>
        /// profileName crosses as a BSTR. No check is made on the managed side that the profile
        /// exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(53)]
        public virtual extern void StartSRDictation([In()] int lineNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string profileName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(54)]
        public virtual extern void StopSRDictation([In()] int lineNumber);
    }
}
