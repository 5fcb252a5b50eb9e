/*
 * Turns the program slots reported for each ear into one ProgramSlotViewModel per program index,
 * then flattens those view models into the NavigationItem list that the program strip binds to.
 * BuildProgramSlotsDisplayViewModels fills ProgramSlotViewModels, reorders the phone slots and may
 * append a dummy slot; BuildProgramDisplayItems then clears ProgramDisplayItems and rebuilds it
 * from that collection, so it has to run after the slot view models are current. Each program item
 * gets environment sub-items whose left/right availability comes from a chain of special cases:
 * wireless, DAI auto-jump, and one side simulated. Selecting an item or a side segment routes back
 * through ChangeCurrentProgram or OnSideSelected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.ProgramStrip.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using Unity;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
  public partial class ProgramStripViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
  {
    /// <summary>
    /// Merges left and right slots that share a ProgramIndex into one view model, so each index
    /// appears at most once in ProgramSlotViewModels. A null list leaves everything untouched.
    /// </summary>
    private void BuildProgramSlotsDisplayViewModels(List<IUIProgramSlot> programSlots)
    {
      if (programSlots != null)
      {
        // PhoneNow support is read once per side before the loop, and every slot gets both flags.
        // A missing session, product or store counts as unsupported.
        var isPhoneNowSupportedLeft  = _SessionHandler?.GetActiveProduct(EarSide.Left)?.ProductStore?.IsAutoPhoneSupported ?? false;
        var isPhoneNowSupportedRight = _SessionHandler?.GetActiveProduct(EarSide.Right)?.ProductStore?.IsAutoPhoneSupported ?? false;

        foreach (var programSlot in programSlots)
        {
          var earSide = programSlot.Side;

          var slotViewModel = ProgramSlotViewModels.FirstOrDefault(x => x.ProgramIndex == programSlot.ProgramIndex);
          if (slotViewModel == null)
          {
            // A new view model takes the regular flag from the first slot seen for this index. A
            // later slot for the other ear only fills in its own side through SetSlotForSide.
            slotViewModel = new ProgramSlotViewModel(base.StringService, _PreferenceService, programSlot.SlotType == UIProgramSlotType.Regular);
            slotViewModel.SetSlotForSide(programSlot, earSide);
            slotViewModel.ProgramIndex = programSlot.ProgramIndex;
            if (!ProgramSlotViewModels.Any(x => x.ProgramIndex == programSlot.ProgramIndex))
            {
              ProgramSlotViewModels.Add(slotViewModel);
            }
          }
          else
          {
            slotViewModel.SetSlotForSide(programSlot, earSide);
          }

          // TSG state is set per ear, so the second slot of a pair updates only its own side.
          slotViewModel.SetTsg(earSide, IsTsgEnabled(slotViewModel.ProgramIndex, programSlot.Side), IsTsgMicEnabled(slotViewModel.ProgramIndex, earSide));
          slotViewModel.SetPhoneNow(isPhoneNowSupportedLeft, isPhoneNowSupportedRight);
        }

        // The reordering has to happen before the dummy slot is appended and before display items
        // are built, which read ProgramSlotViewModels in list order.
        SwapAutoPhoneWithAccessoryIfNeeded();

        // MinProgramsCount() - 1 is used as a position in programSlots, not as a program index.
        // For example, a count of 4 checks programSlots[3], and the range check skips counts of 0
        // or fewer than the list needs.
        var lastUserProgramIndex = MinProgramsCount() - 1;
        if ((lastUserProgramIndex >= 0 && lastUserProgramIndex < programSlots.Count && (programSlots[lastUserProgramIndex]?.HasProgramOnSlot ?? false)) || 
            (_HostHandler.RightDummyProgram != null && _HostHandler.RightDummyProgram.Side != EarSide.None) ||
            (_HostHandler.LeftDummyProgram != null && _HostHandler.LeftDummyProgram.Side != EarSide.None))
        {
          // The dummy copies the first left and the first right slot in the list; either may be
          // null when that ear has no slot.
          CreateDummyProgramSlotViewModel(programSlots.FirstOrDefault(ps => ps.Side == EarSide.Left), programSlots.FirstOrDefault(ps => ps.Side == EarSide.Right));
        }
      }
    }

    /// <summary>
    /// Appends a non-regular slot with program index 8 that imitates the given slots on both ears,
    /// but only when the session allows a dummy program. ChangeCurrentProgram treats index 8 as
    /// this dummy slot.
    /// </summary>
    private void CreateDummyProgramSlotViewModel(IUIProgramSlot leftProgramSlotToImitiate, IUIProgramSlot rightProgramSlotToImitiate)
    {
      if (_SessionHandler.CanDisplayDummyProgram)
      {
        var slotViewModel = new ProgramSlotViewModel(base.StringService, _PreferenceService, false);
        // Clears the deleted flag because a fresh dummy is being shown.
        _IsDummyDeleted = false;
        slotViewModel.SetSlotForSide(CreateDummyProgramForSide(leftProgramSlotToImitiate), EarSide.Left);
        slotViewModel.SetSlotForSide(CreateDummyProgramForSide(rightProgramSlotToImitiate), EarSide.Right);
        slotViewModel.ProgramIndex = 8;
        ProgramSlotViewModels.Add(slotViewModel);
      }
    }

    /// <summary>
    /// Rebuilds the strip in three passes: program slots, a separator, then non-program slots. It
    /// then reapplies auto-relate menu entries across all slots and restores the current item. All
    /// work is synchronous, so the returned task is already complete.
    /// </summary>
    private Task BuildProgramDisplayItems()
    {
      if (ProgramDisplayItems != null)
      {
        ProgramDisplayItems.Clear();
      }

      var currentProgram = _ProgramsHandler.GetCurrentUIProgram(EarSide.Left) as IUIProgram ?? _ProgramsHandler.GetCurrentUIProgram(EarSide.Right) as IUIProgram;
      // With no current program on either ear, index 1 is treated as active.
      var activeProgramIndex = currentProgram?.ProgramIndex ?? 1;
      var isMixInStreamingSupportedLeft  = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.IsMixInStreamingSupported ?? false;
      var isMixInStreamingSupportedRight = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.IsMixInStreamingSupported ?? false;
      // Lets only the first program slot without an environment (the add-program entry) be
      // enabled, and later empty slots get disabled. For example, if programs 1–3 are set and 4
      // and 5 are empty, only 4 starts enabled.
      var selectableItem = true;

      foreach (var slotViewModel in ProgramSlotViewModels.Where(x => x.IsProgram))
      {
        var programDisplayItem = CreateProgramDisplayItem(slotViewModel);
        programDisplayItem.IsSelected = slotViewModel.ProgramIndex == activeProgramIndex;

        if (!slotViewModel.HasEnvironment)
        {
          programDisplayItem.IsEnabled = selectableItem;
          selectableItem = false;
        }
        // This runs after the IsEnabled assignment, and it can still disable the item when the
        // slot offers no environments at all.
        AddEnvironmentsForProgramDisplayItem(programDisplayItem, slotViewModel);

        if (slotViewModel.HasDummySlots())
        {
          SetupEnvironmentsSelection(programDisplayItem, slotViewModel);
        }

        if (slotViewModel.HasEnvironment)
        {
          programDisplayItem.AutomationID = ProgramStripAutomationIds.ProgramSlotsAutomationIds(slotViewModel.ProgramIndex
            .ToString());
        }
        else
        {
          programDisplayItem.AutomationID = ProgramStripAutomationIds.AddProgramAction;
        }

        ProgramDisplayItems.Add(programDisplayItem);
        UpdateProgramSlotMenuItemsWithRemoveProgram(slotViewModel);

        UpdateEnvironments(programDisplayItem, slotViewModel, false);
      }

      // The separator divides program slots from the non-program slots appended below it.
      ProgramDisplayItems.Add(NavigationItem.SeparatorNavigationItem(int.MinValue));

      foreach (var slotViewModel in ProgramSlotViewModels.Where(p => !p.IsProgram))
      {
        // A phone slot is hidden when mix-in streaming is supported on the ear it belongs to.
        if ((slotViewModel.LeftProgramSlot?.SlotType == UIProgramSlotType.Phone && isMixInStreamingSupportedLeft) || 
            (slotViewModel.RightProgramSlot?.SlotType == UIProgramSlotType.Phone && isMixInStreamingSupportedRight))
        {
          continue;
        }

        var programDisplayItem = CreateProgramDisplayItem(slotViewModel);

        if (!slotViewModel.HasEnvironment)
        {
          // Special handling of missing PhoneNow
          if (slotViewModel.ProgramIndex == 5)
          {
            // An empty slot at index 5 gets a dedicated tooltip string and an add action ID
            // instead of a program ID.
            programDisplayItem.ToolTip = base.GetString("6968");
            programDisplayItem.AutomationID = ProgramStripAutomationIds.AddPhoneNowAction;
          }
        }
        else
        {
          programDisplayItem.AutomationID = ProgramStripAutomationIds.ProgramSlotsAutomationIds(slotViewModel.ProgramIndex
            .ToString());
        }

        // Non-program slots are selectable only when they hold an environment, which overrides the
        // value set in CreateProgramDisplayItem.
        programDisplayItem.IsSelectable = slotViewModel.HasEnvironment;
        programDisplayItem.IsSelected = slotViewModel.ProgramIndex == activeProgramIndex;

        AddEnvironmentsForProgramDisplayItem(programDisplayItem, slotViewModel);

        ProgramDisplayItems.Add(programDisplayItem);
        UpdateProgramSlotMenuItemsWithRemoveProgram(slotViewModel);
        UpdateEnvironments(programDisplayItem, slotViewModel, false);

        if (slotViewModel.HasDummySlots())
        {
          SetupEnvironmentsSelection(programDisplayItem, slotViewModel);
        }
      }

      // updating all auto relate programs to support multiple autorelates
      foreach (var slotViewModel in ProgramSlotViewModels)
      {
        UpdateProgramSlotMenuItemsWithAutoRelateProgram(slotViewModel);
      }

      // set the current program item
      CurrentNavigationItem = ProgramNavigationItem(activeProgramIndex);

      return Task.CompletedTask;

    }

    /// <summary>
    /// Finds the list positions of the view models with program indexes 5, 6 and 7, and moves index
    /// 5 ahead of the other two when it comes after either of them. Position 0 doubles as "not
    /// found" for all three, so a slot in the first position is never moved.
    /// </summary>
    private void SwapAutoPhoneWithAccessoryIfNeeded()
    {
      var autoPhoneIndex       = 0;
      var autoPhoneAccIndex    = 0;
      var autoPhoneTextIndex   = 0;
      var i = 0;             

      foreach (var programSlot in ProgramSlotViewModels)
      {
        if (programSlot.ProgramIndex == 5)
        {
          autoPhoneIndex = i;
        }
        else if (programSlot.ProgramIndex == 6)
        {
          autoPhoneAccIndex = i;
        }
        else if(programSlot.ProgramIndex == 7)
        {
          autoPhoneTextIndex = i;
        }

        i++;
      }

      // If AutoPhone doesn't exist, or neither AcousticPhone nor TextPhone exists, there is nothing to do
      // If the AcousticPhone or TextPhone is before the AutoPhone, they should be shifted
      // since AutoPhone will be created as program 5 to keep the algorithm together
      if (autoPhoneIndex == 0 || (autoPhoneAccIndex == 0 && autoPhoneTextIndex == 0))
      {
        return;
      }

      if ((autoPhoneAccIndex > 0 && autoPhoneIndex > autoPhoneAccIndex) || 
          (autoPhoneTextIndex > 0 && autoPhoneIndex > autoPhoneTextIndex))
      {
        var autoPhoneViewModel = ProgramSlotViewModels[autoPhoneIndex];
        var autoPhoneAccessoryProgramViewModel = autoPhoneAccIndex > 0 ? ProgramSlotViewModels[autoPhoneAccIndex] : null;
        var autoPhoneTextProgramViewModel      = autoPhoneTextIndex > 0 ? ProgramSlotViewModels[autoPhoneTextIndex] : null;

        // With both present, the three entries rotate. For example, with 6 at position 4, 7 at 5
        // and 5 at 6, the result is 5 at 4, 6 at 5 and 7 at 6.
        if (autoPhoneTextIndex > 0 && autoPhoneAccIndex > 0)
        {
          ProgramSlotViewModels[autoPhoneIndex]     = autoPhoneTextProgramViewModel;
          ProgramSlotViewModels[autoPhoneTextIndex] = autoPhoneAccessoryProgramViewModel;
          ProgramSlotViewModels[autoPhoneAccIndex]  = autoPhoneViewModel;
        }
        else if (autoPhoneAccIndex > 0)
        {
          ProgramSlotViewModels[autoPhoneIndex]    = autoPhoneAccessoryProgramViewModel;
          ProgramSlotViewModels[autoPhoneAccIndex] = autoPhoneViewModel;
        }
        else if (autoPhoneTextIndex > 0)
        {
          ProgramSlotViewModels[autoPhoneIndex]     = autoPhoneTextProgramViewModel;
          ProgramSlotViewModels[autoPhoneTextIndex] = autoPhoneViewModel;
        }
      }
    }
      
    /// <summary>
    /// Records the item in _DummySlotsNavigationItems, which persists across rebuilds. It then
    /// enables sub-items only under the item whose Data is this slot view model, which disables the
    /// sub-items of every item recorded earlier.
    /// </summary>
    private void SetupEnvironmentsSelection(NavigationItem programDisplayItem, ProgramSlotViewModel slotViewModel)
    {
      _DummySlotsNavigationItems.Add(programDisplayItem);
      _DummySlotsNavigationItems.ForEach(x =>
      {
        x.SubNavigationItems.ToList().ForEach(s => s.IsEnabled = slotViewModel == x.Data);
      });
      // The parent is forced selectable even when CreateProgramDisplayItem found no environment.
      programDisplayItem.IsSelectable = true;
      programDisplayItem?.SubNavigationItems.ToList().ForEach(s => s.IsSelectable = slotViewModel == programDisplayItem.Data);
    }

    /// <summary>
    /// NavigationID carries the program index as text, which is the key ProgramNavigationItem(int)
    /// looks up. Data holds the slot view model, which the other lookup compares by reference.
    /// </summary>
    private NavigationItem CreateProgramDisplayItem(ProgramSlotViewModel slotViewModel)
    {
      return new NavigationItem(int.MinValue)
      {
        NavigationID       = slotViewModel.ProgramIndex.ToString(),
        Header             = slotViewModel.DisplayName,
        ToolTip            = slotViewModel.Description,
        NavigateAction     = delegate
        {
          // The navigation callback runs the async program change through the Await extension with
          // notification on.
          ChangeCurrentProgram(slotViewModel).Await();
        },
        IsSelected         = false,
        IsSelectable       = slotViewModel.HasRightEnvironment || slotViewModel.HasLeftEnvironment,
        DataType           = NavigationDataType.ObjectSegment,
        Data               = slotViewModel,
      };
    }

    /// <summary>
    /// Decides whether the DAI environment (key 9) may be offered on one ear for the given program.
    /// A binaural side gives false. A missing product, or an auto-jump-disabled flag that is true
    /// or null, gives true.
    /// </summary>
    private bool CanSelectDAIEnvironment(EarSide side, int programIndex)
    {
      if (!side.IsMonaural())
      {
        // This should only happen for DAI. But lets make sure we don't break other environments.
        return false;
      }

      var product = _SessionHandler.GetActiveProduct(side)?.ProductStore;
      if (product?.IsDAIAutoJumpDisabled != false)
      {
        return true;
      }

      // Hack to find other monaural program where user can jump to DAI on the same side - for ONEs
      var mostParalyzedEnvironment = ProgramSlotViewModels.LastOrDefault(p => p.IsProgram &&
          ((side == EarSide.Left && p.HasLeftEnvironment) || p.HasRightEnvironment));
      if (mostParalyzedEnvironment == null || programIndex >= mostParalyzedEnvironment.ProgramIndex)
      {
        return true;
      }

      // Otherwise it is allowed only when that last slot already uses environment 9 on this side.
      // For example, with programs 1–3 and program index 2, it is allowed only if program 3 is DAI
      // on that ear.
      var mostParalyzedEnvironmentId = side == EarSide.Left ? mostParalyzedEnvironment.LeftEnvironmentId : mostParalyzedEnvironment.RightEnvironmentId;
      return mostParalyzedEnvironmentId == 9;
    }

    /// <summary>
    /// Enables each segment of the side picker from the view model's side flags. Both needs both
    /// sides, while None and any other segment content are left as they are.
    /// </summary>
    private void SetDAIEnabledFlag(EnvironmentOptionsViewModel data)
    {
      foreach (var item in data.ObjectSegmentedControlViewModel.ItemsSource)
      {
        var viewModel = item as ISegmentedItemViewModel<EarSide>;
        if (viewModel == null)
        {
          continue;
        }

        switch (viewModel.Content)
        {
          case EarSide.None:
            continue;

          case EarSide.Right:
            viewModel.IsEnabled = data.HasRightSide;
            continue;

          case EarSide.Left:
            viewModel.IsEnabled = data.HasLeftSide;
            continue;

          case EarSide.Both:
            viewModel.IsEnabled = data.HasRightSide && data.HasLeftSide;
            continue;

          default:
            continue;
        }
      }
    }

    /// <summary>
    /// Adds one sub-item per environment of the slot, working out for each one which ears may take
    /// it and which ear currently uses it. It then adjusts the parent item's enabled and selectable
    /// state from how many sub-items resulted.
    /// </summary>
    private void AddEnvironmentsForProgramDisplayItem(NavigationItem programDisplayItem, ProgramSlotViewModel slotViewModel)
    {

      var environments = slotViewModel.GetEnvironments();

      foreach (var environment in environments)
      {
        // A side is available when its environment ID is non-negative and that side's slot lists
        // the environment among its available ones.
        var hasLeftSide = !(slotViewModel.LeftEnvironmentId < 0 || !slotViewModel.LeftProgramSlot.AvailableEnvironments.ContainsKey(environment.Key));
        var hasRightSide = !(slotViewModel.RightEnvironmentId < 0 || !slotViewModel.RightProgramSlot.AvailableEnvironments.ContainsKey(environment.Key));

        var canSelectSides = !this.IsOneSideConnectedOneSideSimulated && (hasLeftSide || hasRightSide) && slotViewModel.CanSelectSides(environment.Key);

        //Special case to support disabling auto jump from environments, to be the same side as program above
        if (canSelectSides && !IsWireless && slotViewModel.ProgramIndex > 1 && slotViewModel.IsProgram && ProgramSlotViewModels.Count > slotViewModel.ProgramIndex - 2)
        {
          var previousSlotViewModel = ProgramSlotViewModels[slotViewModel.ProgramIndex - 2];

          if (previousSlotViewModel.LeftEnvironmentId <= 0)
          {
            hasLeftSide = false;
          }

          if (previousSlotViewModel.RightEnvironmentId <= 0)
          {
            hasRightSide = false;
          }

          canSelectSides = hasLeftSide | hasRightSide;
        }

        //Special case to change DAI environment Enabled-flag
        if (environment.Key == 9)
        {
          // If left/right side is already enabled, check if it needs
          // to be disabled due to DAI auto-jump nuance
          if (canSelectSides)
          {
            if (hasLeftSide)
            {
              hasLeftSide = CanSelectDAIEnvironment(EarSide.Left, slotViewModel.ProgramIndex);
            }

            if (hasRightSide)
            {
              hasRightSide = CanSelectDAIEnvironment(EarSide.Right, slotViewModel.ProgramIndex);
            }
          }
        }

        // Special case to disable environments for devices with single simulated 
        if (this.IsOneSideConnectedOneSideSimulated)
        {
          hasLeftSide = hasLeftSide && (ConnectedSide == EarSide.Left || environment.Key == slotViewModel.LeftEnvironmentId);
          hasRightSide = hasRightSide && (ConnectedSide == EarSide.Right || environment.Key == slotViewModel.RightEnvironmentId);
        }

        // Marks which ear currently uses this environment so the segmented control can start on
        // it. It stays Both when neither slot's environment matches.
        var earSide = EarSide.Both;
        
        if (programDisplayItem.Data is ProgramSlotViewModel)
        {
          if (environment.Key == slotViewModel.RightProgramSlot?.EnvironmentId && environment.Key == slotViewModel.LeftProgramSlot?.EnvironmentId)
          {
            earSide = EarSide.Both;
          }
          else if (environment.Key == slotViewModel.RightProgramSlot?.EnvironmentId)
          {
            earSide = EarSide.Right;
          }
          else if (environment.Key == slotViewModel.LeftProgramSlot?.EnvironmentId)
          {
            earSide = EarSide.Left;
          }
        }

        var environmentOptionsViewModel = new EnvironmentOptionsViewModel
        {
          EnvironmentId = environment.Key,
          HasLeftSide = hasLeftSide,
          HasRightSide = hasRightSide,
          CanSelectSides = canSelectSides || 
                           slotViewModel.RightProgramSlot is DummyProgramSlot || 
                           slotViewModel.LeftProgramSlot is DummyProgramSlot,
          ObjectSegmentedControlViewModel = CreateObjectSegmentedControlViewModel(earSide)
        };

        if (environment.Key == 9)
        {
          SetDAIEnabledFlag(environmentOptionsViewModel);
        }

        var item = new NavigationItem(int.MinValue)
        {
          Header         = base.GetString(environment.Value),
          DataType       = NavigationDataType.EnvironmentOptions,
          Data           = environmentOptionsViewModel,
          IsEnabled      = base.CanModify && hasLeftSide | hasRightSide
        };
        item.NavigateAction = () =>
        {
          // The navigation action and the segment click both pass the same three-element array,
          // which OnSegmentedSideSelected expects in this order.
          OnSideSelected(new object[]{ slotViewModel, environment.Key, item.Data }).Await();
        };

        environmentOptionsViewModel.ObjectSegmentedControlViewModel.MouseLeftButtonDownCommand =
          new DelegateCommand<MouseCommandParameter>(c => { OnSegmentedSideSelected(c).Await(); }); 
        environmentOptionsViewModel.ObjectSegmentedControlViewModel.MouseLeftButtonDownCommandParameter = new object[]
          { slotViewModel, environment.Key, item.Data };

        // In simulated mode without side selection, the item is disabled unless it is the
        // environment the simulated ear already has.
        if (item.IsEnabled && 
          this.IsOneSideConnectedOneSideSimulated && 
          !canSelectSides)
        {
          var simulatedSide = ConnectedSide.ReturnOppositeSide();
          if (simulatedSide == EarSide.Left && environment.Key != slotViewModel.LeftEnvironmentId ||
              simulatedSide == EarSide.Right && environment.Key != slotViewModel.RightEnvironmentId)
          {
            item.IsEnabled = false;
          }
        }

        item.AutomationID = ProgramStripAutomationIds.ProgramEnvironmentsAutomationIds(slotViewModel.ProgramIndex
          .ToString(), item.Header.OriginalString);

        programDisplayItem.SubNavigationItems.Add(item);
      }

      var numberOfEnvironments = programDisplayItem.SubNavigationItems?.Count ?? 0;
      // A slot with no environments cannot be enabled. This overrides the first-empty-slot rule in
      // BuildProgramDisplayItems.
      if (numberOfEnvironments == 0)
      {
        programDisplayItem.IsEnabled = false;
      }
      programDisplayItem.IsSelectable |= numberOfEnvironments > 0 && slotViewModel.HasEnvironment;

      // A single enabled environment gives nothing to choose between, so side selection is turned
      // off too.
      if (numberOfEnvironments == 1 && programDisplayItem.SubNavigationItems[0].IsEnabled)
      {
        programDisplayItem.SubNavigationItems[0].IsSelectable =
          false; // Only one selectable item in menu shouldn't be selectable.
        if (programDisplayItem.SubNavigationItems[0].Data is EnvironmentOptionsViewModel)
          (programDisplayItem.SubNavigationItems[0].Data as EnvironmentOptionsViewModel).CanSelectSides = false;
      }
    }

    private NavigationItem ProgramNavigationItem(int programIndex)
    {
      var programStringValue = programIndex.ToString();
      // Returns null when no item carries this index as its NavigationID, including the separator.
      return ProgramDisplayItems.FirstOrDefault(x => x.NavigationID.Equals(programStringValue, StringComparison.Ordinal));
    }

    private NavigationItem ProgramNavigationItem(ProgramSlotViewModel slotViewModel)
    {
      return ProgramDisplayItems.FirstOrDefault(x => x.Data != null && x.Data == slotViewModel);
    }

    /// <summary>
    /// Activates the slot's program on both ears in a binaural session, otherwise on the ear that
    /// has an environment, preferring left. Slots with no environment do not change the program,
    /// but the stored index and the dummy check below still run.
    /// </summary>
    private async Task ChangeCurrentProgram(ProgramSlotViewModel slotViewModel, bool shouldNotify = true)
    {
      if (shouldNotify)
      {
        // A notifying change starts a new undo history; the same flag is passed on to the programs
        // handler.
        _UndoRedoService?.Clear();
      }

      if (slotViewModel != null)
      {
        if (slotViewModel.HasLeftEnvironment || slotViewModel.HasRightEnvironment)
        {
          var earSide = EarSide.None;
          if (_SessionHandler.IsBinaural)
          {
            earSide = EarSide.Both;
          }
          else
          {
            if (slotViewModel.HasLeftEnvironment)
            {
              earSide = EarSide.Left;
            }
            else
            {
              earSide = EarSide.Right;
            }
          }

          await _ProgramsHandler.SetActiveProgramIndexAsync(earSide, slotViewModel.ProgramIndex, shouldNotify);
          CurrentNavigationItem = ProgramNavigationItem(slotViewModel);
        }
      }

      // The current index is re-read from the selected item and becomes -1 when nothing is
      // selected.
      _CurrentProgramIndex = (CurrentNavigationItem?.Data as ProgramSlotViewModel)?.ProgramIndex ?? -1;

      // Leaving the dummy slot (index 8) while the session still flags it active raises the event
      // that lets the dummy program be unselected.
      if (_CurrentProgramIndex != 8 && _SessionHandler.IsDummyProgramActive)
      {
        base.EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Publish();
      }
    }

    private async Task OnSegmentedSideSelected(MouseCommandParameter args)
    {
      // Ignores clicks whose parameter is not the three-element array built in
      // AddEnvironmentsForProgramDisplayItem.
      if (!(args?.CommandParameter is object[] commandParameters) || commandParameters.Length != 3)
      {
        return;
      }

      if (commandParameters[2] is EnvironmentOptionsViewModel viewModel && viewModel.ObjectSegmentedControlViewModel != null)
      {
        await this.OnSideSelected(commandParameters);
      }
    }

    /// <summary>
    /// Returns true only when the ear's active product has a push button and the named feature is
    /// set to program change. A missing product or a missing feature value gives false.
    /// </summary>
    private bool HasProgramChangeConfigured(EarSide side, string featureId)
    {
      var activeProduct = side == EarSide.Left ? _SessionHandler.LeftActiveProduct : _SessionHandler.RightActiveProduct;

      var hasProgramChangeFeature = activeProduct?.HasDeviceOption(DeviceOptions.PushButton) ?? false;

      if (hasProgramChangeFeature)
      {
        var programChangeFeature = _Features.GetHiFeatureValue(side, featureId) as FeatureValue;

        if (programChangeFeature != null)
        {
          // The feature value ID is first parsed as a ButtonEvents name; if it does not parse, the
          // string ID is compared instead.
          if (Enum.TryParse(programChangeFeature.FeatureValueId, out ButtonEvents programChange))
          {
            hasProgramChangeFeature = programChange == ButtonEvents.ProgramChange;
          }
          else
          {
            hasProgramChangeFeature = programChangeFeature.FeatureValueStringId == "5709"; // 5709 = Program Change
          }
        }
        else
        {
          hasProgramChangeFeature = false;
        }
      }

      return hasProgramChangeFeature;
    }
  }
}
