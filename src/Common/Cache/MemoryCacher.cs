using System;
using System.Linq;
using System.Runtime.Caching;
using TestSyncLibrary.Common.Interfaces;

namespace TestSyncLibrary.Common.Cache
{
    /// <summary>
    /// <see cref="ICacheMemory"/> on the process-wide <see cref="MemoryCache.Default"/>, so every
    /// instance sees the same entries: an export writes its progress through one instance and a
    /// later status request reads it through another.
    /// </summary>
    public class MemoryCacher : ICacheMemory
    {
        private static MemoryCache Cache => MemoryCache.Default;

        /// <inheritdoc />
        public object GetValue(string key)
        {
            return Cache.Get(key);
        }

        /// <inheritdoc />
        public bool Add(string key, object value, TimeSpan absExpiration)
        {
            return Cache.Add(key, value, DateTimeOffset.Now.Add(absExpiration));
        }

        /// <inheritdoc />
        public void Delete(string key)
        {
            Cache.Remove(key);
        }

        /// <inheritdoc />
        public void Reset()
        {
            foreach (var key in Cache.Select(entry => entry.Key).ToList())
            {
                Cache.Remove(key);
            }
        }

        /// <inheritdoc />
        public bool ContainsKey(string key)
        {
            return Cache.Contains(key);
        }

        /// <summary>
        /// Replaces the value of the key, or adds it when absent. The entry gets a fresh
        /// expiration of <see cref="CacheManager.DefaultExpiration"/>.
        /// </summary>
        public void Update(string key, object value)
        {
            Cache.Set(key, value, DateTimeOffset.Now.Add(CacheManager.DefaultExpiration));
        }
    }
}
