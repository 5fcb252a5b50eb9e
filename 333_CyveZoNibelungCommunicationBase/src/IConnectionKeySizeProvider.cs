using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    ///     Dependency Injection Interface used by SMP Classes to provide encrypted key length on a per connection basis
    /// </summary>
    internal interface IConnectionKeySizeProvider
    {
        /// <summary>
        /// Internal, so it is visible only inside this assembly. The size is returned per
        /// connection handle.
        /// </summary>
        int GetKeySizeForConnection(ConnectionHandle connectionHandle);
    }
}
