/*
 * Result codes where NOERRORS is 0 and every error is negative; BUSY through STREAM run
 * consecutively from -10 to -24, and UNEXPECTED sits apart at -40.
 */
namespace NCTAUDIOPLAYER2Lib
{
    internal enum ErrorConstants
    {
        ACMDRIVER = -17,
        ASPIDRIVER = -21,
        BUSY = -10,
        CONTROLNOTINSTALLED = -22,
        FILEACCESS = -18,
        FORMATFILE = -12,
        FORMATNOTSUPPORT = -13,
        INDEXOUTOFRANGE = -23,
        INPDRIVER = -15,
        INVALIDOPERATION = -19,
        INVALIDPARAM = -20,
        MEMORY = -11,
        MIXERDRIVER = -16,
        NOERRORS = 0,
        OUTDRIVER = -14,
        STREAM = -24,
        UNEXPECTED = -40
    }
}
