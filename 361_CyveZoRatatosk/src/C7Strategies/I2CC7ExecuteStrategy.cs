/*
 * Starts execution at an address on one side. It reuses the DRAM strategy's R0 setup and then
 * sends one further command in a separate batch.
 */
using System;
using System.Security.Permissions;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.C7Strategies
{
    [ImplementsCommunicationStrategy(typeof (I2CCommunicationDevice), typeof (C7Platform), Protocols.I2C)]
    internal sealed class I2CC7ExecuteStrategy : ExecuteFromAddressStrategy
    {
        private readonly I2CC7DramStrategy _dramStrategy;

        public I2CC7ExecuteStrategy(CommunicationDevice device, Platform platform)
        {
            Device = (device as I2CCommunicationDevice) ?? throw new ArgumentNullException(nameof(device), "was null or of wrong type");
            // The DRAM strategy is built from the same arguments, so a platform that is null or of
            // the wrong type also throws here.
            _dramStrategy = new I2CC7DramStrategy(device, platform);
        }

        private I2CCommunicationDevice Device { get; }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void ExecuteFromAddress(Side side, int address)
        {
            // The R0 setup executes its own batch completely before this method creates its batch.
            _dramStrategy.I2CC7SuperDebugSetR0ToAddress(side, address);

            using (var batch = new I2CCommunicationDeviceBatch(Device, side))
            {
                var setR0ToAddress = new byte[]
                {
                    49, 0, 0
                };
                batch.Send(0x28, setR0ToAddress);
                batch.Execute();
            }
        }
    }
}
