using System.Collections.Generic;

namespace CyveZo.Ratatosk.Communication
{
    public class SimulatedCommunicationDevice : CommunicationDevice
    {
        /// <summary>
        /// Public and shared, so a test can fill or inspect it directly.
        /// </summary>
        public List<byte> Buffer = new List<byte>();

        private class SimulatedCommunicationDeviceEnumerator : CommunicationDeviceEnumerator
        {
            public override void EnumerateDevices()
            {
            }
        }

        public SimulatedCommunicationDevice()
        {
            CommunicationDeviceId = new CommunicationDeviceId("SimulatedCommunicationDevice");
            Enumerator = new SimulatedCommunicationDeviceEnumerator();
            // Each new instance is registered in the cache, so CreateChannel adds a new cached
            // device on every call.
            CommunicationDeviceCache.AddToCache(this);
        }

        public override void Close()
        {
        }

        public override void Open()
        {
        }

        public override FittingNodeDiscoverer CreateDiscoverer()
        {
            // No discovery is available, so callers must handle a null discoverer.
            return null;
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
