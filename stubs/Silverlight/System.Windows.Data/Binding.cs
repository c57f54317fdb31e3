// Stand-in for Silverlight 5's data binding (System.Windows.Data): Binding, BindingExpression, converters.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default, Explicit, PropertyChanged }
    /// <summary>
    /// There is no FindAncestor mode, and RelativeSource has no AncestorType or AncestorLevel,
    /// although Silverlight 5 offers them for binding to an ancestor.
    /// </summary>
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

}

namespace System.Windows
{
    // Silverlight keeps PropertyPath in System.Windows (storyboards use it too).
    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public PropertyPath(object parameter) { Path = parameter is DependencyProperty dp ? dp.Name : Convert.ToString(parameter, CultureInfo.InvariantCulture); DependencyProperty = parameter as DependencyProperty; }
        public string Path { get; private set; }
        internal DependencyProperty DependencyProperty;
    }
}

namespace System.Windows.Data
{

    public class Binding
    {
        public Binding() { Mode = BindingMode.OneWay; }
        public Binding(string path) : this() { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        public bool ValidatesOnExceptions { get; set; }
        /// <summary>
        /// ValidatesOnDataErrors and ValidatesOnNotifyDataErrors are only stored and never read, so
        /// IDataErrorInfo and INotifyDataErrorInfo errors are not reported, unlike in Silverlight
        /// 5.
        /// </summary>
        public bool ValidatesOnDataErrors { get; set; }
        public bool ValidatesOnNotifyDataErrors { get; set; }
        public bool NotifyOnValidationError { get; set; }
        public bool BindsDirectlyToSource { get; set; }
    }

    public class BindingExpressionBase : Expression
    {
        internal override void Attach(DependencyObject target, DependencyProperty dp) { }
        internal override void Detach() { }
    }

    // Resolves the binding's source, follows its path (watching INotifyPropertyChanged and dependency
    // properties on the way) and pushes values to the target; TwoWay pushes target changes back.
    public sealed class BindingExpression : BindingExpressionBase
    {
        DependencyObject _target;
        DependencyProperty _dp;
        object _leafOwner;
        string _leafName;
        readonly System.Collections.Generic.List<Action> _unhook = new System.Collections.Generic.List<Action>();
        bool _updating;

        internal BindingExpression(Binding binding) { ParentBinding = binding; }
        public Binding ParentBinding { get; private set; }
        public object DataItem { get; private set; }

        internal override void Attach(DependencyObject target, DependencyProperty dp) { _target = target; _dp = dp; Refresh(); }
        internal override void Detach() { Unhook(); _target = null; }

        void Unhook() { foreach (var a in _unhook) a(); _unhook.Clear(); }

        object ResolveSource()
        {
            var b = ParentBinding;
            if (b.Source != null) return b.Source;
            var fe = _target as FrameworkElement;
            if (b.ElementName != null) return fe == null ? null : fe.FindName(b.ElementName);
            if (b.RelativeSource != null)
                return b.RelativeSource.Mode == RelativeSourceMode.Self ? (object)_target : fe == null ? null : fe.TemplatedParent;
            if (fe != null)
            {
                // a binding on DataContext itself reads the parent's DataContext
                if (_dp == FrameworkElement.DataContextProperty) { var p = fe.InheritanceParent; return p == null ? null : p.GetValue(FrameworkElement.DataContextProperty); }
                return fe.DataContext;
            }
            return null;
        }

