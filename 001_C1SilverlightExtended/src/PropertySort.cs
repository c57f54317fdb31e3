namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Specifies the sorting of property descriptors within a <see cref="C1PropertyGrid"/>. 
	/// </summary>
	public enum PropertySort
	{
		/// <summary>
		/// Descriptors are not sorted within categories.
		/// </summary>
		NoSort,
		/// <summary>
		/// Descriptors are sorted alphabetically within categories.
		/// </summary>
		Alphabetical,
		/// <summary>
		/// Descriptors are sorted by category and not alphabetically within categories.
		/// </summary>
		Categorized,
		/// <summary>
		/// Descriptors are sorted by category and are sorted alphabetically within categories.
		/// </summary>
		CategorizedAlphabetical,
		/// <summary>
		/// Descriptors are sorted by category and are sorted in a custom order.  The default order 
		/// is from the lowest level to highest level.  
		/// 
		/// If the sorting is set to categorized custom order, the 
		/// custom order used for the categories is the reverse order used for property sorting.
		/// </summary>
		CategorizedCustom,
		/// <summary>
		/// Descriptors are sorted in a custom order.  The default order is from the 
		/// lowest level to highest level.
		/// </summary>
		Custom,
	}
}
