/*
 * Manages one ear side's slot on a device-selection screen, holding at most one discovered hearing
 * instrument, showing its error snackbar and offering an unselect command. InitializeAsync reads
 * Side, so Side should be set first; it builds the title, checks whether that side is already
 * connected, and either creates and assigns an item for it or shows an empty instrument view model
 * or the dedicated bimodal state. Assigning always runs the cleanup of any previous item
 * (reverting its side, unhooking handlers, closing the snackbar) before hooking the new one.
 * Clearing uses the same cleanup and then reports the removed item through InstrumentUnAssigned,
 * while communication device changes keep beep state and the unselect command current.
 */
#region Using Directives

using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

#endregion

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class SelectedDeviceViewModel : BaseViewModel, ISelectedDeviceViewModel
    {
        private readonly IComponentFactory _ComponentFactory;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IDiscoveredItemFactory _DiscoveredItemFactory;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Placeholder shown whenever no item is assigned, created with null arguments during
        /// initialization; it stays null until InitializeAsync runs, so removing an item earlier
        /// would set HearingInstrumentViewModel to null.
        /// </summary>
        private IHearingInstrumentViewModel _EmptyHearingInstrumentViewModel;
        private bool _IsUIDedicatedBimodal;

        /// <summary>
        /// Returns an icon only when the dedicated bimodal flag is set and the side is monaural;
        /// for example Side Left with the flag set gives HiLeft, and any non-monaural side gives
        /// null.
        /// </summary>
        public IconTypes? BimodalIcon
        {
            get
            {
                if (!IsUIDedicatedBimodal || !Side.IsMonaural())
                    return null;

                return Side == EarSide.Left ? IconTypes.HiLeft : IconTypes.HiRight;
            }
        }

        public bool IsUIDedicatedBimodal
        {
            get => _IsUIDedicatedBimodal;
            set
            {
                // SetProperty returns true only when the value actually changed, so the dependent
                // icon is re-announced only on a real change.
                if (SetProperty(ref _IsUIDedicatedBimodal, value))
                {
                    RaisePropertyChanged(nameof(BimodalIcon));
                }
            }
        }

        public EarSide Side
        {
            get => _Side;
            set
            {
                // The extra BimodalIcon notification covers a switch such as Left to Right where
                // the bimodal flag stays the same but the icon still differs.
                if (SetProperty(ref _Side, value))
                {
                    UpdateDedicatedBimodalState();
                    RaisePropertyChanged(nameof(BimodalIcon));
                }
            }
        }

        private void UpdateDedicatedBimodalState()
        {
            // True only for a non-binaural session on a monaural side whose opposite side has an
            // active bimodal-dedicated product; for example Side Right with a dedicated product
            // active on the left gives true, and a missing product or store makes the comparison
            // with true fail and gives false.
            IsUIDedicatedBimodal = !_SessionHandler.IsBinaural
                && Side.IsMonaural()
                && _SessionHandler.GetActiveProduct(Side.ReturnOppositeSide())?.ProductStore?.IsBimodalDedicatedProduct() == true;
        }

        private bool _IsBusy;
        private bool _IsWiredCommunicationDeviceSelected;
        private IHearingInstrumentViewModel _HearingInstrumentViewModel;
        private ILayoutViewModel _TitleViewModel;

        private DiscoveredItem _DiscoveredItem;
        private bool _IsAlreadyConnected;
        private EarSide _Side;
        private MaterialSnackbarItem _MaterialSnackbarItem;

        public bool IsBusy
        {
            get => _IsBusy;
            set => SetProperty(ref _IsBusy, value);
        }

        public bool IsWiredCommunicationDeviceSelected
        {
            get => _IsWiredCommunicationDeviceSelected;
            set => SetProperty(ref _IsWiredCommunicationDeviceSelected, value);
        }

        public IHearingInstrumentViewModel HearingInstrumentViewModel
        {
            get => _HearingInstrumentViewModel;
            set => SetProperty(ref _HearingInstrumentViewModel, value);
        }

        public ILayoutViewModel TitleViewModel
        {
            get => _TitleViewModel;
            set => SetProperty(ref _TitleViewModel, value);
        }

        public DiscoveredItem DiscoveredItem
        {
            get => _DiscoveredItem;
            set => SetProperty(ref _DiscoveredItem, value);
        }

        public bool IsAssigned { get; private set; }

        public bool IsUnAssigning { get; private set; }

        public Action<DiscoveredItem> InstrumentUnAssigned { get; set; }

        public Action UpdateMainInstrumentsMessage { get; set; }

        public bool IsAlreadyConnected
        {
            get => _IsAlreadyConnected;
            set => SetProperty(ref _IsAlreadyConnected, value);
        }

        public MaterialSnackbarItem MaterialSnackbarItem
        {
            get => _MaterialSnackbarItem;
            set => SetProperty(ref _MaterialSnackbarItem, value);
        }

        public DelegateCommand UnSelectCommand { get; set; }

        public SelectedDeviceViewModel(IComponentFactory componentFactory,
                                       IStringServiceManager stringService,
                                       IFittingAPIConnectionHandler connectionHandler,
                                       IDiscoveredItemFactory discoveredItemFactory,
                                       IFittingAPISessionPropertiesHandler sessionHandler,
                                       IFittingAPICrosBiCrosHandler crosBiCrosHandler,
                                       IEventAggregator eventAggregator) : base(stringService)
        {
            _ComponentFactory = componentFactory;
            _ConnectionHandler = connectionHandler;
            _DiscoveredItemFactory = discoveredItemFactory;
            _SessionHandler = sessionHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _EventAggregator = eventAggregator;
            // Only IsBusy and IsWiredCommunicationDeviceSelected trigger re-evaluation of
            // CanUnselect; the asynchronous unselect is started through the Await extension
            // because DelegateCommand takes a synchronous action.
            UnSelectCommand = new DelegateCommand(() => OnUnSelect().Await(), CanUnselect).ObservesProperty(() => IsBusy).ObservesProperty(() => IsWiredCommunicationDeviceSelected);

            AddStrings(typeof(RuntimeStrings));
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            InitializeTitle();
            // Both flags come from whether the connected sides include this side;
            // IsAlreadyConnected stays set to tell a pre-connected device apart from one picked in
            // the current discovery.
            IsAlreadyConnected = IsAssigned = _ConnectionHandler.ConnectedSide.ContainsSide(Side);
            IsWiredCommunicationDeviceSelected = !_ConnectionHandler.IsCommunicationDeviceWireless;
            // Must follow the flag assignment above, because the instrument setup branches on
            // IsAlreadyConnected.
            await InitializeHearingInstrumentViewModelAsync();

            // Dispose removes this subscription again.
            _EventAggregator.GetEvent<CommunicationDeviceChangedEvent>().Subscribe(CommunicationDeviceChangedHandler);
        }

        private void CommunicationDeviceChangedHandler(EventArgs<CommunicationDeviceTypes> args)
        {
            // Any device type other than FittingDongle is treated as wired, which also disables
            // the unselect command.
            IsWiredCommunicationDeviceSelected = args.Value != CommunicationDeviceTypes.FittingDongle;

            //Need to update isBeepAvailable and CanBeep in the case that the wireless link already exist and someone changes between wireless and wired
            if (DiscoveredItem != null)
            {
                // Beeping stays unavailable while a TA is in session, and is only possible over a
                // wireless link.
                DiscoveredItem.IsBeepAvailable = !IsTaInSession();
                DiscoveredItem.CanBeep = !IsWiredCommunicationDeviceSelected;
            }
        }

        /// <summary>
        /// Replaces the current item with the given one, moves it to this side and hooks its error
        /// and receiver-status handling; the argument must not be null.
        /// </summary>
        public async Task AssignDiscoveredItem(DiscoveredItem discoveredItem)
        {
            // Cleans up the previous item first so it does not keep this side, its handlers or an
            // open snackbar.
            await CleanupCurrentDiscoveredItem();

            DiscoveredItem = discoveredItem;
            HearingInstrumentViewModel = discoveredItem.HearingInstrumentViewModel;
            // The side set here is reverted by UseOriginalSide when the item is cleaned up later.
            DiscoveredItem.SetSide(Side);

            IsAssigned = true;
            // A real assigned item replaces any dedicated bimodal placeholder state.
            IsUIDedicatedBimodal = false;
            DiscoveredItem.Assign();
            DiscoveredItem.IsBeepAvailable = !IsTaInSession();
            // The CROS overlay appears only in a CROS fitting and only on the transmitter side.
            DiscoveredItem.HearingInstrumentViewModel.IsCrosOverlayVisible = _SessionHandler.FittingType == FittingTypes.CROS && _CrosBiCrosHandler.IsTxSide(Side);

            SetupEventHandlingForDetectableReceiverItem();
            // The handler is attached before error evaluation, so any error-state change raised by
            // the evaluation can already open the snackbar.
            DiscoveredItem.ErrorStateChanged += OnDiscoveredItemErrorStateChanged;
            await DiscoveredItem.EvaluateErrors();
        }

        public async Task ClearDiscoveredItem()
        {
            // IsUnAssigning stays true for the whole removal so callers can tell an unassignment
            // in progress.
            IsUnAssigning = true;

            // Captured before removal because RemoveDiscoveredItem sets DiscoveredItem to null;
            // the callback receives null if nothing was assigned.
            var unAssignedDiscoveredItem = DiscoveredItem;
            await RemoveDiscoveredItem();
            InstrumentUnAssigned?.Invoke(unAssignedDiscoveredItem);
            IsUnAssigning = false;
        }

        /// <summary>
        /// Unlike the cleanup path this also resets IsAlreadyConnected, but does not restore the
        /// item's original side, reset the CROS overlay or re-evaluate errors; DiscoveredItem must
        /// not be null here or UnAssign throws a NullReferenceException.
        /// </summary>
        public void RemoveCompletely()
        {
            IsAssigned = IsAlreadyConnected = false;
            IsUIDedicatedBimodal = false;

            DiscoveredItem.UnAssign();
            ClearEventHandlingForDetectableReceiverItem();
            DiscoveredItem.ErrorStateChanged -= OnDiscoveredItemErrorStateChanged;
            CloseSnackbar();
            DiscoveredItem = null;
            HearingInstrumentViewModel = _EmptyHearingInstrumentViewModel;
        }

        /// <summary>
        /// With no item assigned the comparison with true fails, so continuing is allowed; it is
        /// blocked only when the assigned item reports critical errors.
        /// </summary>
        public bool CanContinue() => DiscoveredItem?.HasCriticalErrors() != true;

        private Task OnUnSelect() => ClearDiscoveredItem();

        private async Task RemoveDiscoveredItem()
        {
            await CleanupCurrentDiscoveredItem();

            DiscoveredItem = null;
            HearingInstrumentViewModel = _EmptyHearingInstrumentViewModel;
        }

        /// <summary>
        /// Does nothing when no item is assigned; otherwise it undoes each step of
        /// AssignDiscoveredItem and re-evaluates the item's errors in its unassigned state.
        /// </summary>
        private async Task CleanupCurrentDiscoveredItem()
        {
            if (DiscoveredItem != null)
            {
                DiscoveredItem.UseOriginalSide();
                IsAssigned = false;
                IsUIDedicatedBimodal = false;
                DiscoveredItem.UnAssign();
                ClearEventHandlingForDetectableReceiverItem();
                DiscoveredItem.ErrorStateChanged -= OnDiscoveredItemErrorStateChanged;
                DiscoveredItem.HearingInstrumentViewModel.IsCrosOverlayVisible = false;
                CloseSnackbar();
                await DiscoveredItem.EvaluateErrors();
            }
        }

        private void SetupEventHandlingForDetectableReceiverItem()
        {
            // Only receiver-detecting items get the callback, and assigning it replaces any
            // previously set action.
            if (DiscoveredItem is DetectableReceiverSupportedItem discoveredItem)
            {
                discoveredItem.ReceiverStatusChangedAction = OnDetectableReceiverStatusChanged;
            }
        }

        private void ClearEventHandlingForDetectableReceiverItem()
        {
            if (DiscoveredItem is DetectableReceiverSupportedItem discoveredItem)
            {
                discoveredItem.ReceiverStatusChangedAction = null;
            }
        }

        private void InitializeTitle()
        {
            // The factory is null-checked, so TitleViewModel may stay null and all styling below
            // is skipped.
            TitleViewModel = _ComponentFactory?.CreateLayoutViewModel();
            if (TitleViewModel != null)
            {
                TitleViewModel.Title.FontSize = FontSize.H3;
                TitleViewModel.Thumbnail.Content = IconTypes.HiInformation;
                TitleViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size5);
                TitleViewModel.ThumbnailTitleSpacing = MaterialAllSizes.Size2;

                // Only a monaural side gets a title text; other sides keep the layout without
                // text.
                if (Side.IsMonaural())
                {
                    TitleViewModel.Title.Text = GetString(Side == EarSide.Left ? RuntimeStrings.LeftInstrument : RuntimeStrings.RightInstrument);
                }
            }
        }

        private async Task InitializeHearingInstrumentViewModelAsync()
        {
            // A new placeholder is created on each initialization.
            _EmptyHearingInstrumentViewModel = _DiscoveredItemFactory.CreateHearingInstrumentViewModel(null, null);

            if (IsAlreadyConnected)
            {
                var connectedDeviceInformation = _ConnectionHandler.GetDeviceInformation(Side);
                var product = _ConnectionHandler.GetProductFromDeviceInformation(connectedDeviceInformation, false) as Product;
                var discoveredItem = await _DiscoveredItemFactory.CreateDiscoveredItem(connectedDeviceInformation, product, null);
                discoveredItem.HearingInstrumentViewModel.IsCrosOverlayVisible = _SessionHandler.FittingType == FittingTypes.CROS && _CrosBiCrosHandler.IsTxSide(Side);
                // Assigning a pre-connected device goes through the normal path, so it gets the
                // same side, handler and error setup as a device picked during discovery.
                await AssignDiscoveredItem(discoveredItem);
            }
            else if (!_SessionHandler.IsBinaural && Side.IsMonaural())
            {
                UpdateDedicatedBimodalState();
                // When the dedicated bimodal state applies, HearingInstrumentViewModel is left as
                // it is instead of being set to the placeholder.
                if (!IsUIDedicatedBimodal)
                {
                    HearingInstrumentViewModel = _EmptyHearingInstrumentViewModel;
                }
            }
            else
            {
                HearingInstrumentViewModel = _EmptyHearingInstrumentViewModel;
            }
        }

        private bool CanUnselect()
        {
            // Unselecting needs all three: no TA in session, not busy, and a wireless
            // communication device.
            bool canUnselect = !IsTaInSession() && !IsBusy && !IsWiredCommunicationDeviceSelected;

            return canUnselect;
        }

        private bool IsTaInSession()
        {
            bool isTaInSession = _SessionHandler.IsTAInSession;

            return isTaInSession;
        }

        private void OnDiscoveredItemErrorStateChanged()
        {
            // A non-null error opens a snackbar for it; clearing the error, or having no item,
            // closes it.
            if (DiscoveredItem?.DiscoveredItemError != null)
            {
                ShowSnackbar(DiscoveredItem.DiscoveredItemError);
            }
            else
            {
                CloseSnackbar();
            }
        }

        private void ShowSnackbar(DiscoveredItemError discoveredItemError)
        {
            // KeepOpen keeps the error visible until CloseSnackbar replaces the item.
            MaterialSnackbarItem = new MaterialSnackbarItem(discoveredItemError, SnackbarTypes.KeepOpen, true, true, discoveredItemError.ErrorState);
        }

        private void CloseSnackbar()
        {
            MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();
        }

        private void OnDetectableReceiverStatusChanged(DetectableReceiverSupportedItem discoveredItem)
        {
            // Unassign if the item now belongs to another side
            if (!discoveredItem.Side.IsNoEars() && discoveredItem.Side != Side)
            {
                ClearDiscoveredItem().Await(() =>
                {
                    UpdateMainInstrumentsMessage?.Invoke();
                });
            }
            else
            {
                UpdateMainInstrumentsMessage?.Invoke();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Mirrors the subscription made in InitializeAsync.
                _EventAggregator.GetEvent<CommunicationDeviceChangedEvent>().Unsubscribe(CommunicationDeviceChangedHandler);

                if (DiscoveredItem != null)
                {
                    // The currently assigned item is unhooked and disposed together with this view
                    // model.
                    DiscoveredItem.ErrorStateChanged -= OnDiscoveredItemErrorStateChanged;
                    DiscoveredItem.Dispose();
                }
            }
        }

        public void HandleContinue()
        {
            // Setting IsBusy disables the unselect command through its observed property.
            IsBusy = true;
        }

        public bool IsAssignedInCurrentDiscovery()
        {
            // True only for an item assigned during this discovery, not for a device that was
            // already connected.
            return IsAssigned && !IsAlreadyConnected;
        }

        /// <summary>
        /// String keys registered through AddStrings in the constructor and resolved with
        /// GetString.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string Receiver = "10345";
            public const string Unselect = "7623";
            public const string AssialleRenInstrument = "10820";
            public const string BimodalInstrument = "11410";
        }
    }
}
