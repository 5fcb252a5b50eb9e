/*
 * Screen for DFS calibration during connection, built on the shared calibration base view model.
 * IsCalibrationRecommended uses workflow parameters to decide whether calibration should be
 * suggested: a fitting data mismatch, changed physical properties, a reconfigure request, or a
 * receiver change on a MaRIE device. When satisfy is enabled on any side, a warning block is added
 * to the both-ears content column. On initialization, the initial receiver data for each ear is
 * recorded. Continue unmutes the connected side before it tells the workflow to advance. Exit
 * sends Back before the base exit runs.
 */
using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DFSCalibrationViewModel : BaseCalibrationViewModel, IDFSCalibrationViewModel
    {
        /// <summary>
        /// Used only to ask which side has satisfy enabled, which decides whether the warning is
        /// shown.
        /// </summary>
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        /// <summary>
        /// Supplies the connected side that is unmuted on continue.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        /// <summary>
        /// String ids resolved through GetString: the header title and the satisfy warning text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Connection = "7816";
            public const string SatisfyWarning = "8025";
        }

        public DFSCalibrationViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout fullscreenLayout, IMSGChartSideContentProvider sideContentProvider, IFittingAPISessionPropertiesHandler sessionHandler, IStatemachinePresentationFactory presentationFactory, IFittingAPIDfsCalibrationHandler dfsCalibrationHandler, IEventAggregator eventAggregator, IDFSControlsViewModel controlsViewModel, IDFSUpdateDomesViewModel updateDomesViewModel, IFittingAPISatisfyHandler satisfyHandler, IFittingAPIConnectionValidation connectionValidator, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPIFeaturesHandler featuresHandler, IFittingAPIDfsCalibrationHandler calibrationHandler, IFittingAPIProgramsHandler programsHandler, ICyveZoLogger logger)
        : base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, sessionHandler, featuresHandler, presentationFactory, dfsCalibrationHandler, programsHandler, eventAggregator, controlsViewModel, updateDomesViewModel, logger)
        {
            _SatisfyHandler = satisfyHandler;
            _FeaturesHandler = featuresHandler;
            _CalibrationHandler = calibrationHandler;
            _SessionPropertiesHandler = sessionPropertiesHandler;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Connection);
        }


        protected override async Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from DFS calibration screen", XPlatform.Logging.Interfaces.Category.Info);
            IsBusy = true;
            // Unmuting happens before the workflow is told to advance, and the null parameter
            // collection carries no Back entry, unlike the one sent from OnExit.
            await UnMute(_SessionPropertiesHandler.GetConnectedSide());
            await Context.RaiseActionPerformed(null);
        }


        /// <summary>
        /// The workflow is notified with the "Back" parameter before the base exit runs, so the
        /// state takes its back handling rather than going on to fitting.
        /// </summary>
        protected override async Task OnExit()
        {
            CyveZoLogger.Instance.Log("Workflow:: Back requested from DFS calibration screen", XPlatform.Logging.Interfaces.Category.Info);
            await Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });

            await base.OnExit();
        }

        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            base.AddInteractionContentsForConcernedSide(interactionContentsPerSide);

            // The base fills the collection first. The warning is added only when satisfy is
            // enabled on some side, and it goes into the entry stored under EarSide.Both, which
            // the base is expected to have added.
            if (interactionContentsPerSide != null && _SatisfyHandler.GetSatisfyEnabledSide( )!= EarSide.None)
            {
                IObjectItemsViewModel monauralItemsViewModel = interactionContentsPerSide[EarSide.Both];
                monauralItemsViewModel.Orientation = ItemOrientation.Vertical;
                AddSatisfyInteractionContents(monauralItemsViewModel);
            }
        }

        protected override bool IsCalibrationRecommended()
        {
            bool value = false;
            // ClearDfsSide must be present in the context; the ! assumes so.
            EarSide Side = Context.Parameters["ClearDfsSide"]!.GetValueAs<EarSide>();
            // The reasons below are checked only if the session has DFS for ConcernedSide or
            // ClearDfsSide is not the no-ears value. Otherwise the result is false, even when
            // PhysicalPropertiesChanged is set.
            if (CalibrationHandler.DoesSessionHaveDFS(ConcernedSide) || !Side.IsNoEars())
            {
                // Any one reason is enough, and only the presence of each parameter counts, not
                // its value. Because |= does not short-circuit, IsMaRIEReceiverChanged is still
                // evaluated after an earlier check has set true.
                value |= Context.Parameters.Has("FittingDataMismatchSide");

                value |= Context.Parameters.Has("PhysicalPropertiesChanged");

                value |= Context.Parameters.Has("ReconfigureSide");

                value |= IsMaRIEReceiverChanged(ConcernedSide);
            }
            return value;
        }

        private void AddSatisfyInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layout = PresentationFactory.CreateLayoutViewModel(LayoutTypes.ImportantInformation);

                layout.Title.Text = GetString(RuntimeStrings.SatisfyWarning);
                layout.Thumbnail.Content = ProgressStates.Warning;

                var layoutContainer = PresentationFactory.CreateBindableContentControlViewModel(layout);

                // Index 1 places the warning after the first item already in the column instead of
                // at the top.
                itemsViewModel.InsertContent(1, layoutContainer);
            }
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // Receiver data for both ears is stored in the base's PreviousReceiverPerSide,
            // whatever ConcernedSide is, and both parameters must be present.
            PreviousReceiverPerSide.Add(EarSide.Right, Context.Parameters["RightInitialReceiverData"]!.GetValueAs<ReceiverData>());
            PreviousReceiverPerSide.Add(EarSide.Left, Context.Parameters["LeftInitialReceiverData"]!.GetValueAs<ReceiverData>());
        }

        /// <summary>
        /// Each ear contained in side is checked on its own, and either ear can make the result
        /// true. The ear's session calibration must be a MaRIE configuration, its discovered error
        /// must be ReceiverChanged, and no ReconfigureSide parameter may exist. Absent parameters
        /// read as null and leave that ear false. Example: with side Both, a left MaRIE device
        /// reporting ReceiverChanged and a right device with no error, the result is true.
        /// </summary>
        private bool IsMaRIEReceiverChanged(EarSide side)
        {
            bool value = false;
            if (side.ContainsSide(EarSide.Left))
            {
                IDeviceCalibration? deviceCalibration = Context.Parameters["LeftDeviceSessionCalibration"]?.GetValueAs<IDeviceCalibration>();
                DiscoveredItemError? discoveredItemError = Context.Parameters["LeftDiscoveredItemError"]?.GetValueAs<DiscoveredItemError>();
                if (deviceCalibration != null
                    && deviceCalibration.DeviceConfig == DeviceConfiguration.MaRIE
                    && discoveredItemError != null
                    && discoveredItemError.DeviceError == DeviceError.ReceiverChanged
                    && Context.Parameters.Has("ReconfigureSide") == false)
                {
                    value = true;
                }
            }

            if (side.ContainsSide(EarSide.Right))
            {
                IDeviceCalibration? deviceCalibration = Context.Parameters["RightDeviceSessionCalibration"]?.GetValueAs<IDeviceCalibration>();
                DiscoveredItemError? discoveredItemError = Context.Parameters["RightDiscoveredItemError"]?.GetValueAs<DiscoveredItemError>();

                if (deviceCalibration != null
                    && deviceCalibration.DeviceConfig == DeviceConfiguration.MaRIE
                    && discoveredItemError != null
                    && discoveredItemError.DeviceError == DeviceError.ReceiverChanged
                    && Context.Parameters.Has("ReconfigureSide") == false)
                {
                    value = true;
                }
            }

            return value;
        }
    }
}
