/*
 * Extends the inherited interaction contents with a connection panel for each side whose device
 * needs a connection-quality warning. When the content collection is built, the base contents are
 * created first. Each current product's identifier is then fetched through the fitting API with
 * GetDaxBleIdentifierAsync and checked by the device test service. Each side that passes the check
 * gets its own per-side container holding a keep-connection button and a close button. The fitting
 * API, the test device handler and the device test service are injected once and held for the view
 * model's life.
 */
namespace CyveZo.Fuse2.HITest.ViewModels
{
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
    using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Bindable;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Controls.Extended.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Theme;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.XPlatform.Common;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    public class NewDeviceViewModelBase : HITestBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Gets the test device handler.
        /// </summary>
        public IFittingAPITestDeviceHandler TestDeviceHandler { get; }

        /// <summary>
        /// Gets the device test service.
        /// </summary>
        public ITestDeviceService DeviceTestService { get; }

        private readonly IFittingAPITreble _fittingAPI;

        #endregion

        #region Constructors

        public NewDeviceViewModelBase(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPITreble fittingAPI,
            IFittingAPITestDeviceHandler testDeviceHandler,
            IStateMachineScreenLayout screenLayout,
            ITestDeviceService testDeviceService,
            IInstrumentSideContentProvider instrumentSideContentProvider)
            : base(stringService, cyvezoDialogService, screenLayout, instrumentSideContentProvider, presentationFactory, true)
        {
            TestDeviceHandler = testDeviceHandler;
            DeviceTestService = testDeviceService;
            _fittingAPI = fittingAPI;
        }

        #endregion
        
        #region Methods
        
        protected override async Task<System.Collections.Generic.IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            // The base list is created first and then extended in place, so the connection panels
            // always come after the inherited contents in the returned list.
            System.Collections.Generic.IList<IInteractionContentPerSide> interactionContents = await base.CreateUserIteractionContentsCollection();
            await ValidateAndAddConnectionOptionsAsync(interactionContents);

            return interactionContents;
        }

        /// <summary>
        /// Validates and adds connection options for connected devices.
        /// </summary>
        /// <param name="interactionContents">The interaction contents.</param>
        private async Task ValidateAndAddConnectionOptionsAsync(System.Collections.Generic.IList<IInteractionContentPerSide> interactionContents)
        {
            // Products are checked one after another, and each identifier lookup is awaited before
            // the next begins. A side whose check returns false adds nothing, so when no product
            // needs a warning the base list is returned unchanged.
            foreach (var currentProductKVP in CurrentProductsPerSide)
            {
                var bleID = await _fittingAPI.GetDaxBleIdentifierAsync(currentProductKVP.Value.ProductKey);
                if (DeviceTestService.VerifyConnectionQualityWarningIsRequired(bleID))
                {
                    AddDeviceConnectionOption(currentProductKVP.Key, interactionContents);
                }
            }
        }

        protected IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> CreateAndCacheConnectionOptionViewModel()
        {
            // Each call builds a fresh title layout and returns it; nothing in this method keeps a
            // reference to it, so every warned side gets its own instance.
            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> layout =
                PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
            
            layout.Content.Thumbnail.Kind.Default = IconResource.BluetoothIcon;
            layout.Content.Thumbnail.Content = ProgressStates.None;
            // DelegateCommand takes a synchronous Action, so an async lambda runs
            // KeepConnectionConfirmationOption; ConfigureAwait(true) resumes on the captured
            // context. Both buttons share CanExecute for enablement.
            ICommand contextActionCommand = new Prism.Commands.DelegateCommand(new Action(async () => await KeepConnectionConfirmationOption().ConfigureAwait(true)), CanExecute);
            var bindableActionItemViewModel = PresentationFactory.CreateActionItem(contextActionCommand, GetString(RuntimeStrings.KeepConnection), style: ContentStyleTypes.PrimaryButton);
            layout.Content.AddItem(bindableActionItemViewModel);
            // The same variable is reused for the secondary button, whose command calls
            // CloseDialog directly.
            contextActionCommand = new Prism.Commands.DelegateCommand(CloseDialog, CanExecute);
            bindableActionItemViewModel = PresentationFactory.CreateActionItem(contextActionCommand, GetString(RuntimeStrings.Close), style: ContentStyleTypes.SecondaryButton);
            layout.Content.AddItem(bindableActionItemViewModel);

            return layout;
        }

        private void AddDeviceConnectionOption(EarSide side, System.Collections.Generic.IList<IInteractionContentPerSide> interactionContents)
        {
            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> contentViewModel =
                  CreateAndCacheConnectionOptionViewModel();

            // Workaround as there seems to be a bug - having customdimension overrides the margin for one side!
            var preferencesLayoutContent = PresentationFactory.CreateBindableContentElementsContainerViewModel(contentViewModel.Content, new ContainerDimensions { MarginTop = 56, PaddingLeft = 56 });

            // A new per-side container is created for every warned side and holds only that side.
            // With both sides warned, two separate entries are appended to the list instead of one
            // entry with two sides.
            IInteractionContentPerSide sideInteractionContent = PresentationFactory.CreateInteractionContentsPerSide();

            sideInteractionContent.Add(side, preferencesLayoutContent);
            interactionContents.Add(sideInteractionContent);
        }

        #endregion
    }
}
