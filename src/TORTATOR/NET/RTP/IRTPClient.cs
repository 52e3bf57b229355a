/*
 * Declares the managed binding to a COM object that runs RTP audio sessions line by line: nearly
 * every call takes a lineNumber that picks the line it acts on, while Initialize, the two device
 * lists and ConferenceLines take no line. No member has a managed body; the runtime forwards each
 * call to the native object, so checks, behaviour and state live on the native side. With default
 * signature handling, a failing HRESULT from that object is raised in managed code as an exception
 * instead of being returned.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TORTATOR.NET.RTP
{
	/// <summary>
	/// The Guid is the interface ID: casting a COM object to this interface makes the runtime call
	/// QueryInterface with it, and an object that refuses gives an InvalidCastException. The
	/// type-library flags mark it dual, and ComImport without an InterfaceType attribute is dual by
	/// default, so the three IUnknown and four IDispatch slots come before the first declared
	/// method.
	/// </summary>
	[GuidAttribute("31B576E0-AB25-4283-97F5-E343508AFEA4"), ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	internal interface IRTPClient
	{
		/// <summary>
		/// StartSession is declared first, so it takes vtable slot 7 (0-based), right after the
		/// seven inherited slots. Each later declaration takes the next slot, so reordering,
		/// inserting or removing a member sends every later early-bound call to the wrong native
		/// method, even though each DispId still matches.
		/// </summary>
		[DispId(0x1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StartSession([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string destAddress, [In] int destPort, [In] AudioCodecType audioCodec);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2)]
		void EndSession([In] int lineNumber);
		[DispId(0x4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void SendInBandDTMF([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string dtmfString, [In] int toneDuration, [In] int breakDuration);
		[DispId(0x5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StartRecording([In] int lineNumber, [MarshalAs(UnmanagedType.BStr), In] string filename, [In] AudioFileFormat fileFormat, [In] int sampleRate, [In] int sampleBits, [In] bool stereo);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6)]
		void StopRecording([In] int lineNumber);
		/// <summary>
		/// Properties are declared as separate get_ and set_ methods instead of C# properties. Each
		/// pair shares one DispId, as a COM property get and put do, and the invoke kind tells them
		/// apart; each method still takes its own vtable slot, getter before setter.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x8)]
		bool get_MuteOutput([In] int lineNumber);
		/// <summary>
		/// A bool with no MarshalAs on a COM interface method marshals as VARIANT_BOOL, so true
		/// crosses as -1, not 1.
		/// </summary>
		[DispId(0x8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void set_MuteOutput([In] int lineNumber, [In] bool pVal);
		/// <summary>
		/// MarshalAs Struct on an object return means a VARIANT. The runtime turns it into whatever
		/// managed object matches its native type, so callers must cast the result.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x9)]
		object GetAudioInputDevices();
		[return: MarshalAs(UnmanagedType.Struct)]
		[DispId(0xa), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		object GetAudioOutputDevices();
		/// <summary>
		/// The filename is copied into a BSTR for the call and freed afterwards; being [In],
		/// nothing is copied back.
		/// </summary>
		[DispId(0xb), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void PlaySoundW([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string filename);
		[DispId(0xc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StopSound([In] int lineNumber);
		[DispId(0xd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		int get_AudioOutputDeviceID([In] int lineNumber);
		[DispId(0xd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void set_AudioOutputDeviceID([In] int lineNumber, [In] int pVal);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xe)]
		int get_AudioInputDeviceID([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xe)]
		void set_AudioInputDeviceID([In] int lineNumber, [In] int pVal);
		/// <summary>
		/// Has the same parameter list as SendInBandDTMF, so calling one in place of the other
		/// compiles without any error.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xf)]
		void SendOutofBandDTMF([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string dtmfString, [In] int toneDuration, [In] int breakDuration);
		[DispId(0x10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StopRecording2([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string comments, [MarshalAs(UnmanagedType.BStr), In] string copyright, [In, MarshalAs(UnmanagedType.BStr)] string title, [In] int track, [MarshalAs(UnmanagedType.BStr), In] string url, [In] int year);
		/// <summary>
		/// Volumes cross as a 16-bit short, so values above 32767 cannot be passed from here; any
		/// narrower range is enforced natively.
		/// </summary>
		[DispId(0x11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		short get_SoundVolume([In] int lineNumber);
		[DispId(0x11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void set_SoundVolume([In] int lineNumber, [In] short pVal);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12)]
		void SpeakText([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string textToSpeak);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x13)]
		void StopSpeaking([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x14)]
		void PauseRecording([In] int lineNumber, [In] bool pause);
		[DispId(0x15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool get_EnableSilenceSuppression([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x15)]
		void set_EnableSilenceSuppression([In] int lineNumber, [In] bool pVal);
		[DispId(0x16), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StartInBandDTMFRecognition([In] int lineNumber);
		[DispId(0x17), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StopInBandDTMFRecognition([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1a)]
		short get_MicrophoneVolume([In] int lineNumber);
		[DispId(0x1a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void set_MicrophoneVolume([In] int lineNumber, [In] short pVal);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1b)]
		short get_OutputVolume([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1b)]
		void set_OutputVolume([In] int lineNumber, [In] short pVal);
		[DispId(0x1c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void AddSpeechRecognitionPhrase([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string phrase);
		[DispId(0x1d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void ClearSpeechRecognitionPhrases([In] int lineNumber);
		[DispId(0x1e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		short get_SpeechVolume([In] int lineNumber);
		[DispId(0x1e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void set_SpeechVolume([In] int lineNumber, [In] short pVal);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1f)]
		bool get_IsRecording([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x20)]
		bool get_IsSoundPlaying([In] int lineNumber);
		[DispId(0x21), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool get_IsSpeaking([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x22)]
		void InitializeSpeech([In] int lineNumber);
		[DispId(0x23), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool get_IsSpeechInitialized([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x25)]
		int get_JitterBufferSize([In] int lineNumber);
		[DispId(0x25), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void set_JitterBufferSize([In] int lineNumber, [In] int pVal);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x26)]
		bool get_EnableVAD([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x26)]
		void set_EnableVAD([In] int lineNumber, [In] bool pVal);
		[DispId(0x27), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		short get_VADThreshold([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x27)]
		void set_VADThreshold([In] int lineNumber, [In] short pVal);
		/// <summary>
		/// InitializeLine sits before Initialize here because declaration order fixes vtable slots,
		/// not because of any calling order.
		/// </summary>
		[DispId(0x28), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void InitializeLine([In] int lineNumber, [In] int port);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x29)]
		void Initialize([In] int lineCount);
		[DispId(0x2a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void AddParticipant([In] int lineNumber, [MarshalAs(UnmanagedType.BStr), In] string destAddress, [In] int destPort);
		[DispId(0x2b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void ClearParticipants([In] int lineNumber);
		/// <summary>
		/// lineList crosses as a VARIANT, so the managed array or value passed in is converted to
		/// its VARIANT form before the call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2c)]
		void ConferenceLines([In] int conferenceID, [In, MarshalAs(UnmanagedType.Struct)] object lineList);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2d)]
		void RemoveLineFromConference([In] int lineNumber);
		[DispId(0x2e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void AddLineToConference([In] int conferenceID, [In] int lineNumber);
		[DispId(0x2f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		short get_RecordVolume([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f)]
		void set_RecordVolume([In] int lineNumber, [In] short pVal);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x30)]
		void SendInBandTones([In] int lineNumber, [In] int onTime, [In] int offTime, [In] int freq1, [In] int freq2, [In] int freq3);
		[DispId(0x31), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void JoinMulticastSession([In] int lineNumber, [MarshalAs(UnmanagedType.BStr), In] string multicastAddress, [In] int multicastPort);
		/// <summary>
		/// DispId 50 in decimal is 0x32, which continues the hex series between
		/// JoinMulticastSession (0x31) and SendRawPacket (0x33). The byte array is marshalled as a
		/// one-dimensional SAFEARRAY of VT_UI1, and with [In] any native change to it is not copied
		/// back.
		/// </summary>
		[DispId(50), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void PlaySoundBytes([In] int lineNumber, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] byte[] soundBytes);
		/// <summary>
		/// Uses the same SAFEARRAY of VT_UI1 marshalling as PlaySoundBytes, so callers pass a plain
		/// byte array.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x33)]
		void SendRawPacket([In] int lineNumber, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] byte[] packetBytes);
		/// <summary>
		/// The result is a 64-bit value; its unit and starting point come from the native object.
		/// </summary>
		[DispId(0x34), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		long GetLastPacketTime([In] int lineNumber);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x35)]
		void StartSRDictation([In] int lineNumber, [In, MarshalAs(UnmanagedType.BStr)] string profileName);
		[DispId(0x36), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StopSRDictation([In] int lineNumber);
	}
}
