/*
 * Shows a read-only summary once a connection has completed, with one column per connected ear.
 * The concerned side comes straight from the connection handler instead of the context parameters.
 * After base initialization the Back and Continue footer buttons are removed. Each column stacks a
 * status row for the instrument, its device details, and status rows for audiogram and fitting
 * data, each marked Good. OnContinue marks the screen busy and raises the context action with no
 * payload.
 */
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectionCompletedViewModel : ConnectionBaseViewModel, IConnectionCompletedViewModel
    {
        #region DI Fields

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        #endregion

        #region Ctor.

        public ConnectionCompletedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout,
                                                   IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService, 
                                                   IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionHandler connectionHandler,
                                                   IFittingAPISessionPropertiesHandler sessionPropertiesHandler)
                                         : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionHandler = connectionHandler;
            _SessionPropertiesHandler = sessionPropertiesHandler;
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// Footer buttons are removed after the base has set up the layout, so they are taken off
        /// the finished footer.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            RemoveFooterButtons();
        }

        /// <summary>
        /// Adding interactions for selected connection side
        /// </summary>
        /// <param name="interactionContentsPerSide"></param>
        /// <returns></returns>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                // display only for Right Instrument
                if (ConcernedSide.ContainsSide(EarSide.Right))
                {
                    AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
                }

                //display only for Left Instrument
                if (ConcernedSide.ContainsSide(EarSide.Left))
                {
                    AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// IsBusy is set before the action is raised, and this view model does not reset it.
        /// </summary>
        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from Connection completed screen", Category.UserInteraction);
            IsBusy = true;
            return Context.RaiseActionPerformed(null);
        }

        /// <summary>
        /// Overrides the base lookup so the concerned side is the side the connection handler
        /// reports as connected.
        /// </summary>
        protected override void SetConcernedSide()
        {
            ConcernedSide = _ConnectionHandler.ConnectedSide;
        }
        #endregion

        #region Private Methods

        private void RemoveFooterButtons()
        {
            ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
            ScreenLayout.FooterViewModel.RemoveFooterItem("Continue", false);
        }

        /// <summary>
        /// Rows are added top to bottom: instrument title, device details, audiogram, fitting data.
        /// The Left ear uses the LeftInstrument title and every other side uses RightInstrument.
        /// </summary>
        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            objectItemsViewModel.Orientation = ItemOrientation.Vertical;
            objectItemsViewModel.Items.HorizontalAlignment = HorizontalAlignment.Center;
            objectItemsViewModel.Items.VerticalAlignment = VerticalAlignment.Center;

            var instrumentSide = side == EarSide.Left ? RuntimeStrings.LeftInstrument : RuntimeStrings.RightInstrument;
            objectItemsViewModel.AddContent(GetProgressInformation(instrumentSide));
            objectItemsViewModel.AddContent(GetInstrumentDetails(side));
            objectItemsViewModel.AddContent(GetProgressInformation(RuntimeStrings.Audiogram));
            objectItemsViewModel.AddContent(GetProgressInformation(RuntimeStrings.FittingData));

            interactionContentsPerSide.Add(side, objectItemsViewModel);
        }

        /// <summary>
        /// Returns null when there is no product information or no product, so only the details row
        /// is left without content.
        /// </summary>
        private InstrumentDetailsProgressViewModel GetInstrumentDetails(EarSide side)
        {
            InstrumentDetailsProgressViewModel instrumentDetailsProgressViewModel = null;
            ProductInformation productInformation = GetProductInformation(side);

            // The cast to SimpleProduct throws InvalidCastException if Product is another type.
            // The firmware version is null when the session has no active product for the side.
            if (productInformation?.Product is not null)
            {
                instrumentDetailsProgressViewModel = new InstrumentDetailsProgressViewModel()
                {
                    Thumbnail = ProgressStates.Good, 
                    Formfactor     = GetFormFactorName(productInformation),
                    ModelName          = ((SimpleProduct)productInformation.Product).ModelName,
                    Receiver            = GetReceiverName(productInformation),
                    SerialNumber           = productInformation.DeviceInformation?.SerialNumber,
                    SerialNumberLabel           = GetString(RuntimeStrings.SN),
                    FirmwareVersion     = _SessionPropertiesHandler?.GetActiveProduct(side)?.FirmwareVersion,
                    FirmwareVersionLabel = GetString(RuntimeStrings.FirmwareVersion)
                };
            }
            return instrumentDetailsProgressViewModel;
        }

        /// <summary>
        /// Yields a name only when the device explicitly reports that a detectable receiver is not
        /// supported. A true or null flag gives null.
        /// </summary>
        private ObjectName GetReceiverName(ProductInformation productInformation)
        {
            ObjectName receiver = null;
            if (productInformation.DeviceInformation?.IsDetectableReceiverSupported == false)
            {
                receiver = productInformation.DeviceCalibration?.DeviceConfigName;
            }
            return receiver;
        }
        /// <summary>
        /// A true flag uses the receiver view model's full name built from the current receiver
        /// data. A false or missing flag falls back to the product's form factor name. Example:
        /// with no DeviceInformation, both receiver and detectable receiver are absent, so the form
        /// factor comes from the product.
        /// </summary>
        private ObjectName GetFormFactorName(ProductInformation productInformation)
        {
            ObjectName text;
            if (productInformation.DeviceInformation?.IsDetectableReceiverSupported ?? false)
            {
                var receiverViewModel = PresentationFactory.CreateReceiverViewModel();
                receiverViewModel.SetReceiverData(productInformation?.DeviceInformation?.ReceiverData?.CurrentReceiverData);
                text = receiverViewModel.FullName;
            }
            else
            {
                text = productInformation.Product.FormFactorName;
            }
            return text;
        }
        /// <summary>
        /// Builds one title row: the title text is resolved from titleId and the thumbnail is
        /// always ProgressStates.Good.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> GetProgressInformation(string titleId)
        {
            ILayoutViewModel layoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);

            //add title
            layoutViewModel.Title.Text = GetString(titleId);
            layoutViewModel.Thumbnail.Content = ProgressStates.Good;

            return PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel, false);
        }

        #endregion

        #region RuntimeStrings

        /// <summary>
        /// String ids passed to GetString for the titles and labels on this screen.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Accessories = "3758";
            public const string RightInstrument = "7560";
            public const string LeftInstrument  = "7561";
            public const string FittingData = "7784";
            public const string Audiogram = "2148";
            public const string SN = "7632";
            public const string ManageAccessories = "5455";
            public const string FirmwareVersion = "8229";
        }
        #endregion
    }
}
