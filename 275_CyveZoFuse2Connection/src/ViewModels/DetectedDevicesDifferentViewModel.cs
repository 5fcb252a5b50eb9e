/*
 * Handles the screen shown when a detected device differs, offering to use the connected side or
 * to retry. When the connection handler reports a wireless communication device,
 * IsNavigationTarget skips the choice: it loads the context and concerned side from the navigation
 * parameters and runs the use-connected path directly. Otherwise the screen shows an information
 * panel for both sides and two radio options under the concerned side. The radio command writes
 * the chosen value into _CurrentOption, and OnContinue reads it to either raise RetryRequested or
 * run HandleUseConnected. The use-connected path clears the concerned side's fitting token, marks
 * its connection status, records any wrong product ID side and then raises UseConnectedSide with
 * the concerned side.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Windows.Input;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DetectedDevicesDifferentViewModel : ConnectionBaseViewModel, IDetectedDevicesDifferentViewModel
    {
        /// <summary>
        /// Serves as the radio value, the initial selection and the name of the parameter raised
        /// for using the connected side.
        /// </summary>
        private const string DEFAULT_OPTION = "UseConnectedSide";

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        /// <summary>
        /// Holds the radio option last chosen; it starts at DEFAULT_OPTION, so continuing without a
        /// selection takes the use-connected path.
        /// </summary>
        private string _CurrentOption = DEFAULT_OPTION;

        private class RuntimeStrings
        {
            public const string Title = "7710";
            public const string SupportingText = "7709";
            public const string UseConnected = "7718";
            public const string Retry = "7714";
            public const string DeviceDifferentWarning = "7709";
        }

        public DetectedDevicesDifferentViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionHandler connectionHandler, IFittingAPIConnectionValidation connectionValidation,
            IStatemachinePresentationFactory presentationFactory, ISystemStateService systemStateService)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionValidation = connectionValidation;
        }

        /// <summary>
        /// Returns the negation of MustUseConnected, so it returns true only when the communication
        /// device is not wireless. In the wireless case with a navigation context, it sets Context
        /// and ConcernedSide here from the Context navigation parameter and the DeviceDifferentSide
        /// key, then runs the use-connected path.
        /// </summary>
        public override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var mustUseConnected = MustUseConnected();

            if (mustUseConnected && navigationContext != null)
            {
                Context = navigationContext.Parameters["Context"] as IFuseContext;
                ConcernedSide = Context.Parameters[GetConcernedSideParameter()].GetValueAs<EarSide>();
                // HandleUseConnected is passed as the continuation of InitializeParametersAsync.
                InitializeParametersAsync().Await(() => HandleUseConnected().Await());
            }

            return !mustUseConnected;
        }

        /// <summary>
        /// Appends one entry after the base entries, with the information layout keyed to
        /// EarSide.Both rather than to the concerned side.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            var interactionContents = await base.CreateUserIteractionContentsCollection();

            var userAction = PresentationFactory.CreateInteractionContentsPerSide();

            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            AddInformationContents(itemsViewModel);

            userAction.Add(EarSide.Both, itemsViewModel);
            interactionContents.Add(userAction);
            return interactionContents;
        }

        /// <summary>
        /// Places the radio options under ConcernedSide only; a null collection adds nothing.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                AddUserActionOptions(ConcernedSide, itemsViewModel);

                interactionContentsPerSide.Add(ConcernedSide, itemsViewModel);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Dispatches on _CurrentOption; any value other than the two radio values is logged and
        /// nothing else happens.
        /// </summary>
        protected override async Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue with " + _CurrentOption + " option selected on detected device different screen", Category.Info);
            switch (_CurrentOption)
            {
                // Retry raises the flag without clearing tokens or changing connection status.
                case "RetryRequested":
                    await Context.RaiseActionPerformed(new ParameterCollection() { { "RetryRequested", true } });
                    break;
                
                case DEFAULT_OPTION:
                    await HandleUseConnected();
                    break;
            }
        }

        /// <summary>
        /// Context key that holds the side whose device differs; IsNavigationTarget also reads it.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "DeviceDifferentSide";
        }

        private void AddInformationContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                layoutViewModel.Title.Text = GetString(RuntimeStrings.SupportingText);
                layoutViewModel.Thumbnail.Content = ProgressStates.Error;

                var bindableLayout = PresentationFactory.CreateBindableContentControlViewModel<ILayoutViewModel>(layoutViewModel);

                itemsViewModel.AddContent(bindableLayout);
            }
        }

        /// <summary>
        /// Both radio items share one command and the group name from GetGroupName(ConcernedSide);
        /// the command stores the chosen item's value string in _CurrentOption. _CurrentOption is
        /// also passed as the current value, so the earlier choice, initially DEFAULT_OPTION, is
        /// shown as selected.
        /// </summary>
        private void AddUserActionOptions(EarSide side, IObjectItemsViewModel itemsViewModel)
        {
            var layoutObjectItems = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);
            layoutObjectItems.Content.Title.Text = GetString(RuntimeStrings.Title);
            layoutObjectItems.Content.Thumbnail.Content = ProgressStates.Error;
            layoutObjectItems.ToolTip = GetString(RuntimeStrings.SupportingText);

            ICommand optionCommand = new DelegateCommand<String>(p =>
            {
                _CurrentOption = p;
            });
            var groupName = GetGroupName(ConcernedSide);
            layoutObjectItems.Content.AddItem(PresentationFactory.CreateRadioActionItem(optionCommand, DEFAULT_OPTION, _CurrentOption,
                GetString(RuntimeStrings.UseConnected), groupName, side));

            layoutObjectItems.Content.AddItem(PresentationFactory.CreateRadioActionItem(optionCommand, "RetryRequested", _CurrentOption,
                GetString(RuntimeStrings.Retry), groupName, side));

            itemsViewModel.AddContent(layoutObjectItems);
        }

        /// <summary>
        /// A wireless communication device forces the use-connected path without asking the user.
        /// </summary>
        private bool MustUseConnected()
        {
            return _ConnectionHandler.IsCommunicationDeviceWireless;
        }

        /// <summary>
        /// The connection status and any WrongProductIDSide are written to the context before
        /// UseConnectedSide is raised with ConcernedSide as its value, so the raised action sees
        /// them.
        /// </summary>
        private Task HandleUseConnected()
        {
            // Both sides are passed, but ClearFittingTokenForSide acts only on the one that
            // IsConcernedSide accepts.
            ClearFittingTokenForSide(EarSide.Right);
            ClearFittingTokenForSide(EarSide.Left);
            ValidateDeviceMismatchDFSStatus();
            return Context.RaiseActionPerformed(new ParameterCollection() { { DEFAULT_OPTION, ConcernedSide } });
        }

        private void ClearFittingTokenForSide(EarSide side)
        {
            if (IsConcernedSide(side))
            {
                _SessionHandler.ClearFittingSessionToken(side);
            }
        }

        private void ValidateDeviceMismatchDFSStatus()
        {
            // Marks ConcernedSide as DeviceDifferentMismatch before checking the products of both
            // sides.
            _SessionHandler.SetInstrumentConnectionStatus(ConcernedSide, InstrumentConnectionStatus.DeviceDifferentMismatch);
            var leftProduct = GetProduct(EarSide.Left);
            var rightProduct = GetProduct(EarSide.Right);

            // The right product is passed first and the left product second.
            var wrongProductID = _ConnectionValidation.WrongProductId(rightProduct, leftProduct);
            // WrongProductIDSide is added only when the validation reports a side; EarSide.None
            // means no such parameter is written.
            if (wrongProductID != EarSide.None)
            {
                Context.Parameters.Add("WrongProductIDSide", wrongProductID);
            }
        }
    }
}
