/*
 * Builds the Smart Start header from the MelodyPlayer.DelayedActivationLevel feature and takes its
 * volume range and level for each ear. It then adds the DelayedActivationLength feature as a child
 * row and uses the DelayedActivation feature as each ear's on/off switch. Population returns early
 * when no header was made. The child row is enabled on a side only while that side's switch is on
 * and the side is not simulated beside a connected ear.
 */
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    // Partial class containing all the methods relative to the Smart Start Section.
    public partial class StandardBeepsLandingPageViewModel
    {
        // Creates the header for the Smart Start Section.
        // Possible Wrapper for the Delayed Activation Level Melody
        // This Wrapper contains the Delayed Activation Level Melody and the Delayed Activation Time Period Melody.
        private void CreateSmartStartSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.DelayedActivation);
            var smartStartFeature = melodyFeatureSideData?.FirstOrDefault(x => x.FeatureID == "MelodyPlayer.DelayedActivationLevel");

            // Without the level feature there is no Smart Start header, even if the length or
            // activation features exist.
            if (smartStartFeature != null)
            {

                SmartStart = new StandardBeepItemViewModel(GetString(StandardBeepsViewModelStringIDs.SmartStart),
                                                           smartStartFeature.LeftMelodyFeature,
                                                           smartStartFeature.RightMelodyFeature,
                                                           smartStartFeature.LeftMelodyFeature != null,
                                                           smartStartFeature.RightMelodyFeature != null,
                                                           _Features, // this header must be able to access the features handler
                                                           StringService,
                                                           _Session,
                                                           _CrosBiCrosHandler,
                                                           SoundManager,
                                                           null);
                StandardBeepItems.Add(SmartStart);

                // The volume limits and levels are written while IsInitializing is true, and the
                // flag is reset right after.
                SmartStart.IsInitializing = true;

                // Each ear gets its own range and level; an ear without the feature keeps whatever
                // the header had from construction.
                if (smartStartFeature.LeftMelodyFeature != null)
                {
                    SmartStart.MaximumVolumeLeft = smartStartFeature.LeftMelodyFeature.DBMax;
                    SmartStart.MinimumVolumeLeft = smartStartFeature.LeftMelodyFeature.DBMin;
                    SmartStart.VolumeLeft = Convert.ToInt32(smartStartFeature.LeftMelodyFeature.FeatureValue);
                }

                if (smartStartFeature.RightMelodyFeature != null)
                {
                    SmartStart.MaximumVolumeRight = smartStartFeature.RightMelodyFeature.DBMax;
                    SmartStart.MinimumVolumeRight = smartStartFeature.RightMelodyFeature.DBMin;
                    SmartStart.VolumeRight = Convert.ToInt32(smartStartFeature.RightMelodyFeature.FeatureValue);
                }
                SmartStart.IsInitializing = false;
            }
        }

        // Populates the Smart Start Section.
        private void PopulateSmartStartSection()
        {
            if (SmartStart == null)
                return;

            var smartStartLengthFeature = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.DelayedActivation)
                ?.FirstOrDefault(x => x.FeatureID == "MelodyPlayer.DelayedActivationLength");

            StandardBeepItemViewModel volumeNotification = null;
            // The length row is optional. When it is absent, volumeNotification stays null and
            // only the on/off state is updated below.
            if (smartStartLengthFeature != null)
            {
                volumeNotification = new StandardBeepItemViewModel(SmartStart,
                                                                   smartStartLengthFeature.LeftMelodyFeature,
                                                                   smartStartLengthFeature.RightMelodyFeature,
                                                                   _Features,
                                                                   _CrosBiCrosHandler,
                                                                   smartStartLengthFeature.Title,
                                                                   StringService,
                                                                   _Session,
                                                                   SoundManager,
                                                                   null);
                SmartStart.Notifications.Add(volumeNotification);
            }

            var activationFeature = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.DelayedActivation)
                ?.FirstOrDefault(x => x.FeatureID == "MelodyPlayer.DelayedActivation");
            // The activation feature supplies the on/off state. It is kept as a non-UI feature for
            // each side and is not added as a row.
            if (activationFeature != null)
            {
                IFeature leftSide = activationFeature.LeftMelodyFeature;
                IFeature rightSide = activationFeature.RightMelodyFeature;

                SmartStart.IsInitializing = true;

                // Both lists are cleared first so each holds at most the single activation feature
                // for its side.
                SmartStart.RightSideNonUIFeatures.Clear();
                SmartStart.LeftSideNonUIFeatures.Clear();

                if (leftSide != null)
                {
                    SmartStart.LeftSideNonUIFeatures.Add(leftSide);

                    // The feature value is read as a boolean, so it must be convertible by
                    // Convert.ToBoolean, such as a bool or the text True or False.
                    SmartStart.IsLeftSideOn = Convert.ToBoolean(leftSide.FeatureValue);

                    if (volumeNotification != null)
                    {
                        // while on we enable the items.
                        volumeNotification.IsLeftSideEnabled = (SmartStart.IsLeftSideOn && !_IsLeftSimulatedWithRightConnected);
                    }
                }

                // The right ear follows the same steps; an ear without the activation feature
                // keeps the on state the header had from construction.
                if (rightSide != null)
                {
                    SmartStart.RightSideNonUIFeatures.Add(rightSide);

                    SmartStart.IsRightSideOn = Convert.ToBoolean(rightSide.FeatureValue);

                    if (volumeNotification != null)
                    {
                        volumeNotification.IsRightSideEnabled = (SmartStart.IsRightSideOn && !_IsRightSimulatedWithLeftConnected);
                    }
                }
            }
            // The reset runs whether or not the activation feature exists, so the flag is always
            // cleared once a header is present.
            SmartStart.IsInitializing = false;
        }
    }
}
