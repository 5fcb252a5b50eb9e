/*
 * Payload for each changed adapter: the kind of change detected and the adapter's entry from the
 * new list, not the previous one. The properties are writable and one instance goes to every
 * subscriber, so a change made by one handler is seen by later handlers.
 */
using System;

namespace CyveZo.Fuse2.SignIn.Support
{
    public class StatusChangedEventArgs:EventArgs
    {
        private NetworkChangeType _NetworkChangeType;
        private NetworkDeviceObject _NetworkDeviceChanged;

        public StatusChangedEventArgs( NetworkChangeType changeType, NetworkDeviceObject deviceObject )
        {
            _NetworkChangeType  = changeType;
            _NetworkDeviceChanged = deviceObject;
        }

        public NetworkChangeType NetworkChangeType
        {
            get { return _NetworkChangeType; }
            set { _NetworkChangeType = value; }
        }

        public NetworkDeviceObject NetworkDeviceChanged
        {
            get { return _NetworkDeviceChanged; }
            set { _NetworkDeviceChanged = value; }
        }
    }
}
