using System;

namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// A settings transfer: the sides, how a device name maps to the name of its instrument, and whether to transfer when it is not required.
    /// </summary>
    public class FittingSessionTransferSettingsOptions
    {
        public FittingSessionTransferSettingsOptions(Func<string, string> deviceNameToXdiNameMappingFunction)
            : this(Side.Both, deviceNameToXdiNameMappingFunction, false)
        {
        }

        public FittingSessionTransferSettingsOptions(Side side, Func<string, string> deviceNameToXdiNameMappingFunction, bool forceSettingsTransfer)
        {
            Side = side;
            DeviceNameToXdiNameMappingFunction = deviceNameToXdiNameMappingFunction;
            ForceSettingsTransfer = forceSettingsTransfer;
        }

        public Side Side { get; private set; }

        public Func<string, string> DeviceNameToXdiNameMappingFunction { get; private set; }

        public bool ForceSettingsTransfer { get; private set; }
    }
}
