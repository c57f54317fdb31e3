// Stand-in for Silverlight 5's panels and Border: Panel/UIElementCollection, Canvas, StackPanel, Grid (simple layout).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class PresentationFrameworkCollection<T> : Collection<T> { }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        readonly UIElement _owner;
        internal UIElementCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item.VisualParent != null) throw new InvalidOperationException("Element is already the child of another element.");
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Detach(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var i in items) Detach(i);
        }

        void Attach(UIElement item)
        {
            var fe = item as FrameworkElement;
            if (fe != null) fe.SetLogicalParent(_owner);
            _owner.AddVisualChild(item);
        }

        void Detach(UIElement item)
        {
            var fe = item as FrameworkElement;
            if (fe != null && fe.Parent == _owner) fe.SetLogicalParent(null);
            _owner.RemoveVisualChild(item);
        }
    }

    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);
        readonly UIElementCollection _children;

        protected Panel() { _children = new UIElementCollection(this); }
        public UIElementCollection Children { get { return _children; } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public bool IsItemsHost { get; internal set; }

        internal override IEnumerable<UIElement> VisualChildren { get { return _children; } }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { var u = d as UIElement; if (u != null && u.VisualParent != null) u.VisualParent.InvalidateArrange(); }

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var c in Children) c.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var c in Children) c.Arrange(new Rect(GetLeft(c), GetTop(c), c.DesiredSize.Width, c.DesiredSize.Height));
            return finalSize;
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool h = Orientation == Orientation.Horizontal;
            var avail = h ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity);
            double along = 0, across = 0;
            foreach (var c in Children)
            {
                c.Measure(avail);
                along += h ? c.DesiredSize.Width : c.DesiredSize.Height;
                across = Math.Max(across, h ? c.DesiredSize.Height : c.DesiredSize.Width);
            }
            return h ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool h = Orientation == Orientation.Horizontal;
            double pos = 0;
            foreach (var c in Children)
            {
                if (h) { c.Arrange(new Rect(pos, 0, c.DesiredSize.Width, finalSize.Height)); pos += c.DesiredSize.Width; }
                else { c.Arrange(new Rect(0, pos, finalSize.Width, c.DesiredSize.Height)); pos += c.DesiredSize.Height; }
            }
            return finalSize;
        }
    }

    public class RowDefinition : DependencyObject
    {
        public RowDefinition() { Height = new GridLength(1, GridUnitType.Star); MaxHeight = double.PositiveInfinity; }
        public GridLength Height { get; set; }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; }
        public double ActualHeight { get; internal set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star); MaxWidth = double.PositiveInfinity; }
        public GridLength Width { get; set; }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }
        public double ActualWidth { get; internal set; }
    }

    public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition> { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        readonly RowDefinitionCollection _rows = new RowDefinitionCollection();
        readonly ColumnDefinitionCollection _columns = new ColumnDefinitionCollection();

        public RowDefinitionCollection RowDefinitions { get { return _rows; } }
        public ColumnDefinitionCollection ColumnDefinitions { get { return _columns; } }
        public bool ShowGridLines { get; set; }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        double[] _colSizes = new double[0], _rowSizes = new double[0];

        static int Clamp(int v, int count) { return Math.Max(0, Math.Min(v, Math.Max(0, count - 1))); }

        // Pixel and Auto tracks take their size; star tracks share what is left.
        static double[] Sizes(IList<GridLength> defs, IList<double> autoSizes, double available)
        {
            var s = new double[Math.Max(1, defs.Count)];
            if (defs.Count == 0) { s[0] = double.IsInfinity(available) ? autoSizes[0] : available; return s; }
            double used = 0, stars = 0;
            for (int i = 0; i < defs.Count; i++)
            {
                // MinWidth, MaxWidth, MinHeight and MaxHeight of the definitions are never applied
                // in this stub, while Silverlight clamps each track to them.
                if (defs[i].IsAbsolute) s[i] = defs[i].Value;
                else if (defs[i].IsAuto) s[i] = autoSizes[i];
                else { stars += defs[i].Value; continue; }
                used += s[i];
            }
            for (int i = 0; i < defs.Count; i++)
                if (defs[i].IsStar) s[i] = double.IsInfinity(available) ? autoSizes[i] : Math.Max(0, available - used) * defs[i].Value / stars;
            return s;
        }

        void Compute(Size available, bool measure)
        {
            int nc = Math.Max(1, _columns.Count), nr = Math.Max(1, _rows.Count);
            var autoW = new double[nc];
            var autoH = new double[nr];
            foreach (var u in Children)
            {
                var fe = u as FrameworkElement;
                int c = fe == null ? 0 : Clamp(GetColumn(fe), nc), r = fe == null ? 0 : Clamp(GetRow(fe), nr);
                // Each child is measured with the whole grid's space rather than the size of its
                // own cells as in Silverlight, so its desired size and the Auto tracks it feeds
                // can differ from the real Grid.
                if (measure) u.Measure(available);
                // A child that spans more than one column or row adds nothing to any Auto track in
                // this stub, whereas Silverlight spreads its size over the tracks it spans.
                bool spanC = fe != null && GetColumnSpan(fe) > 1, spanR = fe != null && GetRowSpan(fe) > 1;
                if (!spanC) autoW[c] = Math.Max(autoW[c], u.DesiredSize.Width);
                if (!spanR) autoH[r] = Math.Max(autoH[r], u.DesiredSize.Height);
            }
            _colSizes = Sizes(_columns.Select(d => d.Width).ToList(), autoW, available.Width);
            _rowSizes = Sizes(_rows.Select(d => d.Height).ToList(), autoH, available.Height);
            for (int i = 0; i < _columns.Count; i++) _columns[i].ActualWidth = _colSizes[i];
            for (int i = 0; i < _rows.Count; i++) _rows[i].ActualHeight = _rowSizes[i];
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Compute(availableSize, true);
            return new Size(_colSizes.Sum(), _rowSizes.Sum());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Compute(finalSize, false);
            foreach (var u in Children)
            {
                var fe = u as FrameworkElement;
                int c = fe == null ? 0 : Clamp(GetColumn(fe), _colSizes.Length), r = fe == null ? 0 : Clamp(GetRow(fe), _rowSizes.Length);
                int cs = fe == null ? 1 : Math.Min(GetColumnSpan(fe), _colSizes.Length - c), rs = fe == null ? 1 : Math.Min(GetRowSpan(fe), _rowSizes.Length - r);
                double x = _colSizes.Take(c).Sum(), y = _rowSizes.Take(r).Sum();
                u.Arrange(new Rect(x, y, _colSizes.Skip(c).Take(cs).Sum(), _rowSizes.Skip(r).Take(rs).Sum()));
            }
            return finalSize;
        }
    }

    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, OnSingleChildChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren { get { if (Child != null) yield return Child; } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var t = BorderThickness; var p = Padding;
            double dx = t.Left + t.Right + p.Left + p.Right, dy = t.Top + t.Bottom + p.Top + p.Bottom;
            if (Child == null) return new Size(dx, dy);
            Child.Measure(new Size(Math.Max(0, availableSize.Width - dx), Math.Max(0, availableSize.Height - dy)));
            return new Size(Child.DesiredSize.Width + dx, Child.DesiredSize.Height + dy);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var t = BorderThickness; var p = Padding;
            if (Child != null) Child.Arrange(new Rect(t.Left + p.Left, t.Top + p.Top, Math.Max(0, finalSize.Width - t.Left - t.Right - p.Left - p.Right), Math.Max(0, finalSize.Height - t.Top - t.Bottom - p.Top - p.Bottom)));
            return finalSize;
        }
    }
}
