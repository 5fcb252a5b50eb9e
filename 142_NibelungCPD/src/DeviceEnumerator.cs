using NLog;
using CyveZo.Nibelung.Core;
using System;
using Nibelung.CPD.Exceptions;
using Nibelung.Domain;

namespace Nibelung.CPD
{
    /// <summary>
    /// Implements IDeviceEnumerator using native windows USB-APIs
    /// </summary>
    public class DeviceEnumerator : IDeviceEnumerator
    {
        /// <summary>
        /// Normally null, but used in UT to check that we found only one noahlink (will contain the result of the last call to EnumerateDevices)
        /// </summary>
        internal static IEnumeratedDevice SingleAirlinkFound;

        /// <summary>
        /// Not readonly, because ChangeEnumerator swaps it for another enumerator at run time.
        /// </summary>
        private IDeviceEnumerator _enumerator;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor instantiating the instance
        /// </summary>
        public DeviceEnumerator()
        {
            _enumerator = new DeviceEnumeratorUsb();
        }

        /// <summary>
        /// Will clear the cache of enumerated devices
        /// </summary>
        /// <remarks>Must support passing invalid invocations</remarks>
        public void Clear()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "DeviceEnumerator.Clear()");

            _enumerator.Clear();
        }

        /// <summary>
        /// Will enumerate the devices available on the bus, like EnumerateDevices(false, false)
        /// </summary>
        /// <returns>Devices found</returns>
        /// <remarks>Must support passing invalid invocations</remarks>
        public IEnumeratedDevice[] EnumerateDevices()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "DeviceEnumerator.EnumerateDevices()");

            return _enumerator.EnumerateDevices();
        }

        /// <summary>
        /// Will enumerate the devices available on the bus, like EnumerateDevices(includeNonBle, false)
        /// </summary>
        /// <returns>Devices found</returns>
        /// <remarks>Must support passing invalid invocations</remarks>
        public IEnumeratedDevice[] EnumerateAllDevices(bool includeNonBle)
        {
            ApiLoggingHelpers.LogApiCall(Logger, "DeviceEnumerator.EnumerateAllDevices(includeNonBle: {0})", includeNonBle);

            return _enumerator.EnumerateAllDevices(includeNonBle);
        }

        /// <summary>
        /// Will enumerate the devices available on the bus
        /// </summary>
        /// <param name="includeNonBle">Should also include NoahLINK(TM) Wireless 2.x devices but should still only allow connection initiation to NoahLINK(TM) Wireless 3.x</param>
        /// <param name="includeBrickedDevices">Do include devices that requires firmware update, these can ONLY be used the NoahLINK(TM) Wireless API for firmware update, and devices for preprogrammed firmware</param>
        /// <returns>Devices found</returns>
        /// <remarks>Must support passing invalid invocations</remarks>
        public IEnumeratedDevice[] EnumerateAllDevices(bool includeNonBle, bool includeBrickedDevices)
        {
            ApiLoggingHelpers.LogApiCall(Logger, "EnumerateAllDevices(includeNonBle: {0}, includeBrickedDevices: {1})", includeNonBle, includeBrickedDevices);

            return _enumerator.EnumerateAllDevices(includeNonBle, includeBrickedDevices);
        }

        /// <summary>
        /// Will enumerate the devices available on the bus and checks that only one NoahLINK(TM) Wireless can be found
        /// </summary>
        /// <returns>The only NoahLINK(TM) Wireless found</returns>
        /// <remarks>
        /// Will throw NoNoahLinkWirelessFoundException if no airlink found.
        /// Will throw NoahLinkException if more than one airlink found.
        /// Must support passing invalid invocations
        /// </remarks>
        /// 
        public IEnumeratedDevice GetExactlyOneNoahLinkWireless()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "DeviceEnumerator.GetExactlyOneNoahLinkWireless()");

            // Kept in a static field, so the last result is shared by all instances; it stays
            // unchanged when the call throws.
            SingleAirlinkFound = _enumerator.GetExactlyOneNoahLinkWireless();

            return SingleAirlinkFound;
        }

        /// <summary>
        /// Changes the enumerator used; null restores the standard USB enumerator
        /// </summary>
        /// <param name="nonStandardEnumerator"></param>
        internal void ChangeEnumerator(IDeviceEnumerator nonStandardEnumerator)
        {
            if (nonStandardEnumerator == null)
                Logger.Info("=== Changing Enumerator to Standard USB Enumerator ===");
            else
                Logger.Info("=== Changing Enumerator to VIRTUAL:" + nonStandardEnumerator.GetType().Name + " ===");

            // The new enumerator is built before the old one is disposed, so a failure while
            // building leaves the current enumerator usable.
            var newEnumerator = nonStandardEnumerator ?? new DeviceEnumeratorUsb();
            _enumerator?.Dispose();
            _enumerator = newEnumerator;
        }

        /// <summary>
        /// Internal clean-up helper method
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes whichever enumerator is current, including one handed in through
                // ChangeEnumerator.
                _enumerator.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
