/*
 * Converts a FittingNetworkNode to and from an XElement so the node can be stored as XML. ToXml
 * writes value and nullable properties as attributes on a FittingNetworkNode root, with unset
 * nullable values written as empty strings. It adds reference-type properties as attributes or
 * child elements only when they are set. FromXml reads the same names back and treats empty
 * strings as unset. Both methods share the name constants, and the private helpers wrap addresses
 * in named elements and parse an optional enum attribute. FromXml also accepts other layouts: a
 * Brand attribute when BrandInfo is missing, ReceiverConfiguration when DeviceConfiguration is
 * missing or empty, and a BleNetworkAddress child inside address wrappers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Ratatosk
{
    #region Public

    // Originally this were created to allow serialization of the node In Rata2 using
    // XmlSerializer, but it is a little hard to serialize the Node with
    // XmlSerializer, since it is not a simple POCO class. This should fix this
    // issue.
    internal class FittingNetworkNodeXmlSerializer
    {
        #region Constants

        /// <summary>
        /// Names of the root element and of its attributes and child elements; ToXml writes them
        /// and FromXml reads the same strings, so renaming one leaves previously written XML
        /// unreadable by FromXml.
        /// </summary>
        private const string XmlFittingNetworkNodeHeader = "FittingNetworkNode";
        private const string XmlFittingNetworkNodeSide = "Side";
        private const string XmlFittingNetworkNodeProtocol = "Protocol";
        private const string XmlFittingNetworkNodeType = "NodeType";
        /// <summary>
        /// Read only by FromXml as a fallback when BrandInfo is absent; ToXml never writes it.
        /// </summary>
        private const string XmlFittingNetworkNodeBrand = "Brand";
        private const string XmlFittingNetworkNodeBrandInfo = "BrandInfo";
        private const string XmlFittingNetworkNodePrivateLabel = "PrivateLabel";
        private const string XmlFittingNetworkNodeOptionsForDevice = "OptionsForDevice";
        private const string XmlFittingNetworkNodeDateModified = "DateModified";
        private const string XmlFittingNetworkNodeDetectedSide = "DetectedSide";
        private const string XmlFittingNetworkNodeMasterId = "MasterId";
        private const string XmlFittingNetworkNodeCdiId = "CdiId";
        private const string XmlFittingNetworkNodeFdiId = "FdiId";
        private const string XmlFittingNetworkNodeIsOffline = "IsOffline";
        private const string XmlFittingNetworkNodeIsNotDiscoverable = "IsNotDiscoverable";
        private const string XmlFittingNetworkNodeSerialNumber = "SerialNumber";
        private const string XmlFittingNetworkNodeDeviceName = "DeviceName";
        private const string XmlFittingNetworkNodePatientName = "PatientName";
        private const string XmlFittingNetworkNodePlatform = "Platform";
        private const string XmlFittingNetworkNodePlatformName = "PlatformName";
        private const string XmlFittingNetworkNodePlatformType = "PlatformType";
        private const string XmlFittingNetworkNodePlatformTapeOutVersion = "PlatformTapeOutVersion";
        private const string XmlFittingNetworkNodeOwnProximityAddress = "OwnProximityAddress";
        private const string XmlFittingNetworkNodeAddress = "Address";
        private const string XmlFittingNetworkNodeOtherAddress = "OtherAddress";
        private const string XmlFittingNetworkNodeAuthenticationToken = "AuthenticationToken";
        /// <summary>
        /// Name of the element NetworkAddress.Serialize produces; FromXml and DeserializeAddress
        /// look for it inside the OwnProximityAddress, Address and OtherAddress wrapper elements.
        /// </summary>
        private const string XmlFittingNetworkNodeNetworkAddress = "NetworkAddress";
        /// <summary>
        /// Read only by FromXml when DeviceConfiguration is missing or empty; ToXml never writes
        /// it.
        /// </summary>
        private const string XmlFittingNetworkNodeReceiverConfiguration = "ReceiverConfiguration";
        private const string XmlFittingNetworkNodeDeviceConfiguration = "DeviceConfiguration";
        private const string XmlFittingNetworkNodeBatteryLevel = "BatteryLevel";
        private const string XmlFittingNetworkNodeCurrentReceiverData = "CurrentReceiverData";
        private const string XmlFittingNetworkNodeFittedReceiverData = "FittedReceiverData";
        private const string XmlFittingNetworkNodeReceiverStatus = "ReceiverStatus";
        private const string XmlFittingNetworkNodeDeviceIdentity = "DeviceIdentity";
        private const string XmlFittingNetworkNodeBleDeviceIdentityBlob = "BleDeviceIdentityBlob";
        private const string XmlFittingNetworkNodeIsFlexDevice = "IsFlexDevice";
        #endregion

        #region Members

        /// <summary>
        /// Builds the element in one pass from the node's current property values and does not
        /// change the node. Value-type and nullable properties are always written as attributes,
        /// while reference-type properties are added only when non-null, which is why FromXml
        /// checks for those before reading them.
        /// </summary>
        public XElement ToXml(FittingNetworkNode node)
        {
            if (node == null)
                throw new ArgumentNullException(@"node");

            // An unset nullable value becomes an empty string, and FromXml maps an empty MasterId,
            // CdiId, FdiId or BatteryLevel back to unset. Enums and bools are written as text that
            // FromXml reads back with Enum.TryParse and bool.Parse.
            var xmlNode = new XElement(
                XmlFittingNetworkNodeHeader,
                new XAttribute(XmlFittingNetworkNodeSide, node.Side),
                new XAttribute(XmlFittingNetworkNodeProtocol, node.Protocol),
                new XAttribute(XmlFittingNetworkNodeType, node.NodeType),
                // BrandInfo is now an extended version of Brand, that also contains legacy brands.
                new XAttribute(XmlFittingNetworkNodeBrandInfo, node.BrandInfo),
                new XAttribute(XmlFittingNetworkNodePrivateLabel, node.PrivateLabel),
                new XAttribute(XmlFittingNetworkNodeOptionsForDevice, node.OptionsForDevice),
                new XAttribute(XmlFittingNetworkNodeDateModified, node.DateModified.ToString(CultureInfo.InvariantCulture)),
                new XAttribute(XmlFittingNetworkNodeDetectedSide, node.DetectedSide),
                new XAttribute(XmlFittingNetworkNodeMasterId, node.MasterId.HasValue ? node.MasterId.Value.ToString() : string.Empty),
                new XAttribute(XmlFittingNetworkNodeCdiId, node.CdiId.HasValue ? node.CdiId.Value.ToString() : string.Empty),
                new XAttribute(XmlFittingNetworkNodeFdiId, node.FdiId.HasValue ? node.FdiId.Value.ToString() : string.Empty),
                new XAttribute(XmlFittingNetworkNodeIsOffline, node.IsOffline),
                new XAttribute(XmlFittingNetworkNodeIsNotDiscoverable, node.IsNotDiscoverable),
                new XAttribute(XmlFittingNetworkNodeDeviceConfiguration, node.DeviceConfiguration),
                new XAttribute(XmlFittingNetworkNodeBatteryLevel, node.BatteryLevel.HasValue ? node.BatteryLevel.Value.ToString() : string.Empty),
                new XAttribute(XmlFittingNetworkNodeIsFlexDevice, node.IsFlexDevice));

            if (node.CurrentReceiverData != null)
                xmlNode.Add(new XElement(XmlFittingNetworkNodeCurrentReceiverData, node.CurrentReceiverData.ToXml()));

            if (node.FittedReceiverData != null)
                xmlNode.Add(new XElement(XmlFittingNetworkNodeFittedReceiverData, node.FittedReceiverData.ToXml()));

            // FromXml reads the payload from a child named ReceiverStatus inside this wrapper, so
            // ReceiverStatus.ToXml has to produce an element of that name for the value to come
            // back.
            if (node.ReceiverStatus != null)
                xmlNode.Add(new XElement(XmlFittingNetworkNodeReceiverStatus, node.ReceiverStatus.ToXml()));

            if (node.SerialNumber != null)
                xmlNode.Add(new XAttribute(XmlFittingNetworkNodeSerialNumber, node.SerialNumber));

            if (node.DeviceName != null)
                xmlNode.Add(new XAttribute(XmlFittingNetworkNodeDeviceName, node.DeviceName));

            if (node.PatientName != null)
                xmlNode.Add(new XAttribute(XmlFittingNetworkNodePatientName, node.PatientName));

            // The assembly-qualified type name is stored next to Name and TapeOutVersion so
            // FromXml can recreate the same concrete Platform subclass by reflection.
            if (node.Platform != null)
            {
                var platformType = node.Platform.GetType();
                if (platformType == null)
                    throw new InvalidOperationException(@"Cannot get the type for Platform");

                var platformTypeName = platformType.AssemblyQualifiedName;
                if (platformTypeName == null)
                    throw new InvalidOperationException(@"Cannot get qualified name Platform assembly");

                xmlNode.Add(new XElement(
                    XmlFittingNetworkNodePlatform,
                    new XAttribute(XmlFittingNetworkNodePlatformName, node.Platform.Name),
                    new XAttribute(XmlFittingNetworkNodePlatformType, platformTypeName),
                    new XAttribute(XmlFittingNetworkNodePlatformTapeOutVersion, node.Platform.TapeOutVersion)));
            }

            // NetworkAddress.Serialize writes the int as eight lowercase hex digits, for example
            // 0x12AB as 000012ab and -1 as ffffffff; FromXml reads the inner NetworkAddress
            // element back with a hex parse, which restores both values.
            if (node.OwnProximityAddress != null)
                xmlNode.Add(new XElement(XmlFittingNetworkNodeOwnProximityAddress, NetworkAddress.Serialize(node.OwnProximityAddress)));

            // Address and OtherAddress each get a wrapper element of their own name around the
            // address's own ToXml output, so DeserializeAddress can find each by name and then
            // choose a parser from the inner element's name.
            if (node.Address != null)
            {
                var serializedAddress = SerializeAddress(node.Address, XmlFittingNetworkNodeAddress);
                if (serializedAddress != null)
                {
                    xmlNode.Add(serializedAddress);
                }
            }

            if (node.OtherAddress != null)
            {
                var serializedOtherAddress = SerializeAddress(node.OtherAddress, XmlFittingNetworkNodeOtherAddress);
                if (serializedOtherAddress != null)
                {
                    xmlNode.Add(serializedOtherAddress);
                }
            }

            // Stored as the token's ToString text and rebuilt by
            // BleAuthenticationToken.CreateFromString, so those two must stay inverse of each
            // other.
            if (node.AuthenticationToken != null)
                xmlNode.Add(new XAttribute(XmlFittingNetworkNodeAuthenticationToken, node.AuthenticationToken.ToString()));

            // The DeviceIdentity element is written even without a blob; FromXml then creates an
            // empty BleDeviceIdentity, so a node with an identity but no blob still has a non-null
            // identity after a round trip.
            if (node.DeviceIdentity != null)
            {
                var deviceIdentityElement = new XElement(XmlFittingNetworkNodeDeviceIdentity);
                if (node.DeviceIdentity.BleDeviceIdentityBlob != null)
                {
                    var serializer = ValueSerializer.CreateSerializer(typeof(byte[]));
                    deviceIdentityElement.Add(new XElement(XmlFittingNetworkNodeBleDeviceIdentityBlob, serializer.Serialize(node.DeviceIdentity.BleDeviceIdentityBlob)));
                }

                xmlNode.Add(deviceIdentityElement);
            }
            
            return xmlNode;
        }

        /// <summary>
        /// Creates a new node and fills it value by value. Any unparsable value throws:
        /// InvalidEnumArgumentException for enums, or the exception from the Parse calls. No partly
        /// filled node is ever returned.
        /// </summary>
        public FittingNetworkNode FromXml(XElement xml)
        {
            if (xml == null)
                throw new ArgumentNullException(@"xml");

            var networkDevice = new FittingNetworkNode();

            // NodeType is optional: without the attribute the node becomes a HearingInstrument,
            // but a present attribute that does not parse throws.
            networkDevice.NodeType = ParseOptionalEnumType(xml, XmlFittingNetworkNodeType, XmlFittingNetworkNodeType, FittingNetworkNodeType.HearingInstrument);

            Side side;
            // Enum.TryParse also accepts numeric text, so Side="7" parses even when 7 is not a
            // defined member; only names matching no member fail.
            if (!Enum.TryParse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeSide).Value, out side))
                throw new InvalidEnumArgumentException(@"Missing or invalid Side.");
            networkDevice.Side = side;

            Protocols protocol;
            if (!Enum.TryParse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeProtocol).Value, out protocol))
                throw new InvalidEnumArgumentException(@"Missing or invalid Protocol.");
            networkDevice.Protocol = protocol;

            if (xml.Attribute(XmlFittingNetworkNodeSerialNumber) != null)
                networkDevice.SerialNumber = xml.GetAttributeWithCheck(XmlFittingNetworkNodeSerialNumber).Value;

            if (xml.Attribute(XmlFittingNetworkNodeDeviceName) != null)
                networkDevice.DeviceName = xml.GetAttributeWithCheck(XmlFittingNetworkNodeDeviceName).Value;

            if (xml.Attribute(XmlFittingNetworkNodePatientName) != null)
                networkDevice.PatientName = xml.GetAttributeWithCheck(XmlFittingNetworkNodePatientName).Value;

            if (xml.Attribute(XmlFittingNetworkNodeAuthenticationToken) != null)
                networkDevice.AuthenticationToken = BleAuthenticationToken.CreateFromString(xml.GetAttributeWithCheck(XmlFittingNetworkNodeAuthenticationToken).Value);

            // BrandInfo takes precedence, and the legacy Brand attribute is consulted only when
            // BrandInfo is absent. A node with neither is rejected. A present but unparsable
            // BrandInfo throws and does not fall back to Brand.
            var brandInfoAtt = xml.Attribute(XmlFittingNetworkNodeBrandInfo);
            if (brandInfoAtt != null)
            {
                XPlatform.BleIdentifier.Brand brandInfo;
                if (!Enum.TryParse(brandInfoAtt.Value, out brandInfo))
                    throw new InvalidEnumArgumentException($@"invalid Brand! Value: {brandInfoAtt.Value}");
                networkDevice.BrandInfo = brandInfo;
            }
            else if (xml.Attribute(XmlFittingNetworkNodeBrand) != null) // legacy
            {
                Brand brand;
                if (!Enum.TryParse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeBrand).Value, out brand))
                    throw new InvalidEnumArgumentException($@"invalid Brand! Value: {xml.GetAttributeWithCheck(XmlFittingNetworkNodeBrand)}");
                networkDevice.BrandInfo = brand;
            }
            else
            {
                throw new InvalidEnumArgumentException(@"Missing Brand.");
            }

            // Both values are required and must be integer text; non-numeric or out-of-range text
            // makes int.Parse throw.
            networkDevice.PrivateLabel = int.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodePrivateLabel).Value);
            networkDevice.OptionsForDevice = int.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeOptionsForDevice).Value);

            // Written and read with the invariant culture so the round trip does not depend on the
            // machine's culture. The default format ToXml uses keeps whole seconds and the offset,
            // so fractional seconds do not survive.
            networkDevice.DateModified = DateTimeOffset.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeDateModified).Value, CultureInfo.InvariantCulture);

            // Reuses the side local from above; Side has already been stored on the node, so
            // overwriting the local here is harmless.
            if (!Enum.TryParse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeDetectedSide).Value, out side))
                throw new InvalidEnumArgumentException(@"Missing or invalid DetectedSide.");
            networkDevice.DetectedSide = side;

            // Empty text leaves MasterId unset, matching how ToXml writes a null value; anything
            // else must be a valid Guid or Guid.Parse throws. The same rule holds for CdiId, FdiId
            // and BatteryLevel below.
            if (!string.IsNullOrEmpty(xml.GetAttributeWithCheck(XmlFittingNetworkNodeMasterId).Value))
                networkDevice.MasterId = Guid.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeMasterId).Value);

            if (!string.IsNullOrEmpty(xml.GetAttributeWithCheck(XmlFittingNetworkNodeCdiId).Value))
                networkDevice.CdiId = Guid.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeCdiId).Value);

            if (!string.IsNullOrEmpty(xml.GetAttributeWithCheck(XmlFittingNetworkNodeFdiId).Value))
                networkDevice.FdiId = Guid.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeFdiId).Value);

            if (!string.IsNullOrEmpty(xml.GetAttributeWithCheck(XmlFittingNetworkNodeBatteryLevel).Value))
                networkDevice.BatteryLevel = int.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeBatteryLevel).Value);

            // Empty text leaves the node's starting IsFlexDevice value in place; any other text
            // must be a valid boolean.
            if (!string.IsNullOrEmpty(xml.GetAttributeWithCheck(XmlFittingNetworkNodeIsFlexDevice).Value))
                networkDevice.IsFlexDevice = bool.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeIsFlexDevice).Value);

            // bool.Parse ignores case and surrounding whitespace, so both the lowercase text ToXml
            // writes and a capitalised True parse; other text throws.
            networkDevice.IsOffline = bool.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeIsOffline).Value);
            networkDevice.IsNotDiscoverable = bool.Parse(xml.GetAttributeWithCheck(XmlFittingNetworkNodeIsNotDiscoverable).Value);

            // The proximity address comes from the inner NetworkAddress element; a wrapper without
            // that child passes null to NetworkAddress.Deserialize, which throws
            // ArgumentNullException.
            if (xml.Element(XmlFittingNetworkNodeOwnProximityAddress) != null)
                networkDevice.OwnProximityAddress = NetworkAddress.Deserialize(xml.GetElementWithCheck(XmlFittingNetworkNodeOwnProximityAddress).Element(XmlFittingNetworkNodeNetworkAddress));

            // Each receiver data wrapper holds one element named ReceiverData.TagName; a missing
            // wrapper leaves the property null.
            var currentReceiverDataNode = xml.Element(XmlFittingNetworkNodeCurrentReceiverData);
            if (currentReceiverDataNode != null)
                networkDevice.CurrentReceiverData = ReceiverData.FromXml(currentReceiverDataNode.Element(ReceiverData.TagName));
            
            var fittedReceiverDataNode = xml.Element(XmlFittingNetworkNodeFittedReceiverData);
            if (fittedReceiverDataNode != null)
                networkDevice.FittedReceiverData = ReceiverData.FromXml(fittedReceiverDataNode.Element(ReceiverData.TagName));

            var receiverStatusNode = xml.Element(XmlFittingNetworkNodeReceiverStatus);
            if (receiverStatusNode != null)
                networkDevice.ReceiverStatus = ReceiverStatus.FromXml(receiverStatusNode.Element(XmlFittingNetworkNodeReceiverStatus));            

            var platformNode = xml.Element(XmlFittingNetworkNodePlatform);
            if (platformNode != null)
            {
                // The stored name must resolve to a concrete Platform subclass. A type that cannot
                // be loaded, is abstract or does not derive from Platform throws before any
                // instance is created.
                var platformTypeName = platformNode.GetAttributeWithCheck(XmlFittingNetworkNodePlatformType).Value;
                var platformType = Type.GetType(platformTypeName);
                if (platformType == null || platformType.IsAbstract || !typeof(Platform).IsAssignableFrom(platformType))
                    throw new InvalidOperationException($@"'{platformTypeName}' is not a valid Platform type.");

                // Activator.CreateInstance needs a public parameterless constructor on the
                // platform type, otherwise it throws.
                networkDevice.Platform = Activator.CreateInstance(platformType) as Platform;

                // Name and TapeOutVersion are set by property name through reflection, so renaming
                // those Platform properties breaks loading without a compile error. TapeOutVersion
                // text must fit a byte, 0 to 255.
                ReflectionHelper.SetProperty(networkDevice.Platform, "TapeOutVersion", byte.Parse(platformNode.GetAttributeWithCheck(XmlFittingNetworkNodePlatformTapeOutVersion).Value));
                ReflectionHelper.SetProperty(networkDevice.Platform, "Name", platformNode.GetAttributeWithCheck(XmlFittingNetworkNodePlatformName).Value);
            }

            // Either address becomes null when its wrapper element is missing or holds no
            // recognised child.
            networkDevice.Address = DeserializeAddress(xml, XmlFittingNetworkNodeAddress);
            networkDevice.OtherAddress = DeserializeAddress(xml, XmlFittingNetworkNodeOtherAddress);
            // DeviceConfiguration wins when present and non-empty; otherwise the legacy
            // ReceiverConfiguration attribute is tried. When neither holds a value, the node keeps
            // the DeviceConfiguration it started with.
            var xmlDeviceConfiguration = xml.Attributes(XmlFittingNetworkNodeDeviceConfiguration).FirstOrDefault();
            if (xmlDeviceConfiguration != null
                && !String.IsNullOrEmpty(xmlDeviceConfiguration.Value))
            {
                XPlatform.BleIdentifier.DeviceConfiguration deviceConfiguration;
                if (!Enum.TryParse(xmlDeviceConfiguration.Value, out deviceConfiguration))
                {
                    throw new InvalidEnumArgumentException("'" + xmlDeviceConfiguration.Value + "' is not a valid name for a DeviceConfiguration.");
                }

                networkDevice.DeviceConfiguration = deviceConfiguration;
            }
            else
            {
                // Backwards compatibility. ReceiverConfiguration is now replaced by the generic DeviceConfiguration.
                xmlDeviceConfiguration = xml.Attributes(XmlFittingNetworkNodeReceiverConfiguration).FirstOrDefault();
                if (xmlDeviceConfiguration != null && !string.IsNullOrEmpty(xmlDeviceConfiguration.Value))
                {
                    ReceiverConfiguration receiverConfiguration;
                    if (!Enum.TryParse(xmlDeviceConfiguration.Value, out receiverConfiguration))
                    {
                        throw new InvalidEnumArgumentException("'" + xmlDeviceConfiguration.Value + "' is not a valid name for a ReceiverConfiguration.");
                    }

                    // LX keeps its numeric value, while every other ReceiverConfiguration member
                    // is shifted down by one. For example, a non-LX member with underlying value 3
                    // becomes DeviceConfiguration 2. Both branches go through a byte cast.
                    networkDevice.DeviceConfiguration = (XPlatform.BleIdentifier.DeviceConfiguration)(receiverConfiguration == ReceiverConfiguration.LX ? (byte)receiverConfiguration : (byte)(receiverConfiguration - 1));
                }

                // If no value found at all is simply ignored.
            }

            // A present DeviceIdentity element always yields a non-null identity: an empty
            // BleDeviceIdentity first, replaced by one built from the decoded blob when the blob
            // child exists.
            var deviceIdentityNode = xml.Element(XmlFittingNetworkNodeDeviceIdentity);
            if (deviceIdentityNode != null)
            {
                networkDevice.DeviceIdentity = new BleDeviceIdentity();
                var bleDeviceIdentityBlobNode = deviceIdentityNode.Element(XmlFittingNetworkNodeBleDeviceIdentityBlob);
                if (bleDeviceIdentityBlobNode != null)
                {
                    var serializer = ValueSerializer.CreateSerializer(typeof(byte[]));

                    // The blob text is decoded with the same byte[] ValueSerializer that ToXml
                    // used to encode it.
                    networkDevice.DeviceIdentity = new BleDeviceIdentity((byte[]) serializer.Deserialize(bleDeviceIdentityBlobNode.Value));
                }
            }
            return networkDevice;
        }

        #endregion Members

        #region Helpers
        /// <summary>
        /// Wraps the address's own XML under the given element name, which is how
        /// DeserializeAddress later tells Address and OtherAddress apart.
        /// </summary>
        private static XElement SerializeAddress(FittingNetworkAddress address, string name)
        {
            return new XElement(name, address.ToXml());
        }

        /// <summary>
        /// elementName is looked up as an attribute of xml, and propertyName is used only in the
        /// exception message. A missing attribute gives defaultValue, while a present one, even an
        /// empty one, must parse or InvalidEnumArgumentException is thrown.
        /// </summary>
        private static T ParseOptionalEnumType<T>(XElement xml, string elementName, string propertyName, T defaultValue) where T : struct
        {
            var optionalValue = xml.Attribute(elementName);
            if (optionalValue == null)
            {
                return defaultValue;
            }

            T value;
            if (!Enum.TryParse(optionalValue.Value, out value))
                throw new InvalidEnumArgumentException("Invalid " + propertyName + " value (" + optionalValue.Value + ")");

            return value;
        }

        /// <summary>
        /// Tries the NetworkAddress child first and then BleNetworkAddress. The latter yields a
        /// BleNodeIdentifier, so callers get whichever FittingNetworkAddress subtype was stored.
        /// </summary>
        private static FittingNetworkAddress DeserializeAddress(XContainer xml, string name)
        {
            var addressElement = xml.Element(name);
            if (addressElement == null)
            {
                return null;
            }

            var element = addressElement.Element(XmlFittingNetworkNodeNetworkAddress);
            if (element != null)
            {
                return NetworkAddress.Deserialize(element);
            }

            // Backward compatibility.
            element = addressElement.Element("BleNetworkAddress");
            // A BleNetworkAddress child is read by BleNodeIdentifier.Deserialize; when this child
            // is also missing, the method returns null instead of throwing.
            if (element != null)
            {
                return BleNodeIdentifier.Deserialize(element);
            }

            // Should not be reached.
            return null;
        }
        #endregion
    }
    #endregion Public
}
