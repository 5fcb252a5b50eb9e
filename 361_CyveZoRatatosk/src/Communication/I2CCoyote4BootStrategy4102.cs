using System.Threading;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The boot strategy for coyote4 tapeout 412
    /// </summary>
    /// <remarks>Nees special handling in the boot code to make sure the register maps to the right address on both 412 (defined in excel file)
    /// and 413 (defined by header file)</remarks>
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(Coyote4ArmPlatform), protocols: Protocols.I2CIfx, MinorVersionMatch = 0x01, TapeOutVersion = 0x02)]

    public class I2CCoyote4BootStrategy4102 : I2CCoyote4BootStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="I2CCoyote4BootStrategy4102"/> class.
        /// </summary>
        /// <param name="device">The platform.</param>
        public I2CCoyote4BootStrategy4102(CommunicationDevice device) : base(device)
        {
            // The base constructor has already created the helpers. They are created again here,
            // and the tapeout is set to 412 so BootIndicatorAddress returns 0x0000.
            this.device = (I2CCommunicationDevice)device;
            peripheralStrategy = new I2CCoyote4PeripheralStrategy(this.device);
            executeFromAddressStrategy = new I2CCoyote4ExecuteFromAddressStrategy(this.device);
            xramStrategy = new I2CCoyote4XramStrategy(this.device);
            tapeoutVersion = 412;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Boot(Side side, BootType bootType)
        {
            // This override does not do the 0xDEAD write and read-back check of the base Boot.
            Coyote4ArmPlatform.ResetCoyote(device, side);
            Thread.Sleep(50);

            //Hack instructions to make the boot code work
            uint[] bufferHack = { 0x804B000E, 0x81088006, 0xE8000027, 0x800B000E, 0x81480000 };

            //RunLowLevelBoot
            uint[] jumpFromHackToProgram = { 0x804B000E, 0x81088007, 0x800B000E, 0xE800003A, 0x81480000 };

            int hackAddress = 0x27;
            int bootAddress = 0x3a;

            // Both instruction blocks are written one word per address, starting at 0x27 and 0x3A,
            // before any boot type runs.
            foreach (var instruction in bufferHack)
            {
                DownloadInstruction(side, hackAddress++, instruction);
            }

            foreach (var instruction in jumpFromHackToProgram)
            {
                DownloadInstruction(side, bootAddress++, instruction);
            }

            if (bootType == BootType.Buffered)
            {
                peripheralStrategy.Write(side, 0x50, (short)0);
                peripheralStrategy.Write(side, CommonCoyote4Constants.SpiNpWaitStateReg, (short)1);
                peripheralStrategy.Write(side, CommonCoyote4Constants.SpiAddressModeReg, (short)1);
                peripheralStrategy.Write(side, CommonCoyote4Constants.SpiLineSpeedReg, (short)1);
                device.SetI2CSpeed(side, I2CSpeed.Fast35);
                return;
            }

            CommonBoot(bootType, side);

            // After a normal boot this override leaves the bus at Standard speed, unlike the base
            // Boot.
            device.SetI2CSpeed(side, I2CSpeed.Speed100Khz);
        }
    }
}
