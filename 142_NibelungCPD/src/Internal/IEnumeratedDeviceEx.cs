/*
 * Extends IEnumeratedDevice with editor-hidden members for a typed lookup, turning on LEDs either
 * through an HCI layer or through a legacy IDevice, setting availability, and getting the USB
 * device.
 */
using JetBrains.Annotations;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.HCI;
using System.ComponentModel;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface IEnumeratedDeviceEx : IEnumeratedDevice
    {
        #region PUBLIC INTERFACE

        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>()
            where T : class;

        [EditorBrowsable(EditorBrowsableState.Never)]
        void EnableLedsBle(IHciLayer hciLayer);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void EnableLedsLegacy(IDevice device);

        /// <summary>
        /// reasonText defaults to null, so callers may supply only the AvailableReason.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetIsAvailable(AvailableReason reason, string reasonText = null);

        [EditorBrowsable(EditorBrowsableState.Never)]
        IDevice GetUsbDevice();

        #endregion
    }
}
