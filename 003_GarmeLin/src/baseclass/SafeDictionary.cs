/*
 * A Dictionary whose indexer, Add, Remove, ContainsKey and Keys hide the base members and lock on
 * the instance. Reading a missing key gives default(TValue), such as 0 for int, where the base
 * indexer throws, and Keys returns a copied list.
 */
using System.Collections.Generic;

namespace baseclass
{
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new TValue this[TKey key]
        {
            get { lock (this) { return TryGetValue(key, out TValue lv) ? lv : default; } }
            set { lock (this) { base[key] = value; } }
        }

        public new void Add(TKey key, TValue value)
        {
            lock (this) { base.Add(key, value); }
        }

        public new bool Remove(TKey key)
        {
            lock (this) { return base.Remove(key); }
        }

        public new bool ContainsKey(TKey key)
        {
            lock (this) { return base.ContainsKey(key); }
        }

        public new List<TKey> Keys
        {
            get { lock (this) { return new List<TKey>(base.Keys); } }
        }
    }
}
