/*
 * Runs the audiogram choice step of the express fit: an instruction title goes in the shared area
 * and one per-ear view model goes on each side, with Exit in the header and Continue and Cancel in
 * the footers. Unity supplies both side view models through SetSideViewModels, which also fixes
 * their Side. Prism navigation supplies the express fit context that the buttons act on. Continue
 * writes each ear's in-situ choice into the session, only for ears that have an audiogram, and
 * then reports the step as done. Exit and Cancel both ask the context to end.
 */
using Prism.Commands;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Unity;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using Prism.Regions;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class AudiogramSelectionViewModel : FullScreenViewModel, IAudiogramSelectionViewModel, INavigationAware
    {
        private static class RuntimeStrings
        {
            public const string AutoFit = "2165";
            public const string ChooseAudiogram = "5849";
            public const string Continue = "4135";
            public const string Exit = "2937";
            public const string Cancel = "2190";
        }

        /// <summary>
        /// Set from the navigation parameter named Context. Exit, Cancel and Continue all call
        /// through it, so navigation has to reach this view before any button is used.
        /// </summary>
        private IExpressFitContext _Context;
        private readonly IAudiogramSelectionLayout _ScreenLayout;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        /// <summary>
        /// Each side model's Side is fixed when it is injected: this one is Left, the other Right.
        /// </summary>
        private IAudiogramSelectionSideViewModel _LeftSideViewModel;
        private IAudiogramSelectionSideViewModel _RightSideViewModel;

        public AudiogramSelectionViewModel(IStringServiceManager stringService,
                                            ICyveZoDialogService cyvezoDialogService,
                                            IAudiogramSelectionLayout screenLayout,
                                          IStatemachinePresentationFactory presentationFactory,
                                          IFittingAPISessionPropertiesHandler sessionHandler)
            : base(stringService, cyvezoDialogService, screenLayout)
        {
            _ScreenLayout = screenLayout;
            _PresentationFactory = presentationFactory;
            _SessionHandler = sessionHandler;
        }

        /// <summary>
        /// Unity calls this after construction. If either argument is null, neither one is stored
        /// and no Side is set.
        /// </summary>
        [InjectionMethod]
        public void SetSideViewModels(IAudiogramSelectionSideViewModel leftSideViewModel,
                                      IAudiogramSelectionSideViewModel rightSideViewModel)
        {
            if (leftSideViewModel != null && rightSideViewModel != null)
            {
                _LeftSideViewModel = leftSideViewModel;
                _LeftSideViewModel.Side = EarSide.Left;
                _RightSideViewModel = rightSideViewModel;
                _RightSideViewModel.Side = EarSide.Right;
            }
        }



        public override void Initialize()
        {
            // Guarded so that repeated calls do not build the layout a second time.
            if (!IsInitialized)
            {
                base.Initialize();
                // The side models are initialized first, which relies on the Side assigned at
                // injection. This way their label, options and chart exist before they are placed
                // in the layout.
                _LeftSideViewModel.Initialize();
                _RightSideViewModel.Initialize();
                _ScreenLayout.InitializeHeader(GetString(RuntimeStrings.AutoFit), new DelegateCommand(() => OnExit()), GetString(RuntimeStrings.Exit));
                // The EarSide.None slot holds the instruction title shared by both ears.
                _ScreenLayout.AddInteractionContentForSide(AddInteractionContents(), EarSide.None);
                _ScreenLayout.AddInteractionContentForSide(GetInteractionContentForSide(EarSide.Right), EarSide.Right);
                _ScreenLayout.AddInteractionContentForSide(GetInteractionContentForSide(EarSide.Left), EarSide.Left);
                _ScreenLayout.InitializePrimaryFooter(GetPrimaryFooterItems(), -1);
                _ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems(), 0);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext != null)
            {
                // The as-cast leaves _Context null when the parameter is missing or has another
                // type.
                _Context = navigationContext.Parameters["Context"] as IExpressFitContext;
            }
        }

        /// <summary>
        /// Any non-null navigation context lets Prism reuse this existing instance instead of
        /// creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => navigationContext != null;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private Task OnExit() => _Context.RequestTermination();

        private IObjectItemsViewModel GetInteractionContentForSide(EarSide side)
        {
            var interactionContentViewModel = _PresentationFactory.CreateObjectItemsViewModel();
            interactionContentViewModel.Orientation = ItemOrientation.Vertical;
            interactionContentViewModel.AddContent(GetAudiogramSideViewModel(side));
            return interactionContentViewModel;
        }

        private IObjectItemsViewModel AddInteractionContents()
        {
            var interactionContentViewModel = _PresentationFactory.CreateObjectItemsViewModel();
            var instructionViewModel = _PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
            instructionViewModel.Title.Text = GetString(RuntimeStrings.ChooseAudiogram);
            var bindableInstructionViewModel = _PresentationFactory.CreateBindableContentControlViewModel(instructionViewModel, true);
            interactionContentViewModel.AddContent(bindableInstructionViewModel);
            return interactionContentViewModel;
        }

        /// <summary>
        /// Every side other than Left, None included, maps to the right-ear model.
        /// </summary>
        private IAudiogramSelectionSideViewModel GetAudiogramSideViewModel(EarSide side) => side == EarSide.Left ? _LeftSideViewModel : _RightSideViewModel;

        private System.Collections.Generic.IList<IBindableUIElementViewModel> GetPrimaryFooterItems()
        {
            var footerItems = new System.Collections.Generic.List<IBindableUIElementViewModel>();
            footerItems.Add(_PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnContinue().Await()),
                                                                      GetString(RuntimeStrings.Continue)));
            return footerItems;
        }

        private System.Collections.Generic.IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            var footerItems = new System.Collections.Generic.List<IBindableUIElementViewModel>();
            footerItems.Add(_PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnCancel().Await()),
                                                                  GetString(RuntimeStrings.Cancel)));
            return footerItems;
        }

        /// <summary>
        /// Each ear is checked against the session, the same test the side model uses to build its
        /// options. An ear with no audiogram is skipped, so its false IsInsituSelected is never
        /// written.
        /// </summary>
        private Task OnContinue()
        {
            if (_SessionHandler.HasAudiogramForSide(EarSide.Left, false))
            {
                _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Left, _LeftSideViewModel.IsInsituSelected, true);
            }
            if (_SessionHandler.HasAudiogramForSide(EarSide.Right, false))
            {
                _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Right, _RightSideViewModel.IsInsituSelected, true);
            }
            // Reports the step as done with no parameters once the choices for both ears are
            // stored.
            return _Context.RaiseActionPerformed(null);
        }

        /// <summary>
        /// Cancel ends the flow the same way as the header's Exit.
        /// </summary>
        private Task OnCancel() => _Context.RequestTermination();
    }
}
