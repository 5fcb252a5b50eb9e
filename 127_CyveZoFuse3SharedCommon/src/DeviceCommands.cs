using System.Linq;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Commands are text names sent to the device; the string must match exactly.
    /// </summary>
    public static class DeviceCommands
    {
        public const string IsBatteryOk = "LowBatHandler.IsBatteryOk";
        public const string IsBatteryOKWithAnswer = "LowBatHandler.IsBatteryOkWithAnswer";
        public const string SetMuteEnable = "VolumeControl.SetMuteEnable";
        public const string GetMuteEnable = "VolumeControl.GetMuteEnable";
        public const string DelayedActivation = "DelayedActivation";
        /// <summary>
        /// The numeric suffix picks a variant of DelayedActivation; the base name has none.
        /// </summary>
        public const string DelayedActivation5 = "DelayedActivation5";
        public const string DelayedActivation10 = "DelayedActivation10";
        public const string DelayedActivation20 = "DelayedActivation20";
        public const string DelayedActivation30 = "DelayedActivation30";
        /// <summary>
        /// Online reads calibration from the connected device; offline restores cached values
        /// instead.
        /// </summary>
        public const string UpdateUICalibrationOnLine = "FittingSoftwareCalibration.ReadUICalibrationFromOnLineDevice";
        public const string UpdateUICalibrationOffline = "FittingSoftwareCalibration.PutBackCachedCalibrationValues";

        //Command sent from the hearing center device to set the pricing option for a bluetooth device that allows remote assignment of pricing option. 
        //notifyArguments is an ASCII string containing the pricing option name.
        public const string ChangePricePoint = "BtleConfiguration.ChangePricePoint";
    }
}
