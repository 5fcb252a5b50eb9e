using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Common
{
    /// <summary>
    /// What the chip platforms with a host I2C command interface and a readable flash info share.
    /// </summary>
    public interface IPlatformCommon : IPlatform
    {
        /// <summary>
        /// The max message size found on the host I2C bus, 0 if none was found.
        /// </summary>
        int HostI2CMaxMessageSize { get; }

        /// <summary>
        /// The number of bytes programmed into flash at a time.
        /// </summary>
        int PageProgramSize { get; }

        /// <summary>
        /// Takes the flash geometry of the given flash info.
        /// </summary>
        void UpdateFlashInfo(IFlashInfoCommon flashInfo);

        /// <summary>
        /// Forgets the found max message size and sets the bus back to its slower speed.
        /// </summary>
        void ClearI2CFastMode(I2CCommunicationDevice device, Side side = Side.Both);
    }
}
