/*
 * A WPF view model for the directionality step of a device connection flow. It exposes dependency
 * properties for the focus ear, message suppression, basic mode and a Bass reset warning, plus a
 * Continue command bound to the Enter key. All constructors chain to the four-argument one, which
 * stores the session, builds the command, and then registers either the runtime string IDs or the
 * design-time text, depending on IsInDesignMode. Continue advances the shared state machine, or
 * falls back to the close command when there is no state machine. SetUpDirectionalityProps is a
 * separate call that sets the focus ear and decides whether the warning shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ConnectionDirectionalityViewModel : ConnectionBaseViewModel
    {
        /// <summary>
        /// String IDs registered through AddStrings outside the designer; the field names match
        /// those in DesignTimeStringIDs, so both sets describe the same keys.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string BinauralDirectionality = "7571";
            public static readonly string NaturalDirectionality = "3480";
            public static readonly string YesOption = "7572";
            public static readonly string NoOption = "7573";
            public static readonly string DoNotAskAgain = "7574";
            public static readonly string Continue = "7575";
            public static readonly string Directionality = "261";
            public static readonly string BassResetWarning = "8125";
        }

        /// <summary>
        /// Registered only under IsInDesignMode; each tuple pairs a key name with an ObjectName
        /// holding -1 and literal display text.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> BinauralDirectionality = new Tuple<string, ObjectName>("BinauralDirectionality", new ObjectName(-1, "P1 will be changed to the Binaural Directionality environment"));
            public static readonly Tuple<string, ObjectName> NaturalDirectionality = new Tuple<string, ObjectName>("NaturalDirectionality", new ObjectName(-1, "Calculated Focus Ear. P1 will be changed to Natural Directionality II environment"));
            public static readonly Tuple<string, ObjectName> YesOption = new Tuple<string, ObjectName>("YesOption", new ObjectName(-1, "Yes"));
            public static readonly Tuple<string, ObjectName> NoOption = new Tuple<string, ObjectName>("NoOption", new ObjectName(-1, "No"));
            public static readonly Tuple<string, ObjectName> DoNotAskAgain = new Tuple<string, ObjectName>("DoNotAskAgain", new ObjectName(-1, "Do not ask again"));
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue", new ObjectName(-1, "Continue"));
            public static readonly Tuple<string, ObjectName> Directionality = new Tuple<string, ObjectName>("Directionality", new ObjectName(-1, "Directionality"));
            public static readonly Tuple<string, ObjectName> BassResetWarning = new Tuple<string, ObjectName>("BassResetWarning", new ObjectName(-1, "All Program 1 settings will be reset to Initial Fit defaults"));
        }

        #region DependencyPrporties - these are the view properties.
        /// <summary>
        /// These properties are registered without metadata, so each starts at its type's default:
        /// false for the Booleans and the default EarSide for FocusEar.
        /// </summary>
        public static readonly DependencyProperty FocusEarProperty = DependencyProperty.Register("FocusEar", typeof(EarSide), typeof(ConnectionDirectionalityViewModel));
        public static readonly DependencyProperty IsMessageSuppressedProperty = DependencyProperty.Register("IsMessageSuppressed", typeof(Boolean), typeof(ConnectionDirectionalityViewModel));
        public static readonly DependencyProperty IsBasicProperty = DependencyProperty.Register("IsBasic", typeof(Boolean), typeof(ConnectionDirectionalityViewModel));
        public static readonly DependencyProperty ShowBassResetWarningProperty = DependencyProperty.Register("ShowBassResetWarning", typeof(Boolean), typeof(ConnectionDirectionalityViewModel));
        #endregion DependencyPrporties

        /// <summary>
        /// Read only by IsE2EEnabled; it is null when the parameterless constructor is used.
        /// </summary>
        private readonly ISession _Session;

        #region DependencyProperty helper. Just easier in code this way.
        /// <summary>
        /// These wrappers read and write the dependency property store, so code and bindings see
        /// the same values.
        /// </summary>
        public EarSide FocusEar
        {
            get { return (EarSide)GetValue(FocusEarProperty); }
            set { SetValue(FocusEarProperty, value); }
        }
        
        public Boolean IsMessageSuppressed
        {
            get { return (Boolean)GetValue(IsMessageSuppressedProperty); }
            set { SetValue(IsMessageSuppressedProperty, value); }
        }

        public Boolean IsBasic
        {
            get { return (Boolean)GetValue(IsBasicProperty); }
            set { SetValue(IsBasicProperty, value); }
        }

        public Boolean ShowBassResetWarning
        {
            get { return (Boolean)GetValue(ShowBassResetWarningProperty); }
            set { SetValue(ShowBassResetWarningProperty, value); }
        }
        #endregion


        /// <summary>
        /// The setter is private and is assigned once, in InitializeCommands, during construction.
        /// </summary>
        public DelegateCommand ContinueCommand { get; private set; }

        /// <summary>
        /// Used by the designer; it passes nulls throughout, so ExecuteContinue has neither a state
        /// machine nor a close command to call.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "All calls are to private methods called from the constructor")]
        public ConnectionDirectionalityViewModel()
            : this(null, null, null)
        {
            
        }

        /// <summary>
        /// Takes the close command from the state machine when one is supplied; otherwise it passes
        /// null.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "All calls are to private methods called from the constructor")]
        public ConnectionDirectionalityViewModel(ISession session, IStringServiceManager stringService, StateMachine stateMachine)
            : this(session, stringService, stateMachine, (stateMachine == null) ? null : stateMachine.CloseCommand)
        {

        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "All calls are to private methods called from the constructor")]
        public ConnectionDirectionalityViewModel(ISession session, IStringServiceManager stringService, StateMachine stateMachine, DelegateCommand closeCommand)
            : base(stringService, stateMachine, closeCommand)
        {
            _Session = session;

            // Creating the command before either initializer runs means ContinueCommand is set on
            // both the design and runtime paths.
            InitializeCommands();

            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();
        }

        /// <summary>
        /// FocusEar and ShowBassResetWarning keep their defaults here; SetUpDirectionalityProps
        /// assigns them later.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            IsMessageSuppressed = false;

            IsBasic = false;
        }

        /// <summary>
        /// Fixed values so the designer shows the right ear, a suppressed message and the visible
        /// warning.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            FocusEar = EarSide.RIGHT_EAR;
            IsMessageSuppressed = true;
            IsBasic = false;
            ShowBassResetWarning = true;
        }

        private void InitializeCommands()
        {
            ContinueCommand = new DelegateCommand(c => ExecuteContinue());
        }

        /// <summary>
        /// The state machine takes priority, and the close command is only a fallback; with neither
        /// present the command does nothing.
        /// </summary>
        private void ExecuteContinue()
        {
            if (StateMachine != null)
                StateMachine.SetNextState(ConnectionStateEvents.Continue);
            else if (CloseCommand != null)
                CloseCommand.Execute(null);
        }

        
        /// <summary>
        /// The &amp;&amp; chain short-circuits, so the left and right products are read only for a
        /// binaural session. For example, a binaural session whose right product is not E2E enabled
        /// returns false.
        /// </summary>
        internal bool IsE2EEnabled()
        {
            return _Session.IsBinaural && 
                _Session.ActiveProductLeft.IsE2EEnabled() && 
                _Session.ActiveProductRight.IsE2EEnabled();
        }

        /// <summary>
        /// The focus ear is always set to the right ear. The warning is only switched on here,
        /// never off, so a true value from an earlier call stays true.
        /// </summary>
        internal void SetUpDirectionalityProps()
        {
            FocusEar = EarSide.RIGHT_EAR;

            // The warning shows when the combined needed side is anything other than EarSide.NO_EARS,
            // meaning at least one side's Program 1 will be reset.
            if (StateMachine != null && StateMachine.TempProductsNeededSide.GetCombinedSide(StateMachine.TempProductsNeededToSide) != EarSide.NO_EARS)
                ShowBassResetWarning = true;

        }

        /// <summary>
        /// Builds a new list on each call that maps Enter to ContinueCommand, the same action as
        /// the Continue button.
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            return new List<KeyBinding>
                       {
                           new KeyBinding
                               {
                                   Command = ContinueCommand,
                                   Key = Key.Enter
                               }
                       };
        }

        /// <summary>
        /// The new keyword hides the base Dispose rather than overriding it, so a call made through
        /// a base-typed reference goes straight to the base method.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
