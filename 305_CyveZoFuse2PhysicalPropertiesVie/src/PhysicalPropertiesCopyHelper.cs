/*
 * Copies the physical-property selections from one ear side's options view model to the other
 * side's. Copy picks the source and destination from the side argument. If the source shows a
 * selected vent/dome, it then aligns the earpiece type, vent/dome, tube and dome size. It copies
 * bands quantity, max gain and max output separately from that check. Each private helper sets one
 * Selected property on the destination, matching items by StringID, by list position or by Value,
 * and most fall back to the destination's first item when no match or position applies.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    public static class PhysicalPropertiesCopyHelper
    {
        /// <summary>
        /// sourceSide names the side to copy from. Left copies onto the right view model and Right
        /// copies onto the left one.
        /// </summary>
        public static void Copy(EarSide sourceSide, PhysicalPropertiesOptionsSideViewModel leftSinglePhysicalPropertiesViewModel,
                    PhysicalPropertiesOptionsSideViewModel rightSinglePhysicalPropertiesViewModel)
        {
            PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel = null;
            PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel = null;

            // Only Left and Right are mapped. Any other EarSide value leaves both references null,
            // so the null check below skips all copying.
            if (sourceSide == EarSide.Left)
            {
                sourcePhysicalPropertiesOptionsSideViewModel = leftSinglePhysicalPropertiesViewModel;
                destinationPhysicalPropertiesOptionsSideViewModel = rightSinglePhysicalPropertiesViewModel;
            }
            else if (sourceSide == EarSide.Right)
            {
                sourcePhysicalPropertiesOptionsSideViewModel = rightSinglePhysicalPropertiesViewModel;
                destinationPhysicalPropertiesOptionsSideViewModel = leftSinglePhysicalPropertiesViewModel;
            }


            if (sourcePhysicalPropertiesOptionsSideViewModel != null)
            {
                #region Earpiece

                // Earpiece, vent/dome, tube and dome size copying all require a destination and a
                // visible, selected vent/dome on the source.
                if (destinationPhysicalPropertiesOptionsSideViewModel != null &&
                    sourcePhysicalPropertiesOptionsSideViewModel.IsVentsDomesVisible &&
                    sourcePhysicalPropertiesOptionsSideViewModel.SelectedVentDome != null)
                {
                    // Earpiece types are compared only when both sides show the earpiece selector.
                    // Each selected item is read as a segmented item that carries an Earpiece.
                    if (sourcePhysicalPropertiesOptionsSideViewModel.IsEarpieceTypeVisible &&
                        destinationPhysicalPropertiesOptionsSideViewModel.IsEarpieceTypeVisible)
                    {
                        var sourceEarpieceTypeSelectedEarpiece =
                            sourcePhysicalPropertiesOptionsSideViewModel.EarpieceTypeSelector.SelectedItem as
                            Fuse3.Controls.Extended.Interfaces.ISegmentedItemViewModel<Fuse2.UICommon.Earpiece>;

                        var destinationEarpieceTypeSelectedEarpiece =
                            destinationPhysicalPropertiesOptionsSideViewModel.EarpieceTypeSelector.SelectedItem as
                            Fuse3.Controls.Extended.Interfaces.ISegmentedItemViewModel<Fuse2.UICommon.Earpiece>;


                        // Only a differing earpiece type triggers EarPieceTypeChanged. An equal
                        // type leaves the destination's selector untouched.
                        if (sourceEarpieceTypeSelectedEarpiece.Content.EarpieceType != destinationEarpieceTypeSelectedEarpiece.Content.EarpieceType)
                        {
                            // The side passed is the opposite of the source, which is the
                            // destination's own side. This step runs before the vent/dome step, so
                            // the vent/dome match works on the destination's state after the
                            // earpiece change.
                            destinationPhysicalPropertiesOptionsSideViewModel.EarPieceTypeChanged(
                            sourceSide.ReturnOppositeSide(), sourceEarpieceTypeSelectedEarpiece.Content);
                        }
                    }


                    #endregion


                    #region Vents and domes

                    // The vent/dome is copied only when the destination list has an image item
                    // with the same StringID. Otherwise the destination keeps its current
                    // vent/dome and has no fallback.
                    if (CanDestinationBeSetToSourceVentDome(sourcePhysicalPropertiesOptionsSideViewModel, destinationPhysicalPropertiesOptionsSideViewModel))
                    {
                        SetDestinationToSourceVentDomes(sourcePhysicalPropertiesOptionsSideViewModel, destinationPhysicalPropertiesOptionsSideViewModel);
                    }

                    #endregion

                    #region Tubes           

                    // Besides a visible, selected tube, tube copying also requires that the source
                    // allows tube length changes.
                    if (sourcePhysicalPropertiesOptionsSideViewModel.CanChangeTubeLength &&
                        sourcePhysicalPropertiesOptionsSideViewModel.IsTubesVisible
                        && sourcePhysicalPropertiesOptionsSideViewModel.SelectedTube != null)
                    {
                        SetDestinationToSourceTube(sourcePhysicalPropertiesOptionsSideViewModel, destinationPhysicalPropertiesOptionsSideViewModel);
                    }

                    #endregion

                    #region Dome Size

                    // Dome size needs a visible, selected dome size on the source. The
                    // destination's dome size visibility is not checked here.
                    if (sourcePhysicalPropertiesOptionsSideViewModel.IsDomeSizesVisible &&
                        sourcePhysicalPropertiesOptionsSideViewModel.SelectedDomeSize != null)
                    {
                        SetDestinationToSourceDomeSize(sourcePhysicalPropertiesOptionsSideViewModel, destinationPhysicalPropertiesOptionsSideViewModel);
                    }
                }

                #endregion

                #region Bands Quantity

                // This block and the two after it sit outside the vent/dome condition. Each runs
                // whenever the source shows that control with a selection.
                if (sourcePhysicalPropertiesOptionsSideViewModel.IsBandsQuantityVisible
                    && sourcePhysicalPropertiesOptionsSideViewModel.SelectedBandsQuantity != null)
                {
                    SetDestinationToSourceBrandsQuantity(sourcePhysicalPropertiesOptionsSideViewModel, destinationPhysicalPropertiesOptionsSideViewModel);
                }

                #endregion

                #region Max gain

                // Max gain is copied through the same Value match with first-item fallback as
                // bands quantity.
                if (sourcePhysicalPropertiesOptionsSideViewModel.IsMaxGainVisible &&
                    sourcePhysicalPropertiesOptionsSideViewModel.SelectedMaxGain != null)
                {
                    SetDestinationToSourceMaxGain(sourcePhysicalPropertiesOptionsSideViewModel, destinationPhysicalPropertiesOptionsSideViewModel);
                }

                #endregion

                #region Max output

                if (sourcePhysicalPropertiesOptionsSideViewModel.IsMaxOutputVisible &&
                    sourcePhysicalPropertiesOptionsSideViewModel.SelectedMaxOutput != null)
                {
                    SetDestinationToSourceMaxOutput(sourcePhysicalPropertiesOptionsSideViewModel, destinationPhysicalPropertiesOptionsSideViewModel);
                }
            }

            #endregion
        }

        /// <summary>
        /// Uses the same predicate as SetDestinationToSourceVentDomes, so a true result means that
        /// method will find a match. The type test skips entries that are not image items, such as
        /// separators or text entries.
        /// </summary>
        private static bool CanDestinationBeSetToSourceVentDome(PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel, PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel)
        {
            return destinationPhysicalPropertiesOptionsSideViewModel.VentsDomes.Any(ventsDomesI =>
                        ventsDomesI is PhysicalPropertiesComboBoxItemImageViewModel &&
                        ((PhysicalPropertiesComboBoxItemImageViewModel)ventsDomesI).Content.StringID ==
                        sourcePhysicalPropertiesOptionsSideViewModel.SelectedVentDome.Content.StringID);
        }

        [SuppressMessage("Style", "IDE0037:Use inferred member name", Justification = "<Pending>")]
        private static void SetDestinationToSourceVentDomes(PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel, PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel)
        {
            // The first destination image item whose Content.StringID equals that of the source
            // selection is chosen. Matching is by identifier, not by object reference.
            destinationPhysicalPropertiesOptionsSideViewModel.SelectedVentDome =
                destinationPhysicalPropertiesOptionsSideViewModel.VentsDomes.Where(ventsDomesI =>
                        ventsDomesI is PhysicalPropertiesComboBoxItemImageViewModel &&
                        ((PhysicalPropertiesComboBoxItemImageViewModel)ventsDomesI).Content.StringID ==
                        sourcePhysicalPropertiesOptionsSideViewModel.SelectedVentDome.Content.StringID).FirstOrDefault() as PhysicalPropertiesComboBoxItemImageViewModel;
        }

        [SuppressMessage("Style", "IDE0037:Use inferred member name", Justification = "<Pending>")]
        private static void SetDestinationToSourceTube(PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel, PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel)
        {
            // Finds the source selection in the source's own Tubes list by StringID, so the index
            // below is a position in that list.
            var sourceModelSelectedTube = sourcePhysicalPropertiesOptionsSideViewModel.Tubes.Where(tubesI =>
                            tubesI is PhysicalPropertiesComboBoxItemImageViewModel &&
                            ((PhysicalPropertiesComboBoxItemImageViewModel)tubesI).Content.StringID ==
                            sourcePhysicalPropertiesOptionsSideViewModel.SelectedTube.Content.StringID).FirstOrDefault() as PhysicalPropertiesComboBoxItemImageViewModel;


            // When both lists have the same length they are treated as parallel, and the selection
            // is copied by position. For example, with three tubes on each side and the source on
            // index 1, the destination gets Tubes[1].
            if (sourcePhysicalPropertiesOptionsSideViewModel.Tubes.Count == destinationPhysicalPropertiesOptionsSideViewModel.Tubes.Count)
            {
                var sourceTubeIndex = sourcePhysicalPropertiesOptionsSideViewModel.Tubes.IndexOf(sourceModelSelectedTube);
                if (sourceTubeIndex < destinationPhysicalPropertiesOptionsSideViewModel.Tubes.Count)
                {
                    destinationPhysicalPropertiesOptionsSideViewModel.SelectedTube =
                        destinationPhysicalPropertiesOptionsSideViewModel.Tubes[sourceTubeIndex] as PhysicalPropertiesComboBoxItemImageViewModel;
                }
            }
            else if (destinationPhysicalPropertiesOptionsSideViewModel.Tubes.Count > 0)
            {
                // Lists of different length fall back to the destination's first tube. An empty
                // destination list leaves its selection unchanged.
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedTube =
                    destinationPhysicalPropertiesOptionsSideViewModel.Tubes[0] as PhysicalPropertiesComboBoxItemImageViewModel;
            }
        }

        private static void SetDestinationToSourceDomeSize(PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel, PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel)
        {
            // Uses the same positional scheme as tubes, but the StringID lookup runs only when the
            // counts match. For example, with four sizes per side and the source on index 2, the
            // destination's DomeSizes[2] is selected.
            if (sourcePhysicalPropertiesOptionsSideViewModel.DomeSizes.Count == destinationPhysicalPropertiesOptionsSideViewModel.DomeSizes.Count)
            {
                var sourceModelSelectedDomeSize = sourcePhysicalPropertiesOptionsSideViewModel.DomeSizes.Where(domeSizeI =>
                            domeSizeI is PhysicalPropertiesComboBoxItemImageViewModel &&
                            ((PhysicalPropertiesComboBoxItemImageViewModel)domeSizeI).Content.StringID ==
                            sourcePhysicalPropertiesOptionsSideViewModel.SelectedDomeSize.Content.StringID).FirstOrDefault();

                var sourceDomeSizeIndex =
                    sourcePhysicalPropertiesOptionsSideViewModel.DomeSizes.IndexOf(sourceModelSelectedDomeSize);

                if (sourceDomeSizeIndex < destinationPhysicalPropertiesOptionsSideViewModel.DomeSizes.Count)
                {
                    destinationPhysicalPropertiesOptionsSideViewModel.SelectedDomeSize =
                        destinationPhysicalPropertiesOptionsSideViewModel.DomeSizes[sourceDomeSizeIndex] as
                        PhysicalPropertiesComboBoxItemImageViewModel;
                }
            }
            else if (destinationPhysicalPropertiesOptionsSideViewModel.DomeSizes.Count > 0)
            {
                // When the counts differ, the destination's first dome size is selected. An empty
                // list changes nothing.
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedDomeSize =
                    destinationPhysicalPropertiesOptionsSideViewModel.DomeSizes[0] as
                    PhysicalPropertiesComboBoxItemImageViewModel;
            }
        }

        /// <summary>
        /// Bands quantities are matched by Value, not by position, so a destination list of
        /// different length or order can still hold the same value. With no match the first
        /// destination entry is chosen, and with an empty list nothing changes.
        /// </summary>
        private static void SetDestinationToSourceBrandsQuantity(PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel, PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel)
        {
            var item = destinationPhysicalPropertiesOptionsSideViewModel.BandsQuantities.Where(
                b => b.Value == sourcePhysicalPropertiesOptionsSideViewModel.SelectedBandsQuantity.Value).FirstOrDefault();

            if (item != null)
            {
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedBandsQuantity = item;
            }
            else if (destinationPhysicalPropertiesOptionsSideViewModel.BandsQuantities.Count > 0)
            {
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedBandsQuantity =
                    destinationPhysicalPropertiesOptionsSideViewModel.BandsQuantities[0];
            }
        }

        /// <summary>
        /// Same Value match with first-item fallback as bands quantity, applied to MaxGains.
        /// </summary>
        private static void SetDestinationToSourceMaxGain(PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel, PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel)
        {
            var item = destinationPhysicalPropertiesOptionsSideViewModel.MaxGains.Where(
                b => b.Value == sourcePhysicalPropertiesOptionsSideViewModel.SelectedMaxGain.Value).FirstOrDefault();
            if (item != null)
            {
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedMaxGain = item;
            }
            else if (destinationPhysicalPropertiesOptionsSideViewModel.MaxGains.Count > 0)
            {
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedMaxGain =
                    destinationPhysicalPropertiesOptionsSideViewModel.MaxGains[0];
            }
        }

        /// <summary>
        /// Same Value match with first-item fallback, applied to MaxOutputs. For example, a source
        /// value that the destination lacks selects MaxOutputs[0].
        /// </summary>
        private static void SetDestinationToSourceMaxOutput(PhysicalPropertiesOptionsSideViewModel sourcePhysicalPropertiesOptionsSideViewModel, PhysicalPropertiesOptionsSideViewModel destinationPhysicalPropertiesOptionsSideViewModel)
        {
            var item = destinationPhysicalPropertiesOptionsSideViewModel.MaxOutputs.Where(
                b => b.Value == sourcePhysicalPropertiesOptionsSideViewModel.SelectedMaxOutput.Value).FirstOrDefault();

            if (item != null)
            {
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedMaxOutput = item;
            }
            else if (destinationPhysicalPropertiesOptionsSideViewModel.MaxOutputs.Count > 0)
            {
                destinationPhysicalPropertiesOptionsSideViewModel.SelectedMaxOutput =
                    destinationPhysicalPropertiesOptionsSideViewModel.MaxOutputs[0];
            }
        }
    }
}
