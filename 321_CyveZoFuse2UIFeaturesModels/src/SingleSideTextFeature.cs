using System;
using System.Runtime;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
    /// <summary>
    /// Feature model for a single ear side of a stereo feature, displaying a string in the UI
    /// </summary>
    public class SingleSideTextFeature : SingleSideFeature
    {
        #region Private members

        /// <summary>
        /// The type of feature value to use for the display value, e.g. default or current
        /// </summary>
        private FeatureValueType _DisplayValueType;

        /// <summary>
        /// The feature value to be displayed in the UI
        /// </summary>
        private CyveZo.XPlatform.Common.ObjectName _DisplayValue;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="side">Which ear side this feature model is for</param>
        /// <param name="feature">The feature to apply to the feature model</param>
        /// <param name="featuresHandler">An object for handling features, to apply to the model</param>
        /// <param name="sessionHandler">An object for handling session properties, to apply to the model</param>
        public SingleSideTextFeature(XPlatform.Common.EarSide side, CyveZo.Fuse3.DomainSupport.Interfaces.IFeature feature, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoLogger logger, IStringServiceManager stringService)
            : base(side, feature, featuresHandler, sessionHandler, logger, stringService)
        {
            // Set before the display value is first computed, so that a base-class property
            // handler reading the flag treats the model as ready.
            _IsInitialized = true;

            // Computed once here with DisplayValueType at its enum default, Default, so the
            // recommended or default value is shown until the type is changed.
            SetDisplayValue();
        }
        #endregion
        #region Public accessors

        /// <summary>
        /// The type of featurevalue to use for displaying
        /// </summary>
        public FeatureValueType DisplayValueType
        {
            get { return _DisplayValueType; }
            set
            {
                // SetProperty returns true only when the value really changed, so assigning the
                // same type again does not look up the string again.
                if (SetProperty<FeatureValueType>(ref _DisplayValueType, value, "DisplayValueType"))
                {
                    SetDisplayValue();
                }
            }
        }

        /// <summary>
        /// The value for the UI to show
        /// </summary>
        public CyveZo.XPlatform.Common.ObjectName DisplayValue
        {
            get { return _DisplayValue; }
            set { SetProperty<CyveZo.XPlatform.Common.ObjectName>(ref _DisplayValue, value, "DisplayValue"); }
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Set the value to be displayed in the UI
        /// </summary>
        private void SetDisplayValue()
        {
            // NAText is the fallback whenever no value or string ID can be found, so the UI always
            // gets some text.
            string newStringID = StringIDs.NAText;
            if (Feature != null && Feature.DataType == CyveZo.XPlatform.Common.FeatureDataType.Boolean)
            {
                // Use specialized display (on/off) for boolean features
                bool? value = GetFeatureValue() as bool?;
                // A null or non-boolean value gives HasValue false and falls back to NAText
                // instead of showing Off.
                newStringID = value.HasValue ? (value.Value == true ? BooleanStringIDs.OnText : BooleanStringIDs.OffText) : StringIDs.NAText;
            }
            else
            {
                // Get the feature value to display and check if it has an associated string id
                newStringID = GetFeatureValueStringId();
            }

            // If StringService is null, DisplayValue becomes null rather than throwing, and the UI
            // gets no text.
            DisplayValue = StringService?.GetString(newStringID);
        }

        /// <summary>
        /// Get the feature value to display. It comes from the feature's current value or from its recommended
        /// (else default) value, depending on what the DisplayValueType property in the model has been set to
        /// </summary>
        private object GetFeatureValue()
        {
            // A missing feature yields null, which the boolean path shows as NAText.
            if (Feature == null)
            {
                return null;
            }

            if (DisplayValueType == FeatureValueType.Current)
            {
                return Feature.FeatureValue;
            }
            else
            {
                // The recommended value wins. The default value is used only when no recommended
                // value is set. The cast to object lets the two differently typed values share the
                // ?? operator.
                return (object)Feature.RecommendedFeatureValue ?? Feature.DefaultFeatureValue;
            }
        }

        /// <summary>
        /// Get the string ID to use for the value display. It checks if the feature value has a 
        /// string ID associated.
        /// </summary>
        private string GetFeatureValueStringId()
        {
            string newStringId = StringIDs.NAText;
            // Without a value list there is nothing to match a string ID against, so NAText is
            // returned at once.
            if (Feature == null || Feature.FeatureValues == null)
            {
                return newStringId;
            }

            // If the display type is set to originating from the current session, get the matching feature value
            if (DisplayValueType == FeatureValueType.Current)
            {
                // value assigned from current session/program/setting/stage etc.
                newStringId = ((object)Feature.FeatureValue as IFeatureValue)?.FeatureValueStringId ?? StringIDs.NAText;
            }
            else
            {
                // if DisplayValueType != current fall back to default, value assigned during Fitting to fill feature.
                var cachedValue = (Feature.RecommendedFeatureValue as FeatureValue) ?? (Feature.DefaultFeatureValue as FeatureValue);
                // Values that are not FeatureValue instances fail the as casts and end up as
                // NAText.
                newStringId = cachedValue?.FeatureValueStringId ?? StringIDs.NAText;
            }

            return newStringId;
        }
        #endregion
        #region Types

        /// <summary>
        /// Various StringIDs for this class
        /// </summary>
        internal static class BooleanStringIDs
        {
            public const string OnText = "5951";
            public const string OffText = "5952";
        }
        #endregion
    }

    /// <summary>
    /// The types of feature values to use - the default coming from the session and the current being the
    /// active settings on the product
    /// </summary>
    public enum FeatureValueType
    {
        /// <summary>
        /// The default value from the current fitting session
        /// </summary>
        Default,
        /// <summary>
        /// The current value in the product
        /// </summary>
        Current
    }
}
