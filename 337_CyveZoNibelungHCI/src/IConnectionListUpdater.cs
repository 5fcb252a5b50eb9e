/*
 * Adds changes to IConnectionList. RemoveConnection's two flags choose whether an unknown handle
 * throws and whether the removed connection is disposed.
 */
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base;

namespace CyveZo.Nibelung.HCI
{
    public interface IConnectionListUpdater : IConnectionList
    {
        void AddConnection(IConnection connection);
        IConnection RemoveConnection(ConnectionHandle connectionHandle,
                                     bool throwOnUnknownHandle,
                                     bool disposeConnection);
        void RemoveAllConnections();
    }
}
