using System.Globalization;
using System.Resources;

namespace C1.Silverlight.Resources
{
	/// <summary>
	/// The strings of C1_Silverlight_Extended.resx.
	/// </summary>
	internal static class C1_Silverlight_Extended
	{
		static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new ResourceManager("C1.Silverlight.Resources.C1_Silverlight_Extended", typeof(C1_Silverlight_Extended).Assembly);
				}
				return _resourceManager;
			}
		}

		internal static CultureInfo Culture { get; set; }

		/// <summary>
		/// The label of a collection property, "(Collection)".
		/// </summary>
		internal static string AdvancedEditor_Collection
		{
			get { return ResourceManager.GetString("AdvancedEditor_Collection", Culture); }
		}

		/// <summary>
		/// The header of the collection editor window, "Collection Editor".
		/// </summary>
		internal static string AdvancedEditor_CollectionEditor
		{
			get { return ResourceManager.GetString("AdvancedEditor_CollectionEditor", Culture); }
		}
	}
}
