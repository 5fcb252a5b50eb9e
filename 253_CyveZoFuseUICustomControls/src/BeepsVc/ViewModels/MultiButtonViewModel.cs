/*
 * Presents one ear's programmable hearing-instrument buttons: six button-event features (short and
 * long, up, down and push) plus the volume control, push-button switches and volume range. The
 * constructor resolves services from the factory and subscribes to AllDirty. InitializeFeatures
 * then loads the side's features, keeps the IMultiButtonFeature ones when the product qualifies,
 * and maps them to the six slots by event ID. UpdateGuiState turns those slots into combo-box
 * enabled states, row heights, images and a full property refresh. The Sync and
 * ValidateSinglePushButton methods keep up and down assignments paired, and raise events so
 * outside code can mirror a choice onto the other ear. TakeSnapshot and RevertToSnapshot save and
 * restore feature values and enable flags, and CopyFrom copies settings from the other ear's
 * instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    /// <summary>
    /// Each instance is bound to one ear. Factory, MelodyServices, the string lookup, the
    /// property-change helpers and the AllDirty handler overridden below all come from the base
    /// class.
    /// </summary>
    internal class MultiButtonViewModel : BeepsBaseViewModel
    {
        /// <summary>
        /// Source of the active product for each side, of connection states, and of the
        /// one-side-simulated check used when copying volume ranges.
        /// </summary>
        readonly ISession _Session;

        /// <summary>
        /// For Single Push Button products that has Multi-Button Support flag true, 
        /// we have to handle syncing values a little different.
        /// </summary>
        readonly bool _HasSinglePushButtonWithMultiButtonSupport;

        #region Constructor

        /// <summary>
        /// NO_EARS is rejected because every lookup below is made per ear. Features are not loaded
        /// here, so InitializeFeatures must be called before the six slots hold anything.
        /// </summary>
        public MultiButtonViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices, EarSide side)
            : base(factory, melodyServices)
        {
            if (side == EarSide.NO_EARS)
            {
                throw new ArgumentException("Invalid ear side");
            }

            _Session = factory.GetSession();

            _Side = side;

            _RetrievalService = factory.GetFeatureRetrievalService();
            _FeatureService = factory.GetFeatureService();
            _DeviceOptionsService = factory.GetDeviceOptionsService();
            _ActiveProductService = factory.GetActiveProductService();
            // Removed again in ReleaseManagedResources. Until then the retrieval service's event
            // keeps a reference to this instance.
            _RetrievalService.AllDirty += HandleAllDirty;

            AddStrings(typeof(LocalStringIDs));

            // Computed once here from both ears, so the two ear instances show the same label even
            // when only one ear has the long push-down button.
            LongButtonLabel = GetLongButtonLabel();

            // The command parameter is cast directly, so a parameter of any other type throws
            // InvalidCastException. A null parameter passes through to CopyFrom, which returns at
            // once.
            AddCommand(CommandKeys.Copy, new DelegateCommand(o => CopyFrom((MultiButtonViewModel)o)));

            _Session.ShowSinglePushButtonFeatureValuesBasedOnInstruments();

            // This is for determining if the 'Single Push Button' needs to be synced.
            _HasSinglePushButtonWithMultiButtonSupport = HasSinglePushButtonWithMultiButtonSupport();

            // Not using 'IsLongPushDownButtonAvailable' feature id because Multi-button feature ID is being bound with the View.
            IsLongPushDownButtonAvailable = HasLongPushDownButtonFeature(_Side);
        }

        /// <summary>
        /// Returns string 8576 if either ear qualifies and 5743 otherwise; the IDs are the same
        /// ones declared in LocalStringIDs.
        /// </summary>
        private ObjectName GetLongButtonLabel()
        {
            if (HasLongPushDownButtonFeature(EarSide.RIGHT_EAR) || HasLongPushDownButtonFeature(EarSide.LEFT_EAR))
            {
                return StringService.GetString("8576"); //Long Up/Push or Down
            }

            return StringService.GetString("5743"); //Long
        }

        #endregion

        #region Events

        public event Action<EarSide> VolumeRangeChanged;
        public event Action<EarSide, SinglePushButtonTypes, string> SinglePushButtonChanged;
        public event Action ButtonFunctionChanged;

        #endregion

        /// <summary>
        /// Fetches the product again on every read and stores it in _ActiveProduct. That field
        /// therefore holds whatever the last read returned, and RevertManualControlsSnapshot reads
        /// it directly.
        /// </summary>
        IActiveProduct ActiveProduct
        {
            get
            {
                if (_ActiveProductService.IsNull())
                {
                    throw new Exception(" Active Product Service is not defined");
                }
                _ActiveProduct = _ActiveProductService.Fetch(_Side);

                return _ActiveProduct;
            }
        }

        #region Public Properties

        /// <summary>
        /// The setter only takes effect while no view is stored, so the first view assigned stays
        /// for the life of the instance. LoadImages and GetImageForFeature look up their templates
        /// in this view.
        /// </summary>
        public FrameworkElement View
        {
            get { return _View; }
            set
            {
                if (_View.IsNull())
                {
                    _View = value;
                }
            }
        }

        #region Command Keys

        public static class CommandKeys
        {
            public const string Copy = "Copy";
        }

        #endregion

        #region Multibutton Features

        /// <summary>
        /// Each slot is null when its event ID is absent from the loaded features.
        /// HideNullFeatures, the Hide* flags and the combo-box enabled states all work from that
        /// null state.
        /// </summary>
        public IMultiButtonFeature ShortUp { get; private set; }
        public IMultiButtonFeature LongUp { get; private set; }
        public IMultiButtonFeature ShortDown { get; private set; }
        public IMultiButtonFeature LongDown { get; private set; }
        public IMultiButtonFeature ShortPress { get; private set; }
        public IMultiButtonFeature LongPress { get; private set; }

        #endregion

        #region Image Template Properties

        /// <summary>
        /// Filled by LoadImages. Any slot without a resolvable template falls back to
        /// RestStateImage.
        /// </summary>
        public ControlTemplate ShortUpImage { get; private set; }
        public ControlTemplate LongUpImage { get; private set; }
        public ControlTemplate ShortDownImage { get; private set; }
        public ControlTemplate LongDownImage { get; private set; }
        public ControlTemplate ShortPressImage { get; private set; }
        public ControlTemplate LongPressImage { get; private set; }
        public ControlTemplate RestStateImage { get; set; }
        public ControlTemplate ProductImage { get; set; }

        /// <summary>
        /// ActionImage binds the XAML to the correct image based on current user interaction.
        /// ShortUpImage - ActionImage if a user presses short up
        /// LongUpImage - ActionImage if user presses long up
        /// etc.
        /// If no action is occurring or the action is not valid, it shows the RestStateImage instead.
        /// </summary>
        public ControlTemplate ActionImage
        {
            get { return _ActionImage; }
            // Raises a change notification on every assignment, including one that repeats the
            // current template.
            set
            {
                _ActionImage = value;
                RaisePropertyChanged(() => ActionImage);
            }
        }

        #endregion

        #region Row Height Properties

        /// <summary>
        /// Set once in the constructor for this ear. Copying and snapshots use it to decide whether
        /// the physical button switches are handled alongside the multi-button features.
        /// </summary>
        public bool IsLongPushDownButtonAvailable { get; private set; }

        public double PressRowHeight
        {
            get { return _PressRowHeight; }
            set
            {
                _PressRowHeight = value;
                RaisePropertyChanged(() => PressRowHeight);
            }
        }

        public double UpRowHeight
        {
            get { return _UpRowHeight; }
            set
            {
                _UpRowHeight = value;
                RaisePropertyChanged(() => UpRowHeight);
            }
        }

        public ObjectName LongButtonLabel { get; private set; }

        public double ShortDownRowHeight
        {
            get { return _ShortDownRowHeight; }
            set
            {
                _ShortDownRowHeight = value;
                RaisePropertyChanged(() => ShortDownRowHeight);
            }
        }

        public double LongDownRowHeight
        {
            get { return _LongDownRowHeight; }
            set
            {
                _LongDownRowHeight = value;
                RaisePropertyChanged(() => LongDownRowHeight);
            }
        }

        /// <summary>
        /// Non-zero only when all six slots are null, so the view can show its not-applicable row
        /// in place of the button rows.
        /// </summary>
        public double NALabelRowHeight
        {
            get { return _NALabelRowHeight; }
            set
            {
                _NALabelRowHeight = value;
                RaisePropertyChanged(() => NALabelRowHeight);
            }
        }

        public double ShortHeaderRowHeight
        {
            get { return _ShortHeaderRowHeight; }
            set
            {
                _ShortHeaderRowHeight = value;
                RaisePropertyChanged(() => ShortHeaderRowHeight);
            }
        }

        public double LongHeaderRowHeight
        {
            get { return _LongHeaderRowHeight; }
            set
            {
                _LongHeaderRowHeight = value;
                RaisePropertyChanged(() => LongHeaderRowHeight);
            }
        }

        #endregion        

        #region UI State 

        public ObjectName ProgramSyncWarning
        {
            get { return _ProgramSyncWarning; }
            set
            {
                _ProgramSyncWarning = value;
                RaisePropertyChanged(() => ProgramSyncWarning);
            }
        }

        public ObjectName VolumeSyncWarning
        {
            get { return _VolumeSyncWarning; }
            set
            {
                _VolumeSyncWarning = value;
                RaisePropertyChanged(() => VolumeSyncWarning);
            }
        }

        public Visibility ProgramWarningVisibility
        {
            get { return _ProgramWarningVisibility; }
            set
            {
                _ProgramWarningVisibility = value;
                RaisePropertyChanged(() => ProgramWarningVisibility);
            }
        }

        public Visibility VolumeWarningVisibility
        {
            get { return _VolumeWarningVisibility; }
            set
            {
                _VolumeWarningVisibility = value;
                RaisePropertyChanged(() => VolumeWarningVisibility);
            }
        }

        /// <summary>
        /// Set by HideNullFeatures. It becomes Visible only when a short slot exists together with
        /// ShortDown.
        /// </summary>
        public Visibility UpVisibility
        {
            get { return _UpVisibility; }
            set
            {
                _UpVisibility = value;
                RaisePropertyChanged(() => UpVisibility);
            }
        }

        /// <summary>
        /// Used for NOAH-like products where we only support one Short Press* button
        /// </summary>
        public bool HideShortPress
        {
            // With ReverseUpAndPushWiring set, ShortPress holds the volume-up short event rather
            // than the button event, so this flag follows the slot, not the event ID.
            get { return ShortPress.IsNull(); }
        }

        /// <summary>
        /// Used for NOAH-like products where we only support one Short Push button
        /// </summary>
        public bool HideShortPush
        {
            get { return ShortUp.IsNull(); }
        }

        /// <summary>
        /// Used for NOAH-like products where we only support one Long Press* button
        /// </summary>
        public bool HideLongPress
        {
            get { return LongPress.IsNull(); }
        }

        /// <summary>
        /// Used for NOAH-like products where we only support one Long Push button
        /// </summary>
        public bool HideLongPush
        {
            get { return LongUp.IsNull(); }
        }

        /// <summary>
        /// Queries the active product for this ear each time, and is false when no product is
        /// available.
        /// </summary>
        public bool HasVC
        {
            get { return HasOption(DeviceOptions.VC); }
        }

        public bool HasPushButton
        {
            get { return HasOption(DeviceOptions.PushButton); }
        }

        /// <summary>
        /// The getter reads the live product state rather than a cached field. The setter writes
        /// through EnableDisableFeatures and then notifies, so the value read back is whatever the
        /// product accepted.
        /// </summary>
        public bool IsVcEnabled
        {
            get
            {
                return ActiveProduct != null
                       && ActiveProduct.IsVolumeControlEnabled();
            }
            set
            {
                EnableDisableFeatures(PediatricHIFeatures.VolumeControl, value);
                RaisePropertyChanged(() => IsVcEnabled);
                
            }

        }

        /// <summary>
        /// Besides notifying its own binding, the setter raises ButtonFunctionChanged, because
        /// switching the push button changes what the buttons do.
        /// </summary>
        public bool IsPushButtonEnabled
        {
            get
            {
                return ActiveProduct != null
                       && ActiveProduct.IsPushButtonEnabled();
            }
            set
            {
                EnableDisableFeatures(PediatricHIFeatures.ManualProgramSwitch, value);
                RaisePropertyChanged(() => IsPushButtonEnabled);
                RaiseButtonFunctionChanged();
            }
        }

        public bool HasButtonToPush
        {
            get
            {
                return HasVC || HasPushButton;
            }
        }

        /// <summary>
        /// Recomputed on each read. It is always false while the multi-button toggle features exist
        /// (see CheckManualControlOptions).
        /// </summary>
        public bool HasManualControl
        {
            get
            {
                return CheckManualControlOptions( _Side);
            }
        }


        
        public bool IsLeftLongPushDownButtonAvailable
        {
            get { return HasLongPushDownButtonFeature(EarSide.LEFT_EAR); }
        }

        public bool IsRightLongPushDownButtonAvailable
        {
            get { return HasLongPushDownButtonFeature(EarSide.RIGHT_EAR); }
        }

        /// <summary>
        /// Computed in UpdateComboBoxesEnabledStates. It is true if either ShortUp or ShortPress is
        /// enabled, because both can occupy the short row depending on wiring.
        /// </summary>
        public bool IsShortUpEnabled
        {
            get { return _IsShortUpEnabled; }
            set
            {
                _IsShortUpEnabled = value;
                RaisePropertyChanged(() => IsShortUpEnabled);
            }
        }

        public bool IsLongUpEnabled
        {
            get { return _IsLongUpEnabled; }
            set
            {
                _IsLongUpEnabled = value;
                RaisePropertyChanged(() => IsLongUpEnabled);
            }
        }

        #endregion

        /// <summary>
        /// Re-queries the retrieval service on each read. A null result counts as zero toggle
        /// features.
        /// </summary>
        public bool IsMultibuttonAvailable
        {
            get { return (_RetrievalService.Get(_Side, fea => fea.UICategory == "ToggleButton") ?? Enumerable.Empty<IFeature>()).Count() > 0; }
        }

        #endregion

        #region VolumeRange

        /// <summary>
        /// Returns null when the volume range is not available, so callers such as CopyVolumeRanges
        /// and the snapshot methods test for null.
        /// </summary>
        public VolumeRangeDataViewModel VolumeRange
        {
            get { return LazyLoadVolumeRange(); }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// True only when the side is WLSPBTE and it has exactly one ToggleButton feature. With
        /// zero or two such features the result is false, and a null query result counts as zero.
        /// </summary>
        private bool HasLongPushDownButtonFeature(EarSide side)
        {
            if (_DeviceOptionsService.IsWLSPBTE(side))
            {
                int itemCount = _RetrievalService.Get(side, fea => fea.UICategory == "ToggleButton")?.Count() ?? 0;
                return itemCount == 1;
            }

            return false;
        }

        /// <summary>
        /// Builds the volume range on first use and caches it, even when it is unavailable.
        /// HandleAllDirty clears the cache so the next read builds a fresh one.
        /// </summary>
        VolumeRangeDataViewModel LazyLoadVolumeRange()
        {
            VolumeRangeDataViewModel volumeRange = null;

            if (_VolumeRange.IsNull())
            {
                InitializeVolumeRange();
            }

            if (_VolumeRange.IsAvailable)
            {
                volumeRange = _VolumeRange;
            }

            return volumeRange;
        }

        /// <summary>
        /// The info message and the change subscription are set up only for an available range. An
        /// unavailable range is cached without a handler.
        /// </summary>
        void InitializeVolumeRange()
        {
            _VolumeRange = new VolumeRangeDataViewModel(Factory, _Side, MelodyServices);

            if (_VolumeRange.IsAvailable)
            {
                SetVolumeRangeInfoMessage(_VolumeRange);
                _VolumeRange.VolumeRangeChanged += OnVolumeRangeChanged;
            }
        }

        /// <summary>
        /// Forwards the range's side to VolumeRangeChanged only when both ears are wireless, so a
        /// binaural listener can mirror the change. Otherwise the change stays on this ear.
        /// </summary>
        void OnVolumeRangeChanged(EarSide side)
        {
            if (_DeviceOptionsService.IsWireless(EarSide.RIGHT_EAR) && _DeviceOptionsService.IsWireless(EarSide.LEFT_EAR) && VolumeRangeChanged != null)
            {
                VolumeRangeChanged(side);
            }
        }

        /// <summary>
        /// For a wireless side the message is 7840 when multi-button or manual control exists, and
        /// 7842 otherwise. A non-wireless side leaves InfoMessage unchanged.
        /// </summary>
        private void SetVolumeRangeInfoMessage(VolumeRangeDataViewModel volumeRange)
        {
            if (_DeviceOptionsService.IsWireless(_Side)
                && (IsMultibuttonAvailable || HasManualControl))
            {
                volumeRange.InfoMessage = GetString("7840"); //This Volume Range setting will be applied to VC and Push Button.
            }
            else if(_DeviceOptionsService.IsWireless(_Side))
            {
                volumeRange.InfoMessage = GetString("7842"); //This Volume Range setting will be applied to VC.
            }

        }
        /// <summary>
        /// Returns false whenever multi-button features exist. Otherwise it returns true for a
        /// wireless side or for a side with the VC or push-button option; for example, a wireless
        /// side with neither option gives true.
        /// </summary>
        private bool CheckManualControlOptions(EarSide side)
        {
            bool hasValue = false;
            if (!IsMultibuttonAvailable)
            {
                hasValue = _DeviceOptionsService.IsWireless(side)
                           || HasOption(side, DeviceOptions.VC)
                           || HasOption(side, DeviceOptions.PushButton);
            }
            return hasValue;
        }

        /// <summary>
        /// Per-side lookup through the device options service, unlike the one-argument overload,
        /// which asks this ear's active product.
        /// </summary>
        bool HasOption(EarSide side, DeviceOptions option)
        {
            return _DeviceOptionsService.Exists(side, option);
        }

        #region Setting Up Multibutton

        /// <summary>
        /// Call after construction, and preferably after View is set: LoadImages, reached through
        /// SetFeatures, does nothing without a view.
        /// </summary>
        public void InitializeFeatures()
        {
            IEnumerable<IFeature> features = _RetrievalService.Get(_Side);
            SetFeatures(GetMultiButtonFeatures(features));
        }

        /// <summary>
        /// Returns an empty sequence unless the product has a push button or passes
        /// IsPalpatine2WithMultibutton. An empty sequence makes SetFeatures set all six slots to
        /// null.
        /// </summary>
        IEnumerable<IMultiButtonFeature> GetMultiButtonFeatures(IEnumerable<IFeature> features)
        {
            IEnumerable<IMultiButtonFeature> multiButtonFeatures = Enumerable.Empty<IMultiButtonFeature>();

            if (HasPushButton || IsPalpatine2WithMultibutton(_Side))
            {
                if (features != null && features.OfType<IMultiButtonFeature>() != null)
                {
                    // Materialized once so that the six ID lookups in SetFeatures do not
                    // re-enumerate the source.
                    multiButtonFeatures = features.OfType<IMultiButtonFeature>().ToList();
                }
            }

            return multiButtonFeatures;
        }

        /// <summary>
        /// True only for a wireless product whose AlgoPackage is "P2", "P22" or "PP1" and which
        /// reports multi-button support. A missing session, product or store gives false.
        /// </summary>
        private bool IsPalpatine2WithMultibutton(EarSide side)
        {
            if (_Session != null)
            {
                var ap = _Session.GetActiveProduct(_Side);
                if (ap != null && ap.ProductStore != null && ap.ProductStore.IsWireless)
                {
                    if (ap.ProductStore.AlgoPackage == "P2" || ap.ProductStore.AlgoPackage == "P22" || ap.ProductStore.AlgoPackage == "PP1")
                    {
                        if (ap.HasMultiButtonSupport())
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// IDs are matched case-insensitively. With ReverseUpAndPushWiring the Up slots take the
        /// button event IDs and the Press slots take the volume-up IDs; for example, ShortUp gets
        /// "Os.ButtonShortEvent". A null argument leaves the slots as they were but still refreshes
        /// the GUI state.
        /// </summary>
        public void SetFeatures(IEnumerable<IMultiButtonFeature> features)
        {
            if (features != null)
            {
                ShortUp = GetFeatureById(features, ReverseUpAndPushWiring ? "Os.ButtonShortEvent" : "Os.VolumeUpShortEvent");
                LongUp = GetFeatureById(features, ReverseUpAndPushWiring ? "Os.ButtonLongEvent" : "Os.VolumeUpLongEvent");
                ShortDown = GetFeatureById(features, "Os.VolumeDownShortEvent");
                LongDown = GetFeatureById(features, "Os.VolumeDownLongEvent");
                ShortPress = GetFeatureById(features, ReverseUpAndPushWiring ? "Os.VolumeUpShortEvent" : "Os.ButtonShortEvent");
                LongPress = GetFeatureById(features, ReverseUpAndPushWiring ? "Os.VolumeUpLongEvent" : "Os.ButtonLongEvent");
            }

            UpdateGuiState();
        }

        /// <summary>
        /// A null feature, or one without a resolvable image, shows RestStateImage.
        /// </summary>
        public void ChangeImageTo(IMultiButtonFeature feature)
        {
            ActionImage = GetImageForFeature(feature);
        }

        /// <summary>
        /// Keeps ShortUp and ShortPress paired with a changed short selection. Moving a selection
        /// to VolumeDown sets each valid slot to its VolumeUp value. Moving away from VolumeDown
        /// resets a slot that still holds VolumeUp to None. For example, None to VolumeDown sets
        /// VolumeUp, then VolumeDown to None while the slot still holds VolumeUp sets None.
        /// </summary>
        public void SyncShortUpValue(IFeatureValue newSelection, IFeatureValue oldSelection)
        {
            if (OkToSync(newSelection, oldSelection))
            {
                if (IsValidEnumFeature(ShortUp) || IsValidEnumFeature(ShortPress))
                {
                    if (IsValidEnumFeature(ShortUp))
                    {
                        if (newSelection.RatatoskID == "VolumeDown")
                        {
                            // If the slot has no value with that ID, FirstOrDefault yields null
                            // and that null is assigned.
                            ShortUp.Value = ShortUp.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "VolumeUp");
                        }
                        else if (oldSelection.RatatoskID == "VolumeDown" && ((IFeatureValue)ShortUp.Value).RatatoskID == "VolumeUp")
                        {
                            ShortUp.Value = ShortUp.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "None");
                        }
                    }

                    if (IsValidEnumFeature(ShortPress))
                    {
                        if (newSelection.RatatoskID == "VolumeDown")
                        {
                            ShortPress.Value = ShortPress.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "VolumeUp");
                        }
                        else if (oldSelection.RatatoskID == "VolumeDown" && ((IFeatureValue)ShortPress.Value).RatatoskID == "VolumeUp")
                        {
                            ShortPress.Value = ShortPress.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "None");
                        }
                    }

                    // Raised only when at least one short slot was a valid enum feature. Unchanged
                    // or null selections raise nothing.
                    RaiseButtonFunctionChanged();
                }
            }
        }

        /// <summary>
        /// Mirror of SyncShortUpValue for ShortDown: a selection moving to VolumeUp pairs it with
        /// VolumeDown, and moving away from VolumeUp resets a VolumeDown slot to None.
        /// </summary>
        public void SyncShortDownValue(IFeatureValue newSelection, IFeatureValue oldSelection)
        {
            if (OkToSync(newSelection, oldSelection))
            {
                if (IsValidEnumFeature(ShortDown))
                {
                    if (newSelection.RatatoskID == "VolumeUp")
                    {
                        ShortDown.Value = ShortDown.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "VolumeDown");
                    }
                    else if (oldSelection.RatatoskID == "VolumeUp" && ((IFeatureValue)ShortDown.Value).RatatoskID == "VolumeDown")
                    {
                        ShortDown.Value = ShortDown.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "None");
                    }
                }
            }

            // These two calls run even when OkToSync rejects the change, so every call can notify
            // the other ear and listeners.
            ValidateSinglePushButton(SinglePushButtonTypes.Short);
            RaiseButtonFunctionChanged();
        }

        /// <summary>
        /// Same pairing rule as SyncShortUpValue, applied to LongUp and LongPress.
        /// </summary>
        public void SyncLongUpValue(IFeatureValue newSelection, IFeatureValue oldSelection)
        {
            if (OkToSync(newSelection, oldSelection))
            {
                if (IsValidEnumFeature(LongUp) || IsValidEnumFeature(LongPress))
                {
                    if (IsValidEnumFeature(LongUp))
                    {
                        if (newSelection.RatatoskID == "VolumeDown")
                        {
                            LongUp.Value = LongUp.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "VolumeUp");
                        }
                        else if (oldSelection.RatatoskID == "VolumeDown" && ((IFeatureValue)LongUp.Value).RatatoskID == "VolumeUp")
                        {
                            LongUp.Value = LongUp.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "None");
                        }
                    }

                    if (IsValidEnumFeature(LongPress))
                    {
                        if (newSelection.RatatoskID == "VolumeDown")
                        {
                            LongPress.Value = LongPress.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "VolumeUp");
                        }
                        else if (oldSelection.RatatoskID == "VolumeDown" && ((IFeatureValue)LongPress.Value).RatatoskID == "VolumeUp")
                        {
                            LongPress.Value = LongPress.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "None");
                        }
                    }

                    RaiseButtonFunctionChanged();
                }   
            }
        }

        /// <summary>
        /// Same pairing rule as SyncShortDownValue, applied to LongDown, followed by the long
        /// single-push-button check.
        /// </summary>
        public void SyncLongDownValue(IFeatureValue newSelection, IFeatureValue oldSelection)
        {
            if (OkToSync(newSelection, oldSelection))
            {
                if (IsValidEnumFeature(LongDown))
                {
                    if (newSelection.RatatoskID == "VolumeUp")
                    {
                        LongDown.Value = LongDown.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "VolumeDown");
                    }
                    else if (oldSelection.RatatoskID == "VolumeUp" && ((IFeatureValue)LongDown.Value).RatatoskID == "VolumeDown")
                    {
                        LongDown.Value = LongDown.Values.Values.FirstOrDefault(fv => fv.RatatoskID == "None");
                    }
                }
            }

            ValidateSinglePushButton(SinglePushButtonTypes.Long);
            RaiseButtonFunctionChanged();
        }

        protected override void HandleAllDirty(EarSide side)
        {
            // To avoid issues during "Smart Sync" reset the volumerange.
            _VolumeRange = null;

            // Clearing the field first means the next VolumeRange read rebuilds it from the
            // refreshed features.
            base.HandleAllDirty(side);
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// The third argument is false once _bRevert is set, which distinguishes writes made while
        /// restoring a snapshot.
        /// </summary>
        void EnableDisableFeatures(PediatricHIFeatures feature, bool value)
        {
            ActiveProduct.EnableOrDisableHearingInstrumentControls(feature, value, !_bRevert);
        }

        /// <summary>
        /// False when no active product is available for this ear.
        /// </summary>
        private bool HasOption(DeviceOptions option)
        {
            bool hasOption = false;
            if (ActiveProduct != null)
            {
                hasOption = ActiveProduct.HasDeviceOption(option);
            }

            return hasOption;
        }

        private void UpdateGuiState()
        {
            //has to be called before HideNullFeatures
            UpdateComboBoxesEnabledStates();

            // Zeroes the row heights and reopens only the rows whose slots exist. Images and the
            // full property refresh follow so the bindings see the final state.
            HideNullFeatures();
            LoadImages();
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Accepts a feature only when it and its Values exist and every value in it is non-null. A
        /// feature with an empty Values collection counts as valid.
        /// </summary>
        private bool IsValidEnumFeature(IFeature feature)
        {
            bool isValidFeature = feature != null && feature.Values != null;
            if (isValidFeature)
            {
                foreach (IFeatureValue value in feature.Values.Values)
                {
                    isValidFeature &= value != null;
                }
            }
            return isValidFeature;
        }

        /// <summary>
        /// Rejects null selections and unchanged IDs, so re-selecting the same value (None to None,
        /// for example) never triggers pairing.
        /// </summary>
        private static bool OkToSync(IFeatureValue newSelection, IFeatureValue oldSelection)
        {
            if (newSelection == null || oldSelection == null)
            {
                return false;
            }

            if (newSelection.RatatoskID == oldSelection.RatatoskID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares lower-cased IDs and returns the first match, or null when there is none.
        /// </summary>
        private static IMultiButtonFeature GetFeatureById(IEnumerable<IMultiButtonFeature> features, string id)
        {
            return features.FirstOrDefault(f => f.ID.ToLower() == id.ToLower());
        }

        #endregion

        /// <summary>
        /// Starts from all rows at zero. For example, with only ShortUp present, UpRowHeight and
        /// ShortHeaderRowHeight become 30 and UpVisibility becomes Collapsed, because ShortDown is
        /// missing. With only long slots present, UpVisibility keeps its previous value.
        /// </summary>
        private void HideNullFeatures()
        {
            UpRowHeight = 0;
            ShortHeaderRowHeight = 0;
            LongHeaderRowHeight = 0;
            LongDownRowHeight = 0;
            ShortDownRowHeight = 0;
            NALabelRowHeight = 0;

            if ((ShortUp != null) || (ShortPress != null) || (ShortDown != null) || (LongUp != null) || (LongPress != null) || (LongDown != null))
            {
                if ((ShortUp != null) || (ShortPress != null) || (ShortDown != null))
                {
                    UpRowHeight = VisibleRowHeight;
                    ShortHeaderRowHeight = VisibleRowHeight;
                    UpVisibility = Visibility.Visible;

                    if (ShortDown != null)
                    {
                        ShortDownRowHeight = VisibleRowHeight;
                    }
                    else
                    {
                        UpVisibility = Visibility.Collapsed;
                    }
                }

                if ((LongUp != null) || (LongPress != null) || (LongDown != null))
                {
                    LongHeaderRowHeight = VisibleRowHeight;
           
                    if (LongDown != null)
                    {
                        LongDownRowHeight = VisibleRowHeight;
                    }
                }
            }
            else
            {
                UpVisibility = Visibility.Collapsed;
                NALabelRowHeight = VisibleRowHeight;
            }
        }

        /// <summary>
        /// Skipped when no view is set. RestStateImage is looked up once under DefaultImage, and
        /// ActionImage is reset to it on every load.
        /// </summary>
        private void LoadImages()
        {
            if (_View != null)
            {
                if (RestStateImage == null)
                {
                    RestStateImage = _View.TryFindResource(DefaultImage) as ControlTemplate;
                }

                ShortUpImage = GetImageForFeature(ShortUp);
                LongUpImage = GetImageForFeature(LongUp);
                ShortDownImage = GetImageForFeature(ShortDown);
                LongDownImage = GetImageForFeature(LongDown);
                ShortPressImage = GetImageForFeature(ShortPress);
                LongPressImage = GetImageForFeature(LongPress);
                ActionImage = RestStateImage;
            }
        }

        /// <summary>
        /// Looks up the feature's ImageResource key in the view. A null feature, a null key or a
        /// resource that is not a ControlTemplate falls back to RestStateImage.
        /// </summary>
        private ControlTemplate GetImageForFeature(IMultiButtonFeature feature)
        {
            ControlTemplate image = (feature != null && feature.ImageResource != null) ? _View.TryFindResource(feature.ImageResource) as ControlTemplate : null;
            return image ?? RestStateImage;
        }

        /// <summary>
        /// Null-tolerant helpers let snapshot code treat absent slots uniformly: reading gives null
        /// and writing is skipped.
        /// </summary>
        private static void SetFeatureValue(IMultiButtonFeature feature, object newValue)
        {
            if (feature != null)
            {
                feature.Value = newValue;
            }
        }

        private static object GetFeatureValue(IMultiButtonFeature feature)
        {
            if (feature == null)
            {
                return null;
            }

            return feature.Value;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Detaches from the cached volume range and the retrieval service before the base releases
        /// its own resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            if (_VolumeRange != null)
            {
                _VolumeRange.VolumeRangeChanged -= OnVolumeRangeChanged;
            }
            _RetrievalService.AllDirty -= HandleAllDirty;
            base.ReleaseManagedResources();
        }

        #endregion

        /// <summary>
        /// First enables each row if either of its slots is enabled. Then, when both ears have
        /// products, at least one is connected and both report single-push-button multi-button
        /// support, a row is disabled while its Up slot's value ID is VolumeUp or VolumeDown.
        /// </summary>
        private void UpdateComboBoxesEnabledStates()
        {
            IsShortUpEnabled = (ShortUp != null && ShortUp.Enabled) || (ShortPress != null && ShortPress.Enabled);
            IsLongUpEnabled = (LongUp != null && LongUp.Enabled) || (LongPress != null && LongPress.Enabled);

            if (_Session != null && _Session.ActiveProductRight != null && _Session.ActiveProductLeft != null)
            {
                if (_Session.ActiveProductRight.State == ActiveProductState.Connected ||
                    _Session.ActiveProductLeft.State == ActiveProductState.Connected)
                {
                    if (_Session.ActiveProductRight.HasSinglePushButtonWithMultiButtonSupport() && _Session.ActiveProductLeft.HasSinglePushButtonWithMultiButtonSupport())
                    {
                        IsShortUpEnabled = IsShortUpEnabled && !(ShouldDisableSinglePushButtonComboBoxes(SinglePushButtonTypes.Short, "VolumeUp") || ShouldDisableSinglePushButtonComboBoxes(SinglePushButtonTypes.Short, "VolumeDown"));
                        IsLongUpEnabled = IsLongUpEnabled && !(ShouldDisableSinglePushButtonComboBoxes(SinglePushButtonTypes.Long, "VolumeUp") || ShouldDisableSinglePushButtonComboBoxes(SinglePushButtonTypes.Long, "VolumeDown"));
                    }
                }
            }
        }

        /// <summary>
        /// True only for a non-blank ID when the slot's current value is an IFeatureValue whose
        /// FeatureValueId equals it. A missing slot or a non-IFeatureValue value gives false.
        /// </summary>
        private bool ShouldDisableSinglePushButtonComboBoxes(SinglePushButtonTypes singlePushButtonType, string featureValueId)
        {
            if (!String.IsNullOrWhiteSpace(featureValueId))
            {
                IMultiButtonFeature otherSideSinglePushButtonFeature = GetMultiButtonFeatureBasedOnEnum(singlePushButtonType);
                if (otherSideSinglePushButtonFeature != null)
                {
                    IFeatureValue otherSideFeatureValue = otherSideSinglePushButtonFeature.Value as IFeatureValue;
                    return otherSideFeatureValue != null && otherSideFeatureValue.FeatureValueId == featureValueId;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the slot's current value to the partner ID to report: VolumeUp gives VolumeDown,
        /// VolumeDown gives VolumeUp, and anything else gives an empty string. It raises
        /// SinglePushButtonChanged with this ear. The flag is cleared at the end, so one
        /// suppression covers exactly one call.
        /// </summary>
        private void ValidateSinglePushButton(SinglePushButtonTypes singlePushButtonType)
        {
            if (!_IgnoreSinglePushButton && _HasSinglePushButtonWithMultiButtonSupport)
            {
                IMultiButtonFeature feature = GetMultiButtonFeatureBasedOnEnum(singlePushButtonType);
                if (feature != null)
                {
                    IFeatureValue featureValue = feature.Value as IFeatureValue;
                    if (featureValue != null)
                    {
                        ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
                        if (activeProduct != null && activeProduct.HasSinglePushButtonWithMultiButtonSupport())
                        {
                            string featureValueId = string.Empty;
                            if (featureValue.FeatureValueId == "VolumeUp")
                            {
                                featureValueId = "VolumeDown";
                            }
                            else if (featureValue.FeatureValueId == "VolumeDown")
                            {
                                featureValueId = "VolumeUp";
                            }

                            if (SinglePushButtonChanged != null)
                            {
                                SinglePushButtonChanged(_Side, singlePushButtonType, featureValueId);
                            }
                        }
                    }
                }
            }

            _IgnoreSinglePushButton = false;
        }

        /// <summary>
        /// Applies a choice reported for the other ear. A blank ID resets a VolumeUp or VolumeDown
        /// slot to its default value. Any other ID selects the matching value. Setting
        /// _IgnoreSinglePushButton first makes the next one-argument call skip raising the event,
        /// so the update does not bounce back.
        /// </summary>
        public void ValidateSinglePushButton(SinglePushButtonTypes singlePushButtonType, string featureValueId)
        {
            if (_HasSinglePushButtonWithMultiButtonSupport)
            {
                IMultiButtonFeature featureToUpdate = GetMultiButtonFeatureBasedOnEnum(singlePushButtonType);
                if (featureToUpdate != null)
                {
                    if (String.IsNullOrWhiteSpace(featureValueId))
                    {
                        IFeatureValue selectedFeatureValue = featureToUpdate.Value as IFeatureValue;
                        if (selectedFeatureValue != null && (selectedFeatureValue.FeatureValueId == "VolumeUp" || selectedFeatureValue.FeatureValueId == "VolumeDown"))
                        {
                            _IgnoreSinglePushButton = true;
                            featureToUpdate.Value = featureToUpdate.DefaultFeatureValue;
                        }
                    }
                    else
                    {
                        // When no value matches, FirstOrDefault returns a default KeyValuePair
                        // whose Value is null, which the null check below catches.
                        IFeatureValue featureValueObj = featureToUpdate.Values.FirstOrDefault(p => p.Value.FeatureValueId == featureValueId).Value;
                        if (featureValueObj != null)
                        {
                            _IgnoreSinglePushButton = true;
                            featureToUpdate.Value = featureValueObj;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Short maps to ShortUp and Long maps to LongUp; any other type gives null. Under reversed
        /// wiring these slots hold the button events.
        /// </summary>
        private IMultiButtonFeature GetMultiButtonFeatureBasedOnEnum(SinglePushButtonTypes singlePushButtonType)
        {
            IMultiButtonFeature feature = null;
            if (singlePushButtonType == SinglePushButtonTypes.Short)
            {
                feature = ShortUp;
            }
            else if (singlePushButtonType == SinglePushButtonTypes.Long)
            {
                feature = LongUp;
            }

            return feature;
        }

        /// <summary>
        /// False when the session or this ear's product is missing. It is read once in the
        /// constructor to set the readonly flag.
        /// </summary>
        private bool HasSinglePushButtonWithMultiButtonSupport()
        {
            bool hasSinglePushButtonWithMultiButtonSupport = false;
            if (_Session != null)
            {
                var activeProduct = _Session.GetActiveProduct(_Side);
                if (activeProduct != null)
                {
                    hasSinglePushButtonWithMultiButtonSupport = activeProduct.HasSinglePushButtonWithMultiButtonSupport();
                }
            }

            return hasSinglePushButtonWithMultiButtonSupport;
        }

        private void RaiseButtonFunctionChanged()
        {
            if (ButtonFunctionChanged != null)
            {
                ButtonFunctionChanged();
            }
        }

        /// <summary>
        /// With multi-button features it copies button assignments, plus the physical switches when
        /// the long push-down button exists. Otherwise it copies only the manual controls. Volume
        /// ranges are copied in every case.
        /// </summary>
        public void CopyFrom(MultiButtonViewModel original)
        {
            if (original == null)
            {
                return;
            }

            if (IsMultibuttonAvailable)
            {
                CopyMultibutton(original);

                //Copy MB2
                if (IsLongPushDownButtonAvailable)
                {
                    CopyManualControls(original);
                }
            }
            else if (HasManualControl)
            {
                CopyManualControls(original);
            }
            CopyVolumeRanges(original);
        }

        /// <summary>
        /// Copies each switch only when both ears have that option. The setters write through to
        /// the product and raise their notifications.
        /// </summary>
        private void CopyManualControls(MultiButtonViewModel original)
        {
            if (HasVC && original.HasVC)
            {
                IsVcEnabled = original.IsVcEnabled;
            }

            if (HasPushButton && original.HasPushButton)
            {
                IsPushButtonEnabled = original.IsPushButtonEnabled;
            }
        }

        /// <summary>
        /// Matching wiring copies slot to slot. Different wiring crosses Up and Press so values
        /// follow event IDs: an unreversed original's ShortUp, the volume-up short event, lands in
        /// this side's reversed ShortPress. The crossed copies are gated on this side's
        /// IsShortUpEnabled and IsLongUpEnabled.
        /// </summary>
        private void CopyMultibutton(MultiButtonViewModel original)
        {
            if (original.ReverseUpAndPushWiring == ReverseUpAndPushWiring)
            {
                if (IsShortUpEnabled)
                {
                    CopyFeature(original.ShortUp, ShortUp);
                }

                if (IsLongUpEnabled)
                {
                    CopyFeature(original.LongUp, LongUp);
                }

                CopyFeature(original.ShortDown, ShortDown);
                CopyFeature(original.LongDown, LongDown);
                CopyFeature(original.ShortPress, ShortPress);
                CopyFeature(original.LongPress, LongPress);
            }
            else
            {
                if (IsShortUpEnabled)
                {
                    CopyFeature(original.ShortUp, ShortPress);
                }

                if (IsLongUpEnabled)
                {
                    CopyFeature(original.LongUp, LongPress);
                }

                CopyFeature(original.ShortDown, ShortDown);
                CopyFeature(original.LongDown, LongDown);
                CopyFeature(original.ShortPress, ShortUp);
                CopyFeature(original.LongPress, LongUp);
            }
        }

        /// <summary>
        /// Reading VolumeRange on either instance may create its range lazily. The copy is skipped
        /// when either range is unavailable.
        /// </summary>
        public void CopyVolumeRanges(MultiButtonViewModel original)
        {
            if (VolumeRange == null || original == null || original.VolumeRange == null)
            {
                return;
            }

            //Prevent the user from using CopyFromLeft/ CopyFromRight -> if someone is streaming audio
            if (!_Session.IsOneSideConnectedOneSideSimulated(EarSide.NO_EARS))
            {
                VolumeRange.MaxVolumeDecrease = original.VolumeRange.MaxVolumeDecrease;
                VolumeRange.MaxVolumeIncrease = original.VolumeRange.MaxVolumeIncrease;
            }
        }

        /// <summary>
        /// Picks the destination value whose RatatoskID equals the source's current one, for
        /// example VolumeUp, and copies the Enabled flag too. If there is no match, or the match is
        /// not visible, the destination is left untouched.
        /// </summary>
        private static void CopyFeature(IFeature source, IFeature destination)
        {
            if (source != null && destination != null)
            {
                IFeatureValue valueToSet = destination.Values.Values.FirstOrDefault(fv => fv.RatatoskID == ((IFeatureValue)source.Value).RatatoskID);
                if (valueToSet != null && valueToSet.IsVisible)
                {
                    destination.Value = valueToSet;
                    destination.Enabled = source.Enabled;
                }
            }
        }

        /// <summary>
        /// The conditions are evaluated again at revert time, so a change in available features
        /// since TakeSnapshot alters what is restored.
        /// </summary>
        public override void RevertToSnapshot()
        {
            if (VolumeRange != null)
            {
                VolumeRange.RevertToSnapshot();
            }

            if (HasManualControl)
            {
                RevertManualControlsSnapshot();
            }
            if (IsMultibuttonAvailable)
            {
                RevertMultiButtonSnapshot();

                //Revert Physical Buttons if MB2 is available:
                if (IsLongPushDownButtonAvailable)
                {
                    RevertManualControlsSnapshot();
                }
            }
            
        }

        /// <summary>
        /// The snapshot holds the values the features had at snapshot time. Restoring writes them
        /// back into the features, whose change notification refreshes the bound rows.
        /// </summary>
        private void RevertMultiButtonSnapshot()
        {
            SetFeatureValue(ShortUp, _ShortUpSnapshot);
            SetFeatureValue(LongUp, _LongUpSnapshot);
            SetFeatureValue(ShortDown, _ShortDownSnapshot);
            SetFeatureValue(LongDown, _LongDownSnapshot);
            SetFeatureValue(ShortPress, _ShortPressSnapshot);
            SetFeatureValue(LongPress, _LongPressSnapshot);
        }

        private void RevertManualControlsSnapshot()
        {
            _bRevert = true;
            // This setter runs EnableDisableFeatures, which reads ActiveProduct and refreshes
            // _ActiveProduct before the check below uses the field.
            IsPushButtonEnabled = _IsPushButtonEnabledSnapshot;

            if (_IsVcEnabledSnapshot || _ActiveProduct.HasDeviceOption(DeviceOptions.VC)) //Sets this value to false for hal6 wireless on left ear
            {
                IsVcEnabled = _IsVcEnabledSnapshot;
            }
        }

        /// <summary>
        /// Mirrors RevertToSnapshot's conditions. Manual control values can be captured by either
        /// branch, and the later capture overwrites the earlier one with the same values.
        /// </summary>
        public override void TakeSnapshot()
        {

            if (VolumeRange != null)
            {
                VolumeRange.TakeSnapshot();
            }

            // Get or set button enable values
            if (HasManualControl)
            {
                TakeManualControlsSnapshot();
            }

            if (IsMultibuttonAvailable)
            {
                TakeMultiButtonSnapshot();

                //Take snapshot of Physical Buttons if MB2 is available:
                if (IsLongPushDownButtonAvailable)
                {
                    TakeManualControlsSnapshot();
                }
            }
        }

        /// <summary>
        /// Stores each slot's current value object as it is; absent slots store null, and reverting
        /// skips them.
        /// </summary>
        private void TakeMultiButtonSnapshot()
        {
            _ShortUpSnapshot = GetFeatureValue(ShortUp);
            _LongUpSnapshot = GetFeatureValue(LongUp);
            _ShortDownSnapshot = GetFeatureValue(ShortDown);
            _LongDownSnapshot = GetFeatureValue(LongDown);
            _ShortPressSnapshot = GetFeatureValue(ShortPress);
            _LongPressSnapshot = GetFeatureValue(LongPress);
        }

        private void TakeManualControlsSnapshot()
        {
            _IsPushButtonEnabledSnapshot = IsPushButtonEnabled;
            _IsVcEnabledSnapshot = IsVcEnabled;
        }

        /// <summary>
        /// The setter only refreshes the GUI state. The slots keep their current features until
        /// SetFeatures runs again with the new wiring.
        /// </summary>
        public bool ReverseUpAndPushWiring
        {
            get { return _ReverseUpAndPushWiring; }
            set 
            {
                _ReverseUpAndPushWiring = value;
                UpdateGuiState();    
            }
        }

        #region Private Variables

        /// <summary>
        /// Refreshed by every ActiveProduct read and used directly by RevertManualControlsSnapshot.
        /// </summary>
        private IActiveProduct _ActiveProduct;

        // Read default bahavior from gui-customization.xaml
        const string DefaultImage = "MissingImage";

        readonly EarSide _Side;

        /// <summary>
        /// One-shot flag: set by the public ValidateSinglePushButton and cleared by the private
        /// overload after the single event it suppresses.
        /// </summary>
        bool _IgnoreSinglePushButton;

        readonly IActiveProductService _ActiveProductService;
        readonly IFeatureRetrievalService _RetrievalService;

        readonly IFeatureService _FeatureService;
        readonly IDeviceOptionsService _DeviceOptionsService;

        // Height for a visible row, zero for an invisible row.
        const double VisibleRowHeight = 30;
        const double HiddenRowHeight = 0;

        FrameworkElement _View;

        /// <summary>
        /// Whatever Value each slot held at TakeSnapshot, or null for an absent slot.
        /// RevertMultiButtonSnapshot writes them back.
        /// </summary>
        object _ShortUpSnapshot;
        object _LongUpSnapshot;
        object _ShortDownSnapshot;
        object _LongDownSnapshot;
        object _ShortPressSnapshot;
        object _LongPressSnapshot;

        ControlTemplate _ActionImage;
        double _PressRowHeight;
        double _UpRowHeight;
        double _ShortDownRowHeight;
        double _LongDownRowHeight;
        double _NALabelRowHeight;
        double _ShortHeaderRowHeight;
        double _LongHeaderRowHeight;
        Visibility _ProgramWarningVisibility = Visibility.Hidden;
        Visibility _VolumeWarningVisibility = Visibility.Hidden;
        ObjectName _ProgramSyncWarning;
        ObjectName _VolumeSyncWarning;
        Visibility _UpVisibility;
        bool _IsVcEnabledSnapshot;
        bool _IsPushButtonEnabledSnapshot;

        bool _IsShortUpEnabled;
        bool _IsLongUpEnabled;

        VolumeRangeDataViewModel _VolumeRange;
        /// <summary>
        /// Set when manual controls are restored from a snapshot. EnableDisableFeatures then passes
        /// false as the product's third argument.
        /// </summary>
        bool _bRevert;

        /// <summary>
        /// Add support for wiring up and push
        /// </summary>
        bool _ReverseUpAndPushWiring;

        #endregion

        /// <summary>
        /// Registered with the base class in the constructor through AddStrings. The constants are
        /// the same IDs GetString is called with elsewhere in this class.
        /// </summary>
        public static class LocalStringIDs
        {
            // Generic strings
            public const string Enabled = "6883";
            public const string Disabled = "6884";
            public const string ProgramSwitch = "7845";
            public const string ManualVC = "7846";

            // MFKs
            public const string Short = "5742";
            public const string Long = "5743";
            public const string Press = "5744";
            public const string Up = "5745";
            public const string Down = "5778";
            public const string LongPushDown = "8576";
            public const string NotApplicable = "2881";

            // Volume Range for WLMFK
            public const string ApplyToHiAndRC = "7840"; //This Volume Range setting will be applied to VC and Push Button.
            public const string ApplyToRC = "7842";  //This Volume Range setting will be applied to VC.
        }
    }

}
