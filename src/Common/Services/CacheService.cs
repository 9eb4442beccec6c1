/*
 * Keeps values in memory with an expiry time, grouped first by value type and then by key; reads
 * drop expired entries they meet, and a background timer sweeps out the rest every five minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Logistik.Common.Services
{
    public class CacheService
    {
        /// <summary>
        /// The outer key is TValue, so a value must be read with the same TValue it was stored
        /// under; keys of different key types share one inner dictionary.
        /// </summary>
        private ConcurrentDictionary<Type, ConcurrentDictionary<object, CacheEntry>> _cache = new();
        private Timer _timer;
        private TimeSpan _cleanupInterval = TimeSpan.FromMinutes(5); // Intervallet för rensning av utgångna poster

        /// <summary>
        /// The first sweep runs five minutes after construction, and later sweeps follow every five
        /// minutes.
        /// </summary>
        public CacheService()
        {
            // Start a timer to periodically clean up expired items
            _timer = new Timer(CleanupExpiredItems, null, _cleanupInterval, _cleanupInterval);
        }

        public void AddOrUpdate<TKey, TValue>(TKey key, TValue value, TimeSpan? expiration = null)
        {
            var typeCache = _cache.GetOrAdd(typeof(TValue), _ => new ConcurrentDictionary<object, CacheEntry>());
            // Without an expiration the entry lives ten minutes from now, measured in UTC.
            var entry = new CacheEntry(value, DateTime.UtcNow.Add(expiration ?? TimeSpan.FromMinutes(10)));
            typeCache.AddOrUpdate(key, entry, (k, v) => entry);
        }

        public bool TryGetValue<TKey, TValue>(TKey key, out TValue value)
        {
            if (_cache.TryGetValue(typeof(TValue), out var typeCache))
            {
                // An entry that is missing or at or past its expiry is treated as absent and
                // removed.
                if (typeCache.TryGetValue(key, out var entry) && DateTime.UtcNow < entry.Expiration)
                {
                    value = (TValue)entry.Value;
                    return true;
                }
                else
                {
                    // Entry is expired, remove it from the cache
                    typeCache.TryRemove(key, out _);
                }
            }
            value = default;
            return false;
        }

        /// <summary>
        /// Runs on a thread-pool thread while other calls may be adding or removing entries;
        /// concurrent dictionaries allow iteration during such changes.
        /// </summary>
        private void CleanupExpiredItems(object state)
        {
            foreach (var typeCache in _cache.Values)
            {
                foreach (var key in typeCache.Keys)
                {
                    if (typeCache.TryGetValue(key, out var entry) && DateTime.UtcNow >= entry.Expiration)
                    {
                        typeCache.TryRemove(key, out _);
                    }
                }
            }
        }

        private class CacheEntry
        {
            public object Value { get; }
            public DateTime Expiration { get; }

            public CacheEntry(object value, DateTime expiration)
            {
                Value = value;
                Expiration = expiration;
            }
        }

        ~CacheService()
        {
            _timer?.Dispose();
        }
    }
}
