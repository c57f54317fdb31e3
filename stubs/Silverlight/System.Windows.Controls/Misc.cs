// Stand-in for Silverlight 5's Image, ScrollViewer and Viewbox.
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null, OnSourceChanged));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));
        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
        /// <summary>
        /// Neither event is ever raised in this stub, whereas Silverlight raises ImageOpened once
        /// the source has loaded and ImageFailed when it cannot be loaded.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<RoutedEventArgs> ImageOpened;

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((Image)d).InvalidateMeasure(); }

        protected override Size MeasureOverride(Size availableSize)
        {
            var b = Source as BitmapSource;
            if (b == null) return new Size();
            double w = b.PixelWidth, h = b.PixelHeight;
            if (Stretch != Stretch.None && w > 0 && h > 0)
            {
                double s = Math.Min(double.IsInfinity(availableSize.Width) ? double.MaxValue : availableSize.Width / w, double.IsInfinity(availableSize.Height) ? double.MaxValue : availableSize.Height / h);
                if (s != double.MaxValue) { w *= s; h *= s; }
            }
            return new Size(w, h);
        }
    }

    public sealed class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty); }
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value) { element.SetValue(VerticalScrollBarVisibilityProperty, value); }
        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty); }
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value) { element.SetValue(HorizontalScrollBarVisibilityProperty, value); }

        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// No scroll bars are shown or take room in this stub, so the viewport is the whole
        /// ActualWidth and ActualHeight; in Silverlight a visible scroll bar narrows the viewport.
        /// </summary>
        public double ViewportWidth { get { return ActualWidth; } }
        public double ViewportHeight { get { return ActualHeight; } }
        public double ExtentWidth { get { var u = Content as UIElement; return u == null ? 0 : u.DesiredSize.Width; } }
        public double ExtentHeight { get { var u = Content as UIElement; return u == null ? 0 : u.DesiredSize.Height; } }
        public double ScrollableWidth { get { return Math.Max(0, ExtentWidth - ViewportWidth); } }
        public double ScrollableHeight { get { return Math.Max(0, ExtentHeight - ViewportHeight); } }

        public void ScrollToVerticalOffset(double offset) { VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight)); InvalidateArrange(); }
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = Math.Max(0, Math.Min(offset, ScrollableWidth)); InvalidateArrange(); }

        protected override Size MeasureOverride(Size availableSize)
        {
            var u = Content as UIElement;
            if (u == null) return new Size();
            u.Measure(new Size(HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Width : double.PositiveInfinity,
                               VerticalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Height : double.PositiveInfinity));
            return new Size(Math.Min(u.DesiredSize.Width, availableSize.Width), Math.Min(u.DesiredSize.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var u = Content as UIElement;
            if (u != null) u.Arrange(new Rect(-HorizontalOffset, -VerticalOffset, Math.Max(finalSize.Width, u.DesiredSize.Width), Math.Max(finalSize.Height, u.DesiredSize.Height)));
            return finalSize;
        }
    }

    /// <summary>
    /// This stub never scales its child: it has no measure or arrange of its own, and nothing reads
    /// Stretch or StretchDirection, unlike Silverlight's Viewbox, which scales its child to fit.
    /// </summary>
    public sealed class Viewbox : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Viewbox), new PropertyMetadata(null, OnSingleChildChanged));
        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Stretch Stretch { get; set; }
        public StretchDirection StretchDirection { get; set; }
        internal override IEnumerable<UIElement> VisualChildren { get { if (Child != null) yield return Child; } }
    }
}

namespace System.Windows
{
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }
}
