/*
 * Integer codes for two audio file formats: MP3 is 2 and WAV is 20.
 */
namespace TORTATOR.NET.RTP
{
    internal enum AudioFileFormat
    {
        AudioFileFormat_MP3 = 2,
        AudioFileFormat_WAV = 20
    }
}
