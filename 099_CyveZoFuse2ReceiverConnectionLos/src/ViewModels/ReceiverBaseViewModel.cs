/*
 * Drives a state-machine screen that tracks the receivers on the left and right instruments, shows
 * each side's receiver status, and moves the state machine on once the receivers are settled or
 * found incompatible. Per-side content is built in CreateUserIteractionContentsCollection, and
 * each side's items list is stored in ReceiverInfoPerSide. InitializeAsync subscribes to
 * ReceiverConnectionStatusChangedEvent. Each event reclassifies the side from its
 * DetectableReceiverData as same receiver back, different receiver, side changed or not attached.
 * It then updates ConcernedSide, overwrites that side's receiver slot and may accept the receiver
 * data on the device. When no side is pending it raises "ReceiversConnected", and incompatible
 * receivers raise "NotCompatibleReceiver".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using HorizontalAlignment = CyveZo.Fuse3.Bindable.Interfaces.HorizontalAlignment;
using PowerLevel = CyveZo.XPlatform.HardwareExtensions.PowerLevel;
using ReceiverData = CyveZo.XPlatform.HardwareExtensions.ReceiverData;
using DetectableReceiverData = CyveZo.Fuse3.Shared.Common.DetectableReceiverData;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels
{
    /// <summary>
    /// Derived classes must implement SetUpFooter. The base calls it from InitializeAsync, when a
    /// side falls back to showing no receiver, and when the same receiver returns in a test-device
    /// flow.
    /// </summary>
    public abstract class ReceiverBaseViewModel : StateMachineBaseViewModel
    {
        #region Private Properties

        /// <summary>
        /// Both requested sides are read from the context parameters in InitializeParametersAsync.
        /// GetDisplayContentForOtherSide compares them with a side to decide whether a pending
        /// action is shown.
        /// </summary>
        private EarSide _ReplaceRequestedSide;
        private EarSide _SimulateRequestedSide;
        /// <summary>
        /// May be null. Both of its uses guard with the null-conditional operator and fall back to
        /// false, so a missing config manager hides serial numbers and reports features as
        /// unsupported.
        /// </summary>
        private IConfigMan _ConfigMan;

        protected abstract void SetUpFooter();

        /// <summary>
        /// Whether the receiver serial number is shown, read once from the "DetectableReceiverShowserialnumberJallerix" preference
        /// </summary>
        private bool IsReceiverSerialNumberVisible { get; }

        /// <summary>
        /// Used only by SetDefaultVentConfigurationForSide to read the vent features and the
        /// recommended dome, and to apply the chosen vent value.
        /// </summary>
        private IFittingAPIPhysicalPropertiesHandler PhysicalProperties { get; set; }
        /// <summary>
        /// Used to write the accepted receiver data to the device once a side is no longer pending,
        /// before ReceiverAcceptedEvent is published.
        /// </summary>
        public IFittingAPIReconfigurationHandler ReconfigurationHandler { get; set; }
        /// <summary>
        /// Gives access to the per-side instrument view model, which
        /// UpdateConfigurationForSideIfNeeded resizes after a receiver change.
        /// </summary>
        private IInstrumentSideContentProvider InstrumentSideContentProvider { get; }

        #endregion Private Properties

        #region Protected Properties

        /// <summary>
        /// Its ConnectedSide decides the Good or None thumbnails, whether detected device data may
        /// be removed, and which side SetConcernedSide leaves out.
        /// </summary>
        protected IFittingAPIConnectionHandler ConnectionHandler { get; }

        /// <summary>
        /// Maps each shown side to the items list built by GetMainInformationContent. Index 0 holds
        /// the instrument details and index 1 the receiver content, which status updates overwrite.
        /// Entries are added with Dictionary.Add, so building a side twice without a new dictionary
        /// throws.
        /// </summary>
        protected Dictionary<EarSide, IObjectItemsViewModel> ReceiverInfoPerSide { get; set; }

        protected IPresentationFactory PresentationComponentFactory { get; private set; }

        protected IComponentFactory ComponentFactory { get; private set; }

        protected IBindableFactory BindableFactory { get; private set; }

        protected IEventAggregator EventAggregator { get; }

        /// <summary>
        /// Stays null until CreateReceiverTypeMismatchInformation runs.
        /// EvaluateReceiverTypeMismatchWarning writes its IsVisible, so that creation must come
        /// first.
        /// </summary>
        protected IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> ReceiverTypeMismatch { get; private set; }

        /// <summary>
        /// The header is hidden only when the parameters contain "TestDeviceInitiated". A null
        /// parameter collection yields null, which is not true, so the header is then shown.
        /// </summary>
        public override bool IncludeHeader => Context.Parameters?.Has("TestDeviceInitiated") != true;

        #endregion Protected Properties

        protected ReceiverBaseViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory statemachinePresentationFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IEventAggregator eventAggregator, IPresentationFactory presentationFactory,
            IComponentFactory componentFactory, IBindableFactory bindableFactory,
            IFittingAPIPhysicalPropertiesHandler physicalProperties, IFittingAPIReconfigurationHandler reconfigurationHandler,
            IConfigMan configMan)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, statemachinePresentationFactory)
        {
            ConnectionHandler = connectionHandler;
            ComponentFactory = componentFactory;
            BindableFactory = bindableFactory;
            PresentationComponentFactory = presentationFactory;
            InstrumentSideContentProvider = sideContentProvider;
            _ConfigMan = configMan;
            PhysicalProperties = physicalProperties;
            ReconfigurationHandler = reconfigurationHandler;
            EventAggregator = eventAggregator;
            // Read once at construction, so a later change of the preference does not affect this
            // instance. A null config manager or preference service gives false.
            IsReceiverSerialNumberVisible = _ConfigMan?.PreferenceServiceNew?.GetValue<bool>("DetectableReceiverShowserialnumberJallerix") ?? false;
            // Starts empty. Entries appear only when GetMainInformationContent builds a side, and
            // UpdateReceiverInformationForSide ignores sides that are not in it.
            ReceiverInfoPerSide = new Dictionary<EarSide, IObjectItemsViewModel>();
        }

        #region Protected Methods

        public override async Task InitializeAsync()
        {
            // The base initialization runs first, so context and layout are ready before the
            // footer is built and status events can arrive.
            await base.InitializeAsync();
            SetUpFooter();
            // Paired with UnSubscribeFromEvents in Dispose, so the handler does not outlive the
            // screen.
            SubscribeToEvents();
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Connection);
        }

        protected override void SetConcernedSide()
        {
            // ConcernedSide grows by each side that has no valid receiver, a different receiver or
            // a side change. The side ReturnOppositeSide gives for the connected side is then
            // removed, and sides that no longer need attention are not removed here.
            ConcernedSide = ConcernedSide.GetCombinedSide(GetReceiverNotAttachedSide());
            ConcernedSide = ConcernedSide.GetCombinedSide(GetDifferentReceiverAttachedSide());
            ConcernedSide = ConcernedSide.GetCombinedSide(GetReceiverChangedSide());
            ConcernedSide = ConcernedSide.ReturnExcluding(ConnectionHandler.ConnectedSide.ReturnOppositeSide());
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // Both values are read as EarSide through GetValueAs and later compared with the side
            // whose display content is built.
            _ReplaceRequestedSide = Context.Parameters["ReplaceRequestedSide"].GetValueAs<EarSide>();
            _SimulateRequestedSide = Context.Parameters["SimulateSide"].GetValueAs<EarSide>();
        }

        protected override bool CanExit()
        {
            // The user can never leave this screen directly. It ends only through the actions
            // raised by ContinueWith.
            return false;
        }

        protected virtual void SubscribeToEvents()
        {
            EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Subscribe(OnReceiverStatusChanged);
        }

        protected virtual void UnSubscribeFromEvents()
        {
            EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(OnReceiverStatusChanged);
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();
            // One per-side container collects the content of every concerned side, Right first and
            // then Left.
            IInteractionContentPerSide interactionContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();
            AddInteractionContentsForConcernedSide(interactionContentsPerSide);
            userIteractionContentsCollection.Add(interactionContentsPerSide);

            // When exactly one side is concerned and it is a single ear, the opposite side is
            // added as display-only content, so both instruments are shown.
            if (userIteractionContentsCollection.Count >= 1 && userIteractionContentsCollection[0].Count == 1)
            {
                if (userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural()))
                {
                    await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
                }
            }
            // The mismatch panel is created before it is evaluated, because the evaluation sets
            // IsVisible on it.
            CreateReceiverTypeMismatchInformation();
            EvaluateReceiverTypeMismatchWarning();
            return userIteractionContentsCollection;
        }

        protected void CreateReceiverTypeMismatchInformation()
        {
            ILayoutContentViewModel<ITextViewModel> layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.ImportantInformation);
            layoutViewModel.Title.Text = GetString(RuntimeStrings.ReceiverMismatchWarningMessage);
            layoutViewModel.Thumbnail.Content = ProgressStates.Warning;
            ReceiverTypeMismatch = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);
        }

        protected virtual void OnReceiverStatusChanged(EarSide side)
        {
            // The synchronous event callback hands off to the async handler through the Await
            // extension.
            OnReceiverStatusChangedAsync(side).Await();
        }

        private async Task OnReceiverStatusChangedAsync(EarSide side)
        {
            // The OTC check runs first and raises "NotCompatibleReceiver", then returns. The
            // steps below do not run, so the action is raised only once for one event.
            if (!IsReceiverCompatibleForOTC(side))
            {
                await ContinueWith("NotCompatibleReceiver");
                return;
            }
            // Both sides' current receiver types are recompared on every event, because either
            // side may have changed.
            EvaluateReceiverTypeMismatchWarning();
            // A side that has a known state, whether the same receiver back, a different receiver
            // or a swapped side, leaves ConcernedSide. Any other state, such as a receiver
            // unplugged, puts it back in.
            if (IsSameReceiverReattached(side) || IsDifferentReceiverAttached(side) || IsReceiverSideChanged(side))
            {
                ConcernedSide = ConcernedSide.ReturnExcluding(side);
            }
            else
            {
                ConcernedSide = ConcernedSide.GetCombinedSide(side);
            }

            // Refreshes the side's receiver slot with the new classification before the accept and
            // continue decisions below.
            UpdateReceiverInformationForSide(side);

            EarSide differentReceiverSide = GetDifferentReceiverAttachedSide();
            EarSide receiverChangedSide = GetReceiverChangedSide();

            // The receiver is accepted only when the side is no longer concerned and shows neither
            // a different receiver nor a side change. For example, if the same receiver returns on
            // Left, Left leaves ConcernedSide and both lists are None, so its data is written and
            // the event published.
            if (!ConcernedSide.ContainsSide(side) && !differentReceiverSide.ContainsSide(side) && !receiverChangedSide.ContainsSide(side))
            {
                await ReconfigurationHandler.SetAcceptedDetectableReceiverDataOnDevice(side);
                EventAggregator.GetEvent<ReceiverAcceptedEvent>().Publish(side);
            }

            // Continues only when nothing is pending on either side. For example, a different
            // receiver on Right keeps differentReceiverSide at Right, so the incompatibility check
            // below runs instead.
            if (ConcernedSide == EarSide.None && differentReceiverSide == EarSide.None && receiverChangedSide == EarSide.None)
            {
                await ContinueWith("ReceiversConnected");
            }
            else if (GetAnyReceiverIncompatibleSide().ContainsSide(side))
            {
                // GetAnyReceiverIncompatibleSide combines the MaRIE and OTC checks. It does not
                // include the CrosTx check that AnyIncompatibleReceiverSide uses for the warning
                // text.
                await ContinueWith("NotCompatibleReceiver");
            }
        }

        protected void UpdateReceiverInformationForSide(EarSide side)
        {
            // Sides that were never built are skipped silently, because there is no slot to
            // overwrite.
            if (ReceiverInfoPerSide.ContainsKey(side))
            {
                IObjectItemsViewModel receiverInfoContent = ReceiverInfoPerSide[side];

                if (IsSameReceiverReattached(side))
                {
                    // Index 1 is the receiver slot, because SetInstrumentInformation adds the
                    // instrument details first and the custom content after them.
                    receiverInfoContent.Items.ItemsSource[1] = GetCurrentReceiverDisplayContent(side);

                    // Only a test-device-initiated flow rebuilds the footer when the same receiver
                    // returns.
                    if (Context.Parameters?.Has("TestDeviceInitiated") == true)
                    {
                        HandleSameReceiverReattachedInTestDevice();
                    }
                }
                else if (IsDifferentReceiverAttached(side) || IsReceiverSideChanged(side))
                {
                    // A swapped side and a different receiver share one handler, which picks the
                    // warning by precedence.
                    HandleDifferentReceiverAttached(receiverInfoContent, side);
                }
                else
                {
                    // Covers every other state, including a side with no valid receiver. The
                    // footer is rebuilt and the slot shows the "not detected" content.
                    HandleNoReceiverAttached(receiverInfoContent, side);
                }
            }
        }

        private void HandleSameReceiverReattachedInTestDevice()
        {
            SetUpFooter();
        }

        protected void RemoveDetectedDevicesForSide(EarSide side)
        {
            // Nothing is removed for a connected side or for a value that is not a single ear,
            // such as a combined or empty side.
            if (ConnectionHandler.ConnectedSide.ContainsSide(side) || !side.IsMonaural())
            {
                return;
            }

            // Any single side other than Right maps to the Left parameter names.
            string productSide = side == EarSide.Right ? "RightProduct" : "LeftProduct";
            string deviceSide = side == EarSide.Right ? "RightDeviceInformation" : "LeftDeviceInformation";

            Context.Parameters.Remove(productSide);
            Context.Parameters.Remove(deviceSide);

            // The context parameters are removed first, and then the connection handler's cached
            // detection for the side is cleared.
            ConnectionHandler.ClearDetectedDeviceInformation(side);
        }

        protected virtual void HandleNoReceiverAttached(IObjectItemsViewModel receiverInfoContent, EarSide side)
        {
            SetUpFooter();
            // The slot is replaced with content based on the initial receiver data, with or
            // without the serial number depending on the preference.
            receiverInfoContent.Items.ItemsSource[1] = GetErrorReceiverDisplayContent(side);
        }

        protected virtual void HandleDifferentReceiverAttached(IObjectItemsViewModel receiverInfoContent, EarSide side)
        {
            if (receiverInfoContent != null)
            {
                object content = null;
                // Precedence is side change, then incompatibility, then different receiver.
                // GetCustomContent uses the same order, so the initial build and later updates
                // agree.
                if (IsReceiverSideChanged(side))
                {
                    content = GetReceiverSideChangedWarning();
                }
                else if (AnyIncompatibleReceiverSide(side))
                {
                    content = GetNotCompatibleReceiverWarning(side);
                }
                else if (IsDifferentReceiverAttached(side))
                {
                    content = GetReceiverChangedWarning();
                }

                receiverInfoContent.Items.ItemsSource[1] = content;
            }
        }

        protected bool AnyIncompatibleReceiverSide(EarSide side)
        {
            // True when any of the MaRIE, CrosTx or OTC checks marks this side. Each check
            // inspects both sides, and only membership of the given side counts.
            return GetMarieReceiverIncompatibleSide().ContainsSide(side) || GetUPReceiverCrosTxIncompatibleSide().ContainsSide(side) || GetReceiverIncompatibleForOTCSide().ContainsSide(side);
        }

        /// <summary>
        /// Return the side where the recieved is incopatible as the UP receiver is connected while the JALLERIX does not currently support CrosTx. CrosTx readiness
        /// should be checked only if UP Receiver power level is 3
        /// </summary>
        /// <returns>
        /// <see cref="EarSide"/> where the receiver is incompatible 
        /// </returns>
        private EarSide GetUPReceiverCrosTxIncompatibleSide()
        {
            // Collects the sides whose CrosTx check reports incompatible, testing Left and then
            // Right.
            EarSide earSide = EarSide.None;
            earSide.IncludeIf(() => !IsUPReceiverCrosTxCompatible(EarSide.Left), EarSide.Left);
            earSide.IncludeIf(() => !IsUPReceiverCrosTxCompatible(EarSide.Right), EarSide.Right);
            return earSide;
        }

        /// <summary>
        /// Checks the CrosTx readiness, only if the UP Receiver power level is 3
        /// </summary>
        /// <returns>
        /// True if the receiver is compatible, False other wise 
        /// </returns>
        private bool IsUPReceiverCrosTxCompatible(EarSide side)
        {
            // Defaults to compatible, so a missing product, missing receiver data or an invalid
            // receiver never marks a side.
            bool isCompatible = true;
            ProductInformation productInformation = GetProductInformation(side);
            if (productInformation.Product != null && productInformation.DeviceInformation?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                ReceiverType receiverType = productInformation.DeviceInformation.ReceiverData.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
                // Only a VRIE receiver at PowerLevel.High is checked. Other types or power levels
                // keep the default of compatible.
                if (receiverType == ReceiverType.VRIE && productInformation.DeviceInformation.ReceiverData.CurrentReceiverData.PowerLevel == PowerLevel.High)
                {
                    // The result is inverted: a product that reports CrosTx support makes this
                    // receiver incompatible.
                    isCompatible = !productInformation.Product.IsCrosTxSupported;
                }
            }

            return isCompatible;
        }

        /// <summary>
        /// Updates the data for the receiver if they have been changed, three scenarios may happen:
        /// - The user changes the power level
        /// - The receiver type has changed (e.g. M&M changed to High Power)
        /// - No configuration changed, only Physical properties like volume control position change. In this case we don't update anything, since only physical properties chaged
        /// </summary>
        /// <remarks>The user changes the receiver on the device, not in the ffw.</remarks>
        /// <example>The receiver type may change from a single power receiver to a triple power receiver</example>
        /// <returns>A Task</returns>
        protected async Task UpdateConfigurationForSideIfNeeded(EarSide side)
        {
            ProductInformation productInformation = GetProductInformation(side);
            DetectableReceiverData receiverData = productInformation?.DeviceInformation?.ReceiverData;
            ReceiverData currentReceiverData = receiverData?.CurrentReceiverData;
            // Nothing happens without current receiver data or when the receiver is unchanged, so
            // physical-only changes leave the configuration alone.
            if (currentReceiverData != null && receiverData.IsReceiverChanged())
            {
                // The new power level becomes a DeviceConfiguration, and the flag tells the
                // conversion whether the receiver is MaRIE.
                DeviceConfiguration currentDeviceConfiguration = currentReceiverData.PowerLevel.ToDeviceConfiguration(currentReceiverData.ReceiverType == ReceiverType.MaRIE);
                // Picks the first calibration whose DeviceConfig equals the derived configuration.
                // If the product lists none, it is null and no update follows.
                DeviceCalibration powerLevel =
                    productInformation.Product?.DevicePowerLevels?.FirstOrDefault(
                        powerLevel => powerLevel.DeviceConfig == currentDeviceConfiguration);

                if (powerLevel != null)
                {
                    // updates the real world size of instrument in JALLERIX
                    var hearingInstrumentViewModel = InstrumentSideContentProvider?.GetInstrumentViewModel(side);
                    // The instrument view model is resized from the matching calibration. A
                    // missing provider or view model skips this without error.
                    hearingInstrumentViewModel?.UpdateByCalibration(powerLevel, productInformation.Product, true);

                    // updates vent config
                    ReceiverType receiverType = receiverData.CurrentReceiverData.ReceiverType;
                    // Only MaRIE and VRIE receivers reset the vent. Other receiver types keep
                    // their current vent configuration.
                    if (receiverType == ReceiverType.MaRIE || receiverType == ReceiverType.VRIE)
                    {
                        await SetDefaultVentConfigurationForSide(side, currentDeviceConfiguration);
                    }
                }
            }
        }

        private async Task SetDefaultVentConfigurationForSide(EarSide side, DeviceConfiguration currentDeviceConfiguration)
        {
            // Vent settings are per ear, so combined or empty sides are ignored.
            if (side.IsMonaural())
            {
                // Asks for the Regular vent features under the new configuration and takes the one
                // with id "VentConfiguration". This is null when it is absent.
                Feature? physicalPropertyFeature = PhysicalProperties?
                    .GetPhysicalPropertyFeatures(side, GetProduct(side), currentDeviceConfiguration, VentTypes.Regular)
                    .FirstOrDefault(f => f.FeatureID == "VentConfiguration");

                string recommendedVentDomeId = PhysicalProperties.GetRecommendedVentDomeId(side, GetProduct(side), physicalPropertyFeature as VentFeature, GetProduct(side).CurrentDeviceConfig, false);
                // A blank or whitespace recommendation falls back to the "OpenDomeGrey" feature
                // value id.
                string selectedFeatureValueStringId = string.IsNullOrWhiteSpace(recommendedVentDomeId) ? "OpenDomeGrey" : recommendedVentDomeId;

                FeatureValue? selectedPhysicalProperty = physicalPropertyFeature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == selectedFeatureValueStringId);

                // Applied only when the matching value exists and is a VentFeatureValue. Otherwise
                // the vent stays as it was.
                if (selectedPhysicalProperty is VentFeatureValue ventConfiguration)
                {
                    await PhysicalProperties.SetVentFeatureValue(side, ventConfiguration, true);
                }
            }
        }

        protected override async Task InitializeUpperSideContentsAsync()
        {
            await base.InitializeUpperSideContentsAsync();
            // Runs after the base contents are built, so concerned sides pick up receiver-driven
            // configuration changes before the screen is shown.
            await UpdateReceiverInfoIfNeeded();
        }

        private async Task UpdateReceiverInfoIfNeeded()
        {
            // Left is handled before Right, and each side is awaited before the next starts.
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                await UpdateConfigurationForSideIfNeeded(EarSide.Left);
            }
            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                await UpdateConfigurationForSideIfNeeded(EarSide.Right);
            }
        }

        protected object GetNotCompatibleReceiverWarning(EarSide side)
        {
            // Builds an error-state panel whose title is the incompatible-receiver text. The side
            // argument does not change the content.
            var layoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.ImportantInformation);
            object text = GetString(RuntimeStrings.IncompatableReceiverAttached);
            layoutViewModel.Title.Text = text;
            layoutViewModel.Thumbnail.Content = ProgressStates.Error;

            IBindableContentControlViewModel<ILayoutViewModel> layoutViewContentModel =
                PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

            layoutViewContentModel.HorizontalAlignment = HorizontalAlignment.Left;

            return layoutViewModel;
        }

        protected bool IsFeatureSupportedOnSide(EarSide side, string featureId)
        {
            bool isSupported = false;

            // Only single ears are checked. Combined or empty sides report unsupported.
            if (side.IsMonaural())
            {
                Product product = GetProductInformation(side).Product;
                if (product != null)
                {
                    // A product without a latest CDI version is checked as major version 0.
                    int major = product.GetLatestCDIVersion()?.Major ?? 0;
                    isSupported = _ConfigMan?.IsFeatureSupportedByMajorVersion(product, featureId, major) ?? false;
                }
            }

            return isSupported;
        }

        protected override async Task<object> GetDisplayContentForOtherSide(EarSide side)
        {
            object content;
            if (HasProduct(side))
            {
                // in a test device initiated scenario a replace or simulate action may be pending for this side
                if (_ReplaceRequestedSide == side || _SimulateRequestedSide == side)
                {
                    // Replaces the usual receiver details with a waiting panel for the side a
                    // replace or simulate action targets.
                    content = GetPendingActionContent();
                }
                else
                {
                    // Builds the side through GetMainInformationContent, so this side is also
                    // registered in ReceiverInfoPerSide and can receive later status updates.
                    content = GetMainInformationContent(side, new List<object>() { GetCurrentReceiverDisplayContent(side) });
                }
            }
            else
            {
                // Sides without a product use the base class display content.
                var otherSide = await base.GetDisplayContentForOtherSide(side);
                content = otherSide;
            }
            return content;
        }

        #endregion Protected Methods

        #region Private Methods

        protected void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // A null container is ignored. Otherwise Right is added before Left, which fixes the
            // order of the sides in the container.
            if (interactionContentsPerSide != null)
            {
                if (ConcernedSide.ContainsSide(EarSide.Right))
                {
                    AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
                }

                if (ConcernedSide.ContainsSide(EarSide.Left))
                {
                    AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
                }
            }
        }

        protected virtual List<object> GetCustomContent(EarSide side)
        {
            object content;
            // Picks one receiver panel by precedence. For example, a connected side with no valid
            // receiver fails every check until the last and shows the error content, while an
            // unconnected side without one shows its current receiver data.
            if (IsReceiverSideChanged(side))
            {
                content = GetReceiverSideChangedWarning();
            }
            else if (AnyIncompatibleReceiverSide(side))
            {
                content = GetNotCompatibleReceiverWarning(side);
            }
            else if (IsDifferentReceiverAttached(side))
            {
                content = GetReceiverChangedWarning();
            }
            else if (IsValidReceiverAttached(side))
            {
                // A valid receiver that is neither swapped, incompatible nor different shows its
                // initial data with a Good thumbnail.
                content = GetOriginalReceiverData(side);
            }
            else if (!ConnectionHandler.ConnectedSide.ContainsSide(side))
            {
                content = GetCurrentReceiverDisplayContent(side);
            }
            else
            {
                content = GetErrorReceiverDisplayContent(side);
            }
            // Always one item, so in the built list it lands at index 1, after the instrument
            // details.
            return new List<object>() { content };
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetErrorReceiverDisplayContent(EarSide side)
        {
            // When serial numbers are enabled, a two-row variant with the serial number is
            // returned instead.
            if (IsReceiverSerialNumberVisible)
            {
                return GetErrorReceiverWithSNDisplayContent(side);
            }
            // Without serial numbers, one horizontal row reads "(", the last-detected label, the
            // initial receiver and ")".
            var itemsViewModel = GetOriginalReceiverDisplayContent(side);
            var layoutContentViewModel = PresentationFactory.CreateBindableContentControlViewModel(itemsViewModel);
            layoutContentViewModel.HorizontalAlignment = HorizontalAlignment.Left;
            return layoutContentViewModel;
        }

        private ILayoutContentViewModel<IObjectItemsViewModel> GetOriginalReceiverDisplayContent(EarSide side, bool closed = true)
        {
            var layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Information);
            layoutViewModel.Title.Text = GetString(RuntimeStrings.ReceiverNotDetected);
            layoutViewModel.Thumbnail.Content = ProgressStates.Error;
            layoutViewModel.Content = ComponentFactory.CreateObjectItemsViewModel();
            layoutViewModel.Content.Orientation = ItemOrientation.Horizontal;

            var textViewModel = PresentationComponentFactory.CreateTextViewModel();
            // The parentheses are fixed text wrapped in ObjectName rather than looked up through
            // GetString.
            textViewModel.Text = new ObjectName(-1, "(");
            textViewModel.IsEnabled = false;

            layoutViewModel.Content.AddContent(textViewModel);

            var lastText = PresentationComponentFactory.CreateTextViewModel();
            lastText.Text = GetString(RuntimeStrings.LastDetectedReceiver);
            lastText.IsEnabled = false;

            layoutViewModel.Content.AddContent(lastText);
            layoutViewModel.Content.AddContent(GetOriginalReceiverInformation(side));

            // The serial-number variant passes false and adds its own ")" after the serial number,
            // so the bracket closes on the second row.
            if (closed)
            {
                textViewModel = PresentationComponentFactory.CreateTextViewModel();
                textViewModel.Text = new ObjectName(-1, ")");
                textViewModel.IsEnabled = false;

                layoutViewModel.Content.AddContent(textViewModel);
            }

            return layoutViewModel;
        }

        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetErrorReceiverWithSNDisplayContent(EarSide side)
        {
            var layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Information);
            layoutViewModel.Title.Text = GetString(RuntimeStrings.ReceiverNotDetected);
            layoutViewModel.Thumbnail.Content = ProgressStates.Error;
            layoutViewModel.Content = ComponentFactory.CreateObjectItemsViewModel();
            // Rows are stacked vertically: the open "last detected" row first, then the
            // serial-number row with the closing bracket.
            layoutViewModel.Content.Orientation = ItemOrientation.Vertical;

            var currentStatus = GetOriginalReceiverDisplayContent(side, false);

            layoutViewModel.Content.AddContent(currentStatus);

            var originalReceiverSNData = GetOriginalReceiverSerialNumberDisplayContent(side);

            layoutViewModel.Content.AddContent(originalReceiverSNData);

            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> layoutViewContentModel =
                PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

            layoutViewContentModel.HorizontalAlignment = HorizontalAlignment.Left;

            return layoutViewContentModel;
        }

        private ILayoutContentViewModel<IObjectItemsViewModel> GetOriginalReceiverSerialNumberDisplayContent(EarSide side)
        {
            var currentReceiverInformation = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Information);
            currentReceiverInformation.Content = ComponentFactory.CreateObjectItemsViewModel();
            currentReceiverInformation.Content.Orientation = ItemOrientation.Horizontal;

            var currentReceiverViewModel = GetOriginalReceiverInformation(side);

            var serialNumberText = PresentationComponentFactory.CreateTextViewModel();
            serialNumberText.Text = GetString(RuntimeStrings.SN);
            serialNumberText.IsEnabled = false;
            // Label and spacer follow the preference, while the serial number and bracket below
            // are always visible. This path runs only when the preference is set.
            serialNumberText.IsVisible = IsReceiverSerialNumberVisible;

            currentReceiverInformation.Content.AddContent(serialNumberText);

            var blankSpace = PresentationComponentFactory.CreateTextViewModel();
            blankSpace.Text = " ";
            blankSpace.IsEnabled = false;
            blankSpace.IsVisible = IsReceiverSerialNumberVisible;

            currentReceiverInformation.Content.AddContent(blankSpace);

            var serialNumber = PresentationComponentFactory.CreateTextViewModel();
            serialNumber.Text = currentReceiverViewModel.SerialNumber;
            serialNumber.IsEnabled = false;
            serialNumber.IsVisible = true;

            currentReceiverInformation.Content.AddContent(serialNumber);

            var closeParantheses = PresentationComponentFactory.CreateTextViewModel();
            closeParantheses.Text = new ObjectName(-1, ")");
            closeParantheses.IsEnabled = false;
            closeParantheses.IsVisible = true;

            currentReceiverInformation.Content.AddContent(closeParantheses);
            return currentReceiverInformation;
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetOriginalReceiverData(EarSide side)
        {
            // Shows the initial receiver data, the one recorded before any change, as opposed to
            // GetCurrentReceiverDisplayContent.
            var layoutViewModel = GetReceiverInformationContentForDisplay();
            var currentReceiverViewModel = GetOriginalReceiverInformation(side);

            layoutViewModel.Content.Thumbnail.Content = ProgressStates.Good;
            // The receiver view model's inline text becomes the title, so type and power level
            // appear in the heading line.
            layoutViewModel.Content.Title.InlineCollection = currentReceiverViewModel.InlineCollection;
            layoutViewModel.Content.Content = ComponentFactory.CreateObjectItemsViewModel();
            layoutViewModel.Content.Content.Orientation = ItemOrientation.Horizontal;

            var serialNumberText = PresentationComponentFactory.CreateTextViewModel();
            serialNumberText.Text = GetString(RuntimeStrings.SN);
            serialNumberText.IsEnabled = false;
            serialNumberText.IsVisible = IsReceiverSerialNumberVisible;

            layoutViewModel.Content.Content.AddContent(serialNumberText);

            var blankSpace = PresentationComponentFactory.CreateTextViewModel();
            blankSpace.Text = " ";
            blankSpace.IsEnabled = false;
            blankSpace.IsVisible = IsReceiverSerialNumberVisible;

            layoutViewModel.Content.Content.AddContent(blankSpace);

            var serialNumber = PresentationComponentFactory.CreateTextViewModel();
            serialNumber.Text = currentReceiverViewModel.SerialNumber;
            serialNumber.IsEnabled = false;
            // Unlike the error variant, the serial number here is hidden together with its label
            // when the preference is off.
            serialNumber.IsVisible = IsReceiverSerialNumberVisible;

            layoutViewModel.Content.Content.AddContent(serialNumber);

            return layoutViewModel;
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetCurrentReceiverDisplayContent(EarSide side)
        {
            var layoutViewModel = GetReceiverInformationContentForDisplay();
            var currentReceiverViewModel = GetCurrentReceiverInformation(side);

            // The current receiver is marked Good only while its side is connected, and otherwise
            // shows no state.
            layoutViewModel.Content.Thumbnail.Content = ConnectionHandler.ConnectedSide.ContainsSide(side) ? ProgressStates.Good : ProgressStates.None;
            layoutViewModel.Content.Title.InlineCollection = currentReceiverViewModel.InlineCollection;

            IObjectItemsViewModel objectItemsViewModel = layoutViewModel.Content.Content;
            // Reuses the vertical items list created by GetReceiverInformationContentForDisplay
            // and switches it to horizontal for the serial-number row.
            objectItemsViewModel.Orientation = ItemOrientation.Horizontal;

            ITextViewModel textViewModel = PresentationComponentFactory.CreateTextViewModel();
            textViewModel.Text = GetString(RuntimeStrings.SN);
            textViewModel.IsEnabled = false;
            textViewModel.IsVisible = IsReceiverSerialNumberVisible;

            objectItemsViewModel.AddContent(textViewModel);

            textViewModel = PresentationComponentFactory.CreateTextViewModel();
            textViewModel.Text = " ";
            textViewModel.IsEnabled = false;
            textViewModel.IsVisible = IsReceiverSerialNumberVisible;

            objectItemsViewModel.AddContent(textViewModel);

            textViewModel = PresentationComponentFactory.CreateTextViewModel();
            textViewModel.Text = currentReceiverViewModel.SerialNumber;
            textViewModel.IsEnabled = false;
            textViewModel.IsVisible = IsReceiverSerialNumberVisible;
            objectItemsViewModel.AddContent(textViewModel);

            layoutViewModel.Content.Content = objectItemsViewModel;

            return layoutViewModel;
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetReceiverChangedWarning()
        {
            // Warning-state panel with the receiver-changed title and an empty content list.
            var layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.ImportantInformation);
            layoutViewModel.Title.Text = GetString(RuntimeStrings.ReceiverChanged);
            layoutViewModel.Thumbnail.Content = ProgressStates.Warning;
            IObjectItemsViewModel warning = ComponentFactory.CreateObjectItemsViewModel();
            layoutViewModel.Content = warning;

            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> layoutViewContentModel =
                PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

            layoutViewContentModel.HorizontalAlignment = HorizontalAlignment.Left;

            return layoutViewContentModel;
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetReceiverSideChangedWarning()
        {
            // Builds the same layout and text as GetReceiverChangedWarning, so a swapped side and
            // a different receiver look alike.
            var layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.ImportantInformation);
            layoutViewModel.Title.Text = GetString(RuntimeStrings.ReceiverChanged);
            layoutViewModel.Thumbnail.Content = ProgressStates.Warning;
            IObjectItemsViewModel warning = ComponentFactory.CreateObjectItemsViewModel();
            layoutViewModel.Content = warning;

            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> layoutViewContentModel =
                PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

            layoutViewContentModel.HorizontalAlignment = HorizontalAlignment.Left;

            return layoutViewContentModel;
        }

        protected Task ContinueWith(string parameter)
        {
            ParameterCollection parameters = null;
            // A null parameter raises the action with a null collection. Otherwise a single entry
            // named by the parameter is set to true, which the state machine reads as the outcome.
            if (parameter != null)
            {
                parameters = new ParameterCollection();
                parameters.Add(parameter, true);
            }

            return Context.RaiseActionPerformed(parameters);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The base dispose runs before unsubscribing from receiver status events.
            UnSubscribeFromEvents();
        }

        protected EarSide GetReceiverChangedSide()
        {
            // A side with no receiver data counts as unchanged, because the null coalesces to
            // false.
            return SideWhere(receiver => receiver?.IsSideChanged() ?? false);
        }

        protected EarSide GetDifferentReceiverAttachedSide()
        {
            // The side must have data, no side change and a changed receiver. Null data yields
            // false, since the side-change test coalesces to true and is negated.
            return SideWhere(receiver => !(receiver?.IsSideChanged() ?? true) && (receiver?.IsReceiverChanged() ?? false));
        }

        protected EarSide GetSameReceiverReattachedSide()
        {
            // True only for existing data whose receiver is unchanged. Null data compares as null,
            // not false, so it is excluded.
            return SideWhere(receiver => receiver?.IsReceiverChanged() == false);
        }

        protected EarSide GetReceiverTypeChangedSide()
        {
            return SideWhere(receiver => receiver?.IsReceiverTypeChanged() ?? false);
        }

        protected EarSide GetReceiverPowerLevelChangedSide()
        {
            return SideWhere(receiver => receiver?.IsPowerLevelChanged() ?? false);
        }

        protected EarSide GetReceiverNotAttachedSide()
        {
            // Comparing with false excludes sides without receiver data. Such a side is neither
            // "not attached" nor "attached".
            return SideWhere(receiver => receiver?.IsValidReceiverAttached() == false);
        }

        protected EarSide GetReceiverAttachedSide()
        {
            return SideWhere(receiver => receiver?.IsValidReceiverAttached() ?? false);
        }

        protected EarSide GetMarieReceiverIncompatibleSide()
        {
            EarSide earSide = EarSide.None;
            earSide.IncludeIf(() => !IsMarieReceiverCompatible(EarSide.Left), EarSide.Left);
            earSide.IncludeIf(() => !IsMarieReceiverCompatible(EarSide.Right), EarSide.Right);
            return earSide;
        }

        protected bool IsReceiverCompatibleForOTC(EarSide side)
        {
            bool isOTCDevice = true;

            var productInformation = GetProductInformation(side);
            if (productInformation?.DeviceInformation?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                // The null-coalescing operator binds before the conditional, so a non-OTC product
                // or null product gives true. An OTC product is compatible only if one of its
                // power levels matches the device's current configuration.
                isOTCDevice = productInformation.Product?.IsOTCDevice() ?? false ? productInformation.Product.DevicePowerLevels.Any(dc => dc.DeviceConfig == productInformation.DeviceInformation.CurrentConfiguration) : true;
            }

            return isOTCDevice;
        }

        protected EarSide GetReceiverIncompatibleForOTCSide()
        {
            EarSide earSide = EarSide.None;
            earSide.IncludeIf(() => !IsReceiverCompatibleForOTC(EarSide.Left), EarSide.Left);
            earSide.IncludeIf(() => !IsReceiverCompatibleForOTC(EarSide.Right), EarSide.Right);
            return earSide;
        }

        protected EarSide GetAnyReceiverIncompatibleSide()
        {
            // Unlike AnyIncompatibleReceiverSide, this leaves out the CrosTx check.
            return GetMarieReceiverIncompatibleSide().GetCombinedSide(GetReceiverIncompatibleForOTCSide());
        }

        protected ObjectName GetNonCompatibleReceiverText()
        {
            ObjectName nonCompatibleReceiverText = GetString(RuntimeStrings.NotCompatibleReceiverMessage);
            // MaRIE incompatibility on either side takes priority over OTC. Otherwise the generic
            // message stays, and the CrosTx check plays no part here.
            if (this.GetMarieReceiverIncompatibleSide() != EarSide.None)
            {
                nonCompatibleReceiverText = GetString(RuntimeStrings.NonCompatibleMMReceiverSupport);
            }
            else if (this.GetReceiverIncompatibleForOTCSide() != EarSide.None)
            {
                nonCompatibleReceiverText = GetString(RuntimeStrings.IncompatibleReceiverForOTCMessage);
            }

            return nonCompatibleReceiverText;
        }

        #endregion Private Methods

        protected bool IsReceiverSideChanged(EarSide side)
        {
            return IsChanged(side, receiver => receiver?.IsSideChanged() ?? false);
        }

        protected bool IsDifferentReceiverAttached(EarSide side)
        {
            return IsChanged(side, receiver => !(receiver?.IsSideChanged() ?? true) && (receiver?.IsReceiverChanged() ?? false));
        }

        protected bool IsSameReceiverReattached(EarSide side)
        {
            // Also requires a valid receiver, so a side with unchanged but invalid data counts as
            // not reattached.
            return IsValidReceiverAttached(side) && IsChanged(side, receiver => receiver?.IsReceiverChanged() == false);
        }

        protected bool IsValidReceiverAttached(EarSide side)
        {
            return IsChanged(side, receiver => receiver?.IsValidReceiverAttached() ?? false);
        }

        protected bool IsMarieReceiverCompatible(EarSide side)
        {
            bool isCompatible = true;

            var productInformation = GetProductInformation(side);
            if (productInformation?.DeviceInformation?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                ReceiverType receiverType = productInformation.DeviceInformation.ReceiverData.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
                if (receiverType == ReceiverType.MaRIE)
                {
                    // Only MaRIE receivers are checked. A null product counts as not supporting
                    // them.
                    isCompatible = productInformation.Product?.IsMaRIEReceiverSupported ?? false;
                }
            }

            return isCompatible;
        }

        private async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Runs only when one side is concerned. If that is Left, the opposite side gets
            // display-only content in a VerticalWrap list.
            EarSide otherSide = ConcernedSide.ReturnOppositeSide();
            if (otherSide.IsMonaural())
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.VerticalWrap;

                itemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));
                interactionContentsPerSide.Add(otherSide, itemsViewModel);
            }
        }

        private void EvaluateReceiverTypeMismatchWarning()
        {
            ReceiverData leftReceiverData = GetDeviceInformation(EarSide.Left)?.ReceiverData?.CurrentReceiverData;
            ReceiverData rightReceiverData = GetDeviceInformation(EarSide.Right)?.ReceiverData?.CurrentReceiverData;
            // Shown only when both sides have current receiver data with different types. If
            // either side lacks data, it is hidden.
            ReceiverTypeMismatch.IsVisible = leftReceiverData != null && rightReceiverData != null && leftReceiverData.ReceiverType != rightReceiverData.ReceiverType;
        }

        /// <summary>
        /// Applies the predicate to each side's receiver data and combines every side where it
        /// holds. Both true gives both sides, and neither gives EarSide.None.
        /// </summary>
        private EarSide SideWhere(Func<DetectableReceiverData, bool> expression)
        {
            EarSide earSide = EarSide.None;
            if (IsChanged(EarSide.Left, expression))
            {
                earSide.Include(EarSide.Left);
            }
            if (IsChanged(EarSide.Right, expression))
            {
                earSide.Include(EarSide.Right);
            }

            return earSide;
        }

        private bool IsChanged(EarSide side, Func<DetectableReceiverData, bool> expression)
        {
            // The predicate receives null whenever the product information, device information or
            // receiver data is missing, so each predicate must handle null itself.
            return expression(GetProductInformation(side)?.DeviceInformation?.ReceiverData);
        }

        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> instrumentDetails =
                GetMainInformationContent(side, GetCustomContent(side));
            // Each side gets its own wrapper list holding the main information panel.
            IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.AddContent(instrumentDetails);
            interactionContentsPerSide.Add(side, itemsViewModel);
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetMainInformationContent(EarSide side, List<object> customContents)
        {
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> instrumentDetailProgressViewModel =
                GetDeviceInformationContentForDisplay(side);
            if (customContents != null)
            {
                SetInstrumentInformation(side, instrumentDetailProgressViewModel.Content.Content, customContents);
            }

            // Every built side is registered here, which lets UpdateReceiverInformationForSide
            // overwrite its receiver slot by index.
            ReceiverInfoPerSide.Add(side, instrumentDetailProgressViewModel.Content.Content);

            return instrumentDetailProgressViewModel;
        }

        private void SetInstrumentInformation(EarSide side, IObjectItemsViewModel itemsViewModel, List<object> customContents)
        {
            // Instrument details go first, at index 0, even when GetInstrumentDetails returns null
            // for a side without a product.
            itemsViewModel.AddContent(GetInstrumentDetails(side));
            foreach (object content in customContents)
            {
                itemsViewModel.AddContent(content);
            }
        }

        private InstrumentDetailsProgressViewModel GetInstrumentDetails(EarSide side)
        {
            InstrumentDetailsProgressViewModel instrumentDetailsProgress = null;
            ProductInformation productInformation = GetProductInformation(side);

            // Without a product no details object is made. The serial number may still be null
            // when device information is missing.
            if (productInformation?.Product != null)
            {
                instrumentDetailsProgress = new InstrumentDetailsProgressViewModel
                {
                    ModelName = productInformation.Product.ModelName,
                    SerialNumber = productInformation.DeviceInformation?.SerialNumber,
                    SerialNumberLabel = GetString(RuntimeStrings.SN),
                };
            }

            return instrumentDetailsProgress;
        }

        private ObjectName GetSideTitleText(EarSide side)
        {
            // Any side other than Left, combined or empty included, uses the right-instrument
            // text.
            string textResourceName = side == EarSide.Left ? RuntimeStrings.LeftInstrument : RuntimeStrings.RightInstrument;
            return GetString(textResourceName);
        }

        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetReceiverInformationContentForDisplay()
        {
            ILayoutContentViewModel<IObjectItemsViewModel> layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Information);
            IObjectItemsViewModel itemsViewModel = ComponentFactory.CreateObjectItemsViewModel();
            // Vertical by default. GetCurrentReceiverDisplayContent switches it to horizontal
            // after creation.
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            layoutViewModel.Content = itemsViewModel;
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> receiverSideLayoutViewModel
                = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

            return receiverSideLayoutViewModel;
        }

        private IDetectableReceiverViewModel GetCurrentReceiverInformation(EarSide side)
        {
            var receiverViewModel = PresentationFactory.CreateReceiverViewModel();
            receiverViewModel.SetReceiverData(GetProductInformation(side)?.DeviceInformation?.ReceiverData?.CurrentReceiverData);
            return receiverViewModel;
        }

        private IDetectableReceiverViewModel GetOriginalReceiverInformation(EarSide side)
        {
            var receiverViewModel = PresentationFactory.CreateReceiverViewModel();
            // Reads the initial receiver data without null checks, so callers need product
            // information, device information and receiver data to be present.
            receiverViewModel.SetReceiverData(GetProductInformation(side).DeviceInformation.ReceiverData.InitialReceiverData);

            return receiverViewModel;
        }

        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetDeviceInformationContentForDisplay(EarSide side)
        {
            ILayoutContentViewModel<IObjectItemsViewModel> layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Information);
            layoutViewModel.Title.Text = GetSideTitleText(side);
            // The side thumbnail is Good only while the side is connected, and otherwise shows no
            // state.
            layoutViewModel.Thumbnail.Content = ConnectionHandler.ConnectedSide.ContainsSide(side) ? ProgressStates.Good : ProgressStates.None;
            IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            // Uses a fixed spacing between the instrument details and the receiver content stacked
            // below them.
            itemsViewModel.Spacing = MaterialAllSizes.Size2;
            layoutViewModel.Content = itemsViewModel;
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> instrumentSideLayoutViewModel
                = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

            return instrumentSideLayoutViewModel;
        }

        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetPendingActionContent()
        {
            ILayoutContentViewModel<IObjectItemsViewModel> layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.ImportantInformation);
            // The text depends only on whether any replace side is set, so a replace request
            // anywhere shows the replace text even on the simulate side.
            object text = GetString(_ReplaceRequestedSide != EarSide.None ? RuntimeStrings.ReplaceInstrument : RuntimeStrings.SimulateInstrument);
            layoutViewModel.Title.Text = text;
            layoutViewModel.Thumbnail.Content = ProgressStates.Waiting;
            IObjectItemsViewModel fittingConnectionErrorInformation = ComponentFactory.CreateObjectItemsViewModel();
            layoutViewModel.Content = fittingConnectionErrorInformation;

            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> layoutViewContentModel =
                PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

            return layoutViewContentModel;
        }

        /// <summary>
        /// Numeric string resource ids passed to GetString for the texts shown on this screen.
        /// </summary>
        private class RuntimeStrings
        {
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string DetectReceiver = "10478";
            public const string ReceiverNotDetected = "10385";
            public const string ReceiverNotDetectedMessage = "10386";
            public const string LastDetectedReceiver = "10494";
            public const string SN = "7632";
            public const string Detecting = "9741";
            public const string ReceiverChanged = "10482";
            public const string ReceiverConnectedWrongSide = "10471";
            public const string IncompatableReceiverAttached = "10590";
            public const string ReplaceInstrument = "10562";
            public const string SimulateInstrument = "10561";
            public const string ReceiverMismatchWarningMessage = "10555";
            public const string FirmwareUpdate = "10201";
            public const string Connection = "7814";
            public const string NonCompatibleMMReceiverSupport = "10565";
            public const string NotCompatibleReceiverMessage = "10691";
            public const string IncompatibleRechargeableVrieReceiverMessage = "10743";
            public const string ReceiverTestDeviceMismatchedMessage = "10718";
            public const string IncompatibleReceiverForOTCMessage = "11279";
        }
    }
}
