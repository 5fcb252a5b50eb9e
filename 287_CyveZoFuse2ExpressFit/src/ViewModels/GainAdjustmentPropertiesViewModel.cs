/*
 * Implements the gain adjustment screen of the express fit flow on top of a shared base view
 * model, which receives no session properties handler. On Continue it applies the chosen gain
 * adjustment properties to each ear named by ConcernedSide. It then reports them to the state
 * machine context, with one parameter per side. Exit reports a "Back" result. Cancel asks the
 * context to terminate, and it is reachable both from a footer item and from the region context's
 * ExitExpressFitAction. ConcernedSide is taken from the context's "DetectedSide" parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class GainAdjustmentPropertiesViewModel : GainAdjustmentPropertiesBaseViewModel, IGainAdjustmentPropertiesViewModel, IRegionContextAware<IExpressFitRegionContext>
    {
        /// <summary>
        /// The shared header is turned off for this screen.
        /// </summary>
        public override bool IncludeHeader => false;

        /// <summary>
        /// Must be assigned before InitializeAsync runs, because initialization writes
        /// ExitExpressFitAction onto it.
        /// </summary>
        public IExpressFitRegionContext RegionContext { get; set; }

        public GainAdjustmentPropertiesViewModel(IStringServiceManager stringService,
                                                ICyveZoDialogService cyvezoDialogService,
                                                IStateMachineScreenLayout screenLayout,
                                                IEventAggregator eventAggregator,
                                                IAudiogramChartAndInstrumentContentProvider sideContentProvider,
                                                IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
                                                IStatemachinePresentationFactory presentationFactory,
                                                IBindableFactory bindableFactory,
                                                ICyveZoLogger logger)
        : base(stringService, cyvezoDialogService, screenLayout, eventAggregator, sideContentProvider, physicalPropertiesHandler, presentationFactory, bindableFactory, (IFittingAPISessionPropertiesHandler)null)
        {
        }

        public override async Task InitializeAsync()
        {
            // Base initialization runs first so the base setup is in place before the secondary
            // footer and exit hook are added.
            await base.InitializeAsync();
            ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems());
            // Leaving express fit from the surrounding region now ends the state machine the same
            // way as the footer's cancel item.
            RegionContext.ExitExpressFitAction = OnCancel;
        }

        protected override async Task OnContinue()
        {
            await base.OnContinue();
            var parameters = new ParameterCollection();

            // The right ear is handled before the left, and each apply is awaited before the next
            // starts. For EarSide.Both, both keys end up in the collection; for a single side,
            // only that side's key is added.
            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                var gainAdjustmentProperties = GetGainAdjustmentProperties(EarSide.Right);
                await ApplySelectedGainAdjustmentPropertiesForSide(EarSide.Right, gainAdjustmentProperties);
                // The properties sent to the context are the same object that was just applied to
                // the device side.
                parameters.Add("RightGainAdjustmentProperties", gainAdjustmentProperties);

            }
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                var gainAdjustmentProperties = GetGainAdjustmentProperties(EarSide.Left);
                await ApplySelectedGainAdjustmentPropertiesForSide(EarSide.Left, gainAdjustmentProperties);
                parameters.Add("LeftGainAdjustmentProperties", gainAdjustmentProperties);
            }

            // Raised only after every applicable side has been applied.
            await Context.RaiseActionPerformed(parameters);
        }

        protected override Task OnExit()
        {
            // A "Back" entry set to true lets the state machine tell this result apart from the
            // Continue result, which carries per-side property keys.
            return Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
        }

        protected override void SetConcernedSide()
        {
            ConcernedSide = Context.Parameters["DetectedSide"].GetValueAs<EarSide>();
        }

        /// <summary>
        /// Ends the whole state machine run instead of stepping back one screen.
        /// </summary>
        private Task OnCancel() => Context.RequestTermination();

        #region List Generators
        private IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            IList<IBindableUIElementViewModel> secondaryFooterItems = new List<IBindableUIElementViewModel>();

            // Wraps the asynchronous cancel in a synchronous command so it can be bound to the
            // footer button.
            ICommand leaveInstructionCommand = new DelegateCommand(() => OnCancel().Await());
            secondaryFooterItems.Add(PresentationFactory.CreateFooterItem(leaveInstructionCommand, GetString(RuntimeStrings.Cancel)));

            return secondaryFooterItems;
        }
        #endregion

        private static class RuntimeStrings
        {
            #region Footer
            /// <summary>
            /// Resource key resolved through GetString, not display text.
            /// </summary>
            public const string Cancel = "2190";
            #endregion
        }
    }
}
