/*
 * Sample rates stored in hertz and named in rounded kilohertz; for example, 0xac44 is 44100 and
 * 0x2b11 is 11025, and the two largest values exceed 16 bits.
 */
namespace NCTAUDIOPLAYER2Lib
{
    internal enum FrequencyConstants
    {
        FQ_11_KHZ = 0x2b11,
        FQ_12_KHZ = 0x2ee0,
        FQ_16_KHZ = 0x3e80,
        FQ_22_KHZ = 0x5622,
        FQ_24_KHZ = 0x5dc0,
        FQ_32_KHZ = 0x7d00,
        FQ_44_KHZ = 0xac44,
        FQ_48_KHZ = 0xbb80,
        FQ_6_KHZ = 0x1770,
        FQ_8_KHZ = 0x1f40,
        FQ_88_KHZ = 0x15888,
        FQ_96_KHZ = 0x17700
    }
}
