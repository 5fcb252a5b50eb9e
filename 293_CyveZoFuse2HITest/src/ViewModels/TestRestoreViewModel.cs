/*
 * Lets the user pick a test program per side and starts it on the device, then restores device
 * settings on exit, cancel or application shutdown. InitializeAsync builds the footer and takes
 * the starting program names from the first test preference whose Value is not "None". It then
 * subscribes to the shutdown event and starts those programs when any name is set. Radio buttons
 * built for each concerned side call OnTestProgramSelected, which updates that side's stored name
 * and starts programs again with both current names. Back removes the test programs and raises an
 * action whose parameters carry a Back entry.
 */
namespace CyveZo.Fuse2.HITest.ViewModels
{
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
    using CyveZo.Fuse2.StatemachinePresentation;
    using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Theme;
    using CyveZo.XPlatform.Common;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using CyveZo.Fuse2.UICommon;
    using Prism.Commands;
    using Prism.Events;
    using System.Linq;
    using Preference = DRANOZA.Fitting.Preferences.Preference;

    /// <summary>
    /// Represents the TestRestore Screen.
    /// </summary>
    public class TestRestoreViewModel : HITestBaseViewModel, ITestRestoreViewModel
    {
        #region Fields

        /// <summary>
        /// Reads test preferences and program indexes, starts and removes test programs, and
        /// restores settings for the concerned sides.
        /// </summary>
        private readonly IFittingAPITestDeviceHandler _TestDeviceHandler;
        /// <summary>
        /// Used only to subscribe OnShutdownEvent to ShuttingDownEvent and to unsubscribe it on
        /// disposal.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        private ILayoutViewModel _LeftContentProgress;
        private ILayoutViewModel _RightContentProgress;
        /// <summary>
        /// These hold the preference Ids last chosen per side. Both are always passed together to
        /// StartProgramAsync, and an empty string means no program is named for that side.
        /// </summary>
        private string _CurrentLeftProgramName;
        private string _CurrentRightProgramName;
        private int _FittingRightProgramIndex;
        private int _FittingLeftProgramIndex;

        #endregion

        #region Properties

        protected IDictionary<EarSide, CyveZo.Fuse3.DomainSupport.Interfaces.IProduct> SessionProducts { get; private set; }

        #endregion

        #region Constructors

        public TestRestoreViewModel(
            IStringServiceManager stringService, 
            ICyveZoDialogService cyvezoDialogService, 
            IStateMachineScreenLayout screenLayout, 
            IInstrumentSideContentProvider sideContentProvider, 
            IFittingAPITestDeviceHandler testDeviceHandler, 
            IStatemachinePresentationFactory presentationFactory,
            IEventAggregator eventAggregator) 
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, true)
        {
            _TestDeviceHandler = testDeviceHandler;
            _EventAggregator = eventAggregator;
        }

        #endregion

        #region Methods

