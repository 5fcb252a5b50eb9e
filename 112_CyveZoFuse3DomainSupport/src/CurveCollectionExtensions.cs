/*
 * Builds a copy of a curve collection reshaped to match another one. It keeps one cloned curve for
 * each input level in the target that the source also has, and gives that clone any target
 * frequencies it lacks, filled with a default value.
 */
using CyveZo.XPlatform.Curves;
using System.Linq;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Curve collection extensions.
    /// </summary>
    public static class CurveCollectionExtensions
    {
        /// <summary>
        /// Extends the collection to match collection to match.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="collectionToMatch">The collection to match.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static CurveCollection ExtendToMatchCollection(this CurveCollection collection, CurveCollection collectionToMatch, double defaultValue = 0)
        {
            // If either side is null, the source reference is returned unchanged, and that
            // reference may itself be null.
            if (collection == null || collectionToMatch == null)
            {
                return collection;
            }

            var matchingCollection = new CurveCollection();

            foreach (var newCurve in collectionToMatch)
            {
                var inputLevel = newCurve.SoundInputLevel;

                // The first source curve with the same input level is used. A target level with no
                // source curve, or whose match is not a DomainCurve, is left out of the result.
                if (collection.FirstOrDefault(c => c.SoundInputLevel == inputLevel) is DomainCurve currentCurve)
                {
                    var newCurrentCurve = currentCurve.Clone() as DomainCurve;

                    foreach (var newPoint in newCurve.CurvePoints)
                    {
                        var frequency = newPoint.Frequency;

                        // Frequencies are compared by exact equality. Example: source points at
                        // 500 and 1000 and target points at 1000 and 2000 give 500, 1000, then
                        // 2000 appended with defaultValue.
                        if (newCurrentCurve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency) is not DomainPoint point)
                        {
                            newCurrentCurve.CurvePoints.Add(new DomainPoint(frequency, defaultValue));
                        }
                    }

                    matchingCollection.Add(newCurrentCurve);
                }
            }

            return matchingCollection;
        }
    }
}
