/*
 * Declares the IDispatch-only interface that the player class names as its event source. Because
 * calls arrive through IDispatch, each event is matched by its DispId, so declaration order does
 * not matter. Only Timer carries data, as three ints.
 */
namespace NCTAUDIOPLAYER2Lib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("46AC87BA-BEC7-4546-A226-A11F8438FE42"), TypeLibType((short) (0x1000))]
    internal interface _IAudioPlayer2Events
    {
        [DispId(1)]
        void EndArrayPlay();
        [DispId(5)]
        void EndPlay();
        [DispId(3)]
        void Timer([In] int CurrentSamples, [In] int LevelLeft, [In] int LevelRight);
        [DispId(4)]
        void RequestOnLoadArray();
    }
}
