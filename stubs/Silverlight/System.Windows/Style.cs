// Stand-in for Silverlight 5's styles, resource dictionaries and templates.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows
{
    public abstract class SetterBase : DependencyObject { }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
        internal string PropertyName; // as written in XAML, resolved against the style's TargetType
    }

    public sealed class SetterBaseCollection : Collection<SetterBase> { }

    /// <summary>
    /// Nothing seals a style in this stub, so its Setters and BasedOn can still change after it is
    /// applied. In Silverlight, a style in use is sealed (IsSealed) and can no longer be changed.
    /// </summary>
    public sealed class Style : DependencyObject
    {
        readonly SetterBaseCollection _setters = new SetterBaseCollection();
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get { return _setters; } }

        internal void ApplyTo(DependencyObject d)
        {
            if (BasedOn != null) BasedOn.ApplyTo(d);
            foreach (var sb in _setters)
            {
                var s = sb as Setter;
                if (s == null) continue;
                var dp = s.Property ?? (s.PropertyName == null ? null : Markup.XamlLoader.ResolveProperty(TargetType ?? d.GetType(), s.PropertyName));
                if (dp == null) continue;
                d.SetStyleValue(dp, Markup.TypeConverterHelper.ConvertTo(s.Value, dp.PropertyType));
            }
        }
    }

    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        Uri _source;

        public Uri Source
        {
            get { return _source; }
            set { _source = value; Markup.XamlLoader.LoadResourceDictionary(this, value); }
        }

        public bool Contains(object key)
        {
            return _items.ContainsKey(key);
        }

        public object this[object key]
        {
            get
            {
                object v;
                return _items.TryGetValue(key, out v) ? v : null;
            }
            set { _items[key] = value; }
        }

        public void Add(object key, object value) { _items.Add(key, value); }
        public bool Remove(object key) { return _items.Remove(key); }
        public void Clear() { _items.Clear(); }
        public int Count { get { return _items.Count; } }
        public ICollection<object> Keys { get { return _items.Keys; } }
        public ICollection<object> Values { get { return _items.Values; } }
        public bool ContainsKey(object key) { return Contains(key); }
        public bool TryGetValue(object key, out object value) { value = this[key]; return Contains(key); }
        public bool IsReadOnly { get { return false; } }
        public void Add(KeyValuePair<object, object> item) { _items.Add(item.Key, item.Value); }
        public bool Contains(KeyValuePair<object, object> item) { return ((ICollection<KeyValuePair<object, object>>)_items).Contains(item); }
        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) { ((ICollection<KeyValuePair<object, object>>)_items).CopyTo(array, arrayIndex); }
        public bool Remove(KeyValuePair<object, object> item) { return _items.Remove(item.Key); }
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
        IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IDictionary)_items).GetEnumerator(); }
        bool IDictionary.IsFixedSize { get { return false; } }
        ICollection IDictionary.Keys { get { return _items.Keys; } }
        ICollection IDictionary.Values { get { return _items.Values; } }
        void IDictionary.Remove(object key) { _items.Remove(key); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return _items; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
    }

    // A template: the loader gives it a factory that builds a fresh element tree (with its own name scope).
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal Func<FrameworkElement> Factory;

        // Builds the content; templatedParent is the control (or presenter) the template is applied to.
        internal FrameworkElement Build(DependencyObject templatedParent)
        {
            if (Factory == null) return null;
            var root = Markup.XamlLoader.WithTemplatedParent(templatedParent, Factory);
            return root;
        }
    }

    public sealed class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return Build(null); }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate { }
}

namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}
