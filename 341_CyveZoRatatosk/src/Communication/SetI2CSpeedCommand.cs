/*
 * Deferred change of the I2C bus speed for one side. Execute forwards the stored side and speed to
 * Device.SetI2CSpeed.
 */
namespace CyveZo.Ratatosk.Communication
{
    public class SetI2CSpeedCommand : I2CBatchCommand
    {
        #region private and internal fields

        internal I2CSpeed Speed { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Uses the parameterless base constructor, so Address, Array, Offset and Count keep their
        /// defaults.
        /// </summary>
        public SetI2CSpeedCommand(Side side, I2CCommunicationDevice device, I2CSpeed speed)
        {
            Side = side;
            Device = device;
            Speed = speed;
        }

        #endregion

        #region I2CBatchCommand Overrides

        public override void Execute()
        {
            Device.SetI2CSpeed(Side, Speed);
        }

        #endregion
    }
}
