using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Domain.DomainSupport.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// View model for Advanced Features section of dispenser print.
    /// </summary>
    public class AdvancedFeaturesPrintSectionViewModel : PrintSectionViewModelBase
    {
        #region Local Constant/Readonly Fields

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Each ID listed here is moved to the front of the list in turn, so the last one present
        /// ends up first: AdaptiveDirectionality, then NaturalDirectionality, BandsplitLevel,
        /// BeamWidthLevel.
        /// </summary>
        private List<string> _FeatureDisplayOrderPrecedence = new List<string>() { "BeamWidthLevel", "BandsplitLevel", "NaturalDirectionality", "AdaptiveDirectionality" };

        /// <summary>
        /// These are string service keys, resolved through GetString at the point of use.
        /// </summary>
        private static class LocalStrings
        {
            public const string On = "2883";
            public const string Off = "2882";
            public const string NA = "2881";
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedFeaturesPrintSectionViewModel" /> class.
        /// </summary>
        /// <param name="printData">The print data.</param>
        /// <param name="environment">The environment.</param>
        /// <param name="strService">string service</param>
        /// <param name="bassEnvironmentFeatureName">The bass environment feature name
        /// should be supplied because there is no reliable way to determine it
        /// at this time.  Usually it will be NaturalDirectionality, but for the
        /// Bass3 device it is %Directionality.For.Bass</param>
        /// <exception cref="System.ArgumentNullException">ProgramData, Environment and strService cannot be null.</exception>
        public AdvancedFeaturesPrintSectionViewModel(
            DispenserPrintData printData,
            IEnvironment environment,
            IStringServiceManager strService,
            ObjectName bassEnvironmentFeatureName,
            IDAIFeatureRenamer DAIRenamer)
            : base(strService)
        {
            // The check covers printData, strService and environment; DAIRenamer and
            // bassEnvironmentFeatureName may be null.
            _Validator.VerifyParamsNonNull(printData, strService, environment);

            SettingValuePairs = new ObservableCollection<Tuple<ObjectName, ObjectName>>();

            if (printData.ProgramData != null && printData.ProgramData.Show && environment != null && environment.Features != null)
            {
                SectionVisibility = Visibility.Visible;

                // The bass entry is added before the feature loop, and NaturalDirectionality is
                // filtered out of that loop so it is never listed twice.
                AddBassFeatureAndHandleBass3SpecialCases(environment, strService, bassEnvironmentFeatureName);

                if (environment.Features != null)
                {
                    // Handle cases where features require special handling
                    var features = environment.Features.Values.Where(f => f.UICategory.StartsWith("AdvancedFeature") && f.IsVisible
                            && f.ID != "NaturalDirectionality" && f.ID != "E2E.SynchronizedAutosteering");

                    foreach (Feature feature in features)
                    {
                        switch (feature.ID)
                        {
                            case "Tel.TelBalance":
                                AddDAIFeatureSpecialCases(environment, DAIRenamer, feature);
                                break;
                            case "BandsplitLevel":
                                AddBandsplitLevelSpecialCases(environment, feature, strService);
                                break;
                            case "BeamWidthLevel":
                                AddBeamwidthSpecialCases(environment, feature, strService);
                                break;
                            case "Tel.MicTelDAIBalance":
                                // When tel balance is hidden, continue moves on to the next
                                // feature and nothing is added for this one.
                                if (!ShouldDisplayTelBalance(environment))
                                {
                                    continue;
                                }
                                AddMicTelDAISpecialCases(feature, strService);
                                break;
                            default:
                                AddFeatureToListIfUnique(feature, strService);
                                break;
                        }
                    }

                    // Sorting runs once after every entry has been added, and it replaces the
                    // collection instance rather than editing it in place.
                    ArrangeListOrder(environment);
                }
            }
            else
            {
                SectionVisibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Local Private Methods
        /// <summary>
        /// Adds the absolute value of a feature to SettingValuePairs, or the feature itself if it's not already included
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="strService"></param>
        private void AddMicTelDAISpecialCases(Feature feature, IStringServiceManager strService)
        {
            if (feature != null)
            {
                if (double.TryParse(feature.DisplayValue.ToString(), out double returnNumber))
                {
                    var displayValue = Convert.ToString(Math.Abs(Convert.ToDouble(returnNumber)));
                    SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(feature.Name, new ObjectName(-1, displayValue)));
                }
                else
                {
                    AddFeatureToListIfUnique(feature, strService);
                }
            }
        }

        /// <summary>
        /// The BandsplitLevel value is printed as N/A when NaturalDirectionality holds
        /// Bass2Monitor. When there is no NaturalDirectionality, N/A is printed when
        /// AdaptiveDirectionality holds Omni. NaturalDirectionality takes priority over
        /// AdaptiveDirectionality when both exist.
        /// </summary>
        private void AddBandsplitLevelSpecialCases(IEnvironment environment, Feature feature, IStringServiceManager strService)
        {
            if (environment.Features != null && environment.Features.ContainsKey("BandsplitLevel"))
            {
                string displayValue = environment.Features["BandsplitLevel"].DisplayValue.ToString();
                if (environment.Features.ContainsKey("NaturalDirectionality"))
                {
                    // Too many special cases for directionality so I'm handling them with a custom BND_RDO ID that can represent one of a handful of states: Omni, Bass2Monitor, Bass2Receiver 
                    if (environment.Features["NaturalDirectionality"].Value is FeatureValue naturalDirectionality && naturalDirectionality.RatatoskID == "Bass2Monitor")
                    {
                        // If bass is omni or monitor, display N/A for beamwidth
                        displayValue = strService.GetString(LocalStrings.NA).ToString();
                    }
                }
                else if (environment.Features.ContainsKey("AdaptiveDirectionality"))
                {
                    // By default all the bass values are under the AdaptiveDirectionality feature.
                    if (environment.Features["AdaptiveDirectionality"].Value is FeatureValue adaptiveDirectionality && adaptiveDirectionality.RatatoskID == "Omni")
                    {
                        // If bass is omni or monitor, display N/A for beamwidth
                        displayValue = strService.GetString(LocalStrings.NA).ToString();
                    }
                }

                // This entry is added without the duplicate check used by
                // AddFeatureToListIfUnique.
                SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(feature.Name, new ObjectName(-1, displayValue)));
            }
        }

        /// <summary>
        /// This works like the bandsplit case, except that under AdaptiveDirectionality a
        /// Bass2FocusHyperCardioid value also prints as N/A.
        /// </summary>
        private void AddBeamwidthSpecialCases(IEnvironment environment, Feature feature, IStringServiceManager strService)
        {
            if (environment.Features != null && environment.Features.ContainsKey("BeamWidthLevel"))
            {
                string displayValue = environment.Features["BeamWidthLevel"].DisplayValue.ToString();
                if (environment.Features.ContainsKey("NaturalDirectionality"))
                {
                    // Too many special cases for directionality so I'm handling them with a custom BND_RDO ID that can represent one of a handful of states: Omni, Bass2Monitor, Bass2Receiver 
                    if (environment.Features["NaturalDirectionality"].Value is FeatureValue naturalDirectionality && naturalDirectionality.RatatoskID == "Bass2Monitor")
                    {
                        // If bass is omni or monitor, display N/A for beamwidth
                        displayValue = strService.GetString(LocalStrings.NA).ToString();
                    }
                }
                else if (environment.Features.ContainsKey("AdaptiveDirectionality"))
                {
                    // By default all the bass values are under the AdaptiveDirectionality feature.
                    if (environment.Features["AdaptiveDirectionality"].Value is FeatureValue adaptiveDirectionality)
                    {
                        if (adaptiveDirectionality.RatatoskID == "Omni" || adaptiveDirectionality.RatatoskID == "Bass2FocusHyperCardioid")
                        {
                            // If bass is omni or monitor, display N/A for beamwidth
                            displayValue = strService.GetString(LocalStrings.NA).ToString();
                        }
                    }
                }
                
                SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(feature.Name, new ObjectName(-1, displayValue)));
            }
        }

        /// <summary>
        /// The feature is skipped when an entry with the same name string already exists. Boolean
        /// display values print as the localized On and Off text instead of "True" and "False".
        /// </summary>
        private void AddFeatureToListIfUnique(Feature feature, IStringServiceManager strService)
        {
            // Handle the case where a feature could appear twice
            if (SettingValuePairs.Count() == 0 || SettingValuePairs.FirstOrDefault(x => x.Item1.StringValue == feature.Name.ToString()) == null)
            {
                ObjectName key = feature.Name;
                ObjectName displayValue = new ObjectName(-1, feature.DisplayValue.ToString());
                if (displayValue.StringValue == "True")
                {
                    displayValue = strService.GetString(LocalStrings.On);
                }
                else if (displayValue.StringValue == "False")
                {
                    displayValue = strService.GetString(LocalStrings.Off);
                }

                if (key != null && displayValue != null)
                {
                    SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(key, displayValue));
                }
            }
        }
        
        /// <summary>
        /// Renaming runs before the name is read, so the printed key reflects any renamed name. A
        /// numeric value prints as its absolute value, and any other value prints as its raw text.
        /// </summary>
        private void AddDAIFeatureSpecialCases(IEnvironment environment, IDAIFeatureRenamer daiRenamer, Feature FeatureToRename)
        {
            if (daiRenamer != null)
            {
                daiRenamer.RenameDaiFeaturesIndependentSides(FeatureToRename, environment);
            }

            if (FeatureToRename != null && FeatureToRename.Name != null)
            {
                if (double.TryParse(FeatureToRename.DisplayValue.ToString(), out double returnNumber))
                {
                    var displayValue = Convert.ToString(Math.Abs(Convert.ToDouble(returnNumber)));
                    SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(FeatureToRename.Name, new ObjectName(-1, displayValue)));
                }
                else
                {
                    SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(FeatureToRename.Name, new ObjectName(-1, FeatureToRename.DisplayValue.ToString())));
                }
            }
        }

        /// <summary>
        /// Returns false only when Tel.TelBalance parses to 0 and the Tel.RemoteControlMute.Master
        /// value is true. In every other case, including a missing feature or an unparsable value,
        /// it returns true.
        /// </summary>
        private bool ShouldDisplayTelBalance(IEnvironment env)
        {
            if (env != null && env.Features != null)
            {
                var telBalanceFeature = env.Features.FirstOrDefault(f => f.Key == "Tel.TelBalance").Value;
                var telRemoteFeature = env.Features.FirstOrDefault(f => f.Key == "Tel.RemoteControlMute.Master").Value;

                if (telBalanceFeature != null && telRemoteFeature != null)
                {
                    if (int.TryParse(telBalanceFeature.Value.ToString(), out int telBalanceValue))
                    {
                        if (telBalanceValue == 0 && 
                            telRemoteFeature.Value is bool &&
                            (bool)telRemoteFeature.Value) // remote is On
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        #region Sorting List
        /// <summary>
        /// bassEnvironmentFeatureName overrides the key when it is supplied. The value printed is
        /// the FeatureValueName of the NaturalDirectionality value, and nothing is added unless
        /// that value is a FeatureValue.
        /// </summary>
        private void AddBassFeatureAndHandleBass3SpecialCases(IEnvironment environment, IStringServiceManager strService, ObjectName bassEnvironmentFeatureName)
        {
            if (environment.Features != null && environment.Features.ContainsKey("NaturalDirectionality"))
            {
                ObjectName key = bassEnvironmentFeatureName ?? environment.Features["NaturalDirectionality"].Name;
                
                if (key != null)
                {
                    // On Bass3, the bass mode chosen is the 'Value' of the feature.
                    if (!(environment.Features["NaturalDirectionality"].Value is FeatureValue value))
                    {
                        return;
                    }

                    ObjectName displayValue = new ObjectName(-1, value.FeatureValueName.StringValue);
                    SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(key, displayValue));
                }
            }
        }

        /// <summary>
        /// The order is built in steps: first an alphabetical sort by feature ID, then the pairing
        /// moves, and finally the precedence features are moved to the front. Because the
        /// precedence step runs last, it wins over the pairing moves.
        /// </summary>
        private void ArrangeListOrder(IEnvironment environment)
        {
            List<Tuple<ObjectName, ObjectName>> orderedList = SettingValuePairs.ToList();
            // Entries whose feature cannot be matched by name compare as equal, so their position
            // relative to the others is not defined by this sort.
            orderedList.Sort((x, y) =>
                        {
                            // Get KeyValue equal to x and y
                            var feature1 = environment.Features.FirstOrDefault(f => f.Value.Name.Equals(x.Item1)).Value;
                            var feature2 = environment.Features.FirstOrDefault(f => f.Value.Name.Equals(y.Item1)).Value;

                            if (feature1 == null || feature2 == null)
                            {
                                return 0;
                            }

                            return feature1.ID.CompareTo(feature2.ID);
                        });


            // Try to put bass initialization right after dfs.
            if (environment.ContainsFeatureWithId("AfxdfsInitFree") && environment.ContainsFeatureWithId("DFS"))
            {
                InsertFeatureAfter(orderedList, environment.Features["AfxdfsInitFree"].Name.StringValue, environment.Features["DFS"].Name.StringValue);
            }

            // iPhone_Mic_Balance and Wind_Noise_Mode need to be next to each other,
            // that's why we are going to move iPhone_Mic_Balance right after Wind_Noise_Mode

            // check if they exist first
            if (environment.ContainsFeatureWithId("iPhone.MicBalance") && environment.ContainsFeatureWithId("WindNoiseReduction.Mode"))
            {
                InsertFeatureAfter(orderedList, environment.Features["iPhone.MicBalance"].Name.StringValue, environment.Features["WindNoiseReduction.Mode"].Name.StringValue);
            }

            HandleOrderOfPrecedence(orderedList, environment);

            // Update property with the ordered list
            SettingValuePairs = new ObservableCollection<Tuple<ObjectName, ObjectName>>(orderedList);
        }

        /// <summary>
        /// Each precedence feature is looked up in SettingValuePairs, which still holds the
        /// pre-sort collection at this point. This works because both collections hold the same
        /// tuple instances, so Remove finds the match by reference.
        /// </summary>
        private void HandleOrderOfPrecedence(List<Tuple<ObjectName, ObjectName>> list, IEnvironment environment)
        {
            foreach (var featureId in _FeatureDisplayOrderPrecedence)
            {
                // Find feature in environment
                var featureKVPair = environment.Features.FirstOrDefault(f => f.Value.ID.Equals(featureId));
                // FirstOrDefault returns the default pair when nothing matches, and its Value is
                // null, so the null check is what rules out a missing feature.
                if (!featureKVPair.Equals(default(KeyValuePair<string, Feature>)) && featureKVPair.Value != null && featureKVPair.Value.Name != null)
                {
                    // Find feature in settings
                    var tuple = SettingValuePairs.FirstOrDefault(f => f.Item1.StringValue.Equals(featureKVPair.Value.Name.StringValue));
                    if (tuple != null)
                    {
                        // Remove it from that place of the list
                        list.Remove(tuple);

                        // Re add it to the first position
                        list.Insert(0, tuple);
                    }
                }
            }
        }

        /// <summary>
        /// The moving entry is placed directly after the reference entry. Nothing happens unless
        /// both entries are present.
        /// </summary>
        private void InsertFeatureAfter(List<Tuple<ObjectName, ObjectName>> list, string movingFeatureName, string referenceFeatureName)
        {
            if (list != null && list.Count > 0)
            {
                var movingFeature = list.FirstOrDefault(feature => feature.Item1.StringValue.Equals(movingFeatureName));
                var referenceFeature = list.FirstOrDefault(feature => feature.Item1.StringValue.Equals(referenceFeatureName));
                
                if (movingFeature != null && referenceFeature != null)
                {
                    list.Remove(movingFeature);
                    // The index is taken after the removal, so inserting at index + 1 always lands
                    // right after the reference entry.
                    int referenceIdx = list.IndexOf(referenceFeature);
                    if (referenceIdx > -1 && referenceIdx + 1 <= list.Count)
                        list.Insert(referenceIdx + 1, movingFeature);
                }
            }
        }
        #endregion
        #endregion
    }
}
