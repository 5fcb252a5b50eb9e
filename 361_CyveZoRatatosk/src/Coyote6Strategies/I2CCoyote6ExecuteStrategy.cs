namespace CyveZo.Ratatosk.Coyote6Strategies
{
    using System;
    using System.Security.Permissions;

    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// This is used to implement a communication strategy for executing from RAM
    /// for a Coyote6 device using I2C.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C)]
    public class I2CCoyote6ExecuteStrategy : ExecuteFromAddressStrategy
    {
        /// <summary>
        /// The device used by this strategy.
        /// </summary>
        private readonly I2CCommunicationDevice device;

        /// <summary>
        /// Initializes a new instance of the <see cref="I2CCoyote6ExecuteStrategy" /> class.
        /// </summary>
        /// <param name="device">The device to use for communication.</param>
        /// <param name="platform">The platform used.</param>
        public I2CCoyote6ExecuteStrategy(CommunicationDevice device, Platform platform)
        {
            this.device = device as I2CCommunicationDevice;
            Coyote6Platform coyote6Platform = platform as Coyote6Platform;
            if (this.device == null || coyote6Platform == null)
            {
                throw new ArgumentException("Given device or platform is illegal");
            }

            SuperDebug = coyote6Platform.ShouldUseDebug;
        }

        /// <summary>
        /// Executes from a given address. Will reset all cores and bring them back up while executing from the given address.
        /// </summary>
        /// <param name="side">The side to execute.</param>
        /// <param name="address">The address to execute from</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void ExecuteFromAddress(Side side, int address)
        {
            // The full reset sequence is used in debug mode or when the address is outside
            // 0x18..0xffff, because the short command path carries only 16 address bits.
            if (SuperDebug || (address < 0x18) || (address > 0xffff))
            {
                using (var cdb = new I2CCommunicationDeviceBatch(device, side))
                {
                    // The high address half is loaded and the cores are reset and booted before
                    // the low half is loaded; the sends go out in this order.
                    var addressRegister1 = new byte[] { 0x19, (byte)((address >> 16) & 0xff), (byte)((address >> 24) & 0xff) };
                    var c6ControlWord1Reset = new byte[] { 0x07, 0x00, 0x00 };
                    var c6ControlWord1BootUp = new byte[] { 0x06, 0x00, 0x00 };
                    var addressRegister0 = new byte[] { 0x19, (byte)(address & 0xff), (byte)((address >> 8) & 0xff) };
                    var c6ControlWord2All = new byte[] { 0x0A, 0x00, 0x00 };
                    var c6ControlWord2Dsp0S0 = new byte[] { 0x09, 0x00, 0x00 };
                    var c6ControlWord2EndMainLoop = new byte[] { 0x14, 0x00, 0x00 };

                    cdb.Send(0x28, addressRegister1);
                    cdb.Send(0x28, c6ControlWord1Reset);
                    cdb.Send(0x28, c6ControlWord1BootUp);

                    cdb.Send(0x28, addressRegister0);
                    cdb.Send(0x28, c6ControlWord2All);
                    cdb.Send(0x28, c6ControlWord2Dsp0S0);
                    cdb.Send(0x28, c6ControlWord2EndMainLoop);
                    cdb.Execute();
                }
            }
            else
            {
                using (var cdb = new I2CCommunicationDeviceBatch(device, side))
                {
                    // In the short path, both start-address commands must be sent before start
                    // command 0x18.
                    var startAddressCommand1 = new byte[] { 0x15, (byte)(address & 0xff), (byte)((address >> 8) & 0xff) };
                    var startAddressCommand2 = new byte[] { 0x17, (byte)(address & 0xff), (byte)((address >> 8) & 0xff) };
                    var startCommand = new byte[] { 0x18, 0x00, 0x00 };

                    cdb.Send(0x28, startAddressCommand1);
                    cdb.Send(0x28, startAddressCommand2);
                    cdb.Send(0x28, startCommand);
                    cdb.Execute();
                }
            }
        }
    }
}
