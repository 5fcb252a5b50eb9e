/*
 * A view model for a changed receiver, derived from ReceiverMismatchViewModel, that overrides a
 * few of the base screen's hooks. It removes the footer's "Back" item. It sets
 * IsSetForReceiverChanged once base parameter initialization has finished. Instead of
 * reconfiguring anything itself, it records facts for later steps in the shared
 * Context.Parameters: "ReceiverChangedSide" holds the ears whose IsReconfigureRequired check
 * passes, and "ClearDfsSide" holds the side the DFS calibration handler picks for the side whose
 * receiver type changed. Neither hook awaits any work; both return an already completed task.
 */
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels
{
    /// <summary>
    /// Keeps no state of its own; all dependencies go straight to ReceiverMismatchViewModel.
    /// </summary>
    public class ReceiverChangedViewModel : ReceiverMismatchViewModel, IReceiverChangedViewModel
    {
        /// <summary>
        /// Forwards every dependency unchanged, though programsHandler is passed to the base after
        /// reconfigurationHandler rather than in the order it arrives here.
        /// </summary>
        public ReceiverChangedViewModel(IStringServiceManager stringService,
                                        ICyveZoDialogService cyvezoDialogService,
                                        IStateMachineScreenLayout screenLayout,
                                        IInstrumentSideContentProvider sideContentProvider,
                                        IStatemachinePresentationFactory statemachinePresentationFactory,
                                        IFittingAPIConnectionHandler connectionHandler,
                                        IFittingAPIProgramsHandler programsHandler,
                                        IEventAggregator eventAggregator,
                                        IPresentationFactory presentationFactory,
                                        IComponentFactory componentFactory,
                                        IBindableFactory bindableFactory,
                                        IFittingAPIReconfigurationHandler reconfigurationHandler,
                                        IFittingAPISessionPropertiesHandler sessionHandler,
                                        IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
                                        IFittingAPIPhysicalPropertiesHandler physicalProperties,
                                        IConfigMan configMan)
            : base(stringService,
                   cyvezoDialogService,
                   screenLayout,
                   sideContentProvider,
                   statemachinePresentationFactory,
                   connectionHandler,
                   eventAggregator,
                   presentationFactory,
                   componentFactory,
                   bindableFactory,
                   reconfigurationHandler,
                   programsHandler,
                   sessionHandler,
                   dfsCalibrationHandler,
                   physicalProperties,
                   configMan)
        {
        }

        /// <summary>
        /// Only the "Back" item is removed, so any other footer items the base has added stay on
        /// screen.
        /// </summary>
        protected override void SetUpFooter()
        {
            //remove already added generic back button since this screen does not need any
            this.ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
        }

        /// <summary>
        /// Example: if IsReconfigureRequired is true for Left only, side is built up to Left and
        /// stored; if it holds for neither ear, side stays None and no "ReceiverChangedSide" key is
        /// written at all.
        /// </summary>
        protected override Task ReconfigureIfRequired()
        {
            // Add to context
            EarSide side = EarSide.None;
            // Each ear's check is passed as a lambda, so IsReconfigureRequired is queried for that
            // ear while side is being built.
            side.IncludeIf(() => IsReconfigureRequired(EarSide.Left), EarSide.Left);
            side.IncludeIf(() => IsReconfigureRequired(EarSide.Right), EarSide.Right);
            // Readers of Context.Parameters therefore meet a missing key, never a stored None
            // value.
            if (!side.IsNoEars())
            {
                Context.Parameters.Add("ReceiverChangedSide", side);
            }
            return Task.CompletedTask;
        }

        protected override async Task InitializeParametersAsync()
        {
            // The base initialization is awaited in full before the flag is set, so anything the
            // base does during initialization sees the flag in its previous state.
            await base.InitializeParametersAsync();
            this.IsSetForReceiverChanged = true;
        }

        protected override Task ProcessCalibrationOnReceiverTypeChanged()
        {
            // GetReceiverTypeChangedSide gives the ear whose receiver type differs, and the DFS
            // handler turns it into the side whose calibration is to be cleared.
            var  changedSide = GetReceiverTypeChangedSide();
            var sideToClearDFS = this.DfsCalibrationHandler.GetClearDFSForSide(changedSide);
            // Only the side is recorded here; clearing the calibration is left to whatever later
            // reads "ClearDfsSide".
            this.Context.Parameters.Add("ClearDfsSide", sideToClearDFS);

            return Task.CompletedTask;
        }
    }
}
