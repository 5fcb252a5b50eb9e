using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace CyveZo.Fuse.DomainServices.FeatureServicesImpl {
    /// <summary>
    /// Implementation of IProductFeatureService, an application scoped feature service allowing
    /// a client to work with product level features.
    /// </summary>
    public class ProductFeatureService : IProductFeatureService {
        private readonly ArgumentValidator _Validator;
        private readonly SessionValidator _SessionValidator;
        private readonly ISession _Session;
        private readonly IFeatureValueComparer _Comparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductFeatureService"/> class
        /// </summary>
        /// <param name="session">The session </param>
        /// <param name="comparer">(optional) A <see cref="IFeatureValueComparer"/> used to compare feature values with supplied values</param>
        public ProductFeatureService(ISession session, IFeatureValueComparer comparer = null) {
            _Validator = new ArgumentValidator();
            _Validator.VerifyNonNull(session);

            _Session = session;
            // Without a comparer, values are compared with NullsEqualFeatureValueComparer, under
            // which a null feature value can match a null argument.
            _Comparer = comparer ?? new NullsEqualFeatureValueComparer();

            _SessionValidator = new SessionValidator(_Session);
            _Session.PropertyChanged += HandleSessionPropertyChanged;
        }

        /// <summary>
        /// Determines if any of the underlying features on the supplied <see cref="EarSide"/>'s has been set to a value
        /// </summary>
        /// <typeparam name="T">The expected type of the feature's value property</typeparam>
        /// <param name="featureId">The feature id to query</param>
        /// <param name="value">The value to check for</param>
        /// <param name="sides">The <see cref="EarSide"/> to check the features on</param>
        /// <returns>Whether or not the feature is set to the supplied value on any of the supplied <see cref="EarSide"/>'s</returns>
        public bool IsFeatureSetToValueOnAny<T>(string featureId, T value, params EarSide[] sides) {
            var isOnAnyside = false;
            // A null or empty sides array yields false.
            foreach(var side in sides ?? new EarSide[0]) {
                // The OR is not short-circuited, so every side is searched even after a match is
                // found.
                isOnAnyside |= IsFeatureSetToValueOnAnyOnSide(featureId, value, side);
            }

            return isOnAnyside;
        }

        /// <summary>
        /// Determines whether or not all <paramref name="criteria"/> are satisfied for any of the <see cref="Environment"/> on the given <paramref name='side'/>
        /// </summary>
        /// <param name="side">The <see cref="EarSide"/> to check for</param>
        /// <param name="criteria">The set of criteria to be met.
        /// It is important to note that the criteria are in fact applied as a collective 'and' condition.
        /// Given the criteria a=true and b = true and c = false ==> false (a and b and c = false)
        /// </param>
        /// <returns>Whether or not all supplied <paramref name="criteria"/> are true for the given <paramref name="side"/></returns>
        public bool IsTrueForAny(EarSide side, params System.Predicate<IFeature>[] criteria) {
            // When the active product or its environments are not valid on this side the answer is
            // false, whatever the criteria.
            if(!_SessionValidator.IsProductEnvironmentValid(side)) { return false; }

            var isTrue = false;
            foreach(var environment in _Session.GetActiveProduct(side).Environments.Values) {
                // Each environment is tested separately; every criterion must hold within that one
                // environment, not spread over several.
                isTrue |= AreAllCriteriaTrueForProduct(criteria, environment);
            }
            return isTrue;
        }

        private bool IsFeatureSetToValueOnAnyOnSide<T>(string featureId, T value, EarSide side) {
            return SafeFindProductFeatures(side, featureId)
                .Any(fea => _Comparer.AreValuesEqual(fea.Value, value));
        }

        ///<inheritdoc/>
        public event Action<EarSide> AllDirty;

        ///<inheritdoc/>
        public event Action<EarSide, string> FeatureDirty {
            // The accessors discard handlers, so FeatureDirty subscribers are never called; only
            // AllDirty is raised by this service.
            add { }
            remove { }
        }

        /// <summary>
        /// This implementation does nothing
        /// </summary>
        /// <param name="featureIds">The ids of the features to subscribe to.
        /// This will scope what features the underlying service will raise <see cref="IFeatureDirty.FeatureDirty"/> events for.
        /// If 'null' is supplied, no 
        /// events will ever be raised.
        /// </param>
        public void SubscribeToFeatures(params string[] featureIds) {
        }

        private static bool AreAllCriteriaTrueForProduct(System.Predicate<IFeature>[] criteria, Environment environment) {
            // A missing environment or feature map counts as not satisfying the criteria.
            if(environment == null || environment.Features == null) { return false; }

            var isTrue = true;
            // Each criterion needs at least one feature in the environment to satisfy it; with an
            // empty criteria array the result is true for any environment with features.
            foreach(var myCriterion in criteria) {
                isTrue &= environment.Features
                    .Values.Any(fea => myCriterion(fea as IFeature) == true);
            }
            return isTrue;
        }

        private IEnumerable<IFeature> SafeFindProductFeatures(EarSide side, string featureId) {
            // An invalid product yields an empty sequence instead of throwing, so queries on an
            // unfitted ear return false.
            if(_SessionValidator.IsProductEnvironmentValid(side)) {
                var activeProduct = _Session.GetActiveProduct(side);
                foreach(var env in activeProduct.Environments.Values) {
                    if(env != null && env.ContainsFeatureWithId(featureId)) {
                        yield return env.Features[featureId] as IFeature;
                    }
                }
            }
        }

        private void RaiseAllChanged(EarSide side) {
            var eve = AllDirty;
            if(eve != null) {
                eve(side);
            }
        }

        /// <summary>
        /// Only an active product change on one ear raises AllDirty, and only for that ear; other
        /// session property changes are ignored.
        /// </summary>
        private void HandleSessionPropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch(e.PropertyName) {
                case "ActiveProductLeft":
                    RaiseAllChanged(EarSide.LEFT_EAR);
                    break;
                case "ActiveProductRight":
                    RaiseAllChanged(EarSide.RIGHT_EAR);
                    break;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Detaches from the change events of the session.
        /// </summary>
        public void Dispose() {
            // The constructor subscribed to the session, so without this the session keeps this
            // service alive and calls it after use.
            _Session.PropertyChanged -= HandleSessionPropertyChanged;
        }
        #endregion
    }
}
