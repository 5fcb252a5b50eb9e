/*
 * Flag set of 16-bit options passed to a boot request; HostConnected is the only defined bit.
 */
namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System;
    using System.ComponentModel;

    [Flags]
    [CLSCompliant(false)]
    public enum BootOsFlags : ushort
    {
        [Description("None")]
        None = 0x00,
        [Description("Host Connected")]
        HostConnected = 0x01,
    }
}
