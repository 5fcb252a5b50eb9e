using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// A wired fitting network without hardware: the bytes sent go into Buffer and the bytes
    /// received are taken from it, and detection finds the instruments listed in Nodes.
    /// </summary>
    public class SimulatedCommunicationDevice : I2CCommunicationDevice
    {
        /// <summary>
        /// Public and shared, so a test can fill or inspect it directly.
        /// </summary>
        public List<byte> Buffer = new List<byte>();

        /// <summary>
        /// The instruments on the simulated network.
        /// </summary>
        public List<FittingNetworkNode> Nodes { get; } = new List<FittingNetworkNode>();

        private class SimulatedNodeDiscoverer : FittingNodeDiscoverer
        {
            public SimulatedNodeDiscoverer(SimulatedCommunicationDevice device) : base(device)
            {
            }

            protected override void WorkerThreadStart(WorkItem workItem)
            {
                var nodes = ((SimulatedCommunicationDevice)CommunicationDevice).Nodes.ToArray();
                foreach (var node in nodes)
                {
                    ReportNode(node, null);
                }
                IsBusy = false;
                EventWaitHandle.Set();
                ReportCompletion(new NetworkDiscoveryCompletedEventArgs(nodes, null, CancellationPending));
            }
        }

        /// <summary>
        /// Lists the simulated programmer among the available devices once one has been made, as a
        /// plugged-in programmer is listed; the device of that name is then the one made first.
        /// </summary>
        private class SimulatedCommunicationDeviceEnumerator : CommunicationDeviceEnumerator<SimulatedCommunicationDevice>
        {
            public override void EnumerateDevices()
            {
                if (made)
                {
                    DeviceIds = new List<CommunicationDeviceId> { new CommunicationDeviceId("SimulatedCommunicationDevice") };
                }
            }
        }

        private static bool made;

        public SimulatedCommunicationDevice()
        {
            CommunicationDeviceId = new CommunicationDeviceId("SimulatedCommunicationDevice");
            Enumerator = new SimulatedCommunicationDeviceEnumerator();
            // Each new instance is registered in the cache, so CreateChannel adds a new cached
            // device on every call.
            CommunicationDeviceCache.AddToCache(this);
            made = true;
        }

        public override void Close()
        {
        }

        public override void Open()
        {
        }

        public override FittingNodeDiscoverer CreateDiscoverer()
        {
            return new SimulatedNodeDiscoverer(this);
        }

        protected override void SendCore(Side side, byte address, byte[] array, int offset, int count)
        {
            lock (Buffer)
            {
                Buffer.AddRange(array.Skip(offset).Take(count));
            }
        }

        protected override void ReceiveCore(Side side, byte address, byte[] array, int offset, int count)
        {
            lock (Buffer)
            {
                var received = Math.Min(count, Buffer.Count);
                Buffer.CopyTo(0, array, offset, received);
                Buffer.RemoveRange(0, received);
            }
        }

        protected override void SetI2CSpeedCore(Side side, I2CSpeed speed)
        {
        }

        /// <summary>
        /// There is no transfer limit, so range checks based on these values never reject a size.
        /// </summary>
        public override int MaxReceiveBytes => int.MaxValue;

        public override int MaxSendBytes => int.MaxValue;

        public override string Name => "SimulatedCommunicationDevice";

        public override Protocols CurrentProtocol => Protocols.None;

        internal bool Disposed { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Disposed = true;
        }

        public static Channel CreateChannel(Side side = Side.Left)
        {
            var channel = Channel.CreateChannel(new SimulatedCommunicationDevice(), side);
            channel.CurrentProtocol = Protocols.None;
            return channel;
        }
    }
}
