/*
 * Entry point for DC version conversions. Each scheme byte maps to a factory that builds a
 * scheme-specific IDcVersionParser, and every public method checks its argument and hands off to
 * that parser. Binary input is routed by its first byte, DcVersion objects by their VersionScheme,
 * and strings by the scheme the caller passes in. A scheme with no entry throws
 * NotSupportedException, except in TryParseFromVersionString, which reports it as false.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Transform.Enums;

namespace CyveZo.XPlatform.Transform.Parsers
{
    public class DcVersionParser : IDcVersionParser
    {
        /// <summary>
        /// The values are factories, so each lookup builds a new parser instance.
        /// </summary>
        private readonly Dictionary<byte, Func<IDcVersionParser>> _versionParsers;

        private IDcVersionParser GetParser(VersionScheme versionScheme)
        {
            return GetParser((byte) versionScheme);
        }

        private IDcVersionParser GetParser(byte versionScheme)
        {
            if (_versionParsers.ContainsKey(versionScheme))
            {
                return _versionParsers[versionScheme]();
            }

            throw new NotSupportedException($"Parser version for scheme: {versionScheme}, is not supported.");
        }

        public DcVersion FromBytes(byte[] dcVersionBytes)
        {
            if (dcVersionBytes == null)
            {
                throw new ArgumentNullException(nameof(dcVersionBytes));
            }

            if (dcVersionBytes.Length < 1)
            {
                throw new ArgumentException("input argument dcVersionBytes was empty.");
            }

            // The first byte is the scheme, so byte 1 is routed to the four-part parser and any
            // byte without an entry throws.
            return GetParser(dcVersionBytes[0]).FromBytes(dcVersionBytes);
        }

        public byte[] ToBytes(DcVersion dcVersion)
        {
            if (dcVersion == null)
            {
                throw new ArgumentNullException(nameof(dcVersion));
            }

            return GetParser(dcVersion.VersionScheme).ToBytes(dcVersion);
        }
        public string ToVersionString(DcVersion dcVersion)
        {
            if (dcVersion == null)
            {
                throw new ArgumentNullException(nameof(dcVersion));
            }

            return GetParser(dcVersion.VersionScheme).ToVersionString(dcVersion);
        }

        public DcVersion FromVersionString(string dcVersionString, VersionScheme versionScheme)
        {
            if (dcVersionString == null)
            {
                throw new ArgumentNullException(nameof(dcVersionString));
            }

            return GetParser(versionScheme).FromVersionString(dcVersionString, versionScheme);
        }

        /// <summary>
        /// No null check is made here; a null string reaches the four-part parser, whose Try method
        /// turns the resulting ArgumentNullException into false.
        /// </summary>
        public bool TryParseFromVersionString(string dcVersionString, VersionScheme versionScheme, out DcVersion dcVersion)
        {
            try
            {
                return GetParser(versionScheme).TryParseFromVersionString(dcVersionString, versionScheme, out dcVersion);
            }
            catch (NotSupportedException)
            {
                dcVersion = null;
                return false;
            }
        }

        public DcVersionParser()
        {
            // Only the four-part scheme is registered, so Legacy is not supported by any method.
            _versionParsers = new Dictionary<byte, Func<IDcVersionParser>>()
            {
                {
                    (byte) FourPartDcVersionParser.VersionScheme,
                    () => new FourPartDcVersionParser()
                }
            };
        }
    }
}
