namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Provides data for the event <see cref="C1PropertyGrid.PropertyBoxCreated"/>.
	/// </summary>
	public class PropertyBoxChangedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyBoxChangedEventArgs" /> class.
		/// </summary>
		/// <param name="propertyBox">The property box.</param>
		public PropertyBoxChangedEventArgs(PropertyBox propertyBox)
		{
			// The setter is private, so handlers cannot swap the box, but they get the same
			// PropertyBox instance passed in and may change it directly.
			this.PropertyBox = propertyBox;
		}

		/// <summary>
		/// Gets or sets the property box.
		/// </summary>
		/// <value>The property box.</value>
		public PropertyBox PropertyBox { get; private set; }
	}

	/// <summary>
	/// Represents the method that will handle the event <see cref="C1PropertyGrid.PropertyBoxCreated"/>.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">A <see cref="PropertyBoxChangedEventArgs"/> that contains the event data.</param>
	public delegate void PropertyBoxChangedEventHandler(object sender, PropertyBoxChangedEventArgs e);
}
