/*
 * Holds the process-wide state that device change handlers share: whether one handler is
 * registered and whether its notifications are relayed. Both flags are read and written under one
 * lock.
 */
namespace CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification
{
    using System;


    public class DeviceChangeNotificationRegistry
    {
        public static DeviceChangeNotificationRegistry Instance = new DeviceChangeNotificationRegistry();
        private bool registered;
        private bool relay = true;
        private readonly object lockObject = new object();


        private DeviceChangeNotificationRegistry() { }

        public bool RelayNotifications
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.relay;
                }
            }
            set
            {
                lock (this.lockObject)
                {
                    this.relay = value;
                }
            }
        }

        /// <summary>
        /// Claims the single slot and turns relaying on. A second call before UnRegister throws,
        /// and because the check and the set happen in one locked step, two racing callers cannot
        /// both succeed.
        /// </summary>
        public void Register()
        {
            bool wasAlreadyRegistered;
            lock (this.lockObject)
            {
                wasAlreadyRegistered = this.registered;
                if (!wasAlreadyRegistered)
                {
                    this.registered = true;
                    this.relay = true;
                }
            }
            if (wasAlreadyRegistered)
            {
                throw new InvalidOperationException("There can only be one DeviceChangeNotificationHandler registered.");
            }
        }

        /// <summary>
        /// Succeeds even when nothing was registered, and turns relaying back on.
        /// </summary>
        public void UnRegister()
        {
            lock (this.lockObject)
            {
                this.registered = false;
                this.relay = true;
            }
        }
    }
}
