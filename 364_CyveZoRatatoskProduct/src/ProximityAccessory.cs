using System;
using System.Xml.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// An accessory paired through the proximity network; it records the generation of that network.
    /// </summary>
    public class ProximityAccessory : Accessory
    {
        public ProximityAccessory(AccessoryType accessoryType)
            : base(accessoryType)
        {
        }

        public ProximityAccessory(AccessoryType accessoryType, NetworkAddress networkAddress, bool isBidirectional)
            : base(accessoryType, networkAddress, isBidirectional)
        {
        }

        /// <summary>
        /// The generation of the proximity network the accessory talks.
        /// </summary>
        public ProximityGeneration Generation { get; set; }

        internal static new Accessory CreateInstance(XElement node)
        {
            var type = (AccessoryType)Enum.Parse(typeof(AccessoryType), node.Attribute("AccessoryType").Value);
            var address = NetworkAddress.Deserialize(node.Element("NetworkAddress"));
            var isBiDirectional = bool.Parse(node.Attribute("IsBidirectional").Value);
            var generation = (ProximityGeneration)Enum.Parse(typeof(ProximityGeneration), node.Attribute("Generation").Value);

            return new ProximityAccessory(type, address, isBiDirectional) { Generation = generation };
        }

        public override XElement ToXElement()
        {
            return new XElement("ProximityAccessory",
                                new XAttribute("AccessoryType", AccessoryType.ToString()),
                                new XAttribute("IsBidirectional", IsBidrectional.ToString()),
                                new XAttribute("Generation", Generation.ToString()),
                                NetworkAddress.Serialize(NetworkAddress));
        }

        public override object Clone()
        {
            return new ProximityAccessory(AccessoryType, NetworkAddress, IsBidrectional)
            {
                Name = Name,
                IsPaired = IsPaired,
                PairingAction = PairingAction,
                Generation = Generation
            };
        }
    }
}
