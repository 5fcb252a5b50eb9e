/*
 * Holds a named BLE accessory with a fixed raw byte payload, which GetBytes exposes only while
 * IsPaired is true and otherwise replaces with zeros of the same length. Instances are built
 * directly or rebuilt from XML by Deserialize and CreateInstance, which read the same attributes
 * and element text that ToXElement writes, so the two must stay in step. Disable clears the
 * enabled flag and unpairs, while Enable only restores the flag.
 */
using System.Linq;
using System.Xml.Linq;
using System;

namespace CyveZo.Ratatosk.Product
{
	/// <summary>
	/// A simple implementation of a raw-encoded output accessory.
	/// </summary>
	public class SimpleBleAccessory : BleAccessory
	{

		/// <summary>
		/// Constructs a new instance of the SimpleBleAccessory class.
		/// </summary>
		public SimpleBleAccessory(string name, long bleAddress, byte[] rawBytes)
		{
			// Both checks run before any field is assigned, so a failed construction leaves
			// nothing half set.
			if(rawBytes == null) throw new ArgumentNullException(nameof(rawBytes));
			if(name == null) throw new ArgumentNullException(nameof(name));
			_rawBytes = rawBytes;
			Name = name;
			BleAddress = bleAddress;
			AccessoryType = AccessoryType.SimpleBleAccessory;
		}

		/// <summary>
		/// Unused in SimpleBleAccessory
		/// </summary>
		public byte[] Diversifier => throw new NotSupportedException();

		/// <summary>
		/// Unused in SimpleBleAccessory
		/// </summary>
		public byte[] IRK => throw new NotSupportedException();

		/// <summary>
		/// Unused in SimpleBleAccessory
		/// </summary>
		public byte KeyLength => throw new NotSupportedException();

		/// <summary>
		/// Unused in SimpleBleAccessory
		/// </summary>
		public BlePairingStatus PairingStatus => throw new NotSupportedException();

		/// <summary>
		/// Unused in SimpleBleAccessory
		/// </summary>
		public byte SecurityLevel => throw new NotSupportedException();

		/// <summary>
		/// Unused in SimpleBleAccessory
		/// </summary>
		public NetworkAddress LastPairedNetworkAddress => throw new NotSupportedException();

		/// <summary>
		/// Unused in SimpleBleAccessory
		/// </summary>
		public AccessoryType SuperType => throw new NotSupportedException();

		/// <summary>
		/// Specifies whether this accessory is enabled.
		/// </summary>
		public override bool IsEnabled => _isEnabled;
		/// <summary>
		/// New instances start enabled; CreateInstance and Clone override this through an object
		/// initializer, which runs after the constructor.
		/// </summary>
		private bool _isEnabled = true;

		public static Accessory Deserialize(XElement node)
		{
			return CreateInstance(node);
		}

		public override void UnPair()
		{
			// The address is reset to zero and the requested pairing action recorded as Unpair.
			BleAddress = 0;
			PairingAction = AccessoryPairingAction.Unpair;
		}

		public override object Clone()
		{
			// Select(...).ToArray() builds a new array, so the clone never shares the byte buffer;
			// the enabled flag is copied in the initializer because the constructor resets it to
			// true.
			return new SimpleBleAccessory(Name, BleAddress, _rawBytes.Select((value) => value).ToArray()) { _isEnabled = this._isEnabled };
		}

		public override void Disable()
		{
			_isEnabled = false;
			// Enable does not pair again, so after Disable then Enable the address stays zero.
			UnPair();
		}

		public override void Enable()
		{
			_isEnabled = true;
		}

		public override bool Equals(Accessory other)
		{
			var otherSimpleBleAccessory = other as SimpleBleAccessory;
			// Compares through GetBytes, and BleAddress is not compared: two unpaired accessories
			// holding {1,2,3} and {4,5,6} both yield {0,0,0} and count as equal.
			return otherSimpleBleAccessory != null && AccessoryType == otherSimpleBleAccessory.AccessoryType && Name == otherSimpleBleAccessory.Name &&
				GetBytes().SequenceEqual(otherSimpleBleAccessory.GetBytes());
		}

		public override byte[] GetBytes()
		{
			// When paired the stored array itself is returned, not a copy; unpaired, a fresh zero
			// array of the stored length, e.g. 4 bytes gives {0,0,0,0}.
			return IsPaired ? _rawBytes : new byte[_rawBytes.Length];
		}

		public override string ToString()
		{
			return $"Name: {Name}, Address: {BleAddress}";
		}

		public override XElement ToXElement()
		{
			// The bytes become the element's text content, which CreateInstance reads back from
			// node.Value.
			return new XElement("SimpleBleAccessory",
				new XAttribute("Name", Name),
				new XAttribute("BleAddress", BleAddress),
				new XAttribute("IsEnabled", IsEnabled),
				ArrayStringSerializer<byte>.ToString(_rawBytes)
			);
		}

		protected internal override void SetFrom(Accessory other)
		{
			throw new NotSupportedException();
		}

		internal static Accessory CreateInstance(XElement node)
		{
			var name = node.Attribute("Name").Value;
			// A missing attribute makes Attribute return null, so reading Value throws;
			// non-numeric text makes long.Parse throw.
			var address = long.Parse(node.Attribute("BleAddress").Value);
			// If the `as` cast yields null, the constructor throws ArgumentNullException.
			var rawBytes = ArrayStringSerializer<byte>.FromString(node.Value) as byte[];
			var enabled = bool.Parse(node.Attribute("IsEnabled").Value);
			return new SimpleBleAccessory(name, address, rawBytes) { _isEnabled = enabled };
		}

		private readonly byte[] _rawBytes;
	}
}
