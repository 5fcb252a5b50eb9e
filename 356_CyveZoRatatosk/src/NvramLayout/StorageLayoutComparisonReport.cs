/*
 * Holds the differences found between two storage layouts; they count as equivalent exactly when
 * the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The result of comparing two storage layouts.
    /// </summary>
    public class StorageLayoutComparisonReport
    {
        public IReadOnlyCollection<string> Differences { get; }

        public bool AreEquivalent
        {
            get { return !Differences.Any(); }
        }

        internal StorageLayoutComparisonReport(IReadOnlyCollection<string> differences)
        {
            // A null list becomes an empty array, so AreEquivalent never sees null.
            Differences = differences ?? Array.Empty<string>();
        }
    }
}
