/*
 * Builds and refreshes a program strip's environment sub-items, context-menu commands and
 * side-pairing state, and checks feature flags per program and ear side. UpdateEnvironments
 * reconciles each program navigation item's environment entries with what the slot offers. It
 * reuses existing entries by environment id and works out per ear whether the entry is usable. The
 * non-wireless and wireless sync helpers align a program's side environments with the program
 * listed before it in ProgramSlotViewModels, via the programs handler. The menu helpers lazily
 * create one toolbar-menu sub-item per program and add or remove its remove and auto-relate
 * entries as conditions change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.ProgramStrip.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public partial class ProgramStripViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {
        #region Private Methods

        /// <summary>
        /// Rebuilds the environment sub-items of one program item so they match the slot's current
        /// environments. Existing items are reused by environment id and new ones are created. Side
        /// flags and enabled state are recomputed every time, and program-level selectability is
        /// updated afterwards.
        /// </summary>
        private void UpdateEnvironments(NavigationItem programDisplayItem, ProgramSlotViewModel slotViewModel, bool isTsgRestricted)
        {
            var environments = slotViewModel.GetEnvironments();
            Dictionary<short, NavigationItem> navigationItems = new Dictionary<short, NavigationItem>();

            // Only environment sub-items are collected, keyed by their environment id, so one item
            // per environment id is kept.
            var environmentSubItems = programDisplayItem.SubNavigationItems?.Where(subItem => subItem.Data is EnvironmentOptionsViewModel).ToList() ?? new List<NavigationItem>();
            // If two sub-items carry the same environment id, the later one overwrites the earlier
            // in the dictionary and only that one is kept.
            environmentSubItems.ForEach(subItem => navigationItems[(short)((EnvironmentOptionsViewModel)subItem.Data).EnvironmentId] = subItem);
            // With no environments offered and none shown, nothing changes, including the program
            // item's enabled and selectable flags.
            if (!environments.Any() && !navigationItems.Any()) return;

            // Entries whose environment is no longer offered are dropped from the dictionary. They
            // are still in environmentSubItems, so the removal pass below takes them out of the
            // collection.
            List<short> emptyEnvironments = navigationItems.Where(item => !environments.ContainsKey(item.Key)).Select(item => item.Key).ToList();
            emptyEnvironments.ForEach(e => navigationItems.Remove(e));

            foreach (var environment in environments)
            {
                // A side counts only if it has a non-negative environment id and that side's
                // program slot lists this environment among those it makes available.
                bool isLeftEnvironment = slotViewModel.LeftEnvironmentId >= 0 && slotViewModel.LeftProgramSlot.AvailableEnvironments.ContainsKey(environment.Key);
                bool isRightEnvironment = slotViewModel.RightEnvironmentId >= 0 && slotViewModel.RightProgramSlot.AvailableEnvironments.ContainsKey(environment.Key);
                // IsBinauralOnlyEnvironment returns false for every id, so that term never blocks
                // side selection here.
                bool canSelectSides = !IsOneSideConnectedOneSideSimulated && (isLeftEnvironment || isRightEnvironment) && !IsBinauralOnlyEnvironment(environment.Key) && slotViewModel.CanSelectSides(environment.Key);

                // For a non-wireless program past index 1, the paired slot sits at list position
                // ProgramIndex - 2. For example, program 3 pairs with ProgramSlotViewModels[1]. A
                // side stays available only if the paired slot has an environment id above 0 on
                // that side.
                if (canSelectSides && !IsWireless && slotViewModel.ProgramIndex > 1 && slotViewModel.IsProgram)
                {
                    // The count check keeps the pairing lookup inside the list when the program
                    // index is beyond the loaded slots.
                    if (ProgramSlotViewModels.Count > slotViewModel.ProgramIndex - 2)
                    {
                        var comboSlotViewModel = ProgramSlotViewModels[slotViewModel.ProgramIndex - 2];
                        if (comboSlotViewModel.LeftEnvironmentId <= 0) isLeftEnvironment = false;
                        if (comboSlotViewModel.RightEnvironmentId <= 0) isRightEnvironment = false;

                        canSelectSides = isLeftEnvironment || isRightEnvironment;
                    }
                }

                //Hack: Adding discrimination for DAI.
                if(environment.Key == 9)
                {
                    // The environment-9 check narrows each side further only when side selection
                    // is still allowed. Otherwise the side flags are left as computed above.
                    if (canSelectSides)
                    {
                        if (isLeftEnvironment)
                        {
                           isLeftEnvironment =  CanSelectDAIEnvironment(EarSide.Left, slotViewModel.ProgramIndex);
                        }

                        if (isRightEnvironment)
                        {
                            isRightEnvironment = CanSelectDAIEnvironment(EarSide.Right, slotViewModel.ProgramIndex);
                        }
                    }
                }
                

                // A new entry is created only for environments without a reused sub-item. Reused
                // entries keep their header, navigate action and mouse command.
                if (!navigationItems.TryGetValue(environment.Key, out NavigationItem item))
                {
                    // The segmented control starts on the side that already uses this environment.
                    // It is Both when both sides use it, when neither does, or when the program
                    // item's Data is not a ProgramSlotViewModel.
                    EarSide onlyEnvironmentSide = EarSide.Both;
                    ProgramSlotViewModel selectedProgramSlot = programDisplayItem.Data as ProgramSlotViewModel;
                    if (selectedProgramSlot != null)
                    {
                        if ((slotViewModel.RightProgramSlot?.EnvironmentId == environment.Key) &&
                            (slotViewModel.LeftProgramSlot?.EnvironmentId == environment.Key))
                        {
                            onlyEnvironmentSide = EarSide.Both;
                        }
                        else if (slotViewModel.RightProgramSlot?.EnvironmentId == environment.Key)
                        {
                            onlyEnvironmentSide = EarSide.Right;
                        }
                        else if (slotViewModel.LeftProgramSlot?.EnvironmentId == environment.Key)
                        {
                            onlyEnvironmentSide = EarSide.Left;
                        }
                    }

                    EnvironmentOptionsViewModel environmentOptions = new EnvironmentOptionsViewModel()
                    {
                        ObjectSegmentedControlViewModel = CreateObjectSegmentedControlViewModel(onlyEnvironmentSide)
                    };

                    item = new NavigationItem(int.MinValue)
                    {
                        Header = GetString(environment.Value),
                        DataType = NavigationDataType.EnvironmentType,
                        Data = environmentOptions,
                    };
                    // Navigating to an environment closes every program item and then opens only
                    // the one that owns it.
                    item.NavigateAction = () =>
                    {
                        ProgramDisplayItems?.ToList().ForEach(programItem => programItem.IsOpened = false);
                        programDisplayItem.IsOpened = true;
                    };
                    environmentOptions.ObjectSegmentedControlViewModel.MouseLeftButtonDownCommand = new DelegateCommand<MouseCommandParameter>(c => { OnSegmentedSideSelected(c).Await(); });
                    // The parameter array carries the slot, the environment id and the options
                    // view model, so one shared handler can tell which program and environment
                    // were clicked.
                    environmentOptions.ObjectSegmentedControlViewModel.MouseLeftButtonDownCommandParameter = new object[] { slotViewModel, environment.Key, item.Data };

                    navigationItems[environment.Key] = item;
                }

                // A reused item whose Data is not an options view model gets a fresh one, so the
                // flag updates below always have a target.
                if (!(item.Data is EnvironmentOptionsViewModel environmentOptionsModel))
                {
                    environmentOptionsModel = new EnvironmentOptionsViewModel();
                    item.Data = environmentOptionsModel;
                }

                // In the mixed connected/simulated mode, a side keeps this environment only if it
                // is the connected side or the environment is already that side's current one. For
                // example, with Left connected, environment 5 and RightEnvironmentId 3, the right
                // side is turned off.
                if (IsOneSideConnectedOneSideSimulated)
                {
                    isLeftEnvironment = isLeftEnvironment && (ConnectedSide == EarSide.Left || environment.Key == slotViewModel.LeftEnvironmentId);
                    isRightEnvironment = isRightEnvironment && (ConnectedSide == EarSide.Right || environment.Key == slotViewModel.RightEnvironmentId);
                }

                environmentOptionsModel.EnvironmentId = environment.Key;
                environmentOptionsModel.HasLeftSide = isLeftEnvironment;
                environmentOptionsModel.HasRightSide = isRightEnvironment;
                environmentOptionsModel.CanSelectSides = canSelectSides;

                //Hack: Adding discrimination for DAI.
                if (environment.Key == 9)
                {
                    SetDAIEnabledFlag(environmentOptionsModel);
                }

                // An entry is enabled only when the program is not TSG-restricted, the fit can be
                // modified, and at least one side can use the environment.
                item.IsEnabled = !isTsgRestricted && CanModify && (isLeftEnvironment || isRightEnvironment);
                // In the mixed mode without side selection, an enabled entry is disabled again
                // unless it is the environment the simulated side already uses.
                if (item.IsEnabled && IsOneSideConnectedOneSideSimulated && !canSelectSides)
                {
                    var simulatedSide = ConnectedSide.ReturnOppositeSide();
                    if ((simulatedSide == EarSide.Left && environment.Key != slotViewModel.LeftEnvironmentId) ||
                        (simulatedSide == EarSide.Right && environment.Key != slotViewModel.RightEnvironmentId))
                    {
                        item.IsEnabled = false;
                    }
                }
            }

            // The environment sub-items are replaced in full, so the ones removed above disappear
            // and the reused ones are re-added in dictionary order, ahead of the commands sub-item.
            environmentSubItems.ForEach(subItem => programDisplayItem.SubNavigationItems.Remove(subItem));
            // Environment entries are inserted from position 0 onward, ahead of any sub-items that
            // remain in the collection.
            var index = 0;
            foreach (var item in navigationItems.Values)
            {
                if (IsDefaultLanguage())
                {
                    item.Header.StringValue = item.Header.StringValue;
                }

                // If SubNavigationItems is null, there is nothing to remove above but this Insert
                // throws. A non-empty environment set therefore needs a non-null
                // collection.
                programDisplayItem.SubNavigationItems.Insert(index++, item);
            }

            // A program with no environment entries is disabled. A program that has entries is not
            // re-enabled here.
            var navigationItemsCount = navigationItems.Count;
            if (navigationItemsCount == 0)
            {
                programDisplayItem.IsEnabled = false;
            }

            // The &= only ever clears selectability. A program item that was not selectable stays
            // that way even when environments exist.
            programDisplayItem.IsSelectable &= navigationItemsCount > 0 && slotViewModel.HasEnvironment;
            // With exactly one environment there is nothing to choose, so the entry is neither
            // selectable nor side-switchable.
            if (navigationItemsCount == 1)
            {
                var onlyItem = navigationItems.Values.First();
                onlyItem.IsSelectable = false;

                if (onlyItem.Data is EnvironmentOptionsViewModel viewModel)
                {
                    viewModel.CanSelectSides = false;
                }
            }
        }
        /// <summary>
        /// True only for environment 9 under a CROS fitting type.
        /// </summary>
        private bool CrosWithDAI(short key) => key == 9 && _SessionHandler.FittingType == FittingTypes.CROS;
        /// <summary>
        /// Compares the stored "Language" preference with the string service's current language by
        /// exact ordinal match. A missing preference counts as not default.
        /// </summary>
        private bool IsDefaultLanguage()
        {
            var sysLang = _PreferenceService.GetValue<string>("Language");
            return sysLang != null && string.Compare(sysLang, StringService.Language, StringComparison.Ordinal) == 0;
        }

        private bool IsBinauralOnlyEnvironment(short environmentId)
        {
            return false;
        }

        /// <summary>
        /// Walks the slots from last to first and aligns each program from index 2 on with the slot
        /// at list position ProgramIndex - 2. It returns false once any handler call fails.
        /// toBeCombineProgramIndex starts at 1 and then holds the program index of the slot handled
        /// in the previous iteration.
        /// </summary>
        private async Task<bool> SyncBinauralWireless(ProgramSlotViewModel programSlotViewModel, EarSide side, short environmentId)
        {
            var toBeCombineProgramIndex = 1;
            bool result = true;
            for (int i = ProgramSlotViewModels.Count - 1; i >= 0; i--)
            {
                var slotViewModel = ProgramSlotViewModels[i];
                // Programs 0 and 1 have no earlier partner under the index - 2 rule, so they are
                // skipped.
                if (slotViewModel.ProgramIndex < 2) continue;

                var combineWithSlot = ProgramSlotViewModels[slotViewModel.ProgramIndex - 2];

                // Pairs where neither slot has an environment need no syncing and leave
                // toBeCombineProgramIndex unchanged.
                if (!combineWithSlot.HasEnvironment && !slotViewModel.HasEnvironment) continue;

                switch (side)
                {
                    case EarSide.Left:
                        // If the partner uses only its right side, the environment is written to
                        // this program's left side. If the partner uses only its left side, it is
                        // written to the right side. If the partner uses both sides, the binaural
                        // sync call is used instead.
                        if (combineWithSlot.HasRightEnvironment && !combineWithSlot.HasLeftEnvironment)
                        {
                            result &= (bool)await _ProgramsHandler.SetProgramEnvironment(EarSide.Left, slotViewModel.ProgramIndex, environmentId);
                        }
                        else if (!combineWithSlot.HasRightEnvironment && combineWithSlot.HasLeftEnvironment)
                        {
                            result &= (bool)await _ProgramsHandler.SetProgramEnvironment(EarSide.Right, slotViewModel.ProgramIndex, environmentId);
                        }
                        else if (combineWithSlot.HasEnvironment && combineWithSlot.HasRightEnvironment)
                        {
                            result &= (bool)await _ProgramsHandler.SyncBinauralProgramEnvironments(slotViewModel.ProgramIndex, EarSide.Left, toBeCombineProgramIndex);
                        }

                        // Because result accumulates with &=, one earlier failure stops the
                        // view-model update for every later slot, even though the handler calls
                        // still run.
                        if (result)
                        {
                            slotViewModel.SetEnvironmentIDForSide(EarSide.Left, environmentId);
                        }
                        break;
                    case EarSide.Right:
                        if (combineWithSlot.HasRightEnvironment && !combineWithSlot.HasLeftEnvironment)
                        {
                            result &= (bool)await _ProgramsHandler.SetProgramEnvironment(EarSide.Left, slotViewModel.ProgramIndex, environmentId);
                        }
                        else if (!combineWithSlot.HasRightEnvironment && combineWithSlot.HasLeftEnvironment)
                        {
                            result &= (bool)await _ProgramsHandler.SetProgramEnvironment(EarSide.Right, slotViewModel.ProgramIndex, environmentId);
                        }
                        else if (combineWithSlot.HasEnvironment && combineWithSlot.HasRightEnvironment)
                        {
                            result &= (bool)await _ProgramsHandler.SyncBinauralProgramEnvironments(slotViewModel.ProgramIndex, EarSide.Right, toBeCombineProgramIndex);
                        }

                        if (result)
                        {
                            slotViewModel.SetEnvironmentIDForSide(EarSide.Right, environmentId);
                        }
                        break;
                    // For Both, no environment id is passed and the view model is not updated
                    // here. Only the handler's binaural sync is awaited.
                    case EarSide.Both:
                        result &= (bool)await _ProgramsHandler.SyncBinauralProgramEnvironments(slotViewModel.ProgramIndex, EarSide.Both);
                        break;

                    // Any other side value makes the whole sync report failure, while the
                    // remaining slots are still visited.
                    default:
                        result = false;
                        break;
                }

                toBeCombineProgramIndex = slotViewModel.ProgramIndex;
            }
            return result;
        }

        /// <summary>
        /// Returns true for non-programs and for indexes below 2. Otherwise it checks that the
        /// partner at list position ProgramIndex - 2 has an environment.
        /// </summary>
        private async Task<bool> ValidNonWirelessSlot(ProgramSlotViewModel programSlotViewModel)
        {
            bool success = true;
            if (!programSlotViewModel.IsProgram || programSlotViewModel.ProgramIndex < 2) return success;

            var toBeCombineWithViewModel = ProgramSlotViewModels[programSlotViewModel.ProgramIndex - 2];
            if (!toBeCombineWithViewModel.HasEnvironment)
            {
                // When the partner has no environment, this program is deleted on a pool thread
                // and awaited, then both of its sides are reset to environment 0. The method then
                // reports false.
                await Task.Run(() =>
                {
                    DeleteProgram(programSlotViewModel).Await();
                });
                programSlotViewModel.SetEnvironmentIDForSide(EarSide.Both, 0);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Aligns one non-wireless program with its partner at list position ProgramIndex - 2. It
        /// returns false for non-programs and for indexes below 2, and true when the partner has no
        /// environment.
        /// </summary>
        private async Task<bool> SyncBinauralNonWireless(ProgramSlotViewModel programSlotViewModel, EarSide side, short environmentId)
        {
            if (!programSlotViewModel.IsProgram || programSlotViewModel.ProgramIndex < 2) return false;

            // The side ids are read before any change, so the checks below use the state from
            // before the sync.
            short leftEnvironmentId = programSlotViewModel.LeftEnvironmentId;
            short rightEnvironmentId = programSlotViewModel.RightEnvironmentId;

            bool result = true;
            var combineWithSlot = ProgramSlotViewModels[programSlotViewModel.ProgramIndex - 2];
            if (combineWithSlot.HasLeftEnvironment && !combineWithSlot.HasRightEnvironment)
            {
                // When the partner uses only its left side, this program's right side is cleared
                // to 0. The handler call is skipped if the right id is already 0 or below, and the
                // view model is set to 0 only on success.
                result = rightEnvironmentId <= 0 || (bool)await _ProgramsHandler.SetProgramEnvironment(EarSide.Right, programSlotViewModel.ProgramIndex, 0, true);
                if (result)
                {
                    programSlotViewModel.SetEnvironmentIDForSide(EarSide.Right, 0);
                }
            }
            else if (combineWithSlot.HasRightEnvironment && !combineWithSlot.HasLeftEnvironment)
            {
                result = leftEnvironmentId <= 0 || (bool)await _ProgramsHandler.SetProgramEnvironment(EarSide.Left, programSlotViewModel.ProgramIndex, 0, true);
                if (result)
                {
                    programSlotViewModel.SetEnvironmentIDForSide(EarSide.Left, 0);
                }
            }
            else if (combineWithSlot.HasEnvironment)
            {
                // A partner with both sides leads to the wireless routine, which re-syncs every
                // paired slot, not just this one.
                result = await SyncBinauralWireless(programSlotViewModel, side, environmentId);
            }

            return result;
        }

        /// <summary>
        /// Moves program fromIndex to the end of the order 1..toIndex and keeps the others in
        /// sequence. For example, from 2 to 4 gives [1, 3, 4, 2]. A negative fromIndex, or one not
        /// below toIndex, returns false without reordering.
        /// </summary>
        private async Task<bool> JumpProgram(EarSide side, int fromIndex, int toIndex)
        {
            if (fromIndex < 0 || fromIndex >= toIndex)
            {
                return false;
            }

            var indexes = new List<int>();
            for (int i = 1; i <= toIndex; i++)
            {
                if (i != fromIndex)
                {
                    indexes.Add(i);
                }
            }

            indexes.Add(fromIndex);

            return await ReorderPrograms(side, indexes);
        }

        /// <summary>
        /// Only the first slot using the DigitalAssistant environment keeps simulated support.
        /// Every later slot loses it on each side that uses that environment. Returns whether one
        /// did.
        /// </summary>
        private async Task<bool> ValidateDAIEnvironments()
        {
            // The scan runs on a pool thread. Each support change is sent to the UI thread, and
            // changed is set before those queued updates run, so they may not have happened yet
            // when the task completes.
            return await Task.Run(() =>
            {
                int firstDAIIndex = -1;
                bool changed = false;
                for (int i = 0; i < ProgramSlotViewModels.Count; i++)
                {
                    if (ProgramSlotViewModels[i].LeftProgramSlot?.EnvironmentId == 9 ||
                        ProgramSlotViewModels[i].RightProgramSlot?.EnvironmentId == 9)
                    {
                        firstDAIIndex = i;
                        break;
                    }
                }

                if (firstDAIIndex >= 0)
                {
                    for (int i = firstDAIIndex + 1; i < ProgramSlotViewModels.Count; i++)
                    {
                        var slot = ProgramSlotViewModels[i];
                        if (slot.LeftProgramSlot?.EnvironmentId == 9)
                        {
                            changed = true;
                            InvokeUIThread(() => slot.SetSimulatedProgramSupport(EarSide.Left, false));
                        }

                        if (slot.RightProgramSlot?.EnvironmentId == 9)
                        {
                            changed = true;
                            InvokeUIThread(() => slot.SetSimulatedProgramSupport(EarSide.Right, false));
                        }
                    }
                }

                return changed;
            });
        }

        #region ContextMenu Related

        /// <summary>
        /// Closes the source program's item before relating. It uses Both for a binaural session
        /// and otherwise the active product side. Gains are awaited before MPO is related with the
        /// same side and indexes.
        /// </summary>
        private async Task AutoRelateProgram(int sourceIndex, int targetIndex)
        {
            var programDisplayItem = ProgramNavigationItem(sourceIndex);
            if (programDisplayItem != null) programDisplayItem.IsOpened = false;

            var side = _SessionHandler.IsBinaural ? EarSide.Both : _SessionHandler.GetActiveProductSide();

            await _AutoRelateHandler.AutoRelateProgramGains(side, sourceIndex, targetIndex);
            _AutoRelateHandler.AutoRelateProgramMPO(side, sourceIndex, targetIndex);
        }

        /// <summary>
        /// Adds, refreshes or removes the remove-program entry. It is shown only with at least two
        /// program items, when the slot has an environment, and when the program index is from 2 to
        /// 5.
        /// </summary>
        private void UpdateRemoveProgramMenuItem(ObservableCollection<CyveZoMenuItem> programCommands, ProgramSlotViewModel programSlotViewModel)
        {
            var removeItem = programCommands?.FirstOrDefault(item => item?.ID == RemoveProgramID) as CyveZoToolTipMenuItem;
            if (programCommands is null || (ProgramDisplayItems?.Count ?? 0) < 2 || !programSlotViewModel.HasEnvironment ||
                programSlotViewModel.ProgramIndex == 1 || programSlotViewModel.ProgramIndex > 5)
            {
                if (removeItem != null) programCommands?.Remove(removeItem);
                return;
            }

            // Item1 of the tuple gates the command and Item2 is the tooltip text. Both are taken
            // here for the tooltip.
            var toolTipInfo = CanDeleteProgramTooltip(programSlotViewModel);

            // The command's CanExecute asks for the current permission each time. Later calls
            // raise CanExecuteChanged so it is evaluated again.
            if (removeItem == null)
            {
                // The automation id is built once and shared by the command and the menu item, so
                // both report under the same id.
                var automationId = ProgramStripAutomationIds.GetProgramSlotCommandsIds(ProgramStripAutomationIds.RemoveProgramSlot, programSlotViewModel.ProgramIndex.ToString(), "");

                removeItem = new CyveZoToolTipMenuItem
                {
                    Parent = null,
                    ID = RemoveProgramID,
                    Title = GetString("9652"),
                    Command = new AnalyticsDelegateCommand(() => DeleteProgram(programSlotViewModel).Await(),
                  () => CanDeleteProgramTooltip(programSlotViewModel).Item1,
                  automationId,
                  Category.Action),
                };
                removeItem.AutomationId = automationId;
                programCommands.Add(removeItem);
            }
            else
            {
                (removeItem.Command as AnalyticsDelegateCommandBase)?.RaiseCanExecuteChanged();
            }

            removeItem.ToolTip = toolTipInfo.Item2;
            // The tooltip stays visible on the disabled item only when there is tooltip text and
            // deletion is currently not allowed.
            removeItem.ShowToolTipOnDisabled = toolTipInfo.Item2 is not null && !toolTipInfo.Item1;

        }

        /// <summary>
        /// Rebuilds the auto-relate submenu with one child for every other non-dummy program that
        /// has an environment. It drops the entry when there are fewer than two program items, when
        /// the slot has no environment, or when MinProgramsCount is below 2.
        /// </summary>
        private void UpdateAutoRelateProgramMenuItem(ObservableCollection<CyveZoMenuItem> programCommands, ProgramSlotViewModel programSlotViewModel)
        {
            var autoRelateItem = programCommands?.FirstOrDefault(item => item?.ID == AutoRelateProgramID);
            if (programCommands is null || (ProgramDisplayItems?.Count ?? 0) < 2 || programSlotViewModel?.HasEnvironment != true || MinProgramsCount() < 2)
            {
                if (autoRelateItem != null) programCommands?.Remove(autoRelateItem);
                return;
            }

            var isNew = autoRelateItem is null;
            // Existing children are cleared and rebuilt, so each refresh reflects the current set
            // of programs and their headers.
            autoRelateItem?.Children.Clear();

            foreach (var subItem in ProgramDisplayItems.Where(pd => !(pd.Data as ProgramSlotViewModel).HasDummySlots()))
            {
                if (subItem.Data is ProgramSlotViewModel slotViewModel && slotViewModel?.HasEnvironment == true &&
                    slotViewModel?.ProgramIndex > 0 && slotViewModel?.ProgramIndex != programSlotViewModel.ProgramIndex)
                {
                    // The parent item is created only when the first eligible target is found. If
                    // there is no target, no new item exists.
                    autoRelateItem ??= new CyveZoMenuItem
                    {
                        Parent = null,
                        ID = AutoRelateProgramID,
                        Title = GetString("9653"),
                        AutomationId = ProgramStripAutomationIds.GetProgramSlotCommandsIds(ProgramStripAutomationIds.AutoRelate, programSlotViewModel.ProgramIndex.ToString(), ""),
                    };

                    var id = ProgramStripAutomationIds.GetProgramSlotCommandsIds(ProgramStripAutomationIds.AutoRelate, programSlotViewModel.ProgramIndex.ToString(), subItem.Header.ToString());

                    autoRelateItem.Children.Add(new CyveZoMenuItem
                    {
                        Parent = autoRelateItem,
                        Title = subItem.Header,
                        AutomationId = id,
                        Command = new AnalyticsDelegateCommand(() => AutoRelateProgram(programSlotViewModel.ProgramIndex, slotViewModel.ProgramIndex).Await(),
                   () => CanModify && !IsOneSideConnectedOneSideSimulated, id, Category.Action),
                    });
                }
            }

            // A new parent is added only if it got children. An existing parent that ended up
            // empty is removed.
            if (autoRelateItem?.Children?.Count > 0)
            {
                if (isNew) programCommands.Add(autoRelateItem);
            }
            else
            {
                if (!isNew) programCommands.Remove(autoRelateItem);
            }
        }

        private void UpdateProgramSlotMenuItemsWithRemoveProgram(ProgramSlotViewModel programSlotViewModel)
        {
            var programCommands = UpdateProgramCommands(programSlotViewModel);
            UpdateRemoveProgramMenuItem(programCommands, programSlotViewModel);
        }

        private void UpdateProgramSlotMenuItemsWithAutoRelateProgram(ProgramSlotViewModel programSlotViewModel)
        {
            var programCommands = UpdateProgramCommands(programSlotViewModel);
            // Auto-relate is built only for program indexes below 8. Index 8 is what
            // IsDummyProgramSlot treats as a dummy slot.
            if (programSlotViewModel.ProgramIndex < 8)
                UpdateAutoRelateProgramMenuItem(programCommands, programSlotViewModel);
        }

        /// <summary>
        /// Returns the menu collection in the program item's toolbar-menu sub-item and creates both
        /// on first use. It returns null when the slot is null, when it has no program item, or
        /// when it has no environment. In the last case, an existing toolbar sub-item is also
        /// removed.
        /// </summary>
        private ObservableCollection<CyveZoMenuItem> UpdateProgramCommands(ProgramSlotViewModel programSlotViewModel)
        {
            if (programSlotViewModel is null) return null;

            var programSlotDisplayItem = ProgramNavigationItem(programSlotViewModel);
            if (programSlotDisplayItem is null) return null;

            var programCommands = programSlotDisplayItem.SubNavigationItems?.FirstOrDefault(item => item.DataType == NavigationDataType.CyveZoToolBarMenu);

            if (!programSlotViewModel.HasEnvironment)
            {
                if (programCommands != null)
                {
                    programSlotDisplayItem.SubNavigationItems.Remove(programCommands);
                }

                return null;
            }

            if (programCommands is null)
            {
                programCommands = new NavigationItem(int.MinValue)
                {
                    Header = null,
                    DataType = NavigationDataType.CyveZoToolBarMenu,
                };
                programCommands.AutomationID = ProgramStripAutomationIds.GetProgramSlotCommandsIds(ProgramStripAutomationIds.ProgramCommands, programSlotViewModel.ProgramIndex.ToString(), "");
                // The toolbar sub-item is appended after the existing sub-items, which keeps it
                // behind the environment entries that UpdateEnvironments inserts from position 0.
                programSlotDisplayItem.SubNavigationItems.Add(programCommands);
            }

            var cyveZoMenu = programCommands.Data as ObservableCollection<CyveZoMenuItem>;
            if (cyveZoMenu == null)
            {
                cyveZoMenu = new ObservableCollection<CyveZoMenuItem>();
                programCommands.Data = cyveZoMenu;
                programCommands.AutomationID = ProgramStripAutomationIds.GetProgramSlotCommandsIds(ProgramStripAutomationIds.ProgramCommands, programSlotViewModel.ProgramIndex.ToString(), "");
            }

            return cyveZoMenu;
        }

        #endregion

        #region FeatureBased


        /// <summary>
        /// TSG counts as disabled on a side that is the CROS/BiCROS transmitter, whatever the
        /// feature value says.
        /// </summary>
        private bool IsTsgEnabled(int programIndex, EarSide side)
        {
            return !IsCrosFitForSide(side) && _Features.IsTsgEnabled(side, programIndex);
        }

        private bool IsCrosFitForSide(EarSide side)
        {
            return _CrosHandler.CrosBiCrosEnabled() && _CrosHandler.TxSide == side;
        }

        private bool IsTsgMicEnabled(int programIndex, EarSide side)
        {
            object tsgMicEnabled;
            // Newer devices store a remote-control mute flag, so its negation gives mic-enabled.
            // Older ones store mic-enabled directly. A missing value on either path gives false.
            if (_SessionHandler.SupportsDooku1OrNewer)
            {
                tsgMicEnabled = _Features.GetProgramFeatureValue(side, programIndex, "TSG.TSGRemoteControlMute");
                if (tsgMicEnabled != null) tsgMicEnabled = !(bool)tsgMicEnabled;
            }
            else
            {
                tsgMicEnabled = _Features.GetProgramFeatureValue(side, programIndex, "TSG.MicEnabled");
            }

            if (tsgMicEnabled == null) return false;
            return (bool)tsgMicEnabled;
        }

        #endregion

        /// <summary>
        /// A language change rebuilds the program display items so their headers are read again in
        /// the new language.
        /// </summary>
        private void StringServiceManagerAfterLanguageChange(object sender, EventArgs e)
        {
            UpdateProgramDisplayItems();
        }

        private bool IsDummyProgramSlot(ProgramSlotViewModel programSlotViewModel)
        {
            return programSlotViewModel?.ProgramIndex == 8;
        }

        /// <summary>
        /// The chosen environment of a dummy program's side: on its dummy slot and on the slot's view model.
        /// </summary>
        private void SetDummyEnvironment(ProgramSlotViewModel slotViewModel, EarSide side, short environmentId)
        {
            // Only a side whose slot is a DummyProgramSlot gets its own EnvironmentId written. The
            // view model is updated for the side either way.
            if ((side == EarSide.Left ? slotViewModel.LeftProgramSlot : slotViewModel.RightProgramSlot) is DummyProgramSlot dummySlot)
            {
                dummySlot.EnvironmentId = environmentId;
            }

            slotViewModel.SetEnvironmentIDForSide(side, environmentId);
        }

        /// <summary>
        /// Runs the action inline when there is no application dispatcher or when already on the UI
        /// thread. Otherwise it is queued with BeginInvoke and this call returns without waiting
        /// for it.
        /// </summary>
        private static void InvokeUIThread(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        #endregion
    }
}
