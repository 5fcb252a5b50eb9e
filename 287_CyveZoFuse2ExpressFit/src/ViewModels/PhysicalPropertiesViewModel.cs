/*
 * Runs the express fit physical properties step on top of PhysicalPropertiesBaseViewModel. During
 * initialization it adds a secondary footer with a Cancel button and publishes a cancel check and
 * a cancel action into the region context, so an outer exit control can end the flow. Continue
 * applies the selected properties for each concerned side and passes them to the state machine
 * context. Exit reports "Back" instead. The concerned side is read from the context's
 * "DetectedSide" parameter.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using System.Collections.Generic;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class PhysicalPropertiesViewModel : PhysicalPropertiesBaseViewModel, IPhysicalPropertiesViewModel, IRegionContextAware<IExpressFitRegionContext>
    {
        #region Properties

        /// <summary>
        /// Hides the header for this screen.
        /// </summary>
        public override bool IncludeHeader => false;
        /// <summary>
        /// Set from outside this class. It must be assigned before InitializeAsync runs, because
        /// InitializeAsync writes to it without a null check.
        /// </summary>
        public IExpressFitRegionContext RegionContext { get; set; }

        #endregion Properties

        #region Constructors

        public PhysicalPropertiesViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IEventAggregator eventAggregator,
            IAudiogramChartAndInstrumentContentProvider sideContentProvider,
            IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
            IStatemachinePresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IControlsExtendedFactory controlsExtendedFactory,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIReconfigurationHandler reconfigurationHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            ILogger logger)
                : base(
              stringService,
              cyvezoDialogService,
              screenLayout,
              eventAggregator,
              sideContentProvider,
              physicalPropertiesHandler,
              presentationFactory,
              bindableFactory,
              controlsExtendedFactory,
              sessionProperties,
              reconfigurationHandler,
              crosBiCrosHandler,
              logger)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Key for the Cancel label of the secondary footer button.
        /// </summary>
        private static class RuntimeStrings
        {
            #region Constants

            public const string Cancel = "2190";

            #endregion Constants
        }
        /// <summary>
        /// Runs base initialization first, then adds the secondary footer, then hands the cancel
        /// hooks to the region context.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            this.ScreenLayout.InitializeSecondaryFooter(this.GetSecondaryFooterItems());
            // Both the region context exit hooks and the footer button point to the same OnCancel
            // path, so either way the flow ends through RequestTermination.
            RegionContext.CanExitExpressFitFunction = CanCancel;
            RegionContext.ExitExpressFitAction = OnCancel;
        }

        /// <summary>
        /// Awaits the base continue logic before doing anything else. For each side in
        /// ConcernedSide it reads the selected properties, applies them, and stores them under a
        /// side-specific key. When both sides are concerned, the right side is applied and added
        /// before the left.
        /// </summary>
        protected override async Task OnContinue()
        {
            await base.OnContinue();
            var parameters = new ParameterCollection();
            // Reused for each side, and reassigned before every use.
            PhysicalProperties physicalProperties;
            if (this.ConcernedSide.ContainsSide(EarSide.Right))
            {
                physicalProperties = this.GetPhysicalProperties(EarSide.Right);
                await this.ApplySelectedPhysicalPropertiesForSide(EarSide.Right, physicalProperties);
                parameters.Add("RightPhysicalProperties", physicalProperties);
            }
            if (this.ConcernedSide.ContainsSide(EarSide.Left))
            {
                physicalProperties = this.GetPhysicalProperties(EarSide.Left);
                await this.ApplySelectedPhysicalPropertiesForSide(EarSide.Left, physicalProperties);
                parameters.Add("LeftPhysicalProperties", physicalProperties);
            }
            // Raised even when neither side matched; in that case the parameter collection is
            // empty.
            await this.Context.RaiseActionPerformed(parameters);
        }
        /// <summary>
        /// Reports "Back" as true to the state machine instead of terminating, unlike OnCancel.
        /// </summary>
        protected override Task OnExit()
        {
            return this.Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
        }

        protected override void SetConcernedSide()
        {
            // Converts the context's "DetectedSide" parameter into an EarSide.
            this.ConcernedSide = this.Context.Parameters["DetectedSide"].GetValueAs<EarSide>();
        }
        /// <summary>
        /// Cancel is always allowed on this screen.
        /// </summary>
        private bool CanCancel()
        {
            return true;
        }
        private Task OnCancel()
        {
            return Context.RequestTermination();
        }

        /// <summary>
        /// Builds a list with a single Cancel button, whose command runs OnCancel through Await().
        /// </summary>
        private IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            IList<IBindableUIElementViewModel> items = new List<IBindableUIElementViewModel>();
            ICommand cancelCommand = new DelegateCommand(() => { OnCancel().Await(); });
            items.Add(this.PresentationFactory.CreateFooterItem(cancelCommand, GetString(RuntimeStrings.Cancel)));
            return items;
        }
        #endregion Methods
    }
}
