/*
 * A view model that registers one of two sets of string identifiers with its base class, choosing
 * the set once in the constructor by whether it is running in design mode. Design-time entries
 * pair each key with an ObjectName built from that same key. Run-time entries are numeric string
 * IDs. It also exposes PropertyChanged, raised through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    public class AboutDSLViewModel : BaseViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered only in design mode; it has no ABOUT_DSL or CANCEL entries, so those two are
        /// registered only at run time.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> DSL_TITLE = new Tuple<string, ObjectName>("DSL_TITLE", new ObjectName(-1L, "DSL_TITLE"));
            public static readonly Tuple<string, ObjectName> DSL_COPYRIGHT = new Tuple<string, ObjectName>("DSL_COPYRIGHT", new ObjectName(-1L, "DSL_COPYRIGHT"));
            public static readonly Tuple<string, ObjectName> DSL_LEGAL_1 = new Tuple<string, ObjectName>("DSL_LEGAL_1", new ObjectName(-1L, "DSL_LEGAL_1"));
            public static readonly Tuple<string, ObjectName> DSL_LEGAL_2 = new Tuple<string, ObjectName>("DSL_LEGAL_2", new ObjectName(-1L, "DSL_LEGAL_2"));
            public static readonly Tuple<string, ObjectName> DSL_LEGAL_3 = new Tuple<string, ObjectName>("DSL_LEGAL_3", new ObjectName(-1L, "DSL_LEGAL_3"));
            public static readonly Tuple<string, ObjectName> DSL_LEGAL_4 = new Tuple<string, ObjectName>("DSL_LEGAL_4", new ObjectName(-1L, "DSL_LEGAL_4"));
        }

        /// <summary>
        /// Constant string IDs registered whenever the view model is not in design mode.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string ABOUT_DSL = "10313";
            public const string CANCEL = "2190";
            public const string DSL_TITLE = "6770";
            public const string DSL_COPYRIGHT = "6770";
            public const string DSL_LEGAL_1 = "6771";
            public const string DSL_LEGAL_2 = "6772";
            public const string DSL_LEGAL_3 = "6773";
            public const string DSL_LEGAL_4 = "6774";
        }

        /// <summary>
        /// Chains with a null string service and a null close command, so the view model can be
        /// created without arguments, for example by a designer.
        /// </summary>
        public AboutDSLViewModel(): this(null, null) {
        }

        public AboutDSLViewModel(IStringServiceManager stringService, DelegateCommand closeCommand) : base(stringService, closeCommand)
        {
            // Exactly one of the two ID sets is registered for each instance.
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        private void InitializeDesignFields()
        {
            // Passes the nested class's Type to AddStrings rather than any of its field values.
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the caller's arguments, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, eventArgs);
            }
        }
        #endregion INotifyPropertyChanged members
    }
}
