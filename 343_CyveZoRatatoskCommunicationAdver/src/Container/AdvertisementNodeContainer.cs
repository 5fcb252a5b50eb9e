/*
 * Keeps a registry of objects keyed by type. Chained With calls each return a new container
 * holding a copy of the map plus one entry, so earlier containers never see later additions. An
 * entry holds either a ready object or a factory that takes an IAdvertisementProcessorHost.
 * GetInstanceOrThrow resolves an entry through GetType, which tries the exact type first and then
 * the single registered type assignable to it. An entry runs its factory once and caches the
 * result, and copies share entry objects, so a factory resolved through one container is not run
 * again through another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies;

namespace CyveZo.Ratatosk.Communication.Advertisement.Container
{
    public class AdvertisementNodeContainer
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");
        /// <summary>
        /// Only With adds keys, and only to a fresh copy; lookups just read this map.
        /// </summary>
        private readonly IDictionary<Type, LazyWithParameter<object>> _container;

        public AdvertisementNodeContainer()
            : this(null)
        {
        }

        private AdvertisementNodeContainer(
            IDictionary<Type, LazyWithParameter<object>> container)
        {
            _container = container ??
                         new Dictionary<Type, LazyWithParameter<object>>();
        }

        /// <summary>
        /// The key is the compile-time T, not the runtime type of instance: With&lt;IFoo&gt;(bar)
        /// registers under IFoo. Registering the same T twice throws, but two distinct types
        /// sharing a base are both accepted.
        /// </summary>
        public AdvertisementNodeContainer With<T>(T instance) where T : class
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));

            if (_container.ContainsKey(typeof(T)))
            {
                throw new InvalidOperationException("Instance of type " + typeof(T).Name + " already in container");
            }

            Logger.Info(@"Adding type " + typeof(T).Name);

            var newContainer = new Dictionary<Type, LazyWithParameter<object>>(_container)
            {
                {typeof(T), new LazyWithParameter<object>(instance)}
            };

            return new AdvertisementNodeContainer(newContainer);
        }

        /// <summary>
        /// The factory runs on the first lookup that resolves this entry and receives that lookup's
        /// host.
        /// </summary>
        public AdvertisementNodeContainer With<T>(
            Func<IAdvertisementProcessorHost, T> factoryMethod) where T : class
        {
            if (factoryMethod == null) throw new ArgumentNullException(nameof(factoryMethod));

            if (_container.ContainsKey(typeof(T)))
            {
                throw new InvalidOperationException(@"Instance of type " + typeof(T).Name +
                                                    " already in container");
            }

            Logger.Info(@"Adding type " + typeof(T).Name);

            var newContainer =
                new Dictionary<Type, LazyWithParameter<object>>(_container)
                {
                    {typeof(T), new LazyWithParameter<object>(factoryMethod)}
                };

            return new AdvertisementNodeContainer(newContainer);
        }

        /// <summary>
        /// Throws AdvertisementContainerException when nothing matches T or the entry yields null;
        /// a null host throws ArgumentNullException in GetInstance.
        /// </summary>
        public T GetInstanceOrThrow<T>(
            IAdvertisementProcessorHost host) where T : class
        {
            var instance = GetInstance<T>(host);

            if (instance == null)
            {
                throw new AdvertisementContainerException(
                    "Instance of type " + typeof(T).Name + " not found in container",
                    typeof(T).Name);
            }

            return instance;
        }

        /// <summary>
        /// Checks registration only: no host is needed and no factory runs, but it still throws
        /// when several registered types match T.
        /// </summary>
        public bool Contains<T>() where T : class
        {
            return GetType<T>() != null;
        }

        private T GetInstance<T>(IAdvertisementProcessorHost host) where T : class
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            var type = GetType<T>();
            return type?.GetInstance(host) as T;
        }

        /// <summary>
        /// Example: with Bar and Baz both registered and both implementing IFoo, asking for IFoo
        /// finds no exact key, finds two assignable keys and throws; with only Bar registered it
        /// returns Bar's entry. Returns null when nothing matches.
        /// </summary>
        private LazyWithParameter<object> GetType<T>()
        {
            Logger.Trace(@"GetInstance() for type " + typeof(T).Name);

            _container.TryGetValue(typeof(T), out var type);

            if (type == null)
            {
                var subClasses = _container.Keys.Where(x => typeof(T).IsAssignableFrom(x)).ToList();

                if (subClasses.Count > 1)
                {
                    throw new AdvertisementContainerException(
                        $"More than one instance ({subClasses.Count}) being a subclass of type {typeof(T)} was found");
                }

                if (subClasses.Any())
                {
                    _container.TryGetValue(subClasses.First(), out type);
                }
            }

            return type;
        }

        private class LazyWithParameter<T> where T : class
        {
            private T _instance;
            private Func<IAdvertisementProcessorHost, T> _factoryMethod;

            public LazyWithParameter(T instance)
            {
                _instance = instance;
            }

            public LazyWithParameter(Func<IAdvertisementProcessorHost, T> factoryMethod)
            {
                _factoryMethod = factoryMethod;
            }

            /// <summary>
            /// The first call runs the factory with that call's host and then drops the factory;
            /// later calls return the cached object and ignore their host.
            /// </summary>
            public T GetInstance(IAdvertisementProcessorHost host)
            {
                if (_instance == null)
                {
                    _instance = _factoryMethod(host);
                    _factoryMethod = null;
                }
                return _instance;
            }
        }
    }
}
