using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Create instance of an IController implementation. Will be deprecated.
    /// </summary>
    public interface IControllerFactory
    {
        /// <summary>
        /// Both getters require a reference type. That constraint is what lets GetControllerNoThrow
        /// return null for a missing controller.
        /// </summary>
        T GetController<T>(ConnectionHandle connectionHandle) where T : class, IController;

        /// <summary>
        /// Returns the requested controller for the given session state. Will not throw and will return
        /// null if the controller isn't instantiated.
        /// </summary>
        /// <typeparam name="T">The controller to retrieve</typeparam>
        /// <param name="connectionHandle">The session state for which to retrieve the controller</param>
        /// <returns>The instantiated controller or null.</returns>
        T GetControllerNoThrow<T>(ConnectionHandle connectionHandle) where T : class, IController;

        /// <summary>
        /// Remove all taken controller to ensure release of resources
        /// </summary>
        void RemoveControllersByHandle(ConnectionHandle connectionHandle);

        /// <summary>
        /// Remove all taken controller to ensure release of resources
        /// </summary>
        void RemoveAll();
    }
}
