namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Specifies direction of expanding category containers.
	/// </summary>
	public enum ExpandDirection
	{
		/// <summary>
		/// The expanding down.
		/// </summary>
		Down,
		/// <summary>
		/// The expanding up.
		/// </summary>
		Up,
		/// <summary>
		/// The expanding left.
		/// </summary>
		Left,
		/// <summary>
		/// The expanding right.
		/// </summary>
		Right
	}
}
