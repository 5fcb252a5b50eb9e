using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary> An accessory. </summary>
    ///
    /// <seealso cref="Ratatosk.Product.Accessory"/>
    public class Accessory : IEquatable<Accessory>, ICloneable
    {
        /// <summary> Gets or sets the accessory's pairing action. </summary>
        ///
        /// <value> The accessory's pairing action. </value>
        public AccessoryPairingAction PairingAction { get; set; }

        /// <summary> Gets the type of this accessory. </summary>
        ///
        /// <value> The type of the accessory. </value>
        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Global
        public AccessoryType AccessoryType { get; protected set; }

        /// <summary> Gets the super type of this accessory. </summary>
        ///
        /// <value> The super type of the accessory. </value>
        public AccessoryType SuperType { get; private set; }

        /// <summary> Gets or sets the network address. </summary>
        ///
        /// <value> The network address. </value>
        public NetworkAddress NetworkAddress { get; set; }

        /// <summary> Gets or sets the network address that was last paired successfully. </summary>
        ///
        /// <value> The network address. </value>
        public NetworkAddress LastPairedNetworkAddress { get; set; }

        /// <summary> Gets a value indicating whether this object is enabled. </summary>
        ///
        /// <value> True if this object is enabled, false if not. </value>
        public virtual bool IsEnabled
        {
            // Any address other than the invalidated marker counts as enabled, including the
            // cleared and error markers, so a freshly constructed accessory reports enabled.
            get { return NetworkAddress.Address != NetworkAddress.InvalidatedAddress; }
        }

        /// <summary> Gets a value indicating whether the accessory is bidrectional. </summary>
        ///
        /// <value> True if this object is bidrectional, false if not. </value>
        public bool IsBidrectional { get; private set; }

        /// <summary> Gets the name of the accessory. </summary>
        ///
        /// <value> The name. </value>
        // ReSharper disable once MemberCanBeProtected.Global
        public string Name { get; protected set; }

        /// <summary> Gets or sets a value indicating whether the accessory is paired. </summary>
        ///
        /// <value> True if this object is paired, false if not. </value>
        public virtual bool IsPaired { get; internal set; }

        /// <summary> Gets a value indicating whether this object is bluetooth 2 accessory. </summary>
        ///
        /// <value> True if this object is bluetooth 2 accessory, false if not. </value>
        internal virtual bool IsBle2Accessory
        {
            get { return false; }
        }

        /// <summary> Initializes a new instance of the <see cref="Accessory"/> class. </summary>
        ///
        /// <exception cref="ProductException"> . </exception>
        private Accessory()
        {
            // Every public constructor chains here, so NetworkAddress starts as the cleared marker
            // before any caller-supplied address replaces it.
            NetworkAddress = new NetworkAddress(NetworkAddress.ClearedAddress);
        }

        /// <summary> Initializes a new instance of the <see cref="Accessory"/> class. </summary>
        ///
        /// <exception cref="ProductException"> Condition. </exception>
        ///
        /// <param name="accessoryType"> Type of the accessory. </param>
        public Accessory(AccessoryType accessoryType)
            : this()
        {
            AccessoryType = accessoryType;
        }

        /// <summary> Initializes a new instance of the <see cref="Accessory"/> class. </summary>
        ///
        /// <exception cref="ProductException"> Condition. </exception>
        ///
        /// <param name="accessoryType">  Type of the accessory. </param>
        /// <param name="networkAddress"> The network address. </param>
        public Accessory(AccessoryType accessoryType, NetworkAddress networkAddress)
            : this(accessoryType)
        {
            NetworkAddress = networkAddress;
            // Bidirectional defaults to true for every type except StationaryAuditoryStreamer; the
            // overloads taking isBidirectional overwrite this afterwards.
            IsBidrectional = accessoryType != AccessoryType.StationaryAuditoryStreamer;
        }

        /// <summary> Initializes a new instance of the <see cref="Accessory"/> class. </summary>
        ///
        /// <exception cref="ProductException"> Condition. </exception>
        ///
        /// <param name="accessoryType">   Type of the accessory. </param>
        /// <param name="networkAddress">  The network address. </param>
        /// <param name="isBidirectional"> True if this object is multi directional. </param>
        public Accessory(AccessoryType accessoryType, NetworkAddress networkAddress, bool isBidirectional)
            : this(accessoryType, networkAddress)
        {
            // Runs after the chained constructor, so the explicit flag wins over the type-based
            // default.
            IsBidrectional = isBidirectional;
        }

        /// <summary> Initializes a new instance of the <see cref="Accessory"/> class. </summary>
        ///
        /// <exception cref="ProductException"> Condition. </exception>
        ///
        /// <param name="accessoryType">  Type of the accessory. </param>
        /// <param name="networkAddress"> The network address. </param>
        /// <param name="superType"> The super type of the accessory. </param>
        public Accessory(AccessoryType accessoryType, NetworkAddress networkAddress, AccessoryType superType)
            : this(accessoryType, networkAddress)
        {
            SuperType = superType;
        }

        /// <summary> Initializes a new instance of the <see cref="Accessory"/> class. </summary>
        ///
        /// <exception cref="ProductException"> Condition. </exception>
        ///
        /// <param name="accessoryType">   Type of the accessory. </param>
        /// <param name="networkAddress">  The network address. </param>
        /// <param name="superType"> The super type of the accessory. </param>
        /// <param name="isBidirectional"> True if this object is multi directional. </param>
        public Accessory(AccessoryType accessoryType, NetworkAddress networkAddress, AccessoryType superType, bool isBidirectional)
            : this(accessoryType, networkAddress, superType)
        {
            // Same ordering as the three-argument overload: the explicit flag replaces the
            // type-based default set further down the chain.
            IsBidrectional = isBidirectional;
        }

        /// <summary> Sets from. </summary>
        ///
        /// <param name="other"> The other. </param>
        protected internal virtual void SetFrom(Accessory other)
        {
            // Copies only type, address and direction; Name, SuperType, IsPaired and PairingAction
            // keep this instance's values, so the entry's pairing action survives a sync.
            AccessoryType = other.AccessoryType;
            // A new NetworkAddress is built from the raw value, so this instance does not hold the
            // other accessory's address object.
            NetworkAddress = new NetworkAddress(other.NetworkAddress.Address);
            IsBidrectional = other.IsBidrectional;
        }

        /// <summary> Disables this object. </summary>
        public virtual void Disable()
        {
            NetworkAddress = new NetworkAddress(NetworkAddress.InvalidatedAddress);
        }

        /// <summary> Un pair. </summary>
        public virtual void UnPair()
        {
        }


        /// <summary> Is the address in error. </summary>
        ///
        /// <param name="accessory"> The accessory. </param>
        ///
        /// <returns> Null if it fails, else.  </returns>
        public static bool? IsAddressInError(Accessory accessory)
        {
            // Null input yields null rather than false, letting callers tell a missing accessory
            // from one whose address is fine.
            return accessory == null ? (bool?) null : accessory.NetworkAddress.Address == NetworkAddress.ErrorInAddress;
        }

        /// <summary> Sets and report. </summary>
        ///
        /// <exception cref="NullReferenceException"> Thrown when a value was unexpectedly null. </exception>
        /// <exception cref="ArgumentNullException"> . </exception>
        ///
        /// <param name="index"> Zero-based index of the.  </param>
        /// <param name="left">  The left accessory.  </param>
        /// <param name="right"> The right accessory.  </param>
        /// <param name="old">   The old accessory.   </param>
        internal static Accessory SetAndReport(int index, IEnumerable<Accessory> left, IEnumerable<Accessory> right, IEnumerable<Accessory> old)
        {
            Accessory newAccessory = null;

            // Left wins whenever it differs from the old entry; right is only consulted when left
            // still matches. All three sequences must have an element at index, or ElementAt
            // throws.
            if (!left.ElementAt(index).NetworkAddress.Equals(old.ElementAt(index).NetworkAddress))
            {
                newAccessory = (Accessory) left.ElementAt(index).Clone();
            }
            else if (right != null &&
                     !right.ElementAt(index).NetworkAddress.Equals(old.ElementAt(index).NetworkAddress))
            {
                newAccessory = (Accessory) right.ElementAt(index).Clone();
            }

            // A change to the cleared or invalidated marker is treated as no discovery, so
            // removals are never reported as new accessories.
            if (newAccessory == null || newAccessory.NetworkAddress.Equals(new NetworkAddress(NetworkAddress.ClearedAddress)) ||
                newAccessory.NetworkAddress.Equals(new NetworkAddress(NetworkAddress.InvalidatedAddress)))
            {
                return null;
            }

            return newAccessory;
        }

        /// <summary> Equals. </summary>
        ///
        /// <param name="other"> The other. </param>
        ///
        /// <returns> True if the object are equal, false if not. </returns>
        public virtual bool Equals(Accessory other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality uses only type and network address; direction, name, pairing state and
            // action are ignored. GetHashCode is not overridden to match.
            if (AccessoryType != other.AccessoryType || !NetworkAddress.Equals(other.NetworkAddress))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Serialize the specified accessory
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="accessory"/> is null reference
        /// </exception>
        /// <returns>The serialized accessory.</returns>
        /// <param name="accessory">Accessory.</param>
        public static XElement Serialize(Accessory accessory)
        {
            if (accessory == null) throw new ArgumentNullException(nameof(accessory));

            return accessory.ToXElement();
        }

        /// <summary>
        /// Deserialize the specified node.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="node"/> is null reference
        /// </exception>
        /// <exception cref="ProductException">
        /// Unknown Element node
        /// </exception>
        /// <param name="node">XElement from which to deserialize.</param>
        public static Accessory Deserialize(XElement node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            var nodeName = node.Name.ToString();
            // The element name selects the concrete subtype, so each subclass's ToXElement must
            // emit one of these names or the XML cannot be read back.
            switch (nodeName)
            {
                case "ProximityAccessory": return ProximityAccessory.CreateInstance(node);
                case "BleAccessory": return BleAccessory.CreateInstance(node);
                case "SimpleBleAccessory": return SimpleBleAccessory.CreateInstance(node);
                case "Accessory": return CreateInstance(node);
                case "Ble2Accessory": return Ble2Accessory.CreateInstance(node);
                default:
                    throw new ProductException("Unknown Element: {0}", nodeName);
            }
        }

        /// <summary>
        /// Create new instance from specified XElement.
        /// </summary>
        /// <param name="node">Node.</param>
        internal static Accessory CreateInstance(XElement node)
        {
            // Missing attributes throw NullReferenceException, and unknown enum text or
            // non-boolean text throws from Parse; nothing is defaulted.
            var type = (AccessoryType) Enum.Parse(typeof(AccessoryType), node.Attribute("AccessoryType").Value);
            var address = NetworkAddress.Deserialize(node.Element("NetworkAddress"));
            var isBiDirectional = bool.Parse(node.Attribute("IsBidirectional").Value);

            return new Accessory(type, address, isBiDirectional);
        }

        /// <summary>
        /// Serialize this instance.
        /// </summary>
        public virtual XElement ToXElement()
        {
            return new XElement("Accessory",
                                new XAttribute("AccessoryType", AccessoryType.ToString()),
                                new XAttribute("IsBidirectional", IsBidrectional.ToString()),
                                NetworkAddress.Serialize(NetworkAddress));
        }

        /// <summary> Clones this object. </summary>
        ///
        /// <returns> A copy of this object. </returns>
        public virtual object Clone()
        {
            // SuperType is passed through the constructor, while Name, IsPaired and PairingAction
            // are copied by the initializer, so a clone keeps all of them, unlike SetFrom.
            return new Accessory(AccessoryType, NetworkAddress, SuperType, IsBidrectional)
            {
                Name = Name,
                IsPaired = IsPaired,
                PairingAction = PairingAction
            };
        }

        /// <summary> Converts a the object to a string. </summary>
        ///
        /// <returns> A string that represents the this object. </returns>
        public override string ToString()
        {
            // The address is printed as eight lowercase hex digits, e.g. 0x1A2B becomes 00001a2b.
            return string.Format("{0} : {1:x8} ({2}) action: {3}, IsPaired:{4}", AccessoryType, NetworkAddress.Address, IsBidrectional, PairingAction, IsPaired);
        }
    }
}
