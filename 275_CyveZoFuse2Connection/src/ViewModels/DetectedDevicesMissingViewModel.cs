/*
 * Builds the screen shown when a detected device is missing, lets the user pick what to do for
 * that side, and acts on the pick when they continue. AddInteractionContentsForConcernedSide
 * creates a vertical items view, and AddUserActionOptions fills it with radio items that share one
 * group. Every item writes its key into _CurrentOption, which starts at the retry key. OnContinue
 * switches on that key: it either simulates the side, removes the side from the fitting, or
 * reselects devices for retry or replace. It then raises the matching parameters on the context.
 * OnExit runs the same one-side simulation step as the simulate option.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;
using Prism.Commands;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DetectedDevicesMissingViewModel : ConnectionBaseViewModel, IDetectedDevicesMissingViewModel
    {
        /// <summary>
        /// String IDs resolved through GetString. The three titles are chosen by side in GetTitle,
        /// and the rest label the radio options.
        /// </summary>
        private class RuntimeStrings
        {
            public const string TitleBoth = "7711";
            public const string TitleRight = "7712";
            public const string TitleLeft = "7713";
            public const string RemoveFromFitting = "7717";
            public const string Retry = "7714";
            public const string Simulate = "7716";
            public const string Replace = "7715";
        }

        /// <summary>
        /// This key is the preselected option. It is also the only parameter name raised for both
        /// Retry and Replace.
        /// </summary>
        private const string DEFAULT_OPTION = "RetryRequested";
        private const string RemoveFrontFocusEnvironmentStringId = "10859";
        private const string RemoveUltraFocusEnvironmentStringId = "10479";
        /// <summary>
        /// String ID used for the remove tooltip when neither side has an active product.
        /// </summary>
        private const string RemoveEnvironmentStringId = "7880";
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        /// <summary>
        /// Key of the last radio item picked. OnContinue reads it, and each created item receives
        /// it as the current selection.
        /// </summary>
        private string _CurrentOption = DEFAULT_OPTION;

        public DetectedDevicesMissingViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
          IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory,
          IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler, ISystemStateService systemStateService,
          IFittingAPIConnectionValidation connectionValidator) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
        }

        /// <summary>
        /// Items are added in a fixed order. Simulate comes first, only when
        /// MissingDeviceIsNotLegacy is true. Remove comes next, only for a single side. Replace and
        /// Retry are always added.
        /// </summary>
        private void AddUserActionOptions(IObjectItemsViewModel itemsViewModel)
        {
            var layoutContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);
            layoutContentViewModel.Content.Title.Text = GetTitle();
            layoutContentViewModel.Content.Thumbnail.Content = ProgressStates.None;
            // One command is shared by all items and stores the item's key, so picking Replace
            // sets _CurrentOption to "Replace".
            var delegateCommand = new DelegateCommand<string>(p => _CurrentOption = p);
            var groupName = GetGroupName(ConcernedSide);
            var earSides = ConcernedSide;
            var removeTooltip = GetRemoveTooltip();
            // MissingDeviceIsNotLegacy returns false for a binaural side, so Simulate is offered
            // only for one side.
            if (MissingDeviceIsNotLegacy())
            {
                layoutContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(delegateCommand, "SimulateSide", _CurrentOption, GetString(RuntimeStrings.Simulate), groupName, earSides));
            }
            if (ConcernedSide.IsMonaural())
            {
                var radioActionItem = PresentationFactory.CreateRadioActionItem(delegateCommand, "RemoveFromFittingRequested", _CurrentOption, GetString(RuntimeStrings.RemoveFromFitting), groupName, ConcernedSide, removeTooltip);
                // The thumbnails are set only when the factory returned an item.
                if (radioActionItem != null)
                {
                    radioActionItem.TitleThumbnail.Content = ProgressStates.Information;
                    radioActionItem.ContentThumbnail.Content = ProgressStates.Error;
                }
                layoutContentViewModel.Content.AddItem(radioActionItem);
            }
            layoutContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(delegateCommand, "Replace", _CurrentOption, GetString(RuntimeStrings.Replace), groupName, ConcernedSide));
            layoutContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(delegateCommand, DEFAULT_OPTION, _CurrentOption, GetString(RuntimeStrings.Retry), groupName, ConcernedSide));
            itemsViewModel.AddContent(layoutContentViewModel);
        }

        /// <summary>
        /// Returns true only for a single side whose product ID has a second dot-separated segment
        /// in the list. For example, "X.P3.Y" splits to ["X","P3","Y"], and element 1 is "P3", so
        /// the result is true. "X" has no element 1, so null becomes string.Empty and the result is
        /// false. If the side contains Right but the right ID is null or empty, the left ID is
        /// checked instead.
        /// </summary>
        private bool MissingDeviceIsNotLegacy()
        {
            bool isNotLegacy = false;
            List<string> fuse3Devices = new List<string>() { "P2", "P3", "P4", "P5" };
            if (ConcernedSide.IsMonaural())
            {
                if (ConcernedSide.ContainsSide(EarSide.Right)
                  && _SessionHandler.FittingDataFactory?.RightProductID?.Length > 0)
                {
                    isNotLegacy = fuse3Devices.Contains(_SessionHandler.FittingDataFactory.RightProductID.Split('.').ElementAtOrDefault(1) ?? string.Empty);
                }
                else if (_SessionHandler.FittingDataFactory?.LeftProductID?.Length > 0)
                {
                    isNotLegacy = fuse3Devices.Contains(_SessionHandler.FittingDataFactory.LeftProductID.Split('.').ElementAtOrDefault(1) ?? string.Empty);
                }
            }
            return isNotLegacy;
        }

        /// <summary>
        /// A binaural side gets the both-sides title, Right gets the right title, and any other
        /// value falls to the left title.
        /// </summary>
        private ObjectName GetTitle()
        {
            ObjectName title = null;
            if (ConcernedSide.IsBinaural())
            {
                title = GetString(RuntimeStrings.TitleBoth);
            }
            else
            {
                title = ConcernedSide == EarSide.Right ? GetString(RuntimeStrings.TitleRight) : GetString(RuntimeStrings.TitleLeft);
            }
            return title;
        }

        /// <summary>
        /// If either side has an active product, the session handler supplies the binaural
        /// environment warning. Otherwise the fixed string is used.
        /// </summary>
        private ObjectName GetRemoveTooltip()
        {
            if (_SessionHandler.LeftActiveProduct != null || _SessionHandler.RightActiveProduct != null)
            {
                return _SessionHandler.GetRemoveBinauralEnvironmentWarning();
            }
            return GetString(RemoveEnvironmentStringId);
        }

        /// <summary>
        /// With a null container nothing is added. The items are keyed by ConcernedSide, unlike the
        /// swapped screen, which uses Both.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel objectItemsViewModel;

            if (interactionContentsPerSide != null)
            {
                objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                objectItemsViewModel.Orientation = ItemOrientation.Vertical;
                AddUserActionOptions(objectItemsViewModel);
                interactionContentsPerSide.Add(ConcernedSide, objectItemsViewModel);
            }

            return Task.CompletedTask;
        }

        protected override string GetConcernedSideParameter()
        {
            return "DeviceMissingSide";
        }

        protected override async Task OnContinue()
        {
            ParameterCollection parameters = null;
            CyveZoLogger.Instance.Log($"Workflow:: Continue with {_CurrentOption} option selected on device missing screen", Category.Workflow);
            // An unmatched key leaves parameters null, so RaiseActionPerformed receives null.
            switch (_CurrentOption)
            {
                case "SimulateSide":
                    parameters = new ParameterCollection { { "SimulateSide", ConcernedSide } };
                    HandleSimulate();
                    break;
                case "RemoveFromFittingRequested":
                    parameters = new ParameterCollection { { "RemoveFromFittingRequested", ConcernedSide } };
                    // The side's product, device information and calibration are taken out of the
                    // context before the session removes the fitting. Because of
                    // ConfigureAwait(false), the rest of the method may continue on another
                    // thread.
                    RemoveConcernedSideParameters();
                    await _SessionHandler.RemoveFittingForSideAsync(ConcernedSide).ConfigureAwait(false);
                    break;
                // Retry and Replace take the same path: both raise RetryRequested = true and
                // reselect devices.
                case DEFAULT_OPTION:
                case "Replace":
                    parameters = new ParameterCollection { { DEFAULT_OPTION, true } };
                    HandleResetDetectedInformation();
                    break;
            }
            await Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// Clears the serial number both on the connection handler's device information and on the
        /// active product, each only if present. It then applies the one-side mismatch state.
        /// </summary>
        private void HandleSimulate()
        {
            _ConnectionHandler.GetDeviceInformation(ConcernedSide)?.ClearSerialNumber();
            var activeProduct = _SessionHandler.GetActiveProduct(ConcernedSide);
            if (activeProduct != null)
            {
                activeProduct.SerialNumber = null;
            }
            HandleOneSideSimulation();
        }

        /// <summary>
        /// The entries are removed by value, so whatever keys they were stored under in
        /// Context.Parameters, they go away.
        /// </summary>
        private void RemoveConcernedSideParameters()
        {
            IProduct product = GetProduct(ConcernedSide);
            IDeviceInformation deviceInformation = GetDeviceInformation(ConcernedSide);
            IDeviceCalibration deviceCalibration = GetCalibration(ConcernedSide);
            Context.Parameters.RemoveParameterByValue(product);
            Context.Parameters.RemoveParameterByValue(deviceInformation);
            Context.Parameters.RemoveParameterByValue(deviceCalibration);
        }

        /// <summary>
        /// Leaving the screen applies the same mismatch handling as choosing Simulate.
        /// </summary>
        protected override Task OnExit()
        {
            HandleOneSideSimulation();
            return base.OnExit();
        }

        private void HandleOneSideSimulation()
        {
            // Runs only when IsBinaural is true; false or null does nothing.
            if (_SessionHandler.IsBinaural is true)
            {
                _SessionHandler.SetActiveProductsStateForSessionMisMatch(side: ConcernedSide);
            }
        }

        /// <summary>
        /// The sides to reselect are the session or host side excluding the connected side. For
        /// example, with session Both and Left connected only Right remains, so the right active
        /// product's device information is set as the selected device for Right.
        /// </summary>
        private void HandleResetDetectedInformation()
        {
            var connectedSide = _SessionHandler.GetSessionOrHostProductSide();
            var earSide = connectedSide.ReturnExcluding(_ConnectionHandler.ConnectedSide);
            if (earSide.ContainsSide(EarSide.Left))
            {
                IDeviceInformation deviceInformation = _ConnectionHandler.GetDeviceInfoFromActiveProduct(_SessionHandler.LeftActiveProduct);
                _ConnectionHandler.SetSelectedDeviceForConnection(deviceInformation, EarSide.Left);
            }
            if (earSide.ContainsSide(EarSide.Right))
            {
                IDeviceInformation deviceInformation = _ConnectionHandler.GetDeviceInfoFromActiveProduct(_SessionHandler.RightActiveProduct);
                _ConnectionHandler.SetSelectedDeviceForConnection(deviceInformation, EarSide.Right);
            }
        }
    }
}
