/*
 * Process-wide, thread-safe cache of values, each stored with an absolute expiry time.
 */
using System;
using System.Collections.Concurrent;

namespace baseclass
{
    public static class CacheHelper
    {
        private static readonly ConcurrentDictionary<string, Tuple<object, DateTime>> _cache = new ConcurrentDictionary<string, Tuple<object, DateTime>>();

        public static void Set(string as_key, object aobj_value, int ai_seconds)
        {
            // An ai_seconds of zero or less stores DateTime.MaxValue, so the entry never expires;
            // setting an existing key replaces both value and expiry.
            _cache[as_key] = Tuple.Create(aobj_value, ai_seconds > 0 ? DateTime.Now.AddSeconds(ai_seconds) : DateTime.MaxValue);
        }

        public static T Get<T>(string as_key, T a_default)
        {
            // Missing, expired or wrongly typed entries all give a_default; expired entries stay
            // in the dictionary until Set or Remove replaces them.
            if (_cache.TryGetValue(as_key, out Tuple<object, DateTime> lt) && lt.Item2 > DateTime.Now && lt.Item1 is T lv)
            {
                return lv;
            }
            return a_default;
        }

        public static void Remove(string as_key)
        {
            _cache.TryRemove(as_key, out _);
        }
    }
}
