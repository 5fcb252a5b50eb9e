using System.Collections.Generic;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;

namespace CyveZo.Fuse.DomainServices.FeatureServicesImpl {
    /// <summary>
    /// A <see cref="IFeatureRetrievalService"/>, which can retrieve features on a <see cref="EarSide"/> in a <see cref="ISession"/>
    /// </summary>
    internal class FeatureRetrievalService: FeatureServiceBase, IFeatureRetrievalService {
        private readonly IFeatureLocator _Locator;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureRetrievalService"/> class
        /// </summary>
        /// <param name="locator">A <see cref="IFeatureLocator"/> used to find features in the session</param>
        /// <param name="session">The associated <see cref="ISession"/>instance</param>
        internal FeatureRetrievalService(IFeatureLocator locator, ISession session): base(session, locator) {
            // The base constructor has already run with this locator by the time this check
            // executes, so a null locator there was replaced by a default FeatureLocator.
            _Validator.VerifyNonNull(locator);
            _Locator = locator;
        }

        /// <summary>
        /// Returns the <see cref="IFeature"/> with the supplied id in the context of a <see cref="EarSide"/> and a <see cref="Product"/>
        /// </summary>
        /// <param name="side">The <see cref="EarSide"/> the feature exist on</param>
        /// <param name="featureId">The features id</param>
        /// <returns>The feature with the supplied id, or an <see cref="EmptyFeature"/> if the supplied featureId or attribute(s) cannot be found.</returns>
        public IFeature GetById(EarSide side, string featureId) {
            // Only a single ear is accepted here, because a feature instance belongs to one
            // instrument; a combined side value is rejected before the lookup.
            _Validator.VerifySingleEarSide(side);
            _Validator.VerifyNonNull(featureId);

            // FindFeature may return null when the id is not present on that side; callers always
            // get a non-null feature because null is swapped for an EmptyFeature below.
            var feature = _Locator.FindFeature(featureId, side);
            if(feature == null) {
                feature = new EmptyFeature();
            }

            return feature;
        }

        /// <summary>
        /// Returns all <see cref="IFeature"/> instances on a <see cref="EarSide"/> that satisfies the optional <paramref name="criteria"/>
        /// </summary>
        /// <param name="side">The <see cref="EarSide"/> to find the features on</param>
        /// <param name="criteria">The optional predicate, that must be true for a feature to be found. 
        /// Supply 'null' to find all features</param>
        /// <returns>The found features</returns>
        public IEnumerable<IFeature> Get(EarSide side, System.Func<IFeature, bool> criteria = null) {
            // The criteria are handed to the locator unchanged, so null means every feature on the
            // side is returned.
            _Validator.VerifySingleEarSide(side);
            return _Locator.FindFeatures(side, criteria);
        }
    }
}
