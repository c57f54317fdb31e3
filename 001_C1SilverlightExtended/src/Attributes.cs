using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Specify a type of editor for the target property.
    /// </summary>
    public class BrowsableAttribute : Attribute
    {
        /// <summary>
        /// Gets a boolean value whether the property is Browsable.
        /// </summary>
        public bool Browsable { get; private set; }

        /// <summary>
        /// Specifies the property should be made browsable.
        /// </summary>
        /// <param name="isBrowsable">Gets a boolean value whether the property is Browsable</param>
        public BrowsableAttribute(bool isBrowsable)
        {
            // Set once at construction; the private setter keeps the flag read-only to anything
            // reading the attribute.
            Browsable = isBrowsable;
        }
    }

    /// <summary>
    /// Specifies a minimum value can be set for the target property.
    /// </summary>
    public class MinimumValueAttribute : Attribute
    {
        /// <summary>
        /// Gets a minimum value to the property.
        /// </summary>
        public double MinimumValue { get; private set; }

        /// <summary>
        /// Specifies a minimum value to the property.
        /// </summary>
        /// <param name="minimumValue">The minimum value to set as a min. value to the property</param>
        public MinimumValueAttribute(double minimumValue)
        {
            // Held as a double whatever the numeric type of the marked property.
            this.MinimumValue = minimumValue;
        }
    }

    /// <summary>
    /// Specifies a maximum value can be set for the target property.
    /// </summary>
    public class MaximumValueAttribute : Attribute
    {
        /// <summary>
        /// Gets the maximum value to the property.
        /// </summary>
        public double MaximumValue { get; private set; }

        /// <summary>
        /// Specifies a maximum value to the property.
        /// </summary>
        /// <param name="maximumValue">The maximum value to set as a max. value to the property</param>
        public MaximumValueAttribute(double maximumValue)
        {
            // Held as a double like MinimumValueAttribute, so both limits are compared in the same
            // type.
            this.MaximumValue = maximumValue;
        }
    }

    /// <summary>
    /// Specify a type of editor to control the target property.
    /// </summary>
    public class EditorAttribute : Attribute
    {
        /// <summary>
        /// Gets the editor specified in EditorAttribute.
        /// </summary>
        public Type Editor { get; private set; }

        /// <summary>
        /// Gets the editor specifed in EditorAttribute as an instance of a 
        /// class implementing ITypeEditorControl.
        /// </summary>
        public ITypeEditorControl EditorInstance
        {
            // Each read builds a new editor through New rather than caching one, so callers that
            // need a single instance should keep the result.
            get
            {
                try
                { return Editor.New<ITypeEditorControl>(); }
                catch { }

                return null;
            }
        }

        /// <summary>
        /// Specifies the editor to be attached to the target property.
        /// </summary>
        /// <param name="editor"></param>
        public EditorAttribute(Type editor)
        {
            Editor = editor;
        }
    }

    /// <summary>
    /// Specify a type of editor to control the target property.
    /// </summary>
    public class PropertyBindingAttribute : Attribute
    {
        /// <summary>
        /// The value to set for the Binding property value.
        /// </summary>
        public Binding PropertyBinding { get; private set; }

        /// <summary>
        /// Specifies a binding to attach the propety to.
        /// </summary>
        /// <param name="binding">Specifies a binding to attach the propety to.</param>
        public PropertyBindingAttribute(Binding binding)
        {
            // Stored as given; a null binding is kept as null.
            PropertyBinding = binding;
        }
    }
}
