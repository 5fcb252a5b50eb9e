/*
 * Turns ear-to-ear synchronization on and off for a fitting session and answers queries about
 * which synchronized features are active on both ears. The constructor builds every collaborator
 * from a factory over the session, and the Boolean retriever wraps the plain feature service.
 * EnableE2E runs a fixed chain of steps between a TSG ApplyE2E(true) call and an ApplyE2E(false)
 * call. DisableE2E works through the session and the all-program service instead: it turns off
 * each ear-to-ear feature id, reverts directionality values, and clears sync flags per ear. The
 * query methods read the same feature ids and require a match on the right and left ear.
 */
namespace CyveZo.Fuse.DomainServices
{
    using System;
    using System.Linq;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DomainFeature.Interfaces;
    using CyveZo.Fuse.DomainServices.Assembly;

    using Domain.Interfaces;

    using Domain;

    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.Library.UndoRedo;

    using DomainServices.Common;


    using Config;

    internal class E2EService : IE2EService
    {
        private readonly ISession _Session;
        private readonly ITsgFeatureService _TSGFeatureService;
        private readonly IFeatureService _FeatureService;
        private readonly IDeviceOptionsService _DeviceOptionsService;
        private readonly BooleanFeatureRetriever _BoolRetriever;
        private readonly IProgramLevelFeatureService _AllProgramsSettingService;
        private readonly ISatisfyService _SatisfyService;

        public E2EService(ISession session)
        {
            this._Session = session;
            var factory = new ServiceFactoryBasicImpl(this._Session);
            this._FeatureService = factory.GetFeatureService();
            // The "as" cast yields null when the factory's TSG-flavoured service is not an
            // ITsgFeatureService, which is why every use of this field checks it for null first.
            this._TSGFeatureService = factory.GetFeatureService(true) as ITsgFeatureService;
            this._DeviceOptionsService = factory.GetDeviceOptionsService();
            this._AllProgramsSettingService = factory.GetProgramLevelService();
            // The retriever is built over _FeatureService, so the Boolean reads and writes here go
            // through the same service as TurnOffFeature.
            this._BoolRetriever = new BooleanFeatureRetriever(this._FeatureService);
            this._SatisfyService = factory.GetSatisfyService();
        }

        /// <summary>
        /// The steps run in a fixed order: the TSG start call, the MSPB and MSVC flags, classifier
        /// sync, auto-phone validation, auto-steering, TSG linking across programs, soft-switching
        /// names, push-button display, and finally the TSG end call.
        /// </summary>
        public void EnableE2E()
        {
            this.TSGApplyE2E(true);
            this._BoolRetriever.SetFeatureValue("E2E.IsMSPBEnabled", true, EarSide.BOTH_EARS);
            this._BoolRetriever.SetFeatureValue("E2E.IsMSVCEnabled", true, EarSide.BOTH_EARS);
            this.EnableClassifierSync();
            this.ValidateAutoPhoneEnvironment();
            this.EnableAutoSteeringForAllEnvironmentsExceptBass();
            this.ValidateTSGSync();
            if (this.IsSoftSwitchingEnvironmentSet())
            {
                this._Session.SetSoftSwitchingNameOnCurrentEnvironments(true);
            }

            this._Session.ShowSinglePushButtonFeatureValuesBasedOnE2E(true);
            this.TSGApplyE2E(false);
        }

        public void EnableClassifierSync()
        {
            this._BoolRetriever.SetFeatureValue("E2E.EVFT.Synchronized", true, EarSide.BOTH_EARS);
        }

        private void TSGApplyE2E(bool bStart)
        {
            // When the service is not TSG-capable, or no ApplyE2E callback is assigned, the call
            // is skipped silently rather than failing.
            if (this._TSGFeatureService == null || this._TSGFeatureService.ApplyE2E == null)
            {
                return;
            }

            this._TSGFeatureService.ApplyE2E(bStart);
        }

        private void ValidateTSGSync()
        {
            if (this._TSGFeatureService != null)
            {
                this._TSGFeatureService.LinkTsgInAllPrograms();
            }
        }

        /// <summary>
        /// Unlike EnableE2E, this method makes no TSGApplyE2E calls around its steps.
        /// </summary>
        public void DisableE2E()
        {
            foreach (var featureId in FeatureIdGroups.EarToEar)
            {
                this.TurnOffFeature(featureId);
            }

            // Directionality is reverted in every program on the right ear first, then on the
            // left.
            this.SetBassFeatureToBass2Values(EarSide.RIGHT_EAR, EarSide.LEFT_EAR);
            this.TurnOffFeatureInAllPrograms("E2E.SynchronizedAutosteering", EarSide.RIGHT_EAR, EarSide.LEFT_EAR);

            this.TurnOffFeatureInAllPrograms("E2E.TSG.EnvironmentalSynchronized", EarSide.RIGHT_EAR, EarSide.LEFT_EAR);
            this.TurnOffFeatureInAllPrograms("E2E.TSG.AmplitudeSynchronized", EarSide.RIGHT_EAR, EarSide.LEFT_EAR);

            // This only has an effect on sides where Satisfy is enabled; see SetSatisfySynch.
            this.SetSatisfySynch(EarSide.BOTH_EARS, false);

            if (this.IsSoftSwitchingEnvironmentSet())
            {
                this._Session.SetSoftSwitchingNameOnCurrentEnvironments(false);
            }

            // This passes false, the opposite of EnableE2E, so the single push-button values are
            // shown for the disabled state.
            this._Session.ShowSinglePushButtonFeatureValuesBasedOnE2E(false);
        }

