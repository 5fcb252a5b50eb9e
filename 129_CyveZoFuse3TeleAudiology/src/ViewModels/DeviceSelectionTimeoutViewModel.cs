/*
 * Supplies the error content for a device-selection timeout: no title and a single fixed message
 * resolved from a string ID. All other dialog behavior is inherited from ErrorViewModel; the class
 * keeps no state and reads no navigation parameters.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using Prism.Events;
using Prism.Regions;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    /// <summary>
    /// DeviceSelectionTimeoutViewModel
    /// </summary>
    public sealed class DeviceSelectionTimeoutViewModel : ErrorViewModel, IDeviceSelectionTimeoutViewModel
    {
        /// <summary>
        /// RunTimeStringIDs
        /// </summary>
        private static class RunTimeStringIDs
        {
            /// <summary>
            /// The timeout is reported to the user under the no-internet-connection string, the
            /// only text this class resolves.
            /// </summary>
            public const string NoInternetConnection = "10633";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceSelectionTimeoutViewModel(IStringServiceViewModel stringServiceViewModel,
                                               ICyveZoDialogService cyvezoDialogService,
                                               IEventAggregator eventAggregator,
                                               IComponentFactory componentFactory,
                                               IBindableFactory bindableFactory,
                                               ICyveZoLogger logger)
           : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        /// <summary>
        /// GetErrorTitle
        /// </summary>
        public override ObjectName GetErrorTitle()
        {
            // Returns null, so no title ObjectName is supplied for this error.
            return null;
        }

        /// <summary>
        /// GetErrorMessage
        /// </summary>
        public override ObjectName GetErrorMessage()
        {
            // Resolved on each call through the inherited GetString with the fixed ID and no
            // formatting arguments, so the message never varies with the session.
            return GetString(RunTimeStringIDs.NoInternetConnection);
        }
    }
}
