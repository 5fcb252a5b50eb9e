/*
 * Defines a fully read-write record tying a hearing instrument (ID, BLE address, ear side) to a
 * mobile device, fitting session, creation time, payload text and several version strings.
 */
using System;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Interfaces
{
    public interface IAssignmentData
    {
        string HearingInstrumentID { get; set; }
        string BleAddress { get; set; }
        EarSide Side { get; set; }
        string Description { get; set; }
        string PayLoadContent { get; set; }
        uint FittingSessionID { get; set; }
        DateTimeOffset CreationTime { get; set; }
        string MobileDeviceID { get; set; }
        string CDIVersion { get; set; }
        string FDIVersion { get; set; }
        string JALLERIXVersion { get; set; }
        string ReceiverSerialNumber { get; set; }
        string DeviceName { get; set; }
        // computed values, so possibly not set (yet)
        bool? IsFlexDevice { get; set; }
        /// <summary>
        /// ReceiverType and DeviceFittingMode are non-nullable, so unlike IsFlexDevice they always
        /// hold a value, possibly the enum default.
        /// </summary>
        ReceiverType ReceiverType { get; set; }

        DeviceFittingMode DeviceFittingMode { get; set; }
    }
}
