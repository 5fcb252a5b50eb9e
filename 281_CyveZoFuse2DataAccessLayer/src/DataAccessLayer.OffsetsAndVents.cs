/*
 * Builds per-fitting data from the shared globals object and the string service: speech-weighted
 * noise offsets grouped by algo package, product target offsets from an SPD file, vent/tube/dome
 * features, factory settings, and LED features. Most loaders return results built from Utils.Clone
 * copies of global entries, and they return null or an empty collection when the globals or the
 * product are missing. LoadPhysicalPropertyFeatures calls UpdateVentFeatureValueAttributes on each
 * dome-capable vent value and then SetFeatureValueNames on the finished list. Display names come
 * from _StrServiceManager string ids.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Steganography;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Fuse2.DataAccessLayer.DataModels;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Linq;
using CyveZo.XPlatform.Curves;
using Newtonsoft.Json;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        /// <summary>
        /// Groups the global speech-weighted noise offsets by algo package, keeping only the input
        /// levels that belong to the requested power-band layout.
        /// </summary>
        public Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOffsetData(int curveConfig)
        {
            var soundInputLevels = new Dictionary<AlgoPackage, List<SoundInputLevel>>();
            // No range check is made here, so an int with no named PowerBands member matches none
            // of the band comparisons below and keeps only the DB50 entries.
            var powerBand = (PowerBands)curveConfig;
            // With no globals or no offsets the result is an empty dictionary rather than null.
            if (_FuseGlobals != null && _FuseGlobals.SpeechWeigthedNoiseOffsets != null && _FuseGlobals.SpeechWeigthedNoiseOffsets.Count > 0)
            {
                // Each enum value becomes a key, so a package with no matching offsets still
                // appears with an empty list.
                foreach (AlgoPackage package in Enum.GetValues(typeof(AlgoPackage)))
                {
                    List<SoundInputLevel> soundInputLevelsPerAlgoPackage = new List<SoundInputLevel>();
                    foreach (SoundInputLevel index in _FuseGlobals.SpeechWeigthedNoiseOffsets.Where(ap => ap.EqualsAlgoPackageFilter(package)))
                    {
                        var inputLevelToUseForPowerbandChecking = false;
                        // Example: ThreePowerBands_506580 keeps DB50, DB65 and DB80;
                        // ThreePowerBands_507090 keeps DB50, Medium and VeryLoud;
                        // TwoPowerBands_5080 keeps DB50 and DB80; OnePowerBand_70 keeps DB50 and
                        // Medium.
                        switch (index.SoundLevel)
                        {
                            // DB50 entries are kept for every power-band layout.
                            case InputLevelDecibels.DB50:
                                inputLevelToUseForPowerbandChecking = true;
                                break;
                            case InputLevelDecibels.DB65:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_506580 || powerBand == PowerBands.OnePowerBand_65;
                                break;
                            case InputLevelDecibels.Medium:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_507090 || powerBand == PowerBands.OnePowerBand_70;
                                break;
                            case InputLevelDecibels.DB80:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_506580 || powerBand == PowerBands.TwoPowerBands_5080 || powerBand == PowerBands.OnePowerBand_80;
                                break;
                            case InputLevelDecibels.VeryLoud:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_507090 || powerBand == PowerBands.OnePowerBand_90;
                                break;
                            // Any other sound level stays excluded whatever the power band is.
                            default:
                                break;
                        }
                        if (inputLevelToUseForPowerbandChecking)
                        {
                            // The list gets the result of Utils.Clone instead of the global entry,
                            // so callers that edit the returned levels work on that result.
                            SoundInputLevel soundInputLevel = Utils.Clone(index) as SoundInputLevel;
                            soundInputLevelsPerAlgoPackage.Add(soundInputLevel);
                        }
                    }
                    // Enum.GetValues yields each package once, so each key is added only once per
                    // call.
                    soundInputLevels.Add(package, soundInputLevelsPerAlgoPackage);
                }
            }
            return soundInputLevels;
        }

        /// <summary>
        /// Does the same band filtering as LoadSpeechWeightedNoiseOffsetData, but reads
        /// SpeechWeigthedNoiseOutputOffsets, so the two tables can differ while the selection rules
        /// stay identical.
        /// </summary>
        public Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOutputOffsetData(int curveConfig)
        {
            var soundInputLevels = new Dictionary<AlgoPackage, List<SoundInputLevel>>();
            var powerBand = (PowerBands)curveConfig;
            // Without output offsets in the globals an empty dictionary is returned.
            if (_FuseGlobals != null && _FuseGlobals.SpeechWeigthedNoiseOutputOffsets != null && _FuseGlobals.SpeechWeigthedNoiseOutputOffsets.Count > 0)
            {
                foreach (AlgoPackage package in Enum.GetValues(typeof(AlgoPackage)))
                {
                    List<SoundInputLevel> soundInputLevelsPerAlgoPackage = new List<SoundInputLevel>();
                    foreach (SoundInputLevel index in _FuseGlobals.SpeechWeigthedNoiseOutputOffsets.Where(ap => ap.EqualsAlgoPackageFilter(package)))
                    {
                        var inputLevelToUseForPowerbandChecking = false;
                        switch (index.SoundLevel)
                        {
                            case InputLevelDecibels.DB50:
                                inputLevelToUseForPowerbandChecking = true;
                                break;
                            case InputLevelDecibels.DB65:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_506580 || powerBand == PowerBands.OnePowerBand_65;
                                break;
                            case InputLevelDecibels.Medium:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_507090 || powerBand == PowerBands.OnePowerBand_70;
                                break;
                            case InputLevelDecibels.DB80:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_506580 || powerBand == PowerBands.TwoPowerBands_5080 || powerBand == PowerBands.OnePowerBand_80;
                                break;
                            case InputLevelDecibels.VeryLoud:
                                inputLevelToUseForPowerbandChecking = powerBand == PowerBands.ThreePowerBands_507090 || powerBand == PowerBands.OnePowerBand_90;
                                break;
                            default:
                                break;
                        }
                        if (inputLevelToUseForPowerbandChecking)
                        {
                            SoundInputLevel soundInputLevel = Utils.Clone(index) as SoundInputLevel;
                            soundInputLevelsPerAlgoPackage.Add(soundInputLevel);
                        }
                    }
                    soundInputLevels.Add(package, soundInputLevelsPerAlgoPackage);
                }
            }
            return soundInputLevels;
        }

        /// <summary>
        /// Looks up the target offsets for a product in the SPD file chosen by its algo package,
        /// full form factor and price point.
        /// </summary>
        public List<SoundInputLevel> LoadProductTargetOffsets(CyveZo.Fuse3.DomainSupport.Product product)
        {
            // A null product, or a missing file or offset list, leaves this empty list as the
            // result.
            List<SoundInputLevel> soundInputLevels = new List<SoundInputLevel>();

            if (product != null)
            {
                // The product carries an abbreviation, which is turned into the enum whose name
                // selects the SPD file.
                AlgoPackage algoPackageEnum = CyveZo.XPlatform.BleIdentifier.AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(product.AlgoPackageName);
                var productTargetOffsetFile = LoadCurrentSPDFile(algoPackageEnum.ToString(), product.FormFactorFull, product.PricePoint);
                if (productTargetOffsetFile != null && productTargetOffsetFile.ProductTargetOffsets != null)
                {
                    // The first entry whose lFF and lPP filters match the product and whose
                    // DeviceConfig equals the current one wins; if none matches, the result is
                    // null rather than empty.
                    soundInputLevels = productTargetOffsetFile.ProductTargetOffsets.FirstOrDefault(offsets =>
                        FilterHelpers.FilterMatches(offsets.lFF, product.lFF) &&
                        FilterHelpers.FilterMatches(offsets.lPP, product.lPP) &&
                        offsets.DeviceConfig == product.CurrentDeviceConfig)?.SoundInputLevels;
                }
            }
            return soundInputLevels;
        }

        /// <summary>
        /// Builds the physical-property features for one ear: the vent feature always comes first,
        /// followed by a tube feature and then a dome feature when the vent values support them.
        /// </summary>
        public List<Feature> LoadPhysicalPropertyFeatures(EarSide side,
            IProduct product,
            DeviceConfiguration deviceConfig)
        {
            // Stays null unless the side is monaural, the product and form-factor globals exist,
            // and a form factor with matching vent features is found.
            List<Feature> features = null;
            var prodIdentifier = new FuseProductIdentifier(product?.ProductID, product?.IsLegacy ?? false);
            if (side.IsMonaural() && product != null && _FuseGlobals != null
                && _FuseGlobals.FormFactorTypes != null && prodIdentifier != null)
            {
                FormFactorType ff = null;
                // Completely-in-the-canal aids must also match on battery size; other form factors
                // match on aid type and hardware platform only.
                if (product.AidType == FormFactor.CompletelyInTheCanal)
                {
                    ff = _FuseGlobals.FormFactorTypes.FirstOrDefault(ff => ff.Type == product.AidType &&
                                                                           ff.BatteryType == product.BatterySize &&
                                                                           ff.HwPlatform == prodIdentifier.HwPlatform);
                }
                else
                {
                    ff = _FuseGlobals.FormFactorTypes.FirstOrDefault(ff => ff.Type == product.AidType &&
                                                                           ff.HwPlatform == prodIdentifier.HwPlatform);
                }

                if (ff != null && ff.PhysicalProperty != null && ff.PhysicalProperty.VentFeatures != null)
                {
                    // Only the vent feature for the requested device configuration is used.
                    VentFeature ventFeature = ff.PhysicalProperty.VentFeatures.FirstOrDefault(f => f.DeviceConfig == deviceConfig);

                    if (ventFeature != null)
                    {
                        // do we have this information for this product ?
                        bool canSupportTubes = false;
                        bool canSupportDomes = false;

                        if (ventFeature.FeatureValues != null && ventFeature.FeatureValues.Count > 0)
                        {
                            // Tube and dome support is read from the original vent values, before
                            // any AllFit values are removed from the copy below.
                            canSupportTubes = ventFeature.FeatureValues.Any(fv => ((VentFeatureValue)fv).CanSupportTubeSizes);
                            canSupportDomes = ventFeature.FeatureValues.Any(fv => ((VentFeatureValue)fv).CanSupportDomes);
                        }

                        // Later edits, the AllFit removal and the default selection, are made on
                        // this clone rather than on the vent feature held in the globals.
                        Feature physRange = Utils.Clone(ventFeature) as VentFeature;

                        if (physRange != null)
                        {
                            if (physRange.FeatureValues != null && physRange.FeatureValues.Count > 0)
                            {
                                // Packages at or below the enum's default value lose every vent
                                // value whose dome type is AllFit.
                                if (product.AlgoPackage <= default(CyveZo.XPlatform.BleIdentifier.AlgoPackage))
                                {
                                    physRange.FeatureValues.RemoveAll(v => (v as VentFeatureValue).DomeType == "AllFit");
                                }

                                // The default id is read from the original vent values, then
                                // looked up again in the clone, because the clone holds different
                                // instances and may have lost values.
                                var defaultValueId =
                                ventFeature.FeatureValues.FirstOrDefault(fv => ((VentFeatureValue)fv).IsDefault)
                                    .FeatureValueId;
                                var featValue = physRange.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == defaultValueId);
                                // If the default was an AllFit value removed above, no match is
                                // found and the clone keeps whatever defaults it was cloned with.
                                if (featValue != null)
                                {
                                    physRange.DefaultFeatureValue = featValue;
                                    physRange.FeatureValue = featValue;
                                }
                            }

                            // Order is vent, then tubes, then domes, and callers see it in that
                            // order.
                            features = new List<Feature>();

                            features.Add(physRange);

                            if (canSupportTubes && ff.PhysicalProperty.Tubes != null)
                            {
                                // get a copy of the tubes
                                TubeFeature tubes = Utils.Clone(ff.PhysicalProperty.Tubes) as TubeFeature;

                                if (tubes != null)
                                {
                                    // first filter the tube sizes based on the side
                                    var tubeSizesPerSide = tubes.FeatureValues
                                        .Where(fv => ((TubeFeatureValue)fv).Side.HasFlag(side)).ToList();
                                    if (tubeSizesPerSide != null)
                                    {
                                        tubes.FeatureValues = tubeSizesPerSide;
                                    }

                                    // Tube size None becomes both default and current value when
                                    // it survives the side filter.
                                    var validValue =
                                    tubes.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == "TubeSize.None");
                                    if (validValue != null)
                                    {
                                        tubes.DefaultFeatureValue = validValue;
                                        tubes.FeatureValue = validValue;
                                    }

                                    features.Add(tubes);
                                }
                            }

                            // Domes are added only when some vent value supports them and the
                            // globals list at least one dome size.
                            if (canSupportDomes && _FuseGlobals.DomeSizes.Count > 0)
                            {
                                // first update the vent feature attributes that determine the valid CTApps based on the selected dome size
                                foreach (VentFeatureValue ventFeatureValue in physRange.FeatureValues.Where(v => (v as VentFeatureValue).CanSupportDomes))
                                {
                                    // Each dome-capable vent value in the copy gets its earpiece
                                    // type and its list of supported domes refreshed.
                                    UpdateVentFeatureValueAttributes(ventFeatureValue);
                                }

                                Feature domeFeature = new Feature();
                                // This assigns the global DomeSizes list itself, so defaults are
                                // set on the result of Utils.Clone below rather than on this
                                // feature.
                                domeFeature.FeatureValues = _FuseGlobals.DomeSizes;
                                domeFeature.FeatureID = "JALLERIX.DomeSize";

                                Feature featClone = Utils.Clone(domeFeature) as Feature;

                                if (featClone != null)
                                {
                                    // Default is DomeSize.None
                                    var validValue =
                                        featClone.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == "DomeSize.None");
                                    if (validValue != null)
                                    {
                                        featClone.DefaultFeatureValue = validValue;
                                        featClone.FeatureValue = validValue;
                                    }

                                    features.Add(featClone);
                                }
                            }
                        }
                    }
                }
            }

            // Safe to call on the null result; otherwise every value of every returned feature
            // gets its display name from the string service.
            SetFeatureValueNames(features);

            return features;
        }

        /// <summary>
        /// Since a FeatureValue can be in multiple features, we need a copy for each feature.
        /// </summary>
        public void UpdateVentFeatureValueAttributes(IVentFeatureValue ventFeatureValue)
        {
            // The cast to VentFeatureValue below is made without a type check, so a value of
            // another IVentFeatureValue type would not be handled here.
            if (ventFeatureValue == null)
            {
                return;
            }

            List<IFeatureValue> validDomes = new List<IFeatureValue>();

            if (ventFeatureValue != null && ventFeatureValue.CanSupportDomes)
            {
                // When the vent value lists no dome sizes, the previous-generation list is used
                // instead.
                List<DomeSize> domeSizes = (ventFeatureValue as VentFeatureValue).SupportedDomeSizes;

                if (domeSizes.Count == 0)
                {
                    domeSizes = _PreviousGenerationDomeSizes;
                }

                foreach (DomeSize ds in domeSizes)
                {
                    // Each supported size is matched by FeatureValueId against the global dome
                    // sizes; ids with no global match are skipped.
                    IFeatureValue validDome = _FuseGlobals.DomeSizes.Where(d => d.FeatureValueId == ds.FeatureValueId).FirstOrDefault();
                    if (validDome != null)
                    {
                        // The name is written onto the global entry before it is cloned, so the
                        // shared dome size keeps the looked-up name too.
                        validDome.FeatureValueName = _StrServiceManager.GetString(validDome.FeatureValueStringId);
                        validDomes.Add(Utils.Clone(validDome) as IFeatureValue);
                    }
                }
            }

            // Set the Earpiece Type
            if ((ventFeatureValue as VentFeatureValue).EarpieceType == EarpieceTypes.None)
            {
                // Runs only while the earpiece type is still None, so a type set earlier is never
                // overwritten. Listed molds, shells, custom vents and ComplyTip become Acoustic.
                switch (ventFeatureValue.FeatureValueId)
                {
                    case "ComplyTip":
                    case "None":
                    case "Earmold_Pressure":
                    case "HollowShellLarge":
                    case "CustomsSmallVent":
                    case "CustomsLargeVent":
                    case "Earmold_Small":
                    case "Earmold_Large":
                    case "Earmold_Medium":
                    case "HollowShellMedium":
                    case "CustomsMediumVent":
                    case "EncasedReceiverMold_Pressure":
                    case "EncasedReceiverMold_Small":
                    case "CustomsPressureVent":

                        (ventFeatureValue as VentFeatureValue).EarpieceType = EarpieceTypes.Acoustic;
                        break;
                    case "OpenDomeGrey":
                    case "VentedAllFit":
                    case "SleeveAllFit":
                    case "OpenAllFit":
                    case "TulipAllFit":
                    case "PowerAllFit":
                    // The AllFit and open-dome ids fall through to default with every unlisted id,
                    // so any unknown vent value is treated as a receiver earpiece.
                    default:
                        (ventFeatureValue as VentFeatureValue).EarpieceType = EarpieceTypes.Receiver;
                        break;
                }
            }

            (ventFeatureValue as VentFeatureValue).SupportedDomes = validDomes;
        }

        /// <summary>
        /// Returns the specific product vent offset curve.
        /// </summary>
        public DomainCurve GetVentOffsetCurve(string ratatoskId)
        {
            // Lookup is delegated entirely to the globals object, keyed by the same id.
            return _FuseGlobals.GetVentOffsetCurve(ratatoskId);
        }
        /// <summary>
        /// Overwrites every feature value's display name with the string for its string id.
        /// </summary>
        private void SetFeatureValueNames(List<Feature> features)
        {
            if(features == null)
            {
                return;
            }

            foreach (var feature in features)
            {
                // Applies to all values, including those already named in
                // UpdateVentFeatureValueAttributes, so the string service has the last word.
                feature.FeatureValues.ForEach(x => { x.FeatureValueName = _StrServiceManager.GetString(x.FeatureValueStringId); });
            }
        }

        /// <summary>
        /// Forwards to GetAllInstrumentFeatures; -1 is passed through unchanged when no firmware
        /// major version is given.
        /// </summary>
        public List<Feature> LoadInstrumentFeatures(CyveZo.Fuse3.DomainSupport.Product product, int currentMajorFWVersion = -1)
        {
            return GetAllInstrumentFeatures(product, currentMajorFWVersion);
        }

        /// <summary>
        /// Finds the factory setting for a product and returns a copy extended with the shared
        /// instrument features, or null when nothing matches.
        /// </summary>
        public FactorySetting LoadFactorySettings(IProduct product)
        {
            FactorySetting s = null;
            if (product != null && _FuseGlobals != null
                && _FuseGlobals.FactorySettingDefaults != null
                && _FuseGlobals.FactorySettingDefaults.FactorySettings != null)
            {
                // The identifier is always built as non-legacy here, unlike
                // LoadPhysicalPropertyFeatures, which uses the product's IsLegacy flag.
                var productIdentifier = new FuseProductIdentifier(product.ProductID, false);

                if (productIdentifier != null)
                {
                    List<FactorySetting> settings = null;

                    // Battery size is part of the match only for wireless VAD products; all other
                    // products match on aid type, platform, wireless flag and mic configuration.
                    if ((product.AlgoPackage != CyveZo.XPlatform.BleIdentifier.AlgoPackage.VAD) || !product.IsWireless)
                    {
                        settings = _FuseGlobals.FactorySettingDefaults.FactorySettings.Where(fs => fs.FormFactorType == product.AidType &&
                                                                                                        fs.HwPlatform == productIdentifier.HwPlatform &&
                                                                                                        fs.IsWireless == productIdentifier.IsWireless &&
                                                                                                        fs.MicConfiguration == productIdentifier.MicConfiguration)
                                                                                                .ToList();
                    }
                    else
                    {
                        settings = _FuseGlobals.FactorySettingDefaults.FactorySettings.Where(fs => fs.FormFactorType == product.AidType &&
                                                                                                fs.BatteryType == product.BatterySize &&
                                                                                                fs.HwPlatform == productIdentifier.HwPlatform &&
                                                                                                fs.IsWireless == productIdentifier.IsWireless &&
                                                                                                fs.MicConfiguration == productIdentifier.MicConfiguration)
                                                                                        .ToList();
                    }

                    if (settings != null && settings.Count > 0)
                    {
                        // Custom devices need a setting for their current device configuration;
                        // other products take the first match in list order.
                        if (product.IsCustomDevice())
                        {
                            s = settings.FirstOrDefault(s => s.DeviceConfiguration == product.CurrentDeviceConfig);
                        }
                        else
                        {
                            s = settings.FirstOrDefault();
                        }

                        if (s != null)
                        {
                            // The shared instrument features are appended to a copy of the matched
                            // setting, so the stored one stays as loaded.
                            s = Utils.Clone(s) as FactorySetting;
                            // The instrument features are appended to each call's fresh copy, so
                            // repeated calls do not accumulate them.
                            s.Features.AddRange(_FuseGlobals.FactorySettingDefaults.InstrumentFeatures);
                        }
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Returns null when the globals or their LED list are missing, otherwise one copy per
        /// global LED feature in the same order.
        /// </summary>
        public List<LedFeature> LoadLedFeatures()
        {
            List<LedFeature> ledFeatures = null;
            if (_FuseGlobals != null && _FuseGlobals.LedFeatures != null)
            {
                ledFeatures = new List<LedFeature>();
                foreach (var led in _FuseGlobals.LedFeatures)
                {
                    // get a copy since we need to fill in the description
                    LedFeature stLed = Utils.Clone(led) as LedFeature;
                    // An LED with an empty string id keeps the name it was cloned with.
                    if (!string.IsNullOrEmpty(stLed.FeatureStringId))
                    {
                        stLed.FeatureName = _StrServiceManager.GetString(stLed.FeatureStringId);
                    }
                    ledFeatures.Add(stLed);
                }
            }
            return ledFeatures;
        }
    }
}
