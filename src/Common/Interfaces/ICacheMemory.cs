using System;

namespace TestSyncLibrary.Common.Interfaces
{
    /// <summary>
    /// Cache memory ineterface
    /// </summary>
    public interface ICacheMemory
    {
        /// <summary>
        /// Gets the object having key
        /// </summary>
        /// <param name="key">key of  an object</param>
        /// <returns>cache memory object</returns>
        object GetValue(string key);

        /// <summary>
        /// Adds the key and value in application mwmory
        /// </summary>
        /// <param name="key">key in string</param>
        /// <param name="value">value as object</param>
        /// <param name="absExpiration">Timespan</param>
        bool Add(string key, object value, TimeSpan absExpiration);

        /// <summary>
        /// Deletes the value of given key in applicaiotn memory
        /// </summary>
        public void Delete(string key);

        /// <summary>
        /// resets the key and value pairs
        /// </summary>
        void Reset();

        /// <summary>
        /// Checks of contain key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool ContainsKey(string key);

        /// <summary>
        /// Updates the key object
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        void Update(string key, object value);
    }
}
