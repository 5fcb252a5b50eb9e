using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Timers;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.UI.Support;
using Timer = System.Timers.Timer;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.UI.FittingControls
{
    public class GainAdjustmentViewModel : BaseNotifyViewModel
    {
        private static class LocalConstants
        {
            public const string ChangeGainCurve = "Change Gain Curve";
            public const string Decrease = "Decrease";
        }

        private ISession _Session;

        /// <summary>
        ///     Constructor
        /// </summary>
        public GainAdjustmentViewModel()
        {
            // Without a session, the grids and commands are not created and no handlers are
            // attached.
            if (IsInDesignMode)
            {
                // in DesignModeWindow, an empty constructor is required to 
                // view the VisualDesign. Dummy data is created to fill the screen.
                RightGainGridVM = new GainGridViewModel(null, null, EarSide.RIGHT_EAR, false);
                LeftGainGridVM = new GainGridViewModel(null, null, EarSide.LEFT_EAR, false);
            }
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="session">The current database session</param>
        /// <param name="stringServiceManager">The language to use in the gain grid</param>
        /// <param name="canToggleCRandMPO">cR and MPO toggle button option</param>
        public GainAdjustmentViewModel(ISession session, IStringServiceManager stringServiceManager,
            bool canToggleCRandMPO = false) : base(stringServiceManager)
        {
            _Validator.VerifyParamsNonNull(session, stringServiceManager);
            _Session = session;
            SetupSideVMs(canToggleCRandMPO);
            RequestChangeByStep = new DelegateCommand(OnRequestChangebyStep);
            ChangeStepSizeCommand = new DelegateCommand(OnChangeStepSize);
            // OnChangeStepSize marks the matching step as selected and writes the value back to
            // the preference. A saved value outside 1 to 3 selects no step, so the gain buttons do
            // nothing.
            int changeValue = GetInitialChangeValue();
            OnChangeStepSize(changeValue);

            AssignHandlersForProductStateChange();
        }

        /// <summary>
        ///     Gets the command to request a change of the gains on the grid
        /// </summary>
        public DelegateCommand RequestChangeByStep { get; set; }

        /// <summary>
        ///     Gets the command to change the increment of the gains on the grid
        /// </summary>
        public DelegateCommand ChangeStepSizeCommand { get; set; }

        /// <summary>
        /// The view model for the left ear gain grid used in fit profile control
        /// </summary>
        public GainGridViewModel LeftGainGridVM
        {
            get => _LeftGainGridVM;
            set => ChangeAndNotifyPropertyChanged(ref _LeftGainGridVM, value, () => LeftGainGridVM);
        }

        /// <summary>
        /// View model for the right ear gain grid used in fit profile control
        /// </summary>
        public GainGridViewModel RightGainGridVM
        {
            get => _RightGainGridVM;
            set => ChangeAndNotifyPropertyChanged(ref _RightGainGridVM, value, () => RightGainGridVM);
        }

        /// <summary>
        /// The list of change step sizes
        /// </summary>
        public List<SelectableItemViewModel<int>> ChangeStepsList
        {
            get
            {
                if (_ChangeStepsList == null)
                    _ChangeStepsList = GetChangeSteps();
                return _ChangeStepsList;
            }
            set => ChangeAndNotifyPropertyChanged(ref _ChangeStepsList, value, () => ChangeStepsList);
        }

        /// <summary>
        ///     Executes when the Product state is changed in the current session.
        /// </summary>
        private void OnProductStateChanged(object sender, EventArgs e)
        {
            ReGenerateSideVM(LeftGainGridVM);
            ReGenerateSideVM(RightGainGridVM);
            // New grid instances exist at this point, so the handlers have to be attached again.
            AssignGainGridVMsEventHandlers();

            GainGridViewModelsRegenerated?.Invoke(this);
        }

        /// <summary>
        /// Fires when either left or right view models regenerated. e.g. profile is changed.
        /// </summary>
        public event Action<GainAdjustmentViewModel> GainGridViewModelsRegenerated;

        /// <summary>
        ///     Regenerates the side view-model if the active product has changed
        /// </summary>
        private void ReGenerateSideVM(GainGridViewModel vm)
        {
            if (vm.IsNotNull())
            {
                var side = vm.Side;
                var canToggleCRandMPO = vm.CanToggleCRandMPO;

                // The old grid is unsubscribed before it is disposed. The caller then subscribes
                // the new grids, so handlers are never attached twice.
                UnassignHandlersFor(vm);
                vm.Dispose();
                CreateVMForSide(side, canToggleCRandMPO);
            }
        }

        /// <summary>
        ///     Creates the view model for the specified side
        /// </summary>
        private void CreateVMForSide(EarSide activatedSide, bool canToggleCRandMPO)
        {
            var vm = new GainGridViewModel(_Session, StringService, activatedSide, canToggleCRandMPO);

            switch (activatedSide)
            {
                case EarSide.LEFT_EAR:
                    LeftGainGridVM = vm;
                    break;
                case EarSide.RIGHT_EAR:
                    RightGainGridVM = vm;
                    break;
            }
        }
        
        /// <summary>
        ///     Gets the default value of increment for gain grid.
        ///     It's retreived from preferences. 
        ///     If no, or the default preference value is found, '1' is returned
        /// </summary>
        private short GetInitialChangeValue()
        {
            short changeIncrement = 1;

            if (_Session.Preferences != null)
            {
                // If the stored value does not parse, TryParse leaves 0, and that is then replaced
                // by 1. A missing preference also gives 1.
                Preference pref = _Session.Preferences.Find(p => p.ID == "GainToggleIncrementInDB");
                if (pref != null)
                {
                    short.TryParse(pref.Value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture,
                        out changeIncrement);
                }
                // A step of 0 would make the gain buttons do nothing.
                if (changeIncrement == 0)
                    changeIncrement = 1;
            }
            return changeIncrement;
        }

        /// <summary>
        ///     Sets up left anf right view models for gain grid
        /// </summary>
        private void SetupSideVMs(bool canToggleCRandMPO)
        {
            RightGainGridVM = new GainGridViewModel(_Session, StringService, EarSide.RIGHT_EAR, canToggleCRandMPO);
            LeftGainGridVM = new GainGridViewModel(_Session, StringService, EarSide.LEFT_EAR, canToggleCRandMPO);
            AssignGainGridVMsEventHandlers();
        }
        
        /// <summary>
        ///     Gets the actual view models for change step sizes
        /// </summary>
        private List<SelectableItemViewModel<int>> GetChangeSteps()
        {
            var result = new List<SelectableItemViewModel<int>>();
            // The loop ends below this bound, so the steps are 1, 2 and 3.
            const int maxStepValue = 4;
            for (var i = 1; i < maxStepValue; i++)
                result.Add(new SelectableItemViewModel<int> { Value = i });
            return result;
        }

        private void UnassignVMsProprtyChangedHandlers()
        {
            UnassignHandlersFor(LeftGainGridVM);
            UnassignHandlersFor(RightGainGridVM);
        }

        private void UnassignProductStateChangedHandlers()
        {
            if (!_Session.IsNull())
            {
                _Session.ProductActivated -= OnProductStateChanged;
                _Session.OnActiveProductsCleared -= OnProductStateChanged;
            }
        }

        private void AssignGainGridVMsEventHandlers()
        {
            AssignHandlersFor(LeftGainGridVM);
            AssignHandlersFor(RightGainGridVM);
        }

        private void AssignHandlersForProductStateChange()
        {
            // Unsubscribing first means the session handlers are never attached twice.
            UnassignProductStateChangedHandlers();

            if (!_Session.IsNotNull()) return;

            _Session.ProductActivated += OnProductStateChanged;
            _Session.OnActiveProductsCleared += OnProductStateChanged;
        }
        /// <summary>
        ///     Unsubscribes the handlers for the given side view model
        /// </summary>
        private void UnassignHandlersFor(GainGridViewModel gainGridViewModel)
        {
            if (gainGridViewModel != null)
            {
                gainGridViewModel.PropertyChanged -= OnGainGridVMPropertyChanged;
                gainGridViewModel.CompressionModeChanged -= OnCompressionModeChanged;
                gainGridViewModel.HandleChanged -= OnHandleChanged;
                gainGridViewModel.SatisfyChanged -= OnSatisfySyncRequested;
                gainGridViewModel.CrMpoToggled -= OnCrMpoToggled;
            }
        }
        /// <summary>
        ///     Subscribes for the given side view model event handlers
        /// </summary>
        private void AssignHandlersFor(GainGridViewModel gainGridViewModel)
        {
            if (gainGridViewModel != null)
            {
                // Removing before adding keeps exactly one subscription per event, even when this
                // is called for a grid that is already subscribed.
                UnassignHandlersFor(gainGridViewModel);
                gainGridViewModel.PropertyChanged += OnGainGridVMPropertyChanged;
                gainGridViewModel.CompressionModeChanged += OnCompressionModeChanged;
                gainGridViewModel.HandleChanged += OnHandleChanged;
                gainGridViewModel.SatisfyChanged += OnSatisfySyncRequested;
                gainGridViewModel.CrMpoToggled += OnCrMpoToggled;
            }
        }

        private void OnCrMpoToggled(GainGridViewModel sourceGainGridViewModel)
        {
            if (_Session.IsUILinked && !_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS) && sourceGainGridViewModel != null)
            {
                var destinationGainGridVM = GetOtherSideGainGridVM(sourceGainGridViewModel);

                if (destinationGainGridVM != null)
                {
                    var synchronizer = new GainGridsSynchronizer(sourceGainGridViewModel, destinationGainGridVM, _Session);
                    synchronizer.SynchronizeCrMpoToggle();
                }
            }
        }

        /// <summary>
        ///     Satisfies the synch requested.
        /// </summary>
        /// <param name="sourceGainGridViewModel"></param>
        private void OnSatisfySyncRequested(GainGridViewModel sourceGainGridViewModel)
        {
            if (CanSyncSatisfy() && sourceGainGridViewModel != null)
            {
                var destinationGainGridVM = GetOtherSideGainGridVM(sourceGainGridViewModel);
                if (destinationGainGridVM != null)
                {
                    var synchronizer = new GainGridsSynchronizer(sourceGainGridViewModel, destinationGainGridVM, _Session);
                    synchronizer.SynchronizeSatisfy();
                }
            }
        }

        private bool CanSyncSatisfy()
        {
            return _Session.IsUILinked
                && !_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS)
                && !_Session.IsUILinkSuspended
                && !_Session.IsReadingFromDevice
                && !_Session.IsLoadingFromHost;
        }

        /// <summary>
        ///     Called whenever a compression mode is changed in a grid.
        ///     Sync the changes to the other grid after new compression selection is confirmed.
        /// </summary>
        private void OnCompressionModeChanged(GainGridViewModel sourceSideVM)
        {
            if (sourceSideVM != null)
            {
                var destinationGainGridVM = GetOtherSideGainGridVM(sourceSideVM);
                if (destinationGainGridVM != null)
                {
                    var synchronizer = new GainGridsSynchronizer(sourceSideVM, destinationGainGridVM, _Session);
                    synchronizer.SyncCompressionMode();
                }
            }
        }

        /// <summary>
        ///     Called whenever a handle type is changed from CR
        /// </summary>
        private void OnHandleChanged(GainGridViewModel sourceSideVM)
        {
            if (_Session.IsUILinked && sourceSideVM != null && !_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
            {
                var destinationGainGridVM = GetOtherSideGainGridVM(sourceSideVM);
                if (destinationGainGridVM != null)
                {
                    var synchronizer = new GainGridsSynchronizer(sourceSideVM, destinationGainGridVM, _Session);
                    // The other grid's handlers are removed while the handle type is copied, so
                    // the change made there does not raise HandleChanged back and bounce between
                    // the ears.
                    UnassignHandlersFor(destinationGainGridVM);
                    synchronizer.SyncHandleType();
                    AssignHandlersFor(destinationGainGridVM);
                }
            }
        }
        /// <summary>
        ///     Returns the other side GainGriViewModel based on the give sourceGainGridViewModel...
        /// </summary>
        private GainGridViewModel GetOtherSideGainGridVM(GainGridViewModel sourceSideVM)
        {
            _Validator.VerifyParamsNonNull(sourceSideVM);
            return (sourceSideVM.Side == EarSide.LEFT_EAR) ? RightGainGridVM : LeftGainGridVM;
        }

        /// <summary>
        ///     Gain grid view model PropertyChanged event handler
        /// </summary>
        private void OnGainGridVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selection changes are mirrored only when both sides are real or both are simulated.
            // Linked UI copies the selection, and unlinked UI clears the other side so only one
            // ear is selected.
            if (!e.IsNull() && !_IsInGainModificationProcess && e.PropertyName ==
                nameof(GainGridViewModel.SelectedCells) && _Session.IsNotNull() &&
                !_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
            {
                if (_Session.IsUILinked) SyncSelectedCells(sender);
                else
                    DeselectOtherSideCellsWhenUiIsNotLinked(sender);
            }
        }

        /// <summary>
        ///     Deselects the gain grid of the side which is opposite to the given sender.
        /// </summary>
        /// <param name="sender"></param>
        private void DeselectOtherSideCellsWhenUiIsNotLinked(object sender)
        {
            GainGridViewModel ggvm = sender as GainGridViewModel;
            if (ggvm.IsNotNull())
            {
                GainGridViewModel otherGgvm = GetOtherSideGainGridVM(ggvm);
                if (otherGgvm.IsNotNull())
                {
                    otherGgvm.ClearSelectedCells();
                }
            }
        }

        private void SyncSelectedCells(object sender)
        {
            var sourceGainGridviewModel = sender as GainGridViewModel;
            if (sourceGainGridviewModel != null)
            {
                var destinationGainGridViewModel = GetOtherSideGainGridVM(sourceGainGridviewModel);
                if (destinationGainGridViewModel != null)
                {
                    // The destination's handlers are removed during the copy, so setting its
                    // SelectedCells does not call this method back and loop.
                    UnassignHandlersFor(destinationGainGridViewModel);
                    var synchronizer = new GainGridsSynchronizer(sourceGainGridviewModel, destinationGainGridViewModel,
                        _Session);
                    synchronizer.SyncSelectedCells();
                    AssignHandlersFor(destinationGainGridViewModel);
                }
            }
        }

        /// <summary>
        ///     Called when the step size is changed by selecting new value for the step size text box
        /// </summary>
        private void OnChangeStepSize(object value)
        {
            var stepSize = 0;
            // The step is selected only if the value parses as a number. The preference is written
            // with the raw value either way.
            if (int.TryParse(value.ToString(), out stepSize))
                ChangeStepsList.ForEach(c => c.IsSelected = stepSize == c.Value);
            SetPerefrence(value);
        }

        private void SetPerefrence(object newValue)
        {
            if (_Session?.Preferences != null)
            {
                // Only a numeric preference is updated. Any other type, or a missing one, is left
                // alone.
                var pref =
                    _Session.Preferences.ToList()
                        .Find(p => p.ID == "GainToggleIncrementInDB") as PreferenceNumber;
                pref?.SetValue(newValue);
            }
        }

        /// <summary>
        ///     Called when change of the gain curve is requested via the command
        /// </summary>
        private void OnRequestChangebyStep(object p)
        {
            var upOrDown = p as string;
            // This reads the backing field, not the property, and relies on the constructor having
            // filled the list through OnChangeStepSize. If no step is selected, the click is
            // ignored.
            var selectedStepSize = _ChangeStepsList.Find(x => x.IsSelected);
            if (selectedStepSize != null)
            {
                var stepSize = selectedStepSize.Value;
                // Any string other than the Decrease constant, including null, counts as an
                // increase. Math.Abs fixes the sign, so the stored step is always positive.
                if (!string.IsNullOrEmpty(upOrDown) && upOrDown == LocalConstants.Decrease) stepSize = -Math.Abs(stepSize);
                else stepSize = Math.Abs(stepSize);

                UpdateCachedValue(stepSize);
            }
        }

        /// <summary>
        ///     Updates the cached value.
        ///     Starts the updateTimer to reduce number of actual updates,
        ///     in case multiple updates are requested quickly
        /// </summary>
        private void UpdateCachedValue(double value)
        {
            // Stopping before adding restarts the 300 ms wait, so the grids change only once
            // clicks pause for 300 ms. Example: three quick increase clicks at step 2 add up to 6,
            // applied once.
            UpdateTimer.Stop();
            _UpdateValueCache += value;
            UpdateTimer.Start();
        }
        private Timer UpdateTimer
        {
            get
            {
                if (_UpdateTimer == null)
                {
                    _UpdateTimer = new Timer(300);
                    _UpdateTimer.Elapsed += OnUpdateTimerElapsed;
                }

                return _UpdateTimer;
            }
        }
        /// <summary>
        ///     Modifies the gain grid values if necessary
        /// </summary>
        private void ModifyGainGridValues()
        {
            try
            {
                if (RightGainGridVM != null && LeftGainGridVM != null)
                {
                    _UndoTransactionStarted = UndoRedo.StartTransaction(LocalConstants.ChangeGainCurve);
                    // This flag is set only after the transaction starts and is read by
                    // OnGainGridVMPropertyChanged. Selection changes raised while both grids are
                    // being modified do not start a cross-side sync or clear.
                    _IsInGainModificationProcess = true;
                    // Both sides get the same summed offset inside one transaction, so one undo
                    // reverts the whole batch on both ears.
                    RightGainGridVM.ModifyGains(_UpdateValueCache);
                    LeftGainGridVM.ModifyGains(_UpdateValueCache);
                }
            }
            finally
            {
                // This runs even if ModifyGains throws, so the undo transaction is always ended
                // and the cache is always reset. The flag is passed so only a transaction that was
                // started gets ended.
                UndoRedo.EndTransaction(_UndoTransactionStarted);
                _UpdateValueCache = 0;
                _IsInGainModificationProcess = false;
            }
        }

        private void OnUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            UpdateTimer.Stop();
            // Elapsed is raised on a thread-pool thread, so the grid change is moved to the main
            // thread. The timer is stopped first so one batch never applies twice.
            ThreadManager.MainThread.Invoke(ModifyGainGridValues);
        }
        
        /// <summary>
        ///     Disposes the object
        /// </summary>
        protected override void ClearResourses()
        {
            base.ClearResourses();

            UnassignVMsProprtyChangedHandlers();
            UnassignProductStateChangedHandlers();

            RequestChangeByStep = null;
            ChangeStepSizeCommand = null;

            if (LeftGainGridVM != null)
                LeftGainGridVM.Dispose();
            if (RightGainGridVM != null)
                RightGainGridVM.Dispose();
        }

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        ///     Indicates if the users has changed gain
        ///     by clicking the buttons.
        /// </summary>
        public bool _IsInGainModificationProcess;
        private bool _UndoTransactionStarted;
        private Timer _UpdateTimer;

        /// <summary>
        ///     Holds and caches the update values when updating the gain in the
        ///     gain grid
        /// </summary>
        private double _UpdateValueCache;
        private GainGridViewModel _LeftGainGridVM;
        private GainGridViewModel _RightGainGridVM;
        private List<SelectableItemViewModel<int>> _ChangeStepsList;
    }
}
