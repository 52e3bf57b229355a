/*
 * Integer codes naming the two MP3 encoder choices, numbered from 1.
 */
namespace NCTAUDIOFILE2Lib
{
    internal enum Mp3EncoderConstants
    {
        ACM_DRIVER_IN = 1,
        LAME = 2
    }
}
