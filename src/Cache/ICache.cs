/*
 * Contract for a keyed object cache with optional expiry and an Empty sentinel returned for
 * misses.
 */
using System;

namespace Extreme.SPFramework.Cache
{
    public interface ICache
    {
        object Empty { get; }

        void Save(string key, object value);

        void Save(string key, object value, TimeSpan timeout);

        void Clear(string key);

        void Clear();

        object Get(string key);
    }
}
