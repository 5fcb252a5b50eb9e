using System;
using System.Collections.Generic;
using System.Threading;
using CyveZo.Ratatosk.NodePublishing;
using CyveZo.Ratatosk.NodeProcessing;
using CyveZo.Ratatosk.Helpers;
using NLog;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Runs one discovery at a time on a worker thread for a communication device and reports
    /// the nodes it finds and its completion through events. Subclasses do the scan in
    /// WorkerThreadStart.
    /// </summary>
    public abstract class FittingNodeDiscoverer : IDisposable
    {
        protected static readonly Logger Logger = LogManager.GetLogger("Ratatosk.FittingNodeDiscoverer");

        private WorkItem _lastWorkItem;
        private Thread _workerThread;

        protected FittingNodeDiscoverer(CommunicationDevice communicationDevice)
        {
            CommunicationDevice = communicationDevice ?? throw new ArgumentNullException(nameof(communicationDevice));
            EventWaitHandle = new ManualResetEvent(true);
        }

        public event EventHandler<NetworkDiscoveryCompletedEventArgs> NetworkDiscoveryCompletedHandler;
        public event EventHandler<NetworkDiscoveryProgressEventArgs> NetworkDiscoveryProgressHandler;
        public event EventHandler<NetworkNodeDiscoveredEventArgs> NetworkNodeDiscoveredHandler;

        protected CommunicationDevice CommunicationDevice { get; }

        /// <summary>
        /// Set while no discovery runs; reset when one starts.
        /// </summary>
        protected ManualResetEvent EventWaitHandle { get; private set; }

        public bool IsBusy { get; protected set; }

        protected bool IsPaused { get; set; }

        /// <summary>
        /// While set, found nodes are not reported.
        /// </summary>
        protected bool NoReporting { get; set; }

        protected bool CancellationPending { get; private set; }

        /// <summary>
        /// Set by Pause: the scan stops without counting as cancelled.
        /// </summary>
        protected bool DoStop { get; private set; }

        public void PerformDiscovery(DiscoverStartOptions options, bool resume, bool preserveStateDuringWiredDetection)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            Start(new WorkItem(options, resume, preserveStateDuringWiredDetection));
        }

        /// <summary>
        /// Runs the last discovery again, keeping the nodes found so far.
        /// </summary>
        public void ResumeDiscovery()
        {
            if (_lastWorkItem == null)
            {
                throw new InvalidOperationException("No discovery to resume.");
            }
            Start(new WorkItem(_lastWorkItem.Options, true, _lastWorkItem.PreserveStateDuringWiredDetection));
        }

        public void Cancel()
        {
            CancellationPending = true;
        }

        public void Pause()
        {
            IsPaused = true;
            DoStop = true;
        }

        private void Start(WorkItem workItem)
        {
            if (IsBusy)
            {
                throw new InvalidOperationException("A discovery is already running.");
            }
            _lastWorkItem = workItem;
            CancellationPending = false;
            DoStop = false;
            IsBusy = true;
            EventWaitHandle.Reset();
            _workerThread = new Thread(() => Run(workItem)) { IsBackground = true, Name = GetType().Name };
            _workerThread.Start();
        }

        private void Run(WorkItem workItem)
        {
            try
            {
                WorkerThreadStart(workItem);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Discovery failed");
                IsBusy = false;
                EventWaitHandle.Set();
                ReportCompletion(new NetworkDiscoveryCompletedEventArgs(new FittingNetworkNode[0], ex, CancellationPending));
            }
        }

        protected abstract void WorkerThreadStart(WorkItem workItem);

        protected void ReportNode(FittingNetworkNode fittingNetworkNode, IProductIdentifier networkNode)
        {
            if (NoReporting)
            {
                return;
            }
            EventHelpers.InvokeUserEvent(Logger, this, "NetworkNodeDiscovered", NetworkNodeDiscoveredHandler, new NetworkNodeDiscoveredEventArgs(networkNode, fittingNetworkNode));
        }

        protected void ReportProgress(int percentage)
        {
            EventHelpers.InvokeUserEvent(Logger, this, "NetworkDiscoveryProgress", NetworkDiscoveryProgressHandler, new NetworkDiscoveryProgressEventArgs(percentage));
        }

        protected void ReportCompletion(NetworkDiscoveryCompletedEventArgs args)
        {
            EventHelpers.InvokeUserEvent(Logger, this, "NetworkDiscoveryCompleted", NetworkDiscoveryCompletedHandler, args);
        }

        public void Dispose()
        {
            Cancel();
            _workerThread?.Join(TimeSpan.FromSeconds(5));
            EventWaitHandle.Dispose();
        }

        /// <summary>
        /// What one discovery run was asked to do.
        /// </summary>
        protected class WorkItem
        {
            public WorkItem(DiscoverStartOptions options, bool resume, bool preserveStateDuringWiredDetection)
            {
                Options = options;
                Resume = resume;
                PreserveStateDuringWiredDetection = preserveStateDuringWiredDetection;
            }

            public DiscoverStartOptions Options { get; }
            public bool Resume { get; }
            public bool PreserveStateDuringWiredDetection { get; }
            public int Duration => (int)Options.Duration.TotalSeconds;
            public IEnumerable<FittingNetworkNode> Prime => Options.PrimedNodes;
            public Protocols DetectionProtocols => Options.DetectionProtocols;
            public bool ExactDetect => Options.ExactDetect;
            public NodePublishingMode NodePublishingMode => Options.NodePublishingMode;
            public DetectionDeviceType DetectionDeviceType => Options.DetectionDeviceType;
            public PublishingRules PublishingRules => Options.NodePublishingRules;
            public bool ReadDeviceModel => Options.ReadDeviceModel;
        }
    }
}
