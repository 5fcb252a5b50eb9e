using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.HiCommandingService;

namespace CyveZo.Ratatosk.C7Strategies
{
    [ImplementsCommunicationStrategyAttribute(typeof(I2CCommunicationDevice),
        typeof(C7Platform),
        Protocols.I2C)]
    public class I2CC7ConnectNetworkStrategy : ConnectNetworkStrategy
    {
        private readonly I2CCommunicationDevice device;

        public I2CC7ConnectNetworkStrategy(CommunicationDevice communicationDevice)
        {
            device = communicationDevice as I2CCommunicationDevice;
            if (device == null)
            {
                throw new System.ArgumentException("Must be a valid I2C based communication device",
                    "communicationDevice");
            }
        }

        public override bool PollNetworkStatus(Side side)
        {
            // Always true, because the network is set up synchronously in SetOtherNetworkAddress.
            return true; // No network status / state to poll. SInce polling is an synchronous call we just return here
        }

        public override void SetOtherNetworkAddress(Side side, FittingNetworkAddress otherAddress)
        {
            // This is the way to connect networks as different than the B2x's 
            System.Collections.Generic.List<byte> bytes = otherAddress.GetBytes().ToList();

            // The packet is the other address followed by one side byte: 0x01 for Left, 0x00 for
            // Right.
            bytes.Add(side == Side.Left ? (byte)0x01 : (byte)0x00);

            new FitAssignOperation(bytes.ToArray()).Execute(Channel.CreateChannel(device, side));
        }
        }
}
