/*
 * Applies a requested fitting type to the session without asking the user, then completes the step
 * by itself. InitializeParametersAsync reads the target type from the "FittingType" context
 * parameter. InitializeAsync then runs once. It compares the target with the session's current
 * type and, if the concerned side is not the current transmitter side, moves the transmitter. It
 * then changes the session type only when it differs and stores the outcome in
 * "FittingTypeChangedInSession" before raising the action. Continue and exit are both disabled,
 * and the screen shows only a progress item not tied to any side.
 */
using Prism.Ioc;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Connection.ViewModels;

public class ChangeFittingTypeInSessionViewModel : ConnectionBaseViewModel, IChangeFittingTypeInSessionViewModel
{
    #region Private Variables
    /// <summary>
    /// Used to read the session's current fitting type, to set the new type, and to swap the CROS
    /// transmitter side.
    /// </summary>
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
    /// <summary>
    /// Holds the enum's default value until InitializeParametersAsync reads the context parameter;
    /// the comparison in InitializeAsync depends on that read having happened.
    /// </summary>
    private FittingTypes _TargetFittingType;
    #endregion
    #region ctor.....................................
    public ChangeFittingTypeInSessionViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                        IStateMachineScreenLayout screenLayout,
                                        IInstrumentSideContentProvider sideContentProvider,
                                        IStatemachinePresentationFactory presentationFactory,
                                        IFittingAPISessionPropertiesHandler sessionHandler,
                                        IFittingAPICrosBiCrosHandler crosBiCrosHandler,
                                        ISystemStateService systemStateService) :
        base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
    {
        _SessionHandler = sessionHandler;
        _CrosBiCrosHandler = crosBiCrosHandler;
    }

    #endregion
    #region implement base class functionality
    public override async Task InitializeAsync()
    {
        // Skips the whole sequence once initialized, so the session is not switched or
        // reconfigured a second time.
        if (!IsInitializedAsync)
        {
            await base.InitializeAsync().ConfigureAwait(false);

            // Computed before SetSessionFittingType runs, so it reflects the session as it was;
            // for example, target CROS with a different session type gives true.
            bool isFittingTypeChanged = (_TargetFittingType != _SessionHandler.FittingType);
            // The transmitter side is touched only when the concerned side differs from the side
            // the handler currently reports.
            if (ConcernedSide != _CrosBiCrosHandler.TxSide)
            {
                if (_CrosBiCrosHandler.CrosBiCrosEnabled() && _TargetFittingType == FittingTypes.CROS)
                {
                    // Receives true only when the session already has the target type, that is,
                    // when no type change follows.
                    await _SessionHandler.SwapCrosTxSide(!isFittingTypeChanged);
                }
                else
                {
                    await _CrosBiCrosHandler.SetTxSide(ConcernedSide, true, false);  //As we already asked to change the fitting type, we dont need to ask again if cros bicros to make gain boost
                }
            }
            // Runs after the transmitter side has been settled, so the type switch sees the final
            // side.
            if (isFittingTypeChanged)
            {
                await _SessionHandler.SetSessionFittingType(_TargetFittingType);
            }
            // Stored in the shared context before the action is raised, so later steps can read
            // whether the type actually changed.
            Context.Parameters.Add("FittingTypeChangedInSession", isFittingTypeChanged);
            // The screen advances itself with no extra parameters, which is why CanContinue and
            // CanExit both return false.
            await Context.RaiseActionPerformed(null);
        }
    }

    protected override async Task InitializeParametersAsync()
    {
        await base.InitializeParametersAsync();
        _TargetFittingType = Context.Parameters["FittingType"].GetValueAs<FittingTypes>();
    }

    protected override bool CanContinue()
    {
        return false;
    }

    protected override bool CanExit()
    {
        return false;
    }

    protected override ObjectName GetHeaderTitle()
    {
        return GetString(RuntimeStrings.Title);
    }

    /// <summary>
    /// Supplies the base class with the context parameter name "CrosTxSide" for the concerned side.
    /// </summary>
    protected override string GetConcernedSideParameter()
    {
        return "CrosTxSide";
    }

    protected sealed override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
        itemsViewModel.Orientation = ItemOrientation.Vertical;
        var item = PresentationFactory.CreateProgressViewModelContentViewModel();
        // A single progress item labelled with the applying-change string is the only content
        // shown while the change runs.
        item.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.ApplyingFittingTypeChange), true, 100, "");

        itemsViewModel.AddContent(item);
        // With no container, the built items are dropped and nothing is shown.
        if (interactionContentsPerSide != null)
        {
            // Keyed to EarSide.None, so the progress display is not bound to either ear.
            interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
        }

        return Task.CompletedTask;
    }
    #endregion

    /// <summary>
    /// Identifiers resolved through GetString for the title and progress label.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string ApplyingFittingTypeChange = "11022";
        public const string Title = "2960";
    }
}
