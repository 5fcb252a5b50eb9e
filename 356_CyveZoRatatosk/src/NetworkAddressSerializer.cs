/*
 * Converts a NetworkAddress to and from the invariant-culture decimal text of its numeric Address,
 * e.g. 42 and "42". The object-typed overrides route to the typed methods, so a value of another
 * type fails the cast.
 */
using System;
using JetBrains.Annotations;
using CyveZo.XPlatform.Helpers;
using System.Globalization;
namespace CyveZo.Ratatosk
{
    [CLSCompliant(false)]
    public class NetworkAddressSerializer : ValueSerializer, IStringSerializer<NetworkAddress>
    {
        [PublicAPI]
        public string ToString(NetworkAddress instance)
        {
            return instance.Address.ToString(CultureInfo.InvariantCulture);
        }

        [PublicAPI]
        public NetworkAddress FromString(string text)
        {
            return new NetworkAddress(int.Parse(text, CultureInfo.InvariantCulture));
        }

        [PublicAPI]
        public override string Serialize(object value)
        {
            return ToString((NetworkAddress) value);
        }

        [PublicAPI]
        public override object Deserialize(string text)
        {
            return FromString(text);
        }
    }
}
