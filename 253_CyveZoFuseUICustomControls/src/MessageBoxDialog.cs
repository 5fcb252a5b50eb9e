/*
 * Static entry point that shows one message box at a time, either a device box or a general box,
 * and returns the button the user chose. Every Show method first calls ClosePreviousDialogs, which
 * force-closes whichever views are still referenced and clears them, then creates a fresh view,
 * copies options such as the default button onto it and calls its ShowMessage. After ShowMessage
 * returns, the message is resolved into an ObjectName and stored in LastMessage. The two static
 * view references are shared state: IsDialogShowing reads them, and ClosePreviousDialogs is the
 * only method here that sets them back to null.
 */
using System.Windows;
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using System.Collections.Generic;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class MessageBoxDialog
    {
        private static readonly object devlock = new object();
        private static DeviceMessageBox _DeviceMessageBoxView;
        private static GeneralMessageBox _GeneralMessageBoxView;

        /// <summary>
        /// Replaced on every ShowDeviceMessage call; assigning it directly changes what
        /// IsDialogShowing and ClosePreviousDialogs see.
        /// </summary>
        public static DeviceMessageBox DeviceMessageBoxView
        {
            get { return _DeviceMessageBoxView; }
            set { _DeviceMessageBoxView = value; }
        }

        public static GeneralMessageBox GeneralMessageBoxView
        {
            get { return _GeneralMessageBoxView; }
            set { _GeneralMessageBoxView = value; }
        }

        /// <summary>
        /// Set only after the view's ShowMessage returns, so while a box is open it still holds the
        /// previous message.
        /// </summary>
        public static ObjectName LastMessage { get; private set; }

        public static MessageBoxButtonOptions ShowDeviceMessage(
            object message, 
            object caption,
            MessageBoxButtonOptions buttonOptions,
            DeviceStates state,
            object details = null,
			object tip = null,
            MessageBoxButtonOptions? defaultButton = null,
			List<ObjectName> customButtonStrings = null)
        {
            // The OK starting value is always overwritten by the result of ShowMessage.
            MessageBoxButtonOptions Result = MessageBoxButtonOptions.OK;

            // Only one box is kept at a time: any open general or device box is force-closed
            // before the new one is created.
            ClosePreviousDialogs();
            DeviceMessageBoxView = new DeviceMessageBox();

            DeviceMessageBoxView.DefaultButton = defaultButton;
            Result = DeviceMessageBoxView.ShowMessage(message, caption, details, tip, buttonOptions, state, customButtonStrings);
            // An ObjectName message is kept as is; any other non-null message is treated as a
            // string ID and its ToString text is looked up, so an int 1200 is fetched under the
            // key "1200"; a null message gives null.
            LastMessage = (message is ObjectName ? message as ObjectName : message != null ? ConfigMan.Instance.StrServiceManager.GetString(message.ToString()) : null);

            return Result;
        }

        public static MessageBoxButtonOptions ShowGeneralMessage(
            object message,
            object caption,
            MessageBoxButtonOptions buttonOptions,
            DialogImages image,
            object details = null,
			object tip = null,
            MessageBoxButtonOptions? defaultButton = null,
			List<ObjectName> customButtonStrings = null,
            Window owner = null,
            bool isModal = true,
            Uri hyperlink = null)
        {
            MessageBoxButtonOptions Result = MessageBoxButtonOptions.OK;

            ClosePreviousDialogs();
            // Owner is set on creation, before ShowMessage runs; a null owner leaves the box
            // unowned.
            GeneralMessageBoxView = new GeneralMessageBox {Owner = owner};

            GeneralMessageBoxView.DefaultButton = defaultButton;
            // isModal and hyperlink are passed through only to the general view; the device
            // overloads have neither.
            Result = GeneralMessageBoxView.ShowMessage(message, caption, details, tip, buttonOptions, image, customButtonStrings, isModal, hyperlink);
            LastMessage = (message is ObjectName ? message as ObjectName : message != null ? ConfigMan.Instance.StrServiceManager.GetString(message.ToString()) : null);

            return Result;
        }

        /// <summary>
        /// Checkbox variant: isAcknowledged receives whatever the view's ShowMessage writes to its
        /// out argument.
        /// </summary>
        public static MessageBoxButtonOptions ShowDeviceMessage(
            object message,
            object caption,
            MessageBoxButtonOptions buttonOptions,
            DeviceStates state,
            string checkBoxMessage,
            out bool isAcknowledged,
            bool? isCheckAboveButtons,
            MessageBoxButtonOptions? buttonsToDisableUntilAcknowledged,
            object details = null,
			object tip = null,
            MessageBoxButtonOptions? defaultButton = null,
			List<ObjectName> customButtonStrings = null)
        {
            MessageBoxButtonOptions Result = MessageBoxButtonOptions.OK;

            ClosePreviousDialogs();
            DeviceMessageBoxView = new DeviceMessageBox();
            DeviceMessageBoxView.DefaultButton = defaultButton;
            // Copied onto the view before ShowMessage, like DefaultButton, so the view has it when
            // the box is shown.
            DeviceMessageBoxView.ButtonsToDisableUntilAcknowledged = buttonsToDisableUntilAcknowledged;
            Result = DeviceMessageBoxView.ShowMessage(message, caption, details, tip, buttonOptions, state, checkBoxMessage, out isAcknowledged, isCheckAboveButtons, customButtonStrings);
            LastMessage = (message is ObjectName ? message as ObjectName : message != null ? ConfigMan.Instance.StrServiceManager.GetString(message.ToString()) : null);

            return Result;
        }

        public static MessageBoxButtonOptions ShowGeneralMessage(
            object message,
            object caption,
            MessageBoxButtonOptions buttonOptions,
            DialogImages image,
            string checkBoxMessage,
            out bool isAcknowledged,
            bool? isCheckAboveButtons,
            MessageBoxButtonOptions? buttonsToDisableUntilAcknowledged,
            object details = null,
			object tip = null,
            MessageBoxButtonOptions? defaultButton = null,
			List<ObjectName> customButtonStrings = null,
            bool isModal = true,
            Uri hyperlink = null)
        {
            MessageBoxButtonOptions Result = MessageBoxButtonOptions.OK;

            ClosePreviousDialogs();
            // This overload takes no owner, so the new view's Owner is left unset.
            GeneralMessageBoxView = new GeneralMessageBox();
            GeneralMessageBoxView.DefaultButton = defaultButton;
            GeneralMessageBoxView.ButtonsToDisableUntilAcknowledged = buttonsToDisableUntilAcknowledged;
            Result = GeneralMessageBoxView.ShowMessage(message, caption, details, tip, buttonOptions, image, checkBoxMessage, out isAcknowledged, isCheckAboveButtons, customButtonStrings, isModal, hyperlink);
            LastMessage = (message is ObjectName ? message as ObjectName : message != null ? ConfigMan.Instance.StrServiceManager.GetString(message.ToString()) : null);

            return Result;
        }

		/// <summary>
		/// Returns true if a dialog is already showing.
		/// </summary>
		/// <returns>Boolean indicating if another dialog is already showing.</returns>
		public static bool IsDialogShowing()
		{
			// True whenever either reference is non-null; the Show methods keep their view after
			// ShowMessage returns, so this stays true until ClosePreviousDialogs runs or a
			// property is set to null.
			bool isShowing = false;

			if (GeneralMessageBoxView != null || DeviceMessageBoxView != null)
			{
				isShowing = true;
			}

			return isShowing;
		}

        public static void ClosePreviousDialogs()
        {
            if (GeneralMessageBoxView != null)
            {
                // ForceClose is set before Close on each view, and the reference is nulled
                // afterwards so a later IsDialogShowing call returns false.
                GeneralMessageBoxView.ForceClose = true;
                GeneralMessageBoxView.Close();
                GeneralMessageBoxView = null;
            }

            // Both views are checked separately, so a general box and a device box open at once
            // are both closed.
            if (DeviceMessageBoxView != null)
            {
                DeviceMessageBoxView.ForceClose = true;
                DeviceMessageBoxView.Close();
                DeviceMessageBoxView = null;
            }
        }
    }

}
