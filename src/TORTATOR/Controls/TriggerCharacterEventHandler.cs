namespace TORTATOR.Controls
{
	/// <summary>
	/// Represents the signature of a method that will serve as a trigger character event handler.
	/// </summary>
	internal delegate void TriggerCharacterEventHandler(object sender, TriggerCharacterEventArgs e);
}
