/*
 * Drives the screen shown when stored client data and instrument data disagree, and lets the user
 * resolve each mismatched side by resetting to initial fit or by reading from the instrument.
 * Initialization reads the mismatch, read and connected sides from the context parameters. It then
 * builds radio items for the concerned side plus a shared information panel for both sides, and
 * sets which options are enabled. Selecting a radio item stores the option key and rewrites the
 * panel. Continue dispatches on that stored key, updates statuses through the session handler, and
 * raises ActionPerformed with the resulting sides.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ClientDataMismatchViewModel : ConnectionBaseViewModel, IClientDataMismatchViewModel
    {
        /// <summary>
        /// This value serves both as the initial-fit option key and as the parameter key raised
        /// after a reset. It is also the option preselected until the user picks another one.
        /// </summary>
        private const string DefaultOption = "InitialFitSide";
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IFittingAPIDeviceReadHandler _ReadHandler;

        /// <summary>
        /// These three sides come from the context parameters. The reset path narrows _ReadSide and
        /// _UseConnectedSide before they are passed on.
        /// </summary>
        private EarSide _MismatchSide;
        private EarSide _ReadSide;
        private EarSide _UseConnectedSide;
        /// <summary>
        /// This panel is created in AddInformationContents and rewritten on each option change. The
        /// UpdateInformation methods therefore require the contents collection to have been built
        /// first.
        /// </summary>
        private ILayoutViewModel _LayoutViewModel;
        private bool _CanRead;
        private bool _CanResetToInitialFit;
        private string _CurrentOption;

        public ClientDataMismatchViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIDeviceReadHandler readHandler,
            ISystemStateService systemStateService) :
            base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _SessionHandler = sessionHandler;
            _ConnectionValidator = connectionValidator;
            _ReadHandler = readHandler;
            _CurrentOption = DefaultOption;
        }

        #region Properties

        public bool CanRead
        {
            get { return _CanRead; }
            private set { SetProperty(ref _CanRead, value, nameof(CanRead)); }
        }

        public bool CanResetToInitialFit
        {
            get { return _CanResetToInitialFit; }
            private set { SetProperty(ref _CanResetToInitialFit, value, nameof(CanResetToInitialFit)); }
        }

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Availability is computed only after the base initialization has finished, and GetCanRead
        /// depends on _MismatchSide from InitializeParametersAsync. Once IsInitializedAsync is set,
        /// later calls do nothing.
        /// </summary>
        public async override Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                await HandleUserOptionsAvailability();
            }
        }

        protected async override Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // Each value is converted with GetValueAs<EarSide>, so all three keys must be present
            // in Context.Parameters.
            _MismatchSide = Context.Parameters["ClientDataMismatchSide"].GetValueAs<EarSide>();
            _ReadSide = Context.Parameters["ReadSide"].GetValueAs<EarSide>();
            _UseConnectedSide = Context.Parameters["UseConnectedSide"].GetValueAs<EarSide>();
        }

        /// <summary>
        /// One extra entry is appended after the base entries. It holds the information panel under
        /// EarSide.Both, so the panel is shared by both sides rather than duplicated.
        /// </summary>
        protected async override Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> interactionContentsCollection = await base.CreateUserIteractionContentsCollection();
            var bothInteractionContents = PresentationFactory.CreateInteractionContentsPerSide();
            var bothItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            bothItemsViewModel.Orientation = ItemOrientation.Vertical;
            AddInformationContents(bothItemsViewModel);

            bothInteractionContents.Add(EarSide.Both, bothItemsViewModel);
            interactionContentsCollection.Add(bothInteractionContents);
            return interactionContentsCollection;
        }

        /// <summary>
        /// When the argument is null, nothing is added. Otherwise the radio items are placed under
        /// ConcernedSide only.
        /// </summary>
        protected async override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                await AddInteractionContents(ConcernedSide, itemsViewModel);
                interactionContentsPerSide.Add(ConcernedSide, itemsViewModel);
            }
        }
        #endregion Initialization

        /// <summary>
        /// The option key stored by OnOptionSelected decides the action. Any key other than the two
        /// known ones is logged but has no further effect.
        /// </summary>
        protected async override Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue with " + _CurrentOption + " option selected on Data mismatch screen", Category.UserInteraction);
            switch (_CurrentOption)
            {
                case DefaultOption:
                    await HandleResetToInitialFit();
                    break;

                case "ReadSide":
                    await HandleReadFromInstrument();
                    break;

                default:
                    break;
            }
        }

        #region Relay Command and Methods

        /// <summary>
        /// The base class uses this key to pick the concerned side, which is the same parameter
        /// that fills _MismatchSide.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "ClientDataMismatchSide";
        }

        #endregion Relay Command and Methods

        #region User interaction handling

        private void AddInformationContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                _LayoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                _LayoutViewModel.Title.Text = GetString(RuntimeStrings.IntialFitTooltip);
                _LayoutViewModel.Title.AutomationId = ConnectionAutomationIds.InitialFitWarningMsg;
                _LayoutViewModel.Thumbnail.Content = ProgressStates.Question;

                var warningMessage = PresentationFactory.CreateBindableContentControlViewModel(_LayoutViewModel, true);
                itemsViewModel.AddContent(warningMessage);
            }
        }

        #endregion User interaction handling

        #region Interaction handling

        /// <summary>
        /// The flags are set in a background-priority callback posted to the main thread. The
        /// command built in AddInteractionContents observes both properties, so its CanExecute is
        /// re-evaluated when they change. Reset is always allowed, while read depends on the read
        /// handler.
        /// </summary>
        private Task HandleUserOptionsAvailability()
        {
            return PostOnMainThread(() =>
            {
                CanRead = GetCanRead();
                CanResetToInitialFit = true;
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns a string ID rather than text. The read-only ID is used when the read would be
        /// monaural from a binaurally paired device; otherwise the regular read tooltip ID is
        /// returned.
        /// </summary>
        private async Task<string> GetReadMessage()
        {
            var isMonuralRead = await _ConnectionValidator.IsMonauralReadFromBinaurallyPairedDevice(ConcernedSide);
            return isMonuralRead ? RuntimeStrings.ReadOnlyMessage : RuntimeStrings.ReadInstrumentTooltip;
        }

        /// <summary>
        /// Receives the radio item's option key as the command parameter. Unknown keys map to
        /// false.
        /// </summary>
        private bool CanExecuteAction(string action)
        {
            bool canExecute = false;
            switch (action)
            {
                case "ReadSide":
                    canExecute = CanRead;
                    break;

                case DefaultOption:
                    canExecute = CanResetToInitialFit;
                    break;
            }
            return canExecute;
        }

        private bool GetCanRead()
        {
            return _ReadHandler.CanReadAnyOfTheseSides(_MismatchSide);
        }

        /// <summary>
        /// The per-side calls must run before the parameters are built, because they change
        /// _ReadSide and _UseConnectedSide by ref and the raised collection carries the updated
        /// values.
        /// </summary>
        private async Task HandleResetToInitialFit()
        {
            HandleResetToInitialFitForSide(EarSide.Left);
            HandleResetToInitialFitForSide(EarSide.Right);

            var parameters = new ParameterCollection()
            {
                { DefaultOption, _MismatchSide },
                { "UseConnectedSide", _UseConnectedSide },
                { "ReadSide", _ReadSide }
            };

            // The connection status is set for the whole mismatch side at once, while the client
            // mismatch status above was set per contained side.
            _SessionHandler.SetInstrumentConnectionStatus(_MismatchSide, InstrumentConnectionStatus.InitialFit);
            await Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// Only sides contained in _MismatchSide are touched. For each one, the instrument is
        /// marked as a client mismatch and that side is excluded from the read and connected sides.
        /// </summary>
        private void HandleResetToInitialFitForSide(EarSide initialFitRequestedSide)
        {
            if (_MismatchSide.ContainsSide(initialFitRequestedSide))
            {
                _SessionHandler.SetInstrumentStatus(initialFitRequestedSide, InstrumentStatus.ClientMismatch);
                EarSideExtentions.Exclude(ref _ReadSide, initialFitRequestedSide);
                EarSideExtentions.Exclude(ref _UseConnectedSide, initialFitRequestedSide);
            }
        }

        /// <summary>
        /// Clears the mismatch status per side, then marks the mismatch side for a device read.
        /// Unlike GetReadMessage, which checks ConcernedSide, the monaural check here is made
        /// against _MismatchSide.
        /// </summary>
        private async Task HandleReadFromInstrument()
        {
            ClearInstrumentStatus(EarSide.Left);
            ClearInstrumentStatus(EarSide.Right);
            _SessionHandler.SetInstrumentConnectionStatus(_MismatchSide, InstrumentConnectionStatus.ReadDevice);
            var isMonuralRead = await _ConnectionValidator.IsMonauralReadFromBinaurallyPairedDevice(_MismatchSide);
            // A monaural read from a paired device marks the side as read-only and turns off
            // session modification for the whole session.
            if (isMonuralRead)
            {
                _SessionHandler.SetInstrumentStatus(_MismatchSide, InstrumentStatus.ReadOnly);
                _SessionHandler.CanModifySession = false;
            }

            // Only the read side is raised here. In contrast, the reset path also sends the
            // initial-fit and connected sides.
            var parameters = new ParameterCollection() { { "ReadSide", _MismatchSide } };
            await Context.RaiseActionPerformed(parameters);
        }

        private void ClearInstrumentStatus(EarSide checkSide)
        {
            if (_MismatchSide.ContainsSide(checkSide))
            {
                _SessionHandler.ClearInstrumentStatus(checkSide, InstrumentStatus.ClientMismatch);
            }
        }

        #endregion Interaction handling

        #region Content Creations

        private async Task AddInteractionContents(EarSide side, IObjectItemsViewModel itemsViewModel)
        {
            // Builds one radio group with two items. The group name comes from ConcernedSide,
            // while the side argument and the automation IDs come from the side parameter.
            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> viewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);
            viewModel.Content.Title.Text = GetString(RuntimeStrings.Title);
            viewModel.Content.Thumbnail.Content = ProgressStates.Question;
            // Both radio items share this command. Its parameter is the item's option key, which
            // CanExecuteAction checks, and ObservesProperty re-queries CanExecute when either
            // availability flag changes.
            var actionCommand = new DelegateCommand<string>((string p) => OnOptionSelected(p).Await(), CanExecuteAction).ObservesProperty(() => CanResetToInitialFit).ObservesProperty(() => CanRead);
            var groupname = GetGroupName(ConcernedSide);

            viewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(actionCommand, DefaultOption, _CurrentOption, GetString(RuntimeStrings.InitialFit),
                                            groupname, side, GetString(RuntimeStrings.IntialFitTooltip), true, automationId: ClientDataMismatchAutomationIds.GetItemsAutomationIds(side.ToString(), DefaultOption)));
            // The tooltip is resolved once, at build time, through GetReadMessage. The information
            // panel is what tracks later changes.
            viewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(actionCommand, "ReadSide", _CurrentOption, GetString(RuntimeStrings.ReadInstrument),
                                                     groupname, side, GetString(await GetReadMessage()), true, automationId: ClientDataMismatchAutomationIds.GetItemsAutomationIds(side.ToString(), "ReadSide")));
            itemsViewModel.AddContent(viewModel);
        }

        /// <summary>
        /// The key is stored before the panel is updated, so Continue uses it even when the key
        /// matches neither case and the panel stays unchanged.
        /// </summary>
        private async Task OnOptionSelected(string option)
        {
            _CurrentOption = option;
            switch (option)
            {
                case DefaultOption:
                    UpdateInformationForIntialFitOption();
                    break;

                case "ReadSide":
                    await UpdateInformationForReadOption();
                    break;
            }
        }

        private void UpdateInformationForIntialFitOption()
        {
            _LayoutViewModel.Title.Text = GetString(RuntimeStrings.IntialFitTooltip);
            _LayoutViewModel.Thumbnail.Content = ProgressStates.Question;
        }

        private async Task UpdateInformationForReadOption()
        {
            var message = await GetReadMessage();
            _LayoutViewModel.Title.Text = GetString(message);

            // GetString may return an ObjectName, and its StringID is compared with the read-only
            // ID. If the text is not an ObjectName, the check is null and the thumbnail becomes
            // Good.
            if ((_LayoutViewModel.Title.Text as ObjectName)?.StringID.ToString() == RuntimeStrings.ReadOnlyMessage)
            {
                _LayoutViewModel.Thumbnail.Content = ProgressStates.Question;
            }
            else
            {
                _LayoutViewModel.Thumbnail.Content = ProgressStates.Good;
            }
        }

        #endregion Content Creations

        /// <summary>
        /// These are string-service IDs passed to GetString. ReadOnlyMessage is also compared
        /// against the title's StringID in UpdateInformationForReadOption.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "8395";
            public const string InitialFit = "8396";
            public const string IntialFitTooltip = "8398";
            public const string ReadInstrument = "8397";
            public const string ReadInstrumentTooltip = "8442";
            public const string ReadOnlyMessage = "9907";
        }
    }
}
