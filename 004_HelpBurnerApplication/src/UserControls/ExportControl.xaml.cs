/*
 * Code-behind for a Silverlight user control whose only work is building its XAML-defined visual
 * tree when constructed; it holds no state and defines no handlers of its own, so any behaviour
 * lives in the markup or in other parts of this partial class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using C1.Silverlight.Pdf;
using System.Windows.Browser;
using System.Windows.Resources;
using System.Windows.Markup;
using C1.Silverlight;
using Liquid;

namespace HelpBurnerApplication.UserControls
{
    public partial class ExportControl : UserControl
    {
        // *********************************************************************************************************** //
        // **************************************************** Constructor ****************************************** //
        // *********************************************************************************************************** //
        #region Constructor
		
		#region - "Public ExportControl()" - Creates the export control window on load
		/// <summary>
		/// Creates the export control window on load
		/// </summary>
		public ExportControl()
        {
            // Builds the element tree declared in the paired XAML and assigns its named elements
            // to fields, so it must run before any of those elements are used.
            InitializeComponent();
        } //Public ExportControl
		#endregion - "Public ExportControl()" - Creates the export control window on load
	
		#endregion Constructor
	} //Public Class ExportControl
}
