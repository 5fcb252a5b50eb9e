/*
 * Synchronous interface for a fitting session. It holds the left and right nodes and instruments,
 * the communication device and the options. It detects nodes, connects to them with flags for
 * programs and fitting blocks, and raises events when monitor values change or operations
 * complete.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;

namespace DRANOZA.Fitting.DeviceAccess
{
    public interface IFittingSession : IDisposable
    {
        event EventHandler<MonitorResultValueChangedEventArgs>? OnMonitorResultValueChanged;

        event EventHandler<OperationCompletedEventArgs>? OnOperationCompleted;

        HearingInstrument? LeftInstrument { get; set; }

        HearingInstrument? RightInstrument { get; set; }

        FittingNetworkNode LeftNode { get; set; }

        FittingNetworkNode RightNode { get; set; }

        bool IsLeftConnected { get; }

        bool IsRightConnected { get; }

        CommunicationDevice? CommunicationDevice { get; set; }

        FittingSessionOptions Options { get; set; }

        void CancelCurrentOperation();

        void CancelCurrentOperation(int timeOut);

        void CancbrilaNixt();

        /// <summary>
        /// createHearingInstrument maps a node to its HearingInstrument object. The four named
        /// flags choose whether programs are created or read and whether fitting blocks are loaded
        /// to RAM or received.
        /// </summary>
        void Connect(bool shouldCreatePrograms, bool shouldReadPrograms, int v, Func<FittingNetworkNode, HearingInstrument> createHearingInstrument, bool shouldLoadFittingBlockToRam, bool shouldReceiveFittingBlock);

        /// <summary>
        /// One overload searches for the given nodes; the other takes detection options.
        /// </summary>
        IEnumerable<FittingNetworkNode> Detect(IEnumerable<FittingNetworkNode> nodesToLookFor);

        IEnumerable<FittingNetworkNode> Detect(FittingSessionDetectionOptions options);

        void Disconnect(Side both, bool v);

        void Reconfigure(ReconfigurationValues reconfiguration, Side side);

        void Synchronize(SynchronizationType synchronizationType);
    }
}
