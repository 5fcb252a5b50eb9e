/*
 * Extends IEnumeratedDevice with two read-only members, a bootloader identifier string and a
 * bootloader Version.
 */
using JetBrains.Annotations;
using System;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface IEnumeratedDeviceHid : IEnumeratedDevice
    {
        #region PUBLIC INTERFACE

        string BootloaderId { get; }

        Version BootloaderVersion { get; }

        #endregion
    }
}
