using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.Windows.Data;
#if WINRT
using Format = C1.Silverlight.FormatAttribute;
using WPFAttribute = System.Attribute;
using StandardValuesSelection = C1.Silverlight.StandardValuesSelectionAttribute;
using System.ComponentModel.Internal;
#else
using System.Windows.Markup;
#endif

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// PropertyAttribute, can be used to add property attributes dynamically.
    /// </summary>
    public class PropertyAttribute : MemberAttribute
    {
        /// <summary>
        /// Gets or sets the order this item is shown in the PropertyGrid.
        /// </summary>
        public int DisplayIndex
        {
            get;
            set;
        }

        /// <summary>
        /// The minimum value allowed when setting the value for a numeric type.
        /// </summary>
        public double MinimumValue
        {
            get;
            set;
        }

        /// <summary>
        /// The maximum value allowed when setting the value for a numeric type.
        /// </summary>
        public double MaximumValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public object DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// The editor associated with this attribute.
        /// </summary>
        public ITypeEditorControl Editor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the property binding used in the property grid.
        /// </summary>
        public System.Windows.Data.Binding PropertyBinding
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the display format.
        /// </summary>
        public string Format
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the item description.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the editor is read only.
        /// </summary>
        public bool ReadOnly
        {
            get;
            set;
        }

        public PropertyInfo PropertyInfo
        {
            get
            {
                return SelectedObject == null ? null : SelectedObject.GetType().GetProperty(MemberName);
            }
        }

        public PropertyAttribute()
        {
            this.MinimumValue = double.NaN;
            this.MaximumValue = double.NaN;
            this.Browsable = true;
        }

        internal PropertyAttribute(object selectedObject, PropertyInfo info)
            :this()
        {
            if (info != null)
            {
                SelectedObject = selectedObject;
                MemberName = info.Name;
                SetAttributes();
            }
        }

        internal override void Merge(MemberAttribute attribute)
        {
            base.Merge(attribute);
            PropertyAttribute attr = attribute as PropertyAttribute;
            if (attr != null)
            {
                this.MinimumValue = attr.MinimumValue;
                this.MaximumValue = attr.MaximumValue;
                this.DefaultValue = attr.DefaultValue;
                this.DisplayIndex = attr.DisplayIndex;
                this.Editor = attr.Editor;
                this.PropertyBinding = attr.PropertyBinding;
                this.Format = attr.Format;
                this.Description = attr.Description;
                this.ReadOnly = attr.ReadOnly;
            }
        }

        private void SetAttributes()
        {
            if (this.GetAttribute<DisplayAttribute>() != null && this.GetAttribute<DisplayAttribute>().GetName() != null)
            {
                DisplayName = this.GetAttribute<DisplayAttribute>().GetName();
            }
            if (this.GetAttribute<DefaultValueAttribute>() != null)
            {
                DefaultValue = this.GetAttribute<DefaultValueAttribute>().Value;
            }
            if (GetAttribute<EditorAttribute>() != null)
            {
                var result = GetAttribute<EditorAttribute>().EditorInstance;
                if (result != null)
                {
                    Editor = result;
                }
            }
            if (GetAttribute<MaximumValueAttribute>() != null)
            {
                MaximumValue = GetAttribute<MaximumValueAttribute>().MaximumValue;
            }
            if (GetAttribute<MinimumValueAttribute>() != null)
            {
                MinimumValue = GetAttribute<MinimumValueAttribute>().MinimumValue;
            }
            if (GetAttribute<BrowsableAttribute>() != null)
            {
                Browsable = GetAttribute<BrowsableAttribute>().Browsable;
            }
            if (GetAttribute<CategoryAttribute>() != null)
            {
                Category = GetAttribute<CategoryAttribute>().Category;
            }
            if (GetAttribute<DisplayAttribute>() != null)
            {
                DisplayIndex = GetAttribute<DisplayAttribute>().GetOrder() ?? -1;
            }
            if (GetAttribute<PropertyBindingAttribute>() != null)
            {
                PropertyBinding = GetAttribute<PropertyBindingAttribute>().PropertyBinding;
            }
            if (GetAttribute<DisplayFormatAttribute>() != null)
            {
                Format = GetAttribute<DisplayFormatAttribute>().DataFormatString;
            }
            if (GetAttribute<DisplayAttribute>() != null)
            {
                Description = GetAttribute<DisplayAttribute>().GetDescription();
            }
            if (GetAttribute<ReadOnlyAttribute>() != null)
            {
                ReadOnly = GetAttribute<ReadOnlyAttribute>().IsReadOnly; 
            }
        }

        private T GetAttribute<T>()
        {
            if (PropertyInfo != null)
            {
#if WINRT
                object[] result = PropertyInfo.GetCustomAttributes(typeof(T), true).ToArray();
#else
                object[] result = PropertyInfo.GetCustomAttributes(typeof(T), true);
#endif
                if (result.Length > 0)
                {
                    return (T)result[0];
                }
            }
            return default(T);
        }
    }
}
