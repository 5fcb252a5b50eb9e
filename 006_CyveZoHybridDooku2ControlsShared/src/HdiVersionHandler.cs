/*
 * Reads HDI version numbers from a device's storage layout, and reads the patched version over BLE
 * as well. Both layout readers find a FixedSizeLayoutItem by display name, read it from the
 * channel and turn its first two bytes into a Version of major and minor.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    public class HdiVersionHandler : BlackboardComponent
    {
        const string HdiIdentifierName = "HDIIdentifier";
        const string PatchHdiIdentifierName = "HdiPatchVersion";

        public Version ReadHdiVersion(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Accepts Tekelek or direct access. ReadPatchedHdiVersion needs direct access for its
            // layout path.
            if (channel.CurrentProtocol != Protocols.Tekelek && !channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");
            }

            var hdiIdentifierLayoutItem = Blackboard.StorageLayout.LayoutItems.Values
                .OfType<FixedSizeLayoutItem>()
                .FirstOrDefault(p => p.DisplayName == HdiIdentifierName);
            if (hdiIdentifierLayoutItem == null)
            {
                throw new BlackboardException("Missing a FixedSizeLayoutItem named HDIIdentifier in the layout");
            }
            hdiIdentifierLayoutItem.Read(channel);
            // Byte 0 is the major part and byte 1 the minor, e.g. 3 and 7 give version 3.7.
            var hdiMajor = hdiIdentifierLayoutItem.GetRange(0, 1)[0];
            var hdiMinor = hdiIdentifierLayoutItem.GetRange(1, 1)[0];

            return new Version(hdiMajor, hdiMinor);
        }

        public Version ReadPatchedHdiVersion(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Direct access takes the layout path whatever the protocol. Otherwise only BLE is
            // supported, and the version comes from the FwVersion service-mode read.
            if (channel.IsDirectMemoryAccessGranted)
            {
                var hdiPatchVersionLayoutItem = Blackboard.StorageLayout.LayoutItems.Values
                    .OfType<FixedSizeLayoutItem>()
                    .FirstOrDefault(p => p.DisplayName == PatchHdiIdentifierName);
                if (hdiPatchVersionLayoutItem == null)
                {
                    throw new BlackboardException("Missing a FixedSizeLayoutItem named HdiPatchVersion in the layout");
                }
                hdiPatchVersionLayoutItem.Read(channel);

                var hdiMajor = hdiPatchVersionLayoutItem.GetRange(0, 1)[0];
                var hdiMinor = hdiPatchVersionLayoutItem.GetRange(1, 1)[0];

                return new Version(hdiMajor, hdiMinor);
            }
            if (channel.CurrentProtocol != Protocols.Ble)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);
            }

            return OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, OsEventHandlerShared.DfuCommands.FwVersion);
        }
    }
}