        public override async Task InitializeAsync()
        {
            // Base initialization runs first. The footer and starting names are then set, so the
            // names exist before the initial start below.
            await base.InitializeAsync();

            SetUpFooter();
            SetCurrentProgramIndexes();

            // Subscribed for application shutdown
            _EventAggregator.GetEvent<ShuttingDownEvent>().Subscribe(OnShutdownEvent);

            // Programs start if at least one side has a name. For example, left "" and right "P1"
            // still starts, passing ConcernedSide and both names. Only with both empty is no start
            // made.
            if (!string.IsNullOrEmpty(_CurrentLeftProgramName) ||
                !string.IsNullOrEmpty(_CurrentRightProgramName))
            {
                await _TestDeviceHandler.StartProgramAsync(ConcernedSide, _CurrentLeftProgramName, _CurrentRightProgramName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing with the same method detaches the handler, so OnShutdownEvent is not
            // called for a disposed view model. This runs whatever the disposing flag is.
            _EventAggregator.GetEvent<ShuttingDownEvent>().Unsubscribe(OnShutdownEvent);
            base.Dispose(disposing);
        }


        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // A null container leaves nothing added. Right is handled before left, and each
            // concerned side gets its own vertical list holding the program selector built by
            // AddInteractionContents.
            if (interactionContentsPerSide != null)
            {
                if (ConcernedSide.ContainsSide(EarSide.Right))
                {
                    IObjectItemsViewModel rightEarContent = PresentationFactory.CreateObjectItemsViewModel();
                    rightEarContent.Orientation = ItemOrientation.Vertical;
                    AddInteractionContents(EarSide.Right, rightEarContent);
                    interactionContentsPerSide.Add(EarSide.Right, rightEarContent);
                }

                if (ConcernedSide.ContainsSide(EarSide.Left))
                {

                    IObjectItemsViewModel leftEarContent = PresentationFactory.CreateObjectItemsViewModel();
                    leftEarContent.Orientation = ItemOrientation.Vertical;
                    AddInteractionContents(EarSide.Left, leftEarContent);
                    interactionContentsPerSide.Add(EarSide.Left, leftEarContent);
                }
            }
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> interactionContents = await base.CreateUserIteractionContentsCollection();
            
            // Information content
            var interactionContentPerSide = PresentationFactory.CreateInteractionContentsPerSide();
            IObjectItemsViewModel informationContent = PresentationFactory.CreateObjectItemsViewModel();
            AddInformationContents(informationContent);
            interactionContentPerSide.Add(EarSide.Both, informationContent);

            interactionContentPerSide.HasPadding = false;
            interactionContents.Add(interactionContentPerSide);

            return interactionContents;
        }

        protected override string GetNavigationItemID()
        {
            return "HITestTestDevice";
        }

        private void OnShutdownEvent(ShutDownRequest request)
        {
            // The request argument is not inspected. Any shutdown restores settings for the
            // concerned sides through Await on the handler's task.
            _TestDeviceHandler.RestoreSettingsAsync(ConcernedSide).Await();
        }

        /// <summary>
        /// Stores the current program indexes and the first test program of each side.
        /// </summary>
        private void SetCurrentProgramIndexes()
        {
            _FittingRightProgramIndex = _TestDeviceHandler.GetCurrentProgramIndex(EarSide.Right);
            _FittingLeftProgramIndex = _TestDeviceHandler.GetCurrentProgramIndex(EarSide.Left);

            // Only the first selectable test preference per side is taken as the initial program, by
            // its Id; a null list or no such entries leaves the name empty.
            Preference preference = _TestDeviceHandler.GetTestPreferences(EarSide.Right)?.FirstOrDefault(p => p.Value != "None");
            // For example, with Values "None", "A", "B" the Right name becomes the Id of the "A"
            // entry. AddInteractionContents filters the same way and checks its first option, so
            // the program started at initialization matches the radio shown as selected.
            _CurrentRightProgramName = preference?.GetPreferenceValue().Id ?? string.Empty;

            preference = _TestDeviceHandler.GetTestPreferences(EarSide.Left)?.FirstOrDefault(p => p.Value != "None");
            _CurrentLeftProgramName = preference?.GetPreferenceValue().Id ?? string.Empty;
        }

        private void AddInteractionContents(EarSide side,  IObjectItemsViewModel itemsViewModel )
        {
            var programContentViewModel =
                PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
            
            programContentViewModel.Content.Title.Text = GetString("Select Test Program:");
            programContentViewModel.Content.Thumbnail.Content = ProgressStates.None;

            // One command serves every option of the side, and each option carries its own Side
            // and program Id to OnTestProgramSelected.
            ICommand programChangedCommand = new DelegateCommand<ProgramSelectionOption>(OnTestProgramSelected);

            // The group name is per side, so radios within a side are mutually exclusive while
            // left and right stay independent.
            string groupName = GetGroupName(side);
            // Only entries whose Value is not "None" become options, and a null preference list
            // stays null instead of throwing.
            var preferences = _TestDeviceHandler.GetTestPreferences(side)?.Where( p => p.Value != "None" ).ToList();

            // With a null or empty list, only the titled layout without options is added to the
            // side.
            if (preferences?.Count > 0)
            {
                // This placeholder is replaced on the first iteration before any radio item
                // receives it.
                var defaultSelection = new ProgramSelectionOption();

                for (int i = 0; i < preferences.Count; i++)
                {
                    var preferenceValue = preferences[i].GetPreferenceValue();
                    var option = new ProgramSelectionOption {Side = side, ProgramName = preferenceValue.Id};

                    if (i == 0)
                    {
                        // The first option will be set to default
                        defaultSelection = new ProgramSelectionOption { Side = side, ProgramName = preferenceValue.Id };

                        // The first item gets a default equal to its own option and is marked
                        // checked. Later items receive the same default, and
                        // ProgramSelectionOption.Equals compares it by side and name.
                        var firstOptionViewModel = PresentationFactory.CreateRadioActionItem(programChangedCommand, option, defaultSelection, GetString(preferenceValue.Name), groupName, side);
                        firstOptionViewModel.Content.IsChecked = true;
                        programContentViewModel.Content.AddItem(firstOptionViewModel);
                    }
                    else
                    {
                        programContentViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(programChangedCommand, option, defaultSelection, GetString(preferenceValue.Name), groupName, side));
                    }
                }
            }

            itemsViewModel.AddContent(programContentViewModel);
        }

