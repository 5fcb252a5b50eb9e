/*
 * Builds and updates the screen shown when a hearing instrument's receiver connection is lost, and
 * decides when the user may continue. When the screen is first laid out, each concerned side gets
 * a card: the instrument's details, then one receiver slot showing the original receiver, a
 * warning, or a "not detected" message. That card's item list is stored per side in
 * ReceiverInfoPerSide. Each later ReceiverConnectionStatusChangedEvent replaces slot 1 of that
 * list with current-receiver content or a warning. It then recomputes IsContinueAllowed from the
 * left and right receiver data. Subscription starts in InitializeAsync and ends in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using System.Linq.Expressions;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class ReceiverConnectionLostViewModel : ExpressFitBaseViewModel, IReceiverConnectionLostViewModel
    {
        /// <summary>
        /// Backing field for IsContinueAllowed. It is written only through the private setter, so
        /// changes pass through SetProperty.
        /// </summary>
        private bool _IsContinueAllowed;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly EarSide _ReplaceRequestedSide;
        private readonly EarSide _SimulateRequestedSide;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Read once in the constructor, so a preference change has no effect on an existing
        /// instance. It sets whether the serial-number texts are visible.
        /// </summary>
        private bool IsReceiverSerialNumberVisible { get; }
        /// <summary>
        /// Maps each side to the item list inside its card. Index 0 of that list holds the
        /// instrument details and index 1 holds the receiver content that OnReceiverStatusChanged
        /// replaces.
        /// </summary>
        protected Dictionary<EarSide, IObjectItemsViewModel> ReceiverInfoPerSide { get; set; }
        protected IPresentationFactory PresentationComponentFactory { get; private set; }
        protected IComponentFactory ComponentFactory { get; private set; }
        protected IBindableFactory BindableFactory { get; private set; }
        protected IEventAggregator EventAggregator { get; }

        public bool IsContinueAllowed
        {
            get => _IsContinueAllowed;
            private set => SetProperty(ref _IsContinueAllowed, value);
        }

        public ReceiverConnectionLostViewModel(IStringServiceManager stringService,
                                               ICyveZoDialogService cyvezoDialogService,
                                               IStateMachineScreenLayout screenLayout,
                                               IInstrumentSideContentProvider sideContentProvider,
                                               IStatemachinePresentationFactory statemachinePresentationFactory,
                                               IFittingAPIConnectionHandler connectionHandler,
                                               IEventAggregator eventAggregator,
                                               IPreferenceService preferenceService,
                                               IPresentationFactory presentationFactory,
                                               IComponentFactory componentFactory,
                                               IBindableFactory bindableFactory)
            : base(stringService,
                   cyvezoDialogService,
                   screenLayout,
                   sideContentProvider,
                   statemachinePresentationFactory,
                   connectionHandler)
        {
            _ConnectionHandler = connectionHandler;
            _PreferenceService = preferenceService;
            // A missing preference service yields false. GetValue<bool> via ?. gives a nullable
            // bool, and ?? turns null into false. The key string is used exactly as written.
            IsReceiverSerialNumberVisible =
                _PreferenceService?.GetValue<bool>("DetectableReceiverShowserialnumberJallerix") ?? false;
            ComponentFactory = componentFactory;
            BindableFactory = bindableFactory;
            PresentationComponentFactory = presentationFactory;
            EventAggregator = eventAggregator;
            ReceiverInfoPerSide = new Dictionary<EarSide, IObjectItemsViewModel>();
            // Hands the base class a getter for IsContinueAllowed, the same value that CanContinue
            // returns.
            MonitoredPropertyForContinue = () => IsContinueAllowed;
        }

        public override async Task InitializeAsync()
        {
            // Base initialization completes before the event subscription. Status events raised
            // earlier are not handled by this instance.
            await base.InitializeAsync();
            SubscribeToEvents();
        }

        protected override Task OnContinue()
        {
            // Continuing raises the context's action with a null argument. Whether continue is
            // enabled is decided by CanContinue.
            return Context.RaiseActionPerformed(null);
        }

        protected override bool CanContinue()
        {
            return IsContinueAllowed;
        }

        protected virtual void SubscribeToEvents()
        {
            // Subscribes with a method group. UnSubscribeFromEvents passes the same method so that
            // the subscription can be matched and removed.
            EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Subscribe(OnReceiverStatusChanged);
        }

        protected virtual void UnSubscribeFromEvents()
        {
            EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(OnReceiverStatusChanged);
        }

        /// <summary>
        /// Runs once per ReceiverConnectionStatusChangedEvent for the reported side. Content is
        /// replaced only for sides that already have a card in ReceiverInfoPerSide.
        /// IsContinueAllowed is re-evaluated in every case.
        /// </summary>
        protected virtual void OnReceiverStatusChanged(EarSide side)
        {
            if (ReceiverInfoPerSide.ContainsKey(side))
            {
                IObjectItemsViewModel receiverInfoContent = ReceiverInfoPerSide[side];

                // The branches are checked in order. A same or similar valid receiver shows the
                // current receiver's data. A different or side-swapped receiver shows a warning.
                // Any other state, such as no valid receiver, shows "not detected" with the last
                // known receiver.
                if (IsSameReceiverReattached(side) || IsSimilarReceiverAttached(side))
                {
                    // Index 1 is the receiver slot, because SetInstrumentInformation adds the
                    // instrument details first and the custom content second.
                    receiverInfoContent.Items.ItemsSource[1] = GetCurrentReceiverDisplayContent(side);
                }
                else if (IsDifferentReceiverAttached(side) || IsReceiverSideChanged(side))
                {
                    HandleDifferentReceiverAttached(receiverInfoContent, side);
                }
                else
                {
                    receiverInfoContent.Items.ItemsSource[1] = GetErrorReceiverDisplayContent(side);
                }
            }

            EvaluateCanContinue();
        }

        /// <summary>
        /// Starts at true, so with no connected side the result stays true. A connected left side
        /// overwrites the value, and a connected right side is ANDed in. For example, left has the
        /// same receiver reattached (true) and right has no valid receiver (false), so true &amp;
        /// false gives false.
        /// </summary>
        private void EvaluateCanContinue()
        {
            IsContinueAllowed = true;

            if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left))
            {
                IsContinueAllowed = IsSameReceiverReattached(EarSide.Left) || IsSimilarReceiverAttached(EarSide.Left);
            }

            if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right))
            {
                IsContinueAllowed &= IsSameReceiverReattached(EarSide.Right) || IsSimilarReceiverAttached(EarSide.Right);
            }
        }

        /// <summary>
        /// Only reached from OnReceiverStatusChanged when the receiver is different or on the wrong
        /// side. The precedence is wrong side, then incompatible, then different. A different
        /// receiver that is also incompatible therefore shows the incompatible warning. A null list
        /// leaves nothing changed.
        /// </summary>
        protected virtual void HandleDifferentReceiverAttached(IObjectItemsViewModel receiverInfoContent,
                                                               EarSide side)
        {
            if (receiverInfoContent != null)
            {
                object invalidReceiverWarning = null;

                if (IsReceiverSideChanged(side))
                {
                    invalidReceiverWarning = GetReceiverSideChangedWarning();
                }
                else if (!IsReceiverCompatible(side))
                {
                    invalidReceiverWarning = GetNonCompatibleReceiverWarning();
                }
                else if (IsDifferentReceiverAttached(side))
                {
                    invalidReceiverWarning = GetReceiverChangedWarning();
                }

                receiverInfoContent.Items.ItemsSource[1] = invalidReceiverWarning;
            }
        }

        /// <summary>
        /// Uses CreateLayoutViewModel, not CreateLayoutContentViewModel, so this warning carries
        /// only a title and thumbnail and no item list.
        /// </summary>
        private object GetNonCompatibleReceiverWarning()
        {
            ILayoutViewModel contentWarning =
                PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
            contentWarning.Title.Text = GetString(RuntimeStrings.IncompatableReceiverAttached);
            contentWarning.Thumbnail.Content = ProgressStates.Warning;
            IBindableContentControlViewModel<ILayoutViewModel> contentControl =
                PresentationFactory.CreateBindableContentControlViewModel(contentWarning, true);
            contentControl.HorizontalAlignment = HorizontalAlignment.Left;
            return contentControl;
        }

        /// <summary>
        /// For a side with a product, shows pending-action content if that side matches a replace
        /// or simulate request. Otherwise it shows a card with the current receiver. Because this
        /// goes through GetMainInformationContent, the side is also registered in
        /// ReceiverInfoPerSide. Without a product, the base content is used.
        /// </summary>
        protected override async Task<object> GetDisplayContentForOtherSide(EarSide side)
        {
            if (HasProduct(side))
            {
                if (_ReplaceRequestedSide == side || _SimulateRequestedSide == side)
                {
                    return GetPendingActionContent();
                }

                return GetMainInformationContent(side, new List<object> { GetCurrentReceiverDisplayContent(side) });
            }

            return await base.GetDisplayContentForOtherSide(side);
        }

        /// <summary>
        /// Adds the right side before the left when both are concerned. A null container adds
        /// nothing and still returns a completed task.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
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

            return Task.CompletedTask;
        }

        /// <summary>
        /// Chooses the first receiver content for a card. The precedence is wrong side, then
        /// incompatible receiver, then different receiver, then a valid receiver (showing the
        /// initial receiver's data, not the current one), and otherwise the "not detected" message.
        /// The result is wrapped in a single-element list so it lands at index 1 of the card.
        /// </summary>
        protected virtual List<object> GetCustomContent(EarSide side)
        {
            object receiverInfoContent = null;

            if (IsReceiverSideChanged(side))
            {
                receiverInfoContent = GetReceiverSideChangedWarning();
            }
            else if (!IsReceiverCompatible(side))
            {
                receiverInfoContent = GetNonCompatibleReceiverWarning();
            }
            else if (IsDifferentReceiverAttached(side))
            {
                receiverInfoContent = GetReceiverChangedWarning();
            }
            else if (IsValidReceiverAttached(side))
            {
                receiverInfoContent = GetOriginalReceiverData(side);
            }
            else
            {
                receiverInfoContent = GetErrorReceiverDisplayContent(side);
            }

            return new List<object> { receiverInfoContent };
        }

        /// <summary>
        /// Builds a warning titled "not detected" whose horizontal row reads an opening
        /// parenthesis, the last-detected label, the initial receiver's view model, and a closing
        /// parenthesis. Every text item is disabled, so it shows as non-interactive text.
        /// </summary>
        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetErrorReceiverDisplayContent(EarSide side)
        {
            ILayoutContentViewModel<IObjectItemsViewModel> warningContent =
                PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(
                    LayoutTypes.Title);
            warningContent.Title.Text = GetString(RuntimeStrings.ReceiverNotDetected);
            warningContent.Thumbnail.Content = ProgressStates.Warning;
            warningContent.Content = ComponentFactory.CreateObjectItemsViewModel();
            warningContent.Content.Orientation = ItemOrientation.Horizontal;
            ITextViewModel messageContent = PresentationComponentFactory.CreateTextViewModel();
            messageContent.Text = new ObjectName(-1L, "(");
            messageContent.IsEnabled = false;
            warningContent.Content.AddContent(messageContent);
            messageContent = PresentationComponentFactory.CreateTextViewModel();
            messageContent.Text = GetString(RuntimeStrings.LastDetectedReceiver);
            messageContent.IsEnabled = false;
            warningContent.Content.AddContent(messageContent);
            warningContent.Content.AddContent(GetOriginalReceiverInformation(side));
            messageContent = PresentationComponentFactory.CreateTextViewModel();
            messageContent.Text = new ObjectName(-1L, ")");
            messageContent.IsEnabled = false;
            warningContent.Content.AddContent(messageContent);
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> contentControl =
                PresentationFactory.CreateBindableContentControlViewModel(warningContent, true);
            contentControl.HorizontalAlignment = HorizontalAlignment.Left;
            return contentControl;
        }

        /// <summary>
        /// Shows the initial receiver recorded for the side. The title is its full name, followed
        /// by a row of serial label, space and serial number. The row is shown only when the
        /// serial-number preference is on.
        /// </summary>
        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetOriginalReceiverData(EarSide side)
        {
            var container = GetReceiverInformationContentForDisplay();
            var receiverInfo = GetOriginalReceiverInformation(side);
            container.Content.Thumbnail.Content = ProgressStates.Good;
            container.Content.Title.Text = receiverInfo.FullName;
            container.Content.Content = ComponentFactory.CreateObjectItemsViewModel();
            container.Content.Content.Orientation = ItemOrientation.Horizontal;
            // The label, the space and the number are three separate items that share the same
            // visibility. Hiding the preference removes the whole row, not just the number.
            ITextViewModel content = PresentationComponentFactory.CreateTextViewModel();
            content.Text = GetString(RuntimeStrings.SN);
            content.IsEnabled = false;
            content.IsVisible = IsReceiverSerialNumberVisible;
            container.Content.Content.AddContent(content);
            content = PresentationComponentFactory.CreateTextViewModel();
            content.Text = " ";
            content.IsEnabled = false;
            content.IsVisible = IsReceiverSerialNumberVisible;
            container.Content.Content.AddContent(content);
            content = PresentationComponentFactory.CreateTextViewModel();
            content.Text = receiverInfo.SerialNumber;
            content.IsEnabled = false;
            content.IsVisible = IsReceiverSerialNumberVisible;
            container.Content.Content.AddContent(content);
            return container;
        }

        /// <summary>
        /// Same layout as GetOriginalReceiverData, but reads CurrentReceiverData. It fills the item
        /// list already created by GetReceiverInformationContentForDisplay instead of creating a
        /// new one.
        /// </summary>
        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetCurrentReceiverDisplayContent(
            EarSide side)
        {
            var container = GetReceiverInformationContentForDisplay();
            var receiverInfo = GetCurrentReceiverInformation(side);
            container.Content.Thumbnail.Content = ProgressStates.Good;
            container.Content.Title.Text = receiverInfo.FullName;
            var infoItemsContent = container.Content.Content;
            infoItemsContent.Orientation = ItemOrientation.Horizontal;
            var content = PresentationComponentFactory.CreateTextViewModel();
            content.Text = GetString(RuntimeStrings.SN);
            content.IsEnabled = false;
            content.IsVisible = IsReceiverSerialNumberVisible;
            infoItemsContent.AddContent(content);
            content = PresentationComponentFactory.CreateTextViewModel();
            content.Text = " ";
            content.IsEnabled = false;
            content.IsVisible = IsReceiverSerialNumberVisible;
            infoItemsContent.AddContent(content);
            content = PresentationComponentFactory.CreateTextViewModel();
            content.Text = receiverInfo.SerialNumber;
            content.IsEnabled = false;
            content.IsVisible = IsReceiverSerialNumberVisible;
            infoItemsContent.AddContent(content);
            // Assigns back the same list that was just filled, so the container's content is
            // unchanged.
            container.Content.Content = infoItemsContent;
            return container;
        }

        /// <summary>
        /// The "receiver changed" warning uses the Error thumbnail, whereas the wrong-side and
        /// incompatible warnings use Warning. Its item list is left empty.
        /// </summary>
        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetReceiverChangedWarning()
        {
            var warningContent = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Title);
            warningContent.Title.Text = GetString(RuntimeStrings.ReceiverChanged);
            warningContent.Thumbnail.Content = ProgressStates.Error;
            var content = ComponentFactory.CreateObjectItemsViewModel();
            warningContent.Content = content;
            var contentControl = PresentationFactory.CreateBindableContentControlViewModel(warningContent, true);
            contentControl.HorizontalAlignment = HorizontalAlignment.Left;
            return contentControl;
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetReceiverSideChangedWarning()
        {
            var warningContent = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Title);
            warningContent.Title.Text = GetString(RuntimeStrings.ReceiverConnectedWrongSide);
            warningContent.Thumbnail.Content = ProgressStates.Warning;
            var content = ComponentFactory.CreateObjectItemsViewModel();
            warningContent.Content = content;
            var contentControl = PresentationFactory.CreateBindableContentControlViewModel(warningContent, true);
            contentControl.HorizontalAlignment = HorizontalAlignment.Left;
            return contentControl;
        }

        /// <summary>
        /// Unsubscribes after base disposal, so no status event is handled once the instance is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            UnSubscribeFromEvents();
        }

        protected EarSide GetReceiverChangedSide()
        {
            // The Get...Side methods apply one predicate to the left and right receiver data
            // through SideWhere. Missing receiver data (null) never matches any of these
            // predicates.
            return SideWhere(receiver => receiver?.IsSideChanged() ?? false);
        }

        protected EarSide GetDifferentReceiverAttachedSide()
        {
            // With null data, (!null ?? true) is true but (null ?? false) is false, so a side
            // without receiver data is never reported as different.
            return SideWhere(receiver => (!receiver?.IsSideChanged() ?? true) && (receiver?.IsReceiverChanged() ?? false));
        }

        protected EarSide GetSameReceiverReattachedSide()
        {
            // A null receiver gives null == false, which is false. Only sides with data whose
            // receiver is reported unchanged match.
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
            // Matches only sides whose data exists and reports no valid receiver. Sides without
            // receiver data are not counted as "not attached".
            return SideWhere(receiver => receiver?.IsValidReceiverAttached() == false);
        }

        protected EarSide GetReceiverAttachedSide()
        {
            return SideWhere(receiver => receiver?.IsValidReceiverAttached() ?? false);
        }

        /// <summary>
        /// Unlike the other side finders, this goes through IsReceiverCompatible. A side without
        /// product or receiver data therefore counts as compatible and is not included.
        /// </summary>
        protected EarSide GetReceiverNotCompatibleSide()
        {
            EarSide notCompatibleSide = EarSide.None;

            notCompatibleSide.IncludeIf(() => !IsReceiverCompatible(EarSide.Left), EarSide.Left);
            notCompatibleSide.IncludeIf(() => !IsReceiverCompatible(EarSide.Right), EarSide.Right);

            return notCompatibleSide;
        }

        protected bool IsReceiverSideChanged(EarSide side)
        {
            return IsChanged(side, receiver => receiver?.IsSideChanged() ?? false);
        }

        protected bool IsDifferentReceiverAttached(EarSide side)
        {
            return IsChanged(side, receiver => (!receiver?.IsSideChanged() ?? true) && (receiver?.IsReceiverChanged() ?? false));
        }

        protected bool IsSameReceiverReattached(EarSide side)
        {
            // Requires a valid receiver first. An unchanged receiver that is not validly attached
            // does not count as reattached.
            return IsValidReceiverAttached(side) && IsChanged(side, receiver => receiver?.IsReceiverChanged() == false);
        }

        /// <summary>
        /// Similar means only the serial number differs: power level, side, tube length and type
        /// are all unchanged. IsValidReceiverAttached is false for null data, so the lambda, which
        /// does not test for null, only runs on existing data.
        /// </summary>
        protected bool IsSimilarReceiverAttached(EarSide side)
        {
            bool isSimilarReceiverAttached = false;

            if (IsValidReceiverAttached(side))
            {
                isSimilarReceiverAttached = IsChanged(side, receiver => 
                    receiver.IsSerialNumberChanged() && 
                    !receiver.IsPowerLevelChanged() && 
                    !receiver.IsSideChanged() && 
                    !receiver.IsTubeLengthChanged() && 
                    !receiver.IsReceiverTypeChanged());
            }

            return isSimilarReceiverAttached;
        }

        protected bool IsValidReceiverAttached(EarSide side)
        {
            return IsChanged(side, receiver => receiver?.IsValidReceiverAttached() ?? false);
        }

        /// <summary>
        /// Defaults to compatible. It is evaluated only when a valid receiver is attached, and only
        /// one branch applies. For an OTC product, compatibility means a power-level entry matches
        /// the current configuration. For a MaRIE receiver, the product's support flag decides, and
        /// a null product gives false. A VRIE receiver at high power is incompatible when the
        /// product supports CrosTx. Any other case stays compatible.
        /// </summary>
        protected bool IsReceiverCompatible(EarSide side)
        {
            bool isCompatibleReceiver = true;
            ProductInformation productInformation = GetProductInformation(side);

            if (productInformation?.DeviceInformation?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                // Missing current receiver data falls back to ReceiverType.Undefined, which
                // matches neither the MaRIE nor the VRIE branch.
                ReceiverType receiverType = productInformation.DeviceInformation.ReceiverData.CurrentReceiverData?.ReceiverType
                                            ?? ReceiverType.Undefined;

                if (productInformation.Product?.IsOTCDevice() ?? false)
                {
                    isCompatibleReceiver = productInformation.Product.DevicePowerLevels.Any(dc => dc.DeviceConfig == productInformation.DeviceInformation.CurrentConfiguration);
                }
                else if (receiverType == ReceiverType.MaRIE)
                {
                    isCompatibleReceiver = productInformation.Product?.IsMaRIEReceiverSupported ?? false;
                }
                else if(productInformation.Product != null && 
                        receiverType == ReceiverType.VRIE &&
                        productInformation.DeviceInformation.ReceiverData.CurrentReceiverData.PowerLevel == PowerLevel.High)
                {
                    isCompatibleReceiver = !productInformation.Product.IsCrosTxSupported;
                }
            }

            return isCompatibleReceiver;
        }

        protected override void SetConcernedSide()
        {
            // Concerned sides are those with receiver data reporting no valid receiver. These
            // sides get cards in AddInteractionContentsForConcernedSide.
            ConcernedSide = GetReceiverNotAttachedSide();
        }

        /// <summary>
        /// Tests left, then right, and includes each side for which the predicate holds. Neither
        /// matching returns EarSide.None.
        /// </summary>
        private EarSide SideWhere(System.Func<DetectableReceiverData, bool> expression)
        {
            EarSide side = EarSide.None;

            if (IsChanged(EarSide.Left, expression))
            {
                side.Include(EarSide.Left);
            }

            if (IsChanged(EarSide.Right, expression))
            {
                side.Include(EarSide.Right);
            }

            return side;
        }

        /// <summary>
        /// Passes the side's ReceiverData, or null if the product information or device information
        /// is missing. Every predicate used here must therefore accept null, apart from the one
        /// guarded in IsSimilarReceiverAttached.
        /// </summary>
        private bool IsChanged(EarSide side, System.Func<DetectableReceiverData, bool> expression)
        {
            return expression(GetProductInformation(side)?.DeviceInformation?.ReceiverData);
        }

        /// <summary>
        /// Wraps the side's card in a vertical item container and registers it under that side in
        /// the interaction contents.
        /// </summary>
        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            var mainContent = GetMainInformationContent(side, GetCustomContent(side));
            var contentContainer = PresentationFactory.CreateObjectItemsViewModel();
            contentContainer.AddContent(mainContent);
            contentContainer.Orientation = ItemOrientation.Vertical;
            interactionContentsPerSide.Add(side, contentContainer);
        }

        /// <summary>
        /// A null customContents adds neither instrument details nor receiver content, leaving the
        /// card's list empty.
        /// </summary>
        protected IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetMainInformationContent(EarSide side,
            List<object> customContents)
        {
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> contentContainer =
                GetDeviceInformationContentForDisplay(side);

            if (customContents != null)
            {
                SetInstrumentInformation(side, contentContainer.Content.Content, customContents);
            }

            // Dictionary.Add throws if the side is already present, so a card can be built for a
            // given side only once per instance.
            ReceiverInfoPerSide.Add(side, contentContainer.Content.Content);

            return contentContainer;
        }

        /// <summary>
        /// Instrument details always go in first, even when GetInstrumentDetails returns null. This
        /// keeps the custom content at index 1, which OnReceiverStatusChanged overwrites.
        /// </summary>
        private void SetInstrumentInformation(EarSide side, IObjectItemsViewModel itemsViewModel, List<object> customContents)
        {
            itemsViewModel.AddContent(GetInstrumentDetails(side));

            foreach (object content in customContents)
            {
                itemsViewModel.AddContent(content);
            }
        }

        /// <summary>
        /// Returns null when the side has no product. The serial number is null when device
        /// information is missing.
        /// </summary>
        private InstrumentDetailsProgressViewModel GetInstrumentDetails(EarSide side)
        {
            InstrumentDetailsProgressViewModel instrumentDetailsViewModel = null;
            ProductInformation productInformation = GetProductInformation(side);

            if (productInformation?.Product != null)
            {
                instrumentDetailsViewModel = new InstrumentDetailsProgressViewModel
                {
                    ModelName = productInformation.Product.ModelName,
                    SerialNumber = productInformation.DeviceInformation?.SerialNumber,
                    SerialNumberLabel = GetString(RuntimeStrings.SN)
                };
            }

            return instrumentDetailsViewModel;
        }

        private ObjectName GetSideTitleText(EarSide side)
        {
            // Any value other than EarSide.Left, including None or a combined side, uses the
            // right-instrument text.
            string key = side == EarSide.Left ? RuntimeStrings.LeftInstrument : RuntimeStrings.RightInstrument;
            return GetString(key);
        }

        /// <summary>
        /// Returns an empty, untitled container with an item list ready to fill. Callers set the
        /// thumbnail, the title and the items.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetReceiverInformationContentForDisplay()
        {
            ILayoutContentViewModel<IObjectItemsViewModel> layoutContent =
                PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(
                    LayoutTypes.Title);
            IObjectItemsViewModel contentContainer = ComponentFactory.CreateObjectItemsViewModel();
            contentContainer.Orientation = ItemOrientation.Default;
            layoutContent.Content = contentContainer;
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> contentContol =
                PresentationFactory.CreateBindableContentControlViewModel(layoutContent, true);

            return contentContol;
        }

        private IDetectableReceiverViewModel GetCurrentReceiverInformation(EarSide side)
        {
            IDetectableReceiverViewModel detectedReceiverViewModel = PresentationFactory.CreateReceiverViewModel();
            // Reads CurrentReceiverData. GetOriginalReceiverInformation reads InitialReceiverData,
            // which is what the "last detected" and original-receiver views show.
            detectedReceiverViewModel.SetReceiverData(GetProductInformation(side).DeviceInformation.ReceiverData.CurrentReceiverData);

            return detectedReceiverViewModel;
        }

        private IDetectableReceiverViewModel GetOriginalReceiverInformation(EarSide side)
        {
            IDetectableReceiverViewModel detectedReceiverViewModel = PresentationFactory.CreateReceiverViewModel();
            detectedReceiverViewModel.SetReceiverData(GetProductInformation(side).DeviceInformation.ReceiverData.InitialReceiverData);
            return detectedReceiverViewModel;
        }

        /// <summary>
        /// Builds the outer card for a side: the side title, the Good thumbnail, and an item list
        /// with Size2 spacing. That item list is what ReceiverInfoPerSide stores.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetDeviceInformationContentForDisplay(
            EarSide side)
        {
            ILayoutContentViewModel<IObjectItemsViewModel> layoutContent =
                PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(
                    LayoutTypes.Title);
            layoutContent.Title.Text = GetSideTitleText(side);
            layoutContent.Thumbnail.Content = ProgressStates.Good;
            IObjectItemsViewModel contentContainer = PresentationFactory.CreateObjectItemsViewModel();
            contentContainer.Orientation = ItemOrientation.Default;
            contentContainer.Spacing = MaterialAllSizes.Size2;
            layoutContent.Content = contentContainer;
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> contentControl =
                PresentationFactory.CreateBindableContentControlViewModel(layoutContent, true);

            return contentControl;
        }

        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetPendingActionContent()
        {
            ILayoutContentViewModel<IObjectItemsViewModel> contentWarning =
                PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(
                    LayoutTypes.Title);
            // The replace text takes priority. The simulate text appears only when no replace side
            // is set.
            contentWarning.Title.Text = GetString(_ReplaceRequestedSide != EarSide.None
                ? RuntimeStrings.ReplaceInstrument
                : RuntimeStrings.SimulateInstrument);
            contentWarning.Thumbnail.Content = ProgressStates.Progress;
            IObjectItemsViewModel contentContainer = ComponentFactory.CreateObjectItemsViewModel();
            contentWarning.Content = contentContainer;
            IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> contentControl =
                PresentationFactory.CreateBindableContentControlViewModel(contentWarning, true);
            return contentControl;
        }

        /// <summary>
        /// Keys passed to GetString to obtain display text. The values are used only as lookup
        /// keys.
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
        }
    }
}
