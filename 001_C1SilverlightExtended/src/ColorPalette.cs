/*
 * Holds an ordered, editable list of ColorPaletteEntry objects under a theme name, with lookup by
 * color or index, editing by index, cloning and enumeration. The static GetColorPalette serves
 * built-in palettes from a dictionary that BuildThemeTable fills once, on the first request.
 * Standard, Highlight and Office are built one entry at a time with ten colors each. Each later
 * theme is a clone of the theme built just before it, with entries 2 to 9 overwritten, so entries
 * 0 and 1 and every description come from Office. Rgb turns a packed 0xRRGGBB integer into an
 * opaque Color for these tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Windows;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents a palette of colors loaded into an Office 2007 color picker control.
    /// </summary>
    /// <remarks>
    /// A color palette is a list of named colors.
    /// </remarks>
    public sealed class ColorPalette : System.Collections.Generic.IEnumerable<ColorPaletteEntry>
    {
        /// <summary>
        /// List order is palette order: the indexer, IndexOf, Set and enumeration all use these
        /// positions, and duplicate colors are allowed.
        /// </summary>
        List<ColorPaletteEntry> _entries;
        /// <summary>
        /// Only stored and returned; no lookup in this class reads it.
        /// </summary>
        string _themeName;

        /// <summary>
        /// Shared by all callers and null until the first GetColorPalette call. It holds the
        /// built-in instances themselves, not copies.
        /// </summary>
        static Dictionary<Office2007ColorTheme, ColorPalette> _builtIns;

        /// <summary>
        /// Creates a new instance of <see cref="ColorPalette"/>.
        /// </summary>
        /// <param name="themeName">The name of the color theme.</param>
        public ColorPalette(string themeName)
        {
            // A new palette starts empty; the theme name is only stored, so any string is
            // accepted.
            _entries = new List<ColorPaletteEntry>();
            _themeName = themeName;
        }

        /// <summary>
        /// Gets or sets the theme name of this palette.
        /// </summary>
        public string ThemeName
        {
            get
            {
                return _themeName;
            }
            set
            {
                _themeName = value;
            }
        }

        /// <summary>
        /// Gets the entry with the specified index from this palette.
        /// </summary>
        public ColorPaletteEntry this[int index]
        {
            // Indexes straight into the list, so an index outside 0 to Count-1 throws
            // ArgumentOutOfRangeException.
            get { return _entries[index]; }
        }

        /// <summary>
        /// Used to determine the number of colors in this palette.
        /// </summary>
        public int Count
        {
            get
            {
                return _entries.Count;
            }
        }

        /// <summary>
        /// Determines whether this palette contains the specified color.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>A boolean value indicating whether the palette contains the color.</returns>
        public bool Contains(Color color)
        {
            // Linear scan that compares full ARGB values with Color.Equals, so a color differing
            // only in alpha does not match; an empty palette returns false.
            for (var index = 0; index < _entries.Count; index++)
            {
                if (_entries[index].Color.Equals(color))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the specified color.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The index of the color or -1 if the color is not part of the palette.</returns>
        public int IndexOf(Color color)
        {
            // Returns the first match, so later duplicates are never reported. In the GrayScale
            // palette, entries 1 and 3 are both opaque black, and IndexOf returns 1.
            for (int index = 0; index < _entries.Count; index++)
            {
                if (_entries[index].Color.Equals(color))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds a color to this palette.
        /// </summary>
        /// <param name="color">The color to add.</param>
        public void Add(Color color)
        {
            // Appends at the end, so the new entry's index equals the old Count. Its name becomes
            // the color's string form and its description is empty.
            _entries.Add(new ColorPaletteEntry(color));
        }

        /// <summary>
        /// Adds a color to this palette. 
        /// </summary>
        /// <param name="color">The color to add.</param>
        /// <param name="colorName">The name of the color.</param>
        public void Add(Color color, string colorName)
        {
            // The description is set to an empty string.
            _entries.Add(new ColorPaletteEntry(color, colorName));
        }

        /// <summary>
        /// Adds a color to the this palette.
        /// </summary>
        /// <param name="color">The color to add.</param>
        /// <param name="colorName">The name of the color.</param>
        /// <param name="description">An optional description of the color.</param>
        public void Add(Color color, string colorName, string description)
        {
            _entries.Add(new ColorPaletteEntry(color, colorName, description));
        }
        /// <summary>
        /// Sets the color of an entry in this palette. The name of the color is reset to the color's string representation.
        /// </summary>
        /// <param name="index">The zero-based index of the entry in the palette.</param>
        /// <param name="color">The new color.</param>
        public void Set(int index, Color color)
        {
            // Edits the existing entry object in place, so code holding that entry sees the new
            // color; the name is reset to the color's string form.
            _entries[index].SetColor(color);
        }

        /// <summary>
        /// Sets the color and name of an entry in this palette. 
        /// </summary>
        /// <param name="index">The zero-based index of the entry in the palette.</param>
        /// <param name="color">The new color.</param>
        /// <param name="colorName">The name of the new color.</param>
        public void Set(int index, Color color, string colorName)
        {
            // Only the color and name change and the description stays, which is how the
            // descriptions set on Office carry into every cloned theme.
            _entries[index].SetColor(color, colorName);
        }

        /// <summary>
        /// Removes all colors from this palette.
        /// </summary>
        public void Clear()
        {
            // Calling this on an instance from GetColorPalette empties that built-in palette for
            // every caller, since those instances are shared.
            _entries.Clear();
        }

        /// <summary>
        /// Clones this palette.
        /// </summary>
        /// <param name="themeName">The theme name of the new palette.</param>
        /// <returns>A <see cref="ColorPalette"/> instance.</returns>
        public ColorPalette Clone(string themeName)
        {
            // Copies each entry into a new ColorPaletteEntry, so Set on the clone leaves the
            // source unchanged. BuildThemeTable relies on this to edit each clone without altering
            // the theme before it.
            var cp = new ColorPalette(themeName);
            foreach (var entry in this._entries)
            {
                cp._entries.Add(new ColorPaletteEntry(entry.Color, entry.ColorName, entry.Description));
            }
            return cp;
        }

        /// <summary>
        /// Returns an instance of <see cref="ColorPalette"/> representing one of the built-in palettes.
        /// </summary>
        /// <param name="colorPalette">A built-in color palette.</param>
        /// <returns>An instance of <see cref="ColorPalette"/> representing the built-in color palette.</returns>
        public static ColorPalette GetColorPalette(Office2007ColorTheme colorPalette)
        {
            // The table is built on the first call only; later calls reuse it.
            if (_builtIns == null)
            {
                BuildThemeTable();
            }
            // Returns the cached instance itself, so changes made through Set, Add or Clear appear
            // in every later call; use Clone for a private copy. A theme value with no key in the
            // table throws KeyNotFoundException.
            return _builtIns[colorPalette];
        }

        /// <summary>
        /// The attribute only silences one code-analysis maintainability rule for this long table
        /// method.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505")]
        private static void BuildThemeTable()
        {
            // Each palette goes into the dictionary before its entries are added, which works
            // because the stored object is the one that gets filled afterwards.
            _builtIns = new Dictionary<Office2007ColorTheme, ColorPalette>();
            ColorPalette cp;

            // Standard and Highlight are separate lists of ten named colors with empty
            // descriptions, and no other theme derives from them.
            cp = new ColorPalette("Standard");
            _builtIns[Office2007ColorTheme.Standard] = cp;
            cp.Add(Rgb(0xC00000), "Dark Red");
            cp.Add(Rgb(0xFF0000), "Red");
            cp.Add(Rgb(0xFFC000), "Orange");
            cp.Add(Rgb(0xFFFF00), "Yellow");
            cp.Add(Rgb(0x92D050), "Light Green");
            cp.Add(Rgb(0x00B050), "Green");
            cp.Add(Rgb(0x00B0F0), "Light Blue");
            cp.Add(Rgb(0x0070C0), "Blue");
            cp.Add(Rgb(0x002060), "Dark Blue");
            cp.Add(Rgb(0x7030A0), "Purple");

            cp = new ColorPalette("Highlight");
            _builtIns[Office2007ColorTheme.Highlight] = cp;
            cp.Add(Rgb(0xFFFF00), "Yellow");
            cp.Add(Rgb(0x00FF00), "Bright Green");
            cp.Add(Rgb(0xFF00FF), "Pink");
            cp.Add(Rgb(0x0000FF), "Blue");
            cp.Add(Rgb(0xFF0000), "Red");
            cp.Add(Rgb(0x008080), "Teal");
            cp.Add(Rgb(0x008000), "Green");
            cp.Add(Rgb(0x800080), "Violet");
            cp.Add(Rgb(0x808080), "Gray-50%");
            cp.Add(Rgb(0x000000), "Black");

            // Office is the base of the clone chain: its descriptions name each entry's role and
            // pass unchanged into every theme built below it.
            cp = new ColorPalette("Office");
            _builtIns[Office2007ColorTheme.Office] = cp;
            cp.Add(Rgb(0xFFFFFF), "White", "Background 1");
            cp.Add(Rgb(0x000000), "Black", "Text 1");
            cp.Add(Rgb(0xEEECE1), "Tan", "Background 2");
            cp.Add(Rgb(0x1F497D), "Dark Blue", "Text 2");
            cp.Add(Rgb(0x4F81BD), "Blue", "Accent 1");
            cp.Add(Rgb(0xC0504D), "Red", "Accent 2");
            cp.Add(Rgb(0x9BBB59), "Olive Green", "Accent 3");
            cp.Add(Rgb(0x8064A2), "Purple", "Accent 4");
            cp.Add(Rgb(0x4BACC6), "Aqua", "Accent 5");
            cp.Add(Rgb(0xF79646), "Orange", "Accent 6");

            // From here on, each theme clones the previous one and overwrites only indices 2 to 9,
            // so indices 0 and 1 stay opaque white and black in all of them. Every Set must stay
            // within 0 to 9, the ten entries each clone has.
            cp = cp.Clone("GrayScale");
            _builtIns[Office2007ColorTheme.GrayScale] = cp;
            cp.Set(2, Rgb(0xF8F8F8), "White");
            cp.Set(3, Rgb(0x000000), "Black");
            cp.Set(4, Rgb(0xDDDDDD), "Gray-25%");
            cp.Set(5, Rgb(0xB2B2B2), "Gray-25%");
            cp.Set(6, Rgb(0x969696), "Gray-50%");
            cp.Set(7, Rgb(0x808080), "Gray-50%");
            cp.Set(8, Rgb(0x5F5F5F), "Gray-80%");
            cp.Set(9, Rgb(0x4D4D4D), "Gray-80%");

            // Clones GrayScale, not Office, so block order matters only for the entries a block
            // leaves alone, which here are 0 and 1.
            cp = cp.Clone("Apex");
            _builtIns[Office2007ColorTheme.Apex] = cp;
            cp.Set(2, Rgb(0xC9C2D1), "Lavender");
            cp.Set(3, Rgb(0x69676D), "Gray-50%");
            cp.Set(4, Rgb(0xCEB966), "Tan");
            cp.Set(5, Rgb(0x9CB084), "Olive Green");
            cp.Set(6, Rgb(0x6BB1C9), "Aqua");
            cp.Set(7, Rgb(0x6585CF), "Blue");
            cp.Set(8, Rgb(0x7E6BC9), "Lavender");
            cp.Set(9, Rgb(0xA379BB), "Lavender");

            cp = cp.Clone("Aspect");
            _builtIns[Office2007ColorTheme.Aspect] = cp;
            cp.Set(2, Rgb(0xE3DED1), "Tan");
            cp.Set(3, Rgb(0x323232), "Gray-80%");
            cp.Set(4, Rgb(0xF07F09), "Orange");
            cp.Set(5, Rgb(0x9F2936), "Red");
            cp.Set(6, Rgb(0x1B587C), "Dark Blue");
            cp.Set(7, Rgb(0x4E8542), "Dark Green");
            cp.Set(8, Rgb(0x604878), "Dark Purple");
            cp.Set(9, Rgb(0xC19859), "Tan");

            cp = cp.Clone("Civic");
            _builtIns[Office2007ColorTheme.Civic] = cp;
            cp.Set(2, Rgb(0xC5D1D7), "Ice Blue");
            cp.Set(3, Rgb(0x646B86), "Blue-Gray");
            cp.Set(4, Rgb(0xD16349), "Red");
            cp.Set(5, Rgb(0xCCB400), "Dark Yellow");
            cp.Set(6, Rgb(0x8CADAE), "Teal");
            cp.Set(7, Rgb(0x8C7B70), "Brown");
            cp.Set(8, Rgb(0x8FB08C), "Green");
            cp.Set(9, Rgb(0xD19049), "Orange");

            cp = cp.Clone("Concourse");
            _builtIns[Office2007ColorTheme.Concourse] = cp;
            cp.Set(2, Rgb(0xDEF5FA), "Light Turquoise");
            cp.Set(3, Rgb(0x464646), "Gray-80%");
            cp.Set(4, Rgb(0x2DA2BF), "Turquoise");
            cp.Set(5, Rgb(0xDA1F28), "Red");
            cp.Set(6, Rgb(0xEB641B), "Orange");
            cp.Set(7, Rgb(0x39639D), "Blue");
            cp.Set(8, Rgb(0x474B78), "Indigo");
            cp.Set(9, Rgb(0x7D3C4A), "Dark Red");
            cp = cp.Clone("Equity");
            _builtIns[Office2007ColorTheme.Equity] = cp;
            cp.Set(2, Rgb(0xE9E5DC), "Tan");
            cp.Set(3, Rgb(0x696464), "Gray-50%");
            cp.Set(4, Rgb(0xD34817), "Orange");
            cp.Set(5, Rgb(0x9B2D1F), "Dark Red");
            cp.Set(6, Rgb(0xA28E6A), "Brown");
            cp.Set(7, Rgb(0x956251), "Brown");
            cp.Set(8, Rgb(0x918485), "Gray-50%");
            cp.Set(9, Rgb(0x855D5D), "Brown");

            cp = cp.Clone("Flow");
            _builtIns[Office2007ColorTheme.Flow] = cp;
            cp.Set(2, Rgb(0xDBF5F9), "Light Turquoise");
            cp.Set(3, Rgb(0x04617B), "Dark Teal");
            cp.Set(4, Rgb(0x0F6FC6), "Blue");
            cp.Set(5, Rgb(0x009DD9), "Turquoise");
            cp.Set(6, Rgb(0x0BD0D9), "Turquoise");
            cp.Set(7, Rgb(0x10CF9B), "Bright Green");
            cp.Set(8, Rgb(0x7CCA62), "Green");
            cp.Set(9, Rgb(0xA5C249), "Lime");

            cp = cp.Clone("Foundry");
            _builtIns[Office2007ColorTheme.Foundry] = cp;
            cp.Set(2, Rgb(0xEAEBDE), "Tan");
            cp.Set(3, Rgb(0x676A55), "Olive Green");
            cp.Set(4, Rgb(0x72A376), "Green");
            cp.Set(5, Rgb(0xB0CCB0), "Light Green");
            cp.Set(6, Rgb(0xA8CDD7), "Sky Blue");
            cp.Set(7, Rgb(0xC0BEAF), "Tan");
            cp.Set(8, Rgb(0xCEC597), "Tan");
            cp.Set(9, Rgb(0xE8B7B7), "Rose");

            cp = cp.Clone("Median");
            _builtIns[Office2007ColorTheme.Median] = cp;
            cp.Set(2, Rgb(0xEBDDC3), "Tan");
            cp.Set(3, Rgb(0x775F55), "Brown");
            cp.Set(4, Rgb(0x94B6D2), "Ice Blue");
            cp.Set(5, Rgb(0xDD8047), "Orange");
            cp.Set(6, Rgb(0xA5AB81), "Olive Green");
            cp.Set(7, Rgb(0xD8B25C), "Gold");
            cp.Set(8, Rgb(0x7BA79D), "Green");
            cp.Set(9, Rgb(0x968C8C), "Gray-50%");

            cp = cp.Clone("Metro");
            _builtIns[Office2007ColorTheme.Metro] = cp;
            cp.Set(2, Rgb(0xD6ECFF), "Light Blue");
            cp.Set(3, Rgb(0x4E5B6F), "Blue-Gray");
            cp.Set(4, Rgb(0x7FD13B), "Green");
            cp.Set(5, Rgb(0xEA157A), "Pink");
            cp.Set(6, Rgb(0xFEB80A), "Gold");
            cp.Set(7, Rgb(0x00ADDC), "Turquoise");
            cp.Set(8, Rgb(0x738AC8), "Periwinkle");
            cp.Set(9, Rgb(0x1AB39F), "Teal");

            cp = cp.Clone("Module");
            _builtIns[Office2007ColorTheme.Module] = cp;
            cp.Set(2, Rgb(0xD4D4D6), "Gray-25%");
            cp.Set(3, Rgb(0x5A6378), "Blue-Gray");
            cp.Set(4, Rgb(0xF0AD00), "Gold");
            cp.Set(5, Rgb(0x60B5CC), "Aqua");
            cp.Set(6, Rgb(0xE66C7D), "Rose");
            cp.Set(7, Rgb(0x6BB76D), "Green");
            cp.Set(8, Rgb(0xE88651), "Orange");
            cp.Set(9, Rgb(0xC64847), "Red");

            cp = cp.Clone("Opulent");
            _builtIns[Office2007ColorTheme.Opulent] = cp;
            cp.Set(2, Rgb(0xF4E7ED), "Lavender");
            cp.Set(3, Rgb(0xB13F9A), "Pink");
            cp.Set(4, Rgb(0xB83D68), "Pink");
            cp.Set(5, Rgb(0xAC66BB), "Purple");
            cp.Set(6, Rgb(0xDE6C36), "Orange");
            cp.Set(7, Rgb(0xF9B639), "Gold");
            cp.Set(8, Rgb(0xCF6DA4), "Pink");
            cp.Set(9, Rgb(0xFA8D3D), "Orange");

            cp = cp.Clone("Oriel");
            _builtIns[Office2007ColorTheme.Oriel] = cp;
            cp.Set(2, Rgb(0xFFF39D), "Light Yellow");
            cp.Set(3, Rgb(0x575F6D), "Blue-Gray");
            cp.Set(4, Rgb(0xFE8637), "Orange");
            cp.Set(5, Rgb(0x7598D9), "Blue");
            cp.Set(6, Rgb(0xB32C16), "Red");
            cp.Set(7, Rgb(0xF5CD2D), "Gold");
            cp.Set(8, Rgb(0xAEBAD5), "Ice Blue");
            cp.Set(9, Rgb(0x777C84), "Gray-50%");

            cp = cp.Clone("Origin");
            _builtIns[Office2007ColorTheme.Origin] = cp;
            cp.Set(2, Rgb(0xDDE9EC), "Ice Blue");
            cp.Set(3, Rgb(0x464653), "Indigo");
            cp.Set(4, Rgb(0x727CA3), "Blue-Gray");
            cp.Set(5, Rgb(0x9FB8CD), "Ice Blue");
            cp.Set(6, Rgb(0xD2DA7A), "Lime");
            cp.Set(7, Rgb(0xFADA7A), "Light Yellow");
            cp.Set(8, Rgb(0xB88472), "Brown");
            cp.Set(9, Rgb(0x8E736A), "Brown");

            cp = cp.Clone("Paper");
            _builtIns[Office2007ColorTheme.Paper] = cp;
            cp.Set(2, Rgb(0xFEFAC9), "Light Yellow");
            cp.Set(3, Rgb(0x444D26), "Dark Green");
            cp.Set(4, Rgb(0xA5B592), "Olive Green");
            cp.Set(5, Rgb(0xF3A447), "Orange");
            cp.Set(6, Rgb(0xE7BC29), "Gold");
            cp.Set(7, Rgb(0xD092A7), "Lavender");
            cp.Set(8, Rgb(0x9C85C0), "Lavender");
            cp.Set(9, Rgb(0x809EC2), "Blue-Gray");

            cp = cp.Clone("Solstice");
            _builtIns[Office2007ColorTheme.Solstice] = cp;
            cp.Set(2, Rgb(0xE7DEC9), "Tan");
            cp.Set(3, Rgb(0x4F271C), "Brown");
            cp.Set(4, Rgb(0x3891A7), "Aqua");
            cp.Set(5, Rgb(0xFEB80A), "Gold");
            cp.Set(6, Rgb(0xC32D2E), "Red");
            cp.Set(7, Rgb(0x84AA33), "Green");
            cp.Set(8, Rgb(0x964305), "Brown");
            cp.Set(9, Rgb(0x475A8D), "Indigo");

            cp = cp.Clone("Technic");
            _builtIns[Office2007ColorTheme.Technic] = cp;
            cp.Set(2, Rgb(0xD4D2D0), "Gray-25%");
            cp.Set(3, Rgb(0x3B3B3B), "Gray-80%");
            cp.Set(4, Rgb(0x6EA0B0), "Aqua");
            cp.Set(5, Rgb(0xCCAF0A), "Gold");
            cp.Set(6, Rgb(0x8D89A4), "Lavender");
            cp.Set(7, Rgb(0x748560), "Olive Green");
            cp.Set(8, Rgb(0x9E9273), "Brown");
            cp.Set(9, Rgb(0x7E848D), "Gray-50%");

            cp = cp.Clone("Trek");
            _builtIns[Office2007ColorTheme.Trek] = cp;
            cp.Set(2, Rgb(0xFBEEC9), "Light Yellow");
            cp.Set(3, Rgb(0x4E3B30), "Brown");
            cp.Set(4, Rgb(0xF0A22E), "Orange");
            cp.Set(5, Rgb(0xA5644E), "Brown");
            cp.Set(6, Rgb(0xB58B80), "Brown");
            cp.Set(7, Rgb(0xC3986D), "Brown");
            cp.Set(8, Rgb(0xA19574), "Brown");
            cp.Set(9, Rgb(0xC17529), "Orange");

            cp = cp.Clone("Urban");
            _builtIns[Office2007ColorTheme.Urban] = cp;
            cp.Set(2, Rgb(0xDEDEDE), "Gray-25%");
            cp.Set(3, Rgb(0x424456), "Blue-Gray");
            cp.Set(4, Rgb(0x53548A), "Indigo");
            cp.Set(5, Rgb(0x438086), "Teal");
            cp.Set(6, Rgb(0xA04DA3), "Purple");
            cp.Set(7, Rgb(0xC4652D), "Orange");
            cp.Set(8, Rgb(0x8B5D3D), "Brown");
            cp.Set(9, Rgb(0x5C92B5), "Blue-Gray");

            // Verve is the last theme built; a theme added after it would start as a copy of Verve
            // and would need its own dictionary key.
            cp = cp.Clone("Verve");
            _builtIns[Office2007ColorTheme.Verve] = cp;
            cp.Set(2, Rgb(0xD2D2D2), "Gray-25%");
            cp.Set(3, Rgb(0x666666), "Gray-50%");
            cp.Set(4, Rgb(0xFF388C), "Pink");
            cp.Set(5, Rgb(0xE40059), "Pink");
            cp.Set(6, Rgb(0x9C007F), "Plum");
            cp.Set(7, Rgb(0x68007F), "Dark Purple");
            cp.Set(8, Rgb(0x005BD3), "Blue");
            cp.Set(9, Rgb(0x00349E), "Dark Blue");
        }

        /// <summary>
        /// Masks out each byte of a packed 0xRRGGBB value, so 0x123456 gives R 0x12, G 0x34 and B
        /// 0x56. Bits above the low 24 are dropped by the masks and never change the result.
        /// </summary>
        private static Color Rgb(int rgb)
        {
            // not checking for bounds (the caller has current responsibility for that) //

            var r = (byte)((rgb & 0xFF0000) >> 16);
            var g = (byte)((rgb & 0x00FF00) >> 8);
            var b = (byte)(rgb & 0x0000FF);

            // Alpha is always 0xFF, so Contains and IndexOf match these table colors only against
            // opaque colors.
            return Color.FromArgb(0xFF, r, g, b);
        }

        #region Implementing IEnumerable<ColorPaletteEntry>

        /// <summary>
        /// Both enumerators come straight from the internal list, so Add or Clear during a foreach
        /// over the palette throws InvalidOperationException on the next step. Set does not,
        /// because it edits entries in place.
        /// </summary>
        IEnumerator<ColorPaletteEntry> IEnumerable<ColorPaletteEntry>.GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        /// <summary>
        /// Non-generic form that IEnumerable requires; it returns the same list enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        #endregion
    }
}
