/*
 * Builds the advanced-feature page: each visible combined feature from CombinedFeatureManager is
 * turned, per ear, into a feature view model and placed in a SideBySideFeaturesViewModel row that
 * pairs left and right. AddFeature picks the row and the view model type. It uses
 * _FeatureGroupRoles to fold several related device features into one grouped mic-balance row, and
 * _LocalStrings for labels and tips. LoadAdvancedFeatures rebuilds the whole collection and then
 * moves mic-balance rows to the end. The string table must be filled before loading, since
 * AddFeature indexes it directly, and ReleaseManagedResources disposes every row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.FittingControls;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Page view model whose per-instance state is the row collection and the feature manager;
    /// _LocalStrings is static and shared by every instance.
    /// </summary>
    public class AdvancedFeaturePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Values written to BalanceFeatureType on MicBalanceFeaturesViewModel and
        /// LegacyMicBalanceFeaturesViewModel; AddFeature picks one from the group prefix or the
        /// environment.
        /// </summary>
        public class BalanceFeatureTypes
        {
            public const string TelDai = "TelDAI";
            public const string Sas = "SAS";
            public const string Sm = "SM";
            public const string Bt = "BT";
        }

        public static class LocalStringIDs
        {
            public static readonly string BassTwo = "291";
            public static readonly string BassThree = "6706";
        }

        /// <summary>
        /// Maps a device feature ID to "group.role" or "group.role.Synchronized". For mic-balance
        /// features, the first segment becomes the row ID and the second picks the InputLevel,
        /// MicLevel or MicMute slot. A third segment routes the feature into the slot's
        /// SynchronizedFeature; for example, SMLI.MicStreamingSMLineInBalance lands in row SM, slot
        /// MicLevel, synchronized. The value plus ".Label" or ".Tip" is also a lookup key in
        /// _LocalStrings.
        /// </summary>
        static readonly Dictionary<string, string> _FeatureGroupRoles = new Dictionary<string, string>
        {
            { "Tel.TelBalance",                        "Tel.InputLevel" },
            { "Tel.MicTelDAIBalance",                  "Tel.MicLevel" },
            { "Tel.RemoteControlMute.Master",          "Tel.MicMute" },

            { "DAI.TelBalance",                        "DAI.InputLevel" },
            { "DAI.MicTelDAIBalance",                  "DAI.MicLevel" },
            { "DAI.RemoteControlMute.Master",          "DAI.MicMute" },

            { "SAS.StreamingBalance",                  "SAS.InputLevel" },
            { "SAS.MicStreamingBalance",               "SAS.MicLevel" },
            { "SAS.RemoteControlMute.Sas",             "SAS.MicMute" },

            { "SM.StreamingSMMicBalance",              "SM.InputLevel" },
            { "SM.MicStreamingSMMicBalance",           "SM.MicLevel" },
            { "SM.RemoteControlMute.Sm.Mic",           "SM.MicMute" },

            { "SMLI.StreamingSMLineInBalance",         "SM.InputLevel.Synchronized" },
            { "SMLI.MicStreamingSMLineInBalance",      "SM.MicLevel.Synchronized" },
            { "SMLI.RemoteControlMute.Sm.LineIn",      "SM.MicMute.Synchronized" },

            { "BTB.StreamingBTBPhoneBalance",          "BTB.InputLevel" },
            { "BTB.MicStreamingBTBPhoneBalance",       "BTB.MicLevel" },
            { "BTB.RemoteControlMute.Btb.Phone",       "BTB.MicMute" },

            { "BTBLI.streamingBTBLineInBalance",       "BTB.InputLevel.Synchronized" },
            { "BTBLI.MicStreamingBTBLineInBalance",    "BTB.MicLevel.Synchronized" },
            { "BTBLI.RemoteControlMute.Btb.LineIn",    "BTB.MicMute.Synchronized" },
        };

        // These string ids are used for relabeling and dynamic labels
        static readonly Dictionary<string, string> _LocalStringKeyDictionary = new Dictionary<string, string>()
        {
            { "Tel",   "6843" },
            { "DAI",   "6920" },
            { "SAS",   "6844" },
            { "SM",    "6845" },
            { "SMLI",  "6846" },
            { "BTB",   "6847" },
            { "BTBLI", "6848" },

            { "MicTelDAIBalance.InputLevel.Label", "6849" },
            { "MicTelDAIBalance.InputLevel.Tip"  , "6855" },
            { "MicTelDAIBalance.MicLevel.Label"  , "6842" },
            { "MicTelDAIBalance.MicLevel.Tip"    , "6856" },

            { "BTBSpeechPlusMic.InputLevel.Label", "6935" },
            { "BTBSpeechPlusMic.InputLevel.Tip",   "6936" },
            { "BTBSpeechPlusMic.MicLevel.Label",   "6937" },
            { "BTBSpeechPlusMic.MicLevel.Tip",     "6938" },

            { "MicStreamingBalance.InputLevel.Label", "6935" },
            { "MicStreamingBalance.InputLevel.Tip",   "6936" },
            { "MicStreamingBalance.MicLevel.Label",   "6937" },
            { "MicStreamingBalance.MicLevel.Tip",     "6938" },

            { "Tel.InputLevel.Label", "6849" },
            { "Tel.MicLevel.Tip"    , "6856" },
            { "Tel.MicLevel.Label"  , "6842" },
            { "Tel.InputLevel.Tip"  , "6855" },

            { "DAI.InputLevel.Label", "6918" },
            { "DAI.MicLevel.Tip",     "6919" },
            { "DAI.MicLevel.Label",   "6842" },
            { "DAI.InputLevel.Tip",   "6855" },

            { "SAS.InputLevel.Label", "6850" },
            { "SAS.InputLevel.Tip",   "6855" },
            { "SAS.MicLevel.Label",   "6842" },
            { "SAS.MicLevel.Tip",     "6857" },

            { "SM.InputLevel.Label",  "6851" },
            { "SM.InputLevel.Tip",    "6855" },
            { "SM.MicLevel.Label",    "6842" },
            { "SM.MicLevel.Tip",      "6858" },

            { "SMLI.InputLevel.Label","6852" },
            { "SMLI.InputLevel.Tip",  "6855" },
            { "SMLI.MicLevel.Label",  "6842" },
            { "SMLI.MicLevel.Tip",    "6859" },

            { "BTB.InputLevel.Label", "6853" },
            { "BTB.InputLevel.Tip",   "6855" },
            { "BTB.MicLevel.Label",   "6842" },
            { "BTB.MicLevel.Tip",     "6860" },

            { "BTBLI.InputLevel.Label","6854" },
            { "BTBLI.InputLevel.Tip",  "6855" },
            { "BTBLI.MicLevel.Label",  "6842" },
            { "BTBLI.MicLevel.Tip",    "6861" },
        };



        /// <summary>
        /// Local string references, accessible by string ID.
        /// Contains the dynamic and top level labels used for relabeling.
        /// </summary>
        static Dictionary<string, CyveZo.Fuse.Common.ObjectName> _LocalStrings;
        /// <summary>
        /// Returns the shared static table, so every instance sees the strings resolved by the most
        /// recent constructor call.
        /// </summary>
        public Dictionary<string, CyveZo.Fuse.Common.ObjectName> LocalStrings
        {
            get { return _LocalStrings; }
        }


        /// <summary>
        /// Rows shown on the page, one per row ID; LoadAdvancedFeatures keeps mic-balance rows
        /// after all other rows.
        /// </summary>
        readonly ObservableCollection<SideBySideFeaturesViewModel> _SideBySideFeatures;
        public ObservableCollection<SideBySideFeaturesViewModel> SideBySideFeatures
        {
            get { return _SideBySideFeatures; }
        }

        /// <summary>
        /// Bound command; the selected row is passed in, but LaunchProCounsel does not use it and
        /// starts the session-level launch.
        /// </summary>
        public DelegateCommand<SideBySideFeaturesViewModel> LaunchProCounselCommand { get; private set; }
        void LaunchProCounsel(SideBySideFeaturesViewModel selected)
        {
            WinSession.Instance.LaunchProCounsel();
        }

        CombinedFeatureManager _CombinedFeatureManager;
        /// <summary>
        /// strManager is required because every label is resolved up front. combinedFeatureManager
        /// may be null, in which case LoadAdvancedFeatures returns early and the page stays empty.
        /// </summary>
        public AdvancedFeaturePageViewModel(IStringServiceManager strManager, CombinedFeatureManager combinedFeatureManager)
        {
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

             // Local string initialization for advanced feature page
            _LocalStrings = new Dictionary<string, CyveZo.Fuse.Common.ObjectName>();
            // Resolves each key's string ID once; because _LocalStrings is static, this replaces
            // the table for all instances. It must run before LoadAdvancedFeatures, since
            // AddFeature reads entries with the indexer and a missing key throws
            // KeyNotFoundException.
            foreach (KeyValuePair<string, string> kvp in _LocalStringKeyDictionary)
            {
                _LocalStrings[kvp.Key] = strManager.GetString(kvp.Value);
            }

            _CombinedFeatureManager = combinedFeatureManager;
            // The collection must exist before LoadAdvancedFeatures runs; otherwise that method
            // returns without loading.
            _SideBySideFeatures = new ObservableCollection<SideBySideFeaturesViewModel>();
            LoadAdvancedFeatures();
            LaunchProCounselCommand = new DelegateCommand<SideBySideFeaturesViewModel>(p => LaunchProCounsel(p));
        }


        /// <summary>
        /// True when any row holds this view model on either side; matching is left to
        /// SideBySideFeaturesViewModel.Contains.
        /// </summary>
        public bool Contains(AbsractFeatureViewModel featureViewModel)
        {
            return _SideBySideFeatures.Any(sxsfvm => { return sxsfvm.Contains(featureViewModel); });
        }

        /// <summary>
        /// Matches on row ID, which for grouped mic-balance features is the group prefix (such as
        /// "SM"), not the device feature ID; returns null when no row matches.
        /// </summary>
        public SideBySideFeaturesViewModel FindSideBySideFeatureViewModelByFeatureId(string featureID)
        {
            return _SideBySideFeatures.FirstOrDefault(f => f.ID == featureID);
        }

        public SideBySideFeaturesViewModel FindSideBySideFeatureViewModel(AbsractFeatureViewModel featureViewModel)
        {
            // Returns the first row holding the view model, or null.
            return _SideBySideFeatures.FirstOrDefault(sxsfvm => { return sxsfvm.Contains(featureViewModel); });
        }

        /// <summary>
        /// Places one ear's feature into a row, creating the row if needed, and returns that row.
        /// It is called once per ear per combined feature, so a grouped mic-balance row is filled
        /// across several calls.
        /// </summary>
        SideBySideFeaturesViewModel AddFeature(CyveZo.Fuse.Common.EarSide side, IFeature feature)
        {
            // The ear's active product supplies the current program's environment, which drives
            // the DAI renaming, the all-around label and the BTBSpeechPlusM label choice below.
            ActiveProduct ap = side == CyveZo.Fuse.Common.EarSide.LEFT_EAR? Session.Instance.ActiveProductLeft : Session.Instance.ActiveProductRight;

            string featureID = feature.ID;
            string featureRole = string.Empty;
            string featureType = string.Empty;
            CyveZo.Fuse.Common.ObjectName featureLabel = null;
            CyveZo.Fuse.Common.ObjectName roleLabel = null;
            CyveZo.Fuse.Common.ObjectName tips = null;

            // When the environment contains a DAI feature, Tel. features are renamed so they map
            // to DAI roles; Tel.TelBalance becomes DAI.TelBalance, whose role is DAI.InputLevel.
            if (featureID.StartsWith("Tel."))
            {
                if (ap.CurrentProgram.Environment.Features.Values.Any(f => f.ID == "DAI"))
                {
                    featureID = featureID.Replace("Tel.", "DAI.");
                }
            }

            // Only mapped features get a role label and tips. Each stays null when the derived key
            // is absent from _LocalStrings, as with synchronized roles such as
            // SM.InputLevel.Synchronized.Label.
            if (_FeatureGroupRoles.ContainsKey(featureID))
            {
                String labelKey = _FeatureGroupRoles[featureID] + ".Label";
                String tipKey = _FeatureGroupRoles[featureID] + ".Tip";

                if (_LocalStrings.ContainsKey(labelKey))
                {
                    roleLabel = _LocalStrings[labelKey];
                }
                if (_LocalStrings.ContainsKey(tipKey))
                {
                    tips = _LocalStrings[tipKey];
                }

                // Only mic-balance features are regrouped. Tracing DAI.TelBalance: the role
                // DAI.InputLevel splits into featureID DAI and featureRole InputLevel with no
                // type, and the row alias becomes _LocalStrings["DAI"]. Mapped features of other
                // categories keep an empty role and take the basic path below under their possibly
                // renamed ID.
                if (feature.UICategory == "AdvancedFeature.MicBalance")
                {
                    string[] range = _FeatureGroupRoles[featureID].Split('.');
                    featureID = range[0];
                    featureRole = range[1];
                    if (range.Count() > 2)
                    {
                        featureType = range[2];
                    }

                    // Uses the indexer, so the group prefix must be a key in
                    // _LocalStringKeyDictionary; every prefix used in _FeatureGroupRoles (Tel,
                    // DAI, SAS, SM, BTB) is.
                    featureLabel = _LocalStrings[featureID];
                }
            }
            else if (ap.CurrentProgram.Environment.ID == ap.AllAroundId 
                && feature.ID == "NaturalDirectionality")
            {
                //modify additional adaptive feature that exists in all around environment that has the same id as the real adaptive feature.
                featureLabel = feature.Name;
            }
            
            // Rows are found by the possibly rewritten featureID, so both ears and all roles of
            // one group share a single row.
            SideBySideFeaturesViewModel sxsFeatureViewModel = _SideBySideFeatures.FirstOrDefault(f => { return f.ID == featureID; });
            if (sxsFeatureViewModel == null)
            {
                // In allaround program, both bass and adaptive features which are the same feature, exist
                if (feature.ID == "NaturalDirectionality" || feature.ID == "AdaptiveDirectionality")
                {
                    // NaturalDirectionality and AdaptiveDirectionality share one row: whichever
                    // arrives second joins the row created under the other's ID, and that row
                    // keeps the first ID.
                    if (feature.ID == "NaturalDirectionality")
                    {
                        // If the Adaptive feature already exists
                        sxsFeatureViewModel = _SideBySideFeatures.FirstOrDefault(f => { return f.ID == "AdaptiveDirectionality"; });
                    }
                    else
                    {
                        // If the Bass feature already exists
                        sxsFeatureViewModel = _SideBySideFeatures.FirstOrDefault(f => { return f.ID == "NaturalDirectionality"; });
                    }
                }
            }
            // Only the call that creates a row sets its alias. featureLabel is set only for
            // mic-balance groups and for the all-around NaturalDirectionality case; otherwise
            // Alias is null.
            if (sxsFeatureViewModel == null)
            {
                sxsFeatureViewModel = new SideBySideFeaturesViewModel()
                {
                    Alias = featureLabel,
                    ID = featureID
                };
                   
                _SideBySideFeatures.Add(sxsFeatureViewModel);
            }

            AbsractFeatureViewModel featureViewModel = null;
            // An empty role means an ungrouped feature. Known IDs get a specialized view model,
            // and anything else falls back to BasicFeatureViewModel.
            if (string.IsNullOrEmpty(featureRole))
            {
                switch (featureID)
                {
                    case "MicStreamingBalance":
                        {
                            // The BTBSpeechPlusM environment switches the type to Bt and the
                            // labels to the BTBSpeechPlusMic keys; both key sets map to the same
                            // string IDs in _LocalStringKeyDictionary.
                            bool isBTBPlus = ap.CurrentProgram.Environment.ID == "BTBSpeechPlusM";
                          
                            LegacyMicBalanceFeaturesViewModel micvm = new LegacyMicBalanceFeaturesViewModel()
                            {
                                Side = side,
                                Feature = feature,
                                BalanceFeatureType = isBTBPlus ? BalanceFeatureTypes.Bt : BalanceFeatureTypes.Sas,
                                InputLevelLabel = isBTBPlus ? _LocalStrings["BTBSpeechPlusMic.InputLevel.Label"] : _LocalStrings["MicStreamingBalance.InputLevel.Label"],
                                InputLevelTips = isBTBPlus ? _LocalStrings["BTBSpeechPlusMic.InputLevel.Tip"] : _LocalStrings["MicStreamingBalance.InputLevel.Tip"],
                                MicLevelLabel = isBTBPlus ? _LocalStrings["BTBSpeechPlusMic.MicLevel.Label"] : _LocalStrings["MicStreamingBalance.MicLevel.Label"],
                                MicLevelTips = isBTBPlus ? _LocalStrings["BTBSpeechPlusMic.MicLevel.Tip"] : _LocalStrings["MicStreamingBalance.MicLevel.Tip"]
                            };
                            featureViewModel = micvm;
                            break;
                        }
                    case "MicTelDAIBalance":
                        {
                            // Uses the same DAI test as the Tel. renaming above. Only the input
                            // label and the mic tip differ between DAI and Tel; the other two
                            // strings are shared.
                            bool isDAI = ap.CurrentProgram.Environment.Features.Values.Any(f => f.ID == "DAI");
                            featureViewModel = new LegacyMicBalanceFeaturesViewModel()
                            {
                                Side = side,
                                Feature = feature,
                                InputLevelLabel = isDAI ? _LocalStrings["DAI.InputLevel.Label"] : _LocalStrings["Tel.InputLevel.Label"],
                                InputLevelTips = _LocalStrings["MicTelDAIBalance.InputLevel.Tip"],
                                MicLevelLabel = _LocalStrings["MicTelDAIBalance.MicLevel.Label"],
                                MicLevelTips = isDAI ? _LocalStrings["DAI.MicLevel.Tip"] : _LocalStrings["Tel.MicLevel.Tip"]
                            };
                            break;
                        }

                    case "FreqLow.Level":
                        {
                            // A recommendation needs an air-conduction audiogram for this ear with
                            // at least two pairs; otherwise RecommendedFeatureValue is left
                            // unchanged.
                            if (Session.Instance.Audiograms != null && Session.Instance.Audiograms.ContainsKey(side) && Session.Instance.Audiograms[side].AirConduction != null && Session.Instance.Audiograms[side].AirConduction.Pairs.Count > 1)
                            {
                                FrequencyLoweringLevelRecommender recommender = new FrequencyLoweringLevelRecommender(Session.Instance.Audiograms[side].AirConduction);
                                // The recommender's result is used as the key into feature.Values.
                                feature.RecommendedFeatureValue = feature.Values[recommender.Recommend()];
                            }
                            
                            featureViewModel = new BasicFeatureViewModel()
                            {
                                Feature = feature,
                                Side = side
                            };

                            break;
                        }

                    case "JALLERIX.LFBassboost":
                        {
                            featureViewModel = new LowFrequencyBassBoostViewModel(feature, ap.CurrentProgram, Session.Instance, side);
                            break;
                        }
                    
                    case "CompressionLimitMode":
                        {
                            featureViewModel = new PeakClippingLimitingViewModel(feature, ap.CurrentProgram);
                            break;
                        }
                }
                // Covers every ID not handled by the switch above.
                if (featureViewModel == null)
                {
                    featureViewModel = new BasicFeatureViewModel()
                    {
                        Side = side,
                        Feature = feature
                    };
                }
            }
            else if(feature.UICategory == "AdvancedFeature.MicBalance")
            {
                // Reuses the grouped view model already on this ear's side of the row, so
                // InputLevel, MicLevel and MicMute accumulate across calls. If a different type
                // sits there, the as-cast yields null and a new group replaces it.
                MicBalanceFeaturesViewModel balanceFeatures = ((side == CyveZo.Fuse.Common.EarSide.LEFT_EAR) ? sxsFeatureViewModel.LeftFeatureViewModel : sxsFeatureViewModel.RightFeatureViewModel) as MicBalanceFeaturesViewModel;
                if (balanceFeatures == null)
                {
                    balanceFeatures = new MicBalanceFeaturesViewModel { Side = side };
                    // The type follows the group prefix, and BTB passes the BT test. A prefix
                    // matching none of the tests leaves BalanceFeatureType null.
                    if (featureID.StartsWith("Tel") || featureID.StartsWith("DAI"))
                    {
                        balanceFeatures.BalanceFeatureType = BalanceFeatureTypes.TelDai;
                    }
                    else if (featureID.StartsWith("BT"))
                    {
                        balanceFeatures.BalanceFeatureType = BalanceFeatureTypes.Bt;
                    }
                    else if (featureID.StartsWith("SAS"))
                    {
                        balanceFeatures.BalanceFeatureType = BalanceFeatureTypes.Sas;
                    }
                    else if(featureID.StartsWith("SM"))
                    {
                        balanceFeatures.BalanceFeatureType = BalanceFeatureTypes.Sm;
                    }
                }
                featureViewModel = balanceFeatures;

                // Each role slot is created by the first feature that reaches it and keeps that
                // feature's label and tips. Later features only fill Feature, or
                // SynchronizedFeature when the mapping ends in Synchronized. For example,
                // SM.StreamingSMMicBalance sets SM's InputLevel.Feature, and
                // SMLI.StreamingSMLineInBalance sets its SynchronizedFeature.
                switch (featureRole)
                {
                    case "InputLevel":
                        if (balanceFeatures.InputLevel == null)
                        {
                            balanceFeatures.InputLevel = new SynchronizedFeaturesViewModel() { Label = roleLabel, Tips = tips };
                        }
                        if (featureType == "Synchronized")
                        {
                            balanceFeatures.InputLevel.SynchronizedFeature = feature;
                        }
                        else
                        {
                            balanceFeatures.InputLevel.Feature = feature;
                        }
                        break;
                    case "MicLevel":
                        if (balanceFeatures.MicLevel == null)
                        {
                            balanceFeatures.MicLevel = new SynchronizedFeaturesViewModel() { Label = roleLabel, Tips = tips };
                        }
                        if (featureType == "Synchronized")
                        {
                            balanceFeatures.MicLevel.SynchronizedFeature = feature;
                        }
                        else
                        {
                            balanceFeatures.MicLevel.Feature = feature;
                        }
                        break;
                    case "MicMute":
                        if (balanceFeatures.MicMute == null)
                        {
                            balanceFeatures.MicMute = new SynchronizedFeaturesViewModel() { Label = roleLabel, Tips = tips };
                        }
                        if (featureType == "Synchronized")
                        {
                            balanceFeatures.MicMute.SynchronizedFeature = feature;
                        }
                        else
                        {
                            balanceFeatures.MicMute.Feature = feature;
                        }
                        break;
                }
            }
            
            // Overwrites this ear's side of the row on each call; for grouped rows, the same group
            // object is written back.
            if (side == CyveZo.Fuse.Common.EarSide.LEFT_EAR)
            {
                sxsFeatureViewModel.LeftFeatureViewModel = featureViewModel;
                sxsFeatureViewModel.LeftFeature = feature;
                sxsFeatureViewModel.LeftFeature.Value = feature.Value;
            }
            else
            {
                sxsFeatureViewModel.RightFeatureViewModel = featureViewModel;
                sxsFeatureViewModel.RightFeature = feature;
                sxsFeatureViewModel.RightFeature.Value = feature.Value;
            }

            return sxsFeatureViewModel;
        }

        /// <summary>
        /// Rebuilds all rows from the manager's current combined features.
        /// </summary>
        void LoadAdvancedFeatures()
        {
            
            if (_CombinedFeatureManager == null || _SideBySideFeatures == null) 
            { 
                return; 
            }

            ObservableCollection<CyveZo.Fuse.DomainFeatures.CombinedFeature> combinedFeatureCollection = _CombinedFeatureManager.CombinedFeatures;

            _SideBySideFeatures.Clear();
            // Hidden combined features are skipped. The right ear is added before the left, so the
            // right feature creates the row when both exist.
            foreach (CombinedFeature cmbatFeat in combinedFeatureCollection.Where(c => c.IsVisible))
            {
                if (cmbatFeat.RightFeature != null)
                    AddFeature(CyveZo.Fuse.Common.EarSide.RIGHT_EAR, cmbatFeat.RightFeature);

                if (cmbatFeat.LeftFeature != null)
                    AddFeature(CyveZo.Fuse.Common.EarSide.LEFT_EAR, cmbatFeat.LeftFeature);
            }

            // Moves every row holding a mic-balance view model on either side to the end, keeping
            // their relative order. ToList takes a snapshot of the matches because the loop
            // removes and re-adds items in the same collection.
            foreach (SideBySideFeaturesViewModel sxsfvm in _SideBySideFeatures.Where(sxsfvm => sxsfvm.LeftFeatureViewModel is MicBalanceFeaturesViewModel || sxsfvm.RightFeatureViewModel is MicBalanceFeaturesViewModel
                || sxsfvm.LeftFeatureViewModel is LegacyMicBalanceFeaturesViewModel || sxsfvm.RightFeatureViewModel is LegacyMicBalanceFeaturesViewModel).ToList())
            {
                _SideBySideFeatures.Remove(sxsfvm);
                _SideBySideFeatures.Add(sxsfvm);
            }

            // Notifies bindings once, after the rebuild is complete.
            RaisePropertyChanged(() => this.SideBySideFeatures);
        }

        /// <summary>
        /// Disposes every row before the base cleanup runs.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            foreach (SideBySideFeaturesViewModel sxsfvm in _SideBySideFeatures)
            {
                sxsfvm.Dispose();
            }

            base.ReleaseManagedResources();
        }
    }
}
