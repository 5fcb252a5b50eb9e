/*
 * Holds the tinnitus sound generator settings of one ear and keeps them in step with the current
 * program. Each user change goes through UpdateFeatureOnProgram, which writes the value through
 * the features handler and then replaces the local Features mirror with a fresh read; the caller
 * then asks the session handler to synchronize with the device. Initialize must run first, because
 * the write path and GetValueFromFeature do nothing until IsInitialized is set, unless a force or
 * ignore flag is passed. InitializeAsync builds the toggles and amplitude segments, loads
 * Features, sets the starting noise level and calls RefreshCurrentProgramFeatures, which reads
 * each setting back into backing fields while _IsRefreshing mutes warnings. Noise level, cut
 * values, volume limits, profiles and frequency ranges constrain one another, and synchronized
 * changes are announced through TsgEarSideSyncEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Automation.TinnitusSoundGenerator;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using EventArgs = System.EventArgs;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class EarSideViewModel : BaseViewModel
    {
        /// <summary>
        /// Upper bound for a cut value in ValidateCut; when the noise level is below it, the bound
        /// becomes the noise level instead, so a cut never exceeds min(30, level).
        /// </summary>
        internal const double CutRange = 30;
        /// <summary>
        /// Sign flip between view and program: cut features hold the negated value, so multiplying
        /// converts both ways. Example: a view cut of 12 is written as -12, and a stored -12 is
        /// read back as 12.
        /// </summary>
        private const double _CutOffScale = -1;
        /// <summary>
        /// Level at which ValidateSecureLevel raises TsgWarning70dbEvent when the noise level
        /// crosses it upward, and the ceiling the TsgNoiseLevelVolume setter applies while
        /// IsNoiseLevelLimited is true.
        /// </summary>
        private const int _CalmNoiseMax = 70;

        #region StringIDs

        /// <summary>
        /// Identifiers registered with the string service by Initialize through
        /// AddStrings(typeof(StringIDs)); RefreshNaturalSounds resolves some through GetString, and
        /// OnTsgEnabledChanged publishes two as notifications via CheckIncompatibleFeature.
        /// </summary>
        internal static class StringIDs
        {
            public const string SoundPreset = "7951";
            public const string Range = "5698";
            public const string AmplitudeModulation = "5700";
            public const string Off = "5952";
            public const string On = "5951";
            public const string Db6 = "9199";
            public const string Db10 = "9200";
            public const string Db14 = "9201";
            public const string VolumeControl = "8653";
            public const string ModulationSpeed = "1753";
            public const string SyncMicRealive2TSG = "9943";
            public const string BeachSurf = "8617";
            public const string BreakingWaves = "8614";
            public const string CalmingWaves = "8616";
            public const string Ocean = "8619";
            public const string Shoreline = "8618";
            public const string WaterCreek = "8615";
            public const string LowCut = "9190";
            public const string MidCut = "9191";
            public const string HighCut = "9192";
            public const string HideAdvancedSettings = "9689";
            public const string ShowAdvancedSettings = "9193";
            public const string CopyLeft = "9194";
            public const string Cancel = "9208";
            public const string CopyRight = "9195";
            public const string Ok = "2197";
            public const string EarToEarSync = "9202";
            public const string Warning70Db = "9203";
            public const string Custom = "3552";
            public const string HighTone = "9205";
            public const string WhiteNoise = "7954";
            public const string SpeechNoise = "7955";
            public const string PinkNoise = "7956";
            public const string WarningLevel1 = "9206";
            public const string WarningLevel2 = "9207";
            public const string NatucyveZos = "8612";
            public const string TinnitusSoundGenerator = "1991";
            public const string HiMicrophone = "5695";
            public const string StereoOff = "8626";
            public const string StereoOn = "8627";
            public const string StereoInfo = "8613";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string NotSupported = "7650";
            public const string NotAvailableOnDevice = "9828";
            public const string WindGuardTurnedOff = "9876";
            public const string SoundGuardTurnedOff = "7916";
        }

        #endregion StringIDs

        /// <summary>
        /// Starting level copied into the noise-level backing field by ValidateDefaultNoiseLevel;
        /// it is replaced with 0 when the session SupportsDooku1OrNewer.
        /// </summary>
        private int _DefaultNoiseLevel = 55;

        /// <summary>
        /// Noise levels attached to each profile by RefreshTsgProfile; TsgProfileCheck compares
        /// them with TsgNoiseLevelVolume cast to short, so a profile matches only at exactly this
        /// level.
        /// </summary>
        private const short _CustomProfileNoiseLevel = 55;
        private const short _HighToneProfileNoiseLevel = 58;
        private const short _WhiteNoiseProfileNoiseLevel = 55;
        private const short _SpeechNoiseProfileNoiseLevel = 55;
        private const short _PinkNoiseProfileNoiseLevel = 45;

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;

        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        /// <summary>
        /// Value ids that RemoveTSGVCValuesFromFeature strips from the TsgVolumeControl feature
        /// when the product is neither wireless nor fitted with the VC device option.
        /// </summary>
        private readonly List<string> _NOVC_NOT_SUPPORTED_FEATURE_VALUES = new List<string> { "Off", "VolumeControl", "VolumeControlEnv" };

        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        /// <summary>
        /// Backing field for IsSideEnabled; it starts true and only the public setter changes it.
        /// </summary>
        private bool _IsSideEnaled = true;

        /// <summary>
        /// Created in InitializeAsync; takes a natural-sound feature value id and routes it to
        /// OnNatucyveZoCommand, so it is null until InitializeAsync has run.
        /// </summary>
        public ICommand NatucyveZoCommand { get; set; }

        /// <summary>
        /// Created in InitializeAsync; toggles IsAdvancedNaturalSounds, and can execute only when
        /// at least one of the three cut features exists in Features.
        /// </summary>
        public ICommand AdvancedNaturalSoundsCommand { get; set; }

        /// <summary>
        /// True for the duration of RefreshCurrentProgramFeatures; while set, ValidateSecureLevel
        /// raises no 70 dB warning and InvokeTsgOnMicOff skips the handler call.
        /// </summary>
        private bool _IsRefreshing;
        DispatcherTimer _CannotBeNegativeTimer;
        /// <summary>
        /// TsgEarSideCanSyncEvent carries this side after a TSG or nature toggle changes;
        /// TsgEarSideSyncEvent carries the id of a feature changed while ears are synchronized; the
        /// other three signal warnings and stereo state without arguments.
        /// </summary>
        public event TsgEarSideCanSyncEventDelegate TsgEarSideCanSyncEvent;
        public event TsgEarSideSyncEventDelegate TsgEarSideSyncEvent;
        public event TsgWarning70dbEventDelegate TsgWarning70dbEvent;
        public event TsgWarningCannotBeNegativeEventDelegate TsgWarningCannotBeNegativeEvent;
        public event TsgIsStereoEventDelegate TsgIsStereoEvent;

        /// <summary>
        /// Created on first use with a 100 ms interval, and its Tick handler is attached once here
        /// and removed in Dispose. DisplayNegativeWarning restarts it, so a burst of calls yields a
        /// single warning 100 ms after the last call.
        /// </summary>
        private DispatcherTimer CannotBeNegativeTimer
        {
            get
            {
                if (_CannotBeNegativeTimer == null)
                {
                    _CannotBeNegativeTimer = new DispatcherTimer();
                    _CannotBeNegativeTimer.Interval = TimeSpan.FromMilliseconds(100);
                    _CannotBeNegativeTimer.Tick += OnCannotBeNegativeTimerTick;
                }
                return _CannotBeNegativeTimer;
            }
        }

        /// <summary>
        /// Stops the timer before raising the event, so each start produces exactly one warning;
        /// exceptions from subscribers are logged rather than propagated into the dispatcher.
        /// </summary>
        private void OnCannotBeNegativeTimerTick(object sender, EventArgs e)
        {
            try
            {
                CannotBeNegativeTimer.Stop();
                if (TsgWarningCannotBeNegativeEvent != null) TsgWarningCannotBeNegativeEvent();
            }
            catch (Exception err)
            {
                _Logger.Log(err.Message, Category.Exception);
            }
        }

        /// <summary>
        /// Stop then Start resets the countdown. Example: calls at 0 ms and 50 ms give one tick at
        /// 150 ms, not two ticks.
        /// </summary>
        private void DisplayNegativeWarning()
        {
            if (CannotBeNegativeTimer.IsEnabled) CannotBeNegativeTimer.Stop();
            CannotBeNegativeTimer.Start();
        }

        public bool IsSideEnabled
        {
            get => _IsSideEnaled;
            set => SetProperty(ref _IsSideEnaled, value);
        }

        private List<IFeature> _Features;

        /// <summary>
        /// Local mirror of the current program's TSG-category features, replaced wholesale on
        /// refresh and after each write in UpdateFeatureOnProgram. The dependent availability and
        /// slider flags are raised only when SetProperty reports a new reference.
        /// </summary>
        public List<IFeature> Features
        {
            get => _Features;
            set
            {
                if (SetProperty(ref _Features, value))
                {
                    RaisePropertyChanged(nameof(IsDeviceAvailable));
                    RaisePropertyChanged(nameof(IsProgramAvailable));
                    RaisePropertyChanged(nameof(HideVCSliders));
                }
            }
        }

        /// <summary>
        /// Picks this side's active product from the session handler; false when there is no
        /// product.
        /// </summary>
        public bool IsWireless
        {
            get
            {
                IActiveProduct activeProduct = this.EarSide == CyveZo.XPlatform.Common.EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
                return activeProduct != null && activeProduct.IsWireless;
            }
        }

        /// <summary>
        /// True only when a product exists, is not wireless and lacks the VC device option; this
        /// decides whether VC values are removed and which volume-control model
        /// InitializeFeatureControls builds.
        /// </summary>
        public bool IsNonWirelessWithNoVC
        {
            get
            {
                IActiveProduct activeProduct = this.EarSide == CyveZo.XPlatform.Common.EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
                return activeProduct != null && !activeProduct.IsWireless && !activeProduct.HasDeviceOption(DeviceOptions.VC);
            }
        }

        /// <summary>
        /// True when the product is non-wireless without VC, when Features is not loaded, or when
        /// either max-volume feature is missing or not visible; the sliders are shown only when
        /// both features exist and are visible.
        /// </summary>
        public bool HideVCSliders
        {
            get
            {
                if (IsNonWirelessWithNoVC ||_Features == null)
                {
                    return true;
                }
                // FirstOrDefault yields null when the feature id is absent, which the return line
                // treats the same as an invisible feature.
                var TsgMaxVolDecrease = _Features.Where(ft => ft.FeatureID == FeatureIDs.TsgMaxVolumeDecrease)?.FirstOrDefault();
                var TsgMaxVolIncrease = _Features.Where(ft => ft.FeatureID == FeatureIDs.TsgMaxVolumeIncrease)?.FirstOrDefault();
                
                return TsgMaxVolDecrease == null || !TsgMaxVolDecrease.IsVisible || TsgMaxVolIncrease == null || !TsgMaxVolIncrease.IsVisible;
            }
        }

        /// <summary>
        /// Rebuilt by RefreshNaturalSounds with one item per recognised sound;
        /// NaturalSoundSelection replaces it with a new collection of the same items so bindings
        /// see a change.
        /// </summary>
        private ObservableCollection<NaturalSound> _NaturalSoundsCollection = new ObservableCollection<NaturalSound>();

        public ObservableCollection<NaturalSound> NaturalSoundsCollection
        {
            get => _NaturalSoundsCollection;
            set => SetProperty(ref _NaturalSoundsCollection, value);
        }

        private ObservableCollection<StandardFeature> _StandardFeatureCollection = new ObservableCollection<StandardFeature>();

        public ObservableCollection<StandardFeature> StandardFeatureCollection
        {
            get => _StandardFeatureCollection;
            set => SetProperty(ref _StandardFeatureCollection, value);
        }

        /// <summary>
        /// Fixed by the constructor; it selects which active product, which program features and
        /// which side id every handler call and event uses.
        /// </summary>
        private EarSide EarSide { get; }

        public bool IsDeviceAvailable
        {
            get
            {
                IActiveProduct activeProduct = this.EarSide == CyveZo.XPlatform.Common.EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
                return activeProduct != null;
            }
        }

        /// <summary>
        /// Requires all three: ear-to-ear enabled in the session, a wireless product, and a TsgSync
        /// feature in Features; the AreEarsSynchronized setter tests the same conditions.
        /// </summary>
        public bool IsTSGE2ESyncAvailable
        {
            get
            {
                if (_SessionHandler.IsEarToEarEnabled && IsWireless)
                {
                    if (Features != null)
                        return Features.Any(x => x.FeatureID == FeatureIDs.TsgSync);
                }
                return false;
            }
        }
        
        /// <summary>
        /// False when there is no device or when Features is null or empty;
        /// RefreshCurrentProgramFeatures stops early on false.
        /// </summary>
        public bool IsProgramAvailable
        {
            get
            {
                if (IsDeviceAvailable)
                {
                    var features = Features;
                    return features != null && features.Any();
                }
                return false;
            }
        }

        private bool _AreEarsSynchronized;

        /// <summary>
        /// Writes happen only when sync is possible (the same test as IsTSGE2ESyncAvailable) and
        /// the value changes; otherwise the flag is forced to false and each failed condition is
        /// logged. The device is synchronized at the end in both branches, even when nothing
        /// changed.
        /// </summary>
        public bool AreEarsSynchronized
        {
            get => _AreEarsSynchronized;
            set
            {
                if (_SessionHandler.IsEarToEarEnabled && IsWireless && Features != null && Features.Any(x => x.FeatureID == FeatureIDs.TsgSync))
                {
                    if (_AreEarsSynchronized != value)
                    {
                        SetProperty(ref _AreEarsSynchronized, value);
                        // Three writes, each run on a pool thread while the setter blocks:
                        // natural-sound sync is true only when syncing with the nature toggle on,
                        // amplitude-modulation sync only when syncing with it off, so at most one
                        // of the two is true; TsgSync follows the value.
                        Task.Run(async () =>
                        {
                            return await UpdateFeatureOnProgram(FeatureIDs.TsgNaturalSoundSync, NatureToggleSwitch.IsChecked && value);
                        }).Wait();
                        Task.Run(async () =>
                        {
                            return await UpdateFeatureOnProgram(FeatureIDs.TsgAmplitudeModulationSync, !NatureToggleSwitch.IsChecked && value);
                        }).Wait();
                        Task.Run(async () =>
                        {
                            return await UpdateFeatureOnProgram(FeatureIDs.TsgSync, value);
                        }).Wait();
                    }
                }
                else
                {
                    // Set on the backing field without notification, so a request that cannot be
                    // honoured leaves the flag false without raising a change.
                    _AreEarsSynchronized = false;
                    if (!_SessionHandler.IsEarToEarEnabled)
                    {
                        _Logger.Log(string.Format("@><@ - TSG.EarSideViewModel.AreEarsSynchronized: {0} EarToEar id disabled", this.EarSide), Category.Debug);
                    }
                    if (!IsWireless)
                    {
                        _Logger.Log(string.Format("@><@ - TSG.EarSideViewModel.AreEarsSynchronized: {0} Device is not Wireless", this.EarSide), Category.Debug);
                    }
                    if (Features == null)
                    {
                        _Logger.Log(string.Format("@><@ - TSG.EarSideViewModel.AreEarsSynchronized: {0} Features is null", this.EarSide), Category.Debug);
                    }
                    if (Features != null)
                    {
                        if (Features.All(x => x.FeatureID != FeatureIDs.TsgSync))
                        {
                            _Logger.Log(string.Format("@><@ - TSG.EarSideViewModel.AreEarsSynchronized: {0} FeatureIDs.TsgSync Feature is NOT Found", this.EarSide), Category.Debug);
                        }
                    }
                }
                _SessionHandler.SynchronizeWithDevice().Wait();
            }
        }

        private VolumeControlVM _VolControlVM;

        /// <summary>
        /// Built by InitializeFeatureControls only when the max-volume sliders are hidden on a
        /// product that is wireless or has VC; in that case VolumeControlOptions stays null and
        /// IsEnvironmentVC reads IsVolPlusEnv from here instead.
        /// </summary>
        public VolumeControlVM VolControlVM
        {
            get => _VolControlVM;
            set => SetProperty(ref _VolControlVM, value);
        }

        /// <summary>
        /// When true, the TsgNoiseLevelVolume setter skips ValidateSecureLevel (no warnings, no cut
        /// checks) and clamps the level to _CalmNoiseMax. Example: 85 becomes 70.
        /// </summary>
        internal bool IsNoiseLevelLimited { get; set; } = false;

        private double _TsgNoiseLevelVolume;

        /// <summary>
        /// Steps, in order: validation or clamping; on a real change, OnNoiseLevelChanged and a
        /// device sync, both blocking; then, while TSG is on, a read-back from the feature. A
        /// rejected value returns before anything is stored.
        /// </summary>
        public double TsgNoiseLevelVolume
        {
            get => _TsgNoiseLevelVolume;
            set
            {
                if (!IsNoiseLevelLimited)
                {
                    if (!ValidateSecureLevel(ref value))
                        return;
                }

                if (IsNoiseLevelLimited && value >= _CalmNoiseMax)
                {
                    value = _CalmNoiseMax;
                }

                // OnNoiseLevelChanged raises dependent properties, writes the feature, re-matches
                // the profile and handles a zero level; both it and the sync are waited on here,
                // so the setter returns only after the program has been updated.
                if (SetProperty(ref _TsgNoiseLevelVolume, value))
                {
                    OnNoiseLevelChanged().Wait();
                    _SessionHandler.SynchronizeWithDevice().Wait();
                }

                // Reads the stored feature value back and overwrites the backing field without
                // notification when they differ, so the field reflects what the program accepted
                // rather than what was requested.
                if (TsgEnabledToggleSwitch.IsChecked)
                {
                    var featureNoiseLevel = Convert.ToDouble(GetValueFromFeature(FeatureIDs.TsgNoiseLevel, false));
                    _Logger.Log($"TsgNoiseLevelVolume={TsgNoiseLevelVolume}, Actual feature value={featureNoiseLevel}", Category.Debug);
                    if (featureNoiseLevel != _TsgNoiseLevelVolume)
                        _TsgNoiseLevelVolume = featureNoiseLevel;
                }
            }
        }

        /// <summary>
        /// Returns false to reject the new level, and may lower it through the ref parameter. Cut
        /// checks apply only while both TSG and nature sounds are on, and only when a handler is
        /// attached to TsgWarningCannotBeNegativeEvent; without one, the level passes unchanged.
        /// </summary>
        private bool ValidateSecureLevel(ref double noise)
        {
            // Fires only on an upward crossing outside a refresh. Example: 65 to 72 warns, 72 to
            // 75 does not, 65 to 69 does not.
            if (!_IsRefreshing && TsgNoiseLevelVolume < _CalmNoiseMax && noise >= _CalmNoiseMax)
            {
                TsgWarning70dbEvent?.Invoke();
            }
            if (TsgEnabledToggleSwitch.IsChecked && NatureToggleSwitch.IsChecked)// Check cut offs
            {
                if ((noise < LowCutValue) || (noise < MidCutValue) || (noise < HighCutValue))
                {
                    if (TsgWarningCannotBeNegativeEvent != null)
                    {
                        DisplayNegativeWarning();
                        // The largest of the three cuts, truncated to short. A level at or below
                        // it is rejected and one above it is clamped to it. Example: cuts 5, 10
                        // and 8 with a requested level of 9: 9 < 10, maxcuts is 10, and the set is
                        // rejected.
                        var maxcuts = (short)Math.Max(LowCutValue, Math.Max(MidCutValue, HighCutValue));
                        if (noise <= maxcuts)
                        {
                            return false;
                        }
                        else
                        {
                            noise = maxcuts;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Raises the dependent properties first, then writes the level. A successful write
        /// triggers a profile re-match, and a level of zero or below continues into
        /// ProcessZeroNoise.
        /// </summary>
        private async Task OnNoiseLevelChanged()
        {
            // The VolumeControlMax and VolumeControlMin getters clamp VolumeControlMaxIncrease and
            // VolumeControlMaxDecrease when read, so raising them lets bound views re-read the
            // limits against the new level.
            RaisePropertyChanged(nameof(this.VolumeControlMax));
            RaisePropertyChanged(nameof(this.VolumeControlMin));

            RaisePropertyChanged(nameof(this.LowCutValue));
            RaisePropertyChanged(nameof(this.LowCutToolTip));
            RaisePropertyChanged(nameof(this.MidCutValue));
            RaisePropertyChanged(nameof(this.MidCutToolTip));
            RaisePropertyChanged(nameof(this.HighCutValue));
            RaisePropertyChanged(nameof(this.HighCutToolTip));

            // The profile check runs only when the write reports true, which requires an
            // initialized, modifiable view model.
            var featureUpdated = await UpdateFeatureOnProgram(FeatureIDs.TsgNoiseLevel, TsgNoiseLevelVolume);
            if (featureUpdated)
            {
                TsgProfileCheck();
            }

            // A positive level ends here; only zero or negative levels reach ProcessZeroNoise.
            if (TsgNoiseLevelVolume > 0)
            {
                return;
            }

            await ProcessZeroNoise();
        }

        /// <summary>
        /// Acts only on SupportsDooku1OrNewer sessions: it unchecks the toggle, runs the off path
        /// and writes TsgEnabled false. When reached from inside OnTsgEnabledChangedDooku, the
        /// nested call returns at once because _bProcessingTsgEnabled is still set.
        /// </summary>
        private async Task ProcessZeroNoise()
        {
            if (TsgNoiseLevelVolume <= 0 && _SessionHandler.SupportsDooku1OrNewer)
            {
                TsgEnabledToggleSwitch.IsChecked = false;
                await OnTsgEnabledChangedDooku(false);
                await UpdateFeatureOnProgram(FeatureIDs.TsgEnabled, false);
            }
        }

        private IObjectToggleSwitchViewModel _TsgEnabledToggleSwitch;

        public IObjectToggleSwitchViewModel TsgEnabledToggleSwitch
        {
            get => _TsgEnabledToggleSwitch;
            set => SetProperty(ref _TsgEnabledToggleSwitch, value);
        }

        /// <summary>
        /// Re-entrancy flag held for the duration of OnTsgEnabledChangedDooku, so a nested call
        /// through ProcessZeroNoise returns without repeating the work; the finally block clears it
        /// even on exceptions.
        /// </summary>
        private volatile bool _bProcessingTsgEnabled = false;

        /// <summary>
        /// Off path: level 0, explicit level processing, and the mic balance moved to its "Full"
        /// value. On path: writes TsgEnabled directly when modifiable, restores the noise feature's
        /// default level and moves the balance to default+1. Both paths then enable the balance
        /// only when TSG is on and volume control is not environmental.
        /// </summary>
        public async Task OnTsgEnabledChangedDooku(bool tsgSelected)
        {
            if (_bProcessingTsgEnabled)
                return;
            _bProcessingTsgEnabled = true;
            try
            {
                if (tsgSelected == false)
                {
                    // Non-zero to zero causes the enable to be turned off
                    TsgNoiseLevelVolume = 0;
                    // Called explicitly because the setter above runs OnNoiseLevelChanged only on
                    // a real change; when the level was already 0, this is what still writes it
                    // and disables TSG.
                    await OnNoiseLevelChanged();
                    if (MicBalance != null && MicBalance.Feature != null && MicBalance.Feature.FeatureValues != null)
                    {
                        // Looks up the value with id "Full"; only when it exists are both the
                        // value and index 1 applied, otherwise the balance is left as it was.
                        var fv = MicBalance.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Full");
                        if (fv != null)
                        {
                            MicBalance.FeatureValue = fv;
                            MicBalance.FeatureValueIndex = 1;
                        }
                    }
                }
                else
                {
                    // Written straight through the handler rather than UpdateFeatureOnProgram, so
                    // neither the init check nor the Features refresh applies here; CanModify
                    // alone gates it.
                    if (CanModify)
                    {
                        //turn TSG on in Fitting API, noise level should already be set to non-zero, doesn't hurt anything to be strict
                        await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(EarSide, FeatureIDs.TsgEnabled, tsgSelected, true);
                    }
                    // The default is parsed through its string form, so it must render as an
                    // integer; any other text throws out of this method after the finally block
                    // clears the flag.
                    IFeature tsgNoiseLevelFeature = Features.Where(ft => ft.FeatureID == FeatureIDs.TsgNoiseLevel).FirstOrDefault();
                    if (tsgNoiseLevelFeature != null)
                    {
                        TsgNoiseLevelVolume = int.Parse(tsgNoiseLevelFeature.DefaultFeatureValue.ToString());
                    }
                    if (MicBalance != null)
                    {
                        // Index default+1 is set here and in both environmental volume-control
                        // paths whenever the balance is reset.
                        MicBalance.FeatureValueIndex = MicBalance.DefaultValueIndex + 1;
                    }
                }

                if (MicBalance != null)
                {
                    // Assigns IsMicBalanceEnabled and the balance's IsEnabled together, so the two
                    // stay equal after every toggle.
                    MicBalance.IsEnabled = IsMicBalanceEnabled = tsgSelected && !IsEnvironmentVC;
                }
            }
            finally
            {
                _bProcessingTsgEnabled = false;
            }
        }

        /// <summary>
        /// Set to true on every toggle through OnTsgEnabledChanged; nothing in this class sets it
        /// back.
        /// </summary>
        internal bool TsgEnabledChanged { get; set; }

        /// <summary>
        /// Handles the enable toggle's command: analytics, then the Dooku path, the TsgEnabled
        /// write, incompatible-feature checks when turning on, a can-sync event, mic-off handling,
        /// a re-read of the enabled state, the stereo event, and finally a device sync.
        /// </summary>
        public async Task OnTsgEnabledChanged(IObjectToggleSwitchViewModel dsi)
        {
            // A null toggle is treated as unchecked and disabled, so the off branch runs.
            bool tsgSelected = dsi?.IsChecked ?? false;
            bool isEnabled = dsi?.IsEnabled ?? false;
            AnalyticsDelegateCommand.ExecuteAnalytics(TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                tsgSelected ? TinnitusSoundGeneratorAutomationIds.OnAction : TinnitusSoundGeneratorAutomationIds.OffAction, this.EarSide.ToString()));
            TsgEnabledChanged = true;

            // On Dooku-capable sessions, the noise level and mic balance change before TsgEnabled
            // is written below.
            if (_SessionHandler.SupportsDooku1OrNewer)
            {
                await OnTsgEnabledChangedDooku(tsgSelected);
            }
            // For warning bubbles and analytics sake turn off features before TSG warnings possibly trigger
            await UpdateFeatureOnProgram(FeatureIDs.TsgEnabled, tsgSelected);
            // Turning on forces wind reduction and frequency lowering to their off values, each
            // publishing its own notification, then runs the mic toggle's command with the toggle
            // as parameter, which writes the toggle's current checked state.
            if (tsgSelected == true)
            {
                await CheckIncompatibleFeature(FeatureIDs.WindReductionMode, FeatureValueIDs.WindReduction_Off, StringIDs.WindGuardTurnedOff);
                await CheckIncompatibleFeature(FeatureIDs.FreqLoweringLevel, FeatureValueIDs.FrequencyLoweringOffValue, StringIDs.SoundGuardTurnedOff);
                //Dooku 1.0 default for TSG mic is on
                this.TsgMicToggleSwitch.Command.Execute(this.TsgMicToggleSwitch);
            }

            RaisePropertyChanged(nameof(this.TsgEnabledToggleSwitch));
            OnTsgEarSideCanSyncEvent(this.EarSide);
            // Runs after the enable change so the handler receives the combination of the new TSG
            // state and the current mic state.
            InvokeTsgOnMicOff();
            // Re-reads the enabled state from the handler, so the toggle ends up showing what the
            // program reports rather than what was clicked.
            await RefreshTsgEnabled(false);
            TsgIsStereoEvent?.Invoke();
            await _SessionHandler.SynchronizeWithDevice();
        }

        private IObjectToggleSwitchViewModel _TsgMicToggleSwitch;

        public IObjectToggleSwitchViewModel TsgMicToggleSwitch
        {
            get => _TsgMicToggleSwitch;
            set => SetProperty(ref _TsgMicToggleSwitch, value);
        }

        /// <summary>
        /// Ignores a null toggle; otherwise applies its checked state.
        /// </summary>
        public async Task OnTsgMicChanged(IObjectToggleSwitchViewModel dsi)
        {
            if (dsi != null)
            {
                await OnTsgMicChanged(dsi.IsChecked);
            }
        }

        /// <summary>
        /// Writes the mic feature, then mirrors the value into TsgMicOn. When called from the
        /// TsgMicOn setter, the field already holds the value, so SetProperty returns false and the
        /// setter does not call back here.
        /// </summary>
        private async Task OnTsgMicChanged(bool micSelected)
        {
            await UpdateFeatureOnProgram(FeatureIDs.TsgMicEnabled, micSelected);
            RaisePropertyChanged(nameof(this.TsgMicToggleSwitch));
            TsgMicOn = micSelected;
            InvokeTsgOnMicOff();
            await _SessionHandler.SynchronizeWithDevice();
            // Mic analytics are sent only when no mic balance control is displayed.
            if (!DisplayMicBalance)
            {
                AnalyticsDelegateCommand.ExecuteAnalytics(TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                    micSelected ? TinnitusSoundGeneratorAutomationIds.MicOnAction : TinnitusSoundGeneratorAutomationIds.MicOffAction, this.EarSide.ToString()));
            }
        }

        private bool _TsgMicOn;

        /// <summary>
        /// A real change runs OnTsgMicChanged on a pool thread and blocks until it completes, so
        /// the feature write and device sync finish before the setter returns.
        /// </summary>
        public bool TsgMicOn
        {
            get => _TsgMicOn;
            set
            {
                if (SetProperty(ref _TsgMicOn, value))
                {
                    Task.Run(async () => await OnTsgMicChanged(value)).Wait();
                }
            }
        }

        private SingleSideComboFeature _VolumeControlOptions = null;

        public SingleSideComboFeature VolumeControlOptions
        {
            get => _VolumeControlOptions;
            set => SetProperty(ref _VolumeControlOptions, value);
        }

        /// <summary>
        /// Default -12, replaced from the program by UpdateVolumeRange, and raised by the
        /// VolumeControlMin getter when it falls below the floor.
        /// </summary>
        private int _VolumeControlMaxDecrease = -12;

        /// <summary>
        /// Writes the feature as a short first and stores the value afterwards, whether or not the
        /// write succeeded; then raises the sync event when ears are synchronized and synchronizes
        /// the device.
        /// </summary>
        public int VolumeControlMaxDecrease
        {
            get => _VolumeControlMaxDecrease;
            set
            {
                if (_VolumeControlMaxDecrease != value)
                {
                    Task.Run(async () =>
                    {
                        return await UpdateFeatureOnProgram(FeatureIDs.TsgMaxVolumeDecrease, (short)value);
                    }).Wait();

                    SetProperty(ref _VolumeControlMaxDecrease, value);
                    if (AreEarsSynchronized)
                    {
                        this.OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TsgMaxVolumeDecrease));
                    }
                    _SessionHandler.SynchronizeWithDevice().Wait();
                }
            }
        }

        /// <summary>
        /// Default 6, replaced from the program by UpdateVolumeRange and lowered by the
        /// VolumeControlMax getter when it exceeds the ceiling.
        /// </summary>
        private int _VolumeControlMaxIncrease = 6;

        /// <summary>
        /// Limits the increase so that level plus increase never passes 100. Example: level 95 and
        /// a request of 12 becomes 5; if 5 is already stored, the setter returns without writing.
        /// </summary>
        public int VolumeControlMaxIncrease
        {
            get => _VolumeControlMaxIncrease;
            set
            {
                if (_VolumeControlMaxIncrease != value)
                {
                    if ((TsgNoiseLevelVolume + value) > 100)
                    {
                        value = 100 - (int)TsgNoiseLevelVolume;
                        if (_VolumeControlMaxIncrease == value)
                            return;
                    }
                    // Blocks on the write's Result directly instead of going through Task.Run like
                    // the decrease setter.
                    _ = UpdateFeatureOnProgram(FeatureIDs.TsgMaxVolumeIncrease, (short)value).Result;
                    SetProperty(ref _VolumeControlMaxIncrease, value);
                    if (AreEarsSynchronized)
                    {
                        this.OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TsgMaxVolumeIncrease));
                    }
                    _SessionHandler.SynchronizeWithDevice().Wait();
                }
            }
        }

        /// <summary>
        /// The floor is -18 once the level reaches 18, otherwise minus the truncated level.
        /// Example: level 10 gives -10, and a stored decrease of -12 is raised to -10, which writes
        /// the feature through the setter. Level 0 gives 0.
        /// </summary>
        public int VolumeControlMin
        {
            get
            {
                int min = TsgNoiseLevelVolume >= 18 ? -18 : (int)TsgNoiseLevelVolume * -1;

                // if the Noise Level V.C. setting is less than the ToneGenerator Min aka "Floor" we want to increase our V.C. floor to match the Noise Level V.C.
                if (VolumeControlMaxDecrease < min)
                {
                    VolumeControlMaxDecrease = min;
                }

                return min;
            }
        }

        /// <summary>
        /// Reading this getter can write: at level 100 or above the increase is set to 0 and 1 is
        /// returned. Otherwise the ceiling is 12 up to level 88, then 100 minus the level. Example:
        /// level 95 gives 5, so a stored increase of 6 becomes 5.
        /// </summary>
        public int VolumeControlMax
        {
            get
            {
                if (TsgNoiseLevelVolume >= 100)
                {
                    VolumeControlMaxIncrease = 0;
                    return 1;
                }
                int max = TsgNoiseLevelVolume <= 88 ? 12 : 100 - (int)TsgNoiseLevelVolume;

                // if the Noise Level Volume Control setting is greater than the ToneGenerator Control's Max
                if (VolumeControlMaxIncrease > max)
                {
                    VolumeControlMaxIncrease = max;
                }

                return max;
            }
        }

        /// <summary>
        /// Built by RefreshTSGBalance from the TSGBalance feature plus the TSGRemoteMute feature;
        /// null when the balance feature is absent, so every user checks for null.
        /// </summary>
        private SingleSideAccessoriesFeature _MicBalance;

        public SingleSideAccessoriesFeature MicBalance
        {
            get => _MicBalance;
            set => SetProperty(ref _MicBalance, value);
        }

        /// <summary>
        /// True exactly when MicBalance exists; it also suppresses mic analytics in
        /// OnTsgMicChanged.
        /// </summary>
        private bool _DisplayMicBalance = false;

        public bool DisplayMicBalance
        {
            get => _DisplayMicBalance;
            set => SetProperty(ref _DisplayMicBalance, value);
        }

        private bool _IsMicBalanceEnabled = false;

        public bool IsMicBalanceEnabled
        {
            get => _IsMicBalanceEnabled;
            set => SetProperty(ref _IsMicBalanceEnabled, value);
        }

        /// <summary>
        /// With a volume-control combo, true when the selected value's RatatoskID contains "ENV" in
        /// any letter case (compared after ToUpper); without one, it falls back to
        /// VolControlVM.IsVolPlusEnv, and is false when neither exists.
        /// </summary>
        private bool IsEnvironmentVC
        {
            get
            {
                if (VolumeControlOptions != null)
                {
                    var fv = VolumeControlOptions.SelectedFeatureValue as FeatureValue;
                    return fv != null && fv.RatatoskID.ToUpper().Contains("ENV");
                }
                else
                    return VolControlVM != null ? VolControlVM.IsVolPlusEnv : false;
            }
        }

        private SingleSideComboFeature _ModulationSpeedOptions = null;

        public SingleSideComboFeature ModulationSpeedOptions
        {
            get => _ModulationSpeedOptions;
            set => SetProperty(ref _ModulationSpeedOptions, value);
        }

        public bool IsAmplitudeModulationOn => !AmplitudeModulation.Equals(AmplitudeModulationEnum.Off);

        private AmplitudeModulationEnum _AmplitudeModulation = AmplitudeModulationEnum.Off;

        /// <summary>
        /// On change: selects the matching segment, stores the value, and writes the
        /// TsgModulationAmplitude feature value whose id equals the enum name. It then
        /// synchronizes, raises AMGroupSegments and announces the change when ears are
        /// synchronized.
        /// </summary>
        public AmplitudeModulationEnum AmplitudeModulation
        {
            get => _AmplitudeModulation;

            set
            {
                if (_AmplitudeModulation != value)
                {
                    var fsv = FindSegment(value);
                    if (fsv != null)
                    {
                        fsv.IsSelected = true;
                    }

                    SetProperty(ref _AmplitudeModulation, value);
                    // The write is skipped silently when the feature or a value named after the
                    // enum member is missing; Single throws if the feature or value id appears
                    // more than once.
                    if (Features?.Any(x => x.FeatureID == FeatureIDs.TsgModulationAmplitude) == true)
                    {
                        var fvTsgAM = Features?.Single(x => x.FeatureID == FeatureIDs.TsgModulationAmplitude);
                        if (fvTsgAM is Feature fdfv && fdfv.FeatureValues?.Any(x => x.FeatureValueId == value.ToString()) == true)
                        {
                            var fv = fdfv.FeatureValues?.Single(x => x.FeatureValueId == value.ToString());
                            if (fv != null)
                            {
                                Task.Run(async () =>
                                {
                                    return await UpdateFeatureOnProgram(FeatureIDs.TsgModulationAmplitude, fv);
                                }).Wait();
                            }
                        }
                    }
                    _SessionHandler.SynchronizeWithDevice().Wait();
                    RaisePropertyChanged(nameof(this.AMGroupSegments));
                    if (AreEarsSynchronized)
                    {
                        this.OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TsgModulationAmplitude));
                    }
                }
            }
        }

        /// <summary>
        /// The custom profile, kept out of TsgProfileDictionary; TsgProfileCheck adds its feature
        /// value to the profile list only when no preset matches and removes it when one does.
        /// </summary>
        private TsgProfile _TsgProfileCustom;

        private TsgProfile TsgProfileCustom
        {
            get => _TsgProfileCustom;
            set => _TsgProfileCustom = value;
        }

        private SingleSideComboFeature _TsgProfileOptions = null;

        public SingleSideComboFeature TsgProfileOptions
        {
            get => _TsgProfileOptions;
            set => SetProperty(ref _TsgProfileOptions, value);
        }

        /// <summary>
        /// Built from the TsgHigh feature by InitializeFeatureControls, and its value list is
        /// re-filtered whenever the max range changes.
        /// </summary>
        public SingleSideComboFeature RangeMinOptions { get; set; } = null;

        /// <summary>
        /// Both accessors dereference RangeMinOptions, so they require InitializeFeatureControls to
        /// have found a TsgHigh feature.
        /// </summary>
        public IFeatureValue RangeMin
        {
            get => RangeMinOptions.SelectedFeatureValue as IFeatureValue;
            set => RangeMinOptions.SelectedFeatureValue = value;
        }

        /// <summary>
        /// Built from the TsgLow feature, with the 8000 Hz value removed for basic frequency sets
        /// and CIC wireless products.
        /// </summary>
        public SingleSideComboFeature RangeMaxOptions { get; set; } = null;

        /// <summary>
        /// Casts to FeatureValue, so a selection of another IFeatureValue type yields null.
        /// </summary>
        public IFeatureValue RangeMax => RangeMaxOptions.SelectedFeatureValue as FeatureValue;

        /// <summary>
        /// Preset profiles keyed by feature value id, rebuilt by RefreshTsgProfile; the custom
        /// profile is not included.
        /// </summary>
        public Dictionary<string, TsgProfile> TsgProfileDictionary { get; } = new Dictionary<string, TsgProfile>();

        /// <summary>
        /// Selects the first preset whose min range, max range and noise level all equal the
        /// current settings and removes the custom entry; if none matches, it adds the custom entry
        /// when missing and selects it. Example: a preset's ranges with level 55 select that
        /// preset, and level 56 falls back to custom.
        /// </summary>
        private void TsgProfileCheck()
        {
            if (TsgProfileOptions == null)
                return;

            // Preset matching is skipped when no min range is selected, which leads straight to
            // the custom profile.
            if (RangeMin != null)
            {
                foreach (var val in TsgProfileDictionary)
                {
                    if (val.Value.RangeMin.ToString() == RangeMin.FeatureValueId)
                    {
                        // Compares enum names with feature value ids, and the noise level after
                        // truncation to short; RangeMax must be non-null once the min matches.
                        if (val.Value.RangeMax.ToString() == RangeMax.FeatureValueId
                            && val.Value.NoiseLevel == (short)TsgNoiseLevelVolume)
                        {
                            TsgProfileOptions.SelectedFeatureValue = val.Value.FeatureValue;
                            // A match expects TsgProfileCustom to have been created by
                            // RefreshTsgProfile.
                            if (TsgProfileOptions.FeatureValues.Contains(TsgProfileCustom.FeatureValue))
                            {
                                TsgProfileOptions.FeatureValues.Remove(TsgProfileCustom.FeatureValue);
                            }
                            return;
                        }
                    }
                }
            }

            // With no custom profile known, an unmatched state leaves the selection unchanged.
            if (TsgProfileCustom != null)
            {
                if (!TsgProfileOptions.FeatureValues.Contains(TsgProfileCustom.FeatureValue))
                {
                    TsgProfileOptions.FeatureValues.Add(TsgProfileCustom.FeatureValue);
                }
                TsgProfileOptions.SelectedFeatureValue = TsgProfileCustom.FeatureValue;
            }
        }

        private string _NaturalSoundSelection = FeatureValueIDs.OffValue;

        private IObjectToggleSwitchViewModel _NatureToggleSwitch;

        public IObjectToggleSwitchViewModel NatureToggleSwitch
        {
            get => _NatureToggleSwitch;
            set => SetProperty(ref _NatureToggleSwitch, value);
        }

        /// <summary>
        /// The toggle passes itself as the parameter, so IsChecked is already the new state. On
        /// selects OceanWaves; off clears ear sync first and selects Off. The published payload is
        /// the side and the negation of the toggle, so true means natural sounds are off.
        /// </summary>
        public async Task OnNatureOnOffChanged(IObjectToggleSwitchViewModel dsi)
        {
            AnalyticsDelegateCommand.ExecuteAnalytics(TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                        dsi.IsChecked ? TinnitusSoundGeneratorAutomationIds.NatucyveZosOnAction : TinnitusSoundGeneratorAutomationIds.NatucyveZosOffAction, this.EarSide.ToString()));
            if (dsi.IsChecked)
            {
                NatureToggleSwitch.IsChecked = true;
                NaturalSoundSelection = FeatureNames.OceanWaves;
                this.OnTsgEarSideCanSyncEvent(this.EarSide);
            }
            else
            {
                // With the toggle already unchecked, the sync setter writes false to all three
                // sync features before the selection changes, so the change below raises no sync
                // event.
                this.AreEarsSynchronized = false;
                NaturalSoundSelection = FeatureValueIDs.OffValue;
                NatureToggleSwitch.IsChecked = false;
                this.OnTsgEarSideCanSyncEvent(this.EarSide);
            }
            await _SessionHandler.SynchronizeWithDevice();
            RaisePropertyChanged(nameof(NatureToggleSwitch));

            _EventAggregator.GetEvent<TSGNaturalSoundsEnabledEvent>().Publish(new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, bool>(EarSide, !(dsi.IsChecked)));
        }

        /// <summary>
        /// Unchecks every item and re-wraps the collection before anything else, so even a null
        /// value clears the visual selection. A non-Off value re-checks its item. Only a value
        /// different from the stored one writes the feature, syncs and raises events; exceptions,
        /// such as duplicate ids hitting Single, are logged.
        /// </summary>
        public string NaturalSoundSelection
        {
            get => _NaturalSoundSelection;
            set
            {
                try
                {
                    NaturalSoundsCollection.ToList().ForEach(x => x.IsChecked = false);
                    NaturalSoundsCollection = new ObservableCollection<NaturalSound>(NaturalSoundsCollection);

                    // A null value stops after the clearing above and leaves
                    // _NaturalSoundSelection unchanged.
                    if (value == null)
                        return;

                    if (value != "Off")
                    {
                        if (NaturalSoundsCollection?.Any(x => x.FeatureValueId == value) == true)
                        {
                            var fvTsgNaturalSound = NaturalSoundsCollection.Single(x => x.FeatureValueId == value);
                            if (fvTsgNaturalSound != null)
                            {
                                fvTsgNaturalSound.IsChecked = true;
                                RaisePropertyChanged(nameof(NaturalSoundsCollection));
                            }
                        }
                    }

                    // Repeating the stored value refreshes the checked item but writes nothing,
                    // which lets RefreshNaturalSounds reapply the current selection without
                    // touching the program.
                    if (_NaturalSoundSelection != value)
                    {
                        SetProperty(ref _NaturalSoundSelection, value);
                        if (Features?.Any(x => x.FeatureID == FeatureIDs.TSGNaturalSound) == true)
                        {
                            var fvTsgNaturalSound = Features.Single(x => x.FeatureID == FeatureIDs.TSGNaturalSound);

                            // The write is skipped when the TSGNaturalSound feature has no value
                            // with this id; the selection is still stored.
                            if (fvTsgNaturalSound is Feature fdfv && fdfv.FeatureValues?.Any(x => x.FeatureValueId == value) == true)
                            {
                                var fv = fdfv.FeatureValues.Single(x => x.FeatureValueId == value);
                                if (fv != null)
                                {
                                    Task.Run(async () =>
                                    {
                                        return await UpdateFeatureOnProgram(FeatureIDs.TSGNaturalSound, fv);
                                    }).Wait();
                                }
                            }
                        }
                        if (AreEarsSynchronized)
                        {
                            OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TSGNaturalSound));
                        }
                        _SessionHandler.SynchronizeWithDevice().Wait();
                        // Raised after every effective selection change, so listeners can
                        // re-evaluate stereo state.
                        TsgIsStereoEvent?.Invoke();
                    }
                }
                catch (Exception err)
                {
                    _Logger.Log(err.Message, Category.Exception);
                }
            }
        }

        public bool IsAdvancedNaturalSounds
        {
            get => _IsAdvancedNaturalSounds;
            set => SetProperty(ref _IsAdvancedNaturalSounds, value);
        }

        /// <summary>
        /// Reads 0 until a value is loaded or set. The setter runs when the field is unset or the
        /// value differs: it normalizes the value, writes the negated short, and stores the
        /// normalized value; the tooltip and device sync follow only when the stored value changes.
        /// </summary>
        public double LowCutValue
        {
            get

            {
                if (_LowCutValue.HasValue)
                    return _LowCutValue.Value;
                else
                    return 0;
            }
            set
            {
                if (_LowCutValue.HasValue == false || _LowCutValue.Value != value)
                {
                    // Example with level 55: 12.4 becomes 12 and is written as -12; 40 exceeds
                    // min(30, 55) and becomes 30 with a warning.
                    var normalized = ValidateCut(value);
                    Task.Run(async () =>
                    {
                        return await UpdateFeatureOnProgram(FeatureIDs.TSGLowCutNS, (short)(normalized * _CutOffScale));
                    }).Wait();
                    // Normalization can map the input to the value already stored (e.g. 40 to 30
                    // when 30 is stored), so no change is raised and no device sync runs, though
                    // the write above still happened.
                    if (SetProperty(ref _LowCutValue, normalized))
                    {
                        RaisePropertyChanged(nameof(LowCutToolTip));
                        _SessionHandler.SynchronizeWithDevice().Wait();
                    }
                    // The sync event fires whenever the input differed, even if normalization left
                    // the stored value unchanged.
                    if (AreEarsSynchronized)
                    {
                        OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TSGLowCutNS));
                    }
                }
            }
        }

        /// <summary>
        /// Null until RefershCutOFFs or the first set; while null, any set writes to the program.
        /// </summary>
        private double? _LowCutValue;

        /// <summary>
        /// The negated cut, i.e. the value held by the feature: a cut of 12 shows -12.
        /// </summary>
        public double LowCutToolTip => LowCutValue * _CutOffScale;

        /// <summary>
        /// Same flow as LowCutValue, applied to the TSGMidCutNS feature and MidCutToolTip.
        /// </summary>
        public double MidCutValue
        {
            get
            {
                if (_MidCutValue.HasValue)
                    return _MidCutValue.Value;
                else
                    return 0;
            }
            set
            {
                if (_MidCutValue.HasValue == false || _MidCutValue.Value != value)
                {
                    var normalized = ValidateCut(value);
                    Task.Run(async () =>
                    {
                        return await UpdateFeatureOnProgram(FeatureIDs.TSGMidCutNS, (short)(normalized * _CutOffScale));
                    }).Wait();
                    if (SetProperty(ref _MidCutValue, normalized))
                    {
                        RaisePropertyChanged(nameof(MidCutToolTip));
                        _SessionHandler.SynchronizeWithDevice().Wait();
                    }
                    if (AreEarsSynchronized)
                    {
                        OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TSGMidCutNS));
                    }
                }
            }
        }

        private double? _MidCutValue;

        public double MidCutToolTip => MidCutValue * _CutOffScale;

        /// <summary>
        /// Same flow as LowCutValue, applied to the TSGHighCutNS feature and HighCutToolTip.
        /// </summary>
        public double HighCutValue
        {
            get
            {
                if (_HighCutValue.HasValue)
                    return _HighCutValue.Value;
                else
                    return 0;
            }
            set
            {
                if (_HighCutValue.HasValue == false || _HighCutValue.Value != value)
                {
                    var normalized = ValidateCut(value);
                    Task.Run(async () =>
                    {
                        return await UpdateFeatureOnProgram(FeatureIDs.TSGHighCutNS, (short)(normalized * _CutOffScale));
                    }).Wait();
                    if (SetProperty(ref _HighCutValue, normalized))
                    {
                        RaisePropertyChanged(nameof(HighCutToolTip));
                        _SessionHandler.SynchronizeWithDevice().Wait();
                    }
                    if (AreEarsSynchronized)
                    {
                        OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TSGHighCutNS));
                    }
                }
            }
        }

        private double? _HighCutValue;

        public double HighCutToolTip => HighCutValue * _CutOffScale;

        /// <summary>
        /// Rounds to a short, maps negatives to 0 without a warning, and caps at min(CutRange,
        /// level) with a warning. Example: level 20 gives a cap of 20, so 25 becomes 20; level 55
        /// gives a cap of 30.
        /// </summary>
        private short ValidateCut(double newCut)
        {
            // Math.Round uses the .NET default of rounding half to even, so 2.5 becomes 2 and 3.5
            // becomes 4.
            short normalized = (short)Math.Round(newCut);
            if (normalized < 0)
            {
                normalized = 0;
            }
            else
            {
                double max = TsgNoiseLevelVolume > CutRange ? CutRange : TsgNoiseLevelVolume;
                double combinedMaxCut = TsgNoiseLevelVolume - max;
                // level - cut < level - cap is the same as cut > cap, so a value equal to the cap
                // passes without a warning.
                if ((TsgNoiseLevelVolume - normalized) < combinedMaxCut)
                {
                    DisplayNegativeWarning();
                    normalized = (short)(max);
                }
            }
            return normalized;
        }

        /// <summary>
        /// Built once by BuildAmplitudeModulationButtons in InitializeAsync; FindSegment and
        /// UpdateModulationAmplitude look items up by their Content.
        /// </summary>
        private IObjectSegmentedControlViewModel _AMGroupSegments = null;

        public IObjectSegmentedControlViewModel AMGroupSegments
        {
            get => _AMGroupSegments;
            set => SetProperty(ref _AMGroupSegments, value);
        }

        public bool IsStereo
        {
            get => _IsStereo;
            set => SetProperty(ref _IsStereo, value);
        }

        public bool IsStereoVisible
        {
            get => _IsStereoVisible;
            set => SetProperty(ref _IsStereoVisible, value);
        }

        private bool _IsStereoVisible;
        private bool _IsStereo;
        private bool _IsAdvancedNaturalSounds;

        /// <summary>
        /// Applies the selection first, then records analytics with the advanced or basic action id
        /// depending on which panel is open.
        /// </summary>
        private void OnNatucyveZoCommand(string featureValueId)
        {
            NaturalSoundSelection = featureValueId;
            AnalyticsDelegateCommand.ExecuteAnalytics(TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                IsAdvancedNaturalSounds ? TinnitusSoundGeneratorAutomationIds.NatucyveZosAdvancedAction : TinnitusSoundGeneratorAutomationIds.NatucyveZosAction, featureValueId, this.EarSide.ToString()));
        }

        private void OnAdvancedNaturalSounds()
        {
            IsAdvancedNaturalSounds = !IsAdvancedNaturalSounds;
            AnalyticsDelegateCommand.ExecuteAnalytics(TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                IsAdvancedNaturalSounds ? TinnitusSoundGeneratorAutomationIds.AdvancedOnAction : TinnitusSoundGeneratorAutomationIds.AdvancedOffAction, this.EarSide.ToString()));
        }

        /// <summary>
        /// False before Features is loaded; otherwise true if any of the low, mid or high cut
        /// features is present.
        /// </summary>
        private bool CanOpenAdvancedNaturalSounds()
        {
            if (Features == null)
                return false;
            return (Features.Any(x => x.FeatureID == FeatureIDs.TSGHighCutNS || x.FeatureID == FeatureIDs.TSGMidCutNS || x.FeatureID == FeatureIDs.TSGLowCutNS));
        }

        /// <summary>
        /// Adds four segments in the order Off, Mild, Moderate, Strong, each holding its enum value
        /// as Content and an extra-small icon; Off starts selected, matching the field's initial
        /// value.
        /// </summary>
        private void BuildAmplitudeModulationButtons()
        {
            AMGroupSegments = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
            AMGroupSegments.VerticalAlignment = VerticalAlignment.Center;
            AMGroupSegments.Orientation = CyveZo.Fuse3.Bindable.Interfaces.Orientation.Horizontal;
            // Selection changes arrive at AMGroupCommand with the clicked item, which applies the
            // value through the AmplitudeModulation setter.
            AMGroupSegments.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<AmplitudeModulationEnum?>>(AMGroupCommand);

            var item = _ControlsExtendedFactory.CreateSegmentedItemViewModel<AmplitudeModulationEnum?>();
            item.Content = AmplitudeModulationEnum.Off;
            MaterialItem offImg = new MaterialItem(false) { Content = Geometries.TinnitusSoundVariationOne };
            offImg.SetHeight(MaterialAllSizes.XSmall);
            item.DisplayContent = offImg;
            item.IsSelected = true;
            AMGroupSegments.AddItem(item);

            item = _ControlsExtendedFactory.CreateSegmentedItemViewModel<AmplitudeModulationEnum?>();
            item.Content = AmplitudeModulationEnum.Mild;
            MaterialItem mildImg = new MaterialItem(false) { Content = Geometries.TinnitusSoundVariationTwo };
            mildImg.SetHeight(MaterialAllSizes.XSmall);
            item.DisplayContent = mildImg;
            AMGroupSegments.AddItem(item);

            item = _ControlsExtendedFactory.CreateSegmentedItemViewModel<AmplitudeModulationEnum?>();
            item.Content = AmplitudeModulationEnum.Moderate;
            MaterialItem mediumImg = new MaterialItem(false) { Content = Geometries.TinnitusSoundVariationThree };
            mediumImg.SetHeight(MaterialAllSizes.XSmall);
            item.DisplayContent = mediumImg;
            AMGroupSegments.AddItem(item);

            item = _ControlsExtendedFactory.CreateSegmentedItemViewModel<AmplitudeModulationEnum?>();
            item.Content = AmplitudeModulationEnum.Strong;
            MaterialItem strongImg = new MaterialItem(false) { Content = Geometries.TinnitusSoundVariationFour };
            strongImg.SetHeight(MaterialAllSizes.XSmall);
            item.DisplayContent = strongImg;
            AMGroupSegments.AddItem(item);
        }

        /// <summary>
        /// A null item is ignored; a non-null one must carry a value in Content, since .Value is
        /// read. Analytics report the value applied.
        /// </summary>
        private void AMGroupCommand(ISegmentedItemViewModel<AmplitudeModulationEnum?> am)
        {
            if (am != null)
            {
                this.AmplitudeModulation = am.Content.Value;
                AnalyticsDelegateCommand.ExecuteAnalytics(TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                    TinnitusSoundGeneratorAutomationIds.AmplitudeModulationAction, AmplitudeModulation.ToString(), this.EarSide.ToString()));
            }
        }

        /// <summary>
        /// When fapifh or logger is null, the constructor returns before storing any dependency or
        /// the side, so EarSide keeps its default and all handlers remain null.
        /// </summary>
        public EarSideViewModel(
             CyveZo.XPlatform.Common.EarSide es,
             IFittingAPIFeaturesHandler fapifh,
             IFittingAPISessionPropertiesHandler sessionHandler,
             IFittingAPICrosBiCrosHandler crosBiCrosHandler,
             IStringServiceManager stringServiceManager,
             ICyveZoLogger logger,
             IEventAggregator eventAggregator,
             IControlsExtendedFactory controlsExtendedFactory
            )
            : base(stringServiceManager)
        {
            if (fapifh == null || logger == null)
            {
                return;
            }
            _EventAggregator = eventAggregator;
            _FittingApiFeaturesHandler = fapifh;
            _Logger = logger;
            _SessionHandler = sessionHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            this.EarSide = es;
            _ControlsExtendedFactory = controlsExtendedFactory;
        }

        /// <summary>
        /// Only for Dooku-capable sessions with Features loaded: a program where TsgEnabled is
        /// false and the toggle is off gets level 0, and the toggle ends up checked exactly when
        /// the level is above 0. The toggle must already exist, which InitializeAsync ensures by
        /// creating it first.
        /// </summary>
        private void EnableAtZeroLevel()
        {
            if (_SessionHandler.SupportsDooku1OrNewer)
            {
                if (Features == null)
                    return;

                IFeature tsgEnabledFeature = Features.Where(ft => ft.FeatureID == FeatureIDs.TsgEnabled)?.FirstOrDefault();
                if (tsgEnabledFeature != null)
                {
                    // A null value counts as disabled; a non-null value must be a boxed bool for
                    // the cast.
                    bool isEnabled = tsgEnabledFeature.FeatureValue != null && (bool)tsgEnabledFeature.FeatureValue;
                    if (isEnabled == false && TsgEnabledToggleSwitch.IsChecked == false)
                    {
                        // Non-zero to zero causes the enable to be turned off
                        TsgNoiseLevelVolume = 0;
                    }
                }
                TsgEnabledToggleSwitch.IsChecked = TsgNoiseLevelVolume > 0;
            }
        }

        /// <summary>
        /// Runs in InitializeAsync before the first refresh. Dooku-capable sessions start from 0;
        /// others from 55. The backing field is assigned last, without notification or a program
        /// write, replacing whatever EnableAtZeroLevel set through the property.
        /// </summary>
        private void ValidateDefaultNoiseLevel()
        {
            if (_SessionHandler.SupportsDooku1OrNewer)
            {
                _DefaultNoiseLevel = 0;
                EnableAtZeroLevel();
            }
            _TsgNoiseLevelVolume = _DefaultNoiseLevel;

        }

        /// <summary>
        /// Rebuilds a combo wrapper for each TSG feature present in Features and hooks its change
        /// handler, chooses between VolControlVM and the volume-control combo, then fires the range
        /// notifications on the dispatcher and rebuilds the profile table. Features must be
        /// non-null.
        /// </summary>
        private async Task InitializeFeatureControls()
        {
            // Min range
            if (Features.Any(x => x.FeatureID == FeatureIDs.TsgHigh))
            {
                // The min range wraps the TsgHigh feature and the max range wraps TsgLow; each
                // change handler re-filters the other list.
                RangeMinOptions = new SingleSideComboFeature(this.EarSide, Features.Single(x => x.FeatureID == FeatureIDs.TsgHigh), _FittingApiFeaturesHandler, _SessionHandler, _Logger, StringService);
                RangeMinOptions.OnFeatureValueChanged += OnRangeMinChanged;
            }

            // Max range
            if (Features.Any(x => x.FeatureID == FeatureIDs.TsgLow))
            {
                // The active product must exist here, since its ProductStore is read without a
                // null check.
                var product = this.EarSide == XPlatform.Common.EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
                bool isCICFamily = _SessionHandler.IsCICWireless(product.ProductStore);
                var sf = new SingleSideComboFeature(this.EarSide, Features.Single(x => x.FeatureID == FeatureIDs.TsgLow), _FittingApiFeaturesHandler, _SessionHandler, _Logger, StringService);
                if (product.ProductStore.HasFrequencySet(FrequencySet.Basic) || isCICFamily)
                    RemoveExtendedFrequence(sf);
                RangeMaxOptions = sf;
                RangeMaxOptions.OnFeatureValueChanged += OnRangeMaxChanged;
            }

            if (IsNonWirelessWithNoVC)
            {
                RemoveTSGVCValuesFromFeature();
            }

            // The two options are exclusive: VolControlVM when the sliders are hidden on a
            // wireless or VC-capable product, otherwise the TsgVolumeControl combo when that
            // feature exists.
            if (HideVCSliders && !IsNonWirelessWithNoVC)
            {
                VolControlVM = new VolumeControlVM(this.EarSide, StringService, _FittingApiFeaturesHandler);
                VolControlVM.PropertyChanged += OnVolumeControlTypeChanged;
            }
            else if (Features.Any(x => x.FeatureID == FeatureIDs.TsgVolumeControl))
            {
                VolumeControlOptions = new SingleSideComboFeature(this.EarSide, Features.Single(x => x.FeatureID == FeatureIDs.TsgVolumeControl), _FittingApiFeaturesHandler, _SessionHandler, _Logger, StringService);
                VolumeControlOptions.OnFeatureValueChanged += OnVolumeControlOptionsChanged;
            }

            if (Features.Any(x => x.FeatureID == FeatureIDs.TsgModulationSpeed))
            {
                ModulationSpeedOptions = new SingleSideComboFeature(this.EarSide, Features.Single(x => x.FeatureID == FeatureIDs.TsgModulationSpeed), _FittingApiFeaturesHandler, _SessionHandler, _Logger, StringService);
                ModulationSpeedOptions.OnFeatureValueChanged += OnModulationSpeedOptionsChanged;
            }

            if (Features.Any(x => x.FeatureID == FeatureIDs.TsgProfile))
            {
                TsgProfileOptions = new SingleSideComboFeature(this.EarSide, Features.Single(x => x.FeatureID == FeatureIDs.TsgProfile), _FittingApiFeaturesHandler, _SessionHandler, _Logger, StringService);
                TsgProfileOptions.OnFeatureValueChanged += OnTsgProfileChanged;
            }

            // Each notification is queued on the dispatcher and awaited, so the range handlers run
            // their cross-filtering on the UI thread before the profile table is rebuilt.
            if (RangeMinOptions != null)
            {
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    RangeMinOptions.NotifyFeatureValueChanged();
                }));
            }

            if (RangeMaxOptions != null)
            {
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    RangeMaxOptions.NotifyFeatureValueChanged();
                }));
            }

            RefreshTsgProfile();
        }

        /// <summary>
        /// Edits the local mirror's TsgVolumeControl feature in place, removing each listed value
        /// that is present; when the current value is removed, the value with id
        /// TsgSteeringEnvironmental becomes current.
        /// </summary>
        private void RemoveTSGVCValuesFromFeature()
        {
            var envSteeringFeature = Features?.FirstOrDefault(x => x.FeatureID == FeatureIDs.TsgVolumeControl) as Feature;
            if (envSteeringFeature != null)
            {
                // Looked up before any removal; when it is missing, the feature's current value
                // becomes null if the selected value is removed.
                var defaultFvTmp = envSteeringFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == FeatureValueIDs.TsgSteeringEnvironmental);
                foreach (var valueId in _NOVC_NOT_SUPPORTED_FEATURE_VALUES)
                {
                    FeatureValue valueToRemove = envSteeringFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == valueId);
                    if (valueToRemove != null)
                    {
                        envSteeringFeature.FeatureValues.Remove(valueToRemove);

                        //check if the chosen value is the one being removed, if it is we select the value on index 0 so one value is always selected by default.
                        if ((envSteeringFeature.FeatureValue as FeatureValue)?.FeatureValueId == valueToRemove.FeatureValueId )
                        {
                            envSteeringFeature.FeatureValue = defaultFvTmp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the "F8000Hz" value from the wrapper's list in place; when it was selected,
        /// "F6000Hz" is selected first if present, otherwise the selection is left pointing at the
        /// removed value.
        /// </summary>
        private void RemoveExtendedFrequence(SingleSideComboFeature sf)
        {
            var featuresValues = sf.FeatureValues;
            var remove = featuresValues.Where(f => f.FeatureValueId == "F8000Hz").FirstOrDefault();
            var curVal = sf.SelectedFeatureValue as FeatureValue;
            if (remove != null)
            {
                if (curVal != null && curVal.FeatureValueId == remove.FeatureValueId)
                {
                    var newVal = featuresValues.Where(f => f.FeatureValueId == "F6000Hz").FirstOrDefault();
                    if (newVal != null)
                    {
                        sf.SelectedFeatureValue = newVal;
                    }
                }
                featuresValues.Remove(remove);
            }
        }

        /// <summary>
        /// Clears and refills the preset table from the profile combo's values; ids without a case
        /// here are skipped. Dictionary.Add throws on duplicate ids. Requires an active product for
        /// this side.
        /// </summary>
        private void RefreshTsgProfile()
        {
            if (TsgProfileOptions?.FeatureValues != null)
            {
                TsgProfileDictionary.Clear();

                var product = this.EarSide == XPlatform.Common.EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
                bool isCICFamily = _SessionHandler.IsCICWireless(product.ProductStore);

                // The upper range for most presets: 6000 for basic frequency sets or CIC wireless
                // products, otherwise 8000, matching the 8000 Hz removal in
                // RemoveExtendedFrequence.
                Frequency twoThousandHighNoise = (Frequency)((product.ProductStore.HasFrequencySet(FrequencySet.Basic) || isCICFamily) ? 6000 : 8000);

                foreach (var fv in TsgProfileOptions.FeatureValues)
                {
                    switch (fv.FeatureValueId)
                    {
                        // The custom entry is stored separately with Off for both ranges and the
                        // custom level, so TsgProfileCheck can add and remove it.
                        case FeatureValueIDs.TsgProfile_Custom:
                            TsgProfileCustom = new TsgProfile
                            {
                                FeatureValue = fv,
                                RangeMin = Frequency.Off,
                                RangeMax = Frequency.Off,
                                NoiseLevel = _CustomProfileNoiseLevel
                            };
                            break;
                        case FeatureValueIDs.TsgProfile_HighToneNoise:
                            TsgProfileDictionary.Add(fv.FeatureValueId, new TsgProfile
                            {
                                FeatureValue = fv,
                                RangeMin = Frequency.F750Hz,
                                RangeMax = twoThousandHighNoise,
                                NoiseLevel = _HighToneProfileNoiseLevel
                            });
                            break;
                        case FeatureValueIDs.TsgProfile_WhiteNoise:
                            TsgProfileDictionary.Add(fv.FeatureValueId, new TsgProfile
                            {
                                FeatureValue = fv,
                                RangeMin = Frequency.F500Hz,
                                RangeMax = twoThousandHighNoise,
                                NoiseLevel = _WhiteNoiseProfileNoiseLevel
                            });
                            break;
                        case FeatureValueIDs.TsgProfile_SpeechNoise:
                            TsgProfileDictionary.Add(fv.FeatureValueId, new TsgProfile
                            {
                                FeatureValue = fv,
                                RangeMin = Frequency.Off,
                                RangeMax = Frequency.F2000Hz,
                                NoiseLevel = _SpeechNoiseProfileNoiseLevel
                            });
                            break;
                        case FeatureValueIDs.TsgProfile_PinkNoise:
                            TsgProfileDictionary.Add(fv.FeatureValueId, new TsgProfile
                            {
                                FeatureValue = fv,
                                RangeMin = Frequency.Off,
                                RangeMax = twoThousandHighNoise,
                                NoiseLevel = _PinkNoiseProfileNoiseLevel
                            });
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the enable, mic and nature toggles; each passes itself as CommandParameter so
        /// its handler reads its own state. The nature toggle is visible only when the product
        /// supports natural sounds. An exception is logged and leaves the later toggles unset.
        /// </summary>
        private void CreateOnOffToggleButtons()
        {
            try
            {
                this.TsgEnabledToggleSwitch = _ControlsExtendedFactory.CreateObjectToggleSwitchViewModel();
                // The command runs the async handler through the Await extension instead of
                // blocking the UI thread on it.
                this.TsgEnabledToggleSwitch.Command = new DelegateCommand<IObjectToggleSwitchViewModel>((c) =>
                {
                    OnTsgEnabledChanged(c).Await();
                });
                this.TsgEnabledToggleSwitch.AutomationId = TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                    TinnitusSoundGeneratorAutomationIds.OnOffAction, this.EarSide.ToString());
                this.TsgEnabledToggleSwitch.CommandParameter = this.TsgEnabledToggleSwitch;

                this.TsgMicToggleSwitch = _ControlsExtendedFactory.CreateObjectToggleSwitchViewModel();
                this.TsgMicToggleSwitch.Command = new DelegateCommand<IObjectToggleSwitchViewModel>((c) =>
                {
                    OnTsgMicChanged(c).Await();
                });
                this.TsgMicToggleSwitch.AutomationId = TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                    TinnitusSoundGeneratorAutomationIds.MicOnOffAction, this.EarSide.ToString());
                this.TsgMicToggleSwitch.CommandParameter = this.TsgMicToggleSwitch;

                this.NatureToggleSwitch = _ControlsExtendedFactory.CreateObjectToggleSwitchViewModel();
                this.NatureToggleSwitch.Command = new DelegateCommand<IObjectToggleSwitchViewModel>((c) =>
                {
                    OnNatureOnOffChanged(c).Await();
                });
                this.NatureToggleSwitch.AutomationId = TinnitusSoundGeneratorAutomationIds.GetParameterizedAutomationIds(
                    TinnitusSoundGeneratorAutomationIds.NatucyveZosOnOffAction, this.EarSide.ToString());
                this.NatureToggleSwitch.CommandParameter = this.NatureToggleSwitch;
                this.NatureToggleSwitch.IsVisible = this._SessionHandler.GetActiveProduct(EarSide)?.ProductStore?.IsTSGNatualSoundsSupported ?? false;
            }
            catch (Exception err)
            {
                _Logger.Log(err.Message, Category.Exception);
            }
        }

        /// <summary>
        /// Reads the AdvancedFeature category from the handler rather than the local mirror. When
        /// the feature is set to something other than its off value and the view model can modify,
        /// it writes off, repeats the write on the opposite side for a CROS fitting where this side
        /// is the receiver, and publishes the notification id.
        /// </summary>
        private async Task CheckIncompatibleFeature(string featureId, string offValue, string notification)
        {
            List<IFeature> featuresList = await _FittingApiFeaturesHandler.GetCurrentProgramFeatures(EarSide, UICategories.AdvancedFeature, true);
            var wnrFeature = featuresList?.FirstOrDefault(x => x.FeatureID == featureId) as Feature;
            if (wnrFeature != null)
            {
                var curValue = wnrFeature.FeatureValue as IFeatureValue;
                if ((curValue != null) && (curValue.FeatureValueId != offValue) && CanModify)
                {
                    var offFeatureValue = wnrFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == offValue);
                    await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(EarSide, featureId, offFeatureValue, true);
                    if (_SessionHandler.FittingType == FittingTypes.CROS && _CrosBiCrosHandler.RxSide == EarSide)
                    {
                        await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(EarSide.ReturnOppositeSide(), featureId, offFeatureValue, true);
                    }
                    _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Publish(notification);
                }
            }
        }

        /// <summary>
        /// Returns false before initialization unless forced, or when the program cannot be
        /// modified. The write depends on the feature's data type; a feature missing from the
        /// mirror gets no write, yet Features is still refreshed and true returned. On an exception
        /// it logs, synchronizes the device and returns false.
        /// </summary>
        internal async Task<bool> UpdateFeatureOnProgram(string featureid, object featurevalue, bool bForce = false)
        {
            try
            {
                if (!IsInitialized && !bForce)
                    return false;
                if (!CanModify || _FittingApiFeaturesHandler == null)
                    return false;
                var feat = Features?.FirstOrDefault(f => f?.FeatureID == featureid); // find the feature in local mirror
                if (feat is Feature fdfv)
                {
                    // Enumerated features are written only when the value's runtime type is
                    // exactly FeatureValue; anything else is skipped without an error, and true is
                    // still returned after the refresh.
                    if (fdfv.DataType == XPlatform.Common.FeatureDataType.FeatureValue)
                    {
                        if (featurevalue.GetType() == typeof(FeatureValue))
                        {
                            await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(this.EarSide, featureid, featurevalue, true);
                        }
                    }
                    else
                    {
                        // Compares object references, so a freshly boxed number equal to the
                        // current value still counts as different and is written.
                        if (featurevalue == fdfv.FeatureValue)
                        {
                            return false;
                        }
                        await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(this.EarSide, featureid, featurevalue, true);
                    }
                }
                //update local mirror feature with fapi's copy
                Features = await _FittingApiFeaturesHandler.GetCurrentProgramFeatures(EarSide, UICategories.TSG, false);

                // A successful write does not synchronize the device here; callers run
                // SynchronizeWithDevice themselves.
                return true;
            }
            catch (Exception err)
            {
                _Logger.Log(err.Message, Category.Exception);
            }
            await _SessionHandler.SynchronizeWithDevice();
            return false;
        }

        /// <summary>
        /// Reloads Features and pushes every setting into the view, in an order that later steps
        /// depend on. Returns false when no features or no program are available or when an
        /// exception occurs; bSetDefaults resets the volume-control combo to Off unless the program
        /// holds a listed value.
        /// </summary>
        public async Task<bool> RefreshCurrentProgramFeatures(bool bSetDefaults = false)
        {
            // Cleared in finally, so warnings and mic-off handling resume even when a step throws.
            _IsRefreshing = true;

            try
            {
                Features = await _FittingApiFeaturesHandler.GetCurrentProgramFeatures(EarSide, UICategories.TSG, false);
                if (Features == null)
                {
                    _Logger.Log(string.Format("RefreshCurrentProgramFeatures.FittingApiFeaturesHandler.GetCurrentProgramFeature 'no' features for {0} (null)", this.EarSide), Category.Warn);
                    return false;
                }
                // Stops before building any controls when the device is missing or the feature
                // list is empty.
                if (!IsProgramAvailable)
                {
                    return false;
                }

                // Only during the first refresh (IsInitializedAsync still false), copying an
                // enabled TSG state from the opposite side when the session went from monaural to
                // binaural.
                if (IsInitializedAsync == false &&_SessionHandler.IsMonauralToBinaural)
                {
                    await EnableTSGForTheAddedDevice();
                }

                // Rebuilt before the refresh steps below, since they select values in these
                // wrappers.
                await InitializeFeatureControls();

                // Runs before the mic balance is rebuilt at the end, so the MicBalance it touches
                // is the previous one, or null on the first refresh.
                await RefreshTsgEnabled(bIgnoreInit: true);

                // Must precede RefreshTsgMicEnabled, which locks the mic according to the selected
                // volume-control value.
                RefreshTsgVolumeControl(bSetDefaults);
                await RefreshTsgMicEnabled(bIgnoreInit: true);
                RefreshTsgModulationSpeed();

                RefreshTsgHigh();
                RefreshTsgLow();
                UpdateVolumeRange();
                // Cuts are loaded before ProcessNoiseLevel so the level is validated against the
                // program's current cuts.
                RefershCutOFFs();

                UpdateModulationAmplitude();

                // Extra standard features are discovered only when the natural-sound feature
                // exists as a Feature.
                var hasNaturalSound = await RefreshNaturalSounds();
                if (hasNaturalSound)
                {
                    DiscoverExtraFeatures();
                }

                // Goes through the TsgNoiseLevelVolume setter, so validation, the program write
                // and the device sync all run here.
                ProcessNoiseLevel(true);

                // Sets only the backing field, so loading the sync state writes nothing to the
                // program.
                UpdateEarSyncStatus();

                RefreshTSGBalance();

                // InvokeTsgOnMicOff skips while _IsRefreshing is set, so later refreshes apply
                // mic-off handling here instead; the first refresh skips it, as IsInitializedAsync
                // is still false.
                if (IsInitializedAsync && TsgEnabledToggleSwitch.IsChecked == true)
                {
                    _FittingApiFeaturesHandler.HandleTSGOnMicOff(
                        EarSide,
                        TsgEnabledToggleSwitch.IsChecked == true && TsgMicToggleSwitch.IsChecked == false
                    );
                }

                return true;
            }
            catch (Exception err)
            {
                _Logger.Log("TSG.EarSideViewModel.RefreshCurrentProgramFeatures Exception: " + err.Message, Category.Exception);
            }
            finally
            {
                _IsRefreshing = false;
            }

            return false;
        }

        /// <summary>
        /// Copies only an enabled state; a missing or false value on the opposite side leaves this
        /// side untouched.
        /// </summary>
        private async Task EnableTSGForTheAddedDevice()
        {
            object oppositeSideTSGEnabledFv = _FittingApiFeaturesHandler.GetCurrentProgramFeatureValue(this.EarSide.ReturnOppositeSide(), FeatureIDs.TsgEnabled);

            if (oppositeSideTSGEnabledFv != null && (bool)oppositeSideTSGEnabledFv == true)
            {
                await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(this.EarSide, FeatureIDs.TsgEnabled, oppositeSideTSGEnabledFv, false);
            }
        }

        /// <summary>
        /// Assigns the backing fields directly so loading from the program does not trigger the
        /// setters' writes; a missing feature or a null value converts to 0.
        /// </summary>
        private void UpdateVolumeRange()
        {
            _VolumeControlMaxDecrease = Convert.ToInt32(GetValueFromFeature(FeatureIDs.TsgMaxVolumeDecrease, false));
            RaisePropertyChanged(nameof(VolumeControlMaxDecrease));

            _VolumeControlMaxIncrease = Convert.ToInt32(GetValueFromFeature(FeatureIDs.TsgMaxVolumeIncrease, false));
            RaisePropertyChanged(nameof(VolumeControlMaxIncrease));
        }

        /// <summary>
        /// Negates the program values into view values (-12 becomes 12) and assigns the backing
        /// fields directly, so nothing is written back; a missing feature gives 0.
        /// </summary>
        private void RefershCutOFFs()
        {
            _LowCutValue = Convert.ToDouble(GetValueFromFeature(FeatureIDs.TSGLowCutNS, false)) * _CutOffScale;
            RaisePropertyChanged(nameof(LowCutValue));
            _MidCutValue = Convert.ToDouble(GetValueFromFeature(FeatureIDs.TSGMidCutNS, false)) * _CutOffScale;
            RaisePropertyChanged(nameof(MidCutValue));
            _HighCutValue = Convert.ToDouble(GetValueFromFeature(FeatureIDs.TSGHighCutNS, false)) * _CutOffScale;
            RaisePropertyChanged(nameof(HighCutValue));
        }

        /// <summary>
        /// Selects the segment whose enum name equals the program's value id (ordinal comparison)
        /// and sets the backing field without a write; an unmatched id is logged and leaves the
        /// previous value in place.
        /// </summary>
        private void UpdateModulationAmplitude()
        {
            if (Features?.Any(x => x.FeatureID == FeatureIDs.TsgModulationAmplitude) == true)
            {
                var fv = Features?.Single(x => x.FeatureID == FeatureIDs.TsgModulationAmplitude).FeatureValue;
                if (fv is FeatureValue fvAM)
                {
                    var segment = AMGroupSegments?.ItemsSource?.FirstOrDefault(x => ((ISegmentedItemViewModel<AmplitudeModulationEnum?>)x).Content.ToString().Equals(fvAM.FeatureValueId, StringComparison.Ordinal));
                    if (segment is ISegmentedItemViewModel<AmplitudeModulationEnum?> ami)
                    {
                        ami.IsSelected = true;
                        // Enum.Parse cannot fail here, as the id has just matched a segment's enum
                        // member name.
                        _AmplitudeModulation = (AmplitudeModulationEnum)Enum.Parse(typeof(AmplitudeModulationEnum), fvAM.FeatureValueId);
                    }
                    else
                    {
                        _Logger.Log(string.Format("TSGModule.RefreshCurrentProgramFeatures.TsgModulationAmplitude FeatureValueId: {0} not found", fvAM.FeatureValueId), Category.Warn);
                    }
                    RaisePropertyChanged(nameof(AmplitudeModulation));
                    RaisePropertyChanged(nameof(AMGroupSegments));
                }
            }
        }

        /// <summary>
        /// Rebuilds the sound list from the six recognised value ids, sets the nature toggle and
        /// publishes its state, then reapplies the current selection. Unsupported products are
        /// forced to Off with a forced write. Returns true when the feature exists as a Feature.
        /// </summary>
        private async Task<bool> RefreshNaturalSounds()
        {
            Feature nsf = null;
            if (Features?.Any(x => x.FeatureID == FeatureIDs.TSGNaturalSound) == true)
            {
                nsf = Features.Single(x => x.FeatureID == FeatureIDs.TSGNaturalSound) as Feature;
                if (nsf != null)
                {
                    NaturalSoundsCollection = new ObservableCollection<NaturalSound>();
                    // All items from one build share a single group string from
                    // ControlUtility.RandomString.
                    var group = ControlUtility.RandomString();

                    foreach (var fv in nsf.FeatureValues)
                    {
                        switch (fv.FeatureValueId)
                        {
                            case FeatureNames.OceanWaves:
                                NaturalSoundsCollection.Add(new NaturalSound(fv.FeatureValueId, GetString(StringIDs.Ocean), Geometries.TinnitusOcean, group, _Logger));
                                break;
                            case FeatureNames.OceanSurf:
                                NaturalSoundsCollection.Add(new NaturalSound(fv.FeatureValueId, GetString(StringIDs.BeachSurf), Geometries.TinnitusBeachSurf, group, _Logger));
                                break;
                            case FeatureNames.Brook:
                                NaturalSoundsCollection.Add(new NaturalSound(fv.FeatureValueId, GetString(StringIDs.WaterCreek), Geometries.TinnitusWatercreek, group, _Logger));
                                break;
                            case FeatureNames.BeachWavesOnRock:
                                NaturalSoundsCollection.Add(new NaturalSound(fv.FeatureValueId, GetString(StringIDs.BreakingWaves), Geometries.TinnitusBreakingWaves, group, _Logger));
                                break;
                            case FeatureNames.IdyllicBeach:
                                NaturalSoundsCollection.Add(new NaturalSound(fv.FeatureValueId, GetString(StringIDs.CalmingWaves), Geometries.TinnitusCalmingWaves, group, _Logger));
                                break;
                            case FeatureNames.OceanWavesOnShore:
                                NaturalSoundsCollection.Add(new NaturalSound(fv.FeatureValueId, GetString(StringIDs.Shoreline), Geometries.TinnitusShoreline, group, _Logger));
                                break;
                            default:
                                break;
                        }
                    }
                    RaisePropertyChanged(nameof(NaturalSoundsCollection));

                    // Stays Off for unsupported products, so the toggle shows off and the
                    // selection below resolves to Off.
                    string currentFV = FeatureValueIDs.OffValue;
                    var fittingAPIhandler = EarSide == XPlatform.Common.EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
                    if (fittingAPIhandler.ProductStore.IsTSGNatualSoundsSupported)
                    {
                        currentFV = nsf.CurrentFeatureValue;
                    }
                    else if (((IFeatureValue)nsf.FeatureValue).FeatureValueId != FeatureValueIDs.OffValue)
                    {
                        // Single requires exactly one Off value in the feature and throws
                        // otherwise, which is caught by the caller's handler.
                        var fv = nsf.FeatureValues?.Single(x => x.FeatureValueId == FeatureValueIDs.OffValue);
                        await UpdateFeatureOnProgram(FeatureIDs.TSGNaturalSound, fv, true);
                    }

                    // Set through the backing field; the property change is raised on the next
                    // line.
                    _NatureToggleSwitch.IsChecked = (currentFV != FeatureValueIDs.OffValue);
                    RaisePropertyChanged(nameof(NatureToggleSwitch));

                    _EventAggregator.GetEvent<TSGNaturalSoundsEnabledEvent>().Publish(new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, bool>(EarSide, !(_NatureToggleSwitch.IsChecked)));

                    // When the current value equals the stored selection, the setter only
                    // refreshes checkmarks and writes nothing.
                    NaturalSoundSelection = currentFV;
                    RaisePropertyChanged(nameof(NaturalSoundSelection));
                }
            }
            return nsf != null;
        }

        /// <summary>
        /// Every feature whose id is not one of the TSG ids listed below becomes a StandardFeature
        /// added to StandardFeatureCollection. The foreach casts each item to Feature, so another
        /// IFeature implementation throws InvalidCastException.
        /// </summary>
        private void DiscoverExtraFeatures()
        {
            foreach (Feature f in Features)
            {
                switch (f?.FeatureID)
                {
                    case FeatureIDs.TsgAmplitudeModulationSync:
                        break;
                    case FeatureIDs.TsgEnabled:
                        break;
                    case FeatureIDs.TsgProfile:
                        break;
                    case FeatureIDs.TsgHigh:
                        break;
                    case FeatureIDs.TSGHighCutNS:
                        break;
                    case FeatureIDs.TsgNoiseLevel:
                        break;
                    case FeatureIDs.TsgMicEnabled:
                        break;
                    case FeatureIDs.TsgLow:
                        break;
                    case FeatureIDs.TSGLowCutNS:
                        break;
                    case FeatureIDs.TSGMidCutNS:
                        break;
                    case FeatureIDs.TSGNaturalSound:
                        break;
                    case FeatureIDs.TsgMaxVolumeDecrease:
                        break;
                    case FeatureIDs.TsgMaxVolumeIncrease:
                        break;
                    case FeatureIDs.TsgModulationAmplitude:
                        break;
                    case FeatureIDs.TsgModulationSpeed:
                        break;
                    case FeatureIDs.TsgNaturalSoundSync:
                        break;
                    case FeatureIDs.TsgOutputCurve:
                        break;
                    case FeatureIDs.TsgSync:
                        break;
                    case FeatureIDs.TsgVolumeControl:
                        break;
                    default:
                        StandardFeatureCollection.Add(new StandardFeature(EarSide, f, _FittingApiFeaturesHandler, _SessionHandler, StringService, _Logger, _ControlsExtendedFactory));
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the level from the program, then on Dooku-capable sessions with a positive level
        /// checks the toggle when TsgEnabled is true and zeroes the level when the toggle is still
        /// off. Example: level 40 with TSG disabled becomes 0, which then disables TSG through
        /// ProcessZeroNoise.
        /// </summary>
        private void ProcessNoiseLevel(bool bIgnoreInit = false)
        {
            double noiseLevel = Convert.ToDouble(GetValueFromFeature(FeatureIDs.TsgNoiseLevel, bIgnoreInit));
            if (_SessionHandler.SupportsDooku1OrNewer && noiseLevel > 0)
            {
                var tsgEnabledFeature = Features.Where(ft => ft.FeatureID == FeatureIDs.TsgEnabled)?.FirstOrDefault();
                // The feature value is unboxed as bool, so it must be a non-null boxed bool.
                if (tsgEnabledFeature != null && (bool)tsgEnabledFeature.FeatureValue == true)
                {
                    TsgEnabledToggleSwitch.IsChecked = true;
                }
                if (TsgEnabledToggleSwitch.IsChecked == false)
                {
                    // Non-zero to zero causes the enable to be turned off
                    noiseLevel = 0;
                }
            }
            // Goes through the full setter path, including validation against the cuts loaded
            // earlier in the refresh.
            this.TsgNoiseLevelVolume = noiseLevel;
        }

        /// <summary>
        /// Loads the sync flag into the backing field only: true only when ear-to-ear is enabled,
        /// the product is wireless and TsgSync exists with a true value; no program write happens.
        /// </summary>
        private void UpdateEarSyncStatus()
        {
            // Update EarSync Features
            if (_SessionHandler.IsEarToEarEnabled && IsWireless)
            {
                if (Features.Any(x => x.FeatureID == FeatureIDs.TsgSync))
                {
                    // The current field value is the fallback when the feature is not a bool type
                    // or the lookup throws.
                    _AreEarsSynchronized = GetBoolValueFromFeature(FeatureIDs.TsgSync, _AreEarsSynchronized, false);
                }
                else
                    _AreEarsSynchronized = false;
            }
            else
                _AreEarsSynchronized = false;
            _Logger.Log(string.Format("TSG.EarSideViewModel.UpdateEarSyncStatus: {0} AreEarsSynchronized: {1}", this.EarSide, _AreEarsSynchronized), Category.Debug);
        }

        /// <summary>
        /// Maps the program's TsgLow value onto the matching entry of the max-range list by id; a
        /// missing entry is logged and leaves the selection as is. A 0 returned for a missing
        /// feature is not a FeatureValue, so nothing happens.
        /// </summary>
        private void RefreshTsgLow()
        {
            if (GetValueFromFeature(FeatureIDs.TsgLow, false) is FeatureValue fvTsgLow)
            {
                IFeatureValue rmax = RangeMaxOptions.FeatureValues.FirstOrDefault(x => x.FeatureValueId == fvTsgLow.FeatureValueId);
                if (rmax != null)
                    RangeMaxOptions.SelectedFeatureValue = rmax;
                else
                {
                    _Logger.Log(string.Format("TSGModule.RefreshCurrentProgramFeatures.RangeMax FeatureValueId: {0} not found", fvTsgLow.FeatureValueId), Category.Warn);
                }
            }
        }

        /// <summary>
        /// Same as RefreshTsgLow, mapping TsgHigh onto the min-range list.
        /// </summary>
        private void RefreshTsgHigh()
        {
            if (GetValueFromFeature(FeatureIDs.TsgHigh, false) is FeatureValue fvTsgHigh)
            {
                IFeatureValue rmin = RangeMinOptions.FeatureValues.FirstOrDefault(x => x.FeatureValueId == fvTsgHigh.FeatureValueId);
                if (rmin != null)
                    RangeMinOptions.SelectedFeatureValue = rmin;
                else
                {
                    _Logger.Log(string.Format("TSGModule.RefreshCurrentProgramFeatures.RangeMin FeatureValueId: {0} not found", fvTsgHigh.FeatureValueId), Category.Warn);
                }
            }
        }

        /// <summary>
        /// Same mapping for modulation speed; ModulationSpeedOptions must exist whenever the
        /// feature holds a FeatureValue.
        /// </summary>
        private void RefreshTsgModulationSpeed()
        {
            if (GetValueFromFeature(FeatureIDs.TsgModulationSpeed, false) is FeatureValue fvModulationSpeed)
            {
                IFeatureValue ms = ModulationSpeedOptions.FeatureValues.FirstOrDefault(x => x.FeatureValueId == fvModulationSpeed.FeatureValueId);
                if (ms != null)
                    ModulationSpeedOptions.SelectedFeatureValue = ms;
                else
                {
                    _Logger.Log(string.Format("TSGModule.RefreshCurrentProgramFeatures.ModulationSpeed FeatureValueId: {0} not found", fvModulationSpeed.FeatureValueId), Category.Warn);
                }
            }
        }

        /// <summary>
        /// Reads the mic state (the current toggle state is the fallback), then applies the
        /// volume-control lock, which also writes the mic feature.
        /// </summary>
        private async Task RefreshTsgMicEnabled(bool bIgnoreInit = false)
        {
            TsgMicToggleSwitch.IsChecked = (GetBoolValueFromFeature(FeatureIDs.TsgMicEnabled, _TsgMicToggleSwitch.IsChecked, bIgnoreInit));
            if (VolumeControlOptions != null)
            {
                await EnableTsgMicBasedOnVolumeControl(VolumeControlOptions.SelectedFeatureValue as FeatureValue);
            }
        }

        /// <summary>
        /// Without a combo, steering comes from VolControlVM. With one, Off is selected when
        /// nothing is selected or defaults are requested, but a program value found in the list
        /// then replaces it, so Off sticks only when the program's value is unlisted.
        /// </summary>
        private void RefreshTsgVolumeControl(bool bSetDefaults)
        {
            if (VolumeControlOptions == null)
            {
                RefreshDookuSteering();
                return;
            }
            if ((VolumeControlOptions.SelectedFeatureValue == null) || bSetDefaults)
            {
                VolumeControlOptions.SelectedFeatureValue = VolumeControlOptions.FeatureValues.FirstOrDefault(x => x.FeatureValueId == FeatureValueIDs.TsgSteeringOff);
            }
            if (GetValueFromFeature(FeatureIDs.TsgVolumeControl, false) is FeatureValue fvVolumeControl)
            {
                IFeatureValue vc = VolumeControlOptions.FeatureValues.FirstOrDefault(x => x.FeatureValueId == fvVolumeControl.FeatureValueId);
                if (vc != null)
                    VolumeControlOptions.SelectedFeatureValue = vc;
                else
                {
                    _Logger.Log(string.Format("TSGModule.RefreshCurrentProgramFeatures.VolumeControl FeatureValueId: {0} not found", fvVolumeControl.FeatureValueId), Category.Warn);
                }
            }
        }

        /// <summary>
        /// Reads TsgEnvSteering straight from the handler rather than the mirror; a missing value
        /// becomes false. Setting IsVolPlusEnv can fire OnVolumeControlTypeChanged.
        /// </summary>
        private void RefreshDookuSteering()
        {
            if (VolControlVM == null)
            {
                _Logger.Log("***  VolControlVM is NULL in RefreshDookuSteering", Category.Warn);
                return;
            }
            object fvTSGEnvSteering = _FittingApiFeaturesHandler.GetCurrentProgramFeatureValue(this.EarSide, FeatureIDs.TsgEnvSteering);
            if (fvTSGEnvSteering == null)
            {
                _Logger.Log("***  Feature \"FeatureIDs.TsgEnvSteering\" is NULL in RefreshDookuSteering", Category.Warn);
            }
            VolControlVM.IsVolPlusEnv = fvTSGEnvSteering != null && (bool)fvTSGEnvSteering;
            _Logger.Log("***  VolControlVM.IsVolPlusEnv = " + (VolControlVM.IsVolPlusEnv ? "TRUE" : "FALSE") + " in RefreshDookuSteering", Category.Warn);
        }

        /// <summary>
        /// Sets the toggle from the handler's enabled state. On Dooku-capable sessions outside a
        /// device read, a disabled TSG zeroes the level and disables the balance; an enabled TSG
        /// reloads the level and writes it back.
        /// </summary>
        private async Task RefreshTsgEnabled(bool bIgnoreInit = false)
        {

            TsgEnabledToggleSwitch.IsChecked = (_FittingApiFeaturesHandler.IsTsgEnabled(EarSide, -1));

            if (_SessionHandler.SupportsDooku1OrNewer && !TsgEnabledToggleSwitch.IsChecked && _SessionHandler.IsReadingDevice == false)
            {
                TsgNoiseLevelVolume = 0;
                if (this.MicBalance != null)
                {
                    this.MicBalance.IsEnabled = false;
                }
            }

            if (TsgEnabledToggleSwitch.IsChecked)
            {
                // The cast unboxes, so the value returned must be a boxed short; the boxed int 0
                // returned for a missing feature or before initialization does not satisfy this.
                var noiseLevelRaw = (short)GetValueFromFeature(FeatureIDs.TsgNoiseLevel, bIgnoreInit);
                var noiseLevel = (double)noiseLevelRaw;
                TsgNoiseLevelVolume = noiseLevel;
                await UpdateFeatureOnProgram(FeatureIDs.TsgNoiseLevel, noiseLevel);
            }
        }

        /// <summary>
        /// Creates a new balance wrapper on each refresh from the balance and remote-mute features,
        /// wires its events, and derives the enabled state and the mic state from it; the mute
        /// feature may be absent and is passed as a null entry.
        /// </summary>
        private void RefreshTSGBalance()
        {
            IFeature featureTsgBalance = Features.Find(delegate (IFeature ft) { return ft.FeatureID == FeatureIDs.TSGBalance; });
            IFeature featureTsgMute = Features.Find(delegate (IFeature ft) { return ft.FeatureID == FeatureIDs.TSGRemoteMute; });
            MicBalance = featureTsgBalance != null ? new SingleSideAccessoriesFeature(EarSide, new List<IFeature>() { featureTsgBalance }, new List<IFeature>() { featureTsgMute }, _FittingApiFeaturesHandler, _Logger, StringService, _SessionHandler) : null;
            DisplayMicBalance = featureTsgBalance != null;
            if (MicBalance != null)
            {
                MicBalance.IsEnabled = IsMicBalanceEnabled = (TsgEnabledToggleSwitch.IsChecked && !IsEnvironmentVC);
                MicBalance.OnRemoteControlMuteFeatureChanged += MicBalance_MuteFeatureChanged;
                MicBalance.OnFeatureIndexChanged += MicBalance_OnFeatureIndexChanged;
                // The mic counts as on when the index lies within the label range. Example: with 3
                // labels, indexes 0 to 2 give true and 3 gives false; a change writes the mic
                // feature through TsgMicOn.
                TsgMicOn = MicBalance.FeatureValueIndex <= MicBalance.LabelTexts.Count - 1;
            }
        }

        /// <summary>
        /// Announces the new balance index as a string when ears are synchronized.
        /// </summary>
        private void MicBalance_OnFeatureIndexChanged(SingleSideAccessoriesFeature sender, EarSide side, int newIndex)
        {
            if (AreEarsSynchronized)
            {
                this.OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TSGBalance, this.MicBalance.FeatureValueIndex.ToString()));
            }
        }

        /// <summary>
        /// A muted remote control turns the mic off, and unmuting turns it on, through the TsgMicOn
        /// setter and its write.
        /// </summary>
        private void MicBalance_MuteFeatureChanged(IFeature sender, EarSide side, bool value)
        {
            TsgMicOn = !value;
        }

        /// <summary>
        /// Returns false, not the fallback, when there is no handler or before initialization
        /// without bIgnoreInit. A bool-typed feature returns its value, with null read as false;
        /// any other case, or an exception, returns origValue.
        /// </summary>
        private bool GetBoolValueFromFeature(string featureid, bool origValue, bool bIgnoreInit = false)
        {
            try
            {
                if (_FittingApiFeaturesHandler == null)
                {
                    return false;
                }
                if (!IsInitialized && !bIgnoreInit)
                    return false;

                if (Features?.Any(x => x.FeatureID == featureid) == true)
                {
                    var ft = Features.Single(x => x.FeatureID == featureid) as Feature;
                    if (ft != null && ft.DataType == XPlatform.Common.FeatureDataType.Bool)
                    {
                        return ft.FeatureValue != null && (bool)ft.FeatureValue;
                    }
                }
            }
            catch (Exception)
            {
                _Logger.Log(string.Format("TSG.EarSideViewModel: Program Feature is not available: {0}", featureid), Category.Warn);
            }

            return origValue;
        }

        /// <summary>
        /// Returns the raw feature value for the listed data types. A null value falls back to the
        /// default converted to short, or null when there is no default. Not initialized, no
        /// handler, missing feature, other types or exceptions give a boxed int 0, so callers
        /// convert rather than cast.
        /// </summary>
        private object GetValueFromFeature(string featureid, bool bIgnoreInit = false)
        {
            try
            {
                if ((!IsInitialized && !bIgnoreInit) || (_FittingApiFeaturesHandler == null))
                {
                    return 0;
                }

                var ft = Features?.FirstOrDefault(x => x.FeatureID == featureid) as Feature;
                if (ft != null)
                {
                    if (ft.DataType == XPlatform.Common.FeatureDataType.EnumerationList ||
                        ft.DataType == XPlatform.Common.FeatureDataType.Short ||
                        ft.DataType == XPlatform.Common.FeatureDataType.Single ||
                        ft.DataType == XPlatform.Common.FeatureDataType.FeatureValue ||
                        ft.DataType == XPlatform.Common.FeatureDataType.Bool)
                    {
                        if (ft.FeatureValue == null)
                        {
                            _Logger.Log(string.Format("TSG.EarSideViewModel.GetValueFromFeature: {0} Feature.FeatureValue is null", featureid), Category.Info);
                            if (ft.DefaultFeatureValue != null)
                            {
                                return Convert.ToInt16(ft.DefaultFeatureValue);
                            }
                            return null;
                        }
                        return ft.FeatureValue;
                    }
                }
                if (ft == null)
                {
                    _Logger.Log(string.Format("TSG.EarSideViewModel.GetValueFromFeature - Feature: '{0}' not found in program", featureid), Category.Warn);
                }
            }
            catch (Exception err)
            {
                _Logger.Log(err.Message, Category.Exception);
            }

            return 0;
        }

        /// <summary>
        /// Raises TsgEarSideCanSyncEvent with the given side; no subscribers means no effect.
        /// </summary>
        internal void OnTsgEarSideCanSyncEvent(EarSide es)
        {
            TsgEarSideCanSyncEvent?.Invoke(es);
        }

        /// <summary>
        /// Raises TsgEarSideSyncEvent; the setters call it only while AreEarsSynchronized is true.
        /// </summary>
        protected void OnTsgEarSideSyncEvent(SyncEventArgs args)
        {
            TsgEarSideSyncEvent?.Invoke(args);
        }

        /// <summary>
        /// Re-entrancy flag for InvokeTsgOnMicOff, cleared in finally.
        /// </summary>
        private volatile bool _bTsgMicProcessing = false;

        /// <summary>
        /// Tells the handler the mic is off while TSG is on (true only for TSG on and mic off).
        /// Skipped before Initialize and during a refresh, then re-raises IsMicBalanceEnabled.
        /// </summary>
        private void InvokeTsgOnMicOff()
        {
            if (_bTsgMicProcessing)
                return;
            _bTsgMicProcessing = true;
            try
            {
                if (IsInitialized && !_IsRefreshing)
                {
                    _FittingApiFeaturesHandler.HandleTSGOnMicOff(
                        EarSide,
                        TsgEnabledToggleSwitch.IsChecked == true && TsgMicToggleSwitch.IsChecked == false
                    );
                    RaisePropertyChanged(nameof(this.IsMicBalanceEnabled));
                }
            }
            finally
            {
                _bTsgMicProcessing = false;
            }
        }

        /// <summary>
        /// A new min range re-filters the max-range list, re-matches the profile and synchronizes
        /// the device.
        /// </summary>
        private void OnRangeMinChanged(SingleSideComboFeature sender, EarSide es, object newValue)
        {
            ConfigureMinMaxRangeFeatures(newValue, RangeMaxOptions);
            TsgProfileCheck();
            _SessionHandler.SynchronizeWithDevice().Await();
        }

        /// <summary>
        /// A new max range re-filters the min-range list, then runs the same profile check and
        /// sync.
        /// </summary>
        private void OnRangeMaxChanged(SingleSideComboFeature sender, EarSide es, object newValue)
        {
            ConfigureMinMaxRangeFeatures(newValue, RangeMinOptions);
            TsgProfileCheck();
            _SessionHandler.SynchronizeWithDevice().Await();
        }

        /// <summary>
        /// Restores the target list from the mirror, removes the 8000 Hz value again for TsgLow on
        /// restricted products, then removes the value that would duplicate the new end. Example:
        /// min set to Off removes the first max value whose id contains Off. Non-FeatureValue or
        /// null inputs return early; exceptions are logged.
        /// </summary>
        private void ConfigureMinMaxRangeFeatures(object newValue, SingleSideComboFeature targetRange)
        {
            try
            {
                if (newValue == null || targetRange == null)
                {
                    return;
                }
                var newFV = newValue as FeatureValue;

                if (newFV == null)
                {
                    return;
                }
                Feature f;
                // The mirror feature is chosen by the target's own id, so each list is restored
                // from its own feature.
                if (targetRange.FeatureID == FeatureIDs.TsgHigh)
                {
                    f = Features?.FirstOrDefault(x => x.FeatureID == FeatureIDs.TsgHigh) as Feature;
                }
                else
                {
                    f = Features?.FirstOrDefault(x => x.FeatureID == FeatureIDs.TsgLow) as Feature;
                }
                if (f != null)
                {
                    // Replaces the collection object, so any removal from a previous change is
                    // undone before the new one is applied.
                    targetRange.FeatureValues = new ObservableCollection<FeatureValue>(f.FeatureValues);
                    if (targetRange.FeatureID == FeatureIDs.TsgLow)
                    {
                        var product = EarSide == XPlatform.Common.EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
                        var isCICFamily = _SessionHandler.IsCICWireless(product.ProductStore);
                        if (product.ProductStore.HasFrequencySet(FrequencySet.Basic) || isCICFamily)
                            RemoveExtendedFrequence(targetRange);
                    }
                }

                if (newFV.FeatureValueId == FeatureValueIDs.OffValue)
                {
                    var removeItem = targetRange.FeatureValues.FirstOrDefault(x => x.FeatureValueId.Contains(FeatureValueIDs.OffValue));

                    if (removeItem != null)
                    {
                        targetRange.FeatureValues.Remove(removeItem);
                    }
                }
                else if (newFV.FeatureValueId == Frequency.F2000Hz.ToString())
                {
                    var removeItem = targetRange.FeatureValues.FirstOrDefault(
                        x => x.FeatureValueId.Contains(Frequency.F2000Hz.ToString()));

                    if (removeItem != null)
                    {
                        targetRange.FeatureValues.Remove(removeItem);
                    }
                }

                RaisePropertyChanged(nameof(this.RangeMinOptions));
                RaisePropertyChanged(nameof(this.RangeMaxOptions));
            }
            catch (Exception err)
            {
                _Logger.Log(err.Message, Category.Exception);
            }
        }

        /// <summary>
        /// An environmental value forces the mic on, locks the mic toggle, resets the balance to
        /// default+1 and disables it. Otherwise the mic toggle is unlocked and the balance follows
        /// the TSG state. A null value returns before any change.
        /// </summary>
        private async Task EnableTsgMicBasedOnVolumeControl(IFeatureValue fv)
        {
            if (fv == null)
            {
                return;
            }
            // RatatoskID is read without a null check, so the value must carry one.
            if (fv.RatatoskID.ToUpper().Contains("ENV"))
            {
                TsgMicToggleSwitch.IsChecked = true;
                TsgMicToggleSwitch.IsEnabled = false;
                if (MicBalance != null)
                {
                    MicBalance.FeatureValueIndex = MicBalance.DefaultValueIndex + 1;
                    MicBalance.IsEnabled = false;
                }
            }
            else
            {
                TsgMicToggleSwitch.IsEnabled = true;
                if (MicBalance != null)
                {
                    MicBalance.IsEnabled = (TsgEnabledToggleSwitch.IsChecked && !IsEnvironmentVC);
                }
            }
            if (MicBalance != null)
            {
                IsMicBalanceEnabled = MicBalance.IsEnabled;
            }
            // Writes the resulting mic state through OnTsgMicChanged, so a forced mic-on reaches
            // the program.
            await OnTsgMicChanged(TsgMicToggleSwitch);
        }

        /// <summary>
        /// Applies the same mic and balance locking as EnableTsgMicBasedOnVolumeControl when
        /// IsVolPlusEnv changes, but writes no mic feature; only the device sync runs. Other
        /// property names are ignored.
        /// </summary>
        private async void OnVolumeControlTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VolControlVM.IsVolPlusEnv))
            {
                if (VolControlVM.IsVolPlusEnv)
                {
                    TsgMicToggleSwitch.IsChecked = true;
                    TsgMicToggleSwitch.IsEnabled = false;
                    if (MicBalance != null)
                    {
                        MicBalance.FeatureValueIndex = MicBalance.DefaultValueIndex + 1;
                        MicBalance.IsEnabled = false;
                    }
                }
                else
                {
                    TsgMicToggleSwitch.IsEnabled = true;
                    if (MicBalance != null)
                    {
                        MicBalance.IsEnabled = (TsgEnabledToggleSwitch.IsChecked && !IsEnvironmentVC);
                    }
                }
                if (MicBalance != null)
                {
                    IsMicBalanceEnabled = MicBalance.IsEnabled;
                }
                // The sync event carries the flag as its string form, "True" or "False".
                if (AreEarsSynchronized)
                {
                    this.OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TsgEnvSteering, VolControlVM.IsVolPlusEnv.ToString()));
                }
                await _SessionHandler.SynchronizeWithDevice();
            }
        }

        /// <summary>
        /// The new value is cast to FeatureValue, so another type throws; null passes through and
        /// the mic update returns early. Sync and device synchronization run after the mic handling
        /// completes.
        /// </summary>
        private void OnVolumeControlOptionsChanged(SingleSideComboFeature sender, EarSide es, object newValue)
        {
            var selectedFV = (FeatureValue)newValue;
            EnableTsgMicBasedOnVolumeControl(selectedFV).Await(() =>
            {
                if (AreEarsSynchronized)
                {
                    this.OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TsgVolumeControl, selectedFV?.FeatureValueId));
                }
                _SessionHandler.SynchronizeWithDevice().Await();
            });
        }

        /// <summary>
        /// Nothing is written here; this handler only announces the change when ears are
        /// synchronized and synchronizes the device.
        /// </summary>
        private void OnModulationSpeedOptionsChanged(SingleSideComboFeature sender, EarSide es, object newValue)
        {
            var selectedFV = (FeatureValue)newValue;
            if (AreEarsSynchronized)
            {
                this.OnTsgEarSideSyncEvent(new SyncEventArgs(this.EarSide, FeatureIDs.TsgModulationSpeed, selectedFV?.FeatureValueId));
            }
            _SessionHandler.SynchronizeWithDevice().Await();
        }

        /// <summary>
        /// Choosing a preset sets its noise level through the full setter path and selects the
        /// preset's min and max ranges by enum name. Custom and unknown ids change nothing; a null
        /// value throws on the id access and is logged.
        /// </summary>
        private void OnTsgProfileChanged(SingleSideComboFeature sender, EarSide es, object newValue)
        {
            try
            {
                var selectedFV = (FeatureValue)newValue;

                // Custom has no stored settings to apply, so selecting it leaves the level and
                // ranges as they are.
                if (selectedFV.FeatureValueId.Equals(FeatureValueIDs.TsgProfile_Custom, StringComparison.Ordinal))
                {
                    return;
                }

                if (TsgProfileDictionary.TryGetValue(selectedFV.FeatureValueId, out TsgProfile newProfile))
                {
                    TsgNoiseLevelVolume = newProfile.NoiseLevel;
                    var rangeMin = RangeMinOptions.FeatureValues.FirstOrDefault(x => x.FeatureValueId == newProfile.RangeMin.ToString());
                    if (rangeMin != null)
                        RangeMinOptions.SelectedFeatureValue = rangeMin;
                    else
                        _Logger.Log(string.Format("TSGModule.OnTsgProfileChanged RangeMin: {0} not found", newProfile.RangeMin), Category.Warn);

                    var rangeMax = RangeMaxOptions.FeatureValues.FirstOrDefault(x => x.FeatureValueId == newProfile.RangeMax.ToString());
                    if (rangeMax != null)
                        RangeMaxOptions.SelectedFeatureValue = rangeMax;
                    else
                        _Logger.Log(string.Format("TSGModule.OnTsgProfileChanged RangeMax: {0} not found", newProfile.RangeMax), Category.Warn);

                    // The level and range properties are raised only after the device sync
                    // completes, so bound views show what the device received.
                    _SessionHandler.SynchronizeWithDevice().Await(() =>
                    {
                        RaisePropertyChanged(nameof(this.TsgNoiseLevelVolume));
                        RaisePropertyChanged(nameof(this.RangeMin));
                        RaisePropertyChanged(nameof(this.RangeMax));
                    }, null, true);
                }
            }
            catch (Exception err)
            {
                _Logger.Log(err.Message, Category.Exception);
            }
        }

        #region InitializeAsync

        /// <summary>
        /// Runs once: registers the StringIDs strings and sets IsInitialized, which unblocks
        /// UpdateFeatureOnProgram and GetValueFromFeature.
        /// </summary>
        public override void Initialize()
        {
            if (this.IsInitialized == false)
            {
                base.Initialize();
                AddStrings(typeof(StringIDs));
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Runs once, in dependency order: toggles and segments first, since the refresh sets them;
        /// then Features, the default level, and the first refresh. The flag is set last so that
        /// refresh counts as the first one. It does not call Initialize itself.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (IsInitializedAsync == false)
            {
                await base.InitializeAsync();

                // Must precede ValidateDefaultNoiseLevel and the refresh, which read and set
                // TsgEnabledToggleSwitch, TsgMicToggleSwitch and NatureToggleSwitch.
                CreateOnOffToggleButtons();

                NatucyveZoCommand = new DelegateCommand<string>(OnNatucyveZoCommand);

                AdvancedNaturalSoundsCommand = new DelegateCommand(OnAdvancedNaturalSounds, CanOpenAdvancedNaturalSounds);

                BuildAmplitudeModulationButtons();

                if (_FittingApiFeaturesHandler != null)
                {
                    Features = await _FittingApiFeaturesHandler.GetCurrentProgramFeatures(EarSide, UICategories.TSG, false);
                    if (Features == null)
                    {
                        _Logger.Log(string.Format("TSG.EarSideViewModel - No Device ({0})", EarSide), Category.Warn);
                    }
                }

                // Sets the level backing field before the refresh reads the program's actual
                // level.
                ValidateDefaultNoiseLevel();

                // Update state from device
                await RefreshCurrentProgramFeatures(false);

                IsInitializedAsync = true;
            }
        }

        #endregion InitializeAsync

        #region Dispose

        /// <summary>
        /// Detaches every handler this class attached to the current timer, wrappers, balance and
        /// volume-control model, then disposes VolControlVM and clears the field.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // The timer exists only if a cut warning was ever requested, hence the null check.
            if (_CannotBeNegativeTimer != null)
                _CannotBeNegativeTimer.Tick -= OnCannotBeNegativeTimerTick;

            if (RangeMinOptions != null)
            {
                RangeMinOptions.OnFeatureValueChanged -= OnRangeMinChanged;
            }
            if (RangeMaxOptions != null)
            {
                RangeMaxOptions.OnFeatureValueChanged -= OnRangeMaxChanged;
            }
            if (VolumeControlOptions != null)
            {
                VolumeControlOptions.OnFeatureValueChanged -= OnVolumeControlOptionsChanged;
            }
            if (ModulationSpeedOptions != null)
            {
                ModulationSpeedOptions.OnFeatureValueChanged -= OnModulationSpeedOptionsChanged;
            }
            if (TsgProfileOptions != null)
            {
                TsgProfileOptions.OnFeatureValueChanged -= OnTsgProfileChanged;
            }
            if (MicBalance != null)
            {
                MicBalance.OnRemoteControlMuteFeatureChanged -= MicBalance_MuteFeatureChanged;
                MicBalance.OnFeatureIndexChanged -= MicBalance_OnFeatureIndexChanged;
            }
            if (VolControlVM != null)
            {
                VolControlVM.PropertyChanged -= OnVolumeControlTypeChanged;
                _VolControlVM.Dispose();
                _VolControlVM = null;
            }
        }

        #endregion Dispose

        #region FindSegment

        /// <summary>
        /// Returns the segment whose Content equals the value, or null when the segments are not
        /// built or no item matches.
        /// </summary>
        private ISegmentedItemViewModel<AmplitudeModulationEnum?> FindSegment(AmplitudeModulationEnum? value)
        {
            return AMGroupSegments?.ItemsSource?.FirstOrDefault(p => ((ISegmentedItemViewModel<AmplitudeModulationEnum?>)p).Content == value)
                as ISegmentedItemViewModel<AmplitudeModulationEnum?>;
        }

        #endregion FindSegment
    }
}
