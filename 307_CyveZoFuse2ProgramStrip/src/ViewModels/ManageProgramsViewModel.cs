/*
 * Backs a dialog where the user reorders and deletes programs across the left and right ear sides,
 * then writes the result to the programs handler. InitializeAsync reads each side's program slots
 * into two lists that keep their original order. It pairs the slots by position into SlotInfo rows
 * in ProgramItems. Move and delete commands then change only the order of rows and which rows are
 * active, and EvaluateTheGUIState runs after each change to keep DAI rows at the end and refresh
 * command states and labels. Apply sends a per-side reordering first, then deletes the trailing
 * program indexes, then realigns the current program, publishes ManageProgramsCompletedEvent and
 * closes.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ProgramStrip.Model;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    /// <summary>
    /// Each SlotInfo row pairs the left and right ProgramSlot that started at the same position.
    /// Rows are rearranged only within ProgramItems, so the position of a program in _LeftSlots or
    /// _RightSlots, plus one, is always its original 1-based program index on that side.
    /// </summary>
    public class ManageProgramsViewModel : BaseViewModel
    {
        /// <summary>
        /// Signed steps added to a row index, so moving up means going to the row before and moving
        /// down means going to the row after.
        /// </summary>
        private const int MOVE_UP = -1;
        private const int MOVE_DOWN = 1;
        /// <summary>
        /// Joins the TSG display string and the environment name when TSG is enabled and its
        /// microphone is on.
        /// </summary>
        private const string TSG_PROGRAM_SEPARATOR = " + ";
        /// <summary>
        /// Joins the right and left program names, right first, when both sides have different
        /// names.
        /// </summary>
        private const string PROGRAM_SEPARATOR = " | ";

        public DelegateCommand MoveUpCommand { get; private set; }
        public DelegateCommand MoveDownCommand { get; private set; }
        public DelegateCommand<SlotInfo> DeleteProgramCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIFeaturesHandler _Features;

        /// <summary>
        /// Hold each side's slots in their original device order and are never reordered after
        /// loading. IndexOf on these lists recovers a program's original position, both for
        /// IsOrderChanged and for building the index lists sent by ReOrderPrograms.
        /// </summary>
        private List<ProgramSlot> _RightSlots = new List<ProgramSlot>();
        private List<ProgramSlot> _LeftSlots = new List<ProgramSlot>();
        /// <summary>
        /// Rows deleted in this session. The count decides where OnDelete places the next deleted
        /// row and how many trailing indexes RemovePrograms deletes.
        /// </summary>
        private readonly List<SlotInfo> _DeletedSlots = new List<SlotInfo>();
        /// <summary>
        /// Captured once in InitializeAsync. When a side has no active product the flag defaults to
        /// true, so LastDAISlot never returns a DAI row for that side.
        /// </summary>
        private bool _IsLeftSideDAIAutoJumpDisabled;
        private bool _IsRightSideDAIAutoJumpDisabled;

        private ObservableCollection<SlotInfo> _ProgramItems;
        private SlotInfo _SelectedSlot;
        private bool _IsProgramDeleted;
        private bool _CanApplyChanges;
        private bool _CanCancel = true;
        private string _DeleteProgramTooltip;

        /// <summary>
        /// Created on first access, so the bound collection exists even before InitializeAsync
        /// fills it.
        /// </summary>
        public ObservableCollection<SlotInfo> ProgramItems
        {
            get
            {
                if (_ProgramItems == null)
                {
                    _ProgramItems = new ObservableCollection<SlotInfo>();
                }
                return _ProgramItems;
            }
        }

        public SlotInfo SelectedSlot
        {
            get => _SelectedSlot;
            set
            {
                // A new selection changes which move commands apply, so the whole GUI state is
                // re-evaluated.
                if (SetProperty(ref _SelectedSlot, value))
                {
                    EvaluateTheGUIState();
                }
            }
        }

        private bool IsProgramDeleted
        {
            get => _IsProgramDeleted;
            set
            {
                // Only the change to true forces Apply on; resetting to false leaves
                // CanApplyChanges as it is.
                if (SetProperty(ref _IsProgramDeleted, value) && value)
                {
                    CanApplyChanges = true;
                }
            }
        }

        public bool CanApplyChanges
        {
            get => _CanApplyChanges;
            set
            {
                // The setter uses ApplyCommand, so the commands must be created before this
                // property can change; the constructor calls CreateCommands for that reason.
                if (SetProperty(ref _CanApplyChanges, value))
                {
                    ApplyCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool CanCancel
        {
            get => _CanCancel;
            set
            {
                if (SetProperty(ref _CanCancel, value))
                {
                    CancelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string DeleteProgramTooltip
        {
            get => _DeleteProgramTooltip;
            set => SetProperty(ref _DeleteProgramTooltip, value);
        }

        /// <summary>
        /// Null lists count as empty, so two nulls compare equal. Otherwise the lists must have the
        /// same length and the same value at every position, for example [1,3,2] and [1,3,2] are
        /// equal but [1,3,2] and [1,2,3] are not.
        /// </summary>
        private static bool
            CompareProgramLists(List<int> list1, List<int> list2)
        {
            int length = list1?.Count ?? 0;
            var same = length == (list2?.Count ?? 0);

            if (same && length > 0)
            {
                for (var i = 0; i < length; i++)
                {
                    if (list1[i] != list2[i])
                    {
                        same = false;
                        break;
                    }
                }
            }

            return same;
        }

        /// <summary>
        /// True when the list differs anywhere from the identity order 1..n. For example, [1,2,3]
        /// gives false, and [1,3,2] gives true at position 1 because 3 is not 2. Null or empty
        /// gives false, so no reorder call is made.
        /// </summary>
        private static bool IsProgramListModified(List<int> list)
        {
            var modified = false;
            var length = list?.Count ?? 0;
            if (length > 0)
            {
                for (var i = 0; i < length; i++)
                {
                    if (list[i] != i + 1)
                    {
                        modified = true;
                        break;
                    }
                }
            }

            return modified;
        }

        public ManageProgramsViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ICyveZoLogger logger,
            IEventAggregator eventAggregator,
            IFittingAPIFeaturesHandler features)
            : base(stringService, cyvezoDialogService)
        {
            _SessionHandler = sessionHandler;
            _ProgramsHandler = programsHandler;
            _Logger = logger;
            _Features = features;
            _EventAggregator = eventAggregator;

            // Create commands
            CreateCommands();
        }

        private void CreateCommands()
        {
            // Both move commands use MoveSelectedSlot and differ only in the direction step and
            // the guard.
            MoveUpCommand = new DelegateCommand(() => MoveSelectedSlot(MOVE_UP), CanMoveUp);
            MoveDownCommand = new DelegateCommand(() => MoveSelectedSlot(MOVE_DOWN), CanMoveDown);
            DeleteProgramCommand = new DelegateCommand<SlotInfo>(OnDelete, CanDelete);
            // The async handlers return tasks that the synchronous command delegate hands to the
            // Await extension.
            CancelCommand = new DelegateCommand(() => OnCancelCommandExecuted().Await(), () => CanCancel);
            // Apply is re-queried whenever CanApplyChanges raises a property change, as well as by
            // the setter's own RaiseCanExecuteChanged.
            ApplyCommand = new DelegateCommand(() => OnReorderAndDeleteMultiplePrograms().Await(), CanReorderAndDeleteMultiplePrograms).
                ObservesProperty(() => CanApplyChanges);
        }

        public override void Initialize()
        {
            base.Initialize();

            // Registers this class's string IDs so later GetPhysicalString and GetString lookups
            // for them resolve.
            AddStrings(typeof(RunTimeStringIDs));
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Any connection status change on either side cancels the dialog, see
            // OnConnectionStatusChanged.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);

            // The flags must be read before the rows are built, because InitializeProgramItems
            // ends in EvaluateTheGUIState, which calls LastDAISlot, which reads them.
            _IsLeftSideDAIAutoJumpDisabled = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.IsDAIAutoJumpDisabled ?? true;
            _IsRightSideDAIAutoJumpDisabled = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.IsDAIAutoJumpDisabled ?? true;

            await InitializeProgramSlotsList();

            InitializeProgramItems();
        }

        public override void Dispose()
        {
            base.Dispose();

            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
        }

        /// <summary>
        /// Maps environment ID to display name across both sides. Left entries are added first and
        /// right entries only for IDs not yet present, so for a shared ID the left name is used. A
        /// null name becomes an empty string.
        /// </summary>
        private Dictionary<short, string> InitializeEnvironments()
        {
            var environments = new Dictionary<short, string>();

            _SessionHandler.LeftActiveProduct?.SupportedEnvironments?.ForEach(e =>
            {
                if (e is not null)
                {
                    environments[e.EnvironmentID] = e.EnvironmentName?.StringValue ?? string.Empty;
                }
            });

            _SessionHandler.RightActiveProduct?.SupportedEnvironments?.ForEach(e =>
            {
                if (e is not null && !environments.ContainsKey(e.EnvironmentID))
                {
                    environments[e.EnvironmentID] = e.EnvironmentName?.StringValue ?? string.Empty;
                }
            });

            return environments;
        }

        /// <summary>
        /// A side without an active product keeps its empty list, so it contributes no programs to
        /// the rows.
        /// </summary>
        private async Task InitializeProgramSlotsList()
        {
            var environments = InitializeEnvironments();
            if (_SessionHandler.RightActiveProduct is not null)
            {
                _RightSlots = await InitializeProgramSlots(EarSide.Right, environments);
            }

            if (_SessionHandler.LeftActiveProduct is not null)
            {
                _LeftSlots = await InitializeProgramSlots(EarSide.Left, environments);
            }
        }

        private async Task<List<ProgramSlot>> InitializeProgramSlots(EarSide side,
            Dictionary<short, string> environments)
        {
            var slots = new List<ProgramSlot>();
            // Only slots whose SlotType equals the enum's default value become program rows; other
            // slot types are left out.
            var programSlots = (await _ProgramsHandler.GetProgramSlots(side))
                ?.Where(slot => slot.SlotType == default(UIProgramSlotType))
                .ToList();
            foreach (var slot in programSlots)
            {
                // An empty slot gets environment ID 0, which ProgramsCount treats as "no program"
                // and which skips the naming below.
                var environmentId = slot is { HasProgramOnSlot: true } ? slot.EnvironmentId : (short)0;
                var tsgProgramName = string.Empty;
                var isTsgEnabled = false;

                if (environmentId > 0)
                {               
                    // If the ID is not in the dictionary, TryGetValue sets the name to null.
                    environments.TryGetValue(environmentId, out tsgProgramName);

                    if (IsTsgEnabled(slot.ProgramIndex, side))
                    {
                        isTsgEnabled = true;
                        var tsgEnvironmentName = GetPhysicalString(RunTimeStringIDs.TSG);

                        // With TSG enabled and the mic on, a slot named "Env" becomes the TSG
                        // string + " + " + "Env". With the mic off, only the TSG string is shown.
                        if (IsTsgMicOn(slot.ProgramIndex, side))
                        {
                            tsgProgramName = tsgEnvironmentName + TSG_PROGRAM_SEPARATOR + tsgProgramName;
                        }
                        else
                        {
                            tsgProgramName = tsgEnvironmentName;
                        }
                    }
                }

                slots.Add(new ProgramSlot(environmentId, tsgProgramName, isTsgEnabled));
            }

            return slots;
        }

        /// <summary>
        /// Builds one row per position up to the longer side. For example, 4 left slots and 3 right
        /// slots give 4 rows, and the last row has a null right slot.
        /// </summary>
        private void InitializeProgramItems()
        {
            var none = GetPhysicalString(RunTimeStringIDs.None);
            var left = _LeftSlots?.Count ?? 0;
            var right = _RightSlots?.Count ?? 0;
            var maxCount = Math.Max(left, right);

            for (var i = 0; i < maxCount; i++)
            {
                var leftSlot = i < left ? _LeftSlots[i] : default;
                var rightSlot = i < right ? _RightSlots[i] : default;
                var slotInfo = new SlotInfo(leftSlot, rightSlot);

                ProgramItems.Add(slotInfo);
            }

            EvaluateTheGUIState();
        }

        private Task OnCancelCommandExecuted()
        {
            return RaiseRequestClose(null);
        }

        private bool CanMoveUp()
        {
            // The ! applies before ??, so no selection counts as unable to move.
            if (!SelectedSlot?.IsActive ?? true)
            {
                return false;
            }

            var index = SlotIndex(SelectedSlot);
            // Row 0 cannot move up, and an unselected or missing row gives index -1, which is also
            // rejected here.
            if (index < 1)
            {
                return false;
            }

            if (_SessionHandler.IsTsgEditingRestricted())
            {
                // When TSG editing is restricted, a TSG row can neither move nor be swapped with.
                if (SelectedSlot.IsTsgEnabled || ProgramItems[index - 1].IsTsgEnabled)
                {
                    return false;
                }
            }

            if (_SessionHandler.IsBinaural)
            {
                if (_RightSlots.Count != _LeftSlots.Count)
                {
                    // With uneven side counts the rows are paired only up to the shorter side. For
                    // example, with left 4 and right 3, the row at index 3 holds only a left
                    // program and may not move up into the paired rows.
                    var allMonaural = Math.Min(_RightSlots.Count, _LeftSlots.Count);
                    if (index == allMonaural)
                    {
                        return false;
                    }
                }

                // A row with programs on fewer sides may not pass above a row with programs on
                // more sides.
                if (ProgramItems[index - 1].ActiveSidesCount > SelectedSlot.ActiveSidesCount)
                {
                    return false;
                }
            }

            // The last DAI row is held at the end of the active rows, so it never moves up.
            return SelectedSlot != LastDAISlot(EarSide.Both);
        }

        private bool CanMoveDown()
        {
            if (!SelectedSlot?.IsActive ?? true)
            {
                return false;
            }

            var lastActive = LastActiveSlot();
            var index = SlotIndex(SelectedSlot);
            var lastActiveIndex = SlotIndex(lastActive);
            // Moving down stops at the last active row, so active rows never move into deleted or
            // empty rows after it.
            if (index >= lastActiveIndex)
            {
                return false;
            }

            if (_SessionHandler.IsTsgEditingRestricted())
            {
                if (SelectedSlot.IsTsgEnabled || ProgramItems[index + 1].IsTsgEnabled)
                {
                    return false;
                }
            }

            if (_SessionHandler.IsBinaural)
            {
                if (_RightSlots.Count != _LeftSlots.Count)
                {
                    var allMonaural = Math.Min(_RightSlots.Count, _LeftSlots.Count);
                    // With uneven counts, the last paired row (index min - 1) may not move down
                    // into the rows that have a single side.
                    if (index == allMonaural - 1)
                    {
                        return false;
                    }
                }

                // The mirror of the CanMoveUp rule: a row with more active sides may not drop
                // below one with fewer.
                if (SelectedSlot.ActiveSidesCount > ProgramItems[index + 1].ActiveSidesCount)
                {
                    return false;
                }
            }

            // can't move out of slots setting if there is only one slot
            return index != lastActiveIndex - 1 || LastDAISlot(EarSide.Both) == null;
        }

        private void MoveSelectedSlot(int direction)
        {
            if (direction == 0 ||

                // nothing to do
                direction < 0 && !CanMoveUp() || direction > 0 && !CanMoveDown())

            {
                // invalid move request
                return;
            }

            // Swaps the selected row with its neighbour by moving the neighbour. For example, with
            // the selection at 2 and direction -1, the row at 1 is removed and reinserted at 2,
            // leaving the selected row at 1. The SelectedSlot object stays the same.
            var move = SlotIndex(SelectedSlot) + direction;
            if (move < 0 || move > SlotIndex(LastActiveSlot()))
            {
                return;
            }

            var slot = ProgramItems[move];
            ProgramItems.RemoveAt(move);
            ProgramItems.Insert(move - direction, slot);

            EvaluateTheGUIState();
        }

        private bool CanDelete(SlotInfo slot)
        {
            string toolTip = null;
            // Row 0 is never deletable, so at least the first program remains.
            var canDelete = slot?.IsActive == true && SlotIndex(slot) > 0;
            if (canDelete && _SessionHandler.IsTsgEditingRestricted())
            {
                if ((slot.LeftProgramSlot?.IsTsgEnabled ?? false) ||
                    (slot.RightProgramSlot?.IsTsgEnabled ?? false))
                {
                    canDelete = false;
                    toolTip = "Cannot remove this\u00A0program because TSG is active in this program. Please remove this program\u00A0in an office visit with the patient present.";
                }
            }

            if (slot != null)
            {
                // The tooltip is rewritten on every evaluation, so a row that becomes deletable
                // has its tooltip cleared to null.
                slot.DeleteToolTip = toolTip;
            }
            return canDelete;
        }

        private void OnDelete(SlotInfo slot)
        {
            if (!CanDelete(slot))
            {
                return;
            }

            // Setting this flag also turns on CanApplyChanges.
            IsProgramDeleted = true;

            var selectedIndex = SlotIndex(SelectedSlot);
            var deleteIndex = SlotIndex(slot);

            // The backing field is cleared directly so that no re-evaluation runs while the rows
            // are being moved.
            if (selectedIndex == deleteIndex)
            {
                _SelectedSlot = null;
            }

            // The counts come from the original lists, so max is the largest number of real
            // programs on either side at load time.
            var leftCount = ProgramsCount(_LeftSlots);
            var rightCount = ProgramsCount(_RightSlots);
            var max = Math.Max(leftCount, rightCount);

            _DeletedSlots.Add(slot);
            ProgramItems.Remove(slot);
            slot.Delete();
            // Deleted rows are placed right after the remaining programs, ahead of empty slots.
            // For example, with max 4, the first deletion goes to index 3 and the second to index
            // 2. This keeps the deleted rows as the trailing program positions that RemovePrograms
            // later targets.
            ProgramItems.Insert(max - _DeletedSlots.Count, slot);

            if (_SelectedSlot == null && selectedIndex >= 0)
            {
                // Keeps the selection at its old position, clamped to the last active row, so it
                // never lands on a deleted row. Setting the property re-evaluates the state.
                selectedIndex = Math.Max(0, Math.Min(selectedIndex, SlotIndex(LastActiveSlot())));
                SelectedSlot = ProgramItems[selectedIndex];
            }

            EvaluateTheGUIState();
        }

        private bool CanReorderAndDeleteMultiplePrograms()
        {
            return CanApplyChanges;
        }

        private async Task OnReorderAndDeleteMultiplePrograms()
        {
            // Clearing the selection runs EvaluateTheGUIState, which can set CanApplyChanges back
            // to true, so Apply is turned off only after that. Cancel is also disabled while the
            // writes run.
            SelectedSlot = null;
            CanApplyChanges = false;
            CanCancel = false;

            // Reordering must run first: it moves deleted programs to the end of each side, which
            // is where RemovePrograms deletes. On failure the dialog stays open with Cancel
            // enabled again.
            var reordered = await ReOrderPrograms();
            if (!reordered)
            {
                CanCancel = true;
                return;
            }

            var deleted = await RemovePrograms();
            if (!deleted)
            {
                CanCancel = true;
                return;
            }

            await SyncCurrentProgram();

            _EventAggregator.GetEvent<ManageProgramsCompletedEvent>().Publish(EventArgs.Empty);

            // CanCancel was set false above and is restored only on the failure paths that return
            // early, so a successful run closes the dialog here.
            if (!CanCancel)
            {
                await RaiseRequestClose(null);
            }
        }

        private void OnConnectionStatusChanged(EarSide obj)
        {
            // Closes the dialog through the cancel path, discarding any edits that have not been
            // applied.
            CancelCommand?.Execute();
        }

        private bool IsTsgEnabled(int programIndex, EarSide side)
        {
            return _Features.IsTsgEnabled(side, programIndex);
        }

        private bool IsTsgMicOn(int programIndex, EarSide side)
        {
            return _Features.IsTsgMicOn(side, programIndex);
        }

        private int SlotIndex(SlotInfo slot)
        {
            return ProgramItems.IndexOf(slot);
        }

        private SlotInfo LastActiveSlot()
        {
            return ProgramItems.LastOrDefault(s => s.IsActive);
        }

        /// <summary>
        /// Scans from lastIndex back to the start, or from the end if lastIndex is negative. It
        /// returns the first active row that has DAI on a requested side whose auto-jump is not
        /// disabled. EarSide.None returns null without scanning.
        /// </summary>
        private SlotInfo LastDAISlot(EarSide side, int lastIndex = -1)
        {
            if (side == EarSide.None)
            {
                return default;
            }

            // A lastIndex past the end is clamped to the last row.
            lastIndex = lastIndex >= 0
                ? Math.Min(lastIndex, ProgramItems.Count - 1)
                : ProgramItems.Count - 1;

            for (; lastIndex >= 0; lastIndex--)
            {
                var slot = ProgramItems[lastIndex];
                if (slot?.IsActive == true)
                {
                    if (side.ContainsSide(EarSide.Left) &&
                        !_IsLeftSideDAIAutoJumpDisabled &&
                        slot?.HasDAI(EarSide.Left) == true)
                    {
                        return slot;
                    }

                    if (side.ContainsSide(EarSide.Right) &&
                        !_IsRightSideDAIAutoJumpDisabled &&
                        slot?.HasDAI(EarSide.Right) == true)
                    {
                        return slot;
                    }
                }
            }

            return default;
        }

        private void ApplyDAIRules()
        {
            // These flags are read fresh from the session and default to false when a product is
            // missing, unlike the cached fields, which default to true.
            var leftAutoJumpDisabled = _SessionHandler?.LeftActiveProduct?.ProductStore?.IsDAIAutoJumpDisabled ?? false;
            var rightAutoJumpDisabled = _SessionHandler?.RightActiveProduct?.ProductStore?.IsDAIAutoJumpDisabled ?? false;

            if (leftAutoJumpDisabled && rightAutoJumpDisabled)
            {
                return;
            }

            var left = LastDAISlot(EarSide.Left);
            var right = LastDAISlot(EarSide.Right);
            if ((left == null && right == null))
            {
                return;
            }

            // find last active
            var lastActive = LastActiveSlot();
            // Nothing moves when each side's last DAI row is already the last active row.
            if ((left == null || left == lastActive) && (right == null || right == lastActive))
            {
                return;
            }

            var side = left != null
                ? right != null
                    ? EarSide.Both
                    : EarSide.Left
                : EarSide.Right;

            // In a binaural session with equal slot counts, the whole row is moved when only one
            // side has DAI or both sides' DAI is in the same row. Otherwise each side's program is
            // moved on its own.
            var monaural = _SessionHandler.IsBinaural &&
                           _LeftSlots.Count == _RightSlots.Count &&
                           (side.IsMonaural() || left == right);

            var toIndex = SlotIndex(lastActive);
            if (monaural)
            {
                // The DAI row's programs are rotated down to the last active row on both sides
                // together.
                var fromIndex = SlotIndex(left != null ? left : right);
                MoveProgramSlot(EarSide.Both, fromIndex, toIndex);

                return;
            }

            // When a side has no DAI row, SlotIndex(null) is -1 and MoveProgramSlot returns
            // without changing anything.
            var index = SlotIndex(left);
            MoveProgramSlot(EarSide.Left, index, toIndex);

            index = SlotIndex(right);
            MoveProgramSlot(EarSide.Right, index, toIndex);
        }

        /// <summary>
        /// Rotates one side's programs, or both sides', among the rows rather than moving row
        /// objects. Rows fromIndex to toIndex-1 each take the next row's programs via
        /// AssignProgramSlots, and the row at toIndex receives the saved originals (true is passed
        /// for left, false for right). For example, a left rotation from 1 to 3 gives row 1 the old
        /// row 2, row 2 the old row 3, and row 3 the old row 1. Requests that do not move forward,
        /// or that are out of range, are ignored.
        /// </summary>
        private void MoveProgramSlot(EarSide side, int fromIndex, int toIndex)
        {
            if (fromIndex < 0 ||
                fromIndex >= toIndex ||
                toIndex >= ProgramItems.Count)
            {
                return;
            }

            var fromSlot = ProgramItems[fromIndex];
            var leftSlot = fromSlot.LeftProgramSlot;
            var rightSlot = fromSlot.RightProgramSlot;

            for (var i = fromIndex; i < toIndex; i++)
            {
                var nextSlot = ProgramItems[i + 1];
                fromSlot.AssignProgramSlots(side, nextSlot);
                fromSlot = nextSlot;
            }

            if (side.ContainsSide(EarSide.Left))
            {
                fromSlot.AssignProgramSlot(true, leftSlot);
            }

            if (side.ContainsSide(EarSide.Right))
            {
                fromSlot.AssignProgramSlot(false, rightSlot);
            }
        }

        /// <summary>
        /// Counts slots that hold a program, which are those with an environment ID above 0.
        /// </summary>
        private int ProgramsCount(List<ProgramSlot> slots)
        {
            return slots?.Where(s => s.EnvironmentId > 0).Count() ?? 0;
        }

        private async Task<bool> RemovePrograms()
        {
            // With nothing deleted, this step succeeds without calling the handler.
            if (_DeletedSlots.Count < 1)
            {
                return true;
            }

            var leftCount = ProgramsCount(_LeftSlots);
            var rightCount = ProgramsCount(_RightSlots);
            var count = Math.Max(leftCount, rightCount);

            // Deletion targets the side or sides holding the most programs, or Both when the
            // counts are equal.
            var side = leftCount == count
                ? rightCount == count
                    ? EarSide.Both
                    : EarSide.Left
                : EarSide.Right;
            var deletedIndexes = new List<int>();

            // Builds the trailing 1-based indexes in ascending order. For example, with count 5
            // and 2 deletions, it yields [4, 5].
            for (var i = _DeletedSlots.Count; i > 0; i--)
            {
                deletedIndexes.Add(count + 1 - i);
            }

            var leftIndex = side.ContainsSide(EarSide.Left)
                ? _ProgramsHandler.GetCurrentUIProgram(EarSide.Left)?.ProgramIndex ?? -1
                : -1;
            var rightIndex = side.ContainsSide(EarSide.Right)
                ? _ProgramsHandler.GetCurrentUIProgram(EarSide.Right)?.ProgramIndex ?? -1
                : -1;
            // Switches to program 1 first when the current program on a side is about to be
            // deleted, or when both sides currently have different programs.
            if (deletedIndexes.Contains(leftIndex) ||
                deletedIndexes.Contains(rightIndex) ||
                (leftIndex > 0 && rightIndex > 0 && leftIndex != rightIndex))
            {
                await _ProgramsHandler.SetActiveProgramIndexAsync(side, 1, true);
            }

            return await _ProgramsHandler.DeleteProgramsAsync(side, deletedIndexes);
        }

        /// <summary>
        /// In a binaural session, resets both sides to program 1 if their current programs now
        /// differ. A missing current program reads as 0.
        /// </summary>
        private async Task SyncCurrentProgram()
        {
            if (_SessionHandler.IsBinaural)
            {
                var left = _ProgramsHandler.GetCurrentUIProgram(EarSide.Left)?.ProgramIndex ?? 0;
                var right = _ProgramsHandler.GetCurrentUIProgram(EarSide.Right)?.ProgramIndex ?? 0;
                if (left != right)
                {
                    await _ProgramsHandler.SetActiveProgramIndexAsync(EarSide.Both, 1, true);
                }
            }
        }

        /// <summary>
        /// Builds, for each side, the original 1-based indexes in the new row order, with active
        /// programs first and deleted ones appended. For example, if left A,B,C is reordered to A,C
        /// and B is deleted, the list is [1,3,2].
        /// </summary>
        private async Task<bool> ReOrderPrograms()
        {
            var leftPrgIndexes = new List<int>();
            var rightProgramIndexes = new List<int>();

            // Add the currently active program index from left and right to the list
            foreach (var slot in ProgramItems)
            {
                // IndexOf + 1 turns a position in the original list into a 1-based program index.
                if (slot.LeftProgramSlot?.IsActive ?? false)
                {
                    leftPrgIndexes.Add(_LeftSlots.IndexOf(slot.LeftProgramSlot) + 1);
                }

                if (slot.RightProgramSlot?.IsActive ?? false)
                {
                    rightProgramIndexes.Add(_RightSlots.IndexOf(slot.RightProgramSlot) + 1);
                }
            }

            // Since the process of reorderProgram will remove the deleted programs from fitting
            // we need to add the index to be deleted at the end of the list
            foreach (var slot in ProgramItems)
            {
                // The slot is delete then add it
                if (!slot.LeftProgramSlot?.IsActive ?? false)
                {
                    // The condition above treats a null program slot as false, so rows without a
                    // program on a side add nothing to that side's list.
                    leftPrgIndexes.Add(_LeftSlots.IndexOf(slot.LeftProgramSlot) + 1);
                }
                if (!slot.RightProgramSlot?.IsActive ?? false)
                {
                    rightProgramIndexes.Add(_RightSlots.IndexOf(slot.RightProgramSlot) + 1);
                }
            }

            var leftResult = true;
            var rightResult = true;
            // Identical lists on both sides are sent as one Both call, and nothing is sent when
            // the order is unchanged.
            if (CompareProgramLists(leftPrgIndexes, rightProgramIndexes))
            {
                if (IsProgramListModified(leftPrgIndexes))
                {
                    var binauralResult = await _ProgramsHandler.ReOrderPrograms(EarSide.Both, leftPrgIndexes);
                    leftResult = binauralResult;
                }
            }
            else
            {
                if (IsProgramListModified(leftPrgIndexes))
                {
                    var result = await _ProgramsHandler.ReOrderPrograms(EarSide.Left, leftPrgIndexes);
                    leftResult = result;
                }
                // The right side is reordered only after the left side succeeds, so a left failure
                // leaves the right side untouched.
                if (leftResult && IsProgramListModified(rightProgramIndexes))
                {
                    var result = await _ProgramsHandler.ReOrderPrograms(EarSide.Right, rightProgramIndexes);
                    rightResult = result;
                }
            }

            return leftResult && rightResult;
        }

        private void EvaluateTheGUIState()
        {
            // DAI rows are corrected first, so the apply flag, the command states and the labels
            // below all reflect the final order.
            ApplyDAIRules();

            // Apply is enabled only by a deletion or by a row order that differs from the original
            // on either side.
            CanApplyChanges = IsProgramDeleted || IsOrderChanged(EarSide.Both);

            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
            DeleteProgramCommand.RaiseCanExecuteChanged();

            ProgramItems.ToList().ForEach(p => UpdateSlot(p));
        }

        private void UpdateSlot(SlotInfo slot)
        {
            if (slot == null)
            {
                return;
            }

            string programName;
            string moveTooltip = default;

            // A row counts as active when either side's program is active; the move and delete
            // guards read this flag.
            slot.IsActive = (slot.RightProgramSlot?.IsActive ?? false) ||
                            (slot.LeftProgramSlot?.IsActive ?? false);
            if (!slot.IsActive)
            {
                programName = GetPhysicalString(RunTimeStringIDs.None);
            }
            else
            {
                var last = LastDAISlot(EarSide.Both);
                if (last != null)
                {
                    var lastIndex = SlotIndex(last);
                    var slotIndex = SlotIndex(slot);
                    // The last DAI row and the row just above it both get the cannot-move tooltip,
                    // matching the CanMoveUp and CanMoveDown guards.
                    if (slotIndex == lastIndex - 1 || slotIndex == lastIndex)
                    {
                        moveTooltip = GetString(RunTimeStringIDs.CannotMove).StringValue;
                    }
                }
                
                var right = slot.RightProgramSlot?.ProgramName ?? string.Empty;
                var left = slot.LeftProgramSlot?.ProgramName ?? string.Empty;
                // Right names come first: "R | L" when both sides differ, the single name when
                // they match or one side is empty, and the None string when both are empty.
                if (string.IsNullOrEmpty(right))
                {
                    programName = string.IsNullOrEmpty(left)
                        ? GetPhysicalString(RunTimeStringIDs.None)
                        : left;
                }
                else if (string.IsNullOrEmpty(left))
                {
                    programName = right;
                }
                else if (right == left)
                {
                    programName = right;
                }
                else
                {
                    programName = right + PROGRAM_SEPARATOR + left;
                }
            }

            slot.ProgramName = programName;
            slot.MoveToolTip = moveTooltip;
        }

        private bool IsOrderChanged(EarSide side)
        {
            // EvaluateTheGUIState passes EarSide.Both, which is answered as the left result OR the
            // right result.
            if (side.IsBinaural())
            {
                return IsOrderChanged(EarSide.Left) ||
                       IsOrderChanged(EarSide.Right);
            }

            if (side.IsMonaural())
            {
                var left = side == EarSide.Left;
                var count = ProgramItems.Count;

                for (var i = 0; i < count; i++)
                {
                    var item = ProgramItems[i];
                    var programSlot = left
                        ? item.LeftProgramSlot
                        : item.RightProgramSlot;

                    // Compares each row's position with its program's original position on this
                    // side. For example, a program from original index 2 now in row 1 returns
                    // true. Programs not found in the list give -1 and are skipped.
                    var index = left ? _LeftSlots.IndexOf(programSlot) : _RightSlots.IndexOf(programSlot);
                    if (index >= 0 && i != index)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// IDs of localized strings registered in Initialize and resolved through GetPhysicalString
        /// and GetString.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string CANCEL = "2190";
            public const string APPLY = "6116";
            public const string HEADER = "8301";
            public const string None = "8304";
            public const string DELETE = "3000";
            public const string TSG = "5765";
            public const string CannotMove = "5559";
        }
    }
}