        private void AddInformationContents(IObjectItemsViewModel interactionContent)
        {
            // The instruction block sits in its own vertical list, which is nested inside the
            // given container.
            IObjectItemsViewModel informationContentView = PresentationFactory.CreateObjectItemsViewModel();
            informationContentView.Orientation = ItemOrientation.Vertical;
            informationContentView.AddContent(CreateTestingInstructions());
            interactionContent.AddContent(informationContentView);
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> CreateTestingInstructions()
        {
            var instructionLayout = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
            instructionLayout.Title.Text = $"Selecting a test program will automatically start the program on the device(s)";
            instructionLayout.Thumbnail.Content = ProgressStates.None;

            var bindableInstruction = PresentationFactory.CreateBindableContentControlViewModel(instructionLayout, true);

            return bindableInstruction;
        }

        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel rightEarContent = PresentationFactory.CreateObjectItemsViewModel();
            rightEarContent.Orientation = ItemOrientation.Vertical;

            var programTestingContentsLayout =
                PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
            programTestingContentsLayout.Content.Title.Text = GetString("Select Test Program:");

            ICommand programChangedCommand = new DelegateCommand<ProgramSelectionOption>(OnTestProgramSelected);

            string groupName = GetGroupName(side);
            var preferences = _TestDeviceHandler.GetTestPreferences(side).Where( p => p.Value != "None" ).ToList();

            if (preferences?.Count > 0)
            {
                var defaultSelection = new ProgramSelectionOption { Side = side, ProgramName = preferences[0].Value};

                // Store the default program for later restoration
                if (side == EarSide.Right)
                {
                    _CurrentRightProgramName = defaultSelection.ProgramName;
                }
                else if (side == EarSide.Left)
                {
                    _CurrentLeftProgramName = defaultSelection.ProgramName;
                }

                foreach (var preference in preferences)
                {
                    var preferenceValue = preference.GetPreferenceValue();
                    var option = new ProgramSelectionOption { Side = side, ProgramName = preferenceValue.Id };
                    programTestingContentsLayout.Content.AddItem(PresentationFactory.CreateRadioActionItem(programChangedCommand, option, defaultSelection, GetString(preferenceValue.Name), groupName, side));
                }
            }

            rightEarContent.AddContent(programTestingContentsLayout);
            interactionContentsPerSide.Add(side, rightEarContent);
        }

        private string GetGroupName(EarSide side)
        {
            // The runtime type name is used, e.g. "TestRestoreViewModel:Right", so a derived
            // screen gets group names of its own.
            return $"{GetType().Name}:{side}";
        }

