/*
 * A Button that paints a near-white opaque background while the mouse is over it and a transparent
 * one after the mouse leaves, with a DrawBackground step that runs on load and after each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HelpBurnerApplication.Controls
{
    public class ImageButton : Button
    {
        private ImageSource _imageSource;

        public ImageButton()
        {
            ApplyWatermark();
            // Handlers are wired in the constructor, so every instance gets the hover behaviour
            // without XAML setup.
            Loaded += new RoutedEventHandler(ImageButton_Loaded);
            MouseEnter += new System.Windows.Input.MouseEventHandler(ImageButton_MouseEnter);
            MouseLeave += new System.Windows.Input.MouseEventHandler(ImageButton_MouseLeave);
        }

        public void ImageButton_Loaded(Object sender, RoutedEventArgs e)
        {
            DrawBackground();
        }

        void ImageButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // An opaque near-white fill is shown while the mouse is over the button.
            this.Background = new SolidColorBrush(Color.FromArgb(255, 248, 248, 255));
            DrawBackground();
        }

        void ImageButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving resets to transparent, not to whatever Background was set before.
            this.Background = new SolidColorBrush(Colors.Transparent);
            DrawBackground();
        }

        /// <summary>
        /// A plain field-backed property, so setting it raises no change notification and does not
        /// redraw.
        /// </summary>
        public ImageSource ImageNormal
        {
            get
            {
                return _imageSource;
            }
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                }
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
        }

        private void ApplyWatermark()
        {
        }

        private void DrawBackground()
        {
        }
    }
}
