namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Provides data for the event <see cref="C1PropertyGrid.CategoryContainerCreated"/>.
	/// </summary>
	public class CategoryContainerChangedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CategoryContainerChangedEventArgs" /> class.
		/// </summary>
		/// <param name="categoryContainer">The category container.</param>
		public CategoryContainerChangedEventArgs(C1Expander categoryContainer)
		{
			// The setter is private, so the container is fixed when the event data is built and
			// handlers cannot replace it. They receive the same C1Expander instance that was
			// passed in.
			this.CategoryContainer = categoryContainer;
		}

		/// <summary>
		/// Gets or sets the category container.
		/// </summary>
		/// <value>The category container.</value>
		public C1Expander CategoryContainer { get; private set; }
	}

 	/// <summary>
	/// Represents the method that will handle the event <see cref="C1PropertyGrid.CategoryContainerCreated"/>.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">A <see cref="CategoryContainerChangedEventArgs"/> that contains the event data.</param>
	public delegate void CategoryContainerChangedEventHandler(object sender, CategoryContainerChangedEventArgs e);
}
