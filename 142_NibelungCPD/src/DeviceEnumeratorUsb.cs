/*
 * Refreshes the inherited Devices cache from the USB bus. DeviceEnumeratorBase decides when to
 * call the worker, then filters and orders whatever it leaves in the cache. Cached devices whose
 * paths are still found keep their entries, new paths get fresh entries, and devices no longer
 * found are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Device;
using CyveZo.Nibelung.Device.HID;
using Nibelung.CPD.Exceptions;

namespace Nibelung.CPD
{
    /// <summary>
    /// Implements DeviceEnumeratorBase using native windows USB-APIs
    /// </summary>
    internal class DeviceEnumeratorUsb : DeviceEnumeratorBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public DeviceEnumeratorUsb()
        {
            Logger.Debug("Instantiating {0}()", GetType().Name);
        }

        /// <summary>
        /// The queries below read Devices lazily. They are only evaluated when ToList runs, which
        /// happens before the new list is assigned, so every comparison uses the previous cache.
        /// </summary>
        protected override void EnumerateDevicesWorker(bool includeBrickedDevices)
        {
            try
            {
                var index = 0;
                var factory = new UsbDeviceFactory();
                var helper = new UsbBusDeviceDetectHelper();
                var foundDevices = helper.FindDevicePaths(false);

                var newPaths =
                     from p in foundDevices
                     where !Devices.Any(d => d.Win32DevicePath.Equals(p, StringComparison.InvariantCulture))
                     select p;

                var currentPaths =
                    from d in Devices
                    where foundDevices.Any(p => d.Win32DevicePath.Equals(p, StringComparison.InvariantCulture))
                    select d;

                // Indices restart at 0 on every call and are handed out while ToList enumerates.
                // New USB devices get 0, 1, and so on, and any HID devices continue after them;
                // cached devices keep their old index.
                IEnumerable<IEnumeratedDevice> usbDevices =
                    from p in newPaths select new EnumeratedDevice(factory, p, (index++), true);

                if (includeBrickedDevices)
                {
                    // HID devices are not matched against the cache, so each call with
                    // includeBrickedDevices creates new entries for them.
                    var hidDevicePaths = HidDevice.FindHids();
                    IEnumerable<IEnumeratedDevice> hidDevices =
                        from d in hidDevicePaths select new EnumeratedHidDevice(d, (index++));

                    usbDevices = usbDevices.Concat(hidDevices);
                }

                Devices = usbDevices.Union(currentPaths).ToList();
            }
            catch (DidNotFindNoNoahLINKWirelessException ex)
            {
                // Detection failures from the device layer are rethrown as this library's own
                // exception types, keeping the message and the original exception as inner.
                throw new NoNoahLINKWirelessFoundException(ex.Message, ex);
            }
            catch (MoreThanOneNoahLINKWirelessException ex)
            {
                throw new MultipleNoahLINKWiressException(ex.Message, ex);
            }
            catch (NoahLinkDetectionException ex)
            {
                throw new NoahLINKWirelessException(ex.Message, ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Logger.Debug("Disposing {0}()", GetType().Name);
            }

            base.Dispose(disposing);
        }
    }
}
