using System.Security.Permissions;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Coyote6Strategies
{
    /// <summary>
    /// Coyote6 check communication strategy for I2C interface
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C)]
    public class I2CCoyote6CheckConnectionStrategy : ConnectionStrategy
    {
        private readonly I2CCoyote6XramStrategy xramStrategy;

        /// <summary>
        /// Connection is tested by a single XRAM read; the result reports only whether it
        /// succeeded.
        /// </summary>
        public I2CCoyote6CheckConnectionStrategy([NotNull] CommunicationDevice device, [NotNull] Platform platform)
            : base(device, platform)
        {
            xramStrategy = new I2CCoyote6XramStrategy(device, platform);
        }
        #region IConnectionStrategy Members

        // Invoking a software firewall here can create an endless loop in SafeNativeMethods.StartHighResolutionClock(Int32)
        // This seems to be 100% reproducible, but only in combination with suspending the process and activating the method on the background thread
        // Happens in DetectSide for instance...
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override bool CheckConnection(Side side)
        {
            try
            {
                // Get version data from memory 0x0000
                var data = new short[1];
                xramStrategy.Read(side, 0, data, 0, 1);
                return true;
            }
            catch
            {
                // Every exception, not only communication errors, is reported as no connection.
                return false;
            }
        }

        #endregion
    }
}
