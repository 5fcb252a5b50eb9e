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

namespace CyveZo.Fuse.DomainServices.FeatureServicesImpl {
    /// <summary>
    /// Implementation of IProgramLevelFeatureService operating on program level features.
    /// </summary>
    public class ProgramLevelFeatureService : IProgramLevelFeatureService, ISetFeatures {
        private readonly SessionValidator _SessionValidator;
        private readonly ISession _Session;
        private readonly IFeatureValueComparer _Comparer;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();


        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramLevelFeatureService"/>.
        /// </summary>
        /// <param name="session">The session containing the features.</param>
        /// <param name="comparer">Used when wanting to compare values.</param>
        public ProgramLevelFeatureService(ISession session, IFeatureValueComparer comparer = null) {
            _Validator.VerifyNonNull(session);

            _Session = session;
            _Comparer = comparer ?? new NullsEqualFeatureValueComparer();

            _SessionValidator = new SessionValidator(_Session);
            _Session.PropertyChanged += HandleSessionPropertyChanged;
        }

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

        #region ISetFeatures implementation
        /// <summary>
        /// Sets the program level feauture equal to one of the feature values of the same feature for all programs on side.
        /// Always returns true.
        /// </summary>
        public bool SetFeatureToOneOfItsValues(string featureId, EarSide side, string featureValueId, int? programIndex = null) {
            // Features that lack the requested value id are skipped, so the method returns true
            // even when nothing was set.
            var myFeatures = SafeFindFeatures(side, featureId).Where(f => f != null && f.Values.ContainsKey(featureValueId));
            foreach(var feature in myFeatures) {
                feature.Value = feature.Values[featureValueId];
            }
            return true;
        }

        /// <summary>
        /// Sets featurevalue to value related to a program feature. Needed values might occur in several environments, hence setting in all
        /// </summary>
        public void SetFeatureValue<T>(string featureId, EarSide side, T value, int? programIndex = null) {
            // programIndex is not used; the value is written to the feature in every program of
            // the active product on that side.
            ApplyToAllFeatures(side, featureId, feature => feature.Value = value);
        }

        /// <summary>
        /// Sets the visibility of a program feature. The feature might occur in several environments, hence setting in all
        /// </summary>
        public void SetFeatureIsVisible(string featureId, EarSide side, bool isVisible, int? programIndex = null) {
            ApplyToAllFeatures(side, featureId, feature => feature.IsVisible = isVisible);
        }

        /// <summary>
        /// Sets whether a program feature is enabled. The feature might occur in several environments, hence setting in all
        /// </summary>
        public void SetFeatureIsEnabled(string featureId, EarSide side, bool isEnabled, int? programIndex = null) {
            ApplyToAllFeatures(side, featureId, feature => feature.Enabled = isEnabled);
        }
        #endregion

        #region IProgramLevelFeatureService implementation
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
            foreach(var side in sides ?? new EarSide[0]) {
                isOnAnyside |= IsFeatureSetToValueOnAnyOnSide(featureId, value, side);
            }

            return isOnAnyside;
        }

        /// <summary>
        /// Determines whether or not all <paramref name="criteria"/> are satisfied on any Program feature of the given <paramref name='side'/>
        /// </summary>
        /// <param name="side">The <see cref="EarSide"/> to check for</param>
        /// <param name="criteria">The set of criteria to be met.
        /// It is important to note that the criteria are in fact applied as a collective 'and' condition.
        /// Given the criteria a=true and b = true and c = false ==> false (a and b and c = false)
        /// </param>
        /// <returns>Whether or not all supplied <paramref name="criteria"/> are true for the given <paramref name="side"/></returns>
        public bool IsTrueForAny(EarSide side, params System.Predicate<IFeature>[] criteria) {
            // If any program on the side is invalid the result is false, without checking the
            // other programs.
            if(!_SessionValidator.IsAllProgramsValid(side)) { return false; }

            var isTrue = false;
            foreach(var myProgram in _Session.GetActiveProduct(side).AllPrograms) {
                isTrue |= AreAllCriteriaTrueForProgram(criteria, myProgram);
            }
            return isTrue;
        }

