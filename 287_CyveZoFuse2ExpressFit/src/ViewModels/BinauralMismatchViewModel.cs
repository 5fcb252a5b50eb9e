/*
 * Explains why two instruments cannot be fitted as a pair and lets the user try again. The
 * mismatch type arrives in the context parameter BinauralMismatchType and is read in
 * InitializeParametersAsync. That type is looked up in a map built by the constructor to choose
 * the supporting text, which is shown under a fixed title in the shared EarSide.None area.
 * Continuing is disabled. After base initialization the Continue footer item is replaced by Try
 * Again, which raises the step's action with RetryRequested set to true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using Prism.Commands;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StatemachinePresentation;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class BinauralMismatchViewModel : ExpressFitBaseViewModel, IBinauralMismatchViewModel
    {
        /// <summary>
        /// Keys resolved with GetString. MisMatchAlgo and MisMatchFamilyGroup share one key and
        /// therefore show the same text.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Title = "7535";
            public const string SupportingTextOK = "2197";
            public const string SupportingTextMisMatchAccessories = "6125";
            public const string SupportingTextMisMatchAlgo = "10460";
            public const string SupportingTextMisMatchFamilyGroup = "10460";
            public const string IncompatibleReceiverWarning = "10902";
            public const string SupportingTextMisMatchMFI = "7519";
            public const string SupportingTextMisMatchWireless = "3512";
            public const string SupportingTextMisMatchCICWireless = "10326";
            public const string TryAgain = "7610";
            public const string CROSTransmitterOnBothSidesWarning = "11144";
            public const string CROSMismatchWarning = "9355";
            public const string DedicatedBimodalOnBothSidesWarning = "11403";
        }

        /// <summary>
        /// Built once in the constructor and not changed afterwards; maps each CanFitBinaural value
        /// that has a message to its string key.
        /// </summary>
        private readonly IDictionary<CanFitBinaural, string> _MismatchTypeSupportingStrings;

        /// <summary>
        /// Holds the enum's default value until InitializeParametersAsync reads the context
        /// parameter.
        /// </summary>
        private CanFitBinaural _BinauralMimatchType;

        public BinauralMismatchViewModel(IStringServiceManager stringService,
                                         ICyveZoDialogService cyvezoDialogService,
                                         IStateMachineScreenLayout screenLayout,
                                         IInstrumentSideContentProvider sideContentProvider,
                                         IStatemachinePresentationFactory presentationFactory,
                                         IFittingAPIConnectionHandler connectionHandler) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            _MismatchTypeSupportingStrings = GetBinauralMismatchTypes();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Runs after base initialization, so any Continue item placed in the footer is removed
            // before Try Again is added.
            AddTryAgainButtonToFooter();
        }

        /// <summary>
        /// Always false, so Try Again is the only way forward from this screen.
        /// </summary>
        protected override bool CanContinue() => false;

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // A null container is skipped, and the method still returns a completed task.
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                AddInteractionContents(itemsViewModel);
                // Registered under EarSide.None, so the message fills the shared area rather than
                // either ear.
                interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
            }
            return Task.CompletedTask;
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // Must run before AddInteractionContents, which uses this value as its key into the
            // message map.
            _BinauralMimatchType = Context.Parameters["BinauralMismatchType"].GetValueAs<CanFitBinaural>();
        }

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var instructionViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                instructionViewModel.Title.Text = GetString(RuntimeStrings.Title);
                instructionViewModel.Thumbnail.Content = ProgressStates.Information;
                ITextViewModel supportingTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Title);
                // The mismatch type must be a key of the map; for example,
                // MisMatchCROSTransmitters gives the CROSTransmitterOnBothSidesWarning key. Any
                // other value makes the indexer throw KeyNotFoundException.
                supportingTextViewModel.Text = GetString(_MismatchTypeSupportingStrings[_BinauralMimatchType]);
                instructionViewModel.Content = supportingTextViewModel;
                var bindableInstructionViewModel = PresentationFactory.CreateBindableContentControlViewModel(instructionViewModel, true);
                itemsViewModel.AddContent(bindableInstructionViewModel);
            }
        }

        private void AddTryAgainButtonToFooter()
        {
            // The item is removed by its name, Continue, and Try Again is then appended in its
            // place.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Continue", false);
            var footerItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnTryAgainRequested().Await()), GetString(RuntimeStrings.TryAgain));
            ScreenLayout.FooterViewModel.AddFooterItem(footerItem);
        }

        private Task OnTryAgainRequested()
        {
            var parameterCollection = new ParameterCollection();
            // RetryRequested set to true is the only parameter raised, unlike the audiogram
            // screen's Continue, which raises none.
            parameterCollection.Add("RetryRequested", true);
            return Context.RaiseActionPerformed(parameterCollection);
        }

        /// <summary>
        /// Also maps OK, so an OK value still finds a message instead of throwing.
        /// </summary>
        private Dictionary<CanFitBinaural, string> GetBinauralMismatchTypes()
        {
            return new Dictionary<CanFitBinaural, string>
            {
                { CanFitBinaural.OK, RuntimeStrings.SupportingTextOK },
                { CanFitBinaural.MisMatchAccessories, RuntimeStrings.SupportingTextMisMatchAccessories },
                { CanFitBinaural.MisMatchAlgo, RuntimeStrings.SupportingTextMisMatchAlgo },
                { CanFitBinaural.MisMatchFamilyGroup, RuntimeStrings.SupportingTextMisMatchFamilyGroup },
                { CanFitBinaural.MisMatchMFI, RuntimeStrings.SupportingTextMisMatchMFI },
                { CanFitBinaural.MisMatchWireless, RuntimeStrings.SupportingTextMisMatchWireless },
                { CanFitBinaural.MisMatchCICWireless, RuntimeStrings.SupportingTextMisMatchCICWireless },
                { CanFitBinaural.MisMatchReceiverType, RuntimeStrings.IncompatibleReceiverWarning },
                { CanFitBinaural.MisMatchCROSTransmitters, RuntimeStrings.CROSTransmitterOnBothSidesWarning },
                { CanFitBinaural.MisMatchCROSFittingSupport, RuntimeStrings.CROSMismatchWarning },
                { CanFitBinaural.MisMatchDedicatedBimodal, RuntimeStrings.DedicatedBimodalOnBothSidesWarning },
            };
        }
    }
}
