/*
 * Holds the ID of one hearing-education asset and derives from it whether the asset can be drawn
 * on or printed, plus two levels of navigation entries, as ID-to-localized-name dictionaries.
 * Setting AssetID drives everything: the setter recomputes the two flags, rebuilds both navigation
 * dictionaries through the string service, and then raises change notifications. Static helpers
 * map asset IDs to string-resource IDs and to a starting asset, and a static table gives a clip
 * geometry string per sub-asset. Navigation names are only resolved when the string-service
 * constructor was used.
 */
using System;
using System.Collections.Generic;

using Prism.Mvvm;

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Counseling.ViewModels
{
    /// <summary>
    /// Bindable model of the current education asset. Most of its state is recomputed from AssetID
    /// rather than set directly.
    /// </summary>
    public class EducationAsset : BindableBase
    {
        #region Inner Classes

        /// <summary>
        /// Asset ID keys. The switch statements compare them case-sensitively, while
        /// UpdateCanDrawOn, UpdateCanBePrinted and GetStartingAssetID compare ignoring case.
        /// </summary>
        public class EducationAssetID
        {
            public const string TourOfTheEar = "TourOfTheEar";
            public const string BinauralAnatomy = "BinauralAnatomy";
            public const string MonauralAnatomy = "MonauralAnatomy";
            public const string TypesOfLoss = "TypesOfLoss";
            public const string TypesOfLoss1 = "TypesOfLoss1";
            public const string TypesOfLoss2 = "TypesOfLoss2";
            public const string SignsOfLoss = "SignsOfLoss";
            public const string SignsOfLoss1 = "SignsOfLoss1";
            public const string SignsOfLoss2 = "SignsOfLoss2";

            public const string Mono_Full = "Mono_Full";
            public const string Mono_Outer = "Mono_Outer";
            public const string Mono_Middle = "Mono_Middle";
            public const string Mono_Inner = "Mono_Inner";
            public const string Mono_Central = "Mono_Central";

            public const string Types_None = "Types_None";
            public const string Types_Conductive = "Types_Conductive";
            public const string Types_Sensorineural = "Types_Sensorineural";
            public const string Types_Mixed = "Types_Mixed";

            public EducationAssetID() { }
        }

        /// <summary>
        /// String-resource IDs handed to IStringServiceManager.GetString or returned by GetNameID.
        /// TypesOfLoss1/2 and SignsOfLoss1/2 share the TypesOfLoss and SignsOfLoss entries.
        /// </summary>
        public class NameStringID
        {
            public const string TourOfTheEar = "3522";
            public const string BinauralAnatomy = "9055";
            public const string MonauralAnatomy = "9057";
            public const string TypesOfLoss = "3525";
            public const string SignsOfLoss = "3524";
            
            public const string Mono_Full = "2086";
            public const string Mono_Outer = "2087";
            public const string Mono_Middle = "2088";
            public const string Mono_Inner = "2089";
            public const string Mono_Central = "6312";

            public const string Types_None = "232";
            public const string Types_Conductive = "6327";
            public const string Types_Sensorineural = "6328";
            public const string Types_Mixed = "6329";
        }        

        /// <summary>
        /// Only these six assets have an explanation string. Any other ID makes
        /// GetExplanationStringID return null.
        /// </summary>
        public class ExplanationStringID
        {
            public const string BinauralAnatomy = "2687";
            public const string Mono_Full = "2696";
            public const string Mono_Outer = "2706";
            public const string Mono_Middle = "2704";
            public const string Mono_Inner = "2702";
            public const string Mono_Central = "6970";
        }

        #endregion

        #region Members

        private string _AssetID;
        public string AssetID
        {
            get { return _AssetID; }
            set
            {
                // string.Equals on two strings is ordinal and accepts nulls, so null to null
                // counts as unchanged.
                bool changed = !string.Equals(_AssetID, value);
                _AssetID = value;
                // Runs before any notification so handlers read the new flags and dictionaries. It
                // runs even when the value is unchanged, which rebuilds the navigation
                // dictionaries as new instances.
                AssetIDUpdated();
                if (changed)
                    RaisePropertyChanged(nameof(AssetID));
                // The navigation notifications are raised on every set, unlike AssetID's own
                // notification.
                RaisePropertyChanged(nameof(MainNavigationIDs));
                RaisePropertyChanged(nameof(SubNavigationIDs));
            }
        }

        private bool _CanDrawOn;
        public bool CanDrawOn
        {
            get { return _CanDrawOn; }
            // Only UpdateCanDrawOn writes this. SetProperty raises PropertyChanged only when the
            // value differs.
            private set { SetProperty(ref _CanDrawOn, value); }
        }

        private bool _CanBePrinted;
        public bool CanBePrinted
        {
            get { return _CanBePrinted; }
            private set { SetProperty(ref _CanBePrinted, value); }
        }

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private IStringServiceManager _stringServiceManager;
        private Dictionary<string, ObjectName> _MainNavigationIDs;
        public Dictionary<string, ObjectName> MainNavigationIDs
        {
            get
            {
                // Lazy build for readers that arrive before AssetID is set. When AssetID is blank
                // or unrecognized the field stays null, so every read retries the build and
                // returns null.
                if (_MainNavigationIDs == null)
                    UpdateMainNavigationIDs();

                return _MainNavigationIDs;
            }
        }

        private Dictionary<string, ObjectName> _SubNavigationIDs;
        public Dictionary<string, ObjectName> SubNavigationIDs
        {
            get
            {
                if (_SubNavigationIDs == null)
                    UpdateSubNavigationIDs();

                return _SubNavigationIDs;
            }
        }

        /// <summary>
        /// Static, so one table is shared by every instance and built on first access.
        /// </summary>
        private static Dictionary<string, string> _ClipAreas;
        public static Dictionary<string, string> ClipAreas
        {
            get
            {
                // Keys are the EducationAssetID sub-asset strings. Types_None maps to an empty
                // string, and the sub-assets with no entry here have no clip geometry.
                if (_ClipAreas == null)
                    _ClipAreas = new Dictionary<string, string>
                    {
                        { "Types_None", string.Empty },
                        { "Types_Conductive", "M15,189 A167,95 0 1 1 349,189 M15,189 A167,95 0 1 0 349,189" },
                        { "Types_Sensorineural", "M343,192 A74,74 0 1 1 491,192 M343,192 A74,74 0 1 0 491,192" },
                        { "Types_Mixed", "M15,189 A242,102 0 1 1 499,189 M15,189 A242,102 0 1 0 499,189" },

                        { "Mono_Inner", "M194.24,19.84 L222.72,90.88 S232,97.28 232.32,104 S237.44,113.92 237.76,121.6 S240.32,130.56 235.52,143.68 S241.6,155.52 251.84,187.2 L294.72,220.8 H356.48 V19.84 Z" },
                        { "Mono_Outer", "M14,15 L152,15 L171,63 S177,86 186,104 V110 S191,135 209,150 S215,155 217,167 L228,202 L94,230 L14,241 Z" },
                        { "Mono_Middle", "M152,15 L194.24,19.84 L222.72,90.88 S232,97.28 232.32,104 S237.44,113.92 237.76,121.6 S240.32,130.56 235.52,143.68 S241.6,155.52 251.84,202 L228,202 M152,15 L171,63 S177,86 186,104 V110 S191,135 209,150 S215,155 217,167 L228,202" },
                        { "Mono_Central", "M318,39 L322,70 S327,79 336,83 H379 V39 Z" }
                    };

                return _ClipAreas;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// With no string service, any AssetID in the two navigation groups throws a
        /// NullReferenceException in UpdateMainNavigationIDs, because GetString is called on a null
        /// field.
        /// </summary>
        public EducationAsset() { }

        public EducationAsset(IStringServiceManager stringServiceManager)
        {
            this._stringServiceManager = stringServiceManager;
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Flags first, then navigation. Both navigation updates read the already-stored AssetID.
        /// </summary>
        private void AssetIDUpdated()
        {
            UpdateCanDrawOn();
            UpdateCanBePrinted();

            UpdateMainNavigationIDs();
            UpdateSubNavigationIDs();
        }

        private void UpdateCanDrawOn()
        {
            // A null AssetID skips the checks and leaves drawing allowed. Empty or whitespace
            // text, SignsOfLoss and TourOfTheEar, matched in any case, turn it off.
            bool canDrawOn = true;
            if (AssetID != null)
            {
                string stringAssetId = AssetID.ToString();
                if (string.IsNullOrWhiteSpace(AssetID.ToString()) || stringAssetId.Equals("SignsOfLoss", StringComparison.InvariantCultureIgnoreCase) || stringAssetId.Equals("TourOfTheEar", StringComparison.InvariantCultureIgnoreCase) || stringAssetId.Equals("SignsOfLoss", StringComparison.InvariantCultureIgnoreCase))
                {
                    canDrawOn = false;
                }
            }

            CanDrawOn = canDrawOn;
        }

        private void UpdateCanBePrinted()
        {
            // Same pattern as UpdateCanDrawOn: null allows printing, while blank text or
            // TourOfTheEar in any case forbids it.
            bool canBePrinted = true;
            if (AssetID != null)
            {
                string stringAssetId = AssetID.ToString();
                if (string.IsNullOrWhiteSpace(AssetID.ToString()) || stringAssetId.Equals("TourOfTheEar", StringComparison.InvariantCultureIgnoreCase))
                {
                    canBePrinted = false;
                }
            }
            CanBePrinted = canBePrinted;
        }

        private void UpdateMainNavigationIDs()
        {
            // The existing instance is emptied before any replacement, so a binding still holding
            // it sees no entries.
            if (_MainNavigationIDs != null)
                _MainNavigationIDs.Clear();

            // Blank AssetID returns here, leaving a prior dictionary cleared, or null if none was
            // built.
            if (string.IsNullOrWhiteSpace(AssetID))
                return;

            // Remember - Left to Right
            switch (AssetID)
            {
                // Every anatomy-related ID, whether a top-level or a Mono sub-asset, gets the same
                // three-entry bar: MonauralAnatomy, BinauralAnatomy, TourOfTheEar.
                case EducationAssetID.BinauralAnatomy:
                case EducationAssetID.MonauralAnatomy:
                case EducationAssetID.Mono_Central:
                case EducationAssetID.TourOfTheEar:
                case EducationAssetID.Mono_Full:
                case EducationAssetID.Mono_Inner:
                case EducationAssetID.Mono_Outer:
                case EducationAssetID.Mono_Middle:
                    _MainNavigationIDs = new Dictionary<string, ObjectName>
                    {
                        { EducationAssetID.MonauralAnatomy, _stringServiceManager.GetString(NameStringID.MonauralAnatomy) },
                        { EducationAssetID.BinauralAnatomy, _stringServiceManager.GetString(NameStringID.BinauralAnatomy) },
                        { EducationAssetID.TourOfTheEar, _stringServiceManager.GetString(NameStringID.TourOfTheEar) }
                    };
                    break;

                // Loss-related IDs, including the Types sub-assets, get the two-entry bar.
                // SignsOfLoss1/2 and TypesOfLoss1/2 are not listed and fall to default.
                case EducationAssetID.Types_None:
                case EducationAssetID.SignsOfLoss:
                case EducationAssetID.TypesOfLoss:
                case EducationAssetID.Types_Mixed:
                case EducationAssetID.Types_Conductive:
                case EducationAssetID.Types_Sensorineural:
                    _MainNavigationIDs = new Dictionary<string, ObjectName>
                    {
                        { EducationAssetID.SignsOfLoss, _stringServiceManager.GetString(NameStringID.SignsOfLoss) },
                        { EducationAssetID.TypesOfLoss, _stringServiceManager.GetString(NameStringID.TypesOfLoss) }
                    };
                    break;

                default:
                    // Unrecognized IDs end with no main navigation at all, rather than an empty
                    // dictionary.
                    _MainNavigationIDs = null;
                    break;
            }
        }

        private void UpdateSubNavigationIDs()
        {            
            // Same clearing rule as the main navigation.
            if (_SubNavigationIDs != null)
                _SubNavigationIDs.Clear();

            if (string.IsNullOrWhiteSpace(AssetID))
                return;

            // Remember - Left to Right
            switch (AssetID)
            {
                // Only MonauralAnatomy and TypesOfLoss build a sub list. Any other ID, including
                // the sub-assets themselves, leaves a previously built dictionary cleared, or null
                // if none existed.
                case EducationAssetID.MonauralAnatomy:
                    _SubNavigationIDs = new Dictionary<string, ObjectName>
                    {
                        { EducationAssetID.Mono_Full, _stringServiceManager.GetString(NameStringID.Mono_Full) },
                        { EducationAssetID.Mono_Outer, _stringServiceManager.GetString(NameStringID.Mono_Outer) },
                        { EducationAssetID.Mono_Middle, _stringServiceManager.GetString(NameStringID.Mono_Middle) },
                        { EducationAssetID.Mono_Inner, _stringServiceManager.GetString(NameStringID.Mono_Inner) },
                        { EducationAssetID.Mono_Central, _stringServiceManager.GetString(NameStringID.Mono_Central) }
                    };
                    break;

                // Four loss types, with Types_None first.
                case EducationAssetID.TypesOfLoss:
                    _SubNavigationIDs = new Dictionary<string, ObjectName>
                    {
                        { EducationAssetID.Types_None, _stringServiceManager.GetString(NameStringID.Types_None) },
                        { EducationAssetID.Types_Conductive, _stringServiceManager.GetString(NameStringID.Types_Conductive) },
                        { EducationAssetID.Types_Sensorineural, _stringServiceManager.GetString(NameStringID.Types_Sensorineural) },
                        { EducationAssetID.Types_Mixed, _stringServiceManager.GetString(NameStringID.Types_Mixed) }
                    };
                    break;
            }
        }

        /// <summary>
        /// A fixed video file name, independent of any instance state.
        /// </summary>
        public static string GetTourVideoName()
        {
            return "Ear_Ear_Tour.wmv";
        }

        /// <summary>
        /// Redirects a top-level request to its first sub-asset, ignoring case: "typesofloss" gives
        /// Types_None and "MonauralAnatomy" gives Mono_Full. Anything else, including null, is
        /// returned unchanged.
        /// </summary>
        public static string GetStartingAssetID(string requestedID)
        {
            if ("TypesOfLoss".Equals(requestedID, StringComparison.InvariantCultureIgnoreCase))
            {
                return EducationAssetID.Types_None;
            }

            if ("MonauralAnatomy".Equals(requestedID, StringComparison.InvariantCultureIgnoreCase))
            {
                return EducationAssetID.Mono_Full;
            }

            return requestedID;
        }

        public static string GetNameID(string assetID)
        {
            // Blank or null input yields null instead of throwing.
            if (string.IsNullOrWhiteSpace(assetID))
                return null;

            switch (assetID)
            {
                case EducationAssetID.TourOfTheEar:
                    return NameStringID.TourOfTheEar;

                case EducationAssetID.BinauralAnatomy:
                    return NameStringID.BinauralAnatomy;

                case EducationAssetID.MonauralAnatomy:
                    return NameStringID.MonauralAnatomy;

                // Only the numbered variants map here. Plain TypesOfLoss and SignsOfLoss reach
                // default and throw.
                case EducationAssetID.TypesOfLoss1:
                case EducationAssetID.TypesOfLoss2:
                    return NameStringID.TypesOfLoss;

                case EducationAssetID.SignsOfLoss1:
                case EducationAssetID.SignsOfLoss2:
                    return NameStringID.SignsOfLoss;

                case EducationAssetID.Mono_Full:
                    return NameStringID.Mono_Full;

                case EducationAssetID.Mono_Outer:
                    return NameStringID.Mono_Outer;

                case EducationAssetID.Mono_Middle:
                    return NameStringID.Mono_Middle;

                case EducationAssetID.Mono_Inner:
                    return NameStringID.Mono_Inner;

                case EducationAssetID.Mono_Central:
                    return NameStringID.Mono_Central;

                case EducationAssetID.Types_None:
                    return NameStringID.Types_None;

                case EducationAssetID.Types_Conductive:
                    return NameStringID.Types_Conductive;

                case EducationAssetID.Types_Sensorineural:
                    return NameStringID.Types_Sensorineural;

                case EducationAssetID.Types_Mixed:
                    return NameStringID.Types_Mixed;                

                default:
                    // Unlisted IDs throw NotSupportedException, so callers must pass one of the
                    // listed cases. The match is case-sensitive, so "mono_full" also throws.
                    throw new NotSupportedException("Invalid EducationaAssetID supplied to GetNameID");
            }
        }

        /// <summary>
        /// Instance form over the current AssetID. It returns null for a blank ID and throws for an
        /// unlisted one.
        /// </summary>
        public string GetNameID()
        {
            return GetNameID(AssetID);
        }

        public string GetExplanationStringID()
        {
            // Unlike GetNameID, unknown IDs fall to default and return null instead of throwing.
            if (string.IsNullOrWhiteSpace(AssetID))
                return null;

            switch (AssetID)
            {
                case EducationAssetID.BinauralAnatomy:
                    return ExplanationStringID.BinauralAnatomy;

                case EducationAssetID.Mono_Full:
                    return ExplanationStringID.Mono_Full;

                case EducationAssetID.Mono_Outer:
                    return ExplanationStringID.Mono_Outer;

                case EducationAssetID.Mono_Middle:
                    return ExplanationStringID.Mono_Middle;

                case EducationAssetID.Mono_Inner:
                    return ExplanationStringID.Mono_Inner;

                case EducationAssetID.Mono_Central:
                    return ExplanationStringID.Mono_Central;

                default:
                    return null;
            }
        }

        #endregion
    }
}
