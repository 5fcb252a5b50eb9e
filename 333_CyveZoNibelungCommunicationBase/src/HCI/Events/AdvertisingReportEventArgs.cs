using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class AdvertisingReportEventArgs : HciEventArgs
    {
        public AdvertisingReportEventArgs(IEnumerable<LeAdvertisingReportBase> reports, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            Reports = reports?.ToArray() ?? new LeAdvertisingReportBase[0];
        }

        public IReadOnlyList<LeAdvertisingReportBase> Reports { get; }
    }
}
