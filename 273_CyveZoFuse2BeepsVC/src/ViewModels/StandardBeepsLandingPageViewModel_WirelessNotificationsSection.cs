/*
 * Builds the Wireless Notifications header and its child rows, then derives the header's on state,
 * volume range and level for each ear from the first child row that is on for that ear. The header
 * holds the MelodyPlayer.WirelessPairingLevel feature when present and marks each ear that has any
 * wireless feature. Population must run after the rows exist, because the header's values are read
 * back from them.
 */
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Linq;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    // Partial class containing all the methods relative to the Wireless Notifications Section.
    public partial class StandardBeepsLandingPageViewModel
    {
        // Creates the header for the Wireless Notifications Section.
        private void CreateWirelessNotificationsSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.WirelessNotifications);
            if (melodyFeatureSideData != null && melodyFeatureSideData.Any())
            {
                // The pairing feature is optional; when it is missing, the header gets null for
                // both ears' features.
                var paringFeature = melodyFeatureSideData.FirstOrDefault(f => f.FeatureID == "MelodyPlayer.WirelessPairingLevel");
                // The two flags report whether any wireless feature exists on the left ear and on
                // the right ear.
                WirelessNotifications = new StandardBeepItemViewModel(GetString(StandardBeepsViewModelStringIDs.WirelessNotifications),
                                                                      paringFeature?.LeftMelodyFeature,
                                                                      paringFeature?.RightMelodyFeature,
                                                                      melodyFeatureSideData.Any(x => x.LeftMelodyFeature != null),
                                                                      melodyFeatureSideData.Any(x => x.RightMelodyFeature != null),
                                                                      null,
                                                                      StringService,
                                                                      _Session,
                                                                      _CrosBiCrosHandler,
                                                                      SoundManager,
                                                                      null)
                {
                    ItemType = StandardBeepsItemType.Wireless,
                    IsVolumeControl = true,
                };

                StandardBeepItems.Add(WirelessNotifications);
            }
        }

        // Populates the Wireless Notifications Section.
        // If there are no Wireless Notification Features, this section is not added to the list.
        private void PopulateWirelessNotificationsSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.WirelessNotifications);
            // With no wireless features nothing is done, which matches the case where no header
            // was created.
            if (melodyFeatureSideData != null && melodyFeatureSideData.Any())
            {
                // As named, isMonaural tracks a right-side feature and isHiSuppliedBinaural tracks
                // a left-side one; each gates the lookup for its ear below.
                bool isMonaural = melodyFeatureSideData.Any(x => x.RightMelodyFeature != null);
                bool isHiSuppliedBinaural = melodyFeatureSideData.Any(x => x.LeftMelodyFeature != null);

                foreach (MelodyFeatureSideData fsd in melodyFeatureSideData)
                {
                    // The phone ringing level feature gets no child row, so it never feeds the
                    // header's values.
                    if (fsd.FeatureID == "MelodyPlayer.BluetoothPhoneRingingLevel")
                    {
                        continue;
                    }

                    // Row sides and checkboxes are disabled for the ear that is simulated while
                    // the other ear is connected.
                    var notification = new StandardBeepItemViewModel(WirelessNotifications,
                                                                     fsd.LeftMelodyFeature,
                                                                     fsd.RightMelodyFeature,
                                                                     _Features,
                                                                     _CrosBiCrosHandler,
                                                                     fsd.Title,
                                                                     StringService,
                                                                     _Session,
                                                                     SoundManager,
                                                                     null)
                    {
                        ItemType = StandardBeepsItemType.Wireless,
                        IsLeftSideEnabled = !_IsLeftSimulatedWithRightConnected,
                        IsRightSideEnabled = !_IsRightSimulatedWithLeftConnected,
                        IsLeftSideCheckBoxEnabled = !_IsLeftSimulatedWithRightConnected,
                        IsRightSideCheckBoxEnabled = !_IsRightSimulatedWithLeftConnected
                    };

                    // Rows are added in the order of the filtered feature list, and that order
                    // decides which row comes first in the header lookup.
                    WirelessNotifications.Notifications.Add(notification);
                }

                // The header values are set between IsInitializing true and false, and the flag is
                // reset at the end.
                WirelessNotifications.IsInitializing = true;

                // Example: rows A (left off) and B (left on) make B's left feature the source, so
                // the header takes B's DBMin, DBMax and value. With no row on for the left, or no
                // left feature at all, the header's left side is switched off.
                var wirelessFeatureItem = isHiSuppliedBinaural
                    ? WirelessNotifications.Notifications.FirstOrDefault(item => item.IsLeftSideOn)
                    : null;

                var wirelessLeftFeature = wirelessFeatureItem?.LeftMelodyFeature as IMelodyFeature;
                WirelessNotifications.IsLeftSideOn = wirelessLeftFeature != null;
                if (WirelessNotifications.IsLeftSideOn)
                {
                    WirelessNotifications.MaximumVolumeLeft = wirelessLeftFeature.DBMax;
                    WirelessNotifications.MinimumVolumeLeft = wirelessLeftFeature.DBMin;
                    WirelessNotifications.VolumeLeft = Convert.ToInt32(wirelessLeftFeature.FeatureValue);
                    // The header side is enabled only when it is on; a side that is off keeps its
                    // earlier enabled state.
                    WirelessNotifications.IsLeftSideEnabled = !_IsLeftSimulatedWithRightConnected;
                }

                // The right ear repeats the same steps, using the first row that is on for the
                // right.
                wirelessFeatureItem = isMonaural
                    ? WirelessNotifications.Notifications.FirstOrDefault(item => item.IsRightSideOn)
                    : null;

                var wirelessRightFeature = wirelessFeatureItem?.RightMelodyFeature as IMelodyFeature;
                WirelessNotifications.IsRightSideOn = wirelessRightFeature != null;
                if (WirelessNotifications.IsRightSideOn)
                {
                    WirelessNotifications.MaximumVolumeRight = wirelessRightFeature.DBMax;
                    WirelessNotifications.MinimumVolumeRight = wirelessRightFeature.DBMin;
                    WirelessNotifications.VolumeRight = Convert.ToInt32(wirelessRightFeature.FeatureValue);
                    WirelessNotifications.IsRightSideEnabled = !_IsRightSimulatedWithLeftConnected;
                }

                WirelessNotifications.IsInitializing = false;
            }
        }
    }
}
