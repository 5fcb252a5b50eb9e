namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using DRANOZA.Fitting.Preferences;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Regions;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Automation.Connection;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.Fuse3.Shared.Common.Validation;
    using CyveZo.XPlatform.Common;

    /// <summary>
    /// Base class of the gain adjustment properties view models.
    /// </summary>
    public abstract class GainAdjustmentPropertiesBaseViewModel : StateMachineBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Event manager.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Side content provider.
        /// </summary>
        private IAudiogramChartAndInstrumentContentProvider _SideContentProvider;

        /// <summary>
        /// Physical properties handler.
        /// </summary>
        private IFittingAPIPhysicalPropertiesHandler _PhysicalPropertiesHandler;

        /// <summary>
        /// Session properties handler.
        /// </summary>
        private IFittingAPISessionPropertiesHandler _SessionProperties;

        /// <summary>
        /// Current logical properties for each side. This represents what the user will potentially apply.
        /// </summary>
        private IDictionary<EarSide, GainAdjustmentProperties> _CurrentGainAdjustmentProperties;

        /// <summary>
        /// Bindable factory.
        /// </summary>
        private IBindableFactory _BindableFactory;

        /// <summary>
        /// Right action view model.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> _RightActionContentViewModel;

        /// <summary>
        /// Left action view model.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> _LeftActionContentViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GainAdjustmentPropertiesBaseViewModel"/> class.
        /// </summary>
        /// <param name="stringService">Provides localized strings.</param>
        /// <param name="cyvezoDialogService">The dialog service.</param>
        /// <param name="screenLayout">The interaction layout.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="sideContentProvider">Side content provider.</param>
        /// <param name="physicalPropertiesHandler">Physical properties handler.</param>
        /// <param name="presentationFactory">Statemachine presentation factory.</param>
        /// <param name="bindableFactory">Bindable factory.</param>
        /// <param name="sessionProps">Session properties.</param>
        protected GainAdjustmentPropertiesBaseViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IEventAggregator eventAggregator,
            IAudiogramChartAndInstrumentContentProvider sideContentProvider,
            IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
            IStatemachinePresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IFittingAPISessionPropertiesHandler sessionProps = null)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory)
        {
            _EventAggregator = eventAggregator;
            _SideContentProvider = sideContentProvider;
            _PhysicalPropertiesHandler = physicalPropertiesHandler as IFittingAPIPhysicalPropertiesHandler;
            _BindableFactory = bindableFactory;

            // Handler related to case of binaural session where one side is active and other side is simulated
            _SessionProperties = sessionProps as IFittingAPISessionPropertiesHandler;
            _CurrentGainAdjustmentProperties = new Dictionary<EarSide, GainAdjustmentProperties>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the asynchronously.
        /// </summary>
        /// <returns>A task for asynchronous operation.</returns>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Runs after base initialization, so ConcernedSide and the product information are
            // already available to the display update.
            this.UpdatePhysicalPropertiesDisplay();
        }

        /// <summary>
        /// Initializes with the selected navigation parameters.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // After initialization completes, the current values are refreshed on every
            // navigation to this screen. Before that, InitializeParametersAsync is what fills them.
            if (IsInitialized)
            {
                SetGainAdjustmentProperties();
            }
            base.OnNavigatedTo(navigationContext);
        }

        /// <summary>
        /// Updates and gets the current header title.
        /// </summary>
        /// <returns>The header title.</returns>
        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.GainAdjustmentProperties);
        }

        /// <summary>
        /// Creates the user iteraction contents collection.
        /// </summary>
        /// <returns>
        /// A collection of user contents with the respective sides.
        /// </returns>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();

            IInteractionContentPerSide contentForConcernedSide = PresentationFactory.CreateInteractionContentsPerSide();
            AddInteractionContentsForConcernedSide(contentForConcernedSide);
            userIteractionContentsCollection.Add(contentForConcernedSide);

            // This logic handles the binaural session case when one side is simulated and the other side is connected.
            // If one side of the concern is simulated, other side must be connected and it's instrument must be displayed by default.
            if (userIteractionContentsCollection.Count >= 1 && userIteractionContentsCollection[0].Count == 1)
            {
                // IsMonaural on the only key confirms that a single-ear opposite side exists to
                // display.
                bool concernedSideIsMonaural = userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural());

                if (concernedSideIsMonaural)
                {
                    await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
                }
            }

            return userIteractionContentsCollection;
        }

        /// <summary>
        /// Notifies the physical properties changed.
        /// </summary>
        protected virtual void NotifyPhysicalPropertiesChanged()
        {
        }

        /// <summary>
        /// Adds the interaction contents for concerned side.
        /// </summary>
        /// <param name="interactionContentsPerSide">The interaction contents per side.</param>
        protected virtual void AddInteractionContentsForConcernedSide(IInteractionContentPerSide
            interactionContentsPerSide)
        {
            if (interactionContentsPerSide == null)
            {
                return;
            }
            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
            }
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
            }
        }

        /// <summary>
        /// Applies the selected gain adjustment properties on the side.
        /// </summary>
        /// <param name="side">Side for which to apply gain adjustment properties.</param>
        /// <param name="gainAdjustmentProperties">Currently selected gain adjustment properties.</param>
        /// <param name="updateGains">if set to <c>true</c> [update gains].</param>
        protected virtual async Task ApplySelectedGainAdjustmentPropertiesForSide(EarSide side, GainAdjustmentProperties gainAdjustmentProperties, bool updateGains = false)
        {
            // A null set of properties is ignored, and nothing is written to either ear.
            if (gainAdjustmentProperties != null)
            {
                _PhysicalPropertiesHandler.SetCurrentBandsQuantity(side, gainAdjustmentProperties.BandQuantity);
                // Only the max gain setter is awaited. Bands are set before gain, and output after
                // gain completes.
                await _PhysicalPropertiesHandler.SetCurrentMaxGain(side, gainAdjustmentProperties.MaxGain);
                _PhysicalPropertiesHandler.SetCurrentMaxOutput(side, gainAdjustmentProperties.MaxOutput);
            }
        }

        /// <summary>
        /// Called when band quantity changed.
        /// </summary>
        /// <param name="side">Side for which to apply gain adjustment properties.</param>
        protected virtual void OnBandQuantityChanged(EarSide? side)
        {
            // Selections from a side outside ConcernedSide do not raise a notification.
            if (side.HasValue && ConcernedSide.ContainsSide(side.Value))
            {
                NotifyPhysicalPropertiesChanged();
            }
        }

        /// <summary>
        /// Called when [max output changed].
        /// </summary>
        /// <param name="side">Side for which to apply gain adjustment properties.</param>
        protected virtual void OnMaxOutputChanged(EarSide? side)
        {
            if (side.HasValue && ConcernedSide.ContainsSide(side.Value))
            {
                NotifyPhysicalPropertiesChanged();
            }
        }

        /// <summary>
        /// Called when [max gain changed].
        /// </summary>
        /// <param name="side">Side for which to apply gain adjustment properties.</param>
        protected virtual void OnMaxGainChanged(EarSide? side)
        {
            if (side.HasValue && ConcernedSide.ContainsSide(side.Value))
            {
                NotifyPhysicalPropertiesChanged();
            }
        }

        /// <summary>
        /// Returns the physical properties for the side.
        /// </summary>
        /// <param name="side">Side for which to get the Physical Properties.</param>
        /// <returns>Physical properties for the specified side.</returns>
        protected PhysicalProperties GetPhysicalProperties(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);
            // Any verified single side other than Left maps to the right product.
            return side != EarSide.Left ? RightProductInformation.PhysicalProperties : LeftProductInformation.PhysicalProperties;
        }

        /// <summary>
        /// Returns the gain adjustment properties for the specified side.
        /// </summary>
        /// <param name="side">Side for which to get the gain adjustment properties.</param>
        /// <returns>Returns an object of type GainAdjustmentProperties.</returns>
        protected GainAdjustmentProperties GetGainAdjustmentProperties(EarSide side)
        {
            ArgumentValidator.VerifySingleEarSide(side);
            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> viewModel = GetSideViewModel(side);

            if (viewModel != null)
            {
                // Each value may be null when a combo box was not populated for this product.
                GainAdjustmentProperties gainAdjustmentProperties = new GainAdjustmentProperties(
                FindSelectedGainAdjustmentPropertyValue(viewModel, GainAdjustmentPropertyTypes.BandQuantity),
                FindSelectedGainAdjustmentPropertyValue(viewModel, GainAdjustmentPropertyTypes.MaxGain),
                FindSelectedGainAdjustmentPropertyValue(viewModel, GainAdjustmentPropertyTypes.MaxOutput));

                return gainAdjustmentProperties;
            }

            return null;
        }

        /// <summary>
        /// Initializes the parameters asynchronously.
        /// </summary>
        /// <returns>A task for asynchronous operation.</returns>
        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            // The concerned side must be known first, because SetGainAdjustmentProperties decides
            // through ConcernedSide which sides to read.
            SetConcernedSide();

            SetGainAdjustmentProperties();
        }

        /// <summary>
        /// Get the current gain adjustment properties values depending on the side
        /// </summary>
        /// <param name="side">Side for which to get the gain adjustment properties.</param>
        /// <returns>The current gain adjustment properties for the side</returns>
        private GainAdjustmentProperties GetSessionGainAdjustmentProperties(EarSide side)
        {
            GainAdjustmentProperties currentGainAdjustmentProperties = null;

            // Condition to handle the situation of binaural session where one side is active and other side is simulated
            var contains = ConcernedSide.ContainsSide(side);
            // A side outside ConcernedSide is still read from the handler when the session is one
            // side connected and one side simulated and that side has an active product. This lets
            // the non-concerned ear show its current values.
            if (!contains && _SessionProperties != null && _SessionProperties.IsOneSideConnectedOneSideSimulated())
            {
                var otherActiveProduct = (side == EarSide.Right) ? _SessionProperties.RightActiveProduct : _SessionProperties.LeftActiveProduct;
                if (otherActiveProduct != null)
                {
                    contains = true;
                }
            }

            if (contains)
            {
                PropertyValue selectedBandQuantity = new PropertyValue { Value = _PhysicalPropertiesHandler.GetCurrentBandsQuantity(side) };
                PropertyValue selectedMaxGain = new PropertyValue { Value = _PhysicalPropertiesHandler.GetCurrentMaxGain(side) };
                PropertyValue selectedMaxOutput = new PropertyValue { Value = _PhysicalPropertiesHandler.GetCurrentMaxOutput(side) };

                currentGainAdjustmentProperties = new GainAdjustmentProperties(selectedBandQuantity, selectedMaxGain, selectedMaxOutput);
            }

            return currentGainAdjustmentProperties;
        }

        /// <summary>
        /// Sets the gain adjustment properties.
        /// </summary>
        /// <param name="side">Side for which to get the gain adjustment properties.</param>
        protected void SetGainAdjustmentProperties(EarSide side = EarSide.Both)
        {
            // EarSide.Both is split into Left and Right, so each ear gets its own dictionary entry
            // and the entry for either side can be looked up.
            if (side.IsBinaural())
            {
                SetGainAdjustmentProperties(EarSide.Left);
                SetGainAdjustmentProperties(EarSide.Right);
            }
            else if (side.IsMonaural())
            {
                // May store null on purpose. GetDisplayContentForOtherSide treats a null entry as
                // "no editable data for this side" and falls back to the base display.
                _CurrentGainAdjustmentProperties[side] = GetSessionGainAdjustmentProperties(side);
            }
        }

        /// <summary>
        /// Updates the side physical display.
        /// </summary>
        private void UpdatePhysicalPropertiesDisplay()
        {
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                UpdatePhysicalPropertiesDisplayForSide(EarSide.Left);
            }
            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                UpdatePhysicalPropertiesDisplayForSide(EarSide.Right);
            }
        }

        /// <summary>
        /// Adds the interaction content for side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="interactionContentsPerSide">The interaction contents per side.</param>
        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;

            if (side == EarSide.Right)
            {
                // Stored in a field so that GetSideViewModel can later read the user's selections
                // for this side.
                _RightActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                AddGainAdjustmentPropertiesForSide(side,
                    _PhysicalPropertiesHandler.GetExtendedPhysicalProperties(side, RightProductInformation?
                    .Product), _RightActionContentViewModel);
                itemsViewModel.AddContent(_RightActionContentViewModel);
            }

            if (side == EarSide.Left)
            {
                _LeftActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                AddGainAdjustmentPropertiesForSide(side,
                    _PhysicalPropertiesHandler.GetExtendedPhysicalProperties(side, LeftProductInformation?
                    .Product), _LeftActionContentViewModel);
                itemsViewModel.AddContent(_LeftActionContentViewModel);
            }

            interactionContentsPerSide.Add(side, itemsViewModel);
        }

        /// <summary>
        /// Interaction content for side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="enabled">Get or set dependency property in UI</param>
        /// <returns>
        /// A view model.
        /// </returns>
        private object InteractionContentForSide(EarSide side, bool enabled = false)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> actionItemViewModel = null;
            if (side == EarSide.Right)
            {
                // Replaces the stored side view model. From here on, GetGainAdjustmentProperties
                // reads the selections from this new instance.
                _RightActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                AddGainAdjustmentPropertiesForSide(side,
                    _PhysicalPropertiesHandler.GetExtendedPhysicalProperties(side, RightProductInformation?
                    .Product), _RightActionContentViewModel);

                actionItemViewModel = _RightActionContentViewModel;
            }

            if (side == EarSide.Left)
            {
                _LeftActionContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
                AddGainAdjustmentPropertiesForSide(side,
                    _PhysicalPropertiesHandler.GetExtendedPhysicalProperties(side, LeftProductInformation?
                    .Product), _LeftActionContentViewModel);

                actionItemViewModel = _LeftActionContentViewModel;
            }

            actionItemViewModel.IsEnabled = enabled;

            return actionItemViewModel;
        }

        /// <summary>
        /// Adds the gain adjustment properties for the given side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="extendedProperties">The extended properties.</param>
        /// <param name="viewModel">The view model.</param>
        private void AddGainAdjustmentPropertiesForSide(EarSide side, IEnumerable<ExtendedProperty> extendedProperties, IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> viewModel)
        {
            if (extendedProperties != null
                && extendedProperties.Any())
            {
                // Items are added in the order band quantity, max output, max gain. This order
                // sets their display order on screen.
                viewModel.Content.AddItem(InitializeBandQuantity(extendedProperties, side));
                viewModel.Content.AddItem(InitializeMaxOutput(extendedProperties, side));
                viewModel.Content.AddItem(InitializeMaxGain(extendedProperties, side));
            }
            // Runs even when the product exposes no extended properties, so the side panel still
            // receives the current physical properties.
            UpdatePhysicalPropertiesDisplayForSide(side);
        }

        /// <summary>
        /// Initializes the band quantity.
        /// </summary>
        /// <param name="extendedProperties">The extended properties.</param>
        /// <param name="side">The side.</param>
        /// <returns>
        /// An object for action item with simple combobox view model.
        /// </returns>
        private IActionItemViewModel<IBindableSimpleComboBoxViewModel<PropertyValue>> InitializeBandQuantity(IEnumerable<ExtendedProperty> extendedProperties, EarSide side)
        {
            var actionItemViewModel = PresentationFactory.CreateComboBoxActionItem<PropertyValue>(GetString(RuntimeStrings.BandQuantity), PhysicalPropertyTypes.BandQuantity, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightBandQuantityItems : PhysicalPropertiesAutomationIds.LeftBandQuantityItems);

            if (extendedProperties != null)
            {
                ExtendedProperty extendedProperty = extendedProperties?.OfType<ExtendedProperty>()?.Where(property => (property.PropertyType == ExtendedPropertyType.BandQuantity))?.FirstOrDefault();

                if (extendedProperty is not null && extendedProperty?.PropertyValuesList is not null)
                {
                    // The default is matched by Value. If no entry matches, the result is null and
                    // the first entry is selected instead.
                    PropertyValue selectedValue = extendedProperty?.PropertyValuesList.FirstOrDefault(pv => pv.Value == extendedProperty.DefaultValue);
                    InitializeComboBoxViewModelForExtendedProperty(
                        actionItemViewModel.Content, extendedProperty.PropertyValuesList, selectedValue, side);

                    actionItemViewModel.Content.SelectionChangedCommand = new DelegateCommand<EarSide?>(OnBandQuantityChanged);
                    actionItemViewModel.Content.SelectionChangedCommandParameter = side;
                    // This Tag string is what FindGainAdjustmentPropertyValueActionItem matches on
                    // to read the selection back. It is set only when the property has a value
                    // list.
                    actionItemViewModel.Content.Tag = GainAdjustmentPropertyTypes.BandQuantity;
                }
            }
            return actionItemViewModel;
        }

        /// <summary>
        /// Initializes the max output.
        /// </summary>
        /// <param name="extendedProperties">The extended properties.</param>
        /// <param name="side">The side.</param>
        /// <returns>
        /// An object for action item with simple combobox view model.
        /// </returns>
        private IActionItemViewModel<IBindableSimpleComboBoxViewModel<PropertyValue>> InitializeMaxOutput(IEnumerable<ExtendedProperty> extendedProperties, EarSide side)
        {
            var actionItemViewModel = PresentationFactory.CreateComboBoxActionItem<PropertyValue>(GetString(RuntimeStrings.MaxOutput), GainAdjustmentPropertyTypes.MaxOutput, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightMaxOutputItems : PhysicalPropertiesAutomationIds.LeftMaxOutputItems);

            if (extendedProperties != null)
            {
                ExtendedProperty extendedProperty = extendedProperties?.OfType<ExtendedProperty>()?.Where(property => (property.PropertyType == ExtendedPropertyType.MaxOutput))?.FirstOrDefault();

                if (extendedProperty is not null && extendedProperty?.PropertyValuesList is not null)
                {
                    PropertyValue selectedValue = extendedProperty?.PropertyValuesList.FirstOrDefault(pv => pv.Value == extendedProperty.DefaultValue);
                    InitializeComboBoxViewModelForExtendedProperty(
                        actionItemViewModel.Content, extendedProperty.PropertyValuesList, selectedValue, side);
                    actionItemViewModel.Content.SelectionChangedCommand = new DelegateCommand<EarSide?>(OnMaxOutputChanged);
                    actionItemViewModel.Content.SelectionChangedCommandParameter = side;
                    actionItemViewModel.Content.Tag = GainAdjustmentPropertyTypes.MaxOutput;
                }
            }
            return actionItemViewModel;
        }

        /// <summary>
        /// Initializes the max gain.
        /// </summary>
        /// <param name="extendedProperties">The extended properties.</param>
        /// <param name="side">The side.</param>
        /// <returns>
        /// An object for action item with simple combobox view model.
        /// </returns>
        private IActionItemViewModel<IBindableSimpleComboBoxViewModel<PropertyValue>> InitializeMaxGain(IEnumerable<ExtendedProperty> extendedProperties, EarSide side)
        {
            var actionItemViewModel = PresentationFactory.CreateComboBoxActionItem<PropertyValue>(GetString(RuntimeStrings.MaxGain), GainAdjustmentPropertyTypes.MaxGain, side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightMaxGainItems : PhysicalPropertiesAutomationIds.LeftMaxGainItems);

            if (extendedProperties != null)
            {
                ExtendedProperty extendedProperty = extendedProperties?.OfType<ExtendedProperty>()?.Where(property => (property.PropertyType == ExtendedPropertyType.MaxGain))?.FirstOrDefault();

                if (extendedProperty is not null && extendedProperty?.PropertyValuesList is not null)
                {
                    PropertyValue selectedValue = extendedProperty?.PropertyValuesList.FirstOrDefault(pv => pv.Value == extendedProperty.DefaultValue);
                    InitializeComboBoxViewModelForExtendedProperty(
                        actionItemViewModel.Content, extendedProperty.PropertyValuesList, selectedValue, side);

                    actionItemViewModel.Content.SelectionChangedCommand = new DelegateCommand<EarSide?>(OnMaxGainChanged);
                    actionItemViewModel.Content.SelectionChangedCommandParameter = side;
                    actionItemViewModel.Content.Tag = GainAdjustmentPropertyTypes.MaxGain;
                }
            }
            return actionItemViewModel;
        }

        /// <summary>
        /// Finds the gain adjustment property value action item.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="gainAdjustmentPropertyType">Gain adjustment property type.</param>
        /// <returns>The view model.</returns>
        private IActionItemViewModel<IBindableSimpleComboBoxViewModel<PropertyValue>> FindGainAdjustmentPropertyValueActionItem(
            ILayoutContentObjectItemsViewModel viewModel,
            GainAdjustmentPropertyTypes gainAdjustmentPropertyType)
        {
            if (viewModel == null)
            {
                return null;
            }

            // Items are matched by comparing the Tag's ToString with the enum name, so the Tag
            // must stringify to the same enum member name.
            return viewModel.GetActionItemViewModel<IActionItemViewModel<IBindableSimpleComboBoxViewModel<PropertyValue>>>(x =>
                (x as IActionItemViewModel<IBindableSimpleComboBoxViewModel<PropertyValue>>)?
                .Content?.Tag?.ToString() == gainAdjustmentPropertyType.ToString());
        }

        /// <summary>
        /// Finds the selected gain adjustment property value.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="gainAdjustmentPropertyType">Gain adjustment property type.</param>
        /// <returns>Propert value.</returns>
        private PropertyValue FindSelectedGainAdjustmentPropertyValue(IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> viewModel, GainAdjustmentPropertyTypes gainAdjustmentPropertyType)
        {
            // Any missing level (no view model, no matching item, no selection) yields null
            // instead of throwing.
            return FindGainAdjustmentPropertyValueActionItem(viewModel?.Content, gainAdjustmentPropertyType)?.Content?.SelectedItem?.Content;
        }

        /// <summary>
        /// Initializes the combo box view model for extended property.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="propertyValues">The property values.</param>
        /// <param name="selectedValue">The selected value.</param>
        /// <param name="side">The side.</param>
        private void InitializeComboBoxViewModelForExtendedProperty(IBindableSimpleComboBoxViewModel<PropertyValue> collection, IEnumerable<PropertyValue> propertyValues, PropertyValue selectedValue, EarSide side)
        {
            IBindableContentControlViewModel<PropertyValue> selectedContentViewModel = null;
            var list = new System.Collections.ObjectModel.ObservableCollection<IBindableContentControlViewModel<PropertyValue>>();

            foreach (PropertyValue value in propertyValues)
            {
                if (value != null)
                {
                    IBindableContentControlViewModel<PropertyValue> contentControlViewModel = _BindableFactory.CreateBindableContentControlViewModel<PropertyValue>();

                    contentControlViewModel.Content = value;
                    contentControlViewModel.DisplayContent = value.Value;

                    // The cast reads whatever Tag CreateComboBoxActionItem assigned. The
                    // automation id depends on it matching one of the three cases; any other value
                    // leaves AutomationId unset.
                    switch ((PhysicalPropertyTypes)collection.Tag)
                    {
                        case PhysicalPropertyTypes.BandQuantity:
                            contentControlViewModel.AutomationId = PhysicalPropertiesAutomationIds.GetBandQuantityItemsAutomationIds(side.ToString(), value.Value);
                            break;

                        case PhysicalPropertyTypes.MaxGain:
                            contentControlViewModel.AutomationId = PhysicalPropertiesAutomationIds.GetMaxGainItemsAutomationIds(side.ToString(), value.Value);
                            break;

                        case PhysicalPropertyTypes.MaxOutput:
                            contentControlViewModel.AutomationId = PhysicalPropertiesAutomationIds.GetMaxOutputItemsAutomationIds(side.ToString(), value.Value);
                            break;
                    }

                    // The selected value comes from the same list it is compared against, so a
                    // reference match finds the chosen entry.
                    if (value == selectedValue)
                    {
                        selectedContentViewModel = contentControlViewModel;
                    }

                    list.Add(contentControlViewModel);
                }
            }

            collection.ItemsSource = list;
            // If the default value is not in the list, the first item is selected instead. An
            // empty list leaves SelectedItem null, and the combo box is hidden by the line below.
            collection.SelectedItem = selectedContentViewModel ?? collection.ItemsSource.FirstOrDefault();
            // Tag holds the property type until this point, and the switch above reads it through
            // a cast. This line then replaces it with the selected item, so the switch must run
            // first.
            collection.Tag = collection.SelectedItem;
            collection.IsVisible = collection.ItemsSource.Any();
        }

        /// <summary>
        /// Updates the physical properties display for side.
        /// </summary>
        /// <param name="side">The side to update the display for.</param>
        private void UpdatePhysicalPropertiesDisplayForSide(EarSide side)
        {
            _SideContentProvider.UpdatePhysicalPropertiesForSide(side, GetPhysicalProperties(side));
            NotifyPhysicalPropertiesChanged();
        }

        /// <summary>
        /// Updates the visibility of the passed-in view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
        private void UpdateVisibility(IActionItemViewModel<IBindableSimpleComboBoxViewModel<ExtendedProperty>> viewModel, bool isVisible = true)
        {
            if (viewModel?.Content != null)
            {
                // A combo box stays hidden whenever it has no items, even if isVisible is true.
                viewModel.Content.IsVisible = isVisible && viewModel.Content.ItemsSource.Any();
            }
        }

        /// <summary>
        /// Gets the side view model.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>Returns view model.</returns>
        private IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> GetSideViewModel(EarSide side)
        {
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

        /// <summary>
        /// Adds the display content for other side.
        /// </summary>
        /// <param name="interactionContentsPerSide">The interaction contents per side.</param>
        private async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Nothing is added when the opposite of ConcernedSide is not a single ear.
            EarSide otherSide = ConcernedSide.ReturnOppositeSide();

            if (otherSide.IsMonaural())
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                itemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));
                interactionContentsPerSide.Add(otherSide, itemsViewModel);
            }
        }

        /// <summary>
        /// Get UI display Task based on the session and the side
        /// </summary>
        /// <param name="side">The side for which UI display needs to be added</param>
        /// <returns>The UI element for the specified side</returns>
        protected override Task<object> GetDisplayContentForOtherSide(EarSide side)
        {
            // Reads the stored entry with the indexer, so SetGainAdjustmentProperties must already
            // have stored an entry for this side, or a KeyNotFoundException is thrown. A stored
            // null (a side that is neither concerned nor the connected half of a simulated
            // session) falls back to the base display, as does any session without the
            // connected/simulated split.
            if (_SessionProperties == null || !_SessionProperties.IsOneSideConnectedOneSideSimulated() || _CurrentGainAdjustmentProperties[side] == null)
            {
                return base.GetDisplayContentForOtherSide(side);
            }

            // The other side's controls are built with enabled left at false, so the connected
            // side's values are shown read-only next to the simulated side.
            return Task.FromResult<object>(InteractionContentForSide(side));
        }
        #endregion


        #region RuntimeStrings
        private static class RuntimeStrings
        {
            /// <summary>
            /// Keys passed to GetString to fetch localized text.
            /// </summary>
            public const string GainAdjustmentProperties = "10663";
            public const string Title = "9536";
            public const string BandQuantity = "10351";
            public const string MaxGain = "10352";
            public const string MaxOutput = "10353";
        }
        #endregion
    }
}
