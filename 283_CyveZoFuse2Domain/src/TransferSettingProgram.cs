/*
 * Builds the child rows that compare one source program with one target program, each row a
 * TransferSetting holding a localized label and the two sides' texts. LoadChildren calls the
 * loaders in a fixed order (remote control, advanced features, compression, gain and MPO, TSG);
 * each appends to TSFeatures and returns early when both programs are null. The collection is then
 * replaced by a copy sorted by Name. Labels and values come from the string service by ID, and an
 * empty side later reads as the not-supported text, which decides each row's State and so
 * HasMismatch.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.Domain
{
    public class TransferSettingProgram : TransferSetting
    {
        // Fields
        private IStringServiceManager _StringSvcManager;
        /// <summary>
        /// Resource IDs for labels and values; On and Off are not looked up here but are stored as
        /// the value string ID of the synthesized auto-DFS feature, which GetFeatureValueName
        /// resolves later.
        /// </summary>
        public static class LocalStringIDs
        {
            public const string On = "2883";
            public const string Off = "2882";
            public const string RemoteControlName = "7660";
            public const string Valid = "7661";
            public const string HigherThanAllowed = "7662";
            public const string GainHandles = "7663";
            public const string GainInputLevels = "7664";
            public const string MPOLimits = "7665";
            public const string NeedReCalibarte = "7666";
            public const string CompMode = "7933";
            public const string Linear = "7934";
            public const string SemiLinear = "7935";
            public const string WDRC = "7936";
            public const string CompLimiting = "7920";
            public const string TimeConstants = "5370";
            public const string Tsg = "5765";
            public const string StandardTSG = "8611";
            public const string NaturalSounds = "8612";
        }

        // Constructors
        public TransferSettingProgram(IStringServiceManager stringSvcManager, string name, SettingOrigin settingOrigin, string value = "", string details = null) : base(stringSvcManager, name, settingOrigin, value, details)
        {
            Initialize(stringSvcManager);
        }

        public TransferSettingProgram(IStringServiceManager stringSvcManager, string name, string sourceValue = "", string targetValue = "", string details = null) : base(stringSvcManager, name, sourceValue, targetValue, details)
        {
            Initialize(stringSvcManager);
        }

        /// <summary>
        /// Runs after the base constructor, so TSFeatures exists before any loader; this class
        /// keeps its own string-service reference because the base field is private.
        /// </summary>
        private void Initialize(IStringServiceManager stringSvcManager)
        {
            TSFeatures = new ObservableCollection<TransferSetting>();
            _StringSvcManager = stringSvcManager;
        }

        // Properties
        public ObservableCollection<TransferSetting> TSFeatures { get; private set; }

        public bool HasMismatch
        {
            get
            {
                // Only direct children count, and each State is recomputed on read. A child whose
                // target alone is missing is UnSupported, not Mismatch, so it does not set this
                // flag.
                return TSFeatures.Any(t => t.State == TransferSettingStates.Mismatch);
            }
        }

        /// <summary>
        /// Returns the CompressionLimitMode value text only when the parsed compression mode is
        /// SemiLinear; for any other mode, a missing feature or a null program the result is empty,
        /// which lets LoadSuperPowerFeatures drop the row.
        /// </summary>
        private string GetCompressionLimiting(Program pgm)
        {
            string cmLimiting = string.Empty;

            var mode = GetLinCompressionMode(pgm);

            if (mode == CurveCompressionMode.SemiLinear)
            {
                var lCmLimiting = pgm.Features.FirstOrDefault(t => t.FeatureID == "CompressionLimitMode");

                if (lCmLimiting != null)
                {
                    cmLimiting = GetFeatureValueName(lCmLimiting);
                }
            }

            return cmLimiting;
        }

        private CurveCompressionMode GetLinCompressionMode(Program pgm)
        {
            var linCompMode = CurveCompressionMode.Linear;

            // Null-conditional access makes a null program or feature list fall back to Linear.
            Feature lCompMode = pgm?.Features?.Find(f => f.FeatureID == "JALLERIX.CompressionMode");

            if(lCompMode != null) 
            {
                // The value ID is parsed by enum member name, for example "SemiLinear"; the cast
                // requires the feature's value to be a FeatureValue.
                Enum.TryParse(((FeatureValue)lCompMode.FeatureValue).FeatureValueId, out linCompMode);
            }
            return linCompMode; 
        }

        private string GetInputLevelCount(Program program)
        {
            // A missing program or gain table yields an empty side, which reads as not supported.
            if (program == null || program.Gains == null)
            {
                return string.Empty;
            }
            // The count is shown as text, so the two sides compare by count alone: "3" against "3"
            // is a Match whatever the levels themselves are.
            return program.Gains.GetInputLevels().Count.ToString();
        }

        // Methods
        public void LoadChildren(Program sourceProgram, Program targetProgram, IActiveProduct source, IActiveProduct target)
        {
            // source and target must be non-null here, since IsWireless is read directly.
            LoadRemoteControl(sourceProgram, targetProgram, source.IsWireless, target.IsWireless);
            LoadAvancedFeatures(sourceProgram, targetProgram, source, target);
            LoadSuperPowerFeatures(sourceProgram, targetProgram);
            LoadGainMPO(sourceProgram, targetProgram, source, target);
            LoadTSGFeatures(sourceProgram, targetProgram, target);
            // OrderBy is stable, so rows with equal names keep their load order; the result is a
            // new collection instance, so handlers attached to the previous one are not carried
            // over.
            TSFeatures = new ObservableCollection<TransferSetting>(TSFeatures.OrderBy(f => f.Name));
        }

        /// <summary>
        /// The remote-control cell shows a program's display name only on a wireless product, and a
        /// non-wireless side becomes empty. Example: a wireless source "P1" with a non-wireless
        /// target gives "P1" against the not-supported text, so the row is UnSupported.
        /// </summary>
        private void LoadRemoteControl(Program sourceProgram, Program targetProgram, bool sourceIsWireless, bool targetIsWireless)
        {
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }

            string sourceValue = String.Empty;
            if (sourceProgram != null)
            {
                sourceValue = sourceProgram?.DisplayName;
                if (sourceValue != null && !sourceIsWireless)
                {
                     sourceValue = String.Empty;
                }
            }

            string targetValue = String.Empty;
            if (targetProgram != null)
            {
                targetValue = targetProgram.DisplayName;
                if (targetProgram != null && !targetIsWireless)
                {
                    targetValue = String.Empty;
                }
            }

            // The row is added even when both sides are empty, and it then reads as Match.
            TSFeatures.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.RemoteControlName), sourceValue, targetValue));
        }

        /// <summary>
        /// Each side's text is the StandardTSG label when TSG.Enabled is true, with " + " and the
        /// NaturalSounds label appended when the natural-sound feature holds any value other than
        /// "Off". On the target side natural sounds count only when the product store reports
        /// support for them.
        /// </summary>
        private void LoadTSGFeatures(Program sourceProgram, Program targetProgram,IActiveProduct target)
        {
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }

            IFeature tsgFeature = null;
            IFeature naturalSoundsFeature = null;
            string sourceValue = string.Empty;
            if (sourceProgram != null)
            {
                tsgFeature = sourceProgram.Features.FirstOrDefault(t => t.FeatureID == "TSG.Enabled");
                // The cast requires TSG.Enabled to hold a boxed bool; any other value type throws.
                if (tsgFeature != null && (bool)tsgFeature.FeatureValue)
                {
                    sourceValue = _StringSvcManager.GetStringValueByID(LocalStringIDs.StandardTSG);
                    naturalSoundsFeature = sourceProgram.Features.FirstOrDefault(t => t.FeatureID == "TSG.NaturalSound");
                    if (naturalSoundsFeature?.FeatureValue is IFeatureValue naturalSoundsValue && naturalSoundsValue.FeatureValueId != "Off")
                    {
                        sourceValue = sourceValue + " + " + _StringSvcManager.GetStringValueByID(LocalStringIDs.NaturalSounds);
                    }
                }
            }

            string targetValue = string.Empty;
            if (targetProgram != null)
            {
                tsgFeature = targetProgram.Features.FirstOrDefault(t => t.FeatureID == "TSG.Enabled");
                if (tsgFeature != null && (bool)tsgFeature.FeatureValue)
                {
                    targetValue = _StringSvcManager.GetStringValueByID(LocalStringIDs.StandardTSG);
                    // With a null target product or no support, this branch clears any
                    // natural-sound feature left over from the source pass.
                    if (target != null && target.ProductStore.IsTSGNatualSoundsSupported)
                    {
                        naturalSoundsFeature = targetProgram.Features.FirstOrDefault(t => t.FeatureID == "TSG.NaturalSound");
                    }
                    else
                    {
                        naturalSoundsFeature = null;
                    }
                    if (naturalSoundsFeature?.FeatureValue is IFeatureValue naturalSoundsValue && naturalSoundsValue.FeatureValueId != "Off")
                    {
                        targetValue = targetValue + " + " + _StringSvcManager.GetStringValueByID(LocalStringIDs.NaturalSounds);
                    }
                }
            }

            // No row is added when neither side has TSG enabled; TSG enabled on one side alone
            // still gets a row.
            if (string.IsNullOrEmpty(sourceValue) && string.IsNullOrEmpty(targetValue))
            {
                return;
            }
            TSFeatures.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.Tsg), sourceValue,
                                               targetValue));
        }

        private void LoadAvancedFeatures(Program sourceProgram, Program targetProgram, IActiveProduct sourceAP, IActiveProduct targetAP)
        {
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }

            // Rows come from the dictionary's values, whose order is not relied on here;
            // LoadChildren sorts afterwards.
            Dictionary<string, TransferSetting>  featurelst = GetFeatures(sourceProgram, targetProgram, sourceAP, targetAP);

            foreach (TransferSetting ts in featurelst.Values)
            {
                TSFeatures.Add(ts);
            }

        }

        /// <summary>
        /// Returns a program's visible advanced features, with AfxdfsInitFree swapped for a
        /// synthetic on/off entry and receiver-restricted features removed for products that are
        /// not high-power-open. A null program or feature list gives an empty list.
        /// </summary>
        private IList<Feature> GetAllFeatures(Program program, IActiveProduct ap = null)
        {
            if ( program == null || program.Features == null)
            {
                return new List<Feature>();
            }

            IList<Feature> bFeatures = program.Features;
            
            IList<Feature> displayFeatures = GetAdvancedFeatures(bFeatures);

            var afxdfsInitFreeFeature = displayFeatures.FirstOrDefault(t => t.FeatureID == "AfxdfsInitFree");
            
            if(afxdfsInitFreeFeature != null)
            {
                // The synthetic feature keeps the original name and string ID but takes the ID
                // "FakeOnOffAutoDFS" on both sides, so the source and target copies still share a
                // key in GetFeatures.
                Feature couplerDomeDetectionFeature = new Feature()
                                                            {
                                                                FeatureID = "FakeOnOffAutoDFS",
                                                                FeatureName = afxdfsInitFreeFeature.FeatureName,
                                                                IsVisible = afxdfsInitFreeFeature.IsVisible
                                                            };
                couplerDomeDetectionFeature.FeatureStringId = afxdfsInitFreeFeature.FeatureStringId;
                // The boolean becomes the On or Off string ID, which GetFeatureValueName can
                // resolve through FeatureValueStringId when the row text is built.
                string featureValue = (bool)afxdfsInitFreeFeature.FeatureValue ? LocalStringIDs.On : LocalStringIDs.Off;
                couplerDomeDetectionFeature.FeatureValue = new FeatureValue() { FeatureValueStringId = featureValue };
                displayFeatures.Add(couplerDomeDetectionFeature);
                // These edits touch only the list built by GetAdvancedFeatures, not
                // program.Features.
                displayFeatures.Remove(afxdfsInitFreeFeature);
            }

            RemoveUPFeaturesFromNonUPProduct(ap, displayFeatures);
            
            return displayFeatures;
        }

        private void RemoveUPFeaturesFromNonUPProduct(IActiveProduct ap, IList<Feature> displayFeatures)
        {
            // The cast requires the active product to be an ActiveProduct instance; a null product
            // keeps every feature.
            if ((ap != null) && (((ActiveProduct)ap).CurrentConfig != DeviceConfiguration.HighPowerOpen))
            {
                // Walks backwards so that each removal shifts only entries already visited.
                for (int i = displayFeatures.Count - 1; i >= 0; i--)
                {
                    if (displayFeatures[i].FeatureRestriction == FeatureRestrictionType.NeedsUPReciever)
                    {
                        displayFeatures.Remove(displayFeatures[i]);
                    }
                }
            }
        }

        private IList<Feature> GetAdvancedFeatures(IList<Feature> features)
        {
            if (features == null)
            {
                return new List<Feature>();
            }
            // Keeps visible advanced features that have a string ID, since the row label is looked
            // up by it, and drops the listed IDs; CompressionLimitMode appears instead in its own
            // compression-limiting row. ToList gives a new list that callers can edit without
            // touching the program.
            IList<Feature> lFeatures = features.Where(f => f.UICategory == UICategories.AdvancedFeature && f.IsVisible && f.FeatureID != "CompressionLimitMode" && f.FeatureID != "AGCI" 
                                             && f.FeatureID != "E2E.SynchronizedAutosteering" && f.FeatureID != "Tel.RemoteControlMute.Master"
                                              &&!String.IsNullOrEmpty(f.FeatureStringId)).ToList();
            return lFeatures;
        }

        /// <summary>
        /// Merges both programs' features into rows keyed by feature ID plus localized name. The
        /// source pass creates rows holding the source value; the target pass fills TargetValue on
        /// a matching row or adds a row with an empty source. Example: a feature present only on
        /// the target puts the not-supported text against a value and is Mismatch, while one
        /// present only on the source is UnSupported.
        /// </summary>
        private Dictionary<string, TransferSetting> GetFeatures(Program sourceProgram, Program targetProgram, IActiveProduct sourceAP, IActiveProduct targetAP)
        {
            Dictionary<string, TransferSetting> featurelst = new Dictionary<string, TransferSetting>();

            IList<Feature> sFeatureLst = GetAllFeatures(sourceProgram, sourceAP);
            foreach(Feature f in sFeatureLst) 
            {
                string fname = _StringSvcManager.GetStringValueByID(f.FeatureStringId);
                string fkey = f.FeatureID + fname;

                string featurevalue = GetFeatureValueName(f);
                // A key repeated within one program keeps the last value seen.
                if (featurelst.ContainsKey(fkey))
                {
                    featurelst[fkey].SourceValue = featurevalue;
                }
                else
                {
                    featurelst.Add(fkey, new TransferSetting(_StringSvcManager, fname, featurevalue));
                }
            }

            IList<Feature> tFeatureLst = GetAllFeatures(targetProgram, targetAP);
            foreach (Feature f in tFeatureLst)
            {
                string fname = _StringSvcManager.GetStringValueByID(f.FeatureStringId);
                string fkey = f.FeatureID + fname;
                string featurevalue;
                // For DFS the target cell is always the need-recalibrate text, so that row matches
                // only when the source text is the same.
                if (f.FeatureID == "DFS")
                {
                    featurevalue = _StringSvcManager.GetStringValueByID(LocalStringIDs.NeedReCalibarte);
                }
                else
                {
                    featurevalue = GetFeatureValueName(f);
                }

                if (featurelst.ContainsKey(fkey))
                {
                    featurelst[fkey].TargetValue = featurevalue;
                }
                else
                {
                    featurelst.Add(fkey, new TransferSetting(_StringSvcManager, fname, "", featurevalue));
                }
            }


            return featurelst;
        }

        /// <summary>
        /// Prefers the feature's DisplayValue text, and otherwise resolves a FeatureValue's string
        /// ID. Any other value, such as a bare bool, gives empty, which reads as not supported.
        /// </summary>
        private string GetFeatureValueName(Feature feature)
        {
            string featurevalue = string.Empty;

            if (feature.DisplayValue != null)
            {
                featurevalue = feature.DisplayValue.ToString();
            }
            else if (feature.FeatureValue is FeatureValue fv)
            {
                featurevalue = _StringSvcManager.GetStringValueByID(fv.FeatureValueStringId);
            }

            return featurevalue;
        }

        /// <summary>
        /// Adds the compression-mode row whenever either program exists, and the
        /// compression-limiting and time-constant rows only when at least one side has text.
        /// </summary>
        private void LoadSuperPowerFeatures(Program sourceProgram, Program targetProgram)
        {
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }

            string sourceValue = string.Empty;
            if (sourceProgram != null)
            {
                // A missing program leaves its side empty rather than taking the WDRC default that
                // GetCompressionMode would give.
                sourceValue = GetCompressionMode(sourceProgram);
            }

            string targetValue = string.Empty;
            if (targetProgram != null)
            {
                targetValue = GetCompressionMode(targetProgram);
            }

            TSFeatures.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.CompMode), sourceValue, targetValue));

            // GetCompressionLimiting accepts a null program and returns empty for it.
            string sourceCompLimiting = GetCompressionLimiting(sourceProgram);
            string targetCompLimiting = GetCompressionLimiting(targetProgram);

            if (sourceCompLimiting.Length > 0 || targetCompLimiting.Length > 0)
            {
                TSFeatures.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.CompLimiting), sourceCompLimiting, targetCompLimiting));
            }

            string sourceTimeConstants = GetTimeConstants(sourceProgram);
            string targetTimeConstants = GetTimeConstants(targetProgram);
            if (sourceTimeConstants.Length > 0 || targetTimeConstants.Length > 0)
            {
                TSFeatures.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.TimeConstants), sourceTimeConstants, targetTimeConstants));
            }
        }

        private string GetTimeConstants(Program sourceProgram)
        {
            string val = string.Empty;

            return val;
        }

        /// <summary>
        /// Uses the compression-mode feature's value text, or the WDRC label when the program has
        /// no such feature; pgm.Features must be non-null.
        /// </summary>
        private string GetCompressionMode(Program pgm)
        {
            string val = _StringSvcManager.GetStringValueByID(LocalStringIDs.WDRC);
            if (pgm != null)
            {

                Feature lCompMode = pgm.Features.FirstOrDefault(t => t.FeatureID == "JALLERIX.CompressionMode");
                if (lCompMode != null)
                {
                    val = GetFeatureValueName(lCompMode);
                }
            }
            return val;
        }

        /// <summary>
        /// Adds three rows: gain handles, gain input-level counts, and MPO limits, whose source
        /// cell is the fixed Valid label.
        /// </summary>
        private void LoadGainMPO(Program sourceProgram, Program targetProgram, IActiveProduct source, IActiveProduct target)
        {
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }

            TSFeatures.Add(new TransferSetting(_StringSvcManager, 
                                               _StringSvcManager.GetStringValueByID(LocalStringIDs.GainHandles), 
                                               GetGainHandles(sourceProgram, source), 
                                               GetGainHandles(targetProgram, target)));

            TSFeatures.Add(new TransferSetting(_StringSvcManager, 
                                               _StringSvcManager.GetStringValueByID(LocalStringIDs.GainInputLevels), 
                                               GetInputLevelCount(sourceProgram), 
                                               GetInputLevelCount(targetProgram)));

            TSFeatures.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.MPOLimits), _StringSvcManager.GetStringValueByID(LocalStringIDs.Valid), GetTargetMPOState(sourceProgram, targetProgram)));
        }

        private string GetTargetMPOState(Program sourceProgram, Program targetProgram)
        {
            string val = _StringSvcManager.GetStringValueByID(LocalStringIDs.Valid);
            if (sourceProgram == null || targetProgram == null)
            {
                return val;
            }

            return val;
        }

        /// <summary>
        /// The value comes from the product store's maximum gain-handle option, not from the
        /// program, and is written as its integer. With either argument null the Undefined option's
        /// integer is used, so that side is a number rather than empty and never reads as not
        /// supported.
        /// </summary>
        private string GetGainHandles(Program program, IActiveProduct ap)
        {
            int val = Convert.ToInt32(GainHandleOptions.Undefined);
            if (program != null && ap != null)
            {
                GainHandleOptions gainHandeOption = ap.ProductStore.GainHandleMax;
                val = Convert.ToInt32(gainHandeOption);
            }

            return val.ToString();
        }
    }
}
