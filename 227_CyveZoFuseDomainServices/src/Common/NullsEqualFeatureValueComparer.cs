using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.DomainServices.Common
{
    /// <summary>
    /// Compares feature values so that two missing features, or two null values, count as equal,
    /// while one null against one non-null never does.
    /// </summary>
    internal class NullsEqualFeatureValueComparer : IFeatureValueComparer
    {

        /// <summary>
        /// Compare the values of two features
        /// </summary>
        /// <param name="feature1">The first feature value in the comparison</param>
        /// <param name="feature2">The second feature value in the comparison</param>
        /// <returns>True if the values are the same</returns>
        public bool AreFeatureValuesEqual(IFeature feature1, IFeature feature2)
        {
            if (feature1 == null || feature2 == null)
            {
                // Two null features are equal; a single null feature is never equal to a present
                // one.
                return (feature1 == null && feature2 == null);
            }
            return this.AreValuesEqual(feature1.Value, feature2.Value);
        }

        /// <summary>
        /// Compare the value of the two objects.
        /// </summary>
        /// <param name="value1">Value to compare for equality</param>
        /// <param name="value2">Value to compare for equality</param>
        /// <returns>True if the values are equal, False otherwise</returns>
        public bool AreValuesEqual(object value1, object value2)
        {
            if (IsEitherValueNull(value1, value2))
            {
                return AreBothValuesNull(value1, value2);
            }
            // Type check runs before the collection check, so a string and a list of chars are
            // unequal even though both are IEnumerable.
            if (AreValuesDifferentTypes(value1, value2))
            {
                return false;
            }
            // Strings are IEnumerable too, so two strings go through the collection path;
            // comparing their chars in order gives the same result as comparing the strings.
            if (AreValuesBothCollections(value1, value2))
            {
                return AreCollectionValuesIdentical(value1, value2);
            }
            return AreBasicValuesIdentical(value1, value2);
        }

        /// <summary>
        /// Internal recursive use for processing IEnumerables.
        /// </summary>
        /// <typeparam name="T">Collection type</typeparam>
        /// <param name="featureValue1">Collection to compare</param>
        /// <param name="featureValue2">Collection to compare</param>
        /// <returns>Whether the two collections are equal</returns>
        public bool AreValuesEqual<T>(IEnumerable<T> featureValue1, IEnumerable<T> featureValue2)
        {
            // Compares the ToString of each item in order, so {"1","23"} and {"12","3"} are
            // unequal. A null collection reads as empty.
            var items1 = (featureValue1 ?? Enumerable.Empty<T>()).Select(item => item.ToString());
            var items2 = (featureValue2 ?? Enumerable.Empty<T>()).Select(item => item.ToString());
            return items1.SequenceEqual(items2);
        }

        private static bool AreBothValuesNull(object value1, object value2)
        {
            return value1 == null && value2 == null;
        }

        private static bool IsEitherValueNull(object value1, object value2)
        {
            return (value1 == null || value2 == null);
        }

        /// <summary>
        /// Types are compared by short name only, and any two integer types count as the same type,
        /// so an int 5 and a long 5 go on to compare by text.
        /// </summary>
        private static bool AreValuesDifferentTypes(object value1, object value2)
        {
            return !IsEitherValueNull(value1, value2) &&
                value1.GetType().Name != value2.GetType().Name &&
                !AreBothValuesInts(value1, value2);
        }

        private static bool AreBothValuesInts(object value1, object value2)
        {
            return IsInt(value1) && IsInt(value2);
        }

        private static bool IsInt(object value)
        {
            // Only integral types are grouped here; float, double and decimal still need the same
            // type name.
            return value is short || value is ushort || value is int || value is uint || value is long || value is ulong;
        }

        private static bool AreValuesBothCollections(object value1, object value2)
        {
            return (value1 is IEnumerable && value2 is IEnumerable);
        }

        private bool AreCollectionValuesIdentical(object value1, object value2)
        {
            var item1 = value1 as IEnumerable;
            var item2 = value2 as IEnumerable;
            return item1 != null && item2 != null &&
                this.AreValuesEqual(item1.Cast<object>(), item2.Cast<object>());
        }

        private static bool AreBasicValuesIdentical(object value1, object value2)
        {
            // Basic values are compared by their text form, so 5 as int and 5 as long both give
            // "5" and count as equal.
            return !IsEitherValueNull(value1, value2) && value1.ToString() == value2.ToString();
        }
    }
}
