using System;
using TestSyncLibrary.Common.Interfaces;

namespace TestSyncLibrary.Common.Cache
{
    /// <summary>
    /// Front of the cache used by the export actions to share progress and results between
    /// requests; it hands every call on to the <see cref="ICacheMemory"/> it is given.
    /// </summary>
    public class CacheManager
    {
        /// <summary>
        /// How long an entry added or updated without an explicit expiration is kept.
        /// </summary>
        public static readonly TimeSpan DefaultExpiration = TimeSpan.FromHours(24);

        private readonly ICacheMemory cacheMemory;

        /// <summary>
        /// Creates a manager over the given cache.
        /// </summary>
        public CacheManager(ICacheMemory cacheMemory)
        {
            this.cacheMemory = cacheMemory;
        }

        /// <summary>
        /// Adds the value under the key for <see cref="DefaultExpiration"/>; an existing entry is
        /// kept and false is returned.
        /// </summary>
        public bool Add(string key, object value)
        {
            return cacheMemory.Add(key, value, DefaultExpiration);
        }

        /// <summary>
        /// True when the key holds a value.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return cacheMemory.ContainsKey(key);
        }

        /// <summary>
        /// Removes the key; a missing key is ignored.
        /// </summary>
        public void Delete(string key)
        {
            cacheMemory.Delete(key);
        }

        /// <summary>
        /// The value of the key, or null when absent.
        /// </summary>
        public object GetValue(string key)
        {
            return cacheMemory.GetValue(key);
        }

        /// <summary>
        /// Replaces the value of the key, adding it when absent.
        /// </summary>
        public void Update(string key, object value)
        {
            cacheMemory.Update(key, value);
        }
    }
}
