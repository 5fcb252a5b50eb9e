using System.Security.Permissions;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The <see cref="I2CCoyote4CheckConnectionStrategy"/> class provides a method for verifying 
    /// that the platform is connected and communicating.
    /// </summary>
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(Coyote4ArmPlatform), protocols: Protocols.I2CIfx)]
    public class I2CCoyote4CheckConnectionStrategy : ConnectionStrategy
    {
        private readonly I2CCoyote4XramStrategy xramStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="I2CCoyote4CheckConnectionStrategy"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public I2CCoyote4CheckConnectionStrategy(CommunicationDevice device) : base(device)
        {
            xramStrategy = new I2CCoyote4XramStrategy(device);
        }

        /// <summary>
        /// Checks if the device is connected to the trim tool.
        /// </summary>
        /// <param name="side">The side that the check should happen on.</param>
        /// <returns>Returns <c>True</c> if the platform is connected, <c>False</c> otherwise.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override bool CheckConnection(Side side)
        {
            // Reading one word of XRAM at address 0 serves as the connection test. Any exception
            // counts as not connected.
            try
            {
                var readBuffer = new short[1];
                xramStrategy.Read(side, 0, readBuffer, 0, 1);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
