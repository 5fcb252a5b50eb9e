using System;
using System.Collections.ObjectModel;
using CyveZo.XPlatform.BleIdentifier.Helpers;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Provides info about algo indication.
    /// </summary>
    public static class AlgorithmPlatformHelper
    {
        /// <summary>
        /// A lookup from the <see cref="AlgoPackage"/> enum to their abbreviation as <see cref="string"/>.
        /// </summary>
        [Obsolete("Replaced by AlgoPackagesLookUp", true)]
        public static ReadOnlyDictionary<AlgoPackage, string> AlgoPacakgesLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;

        /// <summary>
        /// A lookup from the <see cref="AlgoPackage"/> enum to their display name as <see cref="string"/>.
        /// </summary>
        [Obsolete("Replaced by AlgoPackagesDisplayLookUp", true)]
        public static ReadOnlyDictionary<AlgoPackage, string> AlgoPacakgesDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        /// <summary>
        /// A lookup from the <see cref="AlgoPackage"/> enum to their abbreviation as <see cref="string"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="ReadOnlyDictionary{TKey,TValue}"/> is used in order to prevent modification.
        /// </remarks>
        public static ReadOnlyDictionary<AlgoPackage, string> AlgoPackagesLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;

        /// <summary>
        /// A lookup from the <see cref="AlgoPackage"/> enum to their display name as <see cref="string"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="ReadOnlyDictionary{TKey,TValue}"/> is used in order to prevent modification.
        /// </remarks>
        public static ReadOnlyDictionary<AlgoPackage, string> AlgoPackagesDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        /// <summary>
        /// Converts: <see cref="AlgoPackage"/> to a <see cref="string" /> abbreviation.
        /// </summary>
        /// <param name="algoPackage">The <see cref="AlgoPackage"/> enum to convert.</param>
        /// <returns>The <see cref="AlgoPackage"/> abbreviation as a <see cref="string" />.</returns>
        public static string AlgoPackageEnumToAbbreviation(this AlgoPackage algoPackage)
        {
            // Delegates to the shared handler for this enum, so the abbreviation comes from the
            // same table that AlgoPackagesLookUp exposes.
            return _BlePropertyHandler.EnumToAbbreviation(algoPackage);
        }

        /// <summary>
        /// Converts:  <see cref="AlgoPackage"/> abbreviation.  to a <see cref="AlgoPackage"/> object.
        /// </summary>
        /// <param name="abbreviation">The  <see cref="AlgoPackage"/> abbreviation to convert.</param>
        /// <returns>The <paramref name="abbreviation"/> as a <see cref="AlgoPackage"/> object.</returns>
        public static AlgoPackage AlgoPackageAbbreviationToEnum(this string abbreviation)
        {
            // Reverse of AlgoPackageEnumToAbbreviation; the device-name parser relies on it to
            // turn the first or second dotted segment into an AlgoPackage.
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }

        /// <summary>
        /// One handler per enum type; every lookup and conversion in this class reads from it, so
        /// the obsolete and current lookups return the same table.
        /// </summary>
        private static readonly BlePropertyHandler<AlgoPackage> _BlePropertyHandler = new BlePropertyHandler<AlgoPackage>();
    }
}
