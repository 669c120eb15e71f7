using System.Collections;
using System.Collections.Generic;

namespace BririDor.Hardware.Json
{
    /// <summary>
    /// A JSON object whose keys keep the order they were added in, so the report reads the same
    /// in the window, the saved file and the upload.
    /// </summary>
    internal sealed class JObj : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => this[key] = value;

        /// <summary>
        /// A missing key reads as null; setting an existing key replaces it in place.
        /// </summary>
        public object this[string key]
        {
            get
            {
                int i = IndexOf(key);
                return i < 0 ? null : _items[i].Value;
            }
            set
            {
                int i = IndexOf(key);
                var item = new KeyValuePair<string, object>(key, value);
                if (i < 0) _items.Add(item);
                else _items[i] = item;
            }
        }

        public bool Remove(string key)
        {
            int i = IndexOf(key);
            if (i >= 0) _items.RemoveAt(i);
            return i >= 0;
        }

        private int IndexOf(string key) => _items.FindIndex(kv => kv.Key == key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
