/*
 * Integer codes 1 to 6 naming compression types for raw audio.
 */
namespace NCTAUDIOFILE2Lib
{
    internal enum RawTypeCompressConstants
    {
        ALAW = 2,
        GSM = 4,
        IMA_ADPCM = 5,
        MS_ADPCM = 6,
        PCM = 1,
        ULAW = 3
    }
}
