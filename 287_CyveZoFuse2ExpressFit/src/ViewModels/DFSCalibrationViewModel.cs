/*
 * Runs the calibration screen of the ExpressFit flow, reusing the base calibration view model with
 * the header hidden and a Cancel/Back secondary footer. Continue first runs the base step, then
 * either shows a must-calibrate dialog and stays put, or unmutes the connected side and reports
 * the step as done to the state machine context. Back reports an action carrying a "Back" flag.
 * Cancel and the region's exit action request termination of the context.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class DFSCalibrationViewModel : 
        BaseCalibrationViewModel, 
        IDFSCalibrationViewModel, 
        IRegionContextAware<IExpressFitRegionContext>
    {
        /// <summary>
        /// The header is suppressed as a whole; GetHeaderTitle returning null also keeps the title
        /// off the screen.
        /// </summary>
        public override bool IncludeHeader => false;
        /// <summary>
        /// InitializeAsync writes to this without a null check, so the region context must be
        /// assigned before initialization runs.
        /// </summary>
        public IExpressFitRegionContext RegionContext { get; set; }

        public DFSCalibrationViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout fullscreenLayout,                            
            IMSGChartSideContentProvider sideContentProvider,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIFeaturesHandler featuresHandler,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
            IFittingAPIProgramsHandler programsHandler,
            IEventAggregator eventAggregator,
            IDFSControlsViewModel controlsViewModel,
            IDFSUpdateDomesViewModel updateDomesViewModel,
            IFittingAPIConnectionValidation connectionValidator,
            ICyveZoLogger logger)
            : base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, sessionHandler, 
                  featuresHandler, presentationFactory, dfsCalibrationHandler, programsHandler, eventAggregator,
                  controlsViewModel, updateDomesViewModel, logger)
        {        
        }

        #region Overrides        

        protected override ObjectName GetHeaderTitle()
        {
            return null; // To remove Header Title from screen
        }

        protected override async Task OnContinue()
        {
            await base.OnContinue();

            // While calibration is still required, the dialog is shown and no action is raised, so
            // the state machine stays on this screen until the user calibrates.
            if (CalibrationHandler.IsCalibrationRequired())
            {
                await ShowMustCalibrateMessage();
            }
            else
            {
                // Only the side reported as connected by the session handler is unmuted, and this
                // happens before the transition is raised.
                await UnMute(SessionHandler.GetConnectedSide());

                // No parameters are passed, which separates a Continue from OnExit, where the
                // collection carries Back = true.
                await Context.RaiseActionPerformed(null);
            }
        }

        protected override Task OnExit()
        {
            // The "Back" key set to true lets whoever handles the action tell a Back press apart
            // from a Continue, which raises with null.
            return Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
        }
        #endregion Overrides


        #region On Initialize Async
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();            

            // The footer is built after base initialization, so it is laid out on top of whatever
            // the base class has already set up.
            ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems());

            // Exiting ExpressFit from outside takes the same path as the Cancel button. The
            // can-exit check always returns true, so this screen never vetoes an exit.
            RegionContext.ExitExpressFitAction = OnCancel;
            RegionContext.CanExitExpressFitFunction = () => { return true; };
        }
        #endregion On Initialize Async

        #region Footer Items
        private IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            IList<IBindableUIElementViewModel> footerItems = new List<IBindableUIElementViewModel>();

            // Cancel Footer Button
            ICommand homeCommand = new DelegateCommand(() => { OnCancel().Await(); });
            // Cancel is added before Back, so it comes first in the footer list, and both use the
            // Tertiary button style.
            footerItems.Add(PresentationFactory.CreateFooterItem(homeCommand, 
                GetString(RuntimeStrings.Cancel), null, null, "",FooterButtonType.Tertiary));
            
            // Back Footer button
            ICommand onExitCommand = new DelegateCommand(() => { this.OnExit().Await(); });
            footerItems.Add(PresentationFactory.CreateFooterItem(onExitCommand, GetString(RuntimeStrings.Back), null, null, "",FooterButtonType.Tertiary));

            return footerItems;
        }

        
        #endregion Footer Items

        #region Must calibrate dialog

        private Task ShowMustCalibrateMessage()
        {
            IMessageViewParameter message = new MessageViewParameter
            {
                Message = StringService.GetString(RuntimeStrings.CalibrationRequiredForMaRIEMessage),
                Thumbnail = ProgressStates.Error,
                PositiveLabel = StringService.GetString("2197")
            };

            IDialogParameters parameter = new DialogParameters();
            parameter.Add("Title", StringService.GetString(RuntimeStrings.CalibrRequiredMaRIETitle));
            parameter.Add("MessageViewParameter", message);

            // With no dialog service, a completed task is returned, so OnContinue still finishes
            // without showing anything.
            return CyveZoDialogService?.ShowDialogAsync("MessageView", parameter) ?? Task.CompletedTask;
        }

        #endregion Must calibrate dialog

        #region Cancel()

        private Task OnCancel()
        {
            // Cancel ends the whole context rather than stepping back one screen as OnExit does.
            return Context.RequestTermination();
        }

        #endregion Cancel()

        #region Runtime-Strings
        /// <summary>
        ///  All strings displayed in the UI.
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// These are keys passed to the string service, and the displayed text is looked up
            /// when GetString is called.
            /// </summary>
            public const string Cancel = "2190";
            public const string Back = "7617";
            public const string CalibrRequiredMaRIETitle = "10485";
            public const string CalibrationRequiredForMaRIEMessage = "10455";
        }



        #endregion Runtime-Strings

    }
}
