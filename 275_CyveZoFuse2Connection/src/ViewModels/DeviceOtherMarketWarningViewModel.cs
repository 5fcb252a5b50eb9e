/*
 * Shows a warning when a device belongs to another market, titled by the side given in
 * DisplayOnConnectSide. InitializeParametersAsync runs after the base version and reads that side
 * and both products from the context. AddInteractionContents builds the warning title, adding a
 * regulatory line when either product is an OTC device. Continue raises the action with no
 * parameters.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DeviceOtherMarketWarningViewModel : ConnectionBaseViewModel, IDeviceOtherMarketWarningViewModel
    {
        private static class RuntimeStrings
        {
            public const string TitleBoth = "7946";
            public const string TitleLeft = "7944";
            public const string TitleRight = "7945";
            public const string OTCRegulatoryText = "11283";
        }

        /// <summary>
        /// Stays None when Parameters is null, which leads to the both-sides title.
        /// </summary>
        private EarSide _DisplayOnConnectSide;
        private Product _LeftProduct;
        private Product _RightProduct;

        public DeviceOtherMarketWarningViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
          IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService,
          IStatemachinePresentationFactory presentationFactory) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
        }

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel is not null)
            {
                var layoutContentViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                layoutContentViewModel.Title.Text = GetString(GetDisplayOnConnectStringId());
                // The regulatory text is added if either product is OTC; a null product counts as
                // not OTC.
                if (_LeftProduct?.IsOTCDevice() == true || _RightProduct?.IsOTCDevice() == true)
                {
                    // The resolved title is passed to StringService.GetString with a newline and
                    // the regulatory text as further arguments, replacing the plain title set
                    // above.
                    layoutContentViewModel.Title.Text = StringService.GetString(GetString(GetDisplayOnConnectStringId()),
                        Environment.NewLine, GetString(RuntimeStrings.OTCRegulatoryText));
                }
                layoutContentViewModel.Thumbnail.Content = ProgressStates.Warning;
                var layoutContentViewModelContainer = PresentationFactory.CreateBindableContentControlViewModel<ILayoutViewModel>(layoutContentViewModel);
                itemsViewModel.AddContent(layoutContentViewModelContainer);
            }
        }

        /// <summary>
        /// None or Both gives TitleBoth, Left gives TitleLeft, and the remaining single side gives
        /// TitleRight. For example, Right is monaural but not Left, so TitleRight is used.
        /// </summary>
        private string GetDisplayOnConnectStringId()
        {
            string stringId = RuntimeStrings.TitleBoth;
            if (_DisplayOnConnectSide.IsMonaural())
            {
                stringId = _DisplayOnConnectSide == EarSide.Left ? RuntimeStrings.TitleLeft : RuntimeStrings.TitleRight;
            }
            return stringId;
        }

        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue on other market screen", Category.Workflow);
            // No parameters are raised, so the next step gets no option data from this screen.
            return Context.RaiseActionPerformed(null);
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel objectItemsViewModel;

            if (interactionContentsPerSide is not null)
            {
                objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                objectItemsViewModel.Orientation = ItemOrientation.Vertical;
                AddInteractionContents(objectItemsViewModel);
                // Always keyed by Both, independent of ConcernedSide.
                interactionContentsPerSide.Add(EarSide.Both, objectItemsViewModel);
            }

            return Task.CompletedTask;
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // If Parameters is null, the side becomes None and both products stay null.
            _DisplayOnConnectSide = Context.Parameters?["DisplayOnConnectSide"].GetValueAs<EarSide>() ?? EarSide.None;
            _LeftProduct = Context.Parameters?["LeftProduct"].GetValueAs<Product>();
            _RightProduct = Context.Parameters?["RightProduct"].GetValueAs<Product>();
        }
    }
}
