// Stand-in for Silverlight 5's buttons: ButtonBase (Click on mouse up), Button, HyperlinkButton, ToggleButton, CheckBox, RadioButton.
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);

        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        public bool IsPressed { get; private set; }

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            var cmd = Command;
            // CanExecute is asked only at the moment of the click. Silverlight also disables the
            // button while CanExecute is false and listens to CanExecuteChanged, which this stub
            // does not.
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            IsPressed = true;
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            bool pressed = IsPressed;
            IsPressed = false;
            e.Handled = true;
            // Any release after a press clicks, wherever the pointer is. Silverlight clicks only
            // when the button is released over itself.
            if (pressed) OnClick();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Both keys click on key down here. In Silverlight, Space clicks only when it is
            // released.
            if (e.Key == Key.Enter || e.Key == Key.Space) { e.Handled = true; OnClick(); }
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (ToggleButton)d;
            var v = (bool?)e.NewValue;
            var args = new RoutedEventArgs { OriginalSource = t };
            if (v == true) t.OnChecked(args);
            else if (v == false) t.OnUnchecked(args);
        }

        protected virtual void OnChecked(RoutedEventArgs e) { if (Checked != null) Checked(this, e); }
        protected virtual void OnUnchecked(RoutedEventArgs e) { if (Unchecked != null) Unchecked(this, e); }

        protected internal virtual void OnToggle()
        {
            IsChecked = IsChecked != true;
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValueChanged));
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(RangeBase), new PropertyMetadata(0.1));
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        /// <summary>
        /// Only this setter clamps, and only to the limits as they stand now. Silverlight also
        /// coerces Value when ValueProperty is set through SetValue or when Minimum or Maximum
        /// later moves past it, and this stub does neither.
        /// </summary>
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); } }
        public double SmallChange { get { return (double)GetValue(SmallChangeProperty); } set { SetValue(SmallChangeProperty, value); } }
        public double LargeChange { get { return (double)GetValue(LargeChangeProperty); } set { SetValue(LargeChangeProperty, value); } }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var r = (RangeBase)d;
            r.OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            if (ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
        }
    }

    public sealed class ScrollBar : RangeBase
    {
        public Orientation Orientation { get; set; }
        public double ViewportSize { get; set; }
        /// <summary>
        /// This stub never raises Scroll. Orientation and ViewportSize are plain properties here,
        /// not dependency properties.
        /// </summary>
        public event ScrollEventHandler Scroll;
    }

    public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);
    public sealed class ScrollEventArgs : RoutedEventArgs
    {
        public double NewValue { get; internal set; }
    }

    public class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null, OnSingleChildChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        // Popups open now, for the host's lookups and layout.
        internal static readonly System.Collections.Generic.List<Popup> Open = new System.Collections.Generic.List<Popup>();

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        public event EventHandler Opened;
        public event EventHandler Closed;

        // The child is part of the shown tree only while the popup is open.
        internal override System.Collections.Generic.IEnumerable<UIElement> VisualChildren { get { if (Child != null) yield return Child; } }

        internal override bool KeepsLive(UIElement child) { return IsOpen; }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (Popup)d;
            if ((bool)e.NewValue)
            {
                if (!Open.Contains(p)) Open.Add(p);
                if (p.Child != null) p.Child.SetLive(true);
                if (p.Opened != null) p.Opened(p, EventArgs.Empty);
            }
            else
            {
                Open.Remove(p);
                if (p.Child != null) p.Child.SetLive(false);
                if (p.Closed != null) p.Closed(p, EventArgs.Empty);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Child != null) Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Child != null) Child.Arrange(new Rect(HorizontalOffset, VerticalOffset, Child.DesiredSize.Width, Child.DesiredSize.Height));
            return finalSize;
        }
    }
}

namespace System.Windows
{
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null) System.Windows.Browser.HtmlPage.Window.Navigate(NavigateUri, TargetName);
        }
    }

    public class CheckBox : ToggleButton { }
}
