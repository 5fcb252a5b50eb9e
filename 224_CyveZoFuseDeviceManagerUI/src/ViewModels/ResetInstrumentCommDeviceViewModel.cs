/*
 * View model for a dialog that warns the user before an instrument update and then runs the reset,
 * building on ResetBaseViewModel. InitializeViewModel fills the header, body and button text from
 * string IDs and registers either the run-time or design-time string set. ExecuteReset updates the
 * default communication device before handing off to the base reset. Enter and Escape are bound to
 * the reset and cancel commands.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ResetInstrumentCommDeviceViewModel
        : ResetBaseViewModel
    {
        #region sub-classes

        /// <summary>
        /// Run-time keys passed to GetString and registered through AddStrings when not in design
        /// mode.
        /// </summary>
        private static class RunTimeStringIDs
        {
            #region public fields

            public static readonly string UpdateInstrument = "8918";
            public static readonly string FirmwareResetReminder = "7540";

            #endregion
        }

        /// <summary>
        /// Design-time entries share the run-time field names, each pairing a key with an
        /// ObjectName of id -1 that carries readable text for the designer.
        /// </summary>
        private static class DesignTimeStringIDs
        {
            #region public fields

            public static readonly Tuple<string, ObjectName> UpdateInstrument =
                new Tuple<string, ObjectName>("UpdateInstrument", new ObjectName(-1, "Update Instrument"));

            public static readonly Tuple<string, ObjectName>FirmwareResetReminder =
                new Tuple<string, ObjectName>("FirmwareResetReminder",
                    new ObjectName(-1, "Updating the instrument will completely re-write the instrument data, including firmware. It will take a minimum of 30 seconds to finish and CANNOT be canceled.  WIRED programming interface is required. Note:  All data will be lost. Click Close to exit without resetting."));
            #endregion
        }
        #endregion

        #region Constructors
        /// <summary>
        /// No arg ctor for design
        /// </summary>
        public ResetInstrumentCommDeviceViewModel()
            : this(null, null, null, null)
        {
        }

        /// <summary>
        /// Constructor for run time 
        /// </summary>
        /// <param name="session"></param>
        /// <param name="stringService"></param>
        /// <param name="connectionStateMachine"></param>
        /// <param name="closeCommand"></param>
        public ResetInstrumentCommDeviceViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine, DelegateCommand closeCommand)
            : base(session, stringService, connectionStateMachine, closeCommand)
        {
        }

        #endregion

        #region private methods

        protected override void InitializeViewModel()
        {
            // The base initialization runs first, so these properties are set after whatever the
            // base sets up.
            base.InitializeViewModel();

            Header = this.GetString(RunTimeStringIDs.UpdateInstrument);
            Body = this.GetString(RunTimeStringIDs.FirmwareResetReminder);
            // The continue button reuses the header's string ID, so both show the same text.
            ContinueButtonText = this.GetString(RunTimeStringIDs.UpdateInstrument);

            // Only the ID class passed to AddStrings changes with design mode; the three
            // properties above always use the run-time IDs.
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        protected override void ExecuteReset()
        {
            // The default communication device is updated before the base reset runs, so the reset
            // follows that change.
            UpdateDefaultCommunicationDevice();
            base.ExecuteReset();
        }
        #endregion
       

        #region overrides
        public override List<KeyBinding> GetKeyBindings()
        {
            // A new list is built on each call; both keys need no modifier.
            return
                new List<KeyBinding>()
                {
                    new KeyBinding(ResetCommand, Key.Enter, ModifierKeys.None),
					new KeyBinding(CancelCommand, Key.Escape, ModifierKeys.None)
                };
        }
        #endregion

        #region Dependency Properties
        public ObjectName ContinueButtonText
        {
            get { return (ObjectName)GetValue(ContinueButtonTextProperty); }
            set { SetValue(ContinueButtonTextProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the property starts as null until InitializeViewModel
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty ContinueButtonTextProperty =
            DependencyProperty.Register("ContinueButtonText", typeof(ObjectName), typeof(ResetInstrumentCommDeviceViewModel));

        public virtual void Dispose()
        {
            // Only forwards to the base class Dispose.
            base.Dispose();
        }

        #endregion
    }
}
