/*
 * Stands in for a Bluetooth LE hearing device that has no hardware behind it. Its identity and
 * state are plain stored properties, and its status flags and signal strength are fixed constants.
 * No member raises any of the declared events, so a subscriber hears of no change. The update and
 * dispose methods do nothing.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

using System;
using System.ComponentModel;

namespace CyveZo.Fuse2.Connection.Models;

public class SimulatedDeviceInformation : IDeviceInformation
{
  #region Properties

  public EarSide ConnectedSide { get; set; }

  public DeviceConfiguration CurrentConfiguration { get; set; }

  /// <summary>
  /// The earliest possible timestamp, so this compares as older than any real modification date.
  /// </summary>
  public DateTimeOffset DateModified => DateTimeOffset.MinValue;

  public StringVersion DeviceName { get; set; }

  public bool IsBleDevice => true;

  public bool IsPhonePairedNotConnectible => false;

  public bool IsTimedOutNotConnectible => false;

  public string NetworkAddress { get; set; }

  public PairedState NetworkPairedState { get; set; }

  public int OptionsForDevice { get; set; }

  public string OtherNetworkAddress { get; set; }

  public int PrivateLabel { get; set; }

  public string SerialNumber { get; set; }

  /// <summary>
  /// Always zero, because there is no radio to measure.
  /// </summary>
  public int SignalStrength => 0;

  #endregion Properties

  #region Implementation of ICombinedDeviceInformation

  public string AuthenticationToken { get; set; }

  /// <summary>
  /// This and the next three properties are never assigned in this class, so they keep their
  /// defaults: 0, null, null and false.
  /// </summary>
  public int BatteryLevel { get; private set; }

  public string Address { get; private set; }

  public string DeviceId { get; private set; }

  public bool IsDetectableReceiverSupported { get; private set; }

  public bool IsDeviceCharging { get; set; }

  public bool IsSimulated => true;

  public bool IsInDFUMode => false;

  public bool IsFlexDevice => false;

  public DetectableReceiverData ReceiverData { get; set; }

  public event PropertyChangedEventHandler PropertyChanged;

  public event Action ReceiverStatusChanged;

  public event Action ChargingStatusChanged;

  public event Action PhonePairingStatusChanged;

  public event Action BootStatusChanged;

  public event Action BatteryLevelChanged;

  public event Action SignalStrengthChanged;

  public event Action ButtonPushed;

  public override string ToString()
  {
    // String interpolation renders a null serial number as empty text.
    return $"{DeviceName} {SerialNumber}";
  }

  public void UpdateValuesFromFittingNode()
  {

  }

  public void SetSide(EarSide side)
  {
    ConnectedSide = side;
  }

  public byte[] BleDeviceIdentity { get; set; }
  public void Dispose()
  {

  }

  public void ClearSerialNumber()
  {
    // After this call, ToString shows only the name part.
    SerialNumber = null;
  }

  #endregion Implementation of ICombinedDeviceInformation
}
