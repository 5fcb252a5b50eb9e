/*
 * Reads a named group of firmware variables from a device in one request and decodes them into a
 * typed result object. ReadFromDevice finds the requested result type in one of two static tables.
 * The entry's position is the list ID sent to the device. It resolves each symbol to a firmware
 * variable and totals the bytes to expect. Over BLE, CheckNotification fills shared instance
 * fields while BleReadSymbols polls them; on other protocols LegacyReadSymbols reads a memory
 * buffer. Both paths trigger the read with a DSP command and clear it afterwards, and CombineBytes
 * splits the bytes into per-symbol values passed to the result's Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Algorithm.Dooku3
{
    public class BleDirectReadHandler : BlackboardComponent
    {
        private readonly AlgoLogger _logger = new AlgoLogger();

        /// <summary>
        /// Set by CheckNotification once the collected byte count equals the size announced in the
        /// header packet; BleReadSymbols polls it in its wait loop.
        /// </summary>
        private bool _isCompleted;
        /// <summary>
        /// 0 while waiting for a header packet carrying the expected list ID, 1 while appending
        /// continuation packets; no other value is ever assigned.
        /// </summary>
        private int _receiveState;
        private int _receivedSize;
        /// <summary>
        /// Payload size announced by the header packet: its first two bytes read as an unsigned
        /// 16-bit number, minus 2.
        /// </summary>
        private int _receivedExpectedSize;
        private List<byte> _receivedBytes;
        /// <summary>
        /// List ID of the current BLE read; only its low byte is compared with byte 3 of a header
        /// packet.
        /// </summary>
        private short _commandIdValue;

        /// <summary>
        /// Builds the two symbol tables. An entry's position is the list ID sent to the device, so
        /// the null-type entries at positions 0 and 6 hold later IDs in place, and inserting or
        /// removing an entry shifts every following ID. A name suffix ';N' reads N words and ':K'
        /// reads one word. The firmware variable is the text before the first '.' or ';'.
        /// </summary>
        static BleDirectReadHandler()
        {
            var symbolList = new List<(Type type, string readList, string[] symbolsToLoad)>();
            symbolList.Add((null, string.Empty, Array.Empty<string>()));
            symbolList.Add((typeof(EnvironmentalClassifierSymbolList), "environmental_classifier_readsymbol_list",
                new[]
                {
                    "noise_detector_probability", "broad_band_power_smoothed",
                    "environmental_classifier_class_probabilities",
                }));
            symbolList.Add((typeof(UiCalibrationSymbolList), "ui_calibration_readsymbol_list", new[]
            {
                "ui_min_gain", "ui_max_soft_gain", "ui_max_med_gain", "ui_max_loud_gain", "ui_max_agco_kneep",
                "ui_syscal",
            }));
            symbolList.Add((typeof(PnrReadSymbolList), "pnr_readsymbol_list", new[]
            {
                "pnr_gain_out", "agci_power", "osAudioMuted",
            }));
            symbolList.Add((typeof(MelodyDoneReadSymbolList), "melody_done_readsymbol_list", new[]
            {
                "melody_done",
            }));
            symbolList.Add((typeof(WnrReadSymbolList), "wnr_readsymbol_list", new[]
            {
                "wnr_alpha", "wnr_mic1pow", "wnr_mic2pow",
            }));
            symbolList.Add((null, string.Empty, Array.Empty<string>()));
            symbolList.Add((typeof(TcngReadSymbolList), "tcng_read_symbol_List", new[]
            {
                "tcng_power",
            }));
            symbolList.Add((typeof(WarpCalibrationSymbolList), "warpcal_readsymbol_list", new[]
            {
                "warp_appcal;12", "osIfSmartConnPresent", "osIfRieData.recProductionOffset:4",
                "osIfRieData.micProductionOffset:3", "osIf_DnnAvailable",
            }));
            symbolList.Add((typeof(DnrReadSymbolList), "dnr_readsymbol_list", new[]
            {
                "dnr_gain_chain", "agci_power", "osAudioMuted",
            }));
            SymbolList = symbolList;

            // Used instead of the first table when the blackboard's program type is
            // DfsInitialization. The eight Response3Part entries share one symbol and differ only
            // in position, so each is requested with its own list ID.
            symbolList = new List<(Type type, string readList, string[] symbolsToLoad)>();
            symbolList.Add((null, string.Empty, Array.Empty<string>()));
            symbolList.Add((typeof(ProgressSymbolList), "progress_list", new[] { "init_scnt_end", "init_scnt" }));
            symbolList.Add((typeof(Response1List), "response_1_list", new[] { "init_response_1" }));
            symbolList.Add((typeof(Response2List), "response_2_list", new[] { "init_response_2" }));
            symbolList.Add((typeof(Response3Part1List), "response_3_1_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(Response3Part2List), "response_3_2_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(Response3Part3List), "response_3_3_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(Response3Part4List), "response_3_4_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(Response3Part5List), "response_3_5_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(Response3Part6List), "response_3_6_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(Response3Part7List), "response_3_7_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(Response3Part8List), "response_3_8_list", new[] { "init_response_3;512" }));
            symbolList.Add((typeof(ImpulseResponseList), "impulse_response_list", new[] { "init_impulse_response" }));
            symbolList.Add((typeof(StatusSymbolList), "status_list",
                new[] { "init_roundtrip_delay", "init_scnt_end", "init_scale" }));
            symbolList.Add((typeof(StatusLogSymbolList), "status_log_list", new[] { "init_quality_achieved" }));
            SymbolListDfsInitialization = symbolList;
        }

        /// <summary>
        /// Resets the direct-read command to an empty payload and pushes that change. The read
        /// methods call it on their success, timeout and mismatch paths after triggering.
        /// </summary>
        private static void ClearSynchronizer(Channel channel, short directReadCommandId,
            BlackboardSynchronizer synchronizer)
        {
            var dspCommand = new DspCommand(directReadCommandId, false, new short[0]);
            synchronizer.Update(dspCommand, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);
        }

        /// <summary>
        /// Synchronizes once before updating, so earlier pending changes go out in a separate
        /// incremental sync and the second sync carries the command with the list ID.
        /// </summary>
        private static void TriggerCustomCmd(Channel channel, short directReadCommandId, short listIdValue,
            BlackboardSynchronizer synchronizer)
        {
            var dspCommand = new DspCommand(directReadCommandId, false, new short[] { listIdValue });

            synchronizer.Synchronize(channel, SynchronizationType.Incremental);
            synchronizer.Update(dspCommand, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);
        }

        /// <summary>
        /// Resets the receive state and subscribes to notifications before triggering, so no reply
        /// packet arrives while unobserved. It then waits for CheckNotification to mark completion.
        /// The subscription is removed and the command cleared before the byte count is checked, so
        /// a size mismatch still leaves the command cleared. The result holds only payload bytes,
        /// without the 4-byte header of the first packet.
        /// </summary>
        [Hidden]
        public byte[] BleReadSymbols(Channel channel, short directReadCommandId, short commandIdValue,
            int expectedAmountOfBytes)
        {
            _isCompleted = false;
            _receiveState = 0;
            _receivedSize = 0;
            _receivedExpectedSize = 0;
            _receivedBytes = new List<byte>();
            // Stored for CheckNotification, which matches header packets against it.
            _commandIdValue = commandIdValue;

            channel.SubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);

            var synchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);
            TriggerCustomCmd(channel, directReadCommandId, commandIdValue, synchronizer);

            // The method polls every 100 ms and gives up after 15 s. On timeout the notification
            // subscription is removed and the command is cleared before throwing.
            var startTime = DateTime.Now;
            while (!_isCompleted)
            {
                if ((DateTime.Now - startTime).TotalMilliseconds > 15000) // 15 sec timeout
                {
                    channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);
                    ClearSynchronizer(channel, directReadCommandId, synchronizer);
                    throw new BlackboardException("timeout for reading symbols over BLE");
                }

                Thread.Sleep(100);
            }

            channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);

            ClearSynchronizer(channel, directReadCommandId, synchronizer);

            // The count CheckNotification accumulated is checked against the caller's total from
            // the symbol table, not only against the size the device announced.
            if (_receivedSize != expectedAmountOfBytes)
            {
                throw new BlackboardException(
                    $"received symbol array size does not match expected size");
            }

            return _receivedBytes.ToArray();
        }

        /// <summary>
        /// Sets the top bit of the list ID in the trigger, then reads the direct-read buffer as
        /// (expectedAmountOfBytes / 2) + 2 words: two header words plus the payload. For 48
        /// expected bytes it reads 26 words. Word 0 must equal the plain list ID, without the
        /// 0x8000 bit. Word 1 must be 24, since it is doubled before the comparison. The 4 header
        /// bytes are dropped from the returned array.
        /// </summary>
        [Hidden]
        public byte[] LegacyReadSymbols(Channel channel, short directReadCommandId, short commandIdValue,
            int expectedAmountOfBytes)
        {
            var synchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);
            TriggerCustomCmd(channel, directReadCommandId, (short)(commandIdValue | 0x8000), synchronizer);

            var symbol = Blackboard.Firmware.Variables["audio_directread_buffer"];

            var portOutputBuffer = MemoryBlock.CreateMemoryBlock(symbol.MemorySpace, symbol.Address,
                (expectedAmountOfBytes / 2) + 2);

            portOutputBuffer.Read(channel);

            if ((short)portOutputBuffer.Data.GetValue(0) != commandIdValue)
            {
                ClearSynchronizer(channel, directReadCommandId, synchronizer);
                throw new BlackboardException($"Received data does not match expected list ID");
            }

            if (((short)portOutputBuffer.Data.GetValue(1) * 2) != expectedAmountOfBytes)
            {
                ClearSynchronizer(channel, directReadCommandId, synchronizer);
                throw new BlackboardException($"Received symbol array size does not match expected size");
            }

            var returnarray = portOutputBuffer.GetBytes().Skip(4).ToArray();

            ClearSynchronizer(channel, directReadCommandId, synchronizer);

            return returnarray;
        }

        /// <summary>
        /// Runs for each BLE notification. In state 0 a packet is ignored unless it has at least 4
        /// bytes, byte 2 is 20 and byte 3 equals the list ID's low byte. Such a header packet gives
        /// the expected size (first two bytes via BitConverter in host byte order, minus 2) and
        /// contributes its bytes after byte 3. State 1 appends whole packets. Example: a header
        /// length of 50 expects 48 bytes; a 20-byte first packet adds 16, and packets of 20 and 12
        /// bytes then reach 48 and complete.
        /// </summary>
        [Hidden]
        public void CheckNotification(object sender, BleNotificationEventArgs args)
        {
            var packet = args.Value.ToArray();

            switch (_receiveState)
            {
                case 0:
                {
                    if (packet.Length >= 4 && packet[2] == 20 && packet[3] == (byte)_commandIdValue)
                    {
                        _receivedExpectedSize = BitConverter.ToUInt16(packet, 0) - 2;
                        _receivedSize += packet.Length - 4;
                        _receivedBytes.AddRange(packet.Skip(4));

                        if (_receivedSize == _receivedExpectedSize)
                        {
                            _isCompleted = true;
                        }
                        else
                        {
                            _receiveState = 1;
                        }
                    }

                    break;
                }
                case 1:
                {
                    _receivedSize += packet.Length;
                    _receivedBytes.AddRange(packet);

                    // Completion needs an exact match; if the total passes the expected size it
                    // never matches, and only the timeout in BleReadSymbols ends the wait.
                    if (_receivedSize == _receivedExpectedSize)
                    {
                        _isCompleted = true;
                        // Returns to state 0 so the next read starts by looking for a header
                        // packet.
                        _receiveState = 0;
                    }

                    break;
                }
                default:
                {
                    throw new Exception("Error in receiver state machine.");
                }
            }
        }

        /// <summary>
        /// Chooses the table by program type and finds the entry whose type equals symbolList's
        /// exact runtime type. Its index becomes the list ID, and First throws
        /// InvalidOperationException if no entry matches. The protocol picks the BLE or legacy
        /// read. The returned bytes are cut in table order, one slice per symbol, into the
        /// name-to-value map given to symbolList.Setup, and that same object is returned.
        /// </summary>
        [Hidden]
        public IDirectReadHandler ReadFromDevice(Channel channel, IDirectReadHandler symbolList)
        {
            _logger.Trace(channel.Side, $"Parameter {nameof(symbolList)} = {symbolList}");

            var currentSymbolList = SymbolList;
            if (Blackboard.ProgramType == ProgramType.DfsInitialization)
            {
                currentSymbolList = SymbolListDfsInitialization;
            }

            var variableList = new Dictionary<string, object>();

            var idx = currentSymbolList.FindIndex(s => s.type == symbolList.GetType());
            var (_, readList, symbolsToLoad) = currentSymbolList.First(s => s.type == symbolList.GetType());

            var undFolOld = symbolsToLoad.Select(symbolName =>
                new KeyValuePair<string, VariableSymbol>(symbolName,
                    Blackboard.Firmware.Variables[symbolName.Split(new char[] { '.', ';' })
                        .First()]));

            // The read-list variable's word count divided by 4 caps how many symbols are
            // requested; a 16-word list allows 4, so a fifth symbol in the table is dropped by the
            // Take below.
            var arraySize = Blackboard.Firmware.Variables[readList].WordCount / 4;

            var undFol = undFolOld.Take(arraySize).ToArray();

            // Holds a byte total: each symbol adds its word count times its transfer word size, so
            // 12 words in a 3-byte memory space add 12 × 4 = 48.
            var wordCountTotal = undFol.Aggregate(0, (w, n) => w + (ReadWordCount(n) * CalculateReadWordSize(n.Value.MemorySpace.WordSize)));
            var directReadCommandId = (short)Blackboard.Properties["DirectReadCommandId"].Value;
            var outputBytes = channel.CurrentProtocol == Protocols.Ble
                ? BleReadSymbols(channel, directReadCommandId, (short)idx,
                    wordCountTotal)
                : LegacyReadSymbols(channel, directReadCommandId, (short)idx,
                    wordCountTotal);

            idx = 0;

            foreach (var value in undFol)
            {
                var wordCount = ReadWordCount(value);
                var wordCountBytes = wordCount * CalculateReadWordSize(value.Value.MemorySpace.WordSize);

                // Only a ';N' suffix is removed from the key; '.' and ':' parts stay, so result
                // types look such values up under the full name.
                var key = value.Key.Contains(';') ? value.Key.Split(';').First() : value.Key;

                var parseValue = CombineBytes(outputBytes.GetRange(idx, wordCountBytes), wordCount,
                    value.Value.MemorySpace.WordSize);
                _logger.Debug(channel.Side, key + " = {0}", parseValue);
                variableList.Add(key, parseValue);

                // The offset advances by the same per-symbol byte size used for the total, keeping
                // each slice aligned with that total.
                idx += wordCountBytes;
            }

            symbolList.Setup(variableList);

            return symbolList;
        }

        /// <summary>
        /// A ';N' suffix gives N words; any ':' gives one word whatever number follows it;
        /// otherwise the firmware variable's own word count applies.
        /// </summary>
        private static int ReadWordCount(KeyValuePair<string, VariableSymbol> value)
        {
            if (value.Key.Contains(';'))
            {
                return Convert.ToInt32(value.Key.Split(';').Last());
            }
            
            if (value.Key.Contains(':'))
            {
                return 1;
            }

            return value.Value.WordCount;
        }

        /// <summary>
        /// Decodes wordCount signed words from the byte slice. Sizes 2 and 4 take bytes in pairs,
        /// low byte first, with the first pair as the high half. Other sizes are widened by
        /// CalculateReadWordSize, so 3 and 6 read 4- and 8-byte slots. One word returns a scalar
        /// and several return an array: short for size 2, int for sizes 3 and 4, long for size 6.
        /// </summary>
        private static object CombineBytes(IReadOnlyList<byte> bytesIn, int wordCount, int wordSize)
        {
            var words = new List<long>();

            if ((wordCount * wordSize) > bytesIn.Count)
            {
                throw new ArgumentException("Expected array length does not match the input array.");
            }

            if (wordSize == 2 || wordSize == 4)
            {
                for (var i = 0; i < (wordCount * wordSize); i += wordSize)
                {
                    // Bytes 01 02 03 04 give 0x0201 for size 2 and 0x02010403 for size 4.
                    var res = (long)bytesIn[i + 1];
                    res = (res << 8) | bytesIn[i];

                    if (wordSize == 4)
                    {
                        res = (res << 8) | bytesIn[i + 3];
                        res = (res << 8) | bytesIn[i + 2];
                    }

                    words.Add(res);
                }

                if (wordSize == 2)
                {
                    var t16 = new List<short>();
                    // Values above 32767 have 65536 subtracted, so 0xFFFF becomes -1.
                    words.ForEach(s => t16.Add(Convert.ToInt16(s > short.MaxValue ? s - (2 * (long)short.MaxValue + 1) - 1 : s)));
                    return (words.Count == 1) ? (object)t16.First() : t16.ToArray();
                }

                var t32 = new List<int>();
                // Values above int.MaxValue have 2^32 subtracted, so 0xFFFFFFFF becomes -1.
                words.ForEach(s => t32.Add(Convert.ToInt32(s > int.MaxValue ? s - (2 * (long)int.MaxValue + 1) - 1 : s)));
                return (words.Count == 1) ? (object)t32.First() : t32.ToArray();
            }
            else
            {

                wordSize = CalculateReadWordSize(wordSize);
                for (var i = 0; i < (wordCount * wordSize); i += wordSize)
                {
                    // A 4-byte slot yields a 24-bit value from bytes 1, 0 and 2, with byte 1 most
                    // significant, and byte 3 unused; an 8-byte slot continues with bytes 5, 4 and
                    // 6 for 48 bits, leaving bytes 3 and 7 unused.
                    var res = (long)bytesIn[i + 1];
                    res = (res << 8) | bytesIn[i];
                    res = (res << 8) | bytesIn[i + 2];

                    if (wordSize == 8)
                    {
                        res = (res << 8) | bytesIn[i + 5];
                        res = (res << 8) | bytesIn[i + 4];
                        res = (res << 8) | bytesIn[i + 6];
                    }

                    words.Add(res);
                }

                if (wordSize == 4)
                {
                    var t24 = new List<int>();
                    // Values above 2^23 − 1 have 2^24 subtracted, so 0xFFFFFF becomes -1.
                    words.ForEach(s => t24.Add(Convert.ToInt32(s > (1 << 23) - 1 ? s - ((1 << 24) - 1) - 1L : s)));
                    return (words.Count == 1) ? (object)t24.First() : t24.ToArray();
                }

                var t48 = new List<long>();
                // The same two's-complement step for 48 bits: values above 2^47 − 1 have 2^48
                // subtracted.
                words.ForEach(s => t48.Add(Convert.ToInt64(s > (1L << 47) - 1 ? s - (decimal)((1L << 48) - 1) - 1 : s)));
                return (words.Count == 1) ? t48.First() : (object)t48.ToArray();
            }
        }

        /// <summary>
        /// Maps a memory word size to the bytes each word takes in the read data: 3 becomes 4, 6
        /// becomes 8, any other size stays.
        /// </summary>
        private static int CalculateReadWordSize(int wordSize)
        {
            var wordSize1 = ((wordSize == 3) ? 4 : wordSize);
            return ((wordSize == 6) ? 8 : wordSize1);
        }

        public static readonly List<(Type type, string readList, string[] symbolsToLoad)> SymbolList;

        public static readonly List<(Type type, string readList, string[] symbolsToLoad)>
            SymbolListDfsInitialization;
    }
}
