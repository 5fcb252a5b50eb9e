/*
 * Wraps hearing-instrument data from the Ratatosk library for the device access layer and adds
 * helpers for raw data and layout I/O. RatatoskProductProperties maps IdentificationInfo ids to
 * and from the fields of one ProductIdentificationItem, which is read from or written to a
 * Channel. RatatoskProperty wraps one HearingInstrumentProperty: it logs and type-converts values
 * before storing them, and it re-raises the property's change notifications on the main thread
 * through its two events. RatatoskUtilities converts DFS raw data hex strings between the old
 * Palpatine layout and the current one, recomputing the trailing CRC. It also reads and writes
 * layout items, retrying for up to about five seconds on wireless devices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using System.Windows;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.DeviceAccessLayer
{
  /// <summary>
  /// Holds one ProductIdentificationItem and gives untyped, id-keyed access to its fields, so
  /// callers can work without the item's concrete types.
  /// </summary>
  public class RatatoskProductProperties
  {
    /// <summary>
    /// The getter is private, so outside code can replace the item but can only read it back
    /// through GetProductInfo.
    /// </summary>
    public Ratatosk.NvramLayout.ProductIdentificationItem ProductIdentification { private get; set; } = new ProductIdentificationItem();

    /// <summary>
    /// Returns Guids and names as they are, Options and PrivateLabel as invariant-culture strings,
    /// sides as enum names, and network addresses as their integer Address. Any id not listed
    /// returns null.
    /// </summary>
    public object GetProductInfo(IdentificationInfo HIInfoID)
    {
      object retVal = null;
      switch (HIInfoID)
      {
        case IdentificationInfo.CDIId:
          retVal = this.ProductIdentification.CdiId;
          break;
        case IdentificationInfo.MasterId:
          retVal = this.ProductIdentification.MasterId;
          break;
        case IdentificationInfo.ProductId:
          retVal = this.ProductIdentification.ProductId;
          break;
        case IdentificationInfo.DeviceName:
          retVal = this.ProductIdentification.DeviceName;
          break;
        case IdentificationInfo.SerialNumber:
          retVal = this.ProductIdentification.SerialNumber;
          break;
        case IdentificationInfo.Options:
          retVal = this.ProductIdentification.OptionsForDevice.ToString(CultureInfo.InvariantCulture);
          break;
        case IdentificationInfo.FittingSide:
          retVal = this.ProductIdentification.Side.ToString();
          break;
        case IdentificationInfo.DetectedSide:
          retVal = this.ProductIdentification.DetectedSide.ToString();
          break;
        case IdentificationInfo.DateModified:
          retVal = this.ProductIdentification.DateModified;
          break;
        case IdentificationInfo.PrivateLabel:
          retVal = this.ProductIdentification.PrivateLabel.ToString(CultureInfo.InvariantCulture);
          break;
        case IdentificationInfo.NetworkAddress:
          retVal = this.ProductIdentification.NetworkAddress.Address;
          break;
        case IdentificationInfo.OtherNetworkAddress:
          retVal = this.ProductIdentification.OtherNetworkAddress.Address;
          break;

      }
      return retVal;
    }

    /// <summary>
    /// Each case casts or converts NewValue, so a wrong type throws. For example, a string given
    /// for CDIId fails the Guid cast, while "12" for Options converts to 12. A null NewValue throws
    /// in every case that calls ToString or casts.
    /// </summary>
    public void SetProductInfo(IdentificationInfo HIInfoID, object NewValue)
    {
      switch (HIInfoID)
      {
        case IdentificationInfo.CDIId:
          this.ProductIdentification.CdiId = (System.Guid)NewValue;
          break;
        case IdentificationInfo.MasterId:
          this.ProductIdentification.MasterId = (System.Guid)NewValue;
          break;
        case IdentificationInfo.ProductId:
          this.ProductIdentification.ProductId = (System.Guid)NewValue;
          break;
        case IdentificationInfo.DeviceName:
          this.ProductIdentification.DeviceName = NewValue.ToString();
          break;
        case IdentificationInfo.SerialNumber:
          this.ProductIdentification.SerialNumber = NewValue.ToString();
          break;
        case IdentificationInfo.Options:
          this.ProductIdentification.OptionsForDevice = Convert.ToInt32(NewValue, CultureInfo.InvariantCulture);
          break;
        case IdentificationInfo.FittingSide:
          // The comparison is exact and case-sensitive, so "left", "LEFT" or any other value sets
          // Right.
          if (NewValue.ToString() == "Left")
          {
            this.ProductIdentification.Side = CyveZo.Ratatosk.Side.Left;
          }
          else
          {
            this.ProductIdentification.Side = CyveZo.Ratatosk.Side.Right;
          }
          break;
        case IdentificationInfo.DateModified:
          // "Reset" stores DateTimeOffset.MinValue, which IsFreshInstrument reports as a fresh
          // instrument. Any value that is not a DateTimeOffset stamps the current UTC time instead
          // of being parsed.
          if (NewValue.ToString() == "Reset")
          {
            this.ProductIdentification.DateModified = DateTimeOffset.MinValue;
          }
          else
          {
            if (NewValue is DateTimeOffset)
            {
              this.ProductIdentification.DateModified = (DateTimeOffset)NewValue;
            }
            else
            {
              DateTimeOffset now = System.DateTimeOffset.UtcNow;
              this.ProductIdentification.DateModified = now;
            }
          }
          break;
        case IdentificationInfo.PrivateLabel:
          this.ProductIdentification.PrivateLabel = Convert.ToInt16(NewValue, CultureInfo.InvariantCulture);
          break;
        case IdentificationInfo.NetworkAddress:
          this.ProductIdentification.NetworkAddress = new CyveZo.Ratatosk.NetworkAddress(Convert.ToInt32(NewValue, CultureInfo.InvariantCulture));
          break;
        case IdentificationInfo.OtherNetworkAddress:
          // Changes the existing OtherNetworkAddress object in place, while NetworkAddress above
          // is replaced by a new object.
          this.ProductIdentification.OtherNetworkAddress.Address = Convert.ToInt32(NewValue, CultureInfo.InvariantCulture);
          break;
        // DetectedSide is accepted but has no effect; it can only be read.
        case IdentificationInfo.DetectedSide:
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Read and Write pass straight to the item, so a Read overwrites every value set through
    /// SetProductInfo that was not written yet.
    /// </summary>
    public void Write(Channel channel)
    {
      this.ProductIdentification.Write(channel);
    }

    public void Read(Channel channel)
    {
      this.ProductIdentification.Read(channel);
    }

    /// <summary>
    /// True only when an item is present and its DateModified is MinValue, the value set by the
    /// "Reset" case. A null item, which the public setter allows, gives false.
    /// </summary>
    public bool IsFreshInstrument()
    {
      bool isFreshInstrument = false;
      if (this.ProductIdentification != null)
      {
        if (this.ProductIdentification.DateModified == System.DateTimeOffset.MinValue)
        {
          isFreshInstrument = true;
        }
      }
      return isFreshInstrument;
    }
  }

  /// <summary>
  /// Adapts one HearingInstrumentProperty to IRatatoskProperty. Values are converted to the type
  /// already held before they are stored, and library change notifications are re-raised on the
  /// main thread. Events reach subscribers only after SetEventBinding has been called.
  /// </summary>
  public class RatatoskProperty : IRatatoskProperty
  {
    #region Properties

    /// <summary>
    /// InstrumentPropertyEvent carries the property name and its new value.
    /// InstrumentPropertyEnable carries the name and the current IsEnabled flag.
    /// </summary>
    public event InstrumentPropertyDelegate InstrumentPropertyEvent;
    public event InstrumentPropertyDelegate InstrumentPropertyEnable;

    Ratatosk.Product.HearingInstrumentProperty _Property;

    const string _CorfigConfigString = "CorfigConfiguration";
    #endregion

    #region C'tors
    /// <summary>
    /// Kept private so every instance is built around a wrapped property.
    /// </summary>
    RatatoskProperty() { }
    public RatatoskProperty(HearingInstrumentProperty newProperty)
    {
      // A null property is reported through ExceptionHandler before the assignment below.
      if (newProperty == null)
      {
        ExceptionHandler.HandleException(ExceptionFactory.DFuseException("Attempting to create a null feature value.", ExceptionSeverity.Critical, 0));
      }
      _Property = newProperty;
    }
    #endregion

    #region IFuseFeatureValue Members

    /// <summary>
    /// Call before discarding the wrapper so the library property no longer holds references to its
    /// handlers.
    /// </summary>
    public void ClearEventBinding()
    {
      _Property.HiPropertyChanged -= this.PropertyChangedMainThread;
      _Property.HiPropertyChanged -= Property_IsEnabledChanged;
    }

    /// <summary>
    /// Each handler is removed before it is added, so calling this more than once still leaves one
    /// subscription each and no duplicate events.
    /// </summary>
    public void SetEventBinding()
    {
      _Property.HiPropertyChanged -= this.PropertyChangedMainThread;
      _Property.HiPropertyChanged += this.PropertyChangedMainThread;
      // This version's property raises no event of its own when its enabled state changes: the
      // state is read again each time the property changes.
      _Property.HiPropertyChanged -= Property_IsEnabledChanged;
      _Property.HiPropertyChanged += Property_IsEnabledChanged;
    }

    public object Get()
    {
      return _Property.Value;
    }

    public bool IsEnabled()
    {
      return _Property.IsEnabled;
    }

    /// <summary>
    /// Returns true only when a non-null value was stored. A null value changes nothing and returns
    /// false. Any exception from logging or conversion is passed to ExceptionHandler, and the
    /// method then returns false.
    /// </summary>
    public bool Set(object newValue)
    {
      try
      {
        if (newValue != null)
        {
          if (Logger.LogDebugInfo)
          {
            if (newValue.GetType().ToString() == "System.Int32[]")
            {
              string valueString = string.Empty;
              foreach (int newValueInt in (int[])newValue)
              {
                valueString += newValueInt.ToString() + ", ";
              }
              Logger.LogData("Setting property '" + _Property.Name + "' to '" + valueString + "'");
            }
            else if (newValue.GetType().ToString() == "CyveZo.Ratatosk.Numeric.Curve[]")
            {
              string valueString = string.Empty;
              foreach (Curve curve in (CyveZo.Ratatosk.Numeric.Curve[])newValue)
              {
                valueString += "[";
                foreach (var pair in curve.Pairs)
                {
                  valueString += pair.ToString() + ", ";                  
                }
                valueString += "] ";
              }
              Logger.LogData("Setting property '" + _Property.Name + "' to '" + valueString + "'");
            }
            else
            {
              Logger.LogData("Setting property '" + _Property.Name + "' to '" + newValue.ToString() + "'");
            }

          }

          // With no current value there is no target type to convert to, so the new value is
          // stored unchanged.
          if (_Property.Value == null)
          {
            _Property.Value = newValue;
          }
          else if (_Property.Name == _CorfigConfigString)
          {
            // CorfigConfiguration is loaded in en-US culture. The convert is not able to handle the
            // xyzConfiguration only the full name with space. Therefore we need to get the full name from
            // the AllowedValues list to be able to convert.
            var fullName = _Property.AllowedValues.FirstOrDefault(v => v.ToUpper().Contains(newValue.ToString().ToUpper()));
            // The lookup is a case-insensitive substring match that takes the first allowed value.
            // For example, "corfig19" matches an entry containing "Corfig19", but "Corfig1" would
            // also match that entry if it comes first.
            if (!string.IsNullOrEmpty(fullName))
            {
              _Property.Value = fullName;
            }
            else
            {
              _Property.Value = Convert.ChangeType(newValue, _Property.Value.GetType(), CultureInfo.InvariantCulture);
            }
          }
          else if (_Property.Value.GetType() == newValue.GetType())
          {
            // When the types already match, the value is stored as is, with no culture conversion.
            _Property.Value = newValue;
          }
          else
          {
            // For example, the string "3" given to a property holding an int is stored as 3. A
            // value that cannot be converted throws and is handled by the catch below.
            _Property.Value = Convert.ChangeType(newValue, _Property.Value.GetType(), CultureInfo.InvariantCulture);
          }
          return true;
        }
      }
      catch (Exception ex)
      {
        // newValue is never null here, because the try body runs only when it is non-null.
        ExceptionHandler.HandleException(new DFuseException("Unable to set feature property '" + _Property.Name + "' to '" + newValue.ToString() + "'.  Property not valid for this product.", ExceptionSeverity.Critical, 0, ex));
      }
      return false;
    }

    // This function is needed until we have description values in the product
    // since we convert CorfigConfiguration from a string to an integer. The description added in
    // AllowedValues are concatinated with the simple name (ex Corfig19) which means we need to
    // have the full name of the description to be able to convert to int.
    public string GetFullNameFromAllowedValues(string featureId, string featureValuePartial)
    {
      // Returns an empty string unless featureId is one of the two names and the property is
      // enabled with allowed values. When nothing matches, FirstOrDefault returns null, so the
      // caller receives null, not an empty string.
      string fullName = string.Empty;
      if (featureId == _CorfigConfigString || featureId == "VentConfiguration")
      {
        if (_Property != null && _Property.IsEnabled && _Property.AllowedValues.Count() > 0)
        {
          fullName = _Property.AllowedValues.FirstOrDefault(v => v.ToUpper().Contains(featureValuePartial.ToString().ToUpper()));
        }
      }
      
      return fullName;
    }
    
    #endregion

    /// <summary>
    /// Library notifications may arrive on another thread, so they are passed to
    /// Property_PropertyChanged through ThreadManager.MainThread.
    /// </summary>
    void PropertyChangedMainThread(object sender, HearingInstrumentPropertyChangedEventArgs hiEvent)
    {
      var e = new System.ComponentModel.PropertyChangedEventArgs(hiEvent.Property.Name);
      ThreadManager.MainThread.Invoke(new System.ComponentModel.PropertyChangedEventHandler(this.Property_PropertyChanged), sender, e);
    }

    private void Property_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // The sender is the library property itself, so the value reported is the one it holds when
      // the handler runs on the main thread.
      Ratatosk.Product.HearingInstrumentProperty valueChanged = (Ratatosk.Product.HearingInstrumentProperty)sender;
      if (this.InstrumentPropertyEvent != null)
      {
        InstrumentPropertyEvent(valueChanged.Name, valueChanged.Value);
      }
    }

    /// <summary>
    /// Runs on every property change, not only when IsEnabled changes, so subscribers may get the
    /// same enabled state again.
    /// </summary>
    private void Property_IsEnabledChanged(object sender, HearingInstrumentPropertyChangedEventArgs e)
    {
      if (this.InstrumentPropertyEnable != null)
      {
        ThreadManager.MainThread.Invoke(new InstrumentPropertyDelegate(this.InstrumentPropertyEnable), e.Property.Name, e.Property.IsEnabled);
      }
    }
  }

  /// <summary>
  /// Static helpers for DFS raw data conversion and for layout item reads and writes with wireless
  /// retry.
  /// </summary>
  public class RatatoskUtilities
  {
    /// <summary>
    /// Consistent with the conversions below: ConvertToCurrentDFSRawData turns an input of N bytes
    /// into N+205 bytes, so a 1061-byte old record becomes 1266 bytes.
    /// </summary>
    public const int CURRENT_DFS_RAWDATA_LENGTH = 1266;
    public const int TCDFSLAYOUT_LENGTH = 203;
    public const int LENGTH_OF_MSG = 100;
    public const int INDEX_OF_FIRST_VALUE_OF_MSG_OMNI = 149;
    public const int INDEX_OF_FIRST_VALUE_OF_MSG_DUAL = 249;
    public const int LENGTH_OF_CRC = 4;
    public const int TCDFS_TYPE_INDEX = 2;
    public const int DFS_TYPE_INDEX = 1;
    public const int PUMP_COUNT_LENGTH = 2;
    public const string AlgoPalpatine1 = "Palpatine1";    

    public const string BrandProperty = "Brand";
    public const string ModelNameProperty = "ModelName";

    private const int _DefaultSleepTime = 200; // ms
    private const int _TotalSleepTimeOut = 5000; // ms

    /// <summary>
    /// Most significant byte first, for example 0x12345678 becomes {0x12, 0x34, 0x56, 0x78}.
    /// </summary>
    private static byte[] UInt32ToBigEndianBytes(uint x)
    {
      return new[]
      {
        (byte)((x >> 24) & 0xff),
        (byte)((x >> 16) & 0xff),
        (byte)((x >> 8) & 0xff),
        (byte)(x & 0xff)
      };
    }

    /// <summary>
    /// Reads two hex digits per byte, so "0AFF" gives {0x0A, 0xFF}. A string of odd length makes
    /// the last Substring throw.
    /// </summary>
    private static byte[] StringToByteArray(string hex)
    {
      return Enumerable.Range(0, hex.Length)
        .Where(x => x % 2 == 0)
        .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
        .ToArray();
    }

    /// <summary>
    /// For an input of N bytes, the output is: byte 0, a zero, bytes 1–149, a zero, bytes 150–249,
    /// a zero, bytes 250 to N-7, 202 zero bytes, bytes N-6 and N-5, and then a new 4-byte CRC. The
    /// old last four bytes are dropped. That gives N+205 bytes in total, and the single zero plus
    /// the 202-byte array add up to 203 layout bytes.
    /// </summary>
    public static string ConvertToCurrentDFSRawData(string rawData)
    {
      var bytes = StringToByteArray(rawData);
      var tcDFSLayout = new byte[TCDFSLAYOUT_LENGTH - 1];
      // This is only the initial capacity; the list still grows to whatever size the steps below
      // produce.
      var convertedList = new List<byte>(bytes.Length - LENGTH_OF_CRC + TCDFSLAYOUT_LENGTH);
      convertedList.Add(bytes[0]);
      convertedList.Add(0);
      convertedList.AddRange(bytes.Skip(1).Take(INDEX_OF_FIRST_VALUE_OF_MSG_OMNI));

      // The current DFS rawdata has an extra byte in between fitting and log data. 
      convertedList.Add(0);

      convertedList.AddRange(bytes.Skip(150).Take(LENGTH_OF_MSG));

      // Old Palpatine DFS does not have a 203 bytes long T.C. DFS layout in between the log data and the old palpatine CRC.
      // Add that as new layout filled with 0.
      convertedList.Add(0);

      // Add rest of the items of the list which are log data and CRC.
      // Subtracting 7 is to ignore old Palpatine tcDFSlayout data for 1 ear instruments.
      convertedList.AddRange(bytes.Skip(250).Take(bytes.Length - INDEX_OF_FIRST_VALUE_OF_MSG_DUAL - 7));

      // TC DFS Layout has to be added before adding the CRC because the tcDFSLayout comes before CRC.
      convertedList.AddRange(tcDFSLayout);
      // Carries over the two bytes before the old CRC; the old four CRC bytes themselves are not
      // copied.
      convertedList.AddRange(bytes.Skip(bytes.Length - 6).Take(2));
      // The CRC is computed over every byte collected so far, using the two fixed constants, and
      // appended big-endian. BitConverter output has its dashes removed, which gives an uppercase
      // hex string.
      uint crcResult = Crc32.Compute(0xBAADF00Du, 0x02340BCDu, convertedList.ToArray());
      return BitConverter.ToString(convertedList.Concat(UInt32ToBigEndianBytes(crcResult)).ToArray()).Replace("-", "");
    }

    /// <summary>
    /// The inverse of ConvertToCurrentDFSRawData for an input of M bytes. It drops the three
    /// inserted zero bytes (indices 1, 151 and 252) and the 203 layout bytes before the pair and
    /// the CRC, then recomputes the CRC. The output has M-205 bytes, so 1266 bytes become 1061.
    /// </summary>
    public static string ConvertCurrentDFSRawDataToOldPalpatineRawData(string rawData)
    {
      var bytes = StringToByteArray(rawData);
      var convertedList = new List<byte>(bytes.Length - LENGTH_OF_CRC + TCDFSLAYOUT_LENGTH);
      convertedList.Add(bytes[0]);
      convertedList.AddRange(bytes.Skip(2).Take(INDEX_OF_FIRST_VALUE_OF_MSG_OMNI));
      convertedList.AddRange(bytes.Skip(150 + 2).Take(LENGTH_OF_MSG));
      // The count M-461 copies indices 253 to M-209, the same log bytes the forward conversion
      // placed there.
      convertedList.AddRange(bytes.Skip(250 + 3).Take(bytes.Length - INDEX_OF_FIRST_VALUE_OF_MSG_DUAL - 2 - 4 - 3 - TCDFSLAYOUT_LENGTH));
      convertedList.AddRange(bytes.Skip(bytes.Length - 6).Take(2));
      uint crcResult = Crc32.Compute(0xBAADF00Du, 0x02340BCDu, convertedList.ToArray());
      return BitConverter.ToString(convertedList.Concat(UInt32ToBigEndianBytes(crcResult)).ToArray()).Replace("-", "");
    }

    /// <summary>
    /// Case-sensitive substring checks; a null or empty name gives false.
    /// </summary>
    public static bool IsOldPalpatineSydneyDevice(string deviceName)
    {
      bool isOldPalpatineDevice = false;
      if (!string.IsNullOrEmpty(deviceName))
      {
        if (deviceName.Contains("P14") || deviceName.Contains(AlgoPalpatine1))
        {
          isOldPalpatineDevice = true;
        }
      }
      return isOldPalpatineDevice;
    }

    /// <summary>
    /// Case-sensitive substring check; a null or empty name gives false.
    /// </summary>
    public static bool IsEarToEarSupportedDevice(string deviceName)
    {
      bool isEarToEarSupported = false;
      if (!string.IsNullOrEmpty(deviceName))
      {
        if (deviceName.Contains("P3"))
        {
          isEarToEarSupported = true;
        }
      }
      return isEarToEarSupported;
    }

    /// <summary>
    /// Retries only for wireless devices. If the retry also fails, the bare throw rethrows the
    /// first exception with its original stack trace.
    /// </summary>
    public static void ReadLayoutItem(Channel channel, LayoutItem layoutItem)
    {
      try
      {
        layoutItem.Read(channel);
      }
      catch
      {
        // Because of short-circuiting, a wired device rethrows at once and the retry is never
        // attempted.
        if (!channel.Device.IsWireless || !RetryWirelessReadOrWriteLayoutItems(channel, layoutItem, true))
        {
          throw;
        }
      }
    }

    public static void WriteLayoutItem(Channel channel, LayoutItem layoutItem)
    {
      try
      {
        layoutItem.Write(channel);
      }
      catch
      {
        if (!channel.Device.IsWireless || !RetryWirelessReadOrWriteLayoutItems(channel, layoutItem, false))
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Function to handle logic of retrying to connect and read/write to device when exception is occured.
    /// We will retry to read/write with sleep intervals of 200 ms for 5000 ms. If the read/write is successful then we stop.
    /// </summary>
    /// <param name="channel"></param>
    /// <param name="layoutItem"></param>
    /// <param name="isRead"></param>
    /// <returns></returns>
    static bool RetryWirelessReadOrWriteLayoutItems(Channel channel, LayoutItem layoutItem, bool isRead)
    {
      // Called only after IsWireless was true, which is why the device is cast to IWireless for
      // reconnection. Both failure branches add 400 ms to the total, so the cut-off is the same
      // whether or not a device is present.
      bool isRetrySuccesful = false;
      int totalSleepTime = 0;
      totalSleepTime += _DefaultSleepTime;
      Thread.Sleep(_DefaultSleepTime);
      // After the first 200 ms wait, each failed try adds 400 ms. Tries start at
      // totals 200, 600, …, 4999 or less, so there are at most 13 attempts.
      while (isRetrySuccesful == false && totalSleepTime <= _TotalSleepTimeOut)
      {
        try
        {
          if (isRead)
          {
            layoutItem.Read(channel);
          }
          else
          {
            layoutItem.Write(channel);
          }
          isRetrySuccesful = true;
        }
        catch
        {
          if (channel.Device != null)
          {
            totalSleepTime += _DefaultSleepTime;
            Thread.Sleep(_DefaultSleepTime);
            ((IWireless)channel.Device).ReEstablishConnection();
            Thread.Sleep(_DefaultSleepTime);
            totalSleepTime += _DefaultSleepTime;
          }
          else
          {
            Thread.Sleep(_DefaultSleepTime * 2);
            totalSleepTime += _DefaultSleepTime * 2;
          }
          try
          {
            // Ping errors are ignored; the next loop pass decides whether the link works again.
            channel.Ping();
          }
          catch
          {
          }
        }
      }
      // False once the time budget runs out, which makes the caller rethrow its original
      // exception.
      return isRetrySuccesful;
    }
  }
}
