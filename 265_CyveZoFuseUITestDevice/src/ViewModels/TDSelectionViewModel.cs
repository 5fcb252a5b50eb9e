/*
 * Drives the screen where the ordered program preferences of the right and left devices are chosen
 * before a test. InitializeViewModel wires ProgramChangedCommand to ChangeProgram and sets up the
 * slots so that a slot can only be used when the slot before it holds a program other than "None".
 * Whenever a program changes, ChangeProgram clears every slot after the first "None" and applies
 * the same slot rule again. Next hands both devices' preferences to the framework controller,
 * marks both ears not ready and advances the StateMachine. Back either raises the exit warning or
 * steps back, and without a StateMachine both actions only run CloseCommand.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using System.Windows.Threading;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;

namespace CyveZo.Fuse.UI.TestDevice.ViewModels
{
    public class TDSelectionViewModel : TestBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Numeric ids resolved by the string service at run time and read by type through
        /// AddStrings; the keys match those in DesignTimeStringIDs.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string Continue = "8269";
            public static readonly string Cancel = "8268";
            public static readonly string LeftEar = "8283";
            public static readonly string RightEar = "8284";
        }

        /// <summary>
        /// Design-time fallbacks: each pairs the key with an ObjectName of id -1 that holds literal
        /// display text.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue",
                new ObjectName(-1, "Continue"));

            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel",
                new ObjectName(-1, "Cancel"));

            public static readonly Tuple<string, ObjectName> LeftEar =
                new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "Left Ear"));

            public static readonly Tuple<string, ObjectName> RightEar =
                new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "Right Ear"));
        }

        #endregion

        #region Properties

        public DelegateCommand ProgramChangedCommand { get; private set; }

        #endregion

        #region Constructors

        public TDSelectionViewModel()
            : base()
        {
        }

        public TDSelectionViewModel(CyveZo.Fuse.Domain.Interfaces.ISession session, CyveZo.Fuse.Library.StringService.IStringServiceManager stringService, StateMachine stateMachine)
            : base(session, stringService, stateMachine)
        {
        }

        #endregion

        #region Overrides

        protected override void InitializeViewModel()
        {
            // Created before the slot roles are applied. A parameter that is not a
            // DeviceCommunicationViewModel reaches ChangeProgram as null and is ignored.
            ProgramChangedCommand = new DelegateCommand((c) => { ChangeProgram(c as DeviceCommunicationViewModel); });
            ApplyProgramSlotRoles(RightDevice);
            ApplyProgramSlotRoles(LeftDevice);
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
        /// Slots 0 and 1 are never touched. For example, values A, B, None, X leave slot 2 enabled
        /// because slot 1 is B, and disable slot 3 because slot 2 is None. With fewer than three
        /// slots, nothing changes.
        /// </summary>
        private void ApplyProgramSlotRoles(DeviceCommunicationViewModel device)
        {
            if (device == null || device.Preferences == null || device.Preferences.Count < 3)
            {
                return;
            }

            for (int i = 2; i < device.Preferences.Count; i++)
            {
                device.Preferences[i].Enabled = ((CyveZo.Fuse.DomainSupport.PreferenceValue)(object)device.Preferences[i - 1].Value).ID != "None";
            }
        }

        /// <summary>
        /// With a StateMachine, ShowWarningIfExit decides between the warning state and a plain
        /// back step.
        /// </summary>
        protected override void ExecuteBack(Window window)
        {
            if (StateMachine != null)
            {
                if (ShowWarningIfExit)
                    StateMachine.SetNextState(ConnectionStateEvents.ShowWarning);
                else
                    StateMachine.SetNextState(ConnectionStateEvents.Back);
            }
            else
                CloseCommand.Execute(null);
        }

        /// <summary>
        /// Preferences are handed over before the ready flag is cleared and the state advances; a
        /// side with no device is skipped.
        /// </summary>
        protected override void ExecuteNext(Window window)
        {
            if (StateMachine != null)
            {
                if (RightDevice != null)
                    StateMachine.FrameworkController.SetTestPreferences(EarSide.RIGHT_EAR, RightDevice.Preferences);

                if (LeftDevice != null)
                    StateMachine.FrameworkController.SetTestPreferences(EarSide.LEFT_EAR, LeftDevice.Preferences);

                StateMachine.FrameworkController.SetIsReadyForTest(EarSide.BOTH_EARS, false);
                StateMachine.SetNextState(ConnectionStateEvents.None);
            }
            else
                CloseCommand.Execute(null);
        }

        public void ChangeProgram(DeviceCommunicationViewModel device)
        {
            if (device == null || device.Preferences == null)
            {
                return;
            }

            // Each Value must be a PreferenceValue, and only the first slot whose ID is "None"
            // matters.
            int index = device.Preferences.ToList().FindIndex(p => (p.Value as CyveZo.Fuse.DomainSupport.PreferenceValue).ID == "None");
            if (index != -1)
            {
                // For example, A, None, C, D gives index 1, so slots 2 and 3 are set to None and
                // then disabled by ApplyProgramSlotRoles.
                for (int i = index + 1; i < device.Preferences.Count; i++)
                {
                    // Each later slot must be a PreferenceEnum that offers a "None" value, or
                    // First throws.
                    device.Preferences[i].SetValue(((CyveZo.Fuse.DomainSupport.PreferenceEnum)(object)device.Preferences[i]).Values.First(v => v.ID == "None"));
                }

                ApplyProgramSlotRoles(device);
            }

            // Runs even when no slot holds None.
            device.CheckTCoilAndUpdateSelection();
        }

        #endregion

        #region Hardware Support


        /// <summary>
        /// Return triggers Next and Escape triggers Back.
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

        public void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
