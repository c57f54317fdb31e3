namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Areas in book that defines fold action. 
	/// </summary>
	public enum BookZone
	{
		/// <summary>
		/// Out is the default (0) value.
		/// </summary>
		Out,
		BottomLeft,
		TopLeft,
		Center,
		TopRight,
		BottomRight,
	}
}
