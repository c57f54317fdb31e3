namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Defines the valid settings for the colors of the custom swatch.
	/// </summary>
	public enum Office2007ColorTheme
	{
		/// <summary>
		/// Standard is zero, so it is the default value.
		/// </summary>
		Standard,
		Highlight,
		Office,
		GrayScale,
		Apex,
		Aspect,
		Civic,
		Concourse,
		Equity,
		Flow,
		Foundry,
		Median,
		Metro,
		Module,
		Opulent,
		Oriel,
		Origin,
		Paper,
		Solstice,
		Technic,
		Trek,
		Urban,
		Verve
	}
}
