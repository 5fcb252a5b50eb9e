/*
 * Builds a troubleshooting step that shows, for each ear side, an information note and a group of
 * radio-button options (replace instrument, remove from fitting, simulate, proceed with the
 * attached receiver), then acts on the chosen options when the user continues. Each side's option
 * list is kept in _TroubleShootOptionsPerSide. The list is created when the side's custom content
 * is built or on a later receiver status change, and it is dropped again if the same receiver is
 * reattached. OnContinue reads the checked buttons from those lists, disconnects, simulates,
 * rejects receiver data or removes fitting through the fitting API handlers, and finally raises
 * the state machine action with the collected parameters. Receiver status changes also keep option
 * visibility, checked state and a warning section in step with the attached receivers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels;

public class TroubleshootRequestedViewModel : ReceiverBaseViewModel, ITroubleshootRequestedViewModel
{
    #region Fields

    /// <summary>
    /// Last selected option parameter, starting at "Simulate". It is set by the radio command and
    /// by HandleTroubleshootOptionsAvailability, and passed into every new radio button; OnContinue
    /// reads the buttons themselves, not this field.
    /// </summary>
    private string _CurrentOption = "Simulate";
    private readonly IStateMachineScreenLayout _ScreenLayout;

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IFittingAPISimulationHandler _SimulationHandler;
    /// <summary>
    /// At most one option list per side, because entries are added with Dictionary.Add, which
    /// throws on a duplicate key; an entry is only removed when the same receiver is reattached.
    /// </summary>
    private readonly Dictionary<EarSide, List<object>> _TroubleShootOptionsPerSide;

    #endregion

    #region Construction

    public TroubleshootRequestedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
        IStateMachineScreenLayout screenLayout,
        IInstrumentSideContentProvider sideContentProvider,
        IStatemachinePresentationFactory statemachinePresentationFactory,
        IFittingAPIConnectionHandler connectionHandler, IEventAggregator eventAggregator,
        IFittingAPISimulationHandler fittingAPISimulationHandler, IPresentationFactory presentationFactory,
        IComponentFactory componentFactory, IBindableFactory bindableFactory,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IFittingAPIPhysicalPropertiesHandler physicalProperties,
        IFittingAPIReconfigurationHandler reconfigurationHandler,
        IConfigMan configMan)
        : base(stringService, cyvezoDialogService, screenLayout,
            sideContentProvider, statemachinePresentationFactory, connectionHandler, eventAggregator, presentationFactory,
            componentFactory, bindableFactory, physicalProperties,
            reconfigurationHandler, configMan)
    {
        _ConnectionHandler = connectionHandler;
        _SessionHandler = sessionHandler;
        _SimulationHandler = fittingAPISimulationHandler;

        // Starts empty; entries appear only through GetCustomContent or
        // AddTroubleshootOptionsForSide.
        _TroubleShootOptionsPerSide = new Dictionary<EarSide, List<object>>();
        _ScreenLayout = screenLayout;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Keeps the base contents and appends one more entry, keyed to EarSide.Both, that holds the
    /// receiver warning layout in a horizontal items view without padding.
    /// </summary>
    protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
    {
        var interactionContentPerSides = await base.CreateUserIteractionContentsCollection();

        var interactionContentPerSide = PresentationFactory.CreateInteractionContentsPerSide();
        interactionContentPerSide.HasPadding = false;


        var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
        itemsViewModel.Orientation = ItemOrientation.Horizontal;
        AddInteractionContents(itemsViewModel);
        interactionContentPerSide[EarSide.Both] = itemsViewModel;

        interactionContentPerSides.Add(interactionContentPerSide);
        return interactionContentPerSides;
    }

    /// <summary>
    /// Make our own footer
    /// </summary>
    protected override void SetUpFooter()
    {
        // The base footer setup is not called, so removing the Back item is the only footer change
        // made here.
        ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
    }

    protected override async Task OnContinue()
    {
        ParameterCollection parameters = new ParameterCollection();

        // Each lookup returns the sides whose checked radio button carries that parameter, so one
        // side can appear under only one option while two sides can share one.
        var proceedSide = GetSideWhereSelectedOptionIs("ProceedSide");
        var replaceSide = GetSideWhereSelectedOptionIs("ReplaceInstrument");
        var simulateSide = GetSideWhereSelectedOptionIs("Simulate");
        var removeFittingSide = GetSideWhereSelectedOptionIs("RemoveFromFittingRequested");

        if (simulateSide != EarSide.None)
            parameters.Add("SimulateSide", simulateSide);

        if (replaceSide != EarSide.None)
            parameters.Add("ReplaceRequestedSide", replaceSide);

        if (proceedSide != EarSide.None)
            parameters.Add("ProceedSide", proceedSide);

        // Disconnecting first means HandleOneSideSimulation reads ConnectedSide after the
        // simulated side has gone offline; DisconnectSide does nothing when no side chose
        // Simulate.
        await DisconnectSide(simulateSide).ConfigureAwait(false);
        HandleOneSideSimulation(simulateSide);
        _ConnectionHandler.RejectCurrentRecieverData(simulateSide);

        if (replaceSide != EarSide.None)
        {
            // A side with an incompatible receiver has its receiver data rejected before it is
            // disconnected, as well as after.
            var receiverIncompatibleSide = GetMarieReceiverIncompatibleSide();
            if (receiverIncompatibleSide.ContainsSide(replaceSide))
                _ConnectionHandler.RejectCurrentRecieverData(replaceSide);

            await DisconnectSide(replaceSide).ConfigureAwait(false);
            _ConnectionHandler.RejectCurrentRecieverData(replaceSide);
        }

        if (removeFittingSide != EarSide.None)
        {
            parameters.Add("RemoveFromFittingRequested", true);
            // Fitting is removed for the chosen side before the action is raised, so the next
            // state already sees the side removed.
            await _SessionHandler.RemoveFittingForSideAsync(removeFittingSide, true, true, true).ConfigureAwait(false);
        }

        await Context.RaiseActionPerformed(parameters);
    }

    /// <summary>
    /// Base content comes first and the troubleshoot options follow it; the options are also
    /// recorded per side, so this must not run twice for one side while its entry exists.
    /// </summary>
    protected override List<object> GetCustomContent(EarSide side)
    {
        var customContent = base.GetCustomContent(side);

        var sideContent = GetTroubleshootOptions(side);
        _TroubleShootOptionsPerSide.Add(side, sideContent);
        customContent.AddRange(sideContent);

        return customContent;
    }

    protected override void SetConcernedSide()
    {
        base.SetConcernedSide();
        // Widens the base concerned side with any side whose receiver changed and any side with a
        // different receiver attached; the Remove option's visibility later checks whether this
        // combined side is a single side.
        ConcernedSide = ConcernedSide.GetCombinedSide(GetReceiverChangedSide())
                                     .GetCombinedSide(GetDifferentReceiverAttachedSide());
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Wraps the important-information layout in a bindable content control and adds it to the
    /// given items view; a null items view adds nothing.
    /// </summary>
    private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
    {
        if (itemsViewModel is not null)
        {
            var layoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.ImportantInformation);
            AddReceiverInteractionContent(layoutContentViewModel);

            var bindableContentControlViewModel =
                PresentationFactory.CreateBindableContentControlViewModel(layoutContentViewModel, true);

            itemsViewModel.AddContent(bindableContentControlViewModel);
        }
    }

    private void AddReceiverInteractionContent(ILayoutContentViewModel<IObjectItemsViewModel> layoutContentViewModel)
    {
        if (layoutContentViewModel != null)
        {
            // Sets the layout's title to the still-not-detected text and its thumbnail to the
            // warning state.
            layoutContentViewModel.Title.Text = GetString(RuntimeStrings.ReceiverStillNotDetected);
            layoutContentViewModel.Thumbnail.Content = ProgressStates.Warning;

            var receiverStateChange = PresentationFactory.CreateObjectItemsViewModel();
            receiverStateChange.Orientation = ItemOrientation.Horizontal;

            var receiverNotDetectedTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
            receiverNotDetectedTextViewModel.Text = GetString(RuntimeStrings.ReceiverNotDetectedMessage);
        }
    }

    private async Task DisconnectSide(EarSide side)
    {
        if (side == EarSide.None)
            return;

        // Device information is simulated afterwards so the side keeps data once it is offline.
        await _ConnectionHandler.DisconnectAsync(side).ConfigureAwait(false);
       
        _SimulationHandler.SimulateDeviceInformation(side);
    }

    /// <summary>
    /// Checks Left and Right separately and includes each side whose selected option equals the
    /// parameter; with nothing checked on either side the result stays EarSide.None.
    /// </summary>
    private EarSide GetSideWhereSelectedOptionIs(string parameter)
    {
        var side = EarSide.None;
        side.IncludeIf(() => GetSelectedOptionForSide(EarSide.Left) == parameter, EarSide.Left);
        side.IncludeIf(() => GetSelectedOptionForSide(EarSide.Right) == parameter, EarSide.Right);

        return side;
    }

    /// <summary>
    /// Yields the command parameter of the first checked radio button, which is null when no button
    /// is checked, and an empty string when the side has no option list. A null IsChecked counts as
    /// unchecked.
    /// </summary>
    private string GetSelectedOptionForSide(EarSide side)
    {
        var option = string.Empty;
        if (_TroubleShootOptionsPerSide.ContainsKey(side))
        {
            option = _TroubleShootOptionsPerSide[side].OfType<IBindableRadioButtonViewModel<ObjectName>>().FirstOrDefault(x => x.IsChecked.GetValueOrDefault())?.CommandParameter?.ToString();
        }

        return option;
    }

    private void HandleOneSideSimulation(EarSide simulateSide)
    {
        // In some cases there is a mismatch between the left and the right side AI
        // due to previous not acknowledged fitting. In case we are disconnecting
        // only one side and the connected side is different that an AI has to be set from
        // the session to the connected part
        if (_SessionHandler.IsBinaural &&
            _ConnectionHandler.ConnectedSide != EarSide.None &&
            simulateSide.IsMonaural())
        {
            _SessionHandler.SetActiveProductsStateForSessionMisMatch(simulateSide);
        }
    }

    /// <summary>
    /// Option order is redetect note, divider, Replace, Remove, Simulate, Proceed. All buttons
    /// share one command and the side's group name. Replace and Proceed exist only without an
    /// incompatible receiver on the side, and Simulate exists only if the session has an audiogram.
    /// </summary>
    private List<object> GetTroubleshootOptions(EarSide side)
    {
        var troubleshootOptions = new List<object>();
        var radioButtonCommand = new DelegateCommand<string>(OnTroubleShootOptionSelected);
        var groupName = GetGroupName(side);

        troubleshootOptions.Add(GetRedetectInfo());
        troubleshootOptions.Add(new ContentDivider());

        if (!AnyIncompatibleReceiverSide(side))
        {
            troubleshootOptions.Add(CreateRadioActionItem(radioButtonCommand, "ReplaceInstrument", RuntimeStrings.ReplaceInstrument, groupName, null));
        }
        var removeFittingItem = CreateRadioActionItem(radioButtonCommand, "RemoveFromFittingRequested", RuntimeStrings.RemoveFromFitting, groupName, null);
        // Remove is offered only in a binaural session when just one side is concerned.
        removeFittingItem.IsVisible = _SessionHandler.IsBinaural && ConcernedSide.IsMonaural();
        troubleshootOptions.Add(removeFittingItem);

        if (_SessionHandler.HasAnyAudiogram)
        {
            troubleshootOptions.Add(CreateRadioActionItem(radioButtonCommand, "Simulate", RuntimeStrings.SimulateInstrument, groupName, null));
        }

        if (!AnyIncompatibleReceiverSide(side))
        {
            var proceedItem = CreateRadioActionItem(radioButtonCommand, "ProceedSide", RuntimeStrings.ReDetectReceiver, groupName, null);
            // Proceed is both shown and preselected only when a different receiver is attached on
            // this side.
            proceedItem.IsChecked = proceedItem.IsVisible = IsDifferentReceiverAttached(side);
            troubleshootOptions.Add(proceedItem);
        }        

        return troubleshootOptions;
    }

    private void OnTroubleShootOptionSelected(string selectedOption)
    {
        _CurrentOption = selectedOption;
    }

    /// <summary>
    /// When the label id is the ReDetectReceiver id, the ProceedWithCurrentReceiver text is shown
    /// instead. Every button gets the concerned side and the last selected option.
    /// </summary>
    private IBindableRadioButtonViewModel<ObjectName> CreateRadioActionItem(ICommand command, string optionParameter, string nameStringId, string groupName, string automationId = "")
    {
        var name = nameStringId == "10560" ? GetString(RuntimeStrings.ProceedWithCurrentReceiver) : GetString(nameStringId);
        return PresentationFactory.CreateBindableRadioButtonViewModel(
            command,
            optionParameter,
            _CurrentOption,
            name,
            groupName,
            ConcernedSide,
            automationId: automationId);
    }

    /// <summary>
    /// Builds the information note shown above the options, with an information thumbnail.
    /// </summary>
    private IBindableContentControlViewModel<ILayoutViewModel> GetRedetectInfo()
    {
        var layout = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);

        layout.Title.Text = GetString(RuntimeStrings.MayAttachReceiverMessage);
        layout.Thumbnail.Content = ProgressStates.Information;
        var customProgressControl = PresentationFactory.CreateBindableContentControlViewModel(layout, true);
        return customProgressControl;
    }

    /// <summary>
    /// The first status change for a side without options creates them; later changes update the
    /// existing buttons. Afterwards, the other side's Remove option and the warning section are
    /// updated for every change.
    /// </summary>
    protected override void OnReceiverStatusChanged(EarSide side)
    {
        base.OnReceiverStatusChanged(side);

        if (!HasTroubleshootOptionsForSide(side))
        {
            AddTroubleshootOptionsForSide(side);
        }
        else
        {
            HandleTroubleshootOptionsAvailability(side);
        }

        HandleRemoveOptionAvailabilityForOtherSide(side);
        HandleVisibilityForWarningMessage(side);
    }

    private void HandleRemoveOptionAvailabilityForOtherSide(EarSide side)
    {
        // The opposite side's Remove option tracks whether the concerned side is now a single
        // side.
        var otherSide = side.ReturnOppositeSide();
        if (_TroubleShootOptionsPerSide.ContainsKey(otherSide))
        {
            var troubleShootOptionContent = _TroubleShootOptionsPerSide[otherSide];
            var item = troubleShootOptionContent.OfType<IBindableRadioButtonViewModel<ObjectName>>().FirstOrDefault(x => x.CommandParameter.ToString() == "RemoveFromFittingRequested");

            item.IsVisible = ConcernedSide.IsMonaural();
        }
    }

    private void HandleTroubleshootOptionsAvailability(EarSide side)
    {
        // Reattaching the same receiver removes this side's options from its receiver container
        // and drops the dictionary entry, so the next status change rebuilds them through
        // AddTroubleshootOptionsForSide.
        if (IsSameReceiverReattached(side))
        {
            if (ReceiverInfoPerSide?.ContainsKey(side) == true)
            {
                if (_TroubleShootOptionsPerSide?.ContainsKey(side) == true)
                {
                    var container = ReceiverInfoPerSide[side];
                    var contentList = _TroubleShootOptionsPerSide[side];
                    contentList?.ForEach(x => container?.RemoveContent(x));

                    _TroubleShootOptionsPerSide.Remove(side);
                    return;
                }
            }
        }

        var reDetectRadioButton = GetRadioActionItem(side, "ProceedSide");
        var simulateRadioButton = GetRadioActionItem(side, "Simulate");
        var replaceInstrumentRadioButton = GetRadioActionItem(side, "ReplaceInstrument");

        if (replaceInstrumentRadioButton != null)
        {
            // Replace, when present, is always shown and checked here.
            replaceInstrumentRadioButton.IsChecked = replaceInstrumentRadioButton.IsVisible = true;
        }

        if (reDetectRadioButton != null)
        {
            // This uses only this side's receiver, as at creation.
            reDetectRadioButton.IsChecked = reDetectRadioButton.IsVisible = IsDifferentReceiverAttached(side);
        }

        if (simulateRadioButton != null)
        {
            // Simulate is checked only when neither Proceed nor Replace is checked. For example,
            // with an incompatible receiver neither button exists, so Simulate is checked and
            // _CurrentOption becomes "Simulate". With a different receiver attached, Proceed is
            // checked and _CurrentOption becomes "ProceedSide".
            simulateRadioButton.IsChecked = !(reDetectRadioButton?.IsChecked ?? false) && !(replaceInstrumentRadioButton?.IsChecked ?? false);
        }
        _CurrentOption = reDetectRadioButton?.IsChecked ?? false ? "ProceedSide" : "Simulate";
    }

    /// <summary>
    /// Expects ReceiverInfoPerSide to already hold a container for the side; the new options are
    /// added to it and recorded for this side.
    /// </summary>
    private void AddTroubleshootOptionsForSide(EarSide side)
    {
        var contentForSide = ReceiverInfoPerSide[side];
        var troubleShootOptionContent = GetTroubleshootOptions(side);

        troubleShootOptionContent.ForEach(x => contentForSide.AddContent(x));
        _TroubleShootOptionsPerSide.Add(side, troubleShootOptionContent);
    }

    private bool HasTroubleshootOptionsForSide(EarSide side)
    {
        return _TroubleShootOptionsPerSide.ContainsKey(side);
    }

    /// <summary>
    /// Matches by string command parameter; returns null when the side has no options or no button
    /// carries that parameter.
    /// </summary>
    private IBindableRadioButtonViewModel<ObjectName> GetRadioActionItem(EarSide side, string parameter)
    {
        IBindableRadioButtonViewModel<ObjectName> radioActionItem = null;

        if (_TroubleShootOptionsPerSide.ContainsKey(side))
        {
            var troubleShootOptionContent = _TroubleShootOptionsPerSide[side];
            radioActionItem = troubleShootOptionContent.OfType<IBindableRadioButtonViewModel<ObjectName>>()
                                                       .FirstOrDefault(x => x.CommandParameter as string == parameter);
        }
        return radioActionItem;
    }

    private void HandleVisibilityForWarningMessage(EarSide side)
    {
        var section = GetWarningMessageSection();
        // The section is found and the visibility is computed on the calling thread; only the
        // assignment is posted to the UI dispatcher at Send priority, and nothing happens there if
        // no section was found.
        var visibility = !IsValidReceiverAttached(side);

        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, () =>
        {
            if (section != null)
                section.IsVisible = visibility;
        });
    }

    private ISectionItem GetWarningMessageSection()
    {
        ISectionItem section = null;

        // Takes the third lower-content section and only when at least three exist; otherwise the
        // result is null.
        if (_ScreenLayout.LowerContentLayout?.Sections?.Count >= 3)
            section = _ScreenLayout.LowerContentLayout.Sections[2];

        return section;
    }

    #endregion

    #region RuntimeStrings
    /// <summary>
    /// String resource ids passed to GetString for labels and messages.
    /// </summary>
    private class RuntimeStrings
    {
        public const string Continue = "4135";
        public const string RightInstrument = "7560";
        public const string LeftInstrument = "7561";
        public const string SN = "7632";
        public const string ReceiverStillNotDetected = "10493";
        public const string ReceiverNotDetectedMessage = "10386";
        public const string SimulateInstrument = "10561";
        public const string ReplaceInstrument = "10562";
        public const string RemoveFromFitting = "10563";
        public const string ReDetectReceiver = "10560";
        public const string LastDetectedReceiver = "10494";
        public const string ReceiverChanged = "10482";

        public const string ProceedWithCurrentReceiver = "10591";

        public const string MayAttachReceiverMessage = "10592";
    }
    #endregion
}
