/*
 * Shows a choice screen for an invalid audiogram, letting the user exit or ask for an in-situ
 * measurement. Both options are radio items that share one command, and that command writes the
 * chosen option key into _CurrentOption. OnContinue then raises the action with a single parameter
 * named after that key, set to true. The in-situ option appears only when in situ is available for
 * every relevant side. It is also left out when the context holds both "ConnectSide" and
 * "SimulateSide". The concerned side comes from the "InvalidAudiogramSide" parameter.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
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
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Connection.ViewModels;

public class InvalidAudiogramViewModel : ConnectionBaseViewModel,IInvalidAudiogramViewModel
{
    #region Constants

    /// <summary>
    /// Key of the exit option; it is also the parameter name sent on continue when the user never
    /// changes the selection.
    /// </summary>
    private const string DEFAULT_OPTION = "Exit";
    #endregion

    #region Private Variables

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IFittingAPIInSituPreparationHandler _FittingAPIInSituPrepHandler;
    private readonly IPreferenceService _PreferenceService;
    private readonly IFittingAPISessionPropertiesHandler _FittingAPISessionPropertiesHandler;
    /// <summary>
    /// Starts at the exit key, so continuing without touching the radios yields { "Exit": true }.
    /// </summary>
    private string _CurrentOption = DEFAULT_OPTION;

    #endregion
    #region ctor.....................................
    public InvalidAudiogramViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                        IStateMachineScreenLayout screenLayout,
                                        IAudiogramChartSideContentProvider sideContentProvider,
                                        ISystemStateService systemStateService,
                                        IStatemachinePresentationFactory presentationFactory,
                                        IFittingAPIConnectionHandler connectionHandler,
                                        IFittingAPIInSituPreparationHandler fittingAPIInSituPrepHandler,
                                        IPreferenceService preferenceService,
                                        IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler)
        : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
    {
        _ConnectionHandler = connectionHandler;
        _PreferenceService = preferenceService;
        _FittingAPIInSituPrepHandler = fittingAPIInSituPrepHandler;
        _FittingAPISessionPropertiesHandler = fittingAPISessionPropertiesHandler;
    }
    #endregion

    #region Private Methods
    private void AddUserActionOptions(IObjectItemsViewModel itemsViewModel)
    {
        // Information layout that holds the title, a thumbnail state and the radio items.
        var optionsContentViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);
        optionsContentViewModel.Content.Title.Text = GetString(RuntimeStrings.Title);
        optionsContentViewModel.Content.Thumbnail.Content = ProgressStates.Good;
        // Shared by both radio items; the string it receives replaces the current option key that
        // OnContinue later turns into a parameter name.
        ICommand radioButtonSelectedCommand = new DelegateCommand<string>(p =>
        {
            _CurrentOption = p;
        });
        // Both items get the same group, derived from the concerned side, so they belong to one
        // selection group.
        var group = GetGroupName(ConcernedSide);
        // The exit item is always added; the current option is passed along with its key.
        optionsContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(radioButtonSelectedCommand, DEFAULT_OPTION, _CurrentOption, GetString(RuntimeStrings.Exit), group, ConcernedSide));
        // In situ is offered only when supported for the concerned side(s) and the session is not
        // one connected plus one simulated side.
        if (IsInsituSupported() && !IsOneSideConnectedOneSideSimulated())
        {
            optionsContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(radioButtonSelectedCommand, "InsituRequested", _CurrentOption, GetString(RuntimeStrings.Insitu), group, ConcernedSide));
        }

        itemsViewModel.AddContent(optionsContentViewModel);
    }

    protected sealed override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        if (interactionContentsPerSide != null)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            AddUserActionOptions(itemsViewModel);

            // Unlike a side-neutral entry, the options are registered under the concerned side
            // itself.
            interactionContentsPerSide.Add(ConcernedSide, itemsViewModel);
        }

        return Task.CompletedTask;
    }

    protected override ObjectName GetHeaderTitle()
    {
        return GetString(RuntimeStrings.Header);
    }
    #endregion
    #region implement base class functionality
    protected override Task OnContinue()
    {
        CyveZoLogger.Instance.Log($@"Workflow:: Continue with {_CurrentOption} option selected on Invalid audiogram screen", Category.Info);
        // Example: choosing the in-situ item sends { "InsituRequested": true }, while keeping the
        // default sends { "Exit": true }.
        return Context.RaiseActionPerformed(new ParameterCollection { { _CurrentOption, true } });
    }

    protected override string GetConcernedSideParameter()
    {
        return "InvalidAudiogramSide";
    }

    private bool IsInsituSupported()
    {
        // For a binaural side both ears must support it; for example, left supported but right not
        // gives false.
        var isSupported = ConcernedSide.IsBinaural() ?
                                    IsInsituSupportedForSide(EarSide.Left) && IsInsituSupportedForSide(EarSide.Right) :
                                    IsInsituSupportedForSide(ConcernedSide);
        return isSupported;
    }

    private bool IsInsituSupportedForSide(EarSide side)
    {
        // An ear the connection handler has not detected fails before any product lookup.
        if (!_ConnectionHandler.DetectedSide.ContainsSide(side))
        {
            return false;
        }
        var product = GetProduct(side);
        // No product for the side means in situ cannot be checked, so it counts as unavailable.
        if (product == null)
        {
            return false;
        }
        return _FittingAPIInSituPrepHandler.IsInSituAvailable(product);
    }

    private bool IsOneSideConnectedOneSideSimulated()
    {
        // True only when both parameters are present; either one alone gives false and keeps the
        // in-situ option possible.
        return Context.Parameters.Has("ConnectSide") && Context.Parameters.Has("SimulateSide");
    }
    #endregion

    /// <summary>
    /// Identifiers resolved through GetString for header, title and the two option labels.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string Header = "2148";
        public const string Title = "7705";
        public const string Exit = "7706";
        public const string Insitu = "7707";
    }
}
