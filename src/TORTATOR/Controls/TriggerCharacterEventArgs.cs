/*
 * An event-argument type with no data, so it only marks which event fired.
 */
using System;

namespace TORTATOR.Controls
{
	internal class TriggerCharacterEventArgs : EventArgs
	{
	}
}
