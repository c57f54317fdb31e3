namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Specifies visibility of left and bottom page folds.
	/// </summary>
	public enum PageFoldVisibility
	{
		/// <summary>
		/// Page folds are visible only when mouse is over page.
		/// </summary>
		OnMouseOver,
		/// <summary>
		/// Page folds are never visible.
		/// </summary>
		Never,
		/// <summary>
		/// Page folds are always visible.
		/// </summary>
		Always,
	}
}
