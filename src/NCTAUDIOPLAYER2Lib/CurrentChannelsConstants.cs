/*
 * Channel selection codes; BOTH_CHANNELS is 3, which equals LEFT_CHANNEL 1 bitwise-or
 * RIGHT_CHANNEL 2.
 */
namespace NCTAUDIOPLAYER2Lib
{
    internal enum CurrentChannelsConstants
    {
        BOTH_CHANNELS = 3,
        LEFT_CHANNEL = 1,
        RIGHT_CHANNEL = 2
    }
}
