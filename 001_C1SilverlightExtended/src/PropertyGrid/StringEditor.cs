/*
 * Edits a property whose declared type is exactly String inside a property grid. Attach binds this
 * text box's C1TextProperty to the property through StringValueConverter and then raises
 * ValueChanged on every text change, until Detach unhooks it. The converter shows values with
 * ToString and converts text back with System.Convert.ChangeType.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace C1.Silverlight.Extended.PropertyGrid
{
    /// <summary>
    /// Provides a simple string editor.
    /// </summary>
    public class StringEditor : C1TextBoxBase, ITypeEditorControl
    {
        #region Members

        /// <summary>
        /// OnValueChanged reads its MemberName, so Attach must run before any text change is
        /// reported.
        /// </summary>
        internal PropertyAttribute _selectedProperty;

        #endregion Members

        #region Events

        public event PropertyChangedEventHandler ValueChanged;

        #endregion Events

        #region ITypeEditorControl

        public virtual ITypeEditorControl Create()
        {
            return new StringEditor();
        }

        public virtual bool Supports(PropertyAttribute Property)
        {
            // Exact type match, so a property declared as object is not accepted.
            return (Property.PropertyInfo.PropertyType == typeof(String));
        }

        public virtual void Attach(PropertyAttribute property)
        {
            _selectedProperty = property;
            BindingHelper.BindEditor(this, C1TextProperty, _selectedProperty, new StringValueConverter(_selectedProperty.PropertyInfo.PropertyType.GetNonNullableType()));
            TextChanged += new System.Windows.Controls.TextChangedEventHandler(StringEditor_TextChanged);
        }

        public virtual void Detach(PropertyAttribute property)
        {
            // A new delegate for the same instance method compares equal, so this removes the
            // handler that Attach added; the binding stays in place.
            TextChanged -= new System.Windows.Controls.TextChangedEventHandler(StringEditor_TextChanged);
        }

        private void StringEditor_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, new PropertyChangedEventArgs(_selectedProperty.MemberName));
        }

        #endregion ITypeEditorControl
    }

    internal class StringValueConverter : System.Windows.Data.IValueConverter
    {
        Type _targetType;

        public StringValueConverter(Type targetType)
        {
            _targetType = targetType;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converts to the type given to the constructor, not to the targetType argument; any
            // failure is swallowed and null goes back to the source.
            try
            {
                return System.Convert.ChangeType(value, _targetType, null);

            }
            catch
            {
                return null;
            }
        }
    }
}
