/*
 * Builds and drives a per-ear screen for choosing vent (dome or earmold), tube size and dome size,
 * reading the available feature values from the fitting API and presenting them as combo boxes. A
 * dome/earmold selector and a recommended-value legend are added where they apply. When content is
 * created, the session's current values are first captured into _CurrentPhysicalProperties,
 * because every control builder reads that snapshot to pick its starting item. After that, the
 * shown selections are the working state: the change handlers read them back from the per-side
 * containers and remember the last dome, earmold and dome-size choice per side. They also show or
 * hide dependent combos, publish VentDomeChangedEvent and TubeLengthChangedEvent, and recompute
 * whether the center copy arrows are enabled. Initialization also validates the session's CROS
 * fitting type and sets which instrument shows the CROS overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public abstract partial class PhysicalPropertiesBaseViewModel: StateMachineBaseViewModel, IPhysicalPropertiesBaseViewModel
    {
        #region private fields

        /// <summary>
        /// Letters searched for in a tube feature value id; an id containing either one is treated
        /// as a per-side tube value by IsPerSideTubeValue and compared without its last character
        /// when copying.
        /// </summary>
        private const string _TubeSideLeft = "L";
        private const string _TubeSideRight = "R";
        
        /// <summary>
        /// Used to publish VentDomeChangedEvent and TubeLengthChangedEvent so other views learn
        /// about dome and tube changes for a side.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        #region detachable driver private fields

        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        /// <summary>
        /// Supplies the CROS Tx side and the forced-Tx rules used by ValidateAndSetFittingType,
        /// SyncCROSSettings, IsTxSide and the recommended-value flag on vent items.
        /// </summary>
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        /// <summary>
        /// Handed to every combo item view model created in InitializeComboBoxViewModel.
        /// </summary>
        private readonly ILogger _Logger;

        #endregion

        /// <summary>
        /// The content provider.
        /// This is expected to have the right viewmodel content if present.
        /// This will provide this class with the instrument and audiogram viewmodels so this class can exercise division of labor and share said information with all its non monaural mode children classes.
        /// </summary>
        private IAudiogramChartAndInstrumentContentProvider _SideContentProvider;

        /// <summary>
        /// Source of fitting type, connected and simulated sides, active products and autofit
        /// state; also the target when the session's fitting type has to be changed.
        /// </summary>
        private IFittingAPISessionPropertiesHandler _SessionProperties;

        /// <summary>
        /// Session snapshot per side, refreshed by SetPhysicalPropertiesAsync. A side's entry is
        /// null when GetSessionPhysicalProperties skips that side. The control builders use it as
        /// the starting selection, and a locked tube combo reverts to its tube value.
        /// </summary>
        private IDictionary<EarSide, PhysicalProperties> _CurrentPhysicalProperties;
        /// <summary>
        /// Whether a side's tube combo may be changed; written only in InitializeTubes.
        /// OnTubeChanged treats a side with no entry the same as a locked side.
        /// </summary>
        private IDictionary<EarSide, bool> _CanChangeTubeLength;

        private IBindableFactory _BindableFactory;
        /// <summary>
        /// Per-side containers returned by GetSideViewModel. Every Find* lookup searches inside
        /// them, so a side's field must be assigned before the controls that look up their siblings
        /// are added.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> _RightActionContentViewModel;
        private IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> _LeftActionContentViewModel;
        /// <summary>
        /// Dome/earmold segmented selectors per side, assigned by InitializeEarpieceTypeSelector.
        /// They stay null for a side that never got a selector, and OnVentChanged,
        /// OnDomeSizeChanged and OnCopy then skip the earpiece-type handling.
        /// </summary>
        private IObjectSegmentedControlViewModel _RightEarPieceTypeViewModel;
        private IObjectSegmentedControlViewModel _LeftEarPieceTypeViewModel;
        private bool _CanCopySide;
        private EarSide? _CrosBiCrosTxSide;

        #endregion private fields

        #region properties

        /// <summary>
        /// True when neither ear is simulated and the two sides currently show different physical
        /// properties; recomputed by UpdateCanCopy, and the copy command observes it to refresh its
        /// enabled state.
        /// </summary>
        public bool CanCopySide
        {
            get => _CanCopySide;
            private set => SetProperty(ref _CanCopySide, value);
        }

        /// <summary>
        /// Gets or sets the detected tx side.
        /// </summary>
        /// <value>
        /// The detected tx side.
        /// </value>
        public EarSide? CrosBiCrosTxSide
        {
            get => _CrosBiCrosTxSide;
            // Set from the CROS handler's Tx side during SyncCROSSettings when the session is
            // CROS.
            set => SetProperty(ref _CrosBiCrosTxSide, value);
        }

        /// <summary>
        /// Invoked once for every vent, tube and dome-size combo tag that is built, so each combo
        /// gets its own selector instance; a null function leaves the selector null.
        /// </summary>
        public Func<object> ItemTemplateSelectorFunction { get; set; }

        /// <summary>
        /// Fitting API access for the feature lists, the current and recommended values, and for
        /// writing a side's selections in ApplySelectedPhysicalPropertiesForSide.
        /// </summary>
        protected IFittingAPIPhysicalPropertiesHandler PhysicalPropertiesHandler { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicalPropertiesBaseViewModel"/> class.
        /// </summary>
        /// <param name="stringService">The string service.</param>
        /// <param name="cyvezoDialogService">The CyveZo dialog service.</param>
        /// <param name="screenLayout">Contains the page and content layout type section names.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="sideContentProvider">This will provide this class with the instrument and audiogram viewmodels.</param>
        /// <param name="physicalPropertiesHandler">The physical properties handler.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        /// <param name="bindableFactory">The bindable factory.</param>
        /// <param name="controlsExtendedFactory">The controls extended factory.</param>
        /// <param name="sessionProperties">The session properties.</param>
        /// <param name="reconfigurationHandler">The reconfiguration handler.</param>
        /// <param name="crosBiCrosHandler">The CRos bi CRos handler.</param>
        /// <param name="logger">The logger.</param>
        protected PhysicalPropertiesBaseViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IEventAggregator eventAggregator, IAudiogramChartAndInstrumentContentProvider sideContentProvider, IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler, IStatemachinePresentationFactory presentationFactory, IBindableFactory bindableFactory, IControlsExtendedFactory controlsExtendedFactory, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIReconfigurationHandler reconfigurationHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler, ILogger logger) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory)
        {
            _EventAggregator = eventAggregator;
            _SideContentProvider = sideContentProvider;
            PhysicalPropertiesHandler = physicalPropertiesHandler;

            _BindableFactory = bindableFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _SessionProperties = sessionProperties;

            _ReconfigurationHandler = reconfigurationHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _Logger = logger;

            _CurrentPhysicalProperties = new Dictionary<EarSide, PhysicalProperties>();
            _CanChangeTubeLength = new Dictionary<EarSide, bool>();

            // Every side starts with null so later indexer reads in OnEarPieceTypeChanged and
            // UpdateVisibility find a key instead of throwing. The dictionaries already exist here
            // because field initializers run before the constructor body.
            _LastSelectedDomeFVStringId.Add(EarSide.Left, null);
            _LastSelectedDomeFVStringId.Add(EarSide.Right, null);
            _LastSelectedEarmoldFVStringId.Add(EarSide.Left, null);
            _LastSelectedEarmoldFVStringId.Add(EarSide.Right, null);
            _LastSelectedDomeSizeStringId.Add(EarSide.Left, null);
            _LastSelectedDomeSizeStringId.Add(EarSide.Right, null);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Initializes the asynchronous.
        /// </summary>
        /// <returns></returns>
        public override async Task InitializeAsync()
        {
            // avoid initializing content at each new navigation
            if (!IsInitializedAsync)
            {
                // Base initialization runs first. The fitting type is then validated and the CROS
                // overlays set, and only after that are the instrument displays refreshed from the
                // side controls.
                await base.InitializeAsync();
                
                await SyncCROSSettings();
                UpdatePhysicalPropertiesDisplay();
            }
        }

        #endregion

        #region Protected Methods

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.PhysicalProperties);
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            // A single per-side entry is returned. Its sides depend on ConcernedSide, and a screen
            // concerned with one ear also gets the opposite ear as display content.
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();

            #region Content associated with the side of your choice and potentially also of the center panel if the screen allows.

            IInteractionContentPerSide mainContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();

            await AddInteractionContentsForConcernedSide(mainContentsPerSide);

            if (_SessionProperties.IsOneSideConnectedOneSideSimulated())
            {
                // other side disabled, and will stay disabled no matter what.
                var otherSide = _SessionProperties.GetConnectedSide() == EarSide.Right ? EarSide.Left : EarSide.Right;
                // Example: left connected and right simulated gives otherSide Right, so the right
                // items are disabled for the lifetime of this content.
                mainContentsPerSide[otherSide].Items.IsEnabled = false;
            }

            userIteractionContentsCollection.Add(mainContentsPerSide);

            #endregion Content associated with the side of your choice and of the center panel if present.

            #region Content associated with the other side of your choice.

            // Only a first entry holding exactly one side key, and that key being a single ear,
            // gets the opposite ear added; an entry covering both sides already has right, center
            // and left.
            if (userIteractionContentsCollection.Count >= 1 && userIteractionContentsCollection[0].Count == 1)
            {
                if (userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural()))
                {
                    await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
                }
            }
            #endregion Content associated with the other side of your choice.
            return userIteractionContentsCollection;
        }

        /// <summary>
        /// Hook for derived classes, empty here. It is called after an accepted tube change, after
        /// a dome-size change and after every display refresh of a side.
        /// </summary>
        protected virtual void NotifyPhysicalPropertiesChanged()
        {
        }

        protected virtual async Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide == null) return;

            // The snapshot must exist before any control builder runs, since InitializeVents,
            // InitializeTubes, InitializeDomeSizes and the earpiece selector read
            // _CurrentPhysicalProperties[side] for their starting selections.
            SetPhysicalPropertiesAsync();

            // if there is only one side connected, force both sides to be concerned.
            if (_SessionProperties?.IsOneSideConnectedOneSideSimulated() == true)
            {
                ConcernedSide = EarSide.Both;
            }

            // Right is built before the center panel and left, so entries are added to the
            // container in right, center, left order.
            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                await AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
            }

            if (ConcernedSide.ContainsSide(EarSide.Both))
            {
                AddInteractionContentForCenterSide(interactionContentsPerSide);
            }
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                await AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
            }
        }

        /// <summary>
        /// Writes a side's selections to the handler: the vent first (awaited, with gains
        /// recalculated only when updateGains is true), then tube and dome size. A value of another
        /// type than the cast target is passed as null, and a null physicalProperties does nothing.
        /// </summary>
        protected virtual async Task ApplySelectedPhysicalPropertiesForSide(EarSide side, PhysicalProperties physicalProperties, bool updateGains = false)
        {
            if (physicalProperties != null)
            {
                await PhysicalPropertiesHandler.SetVentFeatureValue(side, physicalProperties.Dome as VentFeatureValue, updateGains);
                PhysicalPropertiesHandler.SetCurrentTubeSize(side, physicalProperties.Tube as TubeFeatureValue);
                PhysicalPropertiesHandler.SetCurrentDomeSize(side, physicalProperties.DomeSize as FeatureValue);

                // The dome picture path is read back from the session's active product after the
                // write, so subscribers receive what the session now holds rather than the
                // argument's own path.
                _EventAggregator.GetEvent<VentDomeChangedEvent>().Publish(new EventArgs<string, EarSide>(_SessionProperties.GetActiveProduct(side).VentFeatureValue?.DomePicturePath, side));
            }
        }

        /// <summary>
        /// Runs from the vent combo's selection command with the side as parameter. The new vent is
        /// read from the control, not from the session, and nothing happens when no side is passed
        /// or no vent item is selected.
        /// </summary>
        protected virtual void OnVentChanged(EarSide? side)
        {
            if (side.HasValue)
            {
                var sideViewModel = GetSideViewModel(side.Value);

                var ventItemViewModel = FindFeatureValueActionItem(sideViewModel.Content, PhysicalPropertyTypes.Vent);

                var ventFeatureValue = (ventItemViewModel?.Content?.SelectedItem?.Content as PhysicalPropertiesComboBoxItemImageViewModel)?.FeatureValue as IVentFeatureValue;

                // Remember the previously used dome FeatureValue within the side in case the user switches between Domes and Earmolds.
                if (ventFeatureValue != null)
                {
                    // The currently selected earpiece segment decides which memory the vent id
                    // goes into, so switching between Domes and Earmolds can later restore each
                    // list's own last choice.
                    var earpieceTypeViewModel = side == EarSide.Right ? _RightEarPieceTypeViewModel : _LeftEarPieceTypeViewModel;
                    if (earpieceTypeViewModel != null && earpieceTypeViewModel.SelectedItem != null)
                    {
                        var earpieceType = (earpieceTypeViewModel.SelectedItem as ISegmentedItemViewModel<Earpiece>).Content.EarpieceType;
                        if (earpieceType == EarpieceTypes.Dome)
                        {
                            _LastSelectedDomeFVStringId[(EarSide)side] = ventFeatureValue.FeatureValueId;
                        }
                        else if (earpieceType == EarpieceTypes.Earmold)
                        {
                            _LastSelectedEarmoldFVStringId[(EarSide)side] = ventFeatureValue.FeatureValueId;
                        }
                    }

                    // The tube and dome-size combos follow the new vent: each is shown only when
                    // the vent supports it and the combo has items. For dome sizes this also
                    // reselects a visible size.
                    UpdateVisibility((EarSide)side, sideViewModel.Content, PhysicalPropertyTypes.Tube, ventFeatureValue?.CanSupportTubeSizes ?? false);
                    UpdateVisibility((EarSide)side, sideViewModel.Content, PhysicalPropertyTypes.DomeSize, ventFeatureValue?.CanSupportDomes ?? false);

                    // Pushes the shown values to the side content provider and notifies derived
                    // classes before the copy state is recomputed and the event goes out.
                    UpdatePhysicalPropertiesDisplayForSide((EarSide)side);
                    UpdateCanCopy();
                    // notify the subscribers about the dome change with the actual path
                    _EventAggregator.GetEvent<VentDomeChangedEvent>().Publish(new EventArgs<string, EarSide>(ventFeatureValue.DomePicturePath, (EarSide)side));
                }
            }
        }

        /// <summary>
        /// A tube change is accepted only for a concerned side whose tube is unlocked; on a locked
        /// side the combo is moved back to the snapshot's tube.
        /// </summary>
        protected virtual void OnTubeChanged(EarSide? side)
        {
            // we are not to change the tube for this device (probably because it's in autofit phase 2)
            if (side.HasValue && ConcernedSide.ContainsSide(side.Value))
            {
                // Locked means InitializeTubes found a product with a detectable receiver and a
                // valid receiver attached, or never created an entry for this side.
                if (_CanChangeTubeLength.TryGetValue(side.Value, out bool canChangeTubeLength) && canChangeTubeLength)
                {
                    var tubeItemViewModel = GetSideViewModel(side.Value);
                    if (tubeItemViewModel != null)
                    {
                        // The published value is the tube's display name; no event is raised when
                        // the side shows no tube.
                        var tube = FindSelectedFeatureValue(tubeItemViewModel, PhysicalPropertyTypes.Tube)?.FeatureValueName;
                        if (tube != null)
                        {
                            _EventAggregator.GetEvent<TubeLengthChangedEvent>().Publish(new EventArgs<EarSide, ObjectName>(side.Value, tube));
                        }
                    }

                    NotifyPhysicalPropertiesChanged();
                }
                else
                {
                    // Reverts the visible selection to the snapshot's tube id; if that id is null
                    // or not listed, SelectFeature leaves the current selection unchanged.
                    SelectFeature(side.Value, PhysicalPropertyTypes.Tube, GetCurrentPhysicalProperties(side.Value)?.Tube?.FeatureValueId);
                }

                UpdateCanCopy();
            }
        }

        protected virtual void OnDomeSizeChanged(EarSide? side)
        {
            // Runs from the dome-size combo's selection command for concerned sides only.
            if (side.HasValue && ConcernedSide.ContainsSide(side.Value))
            {
                var sideViewModel = GetSideViewModel(side.Value);
                var domeSizeItemViewModel = FindFeatureValueActionItem(sideViewModel.Content, PhysicalPropertyTypes.DomeSize);
                var domeSizeFeatureValue = (domeSizeItemViewModel?.Content?.SelectedItem?.Content as PhysicalPropertiesComboBoxItemImageViewModel)?.FeatureValue;

                // Remember the previously used Dome dome size FeatureValue within the side in case the user switches between Domes and Earmolds.
                var earpieceTypeViewModel = side == EarSide.Right ? _RightEarPieceTypeViewModel : _LeftEarPieceTypeViewModel;
                // Only a dome size chosen while Domes is the selected earpiece type is remembered;
                // UpdateVisibility reselects it the next time the vent changes.
                if (earpieceTypeViewModel != null && earpieceTypeViewModel.SelectedItem != null)
                {
                    var earpieceType = (earpieceTypeViewModel.SelectedItem as ISegmentedItemViewModel<Earpiece>).Content.EarpieceType;
                    if (earpieceType == EarpieceTypes.Dome)
                    {
                        _LastSelectedDomeSizeStringId[(EarSide)side] = domeSizeFeatureValue?.FeatureValueId;
                    }
                }

                NotifyPhysicalPropertiesChanged();
                UpdateCanCopy();
            }
        }

        /// <summary>
        /// Reads what the side's controls show, not the session: the vent, tube and dome size come
        /// from the combos, or the vent from a single-value text item. Returns null when the side's
        /// container has not been built, and a missing or unselected control gives a null member.
        /// </summary>
        protected PhysicalProperties GetPhysicalProperties(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);
            var sideViewModel = GetSideViewModel(side);
            PhysicalProperties physicalProperties = null;
            if (sideViewModel != null)
            {
                physicalProperties = new PhysicalProperties(FindSelectedFeatureValue(sideViewModel, PhysicalPropertyTypes.Vent),
                                                    FindSelectedFeatureValue(sideViewModel, PhysicalPropertyTypes.Tube),
                                                    FindSelectedFeatureValue(sideViewModel, PhysicalPropertyTypes.DomeSize));
                CyveZoLogger.Instance.Log($"PhysicalProperties:: PhysicalProperties={physicalProperties}", Category.Information);
            }

            return physicalProperties;
        }

        /// <summary>
        /// Returns the session snapshot captured by SetPhysicalPropertiesAsync, or null when the
        /// side was not captured; unlike GetPhysicalProperties it does not look at the controls.
        /// </summary>
        protected PhysicalProperties GetCurrentPhysicalProperties(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);
            if (!_CurrentPhysicalProperties.TryGetValue(side, out PhysicalProperties physicalProperties))
            {
                physicalProperties = null;
            }
            CyveZoLogger.Instance.Log($"PhysicalProperties:: CurrentPhysicalProperties={physicalProperties}", Category.Information);

            return physicalProperties;
        }

        /// <summary>
        /// Selects the item whose feature value id equals featureValueId and returns its value. If
        /// no item matches or the combo is missing, the current selection is returned unchanged,
        /// and that is null when nothing is selected.
        /// </summary>
        protected IFeatureValue SelectFeature(EarSide side, PhysicalPropertyTypes physicalPropertyType, string featureValueId)
        {
            IFeatureValue selectedFeatureValue = null;
            var sideViewModel = GetSideViewModel(side);
            var itemViewModel = FindFeatureValueActionItem(sideViewModel.Content, physicalPropertyType);
            selectedFeatureValue = (itemViewModel?.Content?.SelectedItem?.Content as PhysicalPropertiesComboBoxItemImageViewModel)?.FeatureValue;
            if (itemViewModel?.Content != null)
            {
                var viewModel = itemViewModel.Content.ItemsSource?.FirstOrDefault(x => x.Content is PhysicalPropertiesComboBoxItemImageViewModel imageItem && imageItem.FeatureValue?.FeatureValueId == featureValueId);
                if ((viewModel as IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemImageViewModel>)?.Content?.FeatureValue != null)
                {
                    itemViewModel.Content.SelectedItem = viewModel;
                    selectedFeatureValue = (itemViewModel.Content.SelectedItem?.Content as PhysicalPropertiesComboBoxItemImageViewModel)?.FeatureValue;
                }
            }
            return selectedFeatureValue;
        }

        /// <summary>
        /// Copy variant of SelectFeature that can also match on the string id. The returned value
        /// starts as whatever the target side currently shows, from a combo or a single-value text
        /// item, and changes only when a match is selected.
        /// </summary>
        protected IFeatureValue SelectOnCopyFeature(EarSide side, PhysicalPropertyTypes physicalPropertyType, string featureValueId, string featureValueStringId)
        {
            var sideViewModel = GetSideViewModel(side);
            var selectedFeatureValue = FindFeatureValueActionItemContent(sideViewModel?.Content, physicalPropertyType);
            var itemViewModel = FindFeatureValueActionItem(sideViewModel.Content, physicalPropertyType);
            if (itemViewModel?.Content != null)
            {
                //Find by Id
                //Find by Id and string id only for tube size.
                Func<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>, bool> findById = null, findById1 = null;
                // Per-side tube ids are compared without their last character, so ids that differ
                // only there match. For example "T10R" and "T10L" both reduce to "T10". Because
                // IsPerSideTubeValue looks for the letters anywhere, any tube id containing them
                // is compared this way.
                if (physicalPropertyType == PhysicalPropertyTypes.Tube && IsPerSideTubeValue(featureValueId))
                {
                    string trimmedFeatureValueId = featureValueId?.Substring(0, featureValueId.Length - 1);
                    findById = x => x.Content is PhysicalPropertiesComboBoxItemImageViewModel viewModel && viewModel?.FeatureValue?.FeatureValueId?.Substring(0, viewModel.FeatureValue.FeatureValueId.Length - 1) == trimmedFeatureValueId;
                    // The stricter predicate also requires the string ids to resolve to the same
                    // text through the string service, so two differently numbered ids with equal
                    // wording still match.
                    findById1 = x => x.Content is PhysicalPropertiesComboBoxItemImageViewModel viewModel && viewModel?.FeatureValue?.FeatureValueId?.Substring(0, viewModel.FeatureValue.FeatureValueId.Length - 1) == trimmedFeatureValueId && StringService.GetStringValueByID(viewModel?.FeatureValue?.FeatureValueStringId) == StringService.GetStringValueByID(featureValueStringId);
                }
                else
                {
                    findById = x => x.Content is PhysicalPropertiesComboBoxItemImageViewModel viewModel && viewModel?.FeatureValue?.FeatureValueId == featureValueId;
                    findById1 = x => x.Content is PhysicalPropertiesComboBoxItemImageViewModel viewModel && viewModel?.FeatureValue?.FeatureValueId == featureValueId && viewModel?.FeatureValue?.FeatureValueStringId == featureValueStringId;
                }
                // viewModel is the first id-only match. When a string id is given, pmVm comes from
                // the stricter match and only decides whether a selection happens; otherwise pmVm
                // is viewModel's own content.
                var viewModel = itemViewModel.Content.ItemsSource?.FirstOrDefault(findById);
                //find by Id and string id.
                var pmVm = !string.IsNullOrEmpty(featureValueStringId) ? (itemViewModel.Content.ItemsSource?.FirstOrDefault(findById1))?.Content as PhysicalPropertiesComboBoxItemImageViewModel : viewModel?.Content as PhysicalPropertiesComboBoxItemImageViewModel;
                if (pmVm?.FeatureValue != null)
                {
                    // The item selected is always the id-only match found above, whichever
                    // predicate produced pmVm.
                    itemViewModel.Content.SelectedItem = viewModel;
                    selectedFeatureValue = (itemViewModel.Content.SelectedItem?.Content as PhysicalPropertiesComboBoxItemImageViewModel).FeatureValue;
                }
            }
            return selectedFeatureValue;
        }

        /// <summary>
        /// Last vent id chosen per side while Domes, respectively Earmolds, was the selected
        /// earpiece type, and the last dome size chosen under Domes. Each stays null until the user
        /// picks one; they are read when the earpiece type switches and when dome-size visibility
        /// is recomputed.
        /// </summary>
        private readonly Dictionary<EarSide, string> _LastSelectedDomeFVStringId = new Dictionary<EarSide, string>();
        private readonly Dictionary<EarSide, string> _LastSelectedEarmoldFVStringId = new Dictionary<EarSide, string>();
        private readonly Dictionary<EarSide, string> _LastSelectedDomeSizeStringId = new Dictionary<EarSide, string>();
        protected override void Dispose(bool disposing)
        {
            // Clears the per-side memories, then lets the base dispose.
            _LastSelectedDomeFVStringId.Clear();
            _LastSelectedEarmoldFVStringId.Clear();
            _LastSelectedDomeSizeStringId.Clear();
            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods

        private bool IsPerSideTubeValue(string featureValueId)
        {
            // Null or empty ids are never per-side. Any other id containing either letter counts,
            // wherever the letter appears.
            return !string.IsNullOrEmpty(featureValueId) && (featureValueId.Contains(_TubeSideLeft) || featureValueId.Contains(_TubeSideRight));
        }

        private async Task SyncCROSSettings()
        {
            // Runs first because it may change the fitting type read next, for example moving a
            // CROS session without CROS-capable devices to Bilateral or Monaural.
            await ValidateAndSetFittingType();

            var fittingType = _SessionProperties.FittingType;
            // disable overlay instrument by default
            if (fittingType == FittingTypes.CROS)
            {
                CrosBiCrosTxSide = _CrosBiCrosHandler.TxSide;
                var side = _CrosBiCrosTxSide.GetValueOrDefault();
                var instrumentSideTx = _SideContentProvider.GetInstrumentViewModel(side);
                if (instrumentSideTx != null)
                {
                    instrumentSideTx.IsCrosOverlayVisible = true;
                }

                var instrumentSideRx = _SideContentProvider.GetInstrumentViewModel(side.ReturnOppositeSide());
                if (instrumentSideRx != null)
                {
                    instrumentSideRx.IsCrosOverlayVisible = false;
                }
            }
            else
            {
                var instrumentSideRight = _SideContentProvider.GetInstrumentViewModel(EarSide.Right);
                if (instrumentSideRight != null)
                {
                    instrumentSideRight.IsCrosOverlayVisible = false;
                }
                var instrumentSideLeft = _SideContentProvider.GetInstrumentViewModel(EarSide.Left);
                if (instrumentSideLeft != null)
                {
                    instrumentSideLeft.IsCrosOverlayVisible = false;
                }
            }
        }

        private IActionItemViewModel<IObjectSegmentedControlViewModel> InitializeEarpieceTypeSelector(EarSide side, IEnumerable<IFeature> features)
        {
            // The preselected segment is the earpiece type of the vent chosen by the same rule as
            // InitializeVents: the snapshot's vent id, else the feature's current value, else the
            // first vent. Without a VentConfiguration feature the selector is still stored for the
            // side, but it stays empty and has no selection command.
            var boxViewModel = PresentationFactory.CreatePhysicalPropertiesSegmentedControlActionItem(GetString("11385"), null, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightTubeItems : PhysicalPropertiesAutomationIds.LeftTubeItems);

            var earPieceTypeViewModel = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();

            // Domes & Earmolds

            VentFeature ventFeature = features.OfType<VentFeature>().Where((feature) => feature.FeatureID == "VentConfiguration").FirstOrDefault();
            if (ventFeature != null)
            {
                var currentFeatureValueId = _CurrentPhysicalProperties[side].Dome?.FeatureValueId;

                if (string.IsNullOrEmpty(currentFeatureValueId))
                {
                    currentFeatureValueId = ventFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == ventFeature.CurrentFeatureValue)?.FeatureValueId;
                }

                IVentFeatureValue selectedDomeFeatureValue = (IVentFeatureValue)(ventFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == currentFeatureValueId) ??
                                                             ventFeature.FeatureValues.FirstOrDefault());
                var selectedEarpieceType = selectedDomeFeatureValue.EarpieceType;

                var earpieceDomes = new Earpiece() { EarpieceType = EarpieceTypes.Dome, EarpieceDescription = GetString("11386") };
                var segmentedItemDomes = _ControlsExtendedFactory.CreateSegmentedItemViewModel<Earpiece>();
                segmentedItemDomes.DisplayContent = earpieceDomes.EarpieceDescription;
                segmentedItemDomes.Content = earpieceDomes;
                segmentedItemDomes.IsSelected = selectedEarpieceType == earpieceDomes.EarpieceType;
                earPieceTypeViewModel.AddItem(segmentedItemDomes);

                var earpieceEarmoldss = new Earpiece() { EarpieceType = EarpieceTypes.Earmold, EarpieceDescription = GetString("11387") };
                var segmentedItemEarmolds = _ControlsExtendedFactory.CreateSegmentedItemViewModel<Earpiece>();
                segmentedItemEarmolds.DisplayContent = earpieceEarmoldss.EarpieceDescription;
                segmentedItemEarmolds.Content = earpieceEarmoldss;
                segmentedItemEarmolds.IsSelected = selectedEarpieceType == earpieceEarmoldss.EarpieceType;
                earPieceTypeViewModel.AddItem(segmentedItemEarmolds);

                // Changing the segment passes the newly selected earpiece to OnEarPieceTypeChanged
                // for this side; the automation id identifies the command by side.
                earPieceTypeViewModel.SelectionChangedCommand = new AnalyticsDelegateCommand(() => OnEarPieceTypeChanged(side, (earPieceTypeViewModel.SelectedItem as ISegmentedItemViewModel<Earpiece>).Content), side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightVentItems : PhysicalPropertiesAutomationIds.LeftVentItems);
            }

            boxViewModel.Content = earPieceTypeViewModel;
            if (side == EarSide.Right)
                _RightEarPieceTypeViewModel = earPieceTypeViewModel;
            else
                _LeftEarPieceTypeViewModel = earPieceTypeViewModel;

            return boxViewModel;
        }

        /// <summary>
        /// Refills the vent combo with only the values of the chosen earpiece type. The remembered
        /// id for that type is used if one exists, otherwise the snapshot's vent. If that id is not
        /// in the filtered list, the recommended vent is selected, or the first one.
        /// </summary>
        private void OnEarPieceTypeChanged(EarSide side, Earpiece selectedEarpiece)
        {
            var sideViewModel = GetSideViewModel(side);

            var ventItemViewModel = FindFeatureValueActionItem(sideViewModel.Content, PhysicalPropertyTypes.Vent);
            // The current vent already has the requested type, for example Domes clicked again
            // while a dome is selected, so nothing is rebuilt and the memories stay as they are.
            if (((ventItemViewModel.Content.SelectedItem.Content as PhysicalPropertiesComboBoxItemImageViewModel).FeatureValue as VentFeatureValue).EarpieceType == selectedEarpiece.EarpieceType)
            {
                return; // no earpiece type change so keep doing nothing.
            }

            var features = GetPhysicalPropertyFeatures(side);
            VentFeature ventFeature = features.OfType<VentFeature>().Where((feature) => feature.FeatureID == "VentConfiguration").FirstOrDefault();
            // A side without a selector has no segment to update, so the vent list is left
            // untouched.
            if (FindEarpieceTypeViewModel(side) == null)
            {
                return;
            }
            if (ventFeature != null)
            {
                //update earpice type buttons
                var earPieceTypeViewModel = side == EarSide.Right ? _RightEarPieceTypeViewModel : _LeftEarPieceTypeViewModel;
                // The segment is set explicitly because OnCopy calls this method for the target
                // side without anyone touching that side's selector.
                var segmentedItemModel = (earPieceTypeViewModel.ItemsSource.Where(a =>
                            (a as ISegmentedItemViewModel<Earpiece>).Content.EarpieceType ==
                            selectedEarpiece.EarpieceType)).FirstOrDefault() as ISegmentedItemViewModel<Earpiece>;                //previous selected dome fvstringid or currently selected dome fvstringid
                earPieceTypeViewModel.SelectedItem = segmentedItemModel;
                var filteredFVs = ventFeature.FeatureValues.Where(fv => ((IVentFeatureValue)fv).EarpieceType == selectedEarpiece.EarpieceType);
                // Dome and Earmold each restore their own remembered vent, so switching back and
                // forth returns the user to the last item picked in each list.
                string newSelectedFeatureValueId = (selectedEarpiece.EarpieceType == EarpieceTypes.Dome ? _LastSelectedDomeFVStringId[side] : _LastSelectedEarmoldFVStringId[side]);
                InitializeComboBoxViewModel(ventItemViewModel.Content, filteredFVs, newSelectedFeatureValueId, side, "VentConfiguration", true);
                var selectedFeatureValueId = newSelectedFeatureValueId ?? _CurrentPhysicalProperties[side].Dome?.FeatureValueId;
                InitializeDomeAndRecommended(ventItemViewModel.Content, side, ventFeature, selectedFeatureValueId);
            }
        }

        private async Task ValidateAndSetFittingType()
        {
            // A CROS session without CROS-capable devices falls back to Bilateral when both active
            // products exist, else Monaural. Otherwise, when the CROS handler requires a forced Tx
            // side, that side is applied and the session is switched to CROS if it is not already.
            if (_SessionProperties.FittingType == FittingTypes.CROS && !_CrosBiCrosHandler.IsSessionWithCrosSupportedDevices())
            {
                FittingTypes sessionFittingType = _SessionProperties.LeftActiveProduct != null && _SessionProperties.RightActiveProduct != null ? FittingTypes.Bilateral : FittingTypes.Monaural;
                await _SessionProperties.SetSessionFittingType(sessionFittingType);
            }
            else if (_CrosBiCrosHandler.IsCrosWithForcedTxSide())
            {
                await _CrosBiCrosHandler.SetForcedTxSide();
                if (_SessionProperties.FittingType != FittingTypes.CROS)
                {
                    await _SessionProperties.SetSessionFittingType(FittingTypes.CROS);
                }
            }
        }

        /// <summary>
        /// Gets the physical property features for a specific side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>features for a specific side</returns>
        private IEnumerable<Feature> GetPhysicalPropertyFeatures(EarSide side)
        {
            // Returns null when there is no product information for the side. A calibrated
            // device's features are read with the calibration's configuration; otherwise the
            // product's own current configuration is used.
            ProductInformation productInformation = GetProductInformation(side);
            if (productInformation != null)
            {
                if (productInformation.DeviceCalibration != null)
                {
                    return PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(side, productInformation.Product, productInformation.DeviceCalibration.DeviceConfig, VentTypes.Regular);
                }

                //to a save a product information call when there is only 1 connected product just use product information product instead
                if (productInformation.Product == null && _SessionProperties != null && _SessionProperties.IsOneSideConnectedOneSideSimulated() && side == _SessionProperties.GetSimulatedSide())
                {
                    productInformation.Product = (side == EarSide.Right ? _SessionProperties.RightActiveProduct.ProductStore : _SessionProperties.LeftActiveProduct.ProductStore) as CyveZo.Fuse3.DomainSupport.Product;
                }

                return PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(side, productInformation.Product, productInformation.Product.CurrentDeviceConfig, VentTypes.Regular);
            }
            return null;
        }

        /// <summary>
        /// Validates if the physical properties screen is should reset the values for the specific side.
        /// Scenario 1 - we navigated to the physical properties screen as part of autofit process and not as
        /// part of the theme selection process. In this scenario we will need to re-initialize the values on every
        /// navigation.
        /// Scenario 2 - A device on the specific side has been reconfigured.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        private bool ShouldResetPhysicalProperties(EarSide side)
        {
            // Either condition alone is enough for a reset.
            return NavigatedToPhysPropretiesInAutofit() || IsReconfiguringSide(side);
        }

        /// <summary>
        /// Determines whether [navigated to phys propreties in autofit].
        /// </summary>
        /// <returns></returns>
        private bool NavigatedToPhysPropretiesInAutofit() => _SessionProperties?.IsInAutoFit == true && string.IsNullOrWhiteSpace(DialogId);

        /// <summary>
        /// Determines whether [is reconfiguring side] [the specified side].
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>
        ///   <c>true</c> if [is reconfiguring side] [the specified side]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsReconfiguringSide(EarSide side)
        {
            // The check is by reference: a side counts as reconfiguring when the product
            // information's calibration and the product's current calibration are different
            // objects, including when exactly one of them is null.
            return !ReferenceEquals(GetProductInformation(side)?.DeviceCalibration, GetProduct(side)?.CurrentDeviceCalibration);
        }

        /// <summary>
        /// Gets the session physical properties.
        /// </summary>
        /// <returns>The physical properties object</returns>
        private PhysicalProperties GetSessionPhysicalProperties(EarSide side)
        {
            // Only concerned sides are read, plus any side with an active product in a
            // one-connected, one-simulated session; every other side gets null.
            PhysicalProperties sessionPhysicalProperties = null;

            var concernedSide = ConcernedSide.ContainsSide(side);

            if (!concernedSide && _SessionProperties != null && _SessionProperties.IsOneSideConnectedOneSideSimulated())
            {
                IActiveProduct activeProduct = side == EarSide.Right ? _SessionProperties.RightActiveProduct : _SessionProperties.LeftActiveProduct;

                if (activeProduct != null)
                {
                    concernedSide = true;
                }
            }

            if (concernedSide)
            {
                // Each value is the handler's current value for the side, so the snapshot reflects
                // the session at the moment SetPhysicalPropertiesAsync runs.
                var ventFeatureValue = PhysicalPropertiesHandler.GetCurrentVentFeatureValue(side);
                var tubeFeatureValue = PhysicalPropertiesHandler.GetCurrentTubeSize(side);
                var domeFeatureValue = PhysicalPropertiesHandler.GetCurrentDomeSize(side);

                sessionPhysicalProperties = new PhysicalProperties(ventFeatureValue, tubeFeatureValue, domeFeatureValue);
            }
            
            return sessionPhysicalProperties;
        }

        protected void SetPhysicalPropertiesAsync(EarSide side = EarSide.Both)
        {
            // Both ears are re-read from the session and replace the previous snapshot, so entries
            // for sides that no longer qualify become null.
            _CurrentPhysicalProperties[EarSide.Left] = GetSessionPhysicalProperties(EarSide.Left);
            _CurrentPhysicalProperties[EarSide.Right] = GetSessionPhysicalProperties(EarSide.Right);
        }

        private void UpdatePhysicalPropertiesDisplay()
        {
            // Left is refreshed before right, and only concerned sides are pushed to the content
            // provider.
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                UpdatePhysicalPropertiesDisplayForSide(EarSide.Left);
            }

            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                UpdatePhysicalPropertiesDisplayForSide(EarSide.Right);
            }
        }

        private async Task AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            // Each side container is created and stored in its field before its controls are
            // built, because the tube and dome-size builders look up the vent item through
            // GetSideViewModel.
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            if (side == EarSide.Right)
            {
                _RightActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                await AddPhysicalPropertiesForSide(EarSide.Right, GetPhysicalPropertyFeatures(EarSide.Right), _RightActionContentViewModel);
                itemsViewModel.AddContent(_RightActionContentViewModel);
            }

            if (side == EarSide.Left)
            {
                _LeftActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                await AddPhysicalPropertiesForSide(EarSide.Left, GetPhysicalPropertyFeatures(EarSide.Left), _LeftActionContentViewModel);
                itemsViewModel.AddContent(_LeftActionContentViewModel);
            }
            interactionContentsPerSide.Add(side, itemsViewModel);
        }

        /// <summary>
        /// Builds the same controls as AddInteractionContentForSide but returns the container
        /// itself, disabled unless enabled is true, for display of the other ear. Returns null for
        /// Both.
        /// </summary>
        private async Task<object> InteractionContentForSide(EarSide side, bool enabled = false)
        {
            if (!side.IsMonaural()) return null;
            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> rightLeftViewModel = null;
            if (side == EarSide.Right)
            {
                _RightActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                await AddPhysicalPropertiesForSide(EarSide.Right, GetPhysicalPropertyFeatures(EarSide.Right), _RightActionContentViewModel);
                rightLeftViewModel = _RightActionContentViewModel;
            }

            if (side == EarSide.Left)
            {
                _LeftActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                await AddPhysicalPropertiesForSide(EarSide.Left, GetPhysicalPropertyFeatures(EarSide.Left), _LeftActionContentViewModel);
                rightLeftViewModel = _LeftActionContentViewModel;
            }
            rightLeftViewModel.IsEnabled = enabled;
            return rightLeftViewModel;
        }

        private void AddInteractionContentForCenterSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Center panel: a right arrow, the copy text and a left arrow. Both buttons share one
            // command, and each button's parameter is the source side whose values are copied to
            // the opposite ear.
            var itemsViewModelArrows = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModelArrows.Orientation = ItemOrientation.Horizontal;
            itemsViewModelArrows.Spacing = MaterialAllSizes.XXXSmall;
            // ObservesProperty makes Prism re-query CanDoCopy whenever CanCopySide raises a
            // change, so both arrows enable and disable together after each UpdateCanCopy.
            var canDoCopy = new DelegateCommand<EarSide?>(OnCopy, CanDoCopy)
                            .ObservesProperty(() => CanCopySide);
            itemsViewModelArrows.AddContent(PresentationFactory.CreateBindableButtonViewModel(canDoCopy, EarSide.Right, IconTypes.ArrowRight, null, StringService.GetString("9658"), true, string.Empty));

            var vmText = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
            vmText.Text = GetString("5488");
            itemsViewModelArrows.AddContent(vmText);
            itemsViewModelArrows.AddContent(PresentationFactory.CreateBindableButtonViewModel(canDoCopy, EarSide.Left, IconTypes.ArrowLeft, null, StringService.GetString("9659"), true, string.Empty));

            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            itemsViewModel.AddContent(PresentationFactory.CreateBindableContentControlViewModel(itemsViewModelArrows, true));
            interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
        }

        /// <summary>
        /// Adds the physical properties for side.
        /// </summary>
        /// <param name="side">Side of the screen to display the content.</param>
        /// <param name="features">The features available for display.</param>
        /// <param name="viewModel">The tape of visual representation of the feature value Info.</param>
        private Task AddPhysicalPropertiesForSide(EarSide side, IEnumerable<IFeature> features, IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> viewModel)
        {
            // Null features leave the container empty, and the copy state is then not updated.
            if (features != null)
            {
                var ventFeature = features.OfType<VentFeature>().Where((feature) => feature.FeatureID == "VentConfiguration").FirstOrDefault();
                var featureValues = ventFeature?.FeatureValues;
                // The Domes/Earmolds selector is added only when vents exist, the vent feature's
                // tube is None, and its values mix dome-capable and non-dome-capable entries; with
                // only one kind there is nothing to switch between.
                if (featureValues != null && featureValues.Count > 0 && ventFeature.Tube == Tubes.None)
                {
                    // if there are valid domes (notification vent for example would only have tube not supported message), and earpiece selector is not already there then insert earpiece selector
                    if (ventFeature.FeatureValues.Any(fv => ((VentFeatureValue)fv).CanSupportDomes))
                    {
                        if (ventFeature.FeatureValues.Any(fv => !((VentFeatureValue)fv).CanSupportDomes))
                        {
                            viewModel.Content.AddItem(InitializeEarpieceTypeSelector(side, features));
                        }
                    }
                }

                // A single vent value is shown as read-only text. Any other count, including zero
                // values or no vent feature at all, is shown as a combo.
                if (featureValues?.Count == 1)
                {
                    viewModel.Content.AddItem(InitializeSingleVent(featureValues!.FirstOrDefault(), side));
                }
                else
                {
                    viewModel.Content.AddItem(InitializeVents(features, side));
                }
                
                // Order matters: the tube and dome-size builders read the vent item already added
                // above to decide their visibility.
                viewModel.Content.AddItem(InitializeTubes(features, side));
                viewModel.Content.AddItem(InitializeDomeSizes(features, side));
                // The recommended legend is added only on non-Tx sides that have a recommended
                // vent id for the current device configuration.
                if (!IsTxSide(side) && !string.IsNullOrEmpty(GetRecommendedFeatureValueId(side, ventFeature, GetDeviceConfiguration(side))))
                {
                    viewModel.Content.AddItem(InitializeRecommendedLegend(side));
                }

                UpdateCanCopy();
            }

            return Task.CompletedTask;
        }

        private bool IsTxSide(EarSide side)
        {
            // A side is Tx if the handler says so, or, in a CROS session without a forced Tx side,
            // when it is the single ear the handler reports as its Tx side.
            return _CrosBiCrosHandler.IsTxSide(side) ||
                    (
                        !_CrosBiCrosHandler.IsCrosWithForcedTxSide() && 
                           _SessionProperties.FittingType == FittingTypes.CROS && 
                           side.IsMonaural() && 
                           _CrosBiCrosHandler.TxSide == side
                    );
        }

        private DeviceConfiguration GetDeviceConfiguration(EarSide side)
        {
            // The simulated side of a one-connected session reads the configuration stored on its
            // active product instead of asking for product information.
            DeviceConfiguration deviceConfiguration;
            //to avoid a product information call when there is only 1 side connected
            if (_SessionProperties != null && _SessionProperties.IsOneSideConnectedOneSideSimulated() && side == _SessionProperties.GetSimulatedSide())
            {
                deviceConfiguration = side == EarSide.Right ? _SessionProperties.RightActiveProduct.ProductStore.CurrentDeviceConfig : _SessionProperties.LeftActiveProduct.ProductStore.CurrentDeviceConfig;
            }
            else
            {
                deviceConfiguration = GetProductInformation(side).DeviceCalibration.DeviceConfig;
            }

            return deviceConfiguration;
        }

        private IBindableContentControlViewModel InitializeRecommendedLegend(EarSide side)
        {
            // Footnote row with a filled star icon and the side as its title tag; it is built
            // disabled so it is never interactive.
            var vmLegend = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Footnote);
            vmLegend.Title.Text = GetString("10870");
            vmLegend.Title.Tag = side;
            vmLegend.Thumbnail.Content = IconTypes.StarFilled;
            vmLegend.ThumbnailTitleSpacing = MaterialAllSizes.Small;
            var bvmLegend = PresentationFactory.CreateBindableContentControlViewModel(vmLegend, false);
            bvmLegend.IsEnabled = false;
            return bvmLegend;
        }

        private IActionItemViewModel<ITextViewModel> InitializeSingleVent(FeatureValue ventFeatureValue, EarSide side)
        {
            // Used when a side has exactly one vent value. The value itself is stored as the text
            // content, and FindFeatureValueActionItemContent reads it back from there because no
            // vent combo exists.
            var singleDomeVM = PresentationFactory.CreateTextViewActionItem(GetString("9537"), LayoutTypes.Information, PhysicalPropertyTypes.Vent, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightVentItems : PhysicalPropertiesAutomationIds.LeftVentItems);
            singleDomeVM.ContentThumbnail.Content = ProgressStates.Good;
            singleDomeVM.ContentThumbnail.ToolTip = GetString("9540");
            if (ventFeatureValue != null)
            {
                singleDomeVM.Content.Text = ventFeatureValue;
                singleDomeVM.Content.AutomationId = PhysicalPropertiesAutomationIds.GetVentItemsAutomationIds(side.ToString(), ventFeatureValue.RatatoskID);
            }
            return singleDomeVM;
        }

        private IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>> InitializeVents(IEnumerable<IFeature> features, EarSide side)
        {
            // The tag's Tag value is what FindFeatureValueActionItem later compares against to
            // locate this combo.
            IComboBoxTag tag = new ComboBoxTag()
            {
                ItemTemplateSelector = ItemTemplateSelectorFunction?.Invoke(),
                Tag = PhysicalPropertyTypes.Vent,
                ComboBoxItemHeight = 50,
            };
            var itemViewModel = PresentationFactory.CreatePhysicalPropertiesComboBoxActionItem(GetString("9537"), tag, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightVentItems : PhysicalPropertiesAutomationIds.LeftVentItems);

            if (features != null)
            {
                itemViewModel.ContentThumbnail.Content = ProgressStates.Good;
                itemViewModel.ContentThumbnail.ToolTip = GetString("9540");

                VentFeature ventFeature = features.OfType<VentFeature>().Where((feature) => feature.FeatureID == "VentConfiguration").FirstOrDefault();
                if (ventFeature != null)
                {
                    // Starting vent: the snapshot's id, else the id equal to the feature's current
                    // value, else none. The earpiece type of that vent, or of the first vent when
                    // none matches, filters the list. For example, a session earmold lists only
                    // earmold vents.
                    var currentFeatureValueId = _CurrentPhysicalProperties[side].Dome?.FeatureValueId;

                    if (string.IsNullOrEmpty(currentFeatureValueId))
                    {
                        currentFeatureValueId = ventFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == ventFeature.CurrentFeatureValue)?.FeatureValueId;
                    }

                    IVentFeatureValue selectedDomeFeatureValue = (IVentFeatureValue)(ventFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == currentFeatureValueId) ??
                                                                 ventFeature.FeatureValues.FirstOrDefault());
                    var selectedEarpieceType = selectedDomeFeatureValue.EarpieceType;
                    var currentModeFilteredFVs = ventFeature.FeatureValues.Where(fv => ((IVentFeatureValue)fv).EarpieceType == selectedEarpieceType);

                    InitializeComboBoxViewModel(itemViewModel.Content, currentModeFilteredFVs, currentFeatureValueId, side, "VentConfiguration", true);

                    // May override the combo's initial pick: the starting id wins if it is listed;
                    // otherwise the recommended vent is selected.
                    InitializeDomeAndRecommended(itemViewModel.Content, side, ventFeature, currentFeatureValueId);

                    // The side is passed as the command parameter so one handler serves both ears.
                    itemViewModel.Content.SelectionChangedCommand = new DelegateCommand<EarSide?>(OnVentChanged);
                    itemViewModel.Content.SelectionChangedCommandParameter = side;
                }
            }

            // The vent combo stays visible whenever it has at least one item.
            UpdateVisibility(side, itemViewModel, PhysicalPropertyTypes.Vent);

            return itemViewModel;
        }

        private IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>> InitializeTubes(IEnumerable<IFeature> features, EarSide side)
        {
            IComboBoxTag tag = new ComboBoxTag()
            {
                ItemTemplateSelector = ItemTemplateSelectorFunction?.Invoke(), Tag = PhysicalPropertyTypes.Tube,
            };
            var itemViewModel = PresentationFactory
                .CreatePhysicalPropertiesComboBoxActionItem(GetString("9539"), tag, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightTubeItems : PhysicalPropertiesAutomationIds.LeftTubeItems);

            // Reads the vent already added to this side's container. Only a vent that supports
            // tube sizes fills and shows the tube combo; otherwise the combo stays empty and
            // hidden.
            var ventFeature = FindSelectedFeatureValue(GetSideViewModel(side), PhysicalPropertyTypes.Vent) as IVentFeatureValue;
            bool canSupportTubeSizes = ventFeature?.CanSupportTubeSizes ?? false;
            if (features != null && canSupportTubeSizes)
            {
                TubeFeature tubesFeature = features.OfType<TubeFeature>().Where((feature) => feature.FeatureID == "JALLERIX.TubeSize").FirstOrDefault();
                if (tubesFeature != null)
                {
                    string selectedTubeFVId = string.Empty;
                    // The tube is unlocked by default. A product with a detectable receiver locks
                    // it when a valid receiver is attached, and then the device's current tube
                    // value is preselected.
                    _CanChangeTubeLength[side] = true;

                    var productInformation = GetProductInformation(side);
                    var product = productInformation?.Product;

                    if (product != null && product.IsDetectableReceiverSupported) // only v5 or below check for device receiver detected.
                    {
                        itemViewModel.ContentThumbnail.Content = ProgressStates.Good;
                        itemViewModel.ContentThumbnail.ToolTip = GetString("10574");
                        _CanChangeTubeLength[side] = !(productInformation.DeviceInformation?.ReceiverData?.IsValidReceiverAttached() ?? false);
                        if (tubesFeature.CurrentFeatureValue != null)
                        {
                            selectedTubeFVId = tubesFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == tubesFeature.CurrentFeatureValue).FeatureValueId;
                        }
                    }

                    // Without a device value the snapshot's tube id is used. If that id is null or
                    // not listed, InitializeComboBoxViewModel selects the first tube.
                    if (string.IsNullOrEmpty(selectedTubeFVId))
                    {
                        selectedTubeFVId = _CurrentPhysicalProperties[side].Tube?.FeatureValueId;
                    }

                    // The combo's enabled state mirrors the lock, so a side with an attached
                    // receiver shows its tube but cannot change it.
                    var selectedTubeFV = InitializeComboBoxViewModel(itemViewModel.Content, tubesFeature.FeatureValues, selectedTubeFVId, side, "JALLERIX.TubeSize", _CanChangeTubeLength[side]);
                    itemViewModel.Content.SelectionChangedCommand = new DelegateCommand<EarSide?>(OnTubeChanged);
                    itemViewModel.Content.SelectionChangedCommandParameter = side;
                    // Publishes the initial tube name so listeners start in step with the combo;
                    // the name is null when the list is empty.
                    _EventAggregator.GetEvent<TubeLengthChangedEvent>().Publish(new EventArgs<EarSide, ObjectName>(side, selectedTubeFV?.FeatureValueName));
                }
            }

            UpdateVisibility(side, itemViewModel, PhysicalPropertyTypes.Tube, canSupportTubeSizes);

            return itemViewModel;
        }

        private IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>> InitializeDomeSizes(IEnumerable<IFeature> features, EarSide side)
        {
            IComboBoxTag tag = new ComboBoxTag()
            {
                ItemTemplateSelector = ItemTemplateSelectorFunction?.Invoke(),
                Tag = PhysicalPropertyTypes.DomeSize,
            };
            var itemViewModel = PresentationFactory
                .CreatePhysicalPropertiesComboBoxActionItem(GetString("1541"), tag, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightDomeSizeItems : PhysicalPropertiesAutomationIds.LeftDomeSizeItems);

            if (features != null)
            {
                Feature domeFeature = features.OfType<Feature>().Where((feature) => feature.FeatureID == "JALLERIX.DomeSize")
                    .FirstOrDefault();
                if (domeFeature != null)
                {
                    // The starting dome size comes only from the snapshot; UpdateVisibility below
                    // hides sizes the vent does not support and may move the selection to a
                    // visible one.
                    var selectedDomeFeatureValue = _CurrentPhysicalProperties[side].DomeSize?.FeatureValueId;
                    InitializeComboBoxViewModel(itemViewModel.Content, domeFeature.FeatureValues, selectedDomeFeatureValue, side, "JALLERIX.DomeSize", true);
                    itemViewModel.Content.SelectionChangedCommand = new DelegateCommand<EarSide?> (OnDomeSizeChanged);
                    itemViewModel.Content.SelectionChangedCommandParameter = side;
                }
            }

            // The dome-size combo is shown only for a dome-capable vent and only when it has
            // items.
            var ventFeatureValue = FindSelectedFeatureValue(GetSideViewModel(side), PhysicalPropertyTypes.Vent) as IVentFeatureValue;

            UpdateVisibility(side, itemViewModel, PhysicalPropertyTypes.DomeSize, ventFeatureValue?.CanSupportDomes ?? false);

            return itemViewModel;
        }

        private IObjectSegmentedControlViewModel FindEarpieceTypeViewModel(EarSide side)
        {
            return side == EarSide.Right ? _RightEarPieceTypeViewModel : _LeftEarPieceTypeViewModel;
        }

        /// <summary>
        /// Finds a combo action item whose tag's Tag text equals the enum name. Returns null for a
        /// null container or when there is no such combo, for example the vent of a side shown as
        /// single-value text.
        /// </summary>
        private IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>> FindFeatureValueActionItem(ILayoutContentObjectItemsViewModel viewModel, PhysicalPropertyTypes physicalPropertyType)
        {
            if (viewModel == null) return null;
            return viewModel.GetActionItemViewModel<IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>>>((x) =>
            {
                var comboArl = (x as IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>>)?.Content?.Tag;
                return (comboArl as ComboBoxTag)?.Tag.ToString() == physicalPropertyType.ToString();
            });
        }

        /// <summary>
        /// Find a fv content only - not control.
        /// </summary>
        /// <returns>control</returns>
        private IFeatureValue FindFeatureValueActionItemContent(ILayoutContentObjectItemsViewModel viewModel, PhysicalPropertyTypes physicalPropertyType)
        {
            IFeatureValue fv = null;
            var actionItem = viewModel?.GetActionItemViewModel<IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>>>((x) =>
            {
                var comboArl = (x as IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>>)?.Content?.Tag;
                return (comboArl as ComboBoxTag)?.Tag.ToString() == physicalPropertyType.ToString();
            });

            if (actionItem != null)
            {
                fv = (actionItem?.Content?.SelectedItem?.Content as PhysicalPropertiesComboBoxItemImageViewModel)?.FeatureValue;
            }
            else
            {
                // Without a matching combo, the value is read from a text item with the same tag,
                // because a single vent is stored as the text content.
                var textViewModel = viewModel?.GetActionItemViewModel<IActionItemViewModel<ITextViewModel>>((x) =>
                {
                    return (x as IActionItemViewModel<ITextViewModel>)?.Content?.Tag?.ToString() == physicalPropertyType.ToString();
                });
                fv = (textViewModel?.Content?.Text as IFeatureValue);
            }
            return fv;
        }

        /// <summary>
        /// Fills the combo box with one image item per feature value (its name shown, its automation id by the
        /// feature's kind) and selects the item of the given id, else the first; returns the selected value.
        /// </summary>
        private IFeatureValue InitializeComboBoxViewModel(IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>> comboBox, IEnumerable<IFeatureValue> featureValues, string selectedFeatureValueId, EarSide side, string featureId, bool isEnabled)
        {
            var items = new System.Collections.ObjectModel.ObservableCollection<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>();
            IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel> selectedItem = null;
            foreach (var featureValue in featureValues ?? Enumerable.Empty<IFeatureValue>())
            {
                var itemViewModel = new PhysicalPropertiesComboBoxItemImageViewModel(_ControlsExtendedFactory, _Logger) { FeatureValue = featureValue };
                // Any feature id other than the vent and tube ids gets dome-size automation ids.
                itemViewModel.AutomationId = featureId == "VentConfiguration" ? PhysicalPropertiesAutomationIds.GetVentItemsAutomationIds(side.ToString(), featureValue.RatatoskID)
                    : featureId == "JALLERIX.TubeSize" ? PhysicalPropertiesAutomationIds.GetTubeItemsAutomationIds(side.ToString(), featureValue.RatatoskID)
                    : PhysicalPropertiesAutomationIds.GetDomeSideItemsAutomationIds(side.ToString(), featureValue.RatatoskID);
                var item = _BindableFactory.CreateBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>();
                item.Content = itemViewModel;
                item.DisplayContent = featureValue.FeatureValueName;
                if (featureValue.FeatureValueId == selectedFeatureValueId)
                {
                    selectedItem = item;
                }
                items.Add(item);
            }

            comboBox.ItemsSource = items;
            // The first item is selected when the id is null or not listed; an empty list leaves
            // no selection and the method returns null.
            comboBox.SelectedItem = selectedItem ?? items.FirstOrDefault();
            comboBox.IsEnabled = isEnabled;
            return (comboBox.SelectedItem?.Content as PhysicalPropertiesComboBoxItemImageViewModel)?.FeatureValue;
        }

        private void InitializeDomeAndRecommended(IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>> comboBox, EarSide side, VentFeature ventFeature, string selectedFeatureValueId)
        {
            // Marks recommended vents, settles the selection and sets each vent's image. A listed
            // explicit id wins; otherwise the recommended vent is selected; otherwise the
            // selection made earlier stays.
            if (comboBox?.ItemsSource != null && ventFeature != null)
            {

                bool foundSelectedFV = false;
                // The first pass only checks whether the requested id is present, so the second
                // pass knows whether the recommended item may take over.
                if(selectedFeatureValueId!= null)
                {
                    foreach (var item in comboBox.ItemsSource)
                    {
                        if (item.Content?.GetType() == typeof(PhysicalPropertiesComboBoxItemImageViewModel))
                        {
                            var itemImageViewModel = item.Content as PhysicalPropertiesComboBoxItemImageViewModel;
                            if (((VentFeatureValue)itemImageViewModel.FeatureValue).FeatureValueId.ToString() == selectedFeatureValueId)
                            {
                                foundSelectedFV = true;
                                break;
                            }
                        }
                    }
                }
                foreach (var item in comboBox.ItemsSource)
                {
                    if (item?.Content is PhysicalPropertiesComboBoxItemImageViewModel itemImageViewModel)
                    {
                        if (itemImageViewModel.FeatureValue is VentFeatureValue ventFeatureValue)
                        {
                            var recommendedFeatureValueId = GetRecommendedFeatureValueId(side, ventFeature, GetDeviceConfiguration(side));
                            // Tx sides never show a recommended value, and an empty recommended id
                            // marks nothing.
                            itemImageViewModel.IsRecommendedValue = !_CrosBiCrosHandler.IsTxSide(side) &&
                                                                    !string.IsNullOrEmpty(recommendedFeatureValueId) && 
                                                                    recommendedFeatureValueId == ventFeatureValue.FeatureValueId;
                            if ((selectedFeatureValueId == null || !foundSelectedFV) && itemImageViewModel.IsRecommendedValue)
                            {
                                comboBox.SelectedItem = item;
                            }
                            else if (selectedFeatureValueId == ventFeatureValue.FeatureValueId)
                            {
                                comboBox.SelectedItem = item; //if a selected fv is sent, then it has preference over recommended value.
                            }

                            var imagePath = string.Empty;
                            if (!string.IsNullOrEmpty(ventFeatureValue.DomePicturePath))
                            {
                                // A path containing Shell is switched to its Thumbnail counterpart
                                // by text replacement; any other path is redirected into the
                                // Attachments folder by OverrideAttachmentPath.
                                if (itemImageViewModel.FeatureValue != null && ventFeatureValue.DomePicturePath.Contains("Shell"))
                                {
                                    imagePath = ventFeatureValue.DomePicturePath;
                                    imagePath = imagePath.Replace("Shell", "Thumbnail");
                                    
                                }
                                else
                                    imagePath = OverrideAttachmentPath(ventFeatureValue.DomePicturePath);
                                // If the derived image is not on disk, the original dome picture
                                // path is used instead.
                                if (!File.Exists(imagePath))
                                    imagePath = ventFeatureValue.DomePicturePath;
                            }
                            itemImageViewModel.Image.SourcePath = imagePath;
                            // Left-ear images are mirrored horizontally so each ear shows its own
                            // orientation.
                            itemImageViewModel.Image.ScaleX = side == EarSide.Left ? -1 : 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The recommendation is computed for the side's product and the given device configuration
        /// by the physical properties handler.
        /// </summary>
        private string GetRecommendedFeatureValueId(EarSide side, VentFeature ventFeature, DeviceConfiguration deviceConfiguration)
        {
            IProduct product = GetProductInformation(side)?.Product;
            return PhysicalPropertiesHandler.GetRecommendedVentDomeId(side, product, ventFeature, deviceConfiguration, false);
        }

        private string OverrideAttachmentPath(string originalAttachmentPath)
        {
            // Keeps the path up to and including the MainPictures folder, then appends Attachments
            // and the original file name. For example, C:\x\MainPictures\Domes\a.png becomes
            // C:\x\MainPictures\Attachments\a.png.
            int domePicsNameLength = "MainPictures".Length;
            string domePicturesName = System.IO.Path.GetFileName(originalAttachmentPath);
            var mainPicturesEnds = originalAttachmentPath.IndexOf("MainPictures") + domePicsNameLength;
            var mainPic = originalAttachmentPath.Substring(0, mainPicturesEnds);
            return Path.Combine(mainPic, "Attachments", domePicturesName);
        }

        private void UpdatePhysicalPropertiesDisplayForSide(EarSide side)
        {
            // The content provider receives the values the controls show, which may differ from
            // the session until they are applied.
            _SideContentProvider.UpdatePhysicalPropertiesForSide(side, GetPhysicalProperties(side));
            NotifyPhysicalPropertiesChanged();
        }

        private void UpdateVisibility(EarSide side, ILayoutContentObjectItemsViewModel viewModel, PhysicalPropertyTypes tag, bool isVisible)
        {
            // Overload for handlers that only have the side container; when the combo is not
            // found, null is passed on.
            UpdateVisibility(side, FindFeatureValueActionItem(viewModel, tag), tag, isVisible);
        }

        /// <summary>
        /// Shows the combo only when requested and when it has items. For dome sizes it also hides
        /// every size missing from the current vent's SupportedDomes and moves the selection to a
        /// visible size.
        /// </summary>
        private void UpdateVisibility(EarSide side, IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>> viewModel, PhysicalPropertyTypes tag, bool isVisible = true)
        {
            if (viewModel?.Content != null)
            {
                viewModel.Content.IsVisible = isVisible && viewModel.Content.ItemsSource.Any();
            }

            if (tag == PhysicalPropertyTypes.DomeSize)
            {
                var ventFeatureValue = FindSelectedFeatureValue(GetSideViewModel(side), PhysicalPropertyTypes.Vent) as IVentFeatureValue;
                foreach (var item in viewModel.Content.ItemsSource)
                {
                    var bindableviewModel = (item as BindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>);
                    var domeSizevm = bindableviewModel.Content as PhysicalPropertiesComboBoxItemImageViewModel;
                    if (ventFeatureValue.SupportedDomes != null && ventFeatureValue.SupportedDomes.Any(a => (a as FeatureValue).FeatureValueId == domeSizevm.FeatureValue.FeatureValueId))
                    {
                        bindableviewModel.IsVisible = true;
                    }
                    else
                    {
                        bindableviewModel.IsVisible = false;
                    }
                }

                // A remembered dome size is reselected if it is visible. If it is not visible the
                // selection becomes null, and the fallback below picks the first visible size.
                if (_LastSelectedDomeSizeStringId[side] != null)
                {
                    viewModel.Content.SelectedItem = viewModel.Content.ItemsSource.Where(a => a.IsVisible)
                        .FirstOrDefault(a => (a.Content as PhysicalPropertiesComboBoxItemImageViewModel).FeatureValue.FeatureValueId == _LastSelectedDomeSizeStringId[side]);
                }
                else if (viewModel.Content.SelectedItem == null)
                {
                    //select the first visible item
                    viewModel.Content.SelectedItem = viewModel.Content.ItemsSource.Where(a => a.IsVisible).FirstOrDefault();
                }
                else
                {
                    // Millimetre-named sizes map to letter-named ones, for example a selected
                    // "DomeSize.7MM" is looked up as a visible "DomeSize.M"; ids not in the map
                    // are looked up as they are.
                    var sourceFVStringId = (viewModel.Content.SelectedItem.Content as PhysicalPropertiesComboBoxItemImageViewModel).FeatureValue.FeatureValueId;
                    var dictSourceDest = new Dictionary<string, string>() 
                    { 
                        {"DomeSize.5MM", "DomeSize.S" },
                        {"DomeSize.7MM", "DomeSize.M" },
                        {"DomeSize.10MM", "DomeSize.L" }
                    };

                    string targetFeatureValueId = dictSourceDest.TryGetValue(sourceFVStringId, out string destDomeId) ? destDomeId : sourceFVStringId;
                    viewModel.Content.SelectedItem = viewModel.Content.ItemsSource.Where(a => a.IsVisible)
                        .FirstOrDefault(a => (a.Content as PhysicalPropertiesComboBoxItemImageViewModel).FeatureValue.FeatureValueId == targetFeatureValueId);
                }

                //If visible item is not found, select the first visible item
                if (viewModel.Content.SelectedItem == null)
                {
                    // Covers every branch above that ended without a visible selection.
                    viewModel.Content.SelectedItem = viewModel.Content.ItemsSource.Where(a => a.IsVisible).FirstOrDefault();
                }
            }
        }

        private IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> GetSideViewModel(EarSide side)
        {
            // Returns the right or left container; Both or any other value gives null.
            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> viewModel = null;
            if (side == EarSide.Right)
            {
                viewModel = _RightActionContentViewModel;
            }
            else if (side == EarSide.Left)
            {
                viewModel = _LeftActionContentViewModel;
            }

            return viewModel;
        }

        private IFeatureValue FindSelectedFeatureValue(IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> viewModel, PhysicalPropertyTypes physicalPropertyType)
        {
            return FindFeatureValueActionItemContent(viewModel.Content, physicalPropertyType);
        }

        private async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Adds the opposite ear of the concerned side as display content, but only when that
            // opposite is a single ear.
            EarSide otherSide = ConcernedSide.ReturnOppositeSide();
            if (otherSide.IsMonaural())
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                itemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));
                interactionContentsPerSide.Add(otherSide, itemsViewModel);
            }
        }

        protected override Task<object> GetDisplayContentForOtherSide(EarSide side)
        {
            // Builds this side's controls, disabled, only for a one-connected session that has a
            // snapshot for the side; otherwise the base supplies the display content.
            if (_SessionProperties != null && _SessionProperties.IsOneSideConnectedOneSideSimulated() && _CurrentPhysicalProperties[side] != null)
            {
                return InteractionContentForSide(side);
            }
            return base.GetDisplayContentForOtherSide(side);
        }

        /// <summary>
        /// The side is not considered, so both arrows always share the same enabled state.
        /// </summary>
        private bool CanDoCopy(EarSide? earSide)
        {
            return CanCopySide;
        }

        private void OnCopy(EarSide? earSide)
        {
            //== earSide.ReturnOppositeSide() if right => left, if left => right
            if (earSide != null && earSide.Value.IsMonaural())
            {
                PhysicalProperties currentVm = GetPhysicalProperties(earSide.Value);
                var currentProp = currentVm.Dome?.FeatureValueId;
                if (!string.IsNullOrEmpty(currentProp))
                {
                    var otherSide = earSide.Value.ReturnOppositeSide();
                    //earmold Vs. dome first in Vent, in order from domes to tube size to dome size.
                    var viewModelVent = FindEarpieceTypeViewModel(earSide.Value);
                    // The target's earpiece type is switched first so its vent list contains the
                    // source vent's type before the vent is selected there.
                    if (viewModelVent != null)
                    {
                        EarpieceTypes earmolds = (currentVm.Dome as VentFeatureValue).EarpieceType;
                        //A. earmoldsℴright VS. earmoldsℴleft - do nothing
                        if ((GetPhysicalProperties(otherSide).Dome as VentFeatureValue).EarpieceType != earmolds)
                        {
                            OnEarPieceTypeChanged(otherSide, new Earpiece() { EarpieceType = earmolds, EarpieceDescription = GetString(earmolds == EarpieceTypes.Dome? "11386": "11387") });
                        }
                    }
                    // The tube and dome size are copied only when the vent just selected on the
                    // target supports them. The tube also requires the source side's tube to be
                    // unlocked.
                    var domeFV = SelectOnCopyFeature(otherSide, PhysicalPropertyTypes.Vent, currentProp, currentVm.Dome?.FeatureValueStringId) as IVentFeatureValue;
                    if (domeFV != null && domeFV.CanSupportTubeSizes)
                    {
                        if (_CanChangeTubeLength[earSide.Value])
                        {
                            SelectOnCopyFeature(otherSide, PhysicalPropertyTypes.Tube, currentVm.Tube?.FeatureValueId, currentVm.Tube?.FeatureValueStringId);
                        }
                    }
                    if (domeFV != null && domeFV.CanSupportDomes)
                    {
                        SelectOnCopyFeature(otherSide, PhysicalPropertyTypes.DomeSize, currentVm.DomeSize?.FeatureValueId, currentVm.DomeSize?.FeatureValueStringId);
                    }
                }
            }
        }

        private void UpdateCanCopy()
        {
            // Example: both sides showing the same vent, tube and dome size according to
            // PhysicalProperties.Compare disables copy; any difference enables it, unless one side
            // is simulated.
            CanCopySide = _SessionProperties?.IsOneSideConnectedOneSideSimulated() != true && !PhysicalProperties.Compare(GetPhysicalProperties(EarSide.Left), GetPhysicalProperties(EarSide.Right));
        }

        #endregion Private Methods

        #region Constants

        /// <summary>
        /// String-service ids for this screen's texts, resolved through GetString.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string PhysicalProperties = "3052";
            public const string Title = "9536";
            public const string Vent = "9537";
            public const string Tube = "9539";
            public const string DomeSize = "1541";
            public const string VentTooltip = "9540";
            public const string TubeTooltip = "10574";
            public const string Copy = "5488";
            public const string CopyFromRightToLeft = "9658";
            public const string CopyFromLeftToRight = "9659";

            public const string BandQuantity = "10351";
            public const string MaxGain = "10352";
            public const string MaxOutput = "10353";

            public const string Recommended = "10870";
            public const string EarpieceType = "11385";
            public const string Domes = "11386";
            public const string Earmolds = "11387";
            public const string PreviousGenerations = "11393";
        }

        #endregion Constants
    }
}
