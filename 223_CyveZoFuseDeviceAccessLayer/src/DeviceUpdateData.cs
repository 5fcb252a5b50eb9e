namespace CyveZo.Fuse.DeviceAccessLayer
{
    using System;
    using System.Collections.Generic;
    using CyveZo.Fuse.Common;

    /// <summary>
    /// A device update of both sides: each side's device as detected and the device it becomes.
    /// </summary>
    public class DeviceUpdateData
    {
        public DetectedDeviceInformation? LeftDeviceDetected { get; set; }
        public DetectedDeviceInformation? LeftDeviceUpdate { get; set; }
        public DetectedDeviceInformation? RightDeviceDetected { get; set; }
        public DetectedDeviceInformation? RightDeviceUpdate { get; set; }
        public bool RestoreData { get; set; }
    }

    /// <summary>
    /// One side's device update as the device manager backs it up and restores it.
    /// </summary>
    public class DeviceUpdateDataBySide
    {
        public DetectedDeviceInformation? DeviceDetected { get; set; }
        public DetectedDeviceInformation? DeviceUpdate { get; set; }
        public string SrcInstrumentDriver { get; set; }
        public string UpdateInstrumentDriver { get; set; }
        public bool NeedsAccessoryBackUp { get; set; }
        public string FDIFileName { get; set; }
        public bool IsFreshInstrument { get; set; }
        public IEnumerable<FuseAccessory> Accessories { get; set; }
        public DateTime FirstFittingDate { get; set; }
        public DateTimeOffset DateModified { get; set; }
    }
}
