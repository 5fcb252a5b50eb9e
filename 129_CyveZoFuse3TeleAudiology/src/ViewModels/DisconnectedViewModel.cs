/*
 * Fills the inherited ErrorViewModel with patient-disconnected content. The title, message and
 * action label are looked up from the string service by runtime string ID, and the message type is
 * always ProgressStates.Error. The constructor only forwards its dependencies to the base class.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Prism.Events;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class DisconnectedViewModel : ErrorViewModel, IDisconnectedViewModel
    {
        public DisconnectedViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IComponentFactory componentFactory,
            IBindableFactory bindableFactory,
            ICyveZoLogger logger) : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
         
        }

        public override ObjectName GetErrorTitle()
        {
            // GetString resolves the runtime ID through the string service passed to the base
            // constructor.
            return GetString(RunTimeStringIDs.PatientDisconnected);
        }

        public override ObjectName GetErrorMessage()
        {
            return GetString(RunTimeStringIDs.PatientDisconnectedMessage);
        }

        public override ProgressStates GetMessageType()
        {
            return ProgressStates.Error;
        }

        public override ObjectName GetActionLabel()
        {
            return GetString(RunTimeStringIDs.Close);
        }

        /// <summary>
        /// Private to this class; these IDs are used only by the overrides above.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Close = "2874";
            public const string PatientDisconnected = "10628";
            public const string PatientDisconnectedMessage = "10433";
        }
    }
}
