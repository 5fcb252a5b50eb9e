/*
 * Builds the advanced-features table of a summary report for one ear from the current program's
 * features and the session properties. GenerateTableRows adds coupler and stimulus rows and then
 * hands over to the base class. The overridden hooks choose the candidate feature IDs, turn them
 * into visible features and rename the mute features. Candidate IDs are first pruned for the CROS
 * Tx side and for MaRIE restrictions. The resolved features are pruned again by the current
 * directionality, compression mode, DNR support and mute settings.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.Views;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class AdvancedFeaturesViewModel : FeaturesTableViewModel
    {
        internal static class RunTimeStringIDs
        {
            public const string COUPLER = "249";
            public const string INSERTION_GAIN = "250";
            public const string TWO_CCCOUPLER = "251";

            public const string STIMULUS_TYPE = "2948";
            public const string PURE_TONE = "309";
            public const string SPEECH = "1254";
            public const string ON = "5302";
            public const string OFF = "5952";

            public const string MIC_RELATIVE_TO_PHONE_CLIP = "8587";
            public const string MIC_RELATIVE_TO_MOBILE_DEVICE = "9508";
            public const string MIC_RELATIVE_TO_TEL_COIL = "6977";
            public const string MUTE = "9502";
            public const string TEL_FULL = "9576";
        }

        private IFittingAPISessionPropertiesHandler _SessionProperties;
        /// <summary>
        /// True when the session's CROS Tx side is this ear. It is false when there are no session
        /// properties, since a null side never equals earSide.
        /// </summary>
        private bool _IsTxSide;
        private IUIProgram _UIProgram;
        /// <summary>
        /// True only when both the left and right active products report DNR support. Any missing
        /// product or store makes it false.
        /// </summary>
        private bool _IsDNRSupportedOnBothSides ;

        /// <summary>
        /// Feature IDs that AddFeatureIdToList leaves out when this ear is the Tx side.
        /// </summary>
        private readonly List<string> _TxHiddenFeatures = new List<string>
        {
            "DFS",
            "AfxdfsInitFree",
            "AGCI",
            "DNRNoiseReductionMode",
            "NoiseTracker",
            "ImpulseNoiseReduction",
            "Expansion",
            "FreqLow.Level",
            "JALLERIX.LFBassboost",
            "CompressionLimitMode",
            "EVFT.Volume.GainDepths",
            "EVFT.PNR.GainDepths"
        };

        public AdvancedFeaturesViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType,
            EarSide earSide,
            IUIProgram uiProgram,
            IFittingAPISessionPropertiesHandler sessionProperties) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {

            _UIProgram = uiProgram;
            _SessionProperties = sessionProperties;
            _IsTxSide = _SessionProperties?.GetCrosTxSide() == earSide;
            _IsDNRSupportedOnBothSides = _SessionProperties?.GetActiveProduct(EarSide.Left)?.ProductStore?.IsDNRSupported == true && 
                _SessionProperties?.GetActiveProduct(EarSide.Right)?.ProductStore?.IsDNRSupported == true;
        }

        public override void Initialize()
        {
            base.Initialize();
            
            AddStrings(typeof(RunTimeStringIDs));
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Without a program no rows are generated at all, not even the coupler and stimulus
            // rows.
            if (_UIProgram != null)
            {
                await GenerateTableRows();
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            RemoveStrings(typeof(RunTimeStringIDs));
        }

        protected override Task GenerateTableRows()
        {
            // The coupler and stimulus rows are added before the base call builds the feature
            // rows.
            AddCouplerType();
            AddStimulusTypes();

            return base.GenerateTableRows();
        }

        /// <summary>
        /// Header IDs are remapped for the three mute features. Every other feature, including
        /// null, falls through to the base class.
        /// </summary>
        protected override string GetFeatureHeaderId(IFeature feature)
        {
            // Adjust setting names on Summary screen to match Remote Mic screen naming
            if(feature?.FeatureID == "iPhone.RemoteControlMute")
            {
                return RunTimeStringIDs.MIC_RELATIVE_TO_PHONE_CLIP;
            }
            else if (feature?.FeatureID == "BTB.RemoteControlMute.Btb.Phone")
            {
                return RunTimeStringIDs.MIC_RELATIVE_TO_MOBILE_DEVICE;
            }
            else if (feature?.FeatureID == "Tel.RemoteControlMute.Master")
            {
                return RunTimeStringIDs.MIC_RELATIVE_TO_TEL_COIL;
            }

            return base.GetFeatureHeaderId(feature);
        }

        /// <summary>
        /// The mute features show a fixed string instead of their stored value: the MUTE string for
        /// the phone-clip and mobile-device mutes, and the TEL_FULL string for the tel-coil mute.
        /// These features only reach the table when MergeMuteAndBalanceFeature kept them, which
        /// means their value was true.
        /// </summary>
        protected override ObjectName GetFeatureValue(IFeature feature)
        {
            // Adjust setting names on Summary screen to match Remote Mic screen naming
            if (feature?.FeatureID == "iPhone.RemoteControlMute" || feature?.FeatureID == "BTB.RemoteControlMute.Btb.Phone")
            {
                return GetString(RunTimeStringIDs.MUTE);
            }
            else if (feature?.FeatureID == "Tel.RemoteControlMute.Master")
            {
                return GetString(RunTimeStringIDs.TEL_FULL);
            }

            return base.GetFeatureValue(feature);
        }

        /// <summary>
        /// IDs are resolved in list order against the program, taking the first feature with each
        /// ID. A feature is kept only if it is visible and in the AdvancedFeature category, so the
        /// output keeps the order of GenerateFeatureIDs. A repeated ID adds the feature twice, and
        /// a null list throws in the foreach.
        /// </summary>
        protected override List<IFeature> GetFeaturesFromIDs(List<string> featureIDs)
        {
            List<IFeature> visibleFeatures = new List<IFeature>();

            foreach (string featureIDI in featureIDs)
            {
                var featureI = _UIProgram?.Features?.Where(feature => feature.FeatureID == featureIDI).FirstOrDefault();
                if (featureI != null && featureI.IsVisible && featureI.UICategory == UICategories.AdvancedFeature)
                {
                    visibleFeatures.Add(featureI);
                }
            }

            // The pruning steps run on the resolved list, so they only remove features that passed
            // the visibility and category checks.
            CheckForCompressionMode(visibleFeatures);

            CheckForTelCoil(visibleFeatures);

            CheckForPhoneAccessories(visibleFeatures);
            
            CheckForDNRFeatures(visibleFeatures);
            return visibleFeatures;
        }

        private void CheckForDNRFeatures(List<IFeature> featuresList)
        {
            if (featuresList != null)
            {
                // Directionality is looked up in the whole program, not in the filtered list, so
                // the rule applies even when Directionality itself is hidden.
                IFeature directionalityFeature = _UIProgram?.Features?.FirstOrDefault(feature => feature?.FeatureID == "Directionality");
                FeatureValue currentDirectionality = directionalityFeature?.FeatureValue as FeatureValue;

                // Exactly one branch runs, so either DNRNoiseReductionMode is shown or
                // NoiseTracker and ImpulseNoiseReduction are. DNR support on both sides together
                // with Bass7BilateralBeamformer keeps DNRNoiseReductionMode. A missing
                // directionality value takes the else branch.
                if (_IsDNRSupportedOnBothSides && currentDirectionality?.FeatureValueId == "Bass7BilateralBeamformer")
                {
                    featuresList.RemoveAll(feature => feature?.FeatureID == "NoiseTracker");
                    featuresList.RemoveAll(feature => feature?.FeatureID == "ImpulseNoiseReduction");
                }
                else 
                    featuresList.RemoveAll(feature => feature?.FeatureID == "DNRNoiseReductionMode");
            }
        }

        private void CheckForCompressionMode(List<IFeature> featuresList)
        {
            if (featuresList != null)
            {
                // As with directionality, the compression mode is read from the program. AGCI is
                // dropped only when that value ID is Linear.
                IFeature compressionModeFeature = _UIProgram?.Features?.FirstOrDefault(feature => feature?.FeatureID == "JALLERIX.CompressionMode");
                FeatureValue currentJALLERIXCompressionMode = compressionModeFeature?.FeatureValue as FeatureValue;

                if (currentJALLERIXCompressionMode?.FeatureValueId == "Linear")
                {
                    featuresList.RemoveAll(feature => feature?.FeatureID == "AGCI");
                }
            }
        }

        private void CheckForTelCoil(List<IFeature> featuresList)
        {
            if (featuresList != null)
            {
                MergeMuteAndBalanceFeature(featuresList, "Tel.RemoteControlMute.Master", "Tel.MicTelDAIBalance");
            }
        }

        private void CheckForPhoneAccessories(List<IFeature> featuresList)
        {
            if (featuresList != null)
            {
                // When SupportsDooku1OrNewer is true, BTB.StreamingBTBPhoneBalance is removed
                // before the mute merges.
                if (_SessionProperties?.SupportsDooku1OrNewer == true)
                {
                    featuresList.RemoveAll(feature => feature?.FeatureID == "BTB.StreamingBTBPhoneBalance");
                }
                MergeMuteAndBalanceFeature(featuresList, "iPhone.RemoteControlMute", "iPhone.MicBalance");
                MergeMuteAndBalanceFeature(featuresList, "BTB.RemoteControlMute.Btb.Phone", "BTB.MicStreamingBTBPhoneBalance");
            }
        }

        /// <summary>
        /// Shows either a mute feature or its balance counterpart, never both. For example, with
        /// iPhone.RemoteControlMute true, iPhone.MicBalance is removed and the mute row stays; with
        /// it false, the mute row is removed and the balance row stays. The mute feature is
        /// searched only in the given list, so if it was filtered out, the balance feature is left
        /// alone.
        /// </summary>
        private void MergeMuteAndBalanceFeature(List<IFeature> featuresList, string muteFeatureId, string balanceFeatureId)
        {
            var muteFeature = featuresList?.FirstOrDefault(feature => feature?.FeatureID == muteFeatureId);

            if (muteFeature != null)
            {
                // The direct cast needs FeatureValue to hold a boxed bool. A null or any other
                // type throws.
                if ((bool)muteFeature.FeatureValue)
                {
                    featuresList.RemoveAll(feature => feature?.FeatureID == balanceFeatureId);
                }
                else
                {
                    featuresList.RemoveAll(feature => feature?.FeatureID == muteFeatureId);
                }                
            }
        }
        private void AddCouplerType()
        {
            if (_SessionProperties == null)
            {
                return;
            }

            TableRowViewModel row = new TableRowViewModel()
            {
                RowHeader = GetString(RunTimeStringIDs.COUPLER),
                Values = new List<object>()
            };

            // Only InsertionGain and TwoCCGain add a value. Any other coupler type still adds the
            // row, with an empty value list.
            switch(_SessionProperties.CouplerType)
            {
                case CouplerTypes.InsertionGain:
                    row.Values.Add(GetString(RunTimeStringIDs.INSERTION_GAIN));
                    break;
                case CouplerTypes.TwoCCGain:
                    row.Values.Add(GetString(RunTimeStringIDs.TWO_CCCOUPLER));
                    break;
            }

            TableViewModel.TableRows.Add(row);
        }

        private void AddStimulusTypes()
        {
            if(_SessionProperties == null)
            {
                return;
            }

            // As with the coupler row, this row is added even when its value list stays empty.
            TableRowViewModel row = new TableRowViewModel()
            {
                RowHeader = GetString(RunTimeStringIDs.STIMULUS_TYPE),
                Values = new List<object>()
            };

            switch(_SessionProperties.StimulusType)
            {
                case StimulusTypes.Speech:
                    row.Values.Add(GetString(RunTimeStringIDs.SPEECH));
                    break;
                    
                case StimulusTypes.PureTone:
                    row.Values.Add(GetString(RunTimeStringIDs.PURE_TONE));
                    break;
                    
                // Undefined adds an empty placeholder value; any other value adds nothing.
                case StimulusTypes.Undefined:
                    row.Values.Add(new ObjectName());
                    break;
            }

            TableViewModel.TableRows.Add(row);
        }

        protected override List<string> GenerateFeatureIDs()
        {
            // A null session counts as having no MaRIE restrictions.
            bool useMaRIEFeatures = _SessionProperties?.UseMaRIEFeaturesAndRestrictionsForSide(EarSide) == true;

            List<string> featureIDs = new List<string>();

            // The order of these calls sets the order of the candidate IDs. Calling AddBeamWidth
            // right after Directionality places BeamWidthLevel next to it.
            AddFeatureIdToList(featureIDs, "Directionality");
            AddBeamWidth(featureIDs);

            AddFeatureIdToList(featureIDs, "BandsplitLevel");

            AddFeatureIdToList(featureIDs, "AGCI");

            // Under MaRIE restrictions, AfxdfsInitFree here and FreqLow.Level further down are not
            // offered.
            if (!useMaRIEFeatures)
            {
                AddFeatureIdToList(featureIDs, "AfxdfsInitFree");
            }
            
            AddFeatureIdToList(featureIDs, "DFS");
            
            AddFeatureIdToList(featureIDs, "Expansion");

            AddFeatureIdToList(featureIDs, "DNRNoiseReductionMode");

            AddFeatureIdToList(featureIDs, "NoiseTracker");

            if(!useMaRIEFeatures)
            {
                AddFeatureIdToList(featureIDs, "FreqLow.Level");
            }
            

            AddFeatureIdToList(featureIDs, "JALLERIX.LFBassboost");

            AddFeatureIdToList(featureIDs, "WindNoiseReduction.Mode");

            AddFeatureIdToList(featureIDs, "ImpulseNoiseReduction");

            AddFeatureIdToList(featureIDs, "Tel.MicTelDAIBalance");
            AddFeatureIdToList(featureIDs, "iPhone.MicBalance");
            AddFeatureIdToList(featureIDs, "BTB.StreamingBTBPhoneBalance");
            AddFeatureIdToList(featureIDs, "BTB.MicStreamingBTBPhoneBalance");
            // mute features
            AddFeatureIdToList(featureIDs, "Tel.RemoteControlMute.Master");
            AddFeatureIdToList(featureIDs, "iPhone.RemoteControlMute");
            AddFeatureIdToList(featureIDs, "BTB.RemoteControlMute.Btb.Phone");

            return featureIDs;
        }

        private void AddFeatureIdToList(List<string> featureIDs, string featureID)
        {
            // An ID is skipped only when both conditions hold. On the Tx side, DFS is dropped,
            // while Directionality, which is not in the hidden list, is kept.
            if (!_IsTxSide || !_TxHiddenFeatures.Contains(featureID))
            {
                featureIDs.Add(featureID);
            }
        }
        private void AddBeamWidth(List<string> featureIDs)
        {
            var featureI = _UIProgram?.Features?.Where(feature => feature.FeatureID == "Directionality").FirstOrDefault();
            // The direct cast lets null through but throws if FeatureValue is some other type,
            // unlike the as-casts in the Check methods.
            var currentDirectionality = (IFeatureValue)featureI?.FeatureValue;
            if (currentDirectionality != null)
            {
                // BeamWidthLevel is offered only for the SoftSwitching and AdaptiveDirectionality
                // value IDs, and it still goes through the Tx-side filter.
                if (currentDirectionality.FeatureValueId == "SoftSwitching" || currentDirectionality.FeatureValueId == "AdaptiveDirectionality")
                {
                    AddFeatureIdToList(featureIDs, "BeamWidthLevel");
                }
            }
        }
    }
}
