using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Evaluates the provided <see cref="CombinedFeature"/> objects and determines whether or not they can provide
    /// surround sound. 
    /// </summary>
    public class SurroundSoundEvaluator
    {
        #region Fields

        /// <summary>
        /// Validator used to reject null arguments to the constructor and Evaluate.
        /// </summary>
        ArgumentValidator _Validator = new ArgumentValidator();

        private readonly HashSet<string> _FeatureIds;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SurroundSoundEvaluator"/> class.
        /// </summary>
        public SurroundSoundEvaluator() : this(new List<string>() { "DFS", "NoiseTracker" })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SurroundSoundEvaluator"/> class.
        /// </summary>
        /// <param name="featureIds">The feature IDs that must be supported in order to mark
        /// the provided <see cref="CombinedFeature"/> objects as supporting the suround sound.</param>
        public SurroundSoundEvaluator(IList<string> featureIds)
        {
            _Validator.VerifyNonNull(featureIds);
            // The set drops duplicate IDs, so ["DFS","DFS"] needs only one matching feature.
            _FeatureIds = new HashSet<string>(featureIds);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether or not surround sound is supported by the <see cref="CombinedFeature"/> objects that were
        /// supplied via <see cref="Evaluate"/>.
        /// </summary>
        public bool IsSurroundSoundSupported { get; private set; }

        /// <summary>
        /// Gets the feature IDs that will be searched through in order to see if the <see cref="CombinedFeature"/>
        /// objects that were supplied via <see cref="Evaluate"/> support surround sound.
        /// </summary>
        public IList<string> FeatureIds
        {
            // Returns a copy, so callers cannot change the IDs that are required.
            get { return new List<string>(_FeatureIds); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Evaluates the surround sound support status of the provided <see cref="CombinedFeature"/> objects, using
        /// the feature IDs from the constructor. After calling this method, <see cref="IsSurroundSoundSupported"/> will
        /// indicate whether or not surround sound is supported by all of the supplied <see cref="CombinedFeature"/> objects.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="pairs"/> is <c>null</c>.</exception>
        /// <param name="pairs">The list of <see cref="CombinedFeature"/> objects to evaluate.
        /// This list naturally should come from the two current product/devices that are used in
        /// the fitting.</param>
        public void Evaluate(IList<CombinedFeature> pairs)
        {
            _Validator.VerifyNonNull(pairs);

            // Null entries and features not in the required set are ignored.
            List<CombinedFeature> temp = pairs.Where(cf => cf != null && _FeatureIds.Contains(cf.ID)).ToList();
            // Counts matches, not distinct IDs: two entries both with ID "DFS" and none for
            // "NoiseTracker" give 2 >= 2 and pass this step. An empty ID set passes with any
            // input.
            bool surroundSoundSupported = temp.Count >= _FeatureIds.Count;
            // Every matching feature must support surround; one failing feature makes the result
            // false.
            temp.ForEach(fea => surroundSoundSupported &= SupportsSurround(fea));

            // The result is kept until the next Evaluate; before the first call it is false.
            IsSurroundSoundSupported = surroundSoundSupported;
        }

        private static bool SupportsSurround(CombinedFeature feature)
        {
            return feature != null && SupportsSurround(feature.LeftFeature, feature.RightFeature);
        }

        private static bool SupportsSurround(IFeature first, IFeature second)
        {
            // A feature with neither side present cannot support surround.
            if (first == null && second == null)
            {
                return false;
            }
            if (first == null)
            {
                return second.SupportsSurround;
            }

            if (second == null)
            {
                return first.SupportsSurround;
            }

            // One supporting side is enough for the pair.
            return first.SupportsSurround || second.SupportsSurround;
        }

        #endregion
    }
}
