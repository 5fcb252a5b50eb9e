using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// PFF improvements is to improve the initial settings in the fitting and reduce the number of clicks the practitioner needs to fit a trial patient. 
    /// Prescribed First Fit (Pff) logic  addresses the hidden assumptions behind the first fit.
    /// <para>The common belief is that the patient will only use the new hearing instrument in quiet or relatively quiet environments. </para>
    /// <para>But due to the high expectations on the new product and the advancement of the acoustic signature, 
    /// PFF have determined that the patient will use the product in different listening situations and the product needs to be set accordingly. </para>
    ///  <para>The purpose is  to support situations where the product is used in NiceQuiet and NoisyUncomfortable listening situations. </para>
    ///  <para>  The ActionLogic (for applying Pff values over advanced features when loading audiogram) that must be applied to the following advanced features:
    ///  <para>• Expansion </para>
    ///  <para>• Evft: Pnr</para> 
    ///  <para> • Noise Tracker</para>
    ///  <para>• Impulse Noise</para>
    ///  <para>associate with each half dB of Hearing Loss(infinity / 500 / 1000 / 2000 / 4000 / 8000).</para>
    ///  <para>• Whenever the practitioner loads an audiogram containing PTA less than equal to 25dB, Expansion state will be UP by 1.
    /// <para>• PTA has been calculated by considering the average low frequencies: 0.125, 0.25, 0.5kHz.</para>
    /// <para>• In case of missing frequencies in the audiogram, missing frequencies won’t make any impact on PTA calculation. </para>
    /// <para>• This Logic to be applied whenever the practitioner creates a new instrument from scratch. </para>
    /// <para>• In case of Import Audiogram or any kind of data copy operation with instrument, this logic won’t be applicable.</para>
    ///  <para>•  Whole set of actions will be applied on the instrument when the practitioner clicks on Audiogram’s update button. </para>
    /// <para>• Although PTA <![CDATA[<=]]> 25dB, expansion will not be changed if it is ON or Off by default.</para>
    /// <para>• In case of compare audiogram, no actions will be applied.</para>
    /// <para>• Whenever the practitioner selects the experience level (Extensive / Typical / Basic), instrument will react in according manner.
    ///  <para>1. Extensive : </para>
    /// <para> o Evft Pnr will be set to Off</para>
    /// <para> o Noise Tracker : Goes one level up but if it is in default state (PerEnv) then it will be forced to the OFF state.</para>
    /// <para> o Impulse Noise Reduction state will be OFF.</para> 
    /// <para> o Default Environment  (Single, Multi, Phone):</para> 
    /// <para>    • Evft Alpha settings for Extensive:</para>
    /// <para>      /       ES1 /    ES2 /   AI /   CI /   FV /  UN /  RV</para>
    /// <para>      /      -3dB/   -4dB / -5dB / -7dB / -9dB / -9dB / -9dB</para>
    /// <para>2. Typical / Basic</para>
    /// <para> o Evft Pnr Alpha settings for Typical / Basic:</para>
    /// <para>  ES1/ ES2/ AI/ CI/ UN/ RV/ FV</para>
    /// <para> -2dB/-2dB/ -2dB/ -4dB/ -4dB/ -6dB/ -7dB</para>
    /// <para> o Noise Tracker : Goes one level down, but it is in default state “PerEnv” then it will be OFF state</para>
    /// <para> o Impulse Noise Reduction state will be in Off state.</para>
    /// <para> • In case of existing product, these actions will take place when practitioner click on the instrument’s update button.  </para>
    /// <para> • In case of new product, actions will take place the after product is loaded.</para></para>
    /// <summary>PrescribedFirstFit
    /// <use-case_info>
    /// <para>• Whenever practitioner creates a new instrument from scratch, selects the experience level (Extensive / Typical / Basic), instrument will react.</para>
    /// <para> Extensive : </para>
    /// <para> o Evft Pnr will be set to Off</para>
    /// <para> o Noise Tracker : Goes one level up but if it is in default state (PerEnv) then it will be forced to the OFF state.</para>
    /// <para> o Impulse Noise Reduction state will be OFF.</para> 
    /// <para> o Default Environment  (Quiet, Noisy, MLI, TV, Phone, Babble, WindI):</para> 
    /// <para>    • Evft Alpha settings for Extensive:</para>
    /// <para>      /       ES1 /    ES2 /   AI /   CI /   FV /  UN /  RV</para>
    /// <para>      /      -3dB/   -4dB / -5dB / -7dB / -9dB / -9dB / -9dB</para>
    /// <para>• Typical / Basic</para>
    /// <para> o Evft Pnr Alpha settings for Typical / Basic:</para>
    /// <para>     ES1/  ES2/  AI/  CI /  UN/  RV/ FV</para>
    /// <para>    -2dB/ -2dB/ -2dB/ -4dB/ -4dB/ -6dB/ -7dB</para>
    /// <para> o Noise Tracker : Goes one level down, but it is in default state “PerEnv” then it will be OFF state</para>
    /// <para> o Impulse Noise Reduction state will be in Off state.</para>
    /// <para> •  In case of new product, actions will take place the after product is loaded. </para>
    /// <para> Whole set of actions will be applied on the instrument when the practitioner. </para>
    /// <para> • In case of existing product, these actions will take place when practitioner click on the instrument’s update button. </para>
    /// </use-case_info>
    /// </summary>

    internal class PrescribedFirstFit
    {
        private enum FeatureShiftDirection
        {
            Up = 0,
            Down = 1,
        }
        private readonly short _ExpansionPTAMinimumThreshold = 25;
        private readonly List<short> _ExpansionFrequencies = [125, 250, 500];
        private readonly Dictionary<ExperienceLevels, int[]> _PerEnvironmentPFFSettings = new Dictionary<ExperienceLevels, int[]>
            {
                { ExperienceLevels.ExtensiveFittingExperience,  [-3, -4, -5, -7, -9, -9, -9]},
                { ExperienceLevels.TypicalFittingExperience, [-2, -2, -2, -4, -4, -6, -7] },
                { ExperienceLevels.BasicFittingExperience, [-2, -2, -2, -4, -4, -6, -7]}
            };
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private FittingAPIProgramsHandler? _ProgramsHandler;
        private IActiveProduct? _ActiveProduct;
        private EarSide _Side;
        private bool _SessionSupportsDNR;

        public PrescribedFirstFit(FittingAPIProgramsHandler programsHandler, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, IActiveProduct activeProduct)
        {
            _ActiveProduct = activeProduct ?? throw new ArgumentException("Active Product can't be null");
            _FeaturesHandler = featuresHandler ?? throw new ArgumentException("FeaturesHandler can't be null");
            _ProgramsHandler = programsHandler ?? throw new ArgumentException("ProgramsHandler can't be null");
            _SessionHandler = sessionHandler;
            _Side = activeProduct.EarSide;
            _SessionSupportsDNR = DoesSessionSupportDNR();
        }

        private bool DoesSessionSupportDNR()
        {
            return _SessionHandler?.GetActiveProduct(EarSide.Left)?.ProductStore?.IsDNRSupported == true
                && _SessionHandler?.GetActiveProduct(EarSide.Right)?.ProductStore?.IsDNRSupported == true;
        }

        internal async Task ApplyPFFAudiogramOnAdvancedFeatures(ObservableCollection<IPoint> curve, int programIndex = -1)
        {
            if (GetAveragePTAInAudiogram(curve) <= _ExpansionPTAMinimumThreshold)
            {
                await SetExpansionUpOneLevel(programIndex);
            }
        }

        internal async Task ApplyPFFExperienceLevelOnAdvancedFeatures(ExperienceLevels experienceLevel, int programIndex = -1)
        {
            switch (experienceLevel)
            {
                // default(ExperienceLevels) is the enum's zero value, so an unset level falls
                // through to the Extensive handling rather than being ignored.
                case default(ExperienceLevels):
                case ExperienceLevels.ExtensiveFittingExperience: // Default & Extensive
                    // Only a positive index targets one program; zero and the default -1 both mean
                    // every program of the active product.
                    if (programIndex > 0)
                    {
                        var program = GetProgram(programIndex);
                        if (program != null)
                        {
                            // Read whether Noise Tracker defaults to PerEnv before any feature is
                            // written, so the branch below depends on the program's default and
                            // not on anything just changed.
                            var isPnrAsDefault = IsPnrDefaultUsedInProgram(program);
                            await ShiftFeatureValueByDirectionOnProgram(program, "ImpulseNoiseReduction", FeatureShiftDirection.Up);
                            if (isPnrAsDefault)
                            {
                                // PerEnv default: Noise Tracker itself is left alone and the
                                // per-environment gain depths are written instead, reset to their
                                // own defaults when the level is the zero value.
                                await SetNoiseTrackerToDefaultOnProgram(program, experienceLevel, true);
                            }
                            else
                            {
                                // An empty value id takes the shift branch in
                                // SetNoiseTrackerValueOnProgram, which only moves Noise Tracker
                                // when its default is not PerEnv.
                                await SetNoiseTrackerValueOnProgram(program, experienceLevel, FeatureShiftDirection.Up, string.Empty);
                            }
                        }
                    }
                    else
                    {
                        await SetNoiseTrackerUpOrDefaultAllPrograms(experienceLevel);
                        await ShiftFeaturesValueByDirectionAllPrograms("ImpulseNoiseReduction", FeatureShiftDirection.Up);
                    }
                    break;
                case ExperienceLevels.TypicalFittingExperience:
                case ExperienceLevels.BasicFittingExperience:
                    if (programIndex > 0)
                    {
                        // Unlike the Extensive branch, a missing program is not checked here; the
                        // helpers below tolerate null through IsExcludedEnvironment, but
                        // IsPnrDefaultUsedInProgram also returns false on null.
                        var program = GetProgram(programIndex);
                        var isPnrAsDefault = IsPnrDefaultUsedInProgram(program);
                        // For Typical and Basic the roles are swapped compared with Extensive: a
                        // PerEnv default gets the Typical/Basic gain depths, any other default is
                        // written back as the default value.
                        if (isPnrAsDefault)
                        {
                            await SetNoiseTrackerValueOnProgram(program, experienceLevel, FeatureShiftDirection.Down, "PerEnv");
                        }
                        else
                        {
                            await SetNoiseTrackerToDefaultOnProgram(program, experienceLevel, false);
                        }
                        await SetImpulseNoiseReductionToDefaultOnProgram(program);
                    }
                    else
                    {
                        await SetNoiseTrackerDownOrDefaultAllPrograms(experienceLevel);
                        await SetImpulseNoiseReductionToDefaultAllPrograms();
                    }
                    break;
            }
        }
        internal async Task ResetPNRtoPFFValues(ExperienceLevels experienceLevel, int programIndex)
        {
            // Zero or negative indexes do nothing here; there is no all-programs form of this
            // reset.
            if (programIndex <= 0)
            {
                return;
            }
            // Levels missing from the table write nothing; the zero value of ExperienceLevels is
            // not a key, so it is ignored here.
            if (_PerEnvironmentPFFSettings.TryGetValue(experienceLevel, out var settings))
            {
                // The array holds seven depths in dB, e.g. Extensive writes -3, -4, -5, -7, -9,
                // -9, -9, one per environment slot in that order.
                await _FeaturesHandler.SetFeatureOnProgram(_Side, programIndex, "EVFT.PNR.GainDepths", settings, true);
            }
            else
            {
                return;
            }
        }
        private async Task SetImpulseNoiseReductionToDefaultOnProgram(Domain.Program program)
        {
            if (IsExcludedEnvironment(program))
            {
                return;
            }

            var featureIdToDefault = "ImpulseNoiseReduction";
            // Only a feature in the OmniVision UI category counts; a same-named feature elsewhere
            // is ignored.
            var feature = program.Features?.Where(fe => fe.UICategory == UICategories.OmniVision)?.FirstOrDefault(x => string.Equals(x.FeatureID, featureIdToDefault, StringComparison.InvariantCulture)) as Feature;
            if (feature == null)
            {
                return;
            }

            var defaultVal = (feature.DefaultFeatureValue as FeatureValue);
            if (defaultVal != null)
            {
                await _FeaturesHandler.SetFeatureOnProgram(_Side, program.ProgramIndex, featureIdToDefault, defaultVal, true);
            }
        }

        /// <summary>
        /// True for null, for Phone, Chat and Phone_client_side programs, and for Babble programs
        /// hit by the DNR directionality rule; every setter returns or skips on true.
        /// </summary>
        private bool IsExcludedEnvironment(Domain.Program? program, string? featureID = null)
        {
            return program == null || program?.EnvironmentId == ((int)Environments.AutoPhone) ||
                                        program?.EnvironmentId == ((int)Environments.Chat) ||
                                        program?.EnvironmentId == ((int)Environments.Phone_client_side) ||
                                        ExcludeForDNRDirectionality(program, featureID);
        }

        /// <summary>
        /// BilateralBeamformer is now supported on L+R.
        /// Until discussion to align with Noise Tracker applies, keep the code as if BilateralBeamformer
        /// was only supported in single.
        /// </summary>
        private bool ExcludeForDNRDirectionality(Domain.Program program, string? featureID)
        {
            /// <summary>
            /// If DNR not supported, or the feature is not NT or Impulse Noise Reduction
            /// </summary>
            if (program?.EnvironmentId != ((int)Environments.SpeechInNoise))
            {
                return false;
            }
            // The rule needs DNR on both ears, and applies only to Noise Tracker, Impulse Noise
            // Reduction, or calls that pass no feature id.
            if (!_SessionSupportsDNR || (featureID != null && featureID != "NoiseTracker" && featureID != "ImpulseNoiseReduction"))
            {
                return false;
            }
            //Skip PFF for Noise Trakcer if directionality feature is Adaptive bilateral directionality
            //GRAIL225 - Prescribed 1st Fit , remove LF NT PFF Logic for Babble  instruments #125274
            Feature? directionalityFeature = program?.Features.FirstOrDefault(f => f.FeatureID == "Directionality") as Feature;
            var directionalityFeaturevalue = directionalityFeature?.FeatureValue as FeatureValue;
            // Excluded only while the current directionality value, not its default, is the
            // bilateral beamformer value.
            return directionalityFeaturevalue?.FeatureValueId == "Bass7BilateralBeamformer";
        }
        private async Task SetImpulseNoiseReductionToDefaultAllPrograms()
        {
            var programs = _ActiveProduct?.AllPrograms;
            if (programs != null)
            {
                // Each program is cast to Domain.Program; a program of another type becomes null
                // and is then skipped as excluded.
                await programs.ForEachAsync(async p => await SetImpulseNoiseReductionToDefaultOnProgram(p as Domain.Program));
            }

        }

        private async Task SetNoiseTrackerValueOnProgram(Domain.Program program, ExperienceLevels experienceLevel, FeatureShiftDirection shiftDirection, string perEnvFeatureValueId)
        {
            if (IsExcludedEnvironment(program))
            {
                return;
            }
            var feature = program.Features?.Where(fe => fe.UICategory == UICategories.OmniVision)?.FirstOrDefault(x => string.Equals(x.FeatureID, "NoiseTracker", StringComparison.InvariantCulture)) as Feature;
            if (feature == null)
            {
                return;
            }
            var defaultVal = (feature.DefaultFeatureValue as FeatureValue);
            if (defaultVal == null)
            {
                return;
            }
            // Only reached with "PerEnv" when the caller saw a PerEnv default, so this branch
            // writes the experience-level gain depths instead of touching Noise Tracker.
            if (string.Equals(defaultVal.FeatureValueId, perEnvFeatureValueId, StringComparison.InvariantCulture) && perEnvFeatureValueId == "PerEnv")
            {
                var evft = program.Features?.FirstOrDefault(x => string.Equals(x.FeatureID, "EVFT.PNR.GainDepths", StringComparison.InvariantCulture)) as Feature;
                await SetEVFTValuesToPFFSpecifications(program.Side, program.ProgramIndex, experienceLevel, evft, false);
            }
            else if (string.IsNullOrEmpty(perEnvFeatureValueId) && defaultVal.FeatureValueId != "PerEnv")
            {
                switch (shiftDirection)
                {
                    case FeatureShiftDirection.Up:
                        await ShiftFeatureValueUpOneLevel(feature, defaultVal, program.ProgramIndex);
                        break;
                    case FeatureShiftDirection.Down:
                        await ShiftFeatureValueDownOneLevel(feature, defaultVal, program.ProgramIndex);
                        break;
                }
                //    - NON-PNR NT classifier  to be ON
                await _ProgramsHandler.SetNoiseTrackerNonPnrClassifiers(program);
            }
        }
        private async Task SetNoiseTrackerDownOrDefaultAllPrograms(ExperienceLevels experienceLevel)
        {
            // Unlike the Up variant this reads _ActiveProduct without a null check; the
            // constructor rejects a null product.
            var programs = _ActiveProduct.AllPrograms;
            if (programs == null)
            {
                return;
            }
            // The foreach casts every program to Domain.Program, so a program of another type
            // throws here rather than being skipped.
            foreach (Domain.Program program in programs)
            {
                if (IsExcludedEnvironment(program))
                {
                    continue;
                }

                var isPnrAsDefault = IsPnrDefaultUsedInProgram(program);
                if (isPnrAsDefault)
                {
                    await SetNoiseTrackerValueOnProgram(program, experienceLevel, FeatureShiftDirection.Down, "PerEnv");
                }
                else
                {
                    await SetNoiseTrackerToDefaultOnProgram(program, experienceLevel, false);
                }
            }
        }

        /// <summary>
        /// Averages the 125, 250 and 500 Hz points that are present; absent points are left out of
        /// both sum and count, e.g. 20 and 30 dB with 500 Hz missing gives 25.
        /// </summary>
        private double GetAveragePTAInAudiogram(ObservableCollection<IPoint> curve)
        {
            var freqCount = 0;
            var PTA = (double)0;
            foreach (var freq in _ExpansionFrequencies)
            {
                // Matching is by exact frequency, so a point at 126 Hz does not count as 125 Hz.
                var intensity = curve?.FirstOrDefault(x => x.Frequency == freq)?.Intensity;
                if (intensity != null)
                {
                    freqCount++;
                    PTA += intensity.Value;
                }
            }

            // With none of the three points present the result is 0, which is within the 25 dB
            // threshold and so still raises expansion.
            if (freqCount <= 0)
            {
                return PTA;
            }
            return PTA / freqCount;
        }
        private async Task SetNoiseTrackerToDefaultOnProgram(Domain.Program program, ExperienceLevels experienceLevel, bool setPnr)
        {
            if (IsExcludedEnvironment(program))
            {
                return;
            }

            var featureNT = program.Features?.Where(fe => fe.UICategory == UICategories.OmniVision)?.FirstOrDefault(x => string.Equals(x.FeatureID, "NoiseTracker", StringComparison.InvariantCulture)) as Feature;
            if (featureNT == null)
            {
                return;
            }
            var defaultVal = (featureNT.DefaultFeatureValue as FeatureValue);
            if (defaultVal == null)
            {
                return;
            }
            // setPnr true means the caller found a PerEnv default: only the gain depths are
            // written; PerEnv must also exist among the allowed values.
            if (setPnr && string.Equals(defaultVal.FeatureValueId, "PerEnv", StringComparison.InvariantCulture))
            {
                var setting = featureNT.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == ("PerEnv"));
                if (setting == null)
                {
                    return;
                }

                var evft = program.Features?.FirstOrDefault(x => string.Equals(x.FeatureID, "EVFT.PNR.GainDepths", StringComparison.InvariantCulture)) as Feature;
                // The zero-value level resets the gain depths to their defaults; an explicit
                // Extensive level writes the Extensive table.
                var alpha = experienceLevel == default(ExperienceLevels);
                await SetEVFTValuesToPFFSpecifications(program.Side, program.ProgramIndex, experienceLevel, evft, alpha);
            }
            else if ((!setPnr) && defaultVal.FeatureValueId != "PerEnv")
            {
                await _FeaturesHandler.SetFeatureOnProgram(_Side, program.ProgramIndex, "NoiseTracker", defaultVal, true);
                await _ProgramsHandler.SetNoiseTrackerNonPnrClassifiers(program);
            }
        }

        private async Task SetExpansionUpOneLevel(int programIndex)
        {
            if (programIndex > 0)
            {
                var program = GetProgram(programIndex);
                await ShiftFeatureValueByDirectionOnProgram(program, "Expansion", FeatureShiftDirection.Up);
            }
            else
            {
                await ShiftFeaturesValueByDirectionAllPrograms("Expansion", FeatureShiftDirection.Up);
            }
        }

        private Domain.Program? GetProgram(int programIndex)
        {
            // Returns null if no program has this index or if it is not a Domain.Program.
            return _ActiveProduct?.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Domain.Program;
        }

        private async Task SetNoiseTrackerUpOrDefaultAllPrograms(ExperienceLevels experienceLevel)
        {
            var programs = _ActiveProduct?.AllPrograms;
            if (programs == null)
            {
                return;
            }
            foreach (Domain.Program program in programs)
            {
                if (IsExcludedEnvironment(program))
                {
                    continue;
                }

                var isPnrAsDefault = IsPnrDefaultUsedInProgram(program);
                if (isPnrAsDefault)
                {
                    await SetNoiseTrackerToDefaultOnProgram(program, experienceLevel, true);
                }
                else
                {
                    await SetNoiseTrackerValueOnProgram(program, experienceLevel, FeatureShiftDirection.Up, string.Empty);
                }
            }
        }
        private bool IsPnrDefaultUsedInProgram(Domain.Program program)
        {
            // Unlike the setters, this looks up Noise Tracker in any UI category, not only
            // OmniVision.
            var feature = program?.Features?.FirstOrDefault(f => f.FeatureID == "NoiseTracker") as Feature;
            var defaultVal = (feature?.DefaultFeatureValue as FeatureValue);
            return defaultVal?.FeatureValueId == "PerEnv";
        }
        private async Task ShiftFeaturesValueByDirectionAllPrograms(string featureID, FeatureShiftDirection shiftDirection)
        {
            var programs = _ActiveProduct?.AllPrograms;
            if (programs != null)
            {
                foreach (var program in programs)
                {
                    // The feature id is passed so the Babble DNR rule can tell Expansion apart
                    // from the two noise features.
                    if (IsExcludedEnvironment(program as Domain.Program, featureID))
                    {
                        continue;
                    }
                    var p = program as Domain.Program;
                    await ShiftFeatureValueByDirectionOnProgram(p, featureID, shiftDirection);
                }
            }
        }
        private async Task ShiftFeatureValueDownOneLevel(Feature feature, FeatureValue defaultVal, int programIndex)
         {
            // Off is treated as the floor; nothing below it is ever chosen.
            if (string.Equals(defaultVal.FeatureValueId, "Off", StringComparison.InvariantCulture))
            {
                return;
            }

            FeatureValue feav = null;
            // Starting at 1 leaves the first value with no lower neighbour, so it is never shifted
            // down; if the id repeats, the last match wins.
            for (int i = 1; i < feature.FeatureValues.Count; i++)
            {
                if (string.Equals(feature.FeatureValues[i].FeatureValueId, defaultVal.FeatureValueId, StringComparison.InvariantCulture))
                {
                    feav = feature.FeatureValues[i - 1];
                }
            }
            if (feav != null)
            {
                // The shifted value is computed from the default, not the current value, so
                // running this twice gives the same result.
                await _FeaturesHandler.SetFeatureOnProgram(_Side, programIndex, feature.FeatureID, feav, true);
            }
        }
        private async Task ShiftFeatureValueByDirectionOnProgram(Domain.Program program, string featureID, FeatureShiftDirection shiftDirection)
        {
            // IsExcludedEnvironment returns true for a null program, so the null-conditional
            // lookups below always see a program.
            if (IsExcludedEnvironment(program, featureID))
            {
                return;
            }

            var feature = program?.Features?.Where(fe => fe.UICategory == UICategories.OmniVision)?.FirstOrDefault(x => string.Equals(x.FeatureID, featureID, StringComparison.InvariantCulture)) as Feature;
            if (feature == null)
            {
                return;
            }
            var defaultVal = (feature.DefaultFeatureValue as FeatureValue);
            if (defaultVal != null)
            {
                switch (shiftDirection)
                {
                    case FeatureShiftDirection.Up:
                        await ShiftFeatureValueUpOneLevel(feature, defaultVal, program.ProgramIndex);
                        break;
                    case FeatureShiftDirection.Down:
                        await ShiftFeatureValueDownOneLevel(feature, defaultVal, program.ProgramIndex);
                        break;
                }
            }
        }

        private async Task SetEVFTValuesToPFFSpecifications(EarSide side, int programIndex, ExperienceLevels experienceLevel, Feature? evftfeature, bool setToDefault = false)
        {
            if (evftfeature == null)
            {
                return;
            }

            // Resetting copies each allowed value's DefaultValue into the depth array in list
            // order; otherwise the experience-level table is written.
            if (setToDefault)
            {
                var evftFeatures = evftfeature.FeatureValues;
                if (evftFeatures == null)
                {
                    return;
                }

                var alphaValues = new List<int>();
                foreach (var evftFeature in evftFeatures)
                {
                    alphaValues.Add(evftFeature.DefaultValue);
                }

                await _FeaturesHandler.SetFeatureOnProgram(_Side, programIndex, evftfeature.FeatureID, alphaValues.ToArray(), true);
            }
            else
            {
                if (_PerEnvironmentPFFSettings.TryGetValue(experienceLevel, out var settings))
                {
                    await _FeaturesHandler.SetFeatureOnProgram(_Side, programIndex, evftfeature.FeatureID, settings, true);
                }
                else
                {
                    return;
                }
            }

        }
        private async Task ShiftFeatureValueUpOneLevel(Feature feature, FeatureValue defaultVal, int programIndex)
        {
            FeatureValue feav = null;
            // Stopping one short of the end leaves the last value with no upper neighbour, so the
            // top value is never shifted; if the id repeats, the last match wins.
            for (int i = 0; i < feature.FeatureValues.Count - 1; i++)
            {
                if (string.Equals(feature.FeatureValues[i].FeatureValueId, defaultVal.FeatureValueId, StringComparison.InvariantCulture))
                {
                    feav = feature.FeatureValues[i + 1];
                }
            }
            if (feav != null)
            {
                await _FeaturesHandler.SetFeatureOnProgram(_Side, programIndex, feature.FeatureID, feav, true);
            }
        }

        internal async Task ApplyPFFExperienceLevelOnAdvancedFeatures(int programIndex)
        {
            if (programIndex <= 0)
            {
                return;
            }

            // Checks the program exists before reading the session's experience level, so a bad
            // index does nothing.
            var program = GetProgram(programIndex);

            if (program is null)
            {
                return;
            }

            // The level comes from the patient of the session handler; _SessionHandler has no null
            // check in the constructor.
            var _experienceLevel = _SessionHandler.Patient.ExperienceLevel;
            await ApplyPFFExperienceLevelOnAdvancedFeatures(_experienceLevel, programIndex);
        }
    }
}
