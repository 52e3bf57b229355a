using System.Runtime.CompilerServices;

namespace TORTATOR.Utilities.Sound
{
	// Delegates
	internal delegate void SoundFinishedPlayingEventHandler();
}
