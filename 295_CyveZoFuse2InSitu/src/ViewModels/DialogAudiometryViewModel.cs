/*
 * Runs the in-situ audiometry confirmation dialog and applies in-situ audiograms when the user
 * confirms. Initialize registers the string IDs, splits the transmitter warning into Clause and
 * NotationText, sets IsCrosFitting and subscribes to connection changes; Dispose unsubscribes. The
 * button command first closes the dialog. Only for the recalc command does it then handle each
 * connected, in-situ capable ear: it chooses the audiogram type from that ear's in-situ AC curve,
 * regenerates targets and resets DFS outside auto fit. Last, it opens the fitting session or the
 * launch pad and publishes an InsituTransitionEvent.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.InSitu.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
    // View model for in situ audiometry dialog.
    public class DialogAudiometryViewModel : BaseViewModel
    {
        #region Members
        /// <summary>
        /// Payload published with InsituTransitionEvent once NavigateOutOfInSitu has finished
        /// either navigation branch.
        /// </summary>
        private const string NavigateOutFromInsitu = "NavigateOutFromInsitu";

        //Reference to _SessionPropertiesHandler interface
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IFittingAPIProgramsHandler _ProgramHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly ISystemStateService _SystemStateService;
        private readonly IEventAggregator _EventAggregator;
        private readonly IRegionManager _RegionManager;
        /// <summary>
        /// Starts true and is passed unchanged to RegenerateTargetsAsync for every side that gets
        /// regenerated.
        /// </summary>
        private bool _RecalculateTargetAndGainCurves = true;
        /// <summary>
        /// Clause and NotationText are set only by FormatTransmitterWarning during Initialize.
        /// </summary>
        private string _Clause;
        private string _NotationText;
        private bool _IsCrosFitting;

        public ICommand DialogButtonCommand { get; set; }

        #endregion Members
    
        #region Strings
        
        /// <summary>
        /// IDs are registered through AddStrings in Initialize; GetString resolves them only after
        /// that registration.
        /// </summary>
        internal static class StringIDs
        {
            public const string ApplyToFitting = "7545";
            public const string AudiogramChangeSaved = "9235";
            public const string AudiometryTargetCurves = "7733";
            public const string AudiometryReclcGainCurves = "3293";
            public const string AudiometryYesReclcGainCurves = "3294";
            public const string AudiometryNoReclcTargetCurves = "3295";
            public const string TransmitterSideSavedToDatabase = "11023";
            public const string OK = "2197";
            public const string Cancel = "2190";
        }

        #endregion Strings

        #region Ctor

        public DialogAudiometryViewModel(IFittingAPISessionPropertiesHandler sessionHandler,
                                         IFittingAPIProgramsHandler programHandler,
                                         IFittingAPIFittingRuleHandler fittingRuleHandler,
                                         IEventAggregator eventAggregator,
                                         ICyveZoLogger logger,
                                         IStringServiceManager stringServiceManager,
                                         ICyveZoDialogService cyvezoDialogService,
                                         ISystemStateService systemStateService,
                                         IRegionManager regionManager)
                                         : base(stringServiceManager, cyvezoDialogService)
        {
            _Logger = logger;
            _FittingRuleHandler = fittingRuleHandler;
            _SessionPropertiesHandler = sessionHandler;
            _ProgramHandler = programHandler;
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;

            // Handle the dialog button clicks.
            DialogButtonCommand = new DelegateCommand<CommandParamArgs?>(p => DialogButtonCommandArg(p).Await());
            _SystemStateService = systemStateService;
        }

        #endregion Ctor

        #region Properties

        /// <summary>
        /// True only when the right product reports connected and its product store marks in-situ
        /// as supported; a null anywhere in the chain yields false.
        /// </summary>
        public bool IsRightDeviceConnected => _SessionPropertiesHandler?.RightActiveProduct?.IsConnected == true && (_SessionPropertiesHandler.RightActiveProduct.ProductStore?.IsInSituSupported ?? false);
        public bool IsLeftDeviceConnected => _SessionPropertiesHandler?.LeftActiveProduct?.IsConnected == true && (_SessionPropertiesHandler.LeftActiveProduct.ProductStore?.IsInSituSupported ?? false);

        public bool RecalculateTargetAndGainCurves
        {
            get { return _RecalculateTargetAndGainCurves; }
            set { SetProperty(ref _RecalculateTargetAndGainCurves, value); }
        }

        public string Clause
        {
            get { return _Clause; }
            set { SetProperty(ref _Clause, value); }
        }

        public string NotationText
        {
            get { return _NotationText; }
            set { SetProperty(ref _NotationText, value); }
        }

        public bool IsCrosFitting
        {
            get { return _IsCrosFitting; }
            set { SetProperty(ref _IsCrosFitting, value); }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// AddStrings must run before FormatTransmitterWarning, because that method reads a
        /// registered string through GetString.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            base.AddStrings(typeof(StringIDs));
            FormatTransmitterWarning();
            IsCrosFitting = _SessionPropertiesHandler.FittingType == FittingTypes.CROS;

            // Subscribed here and removed in Dispose, so the handler lives only as long as the
            // dialog.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
        }

        public override void Dispose()
        {
            base.Dispose();
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
        }
        /// <summary>
        /// Ignores the ear side and closes the dialog on every connection change of either device.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            // change event is registered only to close the dialog when remote is disconnected.
            RaiseRequestClose(null).Await();
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Closes the dialog on any non-null argument; AUDIOMETRYRECALC_COMMAND is the only
        /// argument that triggers further work.
        /// </summary>
        private async Task DialogButtonCommandArg(CommandParamArgs? arg)
        {
            if (arg == null) 
            {
                throw new ArgumentNullException(nameof(arg));
            }

            try
            {
                // Closing comes first, so the dialog is already gone before any regeneration or
                // navigation starts.
                await RaiseRequestClose(null); // Close the dialog first

                if (arg == CommandParamArgs.AUDIOMETRYRECALC_COMMAND)
                {
                    // Both curves are read before any regeneration. A side that is not connected
                    // gets null, and SetIsUsingInSituAndRegenTargets skips a null curve.
                    var rightCurve = IsRightDeviceConnected ? _SessionPropertiesHandler?.RightAudiogram.GetInSituACCurve() : null;
                    var leftCurve = IsLeftDeviceConnected ? _SessionPropertiesHandler?.LeftAudiogram.GetInSituACCurve() : null;

                    // The connection properties are evaluated again here, so a side that
                    // disconnects after its curve was read is not regenerated.
                    if (IsRightDeviceConnected)
                    {
                        await SetIsUsingInSituAndRegenTargets(EarSide.Right, rightCurve);
                    }
                    if (IsLeftDeviceConnected)
                    {
                        await SetIsUsingInSituAndRegenTargets(EarSide.Left, leftCurve);
                    }
                    // Navigation runs only after both sides have been processed, and only for the
                    // recalc command.
                    await NavigateOutOfInSitu().ConfigureAwait(false); // Navigate back to launch pad or initial selection and publish event.
                }
            }
            catch (Exception ex)
            {
                // A failure on the right side is logged here, and the left side and the navigation
                // are then skipped.
                _Logger.Log(ex.Message, Category.Exception);
            }
        }

        /// <summary>
        /// Does nothing for a null curve; otherwise it sets the audiogram type, regenerates targets
        /// and may reset DFS, in that order.
        /// </summary>
        private async Task SetIsUsingInSituAndRegenTargets(EarSide side, IAudiogramCurve curve)
        {
            if (curve != null)
            {
                // The in-situ type is used only if the curve has at least one assigned frequency;
                // a curve with zero assigned frequencies sets it to false.
                _SessionPropertiesHandler.SetInSituAudiogramTypeToUse(side, curve.AssignedFrequencies.Count > 0);
                await _FittingRuleHandler.RegenerateTargetsAsync(side, RecalculateTargetAndGainCurves).ConfigureAwait(false);

                // DFS is reset to recommended only outside auto fit, and only after the targets
                // have been regenerated.
                if (_SessionPropertiesHandler.IsInAutoFit == false)
                {
                    await _SessionPropertiesHandler.SetDFSValueToRecommendedOnSide(side).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// An existing audiogram means a fitting session exists to return to; with no audiogram, or
        /// no session handler, the user goes to the launch pad.
        /// </summary>
        private async Task NavigateOutOfInSitu()
        {
            try
            {
                //Check if a fitting session is ongoing

                if (_SessionPropertiesHandler != null && _SessionPropertiesHandler.HasAnyAudiogram)
                {
                    //Not a new user - so we can go back to the fitting session

                    await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);

                }
                else
                {
                    //A new user - go back to the launchpad

                    await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);

                }
                // Published after either navigation branch; if navigation throws, the event is not
                // sent and only the log entry is written.
                _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(NavigateOutFromInsitu);
            }
            catch (Exception ex)
            {
                _Logger.Log("InSituAudiometryViewModel.NavigateOutOfInSitu Exception: " + ex.Message, Category.Exception);
            }

        }

        /// <summary>
        /// Example: "Saved here:left side" gives Clause "Saved here:" and NotationText "left side".
        /// Text after a second colon is dropped. With no colon the whole string becomes
        /// NotationText and Clause stays unset. A missing string leaves both unset.
        /// </summary>
        private void FormatTransmitterWarning()
        {
            var transmitterWarning = GetString(StringIDs.TransmitterSideSavedToDatabase);
            if (transmitterWarning != null)
            {
                var fullString = transmitterWarning.StringValue;
                var charToMatch = ':';
                string[] parts = fullString.Split(charToMatch); // Should be two strings here nomally "text text text text:notation notation notation notation"

                if (parts.Length > 1)
                {
                    Clause = parts[0] + charToMatch;
                    NotationText = parts[1];
                }
                else
                    NotationText = parts.FirstOrDefault() ?? string.Empty;
            }
        }

#endregion Private Methods
    }
}
