using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The <see cref="I2CCoyote4ArmCheckHashStrategy"/> contains methods for checking 
    /// that the arm firmware is seceded in loading and verifying hash.
    /// </summary>
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(Coyote4ArmPlatform), protocols: Protocols.I2CIfx, SpaceName = "ArmFlash")]
    public class I2CCoyote4ArmCheckHashStrategy : CheckHashStrategy
    {
        private readonly I2CCoyote4NvramStrategy4103 flashInterface;

        public I2CCoyote4ArmCheckHashStrategy(CommunicationDevice device)
        {
            flashInterface = new I2CCoyote4NvramStrategy4103(device);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override bool CheckHash(Side side)
        {
            // The hash check is passed straight to the flash (NVRAM) strategy.
            return flashInterface.CheckHash(side);
        }
    }
}
