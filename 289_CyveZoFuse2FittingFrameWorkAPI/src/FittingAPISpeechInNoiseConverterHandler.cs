using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// FittingAPISpeechInNoiseConverterHandler: maps the speech-in-noise environment (15) onto the
    /// DNR mode, the binaural beamformer (Bass7) directionality and the noise features of its programs.
    /// </summary>
    internal class FittingAPISpeechInNoiseConverterHandler : FittingAPIBase, IFittingAPISpeechInNoiseConverterHandler
    {
        #region Private Fields

        private readonly List<string> _NoiseInSpeechFeatures = new List<string>
        {
            FeatureIDs.DNRNoiseReductionMode,
            FeatureIDs.NoiseTracker,
            FeatureIDs.ImpulseNoiseReduction
        };

        #endregion

        #region Private Properties
        private FittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features as FittingAPIFeaturesHandler;
        #endregion

        #region Public Properties
        public bool IsLeftSpeechInNoiseEnabled { get; set; } = true;

        public bool IsRightSpeechInNoiseEnabled { get; set; } = true;
        #endregion

        #region C'tor
        internal FittingAPISpeechInNoiseConverterHandler(FittingFrameWorkAPI fittingFrameworkAPI)
            : base(fittingFrameworkAPI)
        {
        }
        #endregion

        #region Public Methods

        public bool IsDNRSupportedOnSides()
        {
            return HasDNRFeature(EarSide.Right) && HasDNRFeature(EarSide.Left);
        }

        public void LogDNRData(ActiveProduct activeProduct, string caller = "")
        {
            if (activeProduct?.AllPrograms == null)
                return;

            foreach (IProgram program in activeProduct.AllPrograms)
            {
                var dnrFeature = GetFeature(program, FeatureIDs.DNRNoiseReductionMode);
                if (dnrFeature != null)
                {
                    CyveZoLogger.Instance.Log($"{caller}: {activeProduct.EarSide} program {program.ProgramIndex} environment {program.EnvironmentId} DNR={GetValueId(dnrFeature)} Directionality={GetValueId(GetFeature(program, FeatureIDs.Directionality))}");
                }
            }
        }

        public async Task MapAndSetDNRModeOnCurrentProgram(EarSide side, FeatureValue newFeatureValue, FeatureValue oldFeatureValue)
        {
            if (newFeatureValue == null || newFeatureValue.FeatureValueId == oldFeatureValue?.FeatureValueId)
                return;

            var dnrFeature = GetFeature(GetCurrentProgram(side), FeatureIDs.DNRNoiseReductionMode);
            // DNR works with the binaural beamformer: the directionality that selects it brings DNR
            // to its default, any other directionality turns it off.
            var dnrValue = newFeatureValue.FeatureValueId == FeatureValueIDs.Bass7BilateralBeamformer ? dnrFeature?.DefaultFeatureValue : GetOffValue(dnrFeature);
            if (dnrValue != null)
            {
                await FeaturesHandler.SetFeatureOnCurrentProgram(side, FeatureIDs.DNRNoiseReductionMode, dnrValue);
            }
        }

        public async Task SynchronizeDNRToInstruments()
        {
            foreach (EarSide side in new[] { EarSide.Right, EarSide.Left })
            {
                var activeProduct = Session?.GetActiveProduct(side);
                if (activeProduct?.AllPrograms == null)
                    continue;

                foreach (IProgram program in activeProduct.AllPrograms)
                {
                    var dnrFeature = GetFeature(program, FeatureIDs.DNRNoiseReductionMode);
                    if (dnrFeature?.FeatureValue != null)
                    {
                        await FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, FeatureIDs.DNRNoiseReductionMode, dnrFeature.FeatureValue);
                    }
                }
            }
        }

        public async Task SetDNRModeOffOnCurrentProgram(EarSide side)
        {
            var offValue = GetOffValue(GetFeature(GetCurrentProgram(side), FeatureIDs.DNRNoiseReductionMode));
            if (offValue != null)
            {
                await FeaturesHandler.SetFeatureOnCurrentProgram(side, FeatureIDs.DNRNoiseReductionMode, offValue);
            }
        }

        #endregion

        #region Internal Methods

        internal bool HasDNRFeatureSet(IProgram program)
        {
            var dnrFeature = GetFeature(program, FeatureIDs.DNRNoiseReductionMode);
            return dnrFeature?.FeatureValue != null && GetValueId(dnrFeature) != GetOffValue(dnrFeature)?.FeatureValueId;
        }

        /// <summary>
        /// The binaural directionalities need the speech-in-noise environment on both ears, so they
        /// are hidden in a program that holds it on one ear only.
        /// </summary>
        internal void HideDirectionalitiesInProgram(Program program)
        {
            SetBinauralDirectionalitiesVisible(program, false);
        }

        internal async Task ProcessDNRAndRelatedFeaturesForInitialFit(int programIndex)
        {
            var rightProgram = GetProgram(EarSide.Right, programIndex);
            var leftProgram = GetProgram(EarSide.Left, programIndex);
            bool bothInSpeechInNoise = rightProgram?.EnvironmentId == (short)Environments.SpeechInNoise && leftProgram?.EnvironmentId == (short)Environments.SpeechInNoise;

            foreach (var program in new[] { rightProgram, leftProgram }.Where(p => p != null))
            {
                SetBinauralDirectionalitiesVisible(program, bothInSpeechInNoise);
                var dnrFeature = GetFeature(program, FeatureIDs.DNRNoiseReductionMode);
                if (dnrFeature != null)
                {
                    var dnrValue = bothInSpeechInNoise ? dnrFeature.DefaultFeatureValue : GetOffValue(dnrFeature);
                    await SetFeature(program, dnrFeature, dnrValue);
                }
            }
        }

        internal async Task ResetBinauralNoiseInSpeechFeatures(Program program)
        {
            if (program?.Features == null)
                return;

            foreach (var feature in program.Features.Where(f => _NoiseInSpeechFeatures.Contains(f.FeatureID)).ToList())
            {
                await SetFeature(program, feature, feature.DefaultFeatureValue);
            }
        }

        internal void SetBass7ValueNameIfNeeded(FeatureValue featureValue, string stringId)
        {
            if (featureValue?.FeatureValueId == FeatureValueIDs.Bass7BilateralBeamformer)
            {
                featureValue.FeatureValueStringId = stringId;
            }
        }

        /// <summary>
        /// DNR works between two instruments, so a monaural initial fit leaves it off.
        /// </summary>
        internal async Task SetDNRModeOffOnMonauralInitialFit(Program program, Feature feature)
        {
            await SetFeature(program, feature, GetOffValue(feature));
        }

        /// <summary>
        /// The new instrument has no DNR: speech-in-noise programs of this side leave the binaural
        /// beamformer for their default directionality.
        /// </summary>
        internal async Task SetDNRtoNonDNRTransfer(EarSide side)
        {
            var activeProduct = Session?.GetActiveProduct(side);
            if (activeProduct?.AllPrograms == null)
                return;

            foreach (IProgram program in activeProduct.AllPrograms.Where(p => p.EnvironmentId == (short)Environments.SpeechInNoise))
            {
                var directionality = GetFeature(program, FeatureIDs.Directionality);
                if (GetValueId(directionality) == FeatureValueIDs.Bass7BilateralBeamformer)
                {
                    await SetFeature(program, directionality, directionality.DefaultFeatureValue);
                }
            }
        }

        internal async Task SetDefaultDirectionalityForSpeechInNoise(Program program, Program otherSideProgram, bool resetDnr)
        {
            var directionality = GetFeature(program, FeatureIDs.Directionality);
            var otherDirectionality = GetFeature(otherSideProgram, FeatureIDs.Directionality);
            if (directionality == null || otherDirectionality == null)
                return;

            bool bass7OnBothSides = directionality.HasAvailableFeatureValueId(FeatureValueIDs.Bass7BilateralBeamformer) && otherDirectionality.HasAvailableFeatureValueId(FeatureValueIDs.Bass7BilateralBeamformer);
            await SetFeature(program, directionality, bass7OnBothSides ? directionality.FeatureValues.First(fv => fv.FeatureValueId == FeatureValueIDs.Bass7BilateralBeamformer) : directionality.DefaultFeatureValue);
            await SetFeature(otherSideProgram, otherDirectionality, bass7OnBothSides ? otherDirectionality.FeatureValues.First(fv => fv.FeatureValueId == FeatureValueIDs.Bass7BilateralBeamformer) : otherDirectionality.DefaultFeatureValue);

            if (resetDnr)
            {
                foreach (var p in new[] { program, otherSideProgram })
                {
                    var dnrFeature = GetFeature(p, FeatureIDs.DNRNoiseReductionMode);
                    if (dnrFeature != null)
                    {
                        await SetFeature(p, dnrFeature, dnrFeature.DefaultFeatureValue);
                    }
                }
            }
        }

        /// <summary>
        /// An instrument fitted with speech in noise that was never brought into the PC software is
        /// not converted: its speech-in-noise programs keep DNR off.
        /// </summary>
        internal void SetNotConvertedStatus(IProduct product)
        {
            foreach (EarSide side in new[] { EarSide.Right, EarSide.Left })
            {
                var activeProduct = Session?.GetActiveProduct(side);
                if (activeProduct?.AllPrograms == null || activeProduct.ProductStore != product)
                    continue;

                foreach (IProgram program in activeProduct.AllPrograms.Where(p => p.EnvironmentId == (short)Environments.SpeechInNoise))
                {
                    var dnrFeature = GetFeature(program, FeatureIDs.DNRNoiseReductionMode);
                    var offValue = GetOffValue(dnrFeature);
                    if (offValue != null)
                    {
                        dnrFeature.FeatureValue = offValue;
                    }
                }
            }
        }

        internal void SetRecommendedDirectionalityForHearInNoise(Feature feature, bool isBinaural)
        {
            if (feature == null)
                return;

            var bass7Value = feature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == FeatureValueIDs.Bass7BilateralBeamformer);
            feature.RecommendedFeatureValue = isBinaural && bass7Value != null ? bass7Value : feature.DefaultFeatureValue;
        }

        /// <summary>
        /// With speech in noise disabled on the product's side, the environment's DNR starts off.
        /// </summary>
        internal void SetSpeechInNoiseEnvProperties(ActiveProduct ap, DomainEnvironment environment)
        {
            if (ap == null || environment?.Features == null)
                return;

            bool isEnabled = ap.EarSide == EarSide.Left ? IsLeftSpeechInNoiseEnabled : IsRightSpeechInNoiseEnabled;
            var dnrFeature = environment.Features.FirstOrDefault(f => f.FeatureID == FeatureIDs.DNRNoiseReductionMode);
            if (dnrFeature != null && !isEnabled && dnrFeature.OffValue != null)
            {
                dnrFeature.InitialFitDefaultFeatureValue = dnrFeature.OffValue;
            }
        }

        #endregion

        #region Private Methods

        private bool HasDNRFeature(EarSide side)
        {
            return Session?.GetActiveProduct(side)?.AllPrograms?.Any(p => p.HasFeature(FeatureIDs.DNRNoiseReductionMode)) == true;
        }

        private IProgram GetCurrentProgram(EarSide side)
        {
            return GetProgram(side, GetCurrentProgramIndex(side));
        }

        private IProgram GetProgram(EarSide side, int programIndex)
        {
            return Session?.GetActiveProduct(side)?.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == programIndex);
        }

        private static Feature GetFeature(IProgram program, string featureId)
        {
            return program?.Features?.FirstOrDefault(f => f.FeatureID == featureId);
        }

        private static string GetValueId(Feature feature)
        {
            return (feature?.FeatureValue as FeatureValue)?.FeatureValueId;
        }

        private static FeatureValue GetOffValue(Feature feature)
        {
            return feature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == (feature.OffValue ?? Fuse3.Shared.Common.FeatureValueIDs.OffValue));
        }

        private static void SetBinauralDirectionalitiesVisible(IProgram program, bool visible)
        {
            var directionality = GetFeature(program, FeatureIDs.Directionality);
            if (directionality?.FeatureValues == null)
                return;

            foreach (var featureValue in directionality.FeatureValues.Where(fv => fv.NeedsBinaural))
            {
                featureValue.IsVisible = visible;
            }
        }

        private async Task SetFeature(IProgram program, Feature feature, object featureValue)
        {
            if (program == null || feature == null || featureValue == null)
                return;

            feature.FeatureValue = featureValue;
            await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, featureValue);
        }

        #endregion
    }
}
