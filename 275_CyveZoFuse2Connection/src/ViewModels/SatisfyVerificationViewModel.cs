/*
 * Screen that deactivates satisfy on the side given by the SatisfyEnabledSide parameter. The
 * screen shows one content column for that side, with an information block and a combo box of
 * three curve choices. The chosen curve is kept in _CurrentOption and is passed to
 * DisableSatisfyAsync on both continue and exit. Continue runs the base continue, disables satisfy
 * and then advances the workflow. Exit disables satisfy, disconnects both ears and then lets the
 * base send Back.
 */
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using Prism.Commands;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class SatisfyVerificationViewModel : ConnectionBaseViewModel, ISatisfyVerificationViewModel
    {
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        /// <summary>
        /// EndNone until the user picks another item; it also sets the combo box's initial
        /// selection.
        /// </summary>
        private SatisfyCurves _CurrentOption = SatisfyCurves.EndNone;
        private static class RuntimeStrings
        {
            public const string Title = "9784";

            public const string CurrentValues = "7977";

            public const string EndPointValues = "7978";

            public const string StartPointValues = "7979";

            public const string SetGainsToMatch = "7976";

            public const string DeActivateSatisfy = "9119";
        }

        public SatisfyVerificationViewModel(IStringServiceManager stringService,
                                            ICyveZoDialogService cyvezoDialogService,
                                            IStateMachineScreenLayout screenLayout,
                                            IInstrumentSideContentProvider sideContentProvider,
                                            ISystemStateService systemStateService,
                                            IStatemachinePresentationFactory presentationFactory,
                                            IFittingAPISatisfyHandler satisfyHandler,
                                            IFittingAPIConnectionHandler connectionHandler)
        : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _SatisfyHandler = satisfyHandler;
            _ConnectionHandler = connectionHandler;
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The Back footer item is removed only after the base has finished initializing.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Back");
        }

        private void AddSatisfyOptions(IObjectItemsViewModel itemsViewModel)
        {
            var contentBlock = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);

            contentBlock.Content.Title.Text = GetString(RuntimeStrings.Title);
            contentBlock.Content.Thumbnail.Content = ProgressStates.Warning;

            var comboBox = PresentationFactory.CreateComboBoxActionItem<SatisfyCurves>(GetString("7976"));

            // The combo box view model passes itself as the command parameter, so
            // OnSatisfyCurvesChanged reads the selection straight from it.
            comboBox.Content.SelectionChangedCommand = new DelegateCommand<IBindableSimpleComboBoxViewModel<SatisfyCurves>>(OnSatisfyCurvesChanged);
            comboBox.Content.SelectionChangedCommandParameter = comboBox.Content;

            // Items are added in the order Start, Current, EndNone, and each pairs an enum value
            // with its text.
            comboBox.Content.AddItem(CreateSatisfyItem(SatisfyCurves.Start, RuntimeStrings.StartPointValues));
            comboBox.Content.AddItem(CreateSatisfyItem(SatisfyCurves.Current, RuntimeStrings.CurrentValues));
            comboBox.Content.AddItem(CreateSatisfyItem(SatisfyCurves.EndNone, RuntimeStrings.EndPointValues));

            // Preselects the item whose value equals _CurrentOption; if none matches,
            // FirstOrDefault leaves the selection null.
            comboBox.Content.SelectedItem = comboBox.Content.ItemsSource.FirstOrDefault(x => x.Content == _CurrentOption);

            contentBlock.Content.AddItem(comboBox);

            itemsViewModel.AddContent(contentBlock);
        }

        /// <summary>
        /// The enum value becomes the item's Content, which is the value the selection handler
        /// stores and the preselection compares.
        /// </summary>
        private IBindableContentControlViewModel<SatisfyCurves> CreateSatisfyItem(SatisfyCurves curve, string contentStringId)
        {
            return PresentationFactory.CreateContent(curve, GetString(contentStringId));
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.DeActivateSatisfy);
        }

        protected override string GetConcernedSideParameter()
        {
            // Used by the base SetConcernedSide as the key of the context parameter.
            return "SatisfyEnabledSide";
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Adds only one vertical column, under ConcernedSide. With a single-ear ConcernedSide,
            // this gives the base one monaural entry, so the base also adds display content for
            // the opposite ear.
            if (interactionContentsPerSide != null)
            {
                IObjectItemsViewModel monauralItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();

                monauralItemsViewModel.Orientation = ItemOrientation.Vertical;
                AddSatisfyOptions(monauralItemsViewModel);
                interactionContentsPerSide.Add(ConcernedSide, monauralItemsViewModel);
            }

            return Task.CompletedTask;
        }

        protected void OnSatisfyCurvesChanged(IBindableSimpleComboBoxViewModel<SatisfyCurves> viewModel)
        {
            // A null view model or an empty selection keeps the previous option.
            if (viewModel?.SelectedItem != null)
            {
                _CurrentOption = viewModel.SelectedItem.Content;
            }
        }

        protected override async Task OnContinue()
        {
            // The base continue, which logs and sets IsBusy, runs first; satisfy is then disabled
            // with the chosen curve, and the workflow is notified with no parameters.
            await base.OnContinue();
            CyveZoLogger.Instance.Log("Workflow:: Continue from Satisfy verification screen", XPlatform.Logging.Interfaces.Category.Info);
            await _SatisfyHandler.DisableSatisfyAsync(ConcernedSide, _CurrentOption);
            await Context.RaiseActionPerformed(null);
        }


        protected override async Task OnExit()
        {
            CyveZoLogger.Instance.Log("Workflow:: Back requested from Invalid permanent pin code screen", XPlatform.Logging.Interfaces.Category.Info);
            // Satisfy is disabled before both ears are disconnected, left then right; the base
            // exit then sends Back to the workflow.
            await _SatisfyHandler.DisableSatisfyAsync(ConcernedSide, _CurrentOption);
            await _ConnectionHandler.DisconnectAsync(EarSide.Left);
            await _ConnectionHandler.DisconnectAsync(EarSide.Right);
            await base.OnExit();
        }
    }
}
