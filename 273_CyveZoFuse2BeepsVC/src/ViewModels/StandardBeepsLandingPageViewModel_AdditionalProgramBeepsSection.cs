/*
 * Builds the Additional Program Beeps header and fills it with one child row for each ProgramBeeps
 * melody feature found on either ear. SetupPage runs the create step and InitializePage later runs
 * the populate step, so the header exists before rows are added to it. Both steps read the shared
 * _FeaturesBySide map and the simulated-side flags last set by IsOneSideSimulatedOneSideConnected.
 */
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System.Linq;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    // Partial class containing all the methods relative to the Additional Program Beeps Section.
    public partial class StandardBeepsLandingPageViewModel
    {
        // Creates the header for the Additional Program Beeps Section.
        private void CreateAdditionalProgramBeepsSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.ProgramBeeps);
            // The header is only created when at least one ProgramBeeps feature exists on either
            // side; with none, AdditionalProgramBeeps stays null and is left out of
            // StandardBeepItems.
            if (melodyFeatureSideData != null && melodyFeatureSideData.Any())
            {
                // The header gets no melody features and no features handler; the rows added
                // during population carry the per-side features.
                AdditionalProgramBeeps = new StandardBeepItemViewModel(GetString(StandardBeepsViewModelStringIDs.AdditionalProgramBeeps),
                                                                       null,
                                                                       null,
                                                                       false,
                                                                       false,
                                                                       null,
                                                                       StringService,
                                                                       _Session,
                                                                       _CrosBiCrosHandler,
                                                                       SoundManager,
                                                                       null);
                // A side that is simulated while the other side is connected is disabled, so only
                // the connected instrument can be edited.
                AdditionalProgramBeeps.IsLeftSideEnabled = !_IsLeftSimulatedWithRightConnected;
                AdditionalProgramBeeps.IsRightSideEnabled = !_IsRightSimulatedWithLeftConnected;
                StandardBeepItems.Add(AdditionalProgramBeeps);
            }
        }

        // Populates the Additional Program Beeps Section header.
        private void PopulateAdditionalProgramBeepsSection()
        {
            var melodyFeatureSideData = GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory.ProgramBeeps);
            // Each MelodyFeatureSideData becomes one row with its left and right features, and
            // either one can be null when only one ear has that feature.
            melodyFeatureSideData?.ForEach(fsd =>
            {
                // A row's side and that side's checkbox follow the same simulated-side flag, so
                // the row is fully disabled for a simulated ear.
                var notification = new StandardBeepItemViewModel(AdditionalProgramBeeps,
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
                    IsLeftSideEnabled = !_IsLeftSimulatedWithRightConnected,
                    IsLeftSideCheckBoxEnabled = !_IsLeftSimulatedWithRightConnected,
                    IsRightSideEnabled = !_IsRightSimulatedWithLeftConnected,
                    IsRightSideCheckBoxEnabled = !_IsRightSimulatedWithLeftConnected
                };

                AdditionalProgramBeeps.Notifications.Add(notification);
            });
        }
    }
}
