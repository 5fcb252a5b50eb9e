/*
 * Moves DFS calibration between blackboard properties, the DFS and telecoil layout items, a hex
 * text form and the device. The Create and Write methods copy a calibration from properties into a
 * layout item. Dump and PumpToBlackboard turn the DFS item's serialized block into, and back from,
 * uppercase hex followed by a big-endian CRC32. The Save methods send feature data and then the
 * layout item's bytes over the channel, and their Protocols and Override attributes name a legacy
 * and a BLE variant. Each layout item is looked up on every call, so a method always works on the
 * item the blackboard holds at that moment.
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
namespace CyveZo.Algorithm.Dooku1 {
    public class DfsInitData : BlackboardComponent
    {
        [Hidden]
        public void CreateDfsInitLayoutItem()
        {
            // Replaces the item's calibration with the one held in properties. The device bytes
            // follow only once the item serializes it, through SetRawData or BeforeWrite.
            var dfsLayout = Blackboard.LayoutItems.DfsLayoutItem();
            dfsLayout.SetDfsCalibration(Blackboard.Properties.GetDfsInitData());
        }

        [Hidden]
        public void WriteTeleCoilData()
        {
            var dfsLayout = Blackboard.LayoutItems.TeleCoilDfsInitLayoutItem();
            dfsLayout.SetTelecoilCalibration(Blackboard.Properties.GetTelecoilInitData());
        }

        [Hidden]
        public string Dump()
        {
            var items = Blackboard.LayoutItems.DfsLayoutItem().DfsInitDataBlock;
            // The CRC covers only the serialized calibration block. PumpToBlackboard uses the same
            // initial value and polynomial, so a Dump string can be pumped back in.
            var crcTemp = Crc32.Compute(initial:0xBAADF00D, polynomial:0x02340BCD, bytes:items.ToArray());

            var frame = items.Concat(UInt32ToBigIndianBytes(crcTemp));
            // BitConverter gives uppercase pairs separated by dashes, and removing the dashes
            // leaves two hex characters per byte. For example, bytes 0x0A,0xFF become "0AFF".
            return BitConverter.ToString(frame.ToArray()).Replace("-", "");
        }
        
        public static IEnumerable<byte> UInt32ToBigIndianBytes(uint x)
        {
            // Most significant byte first: 0x12345678 gives 0x12, 0x34, 0x56, 0x78.
            return new []
            {
                (byte) ((x >> 24) & 0xFF),
                (byte) ((x >> 16) & 0xFF),
                (byte) ((x >> 8) & 0xFF),
                (byte) ( x & 0xFF)

            };

        }

        [Hidden]
        public void PumpToBlackboard(string dfsInitData)
        {
            var dfsItems = Blackboard.LayoutItems.DfsLayoutItem();
            
            var numBytesInHexLine = 2; // an element of hex data contain two characters
            var dataInBytes = new Collection<byte>();
            // Integer division drops a trailing odd character, so "0A1" parses only 0x0A. Each
            // pair is parsed as invariant-culture hex, and a pair that is not hex makes byte.Parse
            // throw FormatException.
            for (int i = 0, j = 0; i < dfsInitData.Length / numBytesInHexLine; i++, j += numBytesInHexLine)
            {
                dataInBytes.Add(byte.Parse(dfsInitData.Substring(j, numBytesInHexLine), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }

            // The last four bytes are the CRC that came with the string. Everything before them is
            // the calibration payload, and the CRC is recomputed over that payload.
            var tempCrc = dataInBytes.Skip(dataInBytes.Count - 4).ToArray();
            var tempArray = dataInBytes.Take(dataInBytes.Count - 4).ToArray();
            var crcCal = UInt32ToBigIndianBytes(Crc32.Compute(initial: 0xBAADF00D, polynomial: 0x02340BCD, bytes: tempArray)).ToArray();
            var count = dataInBytes.Count - 4;
            // Length is checked before the CRC, so a string of the wrong size reports a length
            // error even if its CRC is also wrong. A valid string has 2 * (DfsCalibration.Size +
            // 4) hex characters.
            if (DfsCalibration.Size != count)
            {
                throw new ArgumentException("Wrong length of the string");
            }

            // Compares byte by byte in big-endian order, which is the layout Dump appends.
            if (crcCal[0] != tempCrc[0] || crcCal[1] != tempCrc[1] || crcCal[2] != tempCrc[2] || crcCal[3] != tempCrc[3])
            {
                throw new ArgumentException("Wrong CRC in the string");
            }

            var data = dataInBytes.Take(dataInBytes.Count - 4);
            // The pump count is read before the block is replaced, because the setter deserializes
            // into the same calibration object that backs PumpCount. The increment is then applied
            // to that earlier value.
            var entries = dfsItems.PumpCount;
            dfsItems.DfsInitDataBlock = data.ToList();
            dfsItems.PumpCount = entries + 1;
            // Properties receive the copy returned by GetDfsCalibration, not the item's own
            // calibration instance.
            Blackboard.Properties.SetDfsInitData(dfsItems.GetDfsCalibration());
        }

        [Hidden]
        public void Reset()
        {
            var dfsLayout = Blackboard.LayoutItems.DfsLayoutItem();
            // Reset swaps in a default calibration, and pushing a copy of it to properties keeps
            // them in step with the item.
            dfsLayout.Reset();
            Blackboard.Properties.SetDfsInitData(dfsLayout.GetDfsCalibration());
        }

        private static FeatureDataItem CreateFeatureData(HearingInstrument hi, DfsFeatureType dfsFeatureType)
        {
            // Get a list of standard features
            Func<StandardFeatureProperty, bool> stdFeaturePredicate = sf => !sf.Name.StartsWith("Tcdfs"); // Not Telecoil
            string featureDataName = "DfsFeatureData";
            // Telecoil features are the standard features whose names start with "Tcdfs", and the
            // plain DFS set is every other standard feature. Each set gets its own feature-data
            // name.
            if (dfsFeatureType == DfsFeatureType.TeleCoilDfs)
            {
                stdFeaturePredicate = sf => sf.Name.StartsWith("Tcdfs");
                featureDataName = "TeleCoilDfsFeatureData";
            }
            
            
            var dfsFeature = FeatureDataBuilder.CreateFeatureDataForProgramType(hi, ProgramType.SoundProcessing, stdFeaturePredicate);

            // Only the Second element of the created pair is returned.
            return dfsFeature.CreateTableAndDataSpecial(hi.StorageLayout, featureDataName).Second;
        }

        [Hidden]
        public void SaveDfsData(Channel channel, HearingInstrument hi)
        {
            // Base save entry point, named by the Override attributes on the protocol-specific
            // methods below. This body itself only throws BlackboardException.
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        [Protocols(Protocols.Bpk | Protocols.HiPro)]
        [Override(nameof(DfsInitData) + "." + nameof(SaveDfsData))]
        [Hidden]
        public void LegacySaveDfsData(Channel channel, HearingInstrument hi)
        {
            // Write the Dfs algorithm Feature data
            var dfsFeatureData = CreateFeatureData(hi, DfsFeatureType.Dfs);
            // Feature data is written before the layout item.
            dfsFeatureData.Write(channel);

            var dfsLayout = Blackboard.LayoutItems.DfsLayoutItem();
            dfsLayout.Write(channel);
        }

        [Protocols(Protocols.Ble)]
        [Override(nameof(DfsInitData) + "." + nameof(SaveDfsData))]
        [Hidden]
        public void BleSaveDfsData(Channel channel, HearingInstrument hi)
        {
            // Needed to handle BLE 4.2
            hi.StopRunningProgram(channel);

            // Write the Dfs algorithm Feature data
            var dfsFeatureData = CreateFeatureData(hi, DfsFeatureType.Dfs);
            // Unlike the legacy path, the BLE path sends the feature data's raw bytes through a
            // GATT large-buffer write to the FeatureData characteristic.
            channel.WriteGattLargeBuffer((short) FittingGattCharacteristics.FeatureData, dfsFeatureData.RawData, true);

            var dfsLayout = Blackboard.LayoutItems.DfsLayoutItem();
            // RawData is sent directly here, so SetRawData must run first to serialize the current
            // calibration into it.
            dfsLayout.SetRawData();
            channel.WriteGattLargeBuffer((short) FittingGattCharacteristics.DfsData, dfsLayout.RawData, true);
        }

        [Hidden]
        public void SaveTcDfsData(Channel channel, HearingInstrument hi)
        {
            // Base telecoil save entry point, named by the Override attributes below. This body
            // only throws BlackboardException.
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        [Protocols(Protocols.Bpk | Protocols.HiPro)]
        [Override(nameof(DfsInitData) + "." + nameof(SaveTcDfsData))]
        [Hidden]
        public void LegacySaveTcDfsData(Channel channel, HearingInstrument hi)
        {
            // Write the TcDfs algorithm Feature data
            var tcDfsFeatureData = CreateFeatureData(hi, DfsFeatureType.TeleCoilDfs);
            // Same order as the DFS path: telecoil feature data first, then the telecoil layout
            // item.
            tcDfsFeatureData.Write(channel);

            var tcDfsLayout = Blackboard.LayoutItems.TeleCoilDfsInitLayoutItem();
            tcDfsLayout.Write(channel);
        }

        [Protocols(Protocols.Ble)]
        [Override(nameof(DfsInitData) + "." + nameof(SaveTcDfsData))]
        [Hidden]
        public void BleSaveTcDfsData(Channel channel, HearingInstrument hi)
        {
            // Needed to handle BLE 4.2
            hi.StopRunningProgram(channel);

            // Write the TcDfs algorithm Feature data
            var tcDfsFeatureData = CreateFeatureData(hi, DfsFeatureType.TeleCoilDfs);
            channel.WriteGattLargeBuffer((short) FittingGattCharacteristics.TCFeatureData, tcDfsFeatureData.RawData, true);

            var tcDfsLayout = Blackboard.LayoutItems.TeleCoilDfsInitLayoutItem();
            // Serializes the telecoil calibration into RawData before it is sent to the TcDfsData
            // characteristic.
            tcDfsLayout.SetRawData();
            channel.WriteGattLargeBuffer((short) FittingGattCharacteristics.TcDfsData, tcDfsLayout.RawData, true);
        }

        /// <summary>
        /// Selects which standard features and which feature-data name CreateFeatureData uses.
        /// </summary>
        private enum DfsFeatureType
        {
            Dfs,
            TeleCoilDfs
        }
    }
}
