/*
 * Runs a factory reset in three steps that share values cached in the session properties.
 * IntializeDeviceReset caches those values and removes the fitting for both sides.
 * ConnectInstrumentToReset connects using the cached wireless serial numbers and authentication
 * tokens. ResetInstrumentToFactory clears undo history, writes LED patterns and streamer names
 * back, then resets. The caching step must come first, and FullRestore chains all three in that
 * order.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging;
using System.Threading.Tasks;
using CyveZo.Fuse2.UndoRedoService.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class FittingAPIDeviceResetHandler : FittingAPIBase, IFittingAPIDeviceResetHandler
    {
        IDeviceReset DeviceReset { get; set; }
        IDeviceSession DeviceSession { get; set; }
        /// <summary>
        /// Read from the framework on every access, so it follows whatever handler the framework
        /// holds at the time of the call.
        /// </summary>
        FittingAPISessionPropertiesHandler SessionProperties => (FittingAPISessionPropertiesHandler)FittingFramework?.SessionProperties;
        IUndoRedoService UndoRedoService => FittingFramework?.UndoRedoService;

        internal FittingAPIDeviceResetHandler(FittingFrameWorkAPI fittingFrameworkAPI) : base(fittingFrameworkAPI)
        {
            // Both device services are resolved once, here, and kept for the handler's lifetime.
            DeviceReset = DeviceManager.Get<IDeviceReset>();
            DeviceSession = DeviceManager.Get<IDeviceSession>();
        }

        public Task IntializeDeviceReset()
        {
            SessionProperties.CacheRestoreToFactorySettingsValues();
            return SessionProperties.RemoveFittingForSideAsync(EarSide.Both);
        }

        public Task<CommunicationStatusMessage> ConnectInstrumentToReset(EarSide side, CommunicationDeviceTypes communicationDevice)
        {
            // The side and the cached Left and Right serials and tokens are passed on, so the
            // values come from the last IntializeDeviceReset call.
            return DeviceReset.ConnectForResetToFactorySettingsAsync(side, SessionProperties.CachedWirelessConnectionSNLeft, SessionProperties.CachedWirelessConnectionSNRight, SessionProperties.CachedAuthenticationTokenLeft, SessionProperties.CachedAuthenticationTokenRight);
        }

        public async Task<CommunicationStatusMessage> ResetInstrumentToFactory()
        {
            UndoRedoService.Clear();
            ResetLed(EarSide.Right);
            ResetLed(EarSide.Left);
            ResetBleStreamerNamesToDefault();
            // With no framework the reset is treated as not in DFU mode.
            bool isInDFUMode = FittingFramework?.Connection.IsAnyConnectedDeviceInDFUMode ?? false;
            CyveZoLogger.Instance.Log($"DeviceResetHandler - ResetInstrumentToFactory in DFU Mode {isInDFUMode}", Category.Info);
            var r = await DeviceReset.ResetToFactorySettingsResetConnectedAsync(isInDFUMode);
            // A true result maps to None, not Success, and false maps to
            // SwitchOffDeviceCommandResponseError.
            return r ? CommunicationStatusMessage.None : CommunicationStatusMessage.SwitchOffDeviceCommandResponseError;
        }

        public async Task<CommunicationStatusMessage> FullRestore(EarSide side, CommunicationDeviceTypes communicationDevice)
        {
            // The three calls of a factory reset in one: a connection that is not approved ends it.
            await IntializeDeviceReset();
            var result = await ConnectInstrumentToReset(side, communicationDevice);
            // Any status other than Success from the connect step is returned unchanged and no
            // reset is sent.
            if (result == CommunicationStatusMessage.Success)
            {
                result = await ResetInstrumentToFactory();
            }

            return result;
        }

        private void ResetBleStreamerNamesToDefault()
        {
            ResetBleStreamerNamesToDefault(EarSide.Left);
            ResetBleStreamerNamesToDefault(EarSide.Right);
        }

        private void ResetBleStreamerNamesToDefault(EarSide side)
        {
            var oldStreamerNames = DeviceSession.GetStreamerDeviceNames(side);
            // Default names are written only when the side reports a current list; a null list
            // leaves that side untouched.
            if (oldStreamerNames != null)
            {
                var defaultStreamerNames = FittingFramework.ConnectionValidation.GetDefaultStreamerNames();
                DeviceSession.WriteStreamerDeviceNames(side, defaultStreamerNames);
            }
        }

        private void ResetLed(EarSide side)
        {
            if (side.IsMonaural())
            {
                // The cached status for the side is passed as both pattern arguments.
                bool defaultLed = side == EarSide.Right ? SessionProperties.CachedLedStatusRight : SessionProperties.CachedLedStatusLeft;
                DeviceSession.SetLEDLightPatternOnDevice(side, defaultLed, defaultLed);
            }
        }

    }
}
