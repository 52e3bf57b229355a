/*
 * Each value equals its bit count, for example 0x18 is 24, and SampleBits0 is zero.
 */
namespace TORTATOR.NET.inTELIPhone
{
	public enum AudioSampleBits
	{
		SampleBits8 = 8,
		SampleBits16 = 0x10,
		SampleBits24 = 0x18,
		SampleBits32 = 0x20,
		SampleBits0 = 0
	}
}
