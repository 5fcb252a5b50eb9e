using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// The windows the save asks the user through live in the UI parts above the controller (253's
    /// MessageBoxDialog, 224's SaveDialog, which reach the controller through IFrameWorkController);
    /// the program's start hands them to the controller here. Unset, a message answers with its
    /// default button and the save dialog is not shown.
    /// </summary>
    public partial class FrameWorkController
    {
        /// <summary>MessageBoxDialog.ShowGeneralMessage: message, caption, buttons, image, default button.</summary>
        public static Func<object, object, MessageBoxButtonOptions, DialogImages, MessageBoxButtonOptions?, MessageBoxButtonOptions> GeneralMessageHandler { get; set; }

        /// <summary>MessageBoxDialog.ShowDeviceMessage: message, caption, buttons, device state.</summary>
        public static Func<object, object, MessageBoxButtonOptions, DeviceStates, MessageBoxButtonOptions> DeviceMessageHandler { get; set; }

        /// <summary>224's SaveDialog shown modally for the save option; its ConnectionWindowResult.</summary>
        public static Func<IFrameWorkController, DeviceSaveOptions, ConnectionWindowResults> SaveDialogHandler { get; set; }

        private static MessageBoxButtonOptions ShowGeneralMessage(object message, object caption, MessageBoxButtonOptions buttonOptions, DialogImages image,
            object details = null, object tip = null, MessageBoxButtonOptions? defaultButton = null)
        {
            return GeneralMessageHandler != null
                ? GeneralMessageHandler(message, caption, buttonOptions, image, defaultButton)
                : defaultButton ?? MessageBoxButtonOptions.Unknown;
        }

        private static MessageBoxButtonOptions ShowDeviceMessage(object message, object caption, MessageBoxButtonOptions buttonOptions, DeviceStates state)
        {
            return DeviceMessageHandler != null ? DeviceMessageHandler(message, caption, buttonOptions, state) : buttonOptions;
        }

        private ConnectionWindowResults? ShowSaveDialog(DeviceSaveOptions option)
        {
            return SaveDialogHandler != null ? SaveDialogHandler(this, option) : (ConnectionWindowResults?)null;
        }
    }
}
