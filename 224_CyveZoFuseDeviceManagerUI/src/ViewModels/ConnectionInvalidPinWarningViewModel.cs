/*
 * Drives a warning step of the connection flow. It registers its display strings and exposes
 * Continue and Back commands that feed the matching events into the shared connection state
 * machine. It also offers Return and Escape key bindings for those commands. The constructor
 * creates the commands first, then loads either run-time string IDs or design-time fallback texts
 * depending on IsInDesignMode. The four bindable string properties for left and right product
 * names and picture paths are not filled in this class. Dispose removes the run-time strings and
 * then hands off to the base class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ConnectionInvalidPinWarningViewModel : ConnectionBaseViewModel
    {
        #region Public Properties

        /// <summary>
        /// Defaults to an empty string, so a view bound before any value is set shows nothing
        /// rather than null; the other three product properties below follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty RightProductNameProperty = DependencyProperty.Register("RightProductName", typeof(string), typeof(ConnectionInvalidPinWarningViewModel), new PropertyMetadata(string.Empty));

        public string RightProductName
        {
            get { return (string)GetValue(RightProductNameProperty); }
            set { SetValue(RightProductNameProperty, value); }
        }

        public static readonly DependencyProperty LeftProductNameProperty = DependencyProperty.Register("LeftProductName", typeof(string), typeof(ConnectionInvalidPinWarningViewModel), new PropertyMetadata(string.Empty));

        public string LeftProductName
        {
            get { return (string)GetValue(LeftProductNameProperty); }
            set { SetValue(LeftProductNameProperty, value); }
        }

        public static readonly DependencyProperty RightProductPicturePathProperty = DependencyProperty.Register("RightProductPicturePath", typeof(string), typeof(ConnectionInvalidPinWarningViewModel), new PropertyMetadata(string.Empty));

        public string RightProductPicturePath
        {
            get { return (string)GetValue(RightProductPicturePathProperty); }
            set { SetValue(RightProductPicturePathProperty, value); }
        }

        public static readonly DependencyProperty LeftProductPicturePathProperty = DependencyProperty.Register("LeftProductPicturePath", typeof(string), typeof(ConnectionInvalidPinWarningViewModel), new PropertyMetadata(string.Empty));

        public string LeftProductPicturePath
        {
            get { return (string)GetValue(LeftProductPicturePathProperty); }
            set { SetValue(LeftProductPicturePathProperty, value); }
        }
        #endregion

        #region Commands

        public DelegateCommand ContinueCommand { get; private set; }

        public DelegateCommand BackCommand { get; private set; }
        #endregion

        #region Ctor and Initializing code

        /// <summary>
        /// Chains with null for all three arguments; the commands are still created, but executing
        /// them needs a non-null StateMachine.
        /// </summary>
        public ConnectionInvalidPinWarningViewModel() : this(null, null, null)
        {
        }

        public ConnectionInvalidPinWarningViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
          : base(stringService, connectionStateMachine)
        {
            // Commands are created before the strings so both command properties exist whichever
            // branch runs below.
            InitializeCommands();
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }
        private void InitializeRunTimeFields()
        {
            // Registers the numeric string-service IDs; Dispose removes this same set.
            AddStrings(typeof(RunTimeStringIDs));
        }

        private void InitializeDesignFields()
        {
            // In design mode the literal texts in DesignTimeStringIDs are registered instead of
            // service IDs.
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeCommands()
        {
            // Both CanExecute delegates return true, so the commands stay enabled; executing
            // either one only raises a state-machine event.
            ContinueCommand = new DelegateCommand(
                c => ExecuteContinue(),
                c => CanContinue());

            BackCommand = new DelegateCommand(
                c => ExecuteBack(),
                c => CanBack());
        }
        #endregion

        #region Commands
        private bool CanContinue()
        {
            return true;
        }

        private void ExecuteContinue()
        {
            // Raises Continue; which state follows is decided by the state machine, not by this
            // view model.
            StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        private bool CanBack()
        {
            return true;
        }

        private void ExecuteBack()
        {
            // Raises Back; the transition it causes is defined by the state machine.
            StateMachine.SetNextState(ConnectionStateEvents.Back);
        }
        #endregion

        #region KeyBindings
        /// <summary>
        /// Builds a new list on each call: Return runs ContinueCommand and Escape runs BackCommand,
        /// both with no modifier keys.
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            List<KeyBinding> pinDialogKeyBinding = new List<KeyBinding>() 
            {
                new KeyBinding(ContinueCommand, System.Windows.Input.Key.Return, ModifierKeys.None),
                new KeyBinding(BackCommand, System.Windows.Input.Key.Escape, ModifierKeys.None),
            };
            return pinDialogKeyBinding;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Removes the run-time string IDs registered in InitializeRunTimeFields, then runs the
        /// base cleanup.
        /// </summary>
        public void Dispose()
        {
            RemoveStrings(typeof(RunTimeStringIDs));
            base.Dispose();
        }
        #endregion

        #region String Constants
        /// <summary>
        /// Each design-time entry below pairs the same name as a run-time field here with a literal
        /// text, so the two sets have to be kept in step.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string InvalidPinWarningMessage = "8922";
            public static readonly string Continue = "4135";
            public static readonly string Back = "7617";
        }

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> InvalidPinWarningMessage = new Tuple<string, ObjectName>("InvalidPinWarningMessage", new ObjectName(-1, "The PIN code you provided is incorrect. If you continue, the connected device(s) will not be read and will be initial fitted. Click back to re-enter the correct PIN code."));
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue", new ObjectName(-1, "Continue"));
            public static readonly Tuple<string, ObjectName> Back = new Tuple<string, ObjectName>("Back", new ObjectName(-1, "Back"));

        }
        #endregion
    }
}
