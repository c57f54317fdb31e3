// Stand-in for Silverlight 5's FrameworkElement: size properties, layout overrides, names, resources, styles,
// DataContext inheritance, bindings and the Loaded/SizeChanged/LayoutUpdated events.
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize) { PreviousSize = previousSize; NewSize = newSize; }
        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    // The names registered by one XAML load or one template instance.
    internal sealed class NameScope : Dictionary<string, object> { }

    public abstract class FrameworkElement : UIElement
    {
        /// <summary>
        /// FlowDirectionProperty below is registered with Register rather than RegisterInherited,
        /// so a child does not take its parent's FlowDirection in this stub, unlike Silverlight,
        /// where FlowDirection passes down the element tree.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnSizePropertyChanged));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnSizePropertyChanged));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, OnSizePropertyChanged));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, OnSizePropertyChanged));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, OnSizePropertyChanged));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, OnSizePropertyChanged));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness(), OnSizePropertyChanged));
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch, OnSizePropertyChanged));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch, OnSizePropertyChanged));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.RegisterInherited("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null, OnDataContextChanged));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null, OnStyleChanged));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);
        /// <summary>
        /// Nothing in this stub ever writes ActualWidthProperty or ActualHeightProperty. Only the
        /// ActualWidth and ActualHeight getters follow RenderSize. So GetValue or a binding on
        /// these properties gives the registered default, unlike Silverlight, where they report the
        /// element's laid-out size.
        /// </summary>
        public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("ActualWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty ActualHeightProperty = DependencyProperty.Register("ActualHeight", typeof(double), typeof(FrameworkElement), null);

        DependencyObject _parent;
        ResourceDictionary _resources;
        internal NameScope OwnNameScope;          // set on the root of a XAML load or template instance
        internal DependencyObject TemplatedParent; // the control whose template built this element

        static void OnSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((FrameworkElement)d).InvalidateMeasure(); }
        static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((FrameworkElement)d).OnInheritedChanged(); }
        static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.ClearStyleValues();
            var s = e.NewValue as Style;
            if (s != null) s.ApplyTo(d);
        }

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public Cursor Cursor { get { return (Cursor)GetValue(CursorProperty); } set { SetValue(CursorProperty, value); } }
        public FlowDirection FlowDirection { get { return (FlowDirection)GetValue(FlowDirectionProperty); } set { SetValue(FlowDirectionProperty, value); } }
        public double ActualWidth { get { return RenderSize.Width; } }
        public double ActualHeight { get { return RenderSize.Height; } }

        public DependencyObject Parent { get { return _parent; } }
        internal void SetLogicalParent(DependencyObject parent) { _parent = parent; }

        // Puts child in old's place as this element's one logical and visual child (Border.Child, Popup.Child ...).
        internal static void OnSingleChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (FrameworkElement)d;
            var old = e.OldValue as FrameworkElement;
            if (old != null && old.Parent == owner) old.SetLogicalParent(null);
            owner.RemoveVisualChild(e.OldValue as UIElement);
            var child = e.NewValue as FrameworkElement;
            if (child != null) child.SetLogicalParent(owner);
            owner.AddVisualChild(e.NewValue as UIElement);
        }

        internal override DependencyObject InheritanceParent { get { return VisualParent ?? _parent; } }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }
        internal bool HasResources { get { return _resources != null; } }

        // Looks a resource up on this element, its parents, then the application.
        internal object FindResource(object key)
        {
            for (DependencyObject d = this; d != null; d = (d as FrameworkElement) == null ? null : ((FrameworkElement)d).InheritanceParent)
            {
                var fe = d as FrameworkElement;
                if (fe != null && fe.HasResources && fe._resources.Contains(key)) return fe._resources[key];
            }
            var app = Application.Current;
            if (app != null && app.Resources.Contains(key)) return app.Resources[key];
            return null;
        }

        // ----- events -----
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;
        public event EventHandler<ValidationErrorEventArgs> BindingValidationError;

        internal override void OnJoinedLiveTree()
        {
            var c = this as System.Windows.Controls.Control;
            if (c != null) c.ApplyTemplate();
            Dispatcher.BeginInvoke(() => { if (IsLive && Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this }); });
        }

        internal override void OnLeftLiveTree()
        {
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
            foreach (var c in new List<UIElement>(VisualChildren))
            {
                var fe = c as FrameworkElement;
                if (fe != null) fe.RaiseLayoutUpdated();
            }
        }

        internal override void OnRenderSizeChanged(Size oldSize, Size newSize)
        {
            if (SizeChanged != null)
            {
                var args = new SizeChangedEventArgs(oldSize, newSize) { OriginalSource = this };
                Dispatcher.BeginInvoke(() => SizeChanged(this, args));
            }
        }

        // ----- names -----
        public object FindName(string name)
        {
            for (DependencyObject d = this; d != null; d = ((FrameworkElement)d).InheritanceParent as FrameworkElement)
            {
                var fe = (FrameworkElement)d;
                if (fe.OwnNameScope != null)
                {
                    object o;
                    if (fe.OwnNameScope.TryGetValue(name, out o)) return o;
                    if (fe.TemplatedParent == null) return null;
                }
            }
            return null;
        }

        // ----- bindings -----
        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            var ex = new BindingExpression(binding);
            SetExpression(dp, ex);
            return ex;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp) { return GetExpression(dp) as BindingExpression; }

        internal void RaiseBindingValidationError(ValidationErrorEventArgs e) { if (BindingValidationError != null) BindingValidationError(this, e); }

        // ----- templates -----
        public virtual void OnApplyTemplate() { }

        // ----- layout -----
        protected virtual Size MeasureOverride(Size availableSize)
        {
            var size = new Size();
            foreach (var c in VisualChildren)
            {
                c.Measure(availableSize);
                size.Width = Math.Max(size.Width, c.DesiredSize.Width);
                size.Height = Math.Max(size.Height, c.DesiredSize.Height);
            }
            return size;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (var c in VisualChildren) c.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        internal override Size MeasureCore(Size availableSize)
        {
            var m = Margin;
            double w = Width, h = Height;
            var inner = new Size(Math.Max(0, (double.IsNaN(w) ? availableSize.Width - m.Left - m.Right : w)),
                                 Math.Max(0, (double.IsNaN(h) ? availableSize.Height - m.Top - m.Bottom : h)));
            inner.Width = Math.Min(Math.Max(inner.Width, MinWidth), MaxWidth);
            inner.Height = Math.Min(Math.Max(inner.Height, MinHeight), MaxHeight);
            var desired = MeasureOverride(inner);
            if (!double.IsNaN(w)) desired.Width = w;
            if (!double.IsNaN(h)) desired.Height = h;
            desired.Width = Math.Min(Math.Max(desired.Width, MinWidth), MaxWidth);
            desired.Height = Math.Min(Math.Max(desired.Height, MinHeight), MaxHeight);
            if (double.IsInfinity(desired.Width) || double.IsNaN(desired.Width)) desired.Width = 0;
            if (double.IsInfinity(desired.Height) || double.IsNaN(desired.Height)) desired.Height = 0;
            return new Size(desired.Width + m.Left + m.Right, desired.Height + m.Top + m.Bottom);
        }

        internal override Size ArrangeCore(Rect finalRect)
        {
            var m = Margin;
            double availW = Math.Max(0, finalRect.Width - m.Left - m.Right), availH = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double dw = Math.Max(0, DesiredSize.Width - m.Left - m.Right), dh = Math.Max(0, DesiredSize.Height - m.Top - m.Bottom);
            double w = !double.IsNaN(Width) ? Width : HorizontalAlignment == HorizontalAlignment.Stretch ? Math.Max(availW, dw) : dw;
            double h = !double.IsNaN(Height) ? Height : VerticalAlignment == VerticalAlignment.Stretch ? Math.Max(availH, dh) : dh;
            w = Math.Min(Math.Max(w, MinWidth), MaxWidth);
            h = Math.Min(Math.Max(h, MinHeight), MaxHeight);
            double x = finalRect.X + m.Left, y = finalRect.Y + m.Top;
            if (HorizontalAlignment == HorizontalAlignment.Center) x += (availW - w) / 2;
            else if (HorizontalAlignment == HorizontalAlignment.Right) x += availW - w;
            if (VerticalAlignment == VerticalAlignment.Center) y += (availH - h) / 2;
            else if (VerticalAlignment == VerticalAlignment.Bottom) y += availH - h;
            LayoutSlot = new Rect(x, y, w, h);
            var size = ArrangeOverride(new Size(w, h));
            return size;
        }
    }

    public class ValidationErrorEventArgs : RoutedEventArgs
    {
        public ValidationErrorEventAction Action { get; internal set; }
        public System.Windows.Controls.ValidationError Error { get; internal set; }
        public bool Handled { get; set; }
    }

    public enum ValidationErrorEventAction { Added, Removed }
}
