namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Specifies how page should be folded.
	/// </summary>
	public enum PageFoldAction
	{
		/// <summary>
		///  Turn page on click.
		/// </summary>
		TurnPageOnClick,
		/// <summary>
		/// Turn page on double click.
		/// </summary>
		TurnPageOnDoubleClick,
		/// <summary>
		/// Page isn't folded.
		/// </summary>
		None,
	}	
}
