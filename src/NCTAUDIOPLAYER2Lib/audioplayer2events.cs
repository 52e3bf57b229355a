/*
 * Declares one delegate per event of the player's event interface, each with the same parameters
 * as its method; ComVisible(false) keeps the delegates out of COM exposure.
 */
namespace NCTAUDIOPLAYER2Lib
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    internal delegate void _IAudioPlayer2Events_EndArrayPlayEventHandler();

    [ComVisible(false)]
    internal delegate void _IAudioPlayer2Events_EndPlayEventHandler();

    [ComVisible(false)]
    internal delegate void _IAudioPlayer2Events_RequestOnLoadArrayEventHandler();

    /// <summary>
    /// The parameters mirror Timer's in order and type.
    /// </summary>
    [ComVisible(false)]
    internal delegate void _IAudioPlayer2Events_TimerEventHandler([In] int CurrentSamples, [In] int LevelLeft, [In] int LevelRight);
}
