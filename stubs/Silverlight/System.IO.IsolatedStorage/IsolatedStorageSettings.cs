// Stand-in for Silverlight 5's IsolatedStorageSettings: a dictionary saved in the real .NET isolated storage.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        const string FileName = "__LocalSettings";
        static IsolatedStorageSettings _application;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _application ?? (_application = Load()); }
        }

        // Read again from the store at the next use (each start of the program).
        internal static void Reset() { _application = null; }

        static IsolatedStorageSettings Load()
        {
            var s = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return s;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    foreach (var e in XDocument.Load(stream).Root.Elements("setting"))
                    {
                        var type = Type.GetType((string)e.Attribute("type"));
                        if (type != null) s._values[(string)e.Attribute("key")] = FromText(e.Value, type);
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Settings reach the store only when Save is called. This stub does not save when the
        /// program exits, while Silverlight saves ApplicationSettings then on its own.
        /// </summary>
        public void Save()
        {
            var root = new XElement("settings", _values.Where(kv => kv.Value != null).Select(kv =>
                new XElement("setting", new XAttribute("key", kv.Key), new XAttribute("type", kv.Value.GetType().AssemblyQualifiedName), ToText(kv.Value))));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
                new XDocument(root).Save(stream);
        }

        static string ToText(object value)
        {
            if (value is DateTime d) return d.ToString("o", CultureInfo.InvariantCulture);
            if (value is IConvertible) return Convert.ToString(value, CultureInfo.InvariantCulture);
            var w = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(w, value);
            return w.ToString();
        }

        static object FromText(string text, Type type)
        {
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type.IsEnum) return Enum.Parse(type, text);
            if (typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return new XmlSerializer(type).Deserialize(new StringReader(text));
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key) { return _values.ContainsKey(key); }
        public void Add(string key, object value) { _values.Add(key, value); }
        public bool Remove(string key) { return _values.Remove(key); }
        public void Clear() { _values.Clear(); }
        public bool TryGetValue<T>(string key, out T value)
        {
            object o;
            if (_values.TryGetValue(key, out o) && o is T) { value = (T)o; return true; }
            value = default(T);
            return false;
        }
        public int Count { get { return _values.Count; } }
        public ICollection<string> Keys { get { return _values.Keys; } }
        public ICollection<object> Values { get { return _values.Values; } }
        bool IDictionary<string, object>.ContainsKey(string key) { return _values.ContainsKey(key); }
        bool IDictionary<string, object>.TryGetValue(string key, out object value) { return _values.TryGetValue(key, out value); }
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly { get { return false; } }
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) { _values.Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) { return _values.Contains(item); }
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) { ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, arrayIndex); }
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) { return _values.Remove(item.Key); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return _values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _values.GetEnumerator(); }
    }
}
