using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
#if !WINRT
#endif
using C1.Silverlight.Extended;

namespace C1.Silverlight.Extended.PropertyGrid
{
    /// <summary>
    /// Editor dedicated to ColorPalette properties.
    /// </summary>
    public class ColorPaletteEditor : ComboBox, ITypeEditorControl
    {
        internal PropertyAttribute _selectedProperty;
        public event PropertyChangedEventHandler ValueChanged;
        public ColorPaletteEditor()
            : base()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
        }

        #region ITypeEditorControl Members

        public virtual ITypeEditorControl Create()
        {
            return new ColorPaletteEditor();
        }

        public virtual bool Supports(PropertyAttribute Property)
        {
            return Property.PropertyInfo.PropertyType == typeof(ColorPalette);
        }

        public virtual void Attach(PropertyAttribute property)
        {
            _selectedProperty = property;
            this.LoadValues();
            BindingHelper.BindEditor(this, ComboBox.SelectedItemProperty, _selectedProperty, new ColorPaletteConverter(this));
            this.SelectionChanged += ColorPaletteEditor_SelectionChanged;
        }

        public virtual void Detach(PropertyAttribute property)
        {
            this.SelectionChanged -= ColorPaletteEditor_SelectionChanged;
        }
        #endregion

        private void LoadValues()
        {
            DisplayMemberPath = "ThemeName";
            // Attach runs again after a reset, so the list is filled only once (clearing it would drop the selection,
            // which the bound property would take).
            if (this.Items.Count > 0) return;
            foreach (Office2007ColorTheme theme in Extensions.GetEnumValues<Office2007ColorTheme>(typeof(Office2007ColorTheme)))
            {
                ColorPalette scheme = ColorPalette.GetColorPalette(theme);
                this.Items.Add(scheme);
            }
        }

        private void ColorPaletteEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnValueChanged();
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new PropertyChangedEventArgs(_selectedProperty.MemberName));
            }
        }

        internal ColorPalette FindPalette(string paletteName)
        {
            if (String.IsNullOrEmpty(paletteName))
            {
                return null;
            }
            return Items.FirstOrDefault(p => ((ColorPalette)p).ThemeName.Equals(paletteName)) as ColorPalette;
        }
    }

    internal class ColorPaletteConverter : IValueConverter
    {
        private System.Type _propertyType;
        private ColorPaletteEditor _colorPaletteEditor;

        public ColorPaletteConverter(ColorPaletteEditor colorPaletteEditor)
        {
            _propertyType = colorPaletteEditor._selectedProperty.PropertyInfo.PropertyType.GetNonNullableType();
            _colorPaletteEditor = colorPaletteEditor;
        }

        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ColorPalette palette = value as ColorPalette;
            return _colorPaletteEditor.FindPalette(palette == null ? null : palette.ThemeName);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}
