/*
 * Brings a product's program features into a consistent state. For each program, visible binaural
 * choice features whose current value needs binaural operation are reset to their default value,
 * and that value is written to the device through FeaturesHandler. After that, directionality
 * visibility is refreshed and, if needed, the binaural noise-in-speech features are reset. A
 * second method sets the frequency lowering level to "LevelOff" when that value is offered and not
 * already selected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIProgramsHandler : FittingAPIBase, IFittingAPIProgramsHandler
    {
        /// <summary>
        /// BinauralVisibility where FuseLib does not convert correctly.
        /// Here we need to take care of the conversion ourselves.
        /// </summary>
        /// <param name="ap"></param>
        /// <returns></returns>
        public async Task FixProgramsFeatures(ActiveProduct ap)
        {
            if (ap == null)
                return;

            // The setting is read once, before the loop, and applies to every program of the
            // product.
            var useMaRIEDefaults = SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();

            foreach (var p in ap.AllPrograms)
            {
                var program = p as Program;
                // next statement is needed to avoid deleaking speech in noise features from Dynamicsfeature in StrengthAndFlexibilityFuseLib 
                var needsDynamicsNoiseInSpeech = program.EnvironmentId == 15;

                // This flag starts false for each program and is OR-ed across all of that
                // program's features, so one matching feature is enough to trigger the reset after
                // the loop.
                var needsResetNoiseInSpeech = false;
                // Only visible features of choice type that require binaural operation are
                // candidates for conversion.
                foreach (var f in program?.Features?.Where(ftr => ftr.IsVisible
                                             && ftr.NeedsBinaural
                                             && ftr.DataType == FeatureDataType.Choice))
                {
                    if (f?.FeatureValue == null)
                        continue;

                    var fv = f.FeatureValue as FeatureValue;
                    // A value that does not need binaural is left as it is; a SoftSwitching value
                    // only has its sync name updated for this program's side.
                    if (!fv.NeedsBinaural)
                    {
                        if (fv.FeatureValueId == "SoftSwitching")
                        {
                            EarToEarHandler.SetSoftswitchingSyncName(fv, false, program.Side);
                        }
                        continue;
                    }

                    // This runs before the default value is read below, so the directionality
                    // feature is adjusted first.
                    if (useMaRIEDefaults)
                    {
                        if (f.FeatureID == "Directionality" && ProgramNeedsMaRIEDefaults(program))
                        {
                            SetDefaultDirectionalityForMaRIE(f);
                        }
                    }

                    var newFeatureValue = f.DefaultFeatureValue;
                    // With no default available the feature keeps its binaural value, and the
                    // failure is only logged.
                    if (newFeatureValue == null)
                    {
                        CyveZoLogger.Instance.Log("Could not convert feature from binaural to monaural", Category.Exception);
                        continue;
                    }

                    // Starting FW 2.3 RA3 Zephyr/Fuse2.2, if BilatNI feature is reseted to default, 
                    // we should reset also DIFFBEAMSTR and DE-EN features to default as well
                    needsResetNoiseInSpeech |= needsDynamicsNoiseInSpeech
                                              && ((f.FeatureValue as FeatureValue)?.FeatureValueId == "Bass7BilateralBeamformer");

                    // The check above reads the old value before it is replaced here, so a
                    // previous "Bass7BilateralBeamformer" value is what marks the program for the
                    // noise-in-speech reset.
                    f.FeatureValue = newFeatureValue;
                    await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, program.ProgramIndex, f.FeatureID, newFeatureValue);
                }
                // Update directionality features visibility
                await EarToEarHandler.UpdateDirectionalityFeaturesVisibility(ap, program.ProgramIndex);

                // This runs once per program, after the directionality visibility update.
                if (needsResetNoiseInSpeech)
                    await SpeechInNoiseConverterHandler.ResetBinauralNoiseInSpeechFeatures(program);
            }
        }
        
        
        /// <summary>
            /// Set Frequency Lowering level to default off in Marie
            /// </summary>
            /// <param name="program"></param>
            /// <returns></returns>
            public async Task CheckFrequencyLoweringLevel(Program program)
            {
                // A null program or feature list gives null here, and the method then does
                // nothing.
                var featureLevel = program?.Features?.FirstOrDefault(f => f.FeatureID == "FreqLow.Level");
                if (featureLevel != null && featureLevel.FeatureValue != null)
                {
                    var featureValue = featureLevel.FeatureValue as FeatureValue;
                    // If the feature does not offer "LevelOff" among its values, nothing is
                    // changed.
                    var defaultOn = featureLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "LevelOff");
                    if (defaultOn != null && featureValue?.FeatureValueId != "LevelOff")
                    {
                        await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, "FreqLow.Level", defaultOn, false);
                    }
                }
            }
    }
}
