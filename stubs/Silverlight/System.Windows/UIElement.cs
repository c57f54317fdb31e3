// Stand-in for Silverlight 5's UIElement: the element tree, routed input events, focus and layout (no rendering).
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible, OnLayoutPropertyChanged));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Effect), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityMaskProperty = DependencyProperty.Register("OpacityMask", typeof(Brush), typeof(UIElement), null);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty UseLayoutRoundingProperty = DependencyProperty.Register("UseLayoutRounding", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty CacheModeProperty = DependencyProperty.Register("CacheMode", typeof(object), typeof(UIElement), null);

        internal UIElement VisualParent;
        internal bool IsLive;
        internal Rect LayoutSlot;
        bool _measureValid, _arrangeValid;

        static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((UIElement)d).InvalidateMeasure(); }

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }
        public Projection Projection { get { return (Projection)GetValue(ProjectionProperty); } set { SetValue(ProjectionProperty, value); } }
        public Effect Effect { get { return (Effect)GetValue(EffectProperty); } set { SetValue(EffectProperty, value); } }
        public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }
        public Brush OpacityMask { get { return (Brush)GetValue(OpacityMaskProperty); } set { SetValue(OpacityMaskProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public bool UseLayoutRounding { get { return (bool)GetValue(UseLayoutRoundingProperty); } set { SetValue(UseLayoutRoundingProperty, value); } }
        public object CacheMode { get { return GetValue(CacheModeProperty); } set { SetValue(CacheModeProperty, value); } }

        // ----- tree -----
        internal virtual IEnumerable<UIElement> VisualChildren { get { yield break; } }

        internal override DependencyObject InheritanceParent { get { return VisualParent; } }

        internal void AddVisualChild(UIElement child)
        {
            if (child == null) return;
            child.VisualParent = this;
            child.OnInheritedChanged();
            if (IsLive && KeepsLive(child)) child.SetLive(true);
            InvalidateMeasure();
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child == null || child.VisualParent != this) return;
            child.VisualParent = null;
            if (child.IsLive) child.SetLive(false);
            child.OnInheritedChanged();
            InvalidateMeasure();
        }

        // Inherited values (DataContext, fonts) may have changed above this element.
        internal virtual void OnInheritedChanged()
        {
            RefreshExpressions();
            foreach (var c in new List<UIElement>(VisualChildren)) c.OnInheritedChanged();
        }

        internal void SetLive(bool live)
        {
            if (IsLive == live) return;
            IsLive = live;
            if (live) OnJoinedLiveTree(); else OnLeftLiveTree();
            foreach (var c in new List<UIElement>(VisualChildren)) if (!live || KeepsLive(c)) c.SetLive(live);
        }

        // Whether a child shares this element's place in the shown tree (a closed popup's child does not).
        internal virtual bool KeepsLive(UIElement child) { return true; }

        internal virtual void OnJoinedLiveTree() { }
        internal virtual void OnLeftLiveTree() { }

        // Position of this element's top-left corner relative to the root.
        internal Point RootOffset()
        {
            double x = 0, y = 0;
            for (var e = this; e != null; e = e.VisualParent) { x += e.LayoutSlot.X; y += e.LayoutSlot.Y; }
            return new Point(x, y);
        }

        /// <summary>
        /// The offset comes only from summing LayoutSlot positions up to the root, so
        /// RenderTransform and Projection are ignored here. Silverlight includes an element's
        /// render transforms in the transform it returns.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var a = RootOffset();
            var b = visual == null ? new Point() : visual.RootOffset();
            return new TranslateTransform { X = a.X - b.X, Y = a.Y - b.Y };
        }

        // ----- layout -----
        public Size DesiredSize { get; internal set; }
        public Size RenderSize { get; internal set; }

        internal bool IsLayoutValid { get { return _measureValid && _arrangeValid; } }

        public void InvalidateMeasure()
        {
            _measureValid = false;
            _arrangeValid = false;
            if (VisualParent != null && VisualParent._measureValid) VisualParent.InvalidateMeasure();
        }

        public void InvalidateArrange()
        {
            _arrangeValid = false;
            if (VisualParent != null && VisualParent._arrangeValid) VisualParent.InvalidateArrange();
        }

        public void UpdateLayout()
        {
            var root = this;
            while (root.VisualParent != null) root = root.VisualParent;
            Application.LayoutRoot(root);
        }

        public void Measure(Size availableSize)
        {
            if (Visibility == Visibility.Collapsed) { DesiredSize = new Size(); _measureValid = true; return; }
            DesiredSize = MeasureCore(availableSize);
            _measureValid = true;
        }

        public void Arrange(Rect finalRect)
        {
            LayoutSlot = finalRect;
            var old = RenderSize;
            if (Visibility == Visibility.Collapsed) RenderSize = new Size();
            else RenderSize = ArrangeCore(finalRect);
            _arrangeValid = true;
            if (old != RenderSize) OnRenderSizeChanged(old, RenderSize);
        }

        internal virtual Size MeasureCore(Size availableSize) { return new Size(); }
        internal virtual Size ArrangeCore(Rect finalRect) { return new Size(finalRect.Width, finalRect.Height); }
        internal virtual void OnRenderSizeChanged(Size oldSize, Size newSize) { }

        // ----- input -----
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event MouseButtonEventHandler MouseRightButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler LostMouseCapture;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal static UIElement Captured;

        /// <summary>
        /// This stub always takes capture and returns true, even while another element holds it,
        /// and it raises no LostMouseCapture on the previous holder. Silverlight returns false when
        /// another element already has capture or the left button is not pressed.
        /// </summary>
        public bool CaptureMouse() { Captured = this; return true; }
        public void ReleaseMouseCapture()
        {
            if (Captured != this) return;
            Captured = null;
            if (LostMouseCapture != null) LostMouseCapture(this, new MouseEventArgs());
        }

        internal virtual void OnClassMouseLeftButtonDown(MouseButtonEventArgs e) { }
        internal virtual void OnClassMouseLeftButtonUp(MouseButtonEventArgs e) { }
        internal virtual void OnClassMouseRightButtonUp(MouseButtonEventArgs e) { }
        internal virtual void OnClassMouseMove(MouseEventArgs e) { }
        internal virtual void OnClassMouseEnter(MouseEventArgs e) { }
        internal virtual void OnClassMouseLeave(MouseEventArgs e) { }
        internal virtual void OnClassKeyDown(KeyEventArgs e) { }
        internal virtual void OnClassKeyUp(KeyEventArgs e) { }
        internal virtual void OnClassGotFocus(RoutedEventArgs e) { }
        internal virtual void OnClassLostFocus(RoutedEventArgs e) { }

        // Raises a bubbling input event from this element up through its parents.
        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) { Bubble(e, el => { el.OnClassMouseLeftButtonDown(e); if (!e.Handled && el.MouseLeftButtonDown != null) el.MouseLeftButtonDown(el, e); }); }
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) { Bubble(e, el => { el.OnClassMouseLeftButtonUp(e); if (!e.Handled && el.MouseLeftButtonUp != null) el.MouseLeftButtonUp(el, e); }); }
        internal void RaiseMouseRightButtonUp(MouseButtonEventArgs e) { Bubble(e, el => { el.OnClassMouseRightButtonUp(e); if (!e.Handled && el.MouseRightButtonUp != null) el.MouseRightButtonUp(el, e); }); }
        internal void RaiseMouseMove(MouseEventArgs e) { Bubble(e, el => { el.OnClassMouseMove(e); if (el.MouseMove != null) el.MouseMove(el, e); }); }
        internal void RaiseKeyDown(KeyEventArgs e) { Bubble(e, el => { el.OnClassKeyDown(e); if (!e.Handled && el.KeyDown != null) el.KeyDown(el, e); }); }
        internal void RaiseKeyUp(KeyEventArgs e) { Bubble(e, el => { el.OnClassKeyUp(e); if (!e.Handled && el.KeyUp != null) el.KeyUp(el, e); }); }
        internal void RaiseGotFocus() { var e = new RoutedEventArgs(); Bubble(e, el => { el.OnClassGotFocus(e); if (el.GotFocus != null) el.GotFocus(el, e); }); }
        internal void RaiseLostFocus() { var e = new RoutedEventArgs(); Bubble(e, el => { el.OnClassLostFocus(e); if (el.LostFocus != null) el.LostFocus(el, e); }); }

        internal void RaiseMouseEnter(MouseEventArgs e) { e.OriginalSource = this; OnClassMouseEnter(e); if (MouseEnter != null) MouseEnter(this, e); }
        internal void RaiseMouseLeave(MouseEventArgs e) { e.OriginalSource = this; OnClassMouseLeave(e); if (MouseLeave != null) MouseLeave(this, e); }

        void Bubble(RoutedEventArgs e, Action<UIElement> raise)
        {
            e.OriginalSource = this;
            for (var el = this; el != null; el = el.VisualParent) raise(el);
        }
    }
}
