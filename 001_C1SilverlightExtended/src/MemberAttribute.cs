using System.ComponentModel.DataAnnotations;
#if WINRT
#endif

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Base class for Property and Method Attributes.
    /// </summary>
    public class MemberAttribute
    {
        /// <summary>
        /// Gets or sets the value to store custom information about this property or method.
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// Gets or sets the display name of the item when shown in the PropertyGrid.
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this property or method is displayed in the PropertyGrid.
        /// </summary>
        public bool Browsable
        {
            get;
            set;
        }
        /// <summary>
        /// Gets the object whose property or method is shown in the PropertyGrid.
        /// </summary>
        public object SelectedObject
        {
            get;
            internal set;
        }
        public string MemberName
        {
            get
            {
                return _memberName;
            }
            set
            {
                _memberName = value;
                if (string.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the category of the item.
        /// </summary>
        public string Category
        {
            get;
            set;
        }

        private string _memberName = null;

        internal virtual void Merge(MemberAttribute attribute)
        {
            if (attribute != null)
            {
                this.DisplayName = attribute.DisplayName;
                this.MemberName = attribute.MemberName;
                this.Browsable = attribute.Browsable;
                this.Category = attribute.Category;
                this.Tag = attribute.Tag;
            }
        }
    }
}
