/*
 * Builds the Low Battery Warning header from the MelodyPlayer.LowBatWarningLevel feature and adds
 * a child row for every other BatteryWarning feature. The create step runs from SetupPage and the
 * populate step from InitializePage. Population relies on the header made earlier and also narrows
 * which header sides stay enabled, based on each side's on state.
 */
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System.Linq;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public partial class StandardBeepsLandingPageViewModel
    {
        // Creates the header of the Low Battery Warning section.
        // Possible Wrapper for the Low Battery Warning Level Melody
        // The Low Battery Warning Wrapper consists of a combination of features to create one Wrapper.
        private void CreateLowBatteryWarningSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.BatteryWarning);
            if (melodyFeatureSideData != null && melodyFeatureSideData.Any())
            {
                // The header exists only when the LowBatWarningLevel feature is present on at
                // least one ear; other battery features alone do not create it.
                MelodyFeatureSideData mfsd = melodyFeatureSideData.FirstOrDefault(x => x.FeatureID == "MelodyPlayer.LowBatWarningLevel");
                if (mfsd != null)
                {
                    // isMonaural is true when the right ear supplies the feature and
                    // isHiSuppliedBinaural is true when the left ear does; both are passed to the
                    // header as they are.
                    bool isMonaural = mfsd.RightMelodyFeature != null;
                    bool isHiSuppliedBinaural = mfsd.LeftMelodyFeature != null;
                    LowBatteryWarning = new StandardBeepItemViewModel(mfsd.Title,
                                                                      mfsd.LeftMelodyFeature,
                                                                      mfsd.RightMelodyFeature,
                                                                      isHiSuppliedBinaural,
                                                                      isMonaural,
                                                                      _Features, // this header must be able to access the features handler
                                                                      StringService,
                                                                      _Session,
                                                                      _CrosBiCrosHandler,
                                                                      SoundManager,
                                                                      null);
                    // The header is added to StandardBeepItems as soon as it is created, so the
                    // page order follows the order of the create calls in SetupPage.
                    StandardBeepItems.Add(LowBatteryWarning);
                }
            }
        }

        // Populates the low battery warning section.
        private void PopulateLowBatteryWarningSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.BatteryWarning);
            if (melodyFeatureSideData != null && melodyFeatureSideData.Any())
            {
                // More than one entry means there is at least one feature besides the header's
                // own, so the header is marked as having children.
                if (melodyFeatureSideData.Count > 1)
                {
                    LowBatteryWarning.HasChildren = true;
                }

                foreach (MelodyFeatureSideData fsd in melodyFeatureSideData)
                {
                    // Skips over the creation of the Low Battery Warning Standard Beep as it was already created in the CreateLowBatteryWarningSection
                    if (fsd.MelodyFeature.FeatureID == "MelodyPlayer.LowBatWarningLevel")
                    {
                        continue;
                    }

                    // Each child row disables the side and checkbox of an ear that is simulated
                    // while the other ear is connected.
                    var notification = new StandardBeepItemViewModel(LowBatteryWarning,
                                                                     fsd.LeftMelodyFeature,
                                                                     fsd.RightMelodyFeature,
                                                                     _Features, // this item must be able to access the features handler
                                                                     _CrosBiCrosHandler,
                                                                     fsd.Title,
                                                                     StringService,
                                                                     _Session,
                                                                     SoundManager,
                                                                     null)
                    {
                        IsLeftSideEnabled = !_IsLeftSimulatedWithRightConnected,
                        IsLeftSideCheckBoxEnabled = !_IsLeftSimulatedWithRightConnected,
                        IsRightSideEnabled = !_IsRightSimulatedWithLeftConnected,
                        IsRightSideCheckBoxEnabled = !_IsRightSimulatedWithLeftConnected,
                    };

                    // A header side that is off is disabled, and a side that is on keeps its
                    // enabled state. These checks repeat for each child row with the same result,
                    // and with only the level feature present they never run.
                    if (!LowBatteryWarning.IsRightSideOn)
                    {
                        LowBatteryWarning.IsRightSideEnabled = false;
                    }

                    if (!LowBatteryWarning.IsLeftSideOn)
                    {
                        LowBatteryWarning.IsLeftSideEnabled = false;
                    }

                    // The header checkboxes follow only the simulated-side flags, whether or not
                    // the side is on.
                    LowBatteryWarning.IsLeftSideCheckBoxEnabled = !_IsLeftSimulatedWithRightConnected;
                    LowBatteryWarning.IsRightSideCheckBoxEnabled = !_IsRightSimulatedWithLeftConnected;

                    LowBatteryWarning.Notifications.Add(notification);
                }
            }
        }
    }
}
