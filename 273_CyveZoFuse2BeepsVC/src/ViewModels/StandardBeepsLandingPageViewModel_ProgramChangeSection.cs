/*
 * Builds the Program Change header around the MelodyPlayer.Preset1Level feature and loads every
 * ProgramChange feature of both ears into it as non-UI features. The header's volume range,
 * current volume and on state are derived from these features. CROS rules are applied too: the
 * transmitter side gets a limited display, a disabled checkbox, the receiver's on state and the
 * receiver tooltip.
 */
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Globalization;
using System.Linq;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    // Partial class containing all the methods relative to the Program Change Section.
    public partial class StandardBeepsLandingPageViewModel
    {
        // Creates the header for the Program Change Section.
        private void CreateProgramChangeSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.ProgramChange);
            MelodyFeatureSideData programChangeFeature = melodyFeatureSideData?.FirstOrDefault(x => x.FeatureID == "MelodyPlayer.Preset1Level");
            if (programChangeFeature != null)
            {
                // The two flags tell the header which ears have the Preset1Level feature. The
                // header starts with CROS synchronization on in a CROS fitting and with no child
                // rows.
                ProgramChange = new StandardBeepItemViewModel(GetString(StandardBeepsViewModelStringIDs.ProgramChange),
                                                              programChangeFeature.LeftMelodyFeature,
                                                              programChangeFeature.RightMelodyFeature,
                                                              programChangeFeature.LeftMelodyFeature != null,
                                                              programChangeFeature.RightMelodyFeature != null,
                                                              _Features, // this header must be able to access the features handler
                                                              StringService, 
                                                              _Session,
                                                              _CrosBiCrosHandler,
                                                              SoundManager,
                                                              null)
                {
                    UseLeftCrosTxLimitedDisplay = false,
                    UseRightCrosTxLimitedDisplay = false,
                    IsCrosSynchronizeOn = _Session.FittingType == FittingTypes.CROS,
                    HasChildren = false
                };
                StandardBeepItems.Add(ProgramChange);
            }
        }

        // Populates the Program Change Section header.
        private void PopulateProgramChangeSection()
        {
            // Without the Preset1Level header there is nothing to populate, even when this
            // category has other features.
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.ProgramChange);
            if (ProgramChange != null && melodyFeatureSideData != null && melodyFeatureSideData.Any())
            {
                // isMonaural is true when any entry has a right feature and isHiSuppliedBinaural
                // is true when any entry has a left one. They decide which side's volume is read
                // below.
                var isMonaural = melodyFeatureSideData.Any(x => x.RightMelodyFeature != null);
                var isHiSuppliedBinaural = melodyFeatureSideData.Any(x => x.LeftMelodyFeature != null);

                // All changes below happen between IsInitializing true and false; keep the final
                // reset so the flag is not left set.
                ProgramChange.IsInitializing = true;
                // The lists are cleared first so they hold exactly this category's features, which
                // DetermineProgramChangeOnOffState counts.
                ProgramChange.RightSideNonUIFeatures.Clear();
                ProgramChange.LeftSideNonUIFeatures.Clear();
                foreach (MelodyFeatureSideData fsd in melodyFeatureSideData)
                {
                    if (fsd.RightMelodyFeature != null)
                    {
                        ProgramChange.RightSideNonUIFeatures.Add(fsd.RightMelodyFeature);
                    }

                    if (fsd.LeftMelodyFeature != null)
                    {
                        ProgramChange.LeftSideNonUIFeatures.Add(fsd.LeftMelodyFeature);
                    }
                }

                // The volume range and level come from the first entry only. Its side feature is
                // read directly, so that entry must carry the feature for each side being read.
                var firstFeatureSideData = melodyFeatureSideData.FirstOrDefault();

                if (isHiSuppliedBinaural && firstFeatureSideData != null)
                {
                    ProgramChange.MaximumVolumeLeft = firstFeatureSideData.LeftMelodyFeature.DBMax;
                    ProgramChange.MinimumVolumeLeft = firstFeatureSideData.LeftMelodyFeature.DBMin;
                    ProgramChange.VolumeLeft = Convert.ToInt32(firstFeatureSideData.LeftMelodyFeature.FeatureValue, CultureInfo.InvariantCulture);
                }

                if (isMonaural && firstFeatureSideData != null)
                {
                    ProgramChange.MaximumVolumeRight = firstFeatureSideData.RightMelodyFeature.DBMax;
                    ProgramChange.MinimumVolumeRight = firstFeatureSideData.RightMelodyFeature.DBMin;
                    ProgramChange.VolumeRight = Convert.ToInt32(firstFeatureSideData.RightMelodyFeature.FeatureValue, CultureInfo.InvariantCulture);
                }

                // A side is switched off when every feature in its list has the value 0 (DB_OFF).
                // For example, left values 0 and 0 turn it off, while 0 and 5 leave it unchanged.
                // An empty list also turns the side off, and no side is ever switched on here.
                DetermineProgramChangeOnOffState();

                ProgramChange.UseLeftCrosTxLimitedDisplay = IsLeftSideCrosTx;
                ProgramChange.IsLeftSideCheckBoxEnabled = !IsLeftSideCrosTx;
                ProgramChange.UseRightCrosTxLimitedDisplay = IsRightSideCrosTx;
                ProgramChange.IsRightSideCheckBoxEnabled = !IsRightSideCrosTx;

                if (_CrosBiCrosHandler.CrosBiCrosEnabled())
                {
                    // Example: the left side is the CROS transmitter and the right side is on, so
                    // the left side becomes on. The next line then leaves the right side as it is,
                    // because the right side is not the transmitter.
                    ProgramChange.IsLeftSideOn = IsLeftSideCrosTx ? ProgramChange.IsRightSideOn : ProgramChange.IsLeftSideOn;
                    ProgramChange.IsRightSideOn = IsRightSideCrosTx ? ProgramChange.IsLeftSideOn : ProgramChange.IsRightSideOn;
                }

                if (IsLeftSideCrosTx || IsRightSideCrosTx)
                    ProgramChange.ToolTip = this.GetString(StandardBeepsViewModelStringIDs.BeepsControlledByReceiver);

                ProgramChange.IsInitializing = false;
            }
        }
    }
}