        private void OnTestProgramSelected(ProgramSelectionOption option)
        {
            var newOption = (ProgramSelectionOption) option;
            // Only the chosen side's name is replaced, and the other keeps its last value. For
            // example, picking right "B" while left holds "A" starts side Right with ("A", "B").
            if (newOption.Side == EarSide.Right)
            {
                // store off the program that was previously playing before restoration
                _CurrentRightProgramName = newOption.ProgramName;
            }
            else if (newOption.Side == EarSide.Left)
            {
                // store off the program that was previously playing before restoration
                _CurrentLeftProgramName = newOption.ProgramName;
            }

            // A Side other than Left or Right leaves both names unchanged but still starts
            // programs with them.
            _TestDeviceHandler.StartProgramAsync(newOption.Side, _CurrentLeftProgramName, _CurrentRightProgramName).Await();
        }

        private ILayoutViewModel CreateAndCacheLayoutViewModel(EarSide side)
        {
            var layout = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
            if (side == EarSide.Left)
            {
                _LeftContentProgress = layout;
            }

            if (side == EarSide.Right)
            {
                _RightContentProgress = layout;
            }

            return layout;
        }

        private void SetUpFooter()
        {
            // Existing footer items are removed first, so only the Back and Exit buttons built
            // here remain.
            ScreenLayout.FooterViewModel.RemoveAll();

            // DelegateCommand takes a synchronous action, so each handler's task is run through
            // Await. Exit is added as the primary footer button.
            IBindableUIElementViewModel backButtonViewModel = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnBack().Await()), GetString(RuntimeStrings.Back), null, RuntimeStrings.Back);
            ScreenLayout.FooterViewModel.AddFooterItem(backButtonViewModel);
            IBindableUIElementViewModel exitButtonViewModel = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnExit().Await()), GetString(RuntimeStrings.Exit), null, RuntimeStrings.Exit, "", FooterButtonType.Primary);
            ScreenLayout.FooterViewModel.AddFooterItem(exitButtonViewModel, false);
        }

        private Task OnBack()
        {
            // Test programs are removed without restoring settings, unlike exit and cancel. The
            // raised Back parameter leaves the choice of the next step to the state handling the
            // action.
            _TestDeviceHandler.RemoveTestPrograms(ConcernedSide);
            return Context.RaiseActionPerformed(new StateMachineCore.ParameterCollection { { "Back", true } });
        }

        protected override async Task OnCancel()
        {
            // Settings are restored before the base cancel handling runs.
            await _TestDeviceHandler.RestoreSettingsAsync(ConcernedSide);
            await base.OnCancel();
        }

        protected override async Task OnExit()
        {
            // Restores settings and then asks the context to terminate directly; unlike OnCancel,
            // no base handler is called.
            await _TestDeviceHandler.RestoreSettingsAsync(ConcernedSide);

            await Context.RequestTermination();
        }

        private void SetContentProgress(EarSide side, string title, ProgressStates progress)
        {
            if (side == EarSide.Both)
            {
                SetContentProgress(EarSide.Left, title, progress);
                SetContentProgress(EarSide.Right, title, progress);
            }
            else
            {
                if (side.ContainsSide(EarSide.Left))
                {
                    _LeftContentProgress.Title.Text = GetString(title);
                    _LeftContentProgress.Thumbnail.Content = progress;
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    _RightContentProgress.Title.Text = GetString(title);
                    _RightContentProgress.Thumbnail.Content = progress;
                }
            }
        }

        #endregion

        /// <summary>
        /// Keys passed to GetString for footer captions; Back and Exit are also passed to
        /// CreateFooterItem as the items' identifiers.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Back = "7617";
            public const string Exit = "2937";
            public const string Cancel = "8305";
            public const string Restore = "6755";
            public const string Connected = "8406";
        }
    }

    /// <summary>
    /// Equals compares Side and ProgramName, so two separately created options for the same side
    /// and program are equal, as with the first radio option and its default selection.
    /// </summary>
    public class ProgramSelectionOption
    {
        public EarSide Side { get; set; }

        public string ProgramName { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ProgramSelectionOption;
            return other != null && Side == other.Side && ProgramName == other.ProgramName;
        }
    }
}
