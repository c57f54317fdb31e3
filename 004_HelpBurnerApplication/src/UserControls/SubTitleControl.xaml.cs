/*
 * Shows a subtitle entry whose Selected property switches the root layout and its text box
 * together between a transparent and a light grey background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls
{
    public partial class SubTitleControl : UserControl
    {
        public BaseElementHelper element;
        private bool _selected;
        private SolidColorBrush bg = new SolidColorBrush(Colors.Transparent);
        /// <summary>
        /// Opaque light grey (alpha 255, RGB 240, 240, 240), used for both elements while selected.
        /// </summary>
        private SolidColorBrush bgSelected = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
        public SubTitleControl()
        {
            InitializeComponent();
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Repainting and layout only run when the value really changes, so setting the
                // same value twice does nothing.
                if (_selected != value)
                {
                    _selected = value;
                    LayoutRoot.Background = _selected ? bgSelected : bg;
                    SubTitleTextBox.Background = _selected ? bgSelected : bg;
                    UpdateLayout();
                }
            }
        }
    }
}
