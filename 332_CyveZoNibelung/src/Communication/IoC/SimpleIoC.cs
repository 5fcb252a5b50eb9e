using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;

namespace CyveZo.Nibelung.Communication.IoC
{
    /// <summary>
    /// Simple IoC container for framework use
    /// </summary>
    internal class SimpleIoC : IContainer
    {
        /// <summary>
        /// Not thread-safe: the dictionaries are used with no locking.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private SimpleIoC _parent;
        private bool _disposed;

        private static void DebugInfo(string format, params object[] args)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(format, args);
            }
        }

        private Dictionary<Type, Func<object>> _factoryMethods = new Dictionary<Type, Func<object>>();
        private Dictionary<Type, InstanceObject> _instances = new Dictionary<Type, InstanceObject>();

        /// <summary>
        /// One InstanceObject can be shared by several type keys, so the shared instance is
        /// disposed once.
        /// </summary>
        private class InstanceObject
        {
            private readonly bool _disposeOnExit;

            public object Instance { get; private set; }

            public int CreationOrder { get; }

            /// <summary>
            /// Reports disposed only for instances the container owns; a non-owned instance stays
            /// resolvable after removal.
            /// </summary>
            public bool IsDisposed => _disposeOnExit && _disposed;

            private bool _disposed;

            /// <summary>
            /// Static counter, so creation order compares across all containers; Dispose uses it to
            /// release in reverse creation order.
            /// </summary>
            private static int _creationCounter;

            public InstanceObject(object instance, bool disposeOnExit = true)
            {
                Instance = instance;
                CreationOrder = _creationCounter++;
                _disposeOnExit = disposeOnExit;
            }

            public void DisposeInstance()
            {
                if (_disposeOnExit && !_disposed)
                {
                    _disposed = true;
                    if (Instance is IDisposable instanceDisposable)
                    {
                        try
                        {
                            DebugInfo("Disposing {0} - Order: {1}", instanceDisposable.GetType().Name, CreationOrder);
                            instanceDisposable.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Exception disposing object of type {0}", Instance.GetType());
                        }
                    }
                    Instance = null;
                }
            }
        }

        public SimpleIoC()
        {

        }

        public SimpleIoC(SimpleIoC parent)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        #region Public API
        /// <summary>
        /// Registers a single object instance that gets used all the time.
        /// The instance is automatically disposed when the Container is releaseas as long as it implements IDisposable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        public void RegisterInstance<T>(T instance, bool disposeOnExit) where T : class
        {
            // Also drops any factory for T and disposes a previous instance registered under T.
            RemoveRegistration<T>(true);

            _instances[typeof(T)] = new InstanceObject(instance, disposeOnExit);
        }

        /// <summary>
        /// Registers a single object instance that gets used all the time.
        /// The instance is automatically disposed when the Container is releaseas as long as it implements IDisposable.
        /// </summary>
        /// <param name="instance"></param>
        public void RegisterInstance(Type type, object instance)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            RemoveRegistration(type, true);

            _instances[type] = new InstanceObject(instance);
        }

        /// <summary>
        /// Registers a single object instance that gets used all the time.
        /// </summary>
        /// <param name="instance"></param>
        public void RegisterInstances(object instance, bool dispose, params Type[] types)
        {
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            if (types.Length == 0)
            {
                throw new ArgumentException(@"No types specified", nameof(types));
            }

            var iobject = new InstanceObject(instance);
            foreach (var type in types)
            {
                RemoveRegistration(type, dispose);
                // Every type points at the same InstanceObject. Removing a type here with dispose
                // true disposes a shared object for all of its other types as well.
                _instances[type] = iobject;
            }
        }

        /// <summary>
        /// Registers a single object instance that gets used all the time.
        /// </summary>
        /// <param name="instance"></param>
        public void RegisterInstances(object instance, bool dispose, bool disposeOnExit, params Type[] types)
        {
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            if (types.Length == 0)
            {
                throw new ArgumentException(@"No types specified", nameof(types));
            }

            var iobject = new InstanceObject(instance, disposeOnExit);
            foreach (var type in types)
            {
                RemoveRegistration(type, dispose);
                _instances[type] = iobject;
            }
        }

        /// <summary>
        /// Removes an existing registration optionally disposing of the registered
        /// object based on the dispose flag.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dispose"></param>
        public void RemoveRegistration(Type type, bool dispose)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // A type holds either a factory or an instance; removing clears both.
            _factoryMethods.Remove(type);
            if (_instances.TryGetValue(type, out var obj))
            {
                _instances.Remove(type);
                if (dispose)
                {
                    obj.DisposeInstance();
                }
            }
        }

        /// <summary>
        /// Removes an existing registration optionally disposing of the registered
        /// object based on the dispose flag.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dispose"></param>
        public void RemoveRegistration<T>(bool dispose)
        {
            RemoveRegistration(typeof(T), dispose);
        }


        /// <summary>
        /// Registers a class, optionally as a singleton, where the
        /// container controls creation and lifetime of the instance.
        /// </summary>
        /// <typeparam name="T">Class the container holds and instantiates</typeparam>
        public void RegisterType<T>(bool singleton = false) where T : class
        {
            RegisterType<T, T>(singleton);
        }

        /// <summary>
        /// Registers an interface/abstract class with a concrete class, optionally as a singleton, where the
        /// container controls creation and lifetime of the instance.
        /// </summary>
        /// <typeparam name="T">Interface or Abstract class the container holds</typeparam>
        /// <typeparam name="TC">Concrete Type that gets instantiated.</typeparam>
        public void RegisterType<T, TC>(bool singleton = false) where T : class
           where TC : T
        {
            var factoryMethod = CreateFactoryMethodForType<T, TC>();

            RegisterFactoryMethod(factoryMethod, singleton);
        }

        /// <summary>
        /// Registers a class under several types.  
        /// Optionally allows you to store multiple types as singletons 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="singleton">Controls whether the created instances are created as singletons
        /// Registers all other types as singletons as the same instance.
        /// </param>
        /// <param name="types">List of types to register. Registered as the same singleton object.</param>
        public void RegisterTypes<T>(bool singleton, params Type[] types) where T : class
        {
            RegisterTypes<T, T>(singleton, types);
        }

        /// <summary>
        /// Registers an interface/abstract class in the container that will hold the instance
        /// returned by the factory method. The container calls this method on any resolution
        /// of the type.
        /// This method allows any instance to be returned.
        /// </summary>
        /// <typeparam name="T">Interface or Abstract class the container holds</typeparam>
        /// <param name="factoryMethod">The method called when an instance is requested</param>
        /// <param name="singleton">Determines whether on first invoke the foactory result or the factory method are stored</param>  
        public void RegisterFactoryMethod<T>(Func<T> factoryMethod, bool singleton) where T : class
        {
            if (factoryMethod == null)
            {
                throw new ArgumentNullException(nameof(factoryMethod));
            }

            Func<T> method = factoryMethod;

            if (singleton)
            {
                // On first resolve the factory result replaces the factory itself, so later
                // resolves hit _instances and skip the factory.
                method = () =>
                {
                    DebugInfo("Invoking factory singleton create for type {0}", typeof(T));
                    var obj = factoryMethod();
                    RemoveRegistration<T>(true);
                    _instances[typeof(T)] = new InstanceObject(obj, true);
                    return obj;
                };
            }

            // Remove any instances if they are registered
            RemoveRegistration(typeof(T), true);

            _factoryMethods[typeof(T)] = () => method();
        }

        /// <summary>
        /// Registers several types in the container that will hold the instance
        /// returned by the factory method. The container calls this method on any resolution
        /// of the types.
        /// </summary>
        /// <param name="factoryMethod">The method called when an instance is requested</param>
        /// <param name="singleton">Determines whether on first invoke the foactory result or the factory method are stored</param>  
        /// <param name="types">The types the factory method is registered for</param>
        public void RegisterFactoryMethod(Func<object> factoryMethod, bool singleton, params Type[] types)
        {
            if (factoryMethod == null)
            {
                throw new ArgumentNullException(nameof(factoryMethod));
            }

            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            if (types.Length == 0)
            {
                throw new ArgumentException(@"No types specified", nameof(types));
            }

            // Copied so the singleton closure is not affected if the caller later changes the
            // array.
            List<Type> typesCopy = types.ToList();
            var method = factoryMethod;
            if (singleton)
            {
                method = () =>
                {
                    DebugInfo("Invoking factory singleton create for types [{0}]", string.Join(",", typesCopy.Select(t => t.Name)));
                    var obj = factoryMethod();
                    var iobject = new InstanceObject(obj, true);
                    foreach (var type in typesCopy)
                    {
                        // On the first resolve of any listed type, every listed type switches to
                        // the one shared instance.
                        RemoveRegistration(type, true);
                        _instances[type] = iobject;
                    }
                    return obj;
                };
            }

            foreach (var type in types)
            {
                RemoveRegistration(type, true);
                _factoryMethods[type] = method;
            }
        }
        #endregion

        /// <summary>
        /// Resolves a registered interface/abstract class and returns it if it 
        /// exists in the Container
        /// </summary>
        /// <typeparam name="T">Abstract class or Interface type to resolve</typeparam>
        /// <returns>an instance of the requested type</returns>
        /// <exception cref="ActivationException">Thrown when the instance requested is not able to be resolved</exception>
        public T Get<T>() where T : class
        {
            // The parent is checked first, so a parent registration shadows a local one for the
            // same type.
            if (_parent != null)
            {
                var obj = _parent.TryResolve(typeof(T), out var found);
                if (found)
                {
                    return (T)obj;
                }
            }

            {
                var obj = TryResolve(typeof(T), out var found);
                if (found)
                {
                    return (T)obj;
                }
            }

            ThrowTypeNotFoundException(typeof(T));

            // Never reached; needed only because the compiler cannot see that the throw helper
            // never returns.
            return null;
        }

        private void RegisterTypes<T, TC>(bool singleton, params Type[] types)
            where T : class where TC : T
        {
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            if (types.Length == 0)
            {
                throw new ArgumentException(@"No types specified", nameof(types));
            }

            var typesCopy = types.ToList();
            var factoryMethod = CreateFactoryMethodForType<T, TC>();
            var method = factoryMethod;
            if (singleton)
            {
                method = () =>
                {
                    var obj = factoryMethod();
                    var iobject = new InstanceObject(obj, true);
                    foreach (var type in typesCopy)
                    {
                        RemoveRegistration(type, true);
                        _instances[type] = iobject;
                    }
                    return obj;
                };
            }

            foreach (var type in types)
            {
                // Remove any instances if they are registered
                RemoveRegistration(type, true);
                _factoryMethods[type] = () => method();
            }
        }

        private Func<T> CreateFactoryMethodForType<T, TC>()
            where T : class where TC : T
        {
            // look for default constructor
            ConstructorInfo defaultConstructor = typeof(TC).GetConstructor(Type.EmptyTypes);
            if (defaultConstructor != null)
            {
                return () =>
                {
                    DebugInfo("Invoking default constructor for type {0}", typeof(TC));
                    return (T)(TC)defaultConstructor.Invoke(new object[] { });
                };
            }

            // Try to match any constructor
            return () =>
            {
                // Try to fulfill constructor based on input parameters
                var constructors = typeof(TC).GetConstructors()
                    .OrderBy(c => c.GetParameters().Count()).ToArray();
                // Passes T for logging and errors although the constructors belong to TC.
                object instance = TryResolveType(typeof(T), constructors, out var found);
                if (!found)
                {
                    ThrowTypeNotFoundException(typeof(T));
                }
                return (T)instance;
            };
        }

        private object TryResolve(Type type, out bool found)
        {
            if (_instances.TryGetValue(type, out var objRef))
            {
                DebugInfo("Returning instance for type {0}", type);
                // Throws instead of returning an owned instance that was already disposed.
                if (objRef.IsDisposed)
                    throw new ObjectDisposedException(type.Name, "Trying to retrieve disposed instance");
                found = true;
                return objRef.Instance;
            }

            if (_factoryMethods.TryGetValue(type, out var factory))
            {
                found = true;
                // Each resolve calls the factory, so non-singletons give a new object each time.
                return factory();
            }
            found = false;
            return null;
        }

        private static void ThrowTypeNotFoundException(Type type)
        {
            throw new ActivationException($"Unresolvable type: {type}");
        }

        private object TryResolveType(Type type, IEnumerable<ConstructorInfo> constructors, out bool found)
        {
            foreach (var c in constructors)
            {
                var obj = TryCreate(type, c, out found);
                if (found)
                {
                    return obj;
                }
            }

            found = false;
            return null;
        }

        private object TryCreate(Type type, ConstructorInfo constructor, out bool found)
        {
            var parameters = constructor.GetParameters();

            // if we don't have a default constructor we try to resolve constructor params
            // if a constructor parameter fails we move on to next constructor
            var parmValues = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var obj = TryResolve(parameters[i].ParameterType, out found);
                if (!found && _parent != null)
                {
                    obj = _parent.TryResolve(parameters[i].ParameterType, out found);
                }
                if (!found)
                {
                    // One unresolvable parameter rejects this constructor and TryResolveType moves
                    // to the next.
                    return null;
                }
                parmValues[i] = obj;
            }
            found = true;

            DebugInfo("Invoking constructor for {0}()", type);

            try
            {
                return constructor.Invoke(parmValues);
            }
            catch (TargetInvocationException tex)
            {
                // Assumes no resolved parameter value is null.
                var parmList = string.Join(",", parmValues.Select(p => p.GetType().Name));
                var parmExpected = string.Join(",", parameters.Select(p => p.ParameterType.Name));
                Logger.Error(tex, "Unable to construct type '" + type.Name + "' : " + tex.Message + "\r\nActual constructor: (" + parmExpected + "), Actual call: (" + parmList + ")");
                throw new TargetInvocationException("Unable to construct type '" + type.Name + "'", tex);
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // Newest first, so objects are disposed before the dependencies created ahead of
                // them.
                foreach (var kvp in _instances.OrderByDescending(i => i.Value.CreationOrder))
                {
                    var obj = kvp.Value;
                    // Skips the container itself if it was registered, avoiding recursive
                    // disposal.
                    if (obj.Instance != null && !obj.Instance.Equals(this))
                    {
                        try
                        {
                            obj.DisposeInstance();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Exception in Container disposeOnExit of type '{0}' : {1}",
                                obj.Instance.GetType(), ex.Message);
                        }
                    }
                }
                _parent = null;
                // Nulling the maps makes any later call throw NullReferenceException rather than
                // use a disposed container.
                _factoryMethods = null;
                _instances = null;
            }
        }
    }
}
