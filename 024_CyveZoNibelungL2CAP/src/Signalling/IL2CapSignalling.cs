using System;

using CyveZo.Nibelung.L2CAP.Signalling.Handlers;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    /// <summary>
    /// Provides methods for control of the signalling link
    /// </summary>
    public interface IL2CapSignalling : IDisposable
    {
        void Start();
        void Stop();

        /// <summary>
        /// When throwOnNotFound is false, the caller has to expect a missing handler.
        /// </summary>
        T GetSignallingHandler<T>(bool throwOnNotFound) where T: class, IL2CapSignallingHandler;
    }
}
