/*
 * Presents the invalid-audiogram screen for the concerned side with a radio choice between exiting
 * and, when possible, requesting an in-situ measurement. The selected option's key is kept in a
 * field updated by the radio command. On Continue it is sent to the state machine as a parameter
 * set to true. The in-situ option appears only when every ear in the concerned side is detected
 * and has a product. The run must also not be an auto-fit from in-situ, and the in-situ handler
 * must report availability for each product. The concerned side is read through the
 * "InvalidAudiogramSide" parameter name this class supplies.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Presentation.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class InvalidAudiogramViewModel : ExpressFitBaseViewModel, IInvalidAudiogramViewModel
    {
        /// <summary>
        /// Preselected option and the key sent on Continue when the user changes nothing.
        /// </summary>
        private const string DEFAULT_OPTION = "Exit";

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIInSituPreparationHandler _FittingAPIInSituPrepHandler;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Holds the key of the currently selected radio item; it is the only state Continue reads.
        /// </summary>
        private string _CurrentOption = DEFAULT_OPTION;
        public InvalidAudiogramViewModel(IStringServiceManager stringService,
                                         ICyveZoDialogService cyvezoDialogService,
                                         IStateMachineScreenLayout screenLayout,
                                         IAudiogramChartSideContentProvider sideContentProvider,
                                         IStatemachinePresentationFactory presentationFactory,
                                         IFittingAPIConnectionHandler connectionHandler,
                                         IFittingAPIInSituPreparationHandler fittingAPIInSituPrepHandler,
                                         IPreferenceService preferenceService)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            _ConnectionHandler = connectionHandler;
            _PreferenceService = preferenceService;
            _FittingAPIInSituPrepHandler = fittingAPIInSituPrepHandler;
        }

        private void AddUserActionOptions(IObjectItemsViewModel itemsViewModel)
        {
            var customLayoutContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel();
            customLayoutContentViewModel.Content.Title.Text = GetString(RuntimeStrings.Title);
            customLayoutContentViewModel.Content.Thumbnail.Content = ProgressStates.Error;

            // Stores whatever string the radio item passes; that string becomes the parameter key
            // on Continue.
            ICommand radioCommand = new DelegateCommand<string>((x) =>
                                                            {
                                                                _CurrentOption = x;
                                                            });
            // Both radio items share one group name, so selecting one clears the other.
            var groupName = GetGroupName(ConcernedSide);
            customLayoutContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(radioCommand, DEFAULT_OPTION, _CurrentOption, GetString(RuntimeStrings.Exit), groupName, (object) ConcernedSide));

            if (IsInsituSupported())
            {
                // "InsituRequested" is the key the state machine receives when this item is
                // chosen.
                customLayoutContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(radioCommand, "InsituRequested", _CurrentOption, GetString(RuntimeStrings.Insitu), groupName, (object)ConcernedSide));
            }
            itemsViewModel.AddContent(customLayoutContentViewModel);
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            // If the container is null, no options are built at all.
            if (mainContentsPerSide != null)
            {
                var interactionContents = PresentationFactory.CreateObjectItemsViewModel();
                interactionContents.Orientation = ItemOrientation.Vertical;
                AddUserActionOptions(interactionContents);
                mainContentsPerSide.Add(ConcernedSide, interactionContents);
            }
            return Task.CompletedTask;
        }

        protected override ObjectName GetHeaderTitle() => GetString(RuntimeStrings.Header);

        protected override Task OnContinue()
        {
            // Example: choosing in-situ sends {"InsituRequested": true}; leaving the default sends
            // {"Exit": true}.
            return Context.RaiseActionPerformed(new ParameterCollection { { _CurrentOption, true } });
        }

        protected override string GetConcernedSideParameter()
        {
            return "InvalidAudiogramSide";
        }

        private bool IsInsituSupported()
        {
            // A binaural concerned side needs in-situ support on both ears. For example, with only
            // the left ear detected, the right check fails and the option is hidden.
            return ConcernedSide.IsBinaural() ? IsInsituSupportedForSide(EarSide.Left) && IsInsituSupportedForSide(EarSide.Right) : IsInsituSupportedForSide(ConcernedSide);
        }

        private bool IsInsituSupportedForSide(EarSide side)
        {
            // An ear not in the connection handler's detected side never qualifies, even if a
            // product exists for it.
            if (!_ConnectionHandler.DetectedSide.ContainsSide(side))
            {
                return false;
            }

            var product = GetProduct(side);
            if (product == null)
            {
                return false;
            }
            // In-situ is withheld when this run already came from an in-situ auto-fit.
            return !IsAutoFitFromInsitu() && _FittingAPIInSituPrepHandler.IsInSituAvailable(product);
        }

        private bool IsAutoFitFromInsitu()
        {
            // A missing parameter or a false value both count as not being an auto-fit from
            // in-situ; only an explicit true counts.
            return Context.Parameters["IsAutoFitFromInsitu"]?.GetValueAs<bool>() == true;
        }

        private static class RuntimeStrings
        {
            /// <summary>
            /// Resource keys resolved through GetString for the header, title and the two radio
            /// labels.
            /// </summary>
            public const string Header = "2148";
            public const string Title = "7705";
            public const string Exit = "7706";
            public const string Insitu = "7707";
        }
    }
}
