/*
 * Moves DFS calibration between blackboard properties, the DFS and telecoil layout items, a hex
 * text form and the hearing instrument. The create and write commands copy calibration from
 * properties into the layout items. Dump and PumpToBlackboard turn the DFS item's serialized block
 * into, and back from, a hex string that ends in a four-byte CRC. Reset and PumpToBlackboard push
 * the item's state back into properties. The save commands build a feature data table with
 * CreateFeatureData, then send it followed by the layout item, so the item must be filled before a
 * save is issued.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.Ratatosk.Product.Specialized.LayoutItems;

namespace CyveZo.Algorithm.Dooku3
{
    public class DfsInitData : BlackboardComponent
    {
        /// <summary>
        /// CRC parameters shared by Dump and PumpToBlackboard; changing any of them makes strings
        /// produced before the change fail the CRC check in PumpToBlackboard.
        /// </summary>
        private const uint CrcPolynomial = 0xBAADF00D;
        private const uint CrcSeed = 0x02340BCD;
        /// <summary>
        /// Number of trailing bytes in the hex form that hold the CRC, matching the four bytes
        /// UInt32ToBigIndianBytes returns.
        /// </summary>
        private const int CrcLength = 4;

        [Hidden] public void CreateDfsInitLayoutItem()
        {
            // Replaces the item's calibration with the one held in properties, so properties must
            // be set before this runs, as FakeInit does.
            var dfsInitLayoutItem = Blackboard.LayoutItems.DfsLayoutItem();
            dfsInitLayoutItem.SetDfsCalibration(Blackboard.Properties.GetDfsInitData());
        }

        [Hidden] public void WriteTeleCoilData()
        {
            var teleCoilDfsInitLayoutItem = Blackboard.LayoutItems.TeleCoilDfsInitLayoutItem();
            teleCoilDfsInitLayoutItem.SetTelecoilCalibration(Blackboard.Properties.GetTelecoilInitData());
        }

        [Hidden]
        public string Dump()
        {
            // DfsInitDataBlock serializes the calibration on every read, so the dump reflects the
            // item's state at this moment.
            var data = Blackboard.LayoutItems.DfsLayoutItem().DfsInitDataBlock;
            var crcdata = Crc32.Compute(CrcPolynomial, CrcSeed, data.ToArray());
            // The CRC bytes follow the data most significant first, the same order
            // PumpToBlackboard compares them in.
            var t = data.Concat(UInt32ToBigIndianBytes(crcdata)).ToArray();
            // BitConverter.ToString gives uppercase pairs joined by dashes, e.g. bytes 0A FF
            // become "0A-FF"; removing the dashes leaves "0AFF", the form PumpToBlackboard parses.
            return BitConverter.ToString(t.ToArray()).Replace("-", "");
        }

        public static IEnumerable<byte> UInt32ToBigIndianBytes(uint x)
        {
            // Shifts each byte to the bottom and masks it off, most significant first: 0x12345678
            // yields 0x12, 0x34, 0x56, 0x78.
            return new[]
            {
                (byte) ((x >> 24) & 0xFF),
                (byte) ((x >> 16) & 0xFF),
                (byte) ((x >> 8) & 0xFF),
                (byte) (x & 0xFF)
            };
        }

        /// <summary>
        /// Parses a string in the form Dump emits and checks its length and CRC. Only after both
        /// checks pass does it load the bytes into the DFS item and mirror the result into
        /// properties. A failed check throws ArgumentException before the item is touched.
        /// </summary>
        [Hidden]
        public void PumpToBlackboard(string dfsInitData)
        {
            var dfsInitLayoutItem = Blackboard.LayoutItems.DfsLayoutItem();
            var decCode = new Collection<byte>();

            // Reads two hex digits per byte, so an odd trailing character is not parsed;
            // byte.Parse throws FormatException on a pair that is not hex.
            for (int i = 0, j = 0; i < dfsInitData.Length / 2; i++, j += 2)
            {
                decCode.Add(byte.Parse(dfsInitData.Substring(j, 2), NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture));
            }

            // The last four decoded bytes are the supplied CRC and the rest is data, e.g. 10
            // decoded bytes give 6 data bytes and 4 CRC bytes.
            var bytesCrcProvided = decCode.Skip(decCode.Count - CrcLength).ToArray();
            var bytesCrcCalculated = UInt32ToBigIndianBytes(Crc32.Compute(CrcPolynomial, CrcSeed,
                decCode.Take(decCode.Count - CrcLength).ToArray())).ToArray();
            // The data part must be exactly DfsCalibration.Size bytes; the layout item's padding
            // byte is not part of the string.
            if (DfsCalibration.Size != decCode.Count - CrcLength)
            {
                throw new ArgumentException("Wrong length of the string");
            }

            if (bytesCrcCalculated[0] != bytesCrcProvided[0] || bytesCrcCalculated[1] != bytesCrcProvided[1] ||
                bytesCrcCalculated[2] != bytesCrcProvided[2] || bytesCrcCalculated[3] != bytesCrcProvided[3])
            {
                throw new ArgumentException("Wrong CRC in the string");
            }

            var data = decCode.Take(decCode.Count - CrcLength);
            // PumpCount is captured before the block is assigned and set afterward, so the result
            // is the previous count plus one, whatever count the incoming bytes carry.
            var pumpCount = dfsInitLayoutItem.PumpCount;
            dfsInitLayoutItem.DfsInitDataBlock = data.ToList();
            dfsInitLayoutItem.PumpCount = pumpCount + 1;
            // Properties receive the result of GetDfsCalibration, not the item's own instance.
            Blackboard.Properties.SetDfsInitData(dfsInitLayoutItem.GetDfsCalibration());
        }

        /// <summary>
        /// Replaces the item's calibration with a fresh default and publishes it to properties, so
        /// the two stay in step.
        /// </summary>
        [Hidden]
        public void Reset()
        {
            var dfsInitLayoutItem = Blackboard.LayoutItems.DfsLayoutItem();
            dfsInitLayoutItem.Reset();
            Blackboard.Properties.SetDfsInitData(dfsInitLayoutItem.GetDfsCalibration());
        }

        /// <summary>
        /// Builds a sound-processing feature data table from the standard feature properties chosen
        /// by name. The telecoil variant takes names that start with "Tcdfs" and the DFS variant
        /// takes all others, each stored under its own configuration name. Only the data half of
        /// the returned pair is used.
        /// </summary>
        private static FeatureDataItem CreateFeatureData(HearingInstrument hi, DfsFeatureType dfsFeatureType)
        {
            Func<StandardFeatureProperty, bool> dfsFunc = sf => !sf.Name.StartsWith("Tcdfs");
            string configurationName = "DfsFeatureData";

            if (dfsFeatureType == DfsFeatureType.TeleCoilDfs)
            {
                dfsFunc = sf => sf.Name.StartsWith("Tcdfs");
                configurationName = "TeleCoilDfsFeatureData";
            }

            var pair = FeatureDataBuilder.CreateFeatureDataForProgramType(hi, ProgramType.SoundProcessing, dfsFunc)
                .CreateTableAndDataSpecial(hi.StorageLayout, configurationName);
            return pair.Second;
        }

        /// <summary>
        /// This base form always throws. The two methods below carry an Override attribute naming
        /// it, and each is tagged with a protocol set.
        /// </summary>
        [Hidden]
        public void SaveDfsData(Channel channel, HearingInstrument hi)
        {
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        /// <summary>
        /// Writes the feature data first, then the DFS layout item, each through its own Write
        /// call.
        /// </summary>
        [Protocols(Protocols.Bpk | Protocols.HiPro)]
        [Override("DfsInitData.SaveDfsData")]
        [Hidden]
        public void LegacySaveDfsData(Channel channel, HearingInstrument hi)
        {
            var featureData = CreateFeatureData(hi, DfsFeatureType.Dfs);
            featureData.Write(channel);
            var dfsInitLayoutItem = Blackboard.LayoutItems.DfsLayoutItem();
            dfsInitLayoutItem.Write(channel);
        }

        /// <summary>
        /// Stops the running program, then sends the feature data and the item's raw bytes as GATT
        /// large buffers 3 and 4. RawData is sent directly rather than through Write, so SetRawData
        /// first serializes the current calibration into it.
        /// </summary>
        [Protocols(Protocols.Ble)]
        [Override("DfsInitData.SaveDfsData")]
        [Hidden]
        public void BleSaveDfsData(Channel channel, HearingInstrument hi)
        {
            hi.StopRunningProgram(channel);
            var featureData = CreateFeatureData(hi, DfsFeatureType.Dfs);
            channel.WriteGattLargeBuffer(3, featureData.RawData, true);
            var dfsInitLayoutItem = Blackboard.LayoutItems.DfsLayoutItem();
            dfsInitLayoutItem.SetRawData();
            channel.WriteGattLargeBuffer(4, dfsInitLayoutItem.RawData, true);
        }


        /// <summary>
        /// Throwing base form for the telecoil save, matched by the two Override methods below in
        /// the same way as SaveDfsData.
        /// </summary>
        [Hidden]
        public void SaveTcDfsData(Channel channel, HearingInstrument hi)
        {
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        /// <summary>
        /// Telecoil counterpart of LegacySaveDfsData, built from the "Tcdfs" feature subset and the
        /// telecoil layout item.
        /// </summary>
        [Protocols(Protocols.Bpk | Protocols.HiPro)]
        [Override("DfsInitData.SaveTcDfsData")]
        [Hidden]
        public void LegacySaveTcDfsData(Channel channel, HearingInstrument hi)
        {
            var featureData = CreateFeatureData(hi, DfsFeatureType.TeleCoilDfs);
            featureData.Write(channel);
            var teleCoilDfsInitLayoutItem = Blackboard.LayoutItems.TeleCoilDfsInitLayoutItem();
            teleCoilDfsInitLayoutItem.Write(channel);
        }

        /// <summary>
        /// Telecoil counterpart of BleSaveDfsData on buffers 5 and 6, with the same explicit
        /// SetRawData before the raw send.
        /// </summary>
        [Protocols(Protocols.Ble)]
        [Override("DfsInitData.SaveTcDfsData")]
        [Hidden]
        public void BleSaveTcDfsData(Channel channel, HearingInstrument hi)
        {
            hi.StopRunningProgram(channel);
            var featureData = CreateFeatureData(hi, DfsFeatureType.TeleCoilDfs);
            channel.WriteGattLargeBuffer(5, featureData.RawData, true);
            var teleCoilDfsInitLayoutItem = Blackboard.LayoutItems.TeleCoilDfsInitLayoutItem();
            teleCoilDfsInitLayoutItem.SetRawData();
            channel.WriteGattLargeBuffer(6, teleCoilDfsInitLayoutItem.RawData, true);
        }


        /// <summary>
        /// Selects the feature-name filter and the configuration name in CreateFeatureData.
        /// </summary>
        private enum DfsFeatureType
        {
            Dfs,
            TeleCoilDfs
        }
    }
}
