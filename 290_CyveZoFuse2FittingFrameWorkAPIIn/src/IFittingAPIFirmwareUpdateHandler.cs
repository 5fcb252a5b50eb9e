using CyveZo.Fuse2.FittingAPI.Interfaces.Support;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// API interface that handles firmware update
    /// </summary>
    public interface IFittingAPIFirmwareUpdateHandler
    {
        /// <summary>
        /// Check if the device update is available from the physical device for the given side.
        /// </summary>
        /// <param name="earSide">Left or Right devices</param>
        /// <returns>True, if the this instrument needs update</returns>
        Task<bool> IsDeviceUpdateAvailable(EarSide earSide);


        /// <summary>
        /// Updates the device firmware.
        /// </summary>
        /// <param name="side">The side.</param>
        Task<CommunicationStatusMessage> UpdateDeviceFirmware(EarSide side);

        /// <summary>
        /// Loose the connection after performing the firmware update.
        /// </summary>
        /// <param name="side">The side.</param>
        Task LooseConnectionAfterFirmwareUpdate(EarSide side);


        /// <summary>
        /// Gets the device firmware version.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="ignoreConnected">if set to <c>true</c> to ignore the info from connected device.</param>
        /// <returns>Firmware version</returns>
        System.Version GetDeviceFirmwareVersion(EarSide side, bool ignoreConnected = default);

        /// <summary>
        /// Gets the legacy device firmware version.
        /// </summary>
        /// <param name="earSide">The ear side.</param>
        /// <returns>Firmware version</returns>
        Task<System.Version> GetJALLERIXDeviceFirmwareVersion(EarSide earSide);

        /// <summary>
        /// Verifies the firmware on the connected devices match.
        /// </summary>
        /// <returns>True, if the connected device firmware versions match</returns>
        bool IsConnectedDevicesFirmwareMatching();

        /// <summary>
        /// Gets the firmware update available side.
        /// </summary>
        /// <returns>The side</returns>
        Task<EarSide> GetFirmwareUpdateAvailableSide();

        /// <summary>
        /// Gets the major firmware update available side.
        /// </summary>
        /// <returns>The side</returns>
        Task<EarSide> GetMajorFirmwareUpdateAvailableSide();


        /// <summary>
        /// Gets the firmware update failed side.
        /// </summary>
        /// <returns>The side</returns>
        EarSide GetFirmwareUpdateFailedSide();

        /// <summary>
        /// Determines whether this instance [can update firmware].
        /// </summary>
        /// <returns>Yes/No</returns>
        bool CanUpdateFirmware();

        /// <summary>
        /// Evaluates the firmware update action.
        /// </summary>
        Task<FirmwareUpdateActionResult> EvaluateFirmwareUpdateAction();
    }
}
