using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// This is the network address for BLE mechanism for the Ratatosk network.
    /// </summary>
    /// <seealso cref="FittingNetworkAddress" />
    [CLSCompliant(false)]
    public class BleNodeIdentifier : FittingNetworkAddress, IEquatable<BleNodeIdentifier>
    {
        /// <summary>
        /// Gets the device unique id.
        /// </summary>
        /// <value>The device unique id.</value>
        public Guid DeviceId { get; }

        public override bool IsAddressGood => true;

        /// <summary>
        /// Gets the protocols.
        /// </summary>
        /// <value>
        /// The protocols. Which protocols this CyveZoNode can talk on.
        /// </value>
        public override Protocols Protocols => Protocols.Ble;

        public IBleDevice Device { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleNodeIdentifier"/> class.
        /// </summary>
        /// <param name="device">The BLE device to connect to.</param>
        /// <param name="deviceId">The unique device ID.</param>
        private BleNodeIdentifier(IBleDevice device, Guid deviceId)
        {
            Device = device;
            DeviceId = deviceId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleNodeIdentifier"/> class.
        /// </summary>
        /// <param name="device">The BLE device to connect to.</param>
        public BleNodeIdentifier(IBleDevice device)
        {
            Device = device;
            // A null device gets a fresh random id, so two identifiers built from null devices
            // never compare equal.
            DeviceId = device?.DeviceId ?? Guid.NewGuid();
        }

        /// <summary>
        /// Leaves Device null, so GetByType returns null until SetFrom supplies a device.
        /// </summary>
        public BleNodeIdentifier(Guid deviceId)
        {
            DeviceId = deviceId;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>FittingNetworkAddress.</returns>
        public override FittingNetworkAddress Clone()
        {
            // The copy keeps both this Device and this DeviceId.
            return new BleNodeIdentifier(Device, DeviceId);
        }

        public bool Equals(BleNodeIdentifier other)
        {
            if (other is null) return false;

            // Equality rests on DeviceId alone and ignores Device, so two identifiers with one id
            // but different device objects are equal.
            return DeviceId == other.DeviceId;
        }

        public override bool Equals(FittingNetworkAddress other)
        {
            return other is BleNodeIdentifier identifier && Equals(identifier);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BleNodeIdentifier);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            return DeviceId.GetHashCode();
        }

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public override IEnumerable<byte> GetBytes()
        {
            // Gives 16 bytes in Guid.ToByteArray order, which differs from the text form's byte
            // order in the first three groups.
            return DeviceId.ToByteArray();
        }

        /// <summary>
        /// Deserializes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>BleNodeIdentifier.</returns>
        /// <exception cref="ArgumentNullException">element</exception>
        public static BleNodeIdentifier Deserialize(XElement element)
        {
            if (element is null)
                throw new ArgumentNullException(nameof(element));

            var deviceIdAttribute = element.Attribute("DeviceId")?.Value;

            if (deviceIdAttribute != null && Guid.TryParse(deviceIdAttribute, out var deviceId))
            {
                return new BleNodeIdentifier(deviceId);
            }

            // A missing or unparseable DeviceId attribute gives a fresh random id and no Device,
            // not an error.
            return new BleNodeIdentifier((IBleDevice)null);
        }

        /// <summary>
        /// Creates a <see cref="T:System.Xml.Linq.XElement" /> to represent this node.
        /// </summary>
        /// <returns>XElement.</returns>
        public override XElement ToXml()
        {
            // Deserialize reads only the DeviceId attribute and does not check the element name.
            return new XElement("BleNetworkAddress",
                    new XAttribute("DeviceId", DeviceId.ToString()));
        }

        /// <summary>
        /// Sets from other identifier.
        /// </summary>
        /// <param name="otherIdentifier">The other identifier.</param>
        /// <exception cref="ArgumentException"></exception>
        public override void SetFrom(FittingNetworkAddress otherIdentifier)
        {
            if (!(otherIdentifier is BleNodeIdentifier other))
                throw new ArgumentException($"Must be a {typeof(BleNodeIdentifier)}", nameof(otherIdentifier));

            // Only Device is taken over. DeviceId, and with it equality and hash code, stays
            // unchanged.
            Device = other.Device;
        }

        public override T GetByType<T>()
        {
            // Null when Device is null or is not a T.
            return Device as T;
        }

        public override string ToString()
        {
            return DeviceId.ToString();
        }
    }
}
