/*
 * Channel counts as integers: MONO is 1 and STEREO is 2.
 */
namespace NCTAUDIOPLAYER2Lib
{
    internal enum ChannelsConstants
    {
        MONO = 1,
        STEREO = 2
    }
}
