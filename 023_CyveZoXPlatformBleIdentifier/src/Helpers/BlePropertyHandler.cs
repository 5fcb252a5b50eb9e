using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier.Helpers
{
    /// <summary>
    /// Each closed type T gets its own static lookups, built once on first access to either
    /// property. Every member of T must carry BlePropertyInformationAttribute, or that first access
    /// throws.
    /// </summary>
    internal class BlePropertyHandler<T> where T : Enum
    {
        /// <summary>
        /// The parse enum information lock.
        /// </summary>
        private static readonly object _ParseEnumInformationLock = new object();

        /// <summary>
        /// The enum to abbreviation look up.
        /// </summary>
        private static ReadOnlyDictionary<T, string> _enumToAbbreviationLookUp;

        /// <summary>
        /// The _enum to abbreviation look up lazy.
        /// </summary>
        private static readonly Lazy<ReadOnlyDictionary<T, string>> _EnumToAbbreviationLookUpLazy = new Lazy<ReadOnlyDictionary<T, string>>(() =>
        {
            // Both factories call the same parser, which fills both dictionaries at once.
            // Whichever factory runs second finds them already built.
            ParseEnumInformation();
            return _enumToAbbreviationLookUp;
        });

        /// <summary>
        /// The enum to display name look up.
        /// </summary>
        private static ReadOnlyDictionary<T, string> _enumToDisplayNameLookUp;

        /// <summary>
        /// The _enum to display name look up lazy.
        /// </summary>
        private static readonly Lazy<ReadOnlyDictionary<T, string>> _EnumToDisplayNameLookUpLazy = new Lazy<ReadOnlyDictionary<T, string>>(() =>
        {
            ParseEnumInformation();
            return _enumToDisplayNameLookUp;
        });

        /// <summary>
        /// Gets the enum to abbreviation look up.
        /// </summary>
        public ReadOnlyDictionary<T, string> EnumToAbbreviationLookUp => _EnumToAbbreviationLookUpLazy.Value;

        /// <summary>
        /// Gets the enum to display name look up.
        /// </summary>
        public ReadOnlyDictionary<T, string> EnumToDisplayNameLookUp => _EnumToDisplayNameLookUpLazy.Value;

        /// <summary>
        /// Converts the enum to abbreviation.
        /// </summary>
        /// <param name="enumValue">Enum value.</param>
        public string EnumToAbbreviation(T enumValue)
        {
            if (!EnumToAbbreviationLookUp.TryGetValue(enumValue, out var result))
            {
                // Reached for a value with no named member, such as a byte cast that matches no
                // member.
                return null;
            }

            return result;
        }

        /// <summary>
        /// Converts an abbreviation to its corresponding enum.
        /// </summary>
        /// <param name="abbreviation">Abbreviation value</param>
        /// <exception cref="InvalidOperationException">Thrown if abbreviation does not exist in the Enum.</exception>
        public T AbbreviationToEnum(string abbreviation)
        {
            // The string comparison is ordinal and case-sensitive, and the whole dictionary is
            // scanned. If two members share an abbreviation, SingleOrDefault throws
            // InvalidOperationException.
            var result = EnumToAbbreviationLookUp.SingleOrDefault(x => x.Value == abbreviation);

            // When nothing matches, the result is the pair (default(T), null), and that pair is
            // what this test detects.
            if (result.Equals(default(KeyValuePair<T, string>)))
            {
                throw new InvalidOperationException($"The abbreviation: {abbreviation} was not found in enum: {typeof(T).Name}");
            }

            return result.Key;
        }

        /// <summary>
        /// Parses the enum information and populates the lookup dictionaries.
        /// </summary>
        private static void ParseEnumInformation()
        {
            // The check is repeated inside the lock. Callers arriving after the build skip the
            // lock, and a caller that waited does not build the lookups twice.
            if (_enumToAbbreviationLookUp != null || _enumToDisplayNameLookUp != null)
            {
                return;
            }

            lock (_ParseEnumInformationLock)
            {
                if (_enumToAbbreviationLookUp != null || _enumToDisplayNameLookUp != null)
                {
                    return;
                }

                // Attributes sit on the enum's named fields, so the members are read field by
                // field; a member without the attribute (an alias of another member's value, or a
                // name the fitting software uses that is no BLE value) has no abbreviation.
                var tupList = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(field => new
                    {
                        EnumValue = (T)field.GetValue(null),
                        BlePropertyInformation = field.GetCustomAttributes(false).OfType<BlePropertyInformationAttribute>().SingleOrDefault()
                    })
                    .Where(x => x.BlePropertyInformation != null)
                    .ToList();

                // Keys are enum values, so two attributed members with the same numeric value make
                // ToDictionary throw ArgumentException.
                _enumToAbbreviationLookUp = new ReadOnlyDictionary<T, string>(tupList.ToDictionary(x => x.EnumValue, x => x.BlePropertyInformation.Abbreviation));
                _enumToDisplayNameLookUp = new ReadOnlyDictionary<T, string>(tupList.ToDictionary(x => x.EnumValue, x => x.BlePropertyInformation.DisplayName));
            }
        }
    }
}