        public BooleanFeatureRetriever GetBooleanFeatureRetriever()
        {
            return this._BoolRetriever;
        }

        public IProgramLevelFeatureService GetAllProgramSettingService()
        {
            return this._AllProgramsSettingService;
        }

        public IDeviceOptionsService GetDeviceOptionsService()
        {
            return this._DeviceOptionsService;
        }

        public bool IsE2EAvailable()
        {
            // E2E availability is judged only by whether the MSPB flag exists on both ears, not by
            // its value.
            return this._BoolRetriever.IsFeatureAvailable("E2E.IsMSPBEnabled", EarSide.BOTH_EARS);
        }

        public bool IsFeatureSynced(string featureId)
        {
            // Because && short-circuits, the value is read only when the feature is available, and
            // an unavailable feature reports false.
            return this._BoolRetriever.IsFeatureAvailable(featureId, EarSide.BOTH_EARS) &&
                   this._BoolRetriever.GetFeatureValue(featureId, EarSide.BOTH_EARS);
        }

        public bool DoesAutoPhoneExists()
        {
            // The method throws if either side has no active product. Otherwise it returns true
            // when at least one side has an available "Magnet" accessory program with a current
            // environment.
            var rightPRoduct = this._Session.ActiveProductLeft;
            var leftPRoduct = this._Session.ActiveProductRight;
            if (rightPRoduct == null || leftPRoduct == null)
            {
                throw new InvalidOperationException();
            }

            var rightPrograms = rightPRoduct.AccessoryPrograms.FirstOrDefault(ps => ps.AutoProgramType == "Magnet" && ps.IsAvailable);
            var leftPrograms = leftPRoduct.AccessoryPrograms.FirstOrDefault(ps => ps.AutoProgramType == "Magnet" && ps.IsAvailable);

            return (rightPrograms != null && rightPrograms.CurrentEnvironment != null) ||
                (leftPrograms != null && leftPrograms.CurrentEnvironment != null);
        }

        public void ValidateAutoPhoneEnvironment()
        {
            this._Session.ValidateAutoPhoneEnvironment();
        }

        public bool IsSoftSwitchingEnvironmentSet()
        {
            return this._Session.IsSoftSwitchingSetOnBothSidesForAnyProgram();
        }

        /// <summary>
        /// True requires four separate matches: TSG.Enabled on in some program on the right, the
        /// same on the left, and E2E.TSG.EnvironmentalSynchronized on in some program on each ear.
        /// The matches need not be in the same program. The nested ifs stop at the first miss.
        /// </summary>
        public bool IsTsgEnabled()
        {
            if (_AllProgramsSettingService.IsTrueForAny(EarSide.RIGHT_EAR, fea =>IsTsgEnabledAndSetToOn(fea)))
            {
                if (_AllProgramsSettingService.IsTrueForAny(EarSide.LEFT_EAR, fea => IsTsgEnabledAndSetToOn(fea)))
                {
                    if (_AllProgramsSettingService.IsTrueForAny(EarSide.RIGHT_EAR, fea => IsFeatureTsgSyncAndSetToOn(fea)))
                    {
                        return this._AllProgramsSettingService.IsTrueForAny(EarSide.LEFT_EAR, fea => IsFeatureTsgSyncAndSetToOn(fea));
                    }
                    
                }
            }

            return false;
        }

