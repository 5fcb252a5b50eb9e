using System;
namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// This attribute marks a method for caching.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class CacheAttribute : Attribute
    {
        /// <summary>
        /// Gets the absolute cache expiration.
        /// </summary>
        public double AbsoluteExpiration { get; private set; }
        /// <summary>
        /// Gets the cache key.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Initializes a new <see cref="CacheAttribute"/> instance.
        /// </summary>
        /// <param name="absoluteExpiration">The absolute expiration.</param>
        /// <param name="key">The cache key.</param>
        public CacheAttribute(double absoluteExpiration, string key = null)
        {
            // A null key is allowed, letting the cache key come from elsewhere. The expiration
            // unit is not fixed here.
            Key = key;
            AbsoluteExpiration = absoluteExpiration;
        }
    }
}
