using System;

namespace CyveZo.Nibelung.Communication.IoC
{
    /// <summary>
    /// Interface for the IoC container.
    /// </summary>
    public interface IContainer : IDisposable
    {
        /// <summary>
        /// Registers the instance.
        /// </summary>
        /// <typeparam name="T">Base type</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="disposeOnExit">if set to <c>true</c> disposes the instance when exiting the program.</param>
        void RegisterInstance<T>(T instance, bool disposeOnExit = true) where T : class;

        /// <summary>
        /// Registers the instance.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="instance">The instance.</param>
        void RegisterInstance(Type type, object instance);

        /// <summary>
        /// Registers the instances. Automatically find the interfaces and registers them accordingly.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="dispose">if set to <c>true</c> [dispose].</param>
        /// <param name="types">The types.</param>
        void RegisterInstances(
            object instance,
            bool dispose,
            params Type[] types);

        /// <summary>
        /// Registers the instances. Automatically find the interfaces and registers them accordingly.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="dispose">if set to <c>true</c> [dispose].</param>
        /// <param name="disposeOnExit">if set to <c>true</c> [dispose on exit].</param>
        /// <param name="types">The types.</param>
        void RegisterInstances(
            object instance,
            bool dispose,
            bool disposeOnExit,
            params Type[] types);

        /// <summary>
        /// Removes the registration.
        /// </summary>
        /// <typeparam name="T">Base type</typeparam>
        /// <param name="dispose">if set to <c>true</c> disposes.</param>
        void RemoveRegistration<T>(bool dispose);

        /// <summary>
        /// Removes the registration.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="dispose">if set to <c>true</c> disposes.</param>
        void RemoveRegistration(Type type, bool dispose);

        /// <summary>
        /// Registers the factory method.
        /// </summary>
        /// <typeparam name="T">Base type</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="singleton">if set to <c>true</c> sets it as singleton.</param>
        void RegisterFactoryMethod<T>(Func<T> instance, bool singleton = false) where T : class;

        /// <summary>
        /// Registers the factory method. Automatically find the interfaces and registers them accordingly.
        /// </summary>
        /// <param name="factoryMethod">The instance.</param>
        /// <param name="singleton">if set to <c>true</c> sets it as singleton.</param>
        /// <param name="types">The types.</param>
        void RegisterFactoryMethod(Func<object> factoryMethod, bool singleton, params Type[] types);

        /// <summary>
        /// Registers the type.
        /// </summary>
        /// <typeparam name="T">Base type</typeparam>
        /// <param name="singleton">if set to <c>true</c> [singleton].</param>
        void RegisterType<T>(bool singleton = false) where T : class;

        /// <summary>
        /// Registers the type.
        /// </summary>
        /// <typeparam name="T">Base type</typeparam>
        /// <typeparam name="TC">The type of the c.</typeparam>
        /// <param name="singleton">if set to <c>true</c> [singleton].</param>
        void RegisterType<T, TC>(bool singleton = false) where T : class where TC : T;

        /// <summary>
        /// Registers the specified types.
        /// </summary>
        /// <typeparam name="T">Base type</typeparam>
        /// <param name="singleton">if set to <c>true</c> [singleton].</param>
        /// <param name="types">The types.</param>
        void RegisterTypes<T>(bool singleton, params Type[] types) where T : class;

        /// <summary>
        /// Gets an instance of the base type.
        /// </summary>
        /// <typeparam name="T">Base type</typeparam>
        /// <returns>The implementation of the base type.</returns>
        T Get<T>() where T : class;
    }
}
