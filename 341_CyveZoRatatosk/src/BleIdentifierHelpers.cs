/*
 * Copies a System.Version into a BleIdentifier's version fields and builds a display name from a
 * parsed identifier value, brand and version. GetDeviceNameFromBleIdentifier constructs the
 * identifier with the brand, applies SetVersion, then asks the identifier for its name. Any
 * exception along that path is logged and turned into an empty string.
 */
using System;
using NLog;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk
{
    public static class BleIdentifierHelpers
    {
        public static void SetVersion(this BleIdentifier bleIdentifier, Version configurationVersion)
        {
            if (configurationVersion == null)
            {
                // A null version leaves every version field unchanged.
                return;
            }

            if (configurationVersion.Revision == -1 || configurationVersion.Build == -1)
            {
                bleIdentifier.VersionMajor = (byte)configurationVersion.Major;
                bleIdentifier.VersionMinor = (byte)configurationVersion.Minor;
            }
            else
            {
                bleIdentifier.VersionTdiMajor = (byte)configurationVersion.Major;
                bleIdentifier.VersionTdiMinor = (byte)configurationVersion.Minor;
                bleIdentifier.VersionCdi = (byte)configurationVersion.Build;
                bleIdentifier.VersionFdi = (byte)configurationVersion.Revision;
            }
        }

        public static string GetDeviceNameFromBleIdentifier(this Logger logger, int parsedBleIdentifier, Brand parsedBrand, Version parsedVersion)
        {
            try
            {
                var bleIdentifierFromValue = new BleIdentifier(parsedBleIdentifier) { Brand = parsedBrand };
                bleIdentifierFromValue.SetVersion(parsedVersion);
                return bleIdentifierFromValue.ToDeviceNameWithBrandAndVersionInfo();
            }
            catch (Exception exception)
            {
                // The extension can be called on a null logger; the null check then skips logging
                // but still returns the empty name.
                if (logger?.IsErrorEnabled ?? false)
                {
                    logger.Error(exception, "Cannot create BleIdentifier from BleIdentifier value: '{0}' : {1}", parsedBleIdentifier, exception.Message);
                }

                return string.Empty;
            }
        }
    }
}
