/*
 * A communication device that performs no I/O. Open and Close do nothing, no discoverer is
 * created, and the send and receive limits are unbounded. Its public Buffer is the byte store that
 * NullMemory8Strategy reads and writes. The constructor gives the device the id "NullDevice" and
 * adds it to CommunicationDeviceCache.
 */
using CyveZo.Ratatosk.Communication;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Production
{
    internal class NullCommunication : CommunicationDevice
    {
        public List<byte> Buffer = new List<byte>();

        public NullCommunication() 
        {
            // The device id is assigned through ReflectionHelper rather than by direct assignment.
            ReflectionHelper.SetProperty(this, nameof(CommunicationDeviceId), new CommunicationDeviceId("NullDevice"));
            this.Enumerator = new NullEnumerator();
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
            return null;
        }

        public override int MaxReceiveBytes { get { return int.MaxValue; } }
        public override int MaxSendBytes { get { return int.MaxValue; } }
        public override string Name { get { return "NullCommunication"; } }
        public override Protocols CurrentProtocol {get { return Protocols.None; } }

        class NullEnumerator : CommunicationDeviceEnumerator
        {
            public override void EnumerateDevices()
            {
                // Enumerating devices throws NotImplementedException.
                throw new System.NotImplementedException();
            }
        }

        internal bool Disposed { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The flag is set after base disposal, so callers can check whether this device has
            // been disposed.
            Disposed = true;
        }
    }
}
