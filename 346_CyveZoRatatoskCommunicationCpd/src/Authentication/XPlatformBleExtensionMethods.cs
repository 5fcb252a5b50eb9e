/*
 * Converts UUIDs between the Nibelung and XPlatform types, using the Bluetooth base UUID suffix to
 * tell shortened UUIDs from full 128-bit ones.
 */
using Nibelung.Domain;
using Uuid = Nibelung.Domain.Uuid;
using XPlatformUuid = CyveZo.XPlatform.Ble.Contracts.Uuid;

namespace CyveZo.Ratatosk.Communication.Cpd.Authentication
{
	static class XPlatformBleExtensionMethods
	{
		private const string BaseGuidPostfix = "-0000-1000-8000-00805f9b34fb";

		private const string GuidPrefix16Bit = "0000";


		public static XPlatformUuid GetAsXPlatformUuid(this Uuid nibelungUuid)
		{
			if (nibelungUuid.Is32Bit)
			{
				throw new System.InvalidOperationException("Converting 32-bit Nibelung.CPD UUIDs into XPlatform UUIDs is not supported.");
			}

			if (nibelungUuid.Is16Bit && nibelungUuid is Uuid16 uuid16)
			{
				return new XPlatformUuid(uuid16.Value);
			}

			// 128-bit UUIDs, and 16-bit ones that are not Uuid16 instances, go through their
			// string form.
			return XPlatformUuid.Parse(nibelungUuid.ToString());
		}


		public static Uuid GetAsNibelungUuid(this XPlatformUuid xPlatformUuid)
		{
			var guidAsString = xPlatformUuid.ToString();

			// The lowercase suffix is matched case-sensitively. For example,
			// "0000abcd-0000-1000-8000-00805f9b34fb" loses its suffix to give "0000abcd", then its
			// "0000" prefix to give Uuid16 "abcd". A value with any other first four characters
			// becomes a Uuid32 of all eight characters.
			if (guidAsString.EndsWith(BaseGuidPostfix) == false)
			{
				return new Uuid128(guidAsString);
			}

			var guidReplaced = guidAsString.Replace(BaseGuidPostfix, "");

			if (guidAsString.StartsWith(GuidPrefix16Bit))
			{
				return new Uuid16(guidReplaced.Remove(0, GuidPrefix16Bit.Length));
			}

			return new Uuid32(guidReplaced);
		}
	}
}
