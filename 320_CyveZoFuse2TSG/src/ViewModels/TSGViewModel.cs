/*
 * Holds one EarSideViewModel per ear, or a NoInstrumentConnectedViewModel for a side that has no
 * active product or is restricted by fitting type, and keeps the two sides' TSG settings and the
 * ear-to-ear (E2E) sync switch consistent. Event-aggregator events rebuild or refresh the side
 * view models and then recompute the shared state: common controls, enabled sides, stereo state
 * and program compatibility. Each side view model raises its own events back here, and these drive
 * sync copying, the noise warning dialogs and stereo updates. The E2E switch state comes from both
 * sides' AreEarsSynchronized flags together with a feature-by-feature comparison read from the
 * features handler. Initialize registers strings, InitializeAsync builds the sides, and Dispose
 * unsubscribes and disposes them.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.TinnitusSoundGenerator;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Resolution;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    /// <summary>
    /// Members such as GetString, StringService, CyveZoDialogService, Dispatcher, CanModify and
    /// IsInitialized are not declared in this class and come through the BaseViewModel base.
    /// </summary>
    public class TSGViewModel : BaseViewModel
    {
        /// <summary>
        /// localized string IDs
        /// </summary>
        internal static class StringIDs
        {
            /// <summary>Synchronization</summary>
            public const string Synchronization = "9188";
            /// <summary>Sync Mic Realive2 TSG</summary>
            public const string SyncMicRealive2TSG = "9943";
            /// <summary>Link TSG Settings</summary>
            public const string LinkTSGSettings = "9545";
            /// <summary>Choose Which Side</summary>
            public const string ChooseWhichSide = "9541";
            /// <summary>Copy Right to Left</summary>
            public const string CopyRighttoLeft = "9542";
            /// <summary>Copy Left to Right</summary>
            public const string CopyLeftToRight = "9543";
            /// <summary>Cancel Link</summary>
            public const string CancelLink = "9272";
            /// <summary>or</summary>
            public const string OrText = "9546";
            /// <summary>Warning</summary>
            public const string Warning = "4994";
            /// <summary>Natural Sound Level</summary>
            public const string NaturalSoundLevel = "8628";
            /// <summary>Warning: Noise level has passed 70 dB. Safe level for long term daily usage.</summary>
            public const string WarningLevel1 = "9206";

            /// <summary>Warning Level 2</summary>
            public const string WarningLevel2 = "9207";
            /// <summary>Warning: Noise level cannot be negative. Continually auditing sensitive tissues may result in deterioration of the inner ear and cause tinnitus.</summary>
            public const string WarningCannotBeNegative = "8625";

            /// <summary>Incompatible Program Case I</summary>
            public const string IncompatibleProgramCaseI = "9954";

            /// <summary>Incompatible Program Case II</summary>
            public const string IncompatibleProgramCaseII = "9955";

            /// <summary>Select OK</summary>
            public const string SelectOK = "10576";

            /// <summary>Off</summary>
            public const string Off = "5952";
            /// <summary>On</summary>
            public const string On = "5951";

            /// <summary>Copy Left</summary>
            public const string CopyLeft = "9194";
            /// <summary>Cancel</summary>
            public const string Cancel = "9208";
            /// <summary>Copy Right</summary>
            public const string CopyRight = "9195";
            /// <summary>Ok</summary>
            public const string Ok = "2197";
            /// <summary>Close</summary>
            public const string Close = "2874";
            /// <summary>Ear-to-Ear Sync</summary>
            public const string EarToEarSync = "9202";
            /// <summary>Warning: Noise level has passed {0} dB. Safe level for long term daily usage.</summary>
            public const string Warning70Db = "9203";
            /// <summary>Do not show again</summary>
            public const string DoNotShowAgain = "8892";
            /// <summary>RightInstrument</summary>
            public const string RightInstrument = "7560";
            /// <summary>LeftInstrument</summary>
            public const string LeftInstrument = "7561";
            /// <summary>OnText</summary>
            public const string OnText = "5951";
            /// <summary>OffText</summary>
            public const string OffText = "5952";
            /// <summary>N.A.Text</summary>
            public const string NAText = "2881";
            /// <summary>IndicateRFTToolTip</summary>
            public const string IndicateRFTToolTip = "9403 ";
            /// <summary>No Right Instrument</summary>
            public const string NoRightInstrument = "9531";
            /// <summary>No Left Instrument</summary>
            public const string NoLeftInstrument = "9532";
            /// <summary>per environment</summary>
            public const string PerEnvironment = "3855";
            /// <summary>TelecoilPlusMic</summary>
            public const string TelecoilPlusMic = "285";
            /// <summary>DAIPlusMic</summary>
            public const string DAIPlusMic = "3442";
            /// <summary>StreamingAccessories</summary>
            public const string StreamingAccessories = "7000";
            /// <summary>"CROS"</summary>
            public const string CROS = "10974";
            /// <summary>"BiModal Instrument"</summary>
            public const string BiModalInstrument = "11410";
        }

        /// <summary>
        /// Used to subscribe to the session and program events in SubscribeToEvents, and handed to
        /// every EarSideViewModel this class creates.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Central source of session state: active products per side, E2E availability,
        /// fitting-type restrictions, editing rights, and the WasTsg70dbWarningShown flag that this
        /// class resets and sets.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Reads current program feature values by side and feature ID; every side comparison in
        /// AreSidesInSync and the natural sound checks goes through it.
        /// </summary>
        private readonly IFittingAPIFeaturesHandler _FittingAPIFeaturesHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        /// <summary>
        /// Read in UpdateIsStereo for the ShowInstrumentE2EComm preference, which decides whether
        /// either side shows its stereo message.
        /// </summary>
        private readonly IPreferenceService _PreferenceService;
        private readonly ISaveInvoker _SaveInvoker;
        /// <summary>
        /// Assigned at the end of the constructor, after SubscribeToEvents; read only by
        /// UpdateCommonControls.
        /// </summary>
        private readonly IFittingAPIEarToEarHandler _E2EHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        /// <summary>
        /// Environment IDs that ValidateCurrentProgramPerSide matches against the current program's
        /// EnvironmentId with List.Contains; a match marks that side's program as incompatible with
        /// TSG.
        /// </summary>
        private static readonly List<short> _NoTSG_ProgIDs = new List<short>() { 9, 10, 6, 7 };  // Cafe TM, Cafe Bravado, Silent SM and Silent Bravado

        /// <summary>
        /// EarSide ViewModels
        /// </summary>
        private EarSideViewModel _RightEarSideVM, _LeftEarSideVM;

        /// <summary>
        /// EarSide ViewModels
        /// </summary>
        public EarSideViewModel RightEarSideVM
        {
            get => _RightEarSideVM;
            // SetProperty raises the change that OnPropertyChanged uses to unsubscribe and dispose
            // the previous side view model and subscribe to the new one, provided the base
            // supplies old and new values. Assigning null therefore also releases the old
            // instance.
            set => SetProperty(ref _RightEarSideVM, value);
        }
        public EarSideViewModel LeftEarSideVM
        {
            get => _LeftEarSideVM;
            set => SetProperty(ref _LeftEarSideVM, value);
        }

        /// <summary>
        /// Shown instead of the right side when no right product is active or the side is
        /// restricted. It is created by CreateNoInstrumentViewModel and disposed by ClearViewModels
        /// and Dispose. As an auto-property it raises no change itself, so its creator raises the
        /// change by name.
        /// </summary>
        public NoInstrumentConnectedViewModel RightNoInstrumentConnectedViewModel { get; set; }
        public NoInstrumentConnectedViewModel LeftNoInstrumentConnectedViewModel { get; set; }

        /// <summary>
        /// EarSide TSG Restricted
        /// </summary>
        private bool _RightTSGRestricted, _LeftTSGRestricted;

        /// <summary>
        /// Set true by UpdateSidesEnabledStatus when a binaural session restricts the right side.
        /// Set false once a right side view model is created, and recomputed from the session in
        /// CreateNoInstrumentViewModel.
        /// </summary>
        public bool RightTSGRestricted
        {
            get => _RightTSGRestricted;
            private set => SetProperty(ref _RightTSGRestricted, value);

        }

        /// <summary>
        /// Left counterpart of RightTSGRestricted, maintained by the same three places.
        /// </summary>
        public bool LeftTSGRestricted
        {
            get => _LeftTSGRestricted;
            private set => SetProperty(ref _LeftTSGRestricted, value);
        }

        /// <summary>
        /// E2E
        /// </summary>
        private IObjectToggleSwitchViewModel _E2ESyncToggleSwitch;
        /// <summary>
        /// Created in the constructor through the controls factory. Its command runs
        /// E2ESynchOnOffChanged with the switch itself as the parameter. Its IsChecked is also
        /// rewritten by CanEnableE2ESync, the refresh methods and OnCurrentProgramChanged.
        /// </summary>
        public IObjectToggleSwitchViewModel E2ESyncToggleSwitch
        {
            get
            {
                return _E2ESyncToggleSwitch;
            }
            set
            {
                SetProperty(ref _E2ESyncToggleSwitch, value);
            }
        }

        /// <summary>
        /// Handler for either side's TsgEarSideCanSyncEvent; it tries to switch E2E sync on
        /// automatically. It does nothing unless both sides exist, their nature switches agree,
        /// syncing is allowed and the switch is currently off.
        /// </summary>
        public void TurnSyncOn(EarSide es)
        {
            if (RightEarSideVM == null || LeftEarSideVM == null)
                return;

            // Makes bindings re-read CanEnableE2ESync, whose getter resets or recomputes the
            // switch and the per-side flags before this method reads them.
            RaisePropertyChanged(nameof(CanEnableE2ESync));
            // Nature sound on one side and off on the other is never auto-synced here.
            var isSideInSync =
                RightEarSideVM.NatureToggleSwitch.IsChecked == LeftEarSideVM.NatureToggleSwitch.IsChecked;

            // Reading CanEnableE2ESync again runs its getter, with its side effects, a second
            // time.
            if (isSideInSync && CanEnableE2ESync && !E2ESyncToggleSwitch.IsChecked)
            {
                // When all compared features already match, the flags and the switch are set
                // before the command runs, so CompareEarSides confirms and the switch stays on.
                // Otherwise the switch is still off: the && in E2ESynchOnOffChanged skips
                // CompareEarSides, and the command only records both sides as unsynchronized and
                // refreshes them.
                if (AreSidesInSync())
                {
                    RightEarSideVM.AreEarsSynchronized = true;
                    LeftEarSideVM.AreEarsSynchronized = true;
                    // Clearing TsgEnabledChanged stops CompareEarSides from rejecting the sync
                    // because of a recent TSG enable change.
                    RightEarSideVM.TsgEnabledChanged = false;
                    LeftEarSideVM.TsgEnabledChanged = false;
                    E2ESyncToggleSwitch.IsChecked = true;
                }
                E2ESyncToggleSwitch.Command.Execute(E2ESyncToggleSwitch);
            }
        }

        /// <summary>
        /// stereo message enabled and visible
        /// </summary>
        internal void OnStereoEvent()
        {
            // Raised by either side's TsgIsStereoEvent. It recomputes IsStereo and pushes it and
            // the visibility of the stereo message to both sides.
            UpdateIsStereo();
        }


        /// <summary>
        /// Reading this property changes state. Every path that returns false first clears the
        /// switch and both AreEarsSynchronized flags. The path that returns true recomputes the
        /// switch and raises its change. The checks run in order: both sides exist, E2E is enabled
        /// and both sides are wireless, both devices are available, and both sides have TSG
        /// enabled. Example: right side wireless, left side not, so the switch goes off, both flags
        /// become false, and the result is false.
        /// </summary>
        public bool CanEnableE2ESync
        {
            get
            {
                if (RightEarSideVM == null || LeftEarSideVM == null)
                    return false;

                if (!_SessionHandler.IsEarToEarEnabled ||
                     !RightEarSideVM.IsWireless ||
                     !LeftEarSideVM.IsWireless)
                {
                    // The switch and the flags are cleared together so the UI never shows sync on
                    // while the sides consider themselves unsynchronized.
                    E2ESyncToggleSwitch.IsChecked = false;
                    RightEarSideVM.AreEarsSynchronized = false;
                    LeftEarSideVM.AreEarsSynchronized = false;
                    return false;
                }

                if (!RightEarSideVM.IsDeviceAvailable ||
                    !LeftEarSideVM.IsDeviceAvailable)
                {
                    E2ESyncToggleSwitch.IsChecked = false;
                    RightEarSideVM.AreEarsSynchronized = false;
                    LeftEarSideVM.AreEarsSynchronized = false;
                    return false;
                }

                if (!RightEarSideVM.TsgEnabledToggleSwitch.IsChecked ||
                    !LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked)
                {
                    // Sync needs TSG switched on for both ears; one disabled side is enough to
                    // drop it.
                    E2ESyncToggleSwitch.IsChecked = false;
                    RightEarSideVM.AreEarsSynchronized = false;
                    LeftEarSideVM.AreEarsSynchronized = false;
                    return false;
                }
                else if (
                    E2ESyncToggleSwitch.IsChecked && 
                    RightEarSideVM.NatureToggleSwitch.IsChecked != LeftEarSideVM.NatureToggleSwitch.IsChecked)
                {
                    // Can't be synchronized since nature + tinnitus doesn't count as synchronized
                    E2ESyncToggleSwitch.IsChecked = false;
                    RightEarSideVM.AreEarsSynchronized = false;
                    LeftEarSideVM.AreEarsSynchronized = false;
                }

                // After the nature mismatch branch both flags are false, so this yields false.
                // Otherwise the switch follows both flags and a fresh comparison of the feature
                // values from AreSidesInSync.
                E2ESyncToggleSwitch.IsChecked = LeftEarSideVM.AreEarsSynchronized && RightEarSideVM.AreEarsSynchronized &&
                    AreSidesInSync();

                RaisePropertyChanged(nameof(E2ESyncToggleSwitch));
                // Returns true even when the nature switches differ. The sync option stays usable,
                // but the switch itself has just been forced off.
                return true;
            }
        }

        /// <summary>
        /// Indicates whether E2E Synchronization should be displayed
        /// </summary>
        public bool CanDisplayEarToEarSynchronization
        {
            // Set by UpdateCommonControls from E2E availability and the E2E handler's
            // environmental sync feature.
            get => _CanDisplayEarToEarSynchronization;
            set => SetProperty(ref _CanDisplayEarToEarSynchronization, value);
        }

        /// <summary>
        /// Command handler of the E2E switch; dsi is the switch itself through CommandParameter.
        /// Turning sync on only sticks if CompareEarSides agrees. Turning it off short-circuits the
        /// &amp;&amp; and never compares.
        /// </summary>
        private async Task E2ESynchOnOffChanged(IObjectToggleSwitchViewModel dsi)
        {
            if (dsi != null)
            {
                // The switch's value when the command runs is the user's request. CompareEarSides
                // may show the link dialog and returns true only if the sides end up matching.
                dsi.IsChecked = dsi.IsChecked && await CompareEarSides();
                AnalyticsDelegateCommand.ExecuteAnalytics(
                    dsi.IsChecked ? TinnitusSoundGeneratorAutomationIds.SyncOnAction : TinnitusSoundGeneratorAutomationIds.SyncOffAction);

                // While the flag is set, any refresh triggered by assigning the side flags returns
                // at once. A single explicit refresh of both sides follows.
                _SkipRefresh = true;
                RightEarSideVM.AreEarsSynchronized = dsi.IsChecked;
                LeftEarSideVM.AreEarsSynchronized = dsi.IsChecked;
                _SkipRefresh = false;
                // Refreshes right then left, and then rewrites the switch from both flags and
                // AreSidesInSync, so a sync request can still be reverted here.
                await RefreshCurrentProgramFeaturesSynchronous(EarSide.Both);
                RaisePropertyChanged(nameof(E2ESyncToggleSwitch));
                UpdateIsStereo();
            }
        }

        /// <summary>
        /// Indicate whether the current program is incompatible.
        /// </summary>
        public bool IsProgramIncompatible
        {
            // True when the validated side's program is in the incompatible list. In a binaural
            // validation it is true only when both sides are. The side-creation methods read it to
            // force TSG off on new side view models.
            get
            {
                return _IsProgramIncompatible;
            }
            set
            {
                SetProperty(ref _IsProgramIncompatible, value);
            }
        }

        /// <summary>
        /// Set only by a binaural validation; a single-side validation resets it to false.
        /// </summary>
        public bool IsLeftProgramIncompatible
        {
            get
            {
                return _IsLeftProgramIncompatible;
            }
            set
            {
                SetProperty(ref _IsLeftProgramIncompatible, value);
            }
        }

        /// <summary>
        /// Right counterpart of IsLeftProgramIncompatible, with the same rules.
        /// </summary>
        public bool IsRightProgramIncompatible
        {
            get
            {
                return _IsRightProgramIncompatible;
            }
            set
            {
                SetProperty(ref _IsRightProgramIncompatible, value);
            }
        }

        /// <summary>
        /// Program incompatible warning information.
        /// </summary>
        public ObjectName ProgramIncompatibleWarningBody
        {
            // Incompatibility text formatted with an environment name. It is only replaced when a
            // validation finds an incompatible program, and it is not cleared when the program is
            // compatible.
            get
            {
                return _ProgramIncompatibleWarningBody;
            }
            set
            {
                SetProperty(ref _ProgramIncompatibleWarningBody, value);
            }
        }

        /// <summary>
        /// While true, both RefreshCurrentProgramFeatures methods return immediately. It is set
        /// around the side flag updates in E2ESynchOnOffChanged and around the link dialog in
        /// CompareEarSides.
        /// </summary>
        private bool _SkipRefresh = false;

        /// <summary>
        /// Check if both side are in sync
        /// </summary>
        /// <returns></returns>
        private bool AreSidesInSync()
        {
            // With a product missing on either side there is nothing to compare, so the sides
            // count as in sync.
            if (_SessionHandler.RightActiveProduct == null || _SessionHandler.LeftActiveProduct == null)
                return true;

            // The feature set compared depends on natural sound. With it off on both sides, the
            // two modulation features are compared. With it on, the natural sound selection and
            // its three gains are compared instead. The steering, volume limit, remote mute and
            // balance features are compared in both modes. Natural sound that is on for one side
            // and off for the other, or unreadable, gives false.
            if (BothSidesHaveTSGNaturalSoundOff())
            {
                // Each check returns at the first mismatch. Example: ModulationLevel 3 on both
                // sides passes, then ModulationSpeed differing between the sides returns false
                // without checking the rest.
                if (!AreSideFeatureValuesTheSame("TSG.ModulationLevel"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.ModulationSpeed"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.Steering"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.MaxVolDecrease"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.MaxVolIncrease"))
                    return false;

                if (!AreSideFeatureValuesTheSame("Tsg.EnvironmentalSteeringEnabled"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.TSGRemoteControlMute"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.MicTSGBalance"))
                    return false;

                return true;
            }
            else if (BothSidesHaveTSGNaturalSoundOn())
            {
                if (!AreSideFeatureValuesTheSame("TSG.NaturalSound"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.NSLowGain"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.NSMiddleGain"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.NSHighGain"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.Steering"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.MaxVolDecrease"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.MaxVolIncrease"))
                    return false;

                if (!AreSideFeatureValuesTheSame("Tsg.EnvironmentalSteeringEnabled"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.TSGRemoteControlMute"))
                    return false;

                if (!AreSideFeatureValuesTheSame("TSG.MicTSGBalance"))
                    return false;

                return true;
            }
            // Reached when natural sound is on for one side and off for the other, or when its
            // value can't be read as a FeatureValue.
            return false;
        }

        private bool BothSidesHaveTSGNaturalSoundOn()
        {
            // Each side's value must be a FeatureValue; any other type becomes null here and makes
            // the check false.
            var rightSide = _FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Right, "TSG.NaturalSound") as FeatureValue;
            var leftSide = _FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Left, "TSG.NaturalSound") as FeatureValue;

            if (rightSide == null || leftSide == null)
                return false;

            // Any value ID other than the ordinal string Off counts as on. A side that is on and a
            // side that is off make both this check and BothSidesHaveTSGNaturalSoundOff false.
            if (!rightSide.FeatureValueId.Equals("Off", StringComparison.Ordinal) && !leftSide.FeatureValueId.Equals("Off", StringComparison.Ordinal))
                return true;

            return false;
        }

        private bool BothSidesHaveTSGNaturalSoundOff()
        {
            var rightSide = _FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Right, "TSG.NaturalSound") as FeatureValue;
            var leftSide = _FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Left, "TSG.NaturalSound") as FeatureValue;

            if (rightSide == null || leftSide == null)
                return false;

            // Requires both IDs to equal Off exactly, with ordinal, case-sensitive comparison.
            if (rightSide.FeatureValueId.Equals("Off", StringComparison.Ordinal) && leftSide.FeatureValueId.Equals("Off", StringComparison.Ordinal))
                return true;


            return false;
        }

        /// <summary>
        /// Check the feature values on both sides. If restricted then don't check.
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns></returns>
        private bool AreSideFeatureValuesTheSame(string featureId)
        {
            // Values come back as object, so the checks below branch on the right side's runtime
            // type.
            var right = _FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Right, featureId);
            var left = _FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Left, featureId);

            // A value missing on either side is not treated as a mismatch, so features a product
            // lacks don't block sync.
            if (right == null || left == null)
                return true;

            // Only an exact FeatureValue type, not a subclass, takes this branch. If the left
            // value is not a FeatureValue, the pair counts as equal. If both IDs differ, none of
            // the later type checks matches a FeatureValue, so the result falls through to false.
            if (right.GetType() == typeof(FeatureValue))
            {
                var rightfv = right as FeatureValue;
                var leftfv = left as FeatureValue;

                if (rightfv == null || leftfv == null)
                    return true;

                if (rightfv.FeatureValueId.Equals(leftfv.FeatureValueId, StringComparison.Ordinal))
                    return true;
            }
            // The left value is compared by its text, whatever its type.
            if (right is string rightString)
                return rightString.Equals(left.ToString());
            // Convert.ToInt32 accepts other numeric types on the left, so a left short 3 matches a
            // right int 3.
            if (right is int rightInt)
                return rightInt == Convert.ToInt32(left);
            // The unboxing casts for short and bool require the left value to be boxed as the same
            // type as the right value.
            if (right is short rightShort)
                return rightShort == (short)left;
            if (right is bool rightBool)
                return rightBool == (bool)left;

            // Any other value type never counts as matching.
            return false;
        }

        /// <summary>
        /// Indicates whether left and right TSG sides are in sync
        /// </summary>
        public bool IsStereo
        {
            // Set only by UpdateIsStereo from IsStereoAvailable, and copied to each side.
            get
            {
                return _IsStereo;
            }
            private set
            {
                SetProperty(ref _IsStereo, value);
            }
        }

        /// <summary>
        /// Enables mic balance controls when T, DAI + Mic, Wireless or Streaming accessory plugged
        /// </summary>
        public bool DisplayMicBalance
        {
            // UpdateCommonControls sets it to true when either side shows mic balance.
            // EarSideVM_PropertyChanged overwrites it with the value of whichever side last
            // reported a change.
            get
            {
                return _DisplayMicBalance;
            }
            set
            {
                SetProperty(ref _DisplayMicBalance, value);
            }
        }
        internal bool IsNoiseLevelLimited
        {
            get => _IsNoiseLevelLimited;
            set
            {
                // SetProperty returns true only when the value actually changes, so the existing
                // side view models are updated only on a real change.
                if (SetProperty(ref _IsNoiseLevelLimited, value))
                {
                    if (RightEarSideVM != null)
                    {
                        RightEarSideVM.IsNoiseLevelLimited = value;
                    }
                    if (LeftEarSideVM != null)
                    {
                        LeftEarSideVM.IsNoiseLevelLimited = value;
                    }
                }
            }
        }
        private ObjectName _ProgramIncompatibleWarningBody;
        private bool _CanDisplayEarToEarSynchronization;
        private bool _IsProgramIncompatible;
        private bool _IsLeftProgramIncompatible;
        private bool _IsRightProgramIncompatible;
        private bool _IsStereo;
        private bool _DisplayMicBalance;

        /// <summary>
        /// Restricted when noise level has passed 70dB.
        /// </summary>
        private bool _IsNoiseLevelLimited;
        /// <summary>
        /// Passes null to the base and assigns no services, no switch and no subscriptions. Members
        /// that dereference those fields can't run on an instance built this way.
        /// </summary>
        public TSGViewModel() : base(null, null) { }
        public TSGViewModel(IEventAggregator eventAggregator,
            IFittingAPIFeaturesHandler fittingAPIFeaturesHandler,
            IStringServiceManager stringServiceManager,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIProgramsHandler programsHandler,
            ISaveInvoker saveInvoker,
            ICyveZoDialogService cyvezoDialogService,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            IPreferenceService preferenceService,
            IFittingAPIEarToEarHandler e2eHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            IControlsExtendedFactory controlsExtendedFactory)
            : base(stringServiceManager, cyvezoDialogService)
        {
            _EventAggregator = eventAggregator;
            _FittingAPIFeaturesHandler = fittingAPIFeaturesHandler;
            _Logger = logger;
            _SessionHandler = sessionHandler;
            _RegionManager = regionManager;
            _ProgramsHandler = programsHandler;
            _SaveInvoker = saveInvoker;
            _PreferenceService = preferenceService;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;
            // The switch is created before SubscribeToEvents because nearly every event handler
            // reads or writes it.
            E2ESyncToggleSwitch = controlsExtendedFactory.CreateObjectToggleSwitchViewModel();    
            E2ESyncToggleSwitch.AutomationId = TinnitusSoundGeneratorAutomationIds.SyncOnOffAction;
            // The async handler runs through the Await extension so it fits the command's void
            // delegate.
            E2ESyncToggleSwitch.Command = new DelegateCommand<IObjectToggleSwitchViewModel>(
                (c) => E2ESynchOnOffChanged(c).Await());
            // Passing the switch as its own parameter gives E2ESynchOnOffChanged direct access to
            // IsChecked.
            E2ESyncToggleSwitch.CommandParameter = E2ESyncToggleSwitch;
            E2ESyncToggleSwitch.ToolTip = GetString(StringIDs.Synchronization);
            SubscribeToEvents();
            _E2EHandler = e2eHandler;

        }

        public override void Initialize()
        {
            // The guard makes repeated calls harmless; Dispose resets IsInitialized, so a disposed
            // instance can be initialized again.
            if (!IsInitialized)
            {
                base.Initialize();
                // AddStrings receives the StringIDs type, whose constants are the IDs later passed
                // to GetString.
                AddStrings(typeof(StringIDs));
                IsInitialized = true;
            }
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Validation runs first so IsProgramIncompatible is already known when the side view
            // models are created, because creation forces TSG off for an incompatible program. No
            // sides exist yet at this point, so no side switches are touched.
            ValidateCurrentProgram(_SessionHandler.GetActiveProductSide());
            if (_FittingAPIFeaturesHandler != null)
            {
                await CreateRightEarSideVM();
                await CreateLeftEarSideVM();
                // A fresh session state starts unlimited, with the 70 dB warning eligible to
                // appear again.
                IsNoiseLevelLimited = false;
                _SessionHandler.WasTsg70dbWarningShown = false;
                UpdateCommonControls();
                UpdateSidesEnabledStatus();
                // Validates again now that the sides exist, so each side's TSG enable switch gets
                // its enabled and checked state.
                ValidateCurrentProgram(_SessionHandler.GetActiveProductSide());
            }

            // Done outside the features-handler check, so the switch is reconciled and stereo
            // updated even when no sides were built.
            RaisePropertyChanged(nameof(CanEnableE2ESync));
            UpdateIsStereo();
            UpdateCanModify();
        }

        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                // Every handler subscribed here has a matching Unsubscribe in
                // UnsubscribeFromEvents. Both use method groups, so Prism can match the same
                // subscriber.
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChangedEvent);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(OnCurrentProgramChanged);
                _EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>().Subscribe(OnCurrentProgramFeatureChangedEvent);
                _EventAggregator.GetEvent<EarToEarChangedEvent>()?.Subscribe(OnEarToEarChangedEvent);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>()?.Subscribe(OnInitialFitCompletedEvent);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
                _EventAggregator.GetEvent<ProgramFittedEvent>().Subscribe(OnProgramFitted);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChangedEvent);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Unsubscribe(OnCurrentProgramChanged);
                _EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Unsubscribe(OnCurrentProgramFeatureChangedEvent);
                _EventAggregator.GetEvent<EarToEarChangedEvent>()?.Unsubscribe(OnEarToEarChangedEvent);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>()?.Unsubscribe(OnInitialFitCompletedEvent);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Unsubscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<ProductActivatedEvent>()?.Unsubscribe(OnProductActivated);
                _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
                _EventAggregator.GetEvent<ProgramFittedEvent>()?.Unsubscribe(OnProgramFitted);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
            }
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args != null)
            {
                // Reacts only to changes of the two side properties, whether raised by their
                // setters or by a null assignment.
                if (args.PropertyName == nameof(RightEarSideVM) || args.PropertyName == nameof(LeftEarSideVM))
                {
                    // Only when the base raises the change with old and new values can the
                    // previous instance be detached and disposed here.
                    if (args is PropertyValueChangedEventArgs<EarSideViewModel> oldNew)
                    {
                        if (oldNew.OldValue != null)
                        {
                            UnsubscribeFromEarSideVM(oldNew.OldValue);
                            // The replaced side view model is disposed here, so nothing else may
                            // keep using it after the property is reassigned.
                            oldNew.OldValue.Dispose();
                        }
                        if (oldNew.NewValue != null)
                        {
                            // A new side view model gets the same handlers that
                            // UnsubscribeFromEarSideVM removes.
                            SubscribeToEarSideVM(oldNew.NewValue);
                        }
                    }
                }
            }
            base.OnPropertyChanged(args);
        }
        #region System.IDispose methods
        public override void Dispose()
        {
            try
            {
                // The base is disposed first, then event subscriptions and side view models are
                // released. An exception at any step is logged, and the steps after it are
                // skipped.
                base.Dispose();
                UnsubscribeFromEvents();

                UnsubscribeFromEarSideVM(RightEarSideVM);
                UnsubscribeFromEarSideVM(LeftEarSideVM);

                RightEarSideVM?.Dispose();
                LeftEarSideVM?.Dispose();
                RightNoInstrumentConnectedViewModel?.Dispose();
                LeftNoInstrumentConnectedViewModel?.Dispose();

                // Lets Initialize run again if this instance is reused.
                IsInitialized = false;
            }
            catch (Exception exc)
            {
                _Logger.Log(exc.Message, Category.Exception);
            }
        }
        #endregion System.IDispose methods

        #region Event subscription

        private void SubscribeToEarSideVM(EarSideViewModel earSideVM)
        {
            if (earSideVM != null)
            {
                earSideVM.PropertyChanged += EarSideVM_PropertyChanged;
                // A side saying it can sync leads to TurnSyncOn, and a side reporting a changed
                // feature leads to OnTsgEarSideSyncEvent, which copies the value to the other
                // side.
                earSideVM.TsgEarSideCanSyncEvent += new TsgEarSideCanSyncEventDelegate(TurnSyncOn);
                earSideVM.TsgEarSideSyncEvent += new TsgEarSideSyncEventDelegate(OnTsgEarSideSyncEvent);
                earSideVM.TsgWarning70dbEvent += new TsgWarning70dbEventDelegate(OnTsgWarning70dbEvent);
                earSideVM.TsgWarningCannotBeNegativeEvent += new TsgWarningCannotBeNegativeEventDelegate(OnWarningCannotBeNegativeEvent);
                earSideVM.TsgIsStereoEvent += new TsgIsStereoEventDelegate(OnStereoEvent);
            }
        }

        /// <summary>
        /// Unsubscribes from all events on the given view model
        /// </summary>
        private void UnsubscribeFromEarSideVM(EarSideViewModel earSideVM)
        {
            if (earSideVM != null)
            {
                earSideVM.PropertyChanged -= EarSideVM_PropertyChanged;
                // New delegate instances still remove the earlier handlers because delegate
                // equality compares target and method.
                earSideVM.TsgEarSideCanSyncEvent -= new TsgEarSideCanSyncEventDelegate(TurnSyncOn);
                earSideVM.TsgEarSideSyncEvent -= new TsgEarSideSyncEventDelegate(OnTsgEarSideSyncEvent);
                earSideVM.TsgWarning70dbEvent -= new TsgWarning70dbEventDelegate(OnTsgWarning70dbEvent);
                earSideVM.TsgWarningCannotBeNegativeEvent -= new TsgWarningCannotBeNegativeEventDelegate(OnWarningCannotBeNegativeEvent);
                earSideVM.TsgIsStereoEvent -= new TsgIsStereoEventDelegate(OnStereoEvent);
            }
        }

        #endregion Event subscription

        #region Event handlers

        /// <summary>
        /// Handle Tx Side change event
        /// </summary>
        /// <param name="txSide"></param>
        private void OnTxSideChanged(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> txSide)
        {
            // Rebuilds both sides from scratch. ClearViewModels disposes and nulls them, then new
            // ones are created and the shared state recomputed in the same order as
            // InitializeAsync, ending with program validation.
            ClearViewModels();
            if (_FittingAPIFeaturesHandler != null)
            {
                CreateRightEarSideVM().Await(false);
                CreateLeftEarSideVM().Await(false);
                IsNoiseLevelLimited = false;
                _SessionHandler.WasTsg70dbWarningShown = false;
                UpdateCommonControls();
                UpdateSidesEnabledStatus();
                ValidateCurrentProgram(_SessionHandler.GetActiveProductSide());
            }
        }

        private void OnFittingTypeChanged(CyveZo.Fuse3.Shared.Common.EventArgs<FittingTypes, FittingTypes> args)
        {
            // Same rebuild as OnTxSideChanged. Creating the sides checks
            // IsSideRestrictedByFittingType again, so the new fitting type decides which sides
            // become placeholders.
            ClearViewModels();
            if (_FittingAPIFeaturesHandler != null)
            {
                CreateRightEarSideVM().Await(false);
                CreateLeftEarSideVM().Await(false);
                IsNoiseLevelLimited = false;
                _SessionHandler.WasTsg70dbWarningShown = false;
                UpdateCommonControls();
                UpdateSidesEnabledStatus();
                ValidateCurrentProgram(_SessionHandler.GetActiveProductSide());
            }
        }

        private void ClearViewModels()
        {
            // Disposes and nulls each existing side and placeholder view model. Nulling a side
            // property also passes through OnPropertyChanged, which unsubscribes the old instance.
            if (LeftEarSideVM != null)
            {
                LeftEarSideVM.Dispose();
                LeftEarSideVM = null;
            }
            if (RightEarSideVM != null)
            {
                RightEarSideVM.Dispose();
                RightEarSideVM = null;
            }
            if (RightNoInstrumentConnectedViewModel != null)
            {
                RightNoInstrumentConnectedViewModel.Dispose();
                RightNoInstrumentConnectedViewModel = null;
            }
            if (LeftNoInstrumentConnectedViewModel != null)
            {
                LeftNoInstrumentConnectedViewModel.Dispose();
                LeftNoInstrumentConnectedViewModel = null;
            }
        }

        /// <summary>
        /// Update CanModify
        /// </summary>
        /// <param name="teleAudiologyViewModel"></param>
        private void UpdateCanModify(ITeleAudiologyViewModel teleAudiologyViewModel = null)
        {
            // Editing is allowed only if the session allows it, TSG editing is not restricted, and
            // no teleaudiology session is initializing or connecting. When no teleaudiology view
            // model is passed, the last condition holds.
            CanModify = _SessionHandler.CanModifySession 
                        && !_SessionHandler.IsTsgEditingRestricted()
                        && (teleAudiologyViewModel == null || (!teleAudiologyViewModel.IsSessionInitializing && !teleAudiologyViewModel.IsSessionConnecting));
            // Each existing side copies the shared value. Sides created later copy CanModify in
            // their creation method.
            if (LeftEarSideVM != null)
            {
                LeftEarSideVM.CanModify = CanModify;
            }
            if (RightEarSideVM != null)
            {
                RightEarSideVM.CanModify = CanModify;
            }
        }

        /// <summary>
        /// Handle the analysis status in teleaudiology session
        /// </summary>
        /// <param name="teleAudiologyViewModel"></param>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel teleAudiologyViewModel)
        {
            UpdateCanModify(teleAudiologyViewModel);
        }

        /// <summary>
        /// Update the enabled state of the sides and the sync state on connection/disconnection of a device
        /// </summary>
        /// <param name="side">the EarSide whose connection status changed</param>
        private void OnConnectionStatusChangedEvent(EarSide side)
        {
            // The changed side is not used; both sides' enabled state, the sync switch and stereo
            // are all recomputed.
            UpdateSidesEnabledStatus();
            RaisePropertyChanged(nameof(CanEnableE2ESync));
            UpdateIsStereo();
        }

        /// <summary>
        /// Handle the EarToEarChangedEvent
        /// </summary>
        /// <param name="ea"></param>
        private void OnEarToEarChangedEvent(EventArgs ea)
        {
            // Bridges the event's void handler to the async method through the Await extension.
            OnEarToEarChangedEventAsync().Await();
        }

        private async Task OnEarToEarChangedEventAsync()
        {
            try
            {
                // Returns early until both sides exist and have finished initializing, since all
                // checks below read both sides.
                if (RightEarSideVM is null || LeftEarSideVM is null)
                    return;

                if (!RightEarSideVM.IsInitialized || !LeftEarSideVM.IsInitialized)
                    return;

                // These are the same conditions under which TurnSyncOn would try to sync: E2E on,
                // both sides wireless, switch off and nature switches agreeing. Only then is a
                // refresh of both sides posted to the dispatcher.
                if (
                     _SessionHandler.IsEarToEarEnabled &&
                     RightEarSideVM.IsWireless &&
                     LeftEarSideVM.IsWireless &&
                     !E2ESyncToggleSwitch.IsChecked &&
                     RightEarSideVM.NatureToggleSwitch.IsChecked == LeftEarSideVM.NatureToggleSwitch.IsChecked)
                {
                    // ensure equal TSG settings even if not checked 
                    await base.Dispatcher.BeginInvoke(
                     new Action(() => RefreshCurrentProgramFeatures(EarSide.Both).Await()));
                }

                // Runs whether or not a refresh was posted, so the E2E display, the switch and
                // stereo follow the new E2E state.
                UpdateCommonControls();
                RaisePropertyChanged(nameof(CanEnableE2ESync));
                UpdateIsStereo();
            }
            catch (Exception ex)
            {
                // Exceptions are logged here instead of reaching the event publisher.
                _Logger.Log(ex.Message, Category.Exception);
            }
        }

        /// <summary>
        /// Handle ProgramFittedParameterEvent
        /// </summary>
        /// <param name="e"></param>
        private void OnProgramFitted(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, int> e)
        {
            // e.Value is the fitted side. The refresh is posted through the dispatcher and waited
            // on with the Await extension.
            base.Dispatcher.BeginInvoke(new Action(() => RefreshCurrentProgramFeatures(e.Value).Await())).Await();
        }

        /// <summary>
        /// Handle product activated event
        /// </summary>
        /// <param name="e"></param>
        private void OnProductActivated(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            // updater recomputes common controls and makes bindings re-read the switch and
            // CanEnableE2ESync, whose getter reconciles the switch with the sides.
            Action updater = () =>
            {
                UpdateCommonControls();
                RaisePropertyChanged(nameof(E2ESyncToggleSwitch));
                RaisePropertyChanged(nameof(CanEnableE2ESync));

            };
            // Only the activated side is recreated and then refreshed. For Both or any other
            // value, both creations are started before waiting on them together, without the extra
            // refresh.
            switch (e.Value)
            {
                case EarSide.Left:
                    CreateLeftEarSideVM()
                        .Await(() =>
                        {
                            // Creation can leave the property null or unchanged, for example when
                            // a placeholder is built instead, so the refresh runs only if a side
                            // view model is present.
                            if (LeftEarSideVM != null)
                            {
                                LeftEarSideVM.RefreshCurrentProgramFeatures(false).Await(() =>
                                {
                                    updater.Invoke();
                                });
                            }
                        });
                    break;

                case EarSide.Right:
                    CreateRightEarSideVM()
                        .Await(() =>
                        {
                            if (RightEarSideVM != null)
                            {
                                RightEarSideVM.RefreshCurrentProgramFeatures(false).Await(() =>
                                {
                                    updater.Invoke();
                                });
                            }
                        });
                    break;

                default:
                    Task.WhenAll(CreateRightEarSideVM(), CreateLeftEarSideVM()).Await(() =>
                    {
                        updater.Invoke();
                    });
                    break;
            }
        }

        /// <summary>
        /// Handle product cleared event
        /// </summary>
        /// <param name="e"></param>
        private void OnProductCleared(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            Action updater = () =>
            {
                UpdateCommonControls();
            };

            // The cleared side is nulled first, which disposes it through OnPropertyChanged.
            // Recreating then builds a placeholder if the session no longer has a product for that
            // side, and a new side view model otherwise.
            switch (e.Value)
            {
                case EarSide.Left:
                    LeftEarSideVM = null;
                    CreateLeftEarSideVM().Await(() =>
                    {
                        updater.Invoke();
                    });
                    break;

                case EarSide.Right:
                    RightEarSideVM = null;
                    CreateRightEarSideVM().Await(() =>
                    {
                        updater.Invoke();
                    });
                    break;

                default:
                    RightEarSideVM = null;
                    LeftEarSideVM = null;
                    Task.WhenAll(CreateRightEarSideVM(), CreateLeftEarSideVM()).Await(() =>
                    {
                        updater.Invoke();
                    });
                    break;

            }


        }

        /// <summary>
        /// Handle HostLoadCompleted event
        /// </summary>
        /// <param name="es"></param>
        private void OnHostLoadCompleted(EventArgs es)
        {
            // Bridges the event's void handler to the async method through the Await extension.
            OnHostLoadCompletedAsync(es).Await();
        }

        private async Task OnHostLoadCompletedAsync(EventArgs es)
        {
            // Only sides that have an active product but no view model yet are created. Each new
            // side then runs OnTsgEnabledChanged with its own enable switch.
            if (_SessionHandler.LeftActiveProduct != null && LeftEarSideVM == null)
            {
                await CreateLeftEarSideVM();
                if (LeftEarSideVM != null)
                {
                    await LeftEarSideVM.OnTsgEnabledChanged(LeftEarSideVM.TsgEnabledToggleSwitch);
                }
            }
            if (_SessionHandler.RightActiveProduct != null && RightEarSideVM == null)
            {
                await CreateRightEarSideVM();
                if (RightEarSideVM != null)
                {
                    await RightEarSideVM.OnTsgEnabledChanged(RightEarSideVM.TsgEnabledToggleSwitch);
                }
            }

            // Runs even if no side was created, so existing sides pick up the loaded program too.
            await RefreshCurrentProgramFeatures(EarSide.Both);
            UpdateCommonControls();
        }

        /// <summary>
        /// Validate and refresh the current program when it changes
        /// </summary>
        /// <param name="e"></param>
        private void OnCurrentProgramChanged(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            // Validation runs before the refresh, so an incompatible program disables and unchecks
            // the side's TSG switch first.
            ValidateCurrentProgram(e.Value);
            RefreshCurrentProgramFeatures(e.Value).Await(() =>
            {
                // After the refresh the switch can only stay on if the features still match; this
                // path never turns sync on.
                if (_SessionHandler.IsEarToEarEnabled)
                {
                    E2ESyncToggleSwitch.IsChecked = E2ESyncToggleSwitch.IsChecked && AreSidesInSync();
                }
            });
        }

        /// <summary>
        /// Handles Current Program Feature changed (E2E sync)
        /// </summary>
        /// <param name="e"></param>
        private void OnCurrentProgramFeatureChangedEvent(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, string> e)
        {
            // Events arriving before Initialize completes are ignored.
            if (!IsInitialized)
                return;

            // In this event, e.Value carries the side and e.OldValue carries the ID of the changed
            // feature.
            if (e.OldValue == "E2E.TSG.EnvironmentalSynchronized")
            {
                RefreshCurrentProgramFeatures(e.Value).Await(() =>
                    {
                        // The cast requires the handler to return a boxed bool for this feature.
                        // Max volume limits are aligned only when environmental sync is enabled.
                        bool enabled = (bool)_FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(e.Value, "E2E.TSG.EnvironmentalSynchronized");
                        if (enabled)
                        {
                            ValidateMaxVolumeIncrease(e.Value);
                        }
                    });
            }
            else if (e.OldValue == "FreqLow.Level")
            {
                OnFreqLoweringChanged(e);
            }
            else if (e.OldValue == "TSG.NoiseLevel")
            {
                // Noise level changes are handled only for devices reporting
                // SupportsDooku1OrNewer, and they are ignored while IsReadingDevice is true.
                if(_SessionHandler.SupportsDooku1OrNewer && !_SessionHandler.IsReadingDevice)
                    OnNoiseLevelChanged(e).Await();
            }
        }

        /// <summary>
        /// Clamps both sides' VolumeControlMaxIncrease to the smaller of their two VolumeControlMax
        /// values. Example: changed side max 12, other side max 8, so min is 8. A changed-side
        /// increase of 10 becomes 8, while an other-side increase of 6 stays 6. Nothing happens if
        /// either side is missing.
        /// </summary>
        private void ValidateMaxVolumeIncrease(EarSide side)
        {
            EarSideViewModel propChanged;
            EarSideViewModel propChanging;
            // Any side other than Right is treated as a change on the left. The clamp is
            // symmetric, so only the naming differs.
            if (side == EarSide.Right)
            {
                propChanged = RightEarSideVM;
                propChanging = LeftEarSideVM;
            }
            else
            {
                propChanged = LeftEarSideVM;
                propChanging = RightEarSideVM;
            }
            if (propChanged != null && propChanging != null)
            {
                int min = Math.Min(propChanged.VolumeControlMax, propChanging.VolumeControlMax);
                if (propChanged.VolumeControlMaxIncrease > min)
                {
                    propChanged.VolumeControlMaxIncrease = min;
                }
                if (propChanging.VolumeControlMaxIncrease > min)
                {
                    propChanging.VolumeControlMaxIncrease = min;
                }
            }
        }

        /// <summary>
        /// When the freqlow level is changed, uncheck TSG.enabled
        /// </summary>
        /// <param name="e"></param>
        private void OnFreqLoweringChanged(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, string> e)
        {
            var fv = _FittingAPIFeaturesHandler.GetCurrentProgramFeatureValue(e.Value, "FreqLow.Level") as FeatureValue;
            // Only an explicit LevelOff keeps TSG as it is. Any other level, or a value that isn't
            // a FeatureValue, switches TSG off below.
            if (fv != null && fv.FeatureValueId.Equals("LevelOff", StringComparison.Ordinal))
                return;

            // Both and any other side value turn off both ears. The affected side view models are
            // used without null checks, so they must exist.
            switch (e.Value)
            {
                case EarSide.Right:
                    RightEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                    break;
                case EarSide.Left:
                    LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                    break;
                default:
                    RightEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                    LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                    break;
            }
        }
        /// <summary>
        /// Handles a change of the TSG noise level on one side
        /// </summary>
        /// <param name="e"></param>
        private async Task OnNoiseLevelChanged(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, string> e)
        {
            // Example: the right level drops to 0 while the left side is on with level 0 too, so
            // both sides are forced off.
            if (_SessionHandler?.SupportsDooku1OrNewer == false)
                return;

            switch (e.Value)
            {
                case EarSide.Right:
                    if (RightEarSideVM != null)
                    {
                        // The right side is active again, so the left side's TSG features and
                        // enabled state are re-read from the handler. This happens only when the
                        // left enable switch is itself enabled. If the handler reports left TSG
                        // disabled, the left side's enable handler runs with null.
                        if (RightEarSideVM.TsgNoiseLevelVolume > 0)
                        {
                            if (LeftEarSideVM != null && LeftEarSideVM.TsgEnabledToggleSwitch.IsEnabled)
                            {
                                LeftEarSideVM.Features = await _FittingAPIFeaturesHandler.GetCurrentProgramFeatures(EarSide.Left, UICategories.TSG);
                                LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked = _FittingAPIFeaturesHandler.IsTsgEnabled(EarSide.Left);
                                if (LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked == false)
                                {
                                    await LeftEarSideVM.OnTsgEnabledChanged(null);
                                }
                            }
                        }
                        else
                        {
                            RightEarSideVM.OnTsgEarSideCanSyncEvent(EarSide.Right);
                            // Both sides would otherwise stay switched on with no noise output, so
                            // both are turned off and written back.
                            if (LeftEarSideVM?.TsgEnabledToggleSwitch.IsChecked == true && LeftEarSideVM.TsgNoiseLevelVolume == 0)
                            {
                                await ForceBothSidesOff();
                            }
                        }
                    }
                    break;
                case EarSide.Left:
                    if (LeftEarSideVM != null)
                    {
                        // Mirrors the right-side branch, except that the right enable switch's
                        // IsEnabled is not checked before re-reading.
                        if (LeftEarSideVM.TsgNoiseLevelVolume > 0)
                        {
                            if (RightEarSideVM != null)
                            {
                                RightEarSideVM.Features = await _FittingAPIFeaturesHandler.GetCurrentProgramFeatures(EarSide.Right, UICategories.TSG);
                                RightEarSideVM.TsgEnabledToggleSwitch.IsChecked = _FittingAPIFeaturesHandler.IsTsgEnabled(EarSide.Right);
                                if (RightEarSideVM.TsgEnabledToggleSwitch.IsChecked == false)
                                {
                                    await RightEarSideVM.OnTsgEnabledChanged(null);
                                }
                            }
                        }
                        else
                        {
                            LeftEarSideVM.OnTsgEarSideCanSyncEvent(EarSide.Left);
                            if (RightEarSideVM?.TsgEnabledToggleSwitch.IsChecked == true && RightEarSideVM.TsgNoiseLevelVolume == 0)
                            {
                                await ForceBothSidesOff();
                            }
                        }
                    }
                    break;
                // A side value other than Right or Left turns both sides off.
                default:
                    await ForceBothSidesOff();
                    break;
            }
        }

        /// <summary>
        /// The UI switches are cleared first, then TSG.Enabled false is written to each side's
        /// program, right before left, without forcing. Both side view models must exist.
        /// </summary>
        private async Task ForceBothSidesOff()
        {
            RightEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
            LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
            await RightEarSideVM.UpdateFeatureOnProgram("TSG.Enabled", false, bForce: false);
            await LeftEarSideVM.UpdateFeatureOnProgram("TSG.Enabled", false, bForce: false);
        }

        /// <summary>
        /// Handle Instrument Read completed by the Fitting library
        /// </summary>
        /// <param name="e"></param>
        private async void OnInstrumentReadCompleted(EventArgs e)
        {
            // async void lets this method serve as the event's void handler; it refreshes both
            // sides after an instrument read.
            await RefreshCurrentProgramFeatures(EarSide.Both);
        }

        /// <summary>
        /// Handles Initial fit completed event by the Fitting library
        /// </summary>
        /// <param name="e"></param>
        private void OnInitialFitCompletedEvent(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            try
            {
                // After refreshing from the newly fitted program, both sides' TSG enable switches
                // are set off. Failures are logged.
                RefreshCurrentProgramFeatures(EarSide.Both).Await();
                if (RightEarSideVM != null)
                {
                    RightEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                }
                if (LeftEarSideVM != null)
                {
                    LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, Category.Exception);
            }
        }
        /// <summary>
        /// Refresh the current program features again based on EarSide
        /// </summary>
        /// <param name="es"></param>
        private async Task RefreshCurrentProgramFeatures(EarSide es)
        {
            // Returns at once while _SkipRefresh is set, so changes made during the sync handshake
            // are not overwritten by reloaded values.
            if (_SkipRefresh)
                return;

            switch (es)
            {
                case EarSide.Left:
                    // A missing side yields a completed task, so awaiting it is a no-op. Both
                    // refreshes right and then left, one after the other.
                    await (LeftEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    break;
                case EarSide.Right:
                    await (RightEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    break;
                default:
                    await (RightEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    await (LeftEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    break;
            }
            // The switch is recomputed only when both sides exist, from both flags and a feature
            // comparison.
            if (RightEarSideVM != null && LeftEarSideVM != null)
            {
                E2ESyncToggleSwitch.IsChecked = RightEarSideVM.AreEarsSynchronized && LeftEarSideVM.AreEarsSynchronized && AreSidesInSync();
            }
            if (RightEarSideVM != null)
            {
                // Every refresh resets the advanced natural sounds state on each side.
                RightEarSideVM.IsAdvancedNaturalSounds = false;
            }
            if (LeftEarSideVM != null)
            {
                LeftEarSideVM.IsAdvancedNaturalSounds = false;
            }
            RaisePropertyChanged(nameof(CanEnableE2ESync));
            UpdateIsStereo();
        }

        /// <summary>
        /// Refresh the current program features again based on EarSide and do it synchronously
        /// </summary>
        private async Task RefreshCurrentProgramFeaturesSynchronous(EarSide es)
        {
            // Same steps as RefreshCurrentProgramFeatures, including the _SkipRefresh guard. It is
            // the variant used in the sync path by E2ESynchOnOffChanged and CompareEarSides.
            if (_SkipRefresh)
                return;

            switch (es)
            {
                case EarSide.Left:
                    await (LeftEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    break;
                case EarSide.Right:
                    await (RightEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    break;
                default:
                    await (RightEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    await (LeftEarSideVM?.RefreshCurrentProgramFeatures(false) ?? Task.FromResult(false));
                    break;
            }
            if (RightEarSideVM != null && LeftEarSideVM != null)
            {
                E2ESyncToggleSwitch.IsChecked = RightEarSideVM.AreEarsSynchronized && LeftEarSideVM.AreEarsSynchronized && AreSidesInSync();
            }
            if (RightEarSideVM != null)
            {
                RightEarSideVM.IsAdvancedNaturalSounds = false;
            }
            if (LeftEarSideVM != null)
            {
                LeftEarSideVM.IsAdvancedNaturalSounds = false;
            }
            RaisePropertyChanged(nameof(CanEnableE2ESync));
            UpdateIsStereo();
        }

        private void OnTsgWarning70dbEvent()
        {
            // The warning appears only while the noise level is not already limited and the
            // session flag says it hasn't been shown.
            if (IsNoiseLevelLimited == false && !_SessionHandler.WasTsg70dbWarningShown)
            {
                bool bIgnoreNoiseLevel = false;
                var messageViewParameter = new MessageViewParameter()
                {
                    Message = new ObjectName() { StringValue = $"{GetPhysicalString(StringIDs.WarningLevel1)}\n" },
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(StringIDs.Ok),
                    PositiveAction = () =>
                    {
                        // Pressing OK is the only way to set this, so closing the dialog any other
                        // way leaves the noise level limited.
                        bIgnoreNoiseLevel = true;
                        return Task.CompletedTask;
                    },
                    DoNotShowLabel = GetString(StringIDs.DoNotShowAgain),
                    IsDoNotShowTriggeredOnPositiveAction = true,
                };

                var dialogParams = new DialogParameters
                {
                    { "Title", GetString(StringIDs.Warning70Db) },
                    { "MessageViewParameter", messageViewParameter }
                };

                // After close, IsNoiseLevelLimited is true unless OK was pressed. The shown flag
                // is true when limited, or when GetDisplayMessage reports the warning should not
                // be displayed. Example: OK pressed and display still enabled gives not limited
                // and not shown, so the next event can warn again.
                Action dialogClosed = () =>
                {
                    IsNoiseLevelLimited = !bIgnoreNoiseLevel;
                    _SessionHandler.WasTsg70dbWarningShown = IsNoiseLevelLimited || !MessageInteractionHelpers.GetDisplayMessage("Warning70dbDialog");
                };

                if (CyveZoDialogService != null)
                {
                    // OnWarning70DialogClosed stores the do-not-show choice before dialogClosed
                    // reads it back through GetDisplayMessage, so the order matters.
                    CyveZoDialogService.ShowDialogAsync("MessageView", dialogParams).Await(
                         result =>
                         {
                             OnWarning70DialogClosed(result)
                                .Await(() => dialogClosed());
                         });
                }
                else
                {
                    // With no dialog service, OK can't be pressed, so the noise level becomes
                    // limited.
                    dialogClosed();
                }
            }
        }

        private Task OnWarning70DialogClosed(IDialogResult dialogResult)
        {
            var isDoNotShow = false;
            // A missing result or missing parameters leave isDoNotShow false, so nothing is
            // stored. The stored value is the return of SafeTryGetValue, not isDoNotShow.
            var result = (dialogResult != null && dialogResult.Parameters != null) ? dialogResult.Parameters.SafeTryGetValue<bool>("IsDoNotShow", out isDoNotShow) : false;
            if (isDoNotShow)// Means the dialog was triggered by DoNotShow button
            {
                MessageInteractionHelpers.SetDisplayMessage("Warning70dbDialog", result);
            }
            return Task.CompletedTask;
        }

        private void OnWarningCannotBeNegativeEvent()
        {
            // Unlike the 70 dB warning, this one has no once-only flag and is shown every time a
            // side raises the event.
            var messageViewParameter = new MessageViewParameter()
            {
                Message = GetString(StringIDs.WarningCannotBeNegative),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = GetString(StringIDs.Ok),
            };

            var dialogParams = new DialogParameters
            {
                { "Title", GetString(StringIDs.NaturalSoundLevel)},
                { "MessageViewParameter", messageViewParameter }
            };

            CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParams).Await();
        }

        #endregion event handlers

        private async Task CreateRightEarSideVM()
        {
            // A side without an active product, or restricted by fitting type, gets a placeholder
            // instead of a side view model.
            if (_SessionHandler.RightActiveProduct == null || _SessionHandler.IsSideRestrictedByFittingType(EarSide.Right))
            {
                CreateNoInstrumentViewModel(EarSide.Right);
            }
            else
            {
                try
                {
                    // The property is assigned before initialization, so an exception from
                    // Initialize or InitializeAsync leaves this partly initialized instance in
                    // place, and the failure is only logged at debug level.
                    RightEarSideVM = new EarSideViewModel(EarSide.Right,
                        _FittingAPIFeaturesHandler,
                        _SessionHandler,
                        _CrosBiCrosHandler,
                        StringService,
                        _Logger,
                        _EventAggregator,
                        _ControlsExtendedFactory);
                    RightEarSideVM.Initialize();
                    await RightEarSideVM.InitializeAsync();
                    // The property can be reassigned by other handlers while InitializeAsync is
                    // awaited, so it is checked again before use.
                    if (RightEarSideVM != null)
                    {
                        RightEarSideVM.CanModify = CanModify;
                        // An incompatible program forces TSG off in the UI. The feature is written
                        // to the program only when editing is allowed, and fireEvent is false for
                        // that write.
                        if (IsProgramIncompatible)
                        {
                            RightEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                            if (CanModify)
                            {
                                await _FittingAPIFeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Right, "TSG.Enabled", false, fireEvent: false);
                            }
                        }

                        // Reaching this point means the side was not restricted.
                        RightTSGRestricted = false;
                    }
                }
                catch (System.Exception exc)
                {
                    _Logger.Log("CreateRightEarSideVM failed" + Environment.NewLine + exc.Message, Category.Debug);
                }
            }
        }

        private async Task CreateLeftEarSideVM()
        {

            // Mirrors CreateRightEarSideVM for the left side.
            if (_SessionHandler.LeftActiveProduct == null || _SessionHandler.IsSideRestrictedByFittingType(EarSide.Left))
            {
                CreateNoInstrumentViewModel(EarSide.Left);
            }
            else
            {
                try
                {
                    LeftEarSideVM = new EarSideViewModel(EarSide.Left,
                        _FittingAPIFeaturesHandler,
                        _SessionHandler,
                        _CrosBiCrosHandler,
                        StringService,
                        _Logger,
                        _EventAggregator,
                        _ControlsExtendedFactory);
                    LeftEarSideVM.Initialize();
                    await LeftEarSideVM.InitializeAsync();
                    if (LeftEarSideVM != null)
                    {
                        LeftEarSideVM.CanModify = CanModify;
                        if (IsProgramIncompatible)
                        {
                            LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked = false;
                            if (CanModify)
                            {
                                await _FittingAPIFeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Left, "TSG.Enabled", false, fireEvent: false);
                            }
                        }
                        LeftTSGRestricted = false;
                    }
                }
                catch (System.Exception exc)
                {
                    _Logger.Log("CreateLeftEarSideVM failed" + Environment.NewLine + exc.Message, Category.Debug);

                }
            }
        }

        /// <summary>
        /// Creates default instrument read message to be displayed if instrument is not connected
        /// </summary>
        /// <param name="side"></param>
        private void CreateNoInstrumentViewModel(EarSide side)
        {
            // Both and any other non-single side value create nothing.
            if (side.IsMonaural())
            {
                string propertyName = string.Empty;
                if (side == EarSide.Right)
                {
                    RightNoInstrumentConnectedViewModel = new NoInstrumentConnectedViewModel(StringService);
                    RightNoInstrumentConnectedViewModel.Initialize();
                    RightNoInstrumentConnectedViewModel.EarSide = EarSide.Right;
                    propertyName = nameof(RightNoInstrumentConnectedViewModel);
                }
                else
                {
                    LeftNoInstrumentConnectedViewModel = new NoInstrumentConnectedViewModel(StringService);
                    LeftNoInstrumentConnectedViewModel.Initialize();
                    LeftNoInstrumentConnectedViewModel.EarSide = EarSide.Left;
                    propertyName = nameof(LeftNoInstrumentConnectedViewModel);
                }

                // Both restriction flags are recomputed from the session, whichever side the
                // placeholder is for.
                RightTSGRestricted = _SessionHandler.IsSideRestrictedByFittingType(EarSide.Right);
                LeftTSGRestricted = _SessionHandler.IsSideRestrictedByFittingType(EarSide.Left);
                // Raised by name because the placeholder properties are auto-properties that don't
                // notify.
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Checks whether present and connected
        /// Checks if any side disconnected or not productstore
        /// </summary>
        private void UpdateSidesEnabledStatus()
        {
            // One side connected and one simulated, with both sides present: each side is enabled
            // exactly when its product is connected.
            if (_SessionHandler.IsOneSideConnectedOneSideSimulated() && LeftEarSideVM != null && RightEarSideVM != null)
            {
                LeftEarSideVM.IsSideEnabled = _SessionHandler.LeftActiveProduct.IsConnected;
                RightEarSideVM.IsSideEnabled = _SessionHandler.RightActiveProduct.IsConnected;
            }
            else if (_SessionHandler.IsOneSideConnectedOneSideSimulated() && _SessionHandler.FittingType == FittingTypes.CROS)
            {
                if (LeftEarSideVM != null)
                {
                    LeftEarSideVM.IsSideEnabled = _SessionHandler.LeftActiveProduct.IsConnected && !_SessionHandler.IsSideRestrictedByFittingType(EarSide.Left);
                }
                if (RightEarSideVM != null)
                {
                    RightEarSideVM.IsSideEnabled = _SessionHandler.RightActiveProduct.IsConnected && !_SessionHandler.IsSideRestrictedByFittingType(EarSide.Right);
                }
            }
            else if (!_SessionHandler.IsBinaural)
            {
                if (LeftEarSideVM != null)
                {
                    var activeProduct = _SessionHandler.GetActiveProduct(EarSide.Left);
                    RightNoInstrumentConnectedViewModel.IsUIDedicatedBimodal = activeProduct != null && activeProduct.ProductStore.IsBimodalDedicatedProduct();
                }
                if (RightEarSideVM != null)
                {
                    var activeProduct = _SessionHandler.GetActiveProduct(EarSide.Right);
                    LeftNoInstrumentConnectedViewModel.IsUIDedicatedBimodal = activeProduct != null && activeProduct.ProductStore.IsBimodalDedicatedProduct();
                }
            }
            else
            {
                // Binaural session: a side is enabled when it has a product and is not restricted.
                // The restricted flag is only ever set true here, never cleared.
                if (LeftEarSideVM != null)
                {
                    LeftEarSideVM.IsSideEnabled = _SessionHandler?.LeftActiveProduct != null && !_SessionHandler.IsSideRestrictedByFittingType(EarSide.Left);
                    if (_SessionHandler.IsSideRestrictedByFittingType(EarSide.Left))
                    {
                        LeftTSGRestricted = true;
                    }
                }
                if (RightEarSideVM != null)
                {
                    RightEarSideVM.IsSideEnabled = _SessionHandler?.RightActiveProduct != null && !_SessionHandler.IsSideRestrictedByFittingType(EarSide.Right);
                    if (_SessionHandler.IsSideRestrictedByFittingType(EarSide.Right))
                    {
                        RightTSGRestricted = true;
                    }
                }
            }
            // Only sides contained in the GetActiveProductSide result get their nature switch
            // enabled, and only when their product store supports TSG natural sounds.
            var batteryStatus = _SessionHandler.GetActiveProductSide();
            if (batteryStatus.ContainsSide(EarSide.Left) && LeftEarSideVM is not null)
                LeftEarSideVM.NatureToggleSwitch.IsEnabled = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.IsTSGNatualSoundsSupported == true;
            if (batteryStatus.ContainsSide(EarSide.Right) && RightEarSideVM is not null)
                RightEarSideVM.NatureToggleSwitch.IsEnabled = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.IsTSGNatualSoundsSupported == true;


        }

        /// <summary>
        /// Updates control visibility and logos
        /// </summary>
        private void UpdateCommonControls()
        {
            // The E2E sync section shows only when E2E is available and the E2E handler reports
            // the environmental sync feature.
            CanDisplayEarToEarSynchronization = _SessionHandler.IsEarToEarAvailable && _E2EHandler.IsFeatureAvailable("E2E.TSG.EnvironmentalSynchronized");

            // Mic balance shows when either side shows it; a missing side counts as false.
            DisplayMicBalance = (LeftEarSideVM?.DisplayMicBalance ?? false) || (RightEarSideVM?.DisplayMicBalance ?? false);
        }

        /// <summary>
        /// Copies a feature change from the side named in args to the other side so the ears stay
        /// identical. Every exception, including one from a missing side, is logged.
        /// </summary>
        private async void OnTsgEarSideSyncEvent(SyncEventArgs args)
        {
            try
            {
                if (!RightEarSideVM.IsInitialized || !LeftEarSideVM.IsInitialized)
                    return;

                // With natural sound on for one side and off for the other, nothing is copied.
                // Executing the switch command instead drops sync, because CompareEarSides returns
                // false for that mix.
                if (!BothSidesHaveTSGNaturalSoundOff() && !BothSidesHaveTSGNaturalSoundOn())
                {
                    E2ESyncToggleSwitch.Command.Execute(E2ESyncToggleSwitch);
                    return;
                }

                // Each case returns early when the sides already agree, which also skips
                // SynchronizeWithDevice. Example: args for the right side with TSG.MaxVolIncrease,
                // right 6 and left 4, so left becomes 6 and the device is then synchronized.
                switch (args.Feature)
                {
                    case "TSG.Steering":
                        if (RightEarSideVM.VolumeControlOptions.SelectedFeatureValue.Equals(LeftEarSideVM.VolumeControlOptions.SelectedFeatureValue))
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            // For list features, the value with the same FeatureValueId is looked
                            // up in the other side's own list. With no match, FirstOrDefault
                            // yields null as the selection.
                            LeftEarSideVM.VolumeControlOptions.SelectedFeatureValue = (from x in ((SingleSideFeature)LeftEarSideVM.VolumeControlOptions).FeatureValues
                                                                                       where x.FeatureValueId == args.FeatureValueId
                                                                                       select x).FirstOrDefault();
                        }
                        else if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.VolumeControlOptions.SelectedFeatureValue = (from x in ((SingleSideFeature)RightEarSideVM.VolumeControlOptions).FeatureValues
                                                                                        where x.FeatureValueId == args.FeatureValueId
                                                                                        select x).FirstOrDefault();
                        }
                        break;
                    case "Tsg.EnvironmentalSteeringEnabled":
                        if (RightEarSideVM.VolControlVM.IsVolPlusEnv == LeftEarSideVM.VolControlVM.IsVolPlusEnv)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.VolControlVM.IsVolPlusEnv = RightEarSideVM.VolControlVM.IsVolPlusEnv;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.VolControlVM.IsVolPlusEnv = LeftEarSideVM.VolControlVM.IsVolPlusEnv;
                        }
                        break;
                    case "TSG.MicTSGBalance":
                        if (RightEarSideVM.MicBalance.FeatureValueIndex == LeftEarSideVM.MicBalance.FeatureValueIndex)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.MicBalance.FeatureValueIndex = RightEarSideVM.MicBalance.FeatureValueIndex;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.MicBalance.FeatureValueIndex = LeftEarSideVM.MicBalance.FeatureValueIndex;
                        }
                        break;
                    case "TSG.MaxVolDecrease":
                        if (LeftEarSideVM.VolumeControlMaxDecrease == RightEarSideVM.VolumeControlMaxDecrease)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.VolumeControlMaxDecrease = RightEarSideVM.VolumeControlMaxDecrease;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.VolumeControlMaxDecrease = LeftEarSideVM.VolumeControlMaxDecrease;
                        }
                        break;
                    case "TSG.MaxVolIncrease":
                        if (LeftEarSideVM.VolumeControlMaxIncrease == RightEarSideVM.VolumeControlMaxIncrease)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.VolumeControlMaxIncrease = RightEarSideVM.VolumeControlMaxIncrease;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.VolumeControlMaxIncrease = LeftEarSideVM.VolumeControlMaxIncrease;
                        }
                        break;
                    case "TSG.ModulationLevel":
                        if (LeftEarSideVM.AmplitudeModulation == RightEarSideVM.AmplitudeModulation)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.AmplitudeModulation = RightEarSideVM.AmplitudeModulation;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.AmplitudeModulation = LeftEarSideVM.AmplitudeModulation;
                        }
                        break;
                    case "TSG.ModulationSpeed":
                        if (RightEarSideVM.ModulationSpeedOptions.SelectedFeatureValue.Equals(LeftEarSideVM.ModulationSpeedOptions.SelectedFeatureValue))
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.ModulationSpeedOptions.SelectedFeatureValue = (from x in ((SingleSideFeature)LeftEarSideVM.ModulationSpeedOptions).FeatureValues
                                                                                         where x.FeatureValueId == args.FeatureValueId
                                                                                         select x).FirstOrDefault();
                        }
                        else if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.ModulationSpeedOptions.SelectedFeatureValue = (from x in ((SingleSideFeature)RightEarSideVM.ModulationSpeedOptions).FeatureValues
                                                                                          where x.FeatureValueId == args.FeatureValueId
                                                                                          select x).FirstOrDefault();
                        }
                        break;
                    case "TSG.NaturalSound":
                        if (LeftEarSideVM.NaturalSoundSelection == RightEarSideVM.NaturalSoundSelection)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.NaturalSoundSelection = RightEarSideVM.NaturalSoundSelection;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.NaturalSoundSelection = LeftEarSideVM.NaturalSoundSelection;
                        }
                        break;
                    case "TSG.NSLowGain":
                        if (LeftEarSideVM.LowCutValue == RightEarSideVM.LowCutValue)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.LowCutValue = RightEarSideVM.LowCutValue;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.LowCutValue = LeftEarSideVM.LowCutValue;
                        }
                        break;
                    case "TSG.NSMiddleGain":
                        if (LeftEarSideVM.MidCutValue == RightEarSideVM.MidCutValue)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.MidCutValue = RightEarSideVM.MidCutValue;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.MidCutValue = LeftEarSideVM.MidCutValue;
                        }
                        break;
                    case "TSG.NSHighGain":
                        if (LeftEarSideVM.HighCutValue == RightEarSideVM.HighCutValue)
                            return;

                        if (args.EarSide == EarSide.Right)
                        {
                            LeftEarSideVM.HighCutValue = RightEarSideVM.HighCutValue;
                        }
                        if (args.EarSide == EarSide.Left)
                        {
                            RightEarSideVM.HighCutValue = LeftEarSideVM.HighCutValue;
                        }
                        break;
                }
                // Also reached for feature IDs no case handles, so the device is synchronized even
                // when nothing was copied.
                await _SessionHandler.SynchronizeWithDevice();
            }
            catch (System.Exception exc)
            {
                _Logger.Log(exc.Message, Category.Exception);
            }
        }

        private void EarSideVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the mic balance property is mirrored, taking the value of the side that raised
            // it. That can differ from the OR computed in UpdateCommonControls.
            if (e.PropertyName == nameof(EarSideViewModel.DisplayMicBalance))
            {
                EarSideViewModel earSideViewModel = sender as EarSideViewModel;
                DisplayMicBalance = earSideViewModel.DisplayMicBalance;
            }
        }

        /// <summary>
        /// These events are raised when MainView starts receving events
        /// </summary>
        /// <param name="name"></param>
        internal void FireEvent(string name)
        {
            // Raises a change for any property name the caller gives, letting views re-read
            // bindings on demand.
            RaisePropertyChanged(name);
        }

        private async Task ShowTSGLinkDialog()
        {
            try
            {
                // The dialog result is ignored. Without a dialog service the call awaits a
                // completed task, and any failure is logged.
                var dialogParams = new DialogParameters();
                dialogParams.Add("Title", GetString(StringIDs.LinkTSGSettings));
                dialogParams.Add("DialogContext", false);
                await (CyveZoDialogService?.ShowDialogAsync("TSGLinkDialog", dialogParams) ?? Task.CompletedTask);
            }
            catch (Exception exc)
            {
                _Logger.Log(exc.Message, Category.Exception);
            }
        }

        /// <summary>
        /// Compare the earSides to see if they are in sync.
        /// Only turns on the sync switch if both sides are in sync
        /// </summary>
        private async Task<bool> CompareEarSides()
        {
            // Natural sound on for one side and off for the other can never sync, so the result is
            // false without showing any dialog.
            if (BothSidesHaveTSGNaturalSoundOff() || BothSidesHaveTSGNaturalSoundOn())
            {
                if (AreSidesInSync())
                {
                    return true;
                }

                // A recent TSG enable change on either side blocks syncing once. Both markers are
                // cleared, so a later attempt can go on.
                if (RightEarSideVM.TsgEnabledChanged || LeftEarSideVM.TsgEnabledChanged)
                {
                    RightEarSideVM.TsgEnabledChanged = false;
                    LeftEarSideVM.TsgEnabledChanged = false;
                    return false;
                }

                // Refreshes are suppressed only while the link dialog is open. The explicit
                // refresh afterwards re-reads both sides before they are compared again, and that
                // comparison is the result.
                _SkipRefresh = true;
                if (IsTsgSyncFeatureAvailable())
                {
                    await ShowTSGLinkDialog();
                }
                _SkipRefresh = false;

                await RefreshCurrentProgramFeaturesSynchronous(EarSide.Both);

                return AreSidesInSync();
            }

            return false;
        }


        private bool IsTsgSyncFeatureAvailable(EarSide side = EarSide.Both)
        {
            // For both sides the feature must be available on each; every recursive call passes a
            // single side.
            if (side.IsBinaural())
            {
                return IsTsgSyncFeatureAvailable(EarSide.Right) && IsTsgSyncFeatureAvailable(EarSide.Left);
            }
            else
            {
                // A null list means no E2E features for that side, so sync linking is not offered.
                var features = _FittingAPIFeaturesHandler.GetCurrentProgramFeatures(side, FeatureRestrictionType.IsE2E);
                if (features == null)
                    return false;

                return features.Any(x => x.FeatureID == "E2E.TSG.EnvironmentalSynchronized");
            }
        }

        /// <summary>
        /// Update status whether Realive TSG sync requirements are met
        /// </summary>
        private void UpdateIsStereo()
        {
            // IsStereo is computed once and then copied to each existing side.
            IsStereo = IsStereoAvailable();

            // The preference is read on every update. With it off, neither side shows the stereo
            // message.
            bool showE2ECommMessage = _PreferenceService.GetValue<bool>("ShowInstrumentE2EComm");
            if (RightEarSideVM != null)
            {
                RightEarSideVM.IsStereo = IsStereo;
                if (showE2ECommMessage)
                    RightEarSideVM.IsStereoVisible = IsNatureOnOffSelected();
                else
                    RightEarSideVM.IsStereoVisible = false;
            }
            if (LeftEarSideVM != null)
            {
                LeftEarSideVM.IsStereo = IsStereo;
                if (showE2ECommMessage)
                    LeftEarSideVM.IsStereoVisible = IsNatureOnOffSelected();
                else
                    LeftEarSideVM.IsStereoVisible = false;
            }
        }

        private bool IsNatureOnOffSelected()
        {
            // True only when both sides exist and both nature switches are checked; a missing side
            // counts as not selected.
            return IsNatureOnOffSelected(RightEarSideVM) &&
                IsNatureOnOffSelected(LeftEarSideVM);
        }

        private bool IsNatureOnOffSelected(EarSideViewModel viewModel)
        {
            return viewModel?.NatureToggleSwitch?.IsChecked == true;
        }

        /// <summary>
        /// Check whether stereo is available
        /// </summary>
        /// <returns></returns>
        private bool IsStereoAvailable()
        {
            // safety: check to ensure nothing is null
            if (RightEarSideVM is null
                || LeftEarSideVM is null
                || _SessionHandler is null
                || E2ESyncToggleSwitch is null)
            {
                return false;
            }

            // TSG has to be on for both ears
            if (!RightEarSideVM.TsgEnabledToggleSwitch.IsChecked || !LeftEarSideVM.TsgEnabledToggleSwitch.IsChecked)
                return false;

            // Only evaluate sync when e2e features are available
            if (!_SessionHandler.IsEarToEarEnabled || !E2ESyncToggleSwitch.IsChecked)
                return false;

            // TSG sound generation is on
            if (!RightEarSideVM.NatureToggleSwitch.IsChecked || !LeftEarSideVM.NatureToggleSwitch.IsChecked)
                return false;

            // An Off selection on either side means no stereo, even with nature switched on.
            if (RightEarSideVM?.NaturalSoundSelection == "Off" || LeftEarSideVM?.NaturalSoundSelection == "Off")
                return false;

            // Requires identical selections under ordinal comparison. Example: both sides with the
            // same non-Off selection give true, while differing selections give false.
            return string.Compare(RightEarSideVM?.NaturalSoundSelection, LeftEarSideVM?.NaturalSoundSelection, StringComparison.Ordinal) == 0;
        }

        private void ValidateCurrentProgram(EarSide side = EarSide.Both)
        {
            // For both sides, each side is validated, left first and then right. The program
            // counts as incompatible overall only if both sides are.
            if (side == EarSide.Both)
            {
                IsLeftProgramIncompatible = ValidateCurrentProgramPerSide(EarSide.Left, out string leftEnv);
                IsRightProgramIncompatible = ValidateCurrentProgramPerSide(EarSide.Right, out string rightEnv);

                if (IsLeftProgramIncompatible && IsRightProgramIncompatible)
                {
                    IsProgramIncompatible = true;
                }
                else
                {
                    IsProgramIncompatible = false;
                }

                if (IsLeftProgramIncompatible || IsRightProgramIncompatible)
                {
                    // case where one or both sides are programmed as incompatible for TSG
                    var envName = IsLeftProgramIncompatible ? leftEnv : rightEnv;
                    ProgramIncompatibleWarningBody = new ObjectName()
                    {
                        StringValue = "\n" + string.Format(StringService.GetStringValueByID(StringIDs.IncompatibleProgramCaseI), envName)
                    };
                }
            }

            // A single-side validation clears both per-side flags and sets the overall flag from
            // that side alone.
            if (side.IsMonaural())
            {
                IsLeftProgramIncompatible = false;
                IsRightProgramIncompatible = false;

                IsProgramIncompatible = ValidateCurrentProgramPerSide(side, out string envName);
                // Reads the backing field, which was just set through the property.
                if (_IsProgramIncompatible)
                {
                    // case i where both or one side is programmed as incompatible for TSG
                    ProgramIncompatibleWarningBody = new ObjectName()
                    {
                        StringValue = "\n" + string.Format(StringService.GetStringValueByID(StringIDs.IncompatibleProgramCaseI), envName)
                    };
                }
            }
        }

        private bool ValidateCurrentProgramPerSide(EarSide side, out string envName)
        {
            bool isIncompatibleProgram = false;
            envName = string.Empty;
            
            var activeProduct = side == EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
            var prog = _ProgramsHandler.GetCurrentUIProgram(side);

            // A missing product or program, or a device without SupportsDooku1OrNewer, counts as
            // compatible with an empty environment name.
            if (activeProduct == null || prog == null)
                return isIncompatibleProgram;

            if (!_SessionHandler.SupportsDooku1OrNewer)
                return isIncompatibleProgram;

            // The name comes from the product's supported environment whose ID matches the
            // program's environment, and is empty when none matches.
            envName = activeProduct.SupportedEnvironments.FirstOrDefault((ev) => ev.EnvironmentID == prog.EnvironmentId)?.EnvironmentName.ToString();
            envName ??= string.Empty;

            if (_NoTSG_ProgIDs.Contains(prog.EnvironmentId))
            {
                isIncompatibleProgram = true;
            }

            var earViewModel = side == EarSide.Right ? RightEarSideVM : LeftEarSideVM;

            // The side's enable switch is usable only when compatible, and an incompatible program
            // also unchecks it. Sides that don't exist yet are skipped and picked up by a later
            // validation.
            if (earViewModel != null)
            {
                earViewModel.TsgEnabledToggleSwitch.IsEnabled = !isIncompatibleProgram;
                if (isIncompatibleProgram)
                {
                    earViewModel.TsgEnabledToggleSwitch.IsChecked = false;
                }
            }

            return isIncompatibleProgram;
        }
    }
}
