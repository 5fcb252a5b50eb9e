namespace CyveZo.Ratatosk.Coyote6Strategies
{
    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// Detect the C6 on I2C
    /// </summary>
    [ImplementsDetectPlatformStrategy(typeof(I2CCommunicationDevice), 2000)]
    public class I2CCoyote6DetectStrategy : Coyote6DetectStrategyBase
    {
        /// <summary>
        /// init the object
        /// </summary>
        /// <param name="device">The communication device</param>
        public I2CCoyote6DetectStrategy(CommunicationDevice device)
            : base(device, I2CSpeed.Slow)
        {
        }
    }
}
