using System;
using System.Windows;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.UI.Popups.ViewModels;
using Cyvezo.Fuse.UI.Popups.Common;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.CustomWindows.DomainBase.Common;

namespace Cyvezo.Fuse.UI.Popups.Views
{
    public partial class PopupDialog : RoundedDialog
    {
        #region Properties

        /// <summary>
        /// No default value is registered, so the view model is null until Loaded creates it.
        /// </summary>
        public static readonly DependencyProperty PopupDialogViewModelProperty =
            DependencyProperty.Register("PopupDialogViewModel", typeof(PopupDialogViewModel), typeof(PopupDialog));

        private readonly ISession _Session;
        private readonly IFrameWorkController _FrameworkController;
        private readonly IStringServiceManager _StringService;
        private readonly PopupDialogs _PopupDialog;
        private PopupDialogSizes _PopupDialogSizes;

        #endregion

        #region Constructor

        /// <summary>
        /// Parameterless Contructor for the popup window
        /// </summary>
        public PopupDialog() : this(null, null, null, PopupDialogs.None) { }

        /// <summary>
        /// Parameterized Constructor for the popup window
        /// </summary>
        /// <param name="session">Passed in session</param>
        /// <param name="stringService">Passed in string service</param>
        /// <param name="popup">Passed in which popup to open</param>
        public PopupDialog(ISession session, IStringServiceManager stringService, PopupDialogs popup)
            : this(session, null, stringService, popup)
        { }

