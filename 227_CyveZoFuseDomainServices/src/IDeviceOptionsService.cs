using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices
{
    public interface IDeviceOptionsService
    {
        /// <summary>
        /// True when the option exists on the given ear.
        /// </summary>
        bool Exists(EarSide side, DeviceOptions option);

        /// <summary>
        /// Checks for the existence of the option on both sides.
        /// For the push button, checks whether it is enabled on both sides.
        /// </summary>
        bool ExistsBinaurally(DeviceOptions options);

        bool IsWireless(EarSide side);

        void EnableOrDisableHearingInstrumentControls(EarSide side, PediatricHIFeatures hiFeatureType, bool enableOrDisable);

        /// <summary>
        /// True for a wireless product on that ear that also has JALLERIX.CompressionMode.
        /// </summary>
        bool IsWLSPBTE(EarSide side);
    }
}
