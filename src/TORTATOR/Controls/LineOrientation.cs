namespace TORTATOR.Controls
{
	/// <summary>
	/// Indicates whether the line is horizontal or vertical.
	/// </summary>
	internal enum LineOrientation
	{
		/// <summary>
		/// Horizontal line
		/// </summary>
		Horizontal,
		/// <summary>
		/// Vertical line
		/// </summary>
		Vertical
	}
}
