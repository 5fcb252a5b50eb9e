using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Answers whether a feature matches a condition on the given sides, across all programs.
    /// </summary>
    public interface IProductFeatureService
    {
        /// <summary>
        /// Determines if any of the given criteria exist on any side of the given sides
        /// </summary>
        /// <param name="side">What session to look at</param>
        /// <param name="criteria">List of features to check for on either side</param>
        /// <returns>True/False based on the existence of any of the given criteria in the sides provided</returns>
        bool IsTrueForAny(EarSide side, params Predicate<IFeature>[] criteria);

        /// <summary>
        /// Scrolls all instrument programs on the given sides to see if the given feature id is set to the custom feature value passed in.
        /// </summary>
        /// <param name="sides">Which side to check the feature on</param>
        /// <returns>Returns true if the visible feature is set to the custom feature value passed in on any instrument program/side passed in</returns>
        bool IsFeatureSetToValueOnAny<T>(string featureId, T value, params EarSide[] sides);
    }
}
