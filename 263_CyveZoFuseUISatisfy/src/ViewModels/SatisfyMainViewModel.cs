using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.Satisfy.ViewModels
{
    /// <summary>
    /// Class SatisfyMainViewModel.
    /// </summary>
    public class SatisfyMainViewModel : BaseViewModel
    {
        #region public DependencyProperty

        /// <summary>
        /// The window title property
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register(nameof(WindowTitle), typeof(ObjectName), typeof(SatisfyMainViewModel));

        /// <summary>
        /// The left satisfy view model property
        /// </summary>
        public static readonly DependencyProperty LeftSatisfyViewModelProperty = DependencyProperty.Register(nameof(LeftSatisfyViewModel), typeof(SatisfyEarSideViewModel), typeof(SatisfyMainViewModel));

        /// <summary>
        /// The right satisfy view model property
        /// </summary>
        public static readonly DependencyProperty RightSatisfyViewModelProperty = DependencyProperty.Register(nameof(RightSatisfyViewModel), typeof(SatisfyEarSideViewModel), typeof(SatisfyMainViewModel));

        /// <summary>
        /// The UI linked property
        /// </summary>
        public static readonly DependencyProperty UILinkedProperty = DependencyProperty.Register(nameof(UILinked), typeof(bool), typeof(SatisfyMainViewModel), new PropertyMetadata(OnUILinkedChanged));

        /// <summary>
        /// The UI linked enabled property
        /// </summary>
        public static readonly DependencyProperty UILinkedEnabledProperty = DependencyProperty.Register(nameof(UILinkedEnabled), typeof(bool), typeof(SatisfyMainViewModel));

        /// <summary>
        /// The synchronize progress checked property
        /// </summary>
        public static readonly DependencyProperty SyncProgressCheckedProperty = DependencyProperty.Register(nameof(SyncProgressChecked), typeof(bool), typeof(SatisfyMainViewModel), new PropertyMetadata(OnSyncProgressCheckedChanged));

        /// <summary>
        /// The synchronize progress enabled property
        /// </summary>
        public static readonly DependencyProperty SyncProgressEnabledProperty = DependencyProperty.Register(nameof(SyncProgressEnabled), typeof(bool), typeof(SatisfyMainViewModel));

        /// <summary>
        /// The synchronize progress visible property
        /// </summary>
        public static readonly DependencyProperty SyncProgressVisibleProperty = DependencyProperty.Register(nameof(SyncProgressVisible), typeof(bool), typeof(SatisfyMainViewModel));

        /// <summary>
        /// The can save property
        /// </summary>
        public static readonly DependencyProperty CanSaveProperty = DependencyProperty.Register(nameof(CanSave), typeof(bool), typeof(SatisfyMainViewModel));

        #endregion

        private readonly ISession _Session;

        private bool _IsInitialized;

        #region public static class member

        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Keys for the string service lookup at run time; AddStrings reads this class by
            /// reflection, so renaming a field changes the key it registers.
            /// </summary>
            public static readonly string SatisfyTitle = "7917";

            public static readonly string SyncProgress = "7885";

            public static readonly string Done = "7771";

            public static readonly string Cancel = "7726";

            public static readonly string InstructionalText = "7966";
        }

        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Fallback names shown in the designer, keyed by the same field names as
            /// RunTimeStringIDs so bindings resolve in both modes.
            /// </summary>
            public static readonly Tuple<string, ObjectName> SatisfyTitle = new Tuple<string, ObjectName>("SatisfyTitle", new ObjectName(-1L, "Satisfy"));

            public static readonly Tuple<string, ObjectName> SyncProgress = new Tuple<string, ObjectName>("SyncProgress", new ObjectName(-1L, "Synchronize progress during use time"));

            public static readonly Tuple<string, ObjectName> Done = new Tuple<string, ObjectName>("Done", new ObjectName(-1L, "Done"));

            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));

            public static readonly Tuple<string, ObjectName> InstructionalText = new Tuple<string, ObjectName>("InstructionalText", new ObjectName(-1L, "This feature allows hearing instruments(s) to slowly adapt gains from an initial setting toward a target setting. You may turn off the feature any time while adaptation is in progress."));
        }
        #endregion

        #region Dependency Property Methods

        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
        /// <value>The window title.</value>
        public ObjectName WindowTitle
        {
            get => (ObjectName)GetValue(WindowTitleProperty);

            set => SetValue(WindowTitleProperty, value);
        }

        /// <summary>
        /// Gets or sets the left satisfy view model.
        /// </summary>
        /// <value>The left satisfy view model.</value>
        public SatisfyEarSideViewModel LeftSatisfyViewModel
        {
            get => (SatisfyEarSideViewModel)GetValue(LeftSatisfyViewModelProperty);

            set => SetValue(LeftSatisfyViewModelProperty, value);
        }

        /// <summary>
        /// Gets or sets the right satisfy view model.
        /// </summary>
        /// <value>The right satisfy view model.</value>
        public SatisfyEarSideViewModel RightSatisfyViewModel
        {
            get => (SatisfyEarSideViewModel)GetValue(RightSatisfyViewModelProperty);

            set => SetValue(RightSatisfyViewModelProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the UI the use linked.
        /// </summary>
        /// <value><c>true</c> if the UI is linked, <c>false</c> otherwise.</value>
        public bool UILinked
        {
            get => (bool)GetValue(UILinkedProperty);

            set => SetValue(UILinkedProperty, value);
        }

        private static void OnUILinkedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The type test already rejects null, so the null check adds nothing; the cast then
            // always succeeds.
            if (d is SatisfyMainViewModel && d != null)
            {
                ((SatisfyMainViewModel)d).SetUILinked();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the UI is enabled for link choice
        /// </summary>
        /// <value><c>true</c> if the UI link is enabled, <c>false</c> otherwise.</value>
        public bool UILinkedEnabled
        {
            get => (bool)GetValue(UILinkedEnabledProperty);

            set => SetValue(UILinkedEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user has the synchronize progress checked.
        /// </summary>
        /// <value><c>true</c> if the user has the synchronize progress property checked, <c>false</c> otherwise.</value>
        public bool SyncProgressChecked
        {
            get => (bool)GetValue(SyncProgressCheckedProperty);

            set => SetValue(SyncProgressCheckedProperty, value);
        }

        private static void OnSyncProgressCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SatisfyMainViewModel && d != null)
            {
                ((SatisfyMainViewModel)d).SetSyncProgressChecked();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether synchronize progress property enabled.
        /// </summary>
        /// <value><c>true</c> if synchronize progress enabled, <c>false</c> otherwise.</value>
        public bool SyncProgressEnabled
        {
            get => (bool)GetValue(SyncProgressEnabledProperty);

            set => SetValue(SyncProgressEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether synchronize progress property visible.
        /// </summary>
        /// <value><c>true</c> if synchronize progress is visible, <c>false</c> otherwise.</value>
        public bool SyncProgressVisible
        {
            get => (bool)GetValue(SyncProgressVisibleProperty);

            set => SetValue(SyncProgressVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether we can save.
        /// </summary>
        /// <value><c>true</c> if we are allowed to save, <c>false</c> otherwise.</value>
        public bool CanSave
        {
            get => (bool)GetValue(CanSaveProperty);

            set => SetValue(CanSaveProperty, value);
        }

        #endregion

        #region public delegate command method

        /// <summary>
        /// Gets or sets the save and close command.
        /// </summary>
        /// <value>The save and close command.</value>
        public DelegateCommand SaveAndCloseCommand { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is saved.
        /// </summary>
        /// <value><c>true</c> if this instance is saved; otherwise, <c>false</c>.</value>
        public bool IsSaved { get; private set; }

        #endregion

        #region public constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SatisfyMainViewModel"/> class.
        /// </summary>
        public SatisfyMainViewModel()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SatisfyMainViewModel"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="closeCommand">The close command.</param>
        /// <exception cref="System.ArgumentNullException">Session cannot be null</exception>
        public SatisfyMainViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            if (session == null)
            {
                // The message text is passed as the parameter name, so it appears where the
                // argument name normally would.
                throw new ArgumentNullException("Session cannot be null");
            }

            _Session = session;

            // Each side reports its changes through this callback; true asks for the sync checkbox
            // to be evaluated again.
            RightSatisfyViewModel = new SatisfyEarSideViewModel(
                session,
                StringService,
                EarSide.RIGHT_EAR,
                (b) =>
                    {
                        SetChangesFromEarViewModels(b);
                    });
            LeftSatisfyViewModel = new SatisfyEarSideViewModel(
                session,
                StringService,
                EarSide.LEFT_EAR,
                (b) =>
                {
                    SetChangesFromEarViewModels(b);
                });

            // The ear sides are linked to each other only after both exist, since each needs the
            // other's reference.
            if (RightSatisfyViewModel != null)
            {
                RightSatisfyViewModel.OtherSideViewModel = LeftSatisfyViewModel;
            }

            if (LeftSatisfyViewModel != null)
            {
                LeftSatisfyViewModel.OtherSideViewModel = RightSatisfyViewModel;
            }

            // Design mode fills in fixed values so the designer can show every control without a
            // live session.
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            InitializeCommands();
            IsSaved = false;
            // Captured after both sides are built: the dialog counts as initialized only when both
            // ears already had adaptation on. PrepareSyncProgress uses this to decide whether to
            // force sync on.
            _IsInitialized = LeftSatisfyViewModel.IsOn && RightSatisfyViewModel.IsOn;
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        private void InitializeCommands()
        {
            SaveAndCloseCommand = new DelegateCommand(k => ExecuteSaveAndClose(), m => CanExecuteSaveAndClose());
        }
        #endregion public constructor

        #region private method

        /// <summary>
        /// Initializes the fields provided by the ObjectID lookup
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            WindowTitle = GetString(RunTimeStringIDs.SatisfyTitle);
            InitializeRunTimeViewModel();
        }

        /// <summary>
        /// Initializes the design fields.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            InitializeDesignTimeViewModel();
        }

        /// <summary>
        /// Initializes the run time view model.
        /// </summary>
        private void InitializeRunTimeViewModel()
        {
            // Runs before the link flags are set, so the sync checkbox state is fixed first; it
            // can trigger SetSyncProgressChecked, which may set CanSave.
            PrepareSyncProgress();
            // Linking is offered only when both sides support adaptation, both sides are either
            // connected or both simulated, and comparison mode is off.
            UILinkedEnabled = LeftSatisfyViewModel.IsSatisfyAvailable && RightSatisfyViewModel.IsSatisfyAvailable && !_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS) && !_Session.IsInComparisonMode;
            // The session's link setting is honoured only when linking is allowed; otherwise it is
            // forced off.
            UILinked = UILinkedEnabled && _Session.IsUILinked;
            // Reset last so that property callbacks raised during setup do not leave the dialog
            // looking changed before the user acts.
            CanSave = false;
        }

        /// <summary>
        /// Initializes the design time view model.
        /// </summary>
        private void InitializeDesignTimeViewModel()
        {
            SyncProgressVisible = true;
            SyncProgressEnabled = true;
            SyncProgressChecked = true;
            UILinkedEnabled = true;
            UILinked = true;
            CanSave = false;
        }

        /// <summary>
        /// Execute save and close
        /// </summary>
        private void ExecuteSaveAndClose()
        {
            using (new OverrideCursor(Cursors.Wait))
            {
                // Both sides save before IsSaved is set, so an exception in either save leaves
                // IsSaved false and the window open.
                RightSatisfyViewModel?.Save();
                LeftSatisfyViewModel?.Save();
                IsSaved = true;
                // The session is notified only on the save path; closing with Escape does not send
                // this.
                _Session.SendSatisfyWindowClosed();
                CloseWindow(null);
            }
        }

        /// <summary>
        /// Determines whether this instance can [execute save and close].
        /// </summary>
        /// <returns><c>true</c> if this instance can [execute save and close]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteSaveAndClose()
        {
            return CanSave;
        }

        /// <summary>
        /// Gets the key bindings.
        /// </summary>
        /// <returns>List&lt;KeyBinding&gt;.</returns>
        public List<KeyBinding> GetKeyBindings()
        {
            var keyBindings = new List<KeyBinding>
            {
                new KeyBinding(SaveAndCloseCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(CloseCommand, Key.Escape, ModifierKeys.None)
            };
            return keyBindings;
        }

        /// <summary>
        /// Applies a change reported by an ear side view model.
        /// </summary>
        /// <param name="processSynch">if set to <c>true</c> [process synchronize].</param>
        private void SetChangesFromEarViewModels(bool processSynch)
        {
            // Any change on either ear enables saving; it never goes back to false while the
            // dialog is open.
            CanSave = true;
            if (processSynch)
            {
                PrepareSyncProgress(true);
            }
        }

        /// <summary>
        /// Prepares the synchronize progress in case ear differ on intialization.
        /// </summary>
        private void PrepareSyncProgress(bool fromEarViewModel = false)
        {
            if (LeftSatisfyViewModel == null || RightSatisfyViewModel == null)
            {
                return;
            }

            // Visible only when both ears qualify; one ear without end-to-end support hides the
            // option for both.
            SyncProgressVisible = DetermineSyncVisibleStatus(RightSatisfyViewModel) && DetermineSyncVisibleStatus(LeftSatisfyViewModel);

            if (SyncProgressVisible)
            {
                SyncProgressEnabled = LeftSatisfyViewModel.IsOn && RightSatisfyViewModel.IsOn;

                if (SyncProgressEnabled)
                {
                    // When adaptation is newly switched on from an ear and was not on for both at
                    // start, sync defaults to checked rather than copying the ears' stored flags.
                    if (fromEarViewModel && !_IsInitialized)
                    {
                        SyncProgressChecked = true;
                    }
                    else
                    {
                        // Checked only when both ears already sync; one side off shows it
                        // unchecked.
                        SyncProgressChecked = LeftSatisfyViewModel.IsSyncProgress && RightSatisfyViewModel.IsSyncProgress;
                    }
                    if (_Session.IsInComparisonMode)
                    {
                        // The checked value is still computed first so it reflects the ears, but
                        // in comparison mode the user cannot change it.
                        SyncProgressEnabled = false;
                    }
                }
                else
                {
                    SyncProgressChecked = false;
                }
            }
        }

        private bool DetermineSyncVisibleStatus(SatisfyEarSideViewModel vm)
        {
            // Visible for an ear with end-to-end on when adaptation is on, or when that ear has
            // not been initialized yet.
            return vm.IsE2EOn && (vm.IsOn || !vm.IsInitialized);
        }

        /// <summary>
        /// Sets the synchronize progress checked status.
        /// </summary>
        private void SetSyncProgressChecked()
        {
            // Ignored while disabled, which also covers the resets made in PrepareSyncProgress and
            // during setup before the option is enabled.
            if (SyncProgressEnabled && LeftSatisfyViewModel != null && RightSatisfyViewModel != null)
            {
                CanSave = true;
                LeftSatisfyViewModel.IsSyncProgress = SyncProgressChecked;
                RightSatisfyViewModel.IsSyncProgress = SyncProgressChecked;
                // Each side first recomputes its own remaining time, so unchecking restores
                // independent values.
                LeftSatisfyViewModel.SetUIRemainingTime();
                RightSatisfyViewModel.SetUIRemainingTime();
                if (SyncProgressChecked)
                {
                    // When syncing, the ear with more remaining time wins, and the other ear
                    // copies its duration and daily wear. Example: left 20, right 12, so right
                    // becomes 20. On a tie, the right ear's values are copied to the left.
                    if (LeftSatisfyViewModel.UIRemainingDuration > RightSatisfyViewModel.UIRemainingDuration)
                    {
                        RightSatisfyViewModel.SetUIRemainingTime(LeftSatisfyViewModel.UIRemainingDuration, LeftSatisfyViewModel.SelectedAverageDailyWear);
                    }
                    else
                    {
                        LeftSatisfyViewModel.SetUIRemainingTime(RightSatisfyViewModel.UIRemainingDuration, RightSatisfyViewModel.SelectedAverageDailyWear);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the ear sides UI the use linked check status.
        /// </summary>
        private void SetUILinked()
        {
            if (LeftSatisfyViewModel != null && RightSatisfyViewModel != null)
            {
                // The link setting is pushed to both sides together so the ears never disagree
                // about being linked.
                LeftSatisfyViewModel.UILinked = UILinked;
                RightSatisfyViewModel.UILinked = UILinked;
            }
        }
        #endregion
    }
}
