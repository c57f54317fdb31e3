// Stand-in for Silverlight 5's Control, ContentControl, ContentPresenter and UserControl: templates applied from
// styles (a part's themes/generic.xaml for DefaultStyleKey), GetTemplateChild, focus and the On* input overrides.
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Builds a control's visuals once per ApplyTemplate call. The default style is looked up only
    /// when neither Style nor a local Template is set. The template's root becomes the only visual
    /// child, its names back GetTemplateChild, and a later Template change rebuilds it.
    /// ContentControl and ContentPresenter show content directly or through a DataTemplate. Button,
    /// key and right-button input reaches the protected On* overrides only while IsEnabled, and
    /// FocusManager keeps one focused element in a static field.
    /// </summary>
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null, OnTemplateChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.RegisterInherited("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.RegisterInherited("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.RegisterInherited("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.RegisterInherited("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.RegisterInherited("FontStyle", typeof(FontStyle), typeof(Control), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.RegisterInherited("FontStretch", typeof(FontStretch), typeof(Control), new PropertyMetadata(FontStretches.Normal));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, OnIsEnabledChanged));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register("DefaultStyleKey", typeof(object), typeof(Control), null);

        UIElement _templateRoot;
        NameScope _templateNames;
        bool _templateApplied;

        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public FontStretch FontStretch { get { return (FontStretch)GetValue(FontStretchProperty); } set { SetValue(FontStretchProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
        public int TabIndex { get { return (int)GetValue(TabIndexProperty); } set { SetValue(TabIndexProperty, value); } }
        protected object DefaultStyleKey { get { return GetValue(DefaultStyleKeyProperty); } set { SetValue(DefaultStyleKeyProperty, value); } }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (Control)d;
            if (c.IsEnabledChanged != null) c.IsEnabledChanged(c, e);
        }

        static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (Control)d;
            if (!c._templateApplied) return;
            c.RemoveTemplate();
            c.ApplyTemplate();
        }

        internal UIElement TemplateRoot { get { return _templateRoot; } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (_templateRoot != null) yield return _templateRoot; }
        }

        void RemoveTemplate()
        {
            if (_templateRoot != null) RemoveVisualChild(_templateRoot);
            _templateRoot = null;
            _templateNames = null;
            _templateApplied = false;
        }

        public bool ApplyTemplate()
        {
            if (_templateApplied) return false;
            if (Style == null && DefaultStyleKey != null && !HasLocalValue(TemplateProperty))
            {
                var style = Markup.XamlLoader.GetDefaultStyle(DefaultStyleKey);
                if (style != null) style.ApplyTo(this);
            }
            _templateApplied = true; // after the default style, whose Template setter must not apply a template of its own
            var template = Template;
            if (template == null)
            {
                OnNoTemplate();
                // A built-in control always has a template in Silverlight; the stand-in draws none but still tells a
                // control styled as one (DefaultStyleKey = typeof(TextBox)).
                if (DefaultStyleKey is Type && ((Type)DefaultStyleKey).Assembly == typeof(Control).Assembly) OnApplyTemplate();
                return false;
            }
            var root = template.Build(this);
            if (root == null) return false;
            _templateNames = root.OwnNameScope ?? new NameScope();
            _templateRoot = root;
            AddVisualChild(root);
            OnApplyTemplate();
            OnTemplateApplied();
            return true;
        }

        // Hooks for controls that show their content themselves when they have no template.
        internal virtual void OnNoTemplate() { }
        internal virtual void OnTemplateApplied() { }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object o;
            return _templateNames != null && _templateNames.TryGetValue(childName, out o) ? o as DependencyObject : null;
        }

        // ----- focus -----
        public bool Focus()
        {
            // Silverlight's Focus also refuses a control whose IsTabStop is false or that is not
            // in a live visual tree; this stub checks only IsEnabled and Visibility.
            if (!IsEnabled || Visibility != Visibility.Visible) return false;
            FocusManager.SetFocus(this);
            return true;
        }

        // ----- input overrides -----
        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }

        internal override void OnClassMouseLeftButtonDown(MouseButtonEventArgs e) { if (IsEnabled) OnMouseLeftButtonDown(e); }
        internal override void OnClassMouseLeftButtonUp(MouseButtonEventArgs e) { if (IsEnabled) OnMouseLeftButtonUp(e); }
        internal override void OnClassMouseRightButtonUp(MouseButtonEventArgs e) { if (IsEnabled) OnMouseRightButtonUp(e); }
        internal override void OnClassMouseMove(MouseEventArgs e) { OnMouseMove(e); }
        internal override void OnClassMouseEnter(MouseEventArgs e) { OnMouseEnter(e); }
        internal override void OnClassMouseLeave(MouseEventArgs e) { OnMouseLeave(e); }
        internal override void OnClassKeyDown(KeyEventArgs e) { if (IsEnabled) OnKeyDown(e); }
        internal override void OnClassKeyUp(KeyEventArgs e) { if (IsEnabled) OnKeyUp(e); }
        internal override void OnClassGotFocus(RoutedEventArgs e) { OnGotFocus(e); }
        internal override void OnClassLostFocus(RoutedEventArgs e) { OnLostFocus(e); }
    }

    public sealed class FocusManager
    {
        static object _focused;
        public static object GetFocusedElement() { return _focused; }

        internal static void SetFocus(UIElement element)
        {
            if (_focused == element) return;
            var old = _focused as UIElement;
            _focused = element;
            if (old != null) old.RaiseLostFocus();
            if (element != null) element.RaiseGotFocus();
        }

        internal static void Reset() { _focused = null; }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        internal ContentPresenter Presenter; // the ContentPresenter of this control's template, if any
        UIElement _shown; // without a template: the content, or its ContentTemplate's element when it is no element

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ContentControl)d;
            var oldElement = e.OldValue as FrameworkElement;
            if (oldElement != null && oldElement.Parent == c) oldElement.SetLogicalParent(null);
            var newElement = e.NewValue as FrameworkElement;
            if (newElement != null) newElement.SetLogicalParent(c);
            if (c.TemplateRoot == null)
            {
                c.RemoveVisualChild(c._shown);
                c._shown = e.NewValue as UIElement;
                // Without a template, content that is not an element and has no ContentTemplate is
                // not shown at all here, whereas Silverlight's built-in ContentControl template
                // shows it as text through a ContentPresenter.
                if (c._shown == null && e.NewValue != null && c.ContentTemplate != null)
                {
                    var fe = c.ContentTemplate.LoadContent() as FrameworkElement;
                    if (fe != null) fe.DataContext = e.NewValue;
                    c._shown = fe;
                }
                c.AddVisualChild(c._shown);
            }
            else if (c.Presenter != null) c.Presenter.Refresh();
            c.OnContentChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (TemplateRoot != null) yield return TemplateRoot;
                else if (_shown != null) yield return _shown;
            }
        }

        internal override void OnTemplateApplied()
        {
            RemoveVisualChild(_shown);
            if (Presenter != null) Presenter.Refresh();
        }
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, OnChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, OnChanged));

        UIElement _child;

        public ContentPresenter()
        {
            var owner = Markup.XamlLoader.CurrentTemplatedParent as ContentControl;
            if (owner != null) { owner.Presenter = this; TemplatedParent = owner; }
        }

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ContentPresenter)d).Refresh(); }

        internal override IEnumerable<UIElement> VisualChildren { get { if (_child != null) yield return _child; } }

        // Shows the presenter's content, or its templated parent's content when none is set here.
        internal void Refresh()
        {
            var owner = TemplatedParent as ContentControl;
            object content = HasLocalValue(ContentProperty) || GetExpression(ContentProperty) != null || owner == null ? Content : owner.Content;
            var template = ContentTemplate ?? (owner != null ? owner.ContentTemplate : null);
            if (_child != null) { RemoveVisualChild(_child); _child = null; }
            UIElement child = content as UIElement;
            if (child == null && template != null)
            {
                var fe = template.LoadContent() as FrameworkElement;
                if (fe != null) fe.DataContext = content;
                child = fe;
            }
            else if (child == null && content != null)
            {
                child = new TextBlock { Text = content.ToString() };
            }
            if (child != null && child.VisualParent != null) child.VisualParent.RemoveVisualChild(child);
            _child = child;
            AddVisualChild(child);
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, OnSingleChildChanged));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren { get { if (Content != null) yield return Content; } }
    }
}
