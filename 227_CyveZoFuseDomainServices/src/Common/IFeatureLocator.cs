using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.DomainServices.Common
{
    /// <summary>
    /// Defines the functions of a helper class which brings back DomainFeature.Interfaces.IFeature database objects (not DomainServices.FeatureService.FeatureImpl<T>) from the database
    /// A.K.A. retrieval classes.
    /// </summary>
    public interface IFeatureLocator
    {
        /// <summary>
        /// Analyzes a predicated (LINQ) where condition against parameters from a feature's less vital requirements in the program's persistence state
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR or EarSide.RIGHT_EAR, respectively</param>
        /// <param name="criteria">(optional) an explicitly typed LINQ IFeature predicate</param>
        /// <returns>an enumerable list of filtered IFeature's for inspection</returns>
        IEnumerable<IFeature> FindFeatures(EarSide side, Func<IFeature, bool> criteria = null);
        /// <summary>
        /// Analyzes a feature value records for current instrument program in a device to find one (not necesssarily
        /// by its value), and returns it from the feature repository defined in the plugin implementation
        /// </summary>
        /// <param name="featureId">the feature value's domain `Id`, taken from `DomainName`</param>
        /// <param name="side">which ear device (enum EarSide)</param>
        /// <param name="programIndex">optional; appropriate "if null" responses occur in the internal functions when this value is out-of-range (e.g., index A.K.A. user program #); default is GetCurrentProgramNumber</param>
        /// <returns>the feature record in question</returns>
        /// <remarks>The result should be verified to not be enabled set (for example, the case for FC programs 6, 7, and 8)</remarks>
        IFeature FindFeature(string featureId, EarSide side, int? programIndex = null);
        /// <summary>
        /// Finds duplicates of features in the feature library, which have the same name, but whose subsequent "_#" value is different than the entry passed in (domainId)
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="side">which ear device (enum EarSide)</param>
        /// <returns>Found Features</returns>
        IEnumerable<IFeature> FindDuplicates(string featureId, EarSide side);
    }
}
