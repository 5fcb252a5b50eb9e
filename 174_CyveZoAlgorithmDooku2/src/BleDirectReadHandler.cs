/*
 * Reads named groups of firmware symbols from the device and returns them as a name-to-value
 * dictionary. Over BLE, BleReadFromDevice picks a group from a static table and totals its byte
 * size. It then calls BleReadSymbols through the blackboard command table; that method sends a
 * direct-read DspCommand and polls while CheckNotification gathers notification PDUs into shared
 * instance fields. The gathered bytes are cut per symbol and decoded by CombineBytes. On the Bpk
 * and HiPro paths, LegacyReadFromDevice reads each variable on its own instead. Because receive
 * state lives in fields, a read on an instance has to finish before another starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

// ReSharper disable once CheckNamespace
namespace CyveZo.Algorithm.Dooku2
{
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "This class extends another class that implements an interface.")]
    [SuppressMessage("ReSharper", "EmptyConstructor", Justification = "This class serves as template and ease of reading, and extension of this class should be provided with a constructor.")]
    public class BleDirectReadHandler : BlackboardComponent
    {
        /// <summary>
        /// Set by CheckNotification once exactly the expected byte count has arrived;
        /// BleReadSymbols polls it.
        /// </summary>
        private bool _isCompleted;
        /// <summary>
        /// Receiver state: 0 waits for a first PDU with a matching header, and 1 appends every
        /// later notification as continuation data.
        /// </summary>
        private int _receiveState;
        private int _receivedSize;
        /// <summary>
        /// Payload length announced by the first PDU, minus its own two length bytes.
        /// </summary>
        private int _receivedExpectedSize;
        private List<byte> _receivedBytes;
        /// <summary>
        /// Only the low byte of this value is compared with byte 3 of the first PDU.
        /// </summary>
        private short _commandIdValue;

        /// <summary>
        /// Each entry maps a group name to its symbols, and its list index is sent to the device as
        /// the read id, so the order must stay fixed. A ";N" suffix reads N words and a ":K" suffix
        /// reads one word (the legacy path takes element K, counted from 1). The variable is looked
        /// up by the text before the first '.' or ';', so "osIfRieData.recProductionOffset:4" reads
        /// variable osIfRieData.
        /// </summary>
        public static readonly List<KeyValuePair<string, string[]>> SymbolList = new List<KeyValuePair<string, string[]>>
        {
            new KeyValuePair<string, string[]>(), // Empty first element to let list string and byte ID correspond to same array index
            new KeyValuePair<string, string[]>("environmental_classifier_readsymbol_list", new[] { "noise_detector_probability", "broad_band_power_smoothed", "environmental_classifier_class_probabilities" }),
            new KeyValuePair<string, string[]>("ui_calibration_readsymbol_list", new[] { "ui_min_gain", "ui_max_soft_gain", "ui_max_med_gain", "ui_max_loud_gain", "ui_max_agco_kneep", "ui_syscal" }),
            new KeyValuePair<string, string[]>("pnr_readsymbol_list", new[] { "pnr_gain_out", "agci_power", "osAudioMuted" }),
            new KeyValuePair<string, string[]>("melody_done_readsymbol_list", new[] { "melody_done" }),
            new KeyValuePair<string, string[]>("wnr_readsymbol_list", new[] { "wnr_alpha", "wnr_mic1pow", "wnr_mic2pow" }),
            new KeyValuePair<string, string[]>("afgc_plot_readsymbol_list", new[] { "afgc_loop_gain", "afgc_gain_correction" }),
            new KeyValuePair<string, string[]>("tcng_read_symbol_List", new[] { "tcng_power" }),
            new KeyValuePair<string, string[]>("warpcal_readsymbol_list", new[] { "warp_appcal;12", "osIfSmartConnPresent", "osIfRieData.recProductionOffset:4", "osIfRieData.micProductionOffset:3" })
        };

        /// <summary>
        /// Used by the BLE path instead of SymbolList when the program type is DfsInitialization;
        /// the ";512" suffixes make each response_3 entry a 512-word read of init_response_3.
        /// </summary>
        public static readonly List<KeyValuePair<string, string[]>> SymbolListDfsInitialization = new List<KeyValuePair<string, string[]>>
        {
            new KeyValuePair<string, string[]>(), // Empty first element to let list string and byte ID correspond to same array index
            new KeyValuePair<string, string[]>("progress_list", new[] { "init_scnt_end", "init_scnt" }),
            new KeyValuePair<string, string[]>("response_1_list", new[] { "init_response_1" }),
            new KeyValuePair<string, string[]>("response_2_list", new[] { "init_response_2" }),
            new KeyValuePair<string, string[]>("response_3_1_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("response_3_2_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("response_3_3_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("response_3_4_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("response_3_5_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("response_3_6_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("response_3_7_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("response_3_8_list", new[] { "init_response_3;512" }),
            new KeyValuePair<string, string[]>("impulse_response_list", new[] { "init_impulse_response" }),
            new KeyValuePair<string, string[]>("status_list", new[] { "init_roundtrip_delay", "init_scnt_end", "init_scale" }),
            new KeyValuePair<string, string[]>("status_log_list", new[] { "init_quality_achieved" })
        };

        /// <summary>
        /// Counterpart of SymbolListDfsInitialization for the legacy path, which ignores word
        /// counts and reads whole variables, so the suffixes are left out.
        /// </summary>
        public static readonly List<KeyValuePair<string, string[]>> SymbolListDfsInitializationLegacy = new List<KeyValuePair<string, string[]>>
        {
            new KeyValuePair<string, string[]>(), // Empty first element to let list string and byte ID correspond to same array index
            new KeyValuePair<string, string[]>("progress_list", new[] { "init_scnt_end", "init_scnt" }),
            new KeyValuePair<string, string[]>("response_1_list", new[] { "init_response_1" }),
            new KeyValuePair<string, string[]>("response_2_list", new[] { "init_response_2" }),
            new KeyValuePair<string, string[]>("response_3_1_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("response_3_2_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("response_3_3_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("response_3_4_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("response_3_5_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("response_3_6_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("response_3_7_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("response_3_8_list", new[] { "init_response_3" }),
            new KeyValuePair<string, string[]>("impulse_response_list", new[] { "init_impulse_response" }),
            new KeyValuePair<string, string[]>("status_list", new[] { "init_roundtrip_delay", "init_scnt_end", "init_scale" }),
            new KeyValuePair<string, string[]>("status_log_list", new[] { "init_quality_achieved" })
        };

        /// <summary>
        /// Sends a direct-read request and blocks until CheckNotification has gathered the answer,
        /// polling every 100 ms for up to 15 s. commandIdName names the blackboard property holding
        /// the DSP command id, and commandIdValue is the group index sent as the only payload word.
        /// Throws BlackboardException on timeout or when the received byte count differs from
        /// expectedAmountOfBytes.
        /// </summary>
        [Hidden]
        public byte[] BleReadSymbols(Channel channel, string commandIdName, short commandIdValue, int expectedAmountOfBytes)
        {
            // Everything CheckNotification shares is reset before subscribing, so bytes from an
            // earlier read cannot mix into this one.
            this._isCompleted = false;
            this._receiveState = 0; // Idle state is 0, the code starts with check for first PDU, if the transfer has multiple PDUs we enter receiving state
            this._receivedSize = 0;
            this._receivedExpectedSize = 0;
            this._receivedBytes = new List<byte>();
            this._commandIdValue = commandIdValue;

            // Subscribing before the command is sent means the first response PDU cannot arrive
            // unheard.
            channel.SubscribeNotification(BleFitCharacteristics.NotifyName, this.CheckNotification);

            var directCommandId = (short)Blackboard.Properties[commandIdName].Value;
            var synchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);
            var command = new DspCommand(directCommandId, false, new[] { commandIdValue });
            // The command is queued between two incremental synchronizations; the second one sends
            // it, the same pattern ClearSynchronizer uses.
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);
            synchronizer.Update(command, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);

            // The timeout counts from here, after the request has been sent.
            var timeStart = DateTime.Now;

            // Wait for command to be completed
            while (this._isCompleted == false)
            {
                // On timeout the notification handler is unsubscribed and the request cleared
                // before throwing.
                if ((DateTime.Now - timeStart).TotalMilliseconds > 15000)
                {
                    channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, this.CheckNotification);
                    ClearSynchronizer(channel, directCommandId, synchronizer);
                    throw new BlackboardException("timeout for reading symbols over BLE");
                }

                Thread.Sleep(100);
            }

            channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, this.CheckNotification);
            if (this._receivedSize != expectedAmountOfBytes)
            {
                throw new BlackboardException("received symbol array size does not match expected size");
            }

            // Sends the same command id with an empty payload, as the timeout path does.
            ClearSynchronizer(channel, directCommandId, synchronizer);

            return this._receivedBytes.ToArray();
        }

        /// <summary>
        /// Queues the command id with no payload words and sends it at once; called after a
        /// finished read and on timeout.
        /// </summary>
        private static void ClearSynchronizer(Channel channel, short directCommandId, BlackboardSynchronizer synchronizer)
        {
            var command = new DspCommand(directCommandId, false, new short[0]);
            synchronizer.Update(command, true);
            synchronizer.Synchronize(channel, SynchronizationType.Incremental);
        }

        /// <summary>
        /// BLE notification handler that runs while BleReadSymbols polls; its only output is the
        /// shared fields it updates.
        /// </summary>
        [Hidden]
        public void CheckNotification(object sender, BleNotificationEventArgs args)
        {
            var receivedArray = args.Value.ToArray();
            switch (this._receiveState)
            {
                case 0:
                    // A first PDU needs at least four bytes, 0x14 at byte 2 and the group id's low
                    // byte at byte 3; any other notification in state 0 is ignored.
                    if ((receivedArray.Length >= 4) && (receivedArray[2] == 0x14) && (receivedArray[3] == (byte)this._commandIdValue))
                    {
                        // Example: a first PDU 0A 00 14 03 followed by six data bytes gives
                        // expected 10 - 2 = 8 and received 6, so state becomes 1; a following
                        // two-byte notification brings the total to 8 and completes the read.
                        this._receivedExpectedSize = BitConverter.ToUInt16(receivedArray, 0) - 2; // PDU Length doesn't include PDU Length bytes, for function simplicity we lower it by these 2 bytes
                        this._receivedSize += receivedArray.Length - 4;
                        this._receivedBytes.AddRange(receivedArray.Skip(4).ToArray());

                        // Transfer only used one notification PDU, so complete the transfer
                        if (this._receivedSize == this._receivedExpectedSize)
                        {
                            this._isCompleted = true;
                        }
                        // First notification PDU didn't contain all requested symbols, goto receiving state for next transfer
                        else
                        {
                            this._receiveState = 1;
                        }
                    }

                    break;
                // Continuation PDUs carry no header and are not checked. Completion needs an exact
                // match, so a total that steps past the expected size never completes and the
                // caller times out.
                case 1:
                    this._receivedSize += receivedArray.Length;
                    this._receivedBytes.AddRange(receivedArray);
                    if (this._receivedSize == this._receivedExpectedSize)
                    {
                        this._isCompleted = true;
                        this._receiveState = 0;
                    }

                    break;
                default:
                    throw new Exception("Error in receiver state machine.");
            }
        }

        #region OverriddenFunctions

        /// <summary>
        /// Template entry point that only throws; BleReadFromDevice and LegacyReadFromDevice carry
        /// [Override] for it, each tagged with its protocols.
        /// </summary>
        [Hidden]
        [SuppressMessage("ReSharper", "UnusedVariable", Justification = "Template state of this class covers all parameters we might need for all supported Hearing Instruments")]
        [SuppressMessage("ReSharper", "UnusedParameter.Global", Justification = "See above")]
        public Dictionary<string, object> ReadFromDevice([Implicit] Channel channel, string symbolList)
        {
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        /// <summary>
        /// Reads the named group with one direct-read request and decodes it. The group's list
        /// index becomes the request id. The expected size is the sum over symbols of word count
        /// times padded word size; for example, two words of size 3 count as 2 * 4 = 8 bytes. An
        /// unknown group name makes First throw.
        /// </summary>
        [Protocols(Protocols.Ble)]
        [Override("BleDirectReadHandler.ReadFromDevice")]
        [Hidden]
        public Dictionary<string, object> BleReadFromDevice([Implicit] Channel channel, string symbolList)
        {
            var symbolListToUse = SymbolList;
            if (Blackboard.ProgramType == ProgramType.DfsInitialization)
            {
                symbolListToUse = SymbolListDfsInitialization;
            }

            var result = new Dictionary<string, object>();
            var directCommandIndex = symbolListToUse.FindIndex(s => s.Key == symbolList);
            // Each symbol string is paired with its firmware variable, and the full string stays
            // as the key because ReadWordCount reads its suffix.
            var variables = symbolListToUse.First(s => s.Key == symbolList).Value.Select(symbolName => new KeyValuePair<string, VariableSymbol>(symbolName, Blackboard.Firmware.Variables[symbolName.Split('.', ';').First()])).ToArray();
            var amountOfBytes = variables.Aggregate(0, (w, n) => w + (ReadWordCount(n) * CalculateReadWordSize(n.Value.MemorySpace.WordSize)));

            // Called through the blackboard command table, passing the property name
            // "DirectReadCommandId" that BleReadSymbols resolves to the command id.
            var receivedBytes = (byte[])Blackboard.Commands["BleDirectReadHandler.BleReadSymbols"].Invoke(channel, "DirectReadCommandId", (short)directCommandIndex, amountOfBytes);

            // From here directCommandIndex is reused as the byte offset into the response,
            // advanced by each symbol's padded size in list order.
            directCommandIndex = 0;
            foreach (var symbolItem in variables)
            {
                var symbolCount = ReadWordCount(symbolItem);
                var symbolSize = (symbolCount * CalculateReadWordSize(symbolItem.Value.MemorySpace.WordSize));
                // A ";N" suffix is stripped from the result key, while a ':' key is kept whole; a
                // repeated name would make Add throw.
                var symbolName = symbolItem.Key.Contains(';') ? symbolItem.Key.Split(';').First() : symbolItem.Key;
                result.Add(symbolName, CombineBytes(receivedBytes.GetRange(directCommandIndex, symbolSize), symbolCount, symbolItem.Value.MemorySpace.WordSize));
                directCommandIndex += symbolSize;
            }

            return result;
        }

        /// <summary>
        /// Words to read for one symbol: the ";N" count if present, else 1 for a ":K" element, else
        /// the variable's WordCount. ';' is checked first.
        /// </summary>
        [SuppressMessage("ReSharper", "SimplifyLinqExpressionUseAll", Justification = "NA")]
        private static int ReadWordCount(KeyValuePair<string, VariableSymbol> value)
        {
            if (value.Key.Contains(';'))
            {
                return int.Parse(value.Key.Split(';').Last());
            }

            if (value.Key.Contains(':'))
            {
                return 1;
            }

            return value.Value.WordCount;
        }

        /// <summary>
        /// Reads each symbol of the group separately with VariableSymbol.Read and takes the value
        /// it then holds, so no byte decoding happens here.
        /// </summary>
        [Protocols(Protocols.Bpk | Protocols.HiPro)]
        [Override("BleDirectReadHandler.ReadFromDevice")]
        [Hidden]
        public Dictionary<string, object> LegacyReadFromDevice([Implicit] Channel channel, string symbolList)
        {
            var result = new Dictionary<string, object>();

            var symbolListToUse = SymbolList;
            if (Blackboard.ProgramType == ProgramType.DfsInitialization)
            {
                symbolListToUse = SymbolListDfsInitializationLegacy;
            }

            foreach (var symbolItem in symbolListToUse.First(s => s.Key == symbolList).Value.Select(symbolName => new KeyValuePair<string, VariableSymbol>(symbolName, Blackboard.Firmware.Variables[symbolName.Split('.', ';').First()])))
            {
                symbolItem.Value.Read(channel);
                // For ":K" keys only element K - 1 of a long[], int[] or short[] value is stored,
                // under the full key, so ":4" selects index 3; a value of any other type adds
                // nothing to the result.
                if (symbolItem.Key.Contains(':'))
                {
                    var matrixElement = int.Parse(symbolItem.Key.Split(':').Last()) - 1;

                    if (symbolItem.Value.Value.GetType() == typeof(long[]))
                    {
                        result.Add(symbolItem.Key, ((long[])symbolItem.Value.Value)[matrixElement]);
                    }
                    else if (symbolItem.Value.Value.GetType() == typeof(int[]))
                    {
                        result.Add(symbolItem.Key, ((int[])symbolItem.Value.Value)[matrixElement]);
                    }
                    else if (symbolItem.Value.Value.GetType() == typeof(short[]))
                    {
                        result.Add(symbolItem.Key, ((short[])symbolItem.Value.Value)[matrixElement]);
                    }
                }
                else
                {
                    // The ";N" count is not used here; the whole variable value is stored under
                    // the stripped name.
                    var symbolName = symbolItem.Key.Contains(';') ? symbolItem.Key.Split(';').First() : symbolItem.Key;
                    result.Add(symbolName, symbolItem.Value.Value);
                }
            }

            return result;
        }

        #endregion OverriddenFunctions

        /// <summary>
        /// Decodes wordCount words from bytesIn into signed values; one word returns a scalar, more
        /// return an array. Size 2 gives short, sizes 3 and 4 give int, and size 6 gives long.
        /// Throws ArgumentException when bytesIn is shorter than wordCount * wordSize.
        /// </summary>
        [SuppressMessage("ReSharper", "BuiltInTypeReferenceStyle", Justification = "Using short to tell device what size of data we expect, do not wish to have a magic number addition")]
        private static object CombineBytes(IReadOnlyList<byte> bytesIn, int wordCount, int wordSize)
        {
            var resultsLong = new List<long>();
            if (wordCount * wordSize > bytesIn.Count)
            {
                throw new ArgumentException("Expected array length does not match the input array.");
            }

            switch (wordSize)
            {
                case 2:
                case 4:
                    for (var i = 0; i < (wordCount * wordSize); i += wordSize)
                    {
                        // Each 16-bit half is little-endian, and for size 4 the first half is the
                        // high half, so bytes 34 12 78 56 give 0x12345678.
                        long newWord = bytesIn[i + 1];
                        newWord = (newWord << 8) | bytesIn[i];
                        if (wordSize == 4)
                        {
                            newWord = (newWord << 8) | bytesIn[i + 3];
                            newWord = (newWord << 8) | bytesIn[i + 2];
                        }

                        resultsLong.Add(newWord);
                    }

                    if (wordSize == 2)
                    {
                        var results16 = new List<short>();
                        // Two's complement from the unsigned word: 0xFFFE (65534) is above 0x7FFF
                        // and becomes 65534 - 65535 - 1 = -2.
                        resultsLong.ForEach(s => results16.Add(Convert.ToInt16(s > 0x7FFF ? (s - 0xFFFF) - 1 : s)));
                        if (resultsLong.Count == 1)
                        {
                            return results16.First();
                        }

                        return results16.ToArray();
                    }
                    else
                    {
                        var results32 = new List<int>();
                        // Same conversion at 32 bits, which subtracts 2^32 from values above
                        // 0x7FFFFFFF.
                        resultsLong.ForEach(s => results32.Add(Convert.ToInt32(s > 0x7FFFFFFF ? (s - 0xFFFFFFFF) - 1 : s)));
                        if (resultsLong.Count == 1)
                        {
                            return results32.First();
                        }

                        return results32.ToArray();
                    }

                // 3- and 6-byte words arrive padded to 4 and 8 bytes; the loops below never read
                // offsets 3 and 7, so the padding is skipped.
                default: // Put 3 and 6 to 4 and 8
                    wordSize = CalculateReadWordSize(wordSize);
                    for (var i = 0; i < (wordCount * wordSize); i += wordSize)
                    {
                        // A 24-bit word is b1, b0, b2 from high to low, so bytes 56 34 12 00 give
                        // 0x345612; a 48-bit word then appends b5, b4 and b6.
                        long newWord = bytesIn[i + 1];
                        newWord = (newWord << 8) | bytesIn[i];
                        newWord = (newWord << 8) | bytesIn[i + 2];
                        if (wordSize == 8)
                        {
                            newWord = (newWord << 8) | bytesIn[i + 5];
                            newWord = (newWord << 8) | bytesIn[i + 4];
                            newWord = (newWord << 8) | bytesIn[i + 6];
                        }

                        resultsLong.Add(newWord);
                    }

                    if (wordSize == 4)
                    {
                        var results32 = new List<int>();
                        // Sign extension at bit 23: 0xFFFFFF becomes 16777215 - 16777215 - 1 = -1.
                        resultsLong.ForEach(s => results32.Add(Convert.ToInt32(s > 0x7FFFFF ? (s - 0xFFFFFF) - 1 : s)));
                        if (resultsLong.Count == 1)
                        {
                            return results32.First();
                        }

                        return results32.ToArray();
                    }
                    else
                    {
                        var results64 = new List<long>();
                        // Same at bit 47, which subtracts 2^48 from values above 0x7FFFFFFFFFFF.
                        resultsLong.ForEach(s => results64.Add(Convert.ToInt64(s > 0x7FFFFFFFFFFF ? (s - 0xFFFFFFFFFFFF) - 1 : s)));
                        if (resultsLong.Count == 1)
                        {
                            return results64.First();
                        }

                        return results64.ToArray();
                    }
            }
        }

        /// <summary>
        /// Maps 3 to 4 and 6 to 8, the byte slots these words take in a BLE response; other sizes
        /// pass through unchanged.
        /// </summary>
        private static int CalculateReadWordSize(int wordSize)
        {
            var result = wordSize == 3 ? 4 : wordSize;
            result = wordSize == 6 ? 8 : result;
            return result;
        }
    }
}
