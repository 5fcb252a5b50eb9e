/*
 * A dialog view model that recalculates hearing-aid programs for the right and/or left ear, either
 * the current program or all programs, and either keeps or resets fine tuning. The constructor
 * stores the services and builds the commands, and it also works out from the session which sides
 * and whether the all-programs option are available. Initialize loads the dialog strings, sets the
 * CROS flag and subscribes to connection-status changes. Dispose removes that subscription.
 * Running the recalculate command clears undo/redo history, processes the right ear and then the
 * left ear, and does extra binaural work when fine tuning is reset. The dialog closes afterwards
 * whether or not a step failed.
 */
using CyveZo.Fuse2.UICommon;
using Prism.Commands;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Threading.Tasks;
using System;
using System.Windows.Input;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using Prism.Events;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Services.Dialogs;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class RecalculateViewModel : BaseViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIProgramsHandler _ProgramHandler;
        private readonly IFittingAPIEarToEarHandler _EarToEarHandler;
        private readonly IUndoRedoService _UndoRedoService;
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Starts true, but InitializeCommands overwrites it in the constructor, so the initial
        /// value is never seen by a binding.
        /// </summary>
        private bool _CanDoAllPrograms = true;
        private bool _RecalculateAll;
        private bool _ResetAllFineTuning;
        /// <summary>
        /// Starts true until Initialize compares the session fitting type with CROS.
        /// </summary>
        private bool _IsCrosFitting = true;
        private bool _CanDoRightSide;
        private bool _CanDoLeftSide;
        /// <summary>
        /// The checked flags are assigned together with the CanDo flags, so every available side
        /// starts checked.
        /// </summary>
        private bool _IsLeftEarSideChecked;
        private bool _IsRightEarSideChecked;

        public DelegateCommand<EarSide?> RecalculateCommand { get; set; }
        public ICommand CancelCommand { get; private set; }

        public bool RecalculateAll
        {
            get => _RecalculateAll;
            set => SetProperty(ref _RecalculateAll, value);
        }

        public bool ResetAllFineTuning
        {
            get => _ResetAllFineTuning;
            set => SetProperty(ref _ResetAllFineTuning, value);
        }

        public bool CanDoRightSide
        {
            get => _CanDoRightSide;
            set => SetProperty(ref _CanDoRightSide, value);
        }

        public bool CanDoLeftSide
        {
            get => _CanDoLeftSide;
            set => SetProperty(ref _CanDoLeftSide, value);
        }

        public bool CanDoAllPrograms
        {
            get => _CanDoAllPrograms;
            set => SetProperty(ref _CanDoAllPrograms, value);
        }

        public bool IsCrosFitting
        {
            get => _IsCrosFitting;
            set => SetProperty(ref _IsCrosFitting, value);
        }
        
        public bool IsLeftEarSideChecked
        {
            get => _IsLeftEarSideChecked;
            set => SetProperty(ref _IsLeftEarSideChecked, value);
        }

        public bool IsRightEarSideChecked
        {
            get => _IsRightEarSideChecked;
            set => SetProperty(ref _IsRightEarSideChecked, value);
        }

        public RecalculateViewModel(IFittingAPISessionPropertiesHandler session,
                                               IFittingAPIProgramsHandler programAPIHanlder,
                                               IFittingAPIEarToEarHandler earToEarAPIHanlder,
                                               IStringServiceManager stringService,
                                               ICyveZoDialogService cyvezoDialogService,
                                               ICyveZoLogger logger,
                                               IEventAggregator eventAggregator,
                                               IUndoRedoService undoRedoService) : base(stringService, cyvezoDialogService)
        {
            _Session = session;
            _ProgramHandler = programAPIHanlder;
            _EarToEarHandler = earToEarAPIHanlder;
            _Logger = logger;
            _UndoRedoService = undoRedoService;
            _EventAggregator = eventAggregator;
            InitializeCommands();
        }

        public override void Initialize()
        {
            AddStrings(typeof(RunTimeStringIDs));
            RaisePropertyChanged(nameof(Strings));
            // Recomputed on each Initialize call, so it follows the session's fitting type at that
            // moment.
            IsCrosFitting = _Session.FittingType == FittingTypes.CROS;
             // If GetEvent returns null, the null-conditional skips the subscription and no
             // connection change will close the dialog.
             _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribes the same handler that Initialize registered, after base disposal has
            // run.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
        }

        /// <summary>
        /// The dialog closes the same way whichever ear the event reports.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            CancelCommand?.Execute(null);
        }

        private void InitializeCommands()
        {
            RecalculateCommand = new DelegateCommand<EarSide?>((p) => ExecuteRecalculateCommand(p).Await());
            CancelCommand = new DelegateCommand(() => OnCancelCommandExecuted().Await());

            // A side is enabled and pre-checked only if the active product covers it and the
            // fitting type does not restrict it. For example, a right-only product gives Left
            // false and Right true, provided the right side is not restricted.
            CanDoLeftSide = IsLeftEarSideChecked = _Session.GetActiveProductSide().ContainsSide(EarSide.Left) && SideAvailableForRecalculate(EarSide.Left);
            CanDoRightSide = IsRightEarSideChecked = _Session.GetActiveProductSide().ContainsSide(EarSide.Right) && SideAvailableForRecalculate(EarSide.Right);

            // A missing product or store counts as 0 programs. With right 4 and left null, Max
            // gives 4, which is greater than 1, so the option is enabled. With both sides at 1 it
            // is disabled, and it is always disabled while editing is restricted.
            CanDoAllPrograms = !_Session.IsTsgEditingRestricted() && Math.Max(
                  _Session.RightActiveProduct?.ProductStore?.MaxProgramCount ?? 0,
                  _Session.LeftActiveProduct?.ProductStore?.MaxProgramCount ?? 0) > 1 ;
        }

        private bool SideAvailableForRecalculate(EarSide side)
        { 
            return !_Session.IsSideRestrictedByFittingType(side);
        }

        private Task OnCancelCommandExecuted()
        {
            return RaiseRequestClose();
        }

        private async Task ExecuteRecalculateCommand(EarSide? earSide)
        {
            try
            {
                // History is cleared before any recalculation, so it is already gone even if a
                // later step throws.
                _UndoRedoService?.Clear();

                // The right ear is processed before the left. The sides come from the checked
                // flags, not from the command parameter.
                if (IsRightEarSideChecked)
                {
                    if (RecalculateAll)
                    {
                        // The last argument is the inverse of ResetAllFineTuning, so ticking reset
                        // passes false here.
                        await _ProgramHandler.ReCalculateAllPrograms(EarSide.Right, false, !ResetAllFineTuning);
                    }
                    else
                    {
                        // This differs from the left-side current-program call only in its third
                        // argument.
                        await _ProgramHandler.ReCalculateCurrentProgram(EarSide.Right, true, false, !ResetAllFineTuning);
                    }
                }

                if (IsLeftEarSideChecked)
                {
                    if (RecalculateAll)
                    {
                        await _ProgramHandler.ReCalculateAllPrograms(EarSide.Left, true, !ResetAllFineTuning);
                    }
                    else
                    {
                        await _ProgramHandler.ReCalculateCurrentProgram(EarSide.Left, true, true, !ResetAllFineTuning);
                    }
                }

                // The binaural follow-up runs only when both sides are fitted as a pair and fine
                // tuning was reset. RecalculateAll decides its program scope, and the right side
                // is passed.
                if (_Session.IsBinaural && ResetAllFineTuning)
                {
                    await _EarToEarHandler.InitializeDirectionalityOnPrograms(RecalculateAll, EarSide.Right);
                    await _Session.ReloadMSGCurvesForInputMode();
                }

            }
            catch (Exception ex)
            {
                // Any failure from any step is logged here with the exception details. The
                // finally block still closes the dialog.
                _Logger.Log($"Recalculate - ExecuteRecalculateCommand() exception: {ex}", Category.Exception);
            }
            finally
            {
                // Runs after success or a logged failure. An exception thrown by the close itself
                // is not caught here.
                await RaiseRequestClose();
            }
        }

        /// <summary>
        /// String IDs are registered by AddStrings in Initialize and then exposed through Strings
        /// for the dialog's labels.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string RIGHT = "7618";
            public const string LEFT = "7619";
            public const string CANCEL = "2190";
            public const string CURRENT_PROGRAM = "6143";
            public const string ALL_PROGRAMS = "6144";
            public const string RECALCULATE_HEADER = "10896";
            public const string ADJUSTMENTS = "10897";
            public const string PROGRAMS = "10898";
            public const string SELECT_EARS = "10899";
            public const string RESET_GAIN_MPO_ONLY = "10306";
            public const string RESET_ALL_FINE_TUNING = "10900";
            public const string RESET_ALL_FINE_TUNING_TOOL_TIP = "10901";
            public const string RECALCULATE = "9707";
        }
    }
}
