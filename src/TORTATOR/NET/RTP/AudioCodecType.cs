/*
 * Codec codes in which PCM u-law 0, GSM 3, LPC 7 and a-law 8 equal the static RTP payload type
 * numbers.
 */
namespace TORTATOR.NET.RTP
{
    internal enum AudioCodecType
    {
        AudioCodec_GSM = 3,
        AudioCodec_iLBC = 0x62,
        AudioCodec_LPC = 7,
        AudioCodec_PCM_aLaw = 8,
        AudioCodec_PCM_uLaw = 0,
        AudioCodec_Speex = 0x61
    }
}
