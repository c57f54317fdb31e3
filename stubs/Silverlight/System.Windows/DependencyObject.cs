// Stand-in for Silverlight 5's dependency-property system (System.Windows.DependencyObject and friends).
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; HasDefault = true; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) : this(defaultValue) { PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; internal set; }
        internal bool HasDefault;
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue) { Property = property; OldValue = oldValue; NewValue = newValue; }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> _registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        DependencyProperty() { }
        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public bool IsAttached { get; private set; }
        internal bool Inherits;
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(name, propertyType, ownerType, typeMetadata, false);
        }
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(name, propertyType, ownerType, defaultMetadata, true);
        }
        internal static DependencyProperty RegisterInherited(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            var dp = Add(name, propertyType, ownerType, metadata, false);
            dp.Inherits = true;
            return dp;
        }
        static DependencyProperty Add(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, IsAttached = attached, Metadata = metadata ?? new PropertyMetadata(null) };
            Dictionary<string, DependencyProperty> byName;
            lock (_registry)
            {
                if (!_registry.TryGetValue(ownerType, out byName)) _registry[ownerType] = byName = new Dictionary<string, DependencyProperty>();
                byName[name] = dp;
            }
            return dp;
        }

        // Finds the property registered as <name> on type or its bases (used by the XAML loader and styles).
        public static DependencyProperty FromName(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                Dictionary<string, DependencyProperty> byName;
                lock (_registry)
                {
                    if (_registry.TryGetValue(t, out byName) && byName.TryGetValue(name, out var dp)) return dp;
                }
            }
            return null;
        }

        internal object GetDefault()
        {
            if (Metadata.HasDefault && Metadata.DefaultValue != null) return Metadata.DefaultValue;
            return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
        }
        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    // An expression that supplies a property's value (bindings, template bindings).
    public abstract class Expression
    {
        internal abstract void Attach(DependencyObject target, DependencyProperty dp);
        internal abstract void Detach();
        internal virtual void OnTargetChanged(object value) { }
        internal virtual void Refresh() { }
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _local = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<DependencyProperty, object> _styled = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<DependencyProperty, Expression> _expressions = new Dictionary<DependencyProperty, Expression>();
        DependencyProperty _settingFromExpression; // the property an expression is pushing now

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }
        public bool CheckAccess() { return Dispatcher.CheckAccess(); }

        /// <summary>
        /// No thread check is made here. Silverlight throws UnauthorizedAccessException when
        /// GetValue or SetValue is called off the UI thread.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (_local.TryGetValue(dp, out v)) return v;
            if (_styled.TryGetValue(dp, out v)) return v;
            if (dp.Inherits)
            {
                var p = InheritanceParent;
                if (p != null) return p.GetValue(dp);
            }
            return GetDefaultValue(dp);
        }

        internal virtual object GetDefaultValue(DependencyProperty dp) { return dp.GetDefault(); }

        internal virtual DependencyObject InheritanceParent { get { return null; } }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (value is Expression ex) { SetExpression(dp, ex); return; }
            if (_settingFromExpression != dp && _expressions.TryGetValue(dp, out var current))
            {
                if (!current.IsTwoWay()) { _expressions.Remove(dp); current.Detach(); }
            }
            value = Coerce(dp, value);
            var old = GetValue(dp);
            _local[dp] = value;
            Changed(dp, old, value);
            if (_settingFromExpression != dp && _expressions.TryGetValue(dp, out var twoWay)) twoWay.OnTargetChanged(value);
        }

        internal void SetExpression(DependencyProperty dp, Expression ex)
        {
            if (_expressions.TryGetValue(dp, out var old)) old.Detach();
            _expressions[dp] = ex;
            ex.Attach(this, dp);
        }

        internal Expression GetExpression(DependencyProperty dp)
        {
            return _expressions.TryGetValue(dp, out var ex) ? ex : null;
        }

        // Called by an expression to push its value.
        internal void SetValueFromExpression(DependencyProperty dp, object value)
        {
            var outer = _settingFromExpression;
            _settingFromExpression = dp;
            try { SetValue(dp, value); }
            finally { _settingFromExpression = outer; }
        }

        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            if (value is Expression ex) { if (!_local.ContainsKey(dp)) SetExpression(dp, ex); return; }
            var old = GetValue(dp);
            _styled[dp] = Coerce(dp, value);
            if (!_local.ContainsKey(dp)) Changed(dp, old, _styled[dp]);
        }

        internal void ClearStyleValues()
        {
            foreach (var dp in new List<DependencyProperty>(_styled.Keys))
            {
                var old = GetValue(dp);
                _styled.Remove(dp);
                if (!_local.ContainsKey(dp)) Changed(dp, old, GetValue(dp));
            }
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (_expressions.TryGetValue(dp, out var ex)) { _expressions.Remove(dp); ex.Detach(); }
            if (!_local.ContainsKey(dp)) return;
            var old = GetValue(dp);
            _local.Remove(dp);
            Changed(dp, old, GetValue(dp));
        }

        internal bool HasLocalValue(DependencyProperty dp) { return _local.ContainsKey(dp); }

        static object Coerce(DependencyProperty dp, object value)
        {
            // A value of the wrong type is converted with ChangeType when both it and the target
            // type are IConvertible and the target is not an enum; otherwise it is stored
            // unchanged. For example, the int 2 set on a double property becomes 2.0.
            // Silverlight's SetValue throws for a mismatched type instead.
            if (value == null || dp.PropertyType.IsInstanceOfType(value)) return value;
            try
            {
                var t = Nullable.GetUnderlyingType(dp.PropertyType) ?? dp.PropertyType;
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t) && !t.IsEnum) return Convert.ChangeType(value, t, Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception) { }
            return value;
        }

        void Changed(DependencyProperty dp, object old, object value)
        {
            if (Equals(old, value)) return;
            var args = new DependencyPropertyChangedEventArgs(dp, old, value);
            if (dp.Metadata.PropertyChangedCallback != null) dp.Metadata.PropertyChangedCallback(this, args);
            OnPropertyChangedInternal(args);
            if (InternalPropertyChanged != null) InternalPropertyChanged(args);
        }

        internal virtual void OnPropertyChangedInternal(DependencyPropertyChangedEventArgs e) { }
        internal event Action<DependencyPropertyChangedEventArgs> InternalPropertyChanged;

        internal void RefreshExpressions()
        {
            foreach (var ex in new List<Expression>(_expressions.Values)) ex.Refresh();
        }
    }

    internal static class ExpressionExtensions
    {
        internal static bool IsTwoWay(this Expression ex) { return ex is Data.BindingExpression be && be.ParentBinding.Mode == Data.BindingMode.TwoWay; }
    }
}
