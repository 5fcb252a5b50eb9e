/*
 * Specializes the OpenTok error view model for a failed device selection by supplying the two
 * exception names the base class asks for through overrides. The class adds no state of its own,
 * and the two overrides only choose which ExceptionType member names the inherited error handling
 * receives.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    /// <summary>
    /// DeviceSelectionFailed View Model
    /// </summary>
    public sealed class DeviceSelectionFailedViewModel : OpenTokErrorViewModel, IDeviceSelectionFailedViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceSelectionFailedViewModel(IStringServiceViewModel stringServiceViewModel,
                                              ICyveZoDialogService cyvezoDialogService,
                                              IEventAggregator eventAggregator,
                                              IComponentFactory componentFactory,
                                              IBindableFactory bindableFactory,
                                              ICyveZoLogger logger)
           : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        /// <summary>
        /// Get ExceptionName
        /// </summary>
        public override string GetExceptionName()
		{
            // nameof yields the member name as a compile-time string, so renaming the
            // ExceptionType member changes the returned text along with it.
            return nameof(ExceptionType.SelectDeviceError);
        }

        /// <summary>
        /// Get Inner ExceptionName
        /// </summary>
		public override string GetInnerExceptionName()
        {
            // Paired with GetExceptionName; the inner name is the SelectDeviceInnerError member
            // name, fixed at compile time rather than read at run time.
            return nameof(ExceptionType.SelectDeviceInnerError);
        }
    }
}
