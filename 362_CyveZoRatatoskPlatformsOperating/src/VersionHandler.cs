/*
 * Reads, formats and updates the firmware and configuration versions kept in an instrument's
 * storage layout. ReadVersion loads both into cached fields once. If the layout has a
 * VersionLayoutItem, the versions come from the first one, along with its scheme and platform;
 * otherwise they are parsed from the legacy firmware-revision string in the static GATT database.
 * Getters call ReadVersion. Setters call it first, then validate the new value, replace one cached
 * field and call WriteVersion. WriteVersion picks its target by scheme: the VersionLayoutItem for
 * any non-legacy scheme, otherwise the GATT string plus MiniIdentification. It saves through the
 * given HearingInstrument only when asked to.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Transform.Parsers;
    using CyveZo.XPlatform.Transform.Enums;

    public class VersionHandler : BlackboardComponent
    {
        /// <summary>
        /// Cached after the first successful ReadVersion. While both fields are set the layout is
        /// not read again, so later changes made to it elsewhere are not seen by this instance.
        /// </summary>
        private Version _firmwareVersion;
        /// <summary>
        /// From a VersionLayoutItem only Build and Revision carry values, with Major and Minor 0;
        /// from the GATT string only Major and Minor are set.
        /// </summary>
        private Version _configurationVersion;

        /// <summary>
        /// Inclusive range 0 to 99 for each checked part, so each fits the two-digit fields of the
        /// legacy string.
        /// </summary>
        private const int MaxVersion = 99;
        private const int MinVersion = 0;

        private const string GattDatabaseStaticName = "GattDatabaseStatic";
        private const string GattFirmwareVersionName = "DevInfoFWRevision";
        private const string MiniIdentificationName = "MiniIdentification";

        /// <summary>
        /// These defaults hold until ReadVersion replaces them from a VersionLayoutItem; without
        /// such an item the scheme becomes Legacy and the platform stays Tdi.
        /// </summary>
        private VersionScheme _versionScheme = VersionScheme.DcVersion;
        private AlgoPackage _softwarePlatform = AlgoPackage.Tdi;

        /// <summary>
        /// Returns a firmware version or a ENUMERABLE of firmware versions
        /// </summary>
        /// <returns>
        /// Firmware versions 
        /// </returns>
        public System.Collections.Generic.IEnumerable<Version> GetFirmwareVersions()
        {
            // The list always has one element, the cached firmware version.
            ReadVersion();

            return new List<Version>() {_firmwareVersion};
        }

        /// <summary>
        ///     Gets the configuration version.
        /// </summary>
        /// <returns>
        ///     The Configuration version
        /// </returns>
        public Version GetConfigurationVersion()
        {
            ReadVersion();
            return _configurationVersion;
        }

        /// <summary>
        ///     Sets the configuration version.
        ///     Use WriteConfigurationVersion() to actually update the HI.
        /// </summary>
        /// <param name="configurationVersion">
        ///     The configuration version.
        /// </param>
        public void SetConfigurationVersion(Version configurationVersion)
        {
            // Goes through the full write path without a database save, so the layout items in
            // memory are updated at once.
            WriteConfigurationVersion(configurationVersion, false, null);
        }

        /// <summary>
        ///     Writes the configuration version to the instrument.
        /// </summary>
        /// <param name="configurationVersion">
        ///     The configuration version.
        /// </param>
        /// <param name="writeVersionInDatabase">
        ///     Value determining whether the configuration version should be written
        ///     to the database as well as the instrument.
        /// </param>
        /// <param name="hi">
        ///     The hearing instrument, when WriteVersionInDatabase is set to true
        /// </param>
        public void WriteConfigurationVersion(Version configurationVersion, bool writeVersionInDatabase, HearingInstrument hi)
        {
            // Read first so that the firmware version and the scheme are known before WriteVersion
            // formats and stores both versions; a failed read throws before the argument is
            // checked.
            ReadVersion();

            if (configurationVersion == null)
            {
                throw new ArgumentNullException("configurationVersion");
            }

            // Cached before writing, so a write that throws still leaves the new value in place.
            _configurationVersion = configurationVersion;

            WriteVersion(writeVersionInDatabase, hi);
        }

        /// <summary>
        /// Sets a FIRMWARE VERSION or a LIST OF FIRMWARE VERSIONS (one entry) 
        /// 
        /// </summary>
        /// <param name="firmwareVersionsEnumerable">
        /// Enumerable containing the Firmware versions 
        /// </param>
        public void SetFirmwareVersions(System.Collections.Generic.IEnumerable<Version> firmwareVersionsEnumerable)
        {
            WriteFirmwareVersions(firmwareVersionsEnumerable, false, null);
        }
        /// <summary>
        /// Writes the list of firmware versions to the instrument
        /// </summary>
        /// <param name="firmwareVersionsEnumerable">
        /// The firmware versions.
        /// </param>
        /// <param name="writeVersionInDatabase">
        /// Value determining whether the Firmware versions should be written
        ///     to the database as well as the instrument.
        /// </param>
        /// <param name="hi">
        /// The hearing instrument, when WriteVersionInDatabase is set to true
        /// </param>
        public void WriteFirmwareVersions(System.Collections.Generic.IEnumerable<Version> firmwareVersionsEnumerable, bool writeVersionInDatabase, HearingInstrument hi)
        {
            ReadVersion();

            if (firmwareVersionsEnumerable == null)
            {
                throw new ArgumentNullException("firmwareVersionsEnumerable");
            }

            // An array is used as it is; any other enumerable is copied once so that it is not
            // enumerated twice.
            Version [] firmwareVersions = firmwareVersionsEnumerable as Version[] ?? firmwareVersionsEnumerable.ToArray();
            if (firmwareVersions.Length != 1)
            {
                throw new ArgumentException("Number of Versions in Version List must be one for Dooku1");
            }

            Version firmwareVersion = firmwareVersions.First();
            // Major and Minor must each be 0 to 99; these are the only parts checked here and the
            // only parts used later.
            if ((Math.Max(firmwareVersion.Major, firmwareVersion.Minor) > MaxVersion) || (Math.Min(firmwareVersion.Major, firmwareVersion.Minor) < MinVersion))
            {
                throw new ArgumentOutOfRangeException(string.Format("Trying to set firmware version to {0}...{1} which is outside the range {2}...{3} in VersionHandler", Math.Min(firmwareVersion.Major, firmwareVersion.Minor), Math.Max(firmwareVersion.Major, firmwareVersion.Minor), MinVersion, MaxVersion));
            }

            _firmwareVersion = firmwareVersion;
            WriteVersion(writeVersionInDatabase, hi);
        }

        /// <summary>
        ///     Gets The Build Version
        /// </summary>
        /// <returns>
        ///     The Build Version
        /// </returns>
        public string VersionNumber
        {
            get
            {
                // Fills the cache if needed, so that VersionToString has both versions.
                ReadVersion();
                return VersionToString();
            }
        }

        #region private methods
        private string VersionToString()
        {
            // Legacy example: firmware 3.5 and configuration 1.2 give "D10305C0102". DcVersion
            // combines the firmware Major and Minor with the configuration Build and Revision into
            // one four-part Version.
            switch (_versionScheme)
            {
                case VersionScheme.Legacy:
                    return string.Format("D1{0:D2}{1:D2}C{2:D2}{3:D2}", _firmwareVersion.Major, _firmwareVersion.Minor, _configurationVersion.Major, _configurationVersion.Minor);
                case VersionScheme.DcVersion:
                    return new DcVersion(_versionScheme, _softwarePlatform, new Version(_firmwareVersion.Major, _firmwareVersion.Minor, _configurationVersion.Build, _configurationVersion.Revision)).ToString();
                default:
                    throw new BlackboardException(string.Format("VersionScheme must be Legacy or FourPart but is {0}", _versionScheme));
            }
        }

        private void ReadVersion()
        {
            // If either field is null, the whole read runs again.
            if (_firmwareVersion != null && _configurationVersion != null)
            {
                return;
            }

            // If there are several VersionLayoutItems, only the first is used.
            var versionLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>().FirstOrDefault();

            if (versionLayoutItem != null)
            {
                _firmwareVersion = new Version(versionLayoutItem.TdiMajorVersion, versionLayoutItem.TdiMinorVersion);
                // The configuration parts go into Build and Revision with Major and Minor set to
                // 0, which is where the DcVersion formatting and WriteToVersionLayoutItem look for
                // them.
                _configurationVersion = new Version(0, 0, versionLayoutItem.CdiVersion, versionLayoutItem.FdiVersion);

                _softwarePlatform = versionLayoutItem.SoftwarePlatform;
                _versionScheme = versionLayoutItem.VersionScheme;

                // do not use the return value of the below, 
                // just try to create a DcVersion object
                // i.e. the following contructor is a test of the
                // creation of the DcVersion object - since
                // hardcoded 0s and 1s are used in operation
// ReSharper disable once ObjectCreationAsStatement
                new DcVersion(versionLayoutItem.VersionScheme, versionLayoutItem.SoftwarePlatform, new Version(versionLayoutItem.TdiMajorVersion, versionLayoutItem.TdiMinorVersion, versionLayoutItem.CdiVersion, versionLayoutItem.FdiVersion));

                return;
            }

            // no versionlayout item - default behavior is legacy version scheme
            _versionScheme = VersionScheme.Legacy;

            // The scheme is set to Legacy before parsing, so it stays Legacy even when parsing
            // fails and the fields remain null.
            try
            {
                var entry = (GattDatabaseWithNoBackupItem)Blackboard.LayoutItems[GattDatabaseStaticName];
                // Expects exactly one entry with this name. A missing entry leaves a null, and a
                // duplicate makes SingleOrDefault throw; both end in the BlackboardException
                // below.
                var versionString = (string)entry.Entries.SingleOrDefault(p => p.Name.Equals(GattFirmwareVersionName)).Value;

                // The string is read by fixed positions in the legacy layout: "D10305C0102" gives
                // firmware 3.5 from characters 2 to 5 and configuration 1.2 from characters 7 to
                // 10. Characters 0, 1 and 6 are not checked.
                var major = int.Parse(versionString.Substring(2, 2));
                var minor = int.Parse(versionString.Substring(4, 2));

                _firmwareVersion = new Version(major, minor);

                major = int.Parse(versionString.Substring(7, 2));
                minor = int.Parse(versionString.Substring(9, 2));

                _configurationVersion = new Version(major, minor);
            }
            catch (Exception e)
            {
                // Any failure here, including a string that is too short or holds non-digits, is
                // rethrown as a BlackboardException with the cause as its inner exception.
                throw new BlackboardException(string.Format("VersionHandler was unable to find and parse GattEntry entitled {0} in Layout Item {1} of type GattDatabaseWithNoBackupItem", GattFirmwareVersionName, GattDatabaseStaticName), e);
            }
            
        }

        private void WriteVersion(bool writeVersionInDatabase, HearingInstrument hi)
        {
            // Any scheme other than Legacy writes to the VersionLayoutItem instead of the GATT and
            // MiniIdentification items.
            if (_versionScheme != VersionScheme.Legacy)
            {
                WriteToVersionLayoutItem(writeVersionInDatabase, hi);
                return;
            }

            // Legacy keeps the configuration in Major and Minor, each limited to 0 to 99.
            if ((Math.Max(_configurationVersion.Major, _configurationVersion.Minor) > MaxVersion) || (Math.Min(_configurationVersion.Major, _configurationVersion.Minor) < MinVersion))
            {
                throw new ArgumentOutOfRangeException(string.Format("Trying to set configuration version to {0}...{1} which is outside the range {2}...{3} in VersionHandler", Math.Min(_configurationVersion.Major, _configurationVersion.Minor), Math.Max(_configurationVersion.Major, _configurationVersion.Minor), MinVersion, MaxVersion));
            }

            GattDatabaseWithNoBackupItem entry;
            try
            {
                entry = (GattDatabaseWithNoBackupItem)Blackboard.LayoutItems[GattDatabaseStaticName];
                // VersionNumber formats the legacy string from both cached versions without
                // reading the layout again.
                entry.Entries.SingleOrDefault(p => p.Name.Equals(GattFirmwareVersionName)).Value = VersionNumber;
            }
            catch (Exception e)
            {
                throw new BlackboardException(string.Format("VersionHandler was unable to find and write GattEntry entitled {0} in Layout Item {1} of type GattDatabaseWithNoBackupItem", GattFirmwareVersionName, GattDatabaseStaticName), e);
            }

            try
            {
                var item = (MiniIdentificationItem)Blackboard.LayoutItems[MiniIdentificationName];
                // Both values were already checked to be 0 to 99, so each parses into one byte.
                item.ConfigurationVersion = new[] { byte.Parse(_configurationVersion.Major.ToString()), byte.Parse(_configurationVersion.Minor.ToString()) };
            }
            catch (Exception)
            {
                // This exception does not keep the cause.
                throw new BlackboardException(string.Format("VersionHandler was unable to format and write byte array to field ConfigurationVersion of Layout Item {0}", MiniIdentificationName));
            }

            // Without the database flag, only the in-memory layout items change and hi is not
            // used.
            if (!writeVersionInDatabase)
            {
                return;
            }

            try
            {
                // hi must not be null here; a null hi fails inside the try and surfaces as a
                // BlackboardException.
                entry.SaveConfigurableProperties<HearingInstrument>(hi.GetId());
                hi.StorageLayout.MiniIdentificationItem.SaveConfigurableProperties<MiniIdentificationItem>(hi.GetId());
            }
            catch (Exception e)
            {
                throw new BlackboardException("VersionHandler was unable to save configuration to HearingInstrument", e);
            }
        }

        private void WriteToVersionLayoutItem(bool writeVersionInDatabase, HearingInstrument hi)
        {
            // A configuration version built with only two parts has Build and Revision of -1, so
            // it fails this check. The 0 to 99 limit also keeps each part within a byte for the
            // casts below.
            if ((Math.Max(_configurationVersion.Build, _configurationVersion.Revision) > MaxVersion) || (Math.Min(_configurationVersion.Build, _configurationVersion.Revision) < MinVersion))
            {
                throw new ArgumentOutOfRangeException(string.Format("Trying to set configuration version to {0}...{1} which is outside the range {2}...{3} in VersionHandler", Math.Min(_configurationVersion.Build, _configurationVersion.Revision), Math.Max(_configurationVersion.Build, _configurationVersion.Revision), MinVersion, MaxVersion));
            }

            // The same item ReadVersion would find first.
            var layoutItem = (Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>().FirstOrDefault());

            if (layoutItem == null)
            {
                throw new BlackboardException("VersionLayoutItem not found in Storagelayout");
            }

            // Firmware parts are checked to 0 to 99 only when set through WriteFirmwareVersions;
            // the casts keep just the low 8 bits.
            layoutItem.TdiMajorVersion = (byte)_firmwareVersion.Major;
            layoutItem.TdiMinorVersion = (byte)_firmwareVersion.Minor;
            layoutItem.CdiVersion = (byte)_configurationVersion.Build;
            layoutItem.FdiVersion = (byte)_configurationVersion.Revision;

            if (!writeVersionInDatabase)
            {
                return;
            }

            try
            {
                // Only the version item is saved, whereas the legacy path saves the GATT and
                // MiniIdentification items.
                layoutItem.SaveConfigurableProperties<VersionLayoutItem>(hi.GetId());
            }
            catch (Exception e)
            {
                throw new BlackboardException("VersionHandler was unable to save configuration to HearingInstrument", e);
            }
        }
        #endregion


    }
}
