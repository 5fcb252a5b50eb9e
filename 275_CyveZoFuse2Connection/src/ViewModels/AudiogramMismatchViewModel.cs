/*
 * Lets the user resolve, per concerned ear, whether fitting continues with the session audiogram
 * or with the audiogram read from the instrument. When the session handler reads on connect and
 * the session has no audiogram for every concerned ear, initialization starts choosing the
 * instrument audiograms and raises the action at once. Otherwise each concerned ear gets a radio
 * group whose command lambdas record the chosen option in per-side fields, plus a combo box of
 * audiogram history when more than one audiogram exists. Picking a history entry makes it the
 * session audiogram and redraws that ear's chart. On continue, each recorded option is applied
 * through the session handler and merged into one parameter collection raised to the context.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.StatemachinePresentation;
using System.Windows;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.UICommon;
using Prism.Commands;
using System.ComponentModel;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.Connection.Extensions;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class AudiogramMismatchViewModel : ConnectionBaseViewModel, IAudiogramMismatchViewModel
    {
        /// <summary>
        /// String ids resolved through GetString for the header, radio labels and ear names; they
        /// are ids, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "7695";
            public const string UseSession = "7696";
            public const string UseInstrument = "7697";
            public const string NoAudiogram = "9771";
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
            public const string AudiogramHistory = "11396";
        }

        /// <summary>
        /// Optional factory for the combo box item template selector; when unset,
        /// InitializeAudiograms puts a null selector in the combo box tag.
        /// </summary>
        public Func<object> AudiogramItemTemplateSelectorFunction { get; set; }
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPIDeviceReadHandler _ReadHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IAudiogramInfoProvider _AudiogramInforProvider;
        private readonly IDualChartSideContentProvider _DualChartSideContentProvider;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IComponentFactory _ComponentFactory;
        private IBindableFactory _BindableFactory;
        /// <summary>
        /// Kept per ear by InitializeComboBoxViewModel so OnAudiogramItemChanged can read that
        /// ear's current selection.
        /// </summary>
        private IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>> _LeftComboboxCollection;
        private IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>> _RightComboboxCollection;
        /// <summary>
        /// A single field shared by both ears: the last history entry chosen on either side, reused
        /// as the initial selection when a combo box is filled.
        /// </summary>
        private IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel> _SelectedAudiogramContentControl;
        /// <summary>
        /// Starts from the "UseSessionSide" context parameter and is extended by
        /// HandleUseSessionAudiogram; GetIgnoreFittingRulesSide compares against it.
        /// </summary>
        private EarSide _UseSessionSide;
        /// <summary>
        /// The "audiogram history" radio for each ear, stored by GetRadioWithTimestamp so opening
        /// that ear's drop-down can check it.
        /// </summary>
        private IActionItemViewModel<IBindableRadioButtonViewModel<ObjectName>> _RightSessionRadioActionItemViewModel;
        private IActionItemViewModel<IBindableRadioButtonViewModel<ObjectName>> _LeftSessionRadioActionItemViewModel;
        /// <summary>
        /// The option string ("UseSessionAudiogram" or "UseInstrumentAudiogram") last recorded for
        /// each ear; OnContinue ignores a side whose value is null or empty.
        /// </summary>
        private string _LeftCurrentOption;
        private string _RightCurrentOption;

        public AudiogramMismatchViewModel(IStringServiceManager stringService,
                                          ICyveZoDialogService cyvezoDialogService,
                                          IStateMachineScreenLayout screenLayout,
                                          IDualChartSideContentProvider sideContentProvider,
                                          ISystemStateService systemStateService,
                                          IStatemachinePresentationFactory statemachinePresentationFactory,
                                          IFittingAPISessionPropertiesHandler sessionProperties,
                                          IFittingAPIProgramsHandler programsHandler,
                                          IAudiogramInfoProvider audiogramInfoProvider,
                                          IFittingAPIDeviceReadHandler readHandler,
                                          IBindableFactory bindableFactory,
                                          IPresentationFactory presentationFactory,
                                          IComponentFactory componentFactory,
                                          IFittingAPIConnectionValidation connectionValidator) :
            base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, statemachinePresentationFactory, systemStateService)
        {
            _DualChartSideContentProvider = sideContentProvider;
            _SessionHandler = sessionProperties;
            _ProgramsHandler = programsHandler;
            _ReadHandler = readHandler;
            _PresentationFactory = presentationFactory;
            _ComponentFactory = componentFactory;
            _ConnectionValidator = connectionValidator;
            _BindableFactory = bindableFactory;
            _AudiogramInforProvider = audiogramInfoProvider;
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Both chart predicates use IsConcernedSide, so audiogram and instrument curves are
            // only added for ears this screen is about.
            _DualChartSideContentProvider.ShouldAddAudiogramCurvesForSide = IsConcernedSide;
            _DualChartSideContentProvider.ShouldAddInstrumentAudiogramCurvesForSide = IsConcernedSide;

            // Zero stands for no ear; the result for each concerned ear is passed to Include here,
            // and the action is raised only when this value equals ConcernedSide.
            EarSide useInstrumentAudiogramSide = 0;

            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                useInstrumentAudiogramSide.Include(ShouldUseInstrumentAudiogram(EarSide.Left));
            }

            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                useInstrumentAudiogramSide.Include(ShouldUseInstrumentAudiogram(EarSide.Right));
            }

            if (ConcernedSide == useInstrumentAudiogramSide)
            {
                // Skips the choice entirely: the context is told to continue with the instrument
                // audiogram without the user interacting.
                await Context.RaiseActionPerformed(new ParameterCollection() { { "UseInstrumentAudiogram", true } });
            }
        }

        /// <summary>
        /// Returns the side when the session handler reads on connect and has no audiogram for that
        /// side (queried with true), after starting ChooseDeviceAudiogramAsync, which is not
        /// awaited; otherwise returns zero. Example: ReadOnConnect true and no left session
        /// audiogram gives Left; an existing left audiogram gives zero.
        /// </summary>
        private EarSide ShouldUseInstrumentAudiogram(EarSide side)
        {
            EarSide useSideInstrumentAudiogram = 0;
            if (_SessionHandler.ReadOnConnect && !_SessionHandler.HasAudiogramForSide(side, true))
            {
                var shouldUseDeviceTargetRule = ShouldUseDeviceTargetRule();
                _SessionHandler.ChooseDeviceAudiogramAsync(side, shouldUseDeviceTargetRule);
                useSideInstrumentAudiogram = side;
            }
            return useSideInstrumentAudiogram;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Title);
        }

        /// <summary>
        /// After the base parameters are loaded, reads which ears the workflow already marked for
        /// using the session audiogram.
        /// </summary>
        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            _UseSessionSide = Context.Parameters["UseSessionSide"].GetValueAs<EarSide>();
        }

        protected override string GetConcernedSideParameter()
        {
            return "AudiogramMismatchSide";
        }

        /// <summary>
        /// Returning false reports that this screen offers no exit; the user has to pick an option
        /// and continue.
        /// </summary>
        protected override bool CanExit()
        {
            return false;
        }

        /// <summary>
        /// Builds one vertical items view model per concerned ear and registers it under that ear;
        /// a null container leaves the method without adding anything. The per-ear lambda writes
        /// the chosen option into the matching field and returns it, so the same lambda both
        /// records defaults and handles radio clicks.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide is not null)
            {
                if (ConcernedSide.ContainsSide(EarSide.Left))
                {
                    var leftItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                    leftItemsViewModel.Orientation = ItemOrientation.BottomToTop;
                    Func<string, string> leftSideOptionAction = (string option) =>
                    {
                        _LeftCurrentOption = option;
                        return option;
                    };

                    AddInteractionContents(EarSide.Left, leftSideOptionAction, leftItemsViewModel);

                    interactionContentsPerSide.Add(EarSide.Left, leftItemsViewModel);
                }
                if (ConcernedSide.ContainsSide(EarSide.Right))
                {
                    var rightItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                    rightItemsViewModel.Orientation = ItemOrientation.BottomToTop;

                    Func<string, string> rightSideOptionAction = (string option) =>
                    {
                        _RightCurrentOption = option;
                        return option;
                    };

                    AddInteractionContents(EarSide.Right, rightSideOptionAction, rightItemsViewModel);

                    interactionContentsPerSide.Add(EarSide.Right, rightItemsViewModel);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Left is processed before right, so its parameters are added to the collection first;
        /// option strings other than the two known ones are skipped by the switch and add nothing.
        /// </summary>
        protected override async Task OnContinue()
        {
            Dictionary<EarSide, string> contentObjectPerSide = new Dictionary<EarSide, string>();

            if (!string.IsNullOrEmpty(_LeftCurrentOption))
            {
                contentObjectPerSide.Add(EarSide.Left, _LeftCurrentOption);

                CyveZoLogger.Instance.Log("Workflow:: Continue with Left: " + _LeftCurrentOption + " option selected on audiogram mismatch screen", Category.Info);
            }

            if (!string.IsNullOrEmpty(_RightCurrentOption))
            {
                contentObjectPerSide.Add(EarSide.Right, _RightCurrentOption);

                CyveZoLogger.Instance.Log("Workflow:: Continue with Right: " + _RightCurrentOption + " option selected on audiogram mismatch screen", Category.Info);
            }

            var parameterCollection = new ParameterCollection();

            foreach (var item in contentObjectPerSide)
            {
                var option = item.Value;
                var side = item.Key;
                switch (option)
                {
                    case "UseSessionAudiogram":

                        await HandleUseSessionAudiogram(parameterCollection, side);

                        break;

                    case "UseInstrumentAudiogram":

                        await HandleUseInstrumentAudiogram(parameterCollection, side);

                        break;
                }
            }

            // One action carries the merged flags for both ears, e.g. Left session and Right
            // instrument yield "UseSessionAudiogram" = Left and "UseInstrumentAudiogram" = Right.
            await Context.RaiseActionPerformed(parameterCollection);
        }

        /// <summary>
        /// Marks the side as session-based, picks the session audiogram with the
        /// ignore-fitting-rules side from GetIgnoreFittingRulesSide, then merges the side into any
        /// "UseSessionAudiogram" value already in the collection (null reads as zero).
        /// </summary>
        private async Task HandleUseSessionAudiogram(ParameterCollection parameterCollection, EarSide side)
        {
            _UseSessionSide.Include(side);

            var ignoreParametersSide = GetIgnoreFittingRulesSide(side);
            await _SessionHandler.ChooseSessionAudiogramAsync(side, ignoreParametersSide);

            // Reading the existing value first lets a second ear add to the flags instead of
            // starting again from zero.
            var useSessionAudiogram = parameterCollection["UseSessionAudiogram"]?.GetValueAs<EarSide>() ?? 0;
            useSessionAudiogram.Include(side);
            parameterCollection.Add("UseSessionAudiogram", useSessionAudiogram);
        }

        /// <summary>
        /// Chooses the device audiogram for the side, using the device target rule when
        /// ShouldUseDeviceTargetRule says so, and merges the side into the "UseInstrumentAudiogram"
        /// flags in the same way the session handler does.
        /// </summary>
        private async Task HandleUseInstrumentAudiogram(ParameterCollection parameterCollection, EarSide side)
        {
            bool shouldUseDeviceTargetRule = ShouldUseDeviceTargetRule();
            await _SessionHandler.ChooseDeviceAudiogramAsync(side, shouldUseDeviceTargetRule);

            var useInstrumentAudiogram = parameterCollection["UseInstrumentAudiogram"]?.GetValueAs<EarSide>() ?? 0;
            useInstrumentAudiogram.Include(side);
            parameterCollection.Add("UseInstrumentAudiogram", useInstrumentAudiogram);
        }

        /// <summary>
        /// True when the "ReadSide" context parameter and ConcernedSide share an ear. Example:
        /// ReadSide Left with ConcernedSide Left and Right gives true; ReadSide Right with
        /// ConcernedSide Left gives false; either being None gives false.
        /// </summary>
        private bool ShouldUseDeviceTargetRule()
        {
            bool ignoreRightEarRule = false;
            EarSide readSide = Context.Parameters["ReadSide"].GetValueAs<EarSide>();

            if (ConcernedSide != EarSide.None && readSide != EarSide.None)
            {
                if (readSide.ContainsSide(EarSide.Right) && ConcernedSide.ContainsSide(EarSide.Right))
                {
                    return true;
                }
                if (readSide.ContainsSide(EarSide.Left) && ConcernedSide.ContainsSide(EarSide.Left))
                {
                    return true;
                }
            }
            return ignoreRightEarRule;
        }

        /// <summary>
        /// Builds one ear's block: a warning-titled top area holding a session radio (or history
        /// radio plus combo box) and an instrument radio, all in one group. The default option is
        /// recorded here through sideOptionAction before any click.
        /// </summary>
        private void AddInteractionContents(EarSide side,
                                            Func<string, string> sideOptionAction,
                                            IObjectItemsViewModel itemsViewModel)
        {
            var topContentControl = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel();
            topContentControl.Content.Title.Text = GetString(RuntimeStrings.Title);
            topContentControl.Content.Thumbnail.Content = ProgressStates.Warning;

            // Radio clicks pass their option parameter string to the side's lambda, which stores
            // it as that ear's current option.
            var command = new DelegateCommand<string>((p) => sideOptionAction(p));

            var groupName = GetGroupName(side);

            var hasSessionAudiogram = _ConnectionValidator.HasSessionAudiogram(side);

            // Defaults to the session audiogram when one exists for the side, otherwise to the
            // instrument audiogram.
            var currentSideOption = sideOptionAction(hasSessionAudiogram ? "UseSessionAudiogram" : "UseInstrumentAudiogram");

            var bottomOptionItems = PresentationFactory.CreateObjectItemsViewModel();
            bottomOptionItems.Orientation = ItemOrientation.RightToLeft;

            var bottomContentControl = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel();
            itemsViewModel.Orientation = ItemOrientation.BottomToTop;

            var audiograms = side.GetAudiogramHistory(_SessionHandler);
            // With no history, the method returns before adding anything to itemsViewModel, so the
            // ear shows no block, though its default option is already recorded.
            if(audiograms is null)
            {
                return;
            }

            // More than one audiogram shows the history radio next to a combo box; with zero or
            // one, a plain session radio with the session time is shown instead.
            if (audiograms.Count > 1)
            {    
                bottomContentControl.Content.AddItem(InitializeAudiograms(audiograms, side));
                bottomOptionItems.AddContent(GetRadioWithLegendActionItem(side, command, currentSideOption, "UseSessionAudiogram", RuntimeStrings.AudiogramHistory, groupName, hasSessionAudiogram, null, "─── "));
                bottomOptionItems.AddContent(bottomContentControl);
                topContentControl.Content.AddItem(bottomOptionItems);
            }
            else
            {
                // The session radio is enabled only when a session audiogram exists; the solid
                // legend marks the session curve.
                topContentControl.Content.AddItem(GetRadioWithLegendActionItem(side, command, currentSideOption, "UseSessionAudiogram", RuntimeStrings.UseSession, groupName, hasSessionAudiogram, GetSessionTime(side), "─── "));
            }

            // The instrument radio is always enabled; the dashed legend marks the instrument
            // curve.
            topContentControl.Content.AddItem(GetRadioWithLegendActionItem(side, command, currentSideOption, "UseInstrumentAudiogram", RuntimeStrings.UseInstrument, groupName, true, GetInstrumentTime(side), "- - - "));

            itemsViewModel.AddContent(topContentControl);
        }

        /// <summary>
        /// Wraps the history combo box in an action item; both the selection and drop-down commands
        /// receive the ear as their command parameter, so the handlers know which ear's controls to
        /// use.
        /// </summary>
        private IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>>> InitializeAudiograms(IEnumerable<IAudiogram> audiograms, EarSide side)
        {
            var audiogramItemTemplateSelectorFunction = AudiogramItemTemplateSelectorFunction is not null ? AudiogramItemTemplateSelectorFunction() : null;

            var comboboxTag = new ComboBoxTag { ItemTemplateSelector = audiogramItemTemplateSelectorFunction };

            var comboboxViewModel = PresentationFactory.CreateAudiogramsComboBoxActionItem();
            comboboxViewModel.Content.Tag = comboboxTag;

            var selectedAudiogramContentControl = InitializeComboBoxViewModel(comboboxViewModel.Content, audiograms, side);

            // The command parameter is the side set on the next line; the returned Task is waited
            // on through Await.
            comboboxViewModel.Content.SelectionChangedCommand = new DelegateCommand<EarSide?>((side) => OnAudiogramItemChanged(side).Await());
            comboboxViewModel.Content.SelectionChangedCommandParameter = side;

            comboboxViewModel.Content.DropDownOpenedCommand = new DelegateCommand<EarSide?>((p) => OnDropDownOpened(p));
            comboboxViewModel.Content.DropDownOpenedCommandParameter = side;

            return comboboxViewModel;
        }

        /// <summary>
        /// Opening a monaural ear's drop-down checks that ear's history radio, if it was created,
        /// so browsing history selects the session option for that ear.
        /// </summary>
        private void OnDropDownOpened(EarSide? side)
        {
            if (side.HasValue)
            {
                if (side.Value.IsMonaural())
                {
                    if (side == EarSide.Left)
                    {
                        if (_LeftSessionRadioActionItemViewModel?.Content != null)
                        {
                            _LeftSessionRadioActionItemViewModel.Content.IsChecked = true;
                        }
                    }
                    if (side == EarSide.Right)
                    {
                        if (_RightSessionRadioActionItemViewModel?.Content != null)
                        {
                            _RightSessionRadioActionItemViewModel.Content.IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the combo box with one item per non-null audiogram, labelled by its creation time,
        /// selects an item, hides the box when empty, stores it per ear and returns the selected
        /// item (null when there are no items).
        /// </summary>
        private IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel> InitializeComboBoxViewModel(IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>> collection,
                                                                                                              IEnumerable<IAudiogram> audiograms,
                                                                                                              EarSide side)
        {
            var audiogramsItemCollection = new ObservableCollection<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>>();

            foreach (var audiogram in audiograms)
            {
                if (audiogram is not null)
                {
                    var contentControl = _BindableFactory.CreateBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>();

                    contentControl.Content = new AudiogramsComboBoxItemViewModel(audiogram);

                    // The label uses DateTimeOffset.DateTime, which is the clock time without its
                    // offset, formatted with the current culture.
                    var creationTime = (DateTimeOffset)audiogram.CreationDate;
                    contentControl.DisplayContent = new ObjectName(-1, creationTime.DateTime.ToString());

                    audiogramsItemCollection.Add(contentControl);
                }
            }

            collection.ItemsSource = audiogramsItemCollection;
            // The previously chosen history entry wins over the first item, even if it came from
            // the other ear's combo box.
            collection.SelectedItem = _SelectedAudiogramContentControl ?? collection.ItemsSource.FirstOrDefault();

            if (collection.SelectedItem != null)
            {
                collection.SelectedItem.IsEnabled = true;
            }

            // An empty history leaves the combo box hidden.
            collection.IsVisible = collection.ItemsSource.Any();

            if (side == EarSide.Left)
            {
                _LeftComboboxCollection = collection;
            }
            else if (side == EarSide.Right)
            {
                _RightComboboxCollection = collection;
            }

            return collection.SelectedItem;
        }

        /// <summary>
        /// For a monaural side, takes that ear's selected combo item (Left uses the left
        /// collection, any other monaural side the right), makes its audiogram the session
        /// audiogram and remembers the item. The chart is then redrawn for the audiogram's own
        /// Side, only when the provider is an AudiogramChartSideContentProvider.
        /// </summary>
        private Task OnAudiogramItemChanged(EarSide? side)
        {
            if (side.HasValue)
            {
                if (side.Value.IsMonaural())
                {
                    var contentControl = side == EarSide.Left ? _LeftComboboxCollection.SelectedItem : _RightComboboxCollection.SelectedItem;

                    var selectedAudiogram = contentControl.Content.Audiogram;
                    if (selectedAudiogram is not null)
                    {
                        _SelectedAudiogramContentControl = contentControl;
                        _SessionHandler.SetSessionAudiogram(selectedAudiogram);

                        var chartViewModel = _DualChartSideContentProvider.GetSideChartViewModel(selectedAudiogram.Side);

                        return (_DualChartSideContentProvider as AudiogramChartSideContentProvider)?.UpdateAudiogramCurvesForChart(chartViewModel, selectedAudiogram);
                    }
                }
            }

            return Task.CompletedTask;
        }

        private ObjectName GetInstrumentTime(EarSide side)
        {
            return CombineObjectNameWithInstrumentAudiogramDateTime(side);
        }

        private ObjectName GetSessionTime(EarSide side)
        {
            return CombineObjectNameWithAudiogramDateTime(side);
        }

        /// <summary>
        /// Builds one horizontal row: an optional legend coloured for the ear, followed by the
        /// radio and timestamp block, wrapped in an action item.
        /// </summary>
        private IActionItemViewModel<IObjectItemsViewModel> GetRadioWithLegendActionItem(EarSide side, ICommand command, string sideOption, string optionParameter, string nameStringId, string groupName, bool isEnabled = true, object timeStamp = null, string legend = null)
        {
            var leftItemViewModel = PresentationFactory.CreateObjectItemsViewModel();
            leftItemViewModel.Orientation = ItemOrientation.RightToLeft;

            var actionItems = _ComponentFactory.CreateActionItemViewModel<IObjectItemsViewModel>();
            actionItems.Content = leftItemViewModel;

            if (legend is not null)
            {
                var textViewModel = _PresentationFactory.CreateTextViewModel();
                textViewModel.Text = legend;
                textViewModel.FontForeground = side == EarSide.Left ? PresentationBrush.LeftEar : PresentationBrush.RightEar;
                leftItemViewModel.AddContent(textViewModel);
            }

            var leftItemsControlViewModel = GetRadioWithTimestamp(side, command, sideOption, optionParameter, nameStringId, groupName, isEnabled, timeStamp, null);

            leftItemViewModel.AddContent(leftItemsControlViewModel);

            return actionItems;
        }

        /// <summary>
        /// Builds the radio with an optional timestamp text below it. History radios are kept in
        /// the per-ear fields that OnDropDownOpened checks; other radios are not kept.
        /// </summary>
        private IObjectItemsViewModel GetRadioWithTimestamp(EarSide side, ICommand command, string sideOption, string optionParameter, string nameStringId, string groupName, bool isEnabled = true, object timeStamp = null, string legend = null)
        {
            var itemViewModel_1 = PresentationFactory.CreateObjectItemsViewModel();
            itemViewModel_1.Orientation = ItemOrientation.BottomToTop;

            if (side == EarSide.Right && nameStringId == RuntimeStrings.AudiogramHistory)
            {
                // The three trailing null arguments are passed only for the history radios; the
                // other branch uses the factory's defaults.
                _RightSessionRadioActionItemViewModel = PresentationFactory.CreateRadioActionItem(command, optionParameter, sideOption, GetString(nameStringId), groupName, side, null, isEnabled, null, null, null);
                itemViewModel_1.AddContent(_RightSessionRadioActionItemViewModel);
            }
            else if (side == EarSide.Left && nameStringId == RuntimeStrings.AudiogramHistory)
            {
                _LeftSessionRadioActionItemViewModel = PresentationFactory.CreateRadioActionItem(command, optionParameter, sideOption, GetString(nameStringId), groupName, side, null, isEnabled, null, null, null);
                itemViewModel_1.AddContent(_LeftSessionRadioActionItemViewModel);
            }
            else
            {
                itemViewModel_1.AddContent(PresentationFactory.CreateRadioActionItem(command, optionParameter, sideOption, GetString(nameStringId), groupName, side, null, isEnabled));
            }

            if (timeStamp is not null)
            {
                var textViewModel = _PresentationFactory.CreateTextViewModel();
                textViewModel.Text = timeStamp;
                itemViewModel_1.AddContent(textViewModel);
            }

            return itemViewModel_1;
        }

        /// <summary>
        /// Passes which ear is asked for as two booleans plus the localized ear names to the
        /// provider, which builds the session audiogram label with its date.
        /// </summary>
        private ObjectName CombineObjectNameWithAudiogramDateTime(EarSide side)
        {
            return _AudiogramInforProvider.CombineObjectNameWithAudiogramDateTime(side == EarSide.Right, side == EarSide.Left, GetString(RuntimeStrings.RightEar), GetString(RuntimeStrings.LeftEar));
        }

        /// <summary>
        /// Same as the session variant but for the instrument audiogram's date.
        /// </summary>
        private ObjectName CombineObjectNameWithInstrumentAudiogramDateTime(EarSide side)
        {
            return _AudiogramInforProvider.CombineObjectNameWithInstrumentAudiogramDateTime(side == EarSide.Right, side == EarSide.Left, GetString(RuntimeStrings.RightEar), GetString(RuntimeStrings.LeftEar));
        }

        /// <summary>
        /// Returns the ears present in both the given side and _UseSessionSide. Example:
        /// _UseSessionSide Right with side Right gives Right; with side Left it gives None; either
        /// being None gives None.
        /// </summary>
        private EarSide GetIgnoreFittingRulesSide(EarSide sessionAudiogramSide)
        {
            var ignoreParametersSide = EarSide.None;

            if (sessionAudiogramSide != EarSide.None && _UseSessionSide != EarSide.None)
            {
                if (_UseSessionSide.ContainsSide(EarSide.Right) && sessionAudiogramSide.ContainsSide(EarSide.Right))
                {
                    // Assigned rather than included, since the value still starts as None here;
                    // Left is then included on top.
                    ignoreParametersSide = EarSide.Right;
                }
                if (_UseSessionSide.ContainsSide(EarSide.Left) && sessionAudiogramSide.ContainsSide(EarSide.Left))
                {
                    ignoreParametersSide.Include(EarSide.Left);
                }
            }
            return ignoreParametersSide;
        }
    }
}
