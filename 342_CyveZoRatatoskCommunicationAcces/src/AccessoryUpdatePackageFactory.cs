/*
 * Builds an AccessoryUpdatePackage from a JSON document. It parses the text and finds the first
 * property whose name contains "firmwaredata", then reads the chunks, certificate, hardware
 * configuration, algo platform and version from that object's child properties. Each read runs
 * inside TryParse, so any failure surfaces as an InvalidOperationException that names the field.
 * The assembled values are finally checked again by the package constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Transform.Enums;
using CyveZo.XPlatform.Transform.Parsers;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    public sealed class AccessoryUpdatePackageFactory
    {
        public AccessoryUpdatePackage CreateFromJson(string updatePackageContents)
        {
            if (string.IsNullOrEmpty(updatePackageContents))
                throw new ArgumentException("Value cannot be null or empty.", "updatePackageContents");

            var jObject = JObject.Parse(updatePackageContents);

            IReadOnlyList<byte[]> firmwareChunks = null;
            byte[] certificate = null;
            JProperty firmwareData = null;
            Version firmwareVersion = null;
            AlgoPackage algoPackage = 0;
            HardwarePlatform hardwarePlatform = 0;

            var properties = jObject.Properties();

            TryParse(() =>
            {
                // Names are matched by lowercased substring, so the first property containing the
                // key wins. If nothing matches, First throws, and TryParse wraps that exception.
                firmwareData = properties.First(it => it.Name.ToLower().Contains("firmwaredata"));
            }, "FirmwareData");

            // This line runs outside TryParse and relies on the FirmwareData lookup above having
            // succeeded, since a failure there has already thrown.
            var firmwareDataProperties = firmwareData.Value.Children<JProperty>();

            TryParse(() =>
            {
                var chunks = firmwareDataProperties.First(it => it.Name.ToLower().Contains("firmwarechunks"))?.Value as JArray;
                // Each array element must carry a Base64 string under "Data". The decoded chunks
                // keep the order they had in the JSON array.
                firmwareChunks = chunks.Select(it => Convert.FromBase64String(it["Data"].Value<string>())).ToList();
            }, "FirmwareChunks");

            TryParse(() =>
            {
                var firmwareCertificate = firmwareDataProperties.First(it => it.Name.ToLower().Contains("firmwarecertificate"));
                certificate = Convert.FromBase64String(firmwareCertificate?.Value.Value<string>() ?? throw new InvalidOperationException("Cannot find firmware certificate from firmwareDataProperties."));
            }, "FirmwareCertificate");

            TryParse(() =>
            {
                hardwarePlatform = (HardwarePlatform)(byte)firmwareDataProperties.First(it => it.Name.ToLower().Contains("hardwareconfiguration")).Value.Value<int>();
            }, "HardwareConfiguration");

            TryParse(() =>
            {
                algoPackage = (AlgoPackage)firmwareDataProperties.First(it => it.Name.ToLower().Contains("algoplatform")).Value.Value<byte>();
            }, "AlgoPackage");

            TryParse(() =>
            {
                firmwareVersion = ParseVersionString(firmwareDataProperties.First(it => it.Name.ToLower().Contains("firmwareversion")).Value.Value<string>());
            }, "FirmwareVersion");

            // An empty certificate, empty chunk list or empty chunk is rejected here by the
            // constructor with ArgumentException, which is not wrapped by TryParse.
            return new AccessoryUpdatePackage(certificate, firmwareChunks, hardwarePlatform, algoPackage, firmwareVersion);
        }

        /// <summary>
        /// Turns any exception from one field's parse step into a single InvalidOperationException,
        /// keeping the original as the inner exception.
        /// </summary>
        private static void TryParse(Action action, string name)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Input JSON is not in a valid format, could not parse " + name, ex);
            }
        }

        /// <summary>
        /// Converts a four-part version string into System.Version, so it compares directly against
        /// the device version built in CheckIfPackageIsValidUpdateForDevice.
        /// </summary>
        private static Version ParseVersionString(string versionString)
        {
            if (string.IsNullOrEmpty(versionString))
                throw new ArgumentNullException("versionString");
            var dcVersion = new DcVersionParser().FromVersionString(versionString, VersionScheme.FourPart);
            return new Version(dcVersion.TdiMajorVersion, dcVersion.TdiMinorVersion, dcVersion.CdiVersion, dcVersion.FdiVersion);
        }
    }
}
