using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace CyveZo.Fuse.Common.Reflection
{
    public class PropertyChangedArgsCache
    {
        /// <summary>
        /// Static, so all instances share one cache regardless of the resolver passed in; a plain
        /// Dictionary, so access from several threads is synchronized by locking on it.
        /// </summary>
        private static readonly Dictionary<string, PropertyChangedEventArgs> _CachedArgs = new Dictionary<string, PropertyChangedEventArgs>();

        private readonly NameResolver _Resolver;

        public PropertyChangedArgsCache(NameResolver resolver = null)
        {
            _Resolver = resolver ?? new NameResolver();
        }

        public virtual PropertyChangedEventArgs GetArgs(string propertyName)
        {
            // Null maps to the empty name, which WPF reads as "all properties changed".
            string key = propertyName ?? string.Empty;
            // Each distinct name is allocated once and the same args object is handed out
            // afterwards.
            lock (_CachedArgs)
            {
                if (!_CachedArgs.ContainsKey(key))
                {
                    _CachedArgs[key] = new PropertyChangedEventArgs(key);
                }
                return _CachedArgs[key];
            }
        }

        public virtual PropertyChangedEventArgs GetArgs<T>(Expression<Func<T>> expression)
        {
            // An unresolvable expression falls back to the cached empty-name args.
            return GetArgs(_Resolver.GetName(expression));
        }
    }
}
