using System;
using CyveZo.Ratatosk.Core;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
  /// <summary>
  /// This class represents the information about a BLE 2.0 accessory
  /// </summary>
  public class Ble2Accessory: Accessory
  {
    /// <summary>
    /// The length of the public address.
    /// </summary>
    internal const int PublicAddressLength = 8;

    /// <summary>
    /// Gets the pairing status of the accessory.
    /// </summary>
    public BlePairingStatus PairingStatus { get; protected set; }

    /// <summary>
    /// Gets the BLE public address of the accessory.
    /// The length of the public address is 8 bytes.
    /// </summary>
    public byte[] PublicAddress { get; protected set; }

    /// <summary>
    /// Gets the serial number.
    /// </summary>
    public string SerialNumber { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is automatic streaming is enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is automatic streaming is enabled; otherwise, <c>false</c>.
    /// </value>
    public bool IsAutomaticStreamingEnabled { get; set; }

    /// <summary>
    /// Accessories start out enabled; only Disable, Enable or the copying constructors change this.
    /// </summary>
    private bool _isEnabled = true;


    /// <summary>
    /// Gets a value indicating whether the accessory is paired.
    /// </summary>
    public override bool IsPaired => this.PairingStatus != BlePairingStatus.Unpaired;

    /// <summary>
    /// Gets a value indicating whether the accessory is enabled.
    /// </summary>
    public override bool IsEnabled => _isEnabled;

    internal override bool IsBle2Accessory => true;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:CyveZo.Ratatosk.Product.Ble2Accessory" /> class.
    /// </summary>
    /// <param name="name">The name of the accessory.</param>
    /// <param name="accessoryType">Type of the accessory.</param>
    /// <param name="publicAddress">The BLE public address of the accessory. The length of the public address is 8 bytes.</param>
    public Ble2Accessory(string name, AccessoryType accessoryType, byte[] publicAddress) : this(name,
        accessoryType, publicAddress, BlePairingStatus.Paired, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:CyveZo.Ratatosk.Product.Ble2Accessory" /> class.
    /// </summary>
    /// <param name="name">The name of the accessory.</param>
    /// <param name="accessoryType">Type of the accessory.</param>
    /// <param name="publicAddress">The BLE public address of the accessory. The length of the public address is 8 bytes.</param>
    /// <param name="serialNumber">The serial number.</param>
    public Ble2Accessory(string name, AccessoryType accessoryType, byte[] publicAddress, string serialNumber) :
        this(name, accessoryType, publicAddress, BlePairingStatus.Paired, serialNumber)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:CyveZo.Ratatosk.Product.Ble2Accessory" /> class.
    /// </summary>
    /// <param name="name">The name of the accessory.</param>
    /// <param name="accessoryType">Type of the accessory.</param>
    /// <param name="publicAddress">The BLE public address of the accessory. The length of the public address is 8 bytes.</param>
    /// <param name="blePairingStatus">The pairing status of the accessory.</param>
    public Ble2Accessory(string name, AccessoryType accessoryType, byte[] publicAddress, BlePairingStatus blePairingStatus) :
        this(name, accessoryType, publicAddress, blePairingStatus, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:CyveZo.Ratatosk.Product.Ble2Accessory" /> class, defining its <paramref name="blePairingStatus"/>.
    /// </summary>
    /// <param name="original">The original accessory.</param>
    /// <param name="blePairingStatus">The pairing status of the accessory.</param>
    /// <exception cref="System.ArgumentNullException">original</exception>
    public Ble2Accessory(Ble2Accessory original, BlePairingStatus blePairingStatus) : this(
        original?.Name ?? throw new ArgumentNullException(nameof(original)), original.AccessoryType,
        original.PublicAddress)
    {
      // The chained constructor set Paired and a null serial; these lines replace them with the
      // original's values and the requested status.
      this.SerialNumber = original.SerialNumber;
      this.IsAutomaticStreamingEnabled = original.IsAutomaticStreamingEnabled;
      this.PairingStatus = blePairingStatus;
      this.PairingAction = original.PairingAction;
      this._isEnabled = original.IsEnabled;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:CyveZo.Ratatosk.Product.Ble2Accessory" /> class.
    /// </summary>
    /// <param name="name">The name of the accessory.</param>
    /// <param name="accessoryType">Type of the accessory.</param>
    /// <param name="publicAddress">The BLE public address of the accessory. The length of the public address is 8 bytes.</param>
    /// <param name="blePairingStatus">The pairing status of the accessory.</param>
    /// <param name="serialNumber">The serial number.</param>
    /// <exception cref="System.ArgumentNullException">name
    /// or
    /// publicAddress</exception>
    /// <exception cref="System.ArgumentException">Length must be 8 bytes.;publicAddress</exception>
    public Ble2Accessory(string name, AccessoryType accessoryType, byte[] publicAddress, BlePairingStatus blePairingStatus, string serialNumber) : base(accessoryType)
    {
      this.Name = name ?? throw new ArgumentNullException(nameof(name));
      // The address is always a private 8-byte copy, so changes to the caller's array later do not
      // reach this instance.
      this.PublicAddress = new byte[PublicAddressLength];
      if (publicAddress == null) {
        throw new ArgumentNullException(nameof(publicAddress));
      }

      // Exactly PublicAddressLength (8) bytes are accepted; 6 or 9 bytes throw ArgumentException.
      if (publicAddress.Length != PublicAddressLength) {
        throw new ArgumentException($"{nameof(PublicAddress)} must be {PublicAddressLength} bytes");
      }

      publicAddress.CopyTo(this.PublicAddress, 0);
      this.PairingStatus = blePairingStatus;
      this.SerialNumber = serialNumber;
    }

    /// <summary>
    /// Unpairs this instance.
    /// </summary>
    public override void UnPair()
    {
      this.PairingStatus = BlePairingStatus.Unpaired;
      // Also records the unpair as the pending pairing action, not only the status.
      this.PairingAction = AccessoryPairingAction.Unpair;
    }

    /// <summary>
    /// Disables this instance.
    /// </summary>
    public override void Disable()
    {
      this._isEnabled = false;
    }

    /// <summary>
    /// Enables this instance.
    /// </summary>
    public virtual void Enable()
    {
      this._isEnabled = true;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return $"{base.ToString()}, " +
             $"{nameof(this.PairingStatus)}: {this.PairingStatus}, " +
             $"{nameof(this.PublicAddress)}: {this.PublicAddress.ToHexString()}, " +
             $"{nameof(this.SerialNumber)}: {this.SerialNumber}, " +
             $"{nameof(this.IsAutomaticStreamingEnabled)}: {this.IsAutomaticStreamingEnabled}, " +
             $"{nameof(this.IsPaired)}: {this.IsPaired}, " +
             $"{nameof(this.IsEnabled)}: {this.IsEnabled}, " +
             $"{nameof(this.IsBle2Accessory)}: {this.IsBle2Accessory}";
    }

    /// <summary>
    /// Determines whether the specified <see cref="Accessory" />, is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="Accessory" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="Accessory" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(Accessory other)
    {
      // Compares type, name and address bytes by content. Serial number, pairing status, enabled
      // state and streaming flag are ignored, so an unpaired copy equals its paired source.
      return other is Ble2Accessory otherAcce && this.AccessoryType == otherAcce.AccessoryType &&
             this.Name == otherAcce.Name
             && StructuralComparisons.StructuralEqualityComparer.Equals(this.PublicAddress, otherAcce.PublicAddress);
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    /// A new object that is a copy of this instance.
    /// </returns>
    public override object Clone()
    {
      // The constructor copies the address array, so the clone does not share it. PairingAction is
      // not copied here, unlike the copying constructor.
      return new Ble2Accessory(this.Name, this.AccessoryType, this.PublicAddress, this.SerialNumber)
      {
        _isEnabled = this._isEnabled,
        PairingStatus = this.PairingStatus,
        IsAutomaticStreamingEnabled = this.IsAutomaticStreamingEnabled
      };
    }

    /// <summary>
    /// Returns an <see cref="XElement" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// An <see cref="XElement" /> that represents this instance.
    /// </returns>
    public override XElement ToXElement()
    {
      // Only name, type and address are saved. Serial number, pairing status, enabled state and
      // streaming flag are lost on a round trip through XML.
      return new XElement("Ble2Accessory",
        new XAttribute("Name", this.Name),
        new XAttribute("AccessoryType", this.AccessoryType),
        new XAttribute("PublicAddress", this.PublicAddressAsLong())
      );
    }

    /// <summary>
    /// Missing attributes throw NullReferenceException and bad values throw from Parse; a loaded
    /// accessory is always Paired with no serial number.
    /// </summary>
    internal static Accessory CreateInstance(XElement node)
    {
      var name = node.Attribute("Name").Value;
      var accessoryType = (AccessoryType)Enum.Parse(typeof(AccessoryType), node.Attribute("AccessoryType").Value);
      // PublicAddress is stored as a long.
      var publicAddress = long.Parse(node.Attribute("PublicAddress").Value);
      return new Ble2Accessory(name, accessoryType, ConvertLongTo8Bytes(publicAddress));
    }

    /// <summary>
    /// The 8 bytes are read in machine byte order, so the saved number matches only between
    /// machines of the same endianness. Example: bytes 01 00 00 00 00 00 00 00 give 1 on a
    /// little-endian machine.
    /// </summary>
    private long PublicAddressAsLong()
    {
      return BitConverter.ToInt64(this.PublicAddress, 0);
    }

    /// <summary>
    /// Inverse of PublicAddressAsLong on the same machine; GetBytes always returns 8 bytes for a
    /// long, so the constructor's length check passes.
    /// </summary>
    private static byte[] ConvertLongTo8Bytes(long value)
    {
      return BitConverter.GetBytes(value).ToArray();
    }
  }
}
