/*
 * Lets the user reorder and delete the programs held by a ProgramCouplerController's couplers, and
 * applies the result. Each coupler becomes a SlotInfo row in ProgramItems, keyed by display
 * position. Move, delete and selection actions only edit these rows, and CanSwap's chain of DAI,
 * empty-program, telecoil, environment and left/right checks decides which moves are offered. Each
 * row keeps its OriginalIndex and a CurrentIndex, which drive both the Apply button state and the
 * final result. On apply, a BackgroundWorker first deletes couplers that no active row still
 * refers to, then moves programs so each active row lands at its CurrentIndex, refreshes headers
 * and calls CloseWindow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using Environment = CyveZo.Fuse.Domain.Environment;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Mixes dependency properties (CanMoveUp, CanMoveDown, Message, IsMoving, read and written
    /// through GetValue/SetValue) with plain properties that raise INotifyPropertyChanged, and the
    /// dialog binds both kinds. Only the background apply path writes to the couplers; everything
    /// else reads them or edits ProgramItems.
    /// </summary>
    public class ProgramReOrderViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region UI DATA

        //-----------------------------------------------------------
        // UI DATA
        //-----------------------------------------------------------
        #region UI DATA PROPERTIES

        /// <summary>
        /// Dependency property for 'CanMoveUp'
        /// </summary>
        public static readonly DependencyProperty CanMoveUpProperty =
            DependencyProperty.Register("CanMoveUp", typeof(bool), typeof(ProgramReOrderViewModel));


        /// <summary>
        /// Dependency property for 'CanMoveDown'
        /// </summary>
        public static readonly DependencyProperty CanMoveDownProperty =
            DependencyProperty.Register("CanMoveDown", typeof(bool), typeof(ProgramReOrderViewModel));

        /// <summary>
        /// Dependency property for 'Message'
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(ObjectName), typeof(ProgramReOrderViewModel));

        /// <summary>
        /// Dependency property for 'IsMoving'
        /// </summary>
        public static readonly DependencyProperty IsMovingProperty =
            DependencyProperty.Register("IsMoving", typeof(bool), typeof(ProgramReOrderViewModel));

        public bool ProgramMoved { get; private set; }
    
        /// <summary>
        /// Starts false so Apply is off until MoveItemsInList finds a changed order or OnDelete
        /// removes a row; PrepareUIForReorderAndDelete sets it back to false while the apply runs.
        /// </summary>
        private bool _CanApplyChanges = false;
        public bool CanApplyChanges
        {
            get { return _CanApplyChanges; }
            set
            {
                // The equality guard stops bindings from getting a change notification when the
                // same value is assigned again; every setter below follows this pattern.
                if (_CanApplyChanges != value)
                {
                    _CanApplyChanges = value;
                    RaisePropertyChanged(PropertyNames.CanApplyChanges);
                }
            }
        }
        /// <summary>
        /// Can Cancel
        /// </summary>
        private bool _CanCancel = true;
        /// <summary>
        /// Cleared by PrepareUIForReorderAndDelete, so the dialog cannot be cancelled once the
        /// background apply has started.
        /// </summary>
        public bool CanCancel
        {
            get { return _CanCancel; }
            set
            {
                if (_CanCancel != value)
                {
                    _CanCancel = value;
                    RaisePropertyChanged(PropertyNames.CanCancel);
                }
            }
        }

        /// <summary>
        /// Visibility for Up and Down Buttons 
        /// </summary>
        private Visibility _UpAndDownButtonsVisibility = Visibility.Hidden;
        /// <summary>
        /// Starts hidden; SetUpAndDownButtonsVisibility shows the buttons only when at least two
        /// active rows exist, and the apply step collapses them.
        /// </summary>
        public Visibility UpAndDownButtonsVisibility
        {
            get { return _UpAndDownButtonsVisibility; }
            set
            {
                if (_UpAndDownButtonsVisibility != value)
                {
                    _UpAndDownButtonsVisibility = value;
                    RaisePropertyChanged(PropertyNames.UpAndDownButtonsVisibility);
                }
            }
        }
        /// <summary>
        /// The selected target index for the current move operation
        /// </summary>
        private int _SelectedProgramIndex = -1;
        /// <summary>
        /// Holds a ProgramItems key (display position), with -1 meaning no selection.
        /// EvaluateTheGUIState disables both moves for negative values, while OnDelete compares it
        /// against each row's CurrentIndex rather than the key.
        /// </summary>
        public int SelectedProgramIndex
        {
            get { return _SelectedProgramIndex; }
            set
            {
                if (_SelectedProgramIndex != value)
                {
                    _SelectedProgramIndex = value;
                    RaisePropertyChanged(PropertyNames.SelectedProgramIndex);
                }
            }
        }

        /// <summary>
        /// Visibility for Progress Bar 
        /// </summary>
        private Visibility _ProgressVisibility = Visibility.Collapsed;
        /// <summary>
        /// Collapsed until PrepareUIForReorderAndDelete makes it visible for the background apply.
        /// </summary>
        public Visibility ProgressVisibility
        {
            get { return _ProgressVisibility; }
            set
            {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;
                    RaisePropertyChanged(PropertyNames.ProgressVisibility);
                }
            }
        }

        /// <summary>
        /// Value for Progress Bar 
        /// </summary>
        private int _ProgressValue = 0;
        /// <summary>
        /// Advanced in steps of 5 by the progress delegate built in
        /// ReorderAndDeleteMultiplePrograms, which adds nothing once the value is above 95, so the
        /// bar settles at 100.
        /// </summary>
        public int ProgressValue
        {
            get { return _ProgressValue; }
            set
            {
                if (_ProgressValue != value)
                {
                    _ProgressValue = value;
                    RaisePropertyChanged(PropertyNames.ProgressValue);
                }
            }
        }

        /// <summary>
        /// Value for Progress Bar 
        /// </summary>
        private string _ProgressValueString = string.Empty;
        /// <summary>
        /// Text form of ProgressValue with a percent sign, such as "35%", set by the same delegate
        /// right after the value.
        /// </summary>
        public string ProgressValueString
        {
            get { return _ProgressValueString; }
            set
            {
                if (_ProgressValueString != value)
                {
                    _ProgressValueString = value;
                    RaisePropertyChanged(PropertyNames.ProgressValueString);
                }
            }
        }

        /// <summary>
        /// The list displayed to the user. The goal is to provide viaulization of the proposed changes
        /// </summary>
        private SortedList<int, SlotInfo> _ProgramItems = new SortedList<int, SlotInfo>();
        /// <summary>
        /// The key is the row's display position and must run 0..n-1 with no gaps, because
        /// MoveItemsInList, CanSwap and the telecoil checks index rows by position;
        /// RefreshProgramItemsList restores this after each edit. The setter compares references,
        /// so only assigning a new list raises the change notification; editing the list in place
        /// does not.
        /// </summary>
        public SortedList<int, SlotInfo> ProgramItems
        {
            get { return _ProgramItems; }
            set
            {
                if (_ProgramItems != value)
                {
                    _ProgramItems = value;
                    RaisePropertyChanged(PropertyNames.ProgramItems);
                }
            }
        }

        /// <summary>
        /// Boolean that is true if the selected program index is greater than zero.
        /// </summary>
        private bool _IsProgramIndexGreaterThanZero = false;
        /// <summary>
        /// Set by EvaluateTheGUIState from SelectedProgramIndex &gt; 0, so it is false for row 0.
        /// </summary>
        public bool IsProgramIndexGreaterThanZero
        {
            get { return _IsProgramIndexGreaterThanZero; }
            set
            {
                if (_IsProgramIndexGreaterThanZero != value)
                {
                    _IsProgramIndexGreaterThanZero = value;
                    RaisePropertyChanged(PropertyNames.IsProgramIndexGreaterThanZero);
                }
            }
        }

        /// <summary>
        /// Can the current selected item move up
        /// </summary>
        public bool CanMoveUp
        {
            // Read by MoveUpCommand's can-execute test; the private setter leaves
            // EvaluateTheGUIState as the only writer.
            get { return (bool)GetValue(CanMoveUpProperty); }
            private set { SetValue(CanMoveUpProperty, value); }
        }

        /// <summary>
        /// Can the current selected item move down
        /// </summary>
        public bool CanMoveDown
        {
            get { return (bool)GetValue(CanMoveDownProperty); }
            private set { SetValue(CanMoveDownProperty, value); }
        }

        /// <summary>
        /// A message to display on the UI
        /// </summary>
        public ObjectName Message
        {
            // The 'as' cast yields null when nothing is set; EvaluateTheGUIState assigns null when
            // neither direction produced a reason.
            get { return GetValue(MessageProperty) as ObjectName; }
            set { SetValue(MessageProperty, value); }
        }

        public bool IsMoving
        {
            // Read by CloseDialogCommand's can-execute test, which allows closing only while this
            // is false.
            get { return (bool)GetValue(IsMovingProperty); }
            private set { SetValue(IsMovingProperty, value); }
        }

        #endregion

        #region UI DATA STRINGS

        /// <summary>
        /// Fallback strings registered when IsInDesignMode is true. Each entry pairs a key with an
        /// ObjectName whose id is -1 and whose text is used as written; MovingTo and
        /// CantMoveEmptyProgram hold numbered format placeholders.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Done =
                        new Tuple<string, ObjectName>("Done",
                        new ObjectName(-1, "Done"));

            public static readonly Tuple<string, ObjectName> MoveUp =
                        new Tuple<string, ObjectName>("MoveUp",
                        new ObjectName(-1, "MoveUp"));

            public static readonly Tuple<string, ObjectName> MoveDown =
                        new Tuple<string, ObjectName>("MoveDown",
                        new ObjectName(-1, "MoveDown"));

            public static readonly Tuple<string, ObjectName> ManagePrograms =
                        new Tuple<string, ObjectName>("ManagePrograms",
                        new ObjectName(-1, "Manage Programs"));

            public static readonly Tuple<string, ObjectName> EnvironmentOrder =
                        new Tuple<string, ObjectName>("EnvironmentOrder",
                        new ObjectName(-1, "Environment Order:"));

            public static readonly Tuple<string, ObjectName> MovingTo =
                        new Tuple<string, ObjectName>("MovingTo",
                        new ObjectName(-1, "Moving {0} to {1}..."));

            public static readonly Tuple<string, ObjectName> NoSelectedProgram =
                        new Tuple<string, ObjectName>("NoSelectedProgram",
                        new ObjectName(-1, "Please select a program."));

            public static readonly Tuple<string, ObjectName> ClickOnProgram =
                        new Tuple<string, ObjectName>("ClickOnProgram",
                        new ObjectName(-1, "Click on a program to modify it"));

            public static readonly Tuple<string, ObjectName> Apply =
                        new Tuple<string, ObjectName>("Apply",
                        new ObjectName(-1, "Apply"));

            public static readonly Tuple<string, ObjectName> Applying =
                        new Tuple<string, ObjectName>("Applying",
                        new ObjectName(-1, "Applying..."));

            public static readonly Tuple<string, ObjectName> None =
                        new Tuple<string, ObjectName>("None",
                        new ObjectName(-1, "None"));

            public static readonly Tuple<string, ObjectName> Cancel =
                        new Tuple<string, ObjectName>("Cancel",
                        new ObjectName(-1, "Cancel"));

            public static readonly Tuple<string, ObjectName> DaiMoveUp =
                        new Tuple<string, ObjectName>("DaiMoveUp",
                        new ObjectName(-1, "Cannot move DAI program out of last two slots."));

            public static readonly Tuple<string, ObjectName> DaiMoveDown =
                        new Tuple<string, ObjectName>("DaiMoveDown",
                        new ObjectName(-1, "Cannot move non-DAI past DAI programs."));

            public static readonly Tuple<string, ObjectName> CantMoveEmptyProgram =
                        new Tuple<string, ObjectName>("CantMoveEmptyProgram",
                        new ObjectName(-1, "Moving {0} {1} to {2} is not allowed."));

            public static readonly Tuple<string, ObjectName> TelecoilNotSupportedOnP1 =
                        new Tuple<string, ObjectName>("TelecoilNotSupportedOnP1",
                        new ObjectName(-1, "Telecoil not supported on P1 for product."));
        }

        /// <summary>
        /// String ids registered with the string service outside design mode. This set also has ids
        /// the design-time set lacks, such as NotSupportedEnvironment, MisMatchNoOfPrograms and
        /// InvalidSourceOrTarget, which the environment checks request.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Done = "3772";
            public const string MoveUp = "5255";
            public const string MoveDown = "5256";
            public const string ManagePrograms = "5257";
            public const string EnvironmentOrder = "5258";
            public const string MovingTo = "5259";
            public const string NoSelectedProgram = "5260";
            public const string ClickOnProgram = "8301";
            public const string Apply = "8302";
            public const string Applying = "8303";
            public const string None = "8304";
            public const string Cancel = "8305";
            public const string DaiMoveUp = "5558";
            public const string DaiMoveDown = "5559";
            /// <summary>
            /// Used by EnvironmentIsSupported and its telecoil variant as a three-argument
            /// template: source location, source environment, target location.
            /// </summary>
            public const string NotSupportedEnvironment = "5261";
            public const string MisMatchNoOfPrograms = "8563";
            public const string InvalidSourceOrTarget = "8562";
            /// <summary>
            /// Used by GetMessage as a three-argument template: the 'from' location, a coupler name
            /// and the 'to' location.
            /// </summary>
            public const string CantMoveEmptyProgram = "5264";
            public const string TelecoilNotSupportedOnP1 = "8968";
        }

        #endregion
        #endregion

        //-----------------------------------------------------------
        // INnotifyProperty HANDLING
        //-----------------------------------------------------------
        #region INnotifyProperty HANDLING

        #region PropertyNames
        public class PropertyNames
        {
            /// <summary>
            /// Each constant equals the name of its property, and RaisePropertyChanged passes it to
            /// bindings, so renaming a property without its constant stops the binding from
            /// updating.
            /// </summary>
            public const string CanApplyChanges = "CanApplyChanges";
            public const string CanCancel = "CanCancel";
            public const string UpAndDownButtonsVisibility = "UpAndDownButtonsVisibility";
            public const string SelectedProgramIndex = "SelectedProgramIndex";
            public const string ProgressVisibility = "ProgressVisibility";
            public const string ProgressValue = "ProgressValue";
            public const string ProgressValueString = "ProgressValueString";
            public const string ProgramItems = "ProgramItems";
            public const string IsProgramIndexGreaterThanZero = "IsProgramIndexGreaterThanZero";
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // Skips the raise when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));


        }
        #endregion

        //-----------------------------------------------------------
        // INNER DATA
        //-----------------------------------------------------------
        #region INNER DATA

        public class SlotInfo
        {
            /// <summary>
            /// Position the row held when the dialog opened; rows loaded as inactive get 0 instead,
            /// and OrderHasChanged and ProgramCouplerIsFoundInProgramItems only look at it on
            /// active rows.
            /// </summary>
            public int OriginalIndex { get; set; }
            /// <summary>
            /// Coupler position the row's program should occupy after apply, or -1 for an inactive
            /// row; ReOrderPrograms uses it as an index into the controller's couplers.
            /// </summary>
            public int CurrentIndex { get; set; }
            public string ProgramName { get; set; }
            /// <summary>
            /// Re-resolved by UpdateProgramCouplerReference after deletions and after each move,
            /// because the coupler holding a given program changes as programs move.
            /// </summary>
            public ProgramCoupler ProgramCoupler { get; set; }
            /// <summary>
            /// Used with RightSlotProgramUniqueID to find the row's coupler again by program
            /// identity; 0 means the slot had no program, which ProgramsHaveNone and CanMoveDAI
            /// treat as empty.
            /// </summary>
            public long LeftSlotProgramUniqueID { get; set; }
            public long RightSlotProgramUniqueID { get; set; }
            public bool IsActive { get; set; }
            /// <summary>
            /// Captured once at load; CanMoveDAI compares these flags between the two rows of a
            /// proposed swap.
            /// </summary>
            public bool LeftSlotProgramIsDAI { get; set; }
            public bool RightSlotProgramIsDAI { get; set; }
            /// <summary>
            /// Set at load only for the row at position 0, and MoveItemsInList keeps these flags on
            /// position 0 whichever row moves there.
            /// </summary>
            public bool LeftSlotHasTelecoilRestriction { get; set; }
            public bool RightSlotHasTelecoilRestriction { get; set; }
        }

        /// <summary>
        /// Source of the couplers: read at load, changed only during the background apply.
        /// </summary>
        private ProgramCouplerController _CouplerController;

        /// <summary>
        /// Added to SelectedProgramIndex to get the neighbour's key: -1 is the row above, 1 the row
        /// below.
        /// </summary>
        private const int _MoveUp = -1;
        private const int _MoveDown = 1;
        /// <summary>
        /// Given to inactive rows and to appended None rows; _InitialOriginalIndex also resets the
        /// selection at apply time.
        /// </summary>
        private const int _InitialOriginalIndex = 0;
        private const int _InitialCurrentIndex = -1;
        private readonly IStringServiceManager _StringServiceManager;

        #endregion

        #region UI COMMANDS

        //-----------------------------------------------------------
        // UI COMMANDS
        //-----------------------------------------------------------
        #region UI COMMANDS PROPERTIES

        /// <summary>
        /// the move up button command
        /// </summary>
        public DelegateCommand MoveUpCommand { get; private set; }

        /// <summary>
        /// the move down button command
        /// </summary>
        public DelegateCommand MoveDownCommand { get; private set; }

        /// <summary>
        /// the cancel button command
        /// </summary>
        public DelegateCommand CloseDialogCommand { get; private set; }

        /// <summary>
        /// the program delete command
        /// </summary>
        public DelegateCommand DeleteProgramCommand { get; private set; }

        /// <summary>
        /// the program reorder and delete command
        /// </summary>
        public DelegateCommand ReorderAndDeleteMultipleProgramsCommand { get; private set; }

        /// <summary>
        /// special command binding for the listbox
        /// </summary>
        public DelegateCommand ProgramItemChangedCommand { get; private set; }


        #endregion

        #region UI COMMANDS HANDLING

        private void CreateCommands()
        {
            // The can-execute tests read the dependency properties that EvaluateTheGUIState
            // computes, so the buttons follow the latest selection check.
            MoveUpCommand = new DelegateCommand(o => OnMoveUp(), o => CanMoveUp);
            MoveDownCommand = new DelegateCommand(o => OnMoveDown(), o => CanMoveDown);
            // Closing is allowed only while IsMoving is false.
            CloseDialogCommand = new DelegateCommand(o => OnDone(), o => IsMoving == false);
            DeleteProgramCommand = new DelegateCommand(o => OnDelete());
            ReorderAndDeleteMultipleProgramsCommand = new DelegateCommand(o => OnReorderAndDeleteMultiplePrograms());
            ProgramItemChangedCommand = new DelegateCommand(o => OnProgramItemChanged());
        }

        #endregion

        #endregion

        //-----------------------------------------------------------
        // CONSTRUCTION and INITALIZATION
        //-----------------------------------------------------------
        #region CONSTRUCTION and INITALIZATION

        /// <summary>
        /// main ctor
        /// </summary>
        public ProgramReOrderViewModel(ProgramCouplerController controller
                                      , IStringServiceManager strManager
                                      , DelegateCommand closeCommand)
            : base(strManager, closeCommand)
        {
            // Both arguments are checked before use; the string manager is stored before
            // InitializeProgramItems because that loop asks it for the None text.
            if (null == controller)
            { throw new ArgumentNullException("controller", "A controller instance is required"); }

            if (null == strManager)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }
            _StringServiceManager = strManager;

            _CouplerController = controller;
            // Registers either the fallback string table or the run-time id table, depending on
            // whether a designer is hosting the view model.
            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();

            // Rows are built from the controller before the commands are created.
            InitializeProgramItems();
            CreateCommands();

        }

        #region InitializeDesignFields

        private void InitializeDesignFields()
        {
            // add strings
            AddStrings(typeof(DesignTimeStringIDs));
        }

        #endregion
        #region InitializeRunTimeFields

        private void InitializeRunTimeFields()
        {
            // add strings
            AddStrings(typeof(RunTimeStringIDs));
        }

        #endregion
        #region InitializeProgramItems
        private void InitializeProgramItems()
        {
            // Builds one row per coupler keyed by its position in the controller's list, so keys
            // start at 0 with no gaps.
            int index = 0;
            foreach (var coupler in _CouplerController.Couplers)
            {
                SlotInfo slotInfo = new SlotInfo();
                slotInfo.ProgramCoupler = coupler;
                // Uses the coupler's environment header text, or the None string when the coupler
                // reference is null.
                slotInfo.ProgramName = null != coupler ? coupler.EnvironmentHeader.ToString() : _StringServiceManager.GetStringValueByID(RunTimeStringIDs.None);
                // A non-wireless coupler with both slots is active when either slot holds a
                // program; otherwise every slot present must hold one. Example: a wireless coupler
                // with a program only in its left slot and an empty right slot is inactive.
                slotInfo.IsActive = !coupler.IsWireless && coupler.RightSlot != null && coupler.LeftSlot != null ? (coupler.RightSlot.Program != null || coupler.LeftSlot.Program != null) : ((coupler.RightSlot == null || coupler.RightSlot.Program != null) && (coupler.LeftSlot == null || coupler.LeftSlot.Program != null));
                // Inactive rows get OriginalIndex 0 and CurrentIndex -1 rather than their
                // position; the apply steps only act on rows with IsActive set.
                slotInfo.OriginalIndex = slotInfo.IsActive ? index : _InitialOriginalIndex;
                slotInfo.CurrentIndex = slotInfo.IsActive ? index : _InitialCurrentIndex;
                // A missing slot or program counts as not DAI.
                slotInfo.LeftSlotProgramIsDAI = null != coupler && null != coupler.LeftSlot && null != coupler.LeftSlot.Program ? coupler.LeftSlot.Program.IsDaiProgram : false;
                slotInfo.RightSlotProgramIsDAI = null != coupler && null != coupler.RightSlot && null != coupler.RightSlot.Program ? coupler.RightSlot.Program.IsDaiProgram : false;
                // Zero stands for no program in that slot.
                slotInfo.RightSlotProgramUniqueID = null != coupler.RightSlot && null != coupler.RightSlot.Program ? coupler.RightSlot.Program.UniqueID : 0;
                slotInfo.LeftSlotProgramUniqueID = null != coupler.LeftSlot && null != coupler.LeftSlot.Program ? coupler.LeftSlot.Program.UniqueID : 0;
                // Telecoil restrictions are recorded only for the coupler at position 0; every
                // other row starts with both flags false.
                slotInfo.LeftSlotHasTelecoilRestriction = index == 0 && coupler != null && coupler.LeftSlot != null ? IsSlotWithTelecoilRestriction(coupler.LeftSlot) : false;
                slotInfo.RightSlotHasTelecoilRestriction = index == 0 && coupler != null && coupler.RightSlot != null ? IsSlotWithTelecoilRestriction(coupler.RightSlot) : false;

                ProgramItems.Add(index, slotInfo);
                index++;
            }
        }
        #endregion
        /// <summary>
        /// True when the slot lists at least one telecoil environment that is not visible; a slot
        /// without an environment list has no restriction.
        /// </summary>
        private bool IsSlotWithTelecoilRestriction(ProgramSlot programSlot)
        {
            if (programSlot == null || programSlot.Environments == null)
            {
                return false;
            }

            return programSlot.Environments.Exists(env => IsTelecoilId(env.ID) && !env.IsVisible);
        }

        #endregion

        //-----------------------------------------------------------
        // UI DATA HANDLING
        //-----------------------------------------------------------
        #region UI DATA HANDLING
        private void OnMoveUp()
        {
            MoveItemsInList(_MoveUp);
        }

        private void OnMoveDown()
        {
            MoveItemsInList(_MoveDown);
        }

        private void OnProgramItemChanged()
        {
            // Runs on every list selection change and recomputes button state, visibility and the
            // message from the current selection.
            EvaluateTheGUIState();
        }

        #endregion

        //-----------------------------------------------------------
        // INNER LOGIC
        //-----------------------------------------------------------
        #region INNER LOGIC

        public void OnDelete()
        {
            // Removes the row whose CurrentIndex equals the selection, renumbers the remaining
            // active rows by position, appends a None row so the row count stays the same, and
            // enables Apply. The coupler itself is deleted only at apply time, by RemovePrograms,
            // once no active row points at it.
            try
            {
                int keyToBeDeleted = -1;
                int lastKey = 0;

                foreach (KeyValuePair<int, SlotInfo> pair in ProgramItems)
                {
                    // If no entry's CurrentIndex matches the selection, keyToBeDeleted stays -1 and
                    // nothing is removed.
                    if ((int)pair.Value.CurrentIndex == SelectedProgramIndex)
                    {
                        keyToBeDeleted = pair.Key;
                        break;
                    }
                }
                if (keyToBeDeleted < 0)
                {
                    return;
                }
                ProgramItems.Remove(keyToBeDeleted);

                // keyToBeDeleted is reused as a running position counter. Example: rows keyed
                // 0,1,2 with row 1 removed leave keys 0 and 2; the loop gives those active rows
                // CurrentIndex 0 and 1, and lastKey ends at 2.
                keyToBeDeleted = 0;
                foreach (KeyValuePair<int, SlotInfo> pair in ProgramItems)
                {
                    // Inactive rows keep CurrentIndex -1 but still advance the counter.
                    if (pair.Value.IsActive)
                    {
                        pair.Value.CurrentIndex = keyToBeDeleted;
                    }

                    keyToBeDeleted++;
                    lastKey = pair.Key;
                }

                // The None row goes one past the highest key; if the list is empty after the
                // removal, lastKey stays 0 and the None row lands at key 1 until the re-key below.
                AddNoneEntryToTheList(lastKey);
                CanApplyChanges = true;

                // Closes the key gap left by the removal so keys run 0..n-1 again, with the None
                // row last.
                RefreshProgramItemsList();
                // After a delete the selection moves to the first row.
                SelectedProgramIndex = 0;
            }
            catch (Exception exception)
            {
                // Failures go to ExceptionHandler rather than out of the command.
                ExceptionHandler.HandleException(exception);
            }
        }

        private void AddNoneEntryToTheList(int key)
        {
            // Builds an empty, inactive row shown with the None text: both unique IDs 0, no
            // coupler, OriginalIndex 0, CurrentIndex -1 and no DAI or telecoil flags. The
            // pre-increment stores it at key + 1, and the indexer overwrites any row already at
            // that key.
            SlotInfo slotInfo = new SlotInfo();
            slotInfo.OriginalIndex = _InitialOriginalIndex;
            slotInfo.CurrentIndex = _InitialCurrentIndex;
            slotInfo.ProgramName = _StringServiceManager.GetStringValueByID(RunTimeStringIDs.None);
            slotInfo.ProgramCoupler = null;
            slotInfo.LeftSlotProgramIsDAI = false;
            slotInfo.RightSlotProgramIsDAI = false;
            slotInfo.IsActive = false;
            slotInfo.RightSlotProgramUniqueID = 0;
            slotInfo.LeftSlotProgramUniqueID = 0;
            slotInfo.LeftSlotHasTelecoilRestriction = false;
            slotInfo.RightSlotHasTelecoilRestriction = false;
            ProgramItems[++key] = slotInfo;
        }

        private void OnReorderAndDeleteMultiplePrograms()
        {
            // Saves the notification flag; RunWorkerCompleted restores it whether the worker
            // succeeded or failed.
            _PreviousShowNotificationState = Session.Instance.ShowWirelessDisabledNotification;
            Session.Instance.IsHostDirty = true;
            // Runs on the calling thread before the worker starts, so the wait cursor, progress
            // bar and disabled buttons are in place first.
            PrepareUIForReorderAndDelete();
            try
            {
                // The try only covers creating and starting the worker; an exception thrown inside
                // DoWork reaches RunWorkerCompleted as e.Error.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += ReorderAndDeleteMultiplePrograms;
                worker.RunWorkerCompleted += RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        private void PrepareUIForReorderAndDelete()
        {
            // Locks the dialog for the apply: wait cursor, progress reset to 0, selection set to
            // row 0, progress visible, move buttons collapsed, and Apply and Cancel disabled.
            Mouse.OverrideCursor = Cursors.Wait;
            ProgressValue = 0;
            SelectedProgramIndex = _InitialOriginalIndex;
            ProgressVisibility = Visibility.Visible;
            UpAndDownButtonsVisibility = Visibility.Collapsed;
            CanApplyChanges = false;
            CanCancel = false;
        }

        void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cursor and notification flag are restored before the error check, so both are reset
            // on success and on failure.
            Mouse.OverrideCursor = null;
            Session.Instance.ShowWirelessDisabledNotification = _PreviousShowNotificationState;
            if (e.Error != null)
            {
                ExceptionHandler.HandleException(e.Error);
            }
            // CloseWindow is called in every case, including after an error.
            CloseWindow(null);
        }

        void ReorderAndDeleteMultiplePrograms(object sender, DoWorkEventArgs e)
        {    
            // Progress step shared with RemovePrograms and ReOrderPrograms through the _PbDelegate
            // field: it adds 5 while the value is 95 or less, then adds nothing. Example: 90
            // becomes 95, then 100, then stays 100.
            _PbDelegate = () =>
            {
                ProgressValue += (ProgressValue > 95 ? 0 : 5);
                ProgressValueString = ProgressValue.ToString() + "%";                
            };

            // Progress is changed through the main thread because this method runs on the worker
            // thread.
            ThreadManager.MainThread.Invoke(_PbDelegate);
            // Deletion runs before the moves; headers are refreshed only if at least one of the
            // two steps changed something.
            bool deleted = RemovePrograms();
            bool reordered = ReOrderPrograms();
            if (deleted || reordered)
            {
                RefreshProgramCouplerHeaders();
            }
            // Fills the bar to 100 after the real work. The loop reads ProgressValue once at its
            // start and runs once per 5 points left; starting at 40 it runs 12 times, 40 + 60 =
            // 100.
            for (int index = ProgressValue; index < 100; index += 5)
            {
                ThreadManager.MainThread.Invoke(_PbDelegate);
            }
        }

        private bool RemovePrograms()
        {
            // Runs entirely on the UI dispatcher, so the worker thread waits until every deletion
            // has finished; returns true if at least one coupler was deleted.
            bool deleted = false;
            this.Dispatcher.Invoke(new Action(() =>
            {
                int countOfActivePrograms = 0;
                // Counts the active couplers; the loop below visits coupler positions
                // countOfActivePrograms-1 down to 0.
                _CouplerController.Couplers.ForEach(pc => countOfActivePrograms += pc.IsActive ? 1 : 0);
                // Walking from the highest position down means a deletion that shortens the list
                // does not shift any position still to be visited.
                for (int index = countOfActivePrograms - 1; index >= 0; index--)
                {
                    ThreadManager.MainThread.Invoke(_PbDelegate);
                    ProgramCoupler coupler = _CouplerController.Couplers[index];
                    // A coupler survives only if some active row still has OriginalIndex + 1 equal
                    // to its Order.
                    if (!ProgramCouplerIsFoundInProgramItems(coupler))
                    {
                        coupler.InvokeDelete(EarSide.BOTH_EARS);
                        deleted = true;
                    }
                }
                // Re-resolves each active row's coupler by program unique ID once the deletions
                // are done.
                UpdateProgramCouplerReference();
            }));
            return deleted;
        }

        private bool ProgramCouplerIsFoundInProgramItems(ProgramCoupler pc)
        {
            // Order is one-based while OriginalIndex is zero-based, so a row loaded at position 2
            // keeps the coupler whose Order is 3. Rows removed in OnDelete are gone and inactive
            // rows are skipped, so their couplers find no match.
            bool result = false;
            foreach (ProgramReOrderViewModel.SlotInfo enumeratedSlotInfo in ProgramItems.Values)
            {
                if (enumeratedSlotInfo.IsActive && enumeratedSlotInfo.OriginalIndex + 1 == pc.Order)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private bool ReOrderPrograms()
        {
            ProgramCoupler sourceCoupler = null, targetCoupler = null;
            bool reordered = false;
            // The session flag stays set for the whole loop and is cleared in finally, so it does
            // not remain set if a move throws.
            Session.Instance.IsReOrdering = true;
            try
            {
                // Rows are visited in display order, each moving its program to the coupler at its
                // CurrentIndex.
                foreach (ProgramReOrderViewModel.SlotInfo slotInfo in ProgramItems.Values)
                {
                    if (slotInfo.IsActive && slotInfo.ProgramCoupler != null)
                    {
                        sourceCoupler = slotInfo.ProgramCoupler;
                        // The source is the coupler that currently holds the row's program; the
                        // target is the coupler at the row's planned position.
                        targetCoupler = _CouplerController.Couplers[slotInfo.CurrentIndex];

                        ThreadManager.MainThread.Invoke(_PbDelegate);
                        // A row already at its planned position causes no move.
                        if (!sourceCoupler.Equals(targetCoupler))
                        {
                            _CouplerController.MovePrograms(targetCoupler, sourceCoupler, EarSide.BOTH_EARS);
                            // A move changes which coupler holds which program, so every active
                            // row's coupler is looked up again before the next row is handled;
                            // later rows then start from where their program actually is.
                            UpdateProgramCouplerReference();
                            reordered = true;
                        }
                    }
                }
            }
            finally
            {
                Session.Instance.IsReOrdering = false;
            }
            return reordered;
        }

        void UpdateProgramCouplerReference()
        {
            // For each active row, finds the coupler whose left or right program has the row's
            // stored unique ID; List.Find returns null when none matches, and ReOrderPrograms then
            // skips that row.
            foreach (var item in ProgramItems.Values)
            {
                if (item.IsActive)
                {
                    item.ProgramCoupler = _CouplerController.Couplers.Find((pc) => SameUniqueIDs(item, pc));
                }
            }
        }

        void RefreshProgramCouplerHeaders()
        {
            // Runs on the worker thread, and each header rebuild is marshalled to the dispatcher.
            // A coupler is refreshed when it is not binaural in IsBinaural's sense or when its two
            // current environments differ.
            foreach (var pc in _CouplerController.Couplers)
            {
                if (!IsBinaural(pc) || CurrentEnvironmentsAreNotTheSame(pc))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pc.RefreshHeaderBuilder();
                    }));
                }
            }
        }

        private bool SameUniqueIDs(CyveZo.Fuse.UI.CustomControls.ProgramReOrderViewModel.SlotInfo item, ProgramCoupler pc)
        {
            // Either side matching is enough, so a coupler that shares just one program ID with
            // the row counts as the row's coupler.
            return (pc.RightSlot != null && pc.RightSlot.Program != null && pc.RightSlot.Program.UniqueID ==
                            item.RightSlotProgramUniqueID)
                            ||
                             (pc.LeftSlot != null && pc.LeftSlot.Program != null && pc.LeftSlot.Program.UniqueID ==
                               item.LeftSlotProgramUniqueID);
        }

        private bool IsBinaural(ProgramCoupler pc)
        {
            // Here binaural means both slots exist and both have a current environment.
            return pc.LeftSlot != null && pc.LeftSlot.CurrentEnvironment != null && pc.RightSlot != null && pc.RightSlot.CurrentEnvironment != null;
        }

        private bool CurrentEnvironmentsAreNotTheSame(ProgramCoupler pc)
        {
            // Needs both slots; returns false when either is missing.
            return pc.LeftSlot != null && pc.RightSlot != null && pc.LeftSlot.CurrentEnvironment != pc.RightSlot.CurrentEnvironment;

        }

        /// <summary>
        /// calculate the current index based on the selected index as the start position
        /// </summary>
        private void MoveItemsInList(int direction)
        {
            try
            {
                // Swaps the selected row with its neighbour in the given direction and gives each
                // the other's position as CurrentIndex. Example: moving up from key 2, the row at
                // key 1 gets CurrentIndex 2 and the selected row CurrentIndex 1, then the two
                // change keys. A neighbour key that does not exist makes the indexer throw, and
                // the catch reports it.
                int beginIndex = SelectedProgramIndex;
                int endIndex = beginIndex + direction;

                SlotInfo endSlotInfo = ProgramItems[endIndex];
                endSlotInfo.CurrentIndex = beginIndex;

                SlotInfo beginSlotInfo = ProgramItems[beginIndex];
                beginSlotInfo.CurrentIndex = endIndex;

                bool bOriginalRightSlotTelecoilRestriction = false;
                bool bOriginalLeftSlotTelecoilRestriction = false;

                // Only a swap that touches position 0 needs its telecoil flags handled.
                bool bShouldCarryTelecoilRestrictionsToTheNewSlot = beginIndex == 0 || endIndex == 0;
                if (bShouldCarryTelecoilRestrictionsToTheNewSlot)
                {
                    // Cache the slot 0 settings before the swap
                    bOriginalRightSlotTelecoilRestriction = ProgramItems[0].RightSlotHasTelecoilRestriction;
                    bOriginalLeftSlotTelecoilRestriction = ProgramItems[0].LeftSlotHasTelecoilRestriction;
                }

                // Both keys are removed first so the two rows can be stored under each other's
                // key.
                ProgramItems.Remove(endIndex);
                ProgramItems.Remove(beginIndex);

                ProgramItems[beginIndex] = endSlotInfo;
                ProgramItems[endIndex] = beginSlotInfo;

                if (bShouldCarryTelecoilRestrictionsToTheNewSlot)
                {
                    // The Telecoil restrictions belong to slot 0, so they stay there after the swap
                    ProgramItems[0].RightSlotHasTelecoilRestriction = bOriginalRightSlotTelecoilRestriction;
                    ProgramItems[0].LeftSlotHasTelecoilRestriction = bOriginalLeftSlotTelecoilRestriction;

                    // Whichever of beginIndex or endIndex isn't 0 now holds the program moved away from index 0, so we need to reset its values
                    int newNonTelecoilIndex = (beginIndex == 0) ? endIndex : beginIndex;
                    // Example: moving row 0 down puts it at key 1; key 0 takes the flags cached
                    // from it, and key 1 has both flags cleared.
                    ProgramItems[newNonTelecoilIndex].LeftSlotHasTelecoilRestriction = false;
                    ProgramItems[newNonTelecoilIndex].RightSlotHasTelecoilRestriction = false;
                }

                // Rebuilds the list as a new instance so the binding sees the new order.
                RefreshProgramItemsList();
                // Apply stays enabled only while some active row is away from its original
                // position, so moving a row back to where it started turns Apply off again.
                CanApplyChanges = OrderHasChanged();
                // The selection follows the moved row to its new key.
                SelectedProgramIndex = endIndex;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Reset the list values, making sure the key values increase monotonically
        /// </summary>
        private void RefreshProgramItemsList()
        {
            // Keys are reassigned 0,1,2,... in current key order, so keys 0,2,3 become 0,1,2.
            // Assigning the new instance is what makes the ProgramItems setter raise its
            // notification.
            SortedList<int, SlotInfo> sortedList = new SortedList<int, SlotInfo>();
            int index = 0;
            foreach (KeyValuePair<int, SlotInfo> pair in ProgramItems)
            {
                sortedList[index++] = pair.Value;
            }
            ProgramItems = sortedList;
        }

        /// <summary>
        /// Check if we have to enable the apply button
        /// </summary>
        private bool OrderHasChanged()
        {
            bool retval = false;
            foreach (SlotInfo slotInfo in ProgramItems.Values)
            {
                // Inactive rows are skipped because their CurrentIndex (-1) and OriginalIndex (0)
                // differ even when nothing moved.
                if (slotInfo.IsActive && (slotInfo.CurrentIndex != slotInfo.OriginalIndex))
                {
                    retval = true;
                    break;
                }
            }
            return retval;
        }

        private void SetUpAndDownButtonsVisibility()
        {
            if (null != ProgramItems)
            {
                // Counts active rows; with fewer than two there is nothing to reorder, so the
                // buttons collapse.
                short numberOfActivePrograms = 0;
                foreach (SlotInfo slotInfo in ProgramItems.Values)
                {
                    if (null != slotInfo && slotInfo.IsActive)
                    {
                        numberOfActivePrograms++;
                    }
                }
                UpAndDownButtonsVisibility = (numberOfActivePrograms >= 2) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        private void OnDone()
        {
            // Calls CloseWindow without applying anything to the couplers.
            CloseWindow(null);
        }

        /// <summary>
        /// Signature of the progress step stored in _PbDelegate.
        /// </summary>
        private delegate void SetProgressBarValuesDelegate();

        private void EvaluateTheGUIState()
        {
            // A negative index means no selection: both moves are disabled, and visibility and the
            // message keep their previous values.
            if (SelectedProgramIndex < 0)
            {
                CanMoveDown = CanMoveUp = false;
                return;
            }

            SetUpAndDownButtonsVisibility();
            IsProgramIndexGreaterThanZero = SelectedProgramIndex > 0;
            //
            // can move down, test for the one below
            //
            ObjectName downMessage;
            // Moving down checks the row below as the target, so selection 2 checks key 3.
            CanMoveDown = CanSwap(SelectedProgramIndex + 1, SelectedProgramIndex, out downMessage);
            //
            //  test the one above for moving up 
            //
            ObjectName upMessage;
            // _MoveUp is -1, so the row above is the target; at selection 0 the target is -1 and
            // CanSwap rejects it through its sourceIndex == 0 rule.
            CanMoveUp = CanSwap(SelectedProgramIndex + _MoveUp, SelectedProgramIndex, out upMessage);

            if (null != downMessage && null != upMessage)
            {
                // When both directions gave a reason, the up reason and the down reason are joined
                // on separate lines and passed through the string service as one message.
                Message = _StringServiceManager.GetString(string.Format("{0}{1}{2}", upMessage, System.Environment.NewLine, downMessage));
            }
            else if (null != upMessage)
            {
                Message = upMessage;
            }
            else if (null != downMessage)
            {
                Message = downMessage;
            }
            else
            {
                Message = null;
            }
        }

        /// <summary>
        /// can we move here relative to what
        /// </summary>
        private bool CanSwap(int targetIndex, int sourceIndex, out ObjectName details)
        {
            // Rules are checked in order and the first failure decides; some failures fill details
            // with a reason, others return false without one. The DAI and None checks take the
            // lower row first and the telecoil pair check takes the upper row as its target, so
            // each check sees the two rows in the same roles whichever row is selected.
            details = null;
            // A target equal to Count means the selection is the last row, which cannot move down.
            if (targetIndex == ProgramItems.Count)
            {
                return false;
            }

            if (targetIndex > ProgramItems.Count)
            {
                return true;
            }

            //
            // can't move active past in active
            //
            if (targetIndex > sourceIndex)
            {
                // An active row may not move down into an inactive row's place; no reason text is
                // given.
                if (ProgramItems[sourceIndex].IsActive == true && ProgramItems[targetIndex].IsActive == false)
                {
                    return false;
                }

                //
                // Can't move DAI out of last two slots
                //
                if (!CanMoveDAI(ProgramItems[targetIndex], ProgramItems[sourceIndex]))
                {
                    details = _StringServiceManager.GetString(RunTimeStringIDs.DaiMoveDown);
                    return false;
                }

                //
                // Can't mix and match "None" with another program
                //
                if (ProgramsHaveNone(ProgramItems[targetIndex], ProgramItems[sourceIndex]))
                {
                    return false;
                }

                //
                // Can't Combine telecoil restricted programs in binaural slot on P1 
                // with another Throwing these on here first ensures that are message is only shown once if ther is
                // a combination of for example P2 P1 P2
                // on mixed can't be anything to a P1 slot but Telecoil... which is already handled by the Env list.
                //
                if (ProgramsHaveTelecoilRestrictions(ProgramItems[sourceIndex], ProgramItems[targetIndex]))
                {
                    details = _StringServiceManager.GetString(RunTimeStringIDs.TelecoilNotSupportedOnP1);
                    return false;
                }
            }
            else
            {
                //
                //   Can't move 0 at all
                //
                if (sourceIndex == 0)
                {
                    // Row 0 can never move up.
                    return false;
                }

                //
                // Can't move non-DAI past DAI
                //
                if (!CanMoveDAI(ProgramItems[sourceIndex], ProgramItems[targetIndex]))
                {
                    details = _StringServiceManager.GetString(RunTimeStringIDs.DaiMoveUp);
                    return false;
                }

                //
                // Can't mix and match "None" with another program
                //
                if (ProgramsHaveNone(ProgramItems[sourceIndex], ProgramItems[targetIndex]))
                {
                    return false;
                }

                //
                // Can't Combine telecoil restricted programs in binaural slot on P1 
                // with another Throwing these on here first ensures that are message is only shown once if ther is
                // a combination of for example P2 P1 P2
                // on mixed can't be anything to a P1 slot but Telecoil... which is already handled by the Env list.
                //
                if (ProgramsHaveTelecoilRestrictions(ProgramItems[targetIndex], ProgramItems[sourceIndex]))
                {
                    details = _StringServiceManager.GetString(RunTimeStringIDs.TelecoilNotSupportedOnP1);
                    return false;
                }
            }

            // A negative target yields a null coupler, which the environment checks report as an
            // invalid source or target.
            ProgramCoupler tgtPC = targetIndex >= 0 ? ProgramItems[targetIndex].ProgramCoupler : null;
            ProgramCoupler srcPC = ProgramItems[sourceIndex].ProgramCoupler;

            //
            // If left (or right) slot has TelecoilRestriction, PHONE/TCM/PLUS are not available
            //
            if (HasTelecoilRestriction(sourceIndex) && !EnvironmentIsSupportedWithTelecoilCheck(srcPC, tgtPC, sourceIndex, out details))
            {
                return false;
            }

            // A side gets the telecoil-aware check only when it is at position 0 and carries a
            // restriction flag; the regular environment checks below still run in both directions.
            if (HasTelecoilRestriction(targetIndex) && !EnvironmentIsSupportedWithTelecoilCheck(tgtPC, srcPC, targetIndex, out details))
            {
                return false;
            }

            //
            // source in target
            //
            if (!EnvironmentIsSupported(tgtPC, srcPC, out details))
            {
                return false;
            }

            //
            // target in source
            //
            if (!EnvironmentIsSupported(srcPC, tgtPC, out details))
            {
                return false;
            }

            //
            // check on mismatch for Binaural
            //
            if (tgtPC != null)
            {
                // The left/right activity mismatch is only checked for swaps that touch position
                // 0: target 0 (moving up from 1) or source 0 with target 1 (moving down from 0).
                if (targetIndex == 0 || (sourceIndex == 0 && targetIndex == 1))
                {
                    // GetMessage takes its location names from the couplers at the two rows'
                    // CurrentIndex positions.
                    ProgramCoupler currentSrcPC = GetCurrentCoupler(targetIndex);
                    ProgramCoupler currentTgtPC = GetCurrentCoupler(sourceIndex);

                    // If the source's left slot differs from the target's in active state, the
                    // coupler whose left slot is inactive is named in the message. Example: source
                    // left active and target left inactive gives a message naming the target
                    // coupler.
                    if (null != srcPC.LeftSlot && srcPC.LeftSlot.IsActive != tgtPC.LeftSlot.IsActive)
                    {
                        if (tgtPC.LeftSlot.IsActive == false)
                        {
                            details = GetMessage(tgtPC.Name, currentSrcPC, currentTgtPC);
                            return false;
                        }
                        if (srcPC.LeftSlot.IsActive == false)
                        {
                            details = GetMessage(srcPC.Name, currentTgtPC, currentSrcPC);
                            return false;
                        }
                    }
                    // Same mismatch test for the right slot, reached only when the left slots gave
                    // no failure.
                    if (null != srcPC.RightSlot && srcPC.RightSlot.IsActive != tgtPC.RightSlot.IsActive)
                    {
                        if (tgtPC.RightSlot.IsActive == false)
                        {
                            details = GetMessage(tgtPC.Name, currentSrcPC, currentTgtPC);
                            return false;
                        }
                        if (srcPC.RightSlot.IsActive == false)
                        {
                            details = GetMessage(srcPC.Name, currentTgtPC, currentSrcPC);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool CanMoveDAI(SlotInfo sourceSlotInfo, SlotInfo targetSlotInfo)
        {
            // With no DAI program in either row on any side, the move is allowed. With a single
            // active product, both rows must be DAI on that product's side; the left product is
            // checked first, and if neither product is set the answer stays true. Binaurally, both
            // rows must share one DAI pattern: DAI on both sides, DAI on one side with no program
            // on the other, or DAI on the same single side.
            bool canMoveDAI = true;
            if (!sourceSlotInfo.LeftSlotProgramIsDAI && !sourceSlotInfo.RightSlotProgramIsDAI && !targetSlotInfo.LeftSlotProgramIsDAI && !targetSlotInfo.RightSlotProgramIsDAI)
            {
                return canMoveDAI;
            }
            if (!Session.Instance.IsBinaural)
            {
                if (Session.Instance.ActiveProductLeft != null)
                {
                    canMoveDAI = sourceSlotInfo.LeftSlotProgramIsDAI && targetSlotInfo.LeftSlotProgramIsDAI;
                }
                else if (Session.Instance.ActiveProductRight != null)
                {
                    canMoveDAI = sourceSlotInfo.RightSlotProgramIsDAI && targetSlotInfo.RightSlotProgramIsDAI;
                }
                return canMoveDAI;
            }
            
            {
                // Example: a row with left DAI and a non-DAI right program (non-zero ID) next to a
                // row with DAI on both sides fails all five lines, so the swap is refused.
                canMoveDAI = sourceSlotInfo.LeftSlotProgramIsDAI && sourceSlotInfo.RightSlotProgramIsDAI && targetSlotInfo.LeftSlotProgramIsDAI && targetSlotInfo.RightSlotProgramIsDAI;
                canMoveDAI = canMoveDAI || (sourceSlotInfo.LeftSlotProgramIsDAI && sourceSlotInfo.RightSlotProgramUniqueID == 0 && targetSlotInfo.LeftSlotProgramIsDAI && targetSlotInfo.RightSlotProgramUniqueID == 0);
                canMoveDAI = canMoveDAI || (sourceSlotInfo.RightSlotProgramIsDAI && sourceSlotInfo.LeftSlotProgramUniqueID == 0 && targetSlotInfo.RightSlotProgramIsDAI && targetSlotInfo.LeftSlotProgramUniqueID == 0);
                canMoveDAI = canMoveDAI || (sourceSlotInfo.LeftSlotProgramIsDAI && !sourceSlotInfo.RightSlotProgramIsDAI && targetSlotInfo.LeftSlotProgramIsDAI && !targetSlotInfo.RightSlotProgramIsDAI);
                canMoveDAI = canMoveDAI || (!sourceSlotInfo.LeftSlotProgramIsDAI && sourceSlotInfo.RightSlotProgramIsDAI && !targetSlotInfo.LeftSlotProgramIsDAI && targetSlotInfo.RightSlotProgramIsDAI);
            }

            return canMoveDAI;
        }

        /// <summary>
        /// creates the formatted message
        /// </summary>
        private ObjectName GetMessage(string name, ProgramCoupler fromCoupler, ProgramCoupler toCoupler)
        {
            // Fills the CantMoveEmptyProgram template with the 'from' coupler's location, the
            // given name and the 'to' coupler's location (converted with ":" as its second
            // argument), then wraps the text as an ObjectName.
            return _StringServiceManager.GetString(string
                                .Format(_StringServiceManager.GetString(RunTimeStringIDs.CantMoveEmptyProgram).StringValue
                                                            , ProgramCouplerToLocationNameConverter.ConvertForReference(fromCoupler, string.Empty)
                                                            , name
                                                            , ProgramCouplerToLocationNameConverter.ConvertForReference(toCoupler, ":"))
                                                            );
        }

        private ProgramCoupler GetCurrentCoupler(int index)
        {
            // Maps a row key to the coupler at that row's CurrentIndex, which has to be a valid
            // coupler position.
            SlotInfo slotInfo = ProgramItems[index];
            if (slotInfo != null)
            {
                return _CouplerController.Couplers[slotInfo.CurrentIndex];
            }
            return null;
        }
        /// <summary>
        /// are the source or target programs None (unique id == 0)
        /// </summary>
        private bool ProgramsHaveNone(SlotInfo sourceSlotInfo, SlotInfo targetSlotInfo)
        {
            // True when the first row has a zero ID on either side while the second has programs
            // on both sides. Example: left 0 and right 42 against left 7 and right 9 is refused,
            // while two rows that each have one empty side pass.
            return
                ((sourceSlotInfo.LeftSlotProgramUniqueID == 0 || sourceSlotInfo.RightSlotProgramUniqueID == 0)
                    &&
                    (targetSlotInfo.LeftSlotProgramUniqueID > 0 && targetSlotInfo.RightSlotProgramUniqueID > 0));
        }

        private bool EnvironmentIsSupported(ProgramCoupler targetCoupler, ProgramCoupler sourceCoupler, out ObjectName details)
        {
            // Requires every active source slot's current environment to be offered by the
            // matching target slot, either as visible or as a telecoil id. A null coupler fails
            // with InvalidSourceOrTarget, and a source slot with no counterpart in the target
            // fails with MisMatchNoOfPrograms.
            if (null == sourceCoupler || null == targetCoupler)
            {
                details = _StringServiceManager.GetString(RunTimeStringIDs.InvalidSourceOrTarget);
                return false;
            }

            if ((null != sourceCoupler && null != sourceCoupler.LeftSlot && targetCoupler.LeftSlot == null) || (null != sourceCoupler && null != sourceCoupler.RightSlot && targetCoupler.RightSlot == null))
            {
                details = _StringServiceManager.GetString(RunTimeStringIDs.MisMatchNoOfPrograms);
                return false;
            }
            if (targetCoupler != null && sourceCoupler != null)
            {
                // Left is checked before right; the first unsupported side fills details with the
                // source location, its environment and the target location.
                if (null != sourceCoupler.LeftSlot && sourceCoupler.LeftSlot.IsActive
                    && (false == targetCoupler.LeftSlot.Environments.Exists(e => e.ID == sourceCoupler.LeftSlot.CurrentEnvironment.ID && (e.IsVisible || IsTelecoilId(e.ID)))))
                {
                    details = _StringServiceManager.GetString(string.Format(
                                                _StringServiceManager.GetString(RunTimeStringIDs.NotSupportedEnvironment).StringValue
                                                , ProgramCouplerToLocationNameConverter.ConvertForReference(sourceCoupler, string.Empty)
                                                , sourceCoupler.LeftSlot.CurrentEnvironment
                                                , ProgramCouplerToLocationNameConverter.ConvertForReference(targetCoupler, ":")));
                    return false;
                }
                if (null != sourceCoupler.RightSlot && sourceCoupler.RightSlot.IsActive
                    && (false == targetCoupler.RightSlot.Environments.Exists(e => e.ID == sourceCoupler.RightSlot.CurrentEnvironment.ID && (e.IsVisible || IsTelecoilId(e.ID)))))
                {
                    details = _StringServiceManager.GetString(string.Format(
                                                _StringServiceManager.GetString(RunTimeStringIDs.NotSupportedEnvironment).StringValue
                                                , ProgramCouplerToLocationNameConverter.ConvertForReference(sourceCoupler, string.Empty)
                                                , sourceCoupler.RightSlot.CurrentEnvironment
                                                , ProgramCouplerToLocationNameConverter.ConvertForReference(targetCoupler, ":")));
                    return false;
                }
            }

            details = null;
            return true;
        }

        private bool EnvironmentIsSupportedWithTelecoilCheck(ProgramCoupler targetCoupler, ProgramCoupler sourceCoupler, int targetIndex, out ObjectName details)
        {
            // Runs the same checks as EnvironmentIsSupported, except that a hidden environment is
            // accepted unless HasTelecoilRestrictions rejects it. It returns as soon as one active
            // slot has been checked, so with an active left slot the right slot is never examined.
            if (null == sourceCoupler || null == targetCoupler)
            {
                details = _StringServiceManager.GetString(RunTimeStringIDs.InvalidSourceOrTarget);
                return false;
            }

            if ((null != sourceCoupler && null != sourceCoupler.LeftSlot && targetCoupler.LeftSlot == null) || (null != sourceCoupler && null != sourceCoupler.RightSlot && targetCoupler.RightSlot == null))
            {
                details = _StringServiceManager.GetString(RunTimeStringIDs.MisMatchNoOfPrograms);
                return false;
            }
            if (targetCoupler != null && sourceCoupler != null)
            {
                if (null != sourceCoupler.LeftSlot && sourceCoupler.LeftSlot.IsActive)
                {
                    if (false == targetCoupler.LeftSlot.Environments.Exists(e => e.ID == sourceCoupler.LeftSlot.CurrentEnvironment.ID 
                                                                              && (e.IsVisible || !HasTelecoilRestrictions(e.ID, sourceCoupler, targetIndex, EarSide.LEFT_EAR))))
                    {
                        details = _StringServiceManager.GetString(string.Format(
                                                    _StringServiceManager.GetString(RunTimeStringIDs.NotSupportedEnvironment).StringValue
                                                    , ProgramCouplerToLocationNameConverter.ConvertForReference(sourceCoupler, string.Empty)
                                                    , sourceCoupler.LeftSlot.CurrentEnvironment
                                                    , ProgramCouplerToLocationNameConverter.ConvertForReference(targetCoupler, ":")));
                        return false;
                    }
                    else
                    {
                        details = null;
                        return true; // Don't check the right slot; it never needs checking on a monaural product.
                    }
                }
                if (null != sourceCoupler.RightSlot && sourceCoupler.RightSlot.IsActive)
                {
                    if (false == targetCoupler.RightSlot.Environments.Exists(e => e.ID == sourceCoupler.RightSlot.CurrentEnvironment.ID
                                                                              && (e.IsVisible || !HasTelecoilRestrictions(e.ID, sourceCoupler, targetIndex, EarSide.RIGHT_EAR))))
                    {
                        details = _StringServiceManager.GetString(string.Format(
                                                    _StringServiceManager.GetString(RunTimeStringIDs.NotSupportedEnvironment).StringValue
                                                    , ProgramCouplerToLocationNameConverter.ConvertForReference(sourceCoupler, string.Empty)
                                                    , sourceCoupler.RightSlot.CurrentEnvironment
                                                    , ProgramCouplerToLocationNameConverter.ConvertForReference(targetCoupler, ":")));
                        return false;
                    }
                    else
                    {
                        details = null;
                        return true; // Don't check anything else, because we don't need to care about the other slots, for monaural products.
                    }
                }
            }

            details = null;
            return true;
        }

        private bool HasTelecoilRestrictions(string targetID, ProgramCoupler sourceCoupler, int targetIndex, EarSide side)
        {
            // Not checking for binaural, because NextGen can't have Telecoil restrictions

            if (targetIndex != 0 || !side.IsMonaural() || sourceCoupler == null) // For P1, the source needs to have telecoil in one of its slots.
            {
                // Applies only when the target is position 0, the side reports IsMonaural and a
                // source exists. In that case the side's slot-0 restriction flag must be set and
                // the source coupler must currently be on a telecoil environment on either side.
                return false;
            }

            bool restricted = false;

            if (side == EarSide.RIGHT_EAR)
            {
                restricted = ProgramItems[targetIndex].RightSlotHasTelecoilRestriction;
            }
            else
            {
                restricted = ProgramItems[targetIndex].LeftSlotHasTelecoilRestriction;
            }

            return restricted && IsTelecoil(sourceCoupler);
         }

        private bool HasTelecoilRestriction(int slotIndex)
        {
            // Only position 0 can carry restriction flags; any other index returns false without
            // reading the list.
            return ((slotIndex == 0) && (ProgramItems[slotIndex].RightSlotHasTelecoilRestriction || ProgramItems[slotIndex].LeftSlotHasTelecoilRestriction));
        }

        private bool ProgramsHaveTelecoilRestrictions(SlotInfo targetSlotInfo, SlotInfo sourceSlotInfo)
        {
            // Refuses a pairing only when the target row has a restriction flag, each side is
            // flagged on at least one of the two rows, and the source coupler is currently on
            // telecoil. Example: a target flagged left only with an unflagged source fails the
            // right-side test, so false is returned.
            if (targetSlotInfo == null || targetSlotInfo.ProgramCoupler == null || sourceSlotInfo == null || sourceSlotInfo.ProgramCoupler == null )
            {
                return false;
            }

            if (!targetSlotInfo.LeftSlotHasTelecoilRestriction && !targetSlotInfo.RightSlotHasTelecoilRestriction)
            {
                return false;
            }

            if ((!targetSlotInfo.LeftSlotHasTelecoilRestriction && !sourceSlotInfo.LeftSlotHasTelecoilRestriction)
                || (!targetSlotInfo.RightSlotHasTelecoilRestriction && !sourceSlotInfo.RightSlotHasTelecoilRestriction))
            {
                return false;
            }

            return IsTelecoil(sourceSlotInfo.ProgramCoupler);
        }

        private bool IsTelecoil(ProgramCoupler programCoupler)
        {
            if (programCoupler == null)
            {
                return false;
            }

            // A coupler counts as telecoil when either slot's current environment has a telecoil
            // id.
            return IsTelecoil(programCoupler.LeftSlot) || IsTelecoil(programCoupler.RightSlot);
        }

        private bool IsTelecoil(ProgramSlot programSlot)
        {
            return programSlot != null && programSlot.CurrentEnvironment != null && IsTelecoilId(programSlot.CurrentEnvironment.ID);
        }

        private bool IsTelecoilId(string id)
        {
            // Matches a fixed set of environment ids; this set drives both the hidden-restriction
            // detection at load and every telecoil check during swaps.
            return id == "TelecoilPhone" || id == "Telcoil-MT" || id == "TelecoilLoopMPlusT"
                || id == "TelecoilLoop" || id == "Telcoil";
        }
        
        #endregion

        #region PRIVATE DATA
        /// <summary>
        /// Notification flag saved before the background apply and restored in RunWorkerCompleted.
        /// </summary>
        private bool _PreviousShowNotificationState;
        /// <summary>
        /// Set on the worker thread, then invoked on the main thread by the apply steps to advance
        /// the progress bar.
        /// </summary>
        private SetProgressBarValuesDelegate _PbDelegate; 
        #endregion
    }
}
