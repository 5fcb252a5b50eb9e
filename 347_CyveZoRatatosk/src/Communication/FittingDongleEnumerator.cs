/*
 * Enumerates the attached fitting dongles and keeps the results in three parallel collections: the
 * base class's DevicePaths and _deviceIds lists, plus a map from each device's Index to its
 * enumerated device. CreateDevice turns one of those ids into a FittingDongle. GetEnumeratedDevice
 * looks an enumerated device up by Index, so it only finds entries added since the last Clear.
 * Clear must empty both the base lists and the local map, and EnumerateDevices calls it first so
 * every pass starts from nothing.
 */
using Nibelung.CPD;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using NLog;

namespace CyveZo.Ratatosk.Communication
{
    [CLSCompliant(false)]
    public class FittingDongleEnumerator : CommunicationDeviceEnumerator<FittingDongle>, IDisposable
    {
        /// <summary>
        /// Static, so enumeration is serialized across all enumerator instances and not just within
        /// one.
        /// </summary>
        private static readonly object EnumerateDevicesLock = new object();

        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");

        private readonly DeviceEnumerator enumerator = new DeviceEnumerator();
        /// <summary>
        /// Keyed by the enumerated device's Index. EnumerateDevices fills it, Clear empties it, and
        /// GetEnumeratedDevice reads it.
        /// </summary>
        private readonly Dictionary<int, IEnumeratedDevice> enumerateDevices = new Dictionary<int, IEnumeratedDevice>();

        public override void EnumerateDevices()
        {
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace("FittingDongleEnumerator.EnumerateDevices:>");
            }

            lock (EnumerateDevicesLock)
            {
                try
                {
                    // Earlier results are dropped before re-enumerating. If an exception occurs,
                    // the lists keep only what was added before the failure.
                    Clear();
                    enumerator.Clear();
                    // Sorting by Win32DevicePath gives DevicePaths and _deviceIds the same order
                    // on every call.
                    var enumeratedDevices = enumerator
                        .EnumerateAllDevices(true)
                        .OrderBy(d => d.Win32DevicePath)
                        .ToList();

                    foreach (var enumeratedDevice in enumeratedDevices)
                    {
                        var indexString = enumeratedDevice.Index.ToString(CultureInfo.InvariantCulture);
                        var win32DevicePath = enumeratedDevice.Win32DevicePath;
                        // The device path is preferred as the id. For example, a device with Index
                        // 3 and no path gets the id "3".
                        var deviceId = win32DevicePath ?? indexString;

                        DevicePaths.Add(deviceId);
                        _deviceIds.Add(new CommunicationDeviceId("FittingDongle", indexString, deviceId, true, win32DevicePath));
                        // The indexer assignment means a repeated Index overwrites the earlier
                        // entry, so the last one wins.
                        enumerateDevices[enumeratedDevice.Index] = enumeratedDevice;
                    }

                    if (Logger?.IsTraceEnabled == true)
                    {
                        Logger.Trace($"{nameof(FittingDongleEnumerator)}.{nameof(EnumerateDevices)}:< Identified {enumeratedDevices.Count} devices");
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, so callers just see fewer (or no)
                    // devices.
                    Logger.Error(ex, "I Exception in EnumerateDevices : {0}", ex.Message);
                }
            }
        }

        public override CommunicationDevice CreateDevice(CommunicationDeviceId deviceId)
        {
            // An empty or null InstanceName selects the parameterless FittingDongle constructor;
            // otherwise the name is passed on.
            if (string.IsNullOrEmpty(deviceId.InstanceName))
            {
                return new FittingDongle
                {
                    CommunicationDeviceId = deviceId
                };
            }
            return new FittingDongle(deviceId.InstanceName)
            {
                CommunicationDeviceId = deviceId
            };
        }

        public override void Clear()
        {
            base.Clear();
            enumerateDevices.Clear();
        }

        internal IEnumeratedDevice GetEnumeratedDevice(int instance)
        {
            // Throws KeyNotFoundException if the Index was not seen in the last enumeration or
            // Clear has run since.
            return enumerateDevices[instance];
        }

        #region IDisposable Support

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><code>true</code> to release both managed and unmanaged resources; <code>false</code> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                enumerator?.Dispose();
            }
        }

        #endregion // IDisposable Support
    }
}
