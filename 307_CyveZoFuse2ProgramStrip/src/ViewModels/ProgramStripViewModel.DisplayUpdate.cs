/*
 * Keeps the program strip's slot view models and navigation items matched to the active product on
 * each ear, and applies an environment chosen for a program slot. A refresh request goes through
 * UpdateProgramDisplayItems, which schedules an update. DoUpdate then runs
 * DoUpdateProgramDisplayItems, which either hands off to InitializePrograms when slot counts or
 * environments no longer match the products, or renumbers the slots and rewrites each display
 * item's header, tooltip, selection, enablement and automation id. SetEnvironment writes a new
 * environment through the programs handler, syncs binaural sides, adjusts the AfxdfsInitFree
 * feature and CROS features, and then schedules the same refresh. The partial class shares
 * ProgramSlotViewModels, ProgramDisplayItems, the session and programs handlers and the
 * current-program fields with its other parts.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces.Events;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.ProgramStrip;

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    /// <summary>
    /// Handles the Program Strip
    /// </summary>
    public partial class ProgramStripViewModel: BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {
        /// <summary>
        /// True when any of the six button or volume events on this side has a program change
        /// configured, or when a non-multi-button push-button device has its button enabled.
        /// </summary>
        private bool HasProgramChangeConfigured(EarSide side)
        {
            // The || chain short-circuits, so checking stops at the first configured event, and
            // the push-button check runs only when none of the six events matched.
            return HasProgramChangeConfigured(side, "Os.ButtonShortEvent") ||
                   HasProgramChangeConfigured(side, "Os.ButtonLongEvent") ||
                   HasProgramChangeConfigured(side, "Os.VolumeUpShortEvent") ||
                   HasProgramChangeConfigured(side, "Os.VolumeUpLongEvent") ||
                   HasProgramChangeConfigured(side, "Os.VolumeDownShortEvent") ||
                   HasProgramChangeConfigured(side, "Os.VolumeDownLongEvent") ||
                   HasPushButtonEnabledForNonMultiButtonDevice(side);
        }

        /// <summary>
        /// Find a device with pushbutton enabled. Condition will return TRUE.
        /// 1) Live1 device with pushbutton enabled
        /// 2) OCE device with pushbutton enabled but no program change action is configured.
        /// </summary>
        private bool HasPushButtonEnabledForNonMultiButtonDevice(EarSide side)
        {
            // A product that is not an ActiveProduct becomes null here, and so does a missing
            // product, so both cases give false, as does a product without a ProductStore.
            var activeProduct = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct?.ProductStore == null) return false;

            var rslt = false;
            // PBEnabled is used only when the product has the PushButton option and its store
            // reports neither multi-button flag; in every other case the result stays false.
            if (activeProduct.HasDeviceOption(DeviceOptions.PushButton) && !activeProduct.ProductStore.IsVCPBAsMultiButtonDevice && !activeProduct.ProductStore.IsMultiButtonDevice)
            {
                rslt = activeProduct.PBEnabled;
            }

            return rslt;
        }

        /// <summary>
        /// Unlike HasPushButtonEnabledForNonMultiButtonDevice, this check does not exclude
        /// multi-button devices; it reads the option through ProductStore and returns false when
        /// there is no ActiveProduct or no store.
        /// </summary>
        private bool HasPushButtonAndEnabled(EarSide side)
        {
            if (_SessionHandler.GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                if (activeProduct.ProductStore?.HasDeviceOption(DeviceOptions.PushButton) == true)
                {
                    return activeProduct.PBEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the MSG Curve is visible at Program 1.
        /// </summary>
        /// <param name="side">The fitting side.</param>
        private bool HideAutoDFSBasedOnMSG(EarSide side)
        {
            // A binaural side value, or a missing or non-ActiveProduct product, gives false before
            // any program is looked at.
            var activeProduct = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
            if (!side.IsMonaural() || activeProduct == null)
            {
                return false;
            }

            // Program 1 is always the one checked, whatever program is current; a missing program
            // 1, or one that is not a Program, gives false.
            var currentProgram = activeProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == 1) as Program;
            return currentProgram?.ShowMSGCurve ?? false;
        }

        /// <summary>
        /// Counts the programs on the given side whose index is within that side's MaxProgramCount.
        /// Programs indexed above the limit are left out, so with a maximum of 4 and available
        /// indices 1, 2 and 6 the count is 2.
        /// </summary>
        private int AvailableProgramsCount(EarSide side)
        {
            var count = 0;
            // The product chosen for counting is the one on the requested side: Right reads
            // RightActiveProduct and any other value reads LeftActiveProduct.
            var oppositeProduct = side == EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;

            if (oppositeProduct != null)
            {
                // A missing product or store, or a maximum of zero, leaves the count at 0.
                var maxProgramsCount = _SessionHandler.GetActiveProduct(side)?.ProductStore?.MaxProgramCount ?? 0;
                if (maxProgramsCount > 0)
                {
                    count = oppositeProduct is ActiveProduct activeProduct ? activeProduct.AvailablePrograms?.Where(p => p.ProgramIndex <= maxProgramsCount)?.Count() ?? 0 : 0;
                }
            }

            return count;
        }

        /// <summary>
        /// Decides whether the whole strip must be rebuilt instead of just refreshed. As a side
        /// effect it refreshes CanModify and, when no rebuild is needed yet, copies environment ids
        /// and description string ids from the products into the matching slot view models.
        /// </summary>
        private bool ShouldInitializePrograms()
        {
            CanModify = _SessionHandler.CanModifySession;

            var leftAvailablePrograms = AvailableProgramsCount(EarSide.Left);
            var rightAvailablePrograms = AvailableProgramsCount(EarSide.Right);

            var leftItemsCount = 0;
            var rightItemsCount = 0;

            // Counts the program slots that already show an environment on each side, to compare
            // them with the product counts.
            ProgramSlotViewModels.ForEach(p =>
            {
                if (p.IsProgram)
                {
                    if (p.HasLeftEnvironment) { leftItemsCount++; }
                    if (p.HasRightEnvironment) { rightItemsCount++; }
                }
            });

            // A mismatch on either side forces a rebuild. For example, 3 programs available on the
            // left but only 2 left slots with an environment gives true.
            var shouldInitialize = ((leftAvailablePrograms != leftItemsCount) || (rightAvailablePrograms != rightItemsCount));

            if (!shouldInitialize)
            {
                // The left side's current UI program is preferred; the right side's is used only
                // when the left has none. An index of 0 means neither side has a current program,
                // and that also forces a rebuild.
                var currentProgramIndex = _ProgramsHandler.GetCurrentUIProgram(EarSide.Left)?.ProgramIndex ??
                                          _ProgramsHandler.GetCurrentUIProgram(EarSide.Right)?.ProgramIndex ?? 0;

                if (currentProgramIndex > 0)
                {
                    var currentProgramSlotViewModel = ProgramSlotViewModels.FirstOrDefault(p => p.ProgramIndex == currentProgramIndex);
                    // A rebuild is also needed when the slot for the current program is missing or
                    // has no environment.
                    shouldInitialize = !(currentProgramSlotViewModel?.HasEnvironment ?? false);
                }
                else
                {
                    shouldInitialize = true;
                }
            }

            if (!shouldInitialize)
            {
                // This variable is shared by the loop lambdas and the LastOrDefault checks below,
                // and each of them overwrites it.
                ProgramSlotViewModel programSlotViewModel;

                //check if the programs count is changed
                if (leftAvailablePrograms > 0)
                {
                    // Pushes each left program's environment id, and the description id of the
                    // matching supported environment, into the slot with the same program index;
                    // slots without a match are left unchanged.
                    _SessionHandler?.LeftActiveProduct?.AllPrograms?.ForEach(p =>
                    {
                        if (p != null)
                        {
                            programSlotViewModel = ProgramSlotViewModels.FirstOrDefault(s => s?.ProgramIndex == p.ProgramIndex);

                            if (programSlotViewModel != null)
                            {
                                programSlotViewModel.LeftEnvironmentId = p.EnvironmentId;

                                var environment = _SessionHandler.LeftActiveProduct.SupportedEnvironments.FirstOrDefault(ev => ev?.EnvironmentID == p.EnvironmentId);
                                if (environment != null && programSlotViewModel.LeftProgramSlot != null)
                                {
                                    programSlotViewModel.LeftProgramSlot.EnvironmentDescriptionStringId = environment.DescriptionId;
                                }
                            }
                        }
                    });

                    // Finds the last program slot whose left environment id is 9. If its index is
                    // below the available count, a rebuild is needed. For example, a slot at index
                    // 2 with 3 programs available gives true. When no slot matches, the available
                    // count itself is compared, which gives false.
                    programSlotViewModel = ProgramSlotViewModels.LastOrDefault(s => IsProgramOrAutoPhone(s) && s?.LeftEnvironmentId == 9);
                    shouldInitialize = (programSlotViewModel?.ProgramIndex ?? leftAvailablePrograms) < leftAvailablePrograms;
                }

                if (rightAvailablePrograms > 0)
                {
                    // The right side's environments are copied even when the left check has
                    // already asked for a rebuild.
                    _SessionHandler?.RightActiveProduct?.AllPrograms?.ForEach(p =>
                    {
                        if (p != null)
                        {
                            programSlotViewModel = ProgramSlotViewModels.FirstOrDefault(s => s?.ProgramIndex == p.ProgramIndex);

                            if (programSlotViewModel != null)
                            {
                                programSlotViewModel.RightEnvironmentId = p.EnvironmentId;

                                var environment = _SessionHandler.RightActiveProduct.SupportedEnvironments.FirstOrDefault(ev => ev?.EnvironmentID == p.EnvironmentId);
                                if (environment != null && programSlotViewModel.RightProgramSlot != null)
                                {
                                    programSlotViewModel.RightProgramSlot.EnvironmentDescriptionStringId = environment.DescriptionId;
                                }
                            }
                        }
                    });

                    // The right side's id-9 check runs only when the left side has not already
                    // decided on a rebuild.
                    if (!shouldInitialize)
                    {
                        programSlotViewModel = ProgramSlotViewModels.LastOrDefault(s => IsProgramOrAutoPhone(s) && s?.RightEnvironmentId == 9);
                        shouldInitialize = (programSlotViewModel?.ProgramIndex ?? rightAvailablePrograms) < rightAvailablePrograms;
                    }
                }
            }

            return shouldInitialize;
        }

        private static bool IsProgramOrAutoPhone(ProgramSlotViewModel programSlot)
        {
            // Because == binds tighter than ??, the index comparison is reached only when the
            // IsProgram lookup yields no value, which is the case for a null slot.
            return programSlot?.IsProgram ?? (programSlot?.ProgramIndex ?? 0) == 5;
        }

        /// <summary>
        /// Only sides that have an environment get their TSG and TSG-mic flags set; the flags of an
        /// empty side are not touched.
        /// </summary>
        private void UpdateTsgStatus(ProgramSlotViewModel programSlotViewModel)
        {
            var programIndex = programSlotViewModel.ProgramIndex;
            if (programSlotViewModel.HasLeftEnvironment)
            {
                programSlotViewModel.SetTsg(EarSide.Left, IsTsgEnabled(programIndex, EarSide.Left), IsTsgMicEnabled(programIndex, EarSide.Left));
            }

            if (programSlotViewModel.HasRightEnvironment)
            {
                programSlotViewModel.SetTsg(EarSide.Right, IsTsgEnabled(programIndex, EarSide.Right), IsTsgMicEnabled(programIndex, EarSide.Right));
            }
        }

        /// <summary>
        /// Schedules an update of the program display items.
        /// </summary>
        internal void UpdateProgramDisplayItems()
        {
            // Level 1 and the method name are passed to ScheduleUpdate; the actual work happens
            // later in DoUpdate.
            ScheduleUpdate(1u, nameof(UpdateProgramDisplayItems));
        }

        /// <summary>
        ///  DoUpdateProgramDisplayItems to be executed independantly, immediately (isIndependant = true) or as a part of a group.
        /// </summary>
        /// <param name="isIndependant">
        /// Call in any situation except when to be executed within a group.
        /// Currently DoUpdateProgramDisplayItems() is executed once at a time (not part of a group).
        /// It has been modified as a parameter in case in the future there arises a need to execute it within a group.       
        /// </param>
        /// <summary>
        /// Runs the scheduled updates: each batch rebuilds the program display items.
        /// </summary>
        protected override async Task<bool> DoUpdate(uint level)
        {
            // The level argument is ignored, and the result is always true once the display update
            // finishes.
            await DoUpdateProgramDisplayItems();
            return true;
        }

        /// <summary>
        /// The method runs synchronously and always returns a completed task.
        /// </summary>
        private Task DoUpdateProgramDisplayItems(bool isIndependant = true)
        {
            // Raised first, so bindings on this property refresh even when the method leaves early
            // to rebuild the strip.
            RaisePropertyChanged(nameof(IsOneSideConnectedOneSideSimulated));

            if (ShouldInitializePrograms())
            {
                //This function will call UpdateProgramDisplayItems again.
                InitializePrograms();
                return Task.CompletedTask;
            }

            // Adds a display item for a dummy slot before the renumbering below, so that the loops
            // over ProgramSlotViewModels also include it.
            AddDummyProgramSlot();

            // Renumbers the leading run of program slots as 1, 2, 3 and so on, stopping at the
            // first null or non-program slot. For slots [program, program, other, program] only
            // the first two get indices 1 and 2.
            for (int i = 0; i < ProgramSlotViewModels.Count;)
            {
                var programSlotViewModel = ProgramSlotViewModels[i];
                if (programSlotViewModel?.IsProgram != true)
                {
                    break;
                }
                programSlotViewModel.ProgramIndex = ++i;
            }

            // Index 8 is used while the dummy program is active. Otherwise the left side's current
            // UI program is used, then the right side's, and 1 when neither exists.
            var activeProgramIndex = _SessionHandler.IsDummyProgramActive ? 8 : (_ProgramsHandler.GetCurrentUIProgram(EarSide.Left)?.ProgramIndex ?? _ProgramsHandler.GetCurrentUIProgram(EarSide.Right)?.ProgramIndex ?? 1);

            // Once one program slot without an environment has been met, every later empty slot is
            // disabled. For example, with environments on slots 1 and 2 and none on 3 and 4, slot
            // 3 stays enabled as the place to add a program and slot 4 is disabled; neither of
            // them can be selected.
            bool selectable = true;
            var isTsgEditingRestricted = _SessionHandler.IsTsgEditingRestricted();

            foreach (var programSlotViewModel in ProgramSlotViewModels.Where(x => x.IsProgram))
            {
                UpdateTsgStatus(programSlotViewModel);
                var programDisplayItem = ProgramNavigationItem(programSlotViewModel);
                if (programDisplayItem != null)
                {
                    programDisplayItem.IsSelectable = programSlotViewModel.HasEnvironment;
                    programDisplayItem.IsEnabled = programSlotViewModel.HasEnvironment || selectable;

                    if (!programSlotViewModel.HasEnvironment)
                    {
                        selectable = false;
                    }

                    programDisplayItem.IsSelected = programSlotViewModel.ProgramIndex == activeProgramIndex;
                    programDisplayItem.Header = programSlotViewModel.DisplayName;

                    // A TSG warning is shown only when the session restricts TSG editing and at
                    // least one side of the slot has TSG.
                    var isTsgActive = isTsgEditingRestricted && (programSlotViewModel.IsLeftTsg || programSlotViewModel.IsRightTsg);

                    if (isTsgActive)
                    {
                        // The restriction text is joined through GetString with a separator line
                        // and the slot's own description, so the tooltip still names the program.
                        programDisplayItem.ToolTip = GetString("Cannot change program because TSG is active in this program. Please change this program\u00A0in an office visit with the patient present.", Environment.NewLine,
                                                     "   ~~~~~~~~~~~", Environment.NewLine,
                                                     programSlotViewModel.Description);
                    }
                    else
                    {
                        programDisplayItem.ToolTip = programSlotViewModel.Description;
                    }

                    if (programSlotViewModel.HasEnvironment)
                    {
                        programDisplayItem.AutomationID = ProgramStripAutomationIds.ProgramSlotsAutomationIds(programSlotViewModel.ProgramIndex.ToString());
                    }
                    else
                    {
                        // An empty program slot gets the add-program automation id instead of an
                        // id built from its index.
                        programDisplayItem.AutomationID = ProgramStripAutomationIds.AddProgramAction;
                    }

                    UpdateEnvironments(programDisplayItem, programSlotViewModel, isTsgActive);
                }

                // The remove-program menu is updated for every program slot, including slots that
                // have no display item.
                UpdateProgramSlotMenuItemsWithRemoveProgram(programSlotViewModel);
            }

            // Non-program slots show TSG and description details only when they have an
            // environment; isTsgActive stays false otherwise.
            foreach (var programSlotViewModel in ProgramSlotViewModels.Where(x => !x.IsProgram))
            {
                var isTsgActive = false;
                var programDisplayItem = ProgramNavigationItem(programSlotViewModel);
                if (programDisplayItem != null)
                {
                    if (programSlotViewModel.HasEnvironment)
                    {
                        UpdateTsgStatus(programSlotViewModel);

                        programDisplayItem.Header = programSlotViewModel.DisplayName;

                        isTsgActive = isTsgEditingRestricted && (programSlotViewModel.IsLeftTsg || programSlotViewModel.IsRightTsg);

                        if (isTsgActive)
                        {
                            programDisplayItem.ToolTip = GetString("Cannot change program because TSG is active in this program. Please change this program\u00A0in an office visit with the patient present.", Environment.NewLine,
                                                         "   ~~~~~~~~~~~", Environment.NewLine,
                                                         programSlotViewModel.Description);
                        }
                        else
                        {
                            programDisplayItem.ToolTip = programSlotViewModel.Description;
                        }

                        programDisplayItem.AutomationID = ProgramStripAutomationIds.ProgramSlotsAutomationIds(programSlotViewModel.ProgramIndex.ToString());
                    }
                    else if (programSlotViewModel.ProgramIndex == 5)
                    {
                        // Index 5 without an environment gets an empty header, tooltip string id
                        // 6968 and the add-phone automation id. Other empty non-program slots keep
                        // the header and tooltip they already had.
                        programDisplayItem.Header = new ObjectName(-1, string.Empty);
                        programDisplayItem.ToolTip = GetString("6968");
                        programDisplayItem.AutomationID = ProgramStripAutomationIds.AddPhoneNowAction;
                    }

                    programDisplayItem.IsSelectable = programSlotViewModel.HasEnvironment;
                    programDisplayItem.IsSelected = programSlotViewModel.ProgramIndex == activeProgramIndex;

                    UpdateEnvironments(programDisplayItem, programSlotViewModel, isTsgActive);
                }

                UpdateProgramSlotMenuItemsWithRemoveProgram(programSlotViewModel);
            }


            // Runs after both loops so that every slot, program or not, has its final state before
            // the auto-relate menu entries are rebuilt.
            foreach (var programSlotViewModel in ProgramSlotViewModels)
            {
                UpdateProgramSlotMenuItemsWithAutoRelateProgram(programSlotViewModel);
            }

            // The changed flag is only ever set here, never cleared, so it stays raised until
            // other code resets it.
            if (activeProgramIndex != _CurrentProgramIndex)
            {
                _IsCurrentProgramChanged = true;
                _CurrentProgramIndex = activeProgramIndex;
            }

            // The item is looked up by the active index and forced into the selected state, even
            // when no slot's index matched that index in the loops above.
            CurrentNavigationItem = ProgramNavigationItem(activeProgramIndex);
            if (!CurrentNavigationItem.IsSelected)
            {
                CurrentNavigationItem.IsSelected = true;
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Add other sides program selection slot if one missing
        /// Do not add auto phone on opposite slot here
        /// </summary>
        private void AddDummyProgramSlot()
        {
            // Reads ProgramSlotViewModels[0] below, so the list must hold at least one slot
            // whenever CanAddDummyProgramSlot allows the add.
            if(!CanAddDummyProgramSlot())
            {
                return;
            }

            CreateDummyProgramSlotViewModel(ProgramSlotViewModels[0].LeftProgramSlot, ProgramSlotViewModels[0].RightProgramSlot);

            // Only the first slot that reports dummy slots gets a new display item, and that item
            // is appended to the end of ProgramDisplayItems.
            var programSlot = ProgramSlotViewModels.FirstOrDefault(ps => ps.HasDummySlots());

            if (programSlot != null)
            {
                var programDisplayItem = CreateProgramDisplayItem(programSlot);

                // An empty slot at index 5 gets string id 6968 as its tooltip; any other slot
                // keeps the tooltip set when the item was created.
                if (!programSlot.HasEnvironment && programSlot.ProgramIndex == 5)
                {
                    programDisplayItem.ToolTip = GetString("6968");
                }

                programDisplayItem.IsSelectable = programSlot.HasEnvironment;
                AddEnvironmentsForProgramDisplayItem(programDisplayItem, programSlot);

                ProgramDisplayItems.Add(programDisplayItem);

                UpdateProgramSlotMenuItemsWithRemoveProgram(programSlot);
                // Environment selection is set up only while the slot still reports dummy slots
                // after the remove-program menu update.
                if (programSlot.HasDummySlots())
                {
                    SetupEnvironmentsSelection(programDisplayItem, programSlot);
                }
            }
        }


        /// <summary>
        /// Validate if the programs can not be changed and notify the user if so
        /// </summary>
        private void ValidateProgramChangeConfigured()
        {
            // if there is at least one program with environment
            var leftMaxProgramIndex = ProgramSlotViewModels.LastOrDefault(p => p.IsProgram && p.HasLeftEnvironment)?.ProgramIndex ?? 0;
            // Only a strip whose highest program with an environment on either side is 1 is
            // checked; with 0 or 2 and more programs nothing is published.
            var rightMaxProgramIndex = ProgramSlotViewModels.LastOrDefault(p => p.IsProgram && p.HasRightEnvironment)?.ProgramIndex ?? 0;
            var maxProgramIndex = Math.Max(leftMaxProgramIndex, rightMaxProgramIndex);

            var isConfigured = false;

            if (maxProgramIndex == 1)
            {
                // hasProductRight holds the left side's result and hasProductLeft holds the right
                // side's result, and each side is queried only when it has a program.
                var hasProductRight = leftMaxProgramIndex > 0 ? HasProgramChangeConfigured(EarSide.Left) : false;
                var hasProductLeft = rightMaxProgramIndex > 0 ? HasProgramChangeConfigured(EarSide.Right) : false;

                if (_SessionHandler.IsBinaural)
                {
                    if (_SessionHandler.IsEarToEarAvailable && _SessionHandler.IsEarToEarEnabled)
                    {
                        // With ear-to-ear available and enabled, the user is notified only when
                        // neither side has a program change configured. Without it, a single side
                        // lacking one is enough. For example, a left event configured but nothing
                        // on the right makes !hasProductLeft true.
                        isConfigured = !hasProductLeft && !hasProductRight;
                    }
                    else
                    {
                        isConfigured = !hasProductLeft || !hasProductRight;
                    }
                }
                else
                {
                    // On one ear, the side that has programs decides: the left result when the
                    // left has a program, the right result otherwise.
                    isConfigured = leftMaxProgramIndex > 0 ? !hasProductRight : !hasProductLeft;
                }

                if (!isConfigured)
                {
                    // When the event check did not flag anything, a product on a present side
                    // without an enabled push button still triggers the notice; with both products
                    // present, one such side is enough.
                    if (_SessionHandler.GetActiveProduct(EarSide.Right) != null && _SessionHandler.GetActiveProduct(EarSide.Left) != null)
                    {
                        isConfigured = !HasPushButtonAndEnabled(EarSide.Right) || !HasPushButtonAndEnabled(EarSide.Left);
                    }
                    else if (_SessionHandler.GetActiveProduct(EarSide.Left) != null)
                    {
                        isConfigured = !HasPushButtonAndEnabled(EarSide.Left);
                    }
                    else if (_SessionHandler.GetActiveProduct(EarSide.Right) != null)
                    {
                        isConfigured = !HasPushButtonAndEnabled(EarSide.Right);
                    }
                }
            }

            if (isConfigured)
            {
                // Publishes string id 9882 as a fitting notification; nothing is published when
                // isConfigured is false.
                EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Publish("9882");
            }
        }


        /// <summary>
        /// SetEnvironment
        /// </summary>
        /// <param name="programSlotViewModel">The programSlotViewModel</param>
        /// <param name="side">The side</param>
        /// <param name="environmentId">The environmentId</param>
        private async Task<bool> SetEnvironment(ProgramSlotViewModel programSlotViewModel, EarSide side, short environmentId)
        {
            // The undo/redo history is cleared before anything changes, so earlier steps cannot be
            // undone across an environment change.
            _UndoRedoService?.Clear();

            var unsubscribeFromEvents = false;

            // Events are muted only while an update level is pending, and the flag records this so
            // that every return path can resubscribe.
            if (_UpdateLevel > 0)
            {
                UnsubscribeFromEvents();
                unsubscribeFromEvents = true;
            }

            // The program-change check runs only when an empty slot receives a real environment,
            // which means a program is being added.
            if(!programSlotViewModel.HasEnvironment && environmentId > 0)
            {
                ValidateProgramChangeConfigured();
            }

            var programItem = ProgramNavigationItem(programSlotViewModel);
            if(programItem != null)
            {
                // Closes the slot's menu on the strip before the change is applied.
                programItem.IsChecked = false;
                programItem.IsOpened = false;                
            }

            var ret = true;

            if (_SessionHandler.IsBinaural)
            {
                // Wireless binaural sessions sync through the wireless path unless the slot has
                // dummy slots; those slots, and non-wireless sessions, use the non-wireless path.
                if (IsWireless && !programSlotViewModel.HasDummySlots())
                {
                    ret = await SyncBinauralWireless(programSlotViewModel, side, environmentId);
                }
                else
                {
                    // An invalid non-wireless slot returns true without applying anything, after
                    // resubscribing events if they were muted.
                    if (!await ValidNonWirelessSlot(programSlotViewModel))
                    {
                        if (unsubscribeFromEvents)
                        {
                            SubscribeToEvents();
                        }
                        return ret;
                    }

                    ret = await SyncBinauralNonWireless(programSlotViewModel, side, environmentId);
                }
            }

            // The ear-to-ear volume sync state is read before the change and written back near the
            // end, after the environment and features have been set.
            var volumeSyncValue = _EarToEarHandler.IsFeatureSynced("E2E.IsMSVCEnabled");
            var selectedProgramIndex = programSlotViewModel.ProgramIndex;
            // AfxdfsInitFree is read from program 1 of each side in the request before the
            // environment is set; a side outside the request gets null and is skipped below.
            var fObjRight = side.ContainsSide(EarSide.Right) ? _Features.GetProgramFeatureValue(EarSide.Right, 1, "AfxdfsInitFree") : null;
            var fObjLeft = side.ContainsSide(EarSide.Left) ? _Features.GetProgramFeatureValue(EarSide.Left, 1, "AfxdfsInitFree") : null;

            // The environment counts as set when this call succeeds, whatever the binaural sync
            // gave (the non-wireless sync gives false for programs 1 and 2).
            ret = await _ProgramsHandler.SetProgramEnvironment(side, selectedProgramIndex, environmentId);

            // A false value on program 1 is copied to every program on that side. True or false,
            // the selected program then has the feature disabled on sessions where
            // SetInitFreeForMaRIE applies. A non-bool or null value skips both steps.
            if (fObjRight is bool fValueRight)
            {
                if (!fValueRight)
                {
                    await _Features.SetFeatureOnAllPrograms(EarSide.Right, "AfxdfsInitFree", fValueRight);
                }
                SetInitFreeForMaRIE(EarSide.Right, programSlotViewModel.ProgramIndex);
            }

            if (fObjLeft is bool fValueLeft)
            {
                if (!fValueLeft)
                {
                    await _Features.SetFeatureOnAllPrograms(EarSide.Left, "AfxdfsInitFree", fValueLeft);
                }
                SetInitFreeForMaRIE(EarSide.Left, programSlotViewModel.ProgramIndex);
            }

            if (ret)
            {
                //Update program strip only when new environment is set successfully
                programSlotViewModel.SetEnvironmentIDForSide(side, environmentId);

                // Validate if by changing the program the DAI model has changed.
                var isChanged = await ValidateDAIEnvironments();
                // When the DAI check reports a change, the program made active is the one before
                // the edited slot, unless the environment is 9. For example, setting an
                // environment on program 3 then activates program 2.
                if (isChanged && environmentId != 9)
                {
                    selectedProgramIndex--;
                }

                // In binaural sessions both sides are activated together, whatever side was
                // edited.
                if (_SessionHandler.IsBinaural)
                {
                    side = EarSide.Both;
                }

                await _ProgramsHandler.SetActiveProgramIndexAsync(side, selectedProgramIndex);

                if (_SatisfyHandler.IsSatisfyEnabled(side))
                {
                    _SatisfyHandler.RefreshAllCurrentGains(side, false);
                }
            }
            else
            {
                _Logger.Log($"Failed to set environment={environmentId}' for {side} at programIndex={programSlotViewModel.ProgramIndex}", Category.Error);
            }

            #region CROS Specific
            // In CROS fittings, features are processed for a binaural request on Right and then
            // Left, or for a single side when that side is the transmitter.
            if(_SessionHandler.FittingType == FittingTypes.CROS)
            {
                if(side.IsBinaural() || _CrosHandler.IsTxSide(side))
                {
                    if(side.IsBinaural())
                    {
                        await ProcessNewProgramFeaturesForCros(EarSide.Right, programSlotViewModel.ProgramIndex);
                        await ProcessNewProgramFeaturesForCros(EarSide.Left, programSlotViewModel.ProgramIndex);
                    }
                    else
                    {
                        await ProcessNewProgramFeaturesForCros(side, programSlotViewModel.ProgramIndex);
                    }
                }
            }
            #endregion

            // Schedules a strip refresh instead of redrawing at once, so the new environment shows
            // once the scheduled update runs.
            UpdateProgramDisplayItems();

            await _EarToEarHandler.SetVolume(volumeSyncValue);

            // Resubscribes when events were muted above, or when an update level is pending now,
            // even if this call did not mute them.
            if ((_UpdateLevel > 0) || unsubscribeFromEvents)
            {
                SubscribeToEvents();
            }

            await _SessionHandler.SynchronizeWithDevice();

            // The value returned is the result of SetProgramEnvironment, not of the binaural sync.
            return ret;
        }

        private async Task ProcessNewProgramFeaturesForCros(EarSide side, int programIndex)
        {
            // Only single-side values are handled; SetEnvironment splits a binaural request into
            // its two sides before calling.
            if (side.IsMonaural())
            {
                var activeProduct = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
                var currentProgram = activeProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;

                if (currentProgram != null)
                {
                    // The CROS handler is called with the program's index, and nothing is done
                    // when no program has that index.
                    await _CrosHandler.ProcessNewProgramFeaturesForCros(currentProgram.ProgramIndex);
                }
            }
        }


        private void SetInitFreeForMaRIE(EarSide side, int programIndex)
        {
            // Nothing changes unless the session uses the MaRIE features and restrictions.
            if (!_SessionHandler.UseMaRIEFeaturesAndRestrictions())
            {
                return;
            }

            var activeProduct = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct != null)
            {
                var currentProgram = activeProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
                // Only the AfxdfsInitFree feature of the program with the given index is changed;
                // a missing product, program or feature leaves everything as it is.
                var feature = currentProgram?.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");
                if(feature != null)
                {
                    // The feature is switched off in both the model and the UI, and it is also
                    // hidden when the program shows the MSG curve.
                    feature.Enabled = false;
                    feature.UIEnabled = false;

                    if (currentProgram.ShowMSGCurve)
                    {
                        feature.IsVisible = false;
                    }
                }
            }
        }
    }
}
