/*
 * Handles the program strip's navigation lifecycle, teardown, ear-side selector construction and
 * environment changes for a program slot. Prism calls OnNavigatedTo and OnNavigatedFrom to toggle
 * visibility, and OnNavigatedTo also refreshes the program display items.
 * SetActiveProgramStripSide decodes an update level into either full initialization or a display
 * refresh. ChangeEnvironment resolves which ears a new environment applies to, writes it only when
 * it differs and editing is allowed, and then reloads calibration curves.
 */
using Prism.Regions;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.XPlatform.Common;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public partial class ProgramStripViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {
        /// <summary>
        /// Adds three items in the fixed order Right, Both, Left, each carrying its EarSide as both
        /// Content and Tag; only the item equal to side starts selected, so side None leaves none
        /// selected.
        /// </summary>
        private IObjectSegmentedControlViewModel CreateObjectSegmentedControlViewModel(EarSide side = EarSide.Both)
        {
            var segmentedControlViewModel =
                _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();

            var rightSegment = _ControlsExtendedFactory.CreateSegmentedItemViewModel<EarSide>();
            rightSegment.DisplayContent = GetString("2244");
            rightSegment.Content = EarSide.Right;
            rightSegment.Tag = EarSide.Right;
            rightSegment.AutomationId = ProgramStripAutomationIds.RightSelectAction;
            rightSegment.IsSelected = side == EarSide.Right;

            segmentedControlViewModel.AddItem(rightSegment);

            var bothSegment = _ControlsExtendedFactory.CreateSegmentedItemViewModel<EarSide>();
            bothSegment.DisplayContent = GetString("9354");
            bothSegment.Content = EarSide.Both;
            bothSegment.Tag = EarSide.Both;
            bothSegment.AutomationId = ProgramStripAutomationIds.BothSelectAction;
            bothSegment.IsSelected = side == EarSide.Both;

            segmentedControlViewModel.AddItem(bothSegment);

            var leftSegment = _ControlsExtendedFactory.CreateSegmentedItemViewModel<EarSide>();
            leftSegment.DisplayContent = GetString("2822");
            leftSegment.Content = EarSide.Left;
            leftSegment.Tag = EarSide.Left;
            leftSegment.AutomationId = ProgramStripAutomationIds.LeftSelectAction;
            leftSegment.IsSelected = side == EarSide.Left;

            segmentedControlViewModel.AddItem(leftSegment);
            return segmentedControlViewModel;
        }

        /// <summary>
        /// Static, so one lock object is shared by every instance of this view model.
        /// </summary>
        private static readonly object _ProgramDisplayItemsLock = new object();

        /// <summary>
        /// Detaches event and language-change handlers before base disposal so no callbacks reach a
        /// disposed instance.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();
            UnsubscribeFromConnectionEvents();
            StringService.AfterLanguageChange -= StringServiceManagerAfterLanguageChange;

            base.Dispose();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Visibility follows IsInitialized, so an uninitialized strip stays hidden even after
            // navigation.
            IsVisible = IsInitialized;
            // Wait blocks this call until the display items have been refreshed.
            DoUpdateProgramDisplayItems(true).Wait();
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation request to the region.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsVisible = false;
        }

        public async Task<bool> SetActiveProgramStripSide(uint level)
        {
            // The level is read as UpdateStatus flags; Initialize wins when both it and Update are
            // set, so only one of the two paths runs.
            var status = (UpdateStatus)level;

            if (status.HasFlag(UpdateStatus.Initialize))
            {
                await DoInitializePrograms();
            }
            else if (status.HasFlag(UpdateStatus.Update))
            {
                await DoUpdateProgramDisplayItems(true);
            }

            // Published whichever path ran, including when neither flag is set; the method itself
            // always returns true.
            EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(false);

            return true;
        }

        public async Task ChangeEnvironment(short environmentId, ProgramSlotViewModel programSlotViewModel, EarSide side)
        {
            var leftEnvId = programSlotViewModel.LeftEnvironmentId;
            var rightEnvId = programSlotViewModel.RightEnvironmentId;

            // None lets the ear be chosen here; for example, if only the left product supports the
            // environment, side becomes Left.
            if (side == EarSide.None)
            {
                // An ear qualifies when its environment id is non-negative, its product lists the
                // environment, and for program slots the index is within MaxProgramCount, where a
                // missing store counts as zero.
                var hasCompatibleLeftEnv = (leftEnvId >= 0) && _SessionHandler.LeftActiveProduct?.SupportedEnvironments?.FirstOrDefault(se => se?.EnvironmentID == environmentId) != null && (!programSlotViewModel.IsProgram || programSlotViewModel.ProgramIndex <= (_SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.MaxProgramCount ?? 0));
                var hasCompatibleRightEnv = (rightEnvId >= 0) && _SessionHandler.RightActiveProduct?.SupportedEnvironments?.FirstOrDefault(se => se?.EnvironmentID == environmentId) != null && (!programSlotViewModel.IsProgram || programSlotViewModel.ProgramIndex <= (_SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.MaxProgramCount ?? 0));

                side = hasCompatibleLeftEnv ? (hasCompatibleRightEnv ? EarSide.Both : EarSide.Left) : (hasCompatibleRightEnv ? EarSide.Right : EarSide.None);
            }
            else if (side.IsMonaural() && _SessionHandler.IsBinaural && programSlotViewModel.ProgramIndex == 5)
            {
                // Only for program index 5 in a binaural session: the change widens to Both when
                // the other ear has no program at that index but supports the environment.
                var otherSide = side.ReturnOppositeSide();

                if (_SessionHandler.GetActiveProduct(otherSide) is ActiveProduct otherProduct)
                {

                    var otherProgram = otherProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programSlotViewModel.ProgramIndex) as Program;
                    var otherEnv = otherProduct.SupportedEnvironments.FirstOrDefault(env => env.EnvironmentID == environmentId);

                    if (otherProgram == null && otherEnv != null)
                    {
                        side = EarSide.Both;
                    }
                }

            }

            // A change is recorded when a chosen ear holds a non-negative environment id that
            // differs from the requested one; the right ear is checked only if the left one does
            // not qualify.
            var programChanged = false;

            if (side.ContainsSide(EarSide.Left) && (leftEnvId >= 0 && environmentId != leftEnvId))
            {
                programChanged = true;
            }
            else if (side.ContainsSide(EarSide.Right) && (rightEnvId >= 0 && environmentId != rightEnvId))
            {
                programChanged = true;
            }

            // Nothing is written unless CanModify is true, even if the environment differs.
            if (programChanged && CanModify)
            {
                await SetEnvironment(programSlotViewModel, side, environmentId);

                // Curves are reloaded per affected ear, right before left, only after the
                // environment has been set.
                if (_SessionHandler.SupportsDooku1OrNewer)
                {
                    if (side.ContainsSide(EarSide.Right))
                    {
                        await _CalibrationHandler?.LoadMSGCurve(EarSide.Right, programSlotViewModel.ProgramIndex);
                    }

                    if (side.ContainsSide(EarSide.Left))
                    {
                        await _CalibrationHandler?.LoadMSGCurve(EarSide.Left, programSlotViewModel.ProgramIndex);
                    }
                }

            }
        }
    }
}
