/*
 * Lets the user pick an audiogram measurement method, transducer and audiometric measurement from
 * the pediatrics preferences, and writes the picks to the fitting rule handler. Initialize fills
 * the method list and then runs the method-changed handler. That handler rebuilds the transducer
 * and measurement lists for the chosen method, sets their enabled flags and writes all three
 * values. The transducer and measurement commands write only their own value. When the audiogram
 * page closes, the current picks are compared with a snapshot taken from the handler; if any
 * differ, a recalculation dialog is shown and the snapshot is taken again.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Unity.Resolution;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    /// <summary>
    /// Selections are read from the Selected properties by parameterless commands, so the view must
    /// update those properties before it invokes the matching command.
    /// </summary>
    public class AudiogramFittingRuleDataViewModel : BaseViewModel, IAudiogramFittingRuleDataViewModel
    {
        #region Fields

        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IUndoRedoService _UndoRedoService;
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Snapshot of the handler's values, taken in the constructor and again after each page
        /// close; the build methods preselect these, and the dirty checks compare against them.
        /// </summary>
        private MeasurementMethod _CachedMeasurementMethod;
        private Transducer _CachedTransducer;
        private AudiometricMeasurement _CachedAudiometricMeasurement;

        private readonly IEventAggregator _EventAggregator;

        // Event handling
        private bool _IsIgnoreMeasurementTypeItemChanged;
        private bool _IsIgnoreTranducerItemChanged;
        private bool _IsIgnoreAudiometricMeasurementItemChanged;

        // Dirty tracking - has the state changed since page entered
        private bool _IsDirty;

        /// <summary>
        /// Kept in a field so that Recalculate can read the RecalculateOption the dialog left in
        /// the same object.
        /// </summary>
        private FittingRuleResetRecalculateDialogContext _RecalculateDialogContext;
        #endregion

        #region Constructor

        /// <summary>
        /// Passes null for every dependency; the members of this class that use these fields check
        /// them for null before use.
        /// </summary>
        public AudiogramFittingRuleDataViewModel()
            : this(null, null, null, null, null, null, null)
        {
        }

        public AudiogramFittingRuleDataViewModel(
            IStringServiceManager stringServiceManager,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPIFittingRuleHandler fittingAPIFittingRuleHandler,
            IPreferenceService preferenceService,
            IEventAggregator eventAggregator,
            CyveZo.Fuse3.Dialogs.Interfaces.ICyveZoDialogService cyvezoDialogService,
            IUndoRedoService undoRedoService
        )
            : base(stringServiceManager, cyvezoDialogService)
        {
            _ProgramsHandler = programsHandler;
            _FittingRuleHandler = fittingAPIFittingRuleHandler;
            _UndoRedoService = undoRedoService;
            _PreferenceService = preferenceService;
            _EventAggregator = eventAggregator;

            MeasurementMethodChangedCommand = new DelegateCommand(OnMeasurementMethodChanged);

            TranducerChangedCommand = new DelegateCommand(OnTranducerChanged);

            AudiometricMeasurementChangedCommand = new DelegateCommand(OnAudiometricMeasurementChanged);

            MeasurementTypeItems = new ObservableCollection<NamedTypeItem<MeasurementMethod>>();

            TransducerItems = new ObservableCollection<NamedTypeItem<Transducer>>();

            AudiometricMeasurementItems = new ObservableCollection<NamedTypeItem<AudiometricMeasurement>>();

            // Taken before Initialize, so the first list build can preselect the values the
            // handler already holds.
            CacheValues(ref _CachedMeasurementMethod, ref _CachedTransducer, ref _CachedAudiometricMeasurement);

        }
        #endregion

        /// <summary>
        /// Initialize hands this type to AddStrings, and GetString later resolves the title and
        /// pending-change text by these IDs.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public const string Measurement = "2926";
            public const string MeasurementMethods = "6303";
            public const string Transducers = "6304";
            public const string AudiometricMeasurements = "6305";
            public const string Ok = "2197";
            public static readonly string Recalculate = "10196";
            public const string RecalculateTitle = "10196";
            public const string AudiogramChanges = "10305";
            public static readonly string Cancel = "2190";
        }

        #region Overrides

        public override void Initialize()
        {
            // Repeated calls do nothing until Dispose clears the flag, so lists are not rebuilt
            // and the event is not subscribed twice.
            if (IsInitialized)
                return;

            base.Initialize();

            AddStrings(typeof(RunTimeStringIDs));

            BuildMeasurementTypeItemCollection();

            // Must be set before the next call, because OnMeasurementMethodChanged returns early
            // while IsInitialized is false.
            IsInitialized = true;

            // Builds the dependent lists and writes all three selections to the handler, even if
            // the user has not changed anything yet.
            OnMeasurementMethodChanged();

            _EventAggregator?
                .GetEvent<AudiogramPageClosingEvent>().Subscribe(OnAudiogramPageClosing);
        }

        public override void Dispose()
        {
            // Unsubscribing and clearing IsInitialized lets a later Initialize rebuild and
            // resubscribe cleanly.
            _EventAggregator?
                .GetEvent<AudiogramPageClosingEvent>().Unsubscribe(OnAudiogramPageClosing);

            base.Dispose();

            IsInitialized = false;
        }
        #endregion

        #region MeasurementMethod

        /// <summary>
        /// The values are assigned through ref. The method is called from the constructor and
        /// again each time the page closes.
        /// </summary>
        private void CacheValues(ref MeasurementMethod measurementMethod, ref Transducer transducer,ref AudiometricMeasurement audiometricMeasurement)
        {
            // With no handler, the ref targets keep their current values, which are the enum
            // defaults in the constructor.
            if (_FittingRuleHandler != null)
            {
                measurementMethod = _FittingRuleHandler.AudiogramMeasurementMethod;
                transducer = _FittingRuleHandler.AudiogramTransducer;
                audiometricMeasurement = _FittingRuleHandler.AudiogramMeasuredIn;
            }
        }

        /// <summary>
        /// BuildMeasurementTypeItemCollection
        /// </summary>
        private void BuildMeasurementTypeItemCollection()
        {
            _IsIgnoreMeasurementTypeItemChanged = true;
            // Fills the method list from the preference entries, skipping null entries.
            if (MeasurementTypeItems != null && MeasurementTypeItems.Any())
            {
                MeasurementTypeItems.Clear();
            }
            _IsIgnoreMeasurementTypeItemChanged = false;

            NamedTypeItem<MeasurementMethod> measurementMethodSelectedItem = null;
            NamedTypeItem<MeasurementMethod> measurementMethodDefaultItem = null;

            List<IPreferenceMeasurementMethod> preferenceMeasurementMethod = _PreferenceService?.PediatricsPreferences?.PreferenceAudiogramInputs?.PreferenceMeasurementMethods;
            if (preferenceMeasurementMethod != null)
            {
                foreach (var item in preferenceMeasurementMethod)
                {
                    if (item == null)
                        continue;

                    // The selected item is the one matching the cached method; the default item
                    // matches the preferences' default method.
                    NamedTypeItem<MeasurementMethod> typeItem = new NamedTypeItem<MeasurementMethod>(item.MeasurementMethod, item.Name);

                    if (typeItem.Type == _CachedMeasurementMethod)
                    {
                        measurementMethodSelectedItem = typeItem;
                    }

                    // This line is reached only when the null-conditional chain above produced a
                    // list, so these members were non-null at that point.
                    if (typeItem.Type == _PreferenceService.PediatricsPreferences.PreferenceAudiogramInputs.DefaultMeasurementMethod)
                        measurementMethodDefaultItem = typeItem;


                    MeasurementTypeItems.Add(typeItem);
                }
            }

            // The cached value takes precedence over the default. For example, if the cached
            // method is B and the default is A, B is selected. If neither is present,
            // SelectedMeasurementTypeItem is not assigned and keeps its earlier value. With
            // duplicate types, the last match wins.
            if(measurementMethodSelectedItem != null)
                SelectedMeasurementTypeItem = measurementMethodSelectedItem;
            else if (measurementMethodDefaultItem != null)
                SelectedMeasurementTypeItem = measurementMethodDefaultItem;
        }

        public ObservableCollection<NamedTypeItem<MeasurementMethod>> MeasurementTypeItems { get; }

        private NamedTypeItem<MeasurementMethod> _SelectedMeasurementTypeItem;
        public NamedTypeItem<MeasurementMethod> SelectedMeasurementTypeItem
        {
            get { return _SelectedMeasurementTypeItem; }
            set { SetProperty(ref _SelectedMeasurementTypeItem, value); }
        }

        public ICommand MeasurementMethodChangedCommand { get; }

        public ICommand TranducerChangedCommand { get; }

        public ICommand AudiometricMeasurementChangedCommand { get; }

        public ObservableCollection<NamedTypeItem<Transducer>> TransducerItems { get; }

        private NamedTypeItem<Transducer> _SelectedTransducerItem;
        public NamedTypeItem<Transducer> SelectedTransducerItem
        {
            get { return _SelectedTransducerItem; }
            set { SetProperty(ref _SelectedTransducerItem, value); }
        }

        public ObservableCollection<NamedTypeItem<AudiometricMeasurement>> AudiometricMeasurementItems { get; }

        private NamedTypeItem<AudiometricMeasurement> _SelectedAudiometricMeasurementItem;
        public NamedTypeItem<AudiometricMeasurement> SelectedAudiometricMeasurementItem
        {
            get { return _SelectedAudiometricMeasurementItem; }
            set { SetProperty(ref _SelectedAudiometricMeasurementItem, value); }
        }

        /// <summary>
        /// Lists the transducers of the preference entry whose method equals the current selection,
        /// with the same cached-then-default preselection as the method list.
        /// </summary>
        private void BuildTransducersPerMeasurementMethodCollection()
        {
            _IsIgnoreTranducerItemChanged = true;
            if (TransducerItems != null && TransducerItems.Any())
            {
                TransducerItems.Clear();
            }
            _IsIgnoreTranducerItemChanged = false;

            NamedTypeItem<Transducer> cachedTransducerItem = null;
            NamedTypeItem<Transducer> defaultTransducerItem = null;

            if (SelectedMeasurementTypeItem != null)
            {
                List<IPreferenceMeasurementMethod> preferenceMeasurementMethod = _PreferenceService?.PediatricsPreferences?.PreferenceAudiogramInputs?.PreferenceMeasurementMethods;
                if (preferenceMeasurementMethod != null)
                {
                    foreach (var item in preferenceMeasurementMethod)
                    {
                        if ((item == null) || (SelectedMeasurementTypeItem.Type != item.MeasurementMethod))
                            continue;

                        // Null transducer entries are skipped.
                        foreach (var transducerItem in item.Transducers)
                        {
                            if (transducerItem == null)
                                continue;

                            // A missing transducer value becomes Transducer.Undefined, so such an
                            // item can still match a cached or default Undefined.
                            NamedTypeItem<Transducer> typeItem = new NamedTypeItem<Transducer>(transducerItem.Transducer ?? Transducer.Undefined, transducerItem.Name);

                            if (typeItem.Type == _CachedTransducer)
                            {
                                cachedTransducerItem = typeItem;
                            }

                            if (typeItem.Type == item.DefaultTransducer)
                                defaultTransducerItem = typeItem;

                            TransducerItems.Add(typeItem);
                        }

                        // Only the first entry whose method matches is used; any later entries for
                        // the same method are ignored.
                        break;

                    }
                }
            }

            // If neither the cached nor the default transducer is in the new list, the previous
            // selection is left assigned.
            if (cachedTransducerItem != null)
                SelectedTransducerItem = cachedTransducerItem;
            else if (defaultTransducerItem != null)
                SelectedTransducerItem = defaultTransducerItem;

        }

        /// <summary>
        /// Mirrors the transducer build, but it reads the matching entry's AudiometricMeasurements
        /// and its DefaultAudiometricMeasurement.
        /// </summary>
        private void BuildAudiometricMeasurementCollection()
        {
            _IsIgnoreAudiometricMeasurementItemChanged = true;
            if (AudiometricMeasurementItems != null && AudiometricMeasurementItems.Any())
            {
                AudiometricMeasurementItems.Clear();
            }
            _IsIgnoreAudiometricMeasurementItemChanged = false;

            NamedTypeItem<AudiometricMeasurement> cachedAudiometricMeasurementItem = null;
            NamedTypeItem<AudiometricMeasurement> defaultAudiometricMeasurementItem = null;

            if (SelectedMeasurementTypeItem != null)
            {
                List<IPreferenceMeasurementMethod> preferenceMeasurementMethod = _PreferenceService?.PediatricsPreferences?.PreferenceAudiogramInputs?.PreferenceMeasurementMethods;
                if (preferenceMeasurementMethod != null)
                {
                    foreach (var preferenceMeasurement in preferenceMeasurementMethod)
                    {
                        if ((preferenceMeasurement == null) || (SelectedMeasurementTypeItem.Type != preferenceMeasurement.MeasurementMethod))
                            continue;

                        foreach (var transducerItem in preferenceMeasurement.AudiometricMeasurements)
                        {
                            if (transducerItem == null)
                                continue;

                            NamedTypeItem<AudiometricMeasurement> typeItem = new NamedTypeItem<AudiometricMeasurement>(transducerItem.AudiometricMeasurement, transducerItem.Name);

                            if (typeItem.Type == _CachedAudiometricMeasurement)
                            {
                                cachedAudiometricMeasurementItem = typeItem;
                            }

                            if(typeItem.Type == preferenceMeasurement.DefaultAudiometricMeasurement)
                                defaultAudiometricMeasurementItem = typeItem;

                            AudiometricMeasurementItems.Add(typeItem);
                        }

                        // Stops after the first matching preference entry, as the transducer build
                        // does.
                        break;

                    }
                }
            }

            // The cached measurement wins over the default. If neither is found, the earlier
            // selection stays in place.
            if(cachedAudiometricMeasurementItem != null)
                SelectedAudiometricMeasurementItem = cachedAudiometricMeasurementItem;
            else if(defaultAudiometricMeasurementItem != null)
                SelectedAudiometricMeasurementItem = defaultAudiometricMeasurementItem;
            
        }

        private void OnMeasurementMethodChanged()
        {
            // This returns before initialization and while the method list is being cleared.
            if (!IsInitialized || _IsIgnoreMeasurementTypeItemChanged)
                return;

            // The two lists must be rebuilt before the enabled flags are set, because the flags
            // are computed from their new counts. All three values are then written, since the
            // transducer and measurement may have changed with the method.
            BuildTransducersPerMeasurementMethodCollection();
            BuildAudiometricMeasurementCollection();
            SetIsTranducerTypeSelectionEnabled();
            SetIsAudiometricMeasurementEnabled();

            UpdateAllFittingRule();
        }

        /// <summary>
        /// Writes only the transducer; the method and audiometric measurement in the handler are
        /// left untouched.
        /// </summary>
        private void OnTranducerChanged()
        {
            if (!IsInitialized || _IsIgnoreTranducerItemChanged)
                return;

            UpdateTranducerFittingRule();
        }

        /// <summary>
        /// Writes only the audiometric measurement, guarded the same way as the other changed
        /// handlers.
        /// </summary>
        private void OnAudiometricMeasurementChanged()
        {
            if (!IsInitialized || _IsIgnoreAudiometricMeasurementItemChanged)
                return;

            UpdateAudiometricMeasurementFittingRule();
        }

        private void UpdateMeasurementMethodIsDirty()
        {
            // A null selection makes the left side null, which compares unequal to the cached
            // value and therefore counts as a change. For example, selection null and cached X
            // gives null != X, which is true, so the page is dirty.
            _IsDirty |= SelectedMeasurementTypeItem?.Type != _CachedMeasurementMethod;
        }

        private void UpdateTranducerIsDirty()
        {
            // The same rule holds for transducers: a differing or missing selection sets the flag,
            // and a matching one leaves it as it was.
            _IsDirty |= SelectedTransducerItem?.Type != _CachedTransducer;
        }

        private void UpdateAudiometricMeasurementIsDirty()
        {

            // The same rule holds for audiometric measurements.
            _IsDirty |= SelectedAudiometricMeasurementItem?.Type != _CachedAudiometricMeasurement;
        }

        /// <summary>
        /// Writes all three selections. A missing selection is stored as that enum's Undefined
        /// value rather than being skipped.
        /// </summary>
        private void UpdateAllFittingRule()
        {
            if (_FittingRuleHandler != null)
            {
                _FittingRuleHandler.AudiogramMeasurementMethod = SelectedMeasurementTypeItem?.Type ?? MeasurementMethod.Undefined;
                _FittingRuleHandler.AudiogramTransducer = SelectedTransducerItem?.Type ?? Transducer.Undefined;
                _FittingRuleHandler.AudiogramMeasuredIn = SelectedAudiometricMeasurementItem?.Type ?? AudiometricMeasurement.Undefined;
            }
        }

        /// <summary>
        /// Writes the transducer alone; a missing selection is stored as Transducer.Undefined.
        /// </summary>
        private void UpdateTranducerFittingRule()
        {
            if (_FittingRuleHandler != null)
            {
                _FittingRuleHandler.AudiogramTransducer = SelectedTransducerItem?.Type ?? Transducer.Undefined;
            }
        }

        /// <summary>
        /// Writes the audiometric measurement alone; a missing selection is stored as Undefined.
        /// </summary>
        private void UpdateAudiometricMeasurementFittingRule()
        {
            if (_FittingRuleHandler != null)
            {
                _FittingRuleHandler.AudiogramMeasuredIn = SelectedAudiometricMeasurementItem?.Type ?? AudiometricMeasurement.Undefined;
            }
        }
        #endregion

        #region Display This Page Settings

        private bool _IsTransducerTypeSelectionEnabled;
        public bool IsTranducerTypeSelectionEnabled
        {
            get { return _IsTransducerTypeSelectionEnabled; }
            private set { SetProperty(ref _IsTransducerTypeSelectionEnabled, value); }
        }

        private bool _IsAudiometricMeasurementEnabled;
        public bool IsAudiometricMeasurementEnabled
        {
            get { return _IsAudiometricMeasurementEnabled; }
            private set { SetProperty(ref _IsAudiometricMeasurementEnabled, value); }
        }

        /// <summary>
        /// Transducer Type Selection is enabled if there is more than one transducer to choose from. 
        /// </summary>
        /// <remarks>If the collection is missing, it is set to false.</remarks>
        private void SetIsTranducerTypeSelectionEnabled()
        {
            // The control is enabled only when there is a real choice. A count of 0 or 1 gives
            // false, and a count of 2 gives true.
            IsTranducerTypeSelectionEnabled = TransducerItems != null && TransducerItems.Count > 1;
        }

        /// <summary>
        /// Audiometric Measurement is enabled if there is more than one audiometric measurement to choose from. 
        /// </summary>
        /// <remarks>If the collection is missing, it is set to false.</remarks>
        private void SetIsAudiometricMeasurementEnabled()
        {
            // The same rule as for transducers: enabled only when more than one item is listed.
            IsAudiometricMeasurementEnabled = AudiometricMeasurementItems != null && AudiometricMeasurementItems.Count > 1;
        }
        #endregion

        #region Display Another Page Settings



        /// <summary>
        /// Runs on AudiogramPageClosing, which is subscribed in Initialize and unsubscribed in
        /// Dispose.
        /// </summary>
        private void OnAudiogramPageClosing()
        {
            // All three checks run before the flag is read, so a change in any one of the values
            // triggers the dialog.
            UpdateMeasurementMethodIsDirty();
            UpdateTranducerIsDirty();
            UpdateAudiometricMeasurementIsDirty();

            // Dirty is only evaluated when the page closes. Afterwards the flag is cleared and the
            // snapshot is taken again, so a later close only asks when something changed since.
            if (_IsDirty)
                RequestRecalculate().Await();

            _IsDirty = false;
            CacheValues(ref _CachedMeasurementMethod, ref _CachedTransducer, ref _CachedAudiometricMeasurement);
        }

        private async Task RequestRecalculate()
        {
            // The option starts as GainsAndMPOOnly; the dialog may change it on this same object
            // before Recalculate reads it.
            _RecalculateDialogContext = new FittingRuleResetRecalculateDialogContext()
            {
                RecalculateOption = FittingRuleResetRecalculateOption.GainsAndMPOOnly,
                PendingChange = GetString(RunTimeStringIDs.AudiogramChanges),
            };

            DialogParameters dialogParameters = new DialogParameters();
            dialogParameters.Add("Title", GetString(RunTimeStringIDs.RecalculateTitle));
            dialogParameters.Add("DialogContext", _RecalculateDialogContext);

            // Without a dialog service the result is ButtonResult.None, so Recalculate makes no
            // change.
            var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("FittingRuleResetRecalculateView", dialogParameters)
                                                                   ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

            await Recalculate(dialogResult);
        }


        async Task Recalculate(IDialogResult dialogResult)
        {
            // Only a Yes result does anything. Any other result, including null, leaves the
            // parameters, undo history and programs unchanged.
            if (dialogResult?.Result == ButtonResult.Yes)
            {
                _FittingRuleHandler?.UpdateDSLv5Parameters(false);

                // The undo history is cleared before the programs are recalculated or reset.
                _UndoRedoService?.Clear();
                if (_ProgramsHandler != null)
                {
                    // FineTuning recalculates the left ear and then the right, awaiting each in
                    // turn. Any other option resets gain and MPO with EarSide.None.
                    if (_RecalculateDialogContext?.RecalculateOption == FittingRuleResetRecalculateOption.FineTuning)
                    {
                        await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Left, false, false);
                        await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Right, false, false);
                    }
                    else
                        await _ProgramsHandler.ResetGainAndMPOForProgramsAsync(EarSide.None);
                }
            }
        }



        #endregion

    }
}
