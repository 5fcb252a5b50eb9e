using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        /// <summary>
        /// Syncs the binaural features of a program with the matching program on the other side.
        /// Features the other side does not have are switched off on this program.
        /// </summary>
        /// <param name="program"></param>
        /// <param name="otherSideProgram">The matching program on the other side.</param>
        /// <param name="preserveE2E">Programs can disable E2E themselves when the 'enable E2E' toggle is disabled.  In that scenario only the
        /// E2E toggles are synced, so those settings are preserved.</param>        
        private async Task SyncProgramPairAfterChangeInOnePair(Program program, Program otherSideProgram, bool preserveE2E)
        {
            // True only when the caller asks to preserve E2E and linking is off for the session;
            // the two E2E toggles are then the only features synced.
            bool onlyDisableE2E = preserveE2E && !Session.IsEarToEarEnabled;

            // Only binaural features stored on the device are considered; features of any other
            // data type are never touched here.
            foreach (var feature in program?.Features?.Where(f => f.NeedsBinaural && f.DataType == FeatureDataType.HearingDevice))
            {
                // The device check comes before the E2E filter, so a feature missing on the other
                // side is switched off even when only the E2E toggles are being synced.
                if (!otherSideProgram.HasFeature(feature.FeatureID))
                {
                    await SetFeatureOnProgram(program.Side,
                        program.ProgramIndex,
                        feature.FeatureID,
                        false);
                    continue;
                }

                // With linking off, every other binaural feature is left as it is on both sides.
                if (onlyDisableE2E &&
                    feature.FeatureID != "E2E.EVFT.Synchronized" &&
                    feature.FeatureID != "E2E.IsMSVCEnabled")
                    continue;

                // Step 1: change the other side program to reflect this program's change
                await SetFeatureOnProgram(otherSideProgram.Side,
                    otherSideProgram.ProgramIndex,
                    feature.FeatureID,
                    Session.IsEarToEarEnabled);

                // Step 2: change the relevant side of the pair to reflect this program's change
                await SetFeatureOnProgram(program.Side,
                    program.ProgramIndex,
                    feature.FeatureID,
                    Session.IsEarToEarEnabled);
            }
        }

        private async Task SetDirectionalityDefault(Program program)
        {
            var featureDirectionality = program?.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
            // The default is applied only when the value is a FeatureValue whose IsVisible is
            // false; a missing feature or any other value type is skipped.
            if ((featureDirectionality?.FeatureValue as FeatureValue)?.IsVisible == false)
            {
                await SetFeatureOnProgram(program.Side,
                    program.ProgramIndex,
                    "Directionality",
                    featureDirectionality.DefaultFeatureValue);
            }
        }
    }
}
