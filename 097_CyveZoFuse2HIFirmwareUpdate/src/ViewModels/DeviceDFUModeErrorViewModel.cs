/*
 * Builds an error screen for one device side: initialization first runs the base setup and then
 * disconnects the concerned side, and the screen content is a horizontal container holding one
 * information layout with a title, an error thumbnail and a single message text, all looked up
 * through GetString. The base view model drives the screen and calls back into the overrides here
 * for the header title, the side parameter, the per-side contents and the footer. Continue and
 * exit are logged and then passed on unchanged to the base class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels
{
    /// <summary>
    /// DFU mode error viewmodel
    /// </summary>
    /// <seealso cref="HIFirmwareUpdateBaseViewModel" />
    public class DeviceDFUModeErrorViewModel : HIFirmwareUpdateBaseViewModel, IDeviceDFUModeErrorViewModel
    {
        /// <summary>
        /// Kept only for creating the text item list inside the information layout, since the base
        /// constructor does not take this factory.
        /// </summary>
        private readonly IComponentFactory _ComponentFactory;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDFUModeErrorViewModel"/> class.
        /// </summary>
        /// <param name="stringService">The string service.</param>
        /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
        /// <param name="screenLayout">The screen layout.</param>
        /// <param name="sideContentProvider">The side content provider.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        /// <param name="sessionHandler">The session handler.</param>
        /// <param name="connectionHandler">The connection handler.</param>
        /// <param name="systemStateService">The system state service.</param>
        public DeviceDFUModeErrorViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, 
            IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IComponentFactory componentFactory, IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionHandler connectionHandler, ISystemStateService systemStateService, IFittingAPIConnectionValidation connectionValidator)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, sessionHandler, connectionHandler, systemStateService, connectionValidator)
        {
            _ComponentFactory = componentFactory;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override async Task InitializeAsync()
        {
            // The base setup is awaited first, so the disconnect below runs only after it has
            // finished.
            await base.InitializeAsync().ConfigureAwait(false);

            // Disconnects ConcernedSide with a fixed set of flag values; the screen always drops
            // that side's connection on initialization.
            await ConnectionHandler.DisconnectAsync(ConcernedSide, false, true, false, false).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Gets the header title.
        /// </summary>
        /// <returns></returns>
        protected override ObjectName GetHeaderTitle()
        {
            // The title comes from a numeric string ID resolved by GetString, not from a literal
            // text.
            return GetString(RuntimeStrings.FullScreenTitle);
        }

        protected override string GetConcernedSideParameter()
        {
            // A fixed key naming the side parameter for this step; it is the same on every call.
            return "DeviceInDFUModeWithoutUpdateSide";
        }

        /// <summary>
        /// Adds the interaction contents for concerned side.
        /// </summary>
        /// <returns></returns>
        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            // On null nothing is built, so no items view model is created and no side entry is
            // added.
            if (mainContentsPerSide != null)
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                // Horizontal orientation lays out any added items side by side; here only one
                // layout control is added.
                itemsViewModel.Orientation = ItemOrientation.Horizontal;

                AddInteractionContents(itemsViewModel);

                // Registers the finished container under ConcernedSide, so the content is tied to
                // the side being disconnected.
                mainContentsPerSide.Add(ConcernedSide, itemsViewModel);
            }
        }

        /// <summary>
        /// Called when [continue].
        /// </summary>
        /// <returns></returns>
        protected override Task OnContinue()
        {
            // Logs the event before delegating, so the entry is written even if the base continue
            // logic fails.
            CyveZoLogger.Instance.Log(@"Workflow:: Continue from DeviceDFUModeErrorViewModel", Category.Event);
            return base.OnContinue();
        }

        /// <summary>
        /// Called when [exit].
        /// </summary>
        /// <returns></returns>
        protected override Task OnExit()
        {
            // The same message covers both Exit and Back, because both reach this override.
            CyveZoLogger.Instance.Log(@"Workflow:: Exit or Back from DeviceDFUModeErrorViewModel", Category.Event);
            return base.OnExit();
        }

        /// <summary>
        /// Gets the footer items.
        /// </summary>
        /// <returns></returns>
        protected override IList<IBindableUIElementViewModel> GetFooterItems()
        {
            // An empty list means the footer shows no buttons; a new list is returned on each
            // call.
            return new List<IBindableUIElementViewModel>();
        }

        #region Content

        /// <summary>
        /// Create view models for the device DFU mode error state
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                // Uses the Information layout type, which the message text below also uses.
                ILayoutContentViewModel<IItemsViewModel<ITextViewModel>> dfuModeErrorContentLayout = PresentationFactory.CreateLayoutContentViewModel<IItemsViewModel<ITextViewModel>>(Fuse2.StatemachinePresentation.LayoutTypes.Information);
                dfuModeErrorContentLayout.Title.Text = GetString(RuntimeStrings.FirmwareErrorMessageTitle);
                // The error progress state is shown as the thumbnail so the layout reads as a
                // failure rather than progress.
                dfuModeErrorContentLayout.Thumbnail.Content = ProgressStates.Error;
                // The content is a list of text items, although it currently holds exactly one
                // message.
                dfuModeErrorContentLayout.Content = _ComponentFactory.CreateItemsViewModel<ITextViewModel>();
                // Small spacing only matters if more texts are added to this list.
                dfuModeErrorContentLayout.Content.Spacing = MaterialAllSizes.Small;
                ITextViewModel progressText = PresentationFactory.CreateTextViewModel(Fuse2.StatemachinePresentation.LayoutTypes.Information);
                ObjectName updateDFUModeStepText = GetString(RuntimeStrings.FirmwareErrorMessage);
                progressText.Text = updateDFUModeStepText;
                dfuModeErrorContentLayout.Content.AddContent(progressText);

                // Wraps the layout in a bindable content control so it can be added to the items
                // container; the flag is passed as true.
                IBindableContentControlViewModel<ILayoutContentViewModel<IItemsViewModel<ITextViewModel>>> layoutContentControl = PresentationFactory.CreateBindableContentControlViewModel(dfuModeErrorContentLayout, true);

                itemsViewModel.AddContent(layoutContentControl);
            }
        }

        #endregion

        /// <summary>
        /// Class defines the strings used in this workflow step.
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// These are string IDs that GetString resolves into display text; they are not shown
            /// to the user directly.
            /// </summary>
            public const string FullScreenTitle = "10665";

            public const string FirmwareErrorMessageTitle = "10666";

            public const string FirmwareErrorMessage = "10667";
        }
        #endregion Methods
    }
}
