/*
 * Collects the selected physical properties for each ear the flow concerns, applies them to the
 * devices and then passes them to the state-machine context as parameters. The concerned side
 * comes from the context's ReconfigureSide parameter, not from the connected side. On continue,
 * one apply delegate and one parameter entry are built for each concerned side. Both applies then
 * run in sequence on a background task. Only after that finishes are the action raised and the
 * base continue handler run. Exit requests termination of the flow before the base exit handler.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels
{
    public class PhysicalPropertiesViewModel : PhysicalPropertiesBaseViewModel, IPhysicalPropertiesViewModel
    {
        /// <summary>
        /// Keys passed to GetString; the values are lookup keys, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string PhysicalProperties = "3052";
            public const string Title = "9536";
            public const string Vent = "9537";
            public const string Tube = "9539";
            public const string DomeSize = "1541";

            public const string VentTooltip = "9540";
        }

        public PhysicalPropertiesViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout, IEventAggregator eventAggregator, IAudiogramChartAndInstrumentContentProvider sideContentProvider,
            IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler, IStatemachinePresentationFactory presentationFactory, IBindableFactory bindableFactory,
            IControlsExtendedFactory controlsExtendedFactory, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIReconfigurationHandler reconfigurationHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            ILogger logger)
            : base(stringService, cyvezoDialogService, screenLayout, eventAggregator, sideContentProvider, physicalPropertiesHandler, presentationFactory, bindableFactory, controlsExtendedFactory, sessionProperties, reconfigurationHandler, crosBiCrosHandler, logger)
        {
        }

        protected override void SetConcernedSide()
        {
            // Reads the side from the context parameters, so Context must be set before this runs;
            // GetValueAs converts the stored value to EarSide.
            ConcernedSide = Context.Parameters["ReconfigureSide"].GetValueAs<EarSide>();
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.PhysicalProperties);
        }

        protected override async Task OnContinue()
        {
            // Parameter names follow the side, RightPhysicalProperties and LeftPhysicalProperties;
            // a side outside ConcernedSide gets neither an entry nor an apply delegate.
            ParameterCollection parameters = new ParameterCollection();
            Func<Task> applyActionForLeft = null;
            Func<Task> applyActionForRight = null;

            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                // The properties are read once and captured by the delegate, so the value that is
                // applied is the same one placed in the parameters.
                PhysicalProperties rightPhysicalProperties = GetPhysicalProperties(EarSide.Right);
                applyActionForRight = () => ApplySelectedPhysicalPropertiesForSide(EarSide.Right, rightPhysicalProperties, true);
                parameters.Add("RightPhysicalProperties", rightPhysicalProperties);
            }

            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                PhysicalProperties leftPhysicalProperties = GetPhysicalProperties(EarSide.Left);
                applyActionForLeft = () => ApplySelectedPhysicalPropertiesForSide(EarSide.Left, leftPhysicalProperties, true);
                parameters.Add("LeftPhysicalProperties", leftPhysicalProperties);
            }

            // The apply runs on a background thread and is awaited before the action is raised,
            // so apply failures reach this method.
            await ApplySelectedPhysicalProperties(applyActionForLeft, applyActionForRight);
            // Raised only after both applies have finished; a failed apply throws before this
            // line, so no action is raised.
            await Context.RaiseActionPerformed(parameters);

            await base.OnContinue();
        }

        protected override async Task OnExit()
        {
            await Context.RequestTermination();
            await base.OnExit();
        }

        /// <summary>
        /// Left and right are applied in turn on a background thread, each awaited before the next;
        /// the task is returned so the caller can await it and observe exceptions.
        /// </summary>
        private Task ApplySelectedPhysicalProperties(Func<Task> applyActionForLeft, Func<Task> applyActionForRight)
        {
            // Left always runs before right, and a null delegate becomes an already completed
            // task, so a side that is not concerned is skipped. A fault in the left apply keeps
            // the right one from starting.
            return Task.Run(async () =>
            {
                await (applyActionForLeft?.Invoke() ?? Task.CompletedTask);
                await (applyActionForRight?.Invoke() ?? Task.CompletedTask);
            });
        }
    }
}
