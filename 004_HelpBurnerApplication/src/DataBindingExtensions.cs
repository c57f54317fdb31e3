using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Data;
using System.ComponentModel;

namespace HelpBurnerApplication
{
    public static class DataBindingExtensions
    {
        /// <summary>
        /// Creates a binding that has binding source, binding property and value converter.
        /// </summary>
        /// <param name="bindingSource"></param>
        /// <param name="propertyPath"></param>
        /// <param name="converter"></param>
        /// <returns>A new single direction data binding.</returns>
        public static Binding CreateOneWayBinding(this INotifyPropertyChanged bindingSource, string propertyPath, IValueConverter converter)
        {
            // Mode is left unset, so it stays at the Silverlight default of OneWay. A null
            // converter passes values through unchanged.
            return new Binding()
            {
                Source = bindingSource,
                Path = new PropertyPath(propertyPath),
                Converter = converter
            };
        }

        /// <summary>
        /// Creates a binding that has binding source and binding property.
        /// </summary>
        /// <param name="bindingSource"></param>
        /// <param name="propertyPath"></param>
        /// <returns>A new single direction data binding.</returns>
        public static Binding CreateOneWayBinding(this INotifyPropertyChanged bindingSource, string propertyPath)
        {
            // Same as the three-argument overload with no converter.
            return CreateOneWayBinding(bindingSource, propertyPath, null);
        }

        /// <summary>
        /// Creates a copy of the specific data binding.
        /// </summary>
        /// <param name="binding">The <see cref="Binding"/> object to create a copy from.</param>
        /// <returns><see cref="Binding"/> object, which is a copy of the specific data binding.</returns>
        public static Binding CreateCopy(this Binding binding)
        {
            // Converter, ConverterParameter, Path and the source object are shared with the
            // original, not cloned. The copy is unattached, so it can be applied to a second
            // target while the original stays in use.
            var copy = new Binding()
            {
                BindsDirectlyToSource = binding.BindsDirectlyToSource,
                Converter = binding.Converter,
                ConverterParameter = binding.ConverterParameter,
                ConverterCulture = binding.ConverterCulture,
                Mode = binding.Mode,
                NotifyOnValidationError = binding.NotifyOnValidationError,
                Path = binding.Path,
                UpdateSourceTrigger = binding.UpdateSourceTrigger,
                ValidatesOnExceptions = binding.ValidatesOnExceptions,
            };
            // A Binding accepts only one of ElementName, RelativeSource and Source. ElementName
            // takes precedence, then RelativeSource, then Source.
            if (binding.ElementName != null) copy.ElementName = binding.ElementName;
            else if (binding.RelativeSource != null) copy.RelativeSource = binding.RelativeSource;
            else copy.Source = binding.Source;
            return copy;
        }
    }
}
