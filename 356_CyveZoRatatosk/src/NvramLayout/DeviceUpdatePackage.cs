/*
 * Assembles a firmware update package from layout items, or loads one from JSON or XML, and writes
 * it out again as XML or JSON. The layout constructors sort items by logical address (item start
 * plus memory-space base). They may build a DFU certificate chunk first, then merge adjacent items
 * into runs that are split into chunks of at most 4096 bytes. The loading paths parse the
 * certificate, rebuild the chunks and probe the first chunk for a DFU certificate. When one is
 * found, its chunk stays at index 0, and ReplaceDfuCertificate relies on that. LayoutItems is set
 * only on the layout path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using CyveZo.Ratatosk.DeviceUpdate;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using FormFactor = CyveZo.XPlatform.BleIdentifier.FormFactor;

namespace CyveZo.Ratatosk.NvramLayout
{
    [CLSCompliant(false)]
    public class DeviceUpdatePackage
    {
        private const string XmlNodeName = "UpdatePackage";
        private const string XmlFirmwareVersionNodeName = "FirmwareVersion";
        /// <summary>
        /// Null for packages loaded from JSON or XML until a DFU certificate is found in the first
        /// chunk; the DfuCertificateLayoutItem setter replaces it.
        /// </summary>
        private CertificateConfiguration _certificateConfiguration;
        /// <summary>
        /// Set up front by the layout constructor; on the other paths CertificateChunk creates it
        /// lazily.
        /// </summary>
        private DeviceUpdateChunk certificateChunk;
        /// <summary>
        /// Order matters: when a DFU certificate is present, its chunk is at index 0.
        /// </summary>
        private readonly List<DeviceUpdateChunk> chunks = new List<DeviceUpdateChunk>();

        #region Constructors

        /// <summary>
        /// Used only by FromXml, which fills the certificate, version and chunks itself.
        /// </summary>
        private DeviceUpdatePackage()
        {
        }

        public DeviceUpdatePackage(Certificate certificate, StorageLayout storageLayout, IEnumerable<string> names)
            : this(new CertificateConfiguration(certificate), storageLayout, names)
        {
        }

        public DeviceUpdatePackage(CertificateConfiguration certificateConfiguration, StorageLayout storageLayout, IEnumerable<string> names)
            : this(certificateConfiguration, storageLayout.Platform, GetLayoutItemsFromNames(storageLayout, names))
        {
        }

        public DeviceUpdatePackage(Certificate certificate, Platform platform, IEnumerable<LayoutItem> items)
            : this(new CertificateConfiguration(certificate), platform, items)
        {
        }

        public DeviceUpdatePackage(CertificateConfiguration certificateConfiguration, Platform platform, IEnumerable<LayoutItem> items)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (platform == null) throw new ArgumentNullException("platform");
            _certificateConfiguration = certificateConfiguration ?? throw new ArgumentNullException("certificateConfiguration");
            Certificate = certificateConfiguration.FirmwareCertificate ?? throw new ArgumentNullException("FirmwareCertificate");
            // The certificate chunk targets address 0 and is kept out of the chunks list. It is
            // emitted through CertificateChunk, not Chunks.
            certificateChunk = new DeviceUpdateChunk(0, Certificate.ToBytes(), true, false);
            // LayoutItems must be set before ConstructChunks, which reads it both for the DFU
            // update table and for the chunk runs.
            LayoutItems = OrderItems(items, platform);
            ConstructChunks(platform);
        }

        public DeviceUpdatePackage(FirmwareUpdateData firmwareUpdateData)
        {
            if (firmwareUpdateData == null) throw new ArgumentNullException("firmwareUpdateData");

            FirmwareVersion = firmwareUpdateData.FirmwareVersion;

            byte[] certificateRawData = firmwareUpdateData.GetFirmwareCertificateRawData();
            if (certificateRawData == null) throw new LayoutException("Missing certificate data.");
            using (var certificateStream = new MemoryStream(certificateRawData.Skip(6).ToArray()))
            {
                Certificate = Certificate.Parse(certificateStream);
            }
            chunks = firmwareUpdateData.FirmwareChunks.Select(chunk => new DeviceUpdateChunk(chunk)).ToList();
            // Certificate must already be set here, because the DfuCertificateLayoutItem setter
            // builds a new configuration from it.
            TryReadDfuCertificateFromFirstChunk(this);
            if (DfuCertificateLayoutItem == null)
            {
                chunks = chunks.OrderBy(chunk => chunk.DestinationAddress).ToList();
            }
            else
            {
                // Only the remaining chunks are sorted by destination address; the DFU chunk is
                // put back at index 0. Example: chunks at 0x800 (DFU), 0x300 and 0x100 become
                // 0x800, 0x100, 0x300.
                var dfuChunk = chunks[0];
                chunks.Remove(dfuChunk);
                chunks = chunks.OrderBy(chunk => chunk.DestinationAddress).ToList();
                chunks.Insert(0, dfuChunk);
            }
        }

        #endregion

        #region Properties

        public Certificate Certificate { get; private set; }

        [JsonIgnore]
        public CertificateLayoutItem DfuCertificateLayoutItem
        {
            // Null-conditional because _certificateConfiguration stays unset on the JSON and XML
            // paths until a DFU certificate is detected.
            get { return _certificateConfiguration?.DfuCertificateLayoutItem; }
            private set { _certificateConfiguration = new CertificateConfiguration(Certificate, value); }
        }

        [JsonIgnore]
        public ReadOnlyCollection<LayoutItem> LayoutItems { get; }

        public DeviceUpdateChunk CertificateChunk
        {
            // Built on first use for loaded packages; the layout constructor creates it up front.
            get { return certificateChunk ?? (certificateChunk = new DeviceUpdateChunk(0, Certificate.ToBytes(), true, false)); }
        }

        public ReadOnlyCollection<DeviceUpdateChunk> Chunks
        {
            get { return chunks.AsReadOnly(); }
        }

        public string FirmwareVersion { get; set; }

        #endregion

        #region Methods

        public XElement ToXml()
        {
            // FirmwareVersion may be null here, in which case the element is written empty.
            var xml = new XElement(XmlNodeName, new XElement(XmlFirmwareVersionNodeName, FirmwareVersion));

            if (Certificate != null)
            {
                xml.Add(Certificate.ToXml());
            }

            // Chunks are written in list order. A DFU chunk at index 0 is therefore the first
            // DeviceUpdateChunk element, and FromXml's probe finds it again.
            foreach (var chunk in chunks)
            {
                xml.Add(chunk.ToXml());
            }

            return xml;
        }

        /// <summary>
        /// Uses the version passed in, not the FirmwareVersion property. The certificate chunk's
        /// data is added as the firmware certificate, followed by every chunk in Chunks order.
        /// </summary>
        public string ToJson(string firmwareVersion, FormFactor formFactor, HardwarePlatform hw, Brand brand)
        {
            if (firmwareVersion == null) throw new ArgumentNullException("firmwareVersion");
            FirmwareUpdateData firmwareData = new FirmwareUpdateData
            {
                FirmwareVersion = firmwareVersion,
                FormFactorType = formFactor,
                HardWareConfiguration = hw,
                BrandInfo = brand
            };
            firmwareData.AddFirmwareCertificate(CertificateChunk.Data);

            firmwareData.FirmwareChunks = Chunks.Select(x => x.ToFirmwareChunkData()).ToList();
            var package = new FirmwareUpdatePackageData
            {
                FirmwareData = firmwareData
            };

            // Null properties are left out of the JSON output.
            return JsonConvert.SerializeObject(package, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        public void SaveAsJson(string firmwareVersion, FormFactor formFactor, HardwarePlatform hw, Brand brand, string jsonFileName)
        {
            if (jsonFileName == null) throw new ArgumentNullException("jsonFileName");
            if (firmwareVersion == null) throw new ArgumentNullException("firmwareVersion");

            File.WriteAllText(jsonFileName, ToJson(firmwareVersion, formFactor, hw, brand), Encoding.UTF8);
        }

        public static DeviceUpdatePackage FromJson(string jsonPackagePath)
        {
            // A missing file raises ArgumentException before any read. Otherwise the whole file is
            // read and its FirmwareData is passed to the loading constructor.
            if (!File.Exists(jsonPackagePath)) throw new ArgumentException($"The json file {jsonPackagePath} does not exist!");
            return new DeviceUpdatePackage(File.ReadAllText(jsonPackagePath).Deserialize<FirmwareUpdatePackageData>().FirmwareData);
        }

        public static DeviceUpdatePackage FromXml(XElement xml)
        {
            if (xml == null) throw new ArgumentNullException("xml");

            var package = new DeviceUpdatePackage();

            // The Certificate element is required, while FirmwareVersion is optional and stays
            // null when absent.
            var certificateXml = xml.Element("Certificate");
            if (certificateXml == null) throw new LayoutException("Missing tag {0} in Xml.", "Certificate");

            var firmwareVersionXml = xml.Element(XmlFirmwareVersionNodeName);
            if (firmwareVersionXml != null)
            {
                package.FirmwareVersion = firmwareVersionXml.Value;
            }
            package.Certificate = Certificate.FromXml(certificateXml);
            package.chunks.Clear();
            // Chunks keep document order; unlike on the JSON path, they are not re-sorted.
            foreach (var chunkXml in xml.Elements("DeviceUpdateChunk"))
            {
                package.chunks.Add(DeviceUpdateChunk.FromXml(chunkXml));
            }
            TryReadDfuCertificateFromFirstChunk(package);

            return package;
        }

        public FirmwareUpdatePackageData GenerateFirmwareUpdatePackage(FirmwareUpdateData firmwareUpdateData)
        {
            // Unlike ToJson, this takes the version from the FirmwareVersion property, so a
            // package built from layout items needs that property set first. The other metadata
            // fields are copied from the argument.
            if (string.IsNullOrEmpty(FirmwareVersion)) throw new InvalidOperationException("Missing the FirmwareVersion");
            if (firmwareUpdateData == null) throw new ArgumentNullException("firmwareUpdateData");

            FirmwareUpdateData firmwareData = new FirmwareUpdateData
            {
                AlgoPlatform = firmwareUpdateData.AlgoPlatform,
                BatterySize = firmwareUpdateData.BatterySize,
                BrandInfo = firmwareUpdateData.BrandInfo,
                FormFactorType = firmwareUpdateData.FormFactorType,
                HardWareConfiguration = firmwareUpdateData.HardWareConfiguration,
                MicConfiguration = firmwareUpdateData.MicConfiguration,
                Extension = firmwareUpdateData.Extension,
                WirelessConfiguration = firmwareUpdateData.WirelessConfiguration,
                FirmwareVersion = FirmwareVersion
            };
            firmwareData.AddFirmwareCertificate(CertificateChunk.Data);

            firmwareData.FirmwareChunks = Chunks.Select(x => x.ToFirmwareChunkData()).ToList();

            return new FirmwareUpdatePackageData { FirmwareData = firmwareData };
        }

        public void ReplaceDfuCertificate(CertificateLayoutItem certificateLayoutItem)
        {
            if (certificateLayoutItem == null) throw new ArgumentNullException("certificateLayoutItem");
            if (!(certificateLayoutItem.Certificate is DfuCertificate)) throw new InvalidOperationException("certificateLayoutItem does not contain a DfuCertificate");
            if (chunks.IsNullOrEmpty()) throw new InvalidOperationException("No chunks containing DfuCertificate exists");
            var currentChunk = chunks[0];
            // The replacement must decompress to the same length as the current first chunk, so
            // chunk sizes and addresses stay unchanged. It is stored at the same destination
            // address.
            if (currentChunk.Decompress().Length != certificateLayoutItem.RawData.Length)
                throw new InvalidOperationException("The size of certificateLayoutItem does not match first chunk");
            chunks[0] = new DeviceUpdateChunk(currentChunk.DestinationAddress, certificateLayoutItem.RawData, true, true);
        }

        #endregion

        #region Helpers

        private void ConstructChunks(Platform platform)
        {
            // The DFU chunk, if any, is added before all data chunks, so it sits at index 0.
            if (_certificateConfiguration.DfuCertificate != null)
            {
                CreateDfuCertificateChunk(platform);
            }
            var chunkDictionary = new Dictionary<int, byte[]>();
            var bytes = new List<byte>();
            // -1 marks that no run has started yet.
            var lastAddr = -1;
            foreach (var item in LayoutItems)
            {
                var logicalAddress = GetLogicalAddress(item, platform);
                if (lastAddr == -1)
                {
                    lastAddr = logicalAddress;
                }
                else
                {
                    // A new run starts whenever an item does not begin exactly where the current
                    // run ends. Example: items at 0x100 (0x20 bytes) and 0x120 (0x10 bytes) form
                    // one 0x30-byte run at 0x100, and an item at 0x200 starts a new run. Two runs
                    // with the same start address make Dictionary.Add throw ArgumentException.
                    if (lastAddr + bytes.Count != logicalAddress)
                    {
                        chunkDictionary.Add(lastAddr, bytes.ToArray());
                        bytes.Clear();
                        lastAddr = logicalAddress;
                    }
                }
                bytes.AddRange(item.RawData);
            }
            // Stores the last run; with no items, nothing is added.
            if (bytes.Any())
            {
                chunkDictionary.Add(lastAddr, bytes.ToArray());
            }
            foreach (var keyValuePair in chunkDictionary)
            {
                var chunkAddress = keyValuePair.Key;
                var chunkBytes = keyValuePair.Value;
                int copyIndex = 0;
                // Each run is cut into chunks of at most 4096 bytes at increasing addresses.
                // Example: a 10000-byte run at 0x1000 gives chunks of 4096, 4096 and 1808 bytes at
                // 0x1000, 0x2000 and 0x3000.
                while (copyIndex < chunkBytes.Length)
                {
                    var copyLength = chunkBytes.Length - copyIndex;
                    if (copyLength > 4096) copyLength = 4096;
                    chunks.Add(new DeviceUpdateChunk(chunkAddress, chunkBytes.Skip(copyIndex).Take(copyLength).ToArray()));
                    chunkAddress = chunkAddress + copyLength;
                    copyIndex = copyIndex + copyLength;
                }
            }
        }

        private void CreateDfuCertificateChunk(Platform platform)
        {
            var dfuCertificate = _certificateConfiguration.DfuCertificate ?? throw new InvalidOperationException("Cannot create DFU certificate chunk because DfuCertificate is null");
            // The update table lists each layout item's logical address and size. The hash covers
            // the RawData of all items joined in LayoutItems order. Both must be set before the
            // certificate's bytes are taken for the chunk.
            dfuCertificate.SetDfuUpdateTableContent(LayoutItems.Select(item => new KeyValuePair<uint, uint>((uint)GetLogicalAddress(item, platform), (uint)item.Size)).ToList());
            var hashingAlgoritm = dfuCertificate.HashingAlgorithm();
            dfuCertificate.DfuHash = hashingAlgoritm.ComputeHash(LayoutItems.SelectMany(it => it.RawData).ToArray());

            // The certificate is assigned to the layout item before its RawData is read, so the
            // chunk carries the table and hash just set.
            DfuCertificateLayoutItem.Certificate = dfuCertificate;
            chunks.Add(new DeviceUpdateChunk(GetLogicalAddress(DfuCertificateLayoutItem, platform), DfuCertificateLayoutItem.RawData, true, true));
        }

        private static void TryReadDfuCertificateFromFirstChunk(DeviceUpdatePackage package)
        {
            // Any failure, including an empty chunks list or unreadable data, is swallowed and
            // leaves no DFU certificate recorded.
            try
            {
                var layoutItem = new CertificateLayoutItem();
                layoutItem.Read(package.chunks[0].Decompress());
                if (layoutItem.Certificate is DfuCertificate)
                {
                    package.DfuCertificateLayoutItem = layoutItem;
                }
            }
            catch { }
        }

        private static IEnumerable<LayoutItem> GetLayoutItemsFromNames(StorageLayout storageLayout, IEnumerable<string> names)
        {
            var result = new List<LayoutItem>();
            // Names keep their given order, and a repeated name adds its item again; OrderItems
            // re-sorts the result afterwards.
            foreach (var name in names)
            {
                if (!storageLayout.LayoutItems.ContainsKey(name)) throw new LayoutException("Unable to find layout item {0}", name);
                result.Add(storageLayout.LayoutItems[name]);
            }
            return result;
        }

        private static ReadOnlyCollection<LayoutItem> OrderItems(IEnumerable<LayoutItem> layoutItems, Platform platform)
        {
            // OrderBy is stable, so items with equal logical addresses keep their input order.
            return layoutItems.OrderBy(i => i.StartAddress + platform.MemorySpaces[i.MemorySpace].BaseAddress).ToList().AsReadOnly();
        }

        private static int GetLogicalAddress(LayoutItem layoutItem, Platform platform)
        {
            return layoutItem.StartAddress + platform.MemorySpaces[layoutItem.MemorySpace].BaseAddress;
        }

        #endregion
    }
}