        public bool IsSatisfyEnabled()
        {
            return this._SatisfyService.IsSatisfyEnabled(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// A null feature, another id, or a Value that is not a boxed bool all give false, so this
        /// never throws on an unexpected value type.
        /// </summary>
        private static bool IsFeatureTsgSyncAndSetToOn(IFeature feature)
        {
            return feature != null && feature.ID == "E2E.TSG.EnvironmentalSynchronized" &&
                   feature.Value is bool && (bool)feature.Value;
        }

        private static bool IsTsgEnabledAndSetToOn(IFeature feature)
        {
            return feature != null && feature.ID == "TSG.Enabled" &&
                   feature.Value is bool && (bool)feature.Value;
        }

        /// <summary>
        /// The method throws only when both products are missing; with one product present, only
        /// that side is updated.
        /// </summary>
        private void EnableAutoSteeringForAllEnvironmentsExceptBass()
        {
            var rightProduct = this._Session.ActiveProductLeft;
            var leftProduct = this._Session.ActiveProductRight;
            if (rightProduct == null && leftProduct == null)
            {
                throw new InvalidOperationException();
            }

            if (rightProduct != null)
            {
                rightProduct.EnableAutoSteeringForAllEnvironmentsExceptBass();
            }

            if (leftProduct != null)
            {
                leftProduct.EnableAutoSteeringForAllEnvironmentsExceptBass();
            }
        }

        /// <summary>
        /// This writes false per ear through the plain feature service, whereas
        /// TurnOffFeatureInAllPrograms writes through the all-program service.
        /// </summary>
        private void TurnOffFeature(string featureId)
        {
            this._FeatureService.SetFeatureValue(featureId, EarSide.RIGHT_EAR, false);
            this._FeatureService.SetFeatureValue(featureId, EarSide.LEFT_EAR, false);
        }

        private void TurnOffFeatureInAllPrograms(string featureId, params EarSide[] sides)
        {
            // A null sides array is treated as empty, so nothing is changed.
            foreach (var side in sides ?? new EarSide[0])
            {
                this._AllProgramsSettingService.SetFeatureValue(featureId, side, false);
            }
        }

        private void SetBassFeatureToBass2Values(EarSide side)
        {
            // If the session, the product for this side, or its AllPrograms is null, that side is
            // skipped without error.
            if (this.IsAllProgramsValid(side))
            {
                foreach (var program in this._Session.GetActiveProduct(side).AllPrograms)
                {
                    ChangeToBass2(program);
                }
            }
        }

        private void SetBassFeatureToBass2Values(params EarSide[] sides)
        {
            foreach (var side in sides ?? new EarSide[0])
            {
                this.SetBassFeatureToBass2Values(side);
            }
        }

        private void SetSatisfySynch(EarSide side, bool value)
        {
            if (this._SatisfyService.IsSatisfyEnabled(side))
            {
                this._BoolRetriever.SetFeatureValue("Satisfy.SyncEnabled", value, side);
            }
        }

        private bool IsAllProgramsValid(EarSide side)
        {
            return this._Session != null && this._Session.GetActiveProduct(side) != null && this._Session.GetActiveProduct(side).AllPrograms != null;
        }

        /// <summary>
        /// Maps "MonitorEar3" to "MonitorEar" and "FocusEar3" to "FocusEar", but only when the
        /// target key exists in the feature's Values. Any other current value is left unchanged.
        /// </summary>
        private static void ChangeToBass2(IProgram program)
        {
            if (DoesProgramContainFeatureWithId(program, "NaturalDirectionality") == true)
            {
                var directionalityLowFreqResFeature = program.Environment.Features["NaturalDirectionality"];
                // A Value that is not an IFeatureValue is replaced by an EmptyFeatureValue, so the
                // id comparisons below still have an object to read.
                var value = directionalityLowFreqResFeature.Value as IFeatureValue ?? new EmptyFeatureValue();

                if (value.FeatureValueId == "MonitorEar3" && directionalityLowFreqResFeature.Values.ContainsKey("MonitorEar"))
                {
                    directionalityLowFreqResFeature.Value = directionalityLowFreqResFeature.Values["MonitorEar"];
                    // Returning here skips the FocusEar3 check once the MonitorEar mapping has
                    // been applied.
                    return;
                }

                if (value.FeatureValueId == "FocusEar3" && directionalityLowFreqResFeature.Values.ContainsKey("FocusEar"))
                {
                    directionalityLowFreqResFeature.Value = directionalityLowFreqResFeature.Values["FocusEar"];
                }
            }
        }

        private static bool DoesProgramContainFeatureWithId(IProgram program, string featureId)
        {
            return program != null && program.Environment != null && program.Environment.ContainsFeatureWithId(featureId);
        }

        #region SpatialHearingLite
        /// <summary>
        /// Each ear passes two predicates to IsTrueForAny: synchronized auto-steering switched on,
        /// and NaturalDirectionality set to SpatialHearingLite. Both ears must return true.
        /// </summary>
        public bool IsSpatialHearingLiteEnabled()
        {
            return this._AllProgramsSettingService.IsTrueForAny(
                                       EarSide.RIGHT_EAR,
                                       fea => IsFeatureBassSyncAndTurnedOn(fea),
                                       fea =>  fea.ID == "NaturalDirectionality" &&
                                               IsFeatureSetToSpatialHearingLite(fea)) &&
                this._AllProgramsSettingService.IsTrueForAny(
                                                EarSide.LEFT_EAR,
                                                fea => IsFeatureBassSyncAndTurnedOn(fea),
                                                fea => fea.ID == "NaturalDirectionality" &&
                                                IsFeatureSetToSpatialHearingLite(fea));
        }

        private bool IsFeatureBassSyncAndTurnedOn(IFeature feature)
        {
            // As with the TSG checks, a non-bool Value yields false rather than an exception.
            return feature != null && feature.ID == "E2E.SynchronizedAutosteering" && feature.Value is bool &&
                   (bool)feature.Value;
        }

        private bool IsFeatureSetToSpatialHearingLite(IFeature feature)
        {
            if (feature == null)
            {
                return false;
            }

            return (feature.Value as IFeatureValue).FeatureValueId == "SpatialHearingLite";
        }
        #endregion         
    }
}
