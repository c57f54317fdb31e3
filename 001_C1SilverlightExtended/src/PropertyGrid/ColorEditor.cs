using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;

namespace C1.Silverlight.Extended.PropertyGrid
{
    /// <summary>
    /// Provides methods to edit an object of type <see cref="C1ColorPicker">C1ColorPicker</see>.
    /// </summary>
	public class ColorEditor : C1ColorPicker, ITypeEditorControl
	{
        private PropertyAttribute _selectedProperty;

        /// <summary>
        /// Occurs when a editor value is changed. This property needs to be raised from inheriting classes.
        /// When overriding, make sure the new event-handler gets inserted in-front of any existing handlers.
        /// </summary>
        public event PropertyChangedEventHandler ValueChanged;

        /// <summary>
        /// Creates an instance of ColorEditor.
        /// </summary>
        /// <returns></returns>
        public virtual ITypeEditorControl Create()
        {
            // Subclasses should override this, or the factory hands back a plain ColorEditor
            // rather than an instance of their own type.
            return new ColorEditor();
        }

        /// <summary>
        /// Whether or not this editor supports the give type.
        /// </summary>
        /// <param name="Property"></param>
        /// <returns></returns>
        public virtual bool Supports(PropertyAttribute Property)
        {
            return Property.PropertyInfo.PropertyType.GetNonNullableType() == typeof(Color);
        }

        /// <summary>
        /// Used when this editor needs to gain access to the property on the <see cref="PropertyItem">PropertyItem</see>.
        /// </summary>
        /// <param name="property">The property this editor belongs to.</param>
        public virtual void Attach(PropertyAttribute property)
        {
            // Order matters: the default is written before the binding so the editor starts from
            // it, and the handler is added last so only colour changes after attaching raise
            // ValueChanged through it.
            _selectedProperty = property;
            SetDefaultValue();
            BindingHelper.BindEditor(this, C1ColorPicker.SelectedColorProperty, _selectedProperty, null);
            this.SelectedColorChanged += new EventHandler<PropertyChangedEventArgs<Color>>(ColorEditor_SelectedColorChanged);
        }

        /// <summary>
        /// Used when losing reference to the property on the <see cref="PropertyItem">PropertyItem</see>.
        /// </summary>
        /// <param name="property">The property this editor belongs to.</param>
        public virtual void Detach(PropertyAttribute property)
        {
            // Delegates compare by target and method, so this fresh instance removes the one added
            // in Attach.
            this.SelectedColorChanged -= new EventHandler<PropertyChangedEventArgs<Color>>(ColorEditor_SelectedColorChanged);
        }

        private void ColorEditor_SelectedColorChanged(object sender, PropertyChangedEventArgs<Color> e)
        {
            OnValueChanged();
        }

        /// <summary>
        /// Sets a default value on the property if specified.
        /// </summary>
        private void SetDefaultValue()
        {
            // A default that cannot be parsed or written is dropped silently, and no ValueChanged
            // is raised for it.
            if (_selectedProperty.DefaultValue != null && _selectedProperty.PropertyInfo.CanWrite)
            {
                try
                {
                    Color color = WebColor.ToColor(_selectedProperty.DefaultValue.ToString());
                    _selectedProperty.PropertyInfo.SetValue(_selectedProperty.SelectedObject,color, null);

                    OnValueChanged();
                }
                catch { }
            }
        }

        /// <summary>
        /// Raises the <see cref="ValueChanged">ValueChanged</see> event.
        /// </summary>
        protected void OnValueChanged()
        {
            // Reads _selectedProperty, so this must run only after Attach has set it.
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, new PropertyChangedEventArgs(_selectedProperty.MemberName));
            }
        }
	}
}