        /// <summary>
        /// Parameterized Constructor for the popup window
        /// </summary>
        /// <param name="session">Passed in session</param>
        /// <param name="frameworkController">Passed in framework controller</param>
        /// <param name="stringService">Passed in string service</param>
        /// <param name="popup">Passed in which popup to open</param>
        public PopupDialog(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService,
            PopupDialogs popup)
            : base(true, true)
        {
            InitializeComponent();
            _Session = session;
            _FrameworkController = frameworkController;
            _StringService = stringService;
            _PopupDialog = popup;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Holder for the popup result of a popup dialog
        /// </summary>
        public PopUpDialogResults PopUpDialogResult { get; private set; }

        /// <summary>
        /// Holder for the popupdialog view mode
        /// </summary>
        public PopupDialogViewModel PopupDialogViewModel
        {
            get { return (PopupDialogViewModel)this.GetValue(PopupDialogViewModelProperty); }
            set { this.SetValue(PopupDialogViewModelProperty, value); }
        }

        /// <summary>
        /// Disposer
        /// </summary>
        public void Dispose()
        {
            DisposeEvents();

            // Dispose runs from Closed, so the view model may already be gone; a second call finds
            // it null and only unsubscribes the window's own handlers again.
            if (PopupDialogViewModel != null)
            {
                PopupDialogViewModel.UpdatePopupState -= PopupDialogViewModel_UpdatePopupState;
                PopupDialogViewModel.Dispose();
                // Clearing the view model makes the null checks in the animation and size handlers
                // skip any late events.
                PopupDialogViewModel = null;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when the popupdialog is loaded
        /// </summary>
        private void PopupDialog_Loaded(object sender, RoutedEventArgs e)
        {
            MoveWindowOffScreen();

            // Create the popup viewmodel
            PopupDialogViewModel = new PopupDialogViewModel(_Session, _FrameworkController, _StringService, CloseCommand, _PopupDialog);

            PopupDialogViewModel.UpdatePopupState += PopupDialogViewModel_UpdatePopupState;

            // Attach to the animation completed
            AnimationCompleted += PopupDialog_AnimationCompleted;

            // Attached here and detached in DisposeEvents, so the handler lives only while the
            // window is open.
            this.SizeChanged += PopupDialog_SizeChanged;

            // Set the window size
            SetWindowSize(PopupDialogViewModel.CurrentPopup);
        }

        /// <summary>
        /// Fires when the popup dialog size changes
        /// </summary>
        private void PopupDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // If the dialog is resizeable, don't center it each time
            if (this.PopupDialogViewModel != null && this.PopupDialogViewModel.ResizeMode == ResizeModes.CanResize)
            {
                SetWindowLocation();
            }
        }

        /// <summary>
        /// Fires when the popupdialog finishes animating in
        /// </summary>
        private void PopupDialog_AnimationCompleted()
        {
            // The view model is null once the dialog has been disposed.
            if (PopupDialogViewModel != null)
            {
                PopupDialogViewModel.AnimationCompleted();
            }

            // Set the focus to the window for Narrator
            this.Focus();
        }

        /// <summary>
        /// Fire when the popupdialog is closed
        /// </summary>
        private void PopupDialog_Closed(object sender, EventArgs e)
        {
            if (this.DialogResult is PopUpDialogResults)
            {
                // Only copied when DialogResult holds a PopUpDialogResults; otherwise the property
                // keeps whatever value it already had.
                this.PopUpDialogResult = (PopUpDialogResults)this.DialogResult;
            }

            // Any other result keeps the changes made in the popup; only closing without one reverts them.
            if (this.PopUpDialogResult == PopUpDialogResults.None)
            {
                // Revert any changes made if 'x' is clicked
                if (PopupDialogViewModel != null)
                {
                    PopupDialogViewModel.RevertChanges();
                }
            }

            // Make sure nothing stays around causing a memory leak
            this.Dispose();
        }

        /// <summary>
        /// Fires when the popupdialog viewmodel updates the popup state
        /// </summary>
        /// <param name="popupDialog">Passed in popup dialog</param>
        private void PopupDialogViewModel_UpdatePopupState(PopupDialogs popupDialog)
        {
            // Get the new window size
            if (_PopupDialogSizes != null)
            {
                // _PopupDialogSizes is only created in SetWindowSize, which runs after this
                // handler is attached in Loaded, so a state update raised before then is ignored
                // rather than resizing.
                Size popUpSize = _PopupDialogSizes.GetWindowSize(popupDialog);
                InitializeWindowAnimation(popUpSize);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Moves window off the screen
        /// </summary>
        private void MoveWindowOffScreen()
        {
            // The window stays far off-screen at zero size until the view model is built and
            // SetWindowSize applies the real dimensions, so it isn't seen at an interim size.
            Left = 10000;
            Top = 10000;
            Width = 0;
            Height = 0;
        }

        /// <summary>
        /// Sizes the popupdialog
        /// </summary>
        /// <param name="popupDialog">Passed in popup dialog</param>
        private void SetWindowSize(PopupDialogs popupDialog)
        {
            _PopupDialogSizes = new PopupDialogSizes();
            Size popUpSize = _PopupDialogSizes.GetWindowSize(popupDialog);

            bool isWidthNan = Double.IsNaN(popUpSize.Width);
            bool isHeightNan = Double.IsNaN(popUpSize.Height);

            // If the width and height are both NaN, set the size to fit to content
            if (isWidthNan && isHeightNan)
            {
                this.SizeToContent = SizeToContent.WidthAndHeight;
                // The return is needed: without it the Height branch below would replace
                // WidthAndHeight with Height alone, and width would no longer fit the content.
                return;
            }
            else if (isWidthNan) // Width is Nan, height is not, set the size to fit to content for width and fix the height
            {
                // Height is then set to a fixed value below, so the window fits its width to
                // content and keeps a fixed height.
                this.SizeToContent = SizeToContent.Width;
            }
            else // Width is not NaN, set the size of the width to the passed in width
            {
                this.Width = popUpSize.Width;
            }

            if (isHeightNan) // Height is NaN, set the window size to fit to content
            {
                // Reached only when width was fixed, so this assignment doesn't overwrite an
                // earlier SizeToContent value.
                this.SizeToContent = SizeToContent.Height;
            }
            else // Height is not NaN, set the height to the passed in height
            {
                this.Height = popUpSize.Height;
            }
        }

        /// <summary>
        /// Dispose any events the DynamicPopup control has attached to
        /// </summary>
        private void DisposeEvents()
        {
            AnimationCompleted -= PopupDialog_AnimationCompleted;
            this.SizeChanged -= PopupDialog_SizeChanged;
        }
        #endregion
    }
}
