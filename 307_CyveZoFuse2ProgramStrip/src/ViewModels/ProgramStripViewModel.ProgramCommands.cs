/*
 * Implements the per-slot program commands of the strip: delete, recalculate, paste and copy, each
 * paired with a Can check built from CanModify, the one-side-simulated state and TSG editing
 * restrictions, which also writes any blocking reason into the matching context-menu item's
 * tooltip. Delete takes the longest path: it may move the selection off the slot, asks
 * _ProgramsHandler to move the slot behind the other occupied programs, deletes that last index on
 * both sides, and rebuilds the collections through DoInitializePrograms. Recalculate, paste and
 * copy only open dialogs through CyveZoDialogService, passing program indexes as context.
 * CopyProgramIndex links copy and paste: copy sets it, paste reads it, and deleting a program
 * resets it to -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public partial class ProgramStripViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {
        /// <summary>
        /// Decides whether pasting from fromIndex to toIndex is allowed under environment id 9. The
        /// source must exist and have an environment, and the target must exist. A target that
        /// already has an environment always accepts. An empty target accepts when no program uses
        /// id 9 on either side, or when the source itself uses id 9. Example: the target is empty
        /// and another program uses id 9; a source with ids 3/3 is refused, while a source with
        /// left id 9 is accepted.
        /// </summary>
        private bool CheckDaiPasteRules(int fromIndex, int toIndex)
        {
            var fromGenericPrograms = ProgramSlotViewModels.FirstOrDefault(p => p.IsProgram && p.ProgramIndex == fromIndex);

            if (fromGenericPrograms?.HasEnvironment != true)
            {
                return false;
            }

            var toGenericPrograms = ProgramSlotViewModels.FirstOrDefault(p => p.IsProgram && p.ProgramIndex == toIndex);
            if (toGenericPrograms == null)
            {
                return false;
            }

            if (toGenericPrograms.HasEnvironment)
            {
                return true;
            }

            // LastOrDefault serves only as an existence test here; the slot it finds is never
            // read.
            var lastDaiProgram = ProgramSlotViewModels.LastOrDefault(p => p.IsProgram &&
                                                  (p.LeftEnvironmentId == 9 ||
                                                   p.RightEnvironmentId == 9));
            if (lastDaiProgram == null)
            {
                return true;
            }

            return fromGenericPrograms.LeftEnvironmentId == 9 ||
                   fromGenericPrograms.RightEnvironmentId == 9;
        }


        /// <summary>
        /// Sends the new order to the device handler, then mirrors it locally by moving environment
        /// ids between slots. ProgramIndex values stay in place. A None side or a null or empty
        /// list counts as success with nothing to do. A failed reorder returns false and only logs
        /// a warning.
        /// </summary>
        private async Task<bool> ReorderPrograms(EarSide side, List<int> programIndexes)
        {
            var ret = true;

            if (side != EarSide.None && (programIndexes?.Any() ?? false))
            {
                ret = await _ProgramsHandler.ReOrderPrograms(side, programIndexes);
                if (ret)
                {
                    // The ids are snapshotted first because the loop below overwrites slots in
                    // place. Without the snapshot, a later slot could read ids that had already
                    // been moved into it.
                    var slots = new Dictionary<int, Tuple<short, short>>();
                    ProgramSlotViewModels.ForEach(p =>
                    {
                        if (p != null)
                        {
                            slots[p.ProgramIndex] = Tuple.Create(p.LeftEnvironmentId, p.RightEnvironmentId);
                        }
                    });
                    Tuple<short, short> value;
                    // Position i receives the ids of the program listed at i, and only for the
                    // requested sides. Example: for the list [1,3,2], position 0 keeps its ids,
                    // position 1 takes program 3's ids and position 2 takes program 2's ids.
                    for (var i = 0; i < programIndexes.Count; i++)
                    {
                        var slot = ProgramSlotViewModels[i];
                        if (slot.ProgramIndex != programIndexes[i] && slots.TryGetValue(programIndexes[i], out value))
                        {
                            if (side.ContainsSide(EarSide.Left))
                            {
                                slot.LeftEnvironmentId = value.Item1;
                            }

                            if (side.ContainsSide(EarSide.Right))
                            {
                                slot.RightEnvironmentId = value.Item2;
                            }
                        }
                    }
                }
                else
                {
                    var ids = string.Join(", ", programIndexes);
                    _Logger.Log($"Failed to reorder programs: side = {side}, programIndexes = '{ids}'", Category.Warn);
                }
            }

            return ret;
        }

        #region Delete Program

        /// <summary>
        /// Brackets the delete with busy/idle UIStatusChangedEvent notifications, so the idle
        /// notification is still sent when DoDeleteProgram returns early. Dummy slots take their
        /// own delete path.
        /// </summary>
        private async Task DeleteProgram(ProgramSlotViewModel programSlotViewModel)
        {
            EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(true);

            if (IsDummyProgramSlot(programSlotViewModel))
            {
                await DeleteDummyProgramSlot();
            }
            else
            {
                await DoDeleteProgram(programSlotViewModel);
            }

            EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(false);
        }

        private async Task DoDeleteProgram(ProgramSlotViewModel programSlotViewModel)
        {
            EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(true);
            // A null slot maps to index 0, so a null slot and program 1 both stop here and are
            // never deleted.
            var programIndex = programSlotViewModel?.ProgramIndex ?? 0;
            if (programIndex < 2)
            {
                return;
            }


            // The sides to delete follow the sides that hold an environment. For example, a left
            // environment only gives Left, and neither side gives None, which deletes nothing.
            var deleteSide = programSlotViewModel.HasLeftEnvironment
                ? (programSlotViewModel.HasRightEnvironment ? EarSide.Both : EarSide.Left)
                : (programSlotViewModel.HasRightEnvironment ? EarSide.Right : EarSide.None);

            if (deleteSide.Equals(EarSide.None))
            {
                return;
            }

            var ret = true;
            // If we are deleting the current program ... stop are programs from being selected  and pick program 1 (current Program 1 is not guaranteed to be what it is today if we re order programs))
            if (programSlotViewModel.ProgramIndex == _CurrentProgramIndex)
            {
                if (CurrentNavigationItem != null)
                {
                    CurrentNavigationItem.IsOpened = false;
                }
                // The selection switches to the first display item before the delete, because the
                // slot being deleted is about to change position.
                await ChangeCurrentProgram((ProgramDisplayItems[0].Data as ProgramSlotViewModel), false);
            }

            // Builds the new order: every occupied program in display order except the deleted
            // one, with the deleted one appended last. The loop stops at the first item without
            // slot data or environments, so only the leading run of occupied programs is
            // reordered.
            if (programSlotViewModel.IsProgram)
            {
                // always reindex program slot indices
                var programIndexes = new List<int>();
                foreach (var item in ProgramDisplayItems)
                {
                    var data = item.Data as ProgramSlotViewModel;
                    if (data == null || (!data.HasLeftEnvironment && !data.HasRightEnvironment))
                    {
                        break;
                    }

                    if (data.ProgramIndex != programIndex)
                    {
                        programIndexes.Add(data.ProgramIndex);
                    }
                }

                programIndexes.Add(programIndex);

                ret = await ReorderPrograms(deleteSide, programIndexes);
                // After the reorder, the deleted program sits at the last position, whose index
                // equals the list count. Example: with programs 1 to 4 and program 2 deleted, the
                // order is [1,3,4,2], and index 4 is deleted.
                programIndex = programIndexes.Count;

                // The copied index is cleared because the reorder has moved programs, so it may
                // now point at a different program.
                CopyProgramIndex = -1;
            }

            if (ret)
            {
                // The delete always targets both sides, whatever deleteSide was. It runs only if
                // the reorder succeeded, or, for slots that are not programs, with the original
                // index.
                ret = await _ProgramsHandler.DeleteProgramsAsync(EarSide.Both, new List<int> { programIndex });

                if (ret)
                {
                    // The collections are rebuilt before the fields below are updated, so later
                    // steps work on the new ProgramSlotViewModels.
                    await DoInitializePrograms();


                    // In a binaural session, a delete that touched only one side re-selects the
                    // first program.
                    if (_SessionHandler.IsBinaural && deleteSide.IsMonaural() && ProgramSlotViewModels.Any())
                    {
                        await ChangeCurrentProgram(ProgramSlotViewModels[0], true);
                    }


                    // Clears the environment ids on the slot object that was passed in, so it no
                    // longer reports an environment.
                    if (programSlotViewModel.LeftEnvironmentId > 0)
                    {
                        programSlotViewModel.LeftEnvironmentId = 0;
                    }

                    if (programSlotViewModel.RightEnvironmentId > 0)
                    {
                        programSlotViewModel.RightEnvironmentId = 0;
                    }

                    if (CurrentNavigationItem?.IsOpened ?? false)
                    {
                        CurrentNavigationItem.IsOpened = false;
                    }

                    if (programSlotViewModel.IsProgram)
                    {
                        // Program slots get their DAI environments revalidated and then a deferred
                        // refresh; other slots go back to the first program.
                        await ValidateDAIEnvironments(); InitializePrograms();
                    }
                    else
                    {
                        await ChangeCurrentProgram(ProgramSlotViewModels[0], true);
                    }

                }
            }
            EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(false);
        }
        /// <summary>
        /// Returns the delete permission together with the tooltip that explains a TSG block. A
        /// null slot maps to 1 and fails the program-1 test, so the later terms that dereference it
        /// are not reached. Only indexes 2 to 5 that hold an environment, or dummy slots, can
        /// qualify. Under TSG restriction, TSG on this program or on any later program blocks the
        /// delete, because the reorder in DoDeleteProgram shifts later programs. Example: deleting
        /// 3 while program 5 has TSG returns false with the second tip.
        /// </summary>
        private Tuple<bool,ObjectName> CanDeleteProgramTooltip(ProgramSlotViewModel programSlotViewModel)
        {
            ObjectName tip = null;
            var canDelete = CanModify &&
                            !IsOneSideConnectedOneSideSimulated &&
                            (programSlotViewModel?.ProgramIndex ?? 1) != 1 &&
                            programSlotViewModel.ProgramIndex <= 5 &&
                            (programSlotViewModel.HasEnvironment || IsDummyProgramSlot(programSlotViewModel));

            if (canDelete && _SessionHandler.IsTsgEditingRestricted())
            {
                if (IsTsgEnabled(programSlotViewModel.ProgramIndex, EarSide.Right) || IsTsgEnabled(programSlotViewModel.ProgramIndex, EarSide.Left))
                {
                    canDelete = false;
                    tip = new ObjectName(0, "Cannot remove this\u00A0program because TSG is active in this program. Please remove this program\u00A0in an office visit with the patient present.");
                }
                else if (ProgramSlotViewModels.Any(slot =>
                     slot.ProgramIndex > programSlotViewModel.ProgramIndex &&
                     (IsTsgEnabled(slot.ProgramIndex, EarSide.Right) || IsTsgEnabled(slot.ProgramIndex, EarSide.Left)))
                    )
                {
                    canDelete = false;
                    tip = new ObjectName(0, "Cannot remove this program because it will change the order of a TSG program. Please remove this program in an office visit with the patient present.");
                }

            }

            return new Tuple<bool, ObjectName>(canDelete, tip); 
        }

        /// <summary>
        /// Pushes the tooltip onto the remove menu item every time, so a null tip clears an earlier
        /// message, and then returns the permission flag.
        /// </summary>
        private bool CanDeleteProgram(ProgramSlotViewModel programSlotViewModel)
        {
            Tuple<bool, ObjectName> canRemoveProgramTooltip = CanDeleteProgramTooltip(programSlotViewModel);
            var item = _ContextMenu.FirstOrDefault(i => i.ID == RemoveProgramID) as CyveZoToolTipMenuItem;
            if (item != null)
            {
                item.ToolTip = canRemoveProgramTooltip.Item2;
            }

            return canRemoveProgramTooltip.Item1;
        }

        #endregion

        #region Recalculate Program

        /// <summary>
        /// When Satisfy is enabled on either side, an error message dialog is shown instead of
        /// recalculating. Otherwise the Recalculate dialog receives the program index and
        /// EarSide.Left as ints. A null dialog service completes at once.
        /// </summary>
        private async Task RecalculateProgram(ProgramSlotViewModel programSlotViewModel)
        {

            if (_SatisfyHandler.IsSatisfyEnabled(EarSide.Right) || _SatisfyHandler.IsSatisfyEnabled(EarSide.Left))
            {
                IMessageViewParameter messageViewParameter = new MessageViewParameter()
                                                                 {
                                                                     Message = GetString("8032"),
                                                                     Thumbnail = ProgressStates.Error,
                                                                     PositiveLabel = GetString("2197")
                                                                 };

                var dialogParameters = new DialogParameters
                                                                    {
                                                                        { "Title", GetString("9707") },
                                                                        {"MessageViewParameter", messageViewParameter}
                                                                    };

                await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask);
            }
            else
            {
                var dialogParameters = new DialogParameters
                                                                    {
                                                                        { "Title", GetString("9707") },
                                                                        { "DialogContext", new Tuple<int, int>(programSlotViewModel.ProgramIndex, (int)EarSide.Left)}
                                                                    };
                await (CyveZoDialogService?.ShowDialogAsync("Recalculate", dialogParameters) ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Requires an environment and no dummy slots. Under TSG restriction, recalculating is
        /// blocked for every program, unlike the other commands, which check TSG per program. The
        /// tooltip is reassigned on every call, so a stale message is cleared.
        /// </summary>
        private bool CanRecalculateProgram(ProgramSlotViewModel programSlotViewModel)
        {
            ObjectName tip = null;
            var result = CanModify &&
                         !IsOneSideConnectedOneSideSimulated &&
                         programSlotViewModel?.HasEnvironment == true &&
                         !programSlotViewModel.HasDummySlots();
            if (result && _SessionHandler.IsTsgEditingRestricted())
            {
                result = false;
                tip = new ObjectName(0, "Cannot Recalculate settings via remote fine tuning. Please recalculate settings in an office visit with the patient present.");
            }
            var item = _ContextMenu.FirstOrDefault(i => i.ID == RecalculateProgramID) as CyveZoToolTipMenuItem;
            if (item != null)
            {
                item.ToolTip = tip;
            }

            return result;
        }
        #endregion

        #region Paste Program

        /// <summary>
        /// The dialog context pairs the source index, CopyProgramIndex, with the target index.
        /// </summary>
        private Task PasteProgram(ProgramSlotViewModel programSlotViewModel)
        {
            var pasteContext = new Tuple<int, int>(CopyProgramIndex, programSlotViewModel.ProgramIndex);
            var dialogParameters = new DialogParameters
                                                                {
                                                                    { "Title", GetString("9709") },
                                                                    { "DialogContext", pasteContext }
                                                                };
            return CyveZoDialogService?.ShowDialogAsync("PasteProgram", dialogParameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Pasting needs a copied index above 0 and a different target, and the target may be
        /// program 1 only when MinProgramsCount exceeds 1. It must also pass the id 9 rules in
        /// CheckDaiPasteRules. Under TSG restriction, only the target's TSG state is checked.
        /// </summary>
        private bool CanPasteProgram(ProgramSlotViewModel programSlotViewModel)
        {
            ObjectName tip = null;
            var result = CanModify &&
                         !IsOneSideConnectedOneSideSimulated &&
                         programSlotViewModel?.IsProgram == true &&
                         CopyProgramIndex > 0 &&
                         programSlotViewModel.ProgramIndex != CopyProgramIndex &&
                         (MinProgramsCount() > 1 || programSlotViewModel.ProgramIndex > 1) &&
                         CheckDaiPasteRules(CopyProgramIndex, programSlotViewModel.ProgramIndex);
            if (result && _SessionHandler.IsTsgEditingRestricted() && (IsTsgEnabled(programSlotViewModel.ProgramIndex, EarSide.Right) || IsTsgEnabled(programSlotViewModel.ProgramIndex, EarSide.Left)))
            {
                result = false;
                tip = new ObjectName(0, "Cannot paste another\u00A0program into this program because TSG is active in this program. Please paste another\u00A0program into this\u00A0program\u00A0in an office visit with the patient present.");
            }
            var item = _ContextMenu.FirstOrDefault(i => i.ID == PasteProgramID) as CyveZoToolTipMenuItem;
            if (item != null)
            {
                item.ToolTip = tip;
            }

            return result;
        }

        #endregion

        #region Copy Program

        private Task CopyProgram(ProgramSlotViewModel programSlotViewModel)
        {
            // A null slot stores -1, which CanPasteProgram rejects through its above-0 test.
            CopyProgramIndex = programSlotViewModel?.ProgramIndex ?? -1;
            var dialogParameters = new DialogParameters
                                                                {
                                                                    { "Title", GetString("9710") },
                                                                    { "DialogContext", CopyProgramIndex}
                                                                };
            return CyveZoDialogService?.ShowDialogAsync("CopyProgram", dialogParameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Copying follows the same rules as pasting for environment, program 1 and TSG, but looks
        /// only at the source slot.
        /// </summary>
        private bool CanCopyProgram(ProgramSlotViewModel programSlotViewModel)
        {

            ObjectName tip = null;

            var result = CanModify &&
                         !IsOneSideConnectedOneSideSimulated &&
                         programSlotViewModel?.IsProgram == true &&
                         programSlotViewModel.HasEnvironment &&
                         (MinProgramsCount() > 1 || programSlotViewModel.ProgramIndex > 1);

            if (result && _SessionHandler.IsTsgEditingRestricted() && (IsTsgEnabled(programSlotViewModel.ProgramIndex, EarSide.Right) || IsTsgEnabled(programSlotViewModel.ProgramIndex, EarSide.Left)))
            {
                result = false;
                tip = new ObjectName(0, "Cannot copy this program because TSG is active in this program. Please copy this program in an office visit with the patient present.");
            }

            var item = _ContextMenu.FirstOrDefault(i => i.ID == CopyProgramID) as CyveZoToolTipMenuItem;

            if (item != null)
            {
                item.ToolTip = tip;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Appends the localized string only when no entry already has a StringID whose text equals
        /// id. Example: if "2197" is present, it is not added twice.
        /// </summary>
        private void AddStringId(List<ObjectName> list, string id)
        {
            if (list.FirstOrDefault(i => i.StringID.ToString() == id) == null)
            {
                list.Add(GetString(id));
            }
        }



        /// <summary>
        /// Defers the rebuild through ScheduleUpdate instead of running DoInitializePrograms
        /// directly.
        /// </summary>
        private void InitializePrograms()
        {
            ScheduleUpdate(2);
        }

        /// <summary>
        /// Rebuilds everything in a fixed order: clear, slot models, display view models, then
        /// display items. After that come an optional update of pending display items, DAI
        /// validation, and a second display update when DAI changed or TSG editing is restricted,
        /// so the menu state reflects those results. The method ends by re-selecting the current
        /// item.
        /// </summary>
        private async Task DoInitializePrograms()
        {
            RaisePropertyChanged(nameof(IsOneSideConnectedOneSideSimulated));

            // The navigation item is reset before the collections are rebuilt. CanModify is
            // refreshed from the session so the Can checks below use the current permission.
            _CurrentNavigationItem = null;
            CanModify = _SessionHandler.CanModifySession;
            ClearCollections();

            _IsDummyDeleted = false;
            var programSlots = await BuildProgramSlots();
            BuildProgramSlotsDisplayViewModels(programSlots);
            await BuildProgramDisplayItems();

            // An update left pending by program management is applied once, and the flag is then
            // cleared.
            if (_ManageProgramsCompleted)
            {
                await DoUpdateProgramDisplayItems();
                _ManageProgramsCompleted = false;
            }

            bool hasDaiChanged = await ValidateDAIEnvironments();
            bool resetContextMenu = hasDaiChanged || _SessionHandler.IsTsgEditingRestricted();

            if (resetContextMenu)
            {
                await DoUpdateProgramDisplayItems();
            }


            {
                // Reads the selection left after the rebuild, with 0 standing for no program slot,
                // and hands it back to ChangeCurrentProgram.
                int currentProgramIndex = CurrentNavigationItem?.Data is ProgramSlotViewModel programSlotViewModel
                                              ? programSlotViewModel.ProgramIndex
                                              : 0;
                var selectedData = CurrentNavigationItem?.Data as ProgramSlotViewModel;
                await ChangeCurrentProgram(selectedData, !((selectedData?.ProgramIndex ?? 0) == currentProgramIndex));
            }
        }



        /// <summary>
        /// Clears display items and slot models together, because the display items wrap the slot
        /// data.
        /// </summary>
        private void ClearCollections()
        {
            ProgramDisplayItems.Clear();
            ProgramSlotViewModels.Clear();
        }
    }
}
