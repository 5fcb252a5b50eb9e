/*
 * Adds read-only queries to HearingDevice that derive connection, fitting, pairing and receiver
 * facts from its state, product, receiver data and flag properties.
 */
using DRANOZA.Markets.Products;
using CyveZo.XPlatform.HardwareExtensions;

namespace DRANOZA.Fitting.Core.Interfaces.Models
{
    public static class HearingDeviceExtensions
    {
        /// <summary>
        /// Sentinel for DateModified: a device whose date equals this value counts as not fitted.
        /// </summary>
        public static readonly DateTimeOffset UnixEpoch = new(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        public static bool IsConnected(this HearingDevice hearingDevice) => hearingDevice.DeviceState == DeviceState.Connected;
        public static bool IsFittedDevice(this HearingDevice hearingDevice) => hearingDevice.DateModified != UnixEpoch;
        /// <summary>
        /// Returns false when Product is null.
        /// </summary>
        public static bool SupportsDetectableReceiver(this HearingDevice hearingDevice) => hearingDevice.Product?.SupportsDetectableReceiver() == true;
        /// <summary>
        /// This check is null-safe on both the device and its receiver data.
        /// </summary>
        public static bool HasDetectableReceiverAttached(this HearingDevice hearingDevice) => hearingDevice?.DetectableReceiverData?.IsValidReceiverAttached() == true;
        /// <summary>
        /// The NotConnectable state is read as the device being paired to a phone.
        /// </summary>
        public static bool IsPairedToPhone(this HearingDevice hearingDevice) => hearingDevice.DeviceState == DeviceState.NotConnectable;
        public static bool HasMarieReceiver(this HearingDevice hearingDevice) => hearingDevice.SupportsDetectableReceiver() && hearingDevice.DetectableReceiverData?.CurrentReceiver?.ReceiverType == ReceiverType.MaRIE;
        /// <summary>
        /// The match is exact and case-sensitive. Properties must not be null.
        /// </summary>
        public static bool IsFlexDevice(this HearingDevice hearingDevice) => hearingDevice.Properties.Any(x => x == "Flex");
    }
}
