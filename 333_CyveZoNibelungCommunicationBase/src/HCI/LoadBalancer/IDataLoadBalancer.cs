/*
 * Declares a per-connection send queue: connections are added with a priority flag, data is queued
 * and fetched for sending, buffer use is adjusted by a delta, and queue lengths and stats are
 * reported.
 */
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer
{
    public interface IDataLoadBalancer
    {
        FetchedDataToSend GetDataToSend();

        void FreeUpDataBuffer(ConnectionHandle connectionHandle, int delta);

        void AddDataToSend( DataToSend dataToSend );

        void AddConnection(ConnectionHandle connectionHandle, bool highPriority );

        void RemoveConnection( ConnectionHandle connectionHandle );

        int GetQueueLength( ConnectionHandle connectionHandle );

        ConnectEntryStats[] GetStats();
    }
}
