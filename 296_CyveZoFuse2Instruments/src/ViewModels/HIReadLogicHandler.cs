/*
 * Decides what happens when the user asks to read hearing instruments. OnReadInstrumentsRequested
 * finds the readable side. If the lock handler flags that side for an invalid PIN, it shows the
 * PIN dialog first and goes on only on OK; otherwise it goes straight to HandleRead. HandleRead
 * then does one of three things: it shows a flex warning, shows a not-readable message whose OK
 * button runs PerformeRead, or reads the connected side and synchronizes the session with the
 * device. The readable side is fetched again after each dialog instead of being reused.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using Cyvezo.Fuse2.Instruments.Views;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace Cyvezo.Fuse2.Instruments.ViewModels
{
    public class HIReadLogicHandler : IHIReadLogicHandler
    {
        /// <summary>
        /// Dialog name given to the dialog service; it equals the class name of the PIN view.
        /// </summary>
        private const string PinCodeDialog = nameof(ReadHIPincodeVerifcationView);
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIDeviceReadHandler _ReadHandler;
        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        private readonly ICyveZoDialogService _CyveZoDialogService;

        public HIReadLogicHandler(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IFittingAPIDeviceReadHandler readHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIConnectionValidation connectionValidation,
            IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPILockUnlockHandler lockUnlockHandler
            )
        {
            _StringService = stringService;
            _CyveZoDialogService = cyvezoDialogService;
            _SessionProperties = sessionPropertiesHandler;
            _ReadHandler = readHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionValidation = connectionValidation;
            _DfsCalibrationHandler = dfsCalibrationHandler;
            _ProgramsHandler = programsHandler;
            _LockUnlockHandler = lockUnlockHandler;
        }

        public async Task OnReadInstrumentsRequested()
        {
            // The whole read runs under the invariant culture; the caller's culture is saved here
            // and put back at the end of this method.
            var currentCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var readSide = _ReadHandler.GetReadableSide();
            // EarSide.None never opens the PIN dialog, even if the invalid-PIN side would contain
            // it.
            if (_LockUnlockHandler.GetInvalidPinSide().ContainsSide(readSide) && readSide != EarSide.None)
            {
                var parameters = new DialogParameters();
                parameters.Add("Title", _StringService.GetString(RunTimeStringIDs.PinCodeHeader));
                // Without a dialog service the result is treated as ButtonResult.None, so
                // OnDialogClosed does not read.
                var result = await (_CyveZoDialogService?.ShowDialogAsync(PinCodeDialog, parameters) ??
                                    Task.FromResult((IDialogResult)new DialogResult(ButtonResult.None)));
                await OnDialogClosed(result);
            }
            else
            {
                await HandleRead(readSide);
            }

            CultureInfo.CurrentCulture = currentCulture;
        }

        private async Task OnDialogClosed(IDialogResult dialogResult)
        {
            // Only OK goes on to a read; Cancel, None or a null result end the request.
            if (dialogResult?.Result == ButtonResult.OK)
            {
                // The readable side is asked for again after the dialog instead of reusing the
                // value from before it opened.
                var readSide = _ReadHandler.GetReadableSide();
                await HandleRead(readSide);
            }
        }

        private async Task HandleRead(EarSide readSide)
        {
            // The PIN check is repeated because OnDialogClosed calls this method after OK. If the
            // side is still reported with an invalid PIN, the method returns without reading and
            // without showing a message.
            if (!_LockUnlockHandler.GetInvalidPinSide().ContainsSide(readSide) || readSide == EarSide.None)
            {
                // First case: a flex device is connected but none of the requested flex sides can
                // be read. Only a message with a single OK button is shown, and nothing is read.
                if (_ConnectionHandler.IsAnyConnectedFlexDevice() && !_ReadHandler.CanReadAnyOfTheseFlexSides(readSide) &&
                    readSide != EarSide.None)
                {
                    var flexMessageParameters = new MessageViewParameter()
                    {
                        Message = _StringService.GetString(RunTimeStringIDs.FlexMessage),
                        Thumbnail = ProgressStates.Warning,
                        NeutralLabel = _StringService.GetString(RunTimeStringIDs.OK)
                    };
                    var parameters = new DialogParameters();
                    parameters.Add("Title", _StringService.GetString(RunTimeStringIDs.ReadingHearingInstrument));
                    parameters.Add("MessageViewParameter", flexMessageParameters);
                    await (_CyveZoDialogService?.ShowDialogAsync(DialogNames.MessageView, parameters) ??
                           Task.CompletedTask);
                }
                else if (_SessionProperties.FittingType != FittingTypes.CROS &&
                         readSide != _ConnectionHandler.ConnectedSide ||
                         _SessionProperties.FittingType == FittingTypes.CROS &&
                         readSide != _ConnectionHandler.ConnectedSide && readSide != _SessionProperties.GetCrosTxSide() ||
                         _ConnectionValidation.ConnectedMonaurallyTxDevice(readSide))
                {
                    // OK runs PerformeRead, which checks the side again before reading; Cancel
                    // closes without reading.
                    var messageParameters = new MessageViewParameter()
                    {
                        Message = GetNotReadableMessage(),
                        Thumbnail = ProgressStates.Warning,
                        PositiveLabel = _StringService.GetString(RunTimeStringIDs.OK),
                        PositiveAction = PerformeRead,
                        NeutralLabel = _StringService.GetString(RunTimeStringIDs.CANCEL)
                    };
                    var parameters = new DialogParameters();
                    parameters.Add("Title", _StringService.GetString(RunTimeStringIDs.ReadingHearingInstrument));
                    parameters.Add("MessageViewParameter", messageParameters);
                    await (_CyveZoDialogService?.ShowDialogAsync(DialogNames.MessageView, parameters) ??
                           Task.CompletedTask);
                }
                else
                {
                    // A read from one device of a binaurally paired set marks that side read-only
                    // and blocks session edits, except in the monaural Rx case tested by
                    // IsMonauralRxRead.
                    if (!IsMonauralRxRead(readSide) && await _ConnectionValidation.IsMonauralReadFromBinaurallyPairedDevice(readSide))
                    {
                        _SessionProperties.SetInstrumentStatus(readSide, InstrumentStatus.ReadOnly);
                        _SessionProperties.CanModifySession = false;
                    }

                    // This branch reads the connected side, not readSide, and synchronizes only
                    // after the read completes.
                    await _ReadHandler.ReadHearingInstrumentsAsync(_ConnectionHandler.ConnectedSide);
                    await _SessionProperties.SynchronizeWithDevice();
                }
            }
        }

        /// <summary>
        /// True only when the session is monaural, the side is a single ear equal to the connected
        /// side, and that side is a monaurally connected Rx device.
        /// </summary>
        private bool IsMonauralRxRead(EarSide readSide)
        {
            return !_SessionProperties.IsBinaural && readSide.IsMonaural()
                                                                            && readSide == _ConnectionHandler
                                                                                .ConnectedSide &&
                                                                            _ConnectionValidation
                                                                                .ConnectedMonaurallyRxDevice(
                                                                                    readSide);
        }

        /// <summary>
        /// Runs from the OK button of the not-readable message. It reads the freshly fetched
        /// readable side, skipping None and monaural Tx devices, and then synchronizes the session.
        /// </summary>
        private async Task PerformeRead()
        {
            var readSide = _ReadHandler.GetReadableSide();
            if (readSide != EarSide.None && !_ConnectionValidation.ConnectedMonaurallyTxDevice(readSide))
            {
                await _ReadHandler.ReadHearingInstrumentsAsync(readSide);
                await _SessionProperties.SynchronizeWithDevice();
            }
        }

        /// <summary>
        /// With a single-ear connection the text names that ear. With a binaural connection it
        /// depends on the side opposite the readable one: readable Right gives opposite Left and
        /// the ContinueRight text. Any other combination returns a default ObjectName.
        /// </summary>
        private ObjectName GetNotReadableMessage()
        {
            var objectName = new ObjectName();
            var otherSide = _ReadHandler.GetReadableSide().ReturnOppositeSide();
            if (_ConnectionHandler.ConnectedSide.IsMonaural())
            {
                if (_ConnectionHandler.ConnectedSide == EarSide.Left)
                {
                    objectName = _StringService.GetString(RunTimeStringIDs.NoDataLeft);
                }
                else if (_ConnectionHandler.ConnectedSide == EarSide.Right)
                {
                    objectName = _StringService.GetString(RunTimeStringIDs.NoDataRight);
                }
            }
            else if (_ConnectionHandler.ConnectedSide.IsBinaural())
            {
                if (otherSide == EarSide.Left)
                {
                    objectName = _StringService.GetString(RunTimeStringIDs.ContinueRight);
                }
                else if (otherSide == EarSide.Right)
                {
                    objectName = _StringService.GetString(RunTimeStringIDs.ContinueLeft);
                }
                else if (otherSide == EarSide.Both)
                {
                    objectName = _StringService.GetString(RunTimeStringIDs.NoDataBoth);
                }
            }

            return objectName;
        }

        /// <summary>
        /// Lookup IDs passed to the string service, which supplies the displayed texts.
        /// </summary>
        private class RunTimeStringIDs
        {
            public const string ReadingHearingInstrument = "4192";
            public const string OK = "2197";
            public const string CANCEL = "2190";
            public const string Read = "2956";
            public const string NoDataRight = "8664";
            public const string NoDataLeft = "8665";
            public const string NoDataBoth = "8666";
            public const string ContinueLeft = "8667";
            public const string ContinueRight = "8668";
            public const string PinCodeHeader = "10064";
            public const string FlexMessage = "11282";
        }
    }
}
