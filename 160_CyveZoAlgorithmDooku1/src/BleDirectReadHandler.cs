/*
 * Reads named lists of firmware symbols from a device. Over BLE, BleReadFromDevice turns a list
 * name into its table position and sums the bytes it expects. It then calls BleReadSymbols through
 * the Blackboard command table, which sends a DSP command carrying that position and polls while
 * CheckNotification collects notification packets into shared fields. The collected bytes are cut
 * back into per-symbol values by CombineBytes. Over Bpk or HiPro, LegacyReadFromDevice reads each
 * variable on its own with Read. Two static tables hold the lists, and one is chosen by the
 * program type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Algorithm.Dooku1
{
  public class BleDirectReadHandler : BlackboardComponent
  {
    /// <summary>
    /// BleReadSymbols resets these receiver fields and polls them, while CheckNotification fills
    /// them. Each call resets all of them, so they describe only the latest read.
    /// </summary>
    private bool _isCompleted;
    /// <summary>
    /// State 0 waits for a header packet, and state 1 appends continuation packets.
    /// </summary>
    private int _receiveState;
    private int _receivedSize;
    /// <summary>
    /// Payload size taken from the header's length field minus 2.
    /// </summary>
    private int _receivedExpectedSize;
    private List<byte> _receivedBytes;
    private short _commandIdValue;

    [Hidden]
    public byte[] BleReadSymbols(Channel channel,string commandIdName,short commandIdValue ,int expectedAmountOfBytes)
    {
      _isCompleted = false;
      _receiveState = 0;
      _receivedSize = 0;
      _receivedExpectedSize = 0;
      _receivedBytes = new List<byte>();
      _commandIdValue = commandIdValue;

      // The subscription is made before the command is sent, so a reply that arrives right after
      // sending still reaches CheckNotification.
      channel.SubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);

      var commandId = (short) Blackboard.Properties[commandIdName].Value;
      // FirstOrDefault gives null when no DspCommandSynchronizer is registered, and the calls
      // below then throw NullReferenceException.
      var dspSynchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);
      var dspCommand = new DspCommand(commandId, false, new short[] { commandIdValue });
      // Pending changes are synchronized first. Then the command carrying the list index is
      // queued, and a second Synchronize sends it.
      dspSynchronizer.Synchronize(channel, SynchronizationType.Incremental);
      dspSynchronizer.Update(dspCommand, true);
      dspSynchronizer.Synchronize(channel, SynchronizationType.Incremental);

      // This is the start time that the loop measures elapsed time from.
      var timeoutDateTime = DateTime.Now;
      // Polls every 100 ms and gives up after 15 seconds; on timeout the subscription is removed
      // and the read request ended before throwing.
      while (!_isCompleted)
      {
        if (DateTime.Now - timeoutDateTime > TimeSpan.FromMilliseconds(15000))
        {
          channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);
          ClearSynchronizer(channel, commandId, dspSynchronizer);
          throw new BlackboardException("timeout for reading symbols over BLE");
        }

        Thread.Sleep(100);
      }

      channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);

      // Total payload bytes collected must equal the caller's count exactly, e.g. expecting 12 but
      // collecting 8 throws.
      if (_receivedSize != expectedAmountOfBytes)
      {
        throw new BlackboardException("received symbol array size does not match expected size");
      }

      ClearSynchronizer(channel, commandId, dspSynchronizer);

      return _receivedBytes.ToArray();
    }

    /// <summary>
    /// Sends the same command id with an empty argument array, replacing the command set by the
    /// read.
    /// </summary>
    private static void ClearSynchronizer(Channel channel, short commandId, BlackboardSynchronizer synchronizer)
    {
      var dspCommand = new DspCommand(commandId, false, new short[] { });
      synchronizer.Update(dspCommand, true);
      synchronizer.Synchronize(channel, SynchronizationType.Incremental);
    }

    [Hidden]
    public void CheckNotification(object sender, BleNotificationEventArgs args)
    {
      var value = args.Value.ToArray();

      switch (_receiveState)
      {
        case 0:
          // A header packet needs at least 4 bytes, byte 2 equal to 0x14 and byte 3 equal to the
          // low byte of the requested list index. Any other packet is ignored in this state.
          if (value.Length >= 4 && value[2] == 0x14 && value[3] == (byte)_commandIdValue)
          {
            // BitConverter reads bytes 0 and 1 in host byte order. E.g. a field of 40 gives an
            // expected payload of 38.
            _receivedExpectedSize = (BitConverter.ToUInt16(value, 0) - 2);
            // The 4 header bytes are dropped. A 20-byte header packet adds 16 bytes, which is
            // short of 38, so the state moves to 1.
            _receivedSize += value.Length - 4;
            _receivedBytes.AddRange(value.Skip(4));

            // Completion needs exact equality. A total that steps past the expected size never
            // completes, and the caller's timeout ends the read.
            if (_receivedSize == _receivedExpectedSize)
            {
              _isCompleted = true;
            }
            else
            {
              _receiveState = 1;
            }

            break;
          }

          break;
        case 1:
          // Continuation packets are appended whole with no header check. E.g. a 22-byte packet
          // brings 16 up to 38 and completes the read.
          _receivedSize += value.Length;
          _receivedBytes.AddRange(value);

          if (_receivedSize == _receivedExpectedSize)
          {
            _isCompleted = true;
            _receiveState = 0;
          }

          break;
        default:
          // Only 0 and 1 are ever assigned to the state.
          throw new Exception("Error in receiver state machine.");
      }
    }

    [Hidden]
    public Dictionary<string, object> ReadFromDevice(Channel channel, string symbolList)
    {
      // Throws every time. BleReadFromDevice and LegacyReadFromDevice carry Override attributes
      // naming this method, each with its own Protocols attribute.
      throw new BlackboardException("Missing the protocol specific implementation");
    }

    [Protocols(Protocols.Ble)]
    [Override("BleDirectReadHandler.ReadFromDevice")]
    [Hidden]
    public Dictionary<string, object> BleReadFromDevice(Channel channel, string symbolList)
    {
      // DFS initialization programs use the second table, and all others use the first.
      var gnSymbolLists = SymbolList;
      if (Blackboard.ProgramType == ProgramType.DfsInitialization)
      {
        gnSymbolLists = SymbolListDfsInitialization;
      }

      var result = new Dictionary<string, object>();
      // The list's position in the table is the index sent to the firmware. Entry 0 is a
      // placeholder, so real lists start at 1. An unknown name gives -1 here, but First on the
      // next statement then throws InvalidOperationException.
      var listIdx = gnSymbolLists.FindIndex(s => s.Key == symbolList);
      // Text after a '.' is dropped to find the firmware variable. The full name, including any
      // ':n' suffix, stays as the result key.
      var variables = gnSymbolLists.First(s => s.Key == symbolList).Value
        .Select(symbolName => new
        {
          key = symbolName, 
          value = this.Blackboard.Firmware
            .Variables[symbolName.Split('.').First()]
        })
        .ToArray();

      // A key with ':' counts as one word, and any other key counts the variable's WordCount. Each
      // word uses its padded read size, e.g. five 3-byte words read as 4 bytes each give 20.
      var byteCount = variables.Aggregate(0, (w, n) => w + (n.key.Contains(':') ? 1 : n.value.WordCount) * CalculateReadWordSize(n.value.MemorySpace.WordSize));
      // The call goes through the Blackboard command table with the property name holding the
      // command id, the list index and the expected byte count.
      var bytesIn = (byte[]) Blackboard.Commands["BleDirectReadHandler.BleReadSymbols"].Invoke(channel, "DirectReadCommandId", (short)listIdx, byteCount);

      var readBytesProcessed = 0;
      // The reply is sliced in list order, so its layout must match the order of the list's
      // entries.
      foreach (var symbol in variables)
      {
        var wordCount = symbol.key.Contains(':') ? 1 : symbol.value.WordCount;
        var wordSizeToRead = wordCount * CalculateReadWordSize(symbol.value.MemorySpace.WordSize);
        result.Add(symbol.key, CombineBytes(bytesIn.GetRange(readBytesProcessed, wordSizeToRead), wordCount, symbol.value.MemorySpace.WordSize));
        readBytesProcessed += wordSizeToRead;
      }

      return result;
    }

#pragma warning disable CA1801

    [Protocols(Protocols.Bpk | Protocols.HiPro)]
    [Override("BleDirectReadHandler.ReadFromDevice")]
    [Hidden]
    public Dictionary<string, object> LegacyReadFromDevice(Channel channel, string symbolList)
    {
      var result = new Dictionary<string, object>();
      var gnSymbolLists = SymbolList;
      if (Blackboard.ProgramType == ProgramType.DfsInitialization)
      {
        gnSymbolLists = SymbolListDfsInitialization;
      }

      // Each variable is read whole from the device. Entries sharing a variable are read once per
      // entry.
      foreach (
        var symbol in
        gnSymbolLists.First(s => s.Key == symbolList).Value
          .Select(symbolName => new
          {
            key = symbolName, 
            value = this.Blackboard.Firmware
              .Variables[symbolName.Split('.').First()]
          }))
      {
        symbol.value.Read(channel);
        if (symbol.key.Contains(':'))
        {
          // The ':n' suffix is 1-based, e.g. ":3" selects element 2. Only long[], int[] and
          // short[] values are picked from, and other types add no entry for that key.
          int index = int.Parse(symbol.key.Split(':').Last()) - 1;

          if (symbol.value.Value.GetType() == typeof(long[]))
          {
            result.Add(symbol.key, ((long[]) symbol.value.Value)[index]);
          }
          else if (symbol.value.Value.GetType() == typeof(int[]))
          {
            result.Add(symbol.key, ((int[]) symbol.value.Value)[index]);
          }
          else if (symbol.value.Value.GetType() == typeof(short[]))
          {
            result.Add(symbol.key, ((short[]) symbol.value.Value)[index]);
          }
        }
        else
        {
          result.Add(symbol.key, symbol.value.Value);
        }
      }
      
      return result;
    }
#pragma warning restore CA1801

    /// <summary>
    /// Rebuilds signed values from the reply bytes. 2- and 4-byte words become short or int. 3- and
    /// 6-byte words, padded to 4 and 8 bytes, are put together from their first 3 or 6 bytes and
    /// sign-extended from 24 or 48 bits. One word comes back as a scalar and more as an array.
    /// </summary>
    private static object CombineBytes(IReadOnlyList<byte> bytesIn, int wordCount, int wordSize)
    {
      var intermediate = new List<long>();
      // Too few bytes throws, and surplus bytes are ignored.
      if (wordCount * wordSize > bytesIn.Count)
      {
        throw new ArgumentException("Expected array length does not match the input array.");
      }
      
      if (wordSize == 2 || wordSize == 4)
      {
        for (var i = 0; i < wordCount * wordSize; i += wordSize)
        {
          // Bytes 1 then 0 form the first 16 bits. For 4-byte words, bytes 3 then 2 follow, e.g.
          // 34 12 78 56 gives 0x12345678.
          var value = (long) bytesIn[i + 1];
          value = (value << 8) | bytesIn[i];
          if (wordSize == 4)
          {
            value = (value << 8) | bytesIn[i + 3];
            value = (value << 8) | bytesIn[i + 2];
          }
          intermediate.Add(value);
        }
        if (wordSize == 2)
        {
          var list16 = new List<short>();
          // Converts unsigned to two's complement, so 0xFFFE (65534) becomes 65534 - 65536 = -2.
          intermediate.ForEach(s => list16.Add(Convert.ToInt16(s > 32767 ? s - 65535 - 1 : s)));
          if (intermediate.Count == 1)
            return list16.First();

          return list16.ToArray();
        }
        
        var list32 = new List<int>();
        // Same rule with 2^32, e.g. 0xFFFFFFFF becomes -1.
        intermediate.ForEach(s => list32.Add(Convert.ToInt32(s > 2147483647 ? s - 4294967295 - 1 : s)));
        if (intermediate.Count == 1)
          return list32.First();

        return list32.ToArray();
      }

      // The stride becomes the padded size, 4 for 3-byte words and 8 for 6-byte words.
      wordSize = CalculateReadWordSize(wordSize);
      for (var i = 0; i < wordCount * wordSize; i += wordSize)
      {
        // Bytes 1, 0, 2 are put together, e.g. 34 12 56 xx gives 0x123456, and byte 3 is skipped.
        // For 8-byte strides, bytes 5, 4, 6 follow, and byte 7 is skipped.
        var value = (long) bytesIn[i + 1];
        value = (value << 8) | bytesIn[i];
        value = (value << 8) | bytesIn[i + 2];
        if (wordSize == 8)
        {
          value = (value << 8) | bytesIn[i + 5];
          value = (value << 8) | bytesIn[i + 4];
          value = (value << 8) | bytesIn[i + 6];
        }
        intermediate.Add(value);
      }
      
      if (wordSize == 4)
      {
        var list24 = new List<int>();
        // Sign-extends from 24 bits, e.g. 0xFFFFFF becomes -1.
        intermediate.ForEach(s => list24.Add(Convert.ToInt32(s > 8388607 ? s - 16777215 - 1 : s)));
        if (intermediate.Count == 1)
          return list24.First();

        return list24.ToArray();
      }
      else
      {
        var list48 = new List<long>();
        // Sign-extends from 48 bits by subtracting 2^48 above 2^47 - 1.
        intermediate.ForEach(s => list48.Add(Convert.ToInt64(s > 140737488355327 ? s - 281474976710655 - 1 : s)));
        if (intermediate.Count == 1)
          return list48.First();

        return list48.ToArray();
      }
    }

    /// <summary>
    /// Padded size of a word in the BLE reply.
    /// </summary>
    private static int CalculateReadWordSize(int wordSize)
    {
      switch (wordSize)
      {
        case 3:
          return 4;
        case 6:
          return 8;
        default:
          return wordSize;
      }
    }

    static BleDirectReadHandler()
    {
      // Don't change order of entries in all Symbollist and mally methodes in fw using these entries
      var gnSymbolList = new List<KeyValuePair<string, string[]>>();
      
      // The default entry has a null key, so it never matches a list name. It also moves every
      // named list to index 1 or higher.
      gnSymbolList.Add(default(KeyValuePair<string, string[]>));

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("environmental_classifier_readsymbol_list",
          new[]
          {
            "noise_detector_probability",
            "broad_band_power_smoothed",
            "environmental_classifier_class_probabilities",
          })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("ui_calibration_readsymbol_list",
        new[]
        {
          "ui_min_gain",
          "ui_max_soft_gain",
          "ui_max_med_gain",
          "ui_max_loud_gain",
          "ui_max_agco_kneep",
          "ui_syscal"
        })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("pnr_readsymbol_list",
        new[]
        {
          "pnr_gain_out",
          "agci_power"
        })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("algolabtest_readsymbol_list",
          new[]
          {
            "broad_band_power",
            "speech_detector_probability",
            "rear_speech_detector_probability",
          })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("melody_done_readsymbol_list",
          new[]
          {
            "melody_done",
          })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("wnr_readsymbol_list",
          new[]
          {
            "wnr_alpha",
            "wnr_mic1pow",
            "wnr_mic2pow",
          })
      );

      // In a BLE read, each ':n' entry takes one word from the reply. In a legacy read, it picks
      // element n-1 of the whole variable.
      gnSymbolList.Add(new KeyValuePair<string, string[]>("electro_acoustic_test_readsymbol_list",
          new[]
          {
            "iad_backend_enable_pc",
            "iad_ai_enable",
            "iad_ai_ctrl_vars.doaThld:6",
            "iad_doaf",
            "iad_switchStatic.steeringFactor:3",
            "fd_bassMix_bmns_static_pc.steeringFactor:3",
            "fd_FD_bmns_static_pc.steeringFactor:3",
          })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("algolabtest_monitor_calibration_agci_readsymbol_list",
        new[]
        {
          "agci_power"
        })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("algolabtest_monitor_calibration_agco_readsymbol_list",
        new[]
        {
          "agco_power"
        })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("algolabtest_monitor_calibration_exp_readsymbol_list",
        new[]
        {
          "exp_pow"
        })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("afgc_plot_readsymbol_list",
        new[]
        {
          "afgc_loop_gain",
          "afgc_gain_correction"
        })
      );

      gnSymbolList.Add(new KeyValuePair<string, string[]>("tcng_read_symbol_List",
        new[]
        {
          "tcng_power"
        })
      );

      SymbolList = gnSymbolList;
      
      // The table for DfsInitialization programs, starting with the same placeholder at index 0.
      gnSymbolList = new List<KeyValuePair<string, string[]>>();

      gnSymbolList.Add(default(KeyValuePair<string, string[]>));

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("progress_list",
          new[]
          {
            "init_scnt_end",
            "init_scnt",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_1_list",
          new[]
          {
            "init_response_1",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_2_list",
          new[]
          {
            "init_response_2",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_1_list",
          new[]
          {
            "init_response_3",
          })
      );

      // The response_3_n lists all name init_response_3. Only their position, and so the index
      // sent, tells them apart.
      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_2_list",
          new[]
          {
            "init_response_3",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_3_list",
          new[]
          {
            "init_response_3",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_4_list",
          new[]
          {
            "init_response_3",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_5_list",
          new[]
          {
            "init_response_3",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_6_list",
          new[]
          {
            "init_response_3",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_7_list",
          new[]
          {
            "init_response_3",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("response_3_8_list",
          new[]
          {
            "init_response_3",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("impulse_response_list",
          new[]
          {
            "init_impulse_response",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("status_list",
          new[]
          {
            "init_roundtrip_delay",
            "init_scnt_end",
            "init_scale",
          })
      );

      gnSymbolList.Add(
        new KeyValuePair<string, string[]>("status_log_list",
          new[]
          {
            "init_quality_achieved",
          })
      );
      
      SymbolListDfsInitialization = gnSymbolList;
    }

    /// <summary>
    /// Used by both read paths unless the program type is DfsInitialization.
    /// </summary>
    public static readonly List<KeyValuePair<string, string[]>> SymbolList;

    public static readonly List<KeyValuePair<string, string[]>> SymbolListDfsInitialization;
  }
}
