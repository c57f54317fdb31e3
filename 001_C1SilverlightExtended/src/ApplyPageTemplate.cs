namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Defines the valid settings for the ApplyPageTemplate property.
	/// </summary>
	public enum ApplyPageTemplate
	{
		/// <summary>
		///  Update pages on container collection change.
		/// </summary>
		True,
		/// <summary>
		/// Do not update pages on container collection change.
		/// </summary>
		False,
	}
}
