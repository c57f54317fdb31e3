namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Specifies opened pop-up.
	/// </summary>
	public enum C1ColorPickerMode
	{
		/// <summary>
		/// Popup with basic (predefined color palette) is opened.
		/// </summary>
		Basic,
		/// <summary>
		/// Popup with advanced (argb sliders) is opened.
		/// </summary>
		Advanced,
		/// <summary>
		/// Both pop-ups are opened.
		/// </summary>
		Both
	}
}
