/*
 * Shows a rounded message box as a modal or non-modal window and reports which button the user
 * chose. Each public ShowMessage overload forwards to one of two private routines, one keyed by
 * device state and one by dialog image. Each routine picks an owner, clears the override cursor,
 * loads the view model through SetValues and then shows the window. The view model is the shared
 * state: it becomes the DataContext in OnInitialized, receives Close as its CloseView callback,
 * and holds the selected option and acknowledgement that are read back after showing. OnClosing
 * keeps the window open until a selection exists or ForceClose is set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.Config;
using System.Collections.Generic;
using CyveZo.Fuse.UI.Support;
using System.ComponentModel;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Rounded message box dialog.
    /// </summary>
    public class BaseMessageBox : RoundedDialog
    {
        /// <summary>
        /// Key under which LocalStrings is registered with UIStringHelper in the constructor.
        /// </summary>
        private const string BASE_MESSAGE_BOX = "BaseMessageBox";
        private BaseMessageBoxViewModel _ViewModel;
        /// <summary>
        /// Holds the state bound to the window. DefaultButton, ButtonsToDisableUntilAcknowledged,
        /// OnInitialized and both show routines dereference it, so it must stay non-null, whereas
        /// OnClosing tolerates null.
        /// </summary>
        public BaseMessageBoxViewModel ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; }
        }

        /// <summary>
        /// Passes straight through to the view model's Default, so reads and writes always reflect
        /// the current view model instance.
        /// </summary>
        public MessageBoxButtonOptions? DefaultButton
        {
            get { return _ViewModel.Default; }
            set { _ViewModel.Default = value; }
        }

        public MessageBoxButtonOptions? ButtonsToDisableUntilAcknowledged
        {
            get { return _ViewModel.ButtonsToDisableUntilAcknowledged; }
            set { _ViewModel.ButtonsToDisableUntilAcknowledged = value; }
        }

        /// <summary>
        /// Since we now only close by clicking the X button
        /// we need a mechanism to close the dialog.
        /// This flag needs to be set to True to force close.
        /// </summary>
        private bool _ForceClose = false;

        /// <summary>
        /// Closes this dialog when set to True.
        /// </summary>
        public bool ForceClose
        {
            get { return _ForceClose; }
            set { _ForceClose = value; }
        }

        internal class LocalStrings
        {
            public const string ShowDetails = "4170";
            public const string HideDetails = "4171";
        }

        public BaseMessageBox()
        {
            UIStringHelper.Instance.AddStrings(BASE_MESSAGE_BOX, typeof(LocalStrings));
            // Each window gets a fresh view model, so a selection or acknowledgement from one box
            // never carries into another.
            _ViewModel = new BaseMessageBoxViewModel(ConfigMan.Instance.StrServiceManager, Application.Current.Resources);
            this.Closing += OnClosing;
        }

        /// <summary>
        /// Shows the message box with an image matching the device state.
        /// </summary>
        /// <returns>The selected message box option.</returns>
        public MessageBoxButtonOptions ShowMessage(object message, object caption, object details, object tips, MessageBoxButtonOptions buttonOptions, DeviceStates state, List<ObjectName> customButtonStrings = null)
        {
            this.ShowMessageWithDeviceStatus(message, caption, details, tips, buttonOptions, state, string.Empty, null, customButtonStrings);
            // For a modal dialog this runs after the window closes; for a non-modal one it runs at
            // once and may still be Unknown.
            return _ViewModel.SelectedButtonOption;
        }
        /// <summary>
        /// Works like the first overload but also returns whether the acknowledgement check box was
        /// ticked, read from the view model after showing.
        /// </summary>
        public MessageBoxButtonOptions ShowMessage(object message, object caption, object details, object tips, MessageBoxButtonOptions buttonOptions, DeviceStates state, string checkBoxMessage, out bool isAcknowledged, bool? isCheckAboveButtons, List<ObjectName> customButtonStrings = null)
        {
            this.ShowMessageWithDeviceStatus(message, caption, details, tips, buttonOptions, state, checkBoxMessage, isCheckAboveButtons, customButtonStrings);
            isAcknowledged = _ViewModel.AcknowledgeChecked;
            return _ViewModel.SelectedButtonOption;
        }

        /// <summary>
        /// This image-based overload can run non-modally and carry a hyperlink, which the
        /// device-state overloads cannot.
        /// </summary>
        public MessageBoxButtonOptions ShowMessage(object message, object caption, object details, object tips, MessageBoxButtonOptions buttonOptions, DialogImages image, List<ObjectName> customButtonStrings = null, bool isModal = true, Uri hyperlink = null)
        {
            this.ShowMessageWithDialogImage(message, caption, details, tips, buttonOptions, image, string.Empty, null, customButtonStrings, isModal, hyperlink);
            return _ViewModel.SelectedButtonOption;
        }
        public MessageBoxButtonOptions ShowMessage(object message, object caption, object details, object tips, MessageBoxButtonOptions buttonOptions, DialogImages image, string checkBoxMessage, out bool isAcknowledged, bool? isCheckBoxAboveButtons, List<ObjectName> customButtonStrings = null, bool isModal = true, Uri hyperlink = null)
        {
            this.ShowMessageWithDialogImage(message, caption, details, tips, buttonOptions, image, checkBoxMessage, isCheckBoxAboveButtons, customButtonStrings, isModal, hyperlink);
            isAcknowledged = _ViewModel.AcknowledgeChecked;
            return _ViewModel.SelectedButtonOption;
        }

        /// <summary>
        /// Cancel close event when there's no button selected (as set by the __No Button__).
        /// </summary>
        void OnClosing(object sender, CancelEventArgs e)
        {
            // Example: with Unknown selected and ForceClose false, a close from the title bar or
            // from CloseView is cancelled; once a button sets a real option, or ForceClose is
            // true, the close goes through.
            e.Cancel = (this.ViewModel != null
                && this.ViewModel.SelectedButtonOption == MessageBoxButtonOptions.Unknown
                && !_ForceClose);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Width stays as set while height follows the content, so the window grows or shrinks
            // vertically with what it shows.
            this.SizeToContent = SizeToContent.Height;

            this.DataContext = this.ViewModel;
            // Gives the view model a way to close the window, though OnClosing still cancels that
            // close while the selection is Unknown.
            this.ViewModel.CloseView = new Action(this.Close);
        }

        /// <summary>
        /// Every caller relies on the default isModal, so this path always shows modally and blocks
        /// until the window closes.
        /// </summary>
        private void ShowMessageWithDeviceStatus(object message, object caption, object details, object tips, MessageBoxButtonOptions requested, DeviceStates state, string checkBoxMessage, bool? isCheckBoxAboveButtons, List<ObjectName> customButtonStrings, bool isModal = true)
        {
            // As in the image variant, the main window becomes owner only when loaded.
            if (this.Owner == null
                && Application.Current.MainWindow != null
                && Application.Current.MainWindow.IsLoaded)
                this.Owner = Application.Current.MainWindow;
            // The current override cursor, such as a busy cursor, is saved and cleared so the
            // dialog shows the normal pointer; finally restores it even if showing throws.
            Cursor overrideCursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = null;
                this.ViewModel.SetValues(message, checkBoxMessage, isCheckBoxAboveButtons, caption, details, tips, requested, state, customButtonStrings, null);
                if (isModal)
                {
                    // Blocks until the window closes, so the caller then reads the final
                    // selection.
                    this.ShowDialog();
                }
                else
                {
                    // Returns at once, so the cursor is restored while the window is still open.
                    this.Show();
                }
            }
            finally
            {
                Mouse.OverrideCursor = overrideCursor;
            }
        }

        /// <summary>
        /// Set/override standard Dialog image.
        /// </summary>
        private void ShowMessageWithDialogImage(object message, object caption, object details, object tips, MessageBoxButtonOptions requested, DialogImages image, string checkBoxMessage, bool? isCheckBoxAboveButtons, List<ObjectName> customButtonStrings, bool isModal = true, Uri hyperlink = null)
        {
            // Only a loaded main window becomes owner, because WPF refuses an owner window that
            // has not yet been shown.
            if (this.Owner == null
                && Application.Current.MainWindow != null
                && Application.Current.MainWindow.IsLoaded)
                this.Owner = Application.Current.MainWindow;
            // when no owner, center on screen
            if (this.Owner == null)
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Cursor overrideCursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = null;
                // The hyperlink is forwarded only on this path; the device-state path passes null
                // in its place.
                this.ViewModel.SetValues(message, checkBoxMessage, isCheckBoxAboveButtons, caption, details, tips, requested, image, customButtonStrings, hyperlink);

                if (isModal)
                {
                    this.ShowDialog();
                }
                else
                {
                    this.Show();
                }
            }
            finally
            {
                Mouse.OverrideCursor = overrideCursor;
            }
        }
    }
}
