/*
 * Treats the Coyote5 as connected when one 16-bit Xram word at address 0 can be read. Any
 * exception from that read means not connected, and the value read is discarded.
 */
using System;
using System.Security.Permissions;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Detects if the Coyote5 device is connected or not.
    /// </summary>
    [ImplementsCommunicationStrategy( typeof( I2CCommunicationDevice ), typeof( Coyote5Platform ), Protocols.I2C )]
    public class I2CCoyote5CheckConnectionStrategy : ConnectionStrategy
    {
        private readonly I2CCoyote5XramStrategy xramStrategy;

        public I2CCoyote5CheckConnectionStrategy(CommunicationDevice device, Platform platform)
            : base(device, platform)
        {
            // The Xram strategy is built once per instance and reused for every check.
            this.xramStrategy = new I2CCoyote5XramStrategy(device, platform);
        }

        [SecurityPermission(SecurityAction.LinkDemand,UnmanagedCode = true)]
        public override bool CheckConnection(Side side)
        {
            try
            {
                this.xramStrategy.Read(side, 0, new short[1], 0, 1);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
