/*
 * Reads and writes the firmware and configuration versions kept in the blackboard's storage
 * layout, and exposes them as a version string. Every public member first calls ReadVersion, which
 * fills the cached fields once. It reads them from the ProductConfigurationVersion layout item
 * when that item exists, taking its scheme and platform as well; otherwise it parses the
 * DevInfoFWRevision GATT entry under the Legacy scheme. Writes go back to the store that the
 * scheme points to: the product configuration item and its optional DFU copy for non-Legacy
 * schemes, or the GATT string plus the MiniIdentification bytes for Legacy. Values are saved to
 * the hearing instrument only when writeVersionInDatabase is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Transform;
using CyveZo.XPlatform.Transform.Enums;
using CyveZo.XPlatform.Transform.Parsers;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public class VersionHandler : BlackboardComponent
    {
        private Version _firmwareVersion;
        private Version _configurationVersion;
        /// <summary>
        /// These defaults apply only until ReadVersion runs, which overwrites both from the layout
        /// item or forces Legacy.
        /// </summary>
        private VersionScheme _versionScheme = VersionScheme.FourPart;
        private AlgoPackage _softwarePlatform = AlgoPackage.Dooku2;

        /// <summary>
        /// Keeps each checked component within two decimal digits for the {0:D2} string fields and
        /// within a byte for the layout item casts.
        /// </summary>
        private const int MaxVersion = 99;
        private const int MinVersion = 0;
        private const string GattDatabaseStaticName = "GattDatabaseStatic";
        private const string GattFirmwareVersionName = "DevInfoFWRevision";
        private const string MiniIdentificationName = "MiniIdentification";
        private const string ProductConfigurationVersionName = "ProductConfigurationVersion";
        private const string DfuProductConfigurationVersionName = "DfuProductConfigurationVersion";

        public IEnumerable<Version> GetFirmwareVersions()
        {
            ReadVersion();
            // The list always holds exactly one version, which is the only count
            // WriteFirmwareVersions accepts back.
            return new List<Version> { _firmwareVersion };
        }

        public Version GetConfigurationVersion()
        {
            ReadVersion();
            return _configurationVersion;
        }

        public void SetConfigurationVersion(Version configurationVersion)
        {
            WriteConfigurationVersion(configurationVersion, false, null);
        }

        public void WriteConfigurationVersion(Version configurationVersion, bool writeVersionInDatabase, HearingInstrument hi)
        {
            ReadVersion();
            WriteConfigurationVersion(writeVersionInDatabase, hi, configurationVersion);
            // The cached field is updated only after the storage write returns, so a write that
            // throws leaves the previous value cached.
            _configurationVersion = configurationVersion ?? throw new ArgumentNullException(nameof(configurationVersion));
        }

        public void SetFirmwareVersions(IEnumerable<Version> firmwareVersionsEnumerable)
        {
            WriteFirmwareVersions(firmwareVersionsEnumerable, false, null);
        }

        public void WriteFirmwareVersions(IEnumerable<Version> firmwareVersionsEnumerable, bool writeVersionInDatabase, HearingInstrument hi)
        {
            ReadVersion();
            if (firmwareVersionsEnumerable == null) throw new ArgumentNullException(nameof(firmwareVersionsEnumerable));
            // Reuses the caller's array when one is passed, so the sequence is not enumerated
            // twice for Length and First.
            var firmwareEnumerable = firmwareVersionsEnumerable as Version[] ?? firmwareVersionsEnumerable.ToArray();
            // Exactly one version is accepted; an empty or longer list throws before any storage
            // is touched.
            if (firmwareEnumerable.Length != 1) throw new ArgumentException("Number of Versions in Version List must be one for Dooku2");

            var firmwareVersion = firmwareEnumerable.First();
            ValidateValuesWithinVersionRange(firmwareVersion.Major, firmwareVersion.Minor);
            _firmwareVersion = firmwareVersion;
            // Rewrites storage with the new firmware version and the cached configuration version,
            // because both are stored together in the same item or string.
            WriteConfigurationVersion(writeVersionInDatabase, hi, _configurationVersion);
        }

        public string VersionNumber
        {
            get
            {
                ReadVersion();
                return VersionToString();
            }
        }

        private string VersionToString()
        {
            switch (_versionScheme)
            {
                case VersionScheme.Legacy:
                    // For firmware 3.7 and configuration 12.5 this gives "D20307C1205", the same
                    // layout that ReadVersion parses.
                    return string.Format("D2{0:D2}{1:D2}C{2:D2}{3:D2}",
                        _firmwareVersion.Major, _firmwareVersion.Minor,
                        _configurationVersion.Major, _configurationVersion.Minor);
                case VersionScheme.FourPart:
                    // Combines firmware Major and Minor with configuration Build and Revision,
                    // which is where ReadVersion places the Cdi and Fdi values.
                    return new DcVersion(_versionScheme, _softwarePlatform,
                        new Version(_firmwareVersion.Major, _firmwareVersion.Minor,
                            _configurationVersion.Build, _configurationVersion.Revision))
                        .ToString();
                default:
                    throw new BlackboardException($"VersionScheme must be {nameof(VersionScheme.Legacy)} or {nameof(VersionScheme.FourPart)} " +
                                                  $"but is {_versionScheme}");
            }
        }

        /// <summary>
        /// Copies every version field from the product item onto the DFU item, so both describe the
        /// same version; the DFU item is changed in place and returned.
        /// </summary>
        private VersionLayoutItem UpdateDfuVersionLayoutItem(
            VersionLayoutItem productConfigurationVersionLayoutItem,
            VersionLayoutItem dfuProductConfigurationVersion)
        {
            dfuProductConfigurationVersion.TdiMajorVersion = productConfigurationVersionLayoutItem.TdiMajorVersion;
            dfuProductConfigurationVersion.TdiMinorVersion = productConfigurationVersionLayoutItem.TdiMinorVersion;
            dfuProductConfigurationVersion.CdiVersion = productConfigurationVersionLayoutItem.CdiVersion;
            dfuProductConfigurationVersion.FdiVersion = productConfigurationVersionLayoutItem.FdiVersion;
            dfuProductConfigurationVersion.SoftwarePlatform = productConfigurationVersionLayoutItem.SoftwarePlatform;
            dfuProductConfigurationVersion.VersionScheme = productConfigurationVersionLayoutItem.VersionScheme;
            return dfuProductConfigurationVersion;
        }

        private void ReadVersion()
        {
            // Once both fields are set, storage is not read again, so later changes made to the
            // layout items by other code are not reflected here.
            if (_firmwareVersion != null && _configurationVersion != null) return;
            // SingleOrDefault throws if more than one layout item carries this display name.
            var configurationVersionLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>().SingleOrDefault(x => x.DisplayName == ProductConfigurationVersionName);
            if (configurationVersionLayoutItem != null)
            {
                _firmwareVersion = new Version(configurationVersionLayoutItem.TdiMajorVersion, configurationVersionLayoutItem.TdiMinorVersion);
                // Cdi and Fdi go into Build and Revision with Major and Minor set to zero. This is
                // why the FourPart string and the non-Legacy write use Build and Revision.
                _configurationVersion = new Version(0, 0, configurationVersionLayoutItem.CdiVersion, configurationVersionLayoutItem.FdiVersion);
                _softwarePlatform = configurationVersionLayoutItem.SoftwarePlatform;
                _versionScheme = configurationVersionLayoutItem.VersionScheme;
                return;
            }
            // Without a product configuration item the scheme becomes Legacy before parsing, and
            // it stays Legacy even if parsing then fails.
            _versionScheme = VersionScheme.Legacy;
            try
            {
                if (!Blackboard.LayoutItems.ContainsKey(GattDatabaseStaticName)) throw new GattException("GattDatabaseStatic LayoutItem not found");
                var gattDatabaseItem = (GattDatabaseWithNoBackupItem)Blackboard.LayoutItems[GattDatabaseStaticName];
                var firmwareEntry = gattDatabaseItem.Entries.SingleOrDefault(p => p.Name.Equals(GattFirmwareVersionName));
                if (firmwareEntry == null) throw new GattException($"Unable to find entry name {GattFirmwareVersionName}");
                var firmwareVersionStr = (string)firmwareEntry.Value;

                // Fixed positions in the Legacy string: in "D20307C1205", characters 2–3 and 4–5
                // give firmware 3.7, and characters 7–8 and 9–10 give configuration 12.5.
                int majorFW = int.Parse(firmwareVersionStr.Substring(2, 2));
                int minorFW = int.Parse(firmwareVersionStr.Substring(4, 2));
                _firmwareVersion = new Version(majorFW, minorFW);

                int majorCFG = int.Parse(firmwareVersionStr.Substring(7, 2));
                int minorCFG = int.Parse(firmwareVersionStr.Substring(9, 2));
                _configurationVersion = new Version(majorCFG, minorCFG);
            }
            catch (Exception gex)
            {
                // Every failure here is rethrown as a BlackboardException with the original as its
                // inner exception: a missing item, a failed cast, a missing entry, a short string
                // or non-digit text.
                throw new BlackboardException($"VersionHandler was unable to find and parse GattEntry entitled {GattFirmwareVersionName} in Layout Item GattDatabaseStatic of type GattDatabaseWithNoBackupItem", gex);
            }
        }

        private void WriteConfigurationVersion(bool writeVersionInDatabase, HearingInstrument hi,
            Version configurationVersion)
        {
            // Non-Legacy schemes store versions only in the layout item and skip the GATT and
            // MiniIdentification writes.
            if (_versionScheme != VersionScheme.Legacy)
            {
                WriteProductConfigurationVersionLayoutItem(writeVersionInDatabase, hi, configurationVersion);
                return;
            }
            // Legacy validates Major and Minor because those are the parts written into the
            // string; the non-Legacy path validates Build and Revision instead.
            ValidateValuesWithinVersionRange(configurationVersion.Major, configurationVersion.Minor);
            GattDatabaseWithNoBackupItem gattDatabaseItem;
            try
            {
                if (!Blackboard.LayoutItems.ContainsKey(GattDatabaseStaticName)) throw new GattException("GattDatabaseStatic LayoutItem not found");
                gattDatabaseItem = (GattDatabaseWithNoBackupItem)Blackboard.LayoutItems[GattDatabaseStaticName];
                var firmwareEntry = gattDatabaseItem.Entries.SingleOrDefault(p => p.Name.Equals(GattFirmwareVersionName));
                if (firmwareEntry == null) throw new GattException($"Unable to find entry name {GattFirmwareVersionName}");
                // The string is formatted from the configuration version being written, because
                // the configuration field is assigned by the caller only after this method returns.
                firmwareEntry.Value = string.Format("D2{0:D2}{1:D2}C{2:D2}{3:D2}",
                    _firmwareVersion.Major, _firmwareVersion.Minor,
                    configurationVersion.Major, configurationVersion.Minor);
            }
            catch (Exception gex)
            {
                throw new BlackboardException($"VersionHandler was unable to find and write GattEntry entitled {GattFirmwareVersionName} in Layout Item GattDatabaseStatic of type GattDatabaseWithNoBackupItem", gex);
            }

            try
            {
                // Stores configuration Major and Minor as two bytes; byte.Parse on their decimal
                // text succeeds because both were checked to lie in 0..99. If this step throws,
                // the GATT entry has already been changed.
                if (!Blackboard.LayoutItems.ContainsKey(MiniIdentificationName)) throw new GattException("MiniIdentification LayoutItem not found");
                ((MiniIdentificationItem)Blackboard.LayoutItems[MiniIdentificationName]).ConfigurationVersion = new[] { byte.Parse(configurationVersion.Major.ToString()), byte.Parse(configurationVersion.Minor.ToString()) };
            }
            catch (Exception)
            {
                throw new BlackboardException($"VersionHandler was unable to format and write byte array " +
                                              $"to field {nameof(MiniIdentificationItem.ConfigurationVersion)} of Layout Item {MiniIdentificationName}");
            }

            // When writeVersionInDatabase is false, changes stay in the in-memory layout items
            // only and hi is never used, which is why the Set methods pass null.
            if (!writeVersionInDatabase) return;
            try
            {
                // Both items are saved under the hearing instrument's id; if the second save
                // throws, the first has already been saved.
                gattDatabaseItem.SaveConfigurableProperties<HearingInstrument>(hi.GetId());
                hi.StorageLayout.MiniIdentificationItem.SaveConfigurableProperties<HearingInstrument>(hi.GetId());
            }
            catch (Exception e)
            {
                throw new BlackboardException($"{nameof(VersionHandler)} was unable to save configuration to {nameof(HearingInstrument)}", e);
            }
        }

        private void WriteProductConfigurationVersionLayoutItem(bool writeVersionInDatabase, HearingInstrument hi, Version configurationVersion)
        {
            // Build and Revision are checked because they become CdiVersion and FdiVersion; the
            // firmware parts come from the cached _firmwareVersion.
            ValidateValuesWithinVersionRange(configurationVersion.Build, configurationVersion.Revision);
            var productConfigurationVersionLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>().SingleOrDefault(x => x.DisplayName == ProductConfigurationVersionName);
            // The DFU item is optional; when it is absent, only the product item is updated and
            // saved.
            var dfuProductConfigurationVersion = Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>().SingleOrDefault(x => x.DisplayName == DfuProductConfigurationVersionName);
            
            if (productConfigurationVersionLayoutItem == null)
            {
                throw new BlackboardException($"{ProductConfigurationVersionName} not found in Storage layout");
            }
            productConfigurationVersionLayoutItem.TdiMajorVersion = (byte)_firmwareVersion.Major;
            productConfigurationVersionLayoutItem.TdiMinorVersion = (byte)_firmwareVersion.Minor;
            productConfigurationVersionLayoutItem.CdiVersion = (byte)configurationVersion.Build;
            productConfigurationVersionLayoutItem.FdiVersion = (byte)configurationVersion.Revision;
            if (dfuProductConfigurationVersion != null)
            {
                dfuProductConfigurationVersion = UpdateDfuVersionLayoutItem(productConfigurationVersionLayoutItem, dfuProductConfigurationVersion);
            }

            if (!writeVersionInDatabase) return;
            try
            {
                productConfigurationVersionLayoutItem.SaveConfigurableProperties<HearingInstrument>(hi.GetId());
            }
            catch (Exception e)
            {
                throw new BlackboardException($"{nameof(VersionHandler)} was unable to save configuration to {nameof(HearingInstrument)}", e);
            }

            try
            {
                // Saved in its own step so that a DFU failure is reported with its own message,
                // after the product item has already been saved.
                dfuProductConfigurationVersion?.SaveConfigurableProperties<HearingInstrument>(hi.GetId());
            }
            catch (Exception e)
            {
                throw new BlackboardException($"{nameof(VersionHandler)} was unable to save DFU-configuration to {nameof(HearingInstrument)}", e);
            }
        }
        private static void ValidateValuesWithinVersionRange(int value1, int value2)
        {
            // Checks both values through Max and Min. For example, (3, 120) throws because 120 >
            // 99, and the message reports the range 3...120.
            if (Math.Max(value1, value2) > MaxVersion || Math.Min(value1, value2) < MinVersion)
            {
                throw new ArgumentOutOfRangeException($"Version values out of range {Math.Min(value1, value2)}...{Math.Max(value1, value2)} " +
                                                      $"which is outside the range {MinVersion}...{MaxVersion} in {nameof(VersionHandler)}");
            }
        }
    }
}
