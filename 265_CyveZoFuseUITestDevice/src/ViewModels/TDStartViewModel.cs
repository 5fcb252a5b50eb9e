/*
 * Drives the opening screen of a device test, loading the title, the caution text and the button
 * labels. Next can only run while the session has an active product on the left or right side, and
 * it advances the StateMachine with the None event. Back steps the StateMachine back. When no
 * StateMachine is given, both actions only run CloseCommand.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using System.Windows.Threading;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
namespace CyveZo.Fuse.UI.TestDevice.ViewModels
{
    public class TDStartViewModel : TestBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Run-time string-service ids for the title, the caution and the buttons, read by type
        /// through AddStrings.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string TestDevice = "8248";

            public static readonly string Caution = "8267";

            public static readonly string NotSafe = "8266";

            public static readonly string Continue = "8269";

            public static readonly string Cancel = "8268";
        }

        /// <summary>
        /// Design-time texts under the same keys, each with an ObjectName id of -1.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> TestDevice =
                new Tuple<string, ObjectName>("TestDevice", new ObjectName(-1, "Test Device"));

            public static readonly Tuple<string, ObjectName> Caution = new Tuple<string, ObjectName>("Caution",
                new ObjectName(-1, "Caution: "));

            public static readonly Tuple<string, ObjectName> NotSafe = new Tuple<string, ObjectName>("NotSafe",
                new ObjectName(-1,
                    "Programs set during testing are not safe for patients. Original user settings will be restored at the end of the test. To ensure a proper restore, the device must be connected and recognized."));

            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue",
                new ObjectName(-1, "Continue"));

            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel",
                new ObjectName(-1, "Cancel"));
        }

        #endregion

        #region Constructors

        public TDStartViewModel()
            : base()
        {
        }

        public TDStartViewModel(CyveZo.Fuse.Domain.Interfaces.ISession session, CyveZo.Fuse.Library.StringService.IStringServiceManager stringService, StateMachine stateMachine)
            : base(session, stringService, stateMachine)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Left empty, so this screen sets up nothing beyond what the base class does.
        /// </summary>
        protected override void InitializeViewModel()
        {
        }

        protected override void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        protected override void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        /// <summary>
        /// Back can always execute, while Next is gated by CanGoNext. Because the key bindings
        /// reuse these commands, Return is gated the same way.
        /// </summary>
        protected override void InitializeCommands()
        {
            BackCommand = new DelegateCommand<Window>(c => ExecuteBack(c));
            NextCommand = new DelegateCommand<Window>(c => ExecuteNext(c), c => CanGoNext(c));
        }

        /// <summary>
        /// Unlike the selection screen, no exit warning is offered here.
        /// </summary>
        protected override void ExecuteBack(Window window)
        {
            if (StateMachine != null)
                StateMachine.SetNextState(ConnectionStateEvents.Back);
            else
                CloseCommand.Execute(null);
        }

        /// <summary>
        /// For example, an active product on the left only gives true, while neither side active
        /// gives false and disables Next. This check needs a non-null _Session.
        /// </summary>
        private bool CanGoNext(Window window)
        {
            return _Session.ActiveProductLeft != null || _Session.ActiveProductRight != null;
        }

        /// <summary>
        /// Advances with the None event and hands no preferences to the framework controller.
        /// </summary>
        protected override void ExecuteNext(Window window)
        {
            if (StateMachine != null)
                StateMachine.SetNextState(ConnectionStateEvents.None);
            else
                CloseCommand.Execute(null);
        }


        #endregion

        #region Hardware Support


        /// <summary>
        /// Return maps to NextCommand and Escape to BackCommand, using the commands built in
        /// InitializeCommands.
        /// </summary>
        public override List<KeyBinding> GetKeyBindings()
        {
            List<KeyBinding> keyBindings = new List<KeyBinding>(2)
                {
                    new KeyBinding(NextCommand, Key.Return, ModifierKeys.None),
                    new KeyBinding(BackCommand, Key.Escape, ModifierKeys.None)
                };
            return keyBindings;
        }

        /// <summary>
        /// Forwards to the base class cleanup.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
