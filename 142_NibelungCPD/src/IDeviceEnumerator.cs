/*
 * Lists attached devices as IEnumeratedDevice arrays, optionally including non-BLE or bricked
 * ones, or returns exactly one wireless device.
 */
using System;

namespace Nibelung.CPD
{
    public interface IDeviceEnumerator : IDisposable
    {
        void Clear();

        IEnumeratedDevice[] EnumerateDevices();

        IEnumeratedDevice[] EnumerateAllDevices(bool includeNonBle);

        IEnumeratedDevice[] EnumerateAllDevices(bool includeNonBle, bool includeBrickedDevices);

        IEnumeratedDevice GetExactlyOneNoahLinkWireless();
    }
}
