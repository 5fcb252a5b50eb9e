/*
 * Base window for dialogs. When shown, it adopts the loaded application main window as owner if
 * none is set. On Loaded it dims a fully opaque owner and registers a connection-lost override,
 * and on Closed it restores the owner and clears that override. The override goes to
 * _FrameWorkController when a subclass has set it, otherwise to the session's controller; both
 * registration and cleanup use the same choice. Only the parameterless constructor enables the
 * Ctrl+Alt+X translation toggle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Talrelio
{
    public class TalrelioDialogBase : Window, IDisposable
    {
        const string TranslationTool = "TranslationTool";

        /// <summary>
        /// When non-null, connection-lost handling and its cleanup go through this controller
        /// instead of the session's.
        /// </summary>
        protected IFrameWorkController _FrameWorkController;

        #region Constructor

        /// <summary>
        /// Only this constructor attaches the key handler; the bool overload skips it.
        /// </summary>
        public TalrelioDialogBase()
        {
            AddEventHandlers();
            Initialize(true);
        }

        public TalrelioDialogBase(bool applyEffectOnParentWindow)
        {
            Initialize(applyEffectOnParentWindow);
        }

        #endregion

        #region Properties

        public bool ApplyEffectOnParentWindow { get; set; } 

        /// <summary>
        /// True only when Loaded dimmed the owner, so Closed restores opacity only for dialogs that
        /// changed it.
        /// </summary>
        protected bool AppliedEffectOnMainWindow { get; set; }

        /// <summary>
        /// Reset to false on every load and set by the first connection-lost notification when a
        /// dialog-level controller exists.
        /// </summary>
        public bool ReConnectRequested { get; protected set; }

        #endregion

        #region Protected Methods

        private void Initialize(bool applyEffectOnParentWindow)
        {
            ApplyEffectOnParentWindow = applyEffectOnParentWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Closed += TalrelioDialogBase_Closed;
            Loaded += TalrelioDialogBase_Loaded; ;
        }

        private void AddEventHandlers()
        {
            PreviewKeyDown += TalrelioDialogBase_PreviewKeyDown;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Hides Window.Show, so this owner logic runs only when the call is made through this
        /// type, not through a Window reference.
        /// </summary>
        public new void Show()
        {
            Window mainWindow = Application.Current.MainWindow;

            // A window cannot own itself, and an unloaded main window is skipped as an owner.
            if ((Owner == null) &&
                (mainWindow != null) &&
                (mainWindow != this) &&
                mainWindow.IsLoaded)
            {
                Owner = mainWindow;
            }

            // Without an owner, CenterOwner has nothing to centre on, so the dialog is centred on
            // the screen.
            if (Owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            base.Show();
        }

        public new bool? ShowDialog()
        {
            Window mainWindow = Application.Current.MainWindow;

            if (Owner == null &&                   // We have not specificed an owner window and there is a main window to use as an owner
                mainWindow != null &&              // MainWindow is set
                mainWindow != this &&              // This is not the main window
                mainWindow.IsLoaded)
            {
                Owner = mainWindow;
            }

            if (Owner == null)                      // If we have not set an owner, center it to the screen
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return base.ShowDialog();
        }
        #endregion

        #region Event Handlers

        private void TalrelioDialogBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Masks the modifiers to Alt and Control and requires both, so Ctrl+Alt+Shift+X also
            // matches.
            if (e.Key == Key.X && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control))
                == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                bool isTranslationModeEnabled = !WinSession.Instance.IsTranslationModeEnabled;
                WinSession.Instance.SetTranslationModeAndHandleEditing(isTranslationModeEnabled);
            }
        }

        /// <summary>
        /// With a dialog-level controller, the first notification only records ReConnectRequested
        /// and later ones do nothing; without one, the session handles the disconnect for this
        /// dialog.
        /// </summary>
        private void OnConnectDisconnectHandler(EarSide side)
        {
            if (_FrameWorkController != null)
            {
                if (!ReConnectRequested)
                {
                    ReConnectRequested = true;
                    return;
                }
            }
            else
                WinSession.Instance.HandleDisconnectEvent(this);
        }

        private void TalrelioDialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Dims only a fully opaque owner, so a nested dialog over an already dimmed owner
            // neither dims it further nor restores it on close.
            if (Owner != null && Owner.Opacity == 1)
            {
                Owner.Opacity = 0.75;
                AppliedEffectOnMainWindow = true;
            }

            SetConnectEvent();
        }

        private void TalrelioDialogBase_Closed(object sender, EventArgs e)
        {
            // Detaches itself so the cleanup cannot run twice.
            Closed -= TalrelioDialogBase_Closed;

            if (Owner != null && AppliedEffectOnMainWindow)
            {
                Owner.Focus();
                Owner.Opacity = 1;
            }

            PreviewKeyDown -= TalrelioDialogBase_PreviewKeyDown;

            // Clears the override on the same controller that SetConnectEvent chose, then skips
            // the session's controller.
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ConnectionLostEventOverride = null;
                return;
            }

            WinSession.Instance.FrameWorkControllerInstance.ConnectionLostEventOverride = null;
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// Dispose only detaches handlers through the overridable OnDispose; subclasses that extend
        /// cleanup there keep this behaviour by calling the base method.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
            PreviewKeyDown -= TalrelioDialogBase_PreviewKeyDown;
            Loaded -= TalrelioDialogBase_Loaded;
        }

        #endregion
        private void SetConnectEvent()
        {
            ReConnectRequested = false;

            if (_FrameWorkController != null)
            {
                _FrameWorkController.ConnectionLostEventOverride = null;
                // The handler is assigned with = rather than +=, so each load replaces whatever
                // override another dialog left in place.
                _FrameWorkController.ConnectionLostEventOverride = OnConnectDisconnectHandler;
                return;
            }

            WinSession.Instance.FrameWorkControllerInstance.ConnectionLostEventOverride = null;
            WinSession.Instance.FrameWorkControllerInstance.ConnectionLostEventOverride = OnConnectDisconnectHandler;
        }
    }

}
