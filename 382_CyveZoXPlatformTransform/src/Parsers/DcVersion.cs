/*
 * Models a complete DC version: a platform, a version scheme and four numbers, TDI major, TDI
 * minor, CDI and FDI, each from 0 to 99. Formatting and string parsing go through a single shared
 * DcVersionParser, which picks the scheme-specific parser. Every numeric setter, the constructor
 * included, goes through one range check, so an instance cannot hold a part above 99. Equality and
 * hashing cover the platform, the scheme and all four numbers.
 */
using System;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Transform.Enums;
using System.Runtime.CompilerServices;

namespace CyveZo.XPlatform.Transform.Parsers
{
    /// <summary>
    /// Complete DC Version
    /// </summary>
    public class DcVersion
    {
        /// <summary>
        /// Created on first use by the DcVersionParser property and reused for every later call.
        /// </summary>
        private static DcVersionParser _dcVersionParser;
        private byte _tdiMajorVersion;
        private byte _tdiMinorVersion;
        private byte _cdiVersion;
        private byte _fdiVersion;
        /// <summary>
        /// The limit is inclusive: 99 is accepted and 100 throws.
        /// </summary>
        private byte _upperVersionLimit = 99;

        #region Constructors

        public DcVersion(VersionScheme versionScheme, AlgoPackage platform, Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            // Only the four-part scheme is accepted; Legacy throws here before any field is set.
            if (versionScheme != VersionScheme.FourPart)
            {
                throw new NotSupportedException($"The {versionScheme} version scheme is not supported");
            }

            VersionScheme = versionScheme;
            Platform = platform;

            // The casts are unchecked, so a Version without a build or revision (each -1) becomes
            // 255, and the setter then throws ArgumentException.
            TdiMajorVersion = (byte) version.Major;
            TdiMinorVersion = (byte) version.Minor;
            CdiVersion = (byte) version.Build;
            FdiVersion = (byte) version.Revision;
        }
        #endregion

        #region Properties

        private static DcVersionParser DcVersionParser => _dcVersionParser ?? (_dcVersionParser = new DcVersionParser());
        public AlgoPackage Platform { get; set; }

        public byte TdiMajorVersion
        {
            get => _tdiMajorVersion;
            set => SetOrThrowArgumentException(ref _tdiMajorVersion, value);
        }

        public byte TdiMinorVersion
        {
            get => _tdiMinorVersion;
            set => SetOrThrowArgumentException(ref _tdiMinorVersion, value);
        }

        public byte CdiVersion
        {
            get => _cdiVersion;
            set => SetOrThrowArgumentException(ref _cdiVersion, value);
        }

        public byte FdiVersion
        {
            get => _fdiVersion;
            set => SetOrThrowArgumentException(ref _fdiVersion, value);
        }

        public VersionScheme VersionScheme { get; set; }

        /// <summary>
        /// CallerMemberName fills propertyName with the name of the calling property, so the
        /// message names the part that was out of range.
        /// </summary>
        private void SetOrThrowArgumentException(ref byte version, byte newValue, [CallerMemberName] string propertyName = null)
        {
            if (newValue <= _upperVersionLimit)
            {
                version = newValue;
                return;
            }
            throw new ArgumentException($"Expected {propertyName} to be below {_upperVersionLimit}, but was {newValue}");
        }
        #endregion

        #region Methods

        public override string ToString()
        {
            return DcVersionParser.ToVersionString(this);
        }

        public static DcVersion FromString(string dcVersionString, VersionScheme scheme)
        {
            return DcVersionParser.FromVersionString(dcVersionString, scheme);
        }

        /// <summary>
        /// Returns false instead of throwing for an unsupported scheme or a malformed string.
        /// </summary>
        public static bool TryParse(string dcVersionString, VersionScheme scheme, out DcVersion dcVersion)
        {
            return DcVersionParser.TryParseFromVersionString(dcVersionString, scheme, out dcVersion);
        }

        public override bool Equals(object obj)
        {
            return obj is DcVersion dc 
                   && Platform == dc.Platform 
                   && TdiMajorVersion == dc.TdiMajorVersion 
                   && TdiMinorVersion == dc.TdiMinorVersion
                   && CdiVersion == dc.CdiVersion
                   && FdiVersion == dc.FdiVersion
                   && VersionScheme == dc.VersionScheme;
        }

        public override int GetHashCode()
        {
            // The six bytes are read as a little-endian BigInteger, so each field changes the
            // hash, in keeping with Equals.
            var byteArray = new[] { TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion, (byte)VersionScheme, (byte)Platform };
            var bigInteger = new System.Numerics.BigInteger(byteArray);
            return bigInteger.GetHashCode();
        }
        #endregion
    }
}
