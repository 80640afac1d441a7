/*
 * Thread-safe in-memory cache where one lock guards a dictionary of entries, each holding a value
 * and an optional absolute expiry computed from local time when saved. Get returns the stored
 * value while it is unexpired and the shared Empty object otherwise, so callers compare with Empty
 * rather than null, since null can itself be a stored value.
 */
using System;
using System.Collections.Generic;
using Extreme.SPFramework.DependencyInjection;

namespace Extreme.SPFramework.Cache
{
    [Service(typeof(ICache), LifestyleType.Singleton)]
    public class SimpleCache : ICache
    {
        private class CacheValue
        {
            public CacheValue(object value)
            {
                Value = value;
            }

            public CacheValue(object value, DateTime expireDate)
            {
                Value = value;
                ExpireDate = expireDate;
            }

            public bool IsExpired
            {
                // Expiry is strict, so an entry is still returned at the exact expiry instant;
                // entries saved without a timeout never expire.
                get { return ExpireDate.HasValue ? (DateTime.Now > ExpireDate.Value) : false; }
            }

            public object Value { get; private set; }

            public DateTime? ExpireDate { get; private set; }
        }

        private readonly object locker = new object();
        private readonly Dictionary<string, CacheValue> values = new Dictionary<string, CacheValue>();
        private readonly object empty = new object();

        public object Empty { get { return empty; } }

        public void Save(string key, object value)
        {
            lock (locker)
            {
                values[key] = new CacheValue(value);
            }
        }

        public void Save(string key, object value, TimeSpan timeout)
        {
            lock (locker)
            {
                // A 5 minute timeout saved at 10:00 expires once the clock passes 10:05; a
                // negative timeout makes the entry expired at once.
                values[key] = new CacheValue(value, DateTime.Now.Add(timeout));
            }
        }

        public void Clear(string key)
        {
            lock (locker)
            {
                if (values.ContainsKey(key))
                    values.Remove(key);
            }
        }


        public void Clear()
        {
            lock (locker)
            {
                values.Clear();
            }
        }

        public object Get(string key)
        {
            lock (locker)
            {
                if (values.ContainsKey(key))
                {
                    CacheValue cacheValue = values[key];
                    // Expired entries stay in the dictionary until overwritten or cleared; they
                    // only read as Empty.
                    if (!cacheValue.IsExpired)
                    {
                        return cacheValue.Value;
                    }
                }
            }

            return Empty;
        }
    }
}
