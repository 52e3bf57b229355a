/*
 * Integer codes for LAME bitrate modes; VBR_NONE is -1, distinct from VBR_DEFAULT at 0.
 */
namespace NCTAUDIOFILE2Lib
{
    internal enum Mp3LameMethodConstants
    {
        VBR_ABR = 4,
        VBR_DEFAULT = 0,
        VBR_MTRH = 3,
        VBR_NEW = 2,
        VBR_NONE = -1,
        VBR_OLD = 1
    }
}
