using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The base of every element of a <see cref="C1Document"/>. Enumerating an element gives its
    /// children in order.
    /// </summary>
    /// <remarks>
    /// <see cref="Style"/> holds the values set on the element itself. The property getters return
    /// the effective value: the element's own, else (for the inherited properties) the nearest
    /// parent's, else the default. Background, BorderBrush, Margin and Padding are not inherited.
    /// </remarks>
    public abstract class C1TextElement : IEnumerable<C1TextElement>
    {
        static readonly FontFamily DefaultFontFamily = new FontFamily("Portable User Interface");
        static readonly Brush DefaultForeground = new SolidColorBrush(Colors.Black);

        Dictionary<string, object> _style = new Dictionary<string, object>();

        /// <summary>
        /// The element whose collection holds this one, or null.
        /// </summary>
        public C1TextElement Parent { get; internal set; }

        /// <summary>
        /// The values set on this element itself, keyed by property name.
        /// </summary>
        public Dictionary<string, object> Style
        {
            get { return _style; }
        }

        /// <summary>
        /// Returns the ancestors of this element, the outermost first and the parent last.
        /// </summary>
        public IEnumerable<C1TextElement> GetParents()
        {
            var parents = new List<C1TextElement>();
            for (var p = Parent; p != null; p = p.Parent)
            {
                parents.Insert(0, p);
            }
            return parents;
        }

        internal virtual IEnumerable<C1TextElement> Children
        {
            get { return new C1TextElement[0]; }
        }

        public IEnumerator<C1TextElement> GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region ** style properties

        // 16 pixels is 12 points, the size RtfFilter gives text that has no \fs.
        public double FontSize
        {
            get { return (double)GetValue("FontSize", true, 16.0); }
            set { _style["FontSize"] = value; }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue("FontFamily", true, DefaultFontFamily); }
            set { _style["FontFamily"] = value; }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue("FontWeight", true, FontWeights.Normal); }
            set { _style["FontWeight"] = value; }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue("FontStyle", true, FontStyles.Normal); }
            set { _style["FontStyle"] = value; }
        }

        public C1TextDecorationCollection TextDecorations
        {
            get { return (C1TextDecorationCollection)GetValue("TextDecorations", true, null); }
            set { _style["TextDecorations"] = value; }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue("Foreground", true, DefaultForeground); }
            set { _style["Foreground"] = value; }
        }

        public Brush Background
        {
            get { return (Brush)GetValue("Background", false, null); }
            set { _style["Background"] = value; }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue("BorderBrush", false, null); }
            set { _style["BorderBrush"] = value; }
        }

        public C1TextAlignment TextAlignment
        {
            get { return (C1TextAlignment)GetValue("TextAlignment", true, C1TextAlignment.Left); }
            set { _style["TextAlignment"] = value; }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue("Margin", false, new Thickness()); }
            set { _style["Margin"] = value; }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue("Padding", false, new Thickness()); }
            set { _style["Padding"] = value; }
        }

        /// <summary>
        /// The line height as a multiple of single spacing.
        /// </summary>
        public double LineHeight
        {
            get { return (double)GetValue("LineHeight", true, 1.0); }
            set { _style["LineHeight"] = value; }
        }

        object GetValue(string key, bool inherited, object defaultValue)
        {
            for (var e = this; e != null; e = inherited ? e.Parent : null)
            {
                object value;
                if (e._style.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            return defaultValue;
        }

        #endregion
    }
}
