/*
 * Builds the Volume Control header as an empty container and adds one child row for each
 * VolumeControl melody feature of either ear. Each row gets CROS handling: the transmitter side
 * has a limited display, a disabled checkbox and a mirrored on state, and the row gets the
 * receiver tooltip. A row side is enabled only when that side is on and not simulated beside a
 * connected ear.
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
        // Creates the header for the Volume Control Section.
        private void CreateVolumeControlSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.VolumeControl);
            if (melodyFeatureSideData != null && melodyFeatureSideData.Any())
            {
                // The header gets no features and no features handler; the rows carry the per-side
                // features.
                VolumeControl = new StandardBeepItemViewModel(GetString(StandardBeepsViewModelStringIDs.VolumeControl),
                                                              null,
                                                              null,
                                                              false,
                                                              false,
                                                              null, // this header does not need access to the features handler
                                                              StringService,
                                                              _Session,
                                                              _CrosBiCrosHandler,
                                                              SoundManager,
                                                              null);
                StandardBeepItems.Add(VolumeControl);
            }
        }

        // Populates the Volume Control Section header.
        private void PopulateVolumeControlSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.VolumeControl);
            // An empty category list gives the ForEach nothing to do. When features exist,
            // CreateVolumeControlSection has already made the header.
            melodyFeatureSideData?.ForEach(fsd =>
            {
                var notification = new StandardBeepItemViewModel(VolumeControl,
                                                                 fsd.LeftMelodyFeature,
                                                                 fsd.RightMelodyFeature,
                                                                 _Features,
                                                                 _CrosBiCrosHandler,
                                                                 fsd.Title,
                                                                 StringService,
                                                                 _Session,
                                                                 SoundManager,
                                                                 null);

                // For each checkbox the CROS assignment comes after the simulation one, so the
                // checkbox ends up enabled exactly when that side is not the CROS transmitter.
                notification.IsLeftSideCheckBoxEnabled = !_IsLeftSimulatedWithRightConnected;
                notification.UseLeftCrosTxLimitedDisplay = IsLeftSideCrosTx;
                notification.IsLeftSideCheckBoxEnabled = !IsLeftSideCrosTx;
                notification.IsRightSideCheckBoxEnabled = !_IsRightSimulatedWithLeftConnected;
                notification.UseRightCrosTxLimitedDisplay = IsRightSideCrosTx;
                notification.IsRightSideCheckBoxEnabled = !IsRightSideCrosTx;

                if (_CrosBiCrosHandler.CrosBiCrosEnabled())
                {
                    // When CROS/BiCROS is enabled, the transmitter copies the other side's on
                    // state. If the left side is not flagged as transmitter, the right side copies
                    // the left, including when neither side is flagged.
                    if (IsLeftSideCrosTx)
                        notification.IsLeftSideOn = notification.IsRightSideOn;
                    else
                        notification.IsRightSideOn = notification.IsLeftSideOn;
                }

                // Set for each row from the fitting type, in the same way as the Program Change
                // header.
                notification.IsCrosSynchronizeOn = _Session.FittingType == FittingTypes.CROS;

                if (IsLeftSideCrosTx || IsRightSideCrosTx)
                    notification.ToolTip = this.GetString(StandardBeepsViewModelStringIDs.BeepsControlledByReceiver);

                // This is computed after the mirroring above, so a mirrored on state decides
                // whether the side can be edited; a side that is off stays disabled.
                notification.IsLeftSideEnabled = !_IsLeftSimulatedWithRightConnected && notification.IsLeftSideOn;
                notification.IsRightSideEnabled = !_IsRightSimulatedWithLeftConnected && notification.IsRightSideOn;

                VolumeControl.Notifications.Add(notification);
            });
        }
    }
}
