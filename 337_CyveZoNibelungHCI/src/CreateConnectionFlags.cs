/*
 * Bit flags combine with |. Default sets only NegotiateAttMtuSize.
 */
using System;

namespace CyveZo.Nibelung.HCI
{
    [Flags]
    public enum CreateConnectionFlags
    {
        None = 0,

        NegotiateAttMtuSize = 0x01,
        HighPriorityConnection = 0x02,
        ThrottleEvents = 0x04,

        Default = NegotiateAttMtuSize,
    }
}
