using System;
using System.Linq;
using System.Threading;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.HCI.Manager
{
    /// <summary>
    /// Holds the outgoing data queue and the per-connection buffer accounting used by the sender.
    /// </summary>
    public interface ICommunicationManager : IDisposable
    {
        /// <summary>
        /// Largest data payload per packet, as set through SetDataBufferSize.
        /// </summary>
        int MaxDataPacketLength { get; }

        /// <summary>
        /// highPriority decides which group the connection is in when buffers are shared out.
        /// </summary>
        void AddConnection(ConnectionHandle connectionHandle, bool highPriority);

        void RemoveConnection(ConnectionHandle connectionHandle);

        /// <summary>
        /// Wakes the sending side so that it checks for work; WaitSendEvent is the call on the
        /// other end.
        /// </summary>
        void SignalHciPacketToSend();

        void SetCancellationToken(CancellationToken cancellationToken);

        /// <summary>
        /// Add data to send queue. 
        /// The data will be used and sent over Hci as soon as possible 
        /// </summary>
        /// <param name="dataToSend"></param>
        void PutInSendQueue(DataToSend dataToSend);

        /// <summary>
        /// Takes the next data to send from the queue.
        /// </summary>
        FetchedDataToSend GetDataToSend();

        /// <summary>
        /// Blocks until a send is signalled; the bool result reports how the wait ended.
        /// </summary>
        bool WaitSendEvent();

        /// <summary>
        /// Sets one (Data Packet Length) of the data buffer sizes by issuing HCI_LE_Set_Host_ACL_Buffers and then reads it from downloader
        /// </summary>
        /// <param name="dataPacketLength"></param>
        /// <param name="totalNumDataPackets"></param>
        void SetDataBufferSize(int dataPacketLength, int totalNumDataPackets);

        /// <summary>
        /// Returns buffers to a connection, for example after the controller reports packets as
        /// completed.
        /// </summary>
        void AddDataBuffers(ConnectionHandle connectionHandle, int dataBuffersToAdd);
    }
}
