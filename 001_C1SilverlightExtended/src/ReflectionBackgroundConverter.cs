using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.Silverlight.Extended
{
	/// <summary>
	/// Transform <see cref="LinearGradientBrush"/> property value into <see cref="SolidColorBrush"/>. This brush
	/// takes the color of the gradient stop that lies furthest along the vertical direction of the <see cref="LinearGradientBrush"/> instance.
	/// </summary>
	public class ReflectionBackgroundConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is LinearGradientBrush)
			{
				var brush = value as LinearGradientBrush;
				if (brush.GradientStops.Count > 0)
				{
					var gradient = brush.GradientStops;
					// Key is offset times vertical span. With StartPoint (0,0) and EndPoint (0,1),
					// stops 0 and 1 give keys 0 and 1, so stop 1 wins. An upward gradient reverses
					// this. With equal Y, all keys are 0 and the first stop wins, because the sort
					// is stable.
					return new SolidColorBrush(gradient.OrderByDescending(g => g.Offset * (brush.EndPoint.Y - brush.StartPoint.Y)).First().Color);
				}
			}

			// Other brushes pass through, a gradient with no stops is returned as is, and
			// non-brush values become null.
			return value as Brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}

		#endregion
	}
}
