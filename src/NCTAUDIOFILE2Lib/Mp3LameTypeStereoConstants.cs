/*
 * Integer codes 1 to 4 naming stereo modes for LAME encoding.
 */
namespace NCTAUDIOFILE2Lib
{
    internal enum Mp3LameTypeStereoConstants
    {
        DUALCHANNEL = 4,
        FORCEDJOINTSTEREO = 3,
        JOINTSTEREO = 2,
        SIMPLY = 1
    }
}
