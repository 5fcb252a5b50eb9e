/*
 * Tests whether a C7 answers over I2C by reading one word from xram address 0 through an xram
 * strategy built in the constructor. Any exception from that read counts as no connection.
 */
using System.Security.Permissions;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.C7Strategies
{
    /// <summary>
    ///     Check connection to C7 by trying to read from xram.
    /// </summary>
    [ImplementsCommunicationStrategyAttribute(typeof(I2CCommunicationDevice),
        typeof(C7Platform),
        Protocols.I2C)]
    public class I2CC7CheckConnectionStrategy : ConnectionStrategy
    {
        private readonly I2CC7XramStrategy xramStrategy;

        public I2CC7CheckConnectionStrategy(CommunicationDevice device,
            Platform platform)
            : base(device, platform)
        {
            xramStrategy = new I2CC7XramStrategy(device, platform);
        }

        /// <summary>
        /// Check connection to C7
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override bool CheckConnection(Side side)
        {
            try
            {
                // The value read is discarded. Only whether the read completes matters, and every
                // exception type gives false.
                xramStrategy.Read(side, 0, new short[1], 0, 1);
                return true;
            }
            catch
            {
                return false;
            }

        }
    }
}