        /// <summary>
        /// Determines whether or not all <paramref name="criteria"/> are satisfied for the same program on both sides, 
        /// meaning fx that the feature would yield true when treated as a global feature.
        /// </summary>
        /// <param name="criteria">The set of criteria to be met.
        /// It is important to note that the criteria are in fact applied as a collective 'and' condition.
        /// Given the criteria a=true and b = true and c = false ==> false (a and b and c = false)
        /// </param>
        /// <returns>Whether or not all supplied <paramref name="criteria"/> are true for a program on both sides</returns>
        public bool IsTrueOnBothSides(params System.Predicate<IFeature>[] criteria) {
            // Both ears must have valid programs; a single fitted ear always yields false.
            if(!_SessionValidator.IsAllProgramsValid(EarSide.RIGHT_EAR) || !_SessionValidator.IsAllProgramsValid(EarSide.LEFT_EAR)) { return false; }

            var isTrue = false;
            const EarSide firstEarSide = EarSide.RIGHT_EAR;  // arbitrary choice
            const EarSide secondEarSide = EarSide.LEFT_EAR;  // arbitrary choice
            var firstProduct = _Session.GetActiveProduct(firstEarSide);  // Right
            var secondProduct = _Session.GetActiveProduct(secondEarSide);  // Left
            for(var firstProgramNo = 0; firstProgramNo < firstProduct.AllPrograms.Count; firstProgramNo++) {// Check for true on either product
                Program firstProgram = firstProduct.AllPrograms[firstProgramNo];
                // Programs are paired by position: program n on the right is compared only with
                // program n on the left. For 4 right and 3 left programs, right program 3 has no
                // counterpart and is skipped.
                if(firstProgramNo >= secondProduct.AllPrograms.Count() || !AreAllCriteriaTrueForProgram(criteria, firstProgram)) { continue; }  // not counterpart or not true for this program on 1st ear side
                Program secondProgram = secondProduct.AllPrograms[firstProgramNo];
                if(!AreAllCriteriaTrueForProgram(criteria, secondProgram)) { continue; }  // not true for 2nd program

                // One program index meeting all criteria on both ears is enough; the rest are not
                // checked.
                isTrue = true;  // a match for both sides is found; feature is considered global
                break;  // no reason to continue
            }

            return isTrue;
        }
        #endregion

        private bool IsFeatureSetToValueOnAnyOnSide<T>(string featureId, T value, EarSide side) {
            return SafeFindFeatures(side, featureId).Any(fea => _Comparer.AreValuesEqual(fea.Value, value));
        }

        /// <summary>
        /// Executes code, code is typically used to set a value of a feature, but could be used to set relevancy or enabled.
        /// </summary>
        private void ApplyToAllFeatures(EarSide side, string featureId, Action<IFeature> featureAction) {
            // Checked before the search so a null action fails even when no feature matches.
            if(featureAction == null) {
                throw new ArgumentNullException("featureAction");
            }

            // Null entries come from features whose stored object is not an IFeature, since the
            // lookup casts with as.
            var myFeatures = SafeFindFeatures(side, featureId).Where(f => f != null);
            foreach(var feature in myFeatures) {
                featureAction(feature);
            }
        }

        /// <inheritdoc/>
        public event Action<EarSide> AllDirty;

        /// <inheritdoc/>
        public event Action<EarSide, string> FeatureDirty {
            add { }
            remove { }
        }

        /// <inheritdoc/>
        public void SubscribeToFeatures(params string[] featureIds) { }

        private static bool AreAllCriteriaTrueForProgram(System.Predicate<IFeature>[] criteria, Program program) {
            if(program == null || program.Environment == null || program.Environment.Features == null) { return false; }

            var isTrue = true;
            foreach(var myCriterion in criteria) {
                // Each criterion needs only one matching feature within the program's environment;
                // criteria may be met by different features.
                isTrue &= program.Environment.Features.Values.Any(fea => myCriterion(fea as IFeature) == true);
            }
            return isTrue;
        }

        private IEnumerable<IFeature> SafeFindFeatures(EarSide side, string featureId) {
            if(_SessionValidator.IsAllProgramsValid(side)) {
                var activeProduct = _Session.GetActiveProduct(side);
                foreach(var myProgram in activeProduct.AllPrograms) {
                    // Only programs whose environment has the id contribute, so programs without
                    // the feature are left unchanged by the setters.
                    if(myProgram != null && myProgram.Environment.ContainsFeatureWithId(featureId)) {
                        yield return myProgram.Environment.Features[featureId] as IFeature;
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

        #region IDisposable Members
        /// <summary>
        /// Detaches from the change events of the session.
        /// </summary>
        public void Dispose() {
            // Removes the handler added in the constructor; calling it again has no further
            // effect.
            _Session.PropertyChanged -= HandleSessionPropertyChanged;
        }
        #endregion
    }
}
