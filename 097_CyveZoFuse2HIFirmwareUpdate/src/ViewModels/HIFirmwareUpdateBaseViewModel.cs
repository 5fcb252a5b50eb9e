/*
 * Serves as the shared base for the firmware-update steps: it resolves the concerned side from a
 * context parameter, builds per-side interaction content, and runs the exit cleanup.
 * CreateUserIteractionContentsCollection calls the virtual AddInteractionContentsForConcernedSide
 * and adds opposite-side display content when only one monaural side is shown. The entry path is
 * classified from the system state and the context type, and that path chooses how HandleExit
 * disconnects and removes fittings whose audiograms have too few points. Exit is blocked while a
 * technology-level upgrade side is recorded during a fitting session.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.States;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels;

public abstract class HIFirmwareUpdateBaseViewModel : StateMachineBaseViewModel
{
    private static class RuntimeStrings
    {
        public const string RightInstrument = "3760";

        public const string LeftInstrument = "3761";

        public const string Continue = "4135";

        public const string Back = "7617";

        public const string Exit = "2937";

        public const string Cancel = "2190";

        public const string FirmwareUpdate = "10201";

        public const string SaveFittingAfterFWUpdate = "10715";
    }

    /// <summary>
    /// The fewest audiogram points a side needs; GetInvalidAudiogramSide passes it to the validator.
    /// </summary>
    private const int MinimumPoints = 2;

    private readonly IFittingAPIConnectionValidation _ConnectionValidator;

    private readonly ISystemStateService _SystemStateService;

    /// <summary>
    /// This is read from context parameters during initialization and is used only to block exit in
    /// a fitting session.
    /// </summary>
    private EarSide _TechnologyLevelUpgradeSide;

    protected IFittingAPIConnectionHandler ConnectionHandler { get; }

    protected IFittingAPISessionPropertiesHandler SessionHandler { get; }

    protected ISystemStateService SystemStateService => _SystemStateService;

    public override bool IncludeHeader => true;

    protected HIFirmwareUpdateBaseViewModel(IStringServiceManager stringService,
        ICyveZoDialogService cyvezoDialogService,
        IStateMachineScreenLayout screenLayout,
        ISideContentProvider sideContentProvider,
        IStatemachinePresentationFactory presentationFactory,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IFittingAPIConnectionHandler connectionHandler,
        ISystemStateService systemStateService,
        IFittingAPIConnectionValidation connectionValidator) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider,
        presentationFactory)
    {
        SessionHandler = sessionHandler;
        ConnectionHandler = connectionHandler;
        _ConnectionValidator = connectionValidator;
        _SystemStateService = systemStateService;
    }

    protected override async Task InitializeParametersAsync()
    {
        await base.InitializeParametersAsync();
        // A missing parameter yields EarSide.None, which leaves exit unblocked.
        _TechnologyLevelUpgradeSide = base.Context.Parameters["TechnologyLevelUpgradeSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
    }

    protected override bool CanExit()
    {
        // Exit requires both the base permission and the absence of a pending technology-level
        // upgrade during a fitting session.
        return base.CanExit() && !IsPPChangedInConnectionFromFittingPage();
    }

    protected override ObjectName GetHeaderTitle()
    {
        return GetString("10201");
    }

    protected override string GetConcernedSideParameter()
    {
        return "DetectedSide";
    }

    protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
    {
        IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();
        IInteractionContentPerSide concernSideMainContent = base.PresentationFactory.CreateInteractionContentsPerSide();
        AddInteractionContentsForConcernedSide(concernSideMainContent);
        userIteractionContentsCollection.Add(concernSideMainContent);
        // Opposite-side content is added only when the single entry holds exactly one key and that
        // key is monaural. A Left-only entry gets a Right display added. An entry keyed Both, or
        // one with no keys because a derived class added nothing, is left as is.
        if (userIteractionContentsCollection.Count >= 1 && userIteractionContentsCollection[0].Count == 1
            && userIteractionContentsCollection[0].Keys.Any((EarSide x) => x.IsMonaural()))
        {
            await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
        }

        return userIteractionContentsCollection;
    }

    /// <summary>
    /// Derived screens override this to put their own items under the concerned side. The base adds
    /// nothing.
    /// </summary>
    protected virtual void AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
    {
    }

    protected virtual bool CanCancel()
    {
        return true;
    }

    protected virtual Task OnCancel()
    {
        return base.Context.RequestTermination();
    }

    protected override async Task OnContinue()
    {
        // The action is raised with no parameters before the base continuation runs. Subclasses
        // that override OnContinue replace this sequence entirely.
        await base.Context.RaiseActionPerformed(null);
        await base.OnContinue();
    }

    protected override async Task OnExit()
    {
        base.IsBusy = true;
        await HandleExit();
        // Cleanup always finishes before Back is raised, and IsBusy covers both steps.
        await base.Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
        base.IsBusy = false;
    }

    protected override void SetConcernedSide()
    {
        string key = GetConcernedSideParameter();
        // The parameter key comes from the virtual GetConcernedSideParameter, so subclasses change
        // which side parameter is read.
        base.ConcernedSide = base.Context.Parameters[key].GetValueAs<EarSide>();
    }

    /// <summary>
    /// The three entry-path checks are not exhaustive. For example, being in the launch pad with a
    /// HIFirmwareUpdateContext matches none of them, and HandleExit then takes the fitting-screen
    /// path.
    /// </summary>
    protected bool IsFirmwareUpdateFromMenu()
    {
        bool result = false;
        if (_SystemStateService.IsInFittingSession && base.Context is HIFirmwareUpdateContext)
        {
            result = true;
        }

        return result;
    }

    protected bool IsFirmwareUpdateFromSidebar()
    {
        bool result = false;
        if (_SystemStateService.IsInFittingSession && !(base.Context is HIFirmwareUpdateContext))
        {
            result = true;
        }

        return result;
    }

    protected bool IsFirmwareUpdateDuringConnectionFlow()
    {
        bool result = false;
        if (_SystemStateService.IsInLaunchPad && !(base.Context is HIFirmwareUpdateContext))
        {
            result = true;
        }

        return result;
    }

    protected async Task HandleExit()
    {
        // Only the connection flow exits toward instrument selection. Every other case, including
        // unmatched ones, exits toward the fitting screen.
        if (IsFirmwareUpdateDuringConnectionFlow())
        {
            await HandleExitToInstrumentSelection().ConfigureAwait(continueOnCapturedContext: false);
        }
        else
        {
            await HandleExitToFittingScreen().ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    protected async Task HandleExitToInstrumentSelection()
    {
        // Disconnects whichever side is currently connected rather than just the concerned side.
        // After that, it drops the fitting of any side whose audiogram has fewer than
        // MinimumPoints points.
        await ConnectionHandler
            .DisconnectAsync(ConnectionHandler.ConnectedSide, true, true, true)
            .ConfigureAwait(continueOnCapturedContext: false);
        EarSide invalidAudiogramSide = GetInvalidAudiogramSide();
        if (invalidAudiogramSide != EarSide.None)
        {
            await SessionHandler
                .RemoveFittingForSideAsync(invalidAudiogramSide)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    protected async Task HandleExitToFittingScreen()
    {
        // When the update was opened from the menu and the context is still in the
        // update-available state, the exit does nothing here and the devices stay connected.
        if (!SkipDisconnectingOnExit())
        {
            await ConnectionHandler
                .DisconnectAsync(base.ConcernedSide, true, true, true)
                .ConfigureAwait(continueOnCapturedContext: false);
            // Only the concerned side is disconnected, and its product state is marked for a
            // session mismatch before the invalid-audiogram fittings are removed.
            SessionHandler.SetActiveProductsStateForSessionMisMatch(base.ConcernedSide);
            EarSide invalidAudiogramSide = GetInvalidAudiogramSide();
            if (invalidAudiogramSide != EarSide.None)
            {
                await SessionHandler
                    .RemoveFittingForSideAsync(invalidAudiogramSide)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    protected EarSide GetInvalidAudiogramSide()
    {
        // Returns the side or sides the validator reports as lacking the minimum number of
        // audiogram points. EarSide.None means every side passes.
        return _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(MinimumPoints);
    }

    protected async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        // Display content for the other side is fetched only when the opposite side is monaural,
        // so an opposite side of Both or None adds nothing.
        EarSide otherSide = base.ConcernedSide.ReturnOppositeSide();
        if (otherSide.IsMonaural())
        {
            IObjectItemsViewModel itemsViewModel = base.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            IObjectItemsViewModel objectItemsViewModel = itemsViewModel;
            object content = await GetDisplayContentForOtherSide(otherSide);
            objectItemsViewModel.AddContent(content);
            ((IDictionary<EarSide, IObjectItemsViewModel>)interactionContentsPerSide)?.Add(otherSide, itemsViewModel);
        }
    }

    private bool SkipDisconnectingOnExit()
    {
        // Both conditions must hold: the update was started from the menu and the current state is
        // the update-available state.
        return IsFirmwareUpdateFromMenu() && base.Context.CurrentState is HIFirmwareUpdateAvailableState;
    }

    private bool IsPPChangedInConnectionFromFittingPage()
    {
        return _SystemStateService.IsInFittingSession && _TechnologyLevelUpgradeSide != EarSide.None;
    }

    protected void AddSaveInformation(IList<IInteractionContentPerSide> interactionContentCollection)
    {
        // A null collection is ignored. Otherwise an entry keyed EarSide.Both is appended that
        // carries the message about saving the fitting after the update, with an attention
        // thumbnail.
        if (interactionContentCollection != null)
        {
            IInteractionContentPerSide bothSide = base.PresentationFactory.CreateInteractionContentsPerSide();
            IObjectItemsViewModel objectItemsViewModel = base.PresentationFactory.CreateObjectItemsViewModel();
            objectItemsViewModel.Orientation = ItemOrientation.Horizontal;
            AddSaveInformationContents(objectItemsViewModel);
            ((IDictionary<EarSide, IObjectItemsViewModel>)bothSide).Add(EarSide.Both, objectItemsViewModel);
            interactionContentCollection.Add(bothSide);
        }
    }

    private void AddSaveInformationContents(IObjectItemsViewModel itemsViewModel)
    {
        if (itemsViewModel != null)
        {
            ILayoutViewModel layoutViewModel = base.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
            layoutViewModel.Title!.Text = GetString("10715");
            layoutViewModel.Thumbnail.Content = ProgressStates.Attention;
            IBindableContentControlViewModel<ILayoutViewModel> content = base.PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);
            itemsViewModel.AddContent(content);
        }
    }
}
