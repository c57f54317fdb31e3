using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HelpBurnerApplication.Controls
{
    /// <summary>
    /// A text box that shows WatermarkText, greyed, while it holds nothing. Focus clears the
    /// watermark and leaving the box empty puts it back. Empty counts the watermark as no text.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        private string _watermarkText = "";
        private Brush _watermarkForeground = new SolidColorBrush(Colors.LightGray);
        private Brush _standardForeground = new SolidColorBrush(Colors.Black);

        public WatermarkTextBox()
        {
            Loaded += new RoutedEventHandler(WatermarkTextBox_Loaded);
        }

        public void WatermarkTextBox_Loaded(Object sender, RoutedEventArgs e)
        {
            ApplyWatermark();
        }

        public string WatermarkText
        {
            get { return _watermarkText; }
            set { _watermarkText = value ?? ""; }
        }

        public bool Empty
        {
            get { return Text == "" || Text == WatermarkText; }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (Text == WatermarkText)
            {
                Text = "";
            }
            Foreground = _standardForeground;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            ApplyWatermark();
        }

        /// <summary>
        /// Shows the watermark when the box is empty or still shows it; other text keeps the
        /// standard foreground.
        /// </summary>
        public void ApplyWatermark()
        {
            if (Empty)
            {
                Text = WatermarkText;
                Foreground = _watermarkForeground;
            }
            else
            {
                Foreground = _standardForeground;
            }
        }
    }
}
