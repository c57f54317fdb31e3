using System;
using System.Globalization;
using System.Windows;
using System.Windows.Browser;

namespace C1.Silverlight.Extended.Utilities
{
    /// <summary>
    /// Reads positions and sizes from the page's DOM.
    /// </summary>
    internal static class DomUtil
    {
        /// <summary>
        /// Gets the position of the Silverlight plug-in on the page: its offsets summed up the offsetParent chain.
        /// </summary>
        public static Point SilverlightLocation
        {
            get
            {
                double x = 0, y = 0;
                for (var e = HtmlPage.Plugin as ScriptObject; e != null; e = e.GetProperty("offsetParent") as ScriptObject)
                {
                    x += Number(e.GetProperty("offsetLeft"), 0);
                    y += Number(e.GetProperty("offsetTop"), 0);
                }
                return new Point(x, y);
            }
        }

        /// <summary>
        /// Measures an element laid out at the given width. A size the page does not report is NaN.
        /// </summary>
        public static Size Measure(HtmlElement element, double width)
        {
            if (!double.IsInfinity(width) && !double.IsNaN(width))
            {
                element.SetStyleAttribute("width", ((int)width).ToString(CultureInfo.InvariantCulture) + "px");
            }
            return new Size(Number(element.GetProperty("offsetWidth"), double.NaN), Number(element.GetProperty("offsetHeight"), double.NaN));
        }

        private static double Number(object value, double missing)
        {
            double d;
            return value != null && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : missing;
        }
    }
}
