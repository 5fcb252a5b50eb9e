/*
 * Reacts to an environment being picked for a program slot, works out which ear the choice applies
 * to, and runs ChangeEnvironment while UIStatusChangedEvent reports the UI as busy.
 * DoProgramsAssignment copies a one-sided choice onto the same program index on the other ear
 * through _ProgramsHandler. CheckJumpToPrograms finds, for each side, the last program using
 * environment 9 and the last program overall, and passes these indexes to JumpProgram. Both
 * helpers read the left and right active products from _SessionHandler.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public partial class ProgramStripViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {
        internal static class RuntimeStrings
        {
            public const string Right = "2244";
            public const string Left = "2822";
            public const string Both = "9354";
            public const string RemoveProgram = "9652";
            public const string RecalculateProgram = "6142";
            public const string CopyProgram = "6301";
            public const string PasteProgram = "6302";
            public const string AutoRelateProgram = "2922";
            public const string AutoRelate = "9653";
            public const string PhoneNowToolTip = "6968";
            public const string ProgramChangeIsNotConfigured = "9882";
            public const string ProgramChange = "5709";
            public const string TSG = "5765";
            public const string TinnitusSoundGenerator = "1991";
            public const string IncompatibleProgramCaseI = "9954";
            public const string IncompatibleProgramCaseII = "9955";
            public const string TelecoilPlusMic = "285";
            public const string DAIPlusMic = "3442";
            public const string StreamingAccessories = "7000";
            public const string Close = "2874";
        }

        /// <summary>
        /// Flag values combine bitwise, so Update | Initialize gives 3 and None is 0.
        /// </summary>
        [Flags]
        private enum UpdateStatus : uint
        {
            None = 0,
            Update = 1,
            Initialize = 2,
        }

        /// <summary>
        /// Expects exactly three arguments: the slot view-model, the environment id as a boxed
        /// short, and the options view-model. Any other shape returns without doing anything.
        /// </summary>
        private async Task OnSideSelected(object[] args)
        {
            if (args == null || args.Length != 3)
            {
                return;
            }

            ProgramSlotViewModel slot = args[0] as ProgramSlotViewModel;
            if (slot == null || slot.HasDummySlots())
            {
                return;
            }

            // Unboxing needs the exact type, so an environment id boxed as an int rather than a
            // short throws InvalidCastException here.
            short environmentId = (short)args[1];
            if (environmentId == 0)
            {
                return;
            }

            EnvironmentOptionsViewModel environmentOptionsViewModel = args[2] as EnvironmentOptionsViewModel;

            // Takes the first segmented item that is selected. If the options view-model, its
            // control, or its items are null, or if no item is selected, the result is null.
            IBindableContentControlViewModel<EarSide> selected = environmentOptionsViewModel?.ObjectSegmentedControlViewModel?.ItemsSource?.FirstOrDefault(p => p is ISegmentedItemViewModel<EarSide> item && item.IsSelected) as ISegmentedItemViewModel<EarSide> ?? null;

            // With no selected tab the choice is treated as applying to both ears.
            EarSide SelectedTabSide = selected?.Content ?? EarSide.Both; ;
            // For a two-sided choice where CrosWithDAI holds, one ear is picked instead: Right
            // when _CrosHandler reports Left as the Tx side, otherwise Left.
            if (SelectedTabSide == EarSide.Both && CrosWithDAI(environmentId))
            {
                SelectedTabSide = _CrosHandler.IsTxSide(EarSide.Left) ? EarSide.Right : EarSide.Left;
            }

            EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(true);

            await ChangeEnvironment(environmentId, slot, SelectedTabSide);

            EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(false);
        }

        /// <summary>
        /// Given the ear the user chose, updates the opposite ear at the same program index. This
        /// happens only when that ear has no environment (0) or a non-binaural-only one. The
        /// default target is environment 1. Only program index 5 uses the chosen environment if the
        /// other product supports it, or else the supported environment whose XML_NAME_ID matches
        /// the alternate. For EarSide.Both, or when neither condition holds, nothing is sent and
        /// true is returned.
        /// </summary>
        private async Task<bool> DoProgramsAssignment(short environmentId, ProgramSlotViewModel programSlotViewModel, EarSide side)
        {
            short assignedEnvironmentId = 1;
            short leftEnvId = programSlotViewModel.LeftEnvironmentId;
            short rightEnvId = programSlotViewModel.RightEnvironmentId;
            bool result = true;

            if (side.Equals(EarSide.Right) && (leftEnvId == 0 || IsBinauralOnlyEnvironment(leftEnvId) == false))
            {
                if (programSlotViewModel.ProgramIndex == 5)
                {
                    if (_SessionHandler.LeftActiveProduct?.SupportedEnvironments?.Any(e => e?.EnvironmentID == environmentId) == true)
                    {
                        assignedEnvironmentId = environmentId;
                    }
                    else
                    {
                        string alternateEnvironment = _ConfigMan.GetAlternateEnvironmentID(environmentId);
                        // Example: environment 7 is unsupported on the left product, its alternate
                        // id matches the entry for environment 12, so left gets 12. If nothing
                        // matches, the result is 0.
                        assignedEnvironmentId = _SessionHandler.LeftActiveProduct?.SupportedEnvironments?.FirstOrDefault(e => e?.XML_NAME_ID == alternateEnvironment)?.EnvironmentID ?? (short)0;
                    }

                    if (assignedEnvironmentId == 0)
                    {
                        ((ILogger)_Logger).Log(String.Format("Can't assign a valid environment for left side wireless product '{0}', ProgramIndex = {1}", _SessionHandler.LeftActiveProduct?.ProductStore?.ModelName, programSlotViewModel.ProgramIndex), Category.Warn);
                    }
                }

                // The slot view-model is updated only after the handler reports success, so on
                // failure the slot keeps its old left id.
                result = await _ProgramsHandler.SetProgramEnvironment(EarSide.Left, programSlotViewModel.ProgramIndex, assignedEnvironmentId, true);
                if (result == true)
                {
                    programSlotViewModel.SetEnvironmentIDForSide(EarSide.Left, assignedEnvironmentId);
                }
            }
            else if (side.Equals(EarSide.Left) && (rightEnvId == 0 || IsBinauralOnlyEnvironment(rightEnvId) == false))
            {
                if (programSlotViewModel.ProgramIndex == 5)
                {
                    if (_SessionHandler.RightActiveProduct?.SupportedEnvironments?.Any(e => e?.EnvironmentID == environmentId) == true)
                    {
                        assignedEnvironmentId = environmentId;
                    }
                    else
                    {
                        string alternateEnvironment = _ConfigMan.GetAlternateEnvironmentID(environmentId);
                        assignedEnvironmentId = _SessionHandler.RightActiveProduct?.SupportedEnvironments?.FirstOrDefault(e => e?.XML_NAME_ID == alternateEnvironment)?.EnvironmentID ?? (short)0;
                    }
                }

                // Outside program index 5 assignedEnvironmentId stays 1, so this warning can fire
                // only after the lookup above finds nothing.
                if (assignedEnvironmentId == 0)
                {
                    ((ILogger)_Logger).Log(String.Format("Can't assign a valid environment for right side wireless product '{0}', ProgramIndex = {1}", _SessionHandler.RightActiveProduct?.ProductStore?.ModelName, programSlotViewModel.ProgramIndex), Category.Warn);
                }

                result = await _ProgramsHandler.SetProgramEnvironment(EarSide.Right, programSlotViewModel.ProgramIndex, assignedEnvironmentId, true);
                {
                    if (result == true)
                    {
                        programSlotViewModel.SetEnvironmentIDForSide(EarSide.Right, assignedEnvironmentId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns whatever JumpProgram reports, OR-ed over the calls made, or false when no call
        /// is made. It returns early only when both products report auto jump as disabled. A
        /// missing product yields null, which is not true, so it does not count as disabled.
        /// </summary>
        private async Task<bool> CheckJumpToPrograms()
        {
            bool hasleftREDelete = false;
            if (_SessionHandler?.LeftActiveProduct?.ProductStore?.IsDAIAutoJumpDisabled == true && _SessionHandler?.RightActiveProduct?.ProductStore?.IsDAIAutoJumpDisabled == true)
                return hasleftREDelete;

            // Index of the last program slot that has an environment on each side, or 0 when there
            // is none.
            int lastleftProgIndex = ProgramSlotViewModels.LastOrDefault(p => p.IsProgram && p.HasLeftEnvironment)?.ProgramIndex ?? 0;
            int lastrightProgIndex = ProgramSlotViewModels.LastOrDefault(p => p.IsProgram && p.HasRightEnvironment)?.ProgramIndex ?? 0;

            int maxlastProdIndex = Math.Max(lastleftProgIndex, lastrightProgIndex);
            // Despite their names, these hold the index of the last program whose environment on
            // that side is 9. They are 0 when there is no such program or when that side's product
            // disables auto jump.
            int firsEmptytleftProgIndex = _SessionHandler?.LeftActiveProduct?.ProductStore?.IsDAIAutoJumpDisabled == true ? 0 : ProgramSlotViewModels.LastOrDefault(p => p.IsProgram && p.LeftEnvironmentId == 9)?.ProgramIndex ?? 0;
            int firstEmptyRightProgIndex = _SessionHandler?.RightActiveProduct?.ProductStore?.IsDAIAutoJumpDisabled == true ? 0 : ProgramSlotViewModels.LastOrDefault(p => p.IsProgram && p.RightEnvironmentId == 9)?.ProgramIndex ?? 0;

            // Nothing to do when each side's environment-9 program is absent or already sits at
            // the highest last index. For example, with both last indexes at 4, left environment 9
            // at 4 and right at 0, the method returns false. If both are 0, it also returns here,
            // so below at least one is non-zero.
            if (((firsEmptytleftProgIndex == maxlastProdIndex) || (firsEmptytleftProgIndex == 0)) && ((firstEmptyRightProgIndex == maxlastProdIndex) || (firstEmptyRightProgIndex == 0)))
                return hasleftREDelete;

            // Right when only the right side has an environment-9 program, Left when only the left
            // does, otherwise Both.
            EarSide side = (firsEmptytleftProgIndex == 0) ? EarSide.Right : (firstEmptyRightProgIndex == 0) ? EarSide.Left : EarSide.Both;

            // check if the the source programs are monaural and different
            bool forceBothside = ((_SessionHandler.IsBinaural && lastleftProgIndex == lastrightProgIndex) && ((side.IsMonaural()) || (firsEmptytleftProgIndex == firstEmptyRightProgIndex)));

            // Example: binaural, both sides ending at program 4, left environment 9 at 2 and right
            // at 0. The side is Left, so one call JumpProgram(Both, 2, 4) handles both ears.
            if (forceBothside)
            {
                int sourceProgIdx = (firsEmptytleftProgIndex > 0) ? firsEmptytleftProgIndex : firstEmptyRightProgIndex;
                int destinationProgIdx = (firsEmptytleftProgIndex > 0) ? lastleftProgIndex : lastrightProgIndex;

                hasleftREDelete = await JumpProgram(EarSide.Both, sourceProgIdx, destinationProgIdx);
            }
            else
            {
                hasleftREDelete = await JumpProgram(EarSide.Left, firsEmptytleftProgIndex, lastleftProgIndex);
                // The right-side call is written before || so it always runs, even when the left
                // call already returned true.
                hasleftREDelete = await JumpProgram(EarSide.Right, firstEmptyRightProgIndex, lastrightProgIndex) || hasleftREDelete;
            }
            return hasleftREDelete;
        }
    }
}
