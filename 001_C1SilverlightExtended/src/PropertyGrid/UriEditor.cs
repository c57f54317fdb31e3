/*
 * A text box editor for Uri-typed properties. Attach binds its Text to the edited member through
 * the converter below and forwards every text change as ValueChanged, carrying the member name.
 * Detach stops that forwarding.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System;
namespace C1.Silverlight.Extended.PropertyGrid
{
    /// <summary>
    /// Provides an editor for editing Uri properties in a System.Windows.Controls
    /// PropertyGrid control.
    /// </summary>
    public class UriEditor : C1TextBoxBase, ITypeEditorControl 
    {
        PropertyAttribute _selectedProperty;

        #region ValueChanged event

        public event PropertyChangedEventHandler ValueChanged;

        #endregion ValueChanged event

        #region ITypeEditor Members

        public virtual ITypeEditorControl Create()
        {
            
            return new UriEditor();
        }

        public virtual bool Supports(PropertyAttribute Property)
        {
            // Only the exact Uri type matches, so a property declared as a subclass of Uri is not
            // accepted.
            return (Property.PropertyInfo.PropertyType == typeof(Uri));
        }
        

        public virtual void Attach(PropertyAttribute property)
        {
            _selectedProperty = property;
            // When the property has no custom binding, this creates a two-way binding from Text to
            // the member through the converter.
            BindingHelper.BindEditor(this, TextBox.TextProperty, _selectedProperty, new UriValueConverter());
            
            TextChanged += new TextChangedEventHandler(UriEditor_TextChanged);
        }

        public virtual void Detach(PropertyAttribute property)
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            TextChanged -= new TextChangedEventHandler(UriEditor_TextChanged);
        }

        void UriEditor_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                // The member name comes from the property stored by Attach.
                ValueChanged(this, new PropertyChangedEventArgs(_selectedProperty.MemberName));
            }
        }
        #endregion
    }
    class UriValueConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null Uri shows as empty text.
                return "";
            }
            return value.ToString();

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a string becomes null before being passed to GetAbsoluteUri.
            return Extensions.GetAbsoluteUri(value as string);
        }

        #endregion
    }
}
