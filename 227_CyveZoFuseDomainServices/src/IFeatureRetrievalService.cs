using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Looks up features by ID or by criteria, and raises dirty events for the features a caller
    /// subscribes to.
    /// </summary>
    public interface IFeatureRetrievalService : IFeatureDirty
    {
        /// <summary>
        /// Finds and returns a feature given the id and side.
        /// </summary>
        /// <param name="side">Which side the feature lives on</param>
        /// <param name="featureId">Unique feature id</param>
        /// <returns>The matching feature</returns>
        IFeature GetById(EarSide side, string featureId);

        /// <summary>
        /// Retrieves an enumerable of features based on the criteria
        /// </summary>
        /// <param name="side">The side the features live on</param>
        /// <param name="criteria">The criteria used to identify features</param>
        /// <returns>The enumerable of features matching the criteria</returns>
        IEnumerable<IFeature> Get(EarSide side, Func<IFeature, bool> criteria=null);
    }
}
