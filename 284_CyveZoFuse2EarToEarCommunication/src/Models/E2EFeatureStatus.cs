/*
 * Wraps one ear-to-ear feature status from the fitting API as a bindable item. The constructor
 * copies the feature name, availability, enabled state and three display texts from an
 * E2EUIFeatureStatus. After that, every property except EarToEarFeatureName changes through the
 * base class's SetProperty. The Feature_ constants and the nested PropertyNames class give callers
 * fixed strings to compare feature names and property names against.
 */
using System.Linq.Expressions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.EarToEarCommunication.Models
{
    public class E2EFeatureStatus : BaseViewModel
    {
        /// <summary>
        /// Passes null for both base-class services, so the item has no string or dialog service of
        /// its own. A null status skips all copying and leaves every property at its default: null
        /// name and texts, and false for both flags.
        /// </summary>
        public E2EFeatureStatus(E2EUIFeatureStatus e2EUIFeatureStatus) : base(null, null)
        {
            if (e2EUIFeatureStatus != null)
            {
                EarToEarFeatureName = e2EUIFeatureStatus.EarToEarFeatureName;
                IsFeatureAvailable = e2EUIFeatureStatus.IsFeatureAvailable;
                IsFeatureEnabled = e2EUIFeatureStatus.IsFeatureEnabled;

                // A missing text becomes an empty ObjectName. Whenever a status was given,
                // DisplayName, Tooltip and DisableWarningMsg therefore each hold a non-null object
                // for bindings to read.
                DisplayName = e2EUIFeatureStatus.DisplayName ?? new ObjectName();
                Tooltip = e2EUIFeatureStatus.Tooltip ?? new ObjectName();
                DisableWarningMsg = e2EUIFeatureStatus.DisableWarningMsg ?? new ObjectName();
                IsFeatureAvailable = e2EUIFeatureStatus.IsFeatureAvailable;
                IsFeatureEnabled = e2EUIFeatureStatus.IsFeatureEnabled;
            }
        }

        /// <summary>
        /// A plain auto-property; unlike the other properties, it is not routed through
        /// SetProperty.
        /// </summary>
        public string EarToEarFeatureName { get; set; }

        /// <summary>
        /// The feature names the view models compare EarToEarFeatureName with: the names the
        /// fitting API's ear-to-ear handler gives its statuses.
        /// </summary>
        public const string Feature_ProgramSynchronization = EarToEarUIFeaturesNames.ProgramSynchronization;
        public const string Feature_EVFTSynchronization = EarToEarUIFeaturesNames.EVFTSynchronization;
        public const string Feature_BinauralDirectionality = EarToEarUIFeaturesNames.BinauralDirectionalityState;
        public const string Feature_SoftSwitching = EarToEarUIFeaturesNames.SoftSwitchingState;
        public const string Feature_SpatialHearingLite = EarToEarUIFeaturesNames.SpatialHearingLiteState;
        public const string Feature_FrontOrUltraFocus = EarToEarUIFeaturesNames.FrontOrUltraFocusState;
        public const string Feature_TSGState = EarToEarUIFeaturesNames.TSGState;
        public const string Feature_AcousticPhone = EarToEarUIFeaturesNames.AcousticPhoneState;
        public const string Feature_AcceptanceManager = EarToEarUIFeaturesNames.AcceptanceManagerState;
        public const string Feature_VolumeState = EarToEarUIFeaturesNames.VolumeState;

        private ObjectName _DisplayName;
        public ObjectName DisplayName
        {
            get => _DisplayName;
            set => SetProperty(ref _DisplayName, value);
        }

        private bool _IsFeatureAvailable;
        public bool IsFeatureAvailable
        {
            get => _IsFeatureAvailable;
            set => SetProperty(ref _IsFeatureAvailable, value);
        }

        private bool _IsFeatureEnabled;
        public bool IsFeatureEnabled
        {
            get => _IsFeatureEnabled;
            set => SetProperty(ref _IsFeatureEnabled, value);
        }

        private ObjectName _Tooltip;
        public ObjectName Tooltip
        {
            get => _Tooltip;
            set => SetProperty(ref _Tooltip, value);
        }

        private ObjectName _DisableWarningMsg;
        public ObjectName DisableWarningMsg
        {
            get => _DisableWarningMsg;
            set => SetProperty(ref _DisableWarningMsg, value);
        }

        /// <summary>
        /// Inside this class, nameof(DisplayName) resolves to the constant itself. nameof yields
        /// only the identifier, so each constant still equals the outer property's name; for
        /// example, PropertyNames.Tooltip is "Tooltip".
        /// </summary>
        public class PropertyNames
        {
            public const string DisplayName = nameof(DisplayName);
            public const string IsFeatureAvailable = nameof(IsFeatureAvailable);
            public const string IsFeatureEnabled = nameof(IsFeatureEnabled);
            public const string Tooltip = nameof(Tooltip);
            public const string DisableWarningMsg = nameof(DisableWarningMsg);
        }
    }
}
