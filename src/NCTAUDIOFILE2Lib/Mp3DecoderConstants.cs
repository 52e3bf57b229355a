/*
 * Integer codes naming MP3 decoder choices; values are not in declaration order.
 */
namespace NCTAUDIOFILE2Lib
{
    internal enum Mp3DecoderConstants
    {
        ACM_DRIVER_OUT = 1,
        MAD = 3,
        X_AUDIO = 2
    }
}
