/*
 * Drives a dialog that copies one program slot's settings onto another slot. InitializeAsync loads
 * the slots of the active ear sides and builds readable labels for the regular ones. When the
 * dialog opens, DialogContext supplies the source and target program indices, and
 * ProcessSelectedProgram turns them into the two captions. The paste command picks the ear side,
 * calls CopyProgramSettings once while stepping the progress bar, then publishes
 * ManageProgramsCompletedEvent and closes the dialog. A connection status change closes the dialog
 * through CancelCommand, and Dispose drops that subscription.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ProgramStrip.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ProgramStrip.Model;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class PasteProgramViewModel : BaseViewModel
    {
        #region Constants 
        // Duration between progress steps.
        const int DELAY = 30;

        // Related to Progress controls and steps.
        const double ProgressStep_Standard = 10;
        const double ProgressStep_StartCopy = 40;
        const double ProgressStep_Refresh = 80;
        const double ProgressStep_Max = 100;
        const double ProgressStep_Done = 120;

        #region CommandIds

        #region Dialog RunTime Strings IDs

        /// <summary>
        /// Registered with AddStrings in Initialize; PASTE_SOURCE and PASTE_TARGET are the prefixes
        /// of the captions built in ProcessSelectedProgram.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string OK = "7668";
            public const string CANCEL = "2190";

            public const string PASTE_SOURCE = "6676";
            public const string PASTE_TARGET = "6677";
            public const string PASTE_COMPLETE = "6678";

        }

        #endregion Dialog RunTime Strings IDs
        #endregion CommandIds
        #endregion Constants

        #region Public Commands

        public ICommand PasteProgramCommand { get; set; }
        public ICommand CancelCommand { get; private set; }

        #endregion

        #region Private Fields

        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Holds the right ear's slots when binaural and the active side's slots otherwise; only
        /// these are offered as paste entries.
        /// </summary>
        private readonly List<IUIProgramSlot> _ProgramSlots = new List<IUIProgramSlot>();
        /// <summary>
        /// Filled only in binaural sessions and used only to look up the left-side environment name
        /// for the labels.
        /// </summary>
        private readonly List<IUIProgramSlot> _ProgramSlotsForLeftEarSide = new List<IUIProgramSlot>();
        /// <summary>
        /// Source and target program indices taken from DialogContext in OnDialogOpened; null until
        /// then.
        /// </summary>
        private Tuple<int, int> _PasteContext = null;
        private List<ProgramToPaste> _PasteSlots = new List<ProgramToPaste>();
        private string _PasteSourceName = string.Empty;
        private string _PasteTargetName = string.Empty;
        private readonly List<int> _DestinationProgramIndex = new List<int>();
        private bool _IsProgressVisible = false;
        private double _ProgressValue = 0;
        private bool _CanCancelPaste = true;

        #endregion Private Fields


        #region Constructors

        public PasteProgramViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                     IFittingAPIProgramsHandler programHandler, IFittingAPISessionPropertiesHandler sessionHandler,
                                     IEventAggregator eventAggregator)
            : base(stringService, cyvezoDialogService)
        {
            _SessionHandler = sessionHandler;
            _ProgramsHandler = programHandler;
            _EventAggregator = eventAggregator;

            CreateCommands();
        }

        #endregion


        #region Public Properties
        public string PasteSourceName
        {
            get => _PasteSourceName;
            set => SetProperty(ref _PasteSourceName, value);
        }

        public string PasteTargetName
        {
            get => _PasteTargetName;
            set => SetProperty(ref _PasteTargetName, value);
        }

        public bool IsProgressVisible
        {
            get => _IsProgressVisible;
            set => SetProperty(ref _IsProgressVisible, value);
        }

        public double ProgressValue
        {
            get => _ProgressValue;
            set => SetProperty(ref _ProgressValue, value);
        }

        public bool CanCancelPaste { get => _CanCancelPaste; set => SetProperty(ref _CanCancelPaste, value); }

        #endregion Public Properties

        #region BaseViewModel Overrides

        public override void Initialize()
        {
            base.Initialize();

            // Strings (Titles, general descriptors, error messages)
            AddStrings(typeof(RunTimeStringIDs));
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            RaisePropertyChanged(nameof(Strings));

            // Paired with the Unsubscribe in Dispose, so a disposed dialog stops reacting to
            // connection changes.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);

            await InitializeProgramSlotLists();

            // If the dialog context is not yet set, the lookups match nothing and the captions
            // show only their prefixes; OnDialogOpened repeats this call once the indices are
            // known.
            ProcessSelectedProgram();
        }

        public override void Dispose()
        {
            base.Dispose();

            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
        }

        public override async Task OnDialogOpened(IDialogParameters parameters)
        {
            await base.OnDialogOpened(parameters);

            // The context must be a Tuple<int, int> or this cast throws; PasteSelectedProgram
            // reads both items without a null check.
            _PasteContext = (Tuple<int, int>)DialogContext;

            ProcessSelectedProgram();
        }

        #endregion BaseViewModel Overrides

        #region Private Methods

        private void OnConnectionStatusChanged(EarSide obj)
        {
            // Any connection status change, for either side, closes the dialog the same way as
            // Cancel.
            CancelCommand?.Execute(null);
        }

        private void CreateCommands()
        {
            PasteProgramCommand = new DelegateCommand(() => OnPasteProgramCommand().Await());
            CancelCommand = new DelegateCommand(() => OnCancelProgramCommand().Await());
        }

        private async Task InitializeProgramSlotLists()
        {
            _ProgramSlots.Clear();
            _ProgramSlotsForLeftEarSide.Clear();

            var side = _SessionHandler.GetActiveProductSide();

            // In a binaural session the right side's slots drive the list, and the left side's
            // slots are kept only for naming.
            if (side.IsBinaural())
            {
                _ProgramSlots.AddRange(await _ProgramsHandler.GetProgramSlots(EarSide.Right));
                _ProgramSlotsForLeftEarSide.AddRange(await _ProgramsHandler.GetProgramsSlots(EarSide.Left));
            }
            else
            {
                _ProgramSlots.AddRange(await _ProgramsHandler.GetProgramSlots(side));
            }

            _PasteSlots = InitializeProgramSlots(side);
        }

        /// <summary>
        /// Builds one label per regular slot, such as "P2: name". The environment name comes from
        /// the right product's supported environments when binaural, and from the active side's
        /// otherwise. An environment ID with no match leaves the name part empty.
        /// </summary>
        private List<ProgramToPaste> InitializeProgramSlots(EarSide side)
        {
            // This will update the names of the programs so that they are more user friendly.
            string environmentName = string.Empty;
            var pasteSlots = new List<ProgramToPaste>();

            List<DomainEnvironment> supportedEnv = new List<DomainEnvironment>();
            if (side.IsBinaural())
            {
                supportedEnv = _SessionHandler.RightActiveProduct.SupportedEnvironments;
            }
            else
            {
                supportedEnv = side == EarSide.Right ? _SessionHandler.RightActiveProduct.SupportedEnvironments : _SessionHandler.LeftActiveProduct.SupportedEnvironments;
            }

            // Only regular program slots are offered for paste.
            foreach (var (prog, ps) in _ProgramSlots.Cast<IUIProgramSlot>()
                .Where(prog => prog.SlotType == UIProgramSlotType.Regular)
                .Select(prog => new { prog, ps = new ProgramToPaste() })
                .Select(c => (c.prog, c.ps)))
            {
                ps.ProgramIndex = prog.ProgramIndex;
                // Slots with no environment (ID 0 or below) are flagged, and their labels later
                // use the localized string of ID "232" instead of an environment name.
                ps.NoneEntry = prog.EnvironmentId <= 0;
                environmentName = supportedEnv.Find(e => e.EnvironmentID == prog.EnvironmentId)?.EnvironmentName.StringValue;

                if (side.IsBinaural())
                {
                    var leftEnvironmentName = string.Empty;
                    var slot = _ProgramSlotsForLeftEarSide.Find(p => p.ProgramIndex == prog.ProgramIndex);
                    if (slot != null)
                    {
                        leftEnvironmentName = _SessionHandler.LeftActiveProduct.SupportedEnvironments?.Find(e => e.EnvironmentID == slot.EnvironmentId)?.EnvironmentName.StringValue;
                    }

                    // When the right name is found and the left one is non-null and differs, both
                    // are shown as "right|left", for example "P1: Outdoor|Indoor"; equal names are
                    // shown once.
                    if ((environmentName != null) && (leftEnvironmentName != null) && environmentName.CompareTo(leftEnvironmentName) != 0)
                    {
                        environmentName = $"{environmentName}|{leftEnvironmentName}";
                    }
                }

                ps.ProgramName = $"P{prog.ProgramIndex}: {(prog.EnvironmentId > 0 ? environmentName : StringService.GetStringValueByID("232"))}";
                pasteSlots.Add(ps);
            }

            return pasteSlots;
        }

        private void ProcessSelectedProgram()
        {
            // Resets the progress bar to hidden each time the captions are rebuilt.
            IsProgressVisible = false;

            // Load the text from the program
            PasteSourceName = $"{GetString(RunTimeStringIDs.PASTE_SOURCE).StringValue} {_PasteSlots.Find(p => p.ProgramIndex == _PasteContext?.Item1)?.ProgramName}";
            PasteTargetName = $"{GetString(RunTimeStringIDs.PASTE_TARGET).StringValue} {_PasteSlots.Find(p => p.ProgramIndex == _PasteContext?.Item2)?.ProgramName}";
        }

        private async Task OnPasteProgramCommand()
        {
            // Cancel is disabled and the progress bar is shown before the copy starts. An EarSide
            // value other than the three handled cases pastes nothing.
            CanCancelPaste = false;
            IsProgressVisible = true;

            switch (EvaluateTheEarSide())  
            {
                case EarSide.Right:
                    await PasteSelectedProgram(EarSide.Right);
                    break;

                case EarSide.Left:
                    await PasteSelectedProgram(EarSide.Left);
                    break;

                case EarSide.Both:
                    await PasteSelectedProgram(EarSide.Both);
                    break;
            }
        }

        /// <summary>
        /// In a binaural session without wireless support, the two products' program counts are
        /// compared. Equal counts copy on both sides, more programs on the right copies only on the
        /// right, and more on the left copies only on the left; for example, right 4 and left 5
        /// gives Left. Every other session uses the active product side.
        /// </summary>
        private EarSide EvaluateTheEarSide()
        {
            if (_SessionHandler.IsBinaural
                && !_SessionHandler.IsWirelessSupported)
            {
                var rightProgramCount = _SessionHandler.RightActiveProduct.AllPrograms?.Count ?? 0;
                var leftProgramCount = _SessionHandler.LeftActiveProduct.AllPrograms?.Count ?? 0;

                if (rightProgramCount <= leftProgramCount)
                {
                    // Use Binaural copy
                    if (rightProgramCount >= leftProgramCount)
                    {
                        return EarSide.Both;
                    }
                    return EarSide.Left;
                }
                else
                {
                    return EarSide.Right;
                } 
            }
            
            // Binaural wireless and non binaural wireless
            return _SessionHandler.GetActiveProductSide();
        }

        private async Task PasteSelectedProgram(EarSide side)
        {
            // Reads _PasteContext without a null check, so OnDialogOpened must have set it first.
            int sourceProgramIndex = _PasteContext.Item1;
            int targetProgramIndex = _PasteContext.Item2;
            double currentProgress = ProgressStep_Standard;

            bool copied = false;

            // The first pass runs the copy once, awaited, and adds an extra step. The bar
            // therefore shows 10, 30, 40 … 100, and the loop ends at 110 after nine passes and
            // about 270 ms of delays.
            while (currentProgress <= ProgressStep_Max)
            {
                // Put the current value on the progress bar graphic and Delay.
                ProgressValue = currentProgress;
                if (!copied)
                {
                    if (side == EarSide.Both)
                    {
                        await _ProgramsHandler.CopyProgramSettings(EarSide.Both, sourceProgramIndex, targetProgramIndex, true);
                        currentProgress += ProgressStep_Standard;
                    }
                    else
                    {
                        await _ProgramsHandler.CopyProgramSettings(side, sourceProgramIndex, targetProgramIndex, true);
                        currentProgress += ProgressStep_Standard;
                    }

                    copied = true;
                }

                await Task.Delay(DELAY);
                currentProgress += ProgressStep_Standard;
            }

            // Notify that the Paste Operation has been completed, which means program strip ui needs to refresh.
            _EventAggregator.GetEvent<ManageProgramsCompletedEvent>().Publish(EventArgs.Empty);

            // Close the dialog here.
            await RaiseRequestClose();
        }

        private Task OnCancelProgramCommand()
        {
            return RaiseRequestClose();
        }

        #endregion Private Methods
    }
}
