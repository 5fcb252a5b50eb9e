using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Makes sure a given number of program index is valid, and that the user can only set and retrieve features which are in a program-level domain
    /// Allows to retrieve and set a feature ONLY if its security status is set to FeatureSecurityStatus.EditableCombinedWithOtherIdValues or FeatureSecurityStatus.Editable
    /// </summary>
    public interface IProgramLevelFeatureService : ISetFeatures, IFeatureDirty
    {
        /// <summary>
        /// Checks if a criteria is true for one of the program-level features which is visible and enabled on a (single) side is a given value
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <param name="criteria">a parameterized set of predicates/lambdas to be evaluated against one of the program-level enabled and editable features on a (single) device side</param>
        /// <returns>true if at least one of the criteria is true</returns>
        bool IsTrueForAny(EarSide side, params Predicate<IFeature>[] criteria);
        /// <summary>
        /// Checks if a program-level feature which is visible and enabled is set to a value on some side
        /// </summary>
        /// <typeparam name="T">Feature smallest value's type</typeparam>
        /// <param name="featureId">the program-level feature's ID in question</param>
        /// <param name="value">1 value (of a generic type) to compare against the feature's smallest value</param>
        /// <param name="sides">plural! sides to be checked for the feature value - can be a single side</param>
        /// <returns>true if at least one of the sides has its feature set to the given value; false if the program-level feature does not exist, or its value is different</returns>
        bool IsFeatureSetToValueOnAny<T>(string featureId, T value, params EarSide[] sides);
        /// <summary>
        /// Checks to see whether a given parameterized criteria is met/true on both LEFT and RIGHT ear sides, for program-level features which are visible and enabled
        /// This function will never return FALSE if a user does not have both sides in his session
        /// </summary>
        /// <param name="criteria">a parameterized set of predicates/lambdas to be evaluated against one of the program-level enabled and editable features of a feature device side</param>
        /// <returns>true if both sides have their enabled/editable features returned true for all of the criteria that was passed in;
        /// if the user does not have both sides in his session, this function still returns true
        /// if the user does have both sides in his session, the function returns true if all the criteria against both its L/R feature sets were evaluated to true</returns>
        bool IsTrueOnBothSides(params Predicate<IFeature>[] criteria);
    }
}
