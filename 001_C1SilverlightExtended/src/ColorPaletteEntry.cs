using System.Windows.Media;
using System.Windows;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents a named color in a ColorPalette.
    /// </summary>
    public class ColorPaletteEntry
    {
        /// <summary>
        /// Entries are created only inside this assembly. Color and name are changed together, and
        /// only through SetColor.
        /// </summary>
        private Color _color;
        private string _colorName;
        private string _description;

        /// <summary>
        /// Gets the value of this <see cref="ColorPaletteEntry"/>.
        /// </summary>
        public Color Color
        {
            get
            {
                return _color;
            }
        }

        /// <summary>
        /// Gets the name of this <see cref="ColorPaletteEntry"/>.
        /// </summary>
        public string ColorName
        {
            get
            {
                return _colorName;
            }
        }

        /// <summary>
        /// Gets or sets an optional description of the color. The description is usually used as a tooltip.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        internal ColorPaletteEntry(Color color)
        {
            this._color = color;
            // With no name given, the name is Color.ToString(), the "#AARRGGBB" form, for example
            // "#FF1F497D".
            this._colorName = this._color.ToString();
            // Description defaults to an empty string rather than null.
            this._description = string.Empty;
        }

        /// <summary>
        /// The two-argument form passes an empty description.
        /// </summary>
        internal ColorPaletteEntry(Color color, string colorName) : this(color, colorName, string.Empty) { }
        internal ColorPaletteEntry(Color color, string colorName, string description)
        {
            this._color = color;
            this._colorName = colorName;
            this._description = description;
        }

        /// <summary>
        /// Sets the color and uses the color's string representation as its name.
        /// </summary>
        /// <param name="color">The new color.</param>
        public void SetColor(Color color)
        {
            // Description is left as it was. Only the color and the name change.
            this._color = color;
            this._colorName = this._color.ToString();
        }

        /// <summary>
        /// Sets the color and the color names. 
        /// </summary>
        /// <param name="color">The new color.</param>
        /// <param name="colorName">The name of the new color.</param>
        public void SetColor(Color color, string colorName)
        {
            this._color = color;
            this._colorName = colorName;
        }
    }
}
