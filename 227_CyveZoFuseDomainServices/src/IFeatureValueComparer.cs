using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Determines the equality of two feature values in a variety of different ways.
    /// Used for features that do not exist.
    /// Top one takes into account the two features can be null.This is a business decision.
    /// </summary>
    public interface IFeatureValueComparer
    {
        /// <summary>
        /// Determines whether two collections of values are equal.
        /// </summary>
        bool AreValuesEqual<T>(System.Collections.Generic.IEnumerable<T> featureValue1, System.Collections.Generic.IEnumerable<T> featureValue2);

        /// <summary>
        /// Determines whether two features are equal, taking into account they can be null.
        /// </summary>
        /// <param name="feature1">The feature value1.</param>
        /// <param name="feature2">The feature value2.</param>
        bool AreFeatureValuesEqual(IFeature feature1, IFeature feature2);

        /// <summary>
        /// Determines whether two values are equal.
        /// </summary>
        bool AreValuesEqual(object featureValue1, object featureValue2);
    }
}