        internal override void Refresh()
        {
            if (_target == null) return;
            Unhook();
            var source = ResolveSource();
            DataItem = source;
            var path = ParentBinding.Path == null ? "" : ParentBinding.Path.Path ?? "";
            object value = source;
            _leafOwner = null; _leafName = null;
            bool ok = source != null;
            // Steps are plain property names split at dots. An indexer step such as Items[0],
            // which Silverlight follows, is looked up here as a property named "Items[0]". That
            // lookup fails, so the step yields the FallbackValue, or null when none is set.
            var parts = path.Length == 0 ? new string[0] : path.Split('.');
            for (int i = 0; i < parts.Length && ok; i++)
            {
                var name = parts[i].Trim('(', ')');
                var owner = value;
                Watch(owner, name);
                _leafOwner = owner; _leafName = name;
                ok = TryGet(owner, name, out value);
            }
            if (!ok) value = ParentBinding.FallbackValue ?? (source == null && parts.Length > 0 ? DependencyProperty.UnsetValue : null);
            if (value == DependencyProperty.UnsetValue) { return; }
            if (value == null && ParentBinding.TargetNullValue != null) value = ParentBinding.TargetNullValue;
            if (ParentBinding.Converter != null) value = ParentBinding.Converter.Convert(value, _dp.PropertyType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
            else if (ParentBinding.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, ParentBinding.StringFormat.Contains("{") ? ParentBinding.StringFormat : "{0:" + ParentBinding.StringFormat + "}", value);
            value = Markup.TypeConverterHelper.ConvertTo(value, _dp.PropertyType);
            _updating = true;
            try { _target.SetValueFromExpression(_dp, value); }
            finally { _updating = false; }
        }

        void Watch(object owner, string name)
        {
            var npc = owner as INotifyPropertyChanged;
            if (npc != null)
            {
                PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Refresh(); };
                npc.PropertyChanged += h;
                _unhook.Add(() => npc.PropertyChanged -= h);
            }
            var d = owner as DependencyObject;
            if (d != null)
            {
                var dp = DependencyProperty.FromName(d.GetType(), name);
                if (dp != null)
                {
                    Action<DependencyPropertyChangedEventArgs> h = e => { if (e.Property == dp) Refresh(); };
                    d.InternalPropertyChanged += h;
                    _unhook.Add(() => d.InternalPropertyChanged -= h);
                }
            }
        }

        static bool TryGet(object owner, string name, out object value)
        {
            value = null;
            if (owner == null) return false;
            var d = owner as DependencyObject;
            var prop = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.GetIndexParameters().Length == 0) { value = prop.GetValue(owner, null); return true; }
            if (d != null)
            {
                var dp = DependencyProperty.FromName(d.GetType(), name);
                if (dp != null) { value = d.GetValue(dp); return true; }
            }
            return false;
        }

        internal override void OnTargetChanged(object value)
        {
            if (_updating || ParentBinding.Mode != BindingMode.TwoWay) return;
            // With Default, the source is updated on every target change here. In Silverlight, a
            // TextBox.Text binding with Default updates the source only when the box loses focus.
            if (ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.Explicit) return;
            UpdateSource(value);
        }

        public void UpdateSource() { if (_target != null) UpdateSource(_target.GetValue(_dp)); }

        void UpdateSource(object value)
        {
            if (_leafOwner == null || _leafName == null) return;
            var prop = _leafOwner.GetType().GetProperty(_leafName, BindingFlags.Public | BindingFlags.Instance);
            var type = prop != null ? prop.PropertyType : typeof(object);
            try
            {
                if (ParentBinding.Converter != null) value = ParentBinding.Converter.ConvertBack(value, type, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
                value = Markup.TypeConverterHelper.ConvertTo(value, type);
                if (prop != null && prop.CanWrite) prop.SetValue(_leafOwner, value, null);
                else if (_leafOwner is DependencyObject d)
                {
                    var dp = DependencyProperty.FromName(d.GetType(), _leafName);
                    if (dp != null) d.SetValue(dp, value);
                }
            }
            catch (Exception ex)
            {
                if (!ParentBinding.ValidatesOnExceptions) throw;
                var fe = _target as FrameworkElement;
                // Only the Added notification is raised. This code keeps no Validation.Errors list
                // and never raises Removed when a later update succeeds; Silverlight does both.
                if (fe != null && ParentBinding.NotifyOnValidationError)
                    fe.RaiseBindingValidationError(new ValidationErrorEventArgs { Action = ValidationErrorEventAction.Added, Error = new ValidationError((ex as TargetInvocationException)?.InnerException ?? ex), OriginalSource = fe });
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class ValidationError
    {
        internal ValidationError(Exception ex) { Exception = ex; ErrorContent = ex.Message; }
        public object ErrorContent { get; private set; }
        public Exception Exception { get; private set; }
    }
}
