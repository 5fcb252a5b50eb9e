/*
 * Holds the descriptive values for one hearing-instrument assignment as settable properties.
 * CopyFrom copies them between instances and reads from any IAssignmentData implementation.
 * AssignmentDataWithCertificate adds certificate, network, firmware and enable-flag values; its
 * own CopyFrom runs the base copy first and then copies its extra values.
 */
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CommonDataFormatAPI.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    public class AssignmentData : IAssignmentData
    {
        /// <summary>
        /// Together with BleAddress, this string is concatenated to form the per-assignment hash
        /// input in PackageBase, so an edited value in serialized data fails hash validation.
        /// </summary>
        public string HearingInstrumentID { get; set; }

        /// <summary>
        /// Device ID
        /// </summary>
        public string BleAddress { get; set; }
        public EarSide Side { get; set; }
        public string Description { get; set; }
        public string PayLoadContent { get; set; }

        public uint FittingSessionID { get; set; }
        public DateTimeOffset CreationTime { get; set; }

        public string MobileDeviceID { get; set; }
        public string CDIVersion { get; set; }
        public string FDIVersion { get; set; }
        public string JALLERIXVersion { get; set; }
        public string ReceiverSerialNumber { get; set; }    
        public ReceiverType ReceiverType { get; set; }
        public DeviceFittingMode DeviceFittingMode { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null rather than false and is copied as null.
        /// </summary>
        public bool? IsFlexDevice { get; set; }

        /// <summary>
        /// Copies each shared assignment property from data by plain assignment. data must not be
        /// null, since its members are read without a check.
        /// </summary>
        public void CopyFrom(IAssignmentData data)
        {
            HearingInstrumentID = data.HearingInstrumentID;
            BleAddress = data.BleAddress;
            Side = data.Side;
            Description = data.Description;
            PayLoadContent = data.PayLoadContent;
            FittingSessionID = data.FittingSessionID;
            CreationTime = data.CreationTime;
            MobileDeviceID = data.MobileDeviceID;
            CDIVersion = data.CDIVersion;
            FDIVersion = data.FDIVersion;
            DeviceName = data.DeviceName;
            IsFlexDevice = data.IsFlexDevice;
            JALLERIXVersion = data.JALLERIXVersion;
            ReceiverSerialNumber = data.ReceiverSerialNumber;
            ReceiverType = data.ReceiverType;
            DeviceFittingMode = data.DeviceFittingMode;
        }
    }

    public class AssignmentDataWithCertificate : AssignmentData
    {
        public string Certificate { get; set; }
        public string SerialNumber { get; set; }
        public string NetworkAddress { get; set; }
        public string OtherNetworkAddress { get; set; }
        public bool? IsRFTEnabled { get; set; }
        public bool? IsRFUEnabled { get; set; }
        public string FirmwareVersion { get; set; }
        public DeviceConfiguration PowerLevel { get; set; }

        /// <summary>
        /// Overload rather than override: it runs only when the argument's static type is
        /// AssignmentDataWithCertificate, while a call through IAssignmentData reaches the base
        /// copy alone.
        /// </summary>
        public void CopyFrom(AssignmentDataWithCertificate data)
        {
            base.CopyFrom(data);
            SerialNumber = data.SerialNumber;
            NetworkAddress = data.NetworkAddress;
            OtherNetworkAddress = data.OtherNetworkAddress;
            IsRFTEnabled = data.IsRFTEnabled;
            IsRFUEnabled = data.IsRFUEnabled;
            PowerLevel = data.PowerLevel;
            FirmwareVersion = data.FirmwareVersion;
        }
    }
}
