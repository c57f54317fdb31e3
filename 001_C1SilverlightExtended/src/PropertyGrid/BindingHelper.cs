using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace C1.Silverlight.Extended.PropertyGrid
{
    /// <summary>
    /// Helpers shared by the editors to bind them to the edited object and to copy the host's font
    /// and colours.
    /// </summary>
    static class BindingHelper
    {
        /// <summary>
        /// Binds an editor to the specified property
        /// </summary>
        /// <param name="editor">The editor bind to the grid</param>
        /// <param name="dp">The dependency property to bind the editor to.</param>
        /// <param name="pa">The property to bind the editor to.</param>
        /// <param name="converter">This converter will be invoked during editor interaction with the property grid</param>
        public static void BindEditor(FrameworkElement editor,DependencyProperty dp, PropertyAttribute pa, IValueConverter converter)
        {
            
            Binding theBinding = null;
            // A preset PropertyBinding is used as it stands; the converter argument is then
            // ignored.
            if (pa.PropertyBinding != null)
            {
                theBinding = pa.PropertyBinding;
                // Without a Source the preset binding resolves against DataContext, so the
                // selected object is put there.
                if (pa.PropertyBinding.Source == null)
                {
                    editor.DataContext =  pa.SelectedObject;
                }
            }
            else
            {
                // Default binding: path is the member name, two-way, and conversion exceptions
                // surface as validation errors.
                theBinding = new Binding(pa.MemberName);
                theBinding.Mode = BindingMode.TwoWay;
                theBinding.NotifyOnValidationError = true;
                theBinding.ValidatesOnExceptions = true;
                theBinding.Converter = converter;
                // An explicit Source makes this binding independent of the editor's DataContext.
                theBinding.Source = pa.SelectedObject;                    
            }
            editor.SetBinding(dp, theBinding);

        }

        /// <summary>
        /// Binds various theme properties to the specified item.
        /// </summary>
        /// <param name="objectToBind">The item to bind, must derive from System.Windows.Controls.Control.</param>
        /// <param name="parent">The parent of the control.</param>
        /// <param name="propertiesToAvoid">The properties to avoid.</param>
        public static void BindThemeProperties(object objectToBind, object parent, ICollection<string> propertiesToAvoid)
        {
            // Objects that are not a Control are left untouched.
            if (objectToBind is Control)
            {
                // Each property is skipped when its exact name is in propertiesToAvoid; null binds
                // all seven.
                if (propertiesToAvoid == null || !propertiesToAvoid.Contains("FontFamily"))
                {
                    ((Control)objectToBind).SetBinding(Control.FontFamilyProperty, parent, "FontFamily");
                }
                if (propertiesToAvoid == null || !propertiesToAvoid.Contains("FontSize"))
                {
                    ((Control)objectToBind).SetBinding(Control.FontSizeProperty, parent, "FontSize");
                }
                if (propertiesToAvoid == null || !propertiesToAvoid.Contains("FontStretch"))
                {
                    ((Control)objectToBind).SetBinding(Control.FontStretchProperty, parent, "FontStretch");
                }
                if (propertiesToAvoid == null || !propertiesToAvoid.Contains("FontStyle"))
                {
                    ((Control)objectToBind).SetBinding(Control.FontStyleProperty, parent, "FontStyle");
                }
                if (propertiesToAvoid == null || !propertiesToAvoid.Contains("FontWeight"))
                {
                    ((Control)objectToBind).SetBinding(Control.FontWeightProperty, parent, "FontWeight");
                }
                if (propertiesToAvoid == null || !propertiesToAvoid.Contains("Foreground"))
                {
                    ((Control)objectToBind).SetBinding(Control.ForegroundProperty, parent, "Foreground");
                }
                if (propertiesToAvoid == null || !propertiesToAvoid.Contains("Background"))
                {
                    ((Control)objectToBind).SetBinding(Control.BackgroundProperty, parent, "Background");
                }
            }
        }
        /// <summary>
        /// Binds various theme properties to the specified item.
        /// </summary>
        /// <param name="objectToBind">The item to bind, must derive from System.Windows.Controls.Control.</param>
        /// <param name="parent">The parent of the control.</param>
        public static void BindThemeProperties(object objectToBind, object parent)
        {
            // Null avoids nothing, so all seven theme properties are bound.
            BindThemeProperties(objectToBind, parent, null);
        }
    }
}
