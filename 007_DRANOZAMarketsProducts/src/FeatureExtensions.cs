namespace DRANOZA.Markets.Products
{
    using System.Linq;

    #region Public classes

    /// <summary>
    /// Provides extension methods ontop of the Feature and FeatureValue entities.
    /// </summary>
    public static class FeatureExtensions
    {
        /// <summary>
        /// Verifies that the provided feature supports surrounds. 
        /// Surrounds is detected if the feature has a Surround property.
        /// </summary>
        /// <param name="feature"> The feature being extended. </param>
        /// <returns> true if the feature supports surrounds, false if it does not. </returns>
        public static bool SupportsSurround(this Feature feature)
        {
            // Matching uses ordinal, case-sensitive string equality, so "surround" or "Surround "
            // with a trailing space is not detected. A feature whose Properties is empty returns
            // false, and a null Properties collection throws ArgumentNullException from Any.
            return feature.Properties.Any(x => x.PropertyName == "Surround");
        }

        /// <summary>
        /// Verifies that the Binaural property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> The feature being extended. </param>
        /// <returns>  True if the feature requires binaural. </returns>
        public static bool IsBinauralRequired(this Feature feature)
        {
            // Only the presence of a property named "Binaural" is tested; the property's value is
            // ignored, so a "Binaural" entry counts as required even if its value would say
            // otherwise.
            return feature.Properties.Any(x=> x.PropertyName == "Binaural");
        }

        /// <summary>
        /// Verifies that the Mixin property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> The feature being extended. </param>
        /// <returns> True if the feature is a mixin.</returns>
        public static bool IsMixin(this Feature feature)
        {
            // Any stops at the first match, so duplicate "Mixin" entries give the same result as
            // one.
            return feature.Properties.Any(x => x.PropertyName == "Mixin");
        }

        /// <summary>
        /// Verifies that the GNReceiver property is set for a <see cref="Feature"/> entity,
        /// this means that GNReceiver details will be required to apply the feature value.
        /// </summary>
        /// <param name="feature"> The feature being extended. </param>
        /// <returns> True if The feature requires GNReceiver to be used.</returns>
        public static bool IsGNReceiverRequired(this Feature feature)
        {
            // A feature and its values are checked separately; this returns false for the feature
            // even when one of its FeatureValue entries carries "GNReceiver", so callers needing
            // either must test both levels.
            return feature.Properties.Any(x => x.PropertyName == "GNReceiver");
        }

        /// <summary>
        /// Verifies that the UI property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> This extended method expects a feature passed to it. </param>
        /// <returns> A value indicating if the given feature is UI Enabled or not. True if the Feature is UI Enabled.</returns>
        public static bool IsUIEnabled(this Feature feature)
        {
            return feature.Properties.Any(x => x.PropertyName == "UI");
        }

        /// <summary>
        /// Verifies that the Visible property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> A feature. </param>
        /// <returns> Returns true if feature is visible. Other wise returns false.</returns>
        public static bool IsVisible(this Feature feature)
        {
            // A feature with no "Visible" property is reported as not visible, so an absent
            // property means hidden rather than unspecified.
            return feature.Properties.Any(x => x.PropertyName == "Visible");
        }

        /// <summary>
        /// Verifies that the RFT property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> A feature. </param>
        /// <returns> Returns true if feature support RFT otherwise false.</returns>
        public static bool SupportsRFT(this Feature feature)
        {
            // The comparison is exact, so "RFT" must match the stored name in the same case.
            return feature.Properties.Any(x => x.PropertyName == "RFT");
        }

        /// <summary>
        /// Verifies that the Speech property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> A feature. </param>
        /// <returns> Returns true if feature has the Speech property otherwise false.</returns> 
        public static bool IsSpeechFeature(this Feature feature)
        {
            return feature.Properties.Any(x => x.PropertyName == "Speech");
        }

        /// <summary>
        /// Verifies that the Comfort property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> A feature. </param>
        /// <returns> Returns true if feature has the Comfort property otherwise false.</returns> 
        public static bool IsComfortFeature(this Feature feature)
        {
            return feature.Properties.Any(x => x.PropertyName == "Comfort");
        }

        /// <summary>
        /// Verifies that the Enabled property is set for a <see cref="Feature"/> entity.
        /// </summary>
        /// <param name="feature"> A feature</param>
        /// <returns> Returns true if feature has the Enabled property otherwise false</returns>
        public static bool IsEnabled(this Feature feature)
        {
            // The name "Enabled" is distinct from "UI" tested by IsUIEnabled; the two checks never
            // imply each other.
            return feature.Properties.Any(x => x.PropertyName == "Enabled");
        }

        /// <summary>
        /// Verifies that the Binaural property is set for a <see cref="FeatureValue"/> entity.
        /// </summary>
        /// <param name="featureValue"> A feature Value </param>
        /// <returns> Returns true, if a feature Value has the Binaural property.</returns>
        public static bool IsBinauralRequired(this FeatureValue featureValue)
        {
            // This checks only the value's own Properties, not the owning Feature, so a value can
            // report false while its feature reports true for "Binaural".
            return featureValue.Properties.Any(x => x.PropertyName == "Binaural");
        }

        /// <summary>
        /// Verifies that the Monaural property is set for a <see cref="FeatureValue"/> entity.
        /// </summary>
        /// <param name="featureValue"> A feature Value </param>
        /// <returns> Returns true, if a feature Value has the Monaural property.</returns>
        public static bool IsMonauralRequired(this FeatureValue featureValue)
        {
            // "Monaural" and "Binaural" are tested independently; a value carrying both makes this
            // method and IsBinauralRequired both return true, and nothing here resolves the
            // conflict.
            return featureValue.Properties.Any(x => x.PropertyName == "Monaural");
        }

        /// <summary>
        /// Verifies that the MaRIE property is set for a <see cref="FeatureValue"/> entity.
        /// </summary>
        /// <param name="featureValue"> A feature Value </param>
        /// <returns> Returns true, if a feature Value has the MaRIE property.</returns>
        public static bool IsMaRIERequired(this FeatureValue featureValue)
        {
            // The comparison is exact, so the mixed-case spelling "MaRIE" must match the stored
            // property name letter for letter.
            return featureValue.Properties.Any(x => x.PropertyName == "MaRIE");
        }

        /// <summary>
        /// Verifies that the Visible property is set for a <see cref="FeatureValue"/> entity, 
        /// this means that the value will be visible.
        /// </summary>
        ///  <param name="featureValue"> A feature Value </param>
        /// <returns>Returns true, if a feature Value has the Visible property.</returns>
        public static bool IsVisible(this FeatureValue featureValue)
        {
            // Visibility of a value does not consider the feature's own "Visible" property; a
            // visible value under a feature without that property still returns true.
            return featureValue.Properties.Any(x => x.PropertyName == "Visible");
        }

        /// <summary>
        /// Verifies that the GNReceiver property is set for a <see cref="FeatureValue"/> entity.
        /// </summary>
        /// <param name="featureValue"> A feature Value </param>
        /// <returns> Returns true, if a feature Value has the GNReceiver property.</returns>
        public static bool IsGNReceiverRequired(this FeatureValue featureValue)
        {
            return featureValue.Properties.Any(x => x.PropertyName == "GNReceiver");
        }
    }
    #endregion Public classes

}
