/*
 * Defines a correction point pairing a frequency with a value, compared by content, and a contract
 * for reading the current points, saving a set, and getting defaults.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    public class DSLv5Correction
    {
        public DSLv5Correction(int frequency, int value)
        {
            Frequency = frequency;
            Value = value;
        }

        public int Frequency { get; set; }
        public int Value { get; set; }

        /// <summary>
        /// Points are equal only when both Frequency and Value match, so separate instances with
        /// the same pair count as duplicates.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DSLv5Correction c && Frequency == c.Frequency && Value == c.Value;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal points land together in sets
            // and dictionaries.
            return HashCode.Combine(Frequency, Value);
        }
    }

    public interface IDSLv5Handler
    {
        ValueTask<IEnumerable<DSLv5Correction>> GetCorrectionPoints();

        ValueTask SaveCorrectionPoints(IEnumerable<DSLv5Correction> corrections);

        ValueTask<IEnumerable<DSLv5Correction>> GetDefaultCorrectionPoints();
    }
}
