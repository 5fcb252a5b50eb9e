/*
 * Forwards device arrival and removal events from a WMI-based watcher for one vendor and product
 * id to this object's own subscribers, gated by a process-wide registry. The constructor
 * subscribes to the watcher and claims the registry's single slot, so constructing a second live
 * instance throws. Each event checks the registry's relay flag before it is forwarded. Dispose
 * clears subscribers, frees the slot and then disposes the watcher.
 */
namespace CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification
{
    using System;


    public sealed class DeviceChangeNotificationHandler : IDisposable
    {
        ManagementObjectHandler wmiHandler;

        public EventHandler<DeviceChangedEventArgs> OnDeviceArrived;
        public EventHandler<DeviceChangedEventArgs> OnDeviceRemoved;


        public DeviceChangeNotificationHandler(int vid, int pid)
        {
            wmiHandler = new ManagementObjectHandler(vid, pid);
            wmiHandler.OnDeviceArrived += OnDeviceArrivedHandler;
            wmiHandler.OnDeviceRemoved += OnDeviceRemovedHandler;

            DeviceChangeNotificationRegistry.Instance.Register();
        }

        ~DeviceChangeNotificationHandler()
        {
            wmiHandler?.Dispose();
        }

        /// <summary>
        /// A removal that arrives while relaying is off is dropped, and the flag stays off.
        /// </summary>
        void OnDeviceRemovedHandler(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (!DeviceChangeNotificationRegistry.Instance.RelayNotifications)
            {
                return;
            }
            this.OnDeviceRemoved?.Invoke(this, deviceChangedEventArgs);
        }

        /// <summary>
        /// When relaying is off, the next arrival switches it back on and is itself swallowed, so
        /// only later events reach subscribers.
        /// </summary>
        void OnDeviceArrivedHandler(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (!DeviceChangeNotificationRegistry.Instance.RelayNotifications)
            {
                DeviceChangeNotificationRegistry.Instance.RelayNotifications = true;
                return;
            }
            this.OnDeviceArrived?.Invoke(this, deviceChangedEventArgs);
        }

        public void Dispose()
        {
            if (wmiHandler != null)
            {
                try
                {
                    OnDeviceArrived = null;
                    OnDeviceRemoved = null;

                    // Unregistering also turns the relay flag back on for the next instance.
                    DeviceChangeNotificationRegistry.Instance.UnRegister();

                    if (wmiHandler.OnDeviceArrived != null)
                    {
                        wmiHandler.OnDeviceArrived -= OnDeviceArrivedHandler;
                    }
                    if (wmiHandler.OnDeviceRemoved != null)
                    {
                        wmiHandler.OnDeviceRemoved -= OnDeviceRemovedHandler;
                    }
                }
                finally
                {
                    // Runs even if unregistering or unsubscribing throws; nulling the field makes
                    // repeated Dispose calls do nothing.
                    wmiHandler.Dispose();
                    wmiHandler = null;
                }
            }
        }
    }
}
