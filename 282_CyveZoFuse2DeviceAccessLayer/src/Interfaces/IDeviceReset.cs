/*
 * Defines a device handler for restoring factory settings: connecting a side for reset, running
 * the reset on connected devices, rebuilding a single program from factory data, and resetting
 * accessories.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IDeviceReset : IDeviceHandler
    {
        /// <summary>
        /// Every optional serial and token argument defaults to null, so the side alone is enough
        /// to call this method.
        /// </summary>
        Task<CommunicationStatusMessage> ConnectForResetToFactorySettingsAsync(EarSide side,
            string wirelessOnlySerialLeft = null,
            string wirelessOnlySerialRight = null,
            string authenticationTokenLeft = null,
            string authenticationTokenRight = null);
        Task<bool> ResetToFactorySettingsResetConnectedAsync(bool isDfuMode);
        Task<IProgramWrapper> ResetProgramToFactorySettings(EarSide side, CurveCollection maxGain,
            FactoryProgram factoryProgram, int programIndexToCreate, int micNameIndex, bool extendedBandWidth,
            int intensity);
        Task ResetAccessoryToDefault(EarSide side = EarSide.Both);
    }
}
