/*
 * Displays an error screen explaining why the two sides cannot be fitted binaurally, and lets the
 * user retry detection. InitializeParametersAsync reads the mismatch kind from the context's
 * BinauralMismatchType parameter. AddInteractionContents uses that kind to pick a text key from
 * the map built in the constructor, and shows a title and supporting text in one vertical panel
 * for both sides. InitializeAsync replaces the footer's Continue item with a Try Again button, and
 * CanContinue returns false. Try Again clears detected device data for sides outside the session
 * or host product side, removes SimulateSide and raises RetryRequested on the context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class BinauralMismatchViewModel : ConnectionBaseViewModel, IBinauralMismatchViewModel
    {
        /// <summary>
        /// Keys handed to GetString to fetch the displayed text.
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
        /// Maps each CanFitBinaural value to a RuntimeStrings key; built once in the constructor
        /// and read in AddInteractionContents.
        /// </summary>
        private readonly IDictionary<CanFitBinaural, string> _MismatchTypeSupportingStrings;
        /// <summary>
        /// Mismatch kind for the current visit, set in InitializeParametersAsync and used to select
        /// the supporting text.
        /// </summary>
        private CanFitBinaural _BinauralMimatchType;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPIHostHandler _HostHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
 
        public BinauralMismatchViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIHostHandler hostHandler, IFittingAPISessionPropertiesHandler sessionHandler,
            ISystemStateService systemStateService)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _MismatchTypeSupportingStrings = GetBinauralMismatchTypes();
            _ConnectionHandler = connectionHandler;
            _HostHandler = hostHandler;
            _SessionHandler = sessionHandler;
        }
 
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
 
            // The footer change follows the awaited base initialization, so it acts on the footer
            // as the base leaves it.
            AddTryAgainButtonToFooter();
        }
 
        /// <summary>
        /// Returning false keeps the base continue path closed; the Try Again footer button added
        /// by this class is how the user moves on.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }
 
        /// <summary>
        /// One vertical panel goes under EarSide.Both, so the message is shown once rather than per
        /// side; a null collection adds nothing.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
 
                AddInteractionContents(itemsViewModel);
 
                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }
            return Task.CompletedTask;
        }
        
        protected async override Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // Falls back to CanFitBinaural.OK when no context or parameters are present, which
            // selects the SupportingTextOK string.
            _BinauralMimatchType = Context?.Parameters != null ?
                Context.Parameters["BinauralMismatchType"].GetValueAs<CanFitBinaural>() : CanFitBinaural.OK;
        }
 
        /// <summary>
        /// Builds an important-information layout with an error thumbnail, the title text and the
        /// supporting text for the mismatch kind, wraps it in a bindable content control and
        /// appends it; for example, MisMatchWireless selects SupportingTextMisMatchWireless.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layoutTitle = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.ImportantInformation);
                layoutTitle.Title.Text = GetString(RuntimeStrings.Title);
                layoutTitle.Thumbnail.Content = ProgressStates.Error;
 
                var supportingText = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
 
                // A mismatch value that is not in the map makes this indexer throw
                // KeyNotFoundException.
                supportingText.Text = GetString(_MismatchTypeSupportingStrings[_BinauralMimatchType]);
                layoutTitle.Content = supportingText;
 
                var bindableLayout = PresentationFactory.CreateBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>>(layoutTitle);
 
                itemsViewModel.AddContent(bindableLayout);
            }
        }
 
  
        private void AddTryAgainButtonToFooter()
        {
            // Continue is removed before Try Again is added, so Try Again takes its place in the
            // footer.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Continue");
           
            // DelegateCommand takes a synchronous action, so the delegate starts the
            // task-returning OnTryAgainRequested through the Await extension.
            var actionItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnTryAgainRequested().Await()), GetString(RuntimeStrings.TryAgain),
                                                                    footerButtonType: FooterButtonType.TextSecondary);
  
            ScreenLayout.FooterViewModel.AddFooterItem(actionItem);
        }
 
        private Task OnTryAgainRequested()
        {
            CyveZoLogger.Instance.Log("Workflow:: Try again requested on Binaural mismatch", Category.Info);
            // Both sides are passed; RemoveDetectedDevicesForSide skips any side that the session
            // or host product side contains.
            RemoveDetectedDevicesForSide(EarSide.Left);
            RemoveDetectedDevicesForSide(EarSide.Right);
            // SimulateSide is removed together with the device data so the retry does not carry it
            // forward.
            Context.Parameters.Remove("SimulateSide");
            // The context action receives RetryRequested set to true; the returned task completes
            // when RaiseActionPerformed does.
            return Context.RaiseActionPerformed(new ParameterCollection() { { "RetryRequested", true } });
        }
 
        /// <summary>
        /// For a side outside the session or host product side, removes its two stored context
        /// entries and clears the connection handler's detected data. Example: if that product side
        /// is Left, a call with Right removes RightProduct and RightDeviceInformation and clears
        /// Right, while a call with Left does nothing.
        /// </summary>
        private void RemoveDetectedDevicesForSide(EarSide side)
        {
            if (!_SessionHandler.GetSessionOrHostProductSide().ContainsSide(side))
            {
                // Checks for a single ear before the two-way mapping below, in which any value
                // other than Right selects the Left keys.
                side.VerifySingleEarSide();
                var deviceInformationParameter = side == EarSide.Right ? "RightProduct" : "LeftProduct";
                var deviceIdParameter = side == EarSide.Right ? "RightDeviceInformation" : "LeftDeviceInformation";
 
                Context.Parameters.Remove(deviceInformationParameter);
                Context.Parameters.Remove(deviceIdParameter);
                _ConnectionHandler.ClearDetectedDeviceInformation(side);
            }
        }
 
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each CanFitBinaural value appears once;
        /// several values may still share a text key, as MisMatchAlgo and MisMatchFamilyGroup do.
        /// </summary>
        private Dictionary<CanFitBinaural, string> GetBinauralMismatchTypes()
        {
            Dictionary<CanFitBinaural, string> bindableStyle = new Dictionary<CanFitBinaural, string>();
            bindableStyle.Add(CanFitBinaural.OK, RuntimeStrings.SupportingTextOK);
            bindableStyle.Add(CanFitBinaural.MisMatchAccessories, RuntimeStrings.SupportingTextMisMatchAccessories);
            bindableStyle.Add(CanFitBinaural.MisMatchAlgo, RuntimeStrings.SupportingTextMisMatchAlgo);
            bindableStyle.Add(CanFitBinaural.MisMatchFamilyGroup, RuntimeStrings.SupportingTextMisMatchAlgo);
            bindableStyle.Add(CanFitBinaural.MisMatchReceiverType, RuntimeStrings.IncompatibleReceiverWarning);
            bindableStyle.Add(CanFitBinaural.MisMatchMFI, RuntimeStrings.SupportingTextMisMatchMFI);
            bindableStyle.Add(CanFitBinaural.MisMatchWireless, RuntimeStrings.SupportingTextMisMatchWireless);
            bindableStyle.Add(CanFitBinaural.MisMatchCICWireless, RuntimeStrings.SupportingTextMisMatchCICWireless);
            bindableStyle.Add(CanFitBinaural.MisMatchCROSTransmitters, RuntimeStrings.CROSTransmitterOnBothSidesWarning);
            bindableStyle.Add(CanFitBinaural.MisMatchCROSFittingSupport, RuntimeStrings.CROSMismatchWarning);
            bindableStyle.Add(CanFitBinaural.MisMatchDedicatedBimodal, RuntimeStrings.DedicatedBimodalOnBothSidesWarning);
 
            return bindableStyle;
        }
 
    }
}
