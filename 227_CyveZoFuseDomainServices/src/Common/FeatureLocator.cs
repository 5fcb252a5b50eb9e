using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.DomainServices.Common
{
    /// <summary>
    /// Looks up features on one ear, first among the hi-connect features and then in a program's
    /// environment.
    /// </summary>
    internal class FeatureLocator : IFeatureLocator
    {

        #region Fields


        #region Feature List


        /// <summary>
        /// These IDs are read as global program features from the active product instead of being
        /// searched for in the feature lists. Only these IDs can return duplicates.
        /// </summary>
        private readonly string[] _FauxHiLevelFeatures =
            new[]
            {
                "E2E.IsMSVCEnabled",
                "E2E.EVFT.Synchronized",
                "E2E.IsMSPBEnabled",
                "VolumeControl"
            };

        #endregion

        #region Predicates

        /// <summary>
        /// Stands in for a null criteria, so a null filter matches every feature.
        /// </summary>
        private readonly Func<IFeature, bool> _ReturnTrue = f => true;

        #endregion

        private readonly ISession _Session;
        private readonly ArgumentValidator _ArgumentValidator = new ArgumentValidator();
        private readonly DuplicateFilter _DuplicateFilter = new DuplicateFilter();
        private readonly SessionValidator _SessionValidator;

        #endregion


        #region Constructor

        /// <summary>
        /// FeatureLocator Constructor.
        /// </summary>
        /// <param name="session">The current session to search for features</param>
        internal FeatureLocator(ISession session, DuplicateFilter filter=null, SessionValidator sessionValidator=null)
        {
            // The session must be non-null; the validator and the lookups below depend on it.
            _ArgumentValidator.VerifyNonNull(session);
            _Session = session;
            _DuplicateFilter = filter ?? new DuplicateFilter();
            _SessionValidator = sessionValidator ?? new SessionValidator(this._Session);
        }

        #endregion


        #region Internal methods


        /// <summary>
        /// Finds and returns a feature on either ear with the given feature Id.
        /// </summary>
        /// <param name="featureId">Band Id or wcmbId</param>
        /// <param name="side">Left or right</param>
        /// <returns>IFeature</returns>
        public virtual IFeature FindFeature(string featureId, EarSide side, int? programIndex = null)
        {
            // Left and Right are the only sides searched; None and Both return an empty feature
            // rather than reaching the validator, which would throw for them.
            IFeature feature = null;
            if (side == EarSide.LEFT_EAR || side == EarSide.RIGHT_EAR)
            {
                // Hi-connect features come before program features, so when both hold the ID the
                // hi-connect one wins.
                feature = _FauxHiLevelFeatures.Contains(featureId) 
                    ? FindGlobalProgramFeature(featureId, side) 
                    : FindHiFeatures(f => f.ID == featureId, side).Concat(
                                FindProgramFeatures(f => f.ID == featureId, side, programIndex)
                            ).FirstOrDefault();
            }

            // Never returns null; callers get an EmptyFeature when nothing is found.
            return feature ?? new EmptyFeature();
        }

        /// <summary>
        /// Finds and returns an enumerable of features per specific criteria
        /// </summary>
        /// <param name="criteria">Defines what features to find</param>
        /// <param name="side">Which side to look for features</param>
        /// <returns>The enumerable collection of found features.</returns>
        public IEnumerable<IFeature> FindFeatures(EarSide side, Func<IFeature, bool> criteria=null)
        {
            // Returns an empty sequence for None and Both. The result is lazy, so the session is
            // read when it is enumerated.
            if (side == EarSide.LEFT_EAR || side == EarSide.RIGHT_EAR)
            {
                return (FindHiFeatures(criteria, side)).Concat(
                            FindProgramFeatures(criteria, side)
                        );
            }

            return Enumerable.Empty<IFeature>();
        }

        /// <summary>
        /// Finds and returns all duplicate feature of the same Id
        /// </summary>
        /// <param name="featureId">Id of the feature to look for in other programs</param>
        /// <param name="side">Side (right or left) on which to look for the features</param>
        /// <returns>A list of duplicate features</returns>
        public IEnumerable<IFeature> FindDuplicates(string featureId, EarSide side)
        {
            IList<IFeature> dupFeatures = new List<IFeature>();

            // The side is checked before the validator, because IsActiveProductValid throws for
            // None or Both.
            if (_FauxHiLevelFeatures.Contains(featureId) &&
                (side != EarSide.NO_EARS && side != EarSide.BOTH_EARS) &&
                _SessionValidator.IsActiveProductValid(side) && 
                _Session.GetActiveProduct(side).AllPrograms != null)
            {
                // Copies the program list into a list of IProgram for the filter.
                var programs = _Session.GetActiveProduct(side).AllPrograms.
                    ConvertAll<IProgram>(prog => prog);

                dupFeatures = _DuplicateFilter.GetFilteredFeatures(featureId, programs);
            }

            return dupFeatures;
        }


        #endregion


        #region Protected methods


        /// <summary>
        /// Finds and returns an enumerable collection of hiConnect features of the given side, filtered down
        /// based on the supplied expression.
        /// </summary>
        /// <param name="criteria">The criteria used to filter features by</param>
        /// <param name="side">The side the features live on</param>
        /// <returns>Enumerable collection of features matching the criteria</returns>
        protected virtual IEnumerable<IFeature> FindHiFeatures(Func<IFeature, bool> criteria, EarSide side)
        {
            // Returns empty when the session, the active product or its hi-connect features are
            // missing.
            if (_SessionValidator.IsHiFeaturesValid(side))
            {
                return _Session.GetActiveProduct(side).HIFeatures.Values.Where(criteria ?? this._ReturnTrue);
            }
            return Enumerable.Empty<IFeature>();
        }

        /// <summary>
        /// Finds and returns a specific feature that exists on the PDA in the current program.
        /// </summary>
        /// <param name="featureId">The feature ID used to locate the correct feature</param>
        /// <param name="side">THe side the feature exists on</param>
        /// <returns>Fe2 or iPC features from the currently selected program</returns>
        protected virtual IFeature FindGlobalProgramFeature(string featureId, EarSide side)
        {
            // Both a missing active product and a null result from the product become an
            // EmptyFeature.
            return (_SessionValidator.IsActiveProductValid(side) ?
                _Session.GetActiveProduct(side).GetGlobalProgramFeature(featureId) : new EmptyFeature()) ?? new EmptyFeature();
        }

        /// <summary>
        /// Finds and returns an enumerable collection of features of the given filtered
        /// by the criteria passed in.
        /// </summary>
        /// <param name="criteria">Expression to filter features by</param>
        /// <param name="side">The side the features belong to</param>
        /// <returns>An enumerable colleciton of all features matching the criteria</returns>
        protected virtual IEnumerable<IFeature> FindProgramFeatures(Func<IFeature, bool> criteria, EarSide side, int? programIndex = null)
        {
            // A null programIndex is passed as is to GetProgram on the active product.
            if (_SessionValidator.IsFeaturesValid(side, programIndex))
            {
                return _Session.GetActiveProduct(side).GetProgram(programIndex).Environment.Features.Values.Where(criteria ?? _ReturnTrue);
            }
            return Enumerable.Empty<IFeature>();
        }

        #endregion

    }
}
