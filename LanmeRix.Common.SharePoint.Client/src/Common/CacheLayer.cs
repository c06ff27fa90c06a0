using System.Runtime.Caching;

namespace LanmeRix.Common
{
    /// <summary>
    /// Process-wide in-memory cache of objects by key.
    /// </summary>
    public static class CacheLayer
    {
        /// <summary>
        /// The cached item, or the type's default when the key is missing or holds another type.
        /// </summary>
        public static T Get<T>(string key)
        {
            return MemoryCache.Default.Get(key) is T item ? item : default(T);
        }

        /// <summary>
        /// Adds the item unless the key is already used; callers Remove first to replace it. A kept item
        /// is never evicted, the others may be dropped when memory runs short.
        /// </summary>
        public static void Add<T>(T item, string key, bool keep = false)
        {
            if (item != null)
            {
                MemoryCache.Default.Add(key, item, new CacheItemPolicy { Priority = keep ? CacheItemPriority.NotRemovable : CacheItemPriority.Default });
            }
        }

        public static void Remove(string key)
        {
            MemoryCache.Default.Remove(key);
        }
    }
}
